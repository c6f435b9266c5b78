/*
 * Records one town in the gazetteer: its archetype, menace, current and maximum shop level, the
 * hero name stored for prosperity, and a doomtalker flag. Saving writes a dmGazetteerTownEntry
 * element followed by the base class element, and loading reads them in that order.
 * GetExplorationStatusString replaces the base status text with a town label that adds prosperity
 * once the town is visited.
 */
using System.Xml;

namespace DungeonMans
{
    // Towns are simpler
    public class GazetteerTownEntry : GazetteerLocationEntry
    {
        public string townArchetype;
        public string strMonsterMenace;
        public dmMenace menace;

        public int iShopLevel;
        public int iMaxShopLevel;
        public string heroWhoBroughtMaximumProsperity;
        public bool bHasDoomtalker;
        
        // Write this data to a save game.
        public override void WriteToSaveGame(EvlatroWriter_XML writer, dmGame theGame)
        {
            writer.WriteStartElement("dmGazetteerTownEntry");
            // Calls ToString on townArchetype, so it must be set before saving.
            writer.WriteElementString("townArchetype", townArchetype.ToString());
            // A missing menace is saved as "none".
            writer.WriteElementString("Menace", strMonsterMenace == null ? "none" : strMonsterMenace);
            writer.WriteElementString("shoplevel", iShopLevel.ToString());
            writer.WriteElementString("maxshoplevel", iMaxShopLevel.ToString());
            writer.WriteElementString("herostatue", heroWhoBroughtMaximumProsperity);
            writer.WriteElementString("has_doomtalker", bHasDoomtalker.ToString().ToLowerInvariant());
            writer.WriteEndElement();

            base.WriteToSaveGame(writer, theGame);
        }

        // We assume here that we've already made sure we're dealing with the proper type of object.
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame, DungeonmansGazetteerVersions saveVersion)
        {

            // The menace defaults to "none" before reading, so a save without a menace element
            // loads the same as a null menace that was written as "none".
            strMonsterMenace = "none";

            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "dmGazetteerTownEntry"))
            {
                reader.Read();

                // Each case reads one element, and the default discards unknown ones, so the loop
                // always advances to the closing tag.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    string _s = reader.Name.ToLowerInvariant();
                    switch (_s)
                    {
                        case "townarchetype":
                            townArchetype = reader.ReadElementContentAsString();
                            break;
                        case "menace":
                            strMonsterMenace = reader.ReadElementContentAsString();
                            break;
                        case "shoplevel":
                            iShopLevel = reader.ReadElementContentAsInt();
                            break;
                        case "maxshoplevel":
                            iMaxShopLevel = reader.ReadElementContentAsInt();
                            break;
                        case "herostatue":
                            heroWhoBroughtMaximumProsperity = reader.ReadElementContentAsString();
                            break;
                        case "has_doomtalker":
                            // Parsed from text by dmUtilities.ParseBoolean, which takes the
                            // lower-case value written by the save.
                            bHasDoomtalker = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                            break;
                        default:
                            string _ss = reader.ReadElementContentAsString();
                            break;
                    }
                }

                reader.ReadEndElement();
            }

            // The base data is read after this element, matching the write order.
            base.ReadFromSaveGame(reader, theGame, saveVersion);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
        }

        /// <summary>
        /// Only the visited status adds prosperity; every other status gives "^2Town^7". With shop
        /// level 3 of 5 the result is "^2Town (Prosperity 3/5)^7".
        /// </summary>
        public override string GetExplorationStatusString()
        {
            string strRet = "^2Town";

            if (status == LocationStatus.visited)
            {
                // At full prosperity the ^l code is inserted before the text, giving "^2Town^l
                // (Prosperity 5/5)^7" for 5 of 5.
                if (iShopLevel == iMaxShopLevel)
                {
                    strRet += "^l";
                }

                strRet += " (Prosperity " + iShopLevel.ToString() + "/" + iMaxShopLevel.ToString() + ")";
            }

            strRet += "^7";

            return strRet;
        }
    }
}
