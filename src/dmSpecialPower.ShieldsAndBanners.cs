/*
 * Special-power scripts for armor shields, battle banners and a few melee moves, each taking the
 * caster and targets from the game and reporting its outcome through the return value and the
 * shared bScriptSucceeded field. Light-armor shield casts go through PlayerApplyLightArmorShield,
 * which runs a blowout delegate (CastPhysicalBlowout or CastFluxBlowout) on nearby foes when the
 * old shield is below half, then replaces it with a fresh shield. CastShieldPower relies on
 * CheckShieldCastable to refuse a cast when the same shield is up or a blowout debuff is active.
 * Several effects are chained by script name on particle effects: a physical blowout knockback
 * ends in dmscript_physical_blowout_pinned, and the shield-bro throw ends in
 * dmscript_shieldbro_landed. The modifypower_ variants run a herald banner script first and only
 * throw the shield bro if that script succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        //--------------------------------------------------------------------
        public bool dmproc_on_isabella_hit(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            // Any damage entry without the ranged flag means the hit was not purely ranged, so
            // nothing happens. An empty damage list passes this check, because Any is false on an
            // empty sequence.
            if (payload.damageToDefender.Any(dd => (dd.typeOfDamage & DamageTypes.DMG_RANGED) == 0))
            {
                return true;
            }

            // Only a defender that can attack at range triggers the response: a fresh
            // sp_beckon_foe power, cast by the attacker from its own location toward the
            // defender's, queued with a 0.2 delay.
            if (defender.bCanRangedAttack)
            {
                dmSpecialPower sp_BeckonFoe = (dmSpecialPower)dmUtilities.theGame.GetNewGenerationDataArchetype("sp_beckon_foe");
                dmUtilities.theGame.PrepareDelayedSpecialPower(sp_BeckonFoe, attacker, attacker.Location, defender.Location, 0.2f);
            }
            return true;
        }

        // returns the relevant shield status effect in the case that creature already has a shield of that type up, or returns null if creature can put up a shield of that type, or if the shield has been blown out.
        public dmStatusEffect CheckShieldCastable(dmCreature target, string strShieldBuffArchetype, ref bool bCannotCastDueToBlowout, bool bShowDialogOnFail)
        {
            // Cleared first so a true value left in the caller's variable cannot survive a call
            // that finds no blowout.
            bCannotCastDueToBlowout = false;
            // Effects are checked in list order and the first match of either kind ends the scan.
            // If the shield itself comes before a blowout debuff, the shield is returned with the
            // flag still false.
            foreach (dmStatusEffect eff in target.statusEffects)
            {
                if (eff.ArchetypeName == strShieldBuffArchetype)
                {
                    return eff;
                }
                if (eff.ArchetypeName == "shield_blowout_debuff")
                {
                    bCannotCastDueToBlowout = true;

                    // tell the player why this failed, and then return null
                    if (bShowDialogOnFail)
                    {
                        dmGame theGame = dmUtilities.theGame;

                        dmDialogBox db = new dmDialogBox();
                        db.bUseSmallBox = true;
                        db.dialogInstigator = target;
                        // Remaining duration is counted at 100 per round, using integer division:
                        // 250 shows as 2 rounds, and anything under 100 shows as 0.
                        int iRounds = eff.iDurationRemaining / 100;
                        db.strDialogText = "You are still under the effects of a Blowout for " + iRounds + " " + dmUtilities.Pluralize("round", iRounds) + " and cannot use a shield.";
                        db.dialogResponses = new string[] { "Damn." };
                        db.iNumResponses = 1;

                        // Queued movement is dropped so the player does not keep walking while the
                        // dialog is open.
                        theGame.theInput.MovementQueue.Clear(); //don't keep moving...
                        theGame.SpawnDialog(db, 0.0f);
                    }
                    // Null together with a true flag means the cast is blocked. This is different
                    // from the null at the end of the method, which means the shield can be cast.
                    return null;
                }
            }

            return null;
        }

        public dmStatusEffect CastShieldPower(dmCreature caster, String strDesiredShieldEffect, ref bool bCannotCastDueToBlowout, ref bool bCannotCastBecauseShieldAlreadyExists)
        {
            // The blowout dialog is always requested here, so a blocked cast tells the player why.
            dmStatusEffect existingShieldEffect = CheckShieldCastable(caster, strDesiredShieldEffect, ref bCannotCastDueToBlowout, true);
            if (existingShieldEffect != null)
            {
                // This flag is only ever set to true here and is never reset, so callers must
                // initialise it to false, as dmscript_enemy_cast_flux_shield does.
                bCannotCastBecauseShieldAlreadyExists = true;
                return existingShieldEffect;
            }

            if (bCannotCastDueToBlowout)
            {
                // existingShieldEffect is null at this point, so a blowout-blocked cast returns
                // null with bCannotCastDueToBlowout set.
                return existingShieldEffect;
            }

            // Reached only when neither the shield nor a blowout debuff is present. The new effect
            // is returned to the caller.
            return caster.AddNewStatusEffect(strDesiredShieldEffect, caster);
        }

        public void CastPhysicalBlowout(dmCreature caster, List<dmCreature> targets)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData CurrentLevel = theGame.theCurrentLevel;

            // fire off an emitter
            dmEmitter emitter = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_light_shield_blowout");
            emitter.Location = caster.Location;

            // push each target away from the caster, as long as there isn't a wall or something in the way
            foreach (dmCreature target in targets)
            {
                // The target list may include the caster and its allies, so both are skipped. Only
                // creatures outside the caster's allegiance are pushed.
                if (target != caster && !target.IsFriendOf(caster.strMyAllegiance))
                {
                    LocValue targetLoc, waitLoc;
                    // The caster-to-target offset is snapped to a compass direction, so the
                    // knockback runs along one of the compass lines rather than the exact angle.
                    CompassDirection cd = dmUtilities.GetDirectionFrom(caster.Location, target.Location);
                    Vector2 dirvect = dmUtilities.GetVectorFromCompassDirection(cd);

                    // Works out a straight path of up to 3 tiles along that direction. targetLoc
                    // is where the target ends up and becomes the knockback destination below.
                    dmUtilities.CalculateLineMovement(target, dirvect, 3, out targetLoc, out waitLoc, true, true);

                    WorldTile destinationTile = CurrentLevel.GetTile(targetLoc);
                    dmParticleEffect pe = dmUtilities.CreatureSpecialMovement(target, destinationTile, 16.0f,
                        theGame, SpecialMovementType.Knockback, true, true, caster, false);
                    // When a knockback particle exists, the pin is applied by the script named in
                    // script_runOnEnd once the particle finishes, with the caster as invoker and
                    // the target as victim. Without a particle, the same pin is applied
                    // immediately.
                    if (pe != null)
                    {
                        pe.script_runOnEnd = "physical_blowout_pinned";
                        pe.script_actorInvoker = caster;
                        pe.script_actorTarget = target;
                    }
                    else
                    {
                        target.AddNewStatusEffect("ranged_enemy_pinned_short", caster);
                    }

                    // Every affected target loses 100 action points, whether or not it actually
                    // moved.
                    target.iCurrentAP -= 100;
                }
            }
        }

        public void CastFluxBlowout(dmCreature caster, List<dmCreature> targets)
        {
            dmGame theGame = dmUtilities.theGame;

            dmDamageModifier dmge = new dmDamageModifier(DamageTypes.DMG_RANDOMELEMENT);
            // The bonus is 15% of the caster's magic score, truncated. For example, a score of 40
            // gives (int)6.0 = 6, so the added damage is "1d8+6".
            int iBonus = (int)(0.15 * caster.DetermineMagicScore());
            dmge.strAddedDamage = "1d8+" + iBonus;

            dmEmitter emitter = theGame.SpawnEmitterFromArchetype("emitter_flux_shield_blowout");
            emitter.Location = caster.Location;
            // The emitter variable is reused, so only the last spawned emitter stays referenced.
            // The blowout and element-blast emitters both play at the caster.
            emitter = theGame.SpawnEmitterFromArchetype("random_element_blast_emitter");
            emitter.Location = caster.Location;
            foreach (dmCreature target in targets)
            {
                if (target != caster && !target.IsFriendOf(caster.strMyAllegiance))
                {
                    dmAttackRecord attackRecord = new dmAttackRecord();
                    attackRecord.attackerActor = caster;
                    attackRecord.defenderActor = target;
                    // A spell-typed attack with this power as the delegate modifier and the
                    // random-element modifier built above, so each foe rolls its own 1d8 plus
                    // bonus.
                    dmUtilities.CreatureVsCreatureAttack(
                        caster,
                        target,
                        attackRecord,
                        false,
                        null,
                        //delegate modifier
                        this,
                        DamageTypes.DMG_SPELL,
                        //damage modifier
                        dmge
                        );

                    // Effect
                    target.PushbackCooldowns(3);

                    // The effect's duration is overwritten after it is added: 5 rounds, and 500
                    // remaining at 100 per round.
                    dmStatusEffect effect = target.AddNewStatusEffect("pool_extra_damage_resists", caster);
                    effect.iDuration = 5;
                    effect.iDurationRemaining = 500;

                    emitter = theGame.SpawnEmitterFromArchetype("random_element_impact_emitter");
                    emitter.Location = target.Location;
                }
            }
            // The "3 rounds" in the message matches the PushbackCooldowns(3) applied to each
            // target above.
            theGame.AddStringToLog("^3" + caster.Name + " blows out [his] Flux Shield, showering foes in random manifestations of cyriro and addling them for 3 rounds!^7", caster);
        }

        private dmStatusEffect PlayerApplyLightArmorShield(dmCreature caster, string strShieldEffect, Action<dmCreature, List<dmCreature>> actionBlowout)
        {
            // if there was an old shield, handle it
            dmStatusEffect oldshield = caster.GetStatusEffectIfOnCreature(strShieldEffect);
            if (oldshield != null)
            {
                // if the shield was under half its' value, do a blowout
                if (oldshield.iAbsorbShieldRemaining < oldshield.iAbsorbShieldMax * 0.5f)
                {
                    // Everything in line of sight within 3 tiles is passed on. The blowout methods
                    // themselves filter out the caster and its friends.
                    List<dmCreature> creatures = dmUtilities.GetAllCreaturesInLOSAndRange(caster.Location, 3);
                    actionBlowout(caster, creatures);
                }

                // then clear the old shield out no matter how much was left
                caster.RemoveStatusEffect(oldshield);
            }

            // actually throw up the new shield
            dmStatusEffect newshield = caster.AddNewStatusEffect(strShieldEffect, caster);
            // The += first raises the new shield's iAbsorbShieldRemaining by maxHealth times
            // fBonusFromHealthToShield, then passes that sum on. For example, 200 health at 0.1
            // adds 20.
            newshield.SetNewAbsorbShieldValue(newshield.iAbsorbShieldRemaining += (int)(caster.maxHealth * caster.GetBattleData().fBonusFromHealthToShield), true);

            // Called after the shields have been swapped, so any cached battle data is rebuilt
            // with the new status effects.
            caster.DirtyBattleCache();

            return newshield;
        }

        public object dmscript_cast_light_shield_blowout(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature caster = invoker as dmCreature;
            // A non-creature invoker returns false without touching bScriptSucceeded, so that
            // field keeps whatever value it already had.
            if (caster == null) return false;
            PlayerApplyLightArmorShield(caster, "light_armor_physical_shield", CastPhysicalBlowout);
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_cast_flux_shield_blowout(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature caster = invoker as dmCreature;
            // Same guard as the light shield script: a non-creature invoker returns false and
            // leaves bScriptSucceeded unchanged.
            if (caster == null) return false;
            PlayerApplyLightArmorShield(caster, "light_armor_flux_shield", CastFluxBlowout);
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_flux_shield_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            dmGame theGame = dmUtilities.theGame;

            int iManaReduced = 0;
            int iRollDamage = 0;
            foreach (DamageData dd in AllDamages)
            {
                // The pre-mitigation amount is kept, because both the knockback roll and the
                // resource gain are based on it rather than on the halved damage.
                int preVal = dd.iAmountOfDamage;

                // a bit of knockback when they get hit
                // 1 square of knockback for every 10 damage taken before mitigations due to shields
                iRollDamage += ((preVal / 10) + 1);

                // Only elemental entries are halved, and each one converts a fifth of its original
                // amount into resources. For example, 25 elemental damage becomes 12 and yields 5
                // resources.
                if (!dd.nonElemental)
                {
                    // elemental effects reduced by 50% to provide balance between light and flux shield tank styles
                    dd.iAmountOfDamage = dd.iAmountOfDamage /= 2;
                    iManaReduced += (preVal / 5);
                }
            }

            if (iManaReduced > 0)
            {
                theGame.AddStringToLog("^3" + defender.Name + "'s^7 Flux Shield converts some of the damage to " + iManaReduced + " resources!");
                // The same amount is given as both mana and stamina.
                defender.GiveMana(iManaReduced);
                defender.GiveStamina(iManaReduced);
            }

            // A single bit in enabledClassFeatures gates the reflect attack. The attack is fed the
            // summed roll from all damage entries.
            if ((defender.enabledClassFeatures & 1048576ul) != 0)
            {
                // do an attack!
                dmUtilities.FireArmorFluxShieldReflectAttack(defender, iRollDamage);
            }

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Computes the same per-entry roll as the flux shield, but leaves the damage itself
        /// untouched and grants no resources.
        /// </summary>
        public object dmscript_light_shield_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            int iRollDamage = 0;
            foreach (DamageData dd in AllDamages)
            {
                int preVal = dd.iAmountOfDamage;

                // a bit of knockback when they get hit
                // 1 square of knockback for every 10 damage taken before mitigations due to shields
                iRollDamage += ((preVal / 10) + 1);
            }

            if ((defender.enabledClassFeatures & 1048576ul) != 0)
            {
                // do an attack!
                dmUtilities.FireArmorFluxShieldReflectAttack(defender, iRollDamage);
            }

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// a and b are the invoker and target stored on the knockback particle by
        /// CastPhysicalBlowout, so the pin comes from the caster.
        /// </summary>
        public object dmscript_physical_blowout_pinned(dmActor a, dmActor b, dmParticleEffect p)
        {
            (b as dmCreature).AddNewStatusEffect("ranged_enemy_pinned_short", a as dmCreature);
            return true;
        }

        public object dmscript_thorn_shield_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            dmGame theGame = dmUtilities.theGame;
            int iDashitingDamage = 0;
            bool bIsCapped = false;
            string logMsg = "";

            // Fetched up front so the thorn shield can remove itself at the end, which makes it
            // fire on one hit only.
            dmStatusEffect mySelf = defender.GetStatusEffectIfOnCreature("thorn_shield");
            float fMultiplier = 0.15f;

            if (attacker is dmHero)
            {
                // punish the hero for attacking you!
                dmHero hero = attacker as dmHero;
                // Heroes take a fixed 15% of their own maximum health instead of the incoming
                // damage. For example, 120 max health means 18 damage.
                iDashitingDamage = (int)(hero.maxHealth * fMultiplier);
                hero.TakeDamage(new DamageData(iDashitingDamage, DamageTypes.DMG_TYPELESS), defender);
                int percentVal = (int)(fMultiplier * 100);
                theGame.AddStringToLog("^5" + attacker.Name + "^7 takes ^1" + iDashitingDamage + " punishment damage!^7", attacker);

                // Heroes get two log lines: the damage line above and this percentage line, which
                // is written at the end.
                logMsg = "^5" + attacker.Name + "^7 is ^1punished by the damage reflecting shield^7 for ^1" + percentVal + "% of maximum health!";
            }
            else
            {
                // Non-heroes take the full incoming total back as typeless damage, capped below
                // for bosses.
                foreach (DamageData dd in AllDamages)
                {
                    iDashitingDamage += dd.iAmountOfDamage;
                }

                if (attacker is dmMonster)
                {
                    dmMonster monster = attacker as dmMonster;
                    if (monster.bIsBossMonster)
                    {
                        int iOrignvalue = iDashitingDamage;
                        // Bosses are capped at 10% of their maximum health. For example, 80
                        // incoming against a 500-health boss is cut to 50, and the capped log
                        // message is used.
                        iDashitingDamage = (int)MathHelper.Min(iDashitingDamage, (monster.maxHealth * 0.1f));

                        if (iOrignvalue > iDashitingDamage)
                        {
                            bIsCapped = true;
                        }
                    }
                }

                attacker.TakeDamage(new DamageData(iDashitingDamage, DamageTypes.DMG_TYPELESS), defender);

                if (bIsCapped)
                {
                    logMsg = "^5" + attacker.Name + "^7 is ^1punished by the damage reflecting shield^7, but powerful bossly resolve caps the damage at ^1" + iDashitingDamage + "^7 health!";
                }
                else
                {
                    logMsg = "^5" + attacker.Name + "^7 is ^1punished by the damage reflecting shield^7 and loses ^1" + iDashitingDamage + "^7 health!";
                }
            }

            if (!string.IsNullOrEmpty(logMsg))
            {
                theGame.AddStringToLog(logMsg, attacker);
            }

            float effectTime = 1.2f;
            Color color = Color.White;

            // The floating number shows the damage actually dealt, after the boss cap or the hero
            // percentage.
            theGame.CreateFloatingText(iDashitingDamage.ToString(), true, color, attacker.Location, effectTime);
            dmAudio.PlayFX("thorns_damage");
            attacker.fActorShake += 0.5f;
            theGame.DelayNextPhaseForSeconds(0.5f);

            // Removing the effect makes the shield a one-shot reflection.
            defender.RemoveStatusEffect(mySelf);

            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_heavy_armor_stamina_restore(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            dmGame theGame = dmUtilities.theGame;
            int iStaminaToRestore = 0;
            int defenderMaxStamina = defender.maxStamina;
            iStaminaToRestore += (int)(defenderMaxStamina * 0.1f); // 10% of their maximum stamina
            // The +1 gives a minimum of 1. For example, 45 max stamina gives (int)4.5 = 4, plus 1
            // = 5. That makes the check below true whenever maxStamina is not negative.
            iStaminaToRestore++;

            if (iStaminaToRestore > 0)
            {
                theGame.AddStringToLog("^3" + defender.Name + "'s^7 recovers " + iStaminaToRestore + " stamina from the thrill of battle!");
                defender.GiveStamina(iStaminaToRestore);
            }

            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_cast_battle_fervor(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Starts as a failure so that the early returns below report that no cast happened.
            bScriptSucceeded = false;
            dmCreature caster = invoker as dmCreature;
            if (caster == null)
            {
                return false;
            }

            // if retired-dungeon-mans-monster-controller and no valid target to use power on, skip cast
            if (caster is dmRetiredDungeonmansMonster)
            {
                dmRetiredDungeonmansMonster dmRetiredDungeonmansMonsterCaster = caster as dmRetiredDungeonmansMonster;
                if (dmRetiredDungeonmansMonsterCaster.mostInterestingNearbyActor == null || !(dmRetiredDungeonmansMonsterCaster.mostInterestingNearbyActor is dmMonster))
                {
                    return null;
                }

                // check to see if they have the stance already before continue
                if (dmRetiredDungeonmansMonsterCaster.HasStatusEffect("heavy_armor_stamina_restore_stance"))
                {
                    // skip if there's already an effect in place
                    return null;
                }
            }

            List<dmStatusEffect> effectsToRemove = new List<dmStatusEffect>();

            // Collects every effect whose recurring damage carries the bleed or poison flag, so
            // that stance entry cleanses those effects.
            foreach (dmStatusEffect effect in caster.statusEffects)
            {
                if (effect.RecurringDamage != null && effect.RecurringDamage.Count > 0)
                {
                    foreach (dmDamageModifier mod in effect.RecurringDamage)
                    {
                        // if archetype is DG_Poison or DG_Bleed remove it.
                        if ((mod.damageTypeFlag & (DamageTypes.DMG_BLEED)) > 0 || ((mod.damageTypeFlag & (DamageTypes.DMG_POISON)) > 0))
                        {
                            //set it to 0 so that it triggers when removed.
                            effectsToRemove.Add(effect);
                        }
                    }
                }
            }

            // cant remove it from within the foreach loop because that would cause it to be modified
            foreach (dmStatusEffect effect in effectsToRemove)
            {
                effect.iDurationRemaining = 0;
                caster.RemoveStatusEffect(effect);
            }


            //apply a buff for 2 turns that procs when attacked.
            caster.AddNewStatusEffect("heavy_armor_stamina_restore_stance", caster);

            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_heavy_armor_build_attack_power(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            dmGame theGame = dmUtilities.theGame;
            bScriptSucceeded = true;
            if (AllDamages == null || AllDamages.Count == 0)
                return true;


            // The bonus is the science effect increase plus 3 plus half the level, truncated. For
            // example, science 2 at level 9 gives 2+3+4 = 9. Because of the +=, every qualifying
            // hit stacks onto the next attack.
            defender.iBonusDamageToNextAttack += (int)defender.GetScienceEffectIncrease() + 3 +
                (defender.iLevel / 2); // from science skill;
            defender.bBonusDamageAddedThisRound = true;
            theGame.AddStringToLog("^3" + defender.Name + "'s^7 weathers the blow and gains a bonus to [his] next attack!", defender);


            return true;
        }

        public object dmscript_enemy_cast_flux_shield(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            if (!(invoker is dmCreature))
            {
                return false;
            }

            dmCreature caster = (dmCreature)invoker;
            bool bCannotCastDueToBlowout = false;
            bool bCannotCastBecauseShieldAlreadyExists = false;
            // The returned effect is ignored; only the two flags decide success. A blocked cast
            // also shows the blowout dialog with this creature as its instigator.
            this.CastShieldPower(caster, "light_armor_flux_shield_enemy_self", ref bCannotCastDueToBlowout, ref bCannotCastBecauseShieldAlreadyExists);

            if (bCannotCastDueToBlowout || bCannotCastBecauseShieldAlreadyExists)
            {
                bScriptSucceeded = false;
                return false;
            }

            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_ready_for_anything_on_forced_move(dmHero hero, dmActor causeOfMovement)
        {
            //ready for anything powers activated, do your job
            dmGame theGame = dmUtilities.theGame;
            StringBuilder names = new StringBuilder();

            int addcounter = 0;
            // Strain is cleared from each listed power the hero owns, and their display names are
            // joined with ", " for the log message.
            for (int i = 0; i < hero.specialPowers.Count; i++)
            {
                dmSpecialPower sp = hero.specialPowers[i];
                if (sp.ArchetypeName == "sp_stick_and_move" || //standing heroics
                    sp.ArchetypeName == "sp_shield_rush" ||//standing heroics
                    sp.ArchetypeName == "sp_thunder_roll" || //standing heroics
                    sp.ArchetypeName == "sp_dashing_charge" || // standing heroics
                    sp.ArchetypeName == "sp_psychomanser_wall_jump" //psychomanser heavy
                    )
                {
                    sp.ClearStrain(hero);
                    if (addcounter == 0)
                    {
                        names.Append(sp.strPowerName);
                    }
                    else
                    {
                        names.Append(", " + sp.strPowerName);
                    }
                    addcounter++;
                }
            }
            // This effect is removed whether or not any power had strain cleared.
            hero.RemoveStatusEffect("bamf_unstable_effect");

            if (addcounter == 0)
            {
                theGame.AddStringToLog("^3" + hero.Name + "^7 is ^3Ready For Anything!^7");
            }
            else
            {
                theGame.AddStringToLog("^3" + hero.Name + "^7 is ^3Ready For Anything^7 and has cleared ^3Strain^7 from the following " + dmUtilities.Pluralize("power", addcounter) + ": ^3" + names.ToString() + "!^7");
            }

            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_summon_banner(dmActor invoker, dmActor target, dmParticleEffect effect)
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.camShakeTime += 250.0f;

            dmEmitter emitter = theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
            Vector2 endLocation = target.Location;
            emitter.SetExactLocation(endLocation);

            // Only a dmBattleBanner target gets an owner and is activated. The invoker is cast to
            // dmCreature without a check.
            if (target is dmBattleBanner)
            {
                dmBattleBanner banner = (dmBattleBanner)target;
                banner.bannerOwner = (dmCreature)invoker;
                banner.ActivateBanner();
            }


            return true;
        }

        //--------------------------------------------------------------------
        public object dmproc_banner_on_hit_restore_small(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            //proc buff is checking the victim has the banner, so just heal attacker for 5%

            dmGame theGame = dmUtilities.theGame;
            float dScienceBonus = .05f;
            // The base is 5% plus 1% per point of science increase. For example, science 3 gives
            // 0.08 of each maximum.
            dScienceBonus += (attacker.GetScienceEffectIncrease() * 0.01f);

            // Stamina, mana and health are each topped up only while they are below half of their
            // maximum, and each is checked on its own.
            if (((float)attacker.stamina / (float)attacker.maxStamina) < 0.5f)
            {
                attacker.GiveStamina((int)(dScienceBonus * attacker.maxStamina));
            }

            if (((float)attacker.mana / (float)attacker.maxMana) < 0.5f)
            {
                attacker.GiveMana((int)(dScienceBonus * attacker.maxMana));
            }

            if (attacker.GetHealthRatio() < 0.5f)
            {
                // For example, 150 max health at 0.08 heals 12. A truncated value of 0 skips both
                // the heal and the emitter.
                int healValue = (int)(dScienceBonus * attacker.maxHealth);
                if (healValue > 0)
                {
                    attacker.GiveHealth(healValue, false);
                    theGame.SpawnEmitterFromArchetype("heal_burst_emitter").Location = attacker.Location;
                }
            }

            return true;
        }

        public object dmscript_southern_cross_burn(dmCreature attacker, dmCreature defender, dmAttackRecord attackRecord)
        {
            defender.AddNewStatusEffect("starburn_banner", attacker);
            return true;
        }

        private dmParticleEffect AI_ThrowBanner(dmCreature attacker, LocValue bannerTargetLoc, string strBannerArch, out dmBattleBanner banner)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData CurrentLevel = theGame.theCurrentLevel;

            // Set up front so the out parameter is null whenever no tile qualifies.
            banner = null;
            List<WorldTile> undersiegetiles = null;
            List<WorldTile> undervictorytiles = null;
            theGame.GetTilesUnderSpecialBannerEffects(ref undersiegetiles, ref undervictorytiles);
            LocValue middle = bannerTargetLoc;
            LocValue possibleTarget = new LocValue();
            // Starts above any distance possible within the 5 by 5 scan, so the first valid tile
            // always becomes the current best.
            int iDistanceFromTarget = 10;
            for (int x = -2; x <= 2; x++)
            {
                for (int y = -2; y <= 2; y++)
                {
                    WorldTile tileCheck = CurrentLevel.GetTile(new LocValue(middle, x, y));
                    // Candidates must exist, be unclipped and not be walls, and cannot be the
                    // target tile itself or the attacker's tile.
                    if (tileCheck != null && !tileCheck.bClipped && !tileCheck.IsWall() && tileCheck.Location != middle && tileCheck.Location != attacker.Location)
                    {
                        // A tile needs line of sight to both the target and the attacker, and must
                        // not be under a siege banner effect.
                        if (CurrentLevel.LineOfSightBetween(tileCheck.Location, middle)
                            && CurrentLevel.LineOfSightBetween(tileCheck.Location, attacker.Location)
                            && //not on any special GUBS tiles
                            !undersiegetiles.Contains(tileCheck))

                        {
                            int iTileDistanceFromTarget = tileCheck.Location.FlatTileDistanceFrom(middle);
                            if (iTileDistanceFromTarget < iDistanceFromTarget)
                            {
                                iDistanceFromTarget = iTileDistanceFromTarget;
                                possibleTarget = tileCheck.Location;
                            }
                            else if (iTileDistanceFromTarget == iDistanceFromTarget && dmUtilities.RandomDouble() < 0.3)
                            {
                                possibleTarget = tileCheck.Location;
                            }

                        }
                    }
                }
            }

            dmParticleEffect pe = null;
            // A banner is spawned only when a location that passes IsValid was found. Otherwise
            // the method returns a null particle and a null banner.
            if (possibleTarget.IsValid())
            {
                pe = dmUtilities.SpawnBannermansBanner(strBannerArch, possibleTarget, CurrentLevel, attacker, out banner);
            }
            return pe;
        }

        public object dmscript_banner_herald_militant(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;

            int bannerupgrades = 0;
            // The last matching mastery wins. Its points spent select the banner tier: 2 gives
            // _02, 3 gives _03, and any other count gives _01.
            for (int i = 0; i < hero.masteries.Count; i++)
            {
                dmMastery m = hero.masteries[i];
                if (m != null)
                {
                    if (m.ArchetypeName == "mastery_herald_militant")
                    {
                        bannerupgrades = m.iPointsSpentByPlayer;
                    }
                }
            }

            string bannerarch = "battlebanner_militant_01";
            if (bannerupgrades == 2)
            {
                bannerarch = "battlebanner_militant_02";
            }
            else if (bannerupgrades == 3)
            {
                bannerarch = "battlebanner_militant_03";
            }

            // The mastery and the ranged-slot item are read from theGame.dungeonMans, not from the
            // invoker.
            dmPolearm polearm = hero.GetItemForSlot(ESlot.ES_Ranged) as dmPolearm;
            if (polearm != null && polearm.ArchetypeName == "weapon_polearm_halloween")
            {
                dmBattleBanner dbb;
                // With the named polearm, the banner is spawned with an extra archetype argument
                // and given a script to run when it engages targets.
                dmUtilities.SpawnBannermansBanner(bannerarch, endLoc, theGame.theCurrentLevel, invoker, out dbb, "banner_enemy_1");
                dbb.strScriptToRunWhenEngagingTargets = "tick_halloween_banner";
            }
            else
            {
                dmBattleBanner dbb;
                dmUtilities.SpawnBannermansBanner(bannerarch, endLoc, theGame.theCurrentLevel, invoker, out dbb);
            }

            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_banner_herald_triumphant(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;

            // This mirrors the militant banner script, but reads the triumphant mastery and uses
            // the triumphant banner archetypes.
            int bannerupgrades = 0;
            for (int i = 0; i < hero.masteries.Count; i++)
            {
                dmMastery m = hero.masteries[i];
                if (m != null)
                {
                    if (m.ArchetypeName == "mastery_herald_triumphant")
                    {
                        bannerupgrades = m.iPointsSpentByPlayer;
                    }
                }
            }

            string bannerarch = "battlebanner_triumphant_01";
            if (bannerupgrades == 2)
            {
                bannerarch = "battlebanner_triumphant_02";
            }
            else if (bannerupgrades == 3)
            {
                bannerarch = "battlebanner_triumphant_03";
            }

            dmPolearm polearm = hero.GetItemForSlot(ESlot.ES_Ranged) as dmPolearm;
            // The same polearm check as the militant banner applies, with its own extra archetype.
            if (polearm != null && polearm.ArchetypeName == "weapon_polearm_halloween")
            {
                dmBattleBanner dbb;
                dmUtilities.SpawnBannermansBanner(bannerarch, endLoc, theGame.theCurrentLevel, invoker, out dbb, "banner_enemy_2");
                dbb.strScriptToRunWhenEngagingTargets = "tick_halloween_banner";
            }
            else
            {
                dmBattleBanner dbb;
                dmUtilities.SpawnBannermansBanner(bannerarch, endLoc, theGame.theCurrentLevel, invoker, out dbb);
            }

            bScriptSucceeded = true;
            return true;
        }

        public bool finish_shieldbro_summon_power(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;

            // do shield-bro summon
            LocValue adjacentLoc = dmUtilities.theGame.theCurrentLevel.FindClearSpaceAdjacentTo(invoker.Location, false, true);
            dmMonster shieldBro = this.summon_shieldbro(invoker, adjacentLoc, adjacentLoc);
            if (shieldBro == null)
            {
                return false;
            }

            // invisible him
            shieldBro.bDontDrawMe = true;

            // throw it like a banner
            dmParticleEffect newParticle = dmUtilities.theGame.SpawnParticleEffectFromArchetype("particle_test_banner");
            // The particle borrows the shield bro's sprite and targets it, so the landing script
            // receives the shield bro as its target actor.
            newParticle.sprite = shieldBro.sprite;
            newParticle.Location = shieldBro.Location;
            newParticle.script_actorInvoker = invoker;
            newParticle.script_actorTarget = shieldBro;
            newParticle.script_bannerDrop = null; // none, don't want to do the normal banner script ... actually makes sense!
            newParticle.script_runOnEnd = "shieldbro_landed";

            // adjust particle speed... default behavior will do some sort of charge or something?
            newParticle.pullSpeed *= 1.5f;
            newParticle.pullAccel *= 1.5f;
            newParticle.speed *= 2.0f;

            // with a sweet trial!
            newParticle.vfxEmitterArch = "vps_dashingtrail";
            newParticle.vfxSprite = shieldBro.sprite;
            newParticle.bAssignSpriteToVertexEmitter = true;

            // and freeze the rest of the game while it happens
            newParticle.bSuspendGameWhileExists = true;

            // and delay 0.5 seconds so the ground smoke effect has elapsed before the particle gets there
            newParticle.SetStartDelay(0.5f); //only want it in a banner case 

            dmAudio.PlayFX("meteor_drop");

            // we handle the effects, so kick out of triggerPowerUse
            return false;
        }

        public object modifypower_banner_herald_militant_shieldbro(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // The herald script sets bScriptSucceeded, and that value decides whether the shield
            // bro is thrown as well.
            this.dmscript_banner_herald_militant(invoker, startLoc, endLoc);
            if (!bScriptSucceeded)
            {
                return false;
            }

            return this.finish_shieldbro_summon_power(invoker, startLoc, endLoc);
        }

        public object modifypower_banner_herald_triumphant_shieldbro(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Same chaining as the militant variant, but with the triumphant banner.
            this.dmscript_banner_herald_triumphant(invoker, startLoc, endLoc);
            if (!bScriptSucceeded)
            {
                return false;
            }

            return this.finish_shieldbro_summon_power(invoker, startLoc, endLoc);
        }

        public object dmscript_shieldbro_landed(dmActor invoker, dmActor targetActor, dmParticleEffect dropparticle)
        {
            dmMonster shieldBro = targetActor as dmMonster;
            if (shieldBro != null)
            {
                // and go
                shieldBro.bActivated = true;
                shieldBro.bDontDrawMe = false;
                dmUtilities.PlayShoutEffect(shieldBro.Location);
                shieldBro.MakeBattleCry();

                // do a little stutter and delay
                dmUtilities.theGame.camShakeTime += 500.0;
                dmUtilities.theGame.DelayNextPhaseForSeconds(0.5f);

                // and mark the invoker as controlling the shiled bro
                dmCreature ownerCreature = invoker as dmCreature;
                if (ownerCreature != null)
                {
                    // The shield bro's id is stored on the owner under "shieldbro_id", so other
                    // code can find the creature this owner controls.
                    ownerCreature.SetScriptVar_Int("shieldbro_id", shieldBro.m_id, dmScriptVar.EVarFlags_Action.action_none);
                }
            }

            return true;
        }

        public object dmscript_tearin_around(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {

            dmGame theGame = dmUtilities.theGame;
            // With no level or no invoker, the script returns null but still reports success.
            if (theGame.theCurrentLevel == null) { bScriptSucceeded = true; return null; }
            if (invoker == null) { bScriptSucceeded = true; return null; }

            List<dmCreature> creaturesnearby = dmUtilities.GetAllCreaturesInLOSAndRange(invoker.Location, 6);
            // Keeps only non-hero creatures within 6 tiles that are enemies of the player hero's
            // allegiance. The check uses the hero's allegiance, not the invoker's.
            creaturesnearby.RemoveAll(d => d is dmHero || !d.IsEnemyOf(theGame.dungeonMans.strMyAllegiance));
            if (creaturesnearby == null || creaturesnearby.Count == 0)
            {
                theGame.AddStringToLog("^3There's no one close enough to suffer your powerful Southerner wrath!^7");
                bScriptSucceeded = false;
                return null;
            }

            endLoc = creaturesnearby[dmUtilities.RandomInt() % creaturesnearby.Count].Location;
            LocValue targetTileLoc;
            // Traces a line from startLoc toward a randomly chosen enemy. The return value is the
            // tile the invoker dashes to, and targetTileLoc is the tile that gets hit.
            LocValue nextTileLoc = theGame.theCurrentLevel.GetLineMovementBetween(startLoc, endLoc, out targetTileLoc, false, true);

            WorldTile wt = dmUtilities.theGame.theCurrentLevel.GetTile(nextTileLoc);
            // The dash is started before the code checks whether anything was hit, so the invoker
            // moves even when the script then returns early.
            dmParticleEffect des = dmUtilities.CreatureSpecialMovement(invoker, wt, 16.0f, dmUtilities.theGame, SpecialMovementType.Dash, true, false, invoker, false);
            dmCreature caster = (invoker is dmCreature) ? (dmCreature)invoker : null;

            if (!targetTileLoc.IsValid())
            {
                theGame.ConsoleWarning("dmscript_shieldrush didn't hit any targets");
                bScriptSucceeded = true;
                return null;
            }

            if (invoker.Location.X < targetTileLoc.X) { invoker.bFacingRight = true; }
            else if (invoker.Location.X > targetTileLoc.X) { invoker.bFacingRight = false; }

            WorldTile targetTile = dmUtilities.theGame.theCurrentLevel.GetTile(targetTileLoc);
            if (!targetTile.IsWall())
            {
                dmActor blockActor = null;
                dmCreature creatureActor = null;
                // The first creature found on the tile is kept. A later creature replaces it only
                // while the held one is an enemy of the caster.
                foreach (dmActor a in targetTile.ContainedObjects())
                {
                    if (blockActor == null && a.bBlockTileEntry) { blockActor = a; }
                    if (a is dmCreature && caster != null)
                    {
                        dmCreature testcreature = (dmCreature)a;
                        if (creatureActor == null) { creatureActor = testcreature; }
                        else if (creatureActor.IsEnemyOf(caster.strMyAllegiance)) { creatureActor = testcreature; }
                    }
                }

                if (caster != null)
                {
                    dmAttackRecord attackRecord = new dmAttackRecord();
                    attackRecord.attackerActor = caster;
                    attackRecord.defenderActor = creatureActor;

                    //its guaranteed to be a weapon for dashing charge
                    dmWeapon weapon = null;
                    // The melee slot item is cast to dmWeapon when present, and is null otherwise.
                    if (caster.equippedItems[(int)ESlot.ES_Melee] != null)
                    {
                        weapon = (dmWeapon)caster.equippedItems[(int)ESlot.ES_Melee];
                    }

                    if (creatureActor != null)
                    {
                        bool haveParticleSystemOnEnd = false;
                        // With a dash particle, the attack record and hit emitter are delivered
                        // when the particle ends, and the attack call is told so. Without one, the
                        // emitter, if any, is spawned at the victim right away.
                        if (des != null)
                        {
                            des.AddPayloadToDeliver(attackRecord);
                            des.AddEmitterOnEnd(strHitTargetEmitter, creatureActor);
                            haveParticleSystemOnEnd = true;
                        }
                        else if (strHitTargetEmitter != null)
                        {
                            dmEmitter hitTargetEmitter = theGame.SpawnEmitterFromArchetype(strHitTargetEmitter);
                            hitTargetEmitter.Location = creatureActor.Location;
                            hitTargetEmitter.endLocation = creatureActor.Location;
                            // The emitter anchors to whatever is consuming the victim, or to the
                            // victim itself, depending on the emitter's flags.
                            if (hitTargetEmitter.bShouldAnchorToConsumedActor)
                            {
                                hitTargetEmitter.SetAnchorActor((dmActor)creatureActor.objectConsumingMe);
                            }
                            else if (hitTargetEmitter.bShouldAnchorEffects)
                            {
                                hitTargetEmitter.SetAnchorActor(creatureActor);
                            }
                        }

                        dmUtilities.CreatureVsCreatureAttack(
                            caster,
                            creatureActor,
                            attackRecord,
                            haveParticleSystemOnEnd,
                            weapon,
                            null,
                            DamageTypes.DMG_MELEE,
                            null);


                        theGame.AddStringToLog("^3" + dmUtilities.RollOnTable("gentlemans_yelling_table") + "^7");
                    }
                }
            }

            bScriptSucceeded = true;
            return null;
        }


        public object dmscript_gentlemans_toss(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {

            dmGame theGame = dmUtilities.theGame;
            wgWorldData wgWorldData = theGame.theCurrentLevel;
            if (wgWorldData == null) { bScriptSucceeded = true; return null; }
            if (invoker == null) { bScriptSucceeded = true; return null; }

            dmCreature caster = (dmCreature)invoker;

            dmCreature removeenemy = null;


            // Range 1 limits the toss to adjacent creatures. The same hero-allegiance enemy filter
            // as the dash script is applied.
            List<dmCreature> creaturesnearby = dmUtilities.GetAllCreaturesInLOSAndRange(invoker.Location, 1);
            creaturesnearby.RemoveAll(d => d is dmHero || !d.IsEnemyOf(theGame.dungeonMans.strMyAllegiance));
            if (creaturesnearby == null || creaturesnearby.Count == 0)
            {
                theGame.AddStringToLog("^3There's no one close enough to toss!^7");
                bScriptSucceeded = false;
                return null;
            }

            removeenemy = creaturesnearby[dmUtilities.RandomInt() % creaturesnearby.Count];


            // The destination is found from the enemy's own tile with a distance argument of 1,
            // and the enemy is moved there as a jump at speed 7.5.
            WorldTile destinationTile = dmUtilities.FindJumpOrTossDestination(wgWorldData, wgWorldData.GetTile(removeenemy.Location), removeenemy.Location,
                1);

            theGame.SpawnEmitterFromArchetype("blunt_impact_emitter").Location = removeenemy.Location;
            dmUtilities.CreatureSpecialMovement(removeenemy, destinationTile, 7.5f,
                theGame, SpecialMovementType.Jump, true, caster, false);

            theGame.AddStringToLog("^3" + dmUtilities.RollOnTable("gentlemans_yelling_table") + "^7");


            bScriptSucceeded = true;

            // Action point loss applies only to non-champion enemies at or below the caster's
            // level, and only when a d100 roll is under 40 plus 8 per science point. For example,
            // science 2 needs a roll under 56.
            if (removeenemy.iLevel <= caster.iLevel && removeenemy.iChampionTier <= 0 &&
                dmUtilities.RollDice("1d100") < (40.0f + caster.GetScienceEffectIncrease() * 8.0f))
            {
                removeenemy.iCurrentAP -= 100;
            }
            return null;
        }

        public object dmscript_rapier_counter_react_bdp(dmCreature attacker, dmCreature defender, dmAttackRecord record)
        {
            // Only the damage list is taken from the attack record and forwarded to
            // dmscript_rapier_counter, whose result is returned unchanged.
            return dmscript_rapier_counter(attacker, defender, record.damageToDefender);
        }
    }
}
