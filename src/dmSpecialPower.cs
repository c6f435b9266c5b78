/*
 * Holds special-power script handlers that read the current level and actors through
 * dmUtilities.theGame, spawn hazards, emitters, particles and status effects, and report their
 * outcome through bScriptSucceeded as well as the returned object. Several handlers chain
 * together. Power drive returns its particle, and the burning variant attaches an end script to
 * that particle. The bolt bounce modifier writes a target location into the caster's script vars,
 * and the 2020 bounce handler reads it back. The enemy bleeding arrow names
 * apply_bleedy_arrow_bleed as a post-delivery script. The temple boss handlers keep their counters
 * across turns in iStoredValues on this power.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Steamworks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace DungeonMans
{
    public partial class dmSpecialPower: dmGeneratorData, IHotbarable, ITooltippable
    {
        /// <summary>
        /// Drops a cave-in meteor attack on endLoc. With no current level it reports failure and
        /// returns null. A non-creature invoker still reports success, but nothing happens.
        /// </summary>
        public object dmscript_deliver_mining_cave_in(dmActor invoker, LocValue startLoc, LocValue endLoc) 
        {
            if (dmUtilities.theGame.theCurrentLevel == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmCreature c = invoker as dmCreature;
            if (c == null)
            {
                bScriptSucceeded = true;
                return true;
            }
            // Damage is three times the caster's average best-attack damage, passed to the meteor
            // as a string; an average of 12 gives "36", dealt as melee damage.
            int damage = c.GetAverageDamageNumberFromBestAttacks() * 3;
            this.CreateMeteorAttack(c, endLoc, 0, "emitter_blue_cave_in", damage.ToString(), DamageTypes.DMG_MELEE, 0, true);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Raises a short line of wall tiles next to the target's tile to cut it off. It picks the
        /// open cardinal-step neighbor farthest from the invoker, then converts a line through that
        /// neighbor that runs across the chosen direction. It fails when the helper cannot resolve
        /// game, level, tile, caster and target, or when no neighbor is usable.
        /// </summary>
        public object dmscript_create_wall_to_trap_player(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame theGame = null;
            dmDungeonLevel theLevel = null;

            dmCreature caster = null;
            dmCreature target = null;
            WorldTile tile = null;
            if (GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref tile, ref caster, ref target, invoker, endLoc) == false)
            {
                return false;
            }

            // Candidates must be strictly farther than the best so far, starting from 0. A
            // neighbor standing exactly on the invoker's location is never chosen, and on equal
            // distances the earlier direction wins.
            float max_distance = 0;
            WorldTile best_option_tile = null;
            CompassDirection best_option_direction = CompassDirection.CD_MAX;
            // Stepping by 2 from CD_N visits every other compass value, and best_option_direction
            // is later compared only against CD_E and CD_W.
            for (CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_MAX; dir += 2)
            {
                WorldTile testTile = theLevel.GetTileNeighbor(tile, dir);
                if (testTile == null)
                {
                    continue;
                }
                if (testTile.bClipped == true)
                {
                    continue;
                }
                if (testTile.IsWall())
                {
                    continue;
                }
                // Squared distance is enough for picking the farthest candidate, because squaring
                // keeps the order of distances.
                int distance = testTile.Location.SquareDistanceFrom(invoker.Location);
                if (distance > max_distance)
                {
                    max_distance = distance;
                    best_option_tile = testTile;
                    best_option_direction = dir;
                }
            }

            if (best_option_tile == null)
            {
                return false;
            }
            LocValue start = best_option_tile.Location;
            LocValue end = best_option_tile.Location;
            Vector2 walk;
            // A neighbor to the east or west gives a vertical line along Y, and any other gives a
            // horizontal line along X, so the wall lies across the approach direction.
            if (best_option_direction == CompassDirection.CD_E || best_option_direction == CompassDirection.CD_W)
            {
                start.Y -= 3;
                end.Y += 3;
                walk = new Vector2(0, 1);
            }
            else
            {
                start.X -= 3;
                end.X += 3;
                walk = new Vector2(1, 0);
            }

            // The walk stops when walk_tile equals end, so end itself is excluded. For a best tile
            // at X=10 the converted X values are 7 through 12, six tiles.
            LocValue walk_tile = start;
            while (walk_tile != end)
            {
                // Leaving the level bounds ends the whole line rather than skipping one tile, so a
                // wall near an edge comes out shorter.
                if (!theLevel.CoordinatesInBounds(walk_tile.X, walk_tile.Y))
                {
                    break;
                }
                WorldTile convert_tile = theLevel.GetTile(walk_tile);
                // The position advances before any of the skip checks below, so each continue
                // still moves on to the next tile.
                walk_tile += walk;
                if (convert_tile == null)
                {
                    continue;
                }
                if (convert_tile.bClipped == true)
                {
                    continue;
                }
                if (convert_tile.IsWall())
                {
                    continue;
                }

                // Treasure is tossed toward the target and removed, and coins go to the hero and
                // are removed. Other actors are hidden and stop blocking entry so the tile can
                // become wall. A creature anywhere on the tile stops the loop and leaves the tile
                // unchanged, though objects handled before it in the loop have already been dealt
                // with.
                bool bDoNotChange = false;
                var contains = convert_tile.ContainedObjects();
                foreach (dmObject obj in contains)
                {
                    dmTreasure t = obj as dmTreasure;
                    if (t != null)
                    {
                        dmItem item = t.containedItem;
                        dmUtilities.TossLoot(t.Location, target.Location, item, false);
                        t.RemoveMeFromGame(theGame);
                    }
                    else if (obj is dmCoins)
                    {
                        theGame.dungeonMans.PickupCoins(obj as dmCoins);
                        obj.RemoveMeFromGame(theGame);
                    }
                    else if (obj is dmCreature)
                    {
                        bDoNotChange = true;
                        break;
                    }
                    else
                    {
                        dmActor o = obj as dmActor;
                        if (o != null)
                        {
                            o.bDontDrawMe = true;
                            o.bBlockTileEntry = false;
                        }
                    }
                }
                if (bDoNotChange)
                {
                    continue;
                }
                // One random delay between 0 and 0.5 is used for both the impact emitter and the
                // tile change, so each tile's effect and its conversion start together while tiles
                // pop up at staggered times.
                float delay = ((float)dmUtilities.RandomDouble()) * 0.5f;

                {
                    dmEmitter e = theGame.SpawnEmitterFromArchetype("blunt_impact_emitter_noshake");
                    e.Location = convert_tile.Location;
                    e.SetStartDelay(delay);
                }

                theGame.PrepareDelayedTileChangeEvent(convert_tile.Location, TerrainType.TT_WALL, delay, null, "break_wall");


            }            

            bScriptSucceeded = true;
            return true;
        }


        /// <summary>
        /// Heavy armor set hook that shrinks each incoming hit based on how many hits the defender
        /// has taken this turn. The per-turn counter lives in a defender script var flagged to
        /// clear at end of turn. The current hit counts itself, so even the first hit is reduced.
        /// </summary>
        public object dmscript_t5_heavy_set_on_take_hit(dmCreature attacker, dmCreature defender, DamageData incomingDamage, dmWeapon attackWeapon, dmAttackRecord payload)
        {
            if (attacker == null || defender == null)
            {
                return incomingDamage;
            }           
            int hits = defender.GetScriptVar_Int("t5_heavy_set_hits_this_turn");
            hits += 1;
            defender.SetScriptVar_Int("t5_heavy_set_hits_this_turn", hits, dmScriptVar.EVarFlags_Action.action_clearatendofturn);
            float reduction = 0.05f * hits; //5 percent per hit
            if (reduction > .3f)
            {
                reduction = 0.3f; //max damage cut of 30%
            }
            // The cut is truncated to int. A 50-damage fourth hit loses 10 and deals 40, a seventh
            // hit is held at the cap, and a 7-damage first hit loses (int)0.35 = 0.
            incomingDamage.iAmountOfDamage -= (int)(incomingDamage.iAmountOfDamage * reduction);
            return incomingDamage;
        }

        /// <summary>
        /// Medium armor set hook that looks for melee among the damage entries of the attack
        /// record; a single melee entry is enough to clear strain on all of the defender's powers.
        /// </summary>
        public object dmscript_t5_medium_set_on_take_hit(dmCreature attacker, dmCreature defender, dmAttackRecord a)
        {
            bool isMelee = a.damageToDefender.Any(dd => dd.typeOfDamage == DamageTypes.DMG_MELEE);
            if (isMelee)
            {
                defender.specialPowers.ForEach(p => p.ClearStrain(defender)); //clear strain on every power if hit with a melee
            }
            return true;
        }

        public object dmscript_t5_medium_set_on_dodge(dmCreature attacker, dmCreature defender, dmAttackRecord a)
        {
            // Collects the defender's powers whose iCooldownRounds is above zero and picks one by
            // RandomInt modulo the count; with none on cooldown, nothing changes.
            List<dmSpecialPower> onCooldown = defender.specialPowers.FindAll(p => p.iCooldownRounds > 0);
            if (onCooldown?.Count == 0)
            {
                return true;
            }            
            onCooldown[dmUtilities.RandomInt() % onCooldown.Count].ReduceStrain(defender, 1); //reduce strain by one on a random power on cooldown
            return true;
        }

        /// <summary>
        /// Light armor set hook that grants an absorb shield when a hit is evaluated. It does
        /// nothing if any status effect already has shield remaining, or while the recharge timer
        /// effect is present. Adding that timer right after the shield keeps the shield from
        /// re-triggering until the timer is gone.
        /// </summary>
        public object dmscript_t5_light_set_evaluate_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            if (defender == null)
            {
                return true;
            }
            bool bCurrentlyShielded = defender.statusEffects.Any(se => se.iAbsorbShieldRemaining > 0);
            if (bCurrentlyShielded == true)
            {                
                return true;
            }
            bool bIsRecharging = defender.statusEffects.Any(se => se.ArchetypeName == "t5_light_recharge_timer");
            if (bIsRecharging == true)
            {
                return true;
            }
            // The new shield starts at half of its maximum absorb, with integer division, so a max
            // of 25 yields 12.
            var stat = this.PlayerApplyLightArmorShield(defender, "light_armor_physical_shield", CastPhysicalBlowout);
            stat.iAbsorbShieldRemaining = stat.iAbsorbShieldMax / 2;
            defender.AddNewStatusEffect("t5_light_recharge_timer", defender);
            return true;
        }
        /// <summary>
        /// Per-turn temple boss AI. Without the temple_boss_battle_effect status it hands off to
        /// the non-immune routine and returns that result. With the status it may teleport, or it
        /// may throw a sawblade wall at the hero. It casts invoker to dmMonster and the current
        /// level to dmDungeonLevel_Temple.
        /// </summary>
        public object dmscript_temple_boss_behavior(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmMonster boss = (dmMonster)invoker;
            dmDungeonLevel_Temple theLevel = (dmDungeonLevel_Temple)theGame.theCurrentLevel;
            theLevel.GetBossRoom();
            bool bInBossVulnerableForm = false;
            foreach (dmStatusEffect se in boss.statusEffects)
            {
                if (se.ArchetypeName == "temple_boss_battle_effect")
                {
                    bInBossVulnerableForm = true;
                }
            }
            if (!bInBossVulnerableForm)
            {
                return this.BossBehaviorWhileNotImmune(boss, theLevel);
            }
            // iStoredValues[0] counts rounds since the last teleport and is shared with the
            // non-immune routine, so rounds spent in either form add to the same count.
            iStoredValues[0]++;
            int rounds_since_teleport = iStoredValues[0];
            //chance to teleport, increases with number of turns since last teleport
            if (rounds_since_teleport > 4)
            {
                // Teleport is considered only from the fifth round on, when the 1d20 result must
                // be below the round count. At round 5 that needs a roll under 5, and the chance
                // grows each round until a teleport resets the counter. The method returns true
                // even when the teleport fails; the failure shows only in bScriptSucceeded.
                if (dmUtilities.RollDice("1d20") < rounds_since_teleport)
                {
                    iStoredValues[0] = 0;
                    bScriptSucceeded = this.TeleportToDifferentTempleBossLocation(boss, theLevel);
                    return true;
                }
            }
            // Independently of teleporting, a 1d100 roll under 30 throws a sawblade wall from
            // startLoc toward the hero's location.
            if (dmUtilities.RollDice("1d100") < 30)
            {
                this.dmscript_throw_sawblade_wall(boss, startLoc, theGame.dungeonMans.Location);
            }
            return true;
        }

        /// <summary>
        /// Turn logic while the boss lacks the battle effect. It advances three counters: [0] for
        /// teleport, [1] for doomblades and [4] for the shield timer. It then tries, in order, to
        /// add a shield, summon doomblades, or teleport when the hero is close, and stops at the
        /// first one that acts.
        /// </summary>
        private bool BossBehaviorWhileNotImmune(dmMonster boss, dmDungeonLevel_Temple level)
        {
            dmHero hero = dmUtilities.theGame.dungeonMans;
            iStoredValues[0]++; //Rounds since last teleport
            iStoredValues[1]++; //Turns since last sawblade attack
            iStoredValues[4]++;
            // The flag starts true and is cleared when the shield effect is found, so the shield
            // is added only when the boss does not already carry it. If it is present, [4] keeps
            // growing and the check repeats every later turn.
            if (iStoredValues[4] >= 10) //add extra layer of shield
            {
                bool bHasShieldAlready=true;
                foreach (dmStatusEffect se in boss.statusEffects)
                {
                    if (se.ArchetypeName == "enemy_physical_shield_2")
                    {
                        bHasShieldAlready = false;
                    }
                }
                if (bHasShieldAlready)
                {
                    boss.AddNewStatusEffect("enemy_physical_shield_2", boss);
                    iStoredValues[4] = 0;
                    return true;
                }
            }

            // After 8 turns the doomblade chance is 40 plus 10 per extra turn on 1d100. Turn 9
            // needs a roll under 50, and turn 14 needs one under 100. The result is whatever
            // bScriptSucceeded the doomblade call left.
            if (iStoredValues[1] > 8)
            {
                if (dmUtilities.RollDice("1d100") < (40 + (iStoredValues[1] - 8) * 10))
                {
                    iStoredValues[1] = 0;
                    this.dmscript_create_impending_doomblades(boss, boss.Location, hero.Location);
                    return bScriptSucceeded;

                }
            }
            //close combat also triggers teleport
            float flat_dist = (float)hero.Location.FlatTileDistanceFrom(boss.Location);
            // Teleport here needs both the hero within a flat distance of 2 tiles and more than 8
            // rounds since the last teleport.
            if (flat_dist <= 2)
            {
                if (iStoredValues[0] > 8)
                {
                    iStoredValues[0] = 0;
                    return TeleportToDifferentTempleBossLocation(boss, level);
                }
            }

            bScriptSucceeded = false;
            return false;
        }
        /// <summary>
        /// Moves the boss to one of four spots offset by 6 tiles around (50, 50), with a bamf
        /// emitter at both ends. It fails if the boss stands on a tile in the second banner-effect
        /// list, or if no candidate was free in 100 tries.
        /// </summary>
        private bool TeleportToDifferentTempleBossLocation(dmMonster boss, dmDungeonLevel_Temple level)
        {
            dmGame theGame = dmUtilities.theGame;
            List<WorldTile> tiles = null;
            List<WorldTile> tiles2 = null;
            theGame.GetTilesUnderSpecialBannerEffects(ref tiles, ref tiles2);
            WorldTile current_tile = level.GetTile(boss.Location);
            // The tile list filled into tiles2 by GetTilesUnderSpecialBannerEffects anchors the
            // boss; only that list is checked.
            if (tiles2.Contains(current_tile))
            {
                theGame.AddStringToLog(boss.Name + " wants to teleport away but is anchored by the power of the banner!");
                return false;
            }
            int randomness = 100;
            LocValue new_potential_loc = new LocValue(-1, -1);
            // The loop does not break on success. It always runs all 100 rolls, and the last
            // accepted candidate wins. new_potential_loc stays (-1, -1), and so invalid, only if
            // every roll was rejected.
            while (randomness > 0)
            {
                randomness--;
                int xoff = 0;
                int yoff = 0;
                if (dmUtilities.RollDice("1d100") < 50)
                {
                    xoff = dmUtilities.RollDice("1d100") < 50 ? -6 : 6;
                }
                else
                {
                    yoff = dmUtilities.RollDice("1d100") < 50 ? -6 : 6;
                }
                // Only one axis is offset per roll, so the candidates are (44,50), (56,50),
                // (50,44) and (50,56). The boss's current spot, missing tiles, walls and non-empty
                // tiles are rejected.
                LocValue loc = new LocValue(50 + xoff, 50 + yoff);
                if (loc == boss.Location)
                {
                    continue;
                }
                WorldTile tile = level.GetTile(loc);
                if (tile == null) continue;
                if (tile.IsWall()) continue;
                if (tile.IsEmpty() == false) continue;
                new_potential_loc = loc;

            }
            if (new_potential_loc.IsValid() == false)
            {
                return false;
            }
            // The first emitter is placed before the move at the old location, and the second
            // after the move at the destination.
            var e = theGame.SpawnEmitterFromArchetype("bamf_emitter");
            e.Location = boss.Location;
            theGame.MoveActorToTile(boss, new_potential_loc.X, new_potential_loc.Y);
             e = theGame.SpawnEmitterFromArchetype("bamf_emitter");
            e.Location = new_potential_loc;            
            return true;
        }
        /// <summary>
        /// Places sawblade hazards facing from startLoc toward endLoc, centered on the tile one
        /// step along that direction. Turn by turn the pattern alternates between a tight
        /// three-wide wall and a wider pair with a gap in the middle, tracked in iStoredValues[3].
        /// </summary>
        public object dmscript_throw_sawblade_wall(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            Vector2 dif = endLoc - startLoc;
            dif.Normalize();
            CompassDirection facing = dmUtilities.GetDirectionFromNormalizedVector(dif);
            WorldTile center_tile = theLevel.GetTileNeighbor(theLevel.GetTile(startLoc), facing);
            // Adding 6 or 2 modulo 8 moves two compass steps to either side of facing, giving the
            // tiles beside the center. For a facing value of 0, left is 6 and right is 2.
            CompassDirection offleft = (CompassDirection)((((int)facing)+6)%8);
            CompassDirection offright = (CompassDirection)((((int)facing+2))%8);
            WorldTile doomblade_tile_left = theLevel.GetTileNeighbor(center_tile, offleft);
            WorldTile doomblade_tile_right = theLevel.GetTileNeighbor(center_tile, offright);
            dmHazard o = null;
            // When the toggle is 1 the side tiles are pushed one step farther out, and no center
            // blade is spawned. Blades then land two tiles left and right of center, leaving the
            // center open.
            if (iStoredValues[3] == 1)
            {
                doomblade_tile_left = theLevel.GetTileNeighbor(doomblade_tile_left, offleft);
                doomblade_tile_right = theLevel.GetTileNeighbor(doomblade_tile_right, offright);
            }
            else
            {
                o = (dmHazard)theGame.SpawnActorFromArchetype("haz_sawblades");
                o.cFacingDirection = facing;
                theLevel.AddObjectToTile(o, center_tile);
            }
            o = (dmHazard)theGame.SpawnActorFromArchetype("haz_sawblades");
            o.cFacingDirection = facing;
            theLevel.AddObjectToTile(o, doomblade_tile_left);
            o = (dmHazard)theGame.SpawnActorFromArchetype("haz_sawblades");
            o.cFacingDirection = facing;
            theLevel.AddObjectToTile(o, doomblade_tile_right);
            // Flips the toggle between 0 and 1, so the next throw uses the other pattern.
            iStoredValues[3] = (iStoredValues[3] + 1) % 2;

            bScriptSucceeded = true;
            return true;

        }
        /// <summary>
        /// Rings a target tile with sawblades two steps out in all eight directions, each pointing
        /// back at the center. A direction is skipped if either its first or second tile is
        /// missing, clipped or a wall, so walls shield that line. It fails only when the center
        /// tile itself is missing or clipped.
        /// </summary>
        public object dmscript_create_impending_doomblades(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            WorldTile center_tile = theLevel.GetTile(endLoc);
            if (center_tile == null || center_tile.bClipped == true)
            {
                return false;
            }
            for (CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_MAX; dir++)
            {
                WorldTile t = theLevel.GetTileNeighbor(center_tile, dir);
                if (t == null || t.bClipped || t.IsWall())
                {
                    continue;
                }
                // The second tile is taken as a neighbor of the first in the same direction,
                // giving a ring at distance two that leaves the adjacent ring empty.
                t = theLevel.GetTileNeighbor(t, dir);
                if (t == null || t.bClipped || t.IsWall())
                {
                    continue;
                }

                dmHazard o = (dmHazard)theGame.SpawnActorFromArchetype("haz_sawblades");
                // Adding 4 modulo 8 turns the direction around, so the blade placed north of
                // center faces south toward it. Each blade has a lifetime of 4.
                o.cFacingDirection = (CompassDirection)(((int)dir + 4) % 8);
                o.iLifeTime = 4;
                theLevel.AddObjectToTile(o, t);
                dmEmitter e = theGame.SpawnEmitterFromArchetype("summoning_poof");
                e.Location = o.Location;
            }
            // Clears the player's queued movement once the blades are placed, so no queued steps
            // carry over into the new ring.
            theGame.theInput.ClearQueuedMovement();
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Hero power drive shot. It needs a dungeon level and a damageable actor on endLoc, and
        /// otherwise returns null with failure. It spawns a charge emitter and two arrow particles
        /// that hold the game while they exist. It knocks the invoker back a tile, uses the power
        /// on a creature target, and returns the main arrow particle for callers to decorate.
        /// </summary>
        public object dmscript_hero_power_drive(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;



            bScriptSucceeded = false;

            if (!(theLevel is dmDungeonLevel))
            {
                return null;
            }

            WorldTile target_tile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (target_tile == null)
            {
                return null;
            }

            dmActor target = target_tile.GetActorThatCanBeDamagedFromContainsObjects();
            if (target == null)
            {
                return null;
            }
            dmEmitter e = theGame.SpawnEmitterFromArchetype("emitter_charge_power_drive");
            // The -0.5 Y offset raises the effect's drawn start above the invoker's tile position;
            // the same offset is applied to the particle destinations.
            e.SetExactLocation(new Vector2(invoker.Location.X, invoker.Location.Y - 0.5f));
            e.endLocation = target.Location;
            e.bSuspendGameWhileExists = true;

            dmAudio.PlayFX("power_drive_charge");


            dmParticleEffect p = theGame.SpawnParticleEffectFromArchetype("particle_powerdrive_arrow");
            p.bLaunchDrawlocOverridden = true;
            Vector2 draw_loc = new Vector2(invoker.Location.X, invoker.Location.Y - 0.5f);
            p.drawLoc = draw_loc;
            LocValue start_loc = invoker.Location;
            p.Location = start_loc;
            p.destination = new Vector2(target.Location.X, target.Location.Y - 0.5f);
            // Both arrow particles wait 0.8 seconds, matching the delay of the invoker's knockback
            // or juggle below, so recoil and launch happen together.
            p.SetStartDelay(0.8f, false);
            p.bSuspendGameWhileExists = true;

            dmParticleEffect p2 = theGame.SpawnParticleEffectFromArchetype("particle_powerdrive_arrow_subtrail");
            p2.bLaunchDrawlocOverridden = true;
            p2.drawLoc = draw_loc;
            start_loc = invoker.Location;
            p2.Location = start_loc;
            p2.destination = new Vector2(target.Location.X, target.Location.Y - 0.5f);
            p2.SetStartDelay(0.8f, false);
            p2.bSuspendGameWhileExists = true;
            invoker.fActorShake = 0.8f;


            LocValue direction = invoker.Location;
            // The recoil tile is the invoker's neighbor in the direction GetDirectionFrom returns
            // for the target and invoker locations. If that tile is missing, clipped or a wall,
            // the invoker neither moves nor juggles.
            WorldTile forward_tile = theLevel.GetTileNeighbor(direction, dmUtilities.GetDirectionFrom(target.Location, invoker.Location));
            if (forward_tile != null && forward_tile.bClipped == false && forward_tile.IsWall() == false)
            {
                bool bFree = true;
                // Any actor on the tile with bBlockTileEntry set makes the knockback impossible,
                // and the invoker is juggled in place instead.
                foreach (dmActor a in forward_tile.ContainedObjects())
                {
                    if (a.bBlockTileEntry)
                    {
                        bFree = false;
                    }
                }
                if (bFree)
                {
                    theGame.PrepareDelayedMoveActorEvent(0.8f, invoker, SpecialMovementType.Knockback, 12, forward_tile.Location);
                }
                else
                {
                    theGame.PrepareDelayedJuggle(invoker, 4.5f, null, 0.8f);
                }
            }

            


            if (target is dmCreature)
            {
                dmCreature attacker = (dmCreature)invoker;
                dmCreature defender = (dmCreature)target;

                this.UsePowerOnTarget(attacker, defender, p);

                // With the fired-up status, a bleed rides on the arrow as an extra payload. Damage
                // per tick is four fifths of the ranged bonus, with integer division, so a bonus
                // of 10 gives 8 bleed for 5 turns.
                if (attacker.HasStatusEffect("effect_bow_fired_up"))
                {
                    dmAttackRecord ar = new dmAttackRecord();
                    ar.attackerActor = attacker;
                    ar.defenderActor = defender;
                    int free_damage = attacker.GetRangedDamageBonus() * 4;

                    free_damage = free_damage / 5;
                    dmStatusEffect s = theGame.SpawnStatusEffectFromArchetype("arrow_bleed_enemy_01");
                    s.RecurringDamage.Clear();
                    s.RecurringDamage.Add(new dmDamageModifier("bleed," + free_damage.ToString() + ",0"));
                    s.iDuration = 5;
                    s.ResetDuration();
                    ar.AddStatusEffectToApplyOnHit(s, attacker);
                    p.AddPayloadToDeliver(ar);
                }
            }
            bScriptSucceeded = true;
            // Returns the main arrow particle even when the target is not a creature and
            // UsePowerOnTarget was skipped.
            return p;
        }

        /// <summary>
        /// Burning variant of power drive. It reuses the base shot and tags the returned particle
        /// so that powerdrive_burning_explosion runs when it ends, with the invoker and an actor on
        /// the target tile. It always returns null.
        /// </summary>
        public object modifypower_hero_burning_power_drive(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmParticleEffect p = (dmParticleEffect)this.dmscript_hero_power_drive(invoker, startLoc, endLoc);
            if (p!= null && bScriptSucceeded)
            {
                p.script_runOnEnd = "powerdrive_burning_explosion";
                p.script_actorInvoker = invoker;
                // Takes only the first object on the target tile as the script target and then
                // leaves the loop.
                foreach (dmActor a in dmUtilities.theGame.theCurrentLevel.GetTile(endLoc).ContainedObjects())
                {
                    p.script_actorTarget = a;
                    break;
                }

            }
            return null;
        }
        /// <summary>
        /// Sets every monster on the eight tiles around the center on fire, except the invoker. The
        /// center is the target actor's tile, or the particle's location when there is no target.
        /// Monsters on the center tile itself are not affected.
        /// </summary>
        public object dmscript_powerdrive_burning_explosion(dmActor invoker, dmActor targetActor, dmParticleEffect p)
        {
            dmDungeonLevel theLevel = dmUtilities.theGame.theCurrentLevel as dmDungeonLevel;
            WorldTile tile = theLevel.GetTile(p.Location);
            if (targetActor != null)
            {
                tile = theLevel.GetTile(targetActor.Location);
            }
            for (CompassDirection dir = CompassDirection.CD_N; dir != CompassDirection.CD_MAX; dir = dir+1)
            {
                WorldTile t = theLevel.GetTileNeighbor(tile, dir);
                if (t == null || t.bClipped == true)
                {
                    continue;
                }
                if (t.IsWall())
                {
                    continue;
                }
                foreach (dmObject o in t.ContainedObjects())
                {
                    dmMonster target = (dmActor)o as dmMonster;
                    if (target != null && target != invoker)
                    {
                        target.AddNewStatusEffect("on_fire_enemy_02", invoker);
                    }
                }
            }
            
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Enemy ranged attack that fires a blood-arrow particle and, on a hit, delivers a record
        /// whose post-delivery script applies the bleed. It reports success whenever the helper
        /// resolves caster, level, tile and target, whether or not the attack hits.
        /// </summary>
        public object dmscript_enemy_bleeding_arrow(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;

            dmGame theGame = null;
            dmDungeonLevel theLevel = null;

            dmCreature caster = null;
            WorldTile tile = null;
            dmCreature target = null;

            GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref tile, ref caster, ref target, invoker, endLoc);

            if (caster == null || theLevel == null || tile == null || target == null)
            {
                return false;
            }
            dmAttackRecord ar = new dmAttackRecord();
            ar.attackerActor = caster;
            ar.defenderActor = target;
            ar.fDefenderShake = 0.1f;
            ar.bMustHitToDeliverPower = true;

            // A non-empty first tag value replaces the default post-delivery script name; the
            // default is apply_bleedy_arrow_bleed.
            if (strTagValues.Count > 0 && strTagValues[0]!=null && strTagValues[0].Length > 0)
            {
                ar.strScriptsToExecuteAtferDelivery.Add(strTagValues[0]);
            }
            else
            {
                ar.strScriptsToExecuteAtferDelivery.Add("apply_bleedy_arrow_bleed");
            }
           
            // A pet-bird caster also adds ranged damage equal to its glory damage bonus.
            dmPetBird caster_bird = caster as dmPetBird;
            if (caster_bird != null)
            {
                ar.damageToDefender.Add(new DamageData(caster_bird.GetGloryDamageBonus(), DamageTypes.DMG_RANGED));
            }
            dmParticleEffect p = theGame.SpawnParticleEffectFromArchetype("particle_one_blood_arrow_no_emitter_on_end");
            p.destination = target.Location;
            p.Location = caster.Location;
            p.strFxOnLaunch = "weapon_bow_fire";
            // The payload is attached only when the attack roll succeeds. On a miss the particle
            // still flies but carries nothing.
            if (dmUtilities.CreatureVsCreatureAttack(caster, target, ar, true, null, this, DamageTypes.DMG_RANGED) == true)
            {
                p.AddPayloadToDeliver(ar);
            }
            bScriptSucceeded = true;
            return true;


        }

        /// <summary>
        /// Post-delivery bleed from the enemy arrow. It only acts when the caster is a monster and
        /// the victim exists. If the victim rejects the status, it logs that and stops. Otherwise
        /// it replaces the effect's recurring damage with one bleed entry sized by the rules below,
        /// with a minimum of 1.
        /// </summary>
        public object dmscript_apply_bleedy_arrow_bleed(dmCreature a, dmCreature victim, dmAttackRecord p)
        {
            dmGame theGame = dmUtilities.theGame;
            dmMonster caster = a as dmMonster;
            if (caster == null)
            {
                return true;
            }
            if (victim == null)
            {
                return true;
            }
            dmStatusEffect s = victim.AddNewStatusEffect("arrow_bleed_enemy_01", caster);
            if (s == null)
            {
                theGame.AddStringToLog("^3" + victim?.ToString() + "^7 refuses to bleed!", victim);
                return true;
            }
            s.RecurringDamage.Clear();
            int free_damage = 0;
            // Against the hero the tick is a fraction of max health, with integer division, so 80
            // max health gives 10 per tick.
            if (victim is dmHero)
            {
                free_damage = victim.maxHealth / 8; //12.5% of a hero's health per tick
            }
            else
            {
                // Other victims take damage scaled from the monster's ranged attacks, falling back
                // to melee attacks. If neither exists, the fallback is half of the hero's glory
                // bonus.
                List<dmDamageModifier> mods = caster.rangedAttacks;
                if (mods == null || mods.Count == 0)
                {
                    mods = caster.meleeAttacks;
                    if (mods == null || mods.Count == 0)
                    {
                        //give a bit of damage anyway for funsies
                        if (theGame.dungeonMans != null)
                        {
                            free_damage = theGame.dungeonMans.GetGloryDamageBonus() / 2;
                        }

                    }
                }
                // Sums the average damage of every non-null attack modifier and halves the total.
                // Ranged averages of 6 and 9 give 15 / 2 = 7. This is skipped when the glory
                // fallback already produced a nonzero amount.
                if (free_damage == 0 && mods != null)
                {
                    for (int i = 0; i < mods.Count; ++i)
                    {
                        if (mods[i] == null) continue;
                        free_damage += mods[i].GetAverageDamage(0).iAmountOfDamage;
                    }
                    free_damage /= 2;
                }
            }
            
            // Clamps to 1, so the bleed deals damage even when every source above came out zero.
            if (free_damage <= 0) free_damage = 1;
            s.RecurringDamage.Add(new dmDamageModifier("bleed," + free_damage.ToString()));
            dmEmitter e = theGame.SpawnEmitterFromArchetype("blood_impact_single_emitter");
            e.Location = victim.Location;
            e.SetExactLocation(new Vector2(victim.Location.X-.5f, victim.Location.Y-.5f));
            dmAudio.PlayFX("weapon_arrow_hit");
            return true;
        }
        /// <summary>
        /// Throws a purple spear at the first creature on endLoc that the power's friendly-fire
        /// setting allows. A hit deals dark and bleed damage and applies a pin and a bleed status.
        /// It fails when the caster cannot be resolved or no creature qualifies.
        /// </summary>
        public object dmscript_dread_spear_toss(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            bScriptSucceeded = false;

            dmGame theGame;
            dmDungeonLevel theLevel;
            dmCreature caster;
            if (this.GetGameLevelAndCaster(out theGame, out theLevel, out caster, invoker) == false)
            {
                return false;
            }           
            WorldTile t = theLevel.GetTile(endLoc);
            dmCreature target = null;
            foreach (dmObject o in t.ContainedObjects())
            {
                dmCreature target_creature = o as dmCreature;
                if (target_creature != null)
                {
                    // A continue inside this switch moves the surrounding foreach on to the next
                    // object. Setting values other than the two listed accept any creature.
                    switch (this.friendlyFireType)
                    {
                        case PowerFriendlyFireType.only_target_foes:
                            if (target_creature.IsFriendOf(caster.strMyAllegiance))
                            {
                                continue;
                            }
                            break;
                        case PowerFriendlyFireType.only_target_friendlies:
                            if (target_creature.IsFriendOf(caster.strMyAllegiance) == false)
                            {
                                continue;
                            }
                            break;
                    }
                    target = target_creature;
                    break;
                }
            }

            if (target == null)
            {
                return false;
            }

            // Each of the two damage entries is a third of the caster's glory bonus, with integer
            // division; a bonus of 30 gives 10 dark plus 10 bleed.
            string damage_amount = (caster.GetGloryDamageBonus() / 3).ToString();


            dmAttackRecord ar = new dmAttackRecord();
            ar.attackerActor = caster;
            ar.defenderActor = target;
            ar.damageToDefender.Add(new DamageData("dark," + damage_amount + ",0.0"));
            ar.damageToDefender.Add(new DamageData("bleed," + damage_amount + ",0.0"));

            ar.AddStatusEffectToApplyOnHit("pinned_by_purple_spear", caster);
            ar.AddStatusEffectToApplyOnHit("arrow_bleed_enemy_02", caster);
            ar.fDefenderShake = 0.1f;
            ar.bMustHitToDeliverPower = true;

            dmParticleEffect p = theGame.SpawnParticleEffectFromArchetype("particle_purple_spear");
            p.destination = target.Location;
            p.Location = caster.Location;
            if (dmUtilities.CreatureVsCreatureAttack(caster, target, ar, true, null, this, DamageTypes.DMG_RANGED) == true)
            {
                p.AddPayloadToDeliver(ar);
            }
            bScriptSucceeded = true;
            return true;

        }

        /// <summary>
        /// Bolt of Cyriro bounce modifier. It picks a random hostile creature within range 3 and in
        /// line of sight of endLoc, excluding the caster and anything standing on endLoc. It then
        /// records the bounce in the caster's script vars for dmscript_bolt_of_cyriro_bounce_2020
        /// to read. If there is no tile, damageable target or creature caster, it fails.
        /// </summary>
        public object modifypower_bolt_of_cyriro_bounce(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData data = theGame.theCurrentLevel;

            bScriptSucceeded = false;
            WorldTile tile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (tile == null)
            {
                return bScriptSucceeded;
            }
            dmActor target = tile.GetActorThatCanBeDamagedFromContainsObjects();
            if (target == null)
            {
                return bScriptSucceeded;
            }
            dmCreature caster= invoker as dmCreature;
            if (caster == null)
            {
                return bScriptSucceeded;
            }
            List<dmCreature> potentialTargets = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, 3);
            potentialTargets.RemoveAll(dmc => dmc == caster);
            potentialTargets.RemoveAll(dmc => dmc.Location == endLoc);
            potentialTargets.RemoveAll(dmc => dmc.IsFriendOf(caster.strMyAllegiance));
            // When nothing else is in reach, it still reports success but sets no bounce vars, so
            // the bolt simply does not bounce.
            if (potentialTargets == null || potentialTargets.Count == 0)
            {
                bScriptSucceeded = true;
                return true;
            }

            LocValue newEndLoc = potentialTargets[dmUtilities.RandomInt() % potentialTargets.Count].Location;
            // The end location is stored with a will-not-serialize flag, and both vars use
            // action_none, so they stay on the caster until the bounce handler clears the flag.
            caster.SetScriptVar_String("bolt_bounce", "true", dmScriptVar.EVarFlags_Action.action_none);
            caster.SetScriptVar_Object_WillNotSerialize("bolt_bounce_end_location", newEndLoc, dmScriptVar.EVarFlags_Action.action_none);
            bScriptSucceeded = true;
            return true;
        }
        /// <summary>
        /// Performs the recorded bounce. It clears the bolt_bounce flag, reads the start and end
        /// locations from the caster's script vars, and fires dmscript_bolt_of_cyriro_2016 between
        /// them. It unboxes both locations as LocValue.
        /// </summary>
        public object dmscript_bolt_of_cyriro_bounce_2020(dmActor invoker, dmActor targetActor, dmParticleEffect p)
        {
            wgWorldData data = dmUtilities.theGame.theCurrentLevel;
            bScriptSucceeded = false;
            dmCreature caster = invoker as dmCreature;
            if (caster == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            caster.SetScriptVar_String("bolt_bounce", "", dmScriptVar.EVarFlags_Action.action_none);
            LocValue startLoc = (LocValue)caster.GetScriptVar_Object("bolt_bounce_start_location");
            LocValue endLoc = (LocValue)caster.GetScriptVar_Object("bolt_bounce_end_location");
            this.dmscript_bolt_of_cyriro_2016(invoker, startLoc, endLoc);
            bScriptSucceeded = true;
            return true;
        }
        /// <summary>
        /// Bounce handler that runs from a particle. It picks a random hostile creature within
        /// range 6 and in line of sight of the struck actor, other than that actor. It then sends a
        /// homing firebolt from the struck actor to it and applies the power there. With no
        /// creature caster or no candidate it fails.
        /// </summary>
        public object dmscript_bolt_of_cyriro_bounce(dmActor invoker, dmActor targetActor, dmParticleEffect p)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData data = theGame.theCurrentLevel;
            bScriptSucceeded = false;
            dmCreature caster = invoker as dmCreature;
            if (caster == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            List<dmCreature> potentialTargets = dmUtilities.GetAllCreaturesInLOSAndRange(targetActor.Location, 6);
            if (potentialTargets == null || potentialTargets.Count == 0)
            {
                bScriptSucceeded = false;
                return false;
            }
            potentialTargets.RemoveAll(dmc => dmc.IsFriendOf(caster.strMyAllegiance));
            potentialTargets.RemoveAll(dmc => dmc == targetActor);
            if (potentialTargets.Count == 0)
            {
                bScriptSucceeded = false;
                return false;
            }
            dmCreature new_target = potentialTargets[dmUtilities.RandomInt() % potentialTargets.Count];
            dmParticleEffect p2 = theGame.SpawnParticleEffectFromArchetype("particle_homing_firebolt");
            p2.Location = targetActor.Location;
            p2.destination = new_target.Location;
            p2.bSuspendGameWhileExists = true;
            // Marks the launch effect as already played before UsePowerOnTarget, since the homing
            // particle spawned here provides the visual.
            this.bLaunchEffectHasBeenPlayed = true;
            this.UsePowerOnTarget(invoker, new_target, p2);

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Frost variant of the bolt. It sends a homing ice bolt to the damageable actor on endLoc
        /// and replaces the first magic damage entry with ice damage of the same added amount and
        /// multiplier. It then uses the power on a creature target. The replacement stays in
        /// magicDamageToDeal after the call, and the method always returns false with
        /// bScriptSucceeded false.
        /// </summary>
        public object modifypower_bolt_of_cyriro_frost(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;


            bScriptSucceeded = false;
            WorldTile target_tile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (target_tile == null)
            {
                return bScriptSucceeded;
            }

            dmActor target = target_tile.GetActorThatCanBeDamagedFromContainsObjects();
            if (target == null)
            {
                return bScriptSucceeded;
            }

            dmParticleEffect p = theGame.SpawnParticleEffectFromArchetype("particle_homing_icebolt");
            p.Location = invoker.Location;
            p.destination = target.Location;
            p.bSuspendGameWhileExists = true;

            dmDamageModifier fire_bolt = this.magicDamageToDeal[0];
            // Invariant culture keeps the multiplier's decimal point as a period in the
            // comma-separated damage string, so a multiplier of 1.5 gives "ice,<added>,1.5"
            // whatever the system locale.
            dmDamageModifier ice_bolt = new dmDamageModifier("ice," + fire_bolt.strAddedDamage + "," + fire_bolt.fDamageMultiplier.ToString(System.Globalization.CultureInfo.InvariantCulture));
            this.magicDamageToDeal[0] = ice_bolt;
            this.bLaunchEffectHasBeenPlayed = true;

            if (target is dmCreature)
            {                
                this.UsePowerOnTarget(invoker, target as dmCreature, p);
            }
            bScriptSucceeded = false;

            return false;
        }

        /// <summary>
        /// Stick-and-move modifier that gives a creature invoker the multishot stance status and
        /// one more secondary ranged attack. A non-creature returns true but reports failure
        /// through bScriptSucceeded.
        /// </summary>
        public object modifypower_stick_and_move_add_mfss(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;

            if (!(invoker is dmCreature))
            {                
                bScriptSucceeded = false;
                return true;
            }
            dmCreature attacker = invoker as dmCreature;
            attacker.AddNewStatusEffect("multishot_stance", attacker);
            attacker.iSecondaryRangedAttacks++;
            bScriptSucceeded = true;
            return true;
        }
        /// <summary>
        /// On-hit hook that attacks the area around the defender's location with necropoisons and
        /// plays a poison ring burst there. It reads defender.Location without a null check.
        /// </summary>
        public object dmscript_scorpomanser_poison_explode(dmCreature attacker, dmCreature defender)
        {
            dmUtilities.AttackAreaWithNecropoisons(attacker, defender.Location, 1, 0);
            dmEmitter e = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_poison_ring_burst");
            e.Location = defender.Location;
            e.endLocation = defender.Location;
            return true;
        }
    }
}
