/*
 * Gives the hero one item from a rack when a hero moves into it while the rack blocks its tile.
 * The shelf item comes first, then a fixed archetype, then a one-time percentage roll on an item
 * table, and the item is tossed onto a nearby tile. A dialog answer of 0 hands the shelf item over
 * directly instead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace DungeonMans
{
    public class dmGearRack : dmBookshelf
    {
        /// <summary>
        /// Each source is cleared after use, so stepping in again gives nothing more. Returns false
        /// in every case.
        /// </summary>
        public override bool EncroachedBy( dmActor encroacher, dmGame theGame )
        {
            if ( encroacher is dmHero && bBlockTileEntry )
            {
                dmItem itemToGive = null;
                if ( itemOnShelf != null )
                {
                    itemToGive = itemOnShelf;
                    itemOnShelf = null;
                }
                else if ( !string.IsNullOrEmpty( strItemToGive ) )
                {
                    itemToGive = theGame.SpawnItemFromArchetype( strItemToGive, -1 );
                    strItemToGive = null;
                    iChanceOfItem = -1;
                }
                else if ( iChanceOfItem > 0 )
                {
                    // The roll happens once: the chance becomes -1 whether it hits or misses.
                    // Example: a chance of 30 and a random value that is 17 modulo 100 gives an
                    // item.
                    if ( dmUtilities.RandomInt() % 100 < iChanceOfItem )
                    {
                        if ( String.IsNullOrEmpty( strItemToGive ) )
                        {
                            // The item rank is the threat at the rack's location plus
                            // iThreatModifier.
                            int iThreat = theGame.theCurrentLevel.DetermineThreatFromLocation( Location );
                            itemToGive = dmUtilities.GenerateItemFromMasterTable( strItemTable, iThreat + iThreatModifier, null, null, null, theGame.theCurrentLevel as dmDungeonLevel );
                        }
                        else
                        {
                            itemToGive = theGame.SpawnItemFromArchetype( strItemToGive, -1 );
                        }
                        strItemToGive = null;
                    }
                    iChanceOfItem = -1;
                }

                if ( itemToGive != null )
                {
                    WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss( Location );
                    // The toss is scheduled with no delay.
                    theGame.PrepareDelayedTreasureEvent( itemToGive, Location, tile.Location, 0.0f );
                }
            }
            return false;
        }

        /// <summary>
        /// Only response 0, with an item still on the shelf, gives the item to the hero and changes
        /// the reading text; any other answer leaves the item on the shelf.
        /// </summary>
        public override void ProcessDialogResponse( int iResponseNum, dmGame theGame , dmActor additionalActor = null) 
        {
            if ( itemOnShelf != null )
            {
                if ( iResponseNum == 0 )
                {
                    theGame.dungeonMans.GiveItemToCharacter( itemOnShelf, 1 );
                    itemOnShelf = null;
                    strReading = "There's nothing left on this rack.";
                }
            }
        }

    }
}
