/*
 * Reactive and area scripts for several enemies. The barricade script drops an obstacle prop on a
 * random open tile near the builder. The counter-stance check puts a bandit into
 * bandit_parry_stance when an enemy stands within one tile. The bandit counter scripts then spend
 * that stance's iSpecialVar1 charges to cancel incoming melee damage and queue a bleeding riposte.
 * The messenger script appends extra purple damage to melee or ranged hits, and the blood rager
 * script attacks every adjacent enemy with fire and bleed damage.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

//Assorted special powers that don't fit anywhere else


namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {

        #region Carpenter Crono Build Barricade
        public object dmscript_carpenter_bee_build(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {

            bScriptSucceeded = false;

            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            WorldTile middleTile = null;
            dmCreature theCaster = null;
            dmCreature theVictim = null;
            // Fails when the lookup reports failure; a missing victim is checked separately below,
            // even on success.
            if (!GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref middleTile, ref theCaster, ref theVictim, invoker, endLoc))
            {
                return false;
            }

            if (theVictim == null)
            {
                return false;
            }

            //Find a free space around the caster
            LocValue jLoc = new LocValue(-1, -1);
            int numTries = 100;
            while (numTries > 0 && !jLoc.IsValid())
            {
                numTries--;

                // A 1d5-3 roll spans -2 to 2 on each axis, so candidates come from the 5 by 5
                // square centered on the invoker, its own tile included. There are at most 100
                // random tries.
                int i = dmUtilities.RollDice("1d5-3");
                int j = dmUtilities.RollDice("1d5-3");
                LocValue testLoc = new LocValue(i + invoker.Location.X, j + invoker.Location.Y);
                WorldTile t = theLevel.GetTile(testLoc);
                // A tile qualifies if it exists, is not a wall and is empty; the first qualifying
                // roll wins.
                if (t != null && !t.IsWall() && t.IsEmpty())
                {
                    jLoc = testLoc;
                }
            }

            if(!jLoc.IsValid())
            {
                //We couldn't find anywhere to build a barricade, return. 
                return false;
            }

            // craft the barricade there
            dmEmitter eEnd = null;
            // The poof appears at the barricade site and the dust at the builder, with a shake on
            // the builder, before the prop is placed.
            eEnd = theGame.SpawnEmitterFromArchetype("summoning_poof");
            eEnd.Location = jLoc;

            dmEmitter e = null;
            e = theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
            e.Location = invoker.Location; 

            invoker.fActorShake += (float)0.5;
            dmAudio.PlayUIFX("carpenter_bee_build");
            // The barricade is a prop spawned by archetype name at the chosen coordinates.
            theLevel.SpawnActorProp(jLoc.X, jLoc.Y, "obstacle_barricade");

            bScriptSucceeded = true;
            return true;
        }
        #endregion

        #region Bandit_Counters

        public object dmscript_should_enter_counter_stance(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {

            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            dmCreature theCaster = (invoker as dmCreature);
            bScriptSucceeded = false;

            if (theCaster == null)
            {
                return false;
            }


            //Find the enemy if there is one. 
            List<dmCreature> validTargets = dmUtilities.GetAllCreaturesInLOSAndRange(invoker.Location, 1);
            dmCreature victim = null;
            foreach (dmCreature possibleVictim in validTargets)
            {
                if (possibleVictim.IsEnemyOf(theCaster.strMyAllegiance))
                {
                    victim =  possibleVictim;
                }
            }

            // With no adjacent enemy the stance is not entered and the power reports failure.
            if (victim == null)
            {
                //Guess we don't need to counter stance now. 
                return false;
            }
            // A victim in the same column leaves the facing unchanged.
            if (victim.Location.X > theCaster.Location.X)
            {
                theCaster.bFacingRight = true;
            }
            else if (victim.Location.X < theCaster.Location.X)
            {
                theCaster.bFacingRight = false;
            }
            bScriptSucceeded = true;

            // The stance effect's iSpecialVar1 is the charge count that the counter scripts spend.
            theCaster.AddNewStatusEffect("bandit_parry_stance", theCaster);

            return true;
        }

        


        /// <summary>
        /// Adapter for hooks that pass an attack record; it forwards the record's damage list.
        /// </summary>
        public object dmscript_bandit_counter_react_bdp(dmCreature attacker, dmCreature defender, dmAttackRecord record)
        {
            return dmscript_bandit_counter(attacker, defender, record.damageToDefender);
        }
        public object dmscript_bandit_counter(dmCreature attacker, dmCreature defender, List<DamageData> allDamages)
        {
            dmGame theGame = dmUtilities.theGame;

            bool bApplies = false;
            // The counter applies if any damage entry carries the melee flag.
            foreach (DamageData d in allDamages)
            {
                if ((d.typeOfDamage & DamageTypes.DMG_MELEE) > 0)
                {
                    bApplies = true;
                }
            }

            // Non-melee hits return true, leaving the damage in place, and still count as a
            // successful script run.
            if (!bApplies)
            {
                theGame.AddStringToConsole("Rapier Counter only counter attacks melee.");
                bScriptSucceeded = true;
                return true;
            }

            // Attackers farther than one tile by flat distance are not countered either and also
            // get true.
            if (attacker.Location.FlatTileDistanceFrom(defender.Location) > 1)
            {
                //we can only counter adjacent enemies
                theGame.AddStringToConsole("Rapier Counter can't attack long range");
                bScriptSucceeded = true;
                return true;
            }

            dmStatusEffect theCounterStance = null; 

            bool bPopIt = false;
            bool bRetainOriginalDamage = true;
            // Every bandit_parry_stance with charges left spends one charge, clears
            // bRetainOriginalDamage and queues a riposte. If several match, theCounterStance ends
            // up as the last one.
            foreach (dmStatusEffect s in defender.statusEffects)
            {
                if (s.ArchetypeName == "bandit_parry_stance" && s.iSpecialVar1 > 0)
                {
                    theCounterStance = s;

                    bRetainOriginalDamage = false;
                    theCounterStance.iSpecialVar1--;
                    if (theCounterStance.iSpecialVar1 <= 0)
                    {
                        bPopIt = true;
                    }
                    theGame.AddStringToLog("^3" + defender.Name + "^7 parries and launches a piercing riposte!");
                    DisplayCounterAttackFluff(defender, attacker);
                    dmStatusEffect theBleedEffect = theGame.SpawnStatusEffectFromArchetype("bandit_counter_bleed");
                    //level 3 Monster does 3d4+3, Level 15 monster does 15d4+15
                    theBleedEffect.RecurringDamage.Clear();
                    // Bleed scales with the defender's level: at level 3 the string is
                    // bleed,3d4+3,0.0.
                    theBleedEffect.RecurringDamage.Add(new dmDamageModifier("bleed," + defender.iLevel.ToString() + "d4+" + defender.iLevel.ToString() + ",0.0", DamageTypes.DMG_BLEED));

                    // The riposte is a delayed attack from the defender back at the attacker after
                    // 1.0, with the blood emitter and the bleed effect attached.
                    theGame.PrepareDelayedAttack(defender, attacker, false, false, null, "trap_blood_emitter", theBleedEffect, 1.0f);
                }
            }

            // A stance whose charges reached zero is ended by zeroing its remaining duration.
            if (bPopIt)
            {
                theCounterStance.iDurationRemaining = 0;
            }

            bScriptSucceeded = true;
            // Returns false once a charge was spent, and true otherwise.
            return bRetainOriginalDamage;
        }

        #endregion
        #region Messenger Of Oblivion Evaluate Hit
        public object dmscript_messenger_of_oblivion_evaluate_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> allDamages)
        {
            dmGame theGame = dmUtilities.theGame;
            bScriptSucceeded = true;

            //Applies on enemy melee or ranged attacks. 
            bool bApplies = false;
            // Only hits carrying the melee or ranged flag trigger the extra damage; other hits
            // return true with the list unchanged.
            foreach (DamageData d in allDamages)
            {
                if (((d.typeOfDamage & DamageTypes.DMG_MELEE) > 0) || ((d.typeOfDamage & DamageTypes.DMG_RANGED) > 0))
                {
                    bApplies = true;
                }
            }

            if (!bApplies)
            {
                return true;
            }

            // Deal damage to enemy
            DamageData thornsDam = new DamageData((int)((attacker.GetGloryDamageBonus()/4) * attacker.GetScienceEffectIncrease()), DamageTypes.DMG_PURPLE);
            // The attacker's own character modifiers are then applied to this purple damage.
            thornsDam = attacker.ApplyCharacterModifiersToThisDamage(thornsDam);

            // Added to the hit's own damage list, so it travels with the rest of the hit rather
            // than as a separate attack.
            allDamages.Add(thornsDam);
            
            //Create poof of smoke
            theGame.SpawnEmitterFromArchetype("purple_explosion_emitter_silent").Location = defender.Location;
            dmAudio.PlayFX("purple_strike");

            return true;
        }
        #endregion

        #region Clan Blood Rager Area Attack
        //script for blood rager special_action_area_attack
        public object dmscript_blood_rager_area_attack(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            dmCreature theCaster = (invoker as dmCreature);

            if (theCaster == null)
            {
                return false;
            }

            //It damages anyone next to the blood rager (usually the player)

            //we want to find creatures within 1 tile
            List<dmCreature> validTargets = dmUtilities.GetAllCreaturesInLOSAndRange(invoker.Location, 1);
            bool bHit = false;

            foreach (dmCreature defender in validTargets)
            {
                if (defender.IsEnemyOf(theCaster.strMyAllegiance))
                {
                    bHit = true;

                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = theCaster;
                    record.defenderActor = defender;
                    int dam = theCaster.GetAverageDamageNumberFromBestAttacks();
                    dmDamageModifier addedDamage = new dmDamageModifier(DamageTypes.DMG_FIRE | DamageTypes.DMG_BLEED);
                    // Added damage is (level × 2)d4 plus the caster's average best-attack damage.
                    // Level 5 with an average of 12 gives 10d4+12.
                    addedDamage.strAddedDamage = (theCaster.iLevel * 2).ToString() + "d4+" + dam.ToString();
                    dmUtilities.CreatureVsCreatureAttack(theCaster, defender, record, false, null, this, DamageTypes.DMG_SPELL, addedDamage);
                }
            }

            // With nobody adjacent there is no emitter and the script returns false.
            if (!bHit)
            {
                return false;
            }

            dmEmitter theRotary = theGame.SpawnEmitterFromArchetype("whirling_blood_axe_emitter");
            theRotary.Location = theCaster.Location;
            // The whirling emitter is anchored to the caster so that it follows it.
            theRotary.SetAnchorActor(theCaster);
            bScriptSucceeded = true;
            return true;
        }
        #endregion
    }
}
