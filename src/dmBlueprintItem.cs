/*
 * An Academy inventory item that holds one dmBlueprintData. The data is either generated fresh
 * from a threat level or restored from a save. Its tooltip names the blueprint's crafted item. Its
 * save block first writes a boolean saying whether blueprint data follows, then the blueprint data
 * if present, and then passes the writer on to the base item serialization.
 */
namespace DungeonMans
{
    public class dmBlueprintItem : dmAcademyItem
    {
        dmBlueprintData myBlueprint;

        public override bool IsBulkItem()
        {
            return false;
        }

        public dmBlueprintData GetBlueprintData()
        {
            return myBlueprint;
        }

        /// <summary>
        /// Replaces any existing blueprint with newly rolled data.
        /// </summary>
        public void CreateBlueprintData(int iThreatLevel)
        {
            myBlueprint = new dmBlueprintData();
            myBlueprint.GenerateBrandNewBlueprintData(iThreatLevel);
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType =  "^oAcademy Item^7";
            strData = "Perhaps the Academy Armorer can make heads or tails of these ancient notes! Bring this to The Headmaster.";
            return 0;
        }

        /// <summary>
        /// Fills the single slot at idx, with a fallback message when no blueprint is attached, and
        /// returns idx + 1 as the next free slot.
        /// </summary>
        public override int GetItemDataSecondaryStrings_Internal(ref string[] infoStrings, int idx)
        {

            if (myBlueprint == null)
            {
                infoStrings[idx] = "This item has no blueprint data, and is broken!";
            }
            else
            {
                infoStrings[idx] = "A pattern to create the great weapon and/or armor " + myBlueprint.GetItemName();
            }

            return idx + 1;
        }

        /// <summary>
        /// This block is written before the base item data; ReadItemFromSaveGame consumes it in the
        /// same order.
        /// </summary>
        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmBlueprintItem");
            if (myBlueprint == null)
            {
                writer.WriteElementString("blueprint", "false");
            }
            else
            {
                writer.WriteElementString("blueprint", "true");
                myBlueprint.WriteToSaveGame(writer);
            }
            writer.WriteEndElement();
            base.WriteItemToSaveGame(writer);
        }

        public override void ReadItemFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            // The block is consumed only when the reader sits on a dmBlueprintItem element;
            // otherwise the reader goes unchanged to the base class. reader.Read steps into the
            // children, and the boolean decides whether a nested blueprint element follows.
            if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "dmBlueprintItem"))
            {
                reader.Read();
                if (reader.ReadElementContentAsBoolean())
                {
                    myBlueprint = new dmBlueprintData();
                    myBlueprint.ReadFromSaveGame(reader);
                }
                reader.ReadEndElement();
            }
            base.ReadItemFromSaveGame(reader, theGame);
        }
    }
}
