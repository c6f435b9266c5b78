/*
 * Holds one area's generation settings: tile archetype names for each TerrainType slot, door,
 * chest, tree and ground types, colors, a treasure table and chance, music tracks, a naming table,
 * editor archetype lists and an overworld display name. BuildFromEntityDef fills these from a
 * definition's key/value pairs, lowercasing most values, and then passes the def to the base
 * class. InitFromArchetype copies an already built instance and also resolves tile archetypes
 * through the game, so in this code terrainTextureIDs and groundTile are set only on copies made
 * that way. GetOverworldMapDisplayName falls back to ArchetypeName when no display name was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    public class dmAreaData : dmGeneratorData
    {
        /// <summary>
        /// Indexed by (int)TerrainType and sized TT_MAX. Each entry is a lowercase tile archetype
        /// name, or null when the def had no key for that terrain.
        /// </summary>
        public string[] terrainTileTypes;
        /// <summary>
        /// Runs parallel to terrainTileTypes and is filled only in InitFromArchetype. Slots whose
        /// name is null or empty keep 0.
        /// </summary>
        public int[] terrainTextureIDs;
        public string doorType;
        public string treeActorType;
        public string chestType;
        public string baseGroundType;
        /// <summary>
        /// Resolved from baseGroundType in InitFromArchetype.
        /// </summary>
        public WorldTile groundTile;

        public Microsoft.Xna.Framework.Color bgColor;
        public Microsoft.Xna.Framework.Color unlitColor;

        // Area specific treasures goes here
        public string masterAreaTreasureTable;
        /// <summary>
        /// Taken from the second comma-separated token of the "treasuretable" value.
        /// </summary>
        public int iAreaTreasureChance;

        public string worldArchetype;
        public string strNamingTable;

        public string strOverworldGatewaySprite;

        public string trackEntryStinger;
        public string trackBGM;

        public List<string> strEditorTileArchetypes;
        public List<string> strEditorObjectArchetypes;

        /// <summary>
        /// Unlike most strings here, this one keeps its original case. Callers read it through
        /// GetOverworldMapDisplayName.
        /// </summary>
        protected string strOverworldMapDisplayName;
        public bool bHideFromOverworldMap;

        public dmDungeonModifier dunModData;

        public dmAreaData()
        {
            Init();
        }

        //should only ever be called once.
        public virtual void Init()
        {
            // Sizing both arrays by TT_MAX lets any TerrainType cast to int index them directly.
            terrainTileTypes = new string[(int)TerrainType.TT_MAX];
            terrainTextureIDs = new int[(int)TerrainType.TT_MAX];
        }

        //this is used to load from defs.

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            //def should be seeked onto this entitytype's definition.
            string keyString = null;
            string valueString = null;

            //reset counter and add
            def.ResetCounter();
            // Recreating the lists means a second build replaces the editor entries rather than
            // appending to them.
            strEditorTileArchetypes = new List<string>();
            strEditorObjectArchetypes = new List<string>();
            // Reads pairs until GetKeyAndValue returns false. def.Advance at the bottom of the
            // loop moves on to the next pair.
            while (def.GetKeyAndValue(ref keyString, ref valueString))
            {

                TerrainType testTerrain;
                // Keys are uppercased to match enum names. For example, key "tt_floor" becomes
                // "TT_FLOOR" and stores its value in terrainTileTypes[(int)TerrainType.TT_FLOOR].
                if (Enum.TryParse(keyString.ToUpperInvariant(), out testTerrain))
                {
                    terrainTileTypes[(int)testTerrain] = valueString.ToLowerInvariant();
                }
                else if (keyString.Contains("editor_terrain"))
                {
                    // Matching uses Contains, so any key holding "editor_terrain", such as
                    // "editor_terrain_2", adds an entry. Repeated values are kept, in def order.
                    strEditorTileArchetypes.Add(valueString);
                }
                else if (keyString.Contains("editor_object"))
                {
                    // Same substring rule as the terrain list, applied to keys containing
                    // "editor_object".
                    strEditorObjectArchetypes.Add(valueString);
                }

                // The switch runs for every key, even one the if-chain above already handled.
                // Lowercasing makes these key names case-insensitive.
                switch (keyString.ToLowerInvariant())
                {
                    case "doortype":
                        {
                            doorType = valueString.ToLowerInvariant();
                            break;
                        }
                    case "chesttype":
                        {
                            chestType = valueString.ToLowerInvariant();
                            break;
                        }
                    case "treeactortype":
                        {
                            treeActorType = valueString.ToLowerInvariant();
                            break;
                        }
                    case "basegroundtype":
                        {
                            baseGroundType = valueString.ToLowerInvariant();
                            break;
                        }
                    case "bgcolor":
                        {
                            bgColor = dmUtilities.ConvertStringToColor(valueString.ToLowerInvariant());
                            break;
                        }
                    case "unlitcolor":
                        {
                            unlitColor = dmUtilities.ConvertStringToColor(valueString.ToLowerInvariant());
                            break;
                        }
                    case "treasuretable":
                        {
                            // The value must have the form "table,chance" because tokens[1] is
                            // read. For example, "area_loot,25" gives table "area_loot" and passes
                            // "25" to GetIntValue.
                            string[] tokens = valueString.Split(',');
                            masterAreaTreasureTable = tokens[0].ToLowerInvariant();
                            iAreaTreasureChance = dmUtilities.GetIntValue(tokens[1]);
                            break;
                        }
                    case "overworldgatewaysprite":
                        {
                            strOverworldGatewaySprite = valueString.ToLowerInvariant();
                            break;
                        }
                    case "nametable":
                        {
                            strNamingTable = valueString.ToLowerInvariant();
                            break;
                        }
                    // "track_entry" and "music_entry" are aliases. Whichever appears later in the
                    // def wins.
                    case "track_entry":
                        {
                            trackEntryStinger = valueString.ToLowerInvariant();
                            break;
                        }
                    case "music_entry":
                        {
                            trackEntryStinger = valueString.ToLowerInvariant();
                            break;
                        }
                    // "track_bgm" and "music_bgm" are aliases for trackBGM, and the later one
                    // wins.
                    case "track_bgm":
                        {
                            trackBGM = valueString.ToLowerInvariant();
                            break;
                        }
                    case "music_bgm":
                        {
                            trackBGM = valueString.ToLowerInvariant();
                            break;
                        }
                    case "overworldmap_name":
                        {
                            strOverworldMapDisplayName = valueString;
                            break;
                        }
                }
                def.Advance();
            }

            // The def reaches the base class only after every pair has been read here.
            base.BuildFromEntityDef(def);
        }

        //Copy properties from a generic dmAreaData 
        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            // The cast throws InvalidCastException if _arc is not a dmAreaData.
            dmAreaData arc = (dmAreaData)_arc;

            // set the properties first.

            chestType = arc.chestType;
            doorType = arc.doorType;
            treeActorType = arc.treeActorType;
            baseGroundType = arc.baseGroundType;
            bgColor = arc.bgColor;
            unlitColor = arc.unlitColor;
            trackBGM = arc.trackBGM;
            trackEntryStinger = arc.trackEntryStinger;
            masterAreaTreasureTable = arc.masterAreaTreasureTable;
            iAreaTreasureChance = arc.iAreaTreasureChance;
            strOverworldGatewaySprite = arc.strOverworldGatewaySprite;
            strNamingTable = arc.strNamingTable;

            dmGame theGame = dmUtilities.theGame;
            // Fresh arrays, copied element by element, keep this instance from sharing the
            // archetype's arrays.
            terrainTileTypes = new string[(int)TerrainType.TT_MAX];
            terrainTextureIDs = new int[(int)TerrainType.TT_MAX];
            for (int i = 0; i < terrainTileTypes.Length; i++)
            {
                terrainTileTypes[i] = arc.terrainTileTypes[i];
                // Texture IDs are looked up only for named slots. The returned tile is
                // dereferenced, so every non-empty name must resolve to a tile archetype.
                if (terrainTileTypes[i] != null && terrainTileTypes[i] != "")
                {
                    WorldTile temptile = theGame.GetTileArchetype(terrainTileTypes[i]);
                    terrainTextureIDs[i] = temptile.iTextureID;
                }
            }

            // Relies on baseGroundType having been copied above, so this line must stay after that
            // assignment.
            groundTile = theGame.GetTileArchetype(baseGroundType);

            // New lists are filled from the archetype's lists, so later edits to either side do
            // not affect the other.
            this.strEditorTileArchetypes = new List<string>();
            this.strEditorObjectArchetypes = new List<string>();
            dmUtilities.AddAllItemsFrom(this.strEditorObjectArchetypes, arc.strEditorObjectArchetypes);
            dmUtilities.AddAllItemsFrom(this.strEditorTileArchetypes, arc.strEditorTileArchetypes);

            this.strOverworldMapDisplayName = arc.strOverworldMapDisplayName;

        }

        public string GetOverworldMapDisplayName()
        {
            // A null or empty display name falls back to the archetype name.
            if (string.IsNullOrEmpty(strOverworldMapDisplayName))
            {
                return this.ArchetypeName;
            }

            return this.strOverworldMapDisplayName;
        }
    }
}
