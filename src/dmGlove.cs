/*
 * Glove armor with up to three bonuses: spellpower, defeat armor and defeat block-and-parry.
 * Definitions supply each bonus as text, and archetype copies pass that text along.
 * PostCreateCleanup or SetNewGloveStats then roll the text into randomized integers. Only the
 * integers are saved, so a loaded glove keeps its rolled values. Tooltips, stacking and unleashing
 * all use the integer fields.
 */
using System;

namespace DungeonMans
{
    public class dmGlove : dmArmor
    {
        /// <summary>
        /// Definition values for the stats; they are never saved, so after a load only the integers
        /// remain.
        /// </summary>
        private string strAddedSpellpower;
        private string strDefeatBP;
        private string strDefeatArmor;

        public int iAddedSpellpower;
        public int iDefeatBlockAndParry;
        public int iDefeatArmor;


        public override void InitFromArchetype(dmObject _arc)
        {
            dmGlove rhs = (dmGlove)_arc;
            strAddedSpellpower = rhs.strAddedSpellpower;
            strDefeatArmor = rhs.strDefeatArmor;
            strDefeatBP = rhs.strDefeatBP;
            base.InitFromArchetype(_arc);
        }

        public void SetNewGloveStats(string newSpellpower, string newDArmor, string newDBP)
        {
            strAddedSpellpower = newSpellpower;
            strDefeatArmor = newDArmor;
            strDefeatBP = newDBP;

            // Each stat is rerolled on its own, so repeat calls give different values.
            iAddedSpellpower = GetTweakedGloveStat(strAddedSpellpower);
            iDefeatArmor = GetTweakedGloveStat(strDefeatArmor);
            iDefeatBlockAndParry = GetTweakedGloveStat(strDefeatBP);
        }

        /// <summary>
        /// Returns 0 for null or empty text. Otherwise it parses a base value and adds between -30%
        /// and +30% of it, truncated toward zero. Example: base 10 and RandomDouble 0.75 give (-0.3
        /// + 0.45) * 10 = 1.5, which truncates to 1, for a result of 11.
        /// </summary>
        int GetTweakedGloveStat(string strStat)
        {
            int iTemp = 0;

            if (!string.IsNullOrEmpty(strStat))
            {
                iTemp = dmUtilities.GetIntValue(strStat);
                iTemp += (int)((-0.3 + dmUtilities.RandomDouble() * 0.6) * iTemp);
            }

            return iTemp;
        }

        /// <summary>
        /// Runs after the base cleanup and rolls the integers from the archetype's text.
        /// </summary>
        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();
            iAddedSpellpower = GetTweakedGloveStat(strAddedSpellpower);
            iDefeatArmor = GetTweakedGloveStat(strDefeatArmor);
            iDefeatBlockAndParry = GetTweakedGloveStat(strDefeatBP);
        }

        /// <summary>
        /// Saved in the order sp, da, dbp; ReadItemFromSaveGame reads them back by position in that
        /// order without rerolling.
        /// </summary>
        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmGlove");

            writer.WriteElementString("sp", iAddedSpellpower.ToString());
            writer.WriteElementString("da", iDefeatArmor.ToString());
            writer.WriteElementString("dbp", iDefeatBlockAndParry.ToString());

