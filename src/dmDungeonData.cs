/*
 * Holds the settings used to generate a dungeon: floor count, door, chest, stair and boss
 * archetypes, tile variants, encounter and flavour tables, and optional handcrafted stair targets.
 * BuildFromEntityDef fills an instance from a definition's key/value pairs, and InitFromArchetype
 * fills it by copying another dmDungeonData. Both hand off to dmAreaData last, so base fields are
 * set after this class's own. Init runs from the constructor, so the clutter list and the floor
 * count have defaults before either path runs.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
    public class dmDungeonData : dmAreaData
    {
        /// <summary>
        /// Filled only from an archetype. InitFromArchetype appends each entry, so the copy has its
        /// own list rather than the archetype's.
        /// </summary>
        public List<String> clutterType;

        /// <summary>
        /// No definition key sets this; it only arrives through InitFromArchetype.
        /// </summary>
        public String roadType;

        /// <summary>
        /// Kept as text, defaults to "1" from Init, and is lowercased when read from a definition.
        /// </summary>
        public String numFloors;
        public String overworldGatewayArchetype;
        public String stairsUpSprite;
        public String stairsDownSprite;
        public int iFloorVariant;
        public int iWallVariant;
        public int iFloorVariantChance;

        public String dungeonMenace;

        public String strEntryFlavorTextTable;
        public String strEncounterTable;

        public String bossArchetype;
        public bool bAllowBossClaiming;

        public String strStairwayUpToHandcraftedFloorInsteadOfOverworld;
        public String strStairwayDownToHandcraftedFloorInsteadOfBottom;

        public String strSpecialAreaName;

        public dmDungeonData()
        {
            Init();
        }

        public override void Init()
        {
            base.Init();
            clutterType = new List<string>();
            numFloors = "1";
        }

        /// <summary>
        /// Walks the definition's pairs from the start: ResetCounter rewinds, GetKeyAndValue yields
        /// the current pair until none remain, and Advance moves on after each one. Keys are
        /// matched case-insensitively. Unknown keys are skipped here, and the same definition is
        /// then passed to the base class.
        /// </summary>
        public override void BuildFromEntityDef( dvDefInfo def )
        {
            String strKey = null,
                   strValue = null;

            def.ResetCounter();
            while( def.GetKeyAndValue( ref strKey, ref strValue ) )
            {
                strKey = strKey.ToLowerInvariant();
                switch( strKey )
                {
                    case "chesttype":
                        chestType = strValue.ToLowerInvariant();
                        break;
                    case "numfloors":
                        numFloors = strValue.ToLowerInvariant();
                        break;
                    case "overworldgatewayarchetype":
                        overworldGatewayArchetype = strValue.ToLowerInvariant();
                        break;
                    case "stairsdowntype":
                        stairsDownSprite = strValue.ToLowerInvariant();
                        break;
                    case "stairsuptype":
                        stairsUpSprite = strValue.ToLowerInvariant();
                        break;
                    case "floorvariant":
                        // Whole numbers go through dmUtilities.GetIntValue, and the variant fields
                        // stay 0 when their key is absent.
                        iFloorVariant = dmUtilities.GetIntValue( strValue );
                        break;
                    case "floorvariantchance":
                        iFloorVariantChance = dmUtilities.GetIntValue( strValue );
                        break;
                    case "wallvariant":
                        iWallVariant = dmUtilities.GetIntValue( strValue );
                        break;
                    case "entrystringtable":
                        strEntryFlavorTextTable = strValue.ToLowerInvariant();
                        break;
                    case "encountertable":
                        strEncounterTable = strValue.ToLowerInvariant();
                        break;
                    case "bossarchetype":
                        bossArchetype = strValue.ToLowerInvariant();
                        break;
                    // Unlike most values, worldarchetype and specialareaname keep their original
                    // case.
                    case "worldarchetype":
                        worldArchetype = strValue;
                        break;
                    // The boolean is read through ParseBoolean rather than being lowercased as
                    // text.
                    case "allowclaiming":
                        bAllowBossClaiming = dmUtilities.ParseBoolean( strValue );
                        break;
                    case "handcrafted_up_stairs":
                        strStairwayUpToHandcraftedFloorInsteadOfOverworld = strValue.ToLowerInvariant();
                        break;
                    case "handcrafted_down_stairs":
                        strStairwayDownToHandcraftedFloorInsteadOfBottom = strValue.ToLowerInvariant();
                        break;
                    case "specialareaname":
                        strSpecialAreaName = strValue;
                        break;
                }
                def.Advance();
            }

            base.BuildFromEntityDef( def );
        }

        /// <summary>
        /// The cast throws InvalidCastException if the archetype is not a dmDungeonData.
        /// </summary>
        public override void InitFromArchetype( dmGeneratorData _arc )
        {
            dmDungeonData arc = (dmDungeonData)_arc;

            doorType = arc.doorType;

            numFloors = arc.numFloors;
            chestType = arc.chestType;

            roadType = arc.roadType;

            stairsUpSprite = arc.stairsUpSprite;
            stairsDownSprite = arc.stairsDownSprite;
            strEncounterTable = arc.strEncounterTable;
            strEntryFlavorTextTable = arc.strEntryFlavorTextTable;
            iFloorVariant = arc.iFloorVariant;
            iFloorVariantChance = arc.iFloorVariantChance;
            iWallVariant = arc.iWallVariant;
            bossArchetype = arc.bossArchetype;
            worldArchetype = arc.worldArchetype;
            bAllowBossClaiming = arc.bAllowBossClaiming;
            strStairwayDownToHandcraftedFloorInsteadOfBottom = arc.strStairwayDownToHandcraftedFloorInsteadOfBottom;
            strStairwayUpToHandcraftedFloorInsteadOfOverworld = arc.strStairwayUpToHandcraftedFloorInsteadOfOverworld;
            strSpecialAreaName = arc.strSpecialAreaName;
            // Taken from the archetype, as every other field is.
            bAllowBossClaiming = arc.bAllowBossClaiming;

            overworldGatewayArchetype = arc.overworldGatewayArchetype;
            // Appends to the list made by Init, so calling this twice on one instance adds the
            // entries twice.
            foreach( String ct in arc.clutterType )
            {
                clutterType.Add( ct );
            }

            base.InitFromArchetype( _arc );
        }
    }
}
