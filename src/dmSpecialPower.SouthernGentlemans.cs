/*
 * Scripted handlers for one mastery's special powers. The handlers cover a counter-attack that
 * uses up charges, a tea-serving heal, firebombs thrown onto enemies, an icy cone that freezes
 * monsters, a ranged shout whose cost grows each time it is used, a cone strike that breaks a line
 * of foes, a mana refund when a thrown spear is picked up, and a summoned companion. Most handlers
 * read the running game through dmUtilities.theGame, record their outcome in the shared
 * bScriptSucceeded field, and pass work on by queuing delayed attacks, delayed powers, emitters or
 * dialogs rather than resolving it at once. The shout keeps its escalation state in script
 * variables on the hero, so each cast picks its branch from what earlier casts stored there, and
 * its warning dialogs pass control along by chaining input callbacks.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DungeonMans
{
    /// <summary>
    /// This class contains all functionality for special powers that the player can use.
    /// </summary>
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        /// <summary>
        /// Runs when the defender is hit. It only acts on melee hits while the defender is not
        /// tired, and then spends charges of the defender's rapier-wit status effect. It returns
        /// true when it did not counter (no melee, tired, or no charges found) and false when a
        /// charge was used; bScriptSucceeded is true on every path.
        /// </summary>
        public object dmscript_rapier_counter(dmCreature attacker, dmCreature defender, List<DamageData> allDamages)
        {
            dmGame game = dmUtilities.theGame;

            // 1) determine valid victim (melee vs non-melee.)
            bool bMelee = false;

            dmStatusEffect statusEffectToUse;
            bool bRemoveAfterThis;


            // A single melee component among all the damages is enough to count the whole hit as
            // melee.
            foreach (DamageData damage in allDamages)
            {
                if ((damage.typeOfDamage & DamageTypes.DMG_MELEE) != 0)
                {
                    bMelee = true;
                }
            }
            if ( bMelee == false)
            {
                game.AddStringToConsole("Rapier Counter only counter attacks melee.");
                bScriptSucceeded = true;
                return true;
            }
            // Being tired stops the counter before any charge is spent, so the charges are kept.
            if (defender.tirednessState == ETirednessState.tired)
            {
                game.AddStringToLog("^1SLEEPY HEAD:^3 " + defender.Name + "^7 is just too ^oTired^7 to pull off a counter attack.");
                bScriptSucceeded = true;
                return true;
            }

            // Locate the status effect - as currently designed, only Master's perk is done this way, and you can only have one such status effect.
            statusEffectToUse = null;
            bRemoveAfterThis = false;
            bool bZeroWit = true;
            // The loop does not break, so every matching effect that still has charges is spent
            // and triggers its own counter on this one hit.
            foreach (dmStatusEffect powerStatus in defender.statusEffects)
            {
                if (powerStatus.ArchetypeName == "gentlemans_rapier_wit" && powerStatus.iSpecialVar1 > 0)
                {
                    // Per use.
                    statusEffectToUse = powerStatus;
                    bZeroWit = false;
                    // iSpecialVar1 is the number of uses left. Worked example: 2 becomes 1 and the
                    // effect stays; 1 becomes 0, which marks it for removal after the loop.
                    statusEffectToUse.iSpecialVar1--;
                    if (statusEffectToUse.iSpecialVar1 <= 0)
                    {
                        bRemoveAfterThis = true;
                    }
                    game.AddStringToLog("^3" + defender.Name + "^7 counters with razor-sharp insight and pointed conversation!");

                    DisplayCounterAttackFluff(defender, attacker);
                    // If the bleed archetype fails to spawn, the delayed attack and the bleed
                    // damage are skipped, but the charge is still spent and the log line is still
                    // written.
                    dmStatusEffect bleedStatusEffect = game.SpawnStatusEffectFromArchetype("rapier_wit_bleed");

                    
                    if (bleedStatusEffect != null)
                    {
                        game.PrepareDelayedAttack(defender, attacker, false, false, null,
                                    "trap_blood_emitter", bleedStatusEffect, 1.0f);
                        // Worked example: a glory bonus of 10 and a science increase of 0.4 give
                        // 10 + (int)(10 * 0.4 * 0.5) = 12 bleed per tick.
                        int iBaseDamage = defender.GetGloryDamageBonus();
                        iBaseDamage += (int)(iBaseDamage * defender.GetScienceEffectIncrease() * 0.5f);
                        string strDestructiveClubBonus = defender.ApplyCharacterModifiersToThisDamage(new DamageData(iBaseDamage, DamageTypes.DMG_BLEED)).ToString();
                        dmDamageModifier dmgMod = new dmDamageModifier(DamageTypes.DMG_BLEED);
                        dmgMod.strAddedDamage = iBaseDamage.ToString();
                        // The recurring damage is emptied first, so the bleed deals exactly this
                        // one modifier and none of the archetype's own entries.
                        bleedStatusEffect.RecurringDamage.Clear();
                        bleedStatusEffect.RecurringDamage.Add(dmgMod);
                    }


                // This test on the defender's class-feature flags sits inside the charge branch,
                // so despair is applied only when a counter actually happened.
                if ((defender.enabledClassFeatures & 4294967296ul) > 0)
                {
                        PutDespairOnTarget(defender, attacker, 3);
                }
                }
                
            }
            // Removal happens by zeroing the remaining duration after the loop rather than by
            // deleting from statusEffects while the loop walks it. Only the last effect that ran
            // out is handled here.
            if (bRemoveAfterThis == true)
            {
                statusEffectToUse.iDurationRemaining = 0;
            }        
            bScriptSucceeded = true;


            return ( bZeroWit == true );
        }

        /// <summary>
        /// Puts the disarming-smile debuff on the attacker, credits the defender as its source,
        /// logs it, and always returns true.
        /// </summary>
        public object dmscript_disarming_smile(dmCreature attacker, dmCreature defender, List<DamageData> allDamages)
        {
            dmGame game = dmUtilities.theGame;
            attacker.AddNewStatusEffect("disarming_smile_debuff", defender);

            game.AddStringToLog("^3" + attacker.Name + "^7 has made serious breach of etiquette!");

            bScriptSucceeded = true;
            return true;
        }


        /// <summary>
        /// Plays the refreshments song-and-dance and two heal-burst emitters. The second emitter is
        /// placed on the defender, or on the attacker when the defender is null, and it holds the
        /// game while it exists.
        /// </summary>
        public void DisplayRefreshmentsFluff(dmCreature attacker, dmCreature defender)
        {
            dmGame game = dmUtilities.theGame;

            // The two participants are stored on the game before StartSongAndDance is called.
            game.sad_counter_Attacker = attacker;
            game.sad_counter_Defender = defender;

            game.StartSongAndDance(SongAndDanceType.refreshments_counter);

            game.SpawnEmitterFromArchetype("refreshments_heal_burst_emitter").Location = attacker.Location;
            dmEmitter refreshmentCelebration = game.SpawnEmitterFromArchetype("refreshments_heal_burst_emitter");
            refreshmentCelebration.Location = (defender != null) ? defender.Location : attacker.Location;
            refreshmentCelebration.bSuspendGameWhileExists = true;
        }



        /// <summary>
        /// Heals after a hit while refreshments are being served. The other creature receives a
        /// flat 20% of its max health. The defender's health, mana and stamina are scaled by its
        /// ire. Worked example: with ire 50 and max health 200, the defender regains (int)(200 *
        /// 0.2 * 0.5) = 20. Returns false.
        /// </summary>
        public object dmscript_refreshments_are_served(dmCreature attacker, dmCreature defender, List<DamageData> allDamages)
        {
            dmGame game = dmUtilities.theGame;

            // The arguments are swapped here, so inside the fluff method the defender is the first
            // creature and the one who attacked is the second.
            DisplayRefreshmentsFluff(defender, attacker);

            // When there is no attacker, only the defender's own sip is logged and only the
            // defender is healed.
            if (attacker != null)
            {
                attacker.GiveHealth((int)(attacker.maxHealth * 0.2f), false);
                game.AddStringToLog("^3" + defender.Name + "^7 and ^3" + attacker.Name + "^7 enjoy some ice cold sweet tea!");
            }
            else
            {
                game.AddStringToLog("^3" + defender.Name + "^7 sips some of [his] ice cold sweet tea!", defender);
            }
            // With ire at 0 all three of these gains are 0.
            defender.GiveHealth ((int)(defender.maxHealth * 0.2f * (defender.ireValue/100.0f)), false);
            defender.GiveMana ((int)(defender.maxMana * 0.2f * (defender.ireValue / 100.0f)));
            defender.GiveStamina ((int)(defender.maxStamina * 0.2f * (defender.ireValue / 100.0f)));
            bScriptSucceeded = true;
            return false;
        }


        /// <summary>
        /// Throws several firebombs. Each one is a delayed sp_blazing_vituperation_toss from
        /// startLoc to a tile next to a random enemy, or to a random nearby tile once no enemies
        /// are left. The method itself deals no damage and returns null.
        /// </summary>
        public dmObject dmscript_blazing_vituperation(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature attacker = (dmCreature)invoker;
            wgWorldData theLevel = game.theCurrentLevel;
             
            int iRank;
            attacker.GetBattleData();
            // When the mastery has no entry, TryGetValue leaves iRank at 0, which gives 2 bombs
            // and a range of 4. Worked example: rank 7 gives 2 + 7/3 = 4 bombs and 4 + 2 = 6 tiles
            // of range.
            attacker.ranksPerMastery.TryGetValue("southern_gentlemans", out iRank);
            int iNumFBombs = 2 + (iRank / 3);
            int iDistance = 4 + (iRank / 3);


            List<dmCreature> potentialTargets =  dmUtilities.GetAllCreaturesInLOSAndRange(attacker.Location, iDistance);
            if (potentialTargets != null)
            {
                // Only enemies that are not inanimate objects stay in the list as possible
                // targets.
                potentialTargets.RemoveAll(delegate(dmCreature tar) { return (tar.IsEnemyOf(attacker.strMyAllegiance) == false); });
                potentialTargets.RemoveAll(delegate(dmCreature tar) { return (tar.bInanimateObject); });
            }
            dmUtilities.PlayShoutEffect(startLoc);
            attacker.MakeBattleCry();
            attacker.JuggleMe(4.0f, true);

            float fDelayStart = 0;
            for (int I = 0; I < iNumFBombs; ++I)
            {
                WorldTile landingTile = null;

                if (potentialTargets != null && potentialTargets.Count > 0)
                {
                    dmCreature target = potentialTargets[dmUtilities.RandomInt() % potentialTargets.Count];
                    // Each chosen target is taken out of the list, so no two bombs aim at the same
                    // enemy. Once the list is empty, the remaining bombs scatter.
                    potentialTargets.Remove(target);
                    landingTile = theLevel.GetTile(theLevel.FindClearSpaceAdjacentTo(target.Location, false, true));
                }
                if (landingTile == null ) 
                {
                    // The dice string is "1d(2d)-d" for range d. Worked example: with d = 6 it is
                    // "1d12-6", which rolls from -5 to 6.
                    landingTile = dmUtilities.FindJumpOrTossDestination(theLevel, theLevel.GetTile(startLoc), startLoc, 0, "1d" + (iDistance * 2) + "-" + iDistance);
                }
                
                dmSpecialPower toss = (dmSpecialPower)game.GetNewGenerationDataArchetype("sp_blazing_vituperation_toss");
                game.PrepareDelayedSpecialPower(toss, attacker, startLoc, landingTile.Location, fDelayStart);

                // Each later toss starts another 0.1 to 0.2 seconds after the one before, so the
                // bombs land staggered.
                fDelayStart += (float)dmUtilities.RandomDouble() * 0.1f + 0.1f;
            }
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Builds the firebomb damage modifier from 20% of the caster's magic score. The character
        /// modifiers are applied as if it were bleed damage, and the result becomes a fixed
        /// fire-damage amount. Worked example: a magic score of 50 gives a base of 10 before
        /// modifiers.
        /// </summary>
        private dmDamageModifier CreateFBombDamageMod(dmCreature attacker)
        {
            attacker.GetBattleData();
            int iBaseDamageModifier = (int)(attacker.DetermineMagicScore() * 0.20f);
            DamageData damage = attacker.ApplyCharacterModifiersToThisDamage(new DamageData(iBaseDamageModifier, DamageTypes.DMG_BLEED));
            return (new dmDamageModifier(DamageTypes.DMG_FIRE) { strAddedDamage = damage.iAmountOfDamage.ToString() });

        }

        /// <summary>
        /// Resolves one landed firebomb at endLoc. It damages everything in a radius-1 burst, shows
        /// an explosion, and leaves a burning_f_bomb creature there carrying the
        /// blazing-vituperation status effect from the caster.
        /// </summary>
        public dmObject dmscript_blazing_vituperation_plant(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature attacker = (dmCreature)invoker;

            // Outside a dmDungeonLevel the power fails with bScriptSucceeded false, and nothing is
            // damaged or spawned.
            if ((game.theCurrentLevel is dmDungeonLevel) == false)
            {
                game.AddStringToLog("This power can't be used in the overworld.");
                bScriptSucceeded = false;
                return null;
            }
            dmDungeonLevel theLevel = (dmDungeonLevel)game.theCurrentLevel;
            List<dmActor> objectsInBlast = GatherTargetListInBurst(attacker, endLoc, 1, false, false);
            dmDamageModifier dmgMod = CreateFBombDamageMod(attacker);

            for (int I = 0; I < objectsInBlast.Count; ++I)
            {
                if (objectsInBlast[I] is dmCreature)
                {
                    dmCreature blastee = (dmCreature)objectsInBlast[I];
                    // Creatures that are already removed or dead are skipped. Live ones get a full
                    // spell-type attack with the fire modifier.
                    if (blastee.bRemove == false && blastee.bDead == false)
                    {
                        dmAttackRecord attackAgainstCreature = new dmAttackRecord();
                        attackAgainstCreature.attackerActor = attacker;
                        attackAgainstCreature.defenderActor = blastee;
                        dmUtilities.CreatureVsCreatureAttack(attacker, blastee, attackAgainstCreature, false, null, null, DamageTypes.DMG_SPELL, dmgMod);
                    }
                }
                else
                {
                    // Actors that are not creatures skip the attack roll and take the modifier's
                    // amount directly as fire damage.
                    int iDamage = dmUtilities.RollDice(dmgMod.strAddedDamage);
                    objectsInBlast[I].TakeDamage(new DamageData(iDamage, DamageTypes.DMG_FIRE), (dmActor)attacker);
                }
            }
            dmEmitter boomEmitter = game.SpawnEmitterFromArchetype("explosion_emitter");
            boomEmitter.Location = endLoc;
            boomEmitter.endLocation = endLoc;
            // The random start delay of up to 0.1 seconds keeps explosions from simultaneous
            // landings from lining up exactly.
            boomEmitter.SetStartDelay((float)dmUtilities.RandomDouble() * 0.1f);

            dmCreature newBomb = theLevel.SpawnCreature(endLoc, "burning_f_bomb", 0);
            newBomb.AddNewStatusEffect("status_effect_blazing_vituperation", attacker);
            bScriptSucceeded = true;
            return null;
        }


        /// <summary>
        /// Burns every non-friendly creature within range 1 of startLoc except the invoker. The
        /// attack is credited to the invoker, but the damage amount and the friend test both come
        /// from the hero (game.dungeonMans) and not from the invoker.
        /// </summary>
        public dmObject dmscript_blazing_vituperation_dot(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature attacker = (dmCreature)invoker;

            List<dmCreature> targets = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 1);

            foreach (dmCreature victim in targets)
            {
                if (victim != invoker) {
                     if ( victim.IsFriendOf( game.dungeonMans.strMyAllegiance ) == false) {
                    dmDamageModifier dmgMod = CreateFBombDamageMod(game.dungeonMans);
                    dmAttackRecord attackRecord = new dmAttackRecord();
                    attackRecord.attackerActor = attacker;
                    attackRecord.defenderActor = victim;
                    dmEmitter injury = game.SpawnEmitterFromArchetype("tiny_burn_emitter");
                    injury.Location = victim.Location;
                    injury.endLocation = attacker.Location;

                    // The payload is delivered right after the attack is built, so each victim is
                    // hit before the next one is processed.
                    dmUtilities.CreatureVsCreatureAttack(attacker, victim, attackRecord, true, null, this, DamageTypes.DMG_SPELL, dmgMod);
                    attackRecord.DeliverPayload(game);
                    }
                }
            }

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Casts a five-tile cone of cold aimed roughly at a random enemy within 4 tiles. Every
        /// dmMonster in the cone's unclipped tiles gets combat-down and frozen. Other creature
        /// types in the cone are left alone.
        /// </summary>
        public dmObject dmscript_icy_vitriol(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature attacker = (dmCreature)invoker;
            wgWorldData theLevel = game.theCurrentLevel;
            WorldTile startTile = theLevel.GetTile(startLoc);

            List<dmCreature> potentialTargets = dmUtilities.GetAllCreaturesInLOSAndRange(attacker.Location, 4);
            if (potentialTargets != null)
            {
                potentialTargets.RemoveAll(delegate(dmCreature tar) { return (tar.IsEnemyOf(attacker.strMyAllegiance) == false); });
                potentialTargets.RemoveAll(delegate(dmCreature tar) { return (tar.bInanimateObject); });
            }

            // With no valid enemy in range, the power plays a failure sound, logs it, sets
            // bScriptSucceeded false and does nothing else.
            if (potentialTargets == null || potentialTargets.Count < 1)
            {
                dmAudio.PlayUIFX("ui_failure");
                game.AddStringToLog("^3" + attacker.Name + "^7 shouts icily vitriolic curses but there are no targets in range.");
                bScriptSucceeded = false;
                return null;
            }

            // iStartDir is a random index from 0 to 7. The first direction tried is the one toward
            // the chosen target, and each later try steps through the compass from this random
            // index.
            int iStartDir = dmUtilities.RollDice("1d8-1");
            CompassDirection dir = dmUtilities.GetDirectionFrom(startLoc, potentialTargets[dmUtilities.RandomInt() % potentialTargets.Count].Location);
            LocValue endLocButSubconsciously = startLoc;
            // Tries at most 8 directions and stops at the first neighbour tile that exists and is
            // not a wall. If none qualifies, dir stays on the last direction tried and the cone is
            // cast that way anyway.
            for (int I = 0; I < 8; ++I)
            {
                WorldTile nextTile = theLevel.GetTileNeighbor(startTile, dir);
                if (nextTile != null)
                {
                    // The emitter's end point follows the last neighbour tile that existed, even
                    // if it was a wall.
                    endLocButSubconsciously = nextTile.Location;
                }
                if (nextTile != null && !nextTile.IsWall())
                {
                    break;
                }
                ++iStartDir;
                iStartDir %= 8;
                dir = (CompassDirection)iStartDir;
            }

            dmAudio.PlayFX("icy_vitriol");
            dmEmitter icyVitriolEmitter = game.SpawnEmitterFromArchetype("icy_vitriol_emitter");
            icyVitriolEmitter.Location = startLoc;
            icyVitriolEmitter.endLocation = endLocButSubconsciously;
            List<WorldTile> targetsInCone = GetTargetsInCone(startTile, dir, 5, false);
            for (int I = 0; I < targetsInCone.Count; ++I)
            {
                WorldTile tile = targetsInCone[I];
                if (tile != null && !tile.bClipped)
                {
                    for (int J = 0; J < tile.ContainedObjects().Count; ++J)
                    {
                        if (tile.ContainedObjects()[J] is dmMonster)
                        {
                            dmMonster monster = (dmMonster)tile.ContainedObjects()[J];
                            monster.AddNewStatusEffect("icy_vitriol_combat_down", attacker);
                            monster.AddNewStatusEffect("frozen", attacker);
                            game.SpawnEmitterFromArchetype("emitter_snowflake").Location = monster.Location;
                        }
                    }
                }
            }
            
            bScriptSucceeded = true;
            return null;
        }


        /// <summary>
        /// Impact step of icy vitriol: it juggles the struck defender with a force of 20. When the
        /// lookup helper fails, the method returns with bScriptSucceeded still false from its first
        /// line.
        /// </summary>
        public dmObject dmscript_icy_vitriol_impact(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;

            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            dmCreature theAttacker = null;
            dmCreature theDefender = null;
            WorldTile defenderTile = null;
            if (GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref defenderTile, ref theAttacker, ref theDefender, invoker, endLoc) == false)
            {
                return null;
            }

            theDefender.JuggleMe(20.0f);

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Turns on refreshment serving for the caster by adding the status effect and setting
        /// bServingRefreshments. A null or non-creature invoker fails with bScriptSucceeded false.
        /// </summary>
        public dmObject dmscript_apply_refreshments_are_served(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature attacker = (dmCreature)invoker;
            if (attacker == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            attacker.AddNewStatusEffect("gentlemans_refreshments_are_served", attacker);
            attacker.bServingRefreshments = true;
            game.AddStringToLog("^3" + attacker.Name + "^7 is serving up delicious sweet tea!");
            bScriptSucceeded = true;
            return null;
            
        }

        /// <summary>
        /// Shout that damages every non-friendly creature within 7 tiles in line of sight, then
        /// resets the caster's ire to 0. After the damage, each cast moves the caster one step
        /// along a chain of consequences stored in script variables: crystals the first time, a
        /// summoned invasion of powerful enemies later, then a final warning, then a final
        /// punishment.
        /// </summary>
        public dmObject dmscript_blasphemous_tirade(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame game = null;
            dmDungeonLevel theLevel = null;
            dmCreature attacker = null;
            

            bool bGotGameLevelAndCaster = GetGameLevelAndCaster(out game, out theLevel, out attacker, invoker);

            // The overworld check comes before the helper's result is used, so outside a dungeon
            // the power fails with bScriptSucceeded false.
            if (!(game.theCurrentLevel is dmDungeonLevel))
            {
                game.AddStringToLog("This power can't be used in the overworld.");
                bScriptSucceeded = false;
                return null;
            }
            if (bGotGameLevelAndCaster == false)
            {
                return null;
            }

            attacker.GetBattleData();
            // The ire term runs linearly from 0.0 at ire 0, through 0.1 at ire 50, to 0.2 at ire
            // 100. Worked example: ire 100, science increase 1.5, magic score 40 and glory bonus 5
            // give (int)(40 * 0.3) + 5 = 17 before modifiers.
            float fExtraDamage = 0.1f + (((attacker.ireValue - 50.0f) / 50.0f) * 0.1f );
            float fDamageMult = attacker.GetScienceEffectIncrease () * fExtraDamage;
            int iBaseDamage = (int)(attacker.DetermineMagicScore() * fDamageMult) + attacker.GetGloryDamageBonus();
            iBaseDamage = attacker.ApplyCharacterModifiersToThisDamage(new DamageData(iBaseDamage, DamageTypes.DMG_PURPLE)).iAmountOfDamage;
            dmEmitter blaspheme = game.SpawnEmitterFromArchetype("emitter_blaspheme");
            blaspheme.SetExactLocation(new Vector2(attacker.Location.X, attacker.Location.Y - 1));
            // The emitter scales with the same term, from 0.5 at ire 0 to 1.5 at ire 100.
            blaspheme.fActorDrawScale = 0.5f + 5 * fExtraDamage;
            if (attacker.gender == CreatureGender.female)
            {
                dmAudio.PlayFX("blasphemy_female");
            }
            else
            {
                dmAudio.PlayFX("blasphemy_male");
                
            }
            game.camShakeTime += 1000;
            ++attacker.fActorShake;
           
            List<dmCreature> targets = dmUtilities.GetAllCreaturesInLOSAndRange(attacker.Location, 7);
            targets.RemoveAll(delegate(dmCreature p) { return (p.IsFriendOf(attacker.strMyAllegiance)); });
            for (int I = 0; I < targets.Count; ++I)
            {
                dmCreature target = targets[I];
                if (target != null)
                {
                    dmEmitter victimBlaspheme = game.SpawnEmitterFromArchetype("emitter_blaspheme");
                    victimBlaspheme.Location = target.Location;
                    victimBlaspheme.SetEmitterRotation(-1.57f + 3.14f * (float)dmUtilities.RandomDouble(), true, true);

                    dmDamageModifier dmgMod = new dmDamageModifier(DamageTypes.DMG_PURPLE);
                    // Worked example: at caster level 8 with a base of 17, each target takes
                    // "8d4+17" purple damage.
                    dmgMod.strAddedDamage = (attacker.iLevel.ToString()) + "d4" + "+" + iBaseDamage;
                    dmAttackRecord attackRecord = new dmAttackRecord();
                    attackRecord.attackerActor = attacker;
                    attackRecord.defenderActor = target;

                    dmUtilities.CreatureVsCreatureAttack(attacker, target, attackRecord, false, null, this, DamageTypes.DMG_SPELL, dmgMod);
                    // Knockback is rolled only for targets whose health ratio is still above 0
                    // after the hit.
                    if (target.GetHealthRatio() > 0)
                    {
                        dmUtilities.RandomCreatureKnockback(target, ref target, 5, 5);
                    }
                }
            }
            // Ire is cleared only after the damage, which was computed from it.
            attacker.ireValue = 0;

            // The branches are checked from the latest stage to the earliest. After the final
            // punishment, later casts only deal damage. After the final warning, the next cast
            // triggers the punishment.
            if ( dmUtilities.theGame.dungeonMans.GetScriptVar_String( "punished_for_swearing" ) == "true")
            {
                bScriptSucceeded = true;
                return null;
            }
            else if (dmUtilities.theGame.dungeonMans.GetScriptVar_String("received_final_curse_warning") == "true")
            {
                OnFinalPunishmentForCursing();
                bScriptSucceeded = true;
                return null;
            }

            int aksNoticed = dmUtilities.theGame.dungeonMans.GetScriptVar_Int("curse_called_down_aks");
            // The counter goes up only when an invasion is actually summoned. Once it reaches 6,
            // the next cast gives the final warning instead of another roll.
            if (aksNoticed > 5)
            {
                PurpleCursesFinalWarning();
                bScriptSucceeded = true;
                return null;
            }

            if (attacker.HasStatusEffect("purple_on_notice"))
            {
                // A 1d10 roll of 1 to 7, a 70% chance, summons two foes next to the caster, scaled
                // and promoted to ultra champion at the stored level.
                if (dmUtilities.RollDice("1d10") < 8)
                {
                    dmAudio.PlayFX("necro_bell");
                    dmUtilities.theGame.dungeonMans.SetScriptVar_Int( "curse_called_down_aks", aksNoticed + 1);
                    int iLevel = dmUtilities.GetIntValue(attacker.GetScriptVar("on_notice_monster_level"));
                    // A missing or zero stored level means the first invasion uses level 20.
                    if (iLevel == 0)
                    {
                        iLevel = 20;
                    }

                    bool bDungeonIsAdventureMapped = ((theLevel.myGDE != null && theLevel.myGDE.bDungeonHasBeenModdedByAdventureMap == true));

                    // We don't have the climactic effect of spawning in a boss here, so short circuit the creature script handler.
                    dmMonster centaur = game.SpawnActorFromArchetype("purpleonian_centaur") as dmMonster;
                    centaur.ScaleMonsterToThreatLevel( iLevel, true );
                    centaur.PromoteToUltraChampion(game, true, iLevel, game.theCurrentLevel as dmDungeonLevel);
                    if (bDungeonIsAdventureMapped)
                    {
                        theLevel.myGDE.AddPerksToSpawnedCreature(centaur);
                    }
                    WorldTile spotForCentaur = theLevel.GetEmptyTileSortOfNearHere(attacker.Location, 2);
                    theLevel.AddObjectToTile(centaur, spotForCentaur);
                    // The same variable is reused for the second foe, so the dialog's name and
                    // speaker are the second foe's.
                    centaur = game.SpawnActorFromArchetype("purpleonian_starcaller") as dmMonster;
                    centaur.ScaleMonsterToThreatLevel( iLevel, true );
                        centaur.PromoteToUltraChampion(game, true, iLevel, game.theCurrentLevel as dmDungeonLevel);
                        if (bDungeonIsAdventureMapped)
                        {
                            theLevel.myGDE.AddPerksToSpawnedCreature(centaur);
                        }
                    spotForCentaur = theLevel.GetEmptyTileSortOfNearHere(attacker.Location, 2);
                    theLevel.AddObjectToTile(centaur, spotForCentaur);
                    string strMore = "Your flagrant disregard for the danger of shouting out ^9Dread Purple curses^7 has caught the attention of some terrifyingly out-of-depth foes!!";
                    strMore += "\n \n In a flash, torn through space and time, two obscenely powerful ^lAncient Kings^7 confront you, clearly displeased ";
                    strMore += "(and a touch confused) by your poor grasp of their unknowable, twisted language.";
                    string strSnark = dmUtilities.RollOnTable("purple_blasphemy_invasion_table");
                    strMore += "\n \n " + centaur.Name + " says ^9'" + strSnark + "'^7";
                    dmDialogBox dbox = new dmDialogBox((dmActor)centaur, strMore, new string[] { "Kinda hard to hit the un-vowels without a seventh uvula, right?", "I guess I'm more of a written word Mans myself.", "'mmph mmm mmph mmmph mmmmphmmph' -- why don't you take off that stupid Pyramid Head mask, you unoriginal jerk!" });
                    game.SpawnDialog(dbox, 0.0f);
                    // Each invasion raises the stored level by 5 for the next one. Worked example:
                    // 20, then 25, then 30.
                    iLevel += 5;
                    attacker.SetScriptVar_Old("on_notice_monster_level", iLevel.ToString());
                }
            }
            else
            {
                // The first cast with no on-notice effect only marks the caster and scatters 1d4+3
                // (4 to 7) temporary crystals. Each crystal decays after 1d10+5 (6 to 15).
                attacker.AddNewStatusEffect("purple_on_notice", attacker);
                dmEmitter hitMeHard = game.SpawnEmitterFromArchetype("power_down_emitter");
                hitMeHard.Location = attacker.Location;
                hitMeHard.ModifyVFXColors(Color.Purple, Color.MediumPurple);
                dmAudio.PlayFX("necro_bell");

                int nCrystals = dmUtilities.RollDice("1d4+3");
                for (int I = 0; I < nCrystals; ++I)
                {
                    WorldTile pickAndRoll = theLevel.GetEmptyTileSortOfNearHere(attacker.Location, 2);
                    dmActor crystal = theLevel.SpawnActorProp(pickAndRoll, "dungeon_crystal_small_temporary");
                    int randomDecayTime = dmUtilities.RollDice("1d10+5");
                    crystal.iSelfDecayTimer = randomDecayTime;
                    crystal.strSelfDecay = randomDecayTime.ToString();
                    game.SpawnEmitterFromArchetype("necro_poof_emitter").Location = crystal.Location;
                }
            }
            
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Starts the final-warning sequence. The flag is stored first, so the next cast goes to
        /// the punishment branch even if the dialogs are skipped. The screen fades to black over 5
        /// seconds, and the dialog is queued at 6 seconds so it opens after the fade ends.
        /// </summary>
        void PurpleCursesFinalWarning()
        {
            dmUtilities.theGame.dungeonMans.SetScriptVar_String("received_final_curse_warning", "true");


            string strMore = "You roar a familiar, well-practiced blasphemy, smug in the knowledge that monsters from bizzare other realities will come slithering forth, ready to be harvested.";
            strMore += "\n \n But there is only silence. \n \n Silence, followed by darkness. The air around you grows cold, and you're not entirely sure that you are standing on solid ground. ";
            strMore += "\n \n After a moment that feels like a lifetime, a calm, plainspoken voice reaches out to you.";
            strMore += "\n \n ^S'P^+l^+e^+a^+s^+e ^-s^-t^+o^+p ^+d^+o^+i^-n^-g ^-t^+h^+a^+t.'^7";
            dmDialogBox dbox = new dmDialogBox((dmActor)dmUtilities.theGame.dungeonMans, strMore, new string[] { "Why should I?", "Who are you?", "Ok.", "No!" });
            dbox.onReceiveInput = OnReceiveAnswerPleaseStopCursing;
            dmUtilities.theGame.StartFadeToBlack(5.0f);
            dmUtilities.theGame.eventOnFade = FadeEvents.do_nothing;
            dmUtilities.theGame.PrepareDelayedDialogBox(dbox, 6.0f);
        }

        /// <summary>
        /// First reply in the warning chain. The choice index matches the four answers offered in
        /// order, and any index outside them shares the text for the first answer. It then chains
        /// to the question about the power being sealed.
        /// </summary>
        public static void OnReceiveAnswerPleaseStopCursing(int choice, dmDialogBox dbox)
        {
            StringBuilder sbMore = new StringBuilder();
            switch (choice)
            {
                case 0:
                default:
                    sbMore.Append("Each vile shout you utter removes threads from the thin veil between ^So^+u^+r ^+r^+e^-a^-l^-i^-t^-y^7 and ^9theirs^7.");
                    break;
                case 1:
                    sbMore.Append("^SW^-e^7 are guardians of ^So^+u^+r ^+r^+e^-a^-l^-i^-t^-y^7, and your words help usher in ^9theirs^7.");
                    break;
                case 2:
                    sbMore.Append("^SW^-e^7 thank you for being so agreeable. ^SW^-e^7 appreciate your desire to end ^9dark foes^7, but your method threatens ^So^+u^+r ^+r^+e^-a^-l^-i^-t^-y^7, and your words help usher in ^9theirs^7.");
                    break;
                case 3:
                    sbMore.Append("It will be noted that ^SW^-e^7 tried asking. You do not need to agree, only comprehend: Your shouts threaten ^So^+u^+r ^+r^+e^-a^-l^-i^-t^-y^7, and work to help usher in ^9theirs^7.");
                    break;
            }

            sbMore.Append(" \n \n ^SW^-e^7 cannot allow this to continue. Please understand, ^1this is your last warning.^7 Should you persist, ^SW^-e^7 will be forced to take the most ^1drastic, permanent, unrecoverable, catastrophic measures^7 to stop you, and there will be ^1no reward.^7");

            dmDialogBox dMore = new dmDialogBox((dmActor)dmUtilities.theGame.dungeonMans, sbMore.ToString(), new string[] { "Wait, so I can't use this power again, ever, without being punished?" });
            dMore.onReceiveInput = OnAskAboutShoutBeingSealed;
            dmUtilities.theGame.SpawnDialog(dMore, 0.0f);

        }

        /// <summary>
        /// Second step of the chain. It ignores the choice and shows one final confirmation that
        /// leads to the chain's end.
        /// </summary>
        public static void OnAskAboutShoutBeingSealed(int choice, dmDialogBox dbox)
        {
            StringBuilder sbMore = new StringBuilder();
            
            sbMore.Append("Correct. And don't act like you don't know that you've drained this well bone-dry. ");
            sbMore.Append (" \n \n Please honor ^SO^+u^-r^7 request. Please, please, please do not make ^SU^+s^7 do the unthinkable. ");
            dmDialogBox dMore = new dmDialogBox((dmActor)dmUtilities.theGame.dungeonMans, sbMore.ToString(), new string[] { "I understand. If I shout purple curses even one more time, you will take the most drastic measures to stop me, and there will be no reward." });
            dMore.onReceiveInput = OnEndWarningAboutCursing;
            dmUtilities.theGame.SpawnDialog(dMore, 0.0f);
        
        }
        /// <summary>
        /// Ends the warning chain. It ends all creatures' current turns, fades back up over 3
        /// seconds, and holds the next phase for 5 seconds.
        /// </summary>
        public static void OnEndWarningAboutCursing(int choice, dmDialogBox dbox)
        {
            dmUtilities.theGame.InterruptAndEndAllCreaturesTurn();
            dmUtilities.theGame.StartFadeUpFromBlack(3.0f, true);
            dmUtilities.theGame.DelayNextPhaseForSeconds(5.0f);
        }

        /// <summary>
        /// Final punishment. It sets the genocide string to "npc_", removes every overworld_academy
        /// entry from the gazetteer history, and turns on ironmans mode. It then shows a delayed
        /// dialog and a confused emitter. The punished flag is stored last, which ends the
        /// escalation for all later casts.
        /// </summary>
        public static void OnFinalPunishmentForCursing()
        {
            dmUtilities.SetGenocideString("npc_");
            dmGazetteer.RemoveAllInstancesOfThisArchetypeFromHistory("", "overworld_academy");
            dmGazetteer.bIronmansMode = true;
            string strMore = "Your body tenses, ready to face down whatever punishment the mysterious voice chooses to send your way. \n \n ";
            strMore += "But nothing happens.";
            dmDialogBox dbox = new dmDialogBox((dmActor)dmUtilities.theGame.dungeonMans, strMore, new string[] { "Guess that fancy voice was all talk!", "Oh no."});
            dmEmitter bewilderedForYou = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_confused_one_shot");
            bewilderedForYou.Location = dmUtilities.theGame.dungeonMans.Location;
            bewilderedForYou.SetStartDelay(3.5f);
            dmUtilities.theGame.PrepareDelayedDialogBox(dbox, 5.0f);
            dmUtilities.theGame.dungeonMans.SetScriptVar_String("punished_for_swearing", "true");
        }




        // Rapiers and Swords
        public object dmscript_break_the_line(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {

            // A missing level or invoker ends the power early, still counting as a success and
            // returning true.
            wgWorldData theLevel = dmUtilities.theGame.theCurrentLevel;
            if (theLevel == null)
            {
                bScriptSucceeded = true;
                return null;
            }
            if (invoker == null)
            {
                bScriptSucceeded = true;
                return null;
            }
            // get the direction from start to end
            CompassDirection thisDirection = dmUtilities.GetDirectionFrom(startLoc, endLoc);

            // The cone starts at startLoc, points toward endLoc, and takes its length from
            // GetConeLength.
            List<WorldTile> tilesInCone = GetTargetsInCone(theLevel.GetTile(startLoc), thisDirection, GetConeLength(), false);
            List<dmActor> tilesImTargetting = new List<dmActor>();
            foreach (WorldTile tile in tilesInCone)
            {
                if (tile != null)
                {
                    foreach (dmObject possibleTarget in tile.ContainedObjects())
                    {
                        if (possibleTarget != invoker)
                        {
                            // Creatures are targeted only when they are not friends of the
                            // invoking creature. Other actors are targeted only when
                            // CanBeTargetedAndDamagedByHero allows it.
                            if (possibleTarget is dmCreature && invoker is dmCreature)
                            {
                                dmCreature possibleCreatureTarget = (dmCreature)possibleTarget;
                                if (possibleCreatureTarget.IsFriendOf(((dmCreature)invoker).strMyAllegiance) == false)
                                {
                                    tilesImTargetting.Add(possibleCreatureTarget);
                                }
                            }
                            else if (possibleTarget is dmActor)
                            {
                                dmActor possibleActorTarget = (dmActor)possibleTarget;
                                if (possibleActorTarget.CanBeTargetedAndDamagedByHero())
                                {
                                    tilesImTargetting.Add(possibleActorTarget);
                                }
                            }
                        }
                    }
                }
            }

            dmCreature attacker = (dmCreature)invoker;
            // The right-hand item is passed to the attack as the weapon, and it is null when that
            // item is not a dmWeapon.
            dmWeapon rapier = attacker.GetItemForSlot(ESlot.ES_RightHand) as dmWeapon;
            foreach (dmActor victim in tilesImTargetting)
            {
                // break doors down
                if (victim is dmDoor)
                {
                    dmDoor victimDoor = (dmDoor)victim;
                    if (!victimDoor.bCantBeCrushed)
                    {
                        victimDoor.CrushDoor();
                    }
                }
                // attack
                else
                {
                    dmUtilities.AttackFunction(0, attacker, victim, dmUtilities.theGame, this, rapier, (Vector2)attacker.Location);
                    if (victim is dmCreature)
                    {
                        dmCreature victimCreature = (dmCreature)victim;
                        // After the attack, creatures that can attack at range are pinned briefly.
                        // All others are knocked back with the values 3 and 12.
                        if (victimCreature.bCanRangedAttack)
                        {
                            victimCreature.AddNewStatusEffect("ranged_enemy_pinned_short", attacker);
                        }
                        else
                        {
                            dmUtilities.CreatureKnockback(attacker, victimCreature, 3, 12);
                        }
                    }
                }
            }
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Refunds sp_lightspear's base mana cost when its victim died on the inflictor's tile or a
        /// tile next to it. A null inflictor is treated as the hero.
        /// </summary>
        public object dmscript_lightspear_kill(dmCreature victim, dmCreature inflictor)
        {
            dmGame game = dmUtilities.theGame;

            if (inflictor == null)
            {
                inflictor = game.dungeonMans;
            }

            if (inflictor.Location == victim.Location || victim.Location.IsAdjacentTo(inflictor.Location, true))
            {
                dmSpecialPower specialPower = (dmSpecialPower)game.GetNewGenerationDataArchetype("sp_lightspear");
                int manaToGive = dmUtilities.GetIntValue(specialPower.strBaseManaCost);
                // GiveMana's return value replaces the planned amount, so the log line shows what
                // was actually restored and is skipped when that is 0.
                manaToGive = inflictor.GiveMana(manaToGive);
                if (manaToGive != 0)
                {
                    game.AddStringToLog(inflictor.Name + " recovers ^5" + manaToGive + " mana^7 from the recovered Lightspear.");
                }
            }
            bScriptSucceeded = true;
            return true;
        }
        #region Summon Shieldbro
        /// <summary>
        /// Summons one shieldbro next to the caster. It returns null outside a dungeon level, for a
        /// non-creature invoker, or when any shieldbro actor of either archetype already exists.
        /// </summary>
        public dmMonster summon_shieldbro(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel theLevel = theGame.theCurrentLevel as dmDungeonLevel;
            dmCreature attacker = invoker as dmCreature;
            if (theLevel == null || attacker == null)
            {
                return null;
            }

            // Don't allow more than one Shieldbro currently (he'll never DIEEEEE!)
            foreach (dmActor a in theGame.allActors)
            {
                if (a.ArchetypeName == "shieldbro_male" || a.ArchetypeName == "shieldbro_female")
                {
                    return null;
                }
            }

            // A 1d20 roll of 1 to 10 gives the male archetype and 11 to 20 the female, an even
            // split.
            String archToSpawn = dmUtilities.RollDice("1d20") < 11 ? "shieldbro_male" : "shieldbro_female";
            dmMonster toSpawn = (dmMonster)theLevel.SpawnCreature(endLoc, archToSpawn, 1);

            toSpawn.SetAnchorLocation(attacker, 1);
            toSpawn.ScaleMonsterToThreatLevel(attacker.iLevel, true);
            // Overwrite health bonus so that he won't get knocked out from a single kick
            toSpawn.maxHealth = attacker.maxHealth / 2;
            toSpawn.health = attacker.maxHealth / 2;

            // Give him ranged and melee attacks
            toSpawn.rangedAttacks = new List<dmDamageModifier>();
            // Both attacks use half of the larger of the caster's ranged and glory bonuses. Worked
            // example: bonuses of 10 and 14 give 7, so the ranged attack string is
            // "ranged&starlight,7,0".
            int minDamage = Math.Max(attacker.GetRangedDamageBonus(), attacker.GetGloryDamageBonus());
            minDamage /= 2;
            toSpawn.rangedAttacks.Add(new dmDamageModifier("ranged&starlight," + minDamage + ",0"));
            toSpawn.rangedAttackRange = 6;
            toSpawn.rangedAttackRechargeString = "1";
            toSpawn.SetRangedAttackParticleName("particle_light_spear");
            toSpawn.bCanRangedAttack = true;

            toSpawn.meleeAttacks = new List<dmDamageModifier>();
            toSpawn.meleeAttacks.Add(new dmDamageModifier("melee&starlight," + minDamage + ",0"));

            // Recalculation runs after the attack lists are replaced, so the creature's derived
            // values take the new attacks into account.
            toSpawn.RecalculateBecauseOfPerkChange();

            return toSpawn;
        }
        #endregion
    }
}
