/*
 * Defines the neck and ring trinkets. A generated ring rolls a sprite index, a tier from threat
 * level, stat bonuses and one enchantment prefix. Its name comes from the tier plus a suffix
 * chosen by which stats are boosted. A save stores the sprite index and four bonuses. On load,
 * PostLoadCleanup rebuilds the sprite and name from them when a sprite index is present.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml;

namespace DungeonMans
{
    public class dmNeck : dmTrinket
    {
       
        public override string GetItemDataString()
        {
            return "";
        }
    }


    public class dmRing : dmTrinket
    {
        public int iRingSpriteOverrideIdx;

        public override string GetItemDataString()
        {
            return "Ring";
        }

        public override int GetItemTier()
        {
            // Legendary rings report tier 5 regardless of the rolled tier.
            if (bLegendary)
                return 5;   // always five stars!
            return base.GetItemTier();
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = GetItemDataString();
            strData = GetDescription();
            strBigNumber = "";
            // The renderer is used for its returned line count at width 160. Wrapped lines beyond
            // three are returned, so 5 lines give 2.
            int lineCount = dmUtilities.theGame.theRenderer.DrawWordWrappedString(strData, new Vector2(0,0), 160, true);

            if (lineCount > 3)
                return lineCount - 3;
            return 0;
        }

        public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {
            if (!bIsIdentified)
                return base.GetItemDataSecondaryStrings_Internal(ref strData, index);

            // Each positive bonus writes one line and advances index, and the base call continues
            // from there. The result is the base count plus the lines added here, so bonuses
            // {2,0,0,1} add 2. Unidentified rings list no stats.
            int tmpIndex = index;
            for (int i = 0; i < 4; ++i)
            {
                if (statBonuses[i] > 0)
                    strData[index++] = "^5+" + statBonuses[i] + " " + dmUtilities.GetStatName((CharacterStat)i) + "^7";
            }
            return base.GetItemDataSecondaryStrings_Internal(ref strData, index) + index - tmpIndex;
        }

        public override bool CanStackWith(dmItem otherItem)
        {
            return base.CanStackWith(otherItem);
        }

        public void GenerateRingName()
        {
            string tierName = dmArmory.GetElementNameForTier(itemTier);
            Name = tierName + " Ring";
            unidName = Name;
            // Encodes which stats are positive as decimal digits: index 0 adds 1, index 1 adds 10,
            // index 2 adds 100 and index 3 adds 1000. Bonuses {3,0,3,0} give 101, which selects
            // the suffix; with no positive stat there is no suffix.
            int uniqueVal = 0;
            int inckrementor = 1;
            for (int i = 0; i < 4; ++i)
            {
                if (statBonuses[i] > 0)
                    uniqueVal += inckrementor;
                inckrementor *= 10;
            }
            if (uniqueVal > 0)
            {
                string TierSuffix = dmUtilities.GetTableEntry("ring_stat_suffix_name_tables", uniqueVal, (System.Random)null); // stat suffixes are the same for each tier, can't see it mattering
                Name = Name + " of " + TierSuffix;
            }
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            // Generated rings always have an index from 1 to 10, so they are rebuilt here. A ring
            // with index 0 keeps its loaded sprite and name.
            if (iRingSpriteOverrideIdx > 0)
            {
                AssignRingSprite();
                GenerateRingName();
            }
        }

        private void AssignRingSprite()
        {
            // Single digits are zero-padded, so 7 gives "ring_07" and 10 gives "ring_10".
            if (iRingSpriteOverrideIdx < 10)
                AssignSprite("ring_0" + iRingSpriteOverrideIdx);
            else
                AssignSprite("ring_" + iRingSpriteOverrideIdx);
        }

        private void CreateRingStatBonuses()
        {
            // The main stat gets the tier, plus 1 above tier 2 and another 1 above tier 4: tier 1
            // gives 1, tier 3 gives 4 and tier 5 gives 7.
            int iUniqueStat = dmUtilities.RollDice("1d4-1"); // stat index from 0 to 3
            statBonuses[iUniqueStat] = itemTier;
            if (itemTier > 2) // +1 stat at tier 3
                ++statBonuses[iUniqueStat];
            if (itemTier > 4) // +1 stat at tier 5
                ++statBonuses[iUniqueStat];

            // From tier 3 up, a 1d100 roll under 50 adds a second stat at the plain tier value.
            // The loop rerolls until that stat differs from the main one.
            if (itemTier > 2 && dmUtilities.RollDice("1d100") < 50)
            {
                int iSecondaryStat = dmUtilities.RollDice("1d4-1");
                while (iSecondaryStat == iUniqueStat)
                    iSecondaryStat = dmUtilities.RollDice("1d4-1");
                statBonuses[iSecondaryStat] = itemTier;
            }
        }

        public void GenerateRingStats(int iThreatLevel)
        {
            iRingSpriteOverrideIdx = dmUtilities.RollDice("1d10");
            AssignRingSprite();

            int Tier;
            // Threat below 5 gives tier 1, 5 to 7 tier 2, 8 to 10 tier 3, 11 to 13 tier 4, and 14
            // or more tier 5. For example, threat 9 gives tier 3.
            if (iThreatLevel < 5)
                Tier = 1;
            else if (iThreatLevel < 8)
                Tier = 2;
            else if (iThreatLevel < 11)
                Tier = 3;
            else if (iThreatLevel < 14)
                Tier = 4;
            else
                Tier = 5;
            itemTier = Tier;

            CreateRingStatBonuses();
            GenerateRingName();

            // With n fixed at 1 the loop runs once, adding one prefix from the tier's table, for
            // example "ring_prefixes_03".
            for (int n = 1, v = 0; v < n; ++v)
            {
                String prefixForTier = dmUtilities.RollOnTable("ring_prefixes_0" + Tier, 0);
                AddEnchantment(prefixForTier);
            }
        }

        /// <summary>
        /// Stat arguments are in the order strength, skill, cyriro, science, so cyriro goes to index 3
        /// and science to index 2.
        /// </summary>
        public void ForceRingStats(int tier, int str, int skl, int cyriro, int sci, int iNumPrefixes = -1)
        {
            // Sets only bonuses and tier; the sprite index and name are not touched here.
            statBonuses[0] = str;
            statBonuses[1] = skl;
            statBonuses[3] = cyriro;
            statBonuses[2] = sci;
            itemTier = tier;

            // The default of -1 adds no prefixes; each prefix is drawn from the table for the
            // given tier.
            for (int n = 0; n < iNumPrefixes; ++n)
            {
                String prefixForTier = dmUtilities.RollOnTable("ring_prefixes_0" + itemTier, 0);
                AddEnchantment(prefixForTier);
            }
        }

        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmRing");

            writer.WriteElementString("spriteoverrideidx", iRingSpriteOverrideIdx.ToString());
            for (int i = 0; i < 4; ++i)
                writer.WriteElementString("statbonus_" + i, statBonuses[i].ToString());

            writer.WriteEndElement();

            base.WriteItemToSaveGame(writer);
        }

        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Only items at or after the rings item version with a dmRing element parse this
            // block. Unknown child elements are read and discarded until the dmRing end tag.
            if (itemVersion >= DungeonmansItemVersions.itemVersion_rings && reader.NodeType == XmlNodeType.Element && reader.Name == ("dmRing"))
            {
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case "spriteoverrideidx": iRingSpriteOverrideIdx = reader.ReadElementContentAsInt(); ; break;
                        case "statbonus_0": statBonuses[0] = reader.ReadElementContentAsInt(); break;
                        case "statbonus_1": statBonuses[1] = reader.ReadElementContentAsInt(); break;
                        case "statbonus_2": statBonuses[2] = reader.ReadElementContentAsInt(); break;
                        case "statbonus_3": statBonuses[3] = reader.ReadElementContentAsInt(); break;
                        default: reader.ReadElementContentAsString(); break;
                    }
                }
                reader.ReadEndElement();
            }
            base.ReadItemFromSaveGame(reader, theGame);
        }
    }

}
