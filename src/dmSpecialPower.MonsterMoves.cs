/*
 * Monster special-power scripts on dmSpecialPower. Most take an invoker plus start and end
 * locations; the death script takes a victim and an inflictor instead. Each reports its outcome
 * through the shared bScriptSucceeded field and returns null, true or false. Scripts read the
 * current level and hero through dmUtilities.theGame, check tiles and targets, then move
 * creatures, spawn actors, hazards, emitters and particles, or change status effects and items.
 * Banner zones from GetTilesUnderSpecialBannerEffects limit forced movement, mostly through
 * IsTileBlockedForSpecialMovement. The meteor and rock scripts work in pairs: a planting script
 * scatters an execute power around the hero, and each execute call hands off to
 * CreateMeteorAttack, which stores damage in the attacker's script vars for a launched impact
 * script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;



namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        /// <summary>
        /// Pulls the creature on the end tile onto a free tile next to the invoker's start tile. It
        /// fails on a missing tile, on a tile with no damageable actor, when no clear neighbour
        /// exists, or when the target stands in a teleport-blocking banner zone. Only the banner
        /// case plays feedback.
        /// </summary>
        public object dmscript_beckon_foe(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;

            WorldTile tile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (tile == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // Only an actor that can be damaged counts as a target, and it is found among the
            // tile's contained objects.
            dmActor objectTarget = tile.GetActorThatCanBeDamagedFromContainsObjects();
            if (objectTarget == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            CompassDirection direction = dmUtilities.GetDirectionFrom(startLoc, endLoc);

            // The clear-space search gives back startLoc itself when it finds nothing, so equality
            // here means there is no free tile to pull the target to.
            LocValue clearSpot = level.FindClearSpaceAdjacentTo(startLoc, false, true);
            if (clearSpot == startLoc)
            {
                bScriptSucceeded = false;
                return null;
            }

            // This runs after the clear-space test, so a surrounded invoker fails silently even
            // when the target is under a banner.
            if (IsTileBlockedForSpecialMovement(tile))
            {
                // We do a little  hook shot arrow effect aiming at the target to visually sell this one
                dmEmitter hookEmitter = theGame.SpawnEmitterFromArchetype("emitter_hookshot");
                hookEmitter.Location = startLoc;
                hookEmitter.endLocation = (Vector2)endLoc;

                dmAudio.PlayUIFX("weapon_miss");

                // Play our juke + vfx
                objectTarget.Juke(32.0f, CompassDirection.CD_MAX);


                // Vfx
                dmEmitter deflectedEffectEmitter = theGame.SpawnEmitterFromArchetype("emitter_deflect_projectiles_activate");
                deflectedEffectEmitter.Location = objectTarget.Location;

                // Flavored text
                theGame.CreateFloatingText("^A1", false, Color.White, (Vector2)objectTarget.Location, 1.2, 64);
                theGame.AddStringToLog("^3" + objectTarget.Name + "^7 won't be pulled out from under a ^3Mighty Banner^7");

                bScriptSucceeded = false;
                return null;
            }

            WorldTile tileReceivingArriver = level.GetTile(clearSpot);

            LocValue finalLocation;
            // The landing tile is the location returned by the line trace from the target toward
            // the free tile, not the free tile itself.
            LocValue dValue = theGame.theCurrentLevel.GetLineMovementBetween(endLoc, tileReceivingArriver.Location, out finalLocation, true, true);
            tile = dmUtilities.theGame.theCurrentLevel.GetTile(dValue);
            dmUtilities.CreatureSpecialMovement(objectTarget, tile, 12.0f, dmUtilities.theGame, SpecialMovementType.Jump, true, false, invoker);
            theGame.AddStringToLog(invoker.Name + " pulls " + objectTarget.Name + " into the fight!");

            bScriptSucceeded = true;
            return null;
        }


        /// <summary>
        /// Shoves every creature in sight within 7 tiles of the start location up to 4 tiles in the
        /// direction from start to end, unless the target tile lies in a purposed dungeon room.
        /// </summary>
        public object dmscript_tides_of_battle(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;

            WorldTile tile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (tile == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // Only dungeon levels have rooms, so on other level types the room check is skipped.
            // The room is taken from the target tile, not the invoker's tile, and a room with
            // bHasPurpose refuses the push.
            dmDungeonLevel dl = level as dmDungeonLevel;
            if (dl != null)
            {
                int roomID = tile.iOwningRoom;
                dmDungeonRoom room = dl.GetRoomFromID(roomID);
                if (room != null && room.bHasPurpose==true)
                {
                    bScriptSucceeded = false;
                    return null;
                }
            }

            CompassDirection direction = dmUtilities.GetDirectionFrom(startLoc, endLoc);
            // The range list holds all creatures in line of sight, allies included. Everyone
            // pushed travels in the one direction from start to end, not outward from the invoker.
            List<dmCreature> enemies = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 7);
            bool bForwardToDM = false;
            WorldTile twtDM = level.GetTile(theGame.dungeonMans.Location);
            List<WorldTile> tilesInfectedByMightyBanners = null;
            List<WorldTile> tilesBlockingTeleport = null;
            // Both lists are filled through the ref parameters, and only the teleport-blocking
            // list is used here.
            theGame.GetTilesUnderSpecialBannerEffects(ref tilesInfectedByMightyBanners, ref tilesBlockingTeleport);
            // A hero standing where a banner prevents teleporting is left out of the push.
            if (tilesBlockingTeleport.Contains(twtDM))
            {
                bForwardToDM = true;
            }

            foreach (dmCreature enemy in enemies)
            {


                if (enemy == invoker)
                    continue;

                // Obstacle-allegiance creatures stay put, and the invoker is skipped so it is not
                // carried along by its own wave.
                if (enemy.strMyAllegiance=="allegiance_obstacle")
                    continue;

                if (enemy == theGame.dungeonMans && bForwardToDM)
                    continue;

                LocValue collisionLoc, destination;
                // Each creature is traced up to 4 tiles along the cast direction. The collision
                // location is ignored, and the destination, wherever the trace stopped, becomes
                // the knockback target.
                dmUtilities.CalculateLineMovement(enemy, dmUtilities.GetVectorFromCompassDirection(direction), 4, out destination, out collisionLoc, true, true);

                WorldTile destinationTile = level.GetTile(destination);
                
                dmUtilities.CreatureSpecialMovement(enemy, destinationTile, 8.0f, theGame, SpecialMovementType.Knockback, true, true, invoker);
            }



            // The log line and sound play whenever the room check passes, even if nobody was in
            // range.
            theGame.AddStringToLog("^3" + invoker.Name + "^7 shifts the Tides of Battle!");
            dmAudio.PlayFX("wind_gust");

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Marks the end location with a poison splat and drops a haz_gas_bandit_necromanser hazard
        /// there, owned by the invoker.
        /// </summary>
        public object dmscript_necromanser_gas(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;

            WorldTile tile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (tile == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            dmEmitter poisonSplatEmitter = theGame.SpawnEmitterFromArchetype("emitter_poison_splat");
            poisonSplatEmitter.Location = endLoc;


            dmHazard hazard = (dmHazard)theGame.SpawnActorFromArchetype("haz_gas_bandit_necromanser");
            hazard.Location = endLoc;
            // The invoker must be a dmCreature for this cast to succeed. The gas records it as the
            // creature that spawned it.
            hazard.spawningCreature = (dmCreature)invoker;
            


            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Applies a poison damage-over-time whose strength comes from the attacker's natural
        /// melee. Attacker and defender come from GetGameLevelCasterAndTarget using the end
        /// location. With no defender it returns null without touching bScriptSucceeded.
        /// </summary>
        public object dmscript_choking_vapors_damage(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = null;
            dmDungeonLevel level = null;
            WorldTile startTile = null;

            dmCreature attacker = null;
            dmCreature defender = null;
            GetGameLevelCasterAndTarget(ref theGame, ref level, ref startTile, ref attacker, ref defender, invoker, endLoc);
            if (defender == null)
                return null;

            dmStatusEffect dotEffect = defender.AddNewStatusEffect("poison_gas_dot", attacker);
            if (dotEffect != null)
            {
                // The archetype's own recurring damage is cleared, so the single entry added below
                // is the only source of ticks.
                dotEffect.RecurringDamage.Clear();

                // Damage is based off how much damage that the attacker punches for.
                int iDamageValueToApply = 0;
                List<DamageData> dmgMelee = attacker.GetNaturalMeleeAttacks(false);
                for(int i = 0; i < dmgMelee.Count;i++)
                {
                    iDamageValueToApply += dmgMelee[i].iAmountOfDamage;
                }
                // This is integer division. For example, natural attacks of 6 and 5 total 11, and
                // 11/4 gives 2, so the entry added is "poison,2". A total under 4 gives ticks of
                // 0.
                iDamageValueToApply /= 4;
                dotEffect.RecurringDamage.Add(new dmDamageModifier("poison," + iDamageValueToApply.ToString()));
            }

            bScriptSucceeded = true;
            return null;
        }


        /// <summary>
        /// Deals environmental damage whose base comes from the attacker's hazard_damage script var
        /// rather than its attacks, then runs it through the defender's normal combat calculation.
        /// </summary>
        public object dmscript_elemental_damage_tile(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = null;
            dmDungeonLevel level = null;
            WorldTile startTile = null;

            dmCreature attacker = null;
            dmCreature defender = null;
            // As in the other damage scripts, a missing defender returns null and leaves
            // bScriptSucceeded as it was.
            GetGameLevelCasterAndTarget(ref theGame, ref level, ref startTile, ref attacker, ref defender, invoker, endLoc);
            if (defender == null)
                return null;



            // Here we generate more data since this script doesn't assume that the caster is a monster.
            DamageData baseDamage = new DamageData(attacker.GetScriptVar("hazard_damage"));

            int iCritPower = 0, iCritChance = 0;
            // Crit chance and crit power start at zero and are passed by ref into the combat
            // calculation.
            int iDamageAfterArmor = defender.CalculateCombatDamage(baseDamage, attacker, 0, ref iCritChance, ref iCritPower);

            // Match up to the final calculation
            baseDamage.iAmountOfDamage = iDamageAfterArmor;

            // The record carries the post-armor amount, so DeliverPayload and the log line below
            // report the same number.
            dmAttackRecord ar = new dmAttackRecord();
            ar.attackerActor = attacker;
            ar.defenderActor = defender;
            ar.damageToDefender.Add(baseDamage);

            string sDisplayToAdd = "^3" + defender.Name + "^7 takes " + baseDamage.iAmountOfDamage.ToString() + " " + dmUtilities.GetFriendlyNameForDamageType(baseDamage.typeOfDamage) + " damage from the environment!";
            ar.AddDisplayString(sDisplayToAdd);
            ar.DeliverPayload(theGame);

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Rings the hero with conjured actors. It needs the hero on the start or end tile, fills
        /// the empty, non-wall, unbannered neighbours of both tiles with strModifiedConjureActor,
        /// and then gives a creature caster every effect named in statusEffectsOnCaster.
        /// </summary>
        public object dmscript_icy_prison(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;

            WorldTile startingTile = level.GetTile(startLoc);

            bool bContainsDM = false;
            
            if (startingTile == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            WorldTile endingTile = level.GetTile(endLoc);
            if (endingTile == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // The hero may stand on either tile. With neither, nothing is conjured and the script
            // fails.
            if (endingTile.ContainedObjects().Contains(theGame.dungeonMans))
            {
                bContainsDM = true;
            }
            else if (startingTile.ContainedObjects().Contains(theGame.dungeonMans))
            {
                bContainsDM = true;
            }

            if (!bContainsDM)
            {
                bScriptSucceeded = false;
                return null;
            }


            WorldTile targetTile = null;

            List<WorldTile> tilesInfectedByMightyBanners = null;
            List<WorldTile> tilesBlockingTeleport = null;
            theGame.GetTilesUnderSpecialBannerEffects(ref tilesInfectedByMightyBanners, ref tilesBlockingTeleport);


            // Indices 0 through 7 walk the eight neighbours. Each pass handles one neighbour of
            // the start tile and one of the end tile.
            for (int i = 0; i < 8; i++)
            {


                targetTile = level.GetTileNeighbor(startingTile, i);
                // Tiles under a mighty banner are left open. This uses the first banner list, not
                // the teleport list.
                if (targetTile != null && targetTile.IsEmpty() && !targetTile.IsWall() && !tilesInfectedByMightyBanners.Contains(targetTile))
                {
                    dmActor featuresActor = theGame.SpawnActorFromArchetype(strModifiedConjureActor);
                    featuresActor.Location = targetTile.Location;
                    targetTile.AddObjectToContainedList(featuresActor);

                    theGame.SpawnEmitterFromArchetype("summoning_poof").Location = featuresActor.Location;

                }


                targetTile = level.GetTileNeighbor(endingTile, i);
                if (targetTile != null && targetTile.IsEmpty() && !targetTile.IsWall() && !tilesInfectedByMightyBanners.Contains(targetTile))
                {
                    dmActor featuresActor = theGame.SpawnActorFromArchetype(strModifiedConjureActor);
                    featuresActor.Location = targetTile.Location;
                    targetTile.AddObjectToContainedList(featuresActor);

                    theGame.SpawnEmitterFromArchetype("summoning_poof").Location = featuresActor.Location;
                }
            }


            // Grant the caster the defensive and offensive buffs they have.
            if (invoker is dmCreature)
            {
                // This runs after the ring is built, and each listed effect is applied with the
                // caster as its own source. A non-creature invoker still gets the ring but no
                // effects.
                foreach (string se in statusEffectsOnCaster)
                {
                    dmCreature creatureInvoker = (dmCreature)invoker;
                    creatureInvoker.AddNewStatusEffect(se,creatureInvoker);
                }
            }

            bScriptSucceeded = true;
            return null;
        }


        /// <summary>
        /// Shared by the beckon, toss and bull rush scripts to refuse forced movement. The banner
        /// lists are rebuilt on every call.
        /// </summary>
        public bool IsTileBlockedForSpecialMovement(WorldTile wt)
        {
            List<WorldTile> tilesInfectedByMightyBanners = null;
            List<WorldTile> tilesBlockingTeleport = null;
            dmUtilities.theGame.GetTilesUnderSpecialBannerEffects(ref tilesInfectedByMightyBanners, ref tilesBlockingTeleport);
            // Only tiles where a banner prevents teleporting block special movement; tiles where a
            // banner only prevents spawning do not.
            return tilesBlockingTeleport.Contains(wt);
        }

        /// <summary>
        /// Throws a creature from the end tile over the invoker, landing it up to 5 tiles past the
        /// invoker on the far side, unless that tile is under a teleport-blocking banner.
        /// </summary>
        public object dmscript_toss_behind(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;

            WorldTile startingTile = level.GetTile(startLoc);
            WorldTile tile = level.GetTile(endLoc);

            if (tile == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            if (IsTileBlockedForSpecialMovement(tile))
            {
                theGame.AddStringToLog("^3" + invoker.Name + "^7 can't move anyone out of the shadow of this banner!");
                bScriptSucceeded = false;
                return null;
            }

            dmCreature defender = null;
            // If several other creatures share the tile, the last one in the contained list is
            // chosen.
            foreach (dmObject obj in tile.ContainedObjects())
            {
                if (obj is dmCreature && obj != invoker)
                {
                    defender = (dmCreature)obj;
                }
            }
            if (defender == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // The direction points from the victim to the invoker, so the walk from the invoker's
            // tile carries on past it. For example, a victim north of the invoker gives south, and
            // it lands up to 5 tiles south of the invoker.
            CompassDirection dir = dmUtilities.GetDirectionFrom(defender.Location, invoker.Location);

            int iLoop = 5;
            WorldTile currentTile = startingTile;
            for (int i = 0; i < iLoop; i++)
            {
                WorldTile nextTile = level.GetTileNeighbor(currentTile, dir);
                // The walk stops before any missing, clipped or unjumpable tile. If the very first
                // step fails, the landing tile is the invoker's own start tile.
                if (nextTile == null || nextTile.bClipped || !nextTile.CanBeJumped())
                {
                    break;
                }

                foreach (dmActor a in nextTile.ContainedObjects())
                {
                    if (a.bBlockLOS && a.bBlockTileEntry)
                    {
                        break;
                    }
                    // Doors along the path are passed the thrown creature through MarkForCrushing.
                    if (a is dmDoor)
                    {
                        ((dmDoor)a).MarkForCrushing(defender);
                    }
                }
                currentTile = nextTile;
            }

            // To convey that the toss did something other than "jump".
            theGame.SpawnEmitterFromArchetype("blunt_impact_emitter").Location = defender.Location;
            dmUtilities.CreatureSpecialMovement(defender, currentTile, 7.5f, theGame, SpecialMovementType.Jump, true, invoker);

            theGame.AddStringToLog("^3" + invoker.Name + "^7 tosses ^3" + defender.Name + "^7 behind him!");
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Knocks the target straight away from the invoker for up to 12 tiles. The slide stops
        /// only at a missing or clipped tile, so unlike the toss it does not check jumpability or
        /// what the tiles contain.
        /// </summary>
        public object dmscript_bull_rush_knockback(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel level = null;
            WorldTile startTile = null;

            dmCreature attacker = null;
            dmCreature defender = null;

            GetGameLevelCasterAndTarget(ref theGame, ref level, ref startTile, ref attacker, ref defender, invoker, endLoc);

            if (defender == null) { bScriptSucceeded = false; return null; }



            WorldTile starterTile = level.GetTile(startLoc);

            // The banner check and the walk below both use the startTile filled by
            // GetGameLevelCasterAndTarget.
            if (IsTileBlockedForSpecialMovement(startTile))
            {
                theGame.AddStringToLog("^3" + invoker.Name + "^7 can't move anyone out of the shadow of this banner!");
                bScriptSucceeded = false;
                return null;
            }

            CompassDirection ourDir = dmUtilities.GetDirectionFrom(invoker.Location, defender.Location);
            WorldTile currentTile = startTile;
            int loopDay = 12;
            // loopDay counts down the 12 steps. Setting it to 0 ends the loop at the first missing
            // or clipped neighbour, which leaves currentTile on the last passable tile.
            while (loopDay > 0)
            {
                loopDay--;
                WorldTile nextTile = level.GetTileNeighbor(currentTile, ourDir);
                if (nextTile == null  || nextTile.bClipped == true)
                {
                    loopDay = 0; // we hit a wall
                }
                else
                {
                    currentTile = nextTile;
                }
            }

            dmParticleEffect newParticle = dmUtilities.CreatureSpecialMovement(defender, currentTile, 24.0f, theGame, SpecialMovementType.Knockback, true, attacker);

            dmAudio.PlayFX("weapon_1h_blunt_hit");

            // When the movement produced a particle, the impact emitter waits for it to end.
            // Otherwise it plays at once at the target's current spot.
            if (newParticle != null)
            {
                newParticle.AddEmitterOnEnd("blunt_impact_emitter", defender, 0);
            }
            else
            {
                theGame.SpawnEmitterFromArchetype("blunt_impact_emitter").Location = defender.Location;
            }

            bScriptSucceeded = true;
            return true; // We don't want our death script to repeat itself.
        }

        /// <summary>
        /// Makes a creature leap at the hero, or at the first enemy near the hero if the pouncer is
        /// the hero's ally, and bite on landing. Short-range hops skip the bite, and an explosive
        /// variant sets fire to creatures around its take-off point instead.
        /// </summary>
        public object dmscript_pounce_and_bite(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            if (invoker == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmCreature attacker = invoker as dmCreature;
            if (attacker == null || !attacker.CanMove())
            {
                bScriptSucceeded = false;
                return null;
            }
            dmCreature defender = theGame.dungeonMans;
            if (defender == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // A pouncer that is not hostile to the hero picks the first enemy found within 5 tiles
            // of the hero's position. With none found, it fails.
            if (!attacker.IsEnemyOf("allegiance_dungeonmans"))
            {
                List<dmCreature> creaturesAvailable = dmUtilities.GetEnemiesInLosAndRangeWithScoreAndCentroid(attacker, theGame.dungeonMans.Location, 5, out int iAvailableEnemyScore, out LocValue testCentroid);
                if (creaturesAvailable.Count > 0)
                {
                    defender = creaturesAvailable[0];
                }
                else
                {
                    bScriptSucceeded = false;
                    return null;
                }
            }




            bool exploder = invoker.ArchetypeName == "explosive_pouncebiter";

            WorldTile defenderTile = level.GetTile(defender.Location);
            WorldTile attackerTile = level.GetTile(invoker.Location);

            // More than 2 tiles away means a long leap to a tile beside the target. Otherwise it
            // is a short hop to the spot FindJumpOrTossDestination returns, with 1 as its last
            // argument. Trigers and pet birds only ever do the long leap.
            bool bJump = ((defender.Location.FlatTileDistanceFrom(invoker.Location) > 2));

            if (invoker.ArchetypeName.Contains("triger") || invoker is dmPetBird)
            {
                if (!bJump)
                {
                    bScriptSucceeded = false;
                    return null;
                }
            }

            WorldTile chosenTile = null;
            if (bJump)
            {
                // Line of sight to the target is required only for the long leap.
                if (!level.LineOfSightBetween(attackerTile.Location, defenderTile.Location))
                {
                    bScriptSucceeded = false;
                    return null;
                }


                // The start index is random and is incremented before each use, wrapping to CD_N
                // at 8, so all eight neighbours are tried once starting from a random point. For
                // example, a roll of 7 becomes 8 and wraps, so CD_N is tested first.
                CompassDirection random = (CompassDirection)(dmUtilities.RandomInt() % 8);

                for (int i = 0; i < 8; i++)
                {
                    random++;

                    if ((int)random >= 8)
                    {
                        random = CompassDirection.CD_N;
                    }

                    WorldTile neighbor = level.GetTileNeighbor(defenderTile, random);

                    // The landing tile must be open, empty floor that is also visible from the
                    // pouncer's tile.
                    if (neighbor != null
                        && !neighbor.IsWall()
                        && neighbor.IsEmpty()
                        && level.LineOfSightBetween(attackerTile.Location, neighbor.Location)

                        )
                    {
                        chosenTile = neighbor;
                        break;
                    }
                }
            }
            else
            {
                chosenTile = dmUtilities.FindJumpOrTossDestination(level, attackerTile, defender.Location, 1);
            }

            // No neighbour passed the checks, or no hop destination was found.
            if (chosenTile == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            LocValue startingLocation = invoker.Location;

            if (exploder == true)
            {
                theGame.SpawnEmitterFromArchetype("foomsplosion_impact_emitter").Location = startingLocation;
            }

            // The pouncer always moves once it gets this far. What follows depends on whether this
            // was a long leap.
            dmParticleEffect pe = dmUtilities.CreatureSpecialMovement(invoker, chosenTile, 16.0f, theGame, SpecialMovementType.Jump, true, invoker);

            // A short hop deals no bite. An explosive pouncebiter instead sets fire to every other
            // creature within 1 tile of where it took off, and its burst emitter has already
            // spawned there.
            if (bJump == false)
            {
                if (exploder == true)
                {
                    List<dmCreature> affectedCreatures = dmUtilities.GetAllCreaturesInLOSAndRange(startingLocation, 1);
                    if (affectedCreatures != null)
                    {
                        foreach (dmCreature a in affectedCreatures)
                        {
                            if (a == invoker)
                                continue;

                            a.AddNewStatusEffect("on_fire_enemy_02", invoker);
                        }
                    }
                }
                bScriptSucceeded = true;
                return null;
            }




            // Turn to face the target. An equal X keeps the current facing.
            if (invoker.Location.X < defender.Location.X)
            {
                invoker.bFacingRight = true;
            }
            else if (invoker.Location.X > defender.Location.X)
            {
                invoker.bFacingRight = false;
            }



            if (attacker != null)
            {
                dmAttackRecord ar = new dmAttackRecord();
                ar.attackerActor = attacker;
                ar.defenderActor = defender;


                // Gear
                dmWeapon activeWeapon = null;
                // The weapon-slot item, if any, goes into the attack; otherwise null is passed.
                if (attacker.equippedItems[(int)ESlot.SLOT_WEAPON] != null)
                {
                    activeWeapon = (dmWeapon)attacker.equippedItems[(int)ESlot.SLOT_WEAPON];
                }

                // Actual damage number calc
                if (defender != null)
                {
                    // With a movement particle, the attack record and hit emitter ride on it and
                    // arrive when the leap ends, and the flag tells CreatureVsCreatureAttack that
                    // the payload handles the damage. Without a particle, the hit emitter spawns
                    // now, anchored to the target's consumer or to the target as the emitter's
                    // settings choose.
                    bool bLetArkenPayloadHandleDamage = false;
                    if (pe != null)
                    {
                        pe.AddPayloadToDeliver(ar);
                        pe.AddEmitterOnEnd(this.strHitTargetEmitter, defender, 0);
                        bLetArkenPayloadHandleDamage = true;
                    }
                    else if (strHitTargetEmitter != null)
                    {
                        dmEmitter hitEmitter = theGame.SpawnEmitterFromArchetype(this.strHitTargetEmitter);
                        hitEmitter.Location = defender.Location;
                        hitEmitter.endLocation = (Vector2)defender.Location;
                        if (hitEmitter.bShouldAnchorToConsumedActor)
                        {
                            hitEmitter.SetAnchorActor((dmActor)defender.objectConsumingMe);
                        }
                        else if (hitEmitter.bShouldAnchorEffects)
                        {
                            hitEmitter.SetAnchorActor((dmActor)defender);
                        }
                    }

                    dmUtilities.CreatureVsCreatureAttack(attacker, defender, ar, bLetArkenPayloadHandleDamage, activeWeapon, null, DamageTypes.DMG_MELEE);
                }
            }




            bScriptSucceeded = true;
            return null;
        }



        /// <summary>
        /// Lets a Cartographage within 3 tiles and in the hero's sight steal the level map once.
        /// Each attempt tops up its cartographage_effect, and the effect's iSpecialVar1 records
        /// that the theft has happened.
        /// </summary>
        public object dmscript_try_to_steal_map(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;

            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // The invoker must be a dmMonster for this cast to succeed.
            dmMonster badGuy = (dmMonster)invoker;

            WorldTile source = level.GetTile(badGuy.Location);
            // The thief's own tile must be in the hero's line of sight.
            if (source == null || !source.bHasHeroLOS)
            {
                bScriptSucceeded = false;
                return null;
            }

            // Too far away to work
            if (badGuy.iFlatDistanceFromHero > 3)
            {
                bScriptSucceeded = false;
                return null;
            }

            dmStatusEffect dmse_cartographage_effect = null;
            // If several matching effects exist, the last one found is used.
            foreach (dmStatusEffect se in badGuy.statusEffects)
            {
                if (se.ArchetypeName == "cartographage_effect")
                {
                    dmse_cartographage_effect = se;
                }
            }
            if (dmse_cartographage_effect == null)
            {
                dmse_cartographage_effect = badGuy.AddNewStatusEffect("cartographage_effect", badGuy);
            }

            // Re-up the time on the statuseffect
            if (dmse_cartographage_effect.iDurationRemaining < 10000)
            {
                // Each attempt adds 1000 while the value is under 10000, so it can pass 10000 by
                // up to 999. For example, 9500 becomes 10500 and then stops growing.
                dmse_cartographage_effect.iDurationRemaining += 1000;
            }

            // Success, no more tries
            if (dmse_cartographage_effect.iSpecialVar1 == 1)
            {
                // Once the map is stolen, later attempts only keep the thief's too-close distance
                // at 10 and report failure.
                badGuy.fTooCloseDistance = 10.0f;
                bScriptSucceeded = false;
                return null;
            }



            // The flag is set before the steal, so the steal runs once per effect instance.
            dmse_cartographage_effect.iSpecialVar1 = 1;
            badGuy.fTooCloseDistance = 10.0f;
            theGame.AddStringToLog("That Cartographage just ^3stole your map!^7 Catch him and kill him before he ^3eats it!^7");

            LocValue sourceLocation = dmUtilities.theGame.dungeonMans.Location;

            dmParticleEffect pe = theGame.SpawnParticleEffectFromArchetype("particle_stolen_map");
            pe.Location = sourceLocation;
            pe.destination = (Vector2)badGuy.Location;
            pe.rotateSpeed = 180.0;

            // The particle is only for show; ExecuteMapSteal is the call that changes the level.
            level.ExecuteMapSteal();

            bScriptSucceeded = true;
            return true;
        }


        /// <summary>
        /// Drops the stolen map item when the Cartographage dies in the hero's sight while still
        /// carrying cartographage_effect. Dying out of sight, or without the effect, drops nothing.
        /// </summary>
        public object dmscript_cartographage_death_script(dmCreature victim, dmCreature inflictor)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;

            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            dmMonster badGuy = (dmMonster)victim;

            WorldTile source = level.GetTile(badGuy.Location);
            if (source == null || !source.bHasHeroLOS)
            {
                bScriptSucceeded = false;
                return null;
            }

            dmStatusEffect dmse_cartographage_effect = null;
            foreach (dmStatusEffect se in badGuy.statusEffects)
            {
                if (se.ArchetypeName == "cartographage_effect")
                {
                    dmse_cartographage_effect = se;
                }
            }
            if (dmse_cartographage_effect == null)
            {

                bScriptSucceeded = false;
                return null;
            }



            dmItem stolenMap = theGame.SpawnItemFromArchetype("stolen_map_item");


            // TossLoot flies the map from the corpse to the nearby tile chosen here.
            WorldTile dropDestination = dmUtilities.GetSuitableNearbyTileForLootToss(badGuy.Location);

            dmUtilities.TossLoot(badGuy.Location, dropDestination.Location, stolenMap, false);
            theGame.AddStringToLog("^3The Cartographage dropped your map!^7");


            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Curses one random equipped item of the hero on the end tile. It strips the item's good
        /// enchantments, adds one of two nurfed curses, reveals the item, then plays feedback and
        /// pauses the game for a second.
        /// </summary>
        public object dmscript_apply_nurphebite(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            }


            dmHero TargetHero = null;
            WorldTile tileUnderDM = level.GetTile(endLoc);
            if (tileUnderDM == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            // Only the first hero found on the end tile is targeted.
            foreach (dmActor a in tileUnderDM.ContainedObjects())
            {
                if (a is dmHero)
                {
                    TargetHero = (dmHero)a;
                    break;
                }
            }
            if (TargetHero == null)
            {
                bScriptSucceeded = false;
                return null;
            }


            dmItem corruptedItem = null;
            int iTimes = 0;
            while (iTimes < 100
                && corruptedItem == null)
            {

                iTimes++;

                // Slots 0 through 12 are drawn at random, up to 100 times. Empty, cursed and
                // legendary slots are redrawn, and repeat draws are possible, so a valid item can
                // be missed by bad luck.
                var slot = dmUtilities.RandomInt() % 13;
                corruptedItem = TargetHero.equippedItems[slot];
                // No curses
                if (corruptedItem == null || corruptedItem.IsCursed() || corruptedItem.bLegendary == true)
                {
                    corruptedItem = null;
                    continue;
                }
            }

            // Nothing worth corrupting? Leave.
            if (corruptedItem == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // grab this before the strip so we can say what we're destroying
            string strItemName = corruptedItem.GetName();

            // implode the item
            corruptedItem.StripGoodEnchantments();
            // A 1d6 roll of 1 to 3 gives the _01 curse and 4 to 6 gives the _02 curse, an even
            // split.
            if (dmUtilities.RollDice("1d6") <= 3)
            {
                corruptedItem.AddEnchantment("mm_curse_nurfed_01"); // nothing happens
            }
            else
            {
                corruptedItem.AddEnchantment("mm_curse_nurfed_02"); // It pretends somethings happening
            }

            // Flash us the truth, since we don't currently have a nice way of indicating the item's state.
            corruptedItem.bIsIdentified = true;




            theGame.AddStringToLog("^3Nurphe Bat uses Nurphebite!^7 Your " + strItemName + " is now Working As Intended.");
            dmEmitter pde = theGame.SpawnEmitterFromArchetype("power_down_emitter");
            pde.Location = TargetHero.Location;
            pde.ModifyVFXColors(Color.Red, Color.Red);

            dmAudio.PlayFX("debuff_weapon");

            // The shake adds to any shake already running on the hero.
            TargetHero.fActorShake += 0.5f;

            // freeze
            theGame.DelayNextPhaseForSeconds(1.0f);


            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Targets the first hero on the end tile, shows confusion feedback, juggles the hero,
        /// pauses the next phase for a second, then calls dmGazetteer.FlayPotionFlavor.
        /// </summary>
        public object dmscript_apply_flavor_flay(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Masses of data for our target location.

            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // Apologies for the wannabee LINQ.
            dmHero TargetHero = null;
            WorldTile tileUnderDM = level.GetTile(endLoc);
            if (tileUnderDM == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            foreach (dmActor a in tileUnderDM.ContainedObjects())
            {
                if (a is dmHero)
                {
                    TargetHero = (dmHero)a;
                    break;
                }
            }
            if (TargetHero == null)
            {
                bScriptSucceeded = false;
                return null;
            }


            theGame.AddStringToLog("^3" + invoker.Name + "^7 uses ^5Flay Flavor!^7");
            theGame.SpawnEmitterFromArchetype("emitter_confused_one_shot").Location = TargetHero.Location;
            dmAudio.PlayFX("magic_burst");

            TargetHero.JuggleMe(4.5f, true);
            theGame.DelayNextPhaseForSeconds(1.0f);

            // Bonus effect
            dmGazetteer.FlayPotionFlavor();
            


            bScriptSucceeded = true;
            return null;

        }

        /// <summary>
        /// Steals one removable equipped item from the target into the attacker's stolen-item list.
        /// Unlike the other scripts, failure returns false rather than null. bScriptSucceeded is
        /// set to false first, so every early exit leaves it false.
        /// </summary>
        public object dmscript_master_pickpocket(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded= false;
            dmGame theGame = null;
            dmDungeonLevel level = null;
            dmCreature attacker = null;
            dmCreature hero = null;
            WorldTile startTile = null;
            GetGameLevelCasterAndTarget(ref theGame, ref level, ref startTile, ref attacker, ref hero, invoker, endLoc);
            if (level == null || hero == null)
            {
                return false;
            }

            dmItem stoleMe = null;
            int iContinueLoop = 0;
            while (stoleMe == null && iContinueLoop < 50)
            {
                iContinueLoop++;
                // Slots are drawn at random from the whole equipment array, up to 50 times. Fists
                // and items blocked as cursed or locked forever are skipped, and any other removal
                // result goes ahead.
                int equipSlot = dmUtilities.RandomInt() % hero.equippedItems.Length;
                dmItem subject = hero.equippedItems[equipSlot];
                if (subject == null)
                    continue;

                // The DM can't pickpocket fists
                if (subject is dmFist)
                {
                    continue;
                }



                switch (hero.CanRemoveItemFromSlot((ESlot)equipSlot))
                {
                    case RemoveItemResult.Cursed:
                        continue;
                    case RemoveItemResult.P2LItemLockedForever:
                        continue;
                }



                // The item is removed from the hero here, then handed to the attacker's return
                // list below.
                hero.RemoveItemFromInventory(subject);
                stoleMe = subject;
            }

            // no items?
            if (stoleMe == null)
            {
                return false;
            }

            // The attacker keeps the item for return, and a particle with the item's sprite flies
            // from the hero to the attacker.
            attacker.AddStolenItemToReturn(stoleMe);
            theGame.AddStringToLog("^3" + attacker.Name + " muses:^7 'What a fine " + stoleMe.GetName() + " you ^1had^7 there!'");
            LocValue sourceLocation = hero.Location;

            dmParticleEffect pe = theGame.SpawnParticleEffectFromArchetype("particle_stolen_item");
            pe.Location = sourceLocation;
            pe.destination = (Vector2)attacker.Location;
            pe.rotateSpeed = 720.0;
            pe.sprite = stoleMe.sprite;

            dmAudio.PlayFX("loot_woosh");

            bScriptSucceeded = true;
            return true;

        }




        // Meteors and Rocks
        public object dmscript_plant_sorceror_meteors(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Scatters sp_call_sorceror_meteors powers around the hero's location. The count is 6
            // unless the invoker's meteorcount script var holds a dice string, which is rolled
            // instead.
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            dmHero TargetHero = theGame.dungeonMans;

            int iMeteorCount = 6;
            string sMeteorCountMinMax = invoker.GetScriptVar_String("meteorcount");
            if (!string.IsNullOrEmpty(sMeteorCountMinMax))
            {
                iMeteorCount = dmUtilities.RollDice(sMeteorCountMinMax);
            }

            level.PlantPowersAtRandomAroundLocation("sp_call_sorceror_meteors", iMeteorCount, TargetHero.Location, 4, 4, TerrainType.TT_MAX, "1d2+1", (dmCreature)invoker, 1, true, false); // Heretics have them, so they can activate w/o MM.

            bScriptSucceeded = true;
            return true; // We don't want our death script to repeat itself.
        }

        /// <summary>
        /// Picks a damage type and emitter for one meteor, then hands off to CreateMeteorAttack at
        /// the end location with a blast radius of 1. Only a dmMonster caster passes.
        /// </summary>
        public object dmscript_call_sorceror_meteors(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // Damage value
            dmMonster caster = invoker as dmMonster;
            if (caster == null) { bScriptSucceeded = false; return null; }


            string strVFXArchetypeToUse = "";
            DamageTypes damageTypeToUse = DamageTypes.DMG_FIRE;
            // Base damage is twice the first natural melee attack; for example, 7 becomes 14. The
            // caster needs at least one natural attack for this index, and the value holds for
            // every flavor except the halloween override.
            int damageToUse = caster.GetNaturalMeleeAttacks(false)[0].iAmountOfDamage * 2;
            string strMeteorFlavor = caster.GetScriptVar_String("meteorflavor");

            // Pick one
            if (caster.GetScriptVar_Int("halloween_meteor_damage") > 0)
            {
                // A positive halloween_meteor_damage wins over any meteorflavor and replaces the
                // doubled damage.
                damageToUse = caster.GetScriptVar_Int("halloween_meteor_damage");
                damageTypeToUse = DamageTypes.DMG_FIRE;
                strVFXArchetypeToUse = "emitter_pumpkin_meteor";
            }
            else if (strMeteorFlavor == "egg")
            {
                damageTypeToUse = DamageTypes.DMG_RANGED;
                strVFXArchetypeToUse = "emitter_egg_meteor";
            }
            else if (strMeteorFlavor == "fire")
            {
                damageTypeToUse = DamageTypes.DMG_FIRE;
                strVFXArchetypeToUse = "emitter_fire_meteor";
            }
            else if (strMeteorFlavor == "starlight")
            {
                damageTypeToUse = DamageTypes.DMG_STARLIGHT;
                strVFXArchetypeToUse = "emitter_starlight_meteor";
            }
            else if (strMeteorFlavor == "dark")
            {
                damageTypeToUse = DamageTypes.DMG_PURPLE;
                strVFXArchetypeToUse = "emitter_purple_meteor";
            }
            else
            {
                // With no recognised flavor, 1d4 picks fire, ice or poison. A 4 gives starlight
                // only to casters of level 12 or higher and fire otherwise, so fire comes up on 1
                // roll in 4 at high levels and 2 in 4 below.
                switch (dmUtilities.RollDice("1d4"))
                {
                    case 1:
                        damageTypeToUse = DamageTypes.DMG_FIRE;
                        strVFXArchetypeToUse = "emitter_fire_meteor";
                        break;
                    case 2:
                        damageTypeToUse = DamageTypes.DMG_ICE;
                        strVFXArchetypeToUse = "emitter_ice_meteor";
                        break;
                    case 3:
                        damageTypeToUse = DamageTypes.DMG_POISON;
                        strVFXArchetypeToUse = "emitter_poison_meteor";
                        break;
                    case 4:
                        // Special conditions
                        if (caster.iLevel >= 12)
                        {
                            damageTypeToUse = DamageTypes.DMG_STARLIGHT;
                            strVFXArchetypeToUse = "emitter_starlight_meteor";
                        }
                        else
                        {
                            damageTypeToUse = DamageTypes.DMG_FIRE;
                            strVFXArchetypeToUse = "emitter_fire_meteor";
                        }
                        break;
                }
            }


            // 0.25 goes in as fMagicScorePercent and 1 as the blast radius, and the damage is
            // passed as a string.
            CreateMeteorAttack((dmCreature)invoker, endLoc, 0.25f, strVFXArchetypeToUse, damageToUse.ToString(), damageTypeToUse, 1);


            bScriptSucceeded = true;
            return true; // We don't want our death script to repeat itself.
        }


        /// <summary>
        /// Plants 12 sp_rocks_fall_execute powers around the hero's location, owned by the invoker.
        /// </summary>
        public object dmscript_plant_rocks_fall_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            dmHero TargetHero = theGame.dungeonMans;

            level.PlantPowersAtRandomAroundLocation("sp_rocks_fall_execute", 12, TargetHero.Location, 4, 4, TerrainType.TT_MAX, "1", (dmCreature)invoker, 0, true, false); // Heretics have them, so they can activate w/o MM.

            bScriptSucceeded = true;
            return true; // We don't want our death script to repeat itself.
        }

        /// <summary>
        /// Drops one rock on the end location for three times the caster's glory damage bonus as
        /// melee damage, with no blast radius; for example, a bonus of 5 gives 15. A non-creature
        /// invoker reports success without dropping anything.
        /// </summary>
        public object dmscript_rocks_fall_enemy_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            wgWorldData level = dmUtilities.theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // only creatures grant a gdb
            dmCreature cCast = invoker as dmCreature;
            if (cCast == null)
            {
                bScriptSucceeded = true;
                return true;
            }

            int iGDBExtra = cCast.GetGloryDamageBonus();

            // Appending the empty string leaves the damage text unchanged.
            CreateMeteorAttack((dmCreature)invoker, endLoc, 0.0f, "emitter_rocks_fall", (iGDBExtra * 3).ToString() + "", DamageTypes.DMG_MELEE, 0);


            bScriptSucceeded = true;
            return true; // We don't want our death script to repeat itself.
        }


        /// <summary>
        /// Spawns the impact emitter at endLoc and attaches an attack record that launches
        /// dmscript_enemy_meteor_impact_damage when the emitter delivers it. It returns false only
        /// when the current level is not a dungeon level.
        /// </summary>
        bool CreateMeteorAttack(dmCreature attacker, LocValue endLoc, float fMagicScorePercent, string strEmitter, string strExtraDamage, DamageTypes damageType, int iBlastRadius = 0, bool bProtectAttackerFromHoistingSelfViaOwnPetard = false)
        {
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel life = theGame.theCurrentLevel as dmDungeonLevel;
            if (life == null)
                return false;

            dmEmitter morronEmitter = theGame.SpawnEmitterFromArchetype(strEmitter);
            morronEmitter.Location = endLoc;
            morronEmitter.endLocation = (Vector2)endLoc;

            // Offset the vfx since we're taking the creature's tile as location
            morronEmitter.endLocation += new Vector2(0.5f, 1.0f);

            // With protection on and the attacker standing on the target tile, the emitter still
            // plays but gets no payload, so nothing is hit.
            if (bProtectAttackerFromHoistingSelfViaOwnPetard == true
                && life.GetTile(endLoc).ContainsObject(attacker))
            {
                return true;
            }

            dmAttackRecord ar = new dmAttackRecord();
            // The launched script gets the impact point as both its start and end location.
            ar.SetPayloadToLaunchScriptAndNothingElse(attacker, endLoc, endLoc, "dmscript_enemy_meteor_impact_damage");


            DamageData makdaVar;
            // strExtraDamage is parsed back into an int and paired with the chosen damage type.
            makdaVar = new DamageData(dmUtilities.GetIntValue(strExtraDamage), damageType);

            // Damage and radius are stored in the attacker's script vars rather than in the
            // record, so each call overwrites whatever an earlier call stored for this attacker.
            attacker.SetScriptVar_Old("meteordamage", makdaVar.ToString(), dmScriptVar.EVarFlags_Action.action_none);
            attacker.SetScriptVar_Old("meteorrange", iBlastRadius.ToString(), dmScriptVar.EVarFlags_Action.action_none);

            morronEmitter.SetParticlePayload(ar);

            return true;
        }
    }
}
