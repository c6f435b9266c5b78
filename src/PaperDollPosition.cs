/*
 * Holds one paper-doll slot: the item types it accepts or refuses, its ESlot, its draw offset and
 * size, links to up to eight neighbouring positions for directional moves, and a flag for handing
 * focus to the inventory.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class PaperDollPosition
    {
        public const int NumPositions = (int)ESlot.ES_MAX;
        public List<Type> itemType;
        public List<Type> disallowedItemType;
	    public ESlot positionName;
	    public Vector2 vOffset;
	    public Vector2 vDrawSize;
	    public PaperDollPosition moveUp;
	    public PaperDollPosition moveLeft;
	    public PaperDollPosition moveRight;
	    public PaperDollPosition moveDown;
	    public PaperDollPosition moveUpLeft; 
	    public PaperDollPosition moveDownLeft;
	    public PaperDollPosition moveUpRight;
	    public PaperDollPosition moveDownRight;
	    public bool bOnLeftGiveFocusToInventory;
    }
}
