using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
	/// <summary>
	/// What an adventure map promises about the dungeon it leads to: its name, starting threat and
	/// size, perks its monsters may carry, enchantment tables its gear rolls on, a special treasure
	/// table, items its boss must drop and the encounter table that replaces its squads. Modifiers
	/// live in the gazetteer under their id and are saved with it.
	///
	/// The random parts come from these tables when the content has them (each entry an
	/// archetype, or "none"): table_adventure_map_monster_perks (perk archetypes),
	/// table_adventure_map_weapon_enchants and table_adventure_map_armor_enchants (used as the
	/// enchant tables themselves), table_adventure_map_treasure_tables (treasure table names) and
	/// table_adventure_map_boss_drops (item archetypes).
	/// </summary>
	public class dmDungeonModifier
	{
		public const string strMonsterPerkTable = "table_adventure_map_monster_perks";
		public const string strWeaponEnchantTable = "table_adventure_map_weapon_enchants";
		public const string strArmorEnchantTable = "table_adventure_map_armor_enchants";
		public const string strTreasureTableTable = "table_adventure_map_treasure_tables";
		public const string strBossDropTable = "table_adventure_map_boss_drops";

		static readonly string[] strSizeNames = { "Tiny", "Small", "Modest", "Large", "Sprawling" };

		public int id;
		public string strDungeonName;
		public string strForcedArchetype;
		int iStartingThreat;
		int iDungeonSize;                   // 1 (tiny) to 5 (sprawling)

		public Dictionary<string, int> dictPerksToApplyToMonsters;          // perk archetype -> percent chance per monster
		public Dictionary<string, int> dictWeaponEnchantTablesToRollOn;     // enchant table -> percent chance per weapon
		public Dictionary<string, int> dictArmorEnchantTablesToRollOn;      // enchant table -> percent chance per armor
		public string strSpecialMonsterTreasureTable;
		public float fSpecialTreasureChance;
		public List<string> itemsBossMustDrop;
		public string strTableToReplaceEncountersWith = "table_adventure_map_replacement_squads";
		public List<string> listOfMapInformationToDisplay;

		public dmDungeonModifier()
		{
			dictPerksToApplyToMonsters = new Dictionary<string, int>();
			dictWeaponEnchantTablesToRollOn = new Dictionary<string, int>();
			dictArmorEnchantTablesToRollOn = new Dictionary<string, int>();
			itemsBossMustDrop = new List<string>();
			listOfMapInformationToDisplay = new List<string>();
			iDungeonSize = 1;
		}

		#region Building

		/// <summary>
		/// Rolls a whole new modifier for this threat. Bigger dungeons get more monster perks,
		/// likelier enchantments and special treasure, and more boss rewards.
		/// </summary>
		public void BuildModifierAtRandom(int iThreatLevel)
		{
			iStartingThreat = iThreatLevel;
			iDungeonSize = dmUtilities.RollDice("1d5");
			strDungeonName = RollNameFromArea("standard_dungeon_a");

			dictPerksToApplyToMonsters.Clear();
			dictWeaponEnchantTablesToRollOn.Clear();
			dictArmorEnchantTablesToRollOn.Clear();
			itemsBossMustDrop.Clear();
			strSpecialMonsterTreasureTable = null;
			fSpecialTreasureChance = 0f;

			if (TableExists(strMonsterPerkTable))
			{
				int iPerkChance = Math.Min(100, 25 + iThreatLevel * 2);
				for (int i = 0; i < iDungeonSize; i++)
				{
					string strPerk = dmUtilities.RollOnTable(strMonsterPerkTable, 0);
					if (!string.IsNullOrEmpty(strPerk) && strPerk != "none" && !dictPerksToApplyToMonsters.ContainsKey(strPerk))
					{
						dictPerksToApplyToMonsters.Add(strPerk, iPerkChance);
					}
				}
			}
			if (TableExists(strWeaponEnchantTable))
			{
				dictWeaponEnchantTablesToRollOn.Add(strWeaponEnchantTable, 10 * iDungeonSize);
			}
			if (TableExists(strArmorEnchantTable))
			{
				dictArmorEnchantTablesToRollOn.Add(strArmorEnchantTable, 10 * iDungeonSize);
			}
			if (TableExists(strTreasureTableTable))
			{
				string strTable = dmUtilities.RollOnTable(strTreasureTableTable, 0);
				if (!string.IsNullOrEmpty(strTable) && strTable != "none")
				{
					strSpecialMonsterTreasureTable = strTable;
					fSpecialTreasureChance = 0.05f * iDungeonSize;
				}
			}
			if (TableExists(strBossDropTable))
			{
				for (int i = 1; i < iDungeonSize; i++)
				{
					string strItem = dmUtilities.RollOnTable(strBossDropTable, 0);
					if (!string.IsNullOrEmpty(strItem) && strItem != "none")
					{
						itemsBossMustDrop.Add(strItem);
					}
				}
			}

			BuildMapInformation();
		}

		/// <summary>
		/// The Halloween map: a random modifier whose dungeon is named from the spooky area's
		/// naming table.
		/// </summary>
		public void BuildHalloweenModifier(int iThreatLevel)
		{
			BuildModifierAtRandom(iThreatLevel);
			string strSpookyName = RollNameFromArea("halloween_adventure_map_area");
			if (!string.IsNullOrEmpty(strSpookyName))
			{
				strDungeonName = strSpookyName;
			}
			BuildMapInformation();
			listOfMapInformationToDisplay.Insert(1, "^9Something spooky stirs within...^7");
		}

		static bool TableExists(string strTable)
		{
			return dmUtilities.allTables != null && dmUtilities.allTables.ContainsKey(strTable);
		}

		static string RollNameFromArea(string strAreaArchetype)
		{
			dmAreaData area = dmUtilities.theGame.GetNewGenerationDataArchetype(strAreaArchetype) as dmAreaData;
			if (area == null || string.IsNullOrEmpty(area.strNamingTable))
			{
				return null;
			}
			return dmUtilities.RollOnTable(area.strNamingTable, 0);
		}

		void BuildMapInformation()
		{
			listOfMapInformationToDisplay.Clear();
			listOfMapInformationToDisplay.Add("^3" + strDungeonName + "^7");
			listOfMapInformationToDisplay.Add("Threat: ^3" + iStartingThreat + "^7");
			listOfMapInformationToDisplay.Add("Size: ^3" + strSizeNames[iDungeonSize - 1] + "^7 (" + (iDungeonSize * 2) + " to " + (iDungeonSize * 2 + 1) + " floors)");

			foreach (KeyValuePair<string, int> kvp in dictPerksToApplyToMonsters)
			{
				dmPerk perk = dmUtilities.theGame.GetGameSystemDataArchetype(kvp.Key) as dmPerk;
				string strPerkName = (perk != null && !string.IsNullOrEmpty(perk.Name)) ? perk.Name : kvp.Key;
				listOfMapInformationToDisplay.Add("Monsters may be ^1" + strPerkName + "^7 (" + kvp.Value + "%)");
			}
			foreach (KeyValuePair<string, int> kvp in dictWeaponEnchantTablesToRollOn)
			{
				listOfMapInformationToDisplay.Add("Weapons found here may be enchanted (" + kvp.Value + "%)");
			}
			foreach (KeyValuePair<string, int> kvp in dictArmorEnchantTablesToRollOn)
			{
				listOfMapInformationToDisplay.Add("Armor found here may be enchanted (" + kvp.Value + "%)");
			}
			if (!string.IsNullOrEmpty(strSpecialMonsterTreasureTable))
			{
				listOfMapInformationToDisplay.Add("Monsters carry special treasure (" + (int)Math.Round(fSpecialTreasureChance * 100f) + "%)");
			}
			if (itemsBossMustDrop.Count > 0)
			{
				listOfMapInformationToDisplay.Add("The boss guards ^3" + itemsBossMustDrop.Count + "^7 special reward" + (itemsBossMustDrop.Count > 1 ? "s" : ""));
			}
		}

		#endregion

		#region Queries

		/// <summary>
		/// A fresh roll of the floor count for this size: 2-3 floors for a tiny dungeon up to
		/// 10-11 for a sprawling one.
		/// </summary>
		public int GetMaxFloorsViaRoll()
		{
			return iDungeonSize * 2 + dmUtilities.RollDice("1d2") - 1;
		}

		public int GetStartingThreat()
		{
			return iStartingThreat;
		}

		/// <summary>
		/// 1 for a tiny dungeon up to 5 for a sprawling one; bosses of bigger dungeons drop more.
		/// </summary>
		public int GetRewardIndexBasedOnDungeonSize()
		{
			return iDungeonSize;
		}

		#endregion

		#region Save Game

		public void WriteToSaveGame(EvlatroWriter_XML writer)
		{
			writer.WriteStartElement("dmDungeonModifier");
			writer.WriteElementString("id", id.ToString());
			writer.WriteElementString("name", strDungeonName);
			writer.WriteIfNotNullOrEmpty("forcedarc", strForcedArchetype);
			writer.WriteElementString("threat", iStartingThreat.ToString());
			writer.WriteElementString("size", iDungeonSize.ToString());
			writer.WriteIfNotNullOrEmpty("replacetable", strTableToReplaceEncountersWith);
			writer.WriteIfNotNullOrEmpty("treasuretable", strSpecialMonsterTreasureTable);
			writer.WriteElementString("treasurechance", fSpecialTreasureChance.ToString());
			foreach (KeyValuePair<string, int> kvp in dictPerksToApplyToMonsters)
			{
				writer.WriteElementString("perk", kvp.Key + "," + kvp.Value);
			}
			foreach (KeyValuePair<string, int> kvp in dictWeaponEnchantTablesToRollOn)
			{
				writer.WriteElementString("weaponenchant", kvp.Key + "," + kvp.Value);
			}
			foreach (KeyValuePair<string, int> kvp in dictArmorEnchantTablesToRollOn)
			{
				writer.WriteElementString("armorenchant", kvp.Key + "," + kvp.Value);
			}
			foreach (string strItem in itemsBossMustDrop)
			{
				writer.WriteElementString("bossdrop", strItem);
			}
			foreach (string strLine in listOfMapInformationToDisplay)
			{
				writer.WriteElementString("info", strLine);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads one "dmDungeonModifier" element, leaving the reader after it. Anything else at the
		/// reader's position is skipped, so a caller looping over modifiers always moves on.
		/// </summary>
		public void ReadFromSaveGame(XmlReader reader, dmGame theGame)
		{
			if (reader.NodeType != XmlNodeType.Element || reader.Name != "dmDungeonModifier")
			{
				reader.Skip();
				return;
			}

			listOfMapInformationToDisplay.Clear();
			strTableToReplaceEncountersWith = null;

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			reader.Read();
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				string strKey = reader.Name;
				string strValue = reader.ReadElementContentAsString();
				switch (strKey)
				{
					case "id": id = dmUtilities.GetIntValue(strValue); break;
					case "name": strDungeonName = strValue; break;
					case "forcedarc": strForcedArchetype = strValue; break;
					case "threat": iStartingThreat = dmUtilities.GetIntValue(strValue); break;
					case "size": iDungeonSize = Math.Max(1, Math.Min(strSizeNames.Length, dmUtilities.GetIntValue(strValue))); break;
					case "replacetable": strTableToReplaceEncountersWith = strValue; break;
					case "treasuretable": strSpecialMonsterTreasureTable = strValue; break;
					case "treasurechance": fSpecialTreasureChance = dmUtilities.GetFloatValue(strValue); break;
					case "perk": ReadChanceEntry(dictPerksToApplyToMonsters, strValue); break;
					case "weaponenchant": ReadChanceEntry(dictWeaponEnchantTablesToRollOn, strValue); break;
					case "armorenchant": ReadChanceEntry(dictArmorEnchantTablesToRollOn, strValue); break;
					case "bossdrop": itemsBossMustDrop.Add(strValue); break;
					case "info": listOfMapInformationToDisplay.Add(strValue); break;
				}
			}
			reader.ReadEndElement();
		}

		static void ReadChanceEntry(Dictionary<string, int> into, string strValue)
		{
			int comma = strValue.LastIndexOf(',');
			into[strValue.Substring(0, comma)] = dmUtilities.GetIntValue(strValue.Substring(comma + 1));
		}

		#endregion
	}
}
