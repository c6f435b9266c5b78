/*
 * A weapon whose damage type is always ranged, with a ranged damage string and hit bonus taken
 * from its definition or its archetype. Definition keys, archetype copying and save data each pass
 * through this class before the dmWeapon versions. The item's secondary info gains a range line
 * ahead of the base lines.
 */
using System;
using System.Xml;
namespace DungeonMans
{
    public class dmRangedWeapon : dmWeapon
    {
        public string rangedDamageString;
        public int rangedHitBonus;


        public dmRangedWeapon()
        {
        }
        public override void InitFromArchetype(dmObject _arc)
        {
            // The archetype must be a dmRangedWeapon, or the cast throws. Only the two ranged
            // fields are copied here; dmWeapon copies the rest.
            dmRangedWeapon thearc = (dmRangedWeapon)_arc;
            rangedDamageString = thearc.rangedDamageString;
            rangedHitBonus = thearc.rangedHitBonus;
            base.InitFromArchetype(_arc);
        }
        /*
         * Have to override this.
         */
        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            // Only a placeholder child is written, so the element is never empty and the reader's
            // read, content and end-element steps always line up.
            writer.WriteStartElement("dmRangedWeapon");
            writer.WriteElementString("nullValue", "s");
            writer.WriteEndElement();
            base.WriteItemToSaveGame(writer);
        }
        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // The base reader runs whether or not this element was present, which differs from the
            // quest classes.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmRangedWeapon")
            {
                reader.Read();
                reader.ReadElementContentAsString(); //For null value
                reader.ReadEndElement();
            }
            base.ReadItemFromSaveGame(reader, theGame);
        }
        /// <summary>
        /// Reads only the ranged keys and ignores the rest, then hands the same definition to
        /// dmWeapon. The damage string is lowercased; the hit bonus goes through
        /// dmUtilities.GetIntValue.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();
                switch (strKey)
                {
                    case "rangeddamage":
                        rangedDamageString = strValue.ToLowerInvariant();
                        break;
                    case "rangedhitbonus":
                        rangedHitBonus = dmUtilities.GetIntValue(strValue.ToLowerInvariant());
                        break;
                    default:
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }


        /// <summary>
        /// Returns the weapon's base damage string
        /// </summary>
        /// <returns></returns>
        public override string GetDamageString()
        {
            return damageString;
        }


        /// <summary>
        /// Always ranged dmg
        /// Overriding the original function, leave it as a ranged weapon.
        /// </summary>
        /// <returns></returns>
        protected override DamageTypes GetDamageType()
        {
            return DamageTypes.DMG_RANGED;
        }

        //Adds the range line to the item's secondary display strings
        public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {
            // An unidentified magic weapon shows only the base lines, so the range is hidden until
            // the weapon is identified.
            if (!bIsIdentified && bIsMagic)
            {
                return base.GetItemDataSecondaryStrings_Internal(ref strData, index);
            }
            int first = index;
      
            // strData needs room at index for the range line plus the base lines. Example: index 3
            // gets "Range: 5", the base writes from 4 and returns n, and the method returns n + 1.
            strData[index++] = "Range: " + iRange;
            return base.GetItemDataSecondaryStrings_Internal(ref strData, index) + (index - first);
 
        }
        
    }


}
