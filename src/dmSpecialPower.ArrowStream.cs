/*
 * Enemy special scripts for a melee-and-dash attack and an arrow stream. Each attack script
 * resolves game, level, attacker, tile and target through GetGameLevelCasterAndTarget, stops with
 * false if any of them is missing, and then resolves hits with CreatureVsCreatureAttack. The arrow
 * stream fires eight staggered projectiles, and each one carries its attack record as a payload.
 * When the projectile archetype is the bone variant, the last projectile names
 * apply_bone_stream_bleed as its end script. dmscript_apply_bone_stream_bleed then turns that into
 * a bleed built from the invoker's ranged damage.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        // All the random scripts that have no real place somewhere else

        #region Arachnefiend mini ability
        public object dmscript_enemy_attack_and_dash(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Cleared first so that any early return leaves the power marked as failed; only the
            // final path sets it true.
            bScriptSucceeded = false;
            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            dmCreature theAttacker = null;
            WorldTile theTile = null;
            dmCreature theDefender = null;

            // Fills the five locals from the invoker and endLoc. The return value is ignored here,
            // so the null check below covers each local instead.
            GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref theTile, ref theAttacker, ref theDefender, invoker, endLoc);
            if (theAttacker == null || theLevel == null || theTile == null || theDefender == null)
            {
                return false;
            }

            dmAttackRecord record = new dmAttackRecord();
            record.attackerActor = theAttacker;
            record.defenderActor = theDefender;
            // The melee swing is resolved before any movement, so the dash happens whether it hit
            // or missed.
            dmUtilities.CreatureVsCreatureAttack(theAttacker, theDefender, record, false, null, this, DamageTypes.DMG_MELEE);

            //Find a direction to dash
            CompassDirection dir = dmUtilities.GetDirectionFrom(theAttacker.Location, theDefender.Location);
            // The first candidate is the neighbor in the defender's direction, which the defender
            // itself may be standing on.
            WorldTile dashTile = theLevel.GetTileNeighbor(theTile, dir);

            int dirCounter = 0;
            bool bFound = dashTile != null && !dashTile.bClipped && !dashTile.IsWall() && dashTile.GetBlockingActorFromContainedObjects() == null;

            // Rotates one direction at a time, wrapping CD_MAX back to CD_N, for at most 8 extra
            // tries. A usable tile must exist, must not be clipped or a wall, and must hold no
            // blocking actor.
            while (dirCounter < 8 && bFound == false)
            {
                dir++;
                if (dir == CompassDirection.CD_MAX)
                {
                    dir = CompassDirection.CD_N;
                }
                dashTile = theLevel.GetTileNeighbor(theTile, dir);
                bFound = dashTile != null && !dashTile.bClipped && !dashTile.IsWall() && dashTile.GetBlockingActorFromContainedObjects() == null;
                dirCounter++;
            }

            if (bFound)
            {
                //SPD of 12
                dmUtilities.CreatureSpecialMovement(theAttacker, dashTile, 12, theGame, SpecialMovementType.Dash, true, true, theAttacker, false);
            }
            // Reports success even when no open tile was found, because the attack has already
            // happened.
            bScriptSucceeded = true;

            return true;
        }
        #endregion

        #region Wolf Archer and Archer Troupe Mini Special
        public object dmscript_enemy_arrow_stream(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            dmCreature theAttacker = null;
            WorldTile theTile = null;
            dmCreature theDefender = null;

            GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref theTile, ref theAttacker, ref theDefender, invoker, endLoc);
            if (theAttacker == null || theLevel == null || theTile == null || theDefender == null)
            {
                return false;
            }

            // Faces the attacker toward the target; a target in the same column counts as being to
            // the right.
            if (theDefender.Location.X < theAttacker.Location.X)
            {
                theAttacker.bFacingRight = false;
            }
            else
            {
                theAttacker.bFacingRight = true;
            }

            // Figure out how fast we need to fire.
            float timeDelay = 0;
            // Falls back to the arced arrow archetype when no tag values are set. The first tag
            // picks the projectile for every shot.
            if (strTagValues == null || strTagValues.Count == 0)
            {
                strTagValues = new List<string>();
                strTagValues.Add("particle_arced_arrow");
            }

            bool hadSuccessfulHit = false;
            // Eight shots, each with its own attack record that is rolled now and carried by its
            // projectile as a payload.
            for (int unused = 0; unused < 8; unused++)
            {
                dmAttackRecord record = new dmAttackRecord();
                record.attackerActor = theAttacker;
                record.defenderActor = theDefender;
                record.fDefenderShake = 0.1f;

                dmParticleEffect theParticle = theGame.SpawnParticleEffectFromArchetype(strTagValues[0]);
                theParticle.destination = theDefender.Location;
                theParticle.Location = theAttacker.Location;
                
                dmUtilities.CreatureVsCreatureAttack(theAttacker, theDefender, record, true, null, this, DamageTypes.DMG_RANGED);

                // Remembers whether any shot so far has hit; the bone bleed on the final shot
                // depends on this.
                if (record.hitResult == PayloadHitResult.hit)
                {
                    hadSuccessfulHit = true;
                }

                // Each shot starts after the previous one, plus 0.05 and a random share of 0.15.
                // With RandomDouble at 0.5 the gap is 0.05 + 0.075 = 0.125.
                theParticle.SetStartDelay(timeDelay, false);
                timeDelay = timeDelay + .05f + (float) (dmUtilities.RandomDouble() * .15);

                theParticle.fDestDrift = .50f;
                theParticle.AddPayloadToDeliver(record);
               
                theParticle.strFxOnLaunch = "weapon_bow_fire";
                theParticle.strFxOnHitTarget = "weapon_arrow_hit";
                theParticle.rotateSpeed = 720 + (200 * dmUtilities.RandomDouble());

                // Only the eighth bone projectile carries the bleed script, with invoker and
                // target, and only after at least one hit.
                if (strTagValues[0] == "particle_arced_bone" && unused == 7 && hadSuccessfulHit)
                {
                    theParticle.script_runOnEnd = "apply_bone_stream_bleed";
                    theParticle.script_actorInvoker = theAttacker;
                    theParticle.script_actorTarget = theDefender;
                }

            }




            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_apply_bone_stream_bleed(dmActor a, dmActor b, dmParticleEffect p)
        {
            // Both casts yield null for other actor types, and nothing happens unless both
            // succeed. The script always returns true.
            dmMonster theInvoker = a as dmMonster;
            dmCreature theTarget = b as dmCreature;
            if (theInvoker!= null)
            {
                if (theTarget != null)
                {
                    dmStatusEffect theEffect = theTarget.AddNewStatusEffect("bonestream_bleed", theInvoker);
                    if (theEffect != null)
                    {
                        // Replaces the archetype's recurring damage with a single bleed entry.
                        theEffect.RecurringDamage.Clear();
                        int aver = 0;
                        for (int i = 0; i < theInvoker.rangedAttacks.Count; i++)
                        {
                            aver += theInvoker.rangedAttacks[i].GetAverageDamage().iAmountOfDamage;
                        }
                        // The sum of average damage over all ranged attacks is divided by 3. Two
                        // attacks averaging 12 and 9 give 21 / 3 = 7 bleed.
                        aver /= 3;

                        theEffect.RecurringDamage.Add(new dmDamageModifier("bleed," + aver.ToString()));
                    }
                }
            }

            return true;
        }
        #endregion

    }
}
