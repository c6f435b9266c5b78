/*
 * Assorted enemy powers, plus a helper for one-off status effects. The meteor impact reads its
 * radius, damage, decal and summon settings from the caster's script variables. The heat ray finds
 * an enemy on the target tile, traces a ray to it and attacks every creature on the ray, picking
 * damage type, amount and visuals from the caster's archetype and script variables. The storm
 * driver jumps the invoker next to a distant target and melees everything around it. The Bogart
 * script either tosses a nearby deadpulse to the player or shatters it, and the crypt shield
 * scripts add their shield through AddStatusEffectIfNotExists only when it is not already present.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        #region generic effects

        //A bunch of misc monster scripts start here.
        public object dmscript_enemy_meteor_impact_damage(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame;
            dmDungeonLevel theLevel;
            dmCreature theCaster;

            if (!GetGameLevelAndCaster(out theGame,out theLevel, out theCaster, invoker))
            {
                bScriptSucceeded = false;
                return false;
            }

            int iMeteorRange = 0;
            // A missing or unparsable meteorrange leaves the range at 0.
            int.TryParse(theCaster.GetScriptVar("meteorrange"), out iMeteorRange);
            // Victims are gathered around the impact point endLoc, not around the caster.
            List<dmCreature> listVictims = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, iMeteorRange);

            //attack vicitms with the damage
            dmDamageModifier damage = new dmDamageModifier(theCaster.GetScriptVar("meteordamage"));
            foreach (var v in listVictims)
            {
                dmAttackRecord record = new dmAttackRecord();
                record.attackerActor = theCaster;
                record.defenderActor = v;
                dmUtilities.CreatureVsCreatureAttack(theCaster, v, record, false, null, this, DamageTypes.DMG_SPELL, damage);
            }

            // Decals are drawn unless no_meteor_decals is exactly true.
            if (theCaster.GetScriptVar_String("no_meteor_decals") != "true")
            {
                DrawMeteorCraterDecals(endLoc, theLevel);
            }

            string strSummonOnImpact = theCaster.GetScriptVar_String("meteorsummononimpact");
            if (!string.IsNullOrEmpty(strSummonOnImpact))
            {
                // The summoned actor is placed at the impact location and registered in that
                // tile's contained objects.
                dmActor newActor = theGame.SpawnActorFromArchetype(strSummonOnImpact);
                newActor.Location = endLoc;
                theLevel.GetTile(endLoc).AddObjectToContainedList(newActor);
            }


            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_enemy_heat_ray_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            wgWorldData theLevel = dmUtilities.theGame.theCurrentLevel;
            WorldTile endTile = theLevel.GetTile(endLoc);

            if (endTile == null)
            {
                bScriptSucceeded = false;
                // Every exit from this script returns null; success is reported only through
                // bScriptSucceeded.
                return null;
            }

            dmCreature theCaster = (dmCreature)invoker;
            // The target must be an enemy standing on endLoc; if there are several, the last one
            // in the tile's list is used.
            dmCreature lastHitEnemy = null;

            //Try to find the enemy at the target square, if any
            foreach (dmActor a in endTile.ContainedObjects())
            {
                if (a is dmCreature)
                {
                    dmCreature c = (dmCreature)a;
                    if (c.IsEnemyOf(theCaster.strMyAllegiance))
                        lastHitEnemy = c;
                }
            }

            if (lastHitEnemy == null)
            {
                //no targets
                bScriptSucceeded = false;
                return null;
            }

            List<int> hitTiles = new List<int>();
            // Asks for a ray of length 12 that reaches this enemy and fills hitTiles with the
            // tiles it crosses; null means no such ray exists.
            dmRay currentRay = dmUtilities.GetRayThatHitsSpecificTarget(theCaster, lastHitEnemy, 12, 2, true, ref hitTiles);

            if (currentRay == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            //might get set to actors in rays
            bool bStarlightDamage = false; //Master Catastrophus Heat ray hits really hard and uses starlight
            bool bDreadDamage = false;

            // Default amounts: the solar string serves only the starlight branch, and the dread
            // string serves both the purple and the fire branch.
            string solarHeatDamageString = "10d6+360";
            string dreadHeatDamageString = "10d6+120";
            

            int iBonusDamage = theCaster.GetGloryDamageBonus();

            //Catastrophus heat damage can potentially be much higher
            if(iBonusDamage > 150)
            {
                // Above a glory bonus of 150, the bonus itself replaces the dread and fire amount
                // as a flat value; a bonus of 200 yields the string 200.
                dreadHeatDamageString = iBonusDamage.ToString();
            }

            // An archetype name containing catastrophus forces starlight at the default 10d6+360.
            // Otherwise starray switches to starlight with the glory bonus as the amount, and
            // dreadray switches to purple. They are checked in that order, so the first match
            // wins.
            if (invoker.ArchetypeName.Contains("catastrophus"))
            {
                bStarlightDamage = true;
            }
            else if (theCaster.GetScriptVar("starray") == "true")
            {
                bStarlightDamage = true;
                solarHeatDamageString = theCaster.GetGloryDamageBonus().ToString();
            }
            else if (theCaster.GetScriptVar("dreadray") == "true")
            {
                bDreadDamage = true;
            }
            


            foreach (int iTile in hitTiles)
            {
                // Iterates a copy of each tile's contents, converted to actors, so changes to the
                // tile during the attacks do not disturb the loop.
                List<dmActor> theTileActors = theLevel.GetTile(iTile).CopyContainedObjects().ConvertAll(o => (dmActor)o);
                foreach (dmActor a in theTileActors)
                {
                    // Every creature on the ray except the caster is attacked, whatever its
                    // allegiance.
                    if (a != theCaster && a is dmCreature)
                    {
                        dmCreature theCreature = (dmCreature)a;

                        //Make the attack
                        dmAttackRecord record = new dmAttackRecord();
                        record.attackerActor = theCaster;
                        record.defenderActor = theCreature;
                        
                        //Do the full damage against any target hit.
                        dmDamageModifier damage = null;
                        if (bStarlightDamage)
                        {
                            //use starlight damage instead, monsters are immune
                            damage = new dmDamageModifier(DamageTypes.DMG_STARLIGHT);
                            damage.strAddedDamage = solarHeatDamageString;
                        }
                        else if (bDreadDamage)
                        {
                            damage = new dmDamageModifier(DamageTypes.DMG_PURPLE);
                            damage.strAddedDamage = dreadHeatDamageString;
                        }
                        else
                        {
                            damage = new dmDamageModifier(DamageTypes.DMG_FIRE);
                            damage.strAddedDamage = dreadHeatDamageString;
                        }

                        // The attack itself is typed as spell damage, and the chosen modifier adds
                        // the ray's amount.
                        dmUtilities.CreatureVsCreatureAttack(theCaster, theCreature, record, false, null, this, DamageTypes.DMG_SPELL, damage);
                    }
                }
            }

            // Ray color, impact emitter and sound follow the damage choice: sky blue for
            // starlight, dark magenta for dread, orange red for fire.
            if(bStarlightDamage)
            {
                TurnRayIntoHeatRay(currentRay, Microsoft.Xna.Framework.Color.LightSkyBlue, "emitter_charge_cyriro", "light_explosion_emitter_silent", "magic_starlight_charge");
            }
            else if (bDreadDamage)
            {
                TurnRayIntoHeatRay(currentRay, Microsoft.Xna.Framework.Color.DarkMagenta, "emitter_charge_cyriro", "purple_explosion_emitter_silent", "magic_purple_charge");
            }
            else
            {
                TurnRayIntoHeatRay(currentRay, Microsoft.Xna.Framework.Color.OrangeRed, "emitter_charge_cyriro", "explosion_emitter_silent", "magic_fire_charge");
            }

            bScriptSucceeded = true;
            return null;

            
            

            
        }

        public object dmscript_storm_driver_enemy(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            if (theLevel == null || invoker == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // Within three tiles by flat distance the jump is skipped and the power fails.
            if (invoker.Location.FlatTileDistanceFrom(endLoc) <= 3)
            {
                //we are too close to move, or the target is dead.
                bScriptSucceeded = false;
                return null;
            }


            WorldTile curTile = theLevel.GetTile(invoker.Location);
            WorldTile victimTile = theLevel.GetTile(endLoc);
            WorldTile landTile = null;
            // Starts from a random direction. The loop advances before testing, so the first tile
            // checked is one past that start, and each direction is tried once with wraparound.
            CompassDirection landDir = (CompassDirection)(dmUtilities.RandomInt() % (int)CompassDirection.CD_MAX);
            //Look for a a nice landing spot relative to where the player landed.
            for (int dirCounter = 0; dirCounter < (int)CompassDirection.CD_MAX; dirCounter++)
            {
                landDir++;
                if (landDir >= CompassDirection.CD_MAX)
                    landDir = CompassDirection.CD_N;
                WorldTile testTile = theLevel.GetTileNeighbor(victimTile, landDir);

                // A landing tile must be a non-wall, empty neighbor of the target tile that the
                // invoker's current tile has line of sight to. The first one found ends the
                // search.
                if (testTile != null && !testTile.IsWall() && testTile.IsEmpty() && theLevel.LineOfSightBetween(curTile.Location, testTile.Location))
                {
                    //Finally a spot we can use!
                    landTile = testTile;
                    break;
                }
            }

            if (landTile == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // spawn a cool emitter
            theGame.SpawnEmitterFromArchetype("whirling_sword_emitter_storm_driver").SetAnchorActor(invoker);

            // do a special movement to where we are going to land
            dmParticleEffect destEffect = dmUtilities.CreatureSpecialMovement(invoker, landTile, 128, theGame, SpecialMovementType.Jump, true, invoker, false);

            // now range attack any surrounding enemies
            dmCreature creature = invoker as dmCreature;

            // face the direction of the strike
            if (invoker.Location.X < endLoc.X)
                invoker.bFacingRight = true;
            else if (invoker.Location.X > endLoc.X)
                invoker.bFacingRight = false;

            // sorry pet birds, no friendly fire
            bool bPlayerBird = invoker is dmPetBird;

            if (creature != null)
            {
                dmWeapon weapon = null;

                // The right-hand item, if present, is cast to dmWeapon and used for the strikes;
                // otherwise the weapon argument stays null.
                if (creature.equippedItems[(int)ESlot.ES_RightHand] != null)
                    weapon = (dmWeapon)creature.equippedItems[(int)ESlot.ES_RightHand];

                // Everyone in line of sight within one tile of the target location is a candidate.
                List<dmCreature> listVictims = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, 1);
                if (listVictims != null)
                {
                    foreach (dmCreature defender in listVictims)
                    {
                        // Pet birds only strike enemies of their allegiance; other invokers strike
                        // every creature in range except themselves.
                        if (defender != invoker && defender != null && (!bPlayerBird || defender.IsEnemyOf(creature.strMyAllegiance)))
                        {
                            dmAttackRecord record = new dmAttackRecord();
                            record.attackerActor = creature;
                            record.defenderActor = defender;
                            dmUtilities.CreatureVsCreatureAttack(creature, defender, record, true, weapon, null, DamageTypes.DMG_MELEE);
                            // With a jump effect, the record rides it as a payload. For non-birds,
                            // a slash emitter on the defender is also queued for the end of the
                            // effect.
                            if (destEffect != null)
                            {
                                destEffect.AddPayloadToDeliver(record);
                                if (invoker is dmPetBird)
                                {
                                    //pet birds do nothing special on hit,
                                    //other non-players attach the hitting emitter to the delayed appearance effect of the attacker
                                }
                                else
                                {
                                    destEffect.AddEmitterOnEnd("blade_slash_emitter", defender, 0);
                                }
                            }
                            else
                            {
                                if (invoker is dmPetBird)
                                {
                                    //pet birds do nothing special on hit,
                                    //other non-players attach the hitting emitter to the delayed appearance effect of the attacker
                                }
                                else
                                {
                                    dmEmitter particle = theGame.SpawnEmitterFromArchetype("blade_slash_emitter");
                                    particle.endLocation = defender.Location;
                                    particle.Location = creature.Location;
                                }
                                // Without a jump effect the hit is delivered right away, after any
                                // slash emitter has been spawned.
                                record.DeliverPayload(theGame);
                            }
                        }
                    }
                }
            }

            bScriptSucceeded = true;
            return true;
        }

        //bogart special move
        public object dmscript_bogart_deadpulse(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            if (theLevel == null || invoker == null)
            {
                return null;
            }

            //find the deadpulse
            dmDeadpulse theDeadpulse = null;
            // Scans the 5 by 5 square around endLoc. The break only leaves one tile's object loop,
            // so a deadpulse on a later tile in the scan replaces an earlier one.
            for (int i = -2; i <= 2; i++)
            {
                for (int j = -2; j <= 2; j++)
                {
                    WorldTile candidateTile = theLevel.GetTile(endLoc.X + i, endLoc.Y + j);
                    if (candidateTile != null)
                    {
                        foreach (dmActor a in candidateTile.ContainedObjects())
                        {
                            if (a is dmDeadpulse)
                            {
                                theDeadpulse = (dmDeadpulse)a;
                                break;
                            }
                        }
                    }
                }
            }

            // With no deadpulse nearby it returns false, and bScriptSucceeded stays false.
            if (theDeadpulse == null)
                return false;
            
            //Ok, we have a valid deadpulse, and the caster is bogart.
            //if he's friendly, toss to the player, otherwise shatter
            dmCreature inCreature = invoker as dmCreature;
            // A caster friendly to allegiance_dungeonmans helps; any other caster shatters the
            // deadpulse.
            if(inCreature != null && inCreature.IsFriendOf("allegiance_dungeonmans"))
            {
                //bogart graciously helps the player.
                if (theDeadpulse.StandingOn(theGame.dungeonMans, theGame, Vector2.One))
                {
                    // This toss only happens when StandingOn is true for the player with
                    // Vector2.One. Otherwise nothing is thrown, yet the script still succeeds.
                    theGame.AddStringToLog("^5" + invoker.Name + "^7 helpfully tosses ^3" + theGame.dungeonMans.Name + "^7 a nearby Deadpulse!");


                    dmParticleEffect deadProjectile = theGame.SpawnParticleEffectFromArchetype("particle_arced_deadpulse");
                    deadProjectile.destination = theGame.dungeonMans.Location;
                    // The landing point is offset by 0.5 in Y from the player's location.
                    deadProjectile.destination.Y += .5f;
                    deadProjectile.Location = theDeadpulse.Location;

                }
                bScriptSucceeded = true;
                return true;

            }
            else
            {
                theGame.AddStringToLog("^5" + invoker.Name + "^7 chuckles maliciously while shattering a Deadpulse!");
                // Shattering is handed to dmscript_explode_deadpulse at the deadpulse's own
                // location, and its result becomes this script's result.
                return dmscript_explode_deadpulse(invoker, startLoc, theDeadpulse.Location);
            }
        }

        /// <summary>
        /// Returns false without any change when the caster already has an effect of that
        /// archetype; otherwise it adds the effect with the caster as source and returns true.
        /// </summary>
        public bool AddStatusEffectIfNotExists(dmCreature caster, string strStatusEffect )
        {
            bool foundExisting = false;
            foreach (dmStatusEffect e in caster.statusEffects)
            {
                if (e.ArchetypeName == strStatusEffect)
                {
                    foundExisting = true;
                }
            }

            if (foundExisting)
            {
                return false;
            }

            //Not found, add it
            caster.AddNewStatusEffect(strStatusEffect, caster);
            return true;
        }

        
        //Crypt Keeper shield generation script.
        public object dmscript_crypt_boss_shields_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame theGame = dmUtilities.theGame;
            dmCreature caster = (dmCreature)invoker;
            // Succeeds only when the shield was newly added; a caster that already has it reports
            // failure.
            if (AddStatusEffectIfNotExists(caster, "enemy_physical_shield_1") == true)
            {
                bScriptSucceeded = true;
            }

            
            return bScriptSucceeded;
        }

        //Crypt Ghost (and Crypt Keeper) shield generation script.
        public object dmscript_crypt_boss_shields_2(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame theGame = dmUtilities.theGame;
            dmCreature caster = (dmCreature)invoker;
            // The shield_2 archetype is checked independently of shield_1, so a caster can hold
            // both.
            if (AddStatusEffectIfNotExists(caster, "enemy_physical_shield_2") == true)
            {
                bScriptSucceeded = true;
            }

            
            return bScriptSucceeded;
        }


        #endregion
    }
}
