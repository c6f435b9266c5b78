/*
 * Armor items: reads armor-only keys from an entity definition or copies them from an archetype,
 * then lets the equippable base handle the shared stats. It also builds the tooltip strings for
 * the item. The main line shows armor and dodge, each raised by the magic plus, and the signed
 * difference against another armor piece when one is given. The secondary lines add the
 * light-armor health-to-shield bonus before the base lines. Unleashing sets a health bonus from
 * the unleashed rank.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public class dmArmor : dmEquippable
	{
		public int iRangedAttackArmorValue; // reduces quality of attacks from ranged weapons
		public int iReduceCriticalHitChance = 0; // how much we reduce the chance of recieving a critical hit by

		public dmArmor()
		{
		}

		public override void InitFromArchetype(dmObject _arc)
		{
			// The cast throws InvalidCastException unless the archetype is a dmArmor. The base
			// copy of the shared equippable fields runs after the armor fields are set.
			dmArmor arc = (dmArmor)_arc;
			iRangedAttackArmorValue = arc.iRangedAttackArmorValue;
			iReduceCriticalHitChance = arc.iReduceCriticalHitChance;

			base.InitFromArchetype(_arc);
		}

		public override void BuildFromEntityDef(dvDefInfo def )
		{
			String key = null;
			String valString = null;
			// Keys are lowered before matching, and unknown keys are skipped. The base pass resets
			// the counter again and reads the same definition for its own keys.
			def.ResetCounter();
			while ( def.GetKeyAndValue( ref key, ref valString ) )
			{
				key = key.ToLowerInvariant();
				switch ( key )
				{	
					case "rangedarmorvalue":
                        iRangedAttackArmorValue = dmUtilities.GetIntValue(valString.ToLowerInvariant());
                        break;
					case "critreduction":
                        iReduceCriticalHitChance = dmUtilities.GetIntValue(valString.ToLowerInvariant());
                        break;
					default:
						break;
				}
				def.Advance();
			}

            base.BuildFromEntityDef(def);
		}

		public override String GetPickupSFX()
		{
			return "pickup_armor";
		}

		public override String GetItemDataString()
		{
			// Each set flag appends its label after the colour code, so an item with two type
			// flags shows both labels one after the other. GetCanEquipString then wraps the result
			// with "(Can't Use)" when the hero cannot equip it.
			String typeStr = "^D";
			if ((itemInfoFlags & (ulong)ItemInformation.IT_LIGHTARMOR) != 0)
			{
				typeStr += "Light 'Armor'";
			}
			if ((itemInfoFlags & (ulong)ItemInformation.IT_MEDARMOR) != 0)
			{
				typeStr += "Medium Armor";
			}
			if ((itemInfoFlags & (ulong)ItemInformation.IT_HEAVYARMOR) != 0)
			{				
				typeStr += "Real Armor";
			}
			if ((itemInfoFlags & (ulong)ItemInformation.IT_CLOTHING) != 0)
			{
				typeStr += "Clothing";
			}
			
			return GetCanEquipString(typeStr);
		}

		protected override int GetItemDataPrimaryStrings(ref String strType, ref String strBigNumber, ref String strData, dmItem comparisonItem)
		{
			// Example: armor 5, dodge 2 and plus 1, compared with armor 8, dodge 1 and plus 0,
			// gives "6/3 ^1(-2)^7 ^5(+2)^7". ^1 marks a drop and ^5 a gain, and an equal value
			// adds nothing.
			int iShieldVal = iDodgeValue + iMagicPlusToItem;
			int armorVal = iArmorValue + iMagicPlusToItem;
			
			// In hex mode only the two main numbers are written in hexadecimal; the comparison
			// deltas below use plain ToString and stay decimal.
			String hStr = (dmUtilities.theGame.bHexMode ? "X" : "");
			strType = GetItemDataString();
			strBigNumber = armorVal.ToString( hStr ) + "/" + iShieldVal.ToString(hStr);
			strData = "Armor / Dodge";

			if ( comparisonItem != null && comparisonItem is dmArmor )
			{
				var comparisonArmor = (dmArmor)comparisonItem;
				
				int comparisonArmorVal = (comparisonArmor.iArmorValue + comparisonArmor.iMagicPlusToItem);
				int armorDelta = armorVal - comparisonArmorVal;
				if ( armorDelta > 0 )
					strBigNumber += " ^5(+" + armorDelta.ToString() + ")^7";
				else if ( armorDelta < 0 )
					strBigNumber += " ^1(" + armorDelta.ToString() + ")^7";


				int comparisonShieldVal = (comparisonArmor.iDodgeValue + comparisonArmor.iMagicPlusToItem);
				int shieldDelta = iShieldVal - comparisonShieldVal;
				if ( shieldDelta > 0 )
					strBigNumber += " ^5(+" + shieldDelta.ToString() + ")^7";
				else if ( shieldDelta < 0 )
					strBigNumber += " ^1(" + shieldDelta.ToString() + ")^7";
			}

			return 0;
		}

		public override int GetItemDataSecondaryStrings_Internal(ref String[] strData, int index)
		{
			// Only light armor gets this line. The fraction from GetBonusToFromHealthToShield is
			// multiplied by 100 so it reads as a percentage.
			if ((itemInfoFlags & (ulong)ItemInformation.IT_LIGHTARMOR) != 0)
			{
				// percent of health that gets stored in shield
				strData[index++] = "Bonus to Shield from Max Health: " + (GetBonusToFromHealthToShield() * 100.0f) + "%";
			}

			return base.GetItemDataSecondaryStrings_Internal(ref strData, index);
		}

		public override void UnleashItem(int iRank )
		{
			base.UnleashItem( iRank );
			// Reads iUnleashedRank after the base unleash has run. Integer division keeps a
			// quarter and rounds down, so an assumed bonus of 50 gives 12.
			iBonusUnleashedHealth = (dmFiniteDungeon.GetAssumedUnleashedHealthBonusFromArmorForRank( iUnleashedRank ) / 4); // 25% health bonus on armor
		}

		public override float GetBonusToFromHealthToShield()
		{
			if ((itemInfoFlags & (ulong)ItemInformation.IT_LIGHTARMOR) == 0)
				return 0.0f;

			// light armor is very versitile
			float ret = 0.0f;
			// The tier picks the base fraction, and tiers outside 1–5 leave it at 0. Each magic
			// plus then adds 0.01, so a tier 3 piece at +2 gives 0.26.
			switch (itemTier)
			{
				case 1: ret = 0.07f; break;
				case 2: ret = 0.11f; break;
				case 3: ret = 0.24f; break;
				case 4: ret = 0.36f; break;
				case 5: ret = 0.48f; break;
			}
			ret += 0.01f * iMagicPlusToItem;

			return ret;
		}
	}
}
