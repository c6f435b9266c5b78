/*
 * Gateway variant that takes a west-side entry flag from its archetype or entity definition, and
 * saves and reloads its west and east exit locations as a dmCaveGateway XML element ahead of the
 * base gateway data. Writing and reading must keep the same order (west location, then east, and
 * this element before the base one) because the reader consumes nodes in sequence.
 */
using System;
using System.Linq;
using System.Xml;

namespace DungeonMans
{
    public class dmCaveGateway : dmGateway
    {
        public bool bWestSideEntry;
        public LocValue eastExitLocation;//when we close down, store the location we used to enter (if we came from the east)
        public LocValue westExitLocation;//when we close down, store the location we used to enter (if we came from the west)

        public override void InitFromArchetype(dmObject _arc)
        {
            dmCaveGateway _cave = (dmCaveGateway)_arc;
            bWestSideEntry   = _cave.bWestSideEntry;
            base.InitFromArchetype(_arc);
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                // Lowercased so a key like West still matches.
                strKey = strKey.ToLowerInvariant();

                if (strKey == "west")
                {
                    bWestSideEntry = dmUtilities.ParseBoolean(strValue);
                }

                def.Advance();
            }

            // The base pass resets the definition counter and walks the same keys again.
            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmCaveGateway");
            westExitLocation.WriteToXMLFile(ref writer);
            eastExitLocation.WriteToXMLFile(ref writer);
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }


        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            // If the save has no such element here, both exit locations keep their current values.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmCaveGateway")
            {
                reader.Read();
                 westExitLocation.ReadFromXMLFile(reader);
                 eastExitLocation.ReadFromXMLFile(reader);
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }
    }
}
