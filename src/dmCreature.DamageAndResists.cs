/*
 * Computes and applies how much damage a creature takes, and handles the turn and frame
 * bookkeeping that follows from being hit. CacheCurrentElementalResists gathers modifiers from
 * equipped items, perks, status effects and a wielded wizard staff into a CachedBattleData.
 * GetTotalResistForElement later reads those cached values through battleDataCache, running each
 * elemental rating through the diminishing curve in GetModifiedElementalResistFromRating.
 * CalculateCombatDamage applies status effects, armor and resist to an incoming amount, and
 * TakeDamage subtracts it from health, feeds ire and can trigger class features. A death is only
 * flagged at first; Update and EndOfTurnRecovery later call Died when they see the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmCreature : dmUpdateActor
    {
        /// <summary>
        /// Rebuilds every resist field of cbd from scratch, so it must run again whenever
        /// equipment, perks or status effects change. Ratings and flat percents are kept apart
        /// because GetTotalResistForElement bends ratings through a curve but adds flat percents
        /// directly.
        /// </summary>
        public virtual void CacheCurrentElementalResists(CachedBattleData cbd)
        {
            #region Sum Flat and % resists

            // Every field is zeroed first because the loops below only add or subtract. Without
            // this, values from the previous call would pile up.
            cbd.fFireFlatResistPercent = 0;
            cbd.fIceFlatResistPercent = 0;
            cbd.fPoisonFlatResistPercent = 0;
            cbd.fDarkFlatResistPercent = 0;
            cbd.fStarlightFlatResistPercent = 0;
            cbd.fAllResistPercent = 0;
            cbd.fMeleeFlatResistPercent = 0;
            cbd.fRangedFlatResistPercent = 0;
            cbd.fBleedFlatResistPercent = 0;

            cbd.fFireResistRating = 0;
            cbd.fIceResistRating = 0;
            cbd.fPoisonResistRating = 0;
            cbd.fDarkResistRating = 0;
            cbd.fStarlightResistRating = 0;

            // Two buckets: rating modifiers are summed as ratings, and flat modifiers are summed
            // as negated multipliers.
            List<dmDamageModifier> elemResists = new List<dmDamageModifier>();
            List<dmDamageModifier> flatResists = new List<dmDamageModifier>();

            // The same item object can appear in more than one slot of equippedItems. countedItems
            // makes each distinct item contribute its modifiers only once, and null slots are
            // skipped.
            List<dmEquippable> countedItems = new List<dmEquippable>();
            foreach (dmEquippable item in equippedItems)
            {
                if (item == null) { continue; }
                if (countedItems.Contains(item)) { continue; }
                countedItems.Add(item);
                foreach (dmMagicModifier modifier in item.magicModifiers)
                {
                    //flat
                    foreach (dmDamageModifier dmg in modifier.DamageTakenFlatResists)
                    {
                        flatResists.Add(dmg);
                    }
                    //elemental
                    foreach (dmDamageModifier dmg in modifier.ElementalResistRatings)
                    {
                        elemResists.Add(dmg);
                    }//n

                }//n
            }//n ok so we've gotten info from the currently equipped item.

            //next perks

            foreach (dmPerk pk in this.perks)
            {
                //flat
                foreach (dmDamageModifier dmg in pk.DamageTakenFlatResists)
                {
                    flatResists.Add(dmg);
                }
                //elemental
                foreach (dmDamageModifier dmg in pk.ElementalResistRatings)
                {
                    elemResists.Add(dmg);
                }//n
            }//n

            // Afther perks, now we do status effects as they may use the same mechanics...

            foreach (dmStatusEffect effect in this.statusEffects)
            {
                //flat
                foreach (dmDamageModifier dmg in effect.DamageTakenFlatResists)
                {
                    flatResists.Add(dmg);
                }
                //elemental
                foreach (dmDamageModifier dmg in effect.ElementalResistRatings)
                {
                    elemResists.Add(dmg);
                }//n
            }//n

            //also wizard staves: holding one lowers the wielder's elemental resists.
            dmEquippable ranged = this.GetItemForSlot(ESlot.ES_Ranged) as dmEquippable;
            if (ranged is dmWizardStaff)
            {
                // The debuff carries the fire, starlight, ice, poison and purple bits but not the
                // typeless bit. It therefore lowers each of those five flat resists rather than
                // the shared all-resist.
                dmDamageModifier staffDebuff = new dmDamageModifier(DamageTypes.DMG_FIRE |
                                                                   DamageTypes.DMG_STARLIGHT |
                                                                   DamageTypes.DMG_ICE |
                                                                   DamageTypes.DMG_POISON |
                                                                   DamageTypes.DMG_PURPLE);
                // Only one debuff tier ever applies. The flag tested first wins, giving +0.10
                // rather than +0.05, and the two never stack.
                if ((enabledClassFeatures & 17179869184UL) != 0)
                {
                    staffDebuff.fDamageMultiplier += .10f; //take 10% more damage from elemental sources
                    flatResists.Add(staffDebuff);
                }
                else if ((enabledClassFeatures & 8589934592UL) != 0)
                {
                    staffDebuff.fDamageMultiplier += .05f; //take 5% more damage from elemental sources
                    flatResists.Add(staffDebuff);
                }//n

            }//n

            // This is applied straight to the cached fields, not through a modifier, and it lands
            // after the reset and before the flat sums. For example, a modifier value of 10
            // subtracts 0.10 from fire, dark, ice, poison, starlight and bleed. Melee, ranged and
            // all-resist are left untouched, and only dmHero instances are affected.
            if (this is dmHero && dmPay2Lose.GetModifier(EPay2LoseModifiers.player_resists_down) > 0)
            {
                float debuffPercent = dmPay2Lose.GetModifier(EPay2LoseModifiers.player_resists_down) * 0.01f;
                cbd.fFireFlatResistPercent -= debuffPercent;
                cbd.fDarkFlatResistPercent -= debuffPercent;
                cbd.fIceFlatResistPercent -= debuffPercent;
                cbd.fPoisonFlatResistPercent -= debuffPercent;
                cbd.fStarlightFlatResistPercent -= debuffPercent;
                cbd.fBleedFlatResistPercent -= debuffPercent;
            }


            //ok, now do the ratings

            foreach (dmDamageModifier mod in elemResists)
            {
                //account for the 'all' type resist conversions!
                bool bAffectAll = (mod.damageTypeFlag & DamageTypes.DMG_TYPELESS) != 0;
                if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_FIRE) != 0)
                {
                    cbd.fFireResistRating += mod.fDamageMultiplier;
                }
                if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_ICE) != 0)
                {
                    cbd.fIceResistRating += mod.fDamageMultiplier;
                }
                if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_POISON) != 0)
                {
                    cbd.fPoisonResistRating += mod.fDamageMultiplier;
                }
                if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_STARLIGHT) != 0)
                {
                    cbd.fStarlightResistRating += mod.fDamageMultiplier;
                }
                if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_PURPLE) != 0)
                {
                    cbd.fDarkResistRating += mod.fDamageMultiplier;
                }

            }//n

            //ok, now do the flat resists
            #region for each flat resist ...
            foreach (dmDamageModifier mod in flatResists)
            {
                //account for the 'all' type resist conversions!
                bool bAffectAll = (mod.damageTypeFlag & DamageTypes.DMG_TYPELESS) != 0;
                // A typeless flat modifier goes only into fAllResistPercent and never into the
                // per-type fields. Inside the else branch bAffectAll is always false, so only
                // explicitly set bits count there.
                if (bAffectAll)
                {
                    // Flat modifiers are stored as damage multipliers, so a negative multiplier
                    // raises the resist. A multiplier of -0.10 becomes +0.10 resist, and the staff
                    // debuff's +0.10 works out to 10% more damage taken.
                    cbd.fAllResistPercent -= mod.fDamageMultiplier;
                }
                else
                {
                    if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_FIRE) != 0)
                    {
                        cbd.fFireFlatResistPercent -= mod.fDamageMultiplier;
                    }
                    if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_ICE) != 0)
                    {
                        cbd.fIceFlatResistPercent -= mod.fDamageMultiplier;
                    }
                    if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_POISON) != 0)
                    {
                        cbd.fPoisonFlatResistPercent -= mod.fDamageMultiplier;
                    }
                    if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_STARLIGHT) != 0)
                    {
                        cbd.fStarlightFlatResistPercent -= mod.fDamageMultiplier;
                    }
                    if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_PURPLE) != 0)
                    {
                        cbd.fDarkFlatResistPercent -= mod.fDamageMultiplier;
                    }
                    if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_RANGED) != 0)
                    {
                        cbd.fRangedFlatResistPercent -= mod.fDamageMultiplier;
                    }
                    if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_MELEE) != 0)
                    {
                        cbd.fMeleeFlatResistPercent -= mod.fDamageMultiplier;
                    }
                    if (bAffectAll || (mod.damageTypeFlag & DamageTypes.DMG_BLEED) != 0)
                    {
                        cbd.fBleedFlatResistPercent -= mod.fDamageMultiplier;
                    }
                }


            }//n
            #endregion for this flat affect
            #endregion
            // Warding adds 0.005 melee and 0.010 ranged per rank. At rank 4 that is +0.02 and
            // +0.04. It writes to battleDataCache rather than cbd, and reads the chest armor from
            // dmUtilities.theGame.dungeonMans. It only applies when that armor has info flag bit
            // 1024 set.
            int iWardingRank = GetWardingRank();
            if (iWardingRank > 0)
            {
                dmArmor armor = dmUtilities.theGame.dungeonMans.GetItemForSlot(ESlot.ES_Chest) as dmArmor;
                if (armor != null && (armor.itemInfoFlags & 1024UL) != 0)
                {
                    battleDataCache.fMeleeFlatResistPercent += 0.005f * iWardingRank;
                    battleDataCache.fRangedFlatResistPercent += 0.010f * iWardingRank;
                }
            }//n
        }//n

        /// <summary>
        /// Returns the damage after status effects, armor and resist, floored at 0; health is not
        /// changed here. absorbedDamage and reducedDamage are added to, never reset, so the caller
        /// must start them at the values it wants to build on.
        /// </summary>
        public virtual int CalculateCombatDamage(DamageData dd, dmActor attacker, int iAttackerDefeatArmor, ref int absorbedDamage, ref int reducedDamage)
        {
            int dmgAmt = dd.iAmountOfDamage;

            // Each effect writes its result back into dd.iAmountOfDamage, so the next effect sees
            // the already-modified amount and the order of statusEffects matters. absorbed and
            // reduced restart at 0 per effect before being added to the caller's totals.
            foreach (dmStatusEffect se in this.statusEffects)
            {
                int absorbed = 0;
                int reduced = 0;
                dd.iAmountOfDamage = se.AffectDamageTaken(dd, ref absorbed, ref reduced);
                absorbedDamage = absorbedDamage + absorbed;
                reducedDamage = reducedDamage + reduced;
            }//n
            dmgAmt = dd.iAmountOfDamage;
            if (!dd.PenetratesArmor())
            {
                // Heroes treat armor as a percentage: armor 30 against 50 damage gives 50 - 15 =
                // 35. Other creatures subtract armor flatly, after the attacker's defeat-armor
                // lowers it (floored at 0): armor 8, defeat 3, 50 damage gives 50 - 5 = 45.
                if (this is dmHero)
                {
                    int iArmorV = this.GetArmorValue(attacker as dmCreature, false);

                    dmgAmt = (int)System.Math.Max(dmgAmt - (dmgAmt * (iArmorV * 0.01f)), 0);
                }
                else
                {
                    int iArmorV = this.GetArmorValue(attacker as dmCreature);

                    iArmorV = System.Math.Max(iArmorV -= iAttackerDefeatArmor, 0);

                    dmgAmt = System.Math.Max(dmgAmt - iArmorV, 0);
                }
            }//n



            // Resist is applied after armor, and its fractional reduction is truncated. At 45
            // damage and 0.25 resist, 45 - (int)11.25 = 34. A negative total resist makes the
            // subtraction negative and raises the damage. The clamp below only catches resists
            // above 1.
            float fTotalResistPercent = this.GetTotalResistForElement(dd.typeOfDamage);
            dmgAmt -= (int)(dmgAmt * fTotalResistPercent);
            if (dmgAmt < 0)
            {
                dmgAmt = 0;
            }
            return dmgAmt;
        }

        /// <summary>
        /// Convenience overload that discards the science share.
        /// </summary>
        public virtual float GetModifiedElementalResistFromRating(float fResistRating, bool bAddScienceResistToFinalResult)
        {
            float flReturnValue;
            return GetModifiedElementalResistFromRating(fResistRating, bAddScienceResistToFinalResult, out flReturnValue);
        }

        /// <summary>
        /// Turns a raw rating into an effective resist with three tiers. The first 0.20 counts in
        /// full. The next band adds 0.66 of the excess, or a fixed 0.132 once the excess passes
        /// 0.15. Whatever remains past a further 0.15 grows logarithmically. The science share is
        /// always reported through the out parameter, but it is only folded into the result when
        /// the flag is true.
        /// </summary>
        public virtual float GetModifiedElementalResistFromRating(float fResistRating, bool bAddScienceResistToFinalResult, out float fResistRatingProvidedByScience)
        {
            float fReturnValue = 0;

            
            float fOriginalResist = fResistRating;

            // Each unit returned by GetScienceEffectDecrease adds 0.03 of rating.
            fResistRatingProvidedByScience = GetScienceEffectDecrease() * 0.03f;

            if (bAddScienceResistToFinalResult)
            {
                fOriginalResist += fResistRatingProvidedByScience;
            }

            if (fOriginalResist > 0.20f)
            {
                fReturnValue = 0.20f;
            }
            else
            {
                fReturnValue = fOriginalResist;
            }

            // XNA's Clamp applies the max first and then the min, so this leaves max(rating -
            // 0.20, 0). For 0.10 the max is -0.10, which then clamps up to 0. For 0.50 it gives
            // 0.30.
            fOriginalResist = MathHelper.Clamp(fOriginalResist, 0, fOriginalResist - 0.20f);

            
            // Worked example with a 0.50 rating and no science: the first tier gives 0.20. The
            // excess of 0.30 is above 0.15, so 0.132 is added. The remaining 0.15 yields log base
            // 1.45 of 15, about 7.29, times 0.0185 plus 0.01, about 0.145. The result is roughly
            // 0.477.
            if (fOriginalResist > 0.15f)
            {
                fReturnValue += 0.13200001f;
            }
            else
            {
                fReturnValue += (fOriginalResist) * 0.66f;
            }

            fOriginalResist = MathHelper.Clamp(fOriginalResist, 0, fOriginalResist - 0.15f);


            if (fOriginalResist > 0)
            {
                // The log's argument is the remainder in percent points. Each remainder adds
                // 0.0185 * log1.45(100r) + 0.01, which grows ever more slowly as r rises.
                float temp = (float)Math.Log(fOriginalResist * 100, 1.45f);
                temp *= 0.01f;
                temp *= 1.85f;
                fReturnValue += temp + 0.01f;
            }
            
            return fReturnValue;
        }

        /// <summary>
        /// A case-sensitive exact match against four banter tags. Any other tag, including null,
        /// falls to default and returns false.
        /// </summary>
        public bool CanSpeakCommon()
        {
            switch (this.strBanterTag)
            {
                case "bandit":
                case "punk":
                case "cultist":
                case "warlord":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A monster type missing from the dictionary leaves fValue at 0. The stored value is
        /// printed with two decimals as it is, without the ×100 scaling the other two string
        /// helpers use.
        /// </summary>
        public string GetBonusDamageAgainstMonsterTypeAsString(MonsterKnowledgeEnum mke)
        {
            var cbd = GetBattleData();
            float fValue = 0;
            cbd.damageBonusAgainstMonsterType.TryGetValue(mke, out fValue);
            return fValue.ToString("F2") + "%";
        }

        /// <summary>
        /// Indexes fOutgoingDamageMultipliers by the enum's integer value. For anything but
        /// typeless it also adds the entry at index 1: 0.15 plus 0.05 prints as "20.00%".
        /// </summary>
        public string GetBonusDamageForElementAsString(DamageTypes damage)
        {
            float fResult = battleDataCache.fOutgoingDamageMultipliers[(int)damage];
            if (damage != DamageTypes.DMG_TYPELESS)
            {
                //add type less to anything that isn't type less...just becuase...
                fResult += battleDataCache.fOutgoingDamageMultipliers[1];
            }
            fResult *= 100;
            return fResult.ToString("F2") + "%";
        }

        public string GetTotalResistForElementAsString(DamageTypes damageType)
        {
            
            float fResult = GetTotalResistForElement(damageType);
            fResult *= 100;
            return fResult.ToString("F2") + "%";
        }

        /// <summary>
        /// Averages the resist over every type bit set in damageType, then adds the shared
        /// all-resist and caps the result at 1. There is no lower bound, so negative values raise
        /// damage in CalculateCombatDamage. Example: fire|melee with fire 0.30 and melee 0.10 gives
        /// 0.20, and with all-resist 0.05 the result is 0.25. It reads battleDataCache, so the
        /// cache must already be filled.
        /// </summary>
        public virtual float GetTotalResistForElement(DamageTypes damageType)
        {
            float fResult = 0.0f;
            int fDivider = 0;
            if ((damageType & DamageTypes.DMG_FIRE) != 0)
            {
                // Elements combine the curved rating (science included) with the flat percent.
                // Melee, ranged and bleed below use the flat percent alone.
                fResult += GetModifiedElementalResistFromRating(battleDataCache.fFireResistRating, true);
                fResult += battleDataCache.fFireFlatResistPercent;
                fDivider++;
            }
            if ((damageType & DamageTypes.DMG_ICE) != 0)
            {
                fResult += GetModifiedElementalResistFromRating(battleDataCache.fIceResistRating, true);
                fResult += battleDataCache.fIceFlatResistPercent;
                fDivider++;
            }
            if ((damageType & DamageTypes.DMG_POISON) != 0)
            {
                fResult += GetModifiedElementalResistFromRating(battleDataCache.fPoisonResistRating, true);
                fResult += battleDataCache.fPoisonFlatResistPercent;
                fDivider++;
            }
            if ((damageType & DamageTypes.DMG_PURPLE) != 0)
            {
                fResult += GetModifiedElementalResistFromRating(battleDataCache.fDarkResistRating, true);
                fResult += battleDataCache.fDarkFlatResistPercent;
                fDivider++;
            }
            if ((damageType & DamageTypes.DMG_STARLIGHT) != 0)
            {
                fResult += GetModifiedElementalResistFromRating(battleDataCache.fStarlightResistRating, true);
                fResult += battleDataCache.fStarlightFlatResistPercent;
                fDivider++;
            }
            if ((damageType & DamageTypes.DMG_MELEE) != 0)
            {
                fResult += battleDataCache.fMeleeFlatResistPercent;
                fDivider++;
            }
            if ((damageType & DamageTypes.DMG_RANGED) != 0)
            {
                fResult += battleDataCache.fRangedFlatResistPercent;
                fDivider++;
            }
            if ((damageType & DamageTypes.DMG_BLEED) != 0)
            {
                fResult += battleDataCache.fBleedFlatResistPercent;
                fDivider++;
            }

            // With no recognised bit set, fDivider stays 0 and only the all-resist is returned.
            if (fDivider > 0)
            {
                fResult /= fDivider;
            }

            //add the 'all' resist to everything
            fResult += battleDataCache.fAllResistPercent;
            fResult = Math.Min(1, fResult); //uhm, cap this but that's it.

            return fResult;
        }

        #region DIE DIE DIE

        /// <summary>
        /// This only records the killer and raises the flag; Died runs later from Update or
        /// EndOfTurnRecovery. Every status effect with bPreventDeath queues a delayed death event.
        /// If there are several, the last one's timer decides the shake time.
        /// </summary>
        public virtual void SetKilledFlag(dmActor killer)
        {
            myKiller = killer;
            bKilledAndNeedToHandleDeadEvent = true;
            foreach (dmStatusEffect effect in this.statusEffects)
            {
                if (effect.bPreventDeath)
                {
                    //then we need to delay the world state until the user
                    //can press enter or space to confirm...
                    dmUtilities.theGame.PrepareDelayedDeathEventFlag(effect.fPreventDeathDelayTimer);
                    this.bInSuspendedDeathCinemaState = true;
                    fActorShake = effect.fPreventDeathDelayTimer;
                }
            }
        }
        #endregion

        #region Can Interact

        /// <summary>
        /// Returns true as soon as any status effect reports danger. A creature with no effects
        /// returns false.
        /// </summary>
        public bool AmIDangerousToAttack()
        {
            foreach (dmStatusEffect effect in this.statusEffects)
            {
                if (effect.IsDangerousToAttack())
                {
                    return true;
                }

            }
            return false;
        }
        #endregion

        /// <summary>
        /// Applies the raw amount through the int overload, then checks the light-armor feature.
        /// That check needs the feature bit, a positive result and damage that is not nonElemental.
        /// bQualified starts true and the armor-set helper decides it. A pass sets Linens to 2
        /// rounds, which EndOfTurnRecovery counts down.
        /// </summary>
        public override int TakeDamage(DamageData incomingDamage, dmActor theAttacker)
        {
            int result =  TakeDamage(incomingDamage.iAmountOfDamage, theAttacker);
                
            if ((this.enabledClassFeatures & 1048576UL) != 0 &&
                result > 0 && !incomingDamage.nonElemental)
            {
                //qualifying test: must be wearing 3 light armor. reset reactive linens if we are.
                int check;
                bool bQualified = true;
                this.IsWearingSetOfThisArmorType(ItemInformation.II_LightArmor, ref bQualified, out check);
                if (bQualified)
                {
                    this.iReactiveLinensRounds = 2;
                }
            }

            return result;

        }

        /// <summary>
        /// Returns the amount it was given, or the value from ExecuteTakeThemWithYou, not the
        /// health actually lost. When debug mode is on or the "undying_rounds" script variable is
        /// positive, health is left alone, but every side effect below still runs.
        /// </summary>
        override protected int TakeDamage(int incomingDamage, dmActor damageSource)
        {
            // Saved before subtraction so the take-them-with-you check can tell whether this hit
            // crossed the 20% health line.
            int healthBeforeDamage = this.health;

            if (!bDebugMode && GetScriptVar_Int("undying_rounds") <= 0)
            {
                health -= incomingDamage;
            }
            
            
            //manage my ooc rage
            fTimerTillOOC = 10.0f; //we've been hit: we're angry and want to be angry still!
            // A null source, as with self-inflicted damage, skips DamagedBy but still resets the
            // out-of-combat timer.
            if (damageSource != null)
            {
                DamagedBy(damageSource);
            }

            if (incomingDamage > 0) //if we are being attacked, don't regain stamina or mana
            {
                ResetStaminaRegen();
                ResetManaRegen(true);
            }

            // This runs before the killed check below. A death-preventing effect sets
            // bInSuspendedDeathCinemaState first, so SetKilledFlag is skipped for that hit.
            if (health <= 0)
            {
                foreach (dmStatusEffect effect in this.statusEffects)
                {
                    if (effect.bPreventDeath)
                    {
                        //then we need to delay the world state until the user
                        //can press enter or space to confirm...
                        dmUtilities.theGame.PrepareDelayedDeathEventFlag(effect.fPreventDeathDelayTimer);
                        this.bInSuspendedDeathCinemaState = true;
                        fActorShake = effect.fPreventDeathDelayTimer;
                    }
                }
            }
            
            if (health <= 0 && !bKilledAndNeedToHandleDeadEvent && !bInSuspendedDeathCinemaState)
            {
                //welp, this creature is made good and dead
                SetKilledFlag(damageSource);
            }

            // The medium-armor feature is checked on every call, even for zero damage, and re-arms
            // Bending for 2 rounds when the set qualifies.
            if ((this.enabledClassFeatures & 4096UL) != 0)
            {
                //qualifying test: must be wearing 3 medium armor. reset bend like a reed if we are.
                int check;
                bool bQualified = true;
                this.IsWearingSetOfThisArmorType(ItemInformation.II_MedArmor, ref bQualified, out check);
                if (bQualified)
                {
                    this.iBendLikeAReedRounds = 2;
                }
            }

            if ((this.enabledClassFeatures & 16777216UL) != 0)
            {
                this.iMadThirstyCharges = 1;
            }

            //rage counting
            if (this.maxIre > 0 && incomingDamage > 0)
            {
                //rage bonus if you're bloody
                float fPercentHit = ((float)incomingDamage) / ((float)this.maxHealth);
                float fRageBonus = 0f;
                if (fPercentHit <= .25f)
                {
                    fRageBonus = 5f;
                }
                else if (fPercentHit <= .5f)
                {
                    fRageBonus = 10f;
                }
                else
                {
                    fRageBonus = 30f;
                }
                if (this.health < (int)(this.maxHealth * .20f))
                {
                    fRageBonus *= 2;
                }
                this.GiveIre(fRageBonus);
            }
            

            //take them with you implementation
            if (health < healthBeforeDamage && healthBeforeDamage >= (int)(maxHealth * .20f) && 
                health < (int)(maxHealth * .20f) && (enabledClassFeatures & 2097152UL) != 0 && 
                this.iTakeThemWithYouRounds <= 0 && this.CanUseTakeThemWithYou())
            {
                incomingDamage = this.ExecuteTakeThemWithYou(incomingDamage);
            }

            return incomingDamage;
        }

        /// <summary>
        /// Qualifies only if the heavy-armor set check leaves bQualified true.
        /// </summary>
        protected virtual bool CanUseTakeThemWithYou()
        {
            int check;
            bool bQualified = true;
            this.IsWearingSetOfThisArmorType(ItemInformation.II_HeavyArmor, ref bQualified, out check);
            return bQualified;
        }

        /// <summary>
        /// Grants 100 AP, the cost of one action in Update. It starts a cooldown of 20 minus the
        /// science defense duration, never below 10: a duration of 4 gives 16, and 12 gives 10. It
        /// then plays the shout, log, camera shake and phase delay, and returns the damage
        /// unchanged.
        /// </summary>
        protected virtual int ExecuteTakeThemWithYou(int incomingDamage)
        {
            this.iCurrentAP += 100;
            this.iTakeThemWithYouRounds = 20 - (int)this.GetScienceDefenseDuration();
            this.iTakeThemWithYouRounds = System.Math.Max(this.iTakeThemWithYouRounds, 10);
            dmUtilities.PlayShoutEffect((Vector2)this.Location);
            this.MakeBattleCry();
            dmUtilities.theGame.AddStringToLog("^3" + this.Name + "^7 isn't dying without a fight!", this, false);
            dmUtilities.theGame.camShakeTime += 1000;
            dmUtilities.theGame.DelayNextPhaseForSeconds(1f);
            return incomingDamage;
        }

        /// <summary>
        /// Rolls a percentage and compares it with fResistStunPercent. A value of 25 resists about
        /// one time in four, and each success shows floating text.
        /// </summary>
        public virtual bool IsImmuneToStunOrFreeze()
        {
            var chance = dmUtilities.RandomDouble() * 100.0;
            var immune = (float)chance < battleDataCache.fResistStunPercent;
            if (immune)
            {
                dmUtilities.theGame.CreateFloatingText("^AR", false, Color.Red, (Vector2)Location, 2d, 64);
            }
            return immune;
        }

        /// <summary>
        /// Runs once per creature at the end of a round. A pending death short-circuits everything,
        /// including the base call.
        /// </summary>
        public override void EndOfTurnRecovery()
        {
            if (this.bKilledAndNeedToHandleDeadEvent)
            {
                this.Died(this.myKiller);
                return;
            }
            
            // AP gain is the base plus bonus, scaled by the modifier and truncated. Base 100,
            // bonus 10 and modifier 0.2 give 110 + 22 = 132.
            var baseAP = this.baseAPGainPerTurn + this.battleDataCache.iAPBonus;
            this.iAPGainThisTurn = baseAP + (int)((float)baseAP * this.battleDataCache.fAPModifier);
            if (this is dmFinalCyriro) { this.iAPGainThisTurn = 100; } //Cyriro always recovers 100, no matter what the mastery bonuses!

            // While a script is forcing this creature to skip turns, its status effects do not
            // tick down.
            if (iTurnsToForceCreatureToSkipTurnForScripts <= 0)
            {
                this.TickDownStatusEffects();
            }
            
            // Recomputed every turn from scratch, so the mode ends as soon as no effect's
            // archetype name contains "tempo".
            this.bInTempoDrawMode = false;
            for (int i = 0; i < this.statusEffects.Count; ++i)
            {
                if (this.statusEffects[i].ArchetypeName.Contains("tempo"))
                {
                    this.bInTempoDrawMode = true;
                    break;
                }
            }

            int turnNaturalRegenDamperDivider = 1;

            if (dmUtilities.theGame.theCurrentLevel is dmAcademy)
            {
                //make healing/stamina regen slow during training...you still fight with your pawns in the Academy and
                //that's ok (exept Stern), but at least healing also takes a kind of long time.
                turnNaturalRegenDamperDivider = 10;
            }

            // Non-heroes skip only the tiredness and IsMadHungry checks, while heroes are also
            // blocked when player_no_recover is 1 or more. In a dmAcademy level the counters drop
            // by 10 per turn instead of 1.
            if ((!(this is dmHero) || dmPay2Lose.GetModifier(EPay2LoseModifiers.player_no_recover) < 1) && this.tirednessState != ETirednessState.tired && !dmPay2Lose.IsMadHungry() )
            {
                this.iTurnsUntilNaturalHPRegen -= turnNaturalRegenDamperDivider;
                if (this.iTurnsUntilNaturalHPRegen <= 0)
                {
                    this.TickNaturalHPRegen();
                }
                this.iTurnsUntilNaturalStamRegen -= turnNaturalRegenDamperDivider;
                if (this.iTurnsUntilNaturalStamRegen <= 0)
                {
                    this.TickNaturalStaminaRegen();
                }
            }
          
            if (this.bServingRefreshments)
            {
                // Matches are collected first and removed afterwards, because removing while
                // enumerating statusEffects would break the foreach.
                List<dmStatusEffect> removers = new List<dmStatusEffect>();
                foreach (dmStatusEffect se in this.statusEffects)
                {
                    if (se.ArchetypeName == "gentlemans_refreshments_are_served")
                    {
                        removers.Add(se);
                    }
                }
                foreach (dmStatusEffect se in removers)
                {
                    this.RemoveStatusEffect(se);
                }
                ireValue = 0;
                this.bServingRefreshments = false;
            }//n

            //turn down bend like a reed for LV2 class feature!
            bool bNeedToRecalculateStats = false;
            // Each countdown that is still running forces a stat recalculation this turn, because
            // the bonus changes as the counter moves.
            if (this.iBendLikeAReedRounds > 0)
            {
                this.iBendLikeAReedRounds -= 1;
                bNeedToRecalculateStats = true;
            }


            if (this.iReactiveLinensRounds > 0)
            {
                this.iReactiveLinensRounds--;
                bNeedToRecalculateStats = true;
            }
            if (this.iTakeThemWithYouRounds > 0)
            {
                this.iTakeThemWithYouRounds--;
            }
            //turn down within stationary target for LV3 Gentleman
            if (this.iBonusDamageToNextAttack > 0)
            {
                // A bonus added this round survives one more end of turn, with the flag cleared. A
                // bonus left unused for a full round is dropped.
                if (!this.bBonusDamageAddedThisRound)
                {
                    this.iBonusDamageToNextAttack = 0;
                    bNeedToRecalculateStats = true;
                }
                else
                {
                    this.bBonusDamageAddedThisRound = false;
                }
            }

            // Counts consecutive rounds spent on the same tile. A hero who moves after standing
            // still has its cache dirtied, so standing-still bonuses are recomputed.
            if (this.Location == this.lastRoundLocation)
            {
                ++this.iRoundsInSamePlace;
            }
            else
            {
                //recalculate in this scenario: staying in the same place isn't useful?
                if (iRoundsInSamePlace > 0 && this is dmHero)
                {
                    bNeedToRecalculateStats = true;
                    this.DirtyBattleCache();
                }

                this.iRoundsInSamePlace = 0;
            }
            this.lastRoundLocation = this.Location;

            // Bulwark re-dirties the cache each round the creature stays put. The shown count
            // stops at 5 even though the counter keeps rising.
            if (this.iRoundsInSamePlace > 0 && battleDataCache.bBulwarkActive)
            {
                dmConditionText ct = new dmConditionText();
                int visual = Math.Min(5, this.iRoundsInSamePlace);
                ct.SetConditionText("Bulwark (" + visual + ")", EvlatroColor.Orange, (dmStatusEffect)null);
                listConditionText.Add(ct);
                bNeedToRecalculateStats = true;
                this.DirtyBattleCache();
            }

            // The recalculation has to come before the per-turn stamina, mana, health and attack
            // values below, which are read from the refreshed cache.
            if (bNeedToRecalculateStats)
            {
                this.RecalculateAndCacheCombatStats();
            }

            GiveStamina(battleDataCache.iStaminaChangePerTurn);

            GiveMana(battleDataCache.iManaChangePerTurn);

            // Positive change heals only while below max health. Negative change harms by its
            // absolute value.
            if (this.battleDataCache.iHealthChangePerTurn > 0 && this.health < this.maxHealth)
            {
                dmUtilities.HealCreature(this, this.battleDataCache.iHealthChangePerTurn, this, true);
            }
            else if (this.battleDataCache.iHealthChangePerTurn < 0)
            {
                dmUtilities.HarmCreature(this, this.battleDataCache.iHealthChangePerTurn * -1, this);
            }

            this.iSecondaryMeleeAttacks = battleDataCache.iSecondaryMeleeAttacks;
            this.iSecondaryRangedAttacks = battleDataCache.iSecondaryRangedAttacks;



            foreach (dmSpecialPower sp in this.specialPowers)
            {
                sp.TickCooldown(this);
            }

            // The AP penalty is applied once and then cleared, so it affects only this turn.
            this.iCurrentAP += this.iAPGainThisTurn;

            this.iCurrentAP -= this.iSpecialAPPenaltyAtEndOfTurn;
            this.iSpecialAPPenaltyAtEndOfTurn = 0;

            // Reach and splash attacks are restored to one each per round.
            this.iPolearmReachAttacks = 1;
            this.iWizardStaffSplashAttacks = 1;
            this.bWasCriticallyHitThisRound = false;
            //set up visual info now

            if (this.iReactiveLinensRounds > 0)
            {
                dmConditionText ct = new dmConditionText();
                ct.SetConditionText("Linens", this.iReactiveLinensRounds, EvlatroColor.Orange, (dmStatusEffect)null);
                this.listConditionText.Add(ct);
            }

            if (this.iBendLikeAReedRounds > 0)
            {
                dmConditionText ct = new dmConditionText();
                ct.SetConditionText("Bending", this.iBendLikeAReedRounds, EvlatroColor.Orange, (dmStatusEffect)null);
                this.listConditionText.Add(ct);
            }

            if (this.ireValue >= 50f)
            {
                dmConditionText ct = new dmConditionText();
                ct.SetConditionText("Irked", EvlatroColor.Orange, (dmStatusEffect)null);
                this.listConditionText.Add(ct);
            }

            if ((this.enabledClassFeatures & 2048UL) != 0 && this.iRangerFocusRounds == 0)
            {
                dmEquippable ranged = this.GetItemForSlot(ESlot.ES_Ranged) as dmEquippable;
                if (ranged != null && ranged is dmRangedWeapon)
                {
                    dmConditionText ct = new dmConditionText();
                    ct.SetConditionText("Focus", EvlatroColor.Orange, (dmStatusEffect)null);
                    this.listConditionText.Add(ct);
                }
            }

            base.EndOfTurnRecovery(); //moved to end due to first round grossness with scripts. might need moving back later though...
        }//n +

        /// <summary>
        /// Turns until stamina regen is 20 - (int)(Stremf*0.4) - (int)(Cyriro*0.2), never below 5.
        /// Stremf 15 and Cyriro 10 give 20 - 6 - 2 = 12. The feature bit 262144 subtracts 2 after
        /// the floor, so the result can reach 3.
        /// </summary>
        public virtual void ResetStaminaRegen()
        {
            int iNumTurns = (int)(this.currentStats[(int)CharacterStat.STAT_Stremf] * 0.4f) + (int)(this.currentStats[(int)CharacterStat.STAT_Cyriro] * 0.2f);
            this.iTurnsUntilNaturalStamRegen = 20 - iNumTurns;
            if (this.iTurnsUntilNaturalStamRegen < 5)
            {
                this.iTurnsUntilNaturalStamRegen = 5;
            }

            if ((this.enabledClassFeatures & 262144UL) > 0)
            {
                this.iTurnsUntilNaturalStamRegen -= 2;
            }
        }

        /// <summary>
        /// In combat without feature bit 4 the counter is set to 30. With that bit it is left as it
        /// was, so regen keeps counting during fights. Out of combat the count is 20 -
        /// (Cyriro-10)/2 - max((Science-14)/2, 0) with integer division. Cyriro 16 and Science 20
        /// give 20 - 3 - 3 = 14; low Cyriro makes the first term negative and lengthens the wait.
        /// </summary>
        public virtual void ResetManaRegen(bool bCreatureInCombat)
        {

            //level 2 rank 1 book gland voodoo basics.
            if (bCreatureInCombat && (this.enabledClassFeatures & 4UL) == 0)
            {
                this.iTurnsUntilNaturalManaRegen = 30; //combat no regen
                return;
            }
            if (bCreatureInCombat && (this.enabledClassFeatures & 4UL) != 0)
            {
                return;
            }
            int adjusted = currentStats[(int)CharacterStat.STAT_Cyriro] - 10;
            adjusted /= 2;

            int iMLGain = this.currentStats[(int)CharacterStat.STAT_Science] - 14;
            iMLGain /= 2;
            if (iMLGain < 0)
            {
                iMLGain = 0;
            }

            this.iTurnsUntilNaturalManaRegen = 20 - adjusted - iMLGain;
            if (this.iTurnsUntilNaturalManaRegen < 5)
            {
                this.iTurnsUntilNaturalManaRegen = 5;
            }

            if ((this.enabledClassFeatures & 262144UL) > 0)
            {
                this.iTurnsUntilNaturalManaRegen -= 2;
            }
        }

        #region mastery management
        /// <summary>
        /// Resolves a mastery by archetype name: the last match in masteries wins, with a fallback
        /// to the game's archetype data. It then defers to the object overload.
        /// </summary>
        public virtual bool AddPointToMastery(string strMastery, bool bPointProvidedByEffect)
        {
           //here we look up the mastery point wise!
            dmMastery mastery = null;
            foreach (dmMastery msty in this.masteries)
            {
                if (msty.ArchetypeName == strMastery)
                {
                    mastery = msty;
                }
            }
            if (mastery == null)
            {
                mastery = dmUtilities.theGame.GetGameSystemDataArchetype(strMastery) as dmMastery;

            }
            return AddPointToMastery(mastery, bPointProvidedByEffect);
        }

        /// <summary>
        /// At this level the overload adds nothing and reports failure.
        /// </summary>
        public virtual bool AddPointToMastery(dmMastery mastery, bool bPointProvidedByEffect)
        {
            return false;
        }



        /// <summary>
        /// The loop bound is fixed by the points spent when it starts. It calls AddPointToMastery
        /// iAtLeast - iPointsSpentByPlayer times whether or not each call succeeds, and makes no
        /// calls if that number is already reached.
        /// </summary>
        public virtual void SetPointsInMasteryToAtLeast(string strMastery, int iAtLeast)
        {
            //here we look up the mastery point wise!
            dmMastery mastery = null;
            foreach (dmMastery msty in this.masteries)
            {
                if (msty.ArchetypeName == strMastery)
                {
                    mastery = msty;
                }
            }
            if (mastery == null)
            {
                mastery = dmUtilities.theGame.GetGameSystemDataArchetype(strMastery) as dmMastery;

            }
            for (int i = mastery.iPointsSpentByPlayer; i < iAtLeast; ++i)
            {
                AddPointToMastery(mastery, true);
            }
        }

        /// <summary>
        /// Sums points spent across all masteries; an empty list gives 0.
        /// </summary>
        public int GetTotalMasteryPointsSpent()
        {
            int iCount = 0;
            foreach (dmMastery mstr in this.masteries)
            {
                iCount += mstr.iPointsSpentByPlayer;
            }
            return iCount;
        }

        #endregion

        /// <summary>
        /// Fires one stored power per call, stepping through strPowersToUse. It stops after five
        /// uses of the index or when the list is empty. It does nothing while the game is
        /// targeting, waiting for confirmation or delaying updates.
        /// </summary>
        public virtual void UpdateChamberedConsumable(dmGame theGame)
        {
            if (theGame.bTargetingMode || theGame.bWaitingForPlayerToPressEnterOrSpace || theGame.bDelayingUpdate)
            {
                return; //this is fine...
            }
            if (this.chamberedConsumable == null)
            {
                return;
            }
            bool bHavePower = false;
            string strPowerToUse = "";

            if (chamberedConsumable.strPowersToUse.Length != 0 && chamberedConsumable.iPowerListIndex < 5)
            {
                strPowerToUse = chamberedConsumable.strPowersToUse[chamberedConsumable.iPowerListIndex];
                chamberedConsumable.iPowerListIndex++;
                bHavePower = true;
            }

            // When no power is left, the whole use costs 100 AP. The item is removed if it has no
            // uses left, and its index is reset so a later chambering starts from the first power.
            if (!bHavePower)
            {
                //ok, so we've exhausted the chambered consumables uses, we'll finish this off now.
                
                this.iCurrentAP -= 100;
                
                if (this.chamberedConsumable.UsesRemaining <= 0)
                {
                    //get rid of the item now.
                    this.chamberedConsumable.RemoveMeFromGame(theGame);
                }

                this.chamberedConsumable.iPowerListIndex = 0;

                this.chamberedConsumable = null;
                return;
            }
            else
            {
                PrepareSpecialAttack(theGame, strPowerToUse, chamberedConsumable, false);
            }
        }

        /// <summary>
        /// The base implementation does nothing.
        /// </summary>
        public virtual void PrepareSpecialAttack(dmGame theGame, string specialAttackArc, dmItem fromThisItem = null, bool bBreakOutTheGotosAndJustDoThePowerAnyway = false)
        { }

        /// <summary>
        /// Runs every frame. Ire decays only once fTimerTillOOC, reset to 10 by each hit, has run
        /// out. Died is called whenever a death is pending, before any of the pause checks.
        /// </summary>
        public override void Update(dmGame theGame)
        {

            this.fTimerTillOOC -= (float)theGame.GameUpdateFrameDeltaTime;
            if (this.fTimerTillOOC <= 0 && this.ireValue > 0)
            {
                GiveIre((this.fRageDecayPerSecondOOC * (float)theGame.GameUpdateFrameDeltaTime) * -1);
            }

            if (this.bKilledAndNeedToHandleDeadEvent || health <= 0)
            {
                Died(myKiller);
            }

            if (this.fFootstepDelay > 0)
            {
                this.fFootstepDelay -= (float)theGame.GameUpdateFrameDeltaTime;
            }
            // Paused, blocked, carried or dead creatures still get the base update but never act.
            if (!theGame.bUpdateWorldThisTick || theGame.bWaitingForPlayerToPressEnterOrSpace || theGame.bDelayingUpdate || this.bBeingCarried)
            {
                base.Update(theGame);
                return;
            }

            if (this.health <= 0)
            {
                base.Update(theGame);
                return;
            }

            //You gotta spend your points to get your turn...
            if (this.iCurrentAP >= 100 && theGame.gamePhase == GameTurnPhase.MonsterAction && this.TakeAction(theGame))
            {
                //if we did an action we use some AP
                this.iCurrentAP -= 100;
                if (iCurrentAP <= 0)
                {
                    TickBanners();
                }
            }
            
            //Update Combined Distance
            if ((object)this != (object)(theGame.dungeonMans))
            {
                this.iFlatDistanceFromHero = this.Location.FlatTileDistanceFrom(theGame.dungeonMans.Location);
            }
            else
            {
                this.iFlatDistanceFromHero = int.MaxValue;
            }

            WorldTile theWorldTile = theGame.theCurrentLevel.GetTile(this.Location);
            if (theWorldTile == null || !theWorldTile.bHasHeroLOS || !theWorldTile.bIsLit)
            {
                this.iFlatDistanceFromHero = int.MaxValue;
            }

            base.Update(theGame);
        }

        /// <summary>
        /// Creatures are never drawn from memory once out of sight.
        /// </summary>
        public override bool CanDrawInOutOfLOSAsMemory()
        {
            return false;
        }

        //an anchor can be a fixed location, or an actor whose location is followed as it moves.

        public virtual void SetAnchorLocation(LocValue newAnchor, int iLeash)
        {
            this.iAnchorLeashRange = iLeash;
            this.anchorLocation = newAnchor;
        }

        public virtual void SetAnchorLocation(dmActor newAnchor, int iLeash)
        {
            this.iAnchorLeashRange = iLeash;
            this.anchorLocation = newAnchor.Location;
            this.anchorActor = newAnchor;
        }

        /// <summary>
        /// The (-1,-1) location is a placeholder that UpdateStayNearAnchor replaces with the
        /// actor's location before it is used.
        /// </summary>
        public virtual void SetAnchorActor(dmActor newAnchor, int iLeash)
        {
            this.iAnchorLeashRange = iLeash;
            this.anchorLocation = new LocValue(-1, -1);
            this.anchorActor = newAnchor;
        }

        public virtual void BreakAnchor()
        {
            this.anchorLocation.Invalidate();
            this.anchorActor = null;
        }

        /// <summary>
        /// Sets goalLocation or desiredLocation to keep the creature within iAnchorLeashRange of
        /// its anchor. It heads straight for an anchor it cannot see. When the anchor is visible
        /// but beyond the leash, it aims at the leash boundary. Otherwise it wanders one random
        /// step.
        /// </summary>
        public virtual void UpdateStayNearAnchor(dmGame theGame)
        {
            //modify the position of the anchor if it's got an anchor actor...
            if (this.bNeverMoveUnlessToldToBySomeoneElse)
            {
                this.goalLocation = this.Location;
                this.goalObject = null;
                this.desiredLocation = this.Location;
                return;
            }
            if (this.anchorActor != null)
            {
                this.anchorLocation = this.anchorActor.Location;
            }

            if (this.Location == this.anchorLocation)
            {
                this.goalLocation.Invalidate();
            }
            else
            {
                //now here we first test if this creature has a clear line of sight between itself and its anchor!
                bool bLOS = theGame.theCurrentLevel.LineOfSightBetween(this.Location, this.anchorLocation);

                // Being on the anchor tile, or within the leash with line of sight, falls through
                // to the random wander below.
                if (this.Location.FlatTileDistanceFrom(this.anchorLocation) > this.iAnchorLeashRange || !bLOS )
                {
                    if (!bLOS)
                    {
                        //we don't have LOS on our anchor...so we move towards it.
                        goalLocation = this.anchorLocation;
                    }
                    else
                    {
                        // Aims at the point on the leash circle along the anchor-to-creature line.
                        // Anchor (0,0), creature at (10,0) and leash 3 give the goal (3,0).
                        Vector2 v = (Vector2)(this.Location - this.anchorLocation);
                        v.Normalize();
                        goalLocation = this.anchorLocation + (v * (float)this.iAnchorLeashRange);
                    }
                    return;
                }
            }

            //close enough to the anchor: wander a random step that stays within the leash range.
            goalLocation.Invalidate();
            goalObject = null;
            //pick a random direction and if it's not a door, and it's within the leash range of our anchor, then we'll go
            LocValue vecRand = (LocValue)dmUtilities.GetVectorFromCompassDirection((CompassDirection)((dmUtilities.RandomInt() % 8)));
            vecRand += Location;

            //logic out this location
            WorldTile tile = theGame.theCurrentLevel.GetTile(vecRand);
            if (tile == null)
            {
                return;
            }
            foreach (dmObject obj in tile.ContainedObjects())
            {
                if (obj as dmDoor != null)
                {
                    return;
                }
            }
            if (vecRand.FlatTileDistanceFrom(this.anchorLocation) <= this.iAnchorLeashRange)
            {
                this.desiredLocation = vecRand;
            }

        }//n

        public void ClearPathingInformation()
        {
            this.goalLocation.Invalidate();
            this.goalObject = null;
            this.currentPath.Clear();
            this.desiredLocation.Invalidate();
        }

        /// <summary>
        /// Leaves bDead false and only flags the death, with the creature as its own killer. Died
        /// then runs on the next Update or EndOfTurnRecovery.
        /// </summary>
        public virtual void ForceKillNoRegrets()
        {
            this.health = 0;
            this.bDead = false;
            this.bKilledAndNeedToHandleDeadEvent = true;
            this.myKiller = this;
        }
    }

}
