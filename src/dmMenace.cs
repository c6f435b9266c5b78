/*
 * Reads a menace's settings from a definition's key/value pairs into fields, then passes the same
 * definition on to the dmGeneratorData base. Keys are matched without regard to case. Keys that
 * begin with "tag" or "toughmonster" add to lists, so a definition can repeat them (tag1, tag2,
 * ...). Other known keys set single fields, and any key not recognised is ignored.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;


namespace DungeonMans
{
    // Extend GeneratorData with named attributes
    public class dmMenace : dmGeneratorData
    {
        public string strMenaceName;
        public string strItemDropQuestChart;
        public string strEncounterChartBase;
        public string strTrapChartBase;
        public List<string> strToughMonsters;
        public string strNameChart;
        public int iDifficulty;
        public string strDungeonType;
        public List<string> strTags;

        public dmMenace()
        {
            strTags = new List<string>();
            strToughMonsters = new List<string>();
        }
        /// <summary>
        /// Walks every pair from the start of the definition. Example: "ToughMonster2 = Ogre"
        /// becomes key "toughmonster2", which matches the 12-character prefix, so "ogre" is added
        /// to strToughMonsters.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();
                
                // This is a prefix test, so any key starting with "tag" lands here, not only
                // numbered tag keys. Tag values are lowercased before they are stored.
                if (strKey.Length >= 3 && strKey.Substring(0, 3) == "tag")
                {
                    var val = strValue.ToLowerInvariant();
                    strTags.Add(val);
                    // The prefix branches advance and continue on their own; if they fell through
                    // to the Advance at the bottom of the loop, the following pair would be
                    // skipped.
                    def.Advance();
                    continue;
                }
                else if (strKey.Length >= 12 && strKey.Substring(0, 12) == "toughmonster")
                {
                    var val = strValue.ToLowerInvariant();
                    strToughMonsters.Add(val);
                    def.Advance();
                    continue;
                }
                else
                {
                    switch (strKey)
                    {
                        case "difficulty":
                            // Only the dungeon type is lowercased; the chart names and the menace
                            // name keep the case they have in the definition.
                            iDifficulty = dmUtilities.GetIntValue(strValue);
                            break;

                        case "itemdropquestchart":
                            strItemDropQuestChart = strValue;
                            break;

                        case "encounterchartbase":
                            strEncounterChartBase = strValue;
                            break;

                        case "trapchartbase":
                            strTrapChartBase = strValue;
                            break;

                        case "menacename":
                            strMenaceName = strValue;
                            break;

                        case "namechart":
                            strNameChart = strValue;
                            break;

                        case "dungeontype":
                            strDungeonType = strValue.ToLowerInvariant();
                            break;
                    }
                }
                def.Advance();
            }
            // Runs after this loop has consumed the pairs, so the base reads the same definition
            // once this class is done with it.
            base.BuildFromEntityDef(def);
        }
    }
}
