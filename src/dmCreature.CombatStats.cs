/*
 * Builds and serves a creature's combat numbers from its equipped gear, perks and status effects.
 * RecalculateAndCacheCombatStats resets a CachedBattleData object and then adds in base values,
 * equipment, then every perk-like source (gear magic modifiers, perks, status effects), then
 * weapon, class-feature and timed-round adjustments, and stores the totals. The public getters
 * rebuild the cache on demand whenever it is missing or flagged dirty, so callers always read
 * totals from the latest rebuild. At attack time, GetDamagesFromStatusEffectsAndGear asks
 * GetOutgoingAttacksAndDamageModifiersFromEffectsAndGear which extra damage applies to the
 * attacking weapon, adds it into the damage list, and scales the result with the cached
 * multipliers and monster-type bonuses.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans {
	public partial class dmCreature : dmUpdateActor {
		/// <summary>
		/// Rebuilds the cache from nothing, so a repeat call on a clean cache returns at once. Sums
		/// are order-sensitive because percentage changes apply to running totals; see the perk
		/// loop below.
		/// </summary>
		protected virtual void RecalculateAndCacheCombatStats() {
			if (battleDataCache != null && !battleDataCache.bCacheIsDirty)
				return;
			if (battleDataCache == null)
				battleDataCache = new CachedBattleData();
			// Clearing the flag before the work means that if this class's cache getters are
			// reached during the rebuild, they read the partly built cache instead of starting a
			// second rebuild.
			battleDataCache.bCacheIsDirty = false;
			int iMeleeHit = 0;
			int iRangedHit = 0;
			int iSpellHit = 0;
			int iDefeatArmor = this.baseDefeatArmor;
			int iDefeatBlock = this.baseDefeatBlock;
			int iDefeatParry = this.baseDefeatParry;
			float fPercentHealthMod = 0;
			int iHealthMax = 0;
			int iManaMax = 0;
			int iDodge = GetBaseDodgeValue();
			int iParry = GetBaseParryValue();
			int iBlock = GetBaseBlockValue();
			int iArmor = GetBaseArmorValue();
			int iCritChance = GetBaseCritChance();
			float fCritDamageMultiplier = GetBaseCritDamageMultiplier();
			int iMainHandDamage = 0;
			int iOffHandDamage = 0;
			int iRangedWeaponDamage = 0;
			int iSpellPower = 0;
			int iGloryDamageBonus = 0;
			int iCyriroAndStremStatAverage = 0;
			float fAdjustCoinMod = 0;
			int iAPBonus = 0;
			float fAPModifier = 0;
			int iHealthChangePerTurn = 0;
			int iStaminaChangePerTurn = 0;
			int iManaChangePerTurn = 0;
			float fStamCostReduction = 0;
			float fBaseHealthIncrease = 0;
			float fManaCostReduction = 0;

			// Proficiencies and class features are rebuilt by OR-ing in each perk's grants below;
			// one fixed bit is always set before that.
			proficientEquippableTypes = 0;
			proficientEquippableTypes |= 524288ul;
			enabledClassFeatures = 0;

			battleDataCache.on_hit_vamp_health = 0;
			battleDataCache.on_hit_vamp_stam = 0;
			battleDataCache.on_hit_vamp_mana = 0;
			battleDataCache.on_hit_gain_ire = 0;
			battleDataCache.on_hit_gain_stam = 0;
			battleDataCache.on_hit_gain_mana = 0;
			battleDataCache.on_kill_restore_health = 0;
			battleDataCache.on_kill_restore_stam = 0;
			battleDataCache.on_kill_restore_mana = 0;
			battleDataCache.fManaCostReduction = 0;
			battleDataCache.fStamCostReduction = 0;
			battleDataCache.fBaseHealthIncrease = 0;
			battleDataCache.fBaseManaBonus = 0;
			battleDataCache.fBaseStaminaBonus = 0;
			battleDataCache.strOnBlockScripts = new List<string>();
			battleDataCache.strOnDodgeScripts = new List<string>();
			battleDataCache.strOnParryScripts = new List<string>();
			battleDataCache.strOnSoakScripts = new List<string>();
			battleDataCache.strOnTakeHitScripts = new List<string>();
			battleDataCache.strEvaluateHitScripts = new List<string>();
			battleDataCache.strOnKillTargetScripts = new List<string>();
			battleDataCache.strOnForcedMoveScripts = new List<string>();
			battleDataCache.strOnUseConsumableScripts = new List<string>();
			battleDataCache.strOnKilled = new List<string>();
			battleDataCache.strOnCalculateDamageDealt = new List<string>();
			battleDataCache.strOnCalculateDamageTaken = new List<string>();
			battleDataCache.strOnEndOfTurn = new List<string>();
			battleDataCache.strEvaluateTakeAction = new SortedList<EAIScriptTakeActionPriority, string>();
			// The previous granted-power list is kept so that, for a hero, powers that are new
			// after this rebuild can be announced at the end.
			List<string> oldGrantedPowerNames = this.battleDataCache.strGrantedPowers;
			battleDataCache.strGrantedPowers = new List<string>();
			battleDataCache.procsOnSuccessfulHit = new List<Proc>();
			battleDataCache.procsOnTakeDamage = new List<Proc>();
			battleDataCache.powerModifiers = new List<dmPowerModifier>();
			battleDataCache.strOverrideParticleForSpecialElementalAttacks = null;
			battleDataCache.dtOverrideElementForSpecialElementalAttacks = DamageTypes.DMG_NULL;
			battleDataCache.iSecondaryMeleeAttacks = 0;
			battleDataCache.iSecondaryRangedAttacks = 0;
			battleDataCache.fResistStunPercent = 0;
			battleDataCache.fResistKnockbackPercent = 0;
			battleDataCache.fResourceGainModifier = 0;
			battleDataCache.fAdjustAllManaCosts = 0;
			battleDataCache.fAdjustAllStaminaCosts = 0;
			battleDataCache.fBonusFromHealthToShield = 0;
			battleDataCache.iAbsorbShieldValue = 0;
			battleDataCache.iMagicFind = 0;
			battleDataCache.fHealingBonus = 0;
			// The damage types are single bit flags, so shifting left steps through each one up
			// to, but not including, DMG_MaxTypes. Every slot is set to zero here so the += on the
			// wizard staff below always has a key to add to.
			for(DamageTypes d = DamageTypes.DMG_TYPELESS; d < DamageTypes.DMG_MaxTypes; d = (DamageTypes)((int)d << 1)) {
				battleDataCache.fOutgoingDamageMultipliers[(int)d] = 0;
			}
			battleDataCache.strAdditionalLookInfo = "";
			battleDataCache.damageBonusAgainstMonsterType.Clear();
			battleDataCache.damageTypeConversionMap.Clear();

			// Each perk archetype is counted once per rebuild, so duplicate perks sharing an
			// ArchetypeName do not add their rank twice. For example, two perks named X each worth
			// rank 2 toward class A give A a total of 2, not 4.
			ranksPerMastery.Clear();
			List<string> perkNamesUsedInRankCalculation = new List<string>();
			foreach(dmPerk p in perks) {
				if(p.iAssociatedClassRank != 0 && !perkNamesUsedInRankCalculation.Contains(p.ArchetypeName)) {
					perkNamesUsedInRankCalculation.Add(p.ArchetypeName);
					if(ranksPerMastery.ContainsKey(p.strAssociatedClass))
						ranksPerMastery[p.strAssociatedClass] += p.iAssociatedClassRank;
					else
						ranksPerMastery.Add(p.strAssociatedClass, p.iAssociatedClassRank);
				}
			}

			List<dmPerk> relevantPerksList = new List<dmPerk>();
			List<dmEquippable> alreadyParsedEquip = new List<dmEquippable>();
			// Walks every slot from head to the last slot; alreadyParsedEquip keeps an item that
			// is referenced from more than one slot from being counted twice.
			for(ESlot slot = ESlot.ES_Head; slot <= ESlot.ES_Last; slot = slot + 1) {
				dmEquippable thisEq = equippedItems[(int)slot];
				if(thisEq != null && !alreadyParsedEquip.Contains(thisEq)) {
					thisEq.RecalculateStatsIfNecessary();
					alreadyParsedEquip.Add(thisEq);
					iArmor += thisEq.iArmorValue;
					// The item's magic plus goes to armor only for dmArmor with positive armor, to
					// dodge for any dmArmor, to parry for non-ranged weapons and to block for
					// shields.
					if(thisEq is dmArmor && thisEq.iArmorValue > 0)
						iArmor += thisEq.iMagicPlusToItem;
					iDodge += thisEq.iDodgeValue;
					if(thisEq is dmArmor)
						iDodge += thisEq.iMagicPlusToItem;
					iParry += thisEq.iParryValue;
					if(thisEq is dmWeapon && !(thisEq is dmRangedWeapon))
						iParry += thisEq.iMagicPlusToItem;
					iBlock += thisEq.iBlockValue;
					if(thisEq is dmShield)
						iBlock += thisEq.iMagicPlusToItem;
					if(thisEq is dmHelm) {
						dmHelm theHelm = thisEq as dmHelm;
						fBaseHealthIncrease += theHelm.fBaseHealthIncrease;
						fStamCostReduction += theHelm.fStamCostReduction;
						fManaCostReduction += theHelm.fManaCostReduction;
					}
					if(thisEq is dmGlove) {
						dmGlove theGlove = thisEq as dmGlove;
						iDefeatArmor += theGlove.iDefeatArmor;
						iDefeatBlock += theGlove.iDefeatBlockAndParry;
						iDefeatParry += theGlove.iDefeatBlockAndParry;
						iSpellPower += theGlove.iAddedSpellpower;
					}
					// Magic modifiers join relevantPerksList so the perk loop below applies their
					// stat changes. Granted powers and take-damage procs are added without
					// duplicates. Only non-weapon gear pools its modifiers' on-hit procs here.
					foreach(dmMagicModifier modifier in thisEq.magicModifiers) {
						relevantPerksList.Add(modifier as dmPerk);
						dmUtilities.AddAllUniqueItemsFrom(battleDataCache.strGrantedPowers, modifier.strGrantedPowers);
						dmUtilities.AddAllUniqueItemsFrom(battleDataCache.procsOnTakeDamage, modifier.procsOnTakeDamage);
						if(!(thisEq is dmWeapon)) {
							dmUtilities.AddAllItemsFrom(battleDataCache.procsOnSuccessfulHit, modifier.procsOnSuccessfulHit);
						}
					}
					iHealthMax += thisEq.iBonusUnleashedHealth;
					battleDataCache.fBaseManaBonus += thisEq.fBonusUnleashedMana;
					battleDataCache.fBaseStaminaBonus += thisEq.fBonusUnleashedStamina;
					battleDataCache.fBonusFromHealthToShield += thisEq.GetBonusToFromHealthToShield();

					// Two item flag bits raise crit: one adds twice the item tier (tier 3 gives
					// +6), the other adds a flat 5.
					if((thisEq.itemInfoFlags & 512ul) > 0)
						iCritChance += thisEq.GetItemTier() * 2;
					if((thisEq.itemInfoFlags & 4ul) > 0)
						iCritChance += 5;
				}
			}
			// Perk procs are appended with duplicates allowed, unlike the deduplicated gear and
			// status-effect take-damage procs.
			foreach(dmPerk perk in perks) {
				relevantPerksList.Add(perk);
				dmUtilities.AddAllItemsFrom(battleDataCache.procsOnTakeDamage, perk.procsOnTakeDamage);
				dmUtilities.AddAllItemsFrom(battleDataCache.procsOnSuccessfulHit, perk.procsOnSuccessfulHit);
			}
			// TryGetValue leaves 0 when there is no entry, giving 0/3+2 = 2. Integer division
			// means that 7 ranks give 7/3+2 = 4.
			ranksPerMastery.TryGetValue("psychomanser", out maxVerve);
			maxVerve = maxVerve / 3 + 2;

			// Status effects are processed last, so their percentage changes act on totals that
			// already include gear and perks.
			foreach(dmStatusEffect effect in this.statusEffects) {
				relevantPerksList.Add(effect);
				dmUtilities.AddAllUniqueItemsFrom(battleDataCache.strGrantedPowers, effect.strGrantedPowers);
				dmUtilities.AddAllUniqueItemsFrom(battleDataCache.procsOnTakeDamage, effect.procsOnTakeDamage);
				dmUtilities.AddAllItemsFrom(battleDataCache.procsOnSuccessfulHit, effect.procsOnSuccessfulHit);
			}
			// Each source adds its flat amount and then scales the running total by its
			// percentage, truncating toward zero. Order therefore matters: armor 20, with perk A
			// (+10 flat) then perk B (+10%), ends at 33; B then A ends at 32.
			foreach(dmPerk perk in relevantPerksList) {
				perk.GetAttackRollModifiers(ref iMeleeHit, ref iRangedHit, ref iSpellHit, ref iDefeatBlock, ref iDefeatParry, ref iDefeatArmor);
				iArmor += perk.iAddBaseArmor;
				iArmor += (int)(perk.fChangeArmor * iArmor);
				iDodge += perk.iAddBaseDodge;
				iDodge += (int)(perk.fChangeDodge * iDodge);
				iBlock += perk.iAddBaseBlock;
				iBlock += (int)(perk.fChangeBlock * iBlock);
				iParry += perk.iAddBaseParry;
				iParry += (int)(perk.fChangeParry * iParry);
				iSpellPower += perk.iAddBaseSpellpower;
				iCritChance += perk.iAddBaseCrit;
				iCritChance += (int)(perk.fChangeCrit * iCritChance);
				fCritDamageMultiplier += perk.fCritDamageMultiplier;
				iHealthMax += perk.iAddBaseHealth;
				fPercentHealthMod += perk.fBaseHealthMod;
				fAdjustCoinMod += perk.fMoneyDropModifier;
				iStaminaChangePerTurn += dmUtilities.GetIntValue(perk.strStaminaPerTurn);
				iManaChangePerTurn += dmUtilities.GetIntValue(perk.strManaPerTurn);
				// Healing-per-turn strings from status effects are not summed into
				// iHealthChangePerTurn.
				if(!(perk is dmStatusEffect))
					iHealthChangePerTurn += dmUtilities.GetIntValue(perk.strHealingPerTurn);
				iAPBonus += dmUtilities.GetIntValue(perk.strAPPerTurnModifier);
				fAPModifier += perk.fAPPerTurnMultiplier;
				// Empty or null secondary-attack strings are skipped so that only filled-in values
				// are parsed.
				if(perk.strNumSecondaryMeleeAttacks != null && perk.strNumSecondaryMeleeAttacks != "") {
					battleDataCache.iSecondaryMeleeAttacks += dmUtilities.GetIntValue(perk.strNumSecondaryMeleeAttacks);
				}
				if(perk.strNumSecondaryRangedAttacks != null && perk.strNumSecondaryRangedAttacks != "") {
					battleDataCache.iSecondaryRangedAttacks += dmUtilities.GetIntValue(perk.strNumSecondaryRangedAttacks);
				}
				dmUtilities.AddIfNotNull(battleDataCache.strOnBlockScripts, perk.script_reactToBlockAttack);
				dmUtilities.AddIfNotNull(battleDataCache.strOnDodgeScripts, perk.script_reactToDodgeAttack);
				dmUtilities.AddIfNotNull(battleDataCache.strOnParryScripts, perk.script_reactToParryAttack);
				dmUtilities.AddIfNotNull(battleDataCache.strOnSoakScripts, perk.script_reactToSoakAttack);
				dmUtilities.AddIfNotNull(battleDataCache.strOnTakeHitScripts, perk.script_reactToTakeHit);
				dmUtilities.AddIfNotNull(battleDataCache.strOnKillTargetScripts, perk.script_killTarget);
				dmUtilities.AddIfNotNull(battleDataCache.strOnForcedMoveScripts, perk.script_reactForcedToMove);
				dmUtilities.AddIfNotNull(battleDataCache.strOnUseConsumableScripts, perk.script_onUseConsumable);
				dmUtilities.AddIfNotNull(battleDataCache.strOnKilled, perk.script_onKilled);
				dmUtilities.AddIfNotNull(battleDataCache.strOnCalculateDamageDealt, perk.script_calculateDamageDealt);
				dmUtilities.AddIfNotNull(battleDataCache.strOnCalculateDamageTaken, perk.script_calculateDamageTaken);
				dmUtilities.AddIfNotNull(battleDataCache.strOnEndOfTurn, perk.script_onEndOfTurn);
				// The SortedList keys on priority, so the first source to claim a priority keeps
				// it. The ContainsKey check stops Add from throwing on a duplicate key.
				if(!string.IsNullOrEmpty(perk.script_evaluateTakeAction) && !battleDataCache.strEvaluateTakeAction.ContainsKey(perk.actionScriptPriority))
					battleDataCache.strEvaluateTakeAction.Add(perk.actionScriptPriority, perk.script_evaluateTakeAction);
				dmUtilities.AddIfNotNull(battleDataCache.strEvaluateHitScripts, perk.script_evaluateTakeHit);

				proficientEquippableTypes |= perk.proficienciesGranted;
				enabledClassFeatures |= perk.classFeaturesGranted;
				battleDataCache.on_hit_vamp_health += perk.onhit_vamp_health;
				battleDataCache.on_hit_vamp_stam += perk.onhit_vamp_stam;
				battleDataCache.on_hit_vamp_mana += perk.onhit_vamp_mana;
				battleDataCache.on_hit_gain_ire += perk.onhit_gain_ire;
				battleDataCache.on_hit_gain_stam += perk.onhit_gain_stam;
				battleDataCache.on_hit_gain_mana += perk.onhit_gain_mana;
				battleDataCache.on_kill_restore_health += perk.onkill_restore_health;
				battleDataCache.on_kill_restore_stam += perk.onkill_restore_stam;
				battleDataCache.on_kill_restore_mana += perk.onkill_restore_mana;
				battleDataCache.fResistKnockbackPercent += perk.fResistKnockbackPercent;
				battleDataCache.fResistStunPercent += perk.fResistStunPercent;
				battleDataCache.fResourceGainModifier += perk.fResourceGainModifier;
				battleDataCache.fAdjustAllManaCosts += perk.fAdjustAllManaCosts;
				battleDataCache.fAdjustAllStaminaCosts += perk.fAdjustAllStaminaCosts;
				if(!string.IsNullOrEmpty(perk.strPerkMonsterLookInfo))
					battleDataCache.strAdditionalLookInfo += perk.strPerkMonsterLookInfo + " ";
				// Each name is looked up as a game archetype and cast; a lookup whose result is
				// not a dmPowerModifier makes the cast throw.
				foreach(string modifier in perk.strPowerModfiers) {
					battleDataCache.powerModifiers.Add((dmPowerModifier)dmUtilities.theGame.GetGameSystemDataArchetype(modifier));
				}
				// A modifier's multiplier is added to every damage-type slot whose bit appears in
				// its flag. A flag with two type bits and a 0.2 multiplier raises both slots by
				// 0.2.
				foreach(dmDamageModifier modifier in perk.DamageDealtModifiers) {
					for(DamageTypes d = DamageTypes.DMG_TYPELESS; d < DamageTypes.DMG_MaxTypes; d = (DamageTypes)((int)d << 1)) {
						if((modifier.damageTypeFlag & d) != 0) {
							float currentMod;
							battleDataCache.fOutgoingDamageMultipliers.TryGetValue((int)d, out currentMod);
							currentMod += modifier.fDamageMultiplier;
							battleDataCache.fOutgoingDamageMultipliers[(int)d] = currentMod;
						}
					}
				}
				// The last source with a particle override wins. Element overrides accumulate by
				// OR across sources, and DMG_TYPELESS is treated as no override.
				if(!string.IsNullOrEmpty(perk.strOverrideParticleForSpecialElementalAttacks)) {
					battleDataCache.strOverrideParticleForSpecialElementalAttacks = perk.strOverrideParticleForSpecialElementalAttacks;
				}
				if(perk.dtOverrideElementForSpecialElementalAttacks != DamageTypes.DMG_TYPELESS) {
					battleDataCache.dtOverrideElementForSpecialElementalAttacks |= perk.dtOverrideElementForSpecialElementalAttacks;
				}

				perk.bNeedToRecalculateDescription = true;
				dmStatusEffect thisEffect = perk as dmStatusEffect;
				if(thisEffect != null) {
					// Absorb shields do not stack: the largest remaining and largest maximum among
					// status effects are kept.
					battleDataCache.iAbsorbShieldValue = Math.Max(battleDataCache.iAbsorbShieldValue, thisEffect.iAbsorbShieldRemaining);
					battleDataCache.iAbsorbShieldMaxValue = Math.Max(battleDataCache.iAbsorbShieldMaxValue, thisEffect.iAbsorbShieldMax);
				}
				// Bonuses against the same monster type are summed across sources.
				foreach(KeyValuePair<MonsterKnowledgeEnum, float> bonusKVP in perk.BonusDamageAgainstMonsterTypes) {
					float currentMod = 0;
					battleDataCache.damageBonusAgainstMonsterType.TryGetValue(bonusKVP.Key, out currentMod);
					currentMod += bonusKVP.Value;
					battleDataCache.damageBonusAgainstMonsterType[bonusKVP.Key] = currentMod;
				}
				battleDataCache.iMagicFind += perk.iMagicFind;
				battleDataCache.fHealingBonus += perk.fHealingBonus;
				// For conversions, a later source replaces an earlier one's target type for the
				// same key.
				foreach(KeyValuePair<DamageTypes,DamageTypes> damageTypeSwap in perk.damageTypeConversionMap) {
					battleDataCache.damageTypeConversionMap[damageTypeSwap.Key] = damageTypeSwap.Value;
				}
			}

			// With a wizard staff in the ranged slot, each elemental slot from fire through arcane
			// gets +0.1 if one class-feature bit is enabled, or otherwise +0.05 if the other bit
			// is enabled. The two bonuses never combine.
			if(this.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff) {
				for(DamageTypes d = DamageTypes.DMG_FIRE; d <= DamageTypes.DMG_ARCANE; d = (DamageTypes)((int)d << 1)) {
					bool boolAugmentEnch = ((this.enabledClassFeatures & 17179869184ul) != 0);
					bool boolAugmentDmg = ((this.enabledClassFeatures & 8589934592ul) != 0);
					if(boolAugmentEnch) {
						battleDataCache.fOutgoingDamageMultipliers[(int)d] += 0.1f;
					} else if(boolAugmentDmg) {
						battleDataCache.fOutgoingDamageMultipliers[(int)d] += 0.05f;
					}
				}
			}
			// With a chest armor piece, one item flag turns each warding rank into 0.02 more
			// health-to-shield conversion. The other flag turns each rank into +2 AP and +2 crit
			// instead, so rank 3 gives 0.06, or +6 and +6. The chest is read from the game's
			// dungeonMans object rather than from this creature.
			int iWardingBonus = GetWardingRank();
			if(iWardingBonus > 0) {
				dmArmor chest = dmUtilities.theGame.dungeonMans.GetItemForSlot(ESlot.ES_Chest) as dmArmor;
				if(chest != null) {
					if((chest.itemInfoFlags & 256ul) != 0) {
						battleDataCache.fBonusFromHealthToShield += 0.02f * iWardingBonus;
					} else if((chest.itemInfoFlags & 512ul) != 0) {
						iAPBonus += iWardingBonus * 2;
						iCritChance += iWardingBonus * 2;
					}

				}
			}
			// Subclasses add their base hit scores here, on top of the perk modifiers already
			// summed; the default does nothing.
			GetBasicHitScore(ref iMeleeHit, ref iRangedHit, ref iSpellHit);
			if(this is dmHero) {
				// A hero gets Cyriro plus Cyriro times the truncated 0.75 × level. Cyriro 10 at
				// level 5 gives 10 + 10×3 = 40. Other creatures get 60 + 5×level, so level 4 gives
				// 80.
				iSpellPower += currentStats[(int)CharacterStat.STAT_Cyriro];
				iSpellPower += currentStats[(int)CharacterStat.STAT_Cyriro] * (int)(iLevel * 0.75f);
			} else {
				iSpellPower += 60 + (5 * iLevel);
				//The AI needs a boost.
			}
			// A wizard staff in the main hand adds ten spell power per magic plus, plus its own
			// spell power.
			if(equippedItems[(int)ESlot.ES_Mainhand] is dmWizardStaff) {
				iSpellPower += ((dmWizardStaff)equippedItems[(int)ESlot.ES_Mainhand]).iMagicPlusToItem * 10;
				iSpellPower += ((dmWizardStaff)equippedItems[(int)ESlot.ES_Mainhand]).iSpellPower;
			}
			if(equippedItems != null) {
				// These casts require the main-hand and ranged slots to hold a dmWeapon or
				// nothing; any other equippable there makes the cast throw.
				dmWeapon mainhandWep = (dmWeapon)equippedItems[(int)ESlot.ES_Mainhand];
				dmWeapon rangedWep = (dmWeapon)equippedItems[(int)ESlot.ES_Ranged];
				dmEquippable shield = equippedItems[(int)ESlot.ES_Offhand];
				List<DamageData> allDamages = new List<DamageData>();
				if(mainhandWep != null) {
					allDamages = mainhandWep.GetDamage(false, true, this);
					iMainHandDamage = 0;
					foreach(DamageData d in allDamages) {
						iMainHandDamage += d.iAmountOfDamage;
					}
					// The off-hand counts only when it is a different weapon object from the main
					// hand, so a single item held in both slots is not summed twice.
					if(mainhandWep != shield && shield is dmWeapon) {
						allDamages.Clear();
						allDamages = ((dmWeapon)shield).GetDamage(false, true, this);
						iOffHandDamage = 0;
						foreach(DamageData d in allDamages) {
							iOffHandDamage += d.iAmountOfDamage;
						}
					}
				}
				// A ranged weapon that is the same object as the main-hand weapon is not counted a
				// second time.
				if(rangedWep != null && rangedWep != mainhandWep) {
					allDamages.Clear();
					allDamages = rangedWep.GetDamage(false, true, this);
					iRangedWeaponDamage = 0;
					foreach(DamageData d in allDamages) {
						iRangedWeaponDamage += d.iAmountOfDamage;
					}
				}
				dmShield bulwarkShield = equippedItems[(int)ESlot.ES_Offhand] as dmShield;
				if((bulwarkShield != null) && ((bulwarkShield.itemInfoFlags & 8192ul) != 0)) {
					battleDataCache.bBulwarkActive = true;
				} else {
					battleDataCache.bBulwarkActive = false;
				}

				// Glory uses the better of the melee average and per-ranged-attack half damage.
				// Main 10 and off 6 give 8; ranged 9 with two attacks gives (9/2)×2 = 8. Halving
				// first loses odd remainders.
				int averageMelee = (iMainHandDamage + iOffHandDamage) / 2;
				int averageRanged = (iRangedWeaponDamage / 2) * GetNumRangedAttacks();
				iGloryDamageBonus = Math.Max(averageMelee, averageRanged);
			}
			// While the reed rounds last, dodge rises by 30%, truncated: 47 becomes 61.
			if(iBendLikeAReedRounds > 0) {
				iDodge += (int)(iDodge * 0.3f);
			}
			if(iReactiveLinensRounds > 0) {
				// level/2 is integer division. A science increase of 2 at level 7 gives 2×3 = 6,
				// so dodge gains 16 (capped at 30) and armor gains 6 (capped at 15).
				iDodge += Math.Min(10 + (int)(GetScienceEffectIncrease() * (iLevel / 2)), 30);
				iArmor += Math.Min((int)(GetScienceEffectIncrease() * (iLevel / 2)), 15);
			}
			// Bulwark adds 3 block per round spent in place, counting up to 5 rounds, so +15 at
			// most. The cap below then limits total block to 50.
			if(battleDataCache.bBulwarkActive && iRoundsInSamePlace > 0) {
				int roundsWithMax = Math.Min(5, iRoundsInSamePlace);
				iBlock += 3 * roundsWithMax;
			}
			iBlock = Math.Min(50, iBlock);
			CacheCurrentElementalResists(battleDataCache);
			// Each stat is halved before adding, so odd values lose their halves: 7 and 9 give 3 +
			// 4 = 7, not 8.
			iCyriroAndStremStatAverage = currentStats[(int)CharacterStat.STAT_Cyriro] / 2;
			iCyriroAndStremStatAverage += currentStats[(int)CharacterStat.STAT_Stremf] / 2;
			// Crit chance above 100 turns into extra crit damage, 0.01 per point, so 120 adds 0.2
			// while the stored chance stays 120.
			if(iCritChance > 100) {
				fCritDamageMultiplier += (iCritChance - 100) * 0.01f;
			}

			battleDataCache.iDefeatArmor = iDefeatArmor;
			battleDataCache.iDefeatBlock = iDefeatBlock;
			battleDataCache.iDefeatParry = iDefeatParry;
			battleDataCache.iMeleeHit = iMeleeHit;
			// The off-hand hit score is 80% of the melee hit score, truncated, so 17 becomes 13.
			battleDataCache.iOffhandMeleeHit = (int)(iMeleeHit * 0.8f);
			battleDataCache.iRangedHit = iRangedHit;
			battleDataCache.iSpellHit = iSpellHit;
			battleDataCache.iBlock = iBlock;
			battleDataCache.iParry = iParry;
			battleDataCache.iDodge = iDodge;
			battleDataCache.iArmor = iArmor;
			battleDataCache.iCritChance = iCritChance;
			battleDataCache.fCritDamageMultiplier = fCritDamageMultiplier;
			battleDataCache.iMainHandAverageDamage = iMainHandDamage;
			battleDataCache.iOffHandAverageDamage = iOffHandDamage;
			battleDataCache.iRangedAverageDamage = iRangedWeaponDamage;
			battleDataCache.iSpellPower = iSpellPower;
			battleDataCache.iGloryDamageBonus = iGloryDamageBonus;
			battleDataCache.iCyriroAndStremfStatAverage = iCyriroAndStremStatAverage;
			battleDataCache.fAdjustCoinMod = fAdjustCoinMod;
			battleDataCache.iAPBonus = iAPBonus;
			battleDataCache.fAPModifier = fAPModifier;
			battleDataCache.iHealthChangePerTurn = iHealthChangePerTurn;
			battleDataCache.iStaminaChangePerTurn = iStaminaChangePerTurn;
			battleDataCache.iManaChangePerTurn = iManaChangePerTurn;
			// The percentage scales the flat health bonus: 40 flat with a 0.25 modifier stores 50.
			battleDataCache.iBaseHealthBonus = iHealthMax + (int)(iHealthMax * fPercentHealthMod);
			battleDataCache.fStamCostReduction = fStamCostReduction;
			battleDataCache.fBaseHealthIncrease = fBaseHealthIncrease;
			battleDataCache.fManaCostReduction = fManaCostReduction;

			battleDataCache.bCacheIsDirty = false;
			// Powers are flagged to rebuild their descriptions, as perks were above, since their
			// text may depend on the new totals.
			foreach(dmSpecialPower power in this.specialPowers) {
				power.bNeedToRecalculateDescription = true;
			}
			// Only heroes announce new powers. Names missing from the previous list are looked up
			// by archetype so their display names can be logged, and one sound plays for the whole
			// batch.
			if(this is dmHero) {
				List<string> newPowers = new List<string>();
				foreach(string newPowerName in battleDataCache.strGrantedPowers) {
					if(!oldGrantedPowerNames.Contains(newPowerName))
						newPowers.Add(((dmSpecialPower)dmUtilities.theGame.ReadGenerationDataArchetype_DontChangeTheseReturnValuesAlviria(newPowerName)).strPowerName);
				}
				if(newPowers.Count > 0) {
					dmUtilities.AddStringToLog("^lNew Powers^7: Your gear or status change has given you access to new skills, check them out from the ^5(S)kills and Powers menu^7.");
					foreach(string power in newPowers) {
						dmUtilities.AddStringToLog("Gained ^3" + power + "^7");
					}
					dmAudio.PlayUIFX("buff_generic");
				}
			}
		}

		/// <summary>
		/// Hook for subclasses; the default leaves the hit scores as passed in.
		/// </summary>
		public virtual void GetBasicHitScore(ref int iMeleeHit, ref int iRangedHit, ref int iSpellHit) { }
		public virtual int GetRangedHitBonus(dmWeapon weapon) {
			return 0;
		}

		/// <summary>
		/// Creates the cache marked dirty if it does not exist yet, and calls RecalculateStats
		/// before copying the cached defensive values out.
		/// </summary>
		public virtual void GetBlockParryDodgeValues(ref int iBlock, ref int iParry, ref int iDodge) {
			if(battleDataCache == null) {
				battleDataCache = new CachedBattleData();
				battleDataCache.bCacheIsDirty = true;
			}
			if(battleDataCache.bCacheIsDirty)
				RecalculateStats();
			iBlock = battleDataCache.iBlock;
			iDodge = battleDataCache.iDodge;
			iParry = battleDataCache.iParry;
		}
		public virtual int GetBaseDodgeValue() {
			// Base dodge is 40 plus the Skills stat; base parry at the method below is a quarter
			// of Skills, truncated, so Skills 10 gives 2.
			return 40 + this.currentStats[(int)CharacterStat.STAT_Skills];
		}
		public virtual int GetBaseBlockValue() {
			return 0;
		}
		public virtual int GetBaseParryValue() {
			return 0 + (this.currentStats[(int)CharacterStat.STAT_Skills] / 4);
		}
		/// <summary>
		/// The hit bonus defaults to the melee score and is chosen by attack kind only when a
		/// weapon is given. A melee weapon uses the off-hand score only if it sits in the left hand
		/// and not the right. The defeat values are always copied from the cache.
		/// </summary>
		public virtual void GetAttackRollModifiers(dmWeapon attackWeapon, DamageTypes MeleeRangedOrSpell, ref int iHitBonus, ref int iDefeatBlock, ref int iDefeatParry, ref int iDefeatArmor) {
			if(battleDataCache == null) {
				battleDataCache = new CachedBattleData();
				battleDataCache.bCacheIsDirty = true;
			}
			if(battleDataCache.bCacheIsDirty)
				RecalculateStats();
			iHitBonus = battleDataCache.iMeleeHit;
			if(attackWeapon != null) {
				if((MeleeRangedOrSpell & DamageTypes.DMG_MELEE) != 0) {
					if(this.equippedItems[(int)ESlot.ES_RightHand] != attackWeapon && this.equippedItems[(int)ESlot.ES_LeftHand] == attackWeapon)
						iHitBonus = battleDataCache.iOffhandMeleeHit;
				} else if((MeleeRangedOrSpell & DamageTypes.DMG_RANGED) != 0) {
					iHitBonus = battleDataCache.iRangedHit;
				} else {
					iHitBonus = battleDataCache.iSpellHit;
				}
			}
			iDefeatArmor = battleDataCache.iDefeatArmor;
			iDefeatBlock = battleDataCache.iDefeatBlock;
			iDefeatParry = battleDataCache.iDefeatParry;
		}
		protected virtual float GetBaseCritDamageMultiplier() {
			return 0.1f;
		}
		/// <summary>
		/// These getters rebuild the cache directly whenever it is missing or dirty, then return
		/// the cached total.
		/// </summary>
		public virtual float GetCritDamageMultiplier() {
			if(battleDataCache == null || battleDataCache.bCacheIsDirty)
				RecalculateAndCacheCombatStats();
			return battleDataCache.fCritDamageMultiplier;
		}
		protected virtual int GetBaseCritChance() {
			return 0;
		}
		protected virtual int GetBaseArmorValue() {
			return 0;
		}
		public virtual int GetArmorValue(dmCreature attacker) {
			if(battleDataCache == null || battleDataCache.bCacheIsDirty)
				RecalculateAndCacheCombatStats();
			return battleDataCache.iArmor;
		}
		/// <summary>
		/// The base class ignores whether the hit was a crit.
		/// </summary>
		public virtual int GetArmorValue(dmCreature attacker, bool bWasCrit) {
			return GetArmorValue(attacker);
		}
		public virtual int GetCritValue() {
			if(battleDataCache == null || battleDataCache.bCacheIsDirty)
				RecalculateAndCacheCombatStats();
			return battleDataCache.iCritChance;
		}
		public virtual List<DamageData> GetNaturalMeleeAttacks(bool bCriticalHit) {
			return null;
		}
		public virtual List<DamageData> GetNaturalRangedAttacks(bool bCriticalHit) {
			return null;
		}
		/// <summary>
		/// Sums each natural attack list and returns the larger total; a null list counts as 0, so
		/// the base class returns 0.
		/// </summary>
		public int GetAverageDamageNumberFromBestAttacks() {
			List<DamageData> allMeleeDamages = this.GetNaturalMeleeAttacks(false);
			List<DamageData> allRangedDamages = this.GetNaturalRangedAttacks(false);
			int iMelee = 0;
			int iRanged = 0;
			if(allMeleeDamages != null) {
				foreach(DamageData d in allMeleeDamages) {
					iMelee += d.iAmountOfDamage;
				}
			}
			if(allRangedDamages != null) {
				foreach(DamageData d in allRangedDamages) {
					iRanged += d.iAmountOfDamage;
				}
			}
			return Math.Max(iMelee, iRanged);
		}
		public virtual bool IsThisWeaponRanged(dmWeapon attackWeapon, List<DamageData> allDamages) {
			// The base class judges by weapon type alone and does not look at the damage list.
			return attackWeapon != null && (attackWeapon is dmRangedWeapon);
		}
		/// <summary>
		/// Collects two lists for one attack: extra damage rolls (outgoingAttacks) and multiplier
		/// modifiers. Status effects can add to both, but gear adds only extra damage.
		/// </summary>
		public virtual void GetOutgoingAttacksAndDamageModifiersFromEffectsAndGear(dmWeapon attackWeapon, List<DamageData> allDamages, out List<dmDamageModifier> outgoingAttacks, out List<dmDamageModifier> outgoingDamageModifiers) {
			outgoingAttacks = new List<dmDamageModifier>();
			outgoingDamageModifiers = new List<dmDamageModifier>();
			bool noWeapon = attackWeapon == null;
			bool bWeaponIsRanged = IsThisWeaponRanged(attackWeapon, allDamages);
			foreach(dmStatusEffect p in this.statusEffects) {
				foreach(dmDamageModifier d in p.DamageDealtModifiers) {
					// A modifier with the 4 bit applies only to an attack with a ranged weapon,
					// and one with the 2 bit only to an attack with a non-ranged weapon. With no
					// weapon, neither kind applies. Zero multipliers and empty damage strings are
					// left out.
					if((((int)d.damageTypeFlag & 4) == 0 || (bWeaponIsRanged && !noWeapon)) && (((int)d.damageTypeFlag & 2) == 0 || (!bWeaponIsRanged && !noWeapon))) {
						if(d.fDamageMultiplier != 0)
							outgoingDamageModifiers.Add(d);
						if(d.strAddedDamage != null && d.strAddedDamage != "")
							outgoingAttacks.Add(d);
					}
				}
			}
			List<dmEquippable> alreadyParsedEquip = new List<dmEquippable>();
			// Gear is visited once per item. A dmPsychoFocus is skipped unless the attack uses a
			// dmFist, and weapons other than the attacking one contribute no extra damage.
			foreach(dmEquippable e in equippedItems) {
				bool isWeaponButNotUsed = false;
				if(e != null && !alreadyParsedEquip.Contains(e)) {
					if(!(e is dmPsychoFocus) || attackWeapon is dmFist) {
						alreadyParsedEquip.Add(e);
						if(e is dmWeapon && e != attackWeapon) {
							isWeaponButNotUsed = true;
						}
						foreach(dmMagicModifier modifier in e.magicModifiers) {
							foreach(dmDamageModifier d in modifier.DamageDealtModifiers) {
								if((((int)d.damageTypeFlag & 4) == 0 || (bWeaponIsRanged && !noWeapon)) && (((int)d.damageTypeFlag & 2) == 0 || (!bWeaponIsRanged && !noWeapon))) {
									if(!isWeaponButNotUsed && !string.IsNullOrEmpty(d.strAddedDamage)) {
										outgoingAttacks.Add(d);
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// allDamages must hold at least one entry, since the first entry receives any typeless
		/// extra damage; DamageData entries are changed in place.
		/// </summary>
		public virtual void GetDamagesFromStatusEffectsAndGear(dmWeapon attackWeapon, ref List<DamageData> allDamages, WeightDamageRoll rollWeight, dmMonster victim = null) {
			List<dmDamageModifier> outgoingAttacks, outgoingModifiers;
			GetOutgoingAttacksAndDamageModifiersFromEffectsAndGear(attackWeapon, allDamages, out outgoingAttacks, out outgoingModifiers);
			DamageData main = allDamages[0];
			foreach(dmDamageModifier attack in outgoingAttacks) {
				if(attack.damageTypeFlag == DamageTypes.DMG_TYPELESS) {
					main.iAmountOfDamage += dmUtilities.RollDice(attack.strAddedDamage, rollWeight);
				} else {
					DamageTypes type = attack.damageTypeFlag;
					if((type & DamageTypes.DMG_RANDOMELEMENT) != 0) {
						type = dmUtilities.RandomElement();
					}
					bool addedToList = false;
					foreach(DamageData d in allDamages) {
						if((d.typeOfDamage & type) != 0) {
							d.iAmountOfDamage += dmUtilities.RollDice(attack.strAddedDamage, rollWeight);
							addedToList = true;
						}
					}
					if(!addedToList) {
						int iDmg = dmUtilities.RollDice(attack.strAddedDamage, rollWeight);
						if(iDmg > 0) {
							allDamages.Add(new DamageData(iDmg, attack.damageTypeFlag));
						}
					}
				}
			}
			// Multipliers are applied after the extra damage, so the added amounts are scaled too.
			foreach(DamageData d in allDamages) {
				ApplyOutgoingDamageMultipliersToDamage(d);
			}
			// A victim's monster-type bonus scales each entry, truncated: 20 damage with a 0.25
			// bonus becomes 25. This reads the cache without rebuilding it first.
			if(victim != null) {
				float bonus = 0;
				if(battleDataCache.damageBonusAgainstMonsterType.TryGetValue(victim.monsterKnowledgeType, out bonus)) {
					foreach(DamageData d in allDamages) {
						d.iAmountOfDamage += (int)(d.iAmountOfDamage * bonus);
					}
				}
			}
		}
	}
}
