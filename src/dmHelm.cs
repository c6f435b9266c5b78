/*
 * Models a hat-type armor item with up to three resource bonuses: mana cost reduction, stamina
 * cost reduction and base health increase. Each bonus starts as text, taken from an entity
 * definition or copied from an archetype. After creation it is parsed into a float and nudged by a
 * dice roll. The floats drive the tooltip strings, stacking checks and the save data. Saving and
 * loading both handle the helm element before the base armor data, in the same field order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System.Windows.Forms;
using System.Media;
using System.Linq.Expressions;

namespace DungeonMans
{
	public class dmHelm : dmArmor
	{
		/// <summary>
		/// Raw bonus text, held until PostCreateCleanup parses it; values from a definition are
		/// lowercased.
		/// </summary>
		string strManaCostReduction;
		string strStamCostReduction;
		string strBaseHealthIncrease;
		public float fManaCostReduction;
		public float fStamCostReduction;
		public float fBaseHealthIncrease;

		public dmHelm() : base()
		{
		}
		public override void InitFromArchetype(dmObject _arc)
		{
			// The cast throws if the archetype is not a dmHelm.
			dmHelm arc = (dmHelm)_arc;
			this.strManaCostReduction = arc.strManaCostReduction;
			this.strStamCostReduction = arc.strStamCostReduction;
			this.strBaseHealthIncrease = arc.strBaseHealthIncrease;
			base.InitFromArchetype(_arc);
		}
		public override void PostCreateCleanup()
		{
			base.PostCreateCleanup();
			// Parsing runs here, after base cleanup, so each created item rolls its own variation
			// instead of sharing the archetype's numbers.
			this.SetNewHatStats(this.strManaCostReduction, this.strStamCostReduction, this.strBaseHealthIncrease);
		}
		public void SetNewHatStats(string newMana, string newStam, string newHealth)
		{
			this.strManaCostReduction = newMana;
			this.strStamCostReduction = newStam;
			this.strBaseHealthIncrease = newHealth;

			// A null or empty string leaves the matching float unchanged, which is zero on a new
			// item.
			if (!string.IsNullOrEmpty(this.strManaCostReduction)) {
				this.fManaCostReduction = GetTweakedHatStat(this.strManaCostReduction);
			}
			if (!string.IsNullOrEmpty(this.strStamCostReduction)) {
				this.fStamCostReduction = GetTweakedHatStat(this.strStamCostReduction);
			}
			if (!string.IsNullOrEmpty(this.strBaseHealthIncrease)) {
				this.fBaseHealthIncrease = GetTweakedHatStat(this.strBaseHealthIncrease);
			}
			return;
		}
		private float GetTweakedHatStat(string strStat)
		{
			float stat = dmUtilities.GetFloatValue(strStat);
			// A roll under 33 lowers the stat by 0.01, one over 80 raises it by 0.01, and 33 to 80
			// leave it as is; for example "0.05" with a roll of 90 becomes 0.06, shown as 6%.
			int iroll = dmUtilities.RollDice("1d100");

			if (iroll < 33) stat = stat - .01f;
			if (iroll > 80) stat = stat + .01f;

			return stat;
		}
		public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
		{
			#region MainDataForWrite
			writer.WriteStartElement("dmHelm");
			// The reader skips this element before the stats, and the stat order stam, mana,
			// health must match ReadItemFromSaveGame.
			writer.WriteElementString("nullValue", "s");

			// possibly-changed item stats
			writer.WriteElementString("stam", this.fStamCostReduction.ToString());
			writer.WriteElementString("mana", this.fManaCostReduction.ToString());
			writer.WriteElementString("health", this.fBaseHealthIncrease.ToString());
			#endregion

			writer.WriteEndElement();

			base.WriteItemToSaveGame(writer);
		}
		public override void ReadItemFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
		{
			if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmHelm") {
				reader.Read();

				#region MainDataForRead
				// Consumes the nullValue element so that the next read lands on the stamina value.
				object tempObj = reader.ReadElementContentAsString();
				int itemVersionInSaveFile = (int)dmUtilities.theGame.Global_ItemVersionInSaveFile;
				// Stats are read only when the save's item version is 1 or higher; if a read fails
				// partway, the remaining floats keep their values and the error is swallowed.
				if (itemVersionInSaveFile >= 1) {
					try {
						// possibly-changed item stats
						this.fStamCostReduction = dmUtilities.GetFloatValue(reader.ReadElementContentAsString());
						this.fManaCostReduction = dmUtilities.GetFloatValue(reader.ReadElementContentAsString());
						this.fBaseHealthIncrease = dmUtilities.GetFloatValue(reader.ReadElementContentAsString());
					}
					catch {
					}
				}
				#endregion

				// Closes the dmHelm element so the base class starts reading at its own data.
				reader.ReadEndElement();
			}
			base.ReadItemFromSaveGame(reader, theGame);
		}
		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string strKey = null;
			string strValue = null;

			// Keys are matched case-insensitively, and unrecognised keys are ignored here before
			// the whole definition goes to the base class.
			def.ResetCounter();
			while (def.GetKeyAndValue(ref strKey, ref strValue)) {
				strKey = strKey.ToLowerInvariant();
				switch (strKey) {
					case "stamcostreduction":
						this.strStamCostReduction = strValue.ToLowerInvariant();
						break;
					case "manacostreduction":
						this.strManaCostReduction = strValue.ToLowerInvariant();
						break;
					case "healthbonus":
						this.strBaseHealthIncrease = strValue.ToLowerInvariant();
						break;
				}
				def.Advance();
			}
			base.BuildFromEntityDef(def);
		}
		protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
		{
			strType = "Hat";
			int bonusTotal = 0;
			int bonusesAdded = 0;
			// Each nonzero stat overwrites the big number and caption, so a single bonus shows its
			// own values.
			if (this.fStamCostReduction != 0f) {
				// Scales the fraction to a whole percent, so 0.06 becomes 6.
				int bonus = Convert.ToInt32((this.fStamCostReduction * 100f));
				bonusTotal += bonus;
				strBigNumber = bonus.ToString() + "%";
				bonusesAdded++;
				strData = "Reduced Stamina cost for powers";
			}
			if (this.fManaCostReduction != 0f) {
				strBigNumber = Convert.ToInt32((this.fManaCostReduction * 100f)).ToString() + "%";
				int bonus = Convert.ToInt32((this.fManaCostReduction * 100f));
				bonusTotal += bonus;
				strBigNumber = bonus.ToString() + "%";
				bonusesAdded++;
				strData = "Reduced Mana cost for powers";
			}
			if (this.fBaseHealthIncrease != 0f) {
				strBigNumber = Convert.ToInt32((this.fBaseHealthIncrease * 100f)).ToString() + "%";
				int bonus = Convert.ToInt32((this.fBaseHealthIncrease * 100f));
				bonusTotal += bonus;
				strBigNumber = bonus.ToString() + "%";
				bonusesAdded++;
				strData = "Increased base Health";
			}
			// With two or more bonuses the display becomes their integer average, so stamina 5 and
			// mana 2 total 7 and show "3%".
			if (bonusesAdded > 1) {
				strBigNumber = (bonusTotal / bonusesAdded).ToString() + "%";
				strData = "Various resources bonus";
			}
			return 0;
		}
		public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
		{
			int totalDataAdded = 0;
			if (this.fBaseHealthIncrease != 0f) {
				strData[index++] = (Convert.ToInt32((this.fBaseHealthIncrease * 100f)).ToString() + "% Increased base Health");
				totalDataAdded++;
			}
			if (this.fManaCostReduction != 0f) {
				strData[index++] = (Convert.ToInt32((this.fManaCostReduction * 100f)).ToString() + "% Reduced Mana cost for powers");
				totalDataAdded++;
			}
			if (this.fStamCostReduction != 0f) {
				strData[index++] = (Convert.ToInt32((this.fStamCostReduction * 100f)).ToString() + "% Reduced Stamina cost for powers");
				totalDataAdded++;
			}
			// A lone bonus is already shown by the primary strings, so its line is cleared and
			// index steps back for the base class to reuse that slot.
			if (totalDataAdded == 1) {
				strData[--index] = null;
			}
			return base.GetItemDataSecondaryStrings_Internal(ref strData, index);
		}
		public override bool CanStackWith(dmItem otherItem)
		{
			// Non-helm items that the base class allows to stack pass, while helms also need all
			// three floats to match exactly.
			if (base.CanStackWith(otherItem)) {
				dmHelm otherItemAsHelm = otherItem as dmHelm;
				if (otherItemAsHelm == null) {
					return true;
				}
				if (otherItemAsHelm.fBaseHealthIncrease == this.fBaseHealthIncrease && otherItemAsHelm.fStamCostReduction == this.fStamCostReduction && otherItemAsHelm.fManaCostReduction == this.fManaCostReduction) {
					return true;
				}
			}
			return false;
		}
		public override void UnleashItem(int iRank)
		{
			base.UnleashItem(iRank);

			this.iBonusUnleashedHealth = 0;
			if (this.fBaseHealthIncrease != 0) {
				// The assumed armor health for the rank is scaled by 0.09 plus 0.02 times a random
				// double; with 100 and a random value of 0.5 this gives 10.
				this.iBonusUnleashedHealth = (int)(dmFiniteDungeon.GetAssumedUnleashedHealthBonusFromArmorForRank(iRank) * (.09f + (float)dmUtilities.RandomDouble() * .02f));
			}
			if (this.fStamCostReduction != 0f) {
				// For example, unleashed rank 3 at tier 2 gives 0.06 + (-0.02 + 0.02) = 0.06.
				this.fBonusUnleashedStamina = .02f * this.iUnleashedRank + (-.02f + .01f * this.itemTier);
			}
			if (this.fManaCostReduction != 0f) {
				this.fBonusUnleashedMana = .02f * this.iUnleashedRank + (-.02f + .01f * this.itemTier);
			}
		}
	}
}
