/*
 * Enemy charge scripts and a slime clone script. Both dashing charge entry points forward to
 * EnemyDashingCharge, differ only in the smoke flag, and store its result in bScriptSucceeded.
 * EnemyDashingCharge picks a landing spot up to five tiles out, along the direction to the target
 * or one of its two neighbors. It resolves melee attacks on every non-friendly creature on the ray
 * tiles, and only then moves the dasher, attaching the attack records to the dash effect. The
 * clone script spawns a half-health copy of the caster at its position and jumps it into an
 * adjacent free tile.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

//special scripts for various non-player characters

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        #region Bandit
        //special script for Bandit boss: Dashing Charge

        //enemy version of dashing charge
        public object dmscript_dashing_charge_enemy_01(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature theDasher = (dmCreature)invoker;

            if (theDasher == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            float fMaxHitTime;
            // Passes false for bLeaveSmoke; the _02 variant below is identical apart from passing
            // true.
            bScriptSucceeded = EnemyDashingCharge(theDasher, endLoc, false, out fMaxHitTime);

            return bScriptSucceeded;

        }

        //enemy version of dust cloud enchanced version of dashing charge
        public object dmscript_dashing_charge_enemy_02(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {

            dmCreature theDasher = (dmCreature)invoker;

            if (theDasher == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            

            float fMaxHitTime;
            bScriptSucceeded = EnemyDashingCharge(theDasher, endLoc, true, out fMaxHitTime);

            return bScriptSucceeded;

        }

        public bool EnemyDashingCharge(dmCreature dasher, LocValue targetDashLoc, bool bLeaveSmoke, out  float fDashTime)
        {
            // Zero is the dash time reported on every failure path.
            fDashTime = 0;

            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            if (theLevel == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            if (theLevel.GetTile(targetDashLoc) == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // Direction from the dasher to the target location. The charge runs along this heading
            // rather than to the target tile itself.
            CompassDirection dashDir = dmUtilities.GetDirectionFrom(dasher.Location, targetDashLoc);

            LocValue dashDest = new LocValue(0, 0);
            LocValue throwaway;

            // calculate where this dude is going to end up.
            Vector2 dashVector;
            int counter = 0;
            CompassDirection curTestDir = dashDir;
            bool bLocFound = false;
            // Up to three headings are tried: the direct one, then the next direction index, then
            // the previous one, each wrapped modulo CD_MAX. A heading is rejected when line
            // movement of up to 5 would leave the dasher in place or stop exactly on the target
            // tile.
            while (counter < 3 && !bLocFound)
            {
                dashVector = dmUtilities.GetVectorFromCompassDirection(curTestDir);
                LocValue outDestination;
                dmUtilities.CalculateLineMovement(dasher, dashVector, 5, out outDestination, out throwaway, true);
                dashDest = outDestination;

                if (dashDest == dasher.Location || dashDest == targetDashLoc)
                {
                    //try one of the adjacent directions as a little fudge factor
                    counter++;
                    if (counter == 1)
                        curTestDir = (CompassDirection)((int)(dashDir + 1) % (int)CompassDirection.CD_MAX);
                    else if (counter == 2)
                        curTestDir = (CompassDirection)(((int)dashDir + (int)CompassDirection.CD_MAX - 1) % (int)CompassDirection.CD_MAX);
                }
                else
                {
                    bLocFound = true;
                }
            }


            
            // All three headings were rejected, so there is no movement and no attack, and
            // fDashTime stays 0.
            if (!bLocFound)
            {
                return false;
            }

            List<int> dashTiles = new List<int>();
            dmRay dashRay = theGame.GetRay("targeting_ray");
            // Tiles between the dasher and the chosen destination, with range 5; these decide who
            // gets hit.
            List<int> hitTiles = dashRay.CalculateTilesInRay(dasher.Location, dashDest, 5, 0, true, false, null);


            // find creatures in our range
            
            List<dmAttackRecord> myVictims = new List<dmAttackRecord>();

            foreach (int tile in hitTiles)
            {

                foreach (dmActor a in theLevel.GetTile(tile).ContainedObjects())
                {
                    // Skips the dasher and non-creatures, and attacks any creature for which
                    // IsFriendOf the dasher's allegiance is false.
                    if (a != dasher && a is dmCreature)
                    {
                        dmCreature theCreature = (dmCreature)a;
                        if (!theCreature.IsFriendOf(dasher.strMyAllegiance))
                        {
                            dmAttackRecord record = new dmAttackRecord();
                            record.attackerActor = dasher;
                            record.defenderActor = theCreature;
                            // Attack outcomes are rolled before the dasher moves, and the records
                            // are held until the dash effect exists.
                            dmUtilities.CreatureVsCreatureAttack(dasher, theCreature, record, true, null, this, DamageTypes.DMG_MELEE);
                            myVictims.Add(record);

                        }
                    }
                }
            }

            // A charge that would hit nobody is cancelled before any movement or sound.
            if (myVictims.Count == 0)
            {
                //miss
                return false;
            }

            // Straight-line distance to the destination divided by 16. An offset of (3, 4) gives 5
            // / 16 = 0.3125.
            fDashTime = ((Vector2)(dasher.Location - dashDest)).Length() / 16.0f;
            dmAudio.PlayFX("shield_rush_dash");
            dmParticleEffect dashEffect = dmUtilities.CreatureSpecialMovement(dasher, theLevel.GetTile(dashDest), (float)12, theGame, SpecialMovementType.Dash, true, true, dasher, false);
            foreach (dmAttackRecord record in myVictims)
            {
                if (dashEffect != null)
                {
                    // Each record becomes a payload on the dash effect. If CreatureSpecialMovement
                    // returned null, no payload is attached.
                    dashEffect.AddPayloadToDeliver(record);
                }
            }
            return true;
        }
        #endregion

        #region Slime
        //Spawn Clones: Based on Summon Creature
        public object dmscript_spawn_clones(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;

            dmGame theGame;
            dmDungeonLevel theLevel;
            dmCreature theCaster;

            if (!GetGameLevelAndCaster(out theGame, out theLevel, out theCaster, invoker))
            {
                return false;
            }
            // Rejects both an invalid result and the caster's own tile, so the clone always lands
            // somewhere else.
            LocValue spawnLocation = theLevel.FindClearSpaceAdjacentTo(theCaster.Location, false,true);

            if (!spawnLocation.IsValid() || spawnLocation == theCaster.Location)
            {
                return false;
            }
            WorldTile spawnTile = theLevel.GetTile(spawnLocation);


            // spawn a duplicate on the surface
            dmMonster summonedMonster = theGame.SpawnActorFromArchetype(theCaster.ArchetypeName) as dmMonster;
            if (summonedMonster == null)
            {
                return false;
            }
            // Halves the spawned monster's maximum health and sets health to match, so the clone
            // starts full at the halved maximum.
            summonedMonster.maxHealth = summonedMonster.maxHealth / 2;
            summonedMonster.health = summonedMonster.maxHealth;
            summonedMonster.Name = "Spawn of " + theCaster.Name;

            // Starts on the caster's tile, so the jump below carries the clone out of the caster
            // toward spawnTile.
            summonedMonster.Location = theCaster.Location;
            summonedMonster.bNoDropNoXP = true;


            //jump to end position
            dmParticleEffect summonedJumpParticle;
            // A jump at speed 36 carries the clone to the adjacent tile found earlier.
            summonedJumpParticle = dmUtilities.CreatureSpecialMovement(summonedMonster, spawnTile, (float)36, theGame, SpecialMovementType.Jump, true, summonedMonster, false);

            dmAudio.PlayFX("monster_attack_slime");
            bScriptSucceeded = true;
            return true;
        }
        #endregion

    }
}
