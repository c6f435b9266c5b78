/*
 * Holds one creature modifier bundle and carries it from definition data to play and to the
 * screen. A def's keys are parsed once into an archetype, and each instance copies that archetype
 * so it can change its own lists and modifiers. Perks can then be folded together into one total,
 * and renown strings can overwrite some of those values. The combat and turn code reads the fields
 * directly or through small getters, and the text methods turn the nonzero values into coloured
 * lines for tooltips. CombineWith and the renown update both raise the description flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	// A lasting bundle of modifiers on a creature, from "dmperk" defs. Magic modifiers on items and
	// status effects are perks too, so the battle cache sums them all the same way.
	// List keys may repeat with a suffix (grantpower1, grantpower2). Damage modifiers are
	// "types,dice,multiplier"; statuseffectonhit is "effect,percent", bonusmastery "mastery,points",
	// monsterdamage "knowledge,fraction", convertdamage "from,to", scriptvar "name,value".
	public class dmPerk : dmObject, ITooltippable
	{
		// Texts
		public string strDescription;
		public string strCharacterSheetName;
		public string strCharacterSheetDescription;
		public string strPerkFlavor;
		public string strPerkBenefits;
		public string strPerkDrawbacks;
		public string strPerkMonsterLookInfo;     // appended to a monster's look text; also lights it up
		/// <summary>
		/// Set to true by CombineWith and UpdateDynamicPerkValuesBasedOnRenownStrings; nothing in
		/// this class clears it.
		/// </summary>
		public bool bNeedToRecalculateDescription;

		// Mastery panel
		public bool bPassive;
		/// <summary>
		/// Read from the "pickableatcreation" key; this class only stores it.
		/// </summary>
		public bool bPickableAtCreation;
		public string strPowerOnIconDrag;         // power that dragging the perk icon puts on the hotbar
		public Vector2 vPowerIconIndex;           // column and row of the icon in the power icon sheet
		public string strAssociatedClass;         // mastery this perk counts toward
		public int iAssociatedClassRank;
		/// <summary>
		/// Lower-cased perk archetype names. PrerequisitesMet checks them in list order and reports
		/// only the first one the creature lacks.
		/// </summary>
		protected List<string> strPrerequisitePerks;
		/// <summary>
		/// Zero or less means PrerequisitesMet skips the level check.
		/// </summary>
		protected int iLevelRequired;

		// Granted things
		public List<string> strGrantedPowers;
		/// <summary>
		/// Lower-cased values of every key starting with "powermodifier".
		/// </summary>
		public List<string> strPowerModfiers;
		public List<Proc> procsOnSuccessfulHit;
		public List<Proc> procsOnTakeDamage;
		/// <summary>
		/// Bit flags; each "proficiency" key ORs in one more, and CombineWith ORs both perks' sets.
		/// </summary>
		public ulong proficienciesGranted;
		/// <summary>
		/// Bit flags parsed from ClassFeatures names, ORed together like proficienciesGranted.
		/// </summary>
		public ulong classFeaturesGranted;
		/// <summary>
		/// Mastery name to bonus points. CombineWith adds the points for a shared name rather than
		/// replacing them.
		/// </summary>
		public Dictionary<string, int> dicBonusMasteriesOnSelection;
		/// <summary>
		/// Script variable name to raw value. Names keep their case, and a later entry for the same
		/// name replaces an earlier one.
		/// </summary>
		public Dictionary<string, string> varsLoadedFromArchetypeData;
		public Dictionary<string, int> statusEffectsAppliedOnCreaturesWeHit;    // effect archetype -> percent chance

		// Damage
		public List<dmDamageModifier> DamageDealtModifiers;
		public List<dmDamageModifier> DamageTakenFlatResists;
		public List<dmDamageModifier> ElementalResistRatings;
		public List<dmDamageModifier> RecurringDamage;
		/// <summary>
		/// Lower-cased text of the last "damageperturn" key read. RecurringDamage keeps a modifier
		/// for every such key.
		/// </summary>
		public string strDamagePerTurn;
		/// <summary>
		/// Fractions: GetModifierStrings shows 0.2 as "+20%", and CombineWith adds the values for a
		/// shared monster type.
		/// </summary>
		public Dictionary<MonsterKnowledgeEnum, float> BonusDamageAgainstMonsterTypes;
		/// <summary>
		/// Damage type to convert from, mapped to the type it becomes. When perks are combined, the
		/// other perk's entry wins on a shared key.
		/// </summary>
		public Dictionary<DamageTypes, DamageTypes> damageTypeConversionMap;
		/// <summary>
		/// A null or empty particle means no override, so CombineWith only replaces it with a
		/// non-empty value.
		/// </summary>
		public string strOverrideParticleForSpecialElementalAttacks;
		/// <summary>
		/// DMG_TYPELESS means no override. Otherwise CombineWith ORs the elements together as
		/// flags.
		/// </summary>
		public DamageTypes dtOverrideElementForSpecialElementalAttacks;

		// Stats, indexed by CharacterStat
		public int[] statModifiers;

		// Defense and offense
		public int iAddBaseArmor, iAddBaseDodge, iAddBaseBlock, iAddBaseParry, iAddBaseSpellpower, iAddBaseCrit, iAddBaseHealth;
		/// <summary>
		/// Fractions shown as percentages, so 0.1 reads "+10%".
		/// </summary>
		public float fChangeArmor, fChangeDodge, fChangeBlock, fChangeParry, fChangeCrit;
		public float fCritDamageMultiplier;
		public float fBaseHealthMod;
		protected int iMeleeHitBonus, iRangedHitBonus, iSpellHitBonus, iDefeatBlockBonus, iDefeatParryBonus, iDefeatArmorBonus;
		/// <summary>
		/// Kept as text so CombineWith can join non-numeric amounts through AddAmounts.
		/// </summary>
		public string strNumSecondaryMeleeAttacks;
		public string strNumSecondaryRangedAttacks;

		// Per turn
		public string strStaminaPerTurn;
		public string strManaPerTurn;
		public string strHealingPerTurn;
		public string strAPPerTurnModifier;
		/// <summary>
		/// A fraction shown as a percentage of speed.
		/// </summary>
		public float fAPPerTurnMultiplier;

		// On hit and on kill
		public float onhit_vamp_health, onhit_vamp_stam, onhit_vamp_mana;
		public int onhit_gain_ire, onhit_gain_stam, onhit_gain_mana;
		/// <summary>
		/// Fractions shown as percentages in the text lines.
		/// </summary>
		public float onkill_restore_health, onkill_restore_stam, onkill_restore_mana;

		// Misc modifiers
		public float fMoneyDropModifier;
		public float fResistKnockbackPercent;
		public float fResistStunPercent;
		public float fResourceGainModifier;
		public float fAdjustAllManaCosts;
		public float fAdjustAllStaminaCosts;
		public int iMagicFind;
		public float fHealingBonus;
		public float fXPBonus;
		public float fSightModifier;
		public float fGadgetModifier;

		// Conditions
		public bool bPreventMovement;
		public bool bPreventAction;
		public bool bInvisible;
		public bool bCausesBlindness;
		/// <summary>
		/// CombineWith keeps the larger of the two ranks instead of adding them.
		/// </summary>
		public int iGlowingChampRank;
		/// <summary>
		/// Stored from "var1" to "var3" and copied by InitFromArchetype; CombineWith leaves them as
		/// they are.
		/// </summary>
		public int iSpecialVar1, iSpecialVar2, iSpecialVar3;

		// Scripts
		public string script_reactToBlockAttack;
		public string script_reactToDodgeAttack;
		public string script_reactToParryAttack;
		public string script_reactToSoakAttack;
		public string script_reactToTakeHit;
		public string script_killTarget;
		public string script_reactForcedToMove;
		public string script_onUseConsumable;
		public string script_onKilled;
		public string script_calculateDamageDealt;
		public string script_calculateDamageTaken;
		public string script_onEndOfTurn;
		public string script_evaluateTakeAction;
		/// <summary>
		/// CombineWith carries this over only together with script_evaluateTakeAction, so a
		/// priority never ends up separated from its script.
		/// </summary>
		public EAIScriptTakeActionPriority actionScriptPriority = EAIScriptTakeActionPriority.normal;
		public string script_evaluateTakeHit;
		public string script_onEquipThisItem;
		public string script_onRemoveThisItem;

		/// <summary>
		/// Every collection is created here, so parsing and combining can add to them without null
		/// checks. bPassive starts true, but BuildFromEntityDef can still change it.
		/// </summary>
		public dmPerk() : base()
		{
			strPrerequisitePerks = new List<string>();
			strGrantedPowers = new List<string>();
			strPowerModfiers = new List<string>();
			procsOnSuccessfulHit = new List<Proc>();
			procsOnTakeDamage = new List<Proc>();
			dicBonusMasteriesOnSelection = new Dictionary<string, int>();
			varsLoadedFromArchetypeData = new Dictionary<string, string>();
			statusEffectsAppliedOnCreaturesWeHit = new Dictionary<string, int>();
			DamageDealtModifiers = new List<dmDamageModifier>();
			DamageTakenFlatResists = new List<dmDamageModifier>();
			ElementalResistRatings = new List<dmDamageModifier>();
			RecurringDamage = new List<dmDamageModifier>();
			BonusDamageAgainstMonsterTypes = new Dictionary<MonsterKnowledgeEnum, float>();
			damageTypeConversionMap = new Dictionary<DamageTypes, DamageTypes>();
			// Marks "no element override", the value CombineWith tests for.
			dtOverrideElementForSpecialElementalAttacks = DamageTypes.DMG_TYPELESS;
			// CharacterStat.LAST sets the array length, so the enum's members before LAST index
			// the slots.
			statModifiers = new int[(int)CharacterStat.LAST];
			bPassive = true;
		}

		#region Definition

		/// <summary>
		/// Reads every key and value in the def. Prefix keys come first, so numbered repeats such
		/// as "grantpower2" add to lists. Next, any stat name is tried, then the exact keys in the
		/// switch; keys that match nothing are ignored. bPassive is settled after the loop, and the
		/// base class reads the def last.
		/// </summary>
		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string key = null;
			string value = null;
			bool bPassiveGiven = false;

			// Starts the walk from the first entry. def.Advance at the end of each pass moves it
			// on, and without that the loop would read the same pair forever.
			def.ResetCounter();
			while (def.GetKeyAndValue(ref key, ref value))
			{
				// Only keys are lower-cased. Names, descriptions and script names keep the case
				// given in the def.
				key = key.ToLowerInvariant();

				// These are StartsWith tests, so anything after the prefix is ignored. Any key
				// beginning with one of these prefixes is handled here and never reaches
				// ReadStatKey or the switch.
				if (key.StartsWith("grantpower"))
				{
					strGrantedPowers.Add(value.ToLowerInvariant());
				}
				else if (key.StartsWith("powermodifier"))
				{
					strPowerModfiers.Add(value.ToLowerInvariant());
				}
				else if (key.StartsWith("proc_on_hit"))
				{
					procsOnSuccessfulHit.Add(new Proc(value));
				}
				else if (key.StartsWith("proc_on_take_damage"))
				{
					procsOnTakeDamage.Add(new Proc(value));
				}
				else if (key.StartsWith("damagedealt"))
				{
					DamageDealtModifiers.Add(new dmDamageModifier(value));
				}
				else if (key.StartsWith("damagetaken"))
				{
					DamageTakenFlatResists.Add(new dmDamageModifier(value));
				}
				else if (key.StartsWith("elementalresist"))
				{
					ElementalResistRatings.Add(new dmDamageModifier(value));
				}
				else if (key.StartsWith("damageperturn"))
				{
					// Each "damageperturn" key overwrites the stored text but adds its own entry
					// to RecurringDamage.
					strDamagePerTurn = value.ToLowerInvariant();
					RecurringDamage.Add(new dmDamageModifier(value));
				}
				else if (key.StartsWith("statuseffectonhit"))
				{
					// The value must hold a comma, or parts[1] throws. For example, "burn,25" maps
					// "burn" to a 25 percent chance.
					string[] parts = value.Split(',');
					// The same effect listed twice keeps the later chance.
					statusEffectsAppliedOnCreaturesWeHit[parts[0].Trim().ToLowerInvariant()] = dmUtilities.GetIntValue(parts[1].Trim());
				}
				else if (key.StartsWith("bonusmastery"))
				{
					string[] parts = value.Split(',');
					dicBonusMasteriesOnSelection[parts[0].Trim().ToLowerInvariant()] = dmUtilities.GetIntValue(parts[1].Trim());
				}
				else if (key.StartsWith("monsterdamage"))
				{
					string[] parts = value.Split(',');
					// Parsed without regard to case; a name that is not a MonsterKnowledgeEnum
					// member makes Enum.Parse throw.
					MonsterKnowledgeEnum mke = (MonsterKnowledgeEnum)Enum.Parse(typeof(MonsterKnowledgeEnum), parts[0].Trim(), true);
					BonusDamageAgainstMonsterTypes[mke] = dmUtilities.GetFloatValue(parts[1].Trim());
				}
				else if (key.StartsWith("convertdamage"))
				{
					string[] parts = value.Split(',');
					// Both sides go through ParseStringForDamageType, and a repeated source type
					// keeps the later target.
					damageTypeConversionMap[dmUtilities.ParseStringForDamageType(parts[0].Trim().ToLowerInvariant())] = dmUtilities.ParseStringForDamageType(parts[1].Trim().ToLowerInvariant());
				}
				else if (key.StartsWith("scriptvar"))
				{
					// Splits only at the first comma, so "a,b,c" stores name "a" with value "b,c".
					// Without a comma, Substring gets a length of -1 and throws.
					int comma = value.IndexOf(',');
					varsLoadedFromArchetypeData[value.Substring(0, comma).Trim()] = value.Substring(comma + 1).Trim();
				}
				else if (key.StartsWith("proficiency"))
				{
					// ORed in, so several proficiency keys together grant all of their flags.
					proficienciesGranted |= (ulong)dmUtilities.GetItemInfoFromString(value);
				}
				else if (key.StartsWith("classfeature"))
				{
					// Unknown feature names make Enum.Parse throw; names are matched without
					// regard to case.
					classFeaturesGranted |= (ulong)(ClassFeatures)Enum.Parse(typeof(ClassFeatures), value.Trim(), true);
				}
				else if (key.StartsWith("prerequisite"))
				{
					// Lower-cased so it compares in the same form PrerequisitesMet passes to
					// HasPerk.
					strPrerequisitePerks.Add(value.ToLowerInvariant());
				}
				else if (!ReadStatKey(key, value))
				{
					switch (key)
					{
						case "name": Name = value; break;
						case "description": strDescription = value; break;
						case "charactersheetname": strCharacterSheetName = value; break;
						case "charactersheetdescription": strCharacterSheetDescription = value; break;
						case "flavor": strPerkFlavor = value; break;
						case "benefits": strPerkBenefits = value; break;
						case "drawbacks": strPerkDrawbacks = value; break;
						case "monsterlookinfo": strPerkMonsterLookInfo = value; break;
						case "powerondrag": strPowerOnIconDrag = value.ToLowerInvariant(); break;
						case "passive":
							// bPassiveGiven records that the def chose a value, which stops the
							// default rule after the loop from overriding it.
							bPassive = dmUtilities.ParseBoolean(value);
							bPassiveGiven = true;
							break;
						case "pickableatcreation": bPickableAtCreation = dmUtilities.ParseBoolean(value); break;
						case "icon":
							{
								// Expects "column,row", for example "3,2". A value without a comma
								// makes xy[1] throw.
								string[] xy = value.Split(',');
								vPowerIconIndex = new Vector2(dmUtilities.GetIntValue(xy[0].Trim()), dmUtilities.GetIntValue(xy[1].Trim()));
								break;
							}
						case "mastery": strAssociatedClass = value.ToLowerInvariant(); break;
						case "masteryrank": iAssociatedClassRank = dmUtilities.GetIntValue(value); break;
						case "levelrequired": iLevelRequired = dmUtilities.GetIntValue(value); break;

						case "armor": iAddBaseArmor = dmUtilities.GetIntValue(value); break;
						case "armorpercent": fChangeArmor = dmUtilities.GetFloatValue(value); break;
						case "dodge": iAddBaseDodge = dmUtilities.GetIntValue(value); break;
						case "dodgepercent": fChangeDodge = dmUtilities.GetFloatValue(value); break;
						case "block": iAddBaseBlock = dmUtilities.GetIntValue(value); break;
						case "blockpercent": fChangeBlock = dmUtilities.GetFloatValue(value); break;
						case "parry": iAddBaseParry = dmUtilities.GetIntValue(value); break;
						case "parrypercent": fChangeParry = dmUtilities.GetFloatValue(value); break;
						case "crit": iAddBaseCrit = dmUtilities.GetIntValue(value); break;
						case "critpercent": fChangeCrit = dmUtilities.GetFloatValue(value); break;
						case "critdamage": fCritDamageMultiplier = dmUtilities.GetFloatValue(value); break;
						case "spellpower": iAddBaseSpellpower = dmUtilities.GetIntValue(value); break;
						case "health": iAddBaseHealth = dmUtilities.GetIntValue(value); break;
						case "healthpercent": fBaseHealthMod = dmUtilities.GetFloatValue(value); break;
						case "moneydrop": fMoneyDropModifier = dmUtilities.GetFloatValue(value); break;
						case "staminaperturn": strStaminaPerTurn = value.ToLowerInvariant(); break;
						case "manaperturn": strManaPerTurn = value.ToLowerInvariant(); break;
						case "healthperturn": strHealingPerTurn = value.ToLowerInvariant(); break;
						case "apperturn": strAPPerTurnModifier = value.ToLowerInvariant(); break;
						case "appercent": fAPPerTurnMultiplier = dmUtilities.GetFloatValue(value); break;
						case "secondarymeleeattacks": strNumSecondaryMeleeAttacks = value.ToLowerInvariant(); break;
						case "secondaryrangedattacks": strNumSecondaryRangedAttacks = value.ToLowerInvariant(); break;
						case "meleehit": iMeleeHitBonus = dmUtilities.GetIntValue(value); break;
						case "rangedhit": iRangedHitBonus = dmUtilities.GetIntValue(value); break;
						case "spellhit": iSpellHitBonus = dmUtilities.GetIntValue(value); break;
						case "defeatblock": iDefeatBlockBonus = dmUtilities.GetIntValue(value); break;
						case "defeatparry": iDefeatParryBonus = dmUtilities.GetIntValue(value); break;
						case "defeatarmor": iDefeatArmorBonus = dmUtilities.GetIntValue(value); break;

						case "onhit_vamp_health": onhit_vamp_health = dmUtilities.GetFloatValue(value); break;
						case "onhit_vamp_stam": onhit_vamp_stam = dmUtilities.GetFloatValue(value); break;
						case "onhit_vamp_mana": onhit_vamp_mana = dmUtilities.GetFloatValue(value); break;
						case "onhit_gain_ire": onhit_gain_ire = dmUtilities.GetIntValue(value); break;
						case "onhit_gain_stam": onhit_gain_stam = dmUtilities.GetIntValue(value); break;
						case "onhit_gain_mana": onhit_gain_mana = dmUtilities.GetIntValue(value); break;
						case "onkill_restore_health": onkill_restore_health = dmUtilities.GetFloatValue(value); break;
						case "onkill_restore_stam": onkill_restore_stam = dmUtilities.GetFloatValue(value); break;
						case "onkill_restore_mana": onkill_restore_mana = dmUtilities.GetFloatValue(value); break;

						case "resiststun": fResistStunPercent = dmUtilities.GetFloatValue(value); break;
						case "resistknockback": fResistKnockbackPercent = dmUtilities.GetFloatValue(value); break;
						case "resourcegain": fResourceGainModifier = dmUtilities.GetFloatValue(value); break;
						case "manacost": fAdjustAllManaCosts = dmUtilities.GetFloatValue(value); break;
						case "staminacost": fAdjustAllStaminaCosts = dmUtilities.GetFloatValue(value); break;
						case "magicfind": iMagicFind = dmUtilities.GetIntValue(value); break;
						case "healingbonus": fHealingBonus = dmUtilities.GetFloatValue(value); break;
						case "xpbonus": fXPBonus = dmUtilities.GetFloatValue(value); break;
						case "sight": fSightModifier = dmUtilities.GetFloatValue(value); break;
						case "gadget": fGadgetModifier = dmUtilities.GetFloatValue(value); break;

						case "elementalattackparticle": strOverrideParticleForSpecialElementalAttacks = value.ToLowerInvariant(); break;
						case "elementalattacktype": dtOverrideElementForSpecialElementalAttacks = dmUtilities.ParseStringForDamageType(value.ToLowerInvariant()); break;
						case "actionpriority": actionScriptPriority = (EAIScriptTakeActionPriority)Enum.Parse(typeof(EAIScriptTakeActionPriority), value.Trim(), true); break;

						case "preventmovement": bPreventMovement = dmUtilities.ParseBoolean(value); break;
						case "preventaction": bPreventAction = dmUtilities.ParseBoolean(value); break;
						case "invisible": bInvisible = dmUtilities.ParseBoolean(value.ToLowerInvariant()); break;
						case "blind": bCausesBlindness = dmUtilities.ParseBoolean(value); break;
						case "glowingchamprank": iGlowingChampRank = dmUtilities.GetIntValue(value); break;
						case "var1": iSpecialVar1 = dmUtilities.GetIntValue(value); break;
						case "var2": iSpecialVar2 = dmUtilities.GetIntValue(value); break;
						case "var3": iSpecialVar3 = dmUtilities.GetIntValue(value); break;

						case "script_reacttoblockattack": script_reactToBlockAttack = value; break;
						case "script_reacttododgeattack": script_reactToDodgeAttack = value; break;
						case "script_reacttoparryattack": script_reactToParryAttack = value; break;
						case "script_reacttosoakattack": script_reactToSoakAttack = value; break;
						case "script_reacttotakehit": script_reactToTakeHit = value; break;
						case "script_killtarget": script_killTarget = value; break;
						case "script_reactforcedtomove": script_reactForcedToMove = value; break;
						case "script_onuseconsumable": script_onUseConsumable = value; break;
						case "script_onkilled": script_onKilled = value; break;
						case "script_calculatedamagedealt": script_calculateDamageDealt = value; break;
						case "script_calculatedamagetaken": script_calculateDamageTaken = value; break;
						case "script_onendofturn": script_onEndOfTurn = value; break;
						case "script_evaluatetakeaction": script_evaluateTakeAction = value; break;
						case "script_evaluatetakehit": script_evaluateTakeHit = value; break;
						case "script_onequipthisitem": script_onEquipThisItem = value; break;
						case "script_onremovethisitem": script_onRemoveThisItem = value; break;
					}
				}
				// Moves the def to its next pair. This has to run on every pass, including passes
				// where no key matched.
				def.Advance();
			}

			// Without an explicit "passive" key, a perk is active exactly when dragging its icon
			// places a power.
			if (!bPassiveGiven)
			{
				bPassive = string.IsNullOrEmpty(strPowerOnIconDrag);
			}

			base.BuildFromEntityDef(def);
		}

		/// <summary>
		/// Removes an optional "stat_" prefix from both the key and each CharacterStat name before
		/// comparing. A hypothetical member named "Stat_Abc" would then match both "abc" and
		/// "stat_abc". The first match sets its slot and returns true; with no match it returns
		/// false so the caller moves on to the switch.
		/// </summary>
		bool ReadStatKey(string key, string value)
		{
			string shortKey = key.StartsWith("stat_") ? key.Substring(5) : key;
			for (int i = 0; i < statModifiers.Length; i++)
			{
				// The enum name is lower-cased on every check, because keys arrive already
				// lower-cased.
				string statName = ((CharacterStat)i).ToString().ToLowerInvariant();
				if (statName.StartsWith("stat_"))
				{
					statName = statName.Substring(5);
				}
				if (shortKey == statName)
				{
					statModifiers[i] = dmUtilities.GetIntValue(value);
					return true;
				}
			}
			return false;
		}

		// Lists, tables and damage modifiers are copied, not shared, so an instance can change its own.
		public override void InitFromArchetype(dmObject _arc)
		{
			// Throws InvalidCastException if the archetype is not a dmPerk.
			dmPerk arc = (dmPerk)_arc;

			strDescription = arc.strDescription;
			strCharacterSheetName = arc.strCharacterSheetName;
			strCharacterSheetDescription = arc.strCharacterSheetDescription;
			strPerkFlavor = arc.strPerkFlavor;
			strPerkBenefits = arc.strPerkBenefits;
			strPerkDrawbacks = arc.strPerkDrawbacks;
			strPerkMonsterLookInfo = arc.strPerkMonsterLookInfo;

			bPassive = arc.bPassive;
			bPickableAtCreation = arc.bPickableAtCreation;
			strPowerOnIconDrag = arc.strPowerOnIconDrag;
			vPowerIconIndex = arc.vPowerIconIndex;
			strAssociatedClass = arc.strAssociatedClass;
			iAssociatedClassRank = arc.iAssociatedClassRank;
			// New lists and dictionaries are built from the archetype's entries, so adding to this
			// instance leaves the archetype unchanged.
			strPrerequisitePerks = new List<string>(arc.strPrerequisitePerks);
			iLevelRequired = arc.iLevelRequired;

			strGrantedPowers = new List<string>(arc.strGrantedPowers);
			strPowerModfiers = new List<string>(arc.strPowerModfiers);
			procsOnSuccessfulHit = new List<Proc>(arc.procsOnSuccessfulHit);
			procsOnTakeDamage = new List<Proc>(arc.procsOnTakeDamage);
			proficienciesGranted = arc.proficienciesGranted;
			classFeaturesGranted = arc.classFeaturesGranted;
			dicBonusMasteriesOnSelection = new Dictionary<string, int>(arc.dicBonusMasteriesOnSelection);
			varsLoadedFromArchetypeData = new Dictionary<string, string>(arc.varsLoadedFromArchetypeData);
			statusEffectsAppliedOnCreaturesWeHit = new Dictionary<string, int>(arc.statusEffectsAppliedOnCreaturesWeHit);

			// Each modifier gets its own object. CombineModifiers and the renown update change
			// modifiers in place, and those changes would otherwise reach the archetype.
			DamageDealtModifiers = CopyModifiers(arc.DamageDealtModifiers);
			DamageTakenFlatResists = CopyModifiers(arc.DamageTakenFlatResists);
			ElementalResistRatings = CopyModifiers(arc.ElementalResistRatings);
			RecurringDamage = CopyModifiers(arc.RecurringDamage);
			strDamagePerTurn = arc.strDamagePerTurn;
			BonusDamageAgainstMonsterTypes = new Dictionary<MonsterKnowledgeEnum, float>(arc.BonusDamageAgainstMonsterTypes);
			damageTypeConversionMap = new Dictionary<DamageTypes, DamageTypes>(arc.damageTypeConversionMap);
			strOverrideParticleForSpecialElementalAttacks = arc.strOverrideParticleForSpecialElementalAttacks;
			dtOverrideElementForSpecialElementalAttacks = arc.dtOverrideElementForSpecialElementalAttacks;

			// Clone on an int array gives a separate copy of the values.
			statModifiers = (int[])arc.statModifiers.Clone();

			iAddBaseArmor = arc.iAddBaseArmor;
			iAddBaseDodge = arc.iAddBaseDodge;
			iAddBaseBlock = arc.iAddBaseBlock;
			iAddBaseParry = arc.iAddBaseParry;
			iAddBaseSpellpower = arc.iAddBaseSpellpower;
			iAddBaseCrit = arc.iAddBaseCrit;
			iAddBaseHealth = arc.iAddBaseHealth;
			fChangeArmor = arc.fChangeArmor;
			fChangeDodge = arc.fChangeDodge;
			fChangeBlock = arc.fChangeBlock;
			fChangeParry = arc.fChangeParry;
			fChangeCrit = arc.fChangeCrit;
			fCritDamageMultiplier = arc.fCritDamageMultiplier;
			fBaseHealthMod = arc.fBaseHealthMod;
			iMeleeHitBonus = arc.iMeleeHitBonus;
			iRangedHitBonus = arc.iRangedHitBonus;
			iSpellHitBonus = arc.iSpellHitBonus;
			iDefeatBlockBonus = arc.iDefeatBlockBonus;
			iDefeatParryBonus = arc.iDefeatParryBonus;
			iDefeatArmorBonus = arc.iDefeatArmorBonus;
			strNumSecondaryMeleeAttacks = arc.strNumSecondaryMeleeAttacks;
			strNumSecondaryRangedAttacks = arc.strNumSecondaryRangedAttacks;

			strStaminaPerTurn = arc.strStaminaPerTurn;
			strManaPerTurn = arc.strManaPerTurn;
			strHealingPerTurn = arc.strHealingPerTurn;
			strAPPerTurnModifier = arc.strAPPerTurnModifier;
			fAPPerTurnMultiplier = arc.fAPPerTurnMultiplier;

			onhit_vamp_health = arc.onhit_vamp_health;
			onhit_vamp_stam = arc.onhit_vamp_stam;
			onhit_vamp_mana = arc.onhit_vamp_mana;
			onhit_gain_ire = arc.onhit_gain_ire;
			onhit_gain_stam = arc.onhit_gain_stam;
			onhit_gain_mana = arc.onhit_gain_mana;
			onkill_restore_health = arc.onkill_restore_health;
			onkill_restore_stam = arc.onkill_restore_stam;
			onkill_restore_mana = arc.onkill_restore_mana;

			fMoneyDropModifier = arc.fMoneyDropModifier;
			fResistKnockbackPercent = arc.fResistKnockbackPercent;
			fResistStunPercent = arc.fResistStunPercent;
			fResourceGainModifier = arc.fResourceGainModifier;
			fAdjustAllManaCosts = arc.fAdjustAllManaCosts;
			fAdjustAllStaminaCosts = arc.fAdjustAllStaminaCosts;
			iMagicFind = arc.iMagicFind;
			fHealingBonus = arc.fHealingBonus;
			fXPBonus = arc.fXPBonus;
			fSightModifier = arc.fSightModifier;
			fGadgetModifier = arc.fGadgetModifier;

			bPreventMovement = arc.bPreventMovement;
			bPreventAction = arc.bPreventAction;
			bInvisible = arc.bInvisible;
			bCausesBlindness = arc.bCausesBlindness;
			iGlowingChampRank = arc.iGlowingChampRank;
			iSpecialVar1 = arc.iSpecialVar1;
			iSpecialVar2 = arc.iSpecialVar2;
			iSpecialVar3 = arc.iSpecialVar3;

			script_reactToBlockAttack = arc.script_reactToBlockAttack;
			script_reactToDodgeAttack = arc.script_reactToDodgeAttack;
			script_reactToParryAttack = arc.script_reactToParryAttack;
			script_reactToSoakAttack = arc.script_reactToSoakAttack;
			script_reactToTakeHit = arc.script_reactToTakeHit;
			script_killTarget = arc.script_killTarget;
			script_reactForcedToMove = arc.script_reactForcedToMove;
			script_onUseConsumable = arc.script_onUseConsumable;
			script_onKilled = arc.script_onKilled;
			script_calculateDamageDealt = arc.script_calculateDamageDealt;
			script_calculateDamageTaken = arc.script_calculateDamageTaken;
			script_onEndOfTurn = arc.script_onEndOfTurn;
			script_evaluateTakeAction = arc.script_evaluateTakeAction;
			actionScriptPriority = arc.actionScriptPriority;
			script_evaluateTakeHit = arc.script_evaluateTakeHit;
			script_onEquipThisItem = arc.script_onEquipThisItem;
			script_onRemoveThisItem = arc.script_onRemoveThisItem;

			// The base class copies its own state after the perk fields are set.
			base.InitFromArchetype(_arc);
		}

		/// <summary>
		/// Makes a new list of new modifiers built from each source entry, in the same order.
		/// </summary>
		static List<dmDamageModifier> CopyModifiers(List<dmDamageModifier> source)
		{
			List<dmDamageModifier> copy = new List<dmDamageModifier>();
			foreach (dmDamageModifier mod in source)
			{
				copy.Add(new dmDamageModifier(mod));
			}
			return copy;
		}

		#endregion

		#region Combining

		// As when an item's enchantments are shown as one block.
		public virtual void CombineWith(dmPerk otherPerk)
		{
			// Folds otherPerk into this one and leaves otherPerk unchanged. Numbers and counts are
			// added, flags and conditions are ORed, glow rank takes the larger value, and scripts
			// keep the first non-null name. Text totals are joined through AddAmounts. A null
			// other perk changes nothing, and the description flag stays as it was.
			if (otherPerk == null)
			{
				return;
			}

			dmUtilities.AddAllUniqueItemsFrom(strGrantedPowers, otherPerk.strGrantedPowers);
			dmUtilities.AddAllUniqueItemsFrom(strPowerModfiers, otherPerk.strPowerModfiers);
			// Procs are appended with AddAllItemsFrom. Powers and power modifiers above go through
			// AddAllUniqueItemsFrom.
			dmUtilities.AddAllItemsFrom(procsOnSuccessfulHit, otherPerk.procsOnSuccessfulHit);
			dmUtilities.AddAllItemsFrom(procsOnTakeDamage, otherPerk.procsOnTakeDamage);
			proficienciesGranted |= otherPerk.proficienciesGranted;
			classFeaturesGranted |= otherPerk.classFeaturesGranted;
			// Counts are added per key. For example, mastery points 2 and 3 under the same name
			// give 5.
			AddCounts(dicBonusMasteriesOnSelection, otherPerk.dicBonusMasteriesOnSelection);
			AddCounts(statusEffectsAppliedOnCreaturesWeHit, otherPerk.statusEffectsAppliedOnCreaturesWeHit);
			// A shared script variable takes otherPerk's value.
			foreach (KeyValuePair<string, string> kvp in otherPerk.varsLoadedFromArchetypeData)
			{
				varsLoadedFromArchetypeData[kvp.Key] = kvp.Value;
			}

			CombineModifiers(DamageDealtModifiers, otherPerk.DamageDealtModifiers);
			CombineModifiers(DamageTakenFlatResists, otherPerk.DamageTakenFlatResists);
			CombineModifiers(ElementalResistRatings, otherPerk.ElementalResistRatings);
			CombineModifiers(RecurringDamage, otherPerk.RecurringDamage);
			// For example, "2" and "3" become "5". Text that does not parse as a whole number is
			// joined with "+".
			strDamagePerTurn = AddAmounts(strDamagePerTurn, otherPerk.strDamagePerTurn);
			foreach (KeyValuePair<MonsterKnowledgeEnum, float> kvp in otherPerk.BonusDamageAgainstMonsterTypes)
			{
				float current;
				// TryGetValue leaves current at 0 when the key is missing. So 0.1 and 0.15 for the
				// same type give 0.25, and a new type starts at otherPerk's value.
				BonusDamageAgainstMonsterTypes.TryGetValue(kvp.Key, out current);
				BonusDamageAgainstMonsterTypes[kvp.Key] = current + kvp.Value;
			}
			foreach (KeyValuePair<DamageTypes, DamageTypes> kvp in otherPerk.damageTypeConversionMap)
			{
				damageTypeConversionMap[kvp.Key] = kvp.Value;
			}
			if (!string.IsNullOrEmpty(otherPerk.strOverrideParticleForSpecialElementalAttacks))
			{
				strOverrideParticleForSpecialElementalAttacks = otherPerk.strOverrideParticleForSpecialElementalAttacks;
			}
			if (otherPerk.dtOverrideElementForSpecialElementalAttacks != DamageTypes.DMG_TYPELESS)
			{
				// A typeless override is replaced outright. Two real overrides are ORed together,
				// so Fire and Ice give Fire|Ice, which DamageTypeNames shows as "Fire Ice ".
				if (dtOverrideElementForSpecialElementalAttacks == DamageTypes.DMG_TYPELESS)
				{
					dtOverrideElementForSpecialElementalAttacks = otherPerk.dtOverrideElementForSpecialElementalAttacks;
				}
				else
				{
					dtOverrideElementForSpecialElementalAttacks |= otherPerk.dtOverrideElementForSpecialElementalAttacks;
				}
			}

			// Bounded by both lengths, so arrays of different sizes add only the slots they share.
			for (int i = 0; i < statModifiers.Length && i < otherPerk.statModifiers.Length; i++)
			{
				statModifiers[i] += otherPerk.statModifiers[i];
			}

			iAddBaseArmor += otherPerk.iAddBaseArmor;
			iAddBaseDodge += otherPerk.iAddBaseDodge;
			iAddBaseBlock += otherPerk.iAddBaseBlock;
			iAddBaseParry += otherPerk.iAddBaseParry;
			iAddBaseSpellpower += otherPerk.iAddBaseSpellpower;
			iAddBaseCrit += otherPerk.iAddBaseCrit;
			iAddBaseHealth += otherPerk.iAddBaseHealth;
			fChangeArmor += otherPerk.fChangeArmor;
			fChangeDodge += otherPerk.fChangeDodge;
			fChangeBlock += otherPerk.fChangeBlock;
			fChangeParry += otherPerk.fChangeParry;
			fChangeCrit += otherPerk.fChangeCrit;
			// Crit damage bonuses are added, so 0.25 and 0.5 show as "+75% Crit Damage".
			fCritDamageMultiplier += otherPerk.fCritDamageMultiplier;
			fBaseHealthMod += otherPerk.fBaseHealthMod;
			iMeleeHitBonus += otherPerk.iMeleeHitBonus;
			iRangedHitBonus += otherPerk.iRangedHitBonus;
			iSpellHitBonus += otherPerk.iSpellHitBonus;
			iDefeatBlockBonus += otherPerk.iDefeatBlockBonus;
			iDefeatParryBonus += otherPerk.iDefeatParryBonus;
			iDefeatArmorBonus += otherPerk.iDefeatArmorBonus;
			strNumSecondaryMeleeAttacks = AddAmounts(strNumSecondaryMeleeAttacks, otherPerk.strNumSecondaryMeleeAttacks);
			strNumSecondaryRangedAttacks = AddAmounts(strNumSecondaryRangedAttacks, otherPerk.strNumSecondaryRangedAttacks);

			strStaminaPerTurn = AddAmounts(strStaminaPerTurn, otherPerk.strStaminaPerTurn);
			strManaPerTurn = AddAmounts(strManaPerTurn, otherPerk.strManaPerTurn);
			strHealingPerTurn = AddAmounts(strHealingPerTurn, otherPerk.strHealingPerTurn);
			strAPPerTurnModifier = AddAmounts(strAPPerTurnModifier, otherPerk.strAPPerTurnModifier);
			fAPPerTurnMultiplier += otherPerk.fAPPerTurnMultiplier;

			onhit_vamp_health += otherPerk.onhit_vamp_health;
			onhit_vamp_stam += otherPerk.onhit_vamp_stam;
			onhit_vamp_mana += otherPerk.onhit_vamp_mana;
			onhit_gain_ire += otherPerk.onhit_gain_ire;
			onhit_gain_stam += otherPerk.onhit_gain_stam;
			onhit_gain_mana += otherPerk.onhit_gain_mana;
			onkill_restore_health += otherPerk.onkill_restore_health;
			onkill_restore_stam += otherPerk.onkill_restore_stam;
			onkill_restore_mana += otherPerk.onkill_restore_mana;

			fMoneyDropModifier += otherPerk.fMoneyDropModifier;
			fResistKnockbackPercent += otherPerk.fResistKnockbackPercent;
			fResistStunPercent += otherPerk.fResistStunPercent;
			fResourceGainModifier += otherPerk.fResourceGainModifier;
			fAdjustAllManaCosts += otherPerk.fAdjustAllManaCosts;
			fAdjustAllStaminaCosts += otherPerk.fAdjustAllStaminaCosts;
			iMagicFind += otherPerk.iMagicFind;
			fHealingBonus += otherPerk.fHealingBonus;
			fXPBonus += otherPerk.fXPBonus;
			fSightModifier += otherPerk.fSightModifier;
			fGadgetModifier += otherPerk.fGadgetModifier;

			// A condition is true in the result if either perk has it.
			bPreventMovement |= otherPerk.bPreventMovement;
			bPreventAction |= otherPerk.bPreventAction;
			bInvisible |= otherPerk.bInvisible;
			bCausesBlindness |= otherPerk.bCausesBlindness;
			iGlowingChampRank = Math.Max(iGlowingChampRank, otherPerk.iGlowingChampRank);

			// ?? only replaces null, so an empty string counts as a set script and is kept.
			script_reactToBlockAttack = script_reactToBlockAttack ?? otherPerk.script_reactToBlockAttack;
			script_reactToDodgeAttack = script_reactToDodgeAttack ?? otherPerk.script_reactToDodgeAttack;
			script_reactToParryAttack = script_reactToParryAttack ?? otherPerk.script_reactToParryAttack;
			script_reactToSoakAttack = script_reactToSoakAttack ?? otherPerk.script_reactToSoakAttack;
			script_reactToTakeHit = script_reactToTakeHit ?? otherPerk.script_reactToTakeHit;
			script_killTarget = script_killTarget ?? otherPerk.script_killTarget;
			script_reactForcedToMove = script_reactForcedToMove ?? otherPerk.script_reactForcedToMove;
			script_onUseConsumable = script_onUseConsumable ?? otherPerk.script_onUseConsumable;
			script_onKilled = script_onKilled ?? otherPerk.script_onKilled;
			script_calculateDamageDealt = script_calculateDamageDealt ?? otherPerk.script_calculateDamageDealt;
			script_calculateDamageTaken = script_calculateDamageTaken ?? otherPerk.script_calculateDamageTaken;
			script_onEndOfTurn = script_onEndOfTurn ?? otherPerk.script_onEndOfTurn;
			script_evaluateTakeHit = script_evaluateTakeHit ?? otherPerk.script_evaluateTakeHit;
			script_onEquipThisItem = script_onEquipThisItem ?? otherPerk.script_onEquipThisItem;
			script_onRemoveThisItem = script_onRemoveThisItem ?? otherPerk.script_onRemoveThisItem;
			// The action script and its priority are taken as a pair. This perk's priority is kept
			// whenever it already has a script.
			if (script_evaluateTakeAction == null)
			{
				script_evaluateTakeAction = otherPerk.script_evaluateTakeAction;
				actionScriptPriority = otherPerk.actionScriptPriority;
			}

			// Marks the combined description for a rebuild.
			bNeedToRecalculateDescription = true;
		}

		/// <summary>
		/// Adds from's count to into's count for each key; keys missing from into start at 0.
		/// </summary>
		static void AddCounts(Dictionary<string, int> into, Dictionary<string, int> from)
		{
			foreach (KeyValuePair<string, int> kvp in from)
			{
				int current;
				into.TryGetValue(kvp.Key, out current);
				into[kvp.Key] = current + kvp.Value;
			}
		}

		/// <summary>
		/// Matches on an exact damageTypeFlag, so a Fire|Ice modifier does not merge with a Fire
		/// one. Unmatched entries are added as copies, so later merges into them leave from's
		/// objects unchanged.
		/// </summary>
		static void CombineModifiers(List<dmDamageModifier> into, List<dmDamageModifier> from)
		{
			foreach (dmDamageModifier other in from)
			{
				// List.Find returns only the first match, so only one same-flag entry absorbs the
				// other modifier.
				dmDamageModifier same = into.Find(m => m.damageTypeFlag == other.damageTypeFlag);
				if (same != null)
				{
					same.CombineWith(other);
				}
				else
				{
					into.Add(new dmDamageModifier(other));
				}
			}
		}

		/// <summary>
		/// Returns the other value when either is null or empty. For example, "3" and "4" give "7",
		/// while "3" and "2x" give "3+2x". Once the result holds a "+", it no longer parses, so
		/// later combines keep appending.
		/// </summary>
		static string AddAmounts(string a, string b)
		{
			if (string.IsNullOrEmpty(b)) return a;
			if (string.IsNullOrEmpty(a)) return b;
			int ia, ib;
			if (int.TryParse(a, out ia) && int.TryParse(b, out ib))
			{
				return (ia + ib).ToString();
			}
			return a + "+" + b;
		}

		// Renown boons keep their running totals as strings on the item.
		public void UpdateDynamicPerkValuesBasedOnRenownStrings(Dictionary<string, string> renownVars)
		{
			// A null table returns at once and does not raise the description flag.
			if (renownVars == null)
			{
				return;
			}

			foreach (KeyValuePair<string, string> kvp in renownVars)
			{
				// Only the key is lower-cased. Each value is parsed as a number and replaces the
				// current total instead of adding to it.
				string key = kvp.Key.ToLowerInvariant();
				if (key.StartsWith("monsterdamage_"))
				{
					// The text after "monsterdamage_" must name a MonsterKnowledgeEnum member,
					// matched without regard to case, or Enum.Parse throws.
					MonsterKnowledgeEnum mke = (MonsterKnowledgeEnum)Enum.Parse(typeof(MonsterKnowledgeEnum), key.Substring("monsterdamage_".Length), true);
					BonusDamageAgainstMonsterTypes[mke] = dmUtilities.GetFloatValue(kvp.Value);
				}
				else if (key.StartsWith("baseelementdamage_"))
				{
					DamageTypes dt = (DamageTypes)Enum.Parse(typeof(DamageTypes), key.Substring("baseelementdamage_".Length), true);
					// Looks for a pure multiplier of exactly this type, one with no added damage.
					// It creates that modifier the first time, so later calls update the same
					// entry instead of stacking new ones.
					dmDamageModifier mod = DamageDealtModifiers.Find(m => m.damageTypeFlag == dt && string.IsNullOrEmpty(m.strAddedDamage));
					if (mod == null)
					{
						mod = new dmDamageModifier(dt);
						DamageDealtModifiers.Add(mod);
					}
					mod.fDamageMultiplier = dmUtilities.GetFloatValue(kvp.Value);
				}
				else if (key == dmRenownedItemBoon.EBoonType.base_health.ToString())
				{
					// Health, magic find and healing are assigned here, replacing any value the
					// def gave.
					iAddBaseHealth = dmUtilities.GetIntValue(kvp.Value);
				}
				else if (key == "renown_magic_find")
				{
					iMagicFind = dmUtilities.GetIntValue(kvp.Value);
				}
				else if (key == "renown_healing_bonus")
				{
					fHealingBonus = dmUtilities.GetFloatValue(kvp.Value);
				}
			}

			bNeedToRecalculateDescription = true;
		}

		#endregion

		#region Effects

		/// <summary>
		/// Adds this perk's bonuses to the caller's running totals, so a caller can pass the same
		/// variables through several perks in turn.
		/// </summary>
		public void GetAttackRollModifiers(ref int iMeleeHit, ref int iRangedHit, ref int iSpellHit, ref int iDefeatBlock, ref int iDefeatParry, ref int iDefeatArmor)
		{
			iMeleeHit += iMeleeHitBonus;
			iRangedHit += iRangedHitBonus;
			iSpellHit += iSpellHitBonus;
			iDefeatBlock += iDefeatBlockBonus;
			iDefeatParry += iDefeatParryBonus;
			iDefeatArmor += iDefeatArmorBonus;
		}

		// A plain perk lets all the damage through; status effects with a shield soak some.
		public virtual int AffectDamageTaken(DamageData dd, ref int iAbsorbed, ref int iReduced)
		{
			// Returns the full amount and leaves iAbsorbed and iReduced unchanged.
			return dd.iAmountOfDamage;
		}

		/// <summary>
		/// The base getters are virtual so subclasses can compute their own amount. Here each one
		/// returns the parsed field.
		/// </summary>
		public virtual int GetAdditionalBaseArmor()
		{
			return iAddBaseArmor;
		}

		public virtual int GetAdditionalBaseSpellpower()
		{
			return iAddBaseSpellpower;
		}

		public virtual int GetAdditionalBaseHealth()
		{
			return iAddBaseHealth;
		}

		public int GetHealingPerTurn()
		{
			// No per-turn healing text counts as 0. Any other text is handed to GetIntValue.
			if (string.IsNullOrEmpty(strHealingPerTurn))
			{
				return 0;
			}
			return dmUtilities.GetIntValue(strHealingPerTurn);
		}

		public bool AllowMovement()
		{
			return !bPreventMovement;
		}

		public bool AllowAttack()
		{
			return !bPreventAction;
		}

		public bool PrerequisitesMet(dmCreature challenger, ref string strNotMet)
		{
			// Cleared first, so the message is empty whenever the check passes.
			strNotMet = "";
			if (challenger == null)
			{
				// With no creature there is nothing to check, so the perk counts as available.
				return true;
			}

			// The level is checked before the perks, and only the first failing requirement is
			// reported.
			if (iLevelRequired > 0 && challenger.iLevel < iLevelRequired)
			{
				strNotMet = "^1Requires level " + iLevelRequired + ".^7";
				return false;
			}

			foreach (string strPerk in strPrerequisitePerks)
			{
				if (!challenger.HasPerk(strPerk))
				{
					// Looks up the archetype to show its display name, and falls back to the
					// stored key if none is found.
					dmPerk needed = dmUtilities.theGame.GetGameSystemDataArchetype(strPerk) as dmPerk;
					strNotMet = "^1Requires " + (needed != null ? needed.Name : strPerk) + ".^7";
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Text

		public virtual string GetDescriptionString()
		{
			// The literal "none" is treated the same as a missing description.
			if (string.IsNullOrEmpty(strDescription) || strDescription == "none")
			{
				return "";
			}
			return strDescription;
		}

		public override void GetNameAndDescription(ref string strName, ref string _strDescription, bool bUseStringColoring = true)
		{
			strName = Name;
			_strDescription = GetDescriptionString();
		}

		/// <summary>
		/// Writes one line per nonzero or present effect into strData starting at index, and leaves
		/// index just past the last line written. The caller must size the array for every line,
		/// since any write past the end throws. Lines always come out in the order below.
		/// </summary>
		public void GetModifierStrings(ref string[] strData, ref int index)
		{
			for (int i = 0; i < statModifiers.Length; i++)
			{
				if (statModifiers[i] != 0)
				{
					// For example, a slot value of 3 gives "^5+3 " plus the stat's name, and -2
					// gives "^5-2 " plus the name.
					strData[index++] = "^5" + Signed(statModifiers[i]) + " " + dmUtilities.GetStatName((CharacterStat)i) + "^7";
				}
			}

			AddLine(ref strData, ref index, iAddBaseHealth, "Health");
			AddPercentLine(ref strData, ref index, fBaseHealthMod, "Health");
			AddLine(ref strData, ref index, iAddBaseArmor, "Armor");
			AddPercentLine(ref strData, ref index, fChangeArmor, "Armor");
			AddLine(ref strData, ref index, iAddBaseDodge, "Dodge");
			AddPercentLine(ref strData, ref index, fChangeDodge, "Dodge");
			AddLine(ref strData, ref index, iAddBaseBlock, "Block");
			AddPercentLine(ref strData, ref index, fChangeBlock, "Block");
			AddLine(ref strData, ref index, iAddBaseParry, "Parry");
			AddPercentLine(ref strData, ref index, fChangeParry, "Parry");
			AddLine(ref strData, ref index, iAddBaseCrit, "Crit Chance");
			AddPercentLine(ref strData, ref index, fChangeCrit, "Crit Chance");
			AddPercentLine(ref strData, ref index, fCritDamageMultiplier, "Crit Damage");
			AddLine(ref strData, ref index, iAddBaseSpellpower, "Spellpower");
			AddLine(ref strData, ref index, iMeleeHitBonus, "Melee Accuracy");
			AddLine(ref strData, ref index, iRangedHitBonus, "Ranged Accuracy");
			AddLine(ref strData, ref index, iSpellHitBonus, "Spell Accuracy");
			AddLine(ref strData, ref index, iDefeatArmorBonus, "Armor Piercing");
			AddLine(ref strData, ref index, iDefeatBlockBonus, "Defeat Block");
			AddLine(ref strData, ref index, iDefeatParryBonus, "Defeat Parry");

			foreach (dmDamageModifier mod in DamageDealtModifiers)
			{
				string types = DamageTypeNames(mod.damageTypeFlag);
				// Added damage of "0" or empty shows nothing, while a nonzero multiplier shows its
				// own percent line.
				if (!string.IsNullOrEmpty(mod.strAddedDamage) && mod.strAddedDamage != "0")
				{
					// DamageTypeNames ends with a space, so a fire modifier reads "+X Fire
					// Damage". With no named types it reads "+X Damage".
					strData[index++] = "^5+" + mod.strAddedDamage + " " + types + "Damage^7";
				}
				if (mod.fDamageMultiplier != 0f)
				{
					strData[index++] = "^5" + SignedPercent(mod.fDamageMultiplier) + " " + types + "Damage^7";
				}
			}
			foreach (dmDamageModifier mod in DamageTakenFlatResists)
			{
				if (mod.fDamageMultiplier != 0f)
				{
					strData[index++] = "^5" + SignedPercent(mod.fDamageMultiplier) + " " + DamageTypeNames(mod.damageTypeFlag) + "Resist^7";
				}
			}
			foreach (dmDamageModifier mod in ElementalResistRatings)
			{
				if (mod.fDamageMultiplier != 0f)
				{
					strData[index++] = "^5" + SignedPercent(mod.fDamageMultiplier) + " " + DamageTypeNames(mod.damageTypeFlag) + "Resist Rating^7";
				}
			}
			foreach (dmDamageModifier mod in RecurringDamage)
			{
				// Recurring damage is always listed, with ^1, as the other drawbacks here are,
				// even when its amount text is empty.
				strData[index++] = "^1" + mod.strAddedDamage + " " + DamageTypeNames(mod.damageTypeFlag) + "Damage per turn^7";
			}
			foreach (KeyValuePair<MonsterKnowledgeEnum, float> kvp in BonusDamageAgainstMonsterTypes)
			{
				// Zero bonuses are skipped, so an entry that adds up to 0 during combining
				// disappears from the text.
				if (kvp.Value != 0f)
				{
					strData[index++] = "^5" + SignedPercent(kvp.Value) + " Damage vs " + kvp.Key.ToString() + "^7";
				}
			}
			foreach (KeyValuePair<DamageTypes, DamageTypes> kvp in damageTypeConversionMap)
			{
				strData[index++] = "^5" + DamageTypeNames(kvp.Key) + "Damage becomes " + DamageTypeNames(kvp.Value) + "Damage^7";
			}

			AddAmountLine(ref strData, ref index, strHealingPerTurn, "Health per turn");
			AddAmountLine(ref strData, ref index, strStaminaPerTurn, "Stamina per turn");
			AddAmountLine(ref strData, ref index, strManaPerTurn, "Mana per turn");
			AddAmountLine(ref strData, ref index, strAPPerTurnModifier, "Speed");
			AddPercentLine(ref strData, ref index, fAPPerTurnMultiplier, "Speed");
			AddAmountLine(ref strData, ref index, strNumSecondaryMeleeAttacks, "Extra Melee Attacks");
			AddAmountLine(ref strData, ref index, strNumSecondaryRangedAttacks, "Extra Ranged Attacks");

			AddPercentLine(ref strData, ref index, onhit_vamp_health, "Health Drained on Hit");
			AddPercentLine(ref strData, ref index, onhit_vamp_stam, "Stamina Drained on Hit");
			AddPercentLine(ref strData, ref index, onhit_vamp_mana, "Mana Drained on Hit");
			AddLine(ref strData, ref index, onhit_gain_ire, "Ire on Hit");
			AddLine(ref strData, ref index, onhit_gain_stam, "Stamina on Hit");
			AddLine(ref strData, ref index, onhit_gain_mana, "Mana on Hit");
			AddPercentLine(ref strData, ref index, onkill_restore_health, "Health on Kill");
			AddPercentLine(ref strData, ref index, onkill_restore_stam, "Stamina on Kill");
			AddPercentLine(ref strData, ref index, onkill_restore_mana, "Mana on Kill");

			AddPercentLine(ref strData, ref index, fResistStunPercent, "Stun Resist");
			AddPercentLine(ref strData, ref index, fResistKnockbackPercent, "Knockback Resist");
			AddPercentLine(ref strData, ref index, fResourceGainModifier, "Resource Gain");
			AddPercentLine(ref strData, ref index, fAdjustAllManaCosts, "Mana Costs");
			AddPercentLine(ref strData, ref index, fAdjustAllStaminaCosts, "Stamina Costs");
			AddLine(ref strData, ref index, iMagicFind, "Magic Find");
			AddPercentLine(ref strData, ref index, fHealingBonus, "Healing");
			AddPercentLine(ref strData, ref index, fMoneyDropModifier, "Coin Found");
			AddPercentLine(ref strData, ref index, fXPBonus, "Experience");
			AddPercentLine(ref strData, ref index, fSightModifier, "Sight");
			AddPercentLine(ref strData, ref index, fGadgetModifier, "Gadgets");

			foreach (KeyValuePair<string, int> kvp in statusEffectsAppliedOnCreaturesWeHit)
			{
				// Shows the status effect's display name when the archetype exists and has one;
				// otherwise it shows the stored key.
				dmStatusEffect effect = dmUtilities.theGame.statusEffectArchetypes.Find(e => e.ArchetypeName == kvp.Key);
				string effectName = (effect != null && !string.IsNullOrEmpty(effect.Name)) ? effect.Name : kvp.Key;
				strData[index++] = "^5" + kvp.Value + "% chance to inflict " + effectName + " on hit^7";
			}
			foreach (string strPower in strGrantedPowers)
			{
				// Shows the power's hotbar name when it is found, or the raw power key when it is
				// not.
				dmSpecialPower power = dmUtilities.theGame.ReadUniqueGenerationDataArchetype<dmSpecialPower>(strPower);
				strData[index++] = "^5Grants " + (power != null ? power.GetHotbarableName() : strPower) + "^7";
			}
			foreach (Proc proc in procsOnSuccessfulHit)
			{
				// Proc descriptions are written as they are, with no colour codes added.
				strData[index++] = proc.strProcDescription;
			}
			foreach (Proc proc in procsOnTakeDamage)
			{
				strData[index++] = proc.strProcDescription;
			}
			if (bPreventMovement)
			{
				strData[index++] = "^1Can't move^7";
			}
			if (bPreventAction)
			{
				strData[index++] = "^1Can't act^7";
			}
			if (bInvisible)
			{
				strData[index++] = "^5Invisible^7";
			}
			if (bCausesBlindness)
			{
				strData[index++] = "^1Blinded^7";
			}
		}

		/// <summary>
		/// Positive values get a "+", negative values already carry "-", and zero prints as "0".
		/// </summary>
		static string Signed(int i)
		{
			return (i > 0 ? "+" : "") + i.ToString();
		}

		static string SignedPercent(float f)
		{
			// Multiplies by 100 and rounds half to even. For example, 0.25 gives "+25%", -0.1
			// gives "-10%", 0.125 gives "12%", and 0.004 gives "0%".
			int percent = (int)Math.Round(f * 100f);
			return (percent > 0 ? "+" : "") + percent.ToString() + "%";
		}

		static void AddLine(ref string[] strData, ref int index, int iValue, string strWhat)
		{
			// Zero values write nothing and leave index unchanged.
			if (iValue != 0)
			{
				strData[index++] = "^5" + Signed(iValue) + " " + strWhat + "^7";
			}
		}

		static void AddPercentLine(ref string[] strData, ref int index, float fValue, string strWhat)
		{
			// Zero values write nothing; any nonzero fraction writes a line, even one that rounds
			// to "0%".
			if (fValue != 0f)
			{
				strData[index++] = "^5" + SignedPercent(fValue) + " " + strWhat + "^7";
			}
		}

		static void AddAmountLine(ref string[] strData, ref int index, string strValue, string strWhat)
		{
			// Skips empty text and exactly "0", but "0.0" would still print. A leading "-" keeps
			// its sign; anything else gets a "+", so "2" reads "+2".
			if (!string.IsNullOrEmpty(strValue) && strValue != "0")
			{
				strData[index++] = "^5" + (strValue.StartsWith("-") ? "" : "+") + strValue + " " + strWhat + "^7";
			}
		}

		/// <summary>
		/// namedDamageTypes and damageTypeNames are parallel: entry i of one names entry i of the
		/// other. Both hold ten entries, so any change to one must be matched in the other.
		/// </summary>
		static readonly DamageTypes[] namedDamageTypes = { DamageTypes.DMG_MELEE, DamageTypes.DMG_RANGED, DamageTypes.DMG_SPELL,
			DamageTypes.DMG_FIRE, DamageTypes.DMG_ICE, DamageTypes.DMG_POISON, DamageTypes.DMG_STARLIGHT, DamageTypes.DMG_PURPLE,
			DamageTypes.DMG_BLEED, DamageTypes.DMG_RANDOMELEMENT };
		static readonly string[] damageTypeNames = { "Melee", "Ranged", "Spell", "Fire", "Ice", "Poison", "Starlight", "Dark", "Bleed", "Random Element" };

		// Ends with a space when not empty, so it reads as a prefix.
		static string DamageTypeNames(DamageTypes flags)
		{
			// Walks the flags in table order. Fire|Ice gives "Fire Ice ", and a flag with none of
			// these bits gives "".
			string names = "";
			for (int i = 0; i < namedDamageTypes.Length; i++)
			{
				if ((flags & namedDamageTypes[i]) != 0)
				{
					names += damageTypeNames[i] + " ";
				}
			}
			return names;
		}

		#endregion

		#region ITooltippable implement

		/// <summary>
		/// The icon sprite is built on first request and then reused.
		/// </summary>
		dmSprite tooltipSprite;
		bool bTooltipSpriteMade;

		public dmSprite GetTooltipSprite()
		{
			// Built only once, so a later change to vPowerIconIndex does not move an icon already
			// made.
			if (!bTooltipSpriteMade)
			{
				bTooltipSpriteMade = true;
				tooltipSprite = new dmSprite();
				tooltipSprite.TextureName = "textures/power_icons";
				tooltipSprite.iTextureID = dmUtilities.theGame.theRenderer.GetIDFromTexturePath(tooltipSprite.TextureName);
				// Icon cells are 150 pixels apart across and 50 down, each starting 1 pixel in.
				// Index (2,1) gives xLoc 301 and yLoc 51, with a 48 by 48 cut.
				tooltipSprite.xLoc = 1 + (int)vPowerIconIndex.X * 150;
				tooltipSprite.yLoc = 1 + (int)vPowerIconIndex.Y * 50;
				tooltipSprite.Width = 48;
				tooltipSprite.Height = 48;
			}
			return tooltipSprite;
		}

		public string GetTooltipTitle()
		{
			return Name;
		}

		public string GetTooltipMainText()
		{
			return GetDescriptionString();
		}

		public string GetTooltipFlavorText()
		{
			return strPerkFlavor;
		}

		// A perk's tooltip shows the perk itself, not a power.
		public dmSpecialPower GetSpecialPowerFromData()
		{
			return null;
		}

		public string GetErrorStringForUseByHero()
		{
			// Checks the game's dungeonMans creature and returns the first unmet requirement, or
			// "" when all are met.
			string strNotMet = "";
			PrerequisitesMet(dmUtilities.theGame.dungeonMans, ref strNotMet);
			return strNotMet;
		}

		#endregion
	}
}
