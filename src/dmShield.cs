/*
 * A shield that adds block values, ranged-attack values and a bash damage string to dmArmor.
 * Definition entries and archetype copies fill these fields before the armour base runs. The info
 * panel shows block with a difference against a compared shield, and the 8192 bit of itemInfoFlags
 * switches the type label and adds two secondary lines. Only the block value is written to saves,
 * in a dmShield element that is read back before the base data.
 */
using Microsoft.Xna.Framework;
using System;
using System.Xml;


namespace DungeonMans
{
    public class dmShield : dmArmor
    {
        public int iRangedAttackDamageReduction;
        public int iRangedAttackBlockValue;
        /// <summary>
        /// Kept as text and turned into a number by GetIntValue on every GetShieldBashDamage call.
        /// </summary>
        public string shieldBashDamage;


        public override void InitFromArchetype(dmObject _arc)
        {
            // The archetype must be a dmShield. The block value is copied here with the
            // shield-only fields, before the dmArmor copy runs.
            dmShield shieldArchetype = (dmShield)_arc;
            this.iBlockValue = shieldArchetype.iBlockValue;
            this.iRangedAttackBlockValue = shieldArchetype.iRangedAttackBlockValue;
            this.iRangedAttackDamageReduction = shieldArchetype.iRangedAttackDamageReduction;
            this.shieldBashDamage = shieldArchetype.shieldBashDamage;

            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                // Unknown keys fall through; the base class receives the same definition
                // afterwards.
                switch (key)
                {
                    case "rangedblockvalue":
                        this.iRangedAttackBlockValue = dmUtilities.GetIntValue(value.ToLowerInvariant());
                        break;
                    case "rangeddamagereduction":
                        this.iRangedAttackDamageReduction = dmUtilities.GetIntValue(value.ToLowerInvariant());
                        break;
                    case "shieldbashdamage":
                        this.shieldBashDamage = value.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }


        public int GetShieldBashDamage()
        {
            return dmUtilities.GetIntValue(this.shieldBashDamage);
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType  = this.GetItemDataString();
            // The shown block includes the magic bonus, e.g. block 5 with +2 shows 7.
            int block = this.iBlockValue + this.iMagicPlusToItem;
            strBigNumber = (block).ToString();
            strData = "Block";

            if (comparisonItem != null)
            {
                if (comparisonItem is dmShield)
                {
                    dmShield comparisonShield = comparisonItem as dmShield;

                    int comparisonBlock = comparisonShield.iBlockValue + comparisonShield.iMagicPlusToItem;
                    // Difference against the compared shield: 7 against 5 appends ' ^5(+2)^7', and
                    // 4 against 5 appends ' ^1(-1)^7'. Equal values or a non-shield comparison add
                    // nothing.
                    int dif = block - comparisonBlock;

                    if (dif > 0)
                    {
                        strBigNumber =  strBigNumber + " ^5(+" + dif.ToString() + ")^7";
                    }
                    else if (dif < 0)
                    {
                        strBigNumber = strBigNumber + " ^1(" + dif.ToString() + ")^7";
                    }
                }
            }


            // The panel text is the single word 'Block', so no extra lines are reported.
            return 0;
        }

        public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {
            // With the 8192 bit set, two fixed lines are written first and the base count is
            // raised by 2 to include them.
            if ((this.itemInfoFlags & 8192ul) != 0)
            {
                strData[index] = "Max Stamina reduced by 20%";
                index++;
                strData[index] = this.iArmorValue.ToString() + " Bonus Armor";
                index++;
                return (base.GetItemDataSecondaryStrings_Internal(ref strData, index) + 2);
            }
            return (base.GetItemDataSecondaryStrings_Internal(ref strData, index));
        }

        public override string GetItemDataString()
        {
            string strType = "";
            // The 8192 bit is checked first, so it wins over IT_SHIELD when both are set; with
            // neither bit set, the label is empty.
            if ((this.itemInfoFlags & 8192ul) != 0)
            {
                strType = strType + "Large Shield \n ";
            }
            else if ((this.itemInfoFlags & (ulong)ItemInformation.IT_SHIELD) != 0)
            {
                strType = strType + "Shield \n ";
            }
            return this.GetCanEquipString(strType);
        }

        /// <summary>
        /// Each step adds 1 block and 10% armour truncated to int, e.g. armour 25 over 2 steps
        /// becomes 27, then 29. Armour below 10 gains nothing, since its 10% truncates to 0.
        /// </summary>
        public override void StepUpDamageOrArmor(int iSteps)
        {
            this.iBlockValue += iSteps;
            for (int i = 0; i < iSteps; i++)
            {
                this.iArmorValue += (int)((float)this.iArmorValue * 0.1f);
            }
        }

        /// <summary>
        /// Writes only the block value; the reader also accepts an armorvalue element.
        /// </summary>
        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmShield");
            writer.WriteElementString("blockvalue", this.iBlockValue.ToString()); 
            writer.WriteEndElement();
            base.WriteItemToSaveGame(writer);
        }

        
        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Read only when itemVersion is 3 or more; otherwise the reader is left in place for
            // the base. Element names here are compared case-sensitively.
            if ((int)this.itemVersion >= 3 && reader.NodeType == XmlNodeType.Element && reader.Name == "dmShield")
            {
                reader.Read();
                // Each case consumes its element, and any other node inside dmShield is skipped.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case "blockvalue":
                            this.iBlockValue = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        case "armorvalue":
                            this.iArmorValue = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
            base.ReadItemFromSaveGame(reader, theGame);
        }

    }
}
