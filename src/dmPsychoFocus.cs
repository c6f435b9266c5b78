/*
 * Implements a neck item whose power follows the hero's psychomanser mastery rank and the number
 * of empty hands. RecalculateStatsIfNecessary reads the rank and renames the item when it changes.
 * It then counts hands holding a dmFist, sets the stat bonuses, and asks the hero to recalculate
 * stats when the rank or hand count changed. Enchantments live in a true list, but while the item
 * is equipped with no empty hands the magicModifiers property returns a separate empty list, so
 * they stop applying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmPsychoFocus : dmNeck
    {
        private int iLastRecordedPsychoRank;
        private int iLastEmptyHands;
        private int iNumberOfEmptyHands;

        /// <summary>
        /// The enchantments the item actually has; these are saved and loaded directly.
        /// </summary>
        private List<dmMagicModifier> _trueMMList;
        /// <summary>
        /// Returned in place of the true list when equipped with no empty hands; cleared after
        /// loading.
        /// </summary>
        private List<dmMagicModifier> _emptyMMList;

        public dmPsychoFocus()
        {
            _trueMMList = new List<dmMagicModifier>();
            _emptyMMList = new List<dmMagicModifier>();
            bIsIdentified = true;
        }

        public override List<dmMagicModifier> magicModifiers
        {
            get
            {
                // Reading and writing go to different lists: the getter may return the empty list,
                // but the setter always replaces the true list.
                return iNumberOfEmptyHands == 0 && bEquipped ? _emptyMMList : _trueMMList;
            }
            set
            {
                _trueMMList = value;
            }
        }

        public override void RecalculateStatsIfNecessary()
        {
            base.RecalculateStatsIfNecessary();

            dmHero hero = dmUtilities.theGame.dungeonMans;

            if (hero == null)
                return;

            int iTempLastRank;
            // TryGetValue leaves the rank at 0 when the hero has no psychomanser entry.
            hero.ranksPerMastery.TryGetValue("psychomanser", out iTempLastRank);

            bool bRankChanged = iTempLastRank != iLastRecordedPsychoRank;
            if (bRankChanged)
            {
                iLastRecordedPsychoRank = iTempLastRank;
                GenerateName();
            }

            iNumberOfEmptyHands = 0;

            // Only a dmFist in a hand slot counts as an empty hand, giving a count of 0, 1 or 2.
            if (hero.equippedItems[(int)ESlot.ES_RightHand] is dmFist)
            {
                iNumberOfEmptyHands++;
            }
            if (hero.equippedItems[(int)ESlot.ES_LeftHand] is dmFist)
            {
                iNumberOfEmptyHands++;
            }


            CalculateStatBonuses();

            // The hero recalculation runs only when the hand count or rank differs from the last
            // recorded values, not on every call.
            if (iNumberOfEmptyHands != iLastEmptyHands ||
                bRankChanged)
            {
                iLastRecordedPsychoRank = iTempLastRank;
                iLastEmptyHands = iNumberOfEmptyHands;

                hero.RecalculateStats();
            }
        }

        private void CalculateStatBonuses()
        {
            int iBonus = 0;

            // Bonus per empty hand by rank: 9 gives 6, 6 to 8 give 3, 3 to 5 give 1, and below 3
            // gives 0. For example, rank 7 with two fists gives +6 to each of the first four
            // stats, and the item's magic plus equals the rank.
            if (iLastRecordedPsychoRank == 9)
            {
                iBonus = iNumberOfEmptyHands * 6;
            }
            else if (iLastRecordedPsychoRank >= 6)
            {
                iBonus = iNumberOfEmptyHands * 3;
            }
            else if (iLastRecordedPsychoRank >= 3)
            {
                iBonus = iNumberOfEmptyHands;
            }

            for (int i = 0; i < 4; i++)
            {
                statBonuses[i] = iBonus;
            }

            iMagicPlusToItem = iLastRecordedPsychoRank;
        }

        private void GenerateName()
        {
            string strPrefix = dmUtilities.GetPsychomansyStringsFromRank(iLastRecordedPsychoRank);

            this.Name = strPrefix + "'s Psychofocus";
        }

        public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {

            // When equipped with no empty hands, only the warning is shown and the stat and base
            // lines are skipped. When unequipped, the warning is followed by the usual lines.
            if (iNumberOfEmptyHands <= 0)
            {
                if (bEquipped)
                {
                    strData[index++] = "^1This focus provides no power without at least one empty hand.^7";
                    return index;
                }
                else
                    strData[index++] = "^1Enchantments on this item will not function if you do not have at least one empty hand.^7";
            }
            else
            {
                strData[index++] = "Enchantments on this item will be applied to your ^3Fist^7 attacks.";
            }

            for (int i = 0; i < 4; i++)
            {
                if (statBonuses[i] > 0)
                    strData[index++] = @"^5+" + statBonuses[i].ToString() + @" " + dmUtilities.GetStatName((CharacterStat)i) + @"^7";
            }


            return base.GetItemDataSecondaryStrings_Internal(ref strData, index);
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData,
            dmItem comparisonItem)
        {
            strType = "Psychofocus";
            strBigNumber = "";
            strData = "As you train more ^2Psychomansy^7 Masteries, this item grows in power.";

            return 3;
        }

        public override int GetItemTier()
        {
            // Rank 0 or 1 gives tier 1, and rank 8 or 9 gives tier 5.
            return iLastRecordedPsychoRank / 2 + 1;
        }

        public override dmMagicModifier AddEnchantment(dmMagicModifier mm)
        {
            // Before the game is loaded, the base class handles the enchantment. Afterwards, it
            // goes straight into the true list, marking the item magic and tinting a white magic
            // effect cyan.
            if (dmUtilities.theGame.bGameNotLoadedYet)
            {
                displayMagicModifier = null;

                base.AddEnchantment(mm);

                return mm;
            }

            _trueMMList.Add(mm);
            bIsMagic = true;

            if (sprite.magicEffectDrawColor == Color.White)
                sprite.magicEffectDrawColor = EvlatroColor.Cyan;

            displayMagicModifier = null;

            return mm;
        }

        public override string GetName()
        {
            // Pretends both hands are empty during the base call so the magicModifiers getter
            // yields the true list, then restores the real count.
            int iOldEmptyHands = iNumberOfEmptyHands;

            iNumberOfEmptyHands = 2;
            string strRetVal = base.GetName();
            iNumberOfEmptyHands = iOldEmptyHands;

            return strRetVal;
        }

        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmPsychoFocus");
            // Writes the modifier count, then one magicmodifier element per modifier, by archetype
            // name.
            writer.WriteElementString("num_truemagicmods", this._trueMMList.Count.ToString());
            if (_trueMMList.Count > 0)
            {
                foreach (var mm in _trueMMList)
                {
                    writer.WriteElementString("magicmodifier", mm.ArchetypeName);
                }
            }

            writer.WriteEndElement();

            base.WriteItemToSaveGame(writer);
        }
        
        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmPsychoFocus")
            {
                reader.Read();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    if (reader.Name == "num_truemagicmods")
                    {
                        int iNumMods = reader.ReadElementContentAsInt();

                        // Reads as many following elements as the count says. All of them are
                        // consumed, but only the first nine (i from 0 to 8) can be kept, and
                        // modifiers named in strEntityDefMagicMods are skipped.
                        for (int i = 0; i < iNumMods; i++)
                        {
                            string strKey = reader.ReadElementContentAsString();

                            if (i > 8) continue;

                            dmMagicModifier newModifier;
                            if (strEntityDefMagicMods == null || !strEntityDefMagicMods.Contains(strKey))
                            {
                                newModifier = (dmMagicModifier)theGame.GetGameSystemDataArchetype(strKey);
                                _trueMMList.Add(newModifier);
                            }
                        }
                    }
                    else
                    {
                        reader.ReadElementContentAsString();
                    }
                }

                reader.ReadEndElement();
            }

            base.ReadItemFromSaveGame(reader, theGame);

            // Runs after the base read, leaving the empty list with no entries.
            _emptyMMList.Clear();
        }
    }
}
