/*
 * Boss and elite-enemy AI scripts, each run with an invoking actor and locations, which record the
 * outcome in bScriptSucceeded and return it boxed as a bool; the three summon-allies handlers
 * return null instead. The warlord sorceror spawns decoys and then teleports and cloaks itself,
 * and the light-shield helper either raises a shield or blows out a half-spent one. The
 * conqueror's two scripts share work through its "warlord_rage_of_steel_effect" status, whose
 * iSpecialVar1 counts the hits left. Heralds throw banners and plant a cone of per-tile shockwave
 * seeds. The wing commander runs a multi-turn state machine kept in the creature's script
 * variables and in this power's storedTileIDs, so it relies on the same power instance being
 * invoked on each of the commander's turns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
// Special power data structure
namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        /// <summary>
        /// Runs only once the boss is at or below 30% health. It spawns up to five decoy sorcerors
        /// near it, then tries to teleport away from the player and ends by applying an
        /// invisibility status. If no destination tile exists it reports failure, but any decoys
        /// already spawned stay in the level.
        /// </summary>
        public object dmscript_warlord_sorceror_contingency(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;

            // An explicit cast, so a null invoker stays null and reaches the check below, while a
            // non-creature invoker throws InvalidCastException here.
            dmCreature theBoss = (dmCreature)invoker;
            if (theBoss == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            float healthRatio = theBoss.GetHealthRatio();
            // Example: a boss at 25 of 100 health has a ratio of 0.25 and carries on, while one at
            // 31 of 100 (0.31) fails without doing anything.
            if (healthRatio > 0.30f)
            {
                bScriptSucceeded = false;
                return false;
            }
            List<WorldTile> bannerTiles = null;
            List<WorldTile> tilesBlockingTeleport = null;
            // Fills two lists. bannerTiles keeps decoys off banner-affected tiles, and
            // tilesBlockingTeleport is checked later to decide whether the boss may teleport at
            // all.
            game.GetTilesUnderSpecialBannerEffects(ref bannerTiles, ref tilesBlockingTeleport);
            int numberOfAttempts = 0;
            int numberOfSpawns = 0;
            // The attempt cap bounds the loop, so in a cramped room fewer than five decoys may
            // appear, even none.
            while (numberOfAttempts < 100 && numberOfSpawns < 5)
            {
                // Grab a random location
                numberOfAttempts++;
                // Each axis offset is first 1..5, for non-negative RandomInt values.
                int locX = dmUtilities.RandomInt() % 5 + 1;
                int locY = dmUtilities.RandomInt() % 5 + 1;
                // A coin flip then sets the sign. Example: RandomInt()%5 == 2 gives 3, an even
                // flip gives -3. Neither offset is ever zero, so a decoy never shares the boss's
                // row or column.
                locX *= ((dmUtilities.RandomInt() % 2 == 0) ? -1 : 1);
                locY *= ((dmUtilities.RandomInt() % 2 == 0) ? -1 : 1);
                WorldTile theTile = world.GetTile(theBoss.Location.X + locX, theBoss.Location.Y + locY);
                if (theTile != null)
                {
                    // A candidate must be unclipped, not a wall, empty, and outside any banner
                    // effect.
                    if (theTile.bClipped == false
                        && theTile.IsWall() == false && theTile.IsEmpty() && !bannerTiles.Contains(theTile))
                    {
                        // A tile that passes must also be visible from the boss, so decoys do not
                        // appear behind walls.
                        if (world.LineOfSightBetween(theBoss.Location, theTile.Location))
                        {
                            // Found a place. Spawn a copy!
                            numberOfSpawns++;
                            var copyActor = game.SpawnActorFromArchetype("fake_warlord_sorceror");
                            world.AddObjectToTile(copyActor, theTile);
                            // The decoy's display name is rolled from a table instead of copied
                            // from the boss.
                            copyActor.Name = dmUtilities.RollOnTable("fake_warlord_sorceror", 0);
                            copyActor.bChampionGlowEffect = true;
                            copyActor.glowEffectColor = theBoss.glowEffectColor;
                            // Decoys copy the boss's current health fraction. Example: maxHealth
                            // 200 at a ratio of 0.25 gives 50 health, so the copies show the same
                            // wounded state as the real boss.
                            copyActor.health = (int)(copyActor.maxHealth * healthRatio);
                            var emitter = game.SpawnEmitterFromArchetype("summoning_poof");
                            emitter.Location = copyActor.Location;
                        }
                    }
                }
            }

            // Now attempt to teleport the actor X spaces away from the player,
            // and out of player's line-of-sight
            var player = game.dungeonMans;
            // The teleport is skipped only when the boss stands on a tile listed as blocking
            // teleport. In that case the log line is written instead, and invisibility is still
            // applied below.
            if (!tilesBlockingTeleport.Contains(world.GetTile(theBoss.Location)))
            {
                WorldTile temporaryBestTile = null;
                // temporaryBestTile is filled by the helper and serves as the fallback destination
                // when the returned list is empty.
                var escapeTiles = dmUtilities.GetTilesForEscapingFromTarget(theBoss, 5, player, ref temporaryBestTile, tilesBlockingTeleport, true);
                WorldTile bestDestTile = temporaryBestTile;
                // Chooses the escape tile farthest from the player by flat tile distance. On ties
                // the earlier tile wins, because only a strictly greater distance replaces it.
                if (escapeTiles.Count > 0)
                {
                    int highestDistance = 0;
                    foreach (var escapeTile in escapeTiles)
                    {
                        int distanceToPlayer = escapeTile.Location.FlatTileDistanceFrom(player.Location);
                        if (distanceToPlayer > highestDistance)
                        {
                            bestDestTile = escapeTile;
                            highestDistance = distanceToPlayer;
                        }
                    }
                }

                // With neither an escape tile nor a fallback, the script fails before moving the
                // boss or applying invisibility.
                if (bestDestTile == null)
                {
                    bScriptSucceeded = false;
                    return false;
                }

                game.MoveActorToTile(theBoss, bestDestTile.Location.X, bestDestTile.Location.Y);
            }
            else
            {
                game.AddStringToLog("^3" + theBoss.Name + "^7's teleportation is defeated under the shadow of a mighty banner!", null);
            }
            // Activate invisibility talent
            theBoss.AddNewStatusEffect("warlord_harrier_invisibility", theBoss);

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Delegates to the shared helper with this tier's shield status archetype, so other tiers
        /// can reuse the same logic with a different shield.
        /// </summary>
        public object dmscript_ai_light_shield_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Handle all light shield logic in the same function
            bScriptSucceeded = HandleLightShieldLogic((dmCreature)invoker, "enemy_physical_shield_1");
            return bScriptSucceeded;
        }

        /// <summary>
        /// Decides a shield caster's action for the turn. It returns false when blowout blocks
        /// casting, raises the named shield when none is active, and blows out the shield when it
        /// has fallen below half and creatures stand within 3 tiles and in line of sight. Otherwise
        /// it returns false with the shield left as it is.
        /// </summary>
        bool HandleLightShieldLogic(dmCreature caster, string strLightShieldArc)
        {
            wgWorldData world = dmUtilities.theGame.theCurrentLevel;

            bool bCannotCastDueToBlowout = false;
            // bCannotCastDueToBlowout set here means nothing else should happen this turn. A
            // returned effect means a shield is already up and may be popped.
            dmStatusEffect existingEffect = CheckShieldCastable(caster, strLightShieldArc, ref bCannotCastDueToBlowout, false);
            if (bCannotCastDueToBlowout)
            {
                // Nothing more to do
                return false;
            }

            // If we're at less than 50% shield, pop that shield!
            if (existingEffect != null)
            {
                // The shield's capacity is read back from the effect's strAbsorbShield string. The
                // ratio below uses float division, so 15 of 40 gives 0.375.
                int maxShield = dmUtilities.GetIntValue(existingEffect.strAbsorbShield);
                // If at less than 50%, pop the shield off!
                if ((float)existingEffect.iAbsorbShieldRemaining / (float)maxShield < 0.5f)
                {
                    // Pop that shield!
                    var nearbyCreatures = dmUtilities.GetAllCreaturesInLOSAndRange(caster.Location, 3);
                    if (nearbyCreatures != null && nearbyCreatures.Count > 0)
                    {
                        CastPhysicalBlowout(caster, nearbyCreatures);
                        // The shield is zeroed so it cannot absorb after being spent on the
                        // blowout. The self-applied debuff that follows is what
                        // CheckShieldCastable can report as blowout on later turns.
                        existingEffect.iAbsorbShieldRemaining = 0;
                        caster.AddNewStatusEffect("shield_blowout_debuff", caster);
                        return true;
                    }
                }
            }
            else
            {
                caster.AddNewStatusEffect(strLightShieldArc, caster);
                return true;
            }
            // Reached when the shield is at half or more, or when no creature is near enough to
            // hit.
            return false;
        }

        /// <summary>
        /// The telegraph turn for the hundred-blows attack. It marks every non-wall, unclipped
        /// neighbour of the boss as a danger tile, plays the windup sound and shake, and clamps the
        /// boss's action points to at most 100.
        /// </summary>
        public object dmscript_warlord_conqueror_prep_100_blows(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;

            if (world == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            WorldTile bossTile = world.GetTile(invoker.Location);
            dmCreature boss = (dmCreature)invoker;

            // Steps through each CompassDirection value from CD_N up to, but not including,
            // CD_MAX.
            for (CompassDirection i = CompassDirection.CD_N;
                i < CompassDirection.CD_MAX;
                i++)
            {
                WorldTile neighborTile = world.GetTileNeighbor(bossTile, i);
                if (neighborTile != null && !neighborTile.IsWall() && !neighborTile.bClipped)
                {
                    game.SetDangerTile(neighborTile, 2, boss);
                }
            }

            dmAudio.PlayFX("male_toss");
            boss.fActorShake = 0.5f;
            boss.fActorDrawScale = 1.0f;

            // Example: a boss holding 140 AP is cut to 100, while one holding 80 keeps 80.
            if (boss.iCurrentAP > 100)
            {
                boss.iCurrentAP = 100;
            }
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Each call lands one strike of the flurry. Without the rage status, the boss enters rage
        /// when an enemy is adjacent and strikes it, or else simply dashes to endLoc. With rage
        /// active, the effect's counter is spent one per strike against an enemy on endLoc's tile,
        /// and once the counter is empty the rage ends without a strike.
        /// </summary>
        public object dmscript_warlord_conqueror_100_blows(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;

            if (world == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            WorldTile endTile = world.GetTile(endLoc);
            if (endTile == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmCreature boss = (dmCreature)invoker;
            if (boss == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            var enemyObjects = endTile.ContainedObjects();
            dmCreature target = null;
            bool foundEffect = false;
            // Only the first matching rage effect is examined, because of the break below.
            foreach (var statusEffect in boss.statusEffects)
            {
                if (statusEffect.ArchetypeName == "warlord_rage_of_steel_effect")
                {
                    foundEffect = true;
                    // With no charges left, zeroing the remaining duration ends the rage. The draw
                    // scale is reset and the call returns success without attacking.
                    if (statusEffect.iSpecialVar1 <= 0)
                    {
                        statusEffect.iDurationRemaining = 0;
                        bScriptSucceeded = true;
                        boss.fActorDrawScale = 0.25f;
                        return true;
                    }
                    else
                    {
                        // Each strike consumes one charge from iSpecialVar1.
                        statusEffect.iSpecialVar1--;
                    }
                    break;
                }
            }
            if (!foundEffect)
            {
                WorldTile bossTile = world.GetTile(boss.Location);
                // Scans all neighbours for an enemy creature. The last enemy found wins, since
                // later matches overwrite target.
                for (CompassDirection i = CompassDirection.CD_N;
                    i < CompassDirection.CD_MAX;
                    i++)
                {
                    var neighborContents = world.GetTileNeighbor(bossTile, i).ContainedObjects();
                    foreach (var actorContents in neighborContents)
                    {
                        if (actorContents is dmCreature)
                        {
                            dmCreature ob = (dmCreature)actorContents;
                            if (boss.IsEnemyOf(ob.strMyAllegiance))
                            {
                                target = ob;
                            }
                        }
                    }
                }
                if (target != null)
                {
                    // Then enter rage state
                    // The only exit from rage state is to score kills with 100%
                    // of hits
                    boss.AddNewStatusEffect("warlord_rage_of_steel_effect", boss);
                }
                else
                {
                    // With no adjacent enemy the boss dashes to endLoc at speed 8 and returns
                    // success without attacking.
                    dmUtilities.CreatureSpecialMovement(boss, world.GetTile(endLoc), 8.0f, game, SpecialMovementType.Dash, true, true, boss);
                    bScriptSucceeded = true;
                    boss.fActorDrawScale = 0.25f;
                    dmAudio.PlayFX("big_woosh");
                    game.SpawnEmitterFromArchetype("jumping_dust_emitter").Location = endLoc;
                    return true;
                }
            }
            else
            {
                // In rage, the target must stand on endLoc's tile. The last enemy creature there
                // is chosen.
                foreach (var actorContents in enemyObjects)
                {
                    if (actorContents is dmCreature)
                    {
                        dmCreature ob = (dmCreature)actorContents;
                        if (boss.IsEnemyOf(ob.strMyAllegiance))
                        {
                            target = ob;
                        }
                    }
                }
            }

            if (target == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            var targetTile = world.GetTile(target.Location.X, target.Location.Y);
            LocValue originalBossLoc = boss.Location;
            LocValue bestTile = boss.Location;
            // Picks a landing tile next to the target. The search starts one step past a random
            // direction and wraps at CD_MAX. Example: a roll of 3 checks 4, 5 and onward, wraps to
            // CD_N, and ends on 3.
            CompassDirection startDir = (CompassDirection)(dmUtilities.RandomInt() % 8);
            for (int i = 0; i < (int)CompassDirection.CD_MAX; i++)
            {
                startDir++;
                if (startDir >= CompassDirection.CD_MAX)
                {
                    startDir = CompassDirection.CD_N;
                }
                var neighborTile = world.GetTileNeighbor(targetTile, startDir);
                if (neighborTile != null)
                {
                    if (neighborTile.IsWall())
                        continue;
                    if (!neighborTile.IsEmpty())
                        continue;
                    // The boss's own tile is excluded so the dash ends somewhere else. If nothing
                    // qualifies, bestTile keeps the boss's location.
                    if (neighborTile.Location == originalBossLoc)
                        continue;
                    bestTile = neighborTile.Location;
                    break;
                }
            }

            // If we found one, launch a series of attacks!
            // Using an attack record is required for a bunch of emitter/delivery reasons
            var attackRecord = new dmAttackRecord();
            attackRecord.attackerActor = boss;
            attackRecord.defenderActor = target;
            // A fresh copy of this power, looked up by its archetype name, is attached as the
            // impact power carried from the boss's location to the target's.
            attackRecord.SetImpactPowerToLaunch((dmSpecialPower)game.GetNewGenerationDataArchetype(ArchetypeName),
                                                           boss, boss.Location, target.Location, true);
            dmUtilities.CreatureVsCreatureAttack(boss, target, attackRecord, true, null, this, DamageTypes.DMG_MELEE);

            dmParticleEffect movementEffect = dmUtilities.CreatureSpecialMovement(boss, world.GetTile(bestTile), 8.0f,
                                                                     game, SpecialMovementType.Dash, true, true, boss);
            // When the dash produces a movement effect, the attack record rides on it as a
            // payload. Without one, the record is delivered at once.
            if (movementEffect != null)
            {
                movementEffect.AddPayloadToDeliver(attackRecord);
                // Has to be reset here since otherwise the delayed attack will have an incorrect source tile
                originalBossLoc = boss.Location;
            }
            else
            {
                attackRecord.DeliverPayload(game);
            }
            dmAudio.PlayFX("random_melee_weapon");
            dmAudio.PlayFX("big_woosh");

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Throws the "war unending" banner toward endLoc. Success depends only on whether
        /// AI_ThrowBanner produced a banner.
        /// </summary>
        public object dmscript_herald_banner_war_unending(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature boss = (dmCreature)invoker;
            dmBattleBanner thrownBannerOut;
            AI_ThrowBanner(boss, endLoc, "battlebanner_evil_war_unending", out thrownBannerOut);
            if (thrownBannerOut == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Throws the loyalty banner, and the emitter returned by the throw is told which script to
        /// run when it ends. The boss also shouts a taunt rolled from a table into the log.
        /// </summary>
        public object dmscript_herald_banner_loyalty_and_steel(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            dmCreature boss = (dmCreature)invoker;
            dmBattleBanner thrownBannerOut;
            var emitter = AI_ThrowBanner(boss, endLoc, "battlebanner_evil_loyalty_death", out thrownBannerOut);
            if (thrownBannerOut == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            // The name matches dmscript_warlord_summon_allies_variant below, which scales the
            // number of allies with the player's level.
            emitter.script_runOnEnd = "warlord_summon_allies_variant";
            string theShout = dmUtilities.RollOnTable("warlord_herald_taunt", 0);
            game.AddStringToLog("^3" + boss.Name + "^6 shouts: " + theShout, null);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Launches the sp_warlord_summon_allies_01 power from the invoker, using its own location
        /// as both start and end.
        /// </summary>
        public object dmscript_warlord_summon_allies_01(dmActor invoker, dmActor target, dmParticleEffect p)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            var spec = (dmSpecialPower)game.GetNewGenerationDataArchetype("sp_warlord_summon_allies_01");
            spec.LaunchSpecialPower(invoker, invoker.Location, invoker.Location, game);
            return null;
        }

        /// <summary>
        /// Same as the _01 handler but with the sp_warlord_summon_allies_02 power archetype.
        /// </summary>
        public object dmscript_warlord_summon_allies_02(dmActor invoker, dmActor target, dmParticleEffect p)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;

            var spec = (dmSpecialPower)game.GetNewGenerationDataArchetype("sp_warlord_summon_allies_02");
            spec.LaunchSpecialPower(invoker, invoker.Location, invoker.Location, game);
            return null;
        }

        /// <summary>
        /// Summons a number of allies that depends on the player's level, rolling the creature type
        /// separately for each one.
        /// </summary>
        public object dmscript_warlord_summon_allies_variant(dmActor invoker, dmActor target, dmParticleEffect p)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;

            // Example: a player below level 12 gets 3 summons, level 12 to 14 gets 4, and level 15
            // or higher gets 5.
            int numberOfSummons = 3;
            if (game.dungeonMans.iLevel >= 12) numberOfSummons++;
            if (game.dungeonMans.iLevel >= 15) numberOfSummons++;
            for (int spawning = 0; spawning < numberOfSummons; spawning++)
            {
                var actorToSummonArchetype = dmUtilities.RollOnTable("table_warlord_herald_allies", 0);
                var spec = (dmSpecialPower)game.GetNewGenerationDataArchetype("sp_warlord_summon_allies_variant");
                // The rolled archetype is written into the power's strConjureActor right before
                // launch, so each launch conjures its own rolled creature.
                spec.strConjureActor = actorToSummonArchetype;
                spec.LaunchSpecialPower(invoker, invoker.Location, invoker.Location, game);
            }

            return null;
        }

        /// <summary>
        /// Fires only when an enemy of the boss stands on endLoc. It plants a seed of the per-tile
        /// shockwave power on each tile of a 5-tile cone toward that spot, puts the boss into a
        /// casting status, and spends 100 of its AP.
        /// </summary>
        public object dmscript_herald_shockwave(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;

            WorldTile endTile = world.GetTile(endLoc);
            if (endTile == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            dmCreature boss = (dmCreature)invoker;

            dmCreature target = null;

            var enemyObjects = endTile.ContainedObjects();
            foreach (var actorContents in enemyObjects)
            {
                if (actorContents is dmCreature)
                {
                    dmCreature ob = (dmCreature)actorContents;
                    // The first enemy creature on the tile is taken, because of the break below.
                    if (ob.IsEnemyOf(boss.strMyAllegiance))
                    {
                        target = ob;
                        break;
                    }
                }
            }

            if (target == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // Calculate number of spaces in a cone to the target
            var direction = dmUtilities.GetDirectionFrom(boss.Location, endTile.Location);
            int distanceToTarget = boss.Location.FlatTileDistanceFrom(endLoc);
            const int shockwaveRange = 5;
            // The cone starts at the boss's own tile and points in the compass direction from the
            // boss toward the target tile.
            var shockwaveTiles = GetTargetsInCone(world.GetTile(boss.Location), direction, shockwaveRange, true);
            foreach (var shockwaveTile in shockwaveTiles)
            {
                boss.PlantPowerSeed("sp_warlord_herald_shockwave_tile", shockwaveTile.Location, 1, 0);
            }
            boss.AddNewStatusEffect("warlord_herald_casting_shockwave", boss);

            bScriptSucceeded = true;
            boss.iCurrentAP -= 100;
            return true;
        }

        /// <summary>
        /// Resolves one shockwave tile. An earth-explosion emitter always spawns there, and the
        /// first enemy creature on the tile, if any, takes a spell attack with the bonus damage
        /// "50+4d6".
        /// </summary>
        public object dmscript_herald_shockwave_tile(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;

            WorldTile endTile = world.GetTile(endLoc);
            if (endTile == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            dmCreature boss = (dmCreature)invoker;

            dmCreature target = null;

            var enemyObjects = endTile.ContainedObjects();
            foreach (var actorContents in enemyObjects)
            {
                if (actorContents is dmCreature)
                {
                    dmCreature ob = (dmCreature)actorContents;
                    if (ob.IsEnemyOf(boss.strMyAllegiance))
                    {
                        target = ob;
                        break;
                    }
                }
            }
            int distanceToTarget = boss.Location.FlatTileDistanceFrom(endLoc);
            dmAttackRecord attackRecord = null;
            var dmg = new dmDamageModifier(DamageTypes.DMG_SPELL);
            string addedDamage = "50+4d6";
            // The bonus is appended to the modifier's existing added-damage string, joined with a
            // '+'.
            dmg.strAddedDamage += "+" + addedDamage;

            var emitter = game.SpawnEmitterFromArchetype("emitter_earth_explosion");
            emitter.Location = endTile.Location;
            if (target != null)
            {
                attackRecord = new dmAttackRecord();
                attackRecord.attackerActor = boss;
                attackRecord.defenderActor = target;
                dmUtilities.CreatureVsCreatureAttack(boss, target, attackRecord, false, null, this, DamageTypes.DMG_SPELL, dmg);
                target.fActorShake = 0.25f;
            }

            // The explosion is delayed 0.1 per tile of distance from the boss, so the blasts
            // ripple outward. Example: a tile 4 away starts after 0.4.
            emitter.SetStartDelay(distanceToTarget * 0.1f);

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// The boss heals over time and gains an attack bonus, then frightens every enemy creature
        /// within 8 tiles in line of sight. The fear area is centred on startLoc, not on the boss's
        /// own location.
        /// </summary>
        public object dmscript_triger_roar(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature boss = (dmCreature)invoker;
            if (boss == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            boss.AddNewStatusEffect("small_heal_over_time", boss);
            boss.AddNewStatusEffect("enemy_attack_bonus_minor", boss);
            dmUtilities.PlayShoutEffect((Vector2)boss.Location);
            dmAudio.PlayFX("lion_roar");
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;

            var endTile = world.GetTile(endLoc);

            List<dmCreature> creaturesInLos = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 8);
            foreach (var creature in creaturesInLos)
            {
                if (creature.IsEnemyOf(boss.strMyAllegiance))
                {
                    creature.AddNewStatusEffect("triger_fear", boss);
                }
            }

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Hits every hero on endLoc's tile with immediate damage plus a bleed. The invoker may be
        /// a hazard, in which case the hazard's spawning creature is credited as the attacker, or a
        /// creature attacking directly.
        /// </summary>
        public object dmscript_razor_sharp_plumage(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;

            var endTile = world.GetTile(endLoc);
            if (endTile == null)
            {
                return false;
            }

            dmCreature spawningCreature = null;
            dmHazard hazard = invoker as dmHazard;
            if (hazard != null)
            {
                spawningCreature = (invoker as dmHazard).spawningCreature;
            }
            else
            {
                spawningCreature = invoker as dmCreature;
            }
            if (spawningCreature == null)
            {
                return false;
            }

            foreach (var actor in endTile.ContainedObjects())
            {
                dmHero victim = actor as dmHero;
                if (victim != null)
                {
                    // Bleed rate is 10% of max health
                    int regenRate = victim.maxHealth / 10;

                    // Damage delivered is 20% of max health.
                    int immediateDamage = victim.maxHealth / 5;
                    var dmg = new dmDamageModifier(DamageTypes.DMG_MELEE);
                    dmg.strAddedDamage += "+" + immediateDamage.ToString();
                    var attackRecord = new dmAttackRecord();
                    attackRecord.attackerActor = spawningCreature;
                    attackRecord.defenderActor = victim;
                    dmUtilities.CreatureVsCreatureAttack(spawningCreature, victim, attackRecord, false, null,
                                                         this, DamageTypes.DMG_SPELL, dmg);
                    victim.fActorShake = 0.25f;

                    var effect = victim.AddNewStatusEffect("press_the_attack_bleed", victim);
                    if (effect != null)
                    {
                        // The bleed's recurring damage is replaced with a single entry built from
                        // the computed rate, such as "bleed,13,0.0". The blood emitter spawns only
                        // when the status was actually added.
                        effect.RecurringDamage = new List<dmDamageModifier>();
                        effect.RecurringDamage.Add(new dmDamageModifier("bleed," + regenRate.ToString() + ",0.0"));
                        var bloodEffect = game.SpawnEmitterFromArchetype("blood_impact_single_emitter");
                        bloodEffect.Location = victim.Location;
                    }
                }
            }

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Runs one turn of the wing commander. It zeroes this power's cooldown, advances the
        /// shockwaves still in flight, and then dispatches to the handler for the phase held in the
        /// "phase" script variable. An unrecognised phase returns false.
        /// </summary>
        public object dmscript_wing_commander_ai(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            strCooldownRounds = "0";
            iCooldownRounds = 0;

            dmCreature commander = invoker as dmCreature;
            if (commander == null)
            {
                return false;
            }

            // The shockwave list lives on the commander as a non-serialized script object. It is
            // created on the first call, so nothing advances that turn. Finished shockwaves are
            // pruned before the rest each get one update.
            List<WingCommanderShockwave> shockwaveList = commander.GetScriptVar_Object("shockwave_list") as List<WingCommanderShockwave>;
            if (shockwaveList != null)
            {
                shockwaveList.RemoveAll(sw => sw.bAllDone);
                foreach (var sw in shockwaveList)
                {
                    sw.DoUpdate();
                }
            }
            else
            {
                shockwaveList = new List<WingCommanderShockwave>();
                commander.SetScriptVar_Object_WillNotSerialize("shockwave_list", shockwaveList);
            }

            EWingCommanderPhase commanderPhase = (EWingCommanderPhase)commander.GetScriptVar_Int("phase");

            switch (commanderPhase)
            {
                case EWingCommanderPhase.PrepareArenaForMelee:
                    bScriptSucceeded = WingCommanderPhase_PrepareArenaForMelee(commander, this);
                    return bScriptSucceeded;
                case EWingCommanderPhase.NormalAttackMonstar:
                    bScriptSucceeded = WingCommanderPhase_DoNormalAttacks(commander, this);
                    return bScriptSucceeded;
                case EWingCommanderPhase.MeleeCrossRush:
                    bScriptSucceeded = WingCommanderPhase_MeleeCrossRush(commander, this);
                    return bScriptSucceeded;
            }

            return false;
        }

        /// <summary>
        /// Three-turn setup tracked in "prepare_arena_state". Turn 0 collects trap tiles and marks
        /// them as danger, turn 1 spawns feather-spike hazards on those tiles and casts the meteor
        /// barrage at the player, and turn 2 resets the state and enters the cross-rush phase.
        /// </summary>
        bool WingCommanderPhase_PrepareArenaForMelee(dmCreature commander, dmSpecialPower aiPower)
        {
            // Build a series of lines that are full of traps, all throughout the arena
            void MakeLineFullOfTraps(List<int> trapTileIDs, dmDungeonLevel theLevel, LocValue startLoc, LocValue endLoc, Vector2 direction)
            {
                // Walks from startLoc one direction step at a time, including endLoc itself, and
                // records the ID of each non-wall tile. endLoc must lie on that path or the loop
                // never stops.
                LocValue currentLoc = startLoc;
                bool bDone = false;
                while (!bDone)
                {
                    if (currentLoc == endLoc)
                    {
                        bDone = true;
                    }

                    var atTile = theLevel.GetTile(currentLoc);
                    if (atTile != null)
                    {
                        if (!atTile.IsWall())
                        {
                            trapTileIDs.Add(atTile.iTileID);
                        }
                    }
                    currentLoc.X += (int)direction.X;
                    currentLoc.Y += (int)direction.Y;
                }
            }

            int prepareArenaState = commander.GetScriptVar_Int("prepare_arena_state");

            // 0 == need to spawn the traps
            // 1 == already handled the traps, need to cast the meteors
            // 2 == done with both spawning the traps and the meteor barrage, need to exit the special phase
            if (prepareArenaState == 0)
            {
                List<int> tileIDs = new List<int>();
                dmDungeonLevel theLevel = dmUtilities.theGame.theCurrentLevel as dmDungeonLevel;

                // Two vertical lines at x=45 and x=52 and two horizontal lines at y=45 and y=52,
                // each spanning 41..56, plus the 2x2 centre at 48..49. Crossing tiles such as
                // (45,45) are added once per line, so their IDs appear twice in the list.
                MakeLineFullOfTraps(tileIDs, theLevel, new LocValue(45, 41), new LocValue(45, 56), new Vector2(0, 1));
                MakeLineFullOfTraps(tileIDs, theLevel, new LocValue(52, 41), new LocValue(52, 56), new Vector2(0, 1));

                MakeLineFullOfTraps(tileIDs, theLevel, new LocValue(41, 45), new LocValue(56, 45), new Vector2(1, 0));
                MakeLineFullOfTraps(tileIDs, theLevel, new LocValue(41, 52), new LocValue(56, 52), new Vector2(1, 0));

                MakeLineFullOfTraps(tileIDs, theLevel, new LocValue(48, 48), new LocValue(49, 48), new Vector2(1, 0));
                MakeLineFullOfTraps(tileIDs, theLevel, new LocValue(48, 49), new LocValue(49, 49), new Vector2(1, 0));

                foreach (var id in tileIDs)
                {
                    dmUtilities.theGame.SetDangerTile(theLevel.GetTile(id), 2, commander);
                }
                // The IDs are kept on the power instance so the next turn's state 1 can spawn
                // hazards on exactly these tiles.
                aiPower.storedTileIDs = tileIDs;
                commander.SetScriptVar_Int("prepare_arena_state", 1);
                return true;
            }
            else if (prepareArenaState == 1)
            {
                dmDungeonLevel theLevel = dmUtilities.theGame.theCurrentLevel as dmDungeonLevel;
                // One spike hazard per stored ID, with a lifetime of 18 and the commander as its
                // spawner, which lets dmscript_razor_sharp_plumage credit hits to the commander.
                foreach (var id in aiPower.storedTileIDs)
                {
                    var trapTile = theLevel.GetTile(id);
                    var hazard = dmUtilities.theGame.SpawnActorFromArchetype("haz_feather_spikes") as dmHazard;
                    theLevel.AddObjectToTile(hazard, trapTile);
                    hazard.Location = trapTile.Location;
                    hazard.iLifeTime = 18;
                    hazard.spawningCreature = commander;
                }

                // Cast the spell that launches feathers at the player all throughout that time
                var salvoTarget = dmUtilities.theGame.dungeonMans;
                dmscript_plant_sorceror_meteors(commander, commander.Location, salvoTarget.Location);
                commander.SetScriptVar_Int("prepare_arena_state", 2);
                return true;
            }
            else if (prepareArenaState == 2)
            {
                commander.SetScriptVar_Int("prepare_arena_state", 0);
                // Entering the rush phase also plans the first rush on this same turn.
                WingCommander_EnterPhase_MeleeCrossRush(commander, aiPower);
                return true;
            }

            return true;
        }

        void WingCommander_EnterPhase_DoNormalAttacks(dmCreature commander, dmSpecialPower aiPower)
        {
            // For each phase the monstar will take 16 actions, of which will include firing
            // a ranged AOE at the player
            commander.SetScriptVar_Int("rounds_left_in_phase", 16);
            // Switching "phase" makes the next call of dmscript_wing_commander_ai run the
            // normal-attack handler.
            commander.SetScriptVar_Int("phase", (int)EWingCommanderPhase.NormalAttackMonstar);
        }

        const int s_roundsPerRangedAttack = 4;
        /// <summary>
        /// Counts down the normal-attack phase and, on every fourth remaining round, adds a
        /// shockwave aimed at the player's current position. When the count reaches 0 the phase
        /// switches to arena preparation. Calls with no shockwave return false, which the
        /// dispatcher stores as the script's result.
        /// </summary>
        bool WingCommanderPhase_DoNormalAttacks(dmCreature commander, dmSpecialPower aiPower)
        {
            int roundsLeftInPhase = commander.GetScriptVar_Int("rounds_left_in_phase");
            roundsLeftInPhase--;
            commander.SetScriptVar_Int("rounds_left_in_phase", roundsLeftInPhase);
            // Example: starting from 16, the calls leave 15, 14 and so on. Shockwaves fire at 12,
            // 8 and 4, and at 0 the phase changes before the modulo check, so each phase fires
            // three shockwaves.
            if (roundsLeftInPhase <= 0)
            {
                // Done with our moment in the sun. Next phase!
                commander.SetScriptVar_Int("phase", (int)EWingCommanderPhase.PrepareArenaForMelee);
                return true;
            }

            // Fire a shockwave at the player if needed
            if (roundsLeftInPhase % s_roundsPerRangedAttack == 0)
            {
                // The list is always present here, because dmscript_wing_commander_ai creates it
                // before dispatching.
                var shockwaveList = commander.GetScriptVar_Object("shockwave_list") as List<WingCommanderShockwave>;
                var wcShockwave = new WingCommanderShockwave();
                wcShockwave.location = commander.Location;
                wcShockwave.moveDirection = dmUtilities.GetDirectionFrom(commander.Location,
                                                                         dmUtilities.theGame.dungeonMans.Location);
                wcShockwave.bDestroyWalls = false;
                wcShockwave.emitterOnExplosion = "emitter_earth_explosion";
                wcShockwave.damageToApplyToVictims = new List<DamageData>();
                // Damage is four times the commander's glory damage bonus, dealt as melee.
                wcShockwave.damageToApplyToVictims.Add(new DamageData(commander.GetGloryDamageBonus() * 4, DamageTypes.DMG_MELEE));
                shockwaveList.Add(wcShockwave);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Switches to the cross-rush phase, saves four rush start and end pairs as script ints
        /// indexed 0..3, resets the rush counter and state, and runs the first planning step
        /// immediately.
        /// </summary>
        void WingCommander_EnterPhase_MeleeCrossRush(dmCreature commander, dmSpecialPower aiPower)
        {
            commander.SetScriptVar_Int("phase", (int)EWingCommanderPhase.MeleeCrossRush);

            List<Vector2> startLocs = new List<Vector2>();
            List<Vector2> endLocs = new List<Vector2>();

            // Each rush is diagonal to the cross tiles.
            startLocs.Add(new Vector2(48, 41));
            // Pair i runs from startLocs[i] to endLocs[i] along one line, matching the directions
            // chosen in the switch of WingCommanderPhase_MeleeCrossRush. Example: 0 goes from
            // (48,41) to (48,56) heading CD_S, and 1 goes from (56,49) to (41,49) heading CD_W.
            startLocs.Add(new Vector2(56, 49));
            startLocs.Add(new Vector2(49, 56));
            startLocs.Add(new Vector2(41, 48));

            endLocs.Add(new Vector2(48, 56));
            endLocs.Add(new Vector2(41, 49));
            endLocs.Add(new Vector2(49, 41));
            endLocs.Add(new Vector2(56, 48));

            for (int i = 0; i < 4; i++)
            {
                commander.SetScriptVar_Int("rush_start_x_" + i.ToString(), (int)startLocs[i].X);
                commander.SetScriptVar_Int("rush_start_y_" + i.ToString(), (int)startLocs[i].Y);
                commander.SetScriptVar_Int("rush_end_x_" + i.ToString(), (int)endLocs[i].X);
                commander.SetScriptVar_Int("rush_end_y_" + i.ToString(), (int)endLocs[i].Y);
            }

            commander.SetScriptVar_Int("melee_rush_count", 0);
            commander.SetScriptVar_Int("melee_rush_state", 0);

            WingCommanderPhase_MeleeCrossRush(commander, aiPower);
        }

        // If 0, set up a rush on the next target
        // If 1, do the melee-crossing attack.
        // If 2, clean up and go back to normal phase if done
        bool WingCommanderPhase_MeleeCrossRush(dmCreature commander, dmSpecialPower aiPower)
        {
            // State 0 jumps to a rush's start and marks its path as danger, state 1 performs the
            // charge, and state 2 either loops back to state 0 or, after six rushes, returns to
            // normal attacks. Each state takes one call.
            int meleeRushState = commander.GetScriptVar_Int("melee_rush_state");

            if (meleeRushState == 0)
            {
                // Set up the pending crossing attack
                int whichCross = commander.GetScriptVar_Int("melee_rush_count") % 4;

                Vector2 startLoc = new Vector2(commander.GetScriptVar_Int("rush_start_x_" + whichCross.ToString()),
                                               commander.GetScriptVar_Int("rush_start_y_" + whichCross.ToString()));
                Vector2 endLoc = new Vector2(commander.GetScriptVar_Int("rush_end_x_" + whichCross.ToString()),
                                               commander.GetScriptVar_Int("rush_end_y_" + whichCross.ToString()));
                dmDungeonLevel theLevel = dmUtilities.theGame.theCurrentLevel as dmDungeonLevel;
                dmUtilities.CreatureSpecialMovement(commander, theLevel.GetTile((LocValue)startLoc), 12.0f, dmUtilities.theGame, SpecialMovementType.Jump, true, false, commander);
                CompassDirection direction = CompassDirection.CD_MAX;
                switch (whichCross)
                {
                    case 0:
                        direction = CompassDirection.CD_S;
                        break;
                    case 1:
                        direction = CompassDirection.CD_W;
                        break;
                    case 2:
                        direction = CompassDirection.CD_N;
                        break;
                    case 3:
                        direction = CompassDirection.CD_E;
                        break;
                }

                // Make the path as dangerous as the attack locs
                Vector2 travelLocation = startLoc;
                bool bPlannedAttack = false;
                // The two flanking directions are offset 6 and 2 steps from the travel direction,
                // wrapping at CD_MAX. Each path step therefore marks three tiles.
                CompassDirection rightOfTravel = (CompassDirection)(((int)direction + 6) % (int)CompassDirection.CD_MAX);
                CompassDirection leftOfTravel = (CompassDirection)(((int)direction + 2) % (int)CompassDirection.CD_MAX);

                while (!bPlannedAttack)
                {
                    aiPower.storedTileIDs.Add(theLevel.GetTile((LocValue)travelLocation).iTileID);
                    aiPower.storedTileIDs.Add(theLevel.GetTileNeighbor((LocValue)travelLocation, rightOfTravel).iTileID);
                    aiPower.storedTileIDs.Add(theLevel.GetTileNeighbor((LocValue)travelLocation, leftOfTravel).iTileID);
                    // The walk includes endLoc and stops only on reaching it exactly, so each end
                    // point must lie straight along its direction from the start.
                    if (travelLocation == endLoc)
                    {
                        bPlannedAttack = true;
                        break;
                    }
                    travelLocation = (Vector2)theLevel.GetTileNeighbor((LocValue)travelLocation, direction).Location;
                }
                foreach (var id in aiPower.storedTileIDs)
                {
                    dmUtilities.theGame.SetDangerTile(theLevel.GetTile(id), 2, commander);
                }


                commander.SetScriptVar_Int("melee_rush_state", 1);
                // The end point is stored as a non-serialized object so state 1 on the next call
                // knows where to charge.
                commander.SetScriptVar_Object_WillNotSerialize("charge_end_loc", endLoc);
                bScriptSucceeded = true;
                return true;
            }
            else if (meleeRushState == 1)
            {
                // Execute the charge
                Vector2 endLoc = (Vector2)commander.GetScriptVar_Object("charge_end_loc");
                // The charge starts from wherever the commander is now, which is the start tile it
                // jumped to during state 0.
                dmscript_wing_commander_charge_execute(commander, commander.Location, (LocValue)endLoc);
                commander.SetScriptVar_Int("melee_rush_state", 2);
                // Counting happens once per executed charge, so the check in state 2 sees the
                // total so far.
                commander.ModifyScriptVar_Int("melee_rush_count", 1);
                bScriptSucceeded = true;
                return true;
            }
            else if (meleeRushState == 2)
            {
                commander.SetScriptVar_Int("melee_rush_state", 0);
                // The sixth completed charge hands control back to the normal-attack phase with a
                // fresh 16-round counter.
                if (commander.GetScriptVar_Int("melee_rush_count") >= 6)
                {
                    WingCommander_EnterPhase_DoNormalAttacks(commander, aiPower);
                }
                bScriptSucceeded = true;
                return true;
            }

            // Reached only for an unknown rush state, and it still reports success.
            bScriptSucceeded = true;
            return true;
        }
    }
}
