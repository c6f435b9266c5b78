/*
 * A cloak is an equippable that carries a dodge bonus. The bonus is set from its definition or
 * copied from its archetype, and shown as the item's data string.
 */
using System;
using System.Xml;

namespace DungeonMans
{
	public class dmCloak : dmEquippable
	{
		public int iDodgeBonus;

        public override void InitFromArchetype(dmObject _arc)
        {
            dmCloak arc = (dmCloak)_arc;

            iDodgeBonus = arc.iDodgeBonus;

            base.InitFromArchetype(_arc);
        }

        /// <summary>
        /// The dmCloak element holds only a placeholder string; iDodgeBonus is not part of it.
        /// </summary>
        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmCloak");
            writer.WriteElementString("nullValue", "s");

            writer.WriteEndElement();

            base.WriteItemToSaveGame(writer);
        }

		public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Mirrors the writer: it steps into the element, consumes the placeholder, then the
            // end tag. Without a dmCloak element it goes straight to the base reader.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == ("dmCloak"))
			{
                reader.Read();
                reader.ReadElementContentAsString();

                reader.ReadEndElement();
            }
            base.ReadItemFromSaveGame(reader, theGame);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null, strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();
                strValue = strValue.ToLowerInvariant();
                
                switch (strKey)
                {
                    // Both key spellings set the same field, so if a definition has both, the
                    // later one wins.
                    case "dodgebonus": iDodgeBonus = dmUtilities.GetIntValue(strValue); break;
                    case "dodgevalue": iDodgeBonus = dmUtilities.GetIntValue(strValue); break;
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override string GetItemDataString()
        {
            return "Dodge Bonus " + iDodgeBonus;
        }
    }
}
