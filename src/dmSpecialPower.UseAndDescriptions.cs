/*
 * Resolves one use of a special power against a single target, and also supplies the power's
 * cooldown handling, tooltip text and hotbar drag-and-drop behaviour. UsePowerOnTarget runs melee,
 * ranged and magic attacks in that order and folds their results into one success flag. It then
 * applies the power's data-driven damages, charge, bull-rush or knockback movement, healing,
 * status effects, hit emitter and position swap, and most of these steps are gated on that flag.
 * GetPowerTooltip caches text per archetype in a static dictionary, and some of that text comes
 * from the static description methods here, invoked by name through reflection. Those methods
 * build text from the current hero's stats, masteries, status effects and whether a wizard staff
 * is equipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        /// <summary>
        /// Shared by every power instance and keyed by ArchetypeName. Once GetPowerTooltip stores
        /// an entry, later calls for that archetype return the stored text without recomputing it,
        /// even for descriptions built from the hero's current stats.
        /// </summary>
        public static Dictionary<string, string> tooltipInfoForPowers = new Dictionary<string, string>();

        /// <summary>
        /// Named behaviour states. Enum numbering runs from doin_thangs = 0 to
        /// winding_up_for_rush_attack = 4, so max is 5, the number of states before it.
        /// </summary>
        public enum EScargiverGravesenderStates
        {
            doin_thangs,
            holding_a_big_rock,
            taking_a_knee,
            clever_plan_foiled,
            winding_up_for_rush_attack,
            max,
        }

        /// <summary>
        /// Applies the power once from attacker to victim; the attacker may be a creature, hazard
        /// or trap. The steps run in a fixed order: attacks, launch emitter, damage modifiers, then
        /// movement, healing, status effects, hit emitter and swap. endLocation is the aimed tile,
        /// and charge and bull rush only fire if the victim is still standing on it when they are
        /// reached. attackParticle, when given, receives each damage record as a payload instead of
        /// being left unused.
        /// </summary>
        public void UsePowerOnTarget(dmActor attacker, dmCreature victim, LocValue endLocation, dmParticleEffect attackParticle)
        {
            dmGame theGame = dmUtilities.theGame;

            // Starts true, so a power with no attacks at all counts as successful, and its later
            // gated steps (charge, knockback, status and so on) still run.
            bool bAttackSuccess = true;

            if (attacker is dmCreature)
            {
                dmCreature creatureAttacker = (dmCreature)attacker;

                //combat resets the timer to stay in combat
                creatureAttacker.fTimerTillOOC = 10f;

                //do melee attacks
                if (iNumMeleeAttacks > 0)
                {
                    //only attack ourself if the power has no special movement
                    if (attacker != victim || powerMoveType == SpecialMovementType.None)
                    {
                        // Records the first successful melee result and keeps it. For example,
                        // three attacks returning false, true, false leave the flag true; every
                        // attack still swings either way.
                        bool bAttackSuccessTemp = false;
                        for (int i = 0; i < iNumMeleeAttacks; i++)
                        {
                            if (bAttackSuccessTemp == false)
                            {
                                //we use a temp variable because if we have multiple attacks and the first one is unsuccessful,
                                //we need the rest to still run
                                bAttackSuccessTemp = dmUtilities.MeleeAttack(creatureAttacker, victim, theGame, this, (dmWeapon)(creatureAttacker.equippedItems[(int)ESlot.ES_Main]));
                            }
                            else
                            {
                                dmUtilities.MeleeAttack(creatureAttacker, victim, theGame, this, (dmWeapon)(creatureAttacker.equippedItems[(int)ESlot.ES_Main]));
                            }
                        }
                        // For powers with melee attacks this replaces the starting true, so a
                        // power whose melee swings all miss is failed unless ranged or magic
                        // attacks succeed.
                        bAttackSuccess = bAttackSuccessTemp;

                        //if this was killed and it wasn't the thing doing the killing
                        if (victim.bKilledAndNeedToHandleDeadEvent)
                        {
                            // Only reached when the melee pass leaves the victim flagged for death
                            // handling, giving the power a hook for a kill made by this attack.
                            OnPowerTargetKilled(creatureAttacker, victim);
                        }
                    }
                }

                if (iNumRangedAttacks > 0 || iAutoRangedAttacks > 0)
                {
                    //only attack ourself if the power has no special movement
                    if (attacker != victim || powerMoveType == SpecialMovementType.None)
                    {
                        dmWeapon attackerWeapon = null;
                        // Stays null when no ranged weapon is equipped, and RangedAttack is then
                        // called with a null weapon.
                        if (creatureAttacker.equippedItems[(int)ESlot.ES_Ranged] != null)
                        {
                            attackerWeapon = (dmWeapon)(creatureAttacker.equippedItems[(int)ESlot.ES_Ranged]);
                        }

                        // Seeded from the current flag and only ever OR-ed, so ranged attacks can
                        // turn a failed melee pass into success but can never turn success into
                        // failure.
                        bool bAttackSuccessTemp = bAttackSuccess;
                        // Uses the larger of the two counts, so 1 manual and 3 automatic ranged
                        // attacks give 3 shots, not 4. iNRA is passed by ref, so RangedAttack can
                        // change the loop bound while the loop is running.
                        int iNRA = Math.Max(iNumRangedAttacks, iAutoRangedAttacks);
                        for (int i = 0; i < iNRA; i++)
                        {
                            // Any result other than all_attacks_used_all_missed counts as a hit
                            // for this purpose.
                            bAttackSuccessTemp |= (dmUtilities.RangedAttack(creatureAttacker, victim, theGame, this, attackerWeapon, ref iNRA) !=
                                ERangedAttackActionResult.all_attacks_used_all_missed);
                        }
                        bAttackSuccess = bAttackSuccessTemp;
                    }
                }
            }

            dmEmitter launchEmitter = null;
            // The launch effect plays once per call, and only for powers that need targets. Either
            // tile being explored is enough to show it. The flag is raised even when nothing was
            // spawned, and it is cleared again at the end of this method.
            if (strOriginEmitter != null && bNeedsTargets && !bLaunchEffectHasBeenPlayed)
            {
                wgWorldData gd = theGame.theCurrentLevel;
                WorldTile attTile = gd.GetTile(attacker.Location);
                WorldTile vicTile = gd.GetTile(victim.Location);
                if (attTile.bExplored || vicTile.bExplored)
                {
                    launchEmitter = theGame.SpawnEmitterFromArchetype(strOriginEmitter);
                    launchEmitter.Location = attacker.Location;
                    launchEmitter.endLocation = victim.Location;
                    // Anchoring to the actor consuming the attacker takes priority over anchoring
                    // to the attacker itself.
                    if (launchEmitter.bShouldAnchorToConsumedActor)
                    {
                        launchEmitter.SetAnchorActor((dmActor)attacker.objectConsumingMe);
                    }
                    else if (launchEmitter.bShouldAnchorEffects)
                    {
                        launchEmitter.SetAnchorActor(attacker);
                    }
                }
                bLaunchEffectHasBeenPlayed = true;
            }

            if (iNumMagicAttacks > 0)
            {
                // As with ranged attacks, if success is already true the else branch runs every
                // magic attack and ignores their results. If it is false, the first successful
                // magic attack sets it. launchEmitter may be null here when no launch effect was
                // spawned.
                bool bAttackSuccessTemp = bAttackSuccess;
                for (int i = 0; i < iNumMagicAttacks; i++)
                {
                    if (bAttackSuccessTemp == false)
                    {
                        //we use a temp variable because if we have multiple attacks and the first one is unsuccessful,
                        //we need the rest to still run
                        bAttackSuccessTemp = dmUtilities.MagicAttack(attacker, victim, this, theGame, attackParticle, launchEmitter);
                    }
                    else
                    {
                        dmUtilities.MagicAttack(attacker, victim, this, theGame, attackParticle, launchEmitter);
                    }
                }
                bAttackSuccess = bAttackSuccessTemp;
            }

            // Hazards and traps are swapped for an overseer monster looked up by name and by the
            // threat of their location. Every later step, including damage, healing and status
            // effects, then treats that returned actor as the attacker.
            if (attacker is dmHazard || attacker is dmTrap)
            {
                //Get-a- Monster
                attacker = dmUtilities.GetOverseerMonster(attacker.Name, theGame.theCurrentLevel.DetermineThreatFromLocation(attacker.Location));
            }

            #region magic damages

            // A fresh record is built for each damage modifier; after each one is dealt, a new
            // record replaces it so that every payload handed to the particle is a separate
            // object.
            dmAttackRecord magicalAttack = new dmAttackRecord();
            magicalAttack.attackerActor = attacker;
            magicalAttack.defenderActor = victim;

            if ((magicDamageToDeal != null))
            {
                //ensure physical go first, they could imply resistances toward them
                magicDamageToDeal.Sort(dmUtilities.SortDamagesPhysicalFirst);
                foreach (dmDamageModifier magicalHit2Apply in magicDamageToDeal)
                {
                    // Edits below are assignments on this new object, so the power's stored
                    // modifier keeps its original strAddedDamage for the next use.
                    dmDamageModifier localCopy2Check = new dmDamageModifier(magicalHit2Apply);
                    if ((magicalHit2Apply.damageTypeFlag &
                        (DamageTypes.DMG_SPELL | DamageTypes.DMG_FIRE |
                        DamageTypes.DMG_ICE | DamageTypes.DMG_STARLIGHT |
                        DamageTypes.DMG_POISON | DamageTypes.DMG_PURPLE)
                        ) != 0)
                    {
                        // The magic-score bonus is truncated to an int and appended as a "+N"
                        // term. For example, 0.5 × a magic score of 37 = 18.5, giving "+18", so
                        // "2d6" becomes "2d6+18". A null string becomes just "+18", since
                        // concatenating a null string yields the empty string.
                        int localNumBonus = (int)(fPercentOfMagicScoreToUse * attacker.DetermineMagicScore());
                        localCopy2Check.strAddedDamage = localCopy2Check.strAddedDamage + ("+" + localNumBonus);
                    }

                    //replace strings in damage with attacker variables
                    if (localCopy2Check.strAddedDamage != null && attacker is dmCreature)
                    {
                        // The placeholders are only filled for creature attackers; for any other
                        // attacker, "[level]" and "[glorydamage]" reach the damage roll
                        // unreplaced.
                        localCopy2Check.strAddedDamage = localCopy2Check.strAddedDamage.Replace("[level]", ((dmCreature)attacker).iLevel.ToString());
                        localCopy2Check.strAddedDamage = localCopy2Check.strAddedDamage.Replace("[glorydamage]", ((dmCreature)attacker).GetGloryDamageBonus().ToString());
                    }

                    // A failed hit stops the loop: the remaining modifiers are skipped and success
                    // becomes false, which blocks the charge, bull-rush, knockback and swap-free
                    // gated steps below. The fourth argument tells the attack whether a particle
                    // exists.
                    if (!dmUtilities.CreatureVsCreatureAttack(
                        (dmCreature)attacker,
                        victim, magicalAttack,
                        attackParticle != null,
                        null,
                        this,
                        DamageTypes.DMG_SPELL,
                        localCopy2Check))
                    {
                        bAttackSuccess = false;
                        break;
                    }
                    if (attackParticle != null)
                    {
                        // The record is only added as a payload when a particle was supplied.
                        attackParticle.AddPayloadToDeliver(magicalAttack);
                    }
                    magicalAttack = new dmAttackRecord();
                    magicalAttack.attackerActor = attacker;
                    magicalAttack.defenderActor = victim;
                }
            }
            #endregion

            #region charge attacks
            // A charge needs a successful attack, a creature attacker and a victim still on the
            // aimed tile. The destination is the victim's tile shifted by one compass step, taken
            // from GetDirectionFrom(victim, attacker). The dash at speed 8 is skipped when that
            // tile is off the map or is where the attacker already stands.
            if (bAttackSuccess && bChargeAttack && victim.Location == endLocation && attacker is dmCreature)
            {
                //get the tile before the victim
                LocValue locTargetToMoveTo = victim.Location;
                CompassDirection dirFromHeroToMob = dmUtilities.GetDirectionFrom(locTargetToMoveTo, attacker.Location);
                Vector2 vecValues = dmUtilities.GetVectorFromCompassDirection(dirFromHeroToMob);

                locTargetToMoveTo += vecValues;

                WorldTile tileTarget = theGame.theCurrentLevel.GetTile(locTargetToMoveTo);

                if (tileTarget != null && tileTarget.Location != attacker.Location)
                {
                    dmUtilities.CreatureSpecialMovement(attacker, tileTarget, 8.0f,
                        theGame, SpecialMovementType.Dash, true,
                        attacker, false);
                }
            }
            #endregion

            #region knockback/Bull Rush

            // The victim is knocked back iBullRushDistance tiles at strength 12, and the attacker
            // then dashes to the tile one compass step from where the victim landed. The attacker
            // stays put if that tile is missing or is its own tile. If the victim has already left
            // endLocation, this branch fails and plain knockback is tried instead.
            if (bAttackSuccess && iBullRushDistance > 0 && victim.Location == endLocation && attacker is dmCreature)
            {
                WorldTile tileTarget = dmUtilities.CreatureKnockback((dmCreature)attacker, victim, iBullRushDistance, 12);

                CompassDirection dirToTrailFrom = dmUtilities.GetDirectionFrom(tileTarget.Location, attacker.Location);
                LocValue locNew = tileTarget.Location;

                //sometimes you're bull rushing up or down and there aren't two tiles in the direction you came in
                Vector2 vecDeltas = dmUtilities.GetVectorFromCompassDirection(dirToTrailFrom);

                locNew += vecDeltas;

                WorldTile tileTarget2 = theGame.theCurrentLevel.GetTile(locNew);

                if (tileTarget2 != null && tileTarget2.Location != attacker.Location)
                {
                    dmUtilities.CreatureSpecialMovement(attacker, tileTarget2, 12.0f, theGame, SpecialMovementType.Dash, true, true, attacker, false);
                }
            }
            //knockback != Bull Rush
            else if (bAttackSuccess && iKnockBackDistance > 0)
            {
                //throw them away from the attacker
                if (attacker.Location == victim.Location)
                {
                    dmUtilities.RandomCreatureKnockback(attacker, ref victim, iKnockBackDistance, 16);
                }
                else
                {
                    dmUtilities.CreatureKnockback(attacker, victim, iKnockBackDistance, 16);
                }
            }
            #endregion

            if (attacker is dmCreature)
            {
                // Healing runs for creature attackers whenever strHealing is set, whether or not
                // the attacks succeeded. The amount comes from evaluating the string with
                // GetIntValue.
                if (strHealing != "" && strHealing != null)
                {
                    dmUtilities.HealCreature(victim, dmUtilities.GetIntValue(strHealing), (dmCreature)attacker);
                }

                if (friendlyFireType == PowerFriendlyFireType.only_target_friendlies && victim.IsFriendOf(((dmCreature)attacker).strMyAllegiance))
                {
                    bAttackSuccess = true;  //ensure monsters can still see themselves do friendly attacks
                }
            }

            // Status effects are rolled for every use, whether or not the attacks succeeded. Each
            // entry pairs an effect archetype with a base chance.
            foreach (KeyValuePair<string, int> KVP in statusEffectsApplied)
            {
                int entryChance = 0;

                if (friendlyFireType == PowerFriendlyFireType.only_target_friendlies && victim.IsFriendOf(((dmCreature)attacker).strMyAllegiance))
                {
                    // 200 clears the 100 threshold no matter what, so friendly targets of a
                    // friendlies-only power always receive every listed effect.
                    entryChance = 200;  //this effect can only be applied manually
                }
                else
                {
                    entryChance += KVP.Value;   //this is the base chance
                    // The effect applies when the base chance plus this roll reaches 100. For
                    // example, base 60 with a roll of 45 gives 105 and applies; with a roll of 30
                    // it gives 90 and does not.
                    entryChance += (dmUtilities.RandomInt() % 100); //add a random roll to improve/incur
                }

                if (entryChance >= 100)
                {
                    dmStatusEffect newEffect = victim.AddNewStatusEffect(KVP.Key, attacker);
                    string strDuration;
                    if (statusEffectDurationSpecial.TryGetValue(KVP.Key, out strDuration))
                    {
                        // The per-effect duration override is evaluated and multiplied by 100, so
                        // "3" gives 300. Both the total and the remaining duration are set, so the
                        // effect starts fresh.
                        int duration = 100 * dmUtilities.GetIntValue(strDuration);
                        newEffect.iDuration = duration;
                        newEffect.iDurationRemaining = duration;
                    }
                }
            }

            // Unlike the launch effect, the hit effect spawns on the victim without checking
            // exploration or success, and it uses the same anchor priority: the consuming actor
            // first, then the victim.
            if (strHitTargetEmitter != null)
            {
                dmEmitter startEmitter = theGame.SpawnEmitterFromArchetype(strHitTargetEmitter);
                startEmitter.Location = victim.Location;
                startEmitter.endLocation = victim.Location;
                if (startEmitter.bShouldAnchorToConsumedActor)
                {
                    startEmitter.SetAnchorActor((dmActor)victim.objectConsumingMe);
                }
                else if (startEmitter.bShouldAnchorEffects)
                {
                    startEmitter.SetAnchorActor(victim);
                }
            }

            if (bSwapAttack && attacker is dmCreature)
            {
                WorldTile tileAtk = theGame.theCurrentLevel.GetTile(attacker.Location);
                WorldTile tileDef = theGame.theCurrentLevel.GetTile(victim.Location);

                // Both lists are filled by the call through ref; only the teleport-blocking list
                // is used here.
                List<WorldTile> tilesBlockingSpawn = null;
                List<WorldTile> tilesBlockingTeleport = null;
                theGame.GetTilesUnderSpecialBannerEffects(ref tilesBlockingSpawn, ref tilesBlockingTeleport);
                // A banner that prevents teleporting on either tile blocks the swap for both
                // creatures, so one can never move without the other.
                if (tilesBlockingTeleport.Contains(tileAtk) || tilesBlockingTeleport.Contains(tileDef))
                {
                    theGame.AddStringToLog("^3 " + victim.Name + " can't be moved out from under [his] stalwart banner!^7", victim);
                }
                else
                {
                    // Both destination tiles were captured before either move, so the attacker
                    // dashes onto the defender's old tile and the defender is knocked onto the
                    // attacker's old tile, even though the first move changes the attacker's
                    // location.
                    dmCreature tempDef = victim;
                    dmUtilities.CreatureSpecialMovement(attacker, tileDef, 4.0f, theGame, SpecialMovementType.Dash, true, true, attacker, false);
                    dmUtilities.CreatureSpecialMovement(tempDef, tileAtk, 4.0f, theGame, SpecialMovementType.Knockback, true, true, attacker, false);
                    dmUtilities.bVerboseDebug1 = true;
                }
            }

            // Re-arms the launch effect for the next call.
            bLaunchEffectHasBeenPlayed = false;
        }

        /// <summary>
        /// Counts the strain cooldown down by one per call without going below zero. Whenever it is
        /// zero, whether it just reached zero or already was, the stamina cost is recomputed from
        /// its formula. For example, 2 becomes 1 with no reset, then 1 becomes 0 and the cost
        /// resets. The P2L lock counts down on its own.
        /// </summary>
        public void TickCooldown(dmCreature caster)
        {
            if(iCooldownRounds > 0)
            {
                iCooldownRounds--;
            }
            if (iCooldownRounds == 0)
            {
                iCurrentStamCost = GetStaminaCostFromString_Internal(caster);
            }

            if (iP2LCooldownLockRounds>0)
            {
                iP2LCooldownLockRounds--;
            }
        }

        /// <summary>
        /// Subtracts iDelta from the cooldown. If the result is zero or below, the strain is
        /// cleared, so a cooldown of 3 with a delta of 5 goes to -2 and is then reset to 0. A
        /// negative delta lengthens the cooldown instead.
        /// </summary>
        public void ReduceStrain(dmCreature caster, int iDelta)
        {
            iCooldownRounds -= iDelta;
            if (iCooldownRounds <= 0)
            {
                ClearStrain(caster);
            }
        }

        /// <summary>
        /// Restores the base stamina cost from its formula and ends the cooldown in one step, the
        /// same reset TickCooldown and ReduceStrain perform when they reach zero.
        /// </summary>
        public void ClearStrain(dmCreature caster)
        {
            iCurrentStamCost = GetStaminaCostFromString_Internal(caster);
            iCooldownRounds = 0;
        }

        /// <summary>
        /// Tries three sources in order: the shared cache, then a named static description method,
        /// then the templated menu description. The first two results that are produced get cached;
        /// a null return is not cached, so it is looked up again on every call.
        /// </summary>
        public string GetPowerTooltip()
        {
            string strResult;
            tooltipInfoForPowers.TryGetValue(ArchetypeName, out strResult);
            if (!string.IsNullOrEmpty(strResult))
            {
                return strResult;
            }

            if (!string.IsNullOrEmpty(strFunc_GetSpecialPowerDescriptionFromCode))
            {
                // GetMethod finds only a public member with this exact name, and Invoke with a
                // null target and no arguments needs it to be a static, parameterless method
                // returning a string, like the description methods below.
                MethodInfo mi = typeof(dmSpecialPower).GetMethod(strFunc_GetSpecialPowerDescriptionFromCode);
                if (mi != null)
                {
                    strResult = (string)mi.Invoke(null, null);
                    tooltipInfoForPowers[ArchetypeName] = strResult;
                    return strResult;
                }
            }

            if (string.IsNullOrEmpty(strMenuDescription))
            {
                return null;
            }

            // The three tooltip variables are evaluated while dmUtilities.bAverageRoll is set, and
            // the flag is cleared before substitution so it does not affect rolls made elsewhere.
            dmUtilities.bAverageRoll = true;
            int tooltipVar1Result = dmUtilities.GetIntValue(tooltipVar1);
            int tooltipVar2Result = dmUtilities.GetIntValue(tooltipVar2);
            int tooltipVar3Result = dmUtilities.GetIntValue(tooltipVar3);

            dmUtilities.bAverageRoll = false;
            strResult = dmUtilities.ReplaceVariablesInStringNumber(strMenuDescription, tooltipVar1Result, tooltipVar2Result, tooltipVar3Result);

            //for performance tooltips are generated exactly once, and only ONE entry per item type
            tooltipInfoForPowers[ArchetypeName] = strResult;

            return strResult;
        }

        public void SetStrMenuDescription(string s)
        {
            strMenuDescription = s;
        }

        /// <summary>
        /// Returns 0 when there is no formula, leaving iConeLength untouched. Otherwise it
        /// re-evaluates the formula and stores the result on every call.
        /// </summary>
        public int GetConeLength()
        {
            if (string.IsNullOrEmpty(strConeLengthFormula))
            {
                return 0;
            }

            iConeLength = dmUtilities.GetIntValue(strConeLengthFormula);
            return iConeLength;
        }

        //some classes have a throwable power, so they need to stop and go back to their original state
        public void HandleCancel()
        {
            // Clears the selection markers, zeroes every stored value, and restores the targeting
            // reason so that the next use starts from the power's original targeting.
            RemoveAllSelectNodes();
            for (int i = 0; i < iStoredValues.Length; i++)
            {
                iStoredValues[i] = 0;
            }
            strTargetingReason = strOriginalTargetingReason;

            if (bConsumeAPOnPowerCancel)
            {
                // Cancelling a power that was flagged for it still costs the hero 100 AP. The flag
                // is cleared afterwards whether or not AP was taken.
                dmUtilities.theGame.dungeonMans.iCurrentAP -= 100;
            }
            bConsumeAPOnPowerCancel = false;
        }

        /// <summary>
        /// Clears the global selection nodes and drops this power's reference to the head selection
        /// actor.
        /// </summary>
        public void RemoveAllSelectNodes()
        {
            dmUtilities.RemoveAllSelectNodes();
            headWorldSelectActor = null;
        }

        /// <summary>
        /// Splits the comma-separated list and resolves each name inside the DungeonMans namespace.
        /// Names are not trimmed, so "dmWeapon, dmArmor" asks for "DungeonMans. dmArmor".
        /// Type.GetType returns null for a name it cannot resolve, and that null is added to the
        /// list.
        /// </summary>
        public List<Type> GetItemTypesPowerShouldTarget()
        {
            List<Type> listReturnValues = new List<Type>();

            string[] strValues = strTypeOfItemToTarget.Split(',');

            for (int i = 0; i < strValues.Length; i++)
            {
                listReturnValues.Add(Type.GetType("DungeonMans." + strValues[i]));
            }
            return listReturnValues;
        }

        public void SetItemTypesPowerShouldTargetString(string strNewValue)
        {
            strTypeOfItemToTarget = strNewValue;
        }

        #region Herald of the Stalwart

        /// <summary>
        /// Picks the banner text from the hero's points in mastery_herald_militant; if the mastery
        /// appears more than once, the last match wins. Exactly 2 or 3 points select the longer
        /// texts, and any other value, including 0, 1 or 4, keeps the base text.
        /// </summary>
        public static string banner_militant_special_text()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            const int HITMARK_FIGHTERMANS_MIL_BANNER = 2;
            const int HITMARK_BARBARIANMANS_GLORY_BANNER = 3;
            int iMasteryLevel = 0;
            for (int i = 0; i < theHero.masteries.Count; i++)
            {
                dmMastery m = theHero.masteries[i];
                if (m != null &&
                    m.ArchetypeName == "mastery_herald_militant")
                {
                    iMasteryLevel = m.iPointsSpentByPlayer;
                }
            }

            string strResult = "^3Banner^7: While in range of this banner, your enemies receive a 20% penalty to hit, and if you are seriously wounded your melee attacks steal a small amount of stamina and health.";
            if (iMasteryLevel == HITMARK_FIGHTERMANS_MIL_BANNER)
            {
                strResult = "^3Banner^7: While in range of this banner, your enemies receive a 20% penalty to hit and have reduced defenses." + 
                    " If you are seriously wounded your melee melee attacks steal a small amount of stamina and health." +
                    " When you Block or Parry an enemy attack, you will launch a counterattack.";
            }
            else if (iMasteryLevel == HITMARK_BARBARIANMANS_GLORY_BANNER)
            {
                strResult = "^3Banner^7: While in range of this banner, your enemies receive a 20% penalty to hit and have reduced defenses." +
                    " If you are seriously wounded your melee attacks steal a small amount of stamina and health." +
                    " When you Block or Parry an enemy attack, you will launch a counterattack." +
                    " You are also immune to being knocked back or teleported away, and enemies cannot teleport into or out of the Banner's area of effect.";
            }

            return strResult;
        }

        /// <summary>
        /// Same selection as the militant banner, but on mastery_herald_triumphant: 2 or 3 points
        /// pick the expanded texts and every other value keeps the base text.
        /// </summary>
        public static string banner_triumphant_special_text()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            const int HITMARK_RANGERMANS_TRI_BANNER = 2;
            const int HITMARK_RENEGADEMANS_GLORY_BANNER = 3;
            int iMasteryLevel = 0;
            for (int i = 0; i < theHero.masteries.Count; i++)
            {
                dmMastery m = theHero.masteries[i];
                if (m != null &&
                    m.ArchetypeName == "mastery_herald_triumphant")
                {
                    iMasteryLevel = m.iPointsSpentByPlayer;
                }
            }

            string strResult = "^3Banner^7: While in range of this banner, your enemies deal less damage with ranged attacks, and take extra damage from your ranged attacks.";
            if (iMasteryLevel == HITMARK_RANGERMANS_TRI_BANNER)
            {
                strResult = "^3Banner^7: While in range of this banner, your enemies deal less damage with ranged and magic attacks, and take extra damage from your ranged attacks." +
                    " Your attacks steal a small amount of mana and stamina.";
            }
            else if (iMasteryLevel == HITMARK_RENEGADEMANS_GLORY_BANNER)
            {
                strResult = "^3Banner^7: While in range of this banner, your enemies deal less damage with ranged and magic attacks, and take extra damage from your ranged attacks." +
                    " Your attacks steal a small amount of mana and stamina, and may cause additional Starlight damage.";
            }

            return strResult;
        }
        #endregion

        #region Wizardmans

        #region Old Power Descriptions

        /// <summary>
        /// Damage is 15% of the magic score, truncated. The mana gain is maxMana / 7 with integer
        /// division, but never less than 10: 100 max mana gives 14, while 56 gives 8, which is
        /// raised to 10.
        /// </summary>
        public static string bolt_of_cyriro_2016_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            int baseDmg = (int)(theHero.DetermineMagicScore() * 0.15f);

            DamageTypes boltElement;
            theHero.GetElementDataForBoltOfCyriroStyleAttacks(out boltElement);

            int manaGain = System.Math.Max(10, theHero.maxMana / 7);

            string strResult = "Fire a concentrated bolt of cyriro that deals " +
                baseDmg.ToString() + " " +
                dmUtilities.GetFriendlyNameForDamageType(boltElement) +
                " damage. This spell generates ^5" +
                manaGain.ToString() + " mana^7.";
            return strResult;
        }

        /// <summary>
        /// Starts at half the magic score and scales it by the element: ×1.0 for fire and poison,
        /// ×0.8 for ice, ×1.2 for starlight and purple. Any other element keeps the half score and
        /// adds no extra effect text. For example, a magic score of 40 gives 20, or 16 for ice.
        /// </summary>
        public static string meteor_power_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            float baseDmg = theHero.DetermineMagicScore();
            baseDmg *= 0.5f;

            DamageTypes meteorDamageType;
            theHero.GetElementDataForBoltOfCyriroStyleAttacks(out meteorDamageType);
            string meteorAdditionalEffect = "";
            switch (meteorDamageType)
            {
                case DamageTypes.DMG_FIRE: baseDmg *= 1.0f;
                    meteorAdditionalEffect = " and lights targets on fire.";
                    break;
                case DamageTypes.DMG_ICE: baseDmg *= 0.8f;
                    meteorAdditionalEffect = " and freezes targets in place.";
                    break;
                case DamageTypes.DMG_POISON: baseDmg *= 1.0f;
                    meteorAdditionalEffect = " and creates a spreading cloud of poison gas.";
                    break;
                case DamageTypes.DMG_STARLIGHT: baseDmg *= 1.2f;
                    meteorAdditionalEffect = " and weakens the damage output of all targets.";
                    break;
                case DamageTypes.DMG_PURPLE: baseDmg *= 1.2f;
                    meteorAdditionalEffect = " and causes targets to take 20% additional elemental damage.";
                    break;
            }

            int actualBaseDmg = (int)baseDmg;

            string wizMansIndicator = "Staff Bonus:";
            // The staff line is prefixed with ^5 only when a wizard staff sits in the ranged slot,
            // and with ^8 otherwise; the other staff-aware descriptions use the same two prefixes.
            if (theHero.GetItemForSlot(ESlot.ES_Ranged) is dmWizardStaff)
                wizMansIndicator = "^5" + wizMansIndicator + "^7";
            else wizMansIndicator = "^8" + wizMansIndicator;
            meteorAdditionalEffect = "deals " + actualBaseDmg.ToString() + " " +
                dmUtilities.GetFriendlyNameForDamageType(meteorDamageType) +
                " damage" +
                meteorAdditionalEffect;
            string strResult = "Call down a meteor from the skies (even underground, just go with it) that deals large damage to a 3x3 area." +
                " The meteor " + meteorAdditionalEffect +
                " The meteor will land at ^3the end of the turn^7 so plan ahead." +
                " " + wizMansIndicator + " " +
                "You may call down as many meteors as your mana will allow. These meteors will land in sequential order across future turns.";

            return strResult;
        }

        public static string decoymans_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            // A hero with no wizardmans entry gets 0 ranks, because TryGetValue leaves val at its
            // default. Each rank adds 11% of max health: 50 max health with 3 ranks gives 50 +
            // (int)16.5 = 66.
            int val; theHero.ranksPerMastery.TryGetValue("wizardmans", out val);
            float pctObj = 0.11f * val;
            int rPower = theHero.maxHealth + (int)(theHero.maxHealth * pctObj);
            dmWizardStaff isStaffMode = theHero.GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
            string stringPostfix = "(Staff: 8)^7";
            if (isStaffMode != null)
                stringPostfix = "^5" + stringPostfix;
            else stringPostfix = "^8" + stringPostfix;
            string strResult = "Conjure a totally convincing Decoymans that will draw enemy attacks away from you. It has ^3" + rPower.ToString() + "^7 Health and lasts for ^35 " + stringPostfix + " rounds before disappearing." +
                " Even the dumbest monster will catch on if you abuse this power.";
            return strResult;
        }

        /// <summary>
        /// The quoted damage is 20% of the magic score, truncated. The staff range note appears
        /// twice in the text, once for the lance and once for the backward propulsion.
        /// </summary>
        public static string lava_lance_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            dmWizardStaff isStaffMode = theHero.GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;

            int baseDmg = (int)(theHero.DetermineMagicScore() * 0.2f);
            string stringPostfix = "(Staff: 4)^7";
            if (isStaffMode != null)
                stringPostfix = "^5" + stringPostfix;
            else stringPostfix = "^8" + stringPostfix;
            string strResult = "Fire a lance of searing lava in a straight line ^33 " + stringPostfix + " tiles ahead. Creatures will be hit for around ^1" +
                baseDmg.ToString() +
                " Fire^7 damage and knocked back one tile. The tile in front of you will catch fire, burning creatures who enter." +
                " Using a Lava Lance while directly next to a wall or solid object will instead propel you backwards ^33 " + stringPostfix + " tiles.";
            return strResult;
        }

        /// <summary>
        /// The text is fixed apart from the staff note, which is appended with the staff or
        /// non-staff prefix.
        /// </summary>
        public static string gift_exchange_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            dmWizardStaff isStaffMode = theHero.GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
            string strPostfixEmpty = "Swap all temporary status effects, both good and bad, with another creature. This includes all healing, damaging, and combat-based effects. ";
            string strPostfix = "(Staff: Negative effects placed on you will have their durations reduced by one round.)^7";
            if (isStaffMode != null)
                strPostfix = "^5" + strPostfix;
            else strPostfix = "^8" + strPostfix;
            strPostfixEmpty += strPostfix;
            return strPostfixEmpty;
        }

        /// <summary>
        /// Both staff notes take the same prefix, so they are always highlighted or dimmed
        /// together.
        /// </summary>
        public static string big_bamf_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            dmWizardStaff isStaffMode = theHero.GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
            string stringPostfix = "(Staff: 8)^7 ";
            string secondPostfix = "(Staff: Enemies are pulled into the tile you teleport away from.)^7";
            if (isStaffMode!= null)
            {
                stringPostfix = "^5" + stringPostfix;
                secondPostfix = "^5" + secondPostfix;
            }
            else
            {
                stringPostfix = "^8" + stringPostfix;
                secondPostfix = "^8" + secondPostfix;
            }

            string strResult = "Tear a hole in the Space-Time Foomtinuum and jump right through it, instantly teleporting to another location up to ^35 " + stringPostfix +
                "tiles away. Enemies near the location you teleported away from will be ^3Pinned^7 and " +
                "^3Addled^7 by the explosion. This power makes you ^3Unstable^7, preventing you from using it again for a short while. " +
                secondPostfix;
            return strResult;
        }

        /// <summary>
        /// The quoted damage is 30% of the magic score, truncated.
        /// </summary>
        public static string heat_ray_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            dmWizardStaff isStaffMode = theHero.GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
            int baseDmg = (int)(theHero.DetermineMagicScore() * 0.3f);
            string strResult = "Focus a blistering torrent of cyriro along a straight line, dealing about ^1" + baseDmg.ToString() + " Fire^7 damage. The damage decreases over range. Targets will also catch fire and burn. ";
            string stringPostfix = "(Staff: The ray can bounce once off a wall or solid object.)^7";
            if (isStaffMode != null)
                stringPostfix = "^5" + stringPostfix;
            else stringPostfix = "^8" + stringPostfix;
            strResult += stringPostfix;
            return strResult;
        }

        /// <summary>
        /// The text is fixed apart from the staff note about the two extra shards.
        /// </summary>
        public static string shardstorm_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            dmWizardStaff isStaffMode = theHero.GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
            string strResult = "Consume ^5all mana^7 (minimum 30) and store them as Frozen Foomshards. Each 10 mana consumed becomes 1 Foomshard. ";
            strResult += "At the end of every round, a Foomshard will automatically launch as a ^3Bolt of Cyriro^7 at a nearby target. " +
                "These bolts generate mana as normal. ";
            string stringPostfix = "(Staff: Two extra Foomshards are generated.)^7";
            if (isStaffMode != null)
                stringPostfix = "^5" + stringPostfix;
            else stringPostfix = "^8" + stringPostfix;
            strResult += stringPostfix;

            return strResult;
        }

        /// <summary>
        /// The text is fixed apart from the staff note about the 3x3 block.
        /// </summary>
        public static string conjure_ice_block_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            dmWizardStaff isStaffMode = theHero.GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
            string stringPostfix = "(Staff: 3x3 block)^7";
            if (isStaffMode != null)
                stringPostfix = "^5" + stringPostfix;
            else stringPostfix = "^8" + stringPostfix;
            string strResult = "Conjure a 5 block cross " + stringPostfix + " of Ice Blocks that prevent movement. Enemies will attack the blocks in an attempt to break through.";
            return strResult;
        }

        /// <summary>
        /// The text is fixed apart from the staff note about the larger burst.
        /// </summary>
        public static string chill_metal_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            dmWizardStaff isStaffMode = theHero.GetItemForSlot(ESlot.ES_Ranged) as dmWizardStaff;
            string stringPostfix = "(Staff: 5x5 Burst within 5 tiles)^7";
            if (isStaffMode != null)
                stringPostfix = "^5" + stringPostfix;
            else stringPostfix = "^8" + stringPostfix;
            string strResult = "Fire a 3x3 Blast adjacent to you " + stringPostfix + " that will ^5Freeze^3 creatures, increase the damage they take by 20%, and reduce the damage they deal by 20%.";
            return strResult;
        }

        #endregion   //skill: wizardmans,
        #endregion

        #region Ranger

        #region Rangerfighterering 2016
        /// <summary>
        /// Unlike most of the ranger descriptions, this one tolerates a missing hero and then
        /// returns only the base text.
        /// </summary>
        public static string stick_and_move_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            string strResult = "Jump up to three spaces away, automatically firing a shot at the nearest target.";
            if (theHero != null && theHero.HasStatusEffect("effect_bow_fired_up"))
            {
                strResult += "^n^n^oFired Up!^7: Fire three shots instead of one.";
            }
            return strResult;
        }
        /// <summary>
        /// The damage is (ranged damage bonus + 3 × level) × 2; a bonus of 10 at level 5 gives 50.
        /// The Fired Up note reuses that same number for the bleed damage.
        /// </summary>
        public static string power_drive_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            int rawScore = theHero.GetRangedDamageBonus();
            rawScore += theHero.iLevel * 3;
            rawScore *= 2;
            string strResult = "Fire a powerful explosive arrow that deals around ^3" + rawScore + "^7 damage. " + 
                "The recoil from the shot will send you backwards one spaces if there is room.";
            if (theHero.HasStatusEffect("effect_bow_fired_up"))
            {
                strResult = strResult + "^n^n^oFired Up!^7: Add a ^1Bleeding^7 effect to the arrow that does around ^3" + rawScore + "^7 additional damage for about ^35^7 rounds.";
            }
            return strResult;
        }
        /// <summary>
        /// The Fired Up note is appended only while the hero has effect_bow_fired_up.
        /// </summary>
        public static string shellbreaker_shot_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            string strResult = "A heavy, piercing shot that reduces a target's Armor, Parry, and Block values by ^390%^7 for ^310^7  rounds. Use against tough targets with thick hides, armor plating, or shields.";
            if (theHero.HasStatusEffect("effect_bow_fired_up"))
            {
                strResult += "^n^n^oFired Up!^7: Shellbreaker Shot also removes shields and buffs from the target, and curses them to take ^320%^7 extra damage for ^310^7 rounds.";
            }
            return strResult;
        }
        /// <summary>
        /// Like stick_and_move, this skips the Fired Up check when there is no hero.
        /// </summary>
        public static string volley_arrow_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            string strResult = "Fire a single ranged attack against each target you can see in a 5x5 area. Great for crowds, not useful for single targets.";
            if (theHero != null && theHero.HasStatusEffect("effect_bow_fired_up"))
            {
                strResult += "^n^n^oFired Up!^7: Blacken the sky with an attack that deals ^3100%^7 extra damage against each target in a 5x5 area.";
            }
            return strResult;
        }
        /// <summary>
        /// The Fired Up note is appended only while the hero has effect_bow_fired_up.
        /// </summary>
        public static string multishot_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            string strResult = "Grab a fistful of arrows and adopt a shooting stance for ^38^7 rounds that causes your ranged attacks to fire at one additional nearby target.";
            if (theHero.HasStatusEffect("effect_bow_fired_up"))
            {
                strResult += "^n^n^oFired Up!^7: Spawn a ^6Shadowy Clone^7 with your health and ranged damage that will also fire arrows at enemies for ^38^7 rounds.";
            }
            return strResult;
        }
        /// <summary>
        /// The quoted total is twice the ranged damage bonus, with no level term, unlike
        /// power_drive.
        /// </summary>
        public static string pinomizer_description()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            int iTotalDamage = theHero.GetRangedDamageBonus();
            iTotalDamage *= 2;
            string strOver = "Launch a quartet of arrows that deal around ^3" + iTotalDamage + "^7 total damage and ^3Pin^7 the target in place for about ^35^7 rounds. " +
                "The first time you use this power in a turn, ^3it costs 0 AP^7.";
            if (theHero.HasStatusEffect("effect_bow_fired_up"))
            {
                strOver += "^n^n^oFired Up!^7: Your target is also surrounded by a swarm of horrible bees, preventing it from using special powers for ^35^7 rounds.";
            }
            return strOver;
        }
        #endregion
        #endregion

        #region HotbarableSpriteControl

        /// <summary>
        /// The shared sprite is set up lazily, the first time it has no texture name, pointing at a
        /// 48×48 cell of the power icon sheet. Each icon column is 150 pixels wide and each row 50
        /// tall. On every call xLoc is recomputed, with 50 pixels per condition value: icon column
        /// 2 with condition value 1 gives 1 + 300 + 50 = 351. Because the same sprite is reused, an
        /// earlier returned sprite shifts when the next call asks for a different condition.
        /// </summary>
        public dmSprite GetHotbarSprite(EHotbarableSpriteCondition condition)
        {
            if (string.IsNullOrEmpty(hotbarableSprite.TextureName))
            {
                hotbarableSprite.TextureName = "textures/power_icons";
                hotbarableSprite.iTextureID = dmUtilities.theGame.theRenderer.GetIDFromTexturePath(hotbarableSprite.TextureName);
                hotbarableSprite.xLoc = 1 + powerIconCoordinates.X * 150;
                hotbarableSprite.yLoc = 1 + powerIconCoordinates.Y * 50;
                hotbarableSprite.Width = 48;
                hotbarableSprite.Height = 48;
            }
            hotbarableSprite.xLoc = 1 +  powerIconCoordinates.X * 150 + 50 * (int)condition;
            return hotbarableSprite;
        }

        /// <summary>
        /// A power cannot be picked up from an inventory list; this always throws.
        /// </summary>
        public EHotbarInteractResult OnPickedupByMouseFromInventoryList(ui_mouseFrame_DragAndDrop sourceInventorySlot)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A power cannot be picked up from a paper doll slot; this always throws.
        /// </summary>
        public EHotbarInteractResult OnPickedupByMouseFromPaperDoll(ui_mouseFrame_DragAndDrop sourceDollSlot)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The hotbar slot is emptied before the drag starts, so a drag that ends anywhere other
        /// than a hotbar slot leaves the power removed from the bar.
        /// </summary>
        public EHotbarInteractResult OnPickedupByMouseFromHotbarSlot(ui_mouseFrame_DragAndDrop sourceHotbarSlot)
        {
            sourceHotbarSlot.SetContainedHotbarable(null);
            dmUtilities.theGame.theInput.StartMouseDragItemMode(this, sourceHotbarSlot);
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// Unlike the hotbar case, the source spot is not emptied here.
        /// </summary>
        public EHotbarInteractResult OnPickedupByMouseFromOtherDragAndDropSpot(ui_mouseFrame_DragAndDrop sourceSpot)
        {
            dmUtilities.theGame.theInput.StartMouseDragItemMode((IHotbarable)this, sourceSpot);
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// Placing the power into the target slot and ending the drag mode complete the move
        /// started in OnPickedupByMouseFromHotbarSlot.
        /// </summary>
        public EHotbarInteractResult OnDroppedByMouseIntoHotbar(ui_mouseFrame_DragAndDrop targetHotbarSlot)
        {
            dmAudio.PlayUIFX("ui_increase_02");
            targetHotbarSlot.SetContainedHotbarable(this);
            dmUtilities.theGame.theInput.StopMouseDragItemMode();
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// Only ends the drag; nothing is put back into the slot the power came from.
        /// </summary>
        public EHotbarInteractResult OnDroppedByMouseIntoNothing()
        {
            dmUtilities.theGame.theInput.StopMouseDragItemMode();
            return EHotbarInteractResult.ActionSuccess;
        }

        public EHotbarInteractResult OnDroppedByMouseIntoOtherDNDSpot(ui_mouseFrame_DragAndDrop otherSlot)
        {
            dmUtilities.theGame.theInput.StopMouseDragItemMode();
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// The failure sound is played, but the result is still ActionSuccess and the drag simply
        /// ends.
        /// </summary>
        public EHotbarInteractResult OnDroppedByMouseIntoInventoryList(ui_mouseFrame_DragAndDrop inventorySlot)
        {
            dmAudio.PlayUIFX("ui_failure");
            dmUtilities.theGame.theInput.StopMouseDragItemMode();
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// The failure sound is played, but the result is still ActionSuccess and the drag simply
        /// ends.
        /// </summary>
        public EHotbarInteractResult OnDroppedByMouseIntoPaperDoll(ui_mouseFrame_DragAndDrop dollSlot)
        {
            dmAudio.PlayUIFX("ui_failure");
            dmUtilities.theGame.theInput.StopMouseDragItemMode();
            return EHotbarInteractResult.ActionSuccess;
        }

        /// <summary>
        /// Every power reports -1 rather than a stack count.
        /// </summary>
        public int GetHotbarDisplayQuantity()
        {
            return -1;
        }

        public void PlayPickupSFX()
        {
            dmAudio.PlayUIFX("pickup_papers");
        }
        #endregion

        #region IHotbarable implement

        public string GetHotbarableName()
        {
            return strPowerName;
        }
        #endregion

        #region ITooltippable implement
        /// <summary>
        /// The tooltip icon is the hotbar sprite in its Color condition, which also moves the
        /// shared sprite's xLoc to that condition's cell.
        /// </summary>
        public dmSprite GetTooltipSprite()
        {
            return GetHotbarSprite(EHotbarableSpriteCondition.Color);
        }
        public string GetTooltipTitle()
        {
            return strPowerName;
        }
        /// <summary>
        /// Goes through GetPowerTooltip, so it shares that method's per-archetype cache.
        /// </summary>
        public string GetTooltipMainText()
        {
            return GetPowerTooltip();
        }
        public string GetTooltipFlavorText()
        {
            return strFlavorText;
        }
        #endregion

        /// <summary>
        /// With no hero loaded this power is returned as is; otherwise the hero's own copy, or the
        /// default the hero chooses, is returned.
        /// </summary>
        public dmSpecialPower GetSpecialPowerFromData()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            if (theHero == null)
            {
                return this;
            }
            else
            {
                return theHero.GetSpecialPowerOrUseDefault(this);
            }
        }

        public String GetErrorStringForUseByHero()
        {
            return "";
        }
    }
}
