/*
 * Holds one crafting blueprint: the base gear archetype to craft, the amount of each metal it
 * needs, the hammer upgrades it needs, the enchantments for the crafted item and the item's
 * display name. GenerateBrandNewBlueprintData fills every field by rolling on tables, and the
 * threat level sets the metals, the bonus and which tables are used. WriteToSaveGame and
 * ReadFromSaveGame store the fields as a sequence of XML elements that is read back by position,
 * so both methods must keep the same element order. CanEquipItemInBlueprint checks the copied info
 * flags against the current player's proficiencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    public class dmBlueprintData
    {
        // Read from table
        public string strBaseGearRequired;
        /// <summary>
        /// Indexed by MetalType and sized MT_NumMetals; serialization writes and reads exactly that
        /// many entries, including zeros.
        /// </summary>
        public int[] metalRequired;
        public List<string> hammerUpgradesRequired;
        public List<string> enchantmentsToPlaceOnCraftedItem;
        public string strNameOfCraftedItem;

        // Read from BaseGear
        public int iBaseItemBonus;
        /// <summary>
        /// Bit flags copied from the base archetype; CanEquipItemInBlueprint requires every set bit
        /// here to also be set in the player's proficiency mask.
        /// </summary>
        public UInt64 itemInfoFlags;
        public string itemInfoString;

        public void WriteToSaveGame(EvlatroWriter_XML w)
        {
            w.WriteStartElement("blueprint");
            w.WriteElementString("basegear", strBaseGearRequired);
            w.WriteElementString("name", strNameOfCraftedItem);
            w.WriteElementString("bonus", iBaseItemBonus.ToString());
            w.WriteElementString("infoflags", itemInfoFlags.ToString());

            // One element per metal slot, even when the amount is zero, so the reader can read a
            // fixed count with no stored length.
            for (int i = 0; i < (int)MetalType.MT_NumMetals; ++i)
            {
                w.WriteElementString("metal_" + i.ToString(), metalRequired[i].ToString());
            }

            // The count goes before the entries so the reader knows how many hammer elements
            // follow; the enchantment list below uses the same scheme.
            w.WriteElementString("hammers", hammerUpgradesRequired.Count.ToString());
            for (int i = 0; i < hammerUpgradesRequired.Count; ++i)
            {
                w.WriteElementString("hammer_" + i.ToString(), hammerUpgradesRequired[i]);
            }

            w.WriteElementString("chants", enchantmentsToPlaceOnCraftedItem.Count.ToString());
            for (int i = 0; i < enchantmentsToPlaceOnCraftedItem.Count; ++i)
            {
                w.WriteElementString("chant_" + i.ToString(), enchantmentsToPlaceOnCraftedItem[i]);
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// Reads elements by position and ignores their names, so the sequence must match
        /// WriteToSaveGame exactly. The reader is expected to sit on the blueprint start element.
        /// </summary>
        public void ReadFromSaveGame(System.Xml.XmlReader r)
        {
            r.ReadStartElement();
            strBaseGearRequired = r.ReadElementContentAsString();
            strNameOfCraftedItem = r.ReadElementContentAsString();
            iBaseItemBonus = r.ReadElementContentAsInt();
            // The flags were written as decimal text of a UInt64, so they are parsed as UInt64
            // rather than read as an int, which could overflow.
            itemInfoFlags = UInt64.Parse(r.ReadElementContentAsString());

            metalRequired = new int[(int)MetalType.MT_NumMetals];
            for (int i = 0; i < (int)MetalType.MT_NumMetals; ++i)
            {
                metalRequired[i] = r.ReadElementContentAsInt();
            }

            hammerUpgradesRequired = new List<string>();
            int c = r.ReadElementContentAsInt();
            for (int i = 0; i < c; ++i)
            {
                hammerUpgradesRequired.Add(r.ReadElementContentAsString());
            }

            enchantmentsToPlaceOnCraftedItem = new List<string>();
            c = r.ReadElementContentAsInt();
            for (int i = 0; i < c; ++i)
            {
                enchantmentsToPlaceOnCraftedItem.Add(r.ReadElementContentAsString());
            }
            r.ReadEndElement();

            // After loading, each hammer upgrade id containing "mm_dark" is replaced with
            // "mm_bleed_01". This runs after the end element, so it changes only the in-memory
            // list and not the reader's position.
            for (int i = 0; i < hammerUpgradesRequired.Count; ++i)
            {
                if (hammerUpgradesRequired[i].Contains("mm_dark"))
                {
                    hammerUpgradesRequired[i] = "mm_bleed_01";
                }
            }
        }

        /// <summary>
        /// Saves the global bNoTableDiving flag, forces it to false for the rolls and restores it
        /// at the end, so the caller sees the flag unchanged.
        /// </summary>
        public void GenerateBrandNewBlueprintData(int iThreatLevel)
        {

            bool bLastTableDive = dmUtilities.bNoTableDiving;
            dmUtilities.bNoTableDiving = false;

            // do all rolls on blueprint tables to generate the result of the blueprint
            string strWhatBaseGearTable = dmUtilities.GetTableEntry("generic_master_blueprint_table", iThreatLevel);
            // Two-stage roll: the master table, keyed by threat level, names a base-gear table,
            // and rolling on that table gives the archetype name.
            strBaseGearRequired = dmUtilities.RollOnTable(strWhatBaseGearTable, 0);

            dmItem eBaseItem = dmUtilities.theGame.GetItemArchetype(strBaseGearRequired);
            itemInfoFlags = eBaseItem.itemInfoFlags;

            metalRequired = new int[(int)MetalType.MT_NumMetals];
            metalRequired[(int)MetalType.MT_Quensteel] = dmUtilities.RollDice("2d100+150");

            iBaseItemBonus = 4;

            // table that specifies which enchantment tables to use
            int iTableSpecifier = 1;

            // The tiers apply in order and build on each other. At threat 9–11: Quensteel plus
            // Seraphium, bonus 5, tables _02. At 12–14: Quensteel is zeroed and Seraphium plus
            // Dreadmail remain, bonus 6. At 15 and up: only Dreadmail and Pulsemetal remain, bonus
            // 7, tables _03. Example: threat 13 gives Seraphium and Dreadmail, bonus 6, specifier
            // 2.
            if (iThreatLevel > 8)
            {
                metalRequired[(int)MetalType.MT_Seraphium] = dmUtilities.RollDice("2d100+75");
                iBaseItemBonus = 5;
                iTableSpecifier = 2;
            }

            if (iThreatLevel > 11)
            {
                metalRequired[(int)MetalType.MT_Quensteel] = 0;
                metalRequired[(int)MetalType.MT_Dreadmail] = dmUtilities.RollDice("2d10+30");
                iBaseItemBonus = 6;
                iTableSpecifier = 2;
            }

            if (iThreatLevel >= 15)
            {
                metalRequired[(int)MetalType.MT_Quensteel] = 0;
                metalRequired[(int)MetalType.MT_Seraphium] = 0;
                metalRequired[(int)MetalType.MT_Pulsemetal] = dmUtilities.RollDice("2d10+30");
                iBaseItemBonus = 7;
                iTableSpecifier = 3;
            }

            int iNumEnchants = 1;

            // From threat 18, weapons roll each of their two tables twice. Armor always gets a
            // single table, whatever this count is.
            if (iThreatLevel >= 18)
            {
                iNumEnchants = 2;
            }

            List<string> lenchTables = new List<string>();

            string strBlueprintNameTable = "blueprint_item_name_weapon";
            // Armor is detected by the substring "armor" in the archetype name; any other
            // archetype is treated as a weapon.
            if (strBaseGearRequired.Contains("armor"))
            {
                lenchTables.Add("blueprint_enchantment_table_armor_01");
                strBlueprintNameTable = "blueprint_item_name_armor";
            }
            else
            {
                for (int i = 0; i < iNumEnchants; ++i)
                {
                    // Table names get the specifier as a suffix, for example specifier 2 gives
                    // "blueprint_enchantment_table_weapon_damage_02".
                    lenchTables.Add("blueprint_enchantment_table_weapon_damage_0" + iTableSpecifier);
                    lenchTables.Add("blueprint_enchantment_table_weapon_stats_0" + iTableSpecifier);
                }
            }

            enchantmentsToPlaceOnCraftedItem = new List<string>();
            hammerUpgradesRequired = new List<string>();

            foreach (string tbl in lenchTables)
            {
                string tmp = dmUtilities.RollOnTable(tbl, 0);
                // Each roll result is "enchantment" or "enchantment,hammer". The first part is
                // always added; the second is added only when it is present and non-empty, so the
                // hammer list can be shorter than the enchantment list.
                string[] splits = tmp.Split(',');
                enchantmentsToPlaceOnCraftedItem.Add(splits[0]);

                if (splits.Length > 1 && !string.IsNullOrEmpty(splits[1]))
                {
                    hammerUpgradesRequired.Add(splits[1]);
                }
            }
  
            dmGame theGame = dmUtilities.theGame;
            strNameOfCraftedItem = dmUtilities.RollOnTable(strBlueprintNameTable, 0);
            dmUtilities.bNoTableDiving = bLastTableDive;
        }

        /// <summary>
        /// Returns false when no player exists yet. Flags of 0 always pass, because 0 masked with
        /// any mask is still 0.
        /// </summary>
        public bool CanEquipItemInBlueprint()
        {
            // in case we use this before initializing our game
            if (dmUtilities.theGame.dungeonMans == null)
                return false;

            // all flags of the item type are in our proficiency list
            return ((dmUtilities.theGame.dungeonMans.proficientEquippableTypes & itemInfoFlags) == itemInfoFlags);
        }

        /// <summary>
        /// Wraps the name in ^l and ^7 codes for display. An empty name is permanently replaced in
        /// the field with a placeholder, so a later save writes the placeholder.
        /// </summary>
        public string GetItemName()
        {
            // fixing old save issues
            if (string.IsNullOrEmpty(strNameOfCraftedItem))
            {
                strNameOfCraftedItem = ("No name, whoops!");
            }

            return "^l" + strNameOfCraftedItem + "^7";
        }

        public string GetItemNameNoGlowing()
        {
            // fixing old save issues
            if (string.IsNullOrEmpty(strNameOfCraftedItem))
            {
                strNameOfCraftedItem = ("No name, whoops!");
            }

            return strNameOfCraftedItem;
        }

        /// <summary>
        /// Returns null when no base gear is set.
        /// </summary>
        public dmItem GetBaseItemArchetype()
        {
            // get the base item that this wants to make
            dmGame theGame = dmUtilities.theGame;
            dmItem itemCrafted = null;
            if (!string.IsNullOrEmpty(strBaseGearRequired))
            {
                itemCrafted = theGame.GetItemArchetype(strBaseGearRequired);
            }
            return itemCrafted;
        }
    }
}