            writer.WriteEndElement();
            base.WriteItemToSaveGame(writer);
        }

        public override void ReadItemFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "dmGlove"))
            {
                reader.Read();
                iAddedSpellpower = reader.ReadElementContentAsInt();
                iDefeatArmor = reader.ReadElementContentAsInt();
                iDefeatBlockAndParry = reader.ReadElementContentAsInt();
                reader.ReadEndElement();

            }
            base.ReadItemFromSaveGame(reader, theGame);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string eKey = null;
            string eValue = null;
            def.ResetCounter();

            while (def.GetKeyAndValue(ref eKey, ref eValue))
            {
                // Keys are case-insensitive and values are lowercased. Other keys are ignored
                // here.
                eKey = eKey.ToLowerInvariant();
                switch (eKey)
                {
                    case "spellpower":
                        strAddedSpellpower = eValue.ToLowerInvariant();
                        break;

                    case "defeatarmor":
                        strDefeatArmor = eValue.ToLowerInvariant();
                        break;

                    case "defeatbp":
                        strDefeatBP = eValue.ToLowerInvariant();
                        break;

                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override string GetItemDataString()
        {
            return "Gloves";
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = "Gloves";
            int iTotalNonZeros = 0;
            int iTotal = 0;

            // Each nonzero stat overwrites the big number and label, so with a single stat that
            // stat is shown. With more than one, the average below replaces them.
            if (iAddedSpellpower != 0)
            {
                strBigNumber = iAddedSpellpower.ToString();
                strData = "Spellpower";
                iTotal += iAddedSpellpower;
                iTotalNonZeros++;
            }

            if (iDefeatArmor != 0)
            {
                strBigNumber = iDefeatArmor.ToString();
                strData = "Defeat Armor";
                iTotal += iDefeatArmor;
                iTotalNonZeros++;
            }

            if (iDefeatBlockAndParry != 0)
            {
                strBigNumber = iDefeatBlockAndParry.ToString();
                strData = "Defeat Block and Parry";
                iTotal += iDefeatBlockAndParry;
                iTotalNonZeros++;

            }

            // our item has more than one bonuses, average it out to be our primary bonus
            if (iTotalNonZeros > 1)
            {
                strBigNumber = (iTotal / iTotalNonZeros).ToString();
                strData = "Average resources bonus";
                
            }
            return 0;
        }

        public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {
            int iLineCount = 0;

            if (iAddedSpellpower != 0)
            {
                strData[index++] = iAddedSpellpower.ToString() + " Spellpower";
                iLineCount++;
            }

            if (iDefeatArmor != 0)
            {
                strData[index++] = iDefeatArmor.ToString() + " Defeat Armor";
                iLineCount++;

            }

            if (iDefeatBlockAndParry != 0)
            {
                strData[index++] = iDefeatBlockAndParry.ToString() + " Defeat Block and Parry";
                iLineCount++;
            }

            // we returned 1 extra block...don't display it!
            if (iLineCount == 1)
            {
                index--;
                strData[index] = null;
            }

            return base.GetItemDataSecondaryStrings_Internal(ref strData, index);

        }

        /// <summary>
        /// Stacking with another glove needs base approval and all three stat values equal. With a
        /// non-glove, base approval alone decides.
        /// </summary>
        public override bool CanStackWith(dmItem otherItem)
        {
            if (base.CanStackWith(otherItem))
            {
                dmGlove eOtherGlove = otherItem as dmGlove;
                // not a glove, we're good to stack!
                if (eOtherGlove == null)
                    return true;

                // gloves pass their stats to eachother, great, they can stack!
                if (eOtherGlove.iDefeatArmor == this.iDefeatArmor &&
                    eOtherGlove.iDefeatBlockAndParry == this.iDefeatBlockAndParry &&
                    eOtherGlove.iAddedSpellpower == this.iAddedSpellpower)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only the first nonzero stat, checked in the order spellpower, defeat armor, defeat
        /// block-and-parry, gains the rank boost. Defeat block-and-parry itself is not raised;
        /// instead the glove gets unleashed health of about 9% to 11% of the rank's assumed armor
        /// health bonus. The health is reset to 0 first, so other gloves get none.
        /// </summary>
        public override void UnleashItem(int iRank)
        {
            base.UnleashItem(iRank);
            iBonusUnleashedHealth = 0;

            if (iAddedSpellpower != 0)
            {
                iAddedSpellpower += dmFiniteDungeon.GetWeaponSpellpowerFromRank(iRank, ItemInformation.II_Gloves, itemTier);
                return;
            }

            if (iDefeatArmor != 0)
            {
                iDefeatArmor += dmFiniteDungeon.GetDefeatArmorFromRank(iRank, itemTier);
                return;
            }

            if (iDefeatBlockAndParry != 0)
            {
                iBonusUnleashedHealth = (int)(dmFiniteDungeon.GetAssumedUnleashedHealthBonusFromArmorForRank(iRank) * (0.09f + (float)dmUtilities.RandomDouble() * 0.02f));
                return;
            }
        }        
    }

}
