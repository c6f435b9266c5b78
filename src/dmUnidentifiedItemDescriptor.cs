/*
 * Describes how an item appears before it is identified. BuildFromEntityDef fills its name,
 * flavor, sprite, item type, table names and uniqueness flag from a definition. InitFromArchetype
 * copies those fields plus itemRank into another instance. The copy constructor uses that path
 * after taking Name and ArchetypeName, so bIdentified, bHasBeenSpideySensed and assignedArc start
 * at their defaults in a copy.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmUnidentifiedItemDescriptor : dmObject
    {
        public string strUnidFlavor;
        public string strUnidName;
        public bool bIdentified;
        public bool bHasBeenSpideySensed;
        public string strSprite;
        public string itemType;
        public string assignedArc;
        public string strSpriteTable;
        public string strUnidentifiedItemNameTable;
        public bool notUnique;
        public int itemRank;

        public dmUnidentifiedItemDescriptor()
        {
        }

        public dmUnidentifiedItemDescriptor( dmUnidentifiedItemDescriptor cloneMe )
        {
            Name = cloneMe.Name;
            ArchetypeName = cloneMe.ArchetypeName;

            InitFromArchetype( cloneMe );
        }

        public override void InitFromArchetype( dmObject _arc )
        {
            dmUnidentifiedItemDescriptor arc = (dmUnidentifiedItemDescriptor)_arc;

            strUnidFlavor = arc.strUnidFlavor;
            strUnidName = arc.strUnidName;
            strSprite = arc.strSprite;
            itemType = arc.itemType;
            itemRank = arc.itemRank;
            notUnique = arc.notUnique;
            strUnidentifiedItemNameTable = arc.strUnidentifiedItemNameTable;
            strSpriteTable = arc.strSpriteTable;
        }

        public override void BuildFromEntityDef( dvDefInfo def )
        {
            string key = null;
            string value = null;

            def.ResetCounter();

            while ( def.GetKeyAndValue( ref key, ref value ) )
            {
                key = key.ToLowerInvariant();

                // Name and flavor values keep their case; the other string values are lowercased.
                switch ( key )
                {
                    case "name":
                        strUnidName = value;
                        break;

                    case "sprite":
                        strSprite = value.ToLowerInvariant();
                        break;

                    case "itemtype":
                        itemType = value.ToLowerInvariant();
                        break;

                    // Sets the same field as itemtype, so whichever key comes later in the
                    // definition wins.
                    case "item":
                        itemType = value.ToLowerInvariant();
                        break;

                    case "flavor":
                        strUnidFlavor = value;
                        break;

                    case "spritetable":
                        strSpriteTable = value.ToLowerInvariant();
                        break;

                    case "unidnametable":
                        strUnidentifiedItemNameTable = value.ToLowerInvariant();
                        break;

                    case "notunique":
                        notUnique = dmUtilities.ParseBoolean( value );
                        break;
                }

                def.Advance();
            }

            base.BuildFromEntityDef( def );
        }
    }
}
