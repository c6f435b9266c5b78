using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
	//=========================================================================================================
	// Base class for Creatures - things that have stats & inventory.
	//=========================================================================================================
	public partial class dmCreature : dmUpdateActor
	{
		//=========================================================================================================
		// Add status effect
		//=========================================================================================================
		dmStatusEffect AddStatusEffect(dmStatusEffect newStatusEffect)
		{
			// A recurring-damage effect is rejected only when every damage modifier in it would
			// deal 0 or less to this creature; a single modifier that still hurts is enough to
			// apply the whole effect.
			if(newStatusEffect.RecurringDamage != null)
			{
				// for recurring damage effects, determine if the actor would be affected by this damage. If not,
				// fail to apply the effect
				List<dmDamageModifier> recurringDamages = newStatusEffect.RecurringDamage;
				// Despite its name, this counts the damage modifiers that would still hurt; it
				// starts at the modifier count and drops by one per modifier that does nothing.
				int iDamageRecurDelay = 0;
				iDamageRecurDelay = recurringDamages.Count;

				if(iDamageRecurDelay > 0)
				{
					// Test each damage modifier to see what the real (recurring) modifier would be
					foreach(dmDamageModifier damageModifier in recurringDamages)
					{
						// we just need some basic things set
						int damageToDeal = 0;
						int hitQuality = 0;
						int damageBeforeShieldBlock = 0;

						// The modifier is tested against a base of 0 with a null damage type, so
						// only its own contribution decides whether this creature would take
						// damage.
						DamageData recurDamage = damageModifier.GetModifiedDamage(0, DamageTypes.DMG_NULL);
						// The hit quality, pre-block damage and damage-to-deal values are scratch
						// values; this call is a probe and nothing is dealt.
						int combatDmgValue = CalculateCombatDamage(recurDamage, newStatusEffect.inflictor, damageBeforeShieldBlock, ref hitQuality, ref damageToDeal);

						// if combat damage value is 0 or lower, consider it "immune"
						if(combatDmgValue <= 0)
						{
							iDamageRecurDelay--;
						}
					}

					// Zero means every modifier was resisted. The effect is flagged for removal
					// with no time left so the caller does not keep ticking it, and null tells the
					// caller nothing was applied.
					if(iDamageRecurDelay == 0)
					{
						dmUtilities.theGame.AddStringToLog("^3" + Name + "^7 resists ^5" + newStatusEffect.inflictor.Name + "'s^7 status effect!");
						newStatusEffect.bRemove = true;
						newStatusEffect.iDurationRemaining = 0;
						return null;
					}
				}
			}

			// Effects that root or stun are dropped outright against creatures immune to either,
			// whatever else they do.
			if(newStatusEffect.bPreventMovement || newStatusEffect.bPreventAction)
			{
				if(IsImmuneToStunOrFreeze())
				{
					// The resist message is logged only for living creatures, so an effect landing
					// on a corpse stays silent.
					if(health > 0)
					{
						dmUtilities.theGame.AddStringToLog("^3" + Name + "^7 resists being held in place by ^5" + newStatusEffect.inflictor.Name + "'s^7 status effect!");
					}
					newStatusEffect.bRemove = true;
					newStatusEffect.iDurationRemaining = 0;
					return null;
				}
			}

			// Special interaction with the "Psychomanipulation" mastery
			int iPMSpent;
			// A missing "psychomanser" entry leaves iPMSpent at 0, which gives a bonus of 1.
			// Example: 7 ranks gives 7/3+1 = 3 rounds.
			ranksPerMastery.TryGetValue("psychomanser", out iPMSpent);
			int iPsychoBonus = ((iPMSpent / 3)+1);

			// Special interaction with Pay2Lose vars
			int iStatusGoodPenalty = System.Math.Max(0, dmPay2Lose.GetModifier(EPay2LoseModifiers.status_good_penalty));
			int iStatusBadExtra = System.Math.Max(0, dmPay2Lose.GetModifier(EPay2LoseModifiers.status_bad_extra));

			// Only timed effects longer than 2 rounds are adjusted; endless or very short effects
			// keep their authored duration.
			if(newStatusEffect.bEndlessDuration == false && newStatusEffect.iDuration > 2)
			{
				// iDurationRemaining is kept in hundredths of a round, so a 5-round effect starts
				// at 500. A nonzero value set by the caller is kept.
				if(newStatusEffect.iDurationRemaining == 0)
				{
					newStatusEffect.iDurationRemaining = (newStatusEffect.iDuration * 100);
				}

				if(newStatusEffect.IsBeneficial())
				{
					// No floor is applied here, so a large penalty can push a beneficial effect's
					// duration to zero or below.
					newStatusEffect.iDuration -= iStatusGoodPenalty;
					newStatusEffect.iDurationRemaining -= (iStatusGoodPenalty * 100);

					// This class-feature bit lengthens beneficial effects by the
					// Psychomanipulation bonus (see iPsychoBonus).
					if((enabledClassFeatures & 2147483648ul) != 0)
					{
						newStatusEffect.iDuration += iPsychoBonus;
						newStatusEffect.iDurationRemaining += (iPsychoBonus * 100);
					}
				}
				else if(newStatusEffect.IsDetrimental())
				{
					// Detrimental effects have their remaining time rebuilt from iDuration below,
					// so any caller-set remaining time is replaced.
					newStatusEffect.iDuration += iStatusBadExtra;

					if((enabledClassFeatures & 2147483648ul) != 0)
					{
						newStatusEffect.iDuration -= iPsychoBonus;
					}

					// After the extra rounds and the Psychomanipulation reduction, a harmful
					// effect still lasts at least 1 round. Example: 3 + 0 - 4 gives -1, raised to
					// 1.
					if(newStatusEffect.iDuration < 1)
					{
						newStatusEffect.iDuration = 1;
					}

					newStatusEffect.iDurationRemaining = (newStatusEffect.iDuration * 100);
				}
			}

			// Only the first effect with the same archetype is found, so the list is expected to
			// hold at most one per archetype.
			dmStatusEffect effectOfSameArchetypeAlreadyInPlay = statusEffects.Find(s => { return s.ArchetypeName == newStatusEffect.ArchetypeName; });
			if(effectOfSameArchetypeAlreadyInPlay != null)
			{
				// A stackable effect merges into the existing instance and the existing one is
				// returned. Otherwise the old effect is replaced, which restarts its duration.
				if(effectOfSameArchetypeAlreadyInPlay.bStackable)
				{
					effectOfSameArchetypeAlreadyInPlay.NotifyStacked(newStatusEffect);
					newStatusEffect = effectOfSameArchetypeAlreadyInPlay;
				}
				else
				{
					// The old effect is removed from the list before NotifyRemoved runs, so the
					// removal handler does not see it as still active.
					statusEffects.Remove(effectOfSameArchetypeAlreadyInPlay);
					effectOfSameArchetypeAlreadyInPlay.NotifyRemoved(true);
					
					statusEffects.Add(newStatusEffect);
					newStatusEffect.NotifyAdded(this);
				}
			}
			else
			{
				statusEffects.Add(newStatusEffect);
				newStatusEffect.NotifyAdded(this);
			}

			// The sort runs after every add so that effects stay in the order the sorter defines.
			statusEffects.Sort(myStatusEffectSorter);

			ApplyConditionTextForEffectRightNow(newStatusEffect);
			// Cached combat values depend on active effects and must be rebuilt after any change.
			DirtyBattleCache();

			return newStatusEffect;
		}

		public void ForceRemoveAllStatusEffects()
		{
			// Each effect is notified as forced, and its condition text is cleared before the list
			// is emptied, so no stale text points at a removed effect.
			foreach(dmStatusEffect effect in statusEffects)
			{
				effect.iDurationRemaining = 0;
				effect.NotifyRemoved(true);
				listConditionText.RemoveAll(rct => rct.relatedEffect == effect);
			}

			statusEffects.Clear();
			DirtyBattleCache();
			// Stats are recalculated once at the end rather than after each removal.
			RecalculateStats();
		}

		public void RemoveStatusEffect(dmStatusEffect killStatusEffect)
		{
			// During the RecoverAP phase the removal-fail roll is skipped, so effects that expire
			// naturally always come off.
			if(dmUtilities.theGame.gamePhase != GameTurnPhase.RecoverAP)
			{
				if(killStatusEffect.IsDetrimental() && this is dmHero)
				{
					// A modifier value of N fails removal of a hero's debuff about N% of the time
					// on a 1d100 roll; 0 never fails and 100 or more always fails.
					if(dmPay2Lose.GetModifier(EPay2LoseModifiers.status_removal_fail) >= dmUtilities.RollDice("1d100"))
					{
						dmUtilities.theGame.AddStringToLog("^1Effect Removal Failed!^7 Tough luck there champ.");
						return;
					}
				}
			}

			// Remaining time is zeroed before the effect leaves the list, so anything still
			// holding it sees it as expired.
			killStatusEffect.iDurationRemaining = 0;
			statusEffects.Remove(killStatusEffect);
            killStatusEffect.NotifyRemoved(false);
			listConditionText.RemoveAll(rct => rct.relatedEffect == killStatusEffect);
			DirtyBattleCache();
			RecalculateStats();
			// The list is sorted again after the stats are recalculated, so the sorter order holds
			// once removal finishes.
			statusEffects.Sort(myStatusEffectSorter);
		}


		//=========================================================================================================
		// Remove Status effect
		//=========================================================================================================
		public void RemoveStatusEffect(string strStatus)
		{
			dmStatusEffect toRemove = null;

			// The loop does not stop at a match, so if several effects share the archetype, the
			// last one is removed.
			for(int i = 0; i < statusEffects.Count; i++)
			{
				if(statusEffects[i].ArchetypeName == strStatus)
				{
					toRemove = statusEffects[i];
				}
			}

			// An archetype that is not present is ignored.
			if(toRemove != null)
			{
				RemoveStatusEffect(toRemove);
			}
		}

		//=========================================================================================================
		// Remove a debuff at random
		//=========================================================================================================
		public void RemoveDebuffAtRandom()
		{
			List<dmStatusEffect> debuffs = new List<dmStatusEffect>();

			for(int i = 0; i < statusEffects.Count; i++)
			{
				if(statusEffects[i].IsDetrimental())
				{
					debuffs.Add(statusEffects[i]);
				}
			}

			if(debuffs.Count == 0)
				return;

			// Picks one debuff uniformly through the modulo of a random int; with no debuffs the
			// method returns earlier so the modulo never divides by zero.
			dmStatusEffect effectToRemove = debuffs[dmUtilities.RandomInt() % debuffs.Count];
			RemoveStatusEffect(effectToRemove);
		}

		//=========================================================================================================
		// Get character's highest scored mastery - who are you, really?
		//=========================================================================================================
		public string GetBestMastery()
		{
			List<string> rankedMasteriesOverThree = new List<string>();

			foreach(dmMastery mastery in masteries)
			{
				// Armor, shield, weapon and bow masteries are excluded from the pick, as are
				// masteries taught at the academy (below).
				if(mastery.ArchetypeName != "mastery_armor" &&
				   mastery.ArchetypeName != "mastery_shieldcraft" &&
				   mastery.ArchetypeName != "mastery_weapons" &&
				   mastery.ArchetypeName != "mastery_bows")
				{
					// Only masteries with at least 3 points spent by the player qualify.
					if(mastery.iPointsSpentByPlayer >= 3)
					{
						rankedMasteriesOverThree.Add(mastery.ArchetypeName);
					}
				}
			}

			List<string> academyMasteries = dmGazetteer.GetAllMasteriesTaughtAtAcademy();
			if(academyMasteries != null)
			{
				foreach(string names in academyMasteries)
				{
					if(rankedMasteriesOverThree.Contains(names))
					{
						rankedMasteriesOverThree.Remove(names);
					}
				}
			}

			// With no qualifying mastery the fixed fallback "hammer" is returned.
			if(rankedMasteriesOverThree.Count < 1)
				return "hammer";

			// When several masteries qualify one is chosen at random, so repeated calls may
			// disagree.
			int iRandomElement = dmUtilities.RandomInt() % rankedMasteriesOverThree.Count;
			return rankedMasteriesOverThree[iRandomElement];
		}

		//=========================================================================================================
		// Get the item in the given slot
		//=========================================================================================================
		public dmItem GetItemForSlot(ESlot slotID)
		{
			// slotID must lie inside the equippedItems array; an empty slot returns null.
			return equippedItems[(int)slotID];
		}

		//=========================================================================================================
		// Update all stats to include modifiers from status effects, magic items, etc
		//=========================================================================================================
		public override void RecalculateStats()
		{
			// apply stat modifiers
			for(int i = 0; i < 4; i++)
			{
				// Each of the 4 stats is rebuilt from its base every time, so modifiers never pile
				// up across recalculations.
				currentStats[i] = baseStats[i];

				foreach(dmPerk p in perks)
					currentStats[i] += p.statModifiers[i];

				for(int j = 0; j < statusEffects.Count; j++)
					currentStats[i] += statusEffects[j].statModifiers[i];

				// loop over all items in players inventory that are equipped, apply stat modifiers
				for(int j = 0; j < inventoryList.Count; j++)
				{
					// Only equipped items count; items that are merely carried give no stat bonus.
					if(inventoryList[j].bEquipped)
					{
						for(int k = 0; k < inventoryList[j].magicModifiers.Count; k++)
							currentStats[i] += inventoryList[j].magicModifiers[k].statModifiers[i];

						if (inventoryList[j] is dmTrinket trinketItem)
						{
							currentStats[i] += trinketItem.statBonuses[i];
						}
					}
				}
			}

			// The combat cache is rebuilt after the stats and before the health math, because the
			// math below reads battleDataCache.
			RecalculateAndCacheCombatStats();

			// calculate max Health
			int healthIncrement = 0;
			// Max health comes from stat 0 in three tiers that use up the stat as they go.
			int statValAdjustedForMath = currentStats[(int)CharacterStat.STAT_Stremf];

			// Eight point gain
			if(statValAdjustedForMath > 8)
			{
				// Above 8, the first 8 points add a flat 16 and are used up.
				healthIncrement = 16;
				statValAdjustedForMath -= 8;
			}
			else
			{
				// Up to 8 points this works out to +1 health per point (2x minus x).
				healthIncrement = (statValAdjustedForMath * 2);
				healthIncrement -= statValAdjustedForMath;
			}

			// Four point gain
			if(statValAdjustedForMath > 12)
			{
				healthIncrement += 16;
				statValAdjustedForMath -= 12;
			}
			else if(statValAdjustedForMath > 0)
			{
				// Integer halving drops remainders, and a zero or negative stat adds nothing here.
				healthIncrement += (statValAdjustedForMath / 2);
			}

			// +1 gain
			if(statValAdjustedForMath != 0)
			{
				healthIncrement += (statValAdjustedForMath / 3);
			}

			maxHealth = healthIncrement;
			maxHealth += baseHealth;
			maxHealth += battleDataCache.iBaseHealthBonus;

			// Level growth starts at level 2 but then runs from level 1 up to iLevel, adding one
			// increment per level with a multiplier that starts at 1.1 and grows by 0.2 each time.
			// Example: stat 10 at level 2 adds (int)(4*1.1) + (int)(4*1.3) = 4 + 5 = 9.
			if(iLevel > 1)
			{
				float currentMod = 1.1f;
				for(int i = 1; i <= iLevel; i++)
				{
					maxHealth += (int)((currentStats[(int)CharacterStat.STAT_Stremf] * 0.4f) * currentMod);
					currentMod += 0.2f;
				}
			}

			if(battleDataCache.fBaseHealthIncrease != 0)
			{
                // The percentage change always moves health by at least 1 in its own direction, so
                // small multipliers on low health still have an effect.
                int healthChange = (int)(battleDataCache.fBaseHealthIncrease * maxHealth);

                if (battleDataCache.fBaseHealthIncrease > 0)
                {
                    healthChange = System.Math.Max(healthChange, 1);
                }
                else if (battleDataCache.fBaseHealthIncrease < 0)
                {
                    healthChange = System.Math.Min(healthChange, -1);
                }

                maxHealth += healthChange;
			}

			if(dmGazetteer.bIronmansMode)
			{
				// In Ironmans mode each STREMF academy unlock adds 1 flat max health.
				maxHealth += dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF);
			}

			int iHealthDown = dmPay2Lose.GetModifier(EPay2LoseModifiers.player_max_health_down);
			if(iHealthDown > 0)
			{
				// The percentage cut rounds toward zero. Example: 5% of 57 is 2.85, which removes
				// 2.
				maxHealth -= (int)(maxHealth * (iHealthDown * 0.01f));
			}

			int iPermanentHealthLoss = dmUtilities.GetIntValue(GetScriptVar("p2l_maxhealth_permanent_wounds"));
			if(iPermanentHealthLoss > 0)
			{
				maxHealth -= iPermanentHealthLoss;
				if(maxHealth < 1)
				{
					maxHealth = 1;
				}
			}

			// Current values are clamped down to the new maximums but never raised.
			if(health > maxHealth)
				health = maxHealth;

			// calculate stamina
			maxStamina = (int)GetStaminaValueForLevelAndStats(currentStats[(int)CharacterStat.STAT_Cyriro], currentStats[(int)CharacterStat.STAT_Stremf], iLevel);
			// Slot 8 is read here as the chest piece. A chest item with flag bit 8192 cuts stamina
			// by 20%, and this is applied before the percentage bonus.
			dmEquippable chest = equippedItems[8];
			if(chest != null && (chest.itemInfoFlags & 8192ul) != 0)
			{
				maxStamina = (int)(maxStamina * 0.8f);
			}

			// add base
			maxStamina += (int)(battleDataCache.fBaseStaminaBonus * maxStamina);

			int iResourcesDown = dmPay2Lose.GetModifier(EPay2LoseModifiers.player_resources_down);
			if(iResourcesDown > 0)
			{
				// The same resources-down percentage also lowers max ire below.
				maxStamina -= (int)(maxStamina * (iResourcesDown * 0.01f));
			}

			if(stamina > maxStamina)
				stamina = maxStamina;

			// calculate mana
			maxMana = GetMaxManaBasedOnRank();

			if(mana > maxMana)
				mana = maxMana;

			// Ire exists only with this class-feature bit; otherwise max ire is 0.
			if((enabledClassFeatures & 4194304ul) > 0)
			{
				if (iResourcesDown > 0)
				{
					maxIre = (100 - iResourcesDown);
				}
				else
				{
					maxIre = 100;
				}
			}
			else
			{
				maxIre = 0;
			}

			// The deadpulse cap is reset to a fixed 5 on every recalculation.
			iMaxDeadpulses = 5;
		}

		//=========================================================================================================
		// Get mana amount given rank in Wizard's Mastery
		//=========================================================================================================
		public int GetMaxManaBasedOnRank()
		{
			int iMaxMana = 0;

			// store a local copy of Wizards stat
			int iWizardsRank;
			// A missing "wizardmans" entry leaves the rank at 0, which means no mana.
			ranksPerMastery.TryGetValue("wizardmans", out iWizardsRank);

			// Rank 1 gives 30 mana and each further rank adds 10. Example: rank 4 gives 30 + 3*10
			// = 60.
			if(iWizardsRank > 0)
				iMaxMana = 30;

			if(iWizardsRank > 1)
				iMaxMana += ((iWizardsRank-1) * 10);

			return iMaxMana;
		}

		//=========================================================================================================
		//	GetBaselineStaminaForLevel - based on the CChar's starting stats, determine the baseline stamina in the game
		//using Char CYRIRO and Stremf combined with magic that gets applied
		//---------------------------------------------------------------------------------------------------------
		public float GetBaselineStaminaForLevel(int iLevel)
		{
			// Levels below 4, and any level past 15 (the default case), use the starting baseline
			// stats of 12 cyriro and 16 stremf.
			if(iLevel < 4)
				return GetStaminaValueForLevelAndStats(12, 16, iLevel);

			switch(iLevel)
			{
			case 4:
				return GetStaminaValueForLevelAndStats(12, 17, iLevel);

			case 5:
				return GetStaminaValueForLevelAndStats(14, 18, iLevel);

			case 6:
				return GetStaminaValueForLevelAndStats(18, 19, iLevel);

			case 7:
				return GetStaminaValueForLevelAndStats(20, 22, iLevel);

			case 8:
				return GetStaminaValueForLevelAndStats(21, 25, iLevel);

			case 9:
				return GetStaminaValueForLevelAndStats(22, 28, iLevel);

			case 10:
				return GetStaminaValueForLevelAndStats(23, 31, iLevel);

			case 11:
				return GetStaminaValueForLevelAndStats(24, 35, iLevel);

			case 12:
				return GetStaminaValueForLevelAndStats(25, 39, iLevel);

			case 13:
				return GetStaminaValueForLevelAndStats(26, 45, iLevel);

			case 14:
				return GetStaminaValueForLevelAndStats(27, 50, iLevel);

			case 15:
				return GetStaminaValueForLevelAndStats(28, 55, iLevel);

			default:
				return GetStaminaValueForLevelAndStats(12, 16, iLevel);
			}
		}

		//=========================================================================================================
		//	GetStaminaValueForLevelAndStats
		// This is a convenience overload for that can be used to evaluate stamina at different levels with 
		// different stats.
		//---------------------------------------------------------------------------------------------------------
		public float GetStaminaValueForLevelAndStats(int cyriroVal, int stremfVal, int iLevel)
		{
			float fReturnValue = 0f;

			// The base is cyriro plus half of stremf. Example: cyriro 12 and stremf 16 give 20.
			float fBaseStaminaFromStats = ((stremfVal * 0.5f) + (cyriroVal));
			fReturnValue = fBaseStaminaFromStats;

			// From level 2 up, 36% of the base is added per level, counted from level 1. Example:
			// base 20 at level 3 gives 20 + 6*3.6 = 41.6.
			if(iLevel > 1)
			{
				fReturnValue += ((fBaseStaminaFromStats * 0.3f) * ((iLevel) * 1.2f));
			}

			return fReturnValue;
		}

		//=========================================================================================================
		//	GetScienceDefenseDuration
		//		For consistency and ease of menu access, this function is for getting 'defensive duration bonus'
		// ie, the amount in ROUNDS that should be added/subtracted to the length of effect.
		//---------------------------------------------------------------------------------------------------------
		public virtual float GetScienceDefenseDuration()
		{
			// Stat 2 at 10 is neutral. Each point above or below moves the duration by about a
			// third of a round, and the result can be negative.
			return ((currentStats[(int)CharacterStat.STAT_Science] - 10f) * 0.333f);
		}

		//=========================================================================================================
		//	GetScienceOffenseDuration
		//		For consistency and ease of menu access, this function is for getting 'offensive duration bonus'
		// ie, the amount in ROUNDS that should be added/subtracted to the length of effect.
		//---------------------------------------------------------------------------------------------------------
		public virtual float GetScienceOffenseDuration()
		{
			// Each point of stat 2 away from 10 moves the duration by a quarter round, so 14 gives
			// +1.
			return ((currentStats[(int)CharacterStat.STAT_Science] - 10f) * 0.25f);
		}

		//=========================================================================================================
		//	GetScienceEffectIncrease
		//		For consistency and ease of menu access, this function is for a bonus in effectiveness for offense 
		//when using magic.  In this case its a percentage increase per point
		//---------------------------------------------------------------------------------------------------------
		public virtual float GetScienceEffectIncrease()
		{
			return (currentStats[(int)CharacterStat.STAT_Science] - 10f) * 0.25f;
		}

		//=========================================================================================================
		//	GetScienceEffectDecrease
		//		For consistency and ease of menu access, this function is for a detriment in effectiveness for
		// enemies' defense when using magic.  In this case its a percentage increase per point
		//---------------------------------------------------------------------------------------------------------
		public virtual float GetScienceEffectDecrease()
		{
			return (currentStats[(int)CharacterStat.STAT_Science] - 10f) * 0.25f;
		}

		//=========================================================================================================
		//	GetScienceDeltaFromBaseline
		//		This amount is used in many of the attack specials.
		//---------------------------------------------------------------------------------------------------------
		public int GetScienceDeltaFromBaseline()
		{
			// This is stat 2 above 12, but never less than 1, so callers can multiply or divide by
			// it safely.
			return System.Math.Max(1, currentStats[(int)CharacterStat.STAT_Science] - 12);
		}

		//=========================================================================================================
		//	GetGloryDamageBonus
		//		When someone does something with the bonus damage from Glory, this is the amount.
		//---------------------------------------------------------------------------------------------------------
		public virtual int GetGloryDamageBonus()
		{
			return battleDataCache.iGloryDamageBonus;
		}

		//=========================================================================================================
		//	GetCyriroAndStremfAverage
		//		Cached average of Cyriro and Stremf.
		//---------------------------------------------------------------------------------------------------------
		public int GetCyriroAndStremfAverage()
		{
			return battleDataCache.iCyriroAndStremfStatAverage;
		}


		//=========================================================================================================
		//	GetRangedDamageBonus
		//		Cached ranged damage bonus.
		//---------------------------------------------------------------------------------------------------------
		public int GetRangedDamageBonus()
		{
			return battleDataCache.iRangedAverageDamage;
		}

		//=========================================================================================================
		//	GetQuickDashRange
		//		Quick dash range grows with the stamina spent on it compared to its base cost.
		//---------------------------------------------------------------------------------------------------------
		public int GetQuickDashRange()
		{
			// The dash range is 2 without the power and is always kept between 2 and 5 when the
			// power is present.
			int p_iReturn = 2;
			if(specialPowers == null)
				return p_iReturn;

			for(int i = 0; i < specialPowers.Count; i++)
			{
				dmSpecialPower p_sp = specialPowers[i];
				if(p_sp.ArchetypeName == "sp_quick_dash")
				{
					double p_iCurrentCost = p_sp.GetStaminaCost(this);
					double p_iBaseCost = p_sp.GetBaseStaminaCost(this);

					// The range grows by one for each whole multiple of the base cost beyond the
					// first. Example: a cost of 3x the base gives 2 + 3 - 1 = 4.
					p_iReturn += (int)System.Math.Floor(p_iCurrentCost / p_iBaseCost) - 1;
					p_iReturn = System.Math.Min(p_iReturn, 5);
					return System.Math.Max(2, p_iReturn);
				}
			}

			return p_iReturn;
		}

		//=========================================================================================================
		//	GetDodgeCap
		// The dodge cap is lowered by certain armor pieces
		//---------------------------------------------------------------------------------------------------------
		public int GetDodgeCap()
		{
			// Each of the four armor slots carrying flag bit 1024 lowers the cap by 8, so all four
			// give 90 - 32 = 58.
			int iDefaultCap		= 90;
			int iHalfCap		= 8;

			int iDef            = iDefaultCap;
			iDef -= (GetItemInfoForEquippedItem(ESlot.ES_Shoulders) & 1024ul) > 0 ? iHalfCap : 0;
			iDef -= (GetItemInfoForEquippedItem(ESlot.ES_Chest)     & 1024ul) > 0 ? iHalfCap : 0;
			iDef -= (GetItemInfoForEquippedItem(ESlot.ES_Pants)     & 1024ul) > 0 ? iHalfCap : 0;
			iDef -= (GetItemInfoForEquippedItem(ESlot.ES_Boots)     & 1024ul) > 0 ? iHalfCap : 0;

			return iDef;
		}


		/// <summary>
		/// Returns true only when all four armor slots carry the type. Powers of that type are
		/// usable only when the chest has it and no other worn armor piece is of a different type;
		/// empty slots do not block.
		/// </summary>
		public bool IsWearingSetOfThisArmorType(ItemInformation armorType, ref bool bCanUseArmorPowersOfThisType, out int iNumberEquipped)
		{
			iNumberEquipped = 0;

			ulong[] armorFlags = new ulong[4];
			armorFlags[0] = GetItemInfoForEquippedItem(ESlot.ES_Shoulders);
			armorFlags[1] = GetItemInfoForEquippedItem(ESlot.ES_Chest);
			armorFlags[2] = GetItemInfoForEquippedItem(ESlot.ES_Pants);
			armorFlags[3] = GetItemInfoForEquippedItem(ESlot.ES_Boots);
			// The chest piece starts the usable flag; any non-empty piece of a different type
			// clears it in the loop.
			bCanUseArmorPowersOfThisType = (armorFlags[1] & (ulong)armorType) != 0;

			for(int i = 0; i < 4; i++)
			{
				if((armorFlags[i] & (ulong)armorType) != 0)
				{
					iNumberEquipped++;
				}
				else if(armorFlags[i] != 0)
				{
					bCanUseArmorPowersOfThisType = false;
				}
			}

			return (iNumberEquipped == 4);
		}

		ulong GetItemInfoForEquippedItem(ESlot slot)
		{
			// An empty slot gives 0 flags, so every flag test on it fails.
			if(equippedItems[(int)slot] == null)
			{
				return 0;
			}

			return equippedItems[(int)slot].itemInfoFlags;
		}

        //=========================================================================================================
        //	AssignBaseStats
        // Used at the start only, added to that is modified via certain perks and all
        //---------------------------------------------------------------------------------------------------------
        public void AssignBaseStats(int[] selectedStatsFromMenu)
		{
			// selectedStatsFromMenu must hold at least 4 entries; only the first 4 are read.
			for(int i = 0; i < 4; i++)
			{
				baseStats[i] = selectedStatsFromMenu[i];
			}

			RecalculateStats();
		}

        public void AssignBaseStat(CharacterStat stat, int value)
        {
            baseStats[(int)stat] = value;
            RecalculateStats();
        }

        //=========================================================================================================
        //	AssignPerk
        // If there's already a selected perk in the ranking slot, destroy it
        //---------------------------------------------------------------------------------------------------------
        public void AssignPerk(dmPerk newPerk)
		{
			// A perk with the same name is removed first, so a perk is never held twice. The
			// stored object is the game's copy from GetPerk, not the argument.
			perks.RemoveAll(p => { return p.Name == newPerk.Name; });

			dmPerk thePerk = dmGazetteer.GetPerk(newPerk);
			perks.Add(thePerk);

			// some perks confer starting mastery ranks
			if(thePerk.dicBonusMasteriesOnSelection.Count > 0)
			{
				foreach(KeyValuePair<string, int> entry in thePerk.dicBonusMasteriesOnSelection)
				{
					// This only raises mastery points; ranks already above the bonus are kept.
					SetPointsInMasteryToAtLeast(entry.Key, entry.Value);
				}
			}

			// some perks change the creature's look
			if(!string.IsNullOrEmpty(thePerk.strPerkMonsterLookInfo))
			{
				this.P2L_AddFireCycleEffect();
			}

			// Script vars are read from the argument newPerk, not from the looked-up copy.
			foreach(KeyValuePair<string, string> outEntry in newPerk.varsLoadedFromArchetypeData)
			{
				SetScriptVar_Old(outEntry.Key, outEntry.Value, dmScriptVar.EVarFlags_Action.action_none);
			}

			RecalculateBecauseOfPerkChange();
			DirtyBattleCache();

            // if this is a player, assign PsychoFocus if they don't have one in their inventory already (and also update their script var, important to set that script var)
            if (this is dmHero)
            {
                // The check is skipped while the game is still loading, so restoring a save does
                // not spawn a second item.
                if(dmUtilities.theGame.bGameNotLoadedYet == false)
                {
                    // The script var is checked first and the inventory scan is the fallback; the
                    // var is set to true afterwards either way, so the item is granted at most
                    // once.
                    bool bFound = (GetScriptVar_String("has_psychofocus") == "true");
                    if(bFound == false)
                    {
                        // UGLY:  Find any of the items by checking inventory list type, not script var "clue"
                        foreach(dmItem item in inventoryList)
                        {
                            if(item is dmPsychoFocus)
                            {
                                bFound = true;
                            }
                        }
                    }

                    if(bFound == false)
                    {
                        // Don't put this item on the player, spawn it (unequipped) and toss it near the player (just to not leave it in the Inventory)
                        dmItem newItem = dmUtilities.theGame.SpawnItemFromArchetype("neck_psychofocus", -1);
                        if(newItem != null)
                        {
                            // The spawned item is tossed onto a nearby tile rather than put into
                            // the inventory.
                            WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss(Location);
                            dmUtilities.TossLoot(Location, tile.Location, newItem, false);
                        }
                    }

                    SetScriptVar_String("has_psychofocus", "true", dmScriptVar.EVarFlags_Action.action_none);
                }
            }
        }

		//=========================================================================================================
		// Rebuilds proficiencies, special powers and hot keys after perks change.
		//---------------------------------------------------------------------------------------------------------
		public void RecalculateBecauseOfPerkChange()
		{
			dmGame gameState = dmUtilities.theGame;

			// Proficiencies are rebuilt from nothing, so one removed by a perk change does not
			// linger.
			proficientEquippableTypes = 0;

			// Everyone starts with this proficiency.
			proficientEquippableTypes |= 524288ul;

			// Load up special powers
			LoadUpSpecialPowers(gameState);

			// go through all Powers associated with the actor, and make sure hot keys are still assigned
			for(int j = 0; j < 50; j++)
			{
				dmSpecialPower desiredPower = null;
				foreach(dmSpecialPower power in specialPowers)
				{
					if(power.ArchetypeName == dmGazetteer.GetActiveHotkey(j))
					{
						desiredPower = power;
						break;
					}
				}

				if(desiredPower != null)
				{
					desiredPower.iKeyBind = (j+1);
				}
			}

			DirtyBattleCache();
		}

        //=========================================================================================================
        // Method used to take starting mastery info and perks and turn it into character
        //---------------------------------------------------------------------------------------------------------
        public virtual void SetBasePerksFromCharacterClass(dmGame theGame)
		{
			// A null or default class gives 5 unspent mastery points and no starting masteries.
			// The cast assumes this creature is a dmHero.
			if(strCharacterClassArch == null || strCharacterClassArch == "class_dungeonmans")
			{
				(this as dmHero).iUnspentMasteryPoints = 5;
				strCharacterClassArch = "class_dungeonmans";
				return;
			}

			dmCharacterClass characterClass = (dmCharacterClass)theGame.GetGameSystemDataArchetype(strCharacterClassArch);
			foreach(ClassStartingMastery masteryInfo in characterClass.startingMasteries)
			{
				dmMastery newMastery = (dmMastery)theGame.GetGameSystemDataArchetype(masteryInfo.strClass);
				// A mastery already held is not overwritten, so its existing points are kept.
				if(!masteries.Contains(newMastery))
				{
					newMastery.iPointsSpentByPlayer = masteryInfo.iRanks;
					masteries.Add(newMastery);
				}
			}

			foreach(dmMastery mastery in masteries)
			{
				mastery.iMasteryLevel = mastery.iPointsSpentByPlayer;
				mastery.SetMasteryInfo(theGame);

				// Assign perk
				if(mastery.iMasteryLevel > 0)
				{
					// The perk assigned is the one at index level-1 in the mastery's perk list, so
					// perkList must have at least iMasteryLevel entries.
					AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype(mastery.perkList[mastery.iMasteryLevel-1]));
				}
			}

			RecalculateBecauseOfPerkChange();
			RecalculateStats();
		}

		//=========================================================================================================
		// Get all usable powers, even if they're on cooldown, CC'd, etc
		//---------------------------------------------------------------------------------------------------------
		public virtual List<dmSpecialPower> GetAllPowersRegardlessOfUsability()
		{
			List<dmSpecialPower> listPossiblePowers = new List<dmSpecialPower>();

			dmGame theGame = dmUtilities.theGame;

			foreach(dmSpecialPower power in specialPowers)
			{
				listPossiblePowers.Add(power);
			}

			// also add any powers that are conferred by cached battle data
			foreach(string bdstr in battleDataCache.strGrantedPowers)
			{
				// Granted powers are looked up fresh on every call, and names that do not resolve
				// are skipped.
				dmSpecialPower grantedPower = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(bdstr);
				if(grantedPower != null)
				{
					listPossiblePowers.Add(grantedPower);
				}
			}

			return listPossiblePowers;
		}

		//=========================================================================================================
		// Virtual function that returns a list of powers this creature can use.
		//---------------------------------------------------------------------------------------------------------
		public virtual List<dmSpecialPower> GetUsablePowers()
		{
			dmGame theGame = dmUtilities.theGame;

			List<dmSpecialPower> listPossiblePowers = new List<dmSpecialPower>();
			foreach(dmSpecialPower power in specialPowers)
			{
				// Monsters skip every weapon and armor check and get all their powers.
				if(this is dmMonster)
				{
					listPossiblePowers.Add(power);
					continue;
				}

				// Every required weapon flag must be present in the currently equipped flags.
				bool bWeaponCheckPassed = ((power.requiredWeapon & currentEquipped) == power.requiredWeapon);

				// These requirement bits also need real weapons in both slot 7 and slot 8, each
				// carrying flag bit 2.
				if((power.requiredWeapon & 4098ul) != 0)
				{
					dmWeapon primaryWeapon = equippedItems[(int)ESlot.ES_RightHand] as dmWeapon;
					dmWeapon offhandWeapon = equippedItems[(int)ESlot.ES_LeftHand] as dmWeapon;

					if(offhandWeapon == null || primaryWeapon == null ||
					   (primaryWeapon.itemInfoFlags & 2ul) == 0 ||
					   (offhandWeapon.itemInfoFlags & 2ul) == 0)
					{
						bWeaponCheckPassed = false;
					}
				}

				// A class feature overrides the weapon requirement for some special attacks
				if((enabledClassFeatures & 268435456ul) != 0)
				{
					if((currentEquipped & 2048ul) != 0)
					{
						if((power.requiredWeapon & 66ul) != 0)
						{
							bWeaponCheckPassed = true;
						}
					}
				}

				if(bWeaponCheckPassed)
				{
					if(power.requiredArmor != 0)
					{
						int iNumberEquipped;
						bool bWillCount = false;
						// The armor requirement passes on chest plus type compatibility, not on
						// having the full set.
						IsWearingSetOfThisArmorType((ItemInformation)power.requiredArmor, ref bWillCount, out iNumberEquipped);
						if(!bWillCount)
							continue;
					}

					listPossiblePowers.Add(power);
				}
			}

			// also add any powers that are conferred by cached battle data
			foreach(string bdstr in battleDataCache.strGrantedPowers)
			{
				dmSpecialPower grantedPower = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(bdstr);
				if(grantedPower != null)
				{
					listPossiblePowers.Add(grantedPower);
				}
			}

            // Remove powers that are on cooldown
            listPossiblePowers.RemoveAll(p => (p.iCooldownRounds > 0 && p.bNotUsableOnCooldown));

			return listPossiblePowers;
		}

		//=========================================================================================================
		// Function to recalculate currentEquipped based on equippedList.
		//---------------------------------------------------------------------------------------------------------
		public virtual void RecalculateCurrentEquippedFlag()
		{
			// remember if carrying before recalculating items
			bool bWasCarrying = (currentEquipped & 262144ul) != 0;

			currentEquipped = 0;
			for(int i = 0; i < equippedItems.Length; i++)
			{
				dmEquippable thisItem = equippedItems[i];
				if(thisItem != null)
				{
					currentEquipped |= thisItem.itemInfoFlags;
				}
			}

			// detect dual wielding, but not on two-handed weapons
			if(equippedItems[(int)ESlot.ES_RightHand] != null && equippedItems[(int)ESlot.ES_RightHand] is dmWeapon &&
			   equippedItems[(int)ESlot.ES_LeftHand] != null && equippedItems[(int)ESlot.ES_LeftHand] is dmWeapon &&
			   equippedItems[(int)ESlot.ES_RightHand] != equippedItems[(int)ESlot.ES_LeftHand])
			{
				currentEquipped |= 4096ul;
			}

			// Did we stop carrying?
			if(bWasCarrying && (currentEquipped & 262144ul) == 0)
			{
				// Remove the stance status effects
				RemoveStatusEffect("psychomanser_bleed_stance");
				RemoveStatusEffect("psychomanser_carry_stance");
				RemoveStatusEffect("psychomanser_thunder_stance");

				if(actorImCarrying != null)
				{
					dmGame theGame = dmUtilities.theGame;
					theGame.theCurrentLevel.AddObjectToTile(actorImCarrying, theGame.theCurrentLevel.GetTile(Location));
					actorImCarrying.bBeingCarried = false;
					actorImCarrying = null;
				}
			}

			CalculateSetBonuses();
			DirtyBattleCache();
		}
		
		public void DropCarriedActor()
		{
			if(actorImCarrying != null)
			{
				dmGame theGame = dmUtilities.theGame;
				// The carried actor is placed on a tile only when a level and tile exist, but its
				// carried state is cleared either way.
				if(theGame.theCurrentLevel != null && theGame.theCurrentLevel.GetTile(Location) != null)
				{
					theGame.theCurrentLevel.AddObjectToTile(actorImCarrying, theGame.theCurrentLevel.GetTile(Location));
				}
				actorImCarrying.bBeingCarried = false;
				actorImCarrying = null;
			}
		}

		//=========================================================================================================
		//	GetDefaultAttackSound
		//		Fighting sounds are a peculiar thing set as attack emote sounds for creature opts.
		//---------------------------------------------------------------------------------------------------------
		public virtual string GetDefaultAttackSound()
		{
			return strAttackSfx;
		}

		//=========================================================================================================
		// An item's name is changed to a "fake" pseudorandom name based on the list of names the whole game uses
		//---------------------------------------------------------------------------------------------------------
		public void IdentifyItemPoorly(dmItem i)
		{
			dmGame theGame = dmUtilities.theGame;

			string nickname = i.unidName;
			string newName = dmUtilities.GetFakeItemName();

			i.Name = newName;

			// The unidentified name is logged when there is one; otherwise the line falls back to
			// i.Name, which by now already holds the new name.
			if(nickname != null && nickname != "")
			{
				theGame.AddStringToLog("^5" + nickname + "^7 is revealed to be a ^5" + newName + "^7!");
			}
			else
			{
				theGame.AddStringToLog("^5" + i.Name + "^7 is revealed to be a ^5" + newName + "^7!");
			}

			i.flavorText = dmUtilities.GetFakeFlavorText();
			i.unidFlavorText = i.flavorText;

			string fakeDesc = dmUtilities.GetFakeDescription();

			// Fake descriptions are rerolled until one is 100 characters or shorter. This loop
			// never ends if none can be that short.
			while(fakeDesc.Length > 100)
			{
				fakeDesc = dmUtilities.GetFakeDescription();
			}

			i.ComedyMarkovDescription = fakeDesc;
			// The sub-description has no length limit.
			i.ComedyMarkovSubDescription = dmUtilities.GetFakeDescription();

			// apply the same result to every held item of this archetype
			foreach(dmItem item in inventoryList)
			{
				// Every held item of the same archetype gets the same fake result, including i
				// itself if it is in the inventory.
				if(i.ArchetypeName == item.ArchetypeName)
				{
					item.bIsIdentified = true;
					item.Name = i.Name;
					item.ComedyMarkovDescription = i.ComedyMarkovDescription;
					item.ComedyMarkovSubDescription = i.ComedyMarkovSubDescription;
					item.flavorText = i.flavorText;
				}
			}
		}

		//=========================================================================================================
		// Go through the inventory for this actor, identify everything in their list
		//---------------------------------------------------------------------------------------------------------
		public void IdentifyEntireInventory(bool bPoorly)
		{
			dmGame theGame = dmUtilities.theGame;

			foreach(dmItem i in inventoryList)
			{
				string nickname = i.unidName;

				// Consumables are identified (or poorly identified) even if already identified;
				// other items are only touched while still unknown.
				if(bPoorly && i is dmConsumable)
				{
					IdentifyItemPoorly(i);
				}
				else if(i is dmConsumable)
				{
					dmGazetteer.IdentifyMe(i);
				}
				else if(!i.bIsIdentified)
				{
					if(bPoorly)
					{
						theGame.AddStringToLog("^5" + nickname + "^7 remains a confusing mystery!?");
					}
					else
					{
						i.bIsIdentified = true;
						if(nickname != null && nickname != "")
						{
							theGame.AddStringToLog("^5" + nickname + "^7 is revealed to be a ^5" + i.GetName() + "^7!");
						}
						else
						{
							theGame.AddStringToLog("^5" + i.Name + "^7 is revealed to be a ^5" + i.GetName() + "^7!");
						}
					}
				}
			}
		}

		//=========================================================================================================
		// Another accessor for ui, added for consistency and planning.
		//---------------------------------------------------------------------------------------------------------
		public bool AddItemToInventoryViaUI(dmItem item)
		{
			return AddItemToInventoryList(item);
		}

		//=========================================================================================================
		// Give this actor an item. Possibly identify it.
		//---------------------------------------------------------------------------------------------------------
		public void GiveItemToCharacter(dmItem item, int iQuantityForDisplay = 1)
		{
			bool bPlayerSensedDanger = false;

			string strMsgToItemTransferEvent = "";
			if(item != null)
			{
				// This class feature always identifies on pickup. The danger sense below applies
				// only to unknown dangerous items that have not been sensed before.
				if(!item.bIsIdentified && ((enabledClassFeatures & 1024ul) != 0))
				{
					dmGazetteer.IdentifyMe(item);
					item.bIsIdentified = true;
					strMsgToItemTransferEvent = Name + " picks up and ^3identifies^7 [a] " + item.GetName();
				}
				else if(!item.bIsIdentified && !dmGazetteer.AmISpideySensedYet(item.Name) && !item.bIsIdentified && item.bDangerousItem)
				{
					float practicalPrepWOutDestinyPowersOnFeelingOfDanger = dmGazetteer.GetSpideySenseBasedOnAcademyLibrary();
					double fRoll = dmUtilities.RandomDouble();
					// The library-based chance is a fraction from 0 to 1, compared with a uniform
					// roll.
					if(fRoll <= practicalPrepWOutDestinyPowersOnFeelingOfDanger)
					{
						bPlayerSensedDanger = true;
						dmGazetteer.SpideySenseMe(item.Name);
					}
				}

				// An item whose OnPickedUp returns false is not added. Only an identify message
				// set above can still be logged for it.
				if(item.OnPickedUp(this))
				{
					item.bNewItem = true;
					AddItemToInventoryList(item);

					if(string.IsNullOrEmpty(strMsgToItemTransferEvent))
					{
						if(bPlayerSensedDanger)
							strMsgToItemTransferEvent = Name + " picks up [a] " + item.GetName() + ", and ^3feels it could be dangerous!^7";
						else
							strMsgToItemTransferEvent = Name + " picks up [a] " + item.GetName();
					}
				}

				// 1 logs "a", more than 1 logs "Nx", and 0 suppresses the message. Negative counts
				// leave "[a]" in the text as it is.
				if(iQuantityForDisplay == 1)
				{
					strMsgToItemTransferEvent = strMsgToItemTransferEvent.Replace("[a]", "a");
				}
				else if(iQuantityForDisplay > 1)
				{
					strMsgToItemTransferEvent = strMsgToItemTransferEvent.Replace("[a]", iQuantityForDisplay.ToString() + "x");
				}
				else if(iQuantityForDisplay == 0)
				{
					strMsgToItemTransferEvent = "";
				}

				if(!string.IsNullOrEmpty(strMsgToItemTransferEvent))
				{
					dmUtilities.theGame.AddStringToLog(strMsgToItemTransferEvent, this);
				}
			}
		}

		//=========================================================================================================
		// Get dungeon sense score
		//---------------------------------------------------------------------------------------------------------
		public int GetDungeonSenseScore()
		{
			int iReturn = 0;
			iReturn += currentStats[(int)CharacterStat.STAT_Science];

			// Class feature bonus
			if((enabledClassFeatures & 256ul) != 0)
			{
				// The class-feature bonus is a flat +30; the library bonus is 3 per unlock, capped
				// at 30.
				iReturn += 30;
			}

			// Bonus for Library investment
			int iFactor = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.LIBRARY) * 3;
			if(iFactor > 30)
				iFactor = 30;
			iReturn += iFactor;

			return iReturn;
		}

		//=========================================================================================================
		// Does this actor hold an upgrade hammer that applies the given magic modifier?
		//---------------------------------------------------------------------------------------------------------
		public bool HasHammerOfType(string strRequiredMM)
		{
			for(int i = 0; i < this.inventoryList.Count; i++)
			{
				if(this.inventoryList[i] is dmUpgradeHammer && (this.inventoryList[i] as dmUpgradeHammer).strMagicModifierArcToApply == strRequiredMM)
				{
					return true;
				}
			}

			return false;
		}

		//=========================================================================================================
		// Remove an upgrade hammer that applies the given magic modifier
		//---------------------------------------------------------------------------------------------------------
		public bool RemoveHammerFromInventory(string strRequiredMM, bool bAndDestroy)
		{
			dmUpgradeHammer target = null;

			for(int i = 0; i < this.inventoryList.Count; i++)
			{
				if(this.inventoryList[i] is dmUpgradeHammer)
				{
					dmUpgradeHammer thisUHItem = this.inventoryList[i] as dmUpgradeHammer;
					if(thisUHItem.strMagicModifierArcToApply == strRequiredMM)
					{
						target = thisUHItem;
						break;
					}
				}
			}

			if(target != null)
			{
				RemoveItemFromInventory(target, bAndDestroy);
				return true;
			}

			return false;
		}

		//=========================================================================================================
		// Get the amount that this actor has of the item matching the archetype string
		// Bucket items are counted from their own dictionary
		//=========================================================================================================
		public int GetItemQuantity(string strArchName)
		{
			if(string.IsNullOrEmpty(strArchName))
			{
				return 0;
			}
			else if(dictionaryHeldItemBuckets.ContainsKey(strArchName))
			{
				return dictionaryHeldItemBuckets[strArchName];
			}

			if(lookupByArchetype == null)
			{
				// The lookup is built lazily on first use.
				UpdateItemLookups();
			}

			if (lookupByArchetype.Contains(strArchName))
			{
				// The lookup counts item entries, not bulk counts; the bulk-aware loop below runs
				// only for archetypes missing from the lookup.
				return lookupByArchetype[strArchName].Count();
			}

			int i = 0;

			foreach(dmItem item in inventoryList)
			{
				if(item.ArchetypeName == strArchName)
				{
					if(item.IsBulkItem())
					{
						i += item.GetBulkCount();
					}
					else
					{
						i ++;
					}
				}
			}

			return i;
		}

		//=========================================================================================================
		// Increase or decrease amount of item held until they have the exact amount specified
		//=========================================================================================================
		public int SetItemQuantity(string strArchName, int iGoalAmount)
		{
			// existing amount
			int iCurrentAmount = GetItemQuantity(strArchName);
			dmGame theGame = dmUtilities.theGame;
			string itemName = "";

			if(iCurrentAmount == iGoalAmount)
			{
				return 0;
			}
			else if(iCurrentAmount < iGoalAmount)
			{
				// give item
				int iToGive = (iGoalAmount - iCurrentAmount);
				for(int i = 0; i < iToGive; i++)
				{
					// Spawned items are assumed non-null. If an OnPickedUp call fails, that item
					// is dropped, yet the log still reports the full count.
					dmItem i2 = theGame.SpawnItemFromArchetype(strArchName, -1);
					if(i2.OnPickedUp(this))
					{
						AddItemToInventoryList(i2);
						itemName = i2.GetName();
					}
				}

				theGame.AddStringToLog(Name + " got " + iToGive.ToString() + " " + dmUtilities.Pluralize(itemName, iToGive));
				return iToGive;
			}
			else
			{
				// take item
				int iToTake = (iCurrentAmount - iGoalAmount);

				for(int i = 0; i < iToTake; i++)
				{
					// remove the item (and don't do anything with it)
					// remove it because they lost it, destroy it because it's gone forever
					itemName = RemoveItemFromInventory(strArchName, true).GetName();
				}

				theGame.AddStringToLog(Name + " lost " + iToTake.ToString() + " " + dmUtilities.Pluralize(itemName, iToTake));
				return iToTake;
			}
		}

        //=========================================================================================================
        // Destroy all items in the inventory of that Archetype
        //---------------------------------------------------------------------------------------------------------
        public int RemoveAllOfThisArchetypeFromInventory(string strArchetypeName, bool bAndDestroy)
        {
            // Matches are copied into a list first, so removing from inventoryList does not
            // disturb the enumeration.
            List<dmItem> removed = inventoryList.Where(i => i.ArchetypeName == strArchetypeName).ToList();
            removed.ForEach(i => { RemoveItemFromInventory(i, bAndDestroy); });
            return removed.Count;
        }
    }
}
