/*
 * Shared state for items that can be equipped: combat stats, durability, renown progress, a level
 * requirement and equip/unequip script names. Stats come either from parsing an entity definition
 * or from copying an archetype. When parsing, info keys OR item-type flags together and other keys
 * set fields before the item base parses its own keys. The equip check uses the current hero's
 * level and proficiencies, and it drives both darkened drawing and the "(Can't Use)" label. Renown
 * XP builds up through ChangeRenownXP, which queues the item once the threshold is reached, and
 * RenownRankUp spends that XP and upgrades the item.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmEquippable : dmItem
	{
		public int requiredEquipHands; // one, two, or full.

		public int iArmorValue;
		public int iDodgeValue;
		public int iBlockValue;
		public int iParryValue;
		public int iHitValue;

		public int iMaxDurability;
		public int iRemainingDurability;

		/// <summary>
		/// These are read-only outside the class hierarchy. In this class they change through
		/// ChangeRenownXP, RenownRankUp and save loading.
		/// </summary>
		public int CurrentRenownXp { get { return currentRenownXP; } }
		protected int currentRenownXP;

		public int RenownRank { get { return renownRank; } }
		protected int renownRank;

		public String script_onEquippableEquip;
		public String script_onEquippableUnEquip;

		public int minEquipLevel = 0;

		public override void BuildFromEntityDef( dvDefInfo def )
		{
			String key = null;
			String valString = null;
			def.ResetCounter();
			while ( def.GetKeyAndValue( ref key, ref valString ) )
			{
				key = key.ToLowerInvariant();
				// Any key longer than four characters that starts with "info" adds one flag, so
				// several info keys combine. This branch advances the definition itself and skips
				// the switch.
				if ( key.Length > 4 && key.Substring(0,4) == "info" )
				{
					ItemInformation info = dmUtilities.GetItemInfoFromString(valString);
                    itemInfoFlags |= (ulong)info;
					def.Advance();
					continue;
				}

				switch ( key )
				{
					case "minequiplevel":
                        minEquipLevel = dmUtilities.GetIntValue(valString.ToLowerInvariant());
						break;
					case "blockvalue":
                        iBlockValue = dmUtilities.GetIntValue(valString.ToLowerInvariant());
						break;
					case "armorvalue":
                        iArmorValue = dmUtilities.GetIntValue(valString.ToLowerInvariant());
						break;
					case "dodgevalue":
                        iDodgeValue = dmUtilities.GetIntValue(valString.ToLowerInvariant());
						break;
					case "parryvalue":
                        iParryValue = dmUtilities.GetIntValue(valString.ToLowerInvariant());
						break;
					case "hitvalue":
                        iHitValue = dmUtilities.GetIntValue(valString.ToLowerInvariant());
						break;
					case "script_onequip":
						script_onEquippableEquip = valString.ToLowerInvariant();
						break;
					case "script_onunequip":
						script_onEquippableUnEquip = valString.ToLowerInvariant();
						break;
					default:
						break;
				}
				def.Advance();
			}

			base.BuildFromEntityDef( def );
		}

		public override void InitFromArchetype( dmObject _arc )
		{
			dmEquippable arc = (dmEquippable)_arc;
			// Flags are overwritten from the archetype, not combined with what the item already
			// has.
			itemInfoFlags = arc.itemInfoFlags;
			iArmorValue = arc.iArmorValue;
			iBlockValue = arc.iBlockValue;
			iDodgeValue = arc.iDodgeValue;
			iParryValue = arc.iParryValue;
			iHitValue = arc.iHitValue;
			script_onEquippableEquip = arc.script_onEquippableEquip;
			script_onEquippableUnEquip = arc.script_onEquippableUnEquip;
			minEquipLevel = arc.minEquipLevel;
			
			base.InitFromArchetype( _arc );
		}

		public bool IsItemType( ItemInformation flag )
		{
			return ((itemInfoFlags & (ulong)flag) != 0);
		}

		public override bool ShouldBeDrawnDarkBecauseCantEquip()
		{
			return !CanEquip();
		}

		public bool CanEquip()
		{
			dmHero player = dmUtilities.theGame.dungeonMans;
			// The level is checked first, so weapons and shields are refused too when the hero's
			// level is below minEquipLevel.
			if ( player.iLevel < minEquipLevel )
				return false;

			// Weapons and shields skip the proficiency check below.
			if ( (itemInfoFlags & (ulong)ItemInformation.IT_RANGED) != 0 ||
				 (itemInfoFlags & (ulong)ItemInformation.IT_MELEE) != 0 ||
				 (itemInfoFlags & (ulong)ItemInformation.IT_SHIELD) != 0 )
			{
				// these items, if you have the minimum level to equip them, you can wear them.
				return true;
			}

			// Every flag on the item must be among the hero's proficiencies. For example, an item
			// flagged as both light armor and clothing needs both.
			return ((player.proficientEquippableTypes & itemInfoFlags) == itemInfoFlags);
		}

		public virtual String GetCanEquipString(String strMessage)
		{
			if (ShouldBeDrawnDarkBecauseCantEquip())
			{
				strMessage = "^1" + strMessage + " (Can't Use)^7";
			}

			return strMessage;
		}

        public override bool CanBeStoredAsWargear()
        {
            // An item counts as wargear if it has any of these: a renown rank, legendary status, a
            // modifier marked as wargear, or membership in an item set.
            if (renownRank > 0)
                return true;
            if (bLegendary)
                return true;
            foreach (var mod in magicModifiers)
            {
                if (mod.bWargear)
                    return true;
            }
            if (itemSet != eItemSet.none)
                return true;
            return false;
        }

		public virtual float GetBonusToFromHealthToShield()
		{
			return 0.0f; // ONLY armor bonuses to this.
		}

		public override int GetItemDataSecondaryStrings_Internal( ref String[] strData, int index )
		{
			// Lines are written at index, which is then advanced, and the next free slot is handed
			// to the base; the caller's array must have room for every line. The required level
			// uses ^7 when met and ^1 when not, and durability of 3 or less is marked ^1.
			if ( minEquipLevel > 0 )
			{
				int iCurLevel = dmUtilities.theGame.dungeonMans.iLevel;
				strData[index++] = ((iCurLevel >= minEquipLevel) ?  "^7" : "^1") + "Required Level: " + minEquipLevel;
			}

			if ( iMaxDurability > 0 )
			{
				String theDur = iRemainingDurability.ToString();
				if ( iRemainingDurability <= 3 )
				{
					theDur = ("^1" + theDur + "^7");
				}
				strData[index++] = "Durability: " + theDur + "/" + iMaxDurability;
			}

			if ( renownRank > 0 )
			{
				String strRenown = String.Format("^RRenown : {0} ({1}/{2} next)^7 ", renownRank, currentRenownXP, GetNextRenownXP());
				strData[index++] = strRenown;
			}

			return base.GetItemDataSecondaryStrings_Internal(ref strData, index);
		}
		
		public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
		{
			writer.WriteStartElement("dmEquippable");
			// WriteIfNonZero leaves out zero values. When a child element is missing, the reader
			// leaves that field as it was.
			writer.WriteIfNonZero("dur", iRemainingDurability);
			writer.WriteIfNonZero("dur_max", iMaxDurability);
			writer.WriteIfNonZero("renown", currentRenownXP);
			writer.WriteIfNonZero("rrank", renownRank);
			writer.WriteEndElement();
			
			base.WriteItemToSaveGame(writer);
		}

		public override void ReadItemFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
		{ 
			// The element is read only when the reader is positioned on it, and it is consumed
			// before the base read. Each ReadElementContentAsString moves past its child, which
			// moves the loop forward. An empty element is passed with the single Read.
			if ( reader.NodeType == XmlNodeType.Element && reader.Name == "dmEquippable" )
			{
				bool bEmptyElement = reader.IsEmptyElement;
				reader.Read();
				while ( !bEmptyElement && reader.NodeType != XmlNodeType.EndElement )
				{
					switch ( reader.Name )
					{
						case "dur":
							{
                                iRemainingDurability = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
							}
							break;
						case "dur_max":
							{
                                iMaxDurability = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
							}
							break;
						case "renown":
							{
                                currentRenownXP = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
							}
							break;
                        case "rrank":
                            {
                                renownRank = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            }
                            break;
					}
				}
				if ( !bEmptyElement )
					reader.ReadEndElement();
			}

			base.ReadItemFromSaveGame(reader, theGame);
		}

		public int GetNextRenownXP()
		{
			// The threshold grows by 30 per rank and stops at 150: rank 0 needs 0, rank 2 needs
			// 60, and rank 5 or above needs 150.
			return Math.Min(150, renownRank * 30);
		}

		public bool ReadyToRankUpRenown()
		{
			return currentRenownXP >= GetNextRenownXP();
		}

		public void ChangeRenownXP( int delta, bool bAnnounceThis = false, bool bCheckForRankUp = false )
		{	
			currentRenownXP += delta;
			// XP is clamped after adding, so a large negative delta leaves it at 0.
			currentRenownXP = Math.Max( 0, currentRenownXP );

			if ( bCheckForRankUp )
			{
				if ( currentRenownXP >= GetNextRenownXP() )
				{
					// Queuing does not change the rank. The rank only rises when RenownRankUp is
					// called.
					dmRenownedItemUI.AddItemToRankUpQueue( this );
				}
			}

			if ( bAnnounceThis )
			{ 
				if (delta > 0)
					dmUtilities.theGame.AddStringToLog(GetName() + " gains ^R" + delta + "^7 renown!", null, false);
				if (delta < 0)
					dmUtilities.theGame.AddStringToLog(GetName() + " ^1loses^7 ^R" + delta + "^7 renown?!", null, false);
			}
		}

		public void RenownRankUp()
		{
			// XP is spent at the current rank's threshold before the rank rises. For example, rank
			// 2 with 70 XP keeps 10 and becomes rank 3, which needs 90.
			ChangeRenownXP( -GetNextRenownXP(), false, false );
			
			renownRank++;
			// Rank-up also raises damage or armor and the tier. It marks the item identified,
			// legendary and magic, stops it stacking, and sets an overworld script variable.
			StepUpDamageOrArmor( 1 );
			itemTier++;
			sprite.magicEffectDrawColor = Color.Coral;
			bIsIdentified = true;
			bLegendary = true;
			bIsMagic = true;
			bCanBeStacked = false;

			dmGazetteer.SetMapScriptVar_String("renown_unlocked", "true", "overworld", dmScriptVar.EVarFlags_Action.action_none );
		}
	}
}
