/*
 * Works out which creatures and tiles one use of a special power reaches, spawns the visual
 * effects, conjured creatures, banners and hazards it produces, and then applies the power and
 * sets its cooldown. ExecuteSpecialPower builds the targets list from the start and end tiles,
 * from chain attacks, and from every area shape the power has (burst, cross, ray, cone, blast,
 * line, sweep), while collecting affected tile IDs in pathsOfEffect. It then spawns emitters,
 * conjures or drops banners and hazards, logs a message, and copies targets into
 * targetedCreatures. When the power carries a particle payload it stops there; otherwise it calls
 * ReleasePayloadOnTargets straight away, which runs UsePowerOnTarget on each stored creature and
 * sets iCooldownRounds. The fields targets, targetedCreatures and bLaunchEffectHasBeenPlayed carry
 * state between these calls, so ReleasePayloadOnTargets must follow an ExecuteSpecialPower call
 * that filled targetedCreatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace DungeonMans
{
    // Special powers are a generation data type but they are applied on a one-at-a-time, one-location-at-a-time basis.
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        /// <summary>
        /// Generate the targets for this power and spawn the effects it produces
        /// on the tiles and creatures it reaches.
        /// </summary>
        public bool ExecuteSpecialPower(dmActor attacker, LocValue startLocation, LocValue endLocation, dmGame theGame)
        {
            // The target list is rebuilt on every call, so creatures from an earlier cast never
            // carry over; every shape below checks it before adding so a creature is listed once
            // per shape pass.
            targets = new List<dmCreature>();
            // Stored in a field because the cone, blast, line and sweep shapes read it, as does
            // the facing of a spawned hazard.
            attackDirection = dmUtilities.GetDirectionFrom(startLocation, endLocation);
            // Collects IDs of tiles the power's shape covers; later used to place destination
            // emitters and to choose tiles for conjured creatures.
            List<int> pathsOfEffect = new List<int>();
            WorldTile tile = null;
            // Stays null unless the chain-attack block runs.
            Queue<dmActor> chainAttackVictims = null;

            // Cast at whatever is on the start and end tiles:
            foreach (dmObject contained in theGame.theCurrentLevel.GetTile(startLocation).ContainedObjects())
            {
                // Each shape repeats this same three-part test: the object is a creature, is not
                // already a target, and PowerCanTargetThisObject accepts it for this attacker.
                if (contained is dmCreature
                    && !this.targets.Contains(contained as dmCreature)
                    && this.PowerCanTargetThisObject(attacker, contained))
                {
                    // A creature on the start tile is only taken when its movement destination is
                    // that tile, so one that is only sliding through the start tile on its way
                    // elsewhere is not hit.
                    if ((LocValue)((dmCreature)contained).smoothMovement.vDestinationPosition == startLocation)
                    {
                        this.targets.Add(contained as dmCreature);
                    }
                }
            }
            // The end tile has no movement-destination check; anything passing the usual test
            // there is a target.
            foreach (dmObject contained in theGame.theCurrentLevel.GetTile(endLocation).ContainedObjects())
            {
                if (contained is dmCreature
                    && !this.targets.Contains(contained as dmCreature)
                    && this.PowerCanTargetThisObject(attacker, contained))
                {
                    // Creatures already added from the start tile are skipped here, so a cast onto
                    // its own tile lists each creature once.
                    this.targets.Add(contained as dmCreature);
                }
                // For healing powers the creature is added even when PowerCanTargetThisObject
                // rejected it, which lets a heal land on creatures a harmful power could not
                // target.
                if (strHealing != "" && strHealing != null) // Healing effects will target module actors.
                {
                    if(contained is dmCreature && !this.targets.Contains(contained as dmCreature))
                        this.targets.Add(contained as dmCreature);
                    continue;
                }
            }

            #region Deal With Chain Attacks
            // Chain attacks pick victims from the game's list of creatures noted last turn rather
            // than from the power's shape.
            if (iChainAttackCount > 0 && theGame.creaturesThatWeCareAboutFromLastTurn.Count > 0)
            {
                chainAttackVictims = new Queue<dmActor>();
                // Walks at most iChainAttackCount entries in list order; an entry out of reach or
                // on an unexplored tile uses up its slot rather than letting a later entry in.
                // Example: count 3 with entries at distances 2, 9, 1 and reach 4 yields the first
                // and third.
                for (int i = 0; i < iChainAttackCount; i++)
                {
                    // Guards the index so a list shorter than iChainAttackCount is read only as
                    // far as it goes.
                    if (theGame.creaturesThatWeCareAboutFromLastTurn.Count > i
                        && theGame.creaturesThatWeCareAboutFromLastTurn[i].Location.FlatTileDistanceFrom(attacker.Location) <= iChainAttackReach)
                    {
                        // Only victims on explored tiles are chained, keeping chains off creatures
                        // in areas the player has not seen.
                        tile = theGame.theCurrentLevel.GetTile(theGame.creaturesThatWeCareAboutFromLastTurn[i].Location);
                        if (tile != null && tile.bExplored)
                        {
                            // Added without the duplicate check used elsewhere, so a chained
                            // creature already hit by the start or end tile can appear twice.
                            targets.Add(theGame.creaturesThatWeCareAboutFromLastTurn[i]);
                            chainAttackVictims.Enqueue(theGame.creaturesThatWeCareAboutFromLastTurn[i]);
                        }
                    }
                }
                // Create an emitter effect and pass it the chained targets.
                if (chainAttackVictims.Count > 0)
                {
                    // The first victim becomes the emitter's own destination, and the rest of the
                    // queue is handed over so the effect can hop from victim to victim in order.
                    dmActor thisVictim = chainAttackVictims.Dequeue();
                    dmParticleEffect thisParticleEmitter = theGame.SpawnParticleEffectFromArchetype(strChainParticleArc);
                    thisParticleEmitter.Location = attacker.Location;
                    thisParticleEmitter.destination = (Vector2)thisVictim.Location;
                    thisParticleEmitter.SetChainQueue(chainAttackVictims);
                }
            }
            #endregion

            // Check to see if the power has any melee, ranged, or magic attack potency.
            // If it has none, the power will be marked as needing no targets.
            if(this.iNumMagicAttacks == 0
                && this.iNumMeleeAttacks == 0
                && this.iNumRangedAttacks == 0)
            {
                // A power with no attack counts of any kind is allowed to resolve even if it finds
                // no creatures.
                bNeedsTargets = false;
            }

            // If a power moves the caster to the destination location under its
            // own motive force, don't worry about creatures standing on that square
            // as possible victims.
            if (this.powerMoveType != SpecialMovementType.None)
            {
                // Movement powers succeed by moving the caster, so an empty target list must not
                // cancel them.
                bNeedsTargets = false;
            }

            // Handle powers with auto-ranged attacks
            if (this.iAutoRangedAttacks > 0)
            {
                // Auto-ranged powers pick their own target instead of using the tiles the player
                // chose.
                bNeedsTargets = false;
                // Asks the game for the nearest creature the hero could target; if none is found
                // the power still proceeds with whatever targets it already has.
                dmCreature closestVictim = theGame.GetNearestCreatureForDungeonmansToTarget(0, true);

                if (closestVictim != null)
                {
                    this.targets.Add(closestVictim);
                }
            }

            // Handle powers with a burst radius -- everything within the radius with LOS to the
            // endLocation will be targeted, with no other consideration for facing, shape, etc.
            // The tiles are also remembered for particle spawning later on.
            if (iBurstRadius > 0 || this.bAttackOwnTile == true)
            {
                // Get anything in range:
                int xToUse    = endLocation.X;
                // The burst is centred on the end tile, not the caster.
                int yToUse    = endLocation.Y;

                // Area powers are allowed to land on empty ground, so the no-target check at the
                // end will not stop them.
                this.bNeedsTargets = false;

                // Scans a square of side 2r+1 around the centre; with iBurstRadius 2 that is a 5x5
                // block of 25 tiles. With bAttackOwnTile set and radius 0 only the end tile itself
                // is scanned.
                for (int x = xToUse - iBurstRadius; x <= xToUse + iBurstRadius; x++)
                {
                    for (int y = yToUse - iBurstRadius; y <= yToUse + iBurstRadius; y++)
                    {
                        // Add every creature in these tiles to our target list:
                        tile = theGame.theCurrentLevel.GetTile(x, y);
                        // Coordinates past the map edge return no tile and are skipped.
                        if(tile == null)
                            continue;
                        // A tile is only part of the burst when it can see the centre tile, so
                        // walls shield tiles behind them even inside the square.
                        if (!theGame.theCurrentLevel.LineOfSightBetween(tile.Location, new LocValue(xToUse, yToUse))) // make sure they're in LOS
                            continue;
                        // Tiles are remembered even when empty, so destination particles and
                        // conjured creatures can use bare floor inside the burst.
                        if(!pathsOfEffect.Contains(tile.iTileID))
                            pathsOfEffect.Add(tile.iTileID);
                        foreach (dmObject contained in tile.ContainedObjects())
                        {
                            if (contained is dmCreature
                                && !this.targets.Contains(contained as dmCreature)
                                && this.PowerCanTargetThisObject(attacker, contained))
                            {
                                this.targets.Add(contained as dmCreature);
                            }
                        }
                    }
                }
            }

            // Cross-shaped area centred on the end tile, with arms of iCrossSize tiles as produced
            // by GetTargetsInCross.
            if (iCrossSize > 0)
            {
                // This tile can be null at a map edge; GetTargetsInCross receives it as is and
                // null entries in its result are skipped below.
                WorldTile centerTile = theGame.theCurrentLevel.GetTile(endLocation.X, endLocation.Y);
                List<WorldTile> crossTiles = GetTargetsInCross(centerTile, iCrossSize);
                foreach (WorldTile crossTile in crossTiles)
                {
                    // Skipping null tiles keeps the ID and contents lookups below from failing at
                    // map edges.
                    if (crossTile != null)
                    {
                        if (!pathsOfEffect.Contains(crossTile.iTileID))
                            pathsOfEffect.Add(crossTile.iTileID);
                        foreach (dmObject contained in crossTile.ContainedObjects())
                        {
                            if (contained is dmCreature
                                && !this.targets.Contains(contained as dmCreature)
                                && this.PowerCanTargetThisObject(attacker, contained))
                            {
                                this.targets.Add(contained as dmCreature);
                            }
                        }
                    }
                }
            }



            // Ray powers take their tiles from the targeting icon's current ray rather than
            // working out a path here, so the ray must already have been computed for this cast.
            if (iRayLength > 0)
            {
                // The list holds tile IDs, not tiles, so each entry is looked up on the current
                // level.
                List<int> tilesInPath = theGame.targetingIcon.targetingRay.tilesInRay;
                // With no ray computed the power simply gets no ray tiles.
                if (tilesInPath != null)
                {
                    foreach (int pathTileID in tilesInPath)
                    {
                        if (!pathsOfEffect.Contains(pathTileID)) // This offers some protection against adding same path twice.
                        {
                            // The ray's tiles join the effect area so particles and conjurations
                            // can appear along it.
                            pathsOfEffect.Add(pathTileID);
                        }

                        // An ID that no longer maps to a tile is ignored.
                        WorldTile pathTile = theGame.theCurrentLevel.GetTile(pathTileID);
                        if (pathTile != null)
                        {
                            foreach (dmObject contained in pathTile.ContainedObjects())
                            {
                                if (contained is dmCreature
                                    && !this.targets.Contains(contained as dmCreature)
                                    && this.PowerCanTargetThisObject(attacker, contained))
                                {
                                    this.targets.Add(contained as dmCreature);
                                }
                            }
                        }
                    }
                }
            }

                // Now handle special attack modifiers
            // ---------------------

                // Deal with cones:
                if (GetConeLength() > 0)
                {
                    // The cone starts from the caster's tile and spreads along attackDirection;
                    // this tile is looked up but the cone shape does not use it.
                    WorldTile requestedTile = theGame.theCurrentLevel.GetTile(endLocation.X, endLocation.Y);

                    // bConeGoesThroughWalls decides whether GetTargetsInCone stops at walls.
                    List<WorldTile> conicalTargets = GetTargetsInCone(theGame.theCurrentLevel.GetTile(startLocation), this.attackDirection, iConeLength, this.bConeGoesThroughWalls);
                    foreach (WorldTile target in conicalTargets)
                    {
                        if (target != null)
                        {
                            // Cone tiles also feed pathsOfEffect, so a cone power with a
                            // destination emitter shows particles across the whole cone.
                            if(!pathsOfEffect.Contains(target.iTileID))
                                pathsOfEffect.Add(target.iTileID);
                            foreach (dmObject contained in target.ContainedObjects())
                            {
                                if (contained is dmCreature
                                    && !this.targets.Contains(contained as dmCreature)
                                    && this.PowerCanTargetThisObject(attacker, contained))
                                {
                                    this.targets.Add(contained as dmCreature);
                                }
                            }
                        }
                    }
                }

                // Handle explosions around the hitpoint:
                if (iBlastRadius > 0)
                {
                    // Blasts may go off on empty ground without counting as a miss.
                    bNeedsTargets = false;
                    // Determine which tiles would be hit in this particular event.
                    if (iBlastRadius > 0)
                    {
                        // Blast tiles are used only to find creatures and are not added to
                        // pathsOfEffect, so no destination particles or conjurations are placed on
                        // them.
                        List<WorldTile> blastTargets = GetTargetsInBlast(endLocation, this.attackDirection, iBlastRadius);

                        foreach (WorldTile blastTile in blastTargets)
                        {
                            // Each tile in the blast result is used directly, with no null check.
                            foreach (dmObject contained in blastTile.ContainedObjects())
                            {
                                if (contained is dmCreature
                                    && !this.targets.Contains(contained as dmCreature)
                                    && this.PowerCanTargetThisObject(attacker, contained))
                                {
                                    this.targets.Add(contained as dmCreature);
                                }
                            }
                        }
                    }
                }

                // Line distance is for straight-line effects
                if (this.iLineDistance > 0)
                {
                    // Straight-line powers may also hit nothing and still resolve.
                    this.bNeedsTargets = false;
                    // The line starts at the caster's tile and runs iLineDistance tiles along
                    // attackDirection, as GetTargetsInLine decides.
                    List<WorldTile> targetTiles = this.GetTargetsInLine(
                        theGame.theCurrentLevel.GetTile(startLocation), this.attackDirection,
                        this.iLineDistance, false, false);


                    // An index loop is used because each step also records the tile as the new end
                    // location.
                    int i = 0;
                    while (i < targetTiles.Count)
                    {
                        WorldTile thisTile = targetTiles[i];

                        // Contained objects are read here as dmActor, and only creatures passing
                        // the usual test are added.
                        foreach (dmActor contained in thisTile.ContainedObjects())
                        {
                            if (contained is dmCreature
                                    && !this.targets.Contains(contained as dmCreature)
                                    && this.PowerCanTargetThisObject(attacker, contained))
                            {
                                this.targets.Add(contained as dmCreature);
                            }
                        }

                        // endLocation is moved to each tile in turn, so after the loop it holds
                        // the last tile of the line. Every later step that reads endLocation
                        // (smaller powers, banners, conjuring, hazards, teleporting and the final
                        // payload) then works from the far end of the line instead of the tile the
                        // player picked.
                        endLocation = thisTile.Location;
                        // With an empty line endLocation is left as passed in.
                        i++;
                    }
                }

                // Sweep is like a linear effect, but it has two forks
                if (this.iSweepRange > 0)
                {
                    // Sweeps may land on empty tiles without failing the cast.
                    this.bNeedsTargets = false;
                    LocValue avLocationToConsider = startLocation;
                    // Integer division gives the length of each fork: iSweepRange 5 gives 2 steps
                    // per fork, iSweepRange 1 gives 0 steps and no sweep tiles.
                    int vectorLength = this.iSweepRange / 2;
                    // Adding 1 modulo 8 turns one compass step; adding 7 modulo 8 is the same as
                    // turning one step the other way. Example: attackDirection 0 gives forks 1 and
                    // 7; direction 7 gives 0 and 6.
                    CompassDirection leftFork = (CompassDirection)(((int)this.attackDirection + 1) % 8);
                    CompassDirection rightFork = (CompassDirection)(((int)this.attackDirection + 7) % 8);

                    // The forks spread from the selected tile when bSweepFromSelectLocation is
                    // set, otherwise from the caster.
                    LocValue avFork = this.bSweepFromSelectLocation ? endLocation : startLocation;

                    for (int i = 1; i <= vectorLength; i++)
                    {
                        // Step i moves i tiles along the fork's unit vector, so fork tiles are
                        // 1..vectorLength tiles out.
                        avLocationToConsider = avFork + (dmUtilities.GetVectorFromCompassDirection(leftFork) * i);
                        tile = theGame.theCurrentLevel.GetTile(avLocationToConsider);
                        // The right-fork tile at this step is only examined when the left-fork
                        // tile at the same step exists; a left step off the map skips both.
                        if (tile != null)
                        {
                            if(!pathsOfEffect.Contains(tile.iTileID))
                                pathsOfEffect.Add(tile.iTileID);
                            foreach (dmObject contained in tile.ContainedObjects())
                            {
                                if (contained is dmCreature
                                    && !this.targets.Contains(contained as dmCreature)
                                    && this.PowerCanTargetThisObject(attacker, contained))
                                {
                                    this.targets.Add(contained as dmCreature);
                                }
                            }

                            // Same distance along the opposite fork.
                            avLocationToConsider = avFork + (dmUtilities.GetVectorFromCompassDirection(rightFork) * i);
                            tile = theGame.theCurrentLevel.GetTile(avLocationToConsider);
                            if (tile != null)
                            {
                                if(!pathsOfEffect.Contains(tile.iTileID))
                                    pathsOfEffect.Add(tile.iTileID);
                                foreach (dmObject contained in tile.ContainedObjects())
                                {
                                    if (contained is dmCreature
                                        && !this.targets.Contains(contained as dmCreature)
                                        && this.PowerCanTargetThisObject(attacker, contained))
                                    {
                                        this.targets.Add(contained as dmCreature);
                                    }
                                }
                            }
                        }
                    }
                }

            // Then if we have an effect that spawns smaller powers, spawn them here.
            if (this.bPowerLaunchesSmallerPowers == true)
            {
                // The launcher emitter fires smaller powers from the caster toward endLocation.
                dmEmitter launchParticle = theGame.SpawnEmitterFromArchetype(this.strSmallerPowerEmitter);
                launchParticle.Location = attacker.Location;
                // Tile coordinates are passed as a float vector; this is the end location after
                // any line adjustment above.
                launchParticle.endLocation = new Vector2((float)endLocation.X, (float)endLocation.Y);

                if (launchParticle.bShouldAnchorEffects == true)
                {
                    // Anchored emitters follow the caster as it moves.
                    launchParticle.SetAnchorActor(attacker);
                }

                // The direction from the caster to the end point sets the emitter's rotation in
                // radians through Atan2(y, x); for example a target straight along +X gives 0.
                Vector2 vAnticipatedEmitterDirection = launchParticle.endLocation - (Vector2)launchParticle.Location;
                launchParticle.SetEmitterRotation(Math.Atan2(vAnticipatedEmitterDirection.Y, vAnticipatedEmitterDirection.X));

                launchParticle.emitterLauncher = attacker;

                // Always make this list available, copying from already-created targets
                launchParticle.targetList = new List<dmActor>();
                foreach (dmActor target in targets)
                {
                    launchParticle.targetList.Add(target);
                }
                // Caps how many smaller powers this emitter will fire.
                launchParticle.iMaxShotsToFire = this.iSmallerEmitterShots;

                // The smaller power is a new archetype instance, not this power, so its own fields
                // and state are separate.
                dmSpecialPower newParticle = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(strSmallerPowerToCast);
                launchParticle.powerToFire = newParticle;
                // Marks the launch effect as played so the origin emitter further down is not
                // spawned as well.
                this.bLaunchEffectHasBeenPlayed = true;
            }

            List<WorldTile> bannerEffectTiles = null;
            List<WorldTile> localBannerTiles = null;
            // Fills two lists by reference: bannerEffectTiles is used to stop banner drops and
            // conjuring, localBannerTiles to stop teleports.
            theGame.GetTilesUnderSpecialBannerEffects(ref bannerEffectTiles, ref localBannerTiles);
            
            // Handle a power that calls a Banner **************************************
            if (string.IsNullOrEmpty(this.strBannerToCall) == false)
            {
                dmBattleBanner newBanner;
                tile = theGame.theCurrentLevel.GetTile(endLocation);
                // A banner cannot be dropped on a tile already under a banner effect; the log line
                // is the only result in that case.
                if(tile != null && bannerEffectTiles.Contains(tile))
                {
                    theGame.AddStringToLog("^3" + attacker.Name + "^7 cannot drop a Banner in that protected tile!");
                }
                else
                {
                    // newBanner is returned through the out parameter but nothing here uses it.
                    dmUtilities.SpawnBannermansBanner(this.strBannerToCall, endLocation, theGame.theCurrentLevel, attacker, out newBanner);
                }
            }


            // Handle a power that summons monsters in the targeted locations ***************************
            if (string.IsNullOrEmpty(this.strModifiedConjureActor) == false)
            {
                // Make sure end location be in the targeted tiles
                tile = theGame.theCurrentLevel.GetTile(endLocation);
                // Adds the selected tile to the candidate tiles so a single-target conjure still
                // has somewhere to place its creature.
                if (tile != null && pathsOfEffect.Contains(tile.iTileID) == false)
                {
                    pathsOfEffect.Add(tile.iTileID);
                }

                // The conjuration count is read from a string; any result below 1, including parse
                // results of 0, is raised to 1.
                int iNumCreaturesConjured = dmUtilities.GetIntValue(this.strNumConjurations);
                if (iNumCreaturesConjured < 1) iNumCreaturesConjured = 1;

                // Counts how many candidate tiles remain, so the loop stops once every tile has
                // been tried.
                int iTargetedTilesInBurst = pathsOfEffect.Count;
                this.bNeedsTargets = false;
                bool bSaysCannotConjureUnderBanner = false;
                int iConjurableTilesInBurst = 0;
                // Each pass uses one requested creature whether or not a creature is actually
                // placed, so blocked tiles reduce the number conjured. Example: 3 requested over 5
                // tiles, 2 of them occupied, can yield anywhere from 1 to 3 creatures.
                for (int i = 0; i < iNumCreaturesConjured && pathsOfEffect.Count > 0 && iTargetedTilesInBurst > 0; i++)
                {
                    // Picks a random remaining tile and removes it, so no tile receives two
                    // conjured creatures.
                    int iTileID = pathsOfEffect[dmUtilities.RandomInt() % pathsOfEffect.Count];
                    pathsOfEffect.Remove(iTileID);
                    iTargetedTilesInBurst--;
                    tile = theGame.theCurrentLevel.GetTile(iTileID);
                    // Off-map, clipped, wall and sky tiles cannot hold a conjured creature.
                    if (tile == null || tile.bClipped || tile.IsWall() || tile.IsSky())
                        continue;

                    bool bPreventConjure = false;

                    // Prevent conjuring under banners!
                    if (bannerEffectTiles.Contains(tile) == true)
                    {
                        bPreventConjure = true;
                        // Remembered so the player is told why nothing appeared if every tile was
                        // blocked.
                        bSaysCannotConjureUnderBanner = true;
                    }

                    // Any object that blocks entry, or any creature, already on the tile stops the
                    // conjure there.
                    foreach (dmObject obSitingThere in tile.ContainedObjects())
                    {
                        if (obSitingThere.bBlockTileEntry == true ||
                            obSitingThere is dmCreature)
                        {
                            bPreventConjure = true;
                            break;
                        }
                    }
                    if (bPreventConjure == true)
                        continue;
                    // The spawned actor is placed on the tile and added to its contents so it is
                    // part of the level straight away.
                    dmActor conjured = theGame.SpawnActorFromArchetype(this.strConjureActor);
                    conjured.Location = tile.Location;
                    tile.AddObjectToContainedList(conjured);

                    if (conjured is dmMonster)
                    {
                        // Pets are anchored to the hero with a value of 2 so they stay near and
                        // follow the hero.
                        if (((dmMonster)conjured).strMyAllegiance == "allegiance_dmans_pet")
                        {
                            // Put DM in as the follower
                            ((dmMonster)conjured).SetAnchorLocation(theGame.dungeonMans, 2);
                        }
                        else if (((dmMonster)conjured).strMyAllegiance == "allegiance_monster")
                        {
                            // If dungeon has been modded by Adventure Map, pass it a Threat!
                            dmDungeonLevel currentDung = theGame.theCurrentLevel as dmDungeonLevel;
                            // Hostile conjurations are only scaled by location threat, and given
                            // perks, when the current level is a dungeon whose data was changed by
                            // the adventure map.
                            if (currentDung != null &&
                                currentDung.myGDE != null &&
                                currentDung.myGDE.bDungeonHasBeenModdedByAdventureMap == true)
                            {
                                ((dmMonster)conjured).ScaleMonsterToThreatLevel(currentDung.DetermineThreatFromLocation(((dmMonster)conjured).Location), true);
                                // Perks come from the dungeon's data after threat scaling.
                                currentDung.myGDE.AddPerksToSpawnedCreature(((dmMonster)conjured));
                            }
                        }

                        // Conjured creatures are automatically scaled to user's health if the race demands it
                        if (((dmMonster)conjured).fScale_ToPlayerHealth != 0.0f)
                        {
                            ((dmMonster)conjured).maxHealth = (int)(theGame.dungeonMans.maxHealth * ((dmMonster)conjured).fScale_ToPlayerHealth);
                            ((dmMonster)conjured).health = ((dmMonster)conjured).maxHealth;
                        }
                    }
                    // With a destination emitter set, each placed creature gets its own emitter on
                    // its tile, pointing back toward the caster.
                    if (this.strDestinationEmitter != null)
                    {
                        dmEmitter destinationEmitter = theGame.SpawnEmitterFromArchetype(this.strDestinationEmitter);
                        destinationEmitter.Location = tile.Location;

                        destinationEmitter.endLocation = new Vector2((float)attacker.Location.X, (float)attacker.Location.Y);

                        if (destinationEmitter.bShouldAnchorEffects == true)
                        {
                            destinationEmitter.SetAnchorActor(attacker);
                        }
                    }
                    // Counts only tiles where a creature was actually placed.
                    iConjurableTilesInBurst++;
                }
                // The banner message is shown only when nothing was conjured and at least one tile
                // was refused because of a banner.
                if (iConjurableTilesInBurst == 0 & bSaysCannotConjureUnderBanner == true)
                {
                    theGame.AddStringToLog("^3" + attacker.Name + "^7 cannot summon monsters under the shadow of that banner!");
                }
            }

            // SPAWN PARTICLES ON RESULTING DESTINATION TILES *****************************
            else if (strDestinationEmitter != null)
            {
                // Ensures at most one destination emitter carries the power's damage for this
                // cast.
                bool bDamageAdded = false;
                // Non-conjuring powers spawn one destination emitter on every tile in the effect
                // area; for example, a radius 1 burst with clear sight gives up to 9 emitters.
                for (int i = 0; i < pathsOfEffect.Count; i++)
                {
                    WorldTile tileDestination = theGame.theCurrentLevel.GetTile(pathsOfEffect[i]);
                    if (tileDestination == null) continue;
                    dmEmitter destinationEmitter = theGame.SpawnEmitterFromArchetype(this.strDestinationEmitter);
                    destinationEmitter.Location = tileDestination.Location;

                    // Start and end are the same tile, so each destination emitter plays in place.
                    destinationEmitter.endLocation = new Vector2((float)tileDestination.Location.X, (float)tileDestination.Location.Y);

                    if (this.bPowerHasParticlePayload == true)
                    {
                        // When the power also has an origin emitter, the payload is attached there
                        // later, so none of the destination emitters carry it.
                        if (this.strOriginEmitter != null && this.strOriginEmitter != "")
                            continue;// the origin emitter carries the payload instead
                        if (bDamageAdded == true)
                            continue;// only want one damage particle effect per tick

                        // Only the first spawned destination emitter carries the payload, so
                        // creatures are not hit once per tile.
                        bDamageAdded = true;
                        dmAttackRecord powerDelivery = new dmAttackRecord();
                        // The attack record carries this power and its caster so the emitter can
                        // apply the power when it lands.
                        powerDelivery.SetImpactPowerToUseOnTargets(this, attacker);
                        destinationEmitter.SetParticlePayload(powerDelivery);
                    }
                }
            }

            // SPAWN HAZARDS ON TARGETED TILE ******************************
            if (strHazard != null && strHazard != "")
            {
                // The hazard is spawned from archetype and cast to dmHazard.
                dmHazard hazard = (dmHazard)theGame.SpawnActorFromArchetype(this.strHazard);
                hazard.Location = endLocation;
                
                // The hazard is placed on the end tile, which for line powers is the far end of
                // the line.
                theGame.theCurrentLevel.AddObjectToTile(hazard, endLocation.X, endLocation.Y);

                // The hazard faces the same way as the attack.
                hazard.cFacingDirection = attackDirection;
                
                bNeedsTargets = false; // Who gets hit depens on who's standing in hazard at the turn end

            }

            // Revealing powers succeed by showing map features, so they never need a creature
            // target.
            if (bRevealStairs == true)
            {
                // Gateways, doors, secret doors and teleportals are all revealed together.
                theGame.RevealAll(typeof(dmGateway));
                theGame.RevealAll(typeof(dmDoor));
                theGame.RevealAll(typeof(dmSecretDoor));
                theGame.RevealAll(typeof(dmTeleportal));
                bNeedsTargets = false;
            }

            if(bRevealLoots == true)
            {
                theGame.RevealAll(typeof(dmTreasure));
                bNeedsTargets = false;
            }

            if(bRevealMonsters == true)
            {
                theGame.RevealAll(typeof(dmMonster));
                bNeedsTargets = false;
            }
            
            // Only powers that still need targets and found none are cancelled here; every area,
            // movement, summon, hazard and reveal power has cleared bNeedsTargets by this point.
            if (targets.Count == 0 && bNeedsTargets == true)
            {
                theGame.AddStringToLog("^3" + attacker.Name + "^7 uses ^3" + this.strPowerName + "^7 on ^1no targets^7.");
                // Returning before ReleasePayloadOnTargets means no cooldown is set for this
                // failed use.
                this.iRoundsSpentCasting = 0; // Don't charge cooldown if we don't get to the below statements!
                return false;
            }

            // CHECK TO SEE IF THIS POWER EVEN HAS THE POTENTIAL TO AFFECT VISIBLE TARGETS ********

            wgWorldData level = theGame.theCurrentLevel;
            WorldTile startTile = level.GetTile(startLocation);
            WorldTile endTile = level.GetTile(endLocation);
            bool bAttackIsSilent = this.bExecuteSilently;
            // Silent powers log nothing; a power whose start and end tiles are both out of the
            // hero's sight is silent too.
            if (startTile.bHasHeroLOS != true && endTile.bHasHeroLOS != true) bAttackIsSilent = true;


            // SPAWN ORIGIN EMITTER BEFORE MESSAGES! *****************************************************
            if (this.bLaunchEffectHasBeenPlayed == false &&
                strOriginEmitter != null)
            {
                // A payload power aimed at the caster's own tile returns false here, before
                // bLaunchEffectHasBeenPlayed is set.
                if(bPowerHasParticlePayload == true && attacker.Location == endLocation)
                {
                    return false;
                }
                
                // Don't do it if it can't be seen:
                if (startTile.bExplored == true || endTile.bExplored == true)
                {
                    // Spawn emitter effect centered at our starting location:
                    dmEmitter originEmitter = theGame.SpawnEmitterFromArchetype(strOriginEmitter);
                    // The origin emitter runs from the caster toward endLocation.
                    originEmitter.Location = attacker.Location;

                    originEmitter.endLocation = new Vector2((float)endLocation.X, (float)endLocation.Y);
                    if (originEmitter.bShouldAnchorEffects == true)
                    {
                        originEmitter.SetAnchorActor(attacker);
                    }

                    // Move the launch effect so it starts and ends at the anointed area:
                    originEmitter.AdjustStartAndEndLocationsByPixels(new Vector2(0.0f, attacker.iVerticalOffsetFromBottomOfSprite), new Vector2(0.0f, attacker.iVerticalOffsetFromBottomOfSprite));

                    // Rotation uses the emitter's spawn centre after the pixel shift, not the tile
                    // location, so the angle matches where it is actually drawn.
                    Vector2 vAnticipatedEmitterDirection = originEmitter.endLocation - originEmitter.emitterSpawnCenter;
                    originEmitter.SetEmitterRotation(Math.Atan2(vAnticipatedEmitterDirection.Y, vAnticipatedEmitterDirection.X));

                    if (bPowerHasParticlePayload == true)
                    {
                        // Set the particle payload of the emitter to be our power's impact particle
                        dmAttackRecord powerDelivery = new dmAttackRecord();
                        powerDelivery.SetImpactPowerToUseOnTargets(this, attacker);

                        // Only the first target is named as the defender on the attack record;
                        // with no targets the record has no defender.
                        if (targets != null && targets.Count > 0)
                        {
                            // When used against another creature, specify a target
                            powerDelivery.defenderActor = targets[0];
                        }
                        originEmitter.SetParticlePayload(powerDelivery);
                    }
                }
                // Set even when the emitter was not spawned, so the launch effect counts as played
                // until ReleasePayloadOnTargets clears it.
                this.bLaunchEffectHasBeenPlayed = true;
            }

            bool bSendMessageToAll = false;

            // The message goes to every listener only for a creature allied with the dungeonmans
            // that is not the hero, while the hero's rest is not to be interrupted and nothing has
            // targeted the hero yet.
            if (attacker as dmCreature != null && attacker as dmCreature != theGame.dungeonMans && ((dmCreature)attacker).IsFriendOf("allegiance_dungeonmans") == true && theGame.dungeonMans.bShouldInterruptRest == false)
            {
                if (theGame.dungeonMans.lastCreatureToTargetMe == null)
                {
                    bSendMessageToAll = true;
                }
            }

            // Unnamed attackers produce no log line even for visible attacks.
            if (bAttackIsSilent == false && string.IsNullOrEmpty(attacker.Name) == false)
            {
                
                // A power with no casting string gets the plain message naming attacker and power.
                if (string.IsNullOrEmpty(this.strCastingString))
                {
                    // When the combatant doesn't have an assigned message for what to say about the power effect, deal with it
                    theGame.AddStringToLog("^3" + attacker.Name + "^7 uses ^3" + this.strPowerName + "^7!", attacker as dmCreature, bSendMessageToAll);
                }
                else
                {
                    // Replace chunks of the string with hot keys to personalize each message sent for this power.
                    string strAssembledMessage = this.strCastingString;
                    // Placeholders are replaced by literal text: [attacker], [power] and [victim],
                    // each wrapped in the same ^3 and ^7 markers the other log lines use.
                    strAssembledMessage = strAssembledMessage.Replace("[attacker]", "^3" + attacker.Name + "^7");
                    strAssembledMessage = strAssembledMessage.Replace("[power]", "^3" + this.strPowerName + "^7");

                    // With no targets, [victim] is left in the message as written.
                    if (this.targets.Count > 0 && this.targets[0] != null)
                    {
                        strAssembledMessage = strAssembledMessage.Replace("[victim]", "^3" + this.targets[0].Name + "^7");
                    }

                    theGame.AddStringToLog(strAssembledMessage, attacker as dmCreature, bSendMessageToAll);
                }
            }

            // MOVE ACTORS OR APPLY STATUS EFFECTS AS NECESSARY *********************
            

            // Preserve the targets so the payload can be released on them later.
            this.targetedCreatures = new dmCreature[this.targets.Count];
            // Copies the targets into an array, so later changes to the targets list do not change
            // who receives the payload.
            targets.CopyTo(this.targetedCreatures);

            // In order to teleport, the attacker needs to adjust its destination:
            if (powerMoveType == SpecialMovementType.Teleport)
            {
                // Teleporting puts the caster directly on the end tile.
                WorldTile avTargetLocation = theGame.theCurrentLevel.GetTile(endLocation);
                // Tiles under a local banner refuse teleports, except for the hero below.
                if(!localBannerTiles.Contains(avTargetLocation))
                {
                    // The hero uses the game's teleport routine; any other attacker is moved to
                    // the tile.
                    if (attacker is dmHero) theGame.TeleportHeroToLocation(endLocation, true);
                    else theGame.MoveActorToTile(attacker, endLocation.X, endLocation.Y);
                }
                else if(attacker == theGame.dungeonMans)
                {
                    // The hero may still teleport onto a bannered tile; the log line just remarks
                    // on it.
                    theGame.AddStringToLog("Well of COURSE ^3" + theGame.dungeonMans.Name + "^7 can Teleport under [his] own banner, the power would be silly otherwise!", theGame.dungeonMans);
                    theGame.TeleportHeroToLocation(endLocation, true);
                }
                else// A Teleport attempt has been against a bannered tile by a non-Dungeonmans combatant
                {
                    theGame.AddStringToLog("^3" + attacker.Name + "^7 cannot teleport into the shadow of that banner!");
                }
            }
            else if (powerMoveType != SpecialMovementType.None)
            {
                // Jumps and powers flagged to pass through creatures or anything may move past
                // occupied tiles.
                bool bThroughCreatures = powerMoveType == SpecialMovementType.Jump ||
                                         powerMoveType == SpecialMovementType.Teleport ||
                                         bAllowSpecialMovementThroughCreatures ||
                                         bDashThroughAnything;

                // Sets a floor on speed: fMoveSpeed 5.5 becomes 8, fMoveSpeed 12 stays 12.
                int iMaxParticleMove = Math.Max(8, (int)fMoveSpeed); // Do not allow a power to move slower than 8
                // Moves the attacker to the end tile and returns the particle effect that carries
                // it, or null.
                dmParticleEffect editResult = dmUtilities.CreatureSpecialMovement(attacker, theGame.theCurrentLevel.GetTile(endLocation), (float)iMaxParticleMove, theGame, powerMoveType, false, attacker, bThroughCreatures);

                // Rotation over the travel is only applied when there is a particle effect and a
                // non-zero angle.
                if (editResult != null && fDesiredRotationDuringTravelDegrees != 0.0f)
                {
                    editResult.RotateParticleThisManyDegreesOverLifetime(fDesiredRotationDuringTravelDegrees);
                }
            }

            // APPLY ANY STATUS EFFECTS NECESSARY TO CASTER **************************************************
            foreach (string statusEffectToApply in this.statusEffectsOnCaster)
            {
                // Non-creature attackers cannot hold status effects, so these are skipped for
                // them.
                if (attacker is dmCreature)
                {
                    dmCreature attackderAsCreature = (dmCreature)attacker;
                    // The caster is both the receiver and the source of its own status effects.
                    attackderAsCreature.AddNewStatusEffect(statusEffectToApply, attackderAsCreature);
                }
            }

            // SPAWN IMPACT EMITTER ON HOSTILE CREATURE TILE ********************
            if (targetedCreatures != null &&
                targetedCreatures.Length > 0 &&
                string.IsNullOrEmpty(this.strIfPowerHitsEmitter) == false)
            {
                // Spawned at the attacker's location, and only when at least one creature was
                // stored as a target.
                dmEmitter impactEmitter = theGame.SpawnEmitterFromArchetype(this.strIfPowerHitsEmitter);
                impactEmitter.Location = attacker.Location;

                if (impactEmitter.bShouldAnchorEffects == true)
                {
                    impactEmitter.SetAnchorActor(attacker);
                }
            }
            
            // A payload power returns true without calling ReleasePayloadOnTargets, leaving
            // delivery to the payload set on its emitters; otherwise the power is applied now and
            // the cooldown set.
            return bPowerHasParticlePayload || this.ReleasePayloadOnTargets(attacker, endLocation);

        }


        /// <summary>
        /// Applies the power to each creature saved in targetedCreatures by ExecuteSpecialPower,
        /// then sets the cooldown and resets the casting state; it always returns true.
        /// </summary>
        public bool ReleasePayloadOnTargets(dmActor attacker, LocValue endLocation)
        {
            // Reads the game from the shared utilities reference, since no game is passed in.
            dmGame theGame = dmUtilities.theGame;

            // Apply the effect to our targets:
            for (int i = 0; i < this.targetedCreatures.Length; i++)
            {
                // Each stored creature gets the power with the same endLocation and no particle
                // effect.
                UsePowerOnTarget(attacker, targetedCreatures[i], endLocation, (dmParticleEffect)null);
            } // For each target for the power


            // Casting rounds reset whenever the payload is released.
            this.iRoundsSpentCasting = 0;

            if (this.strCooldownRounds != null && this.strCooldownRounds != "")
            {
                // The cooldown comes from the power's string when one is given.
                iCooldownRounds = dmUtilities.GetIntValue(this.strCooldownRounds);
            }
            else
            {
                // Powers without a cooldown string wait 6 rounds.
                iCooldownRounds = 6; // Defalt to 6 if no cooldown is specified
            }

            // if dm is wizard, his cooldowns are shorter
            dmCreature creature = attacker as dmCreature;
            // When the creature has this bit set in enabledClassFeatures, cooldowns above 3 are
            // cut to 3; for example, the default 6 becomes 3, while 2 is left at 2.
            if (creature != null && (creature.enabledClassFeatures & 33554432ul) != 0 
                && iCooldownRounds > 3) // But only if we need to
            {
                this.iCooldownRounds = 3;
            }

            
            // Clears the launch flag so the next cast can spawn its origin or launcher effect
            // again.
            this.bLaunchEffectHasBeenPlayed = false;
            return true;
        }

        /// <summary>
        /// Overload for callers with no separate end location; the victim's own tile is used in its
        /// place.
        /// </summary>
        public void UsePowerOnTarget(dmActor attacker, dmCreature victim, dmParticleEffect attackParticle)
        {
            this.UsePowerOnTarget(attacker, victim, victim.Location, attackParticle);
        }
    } // Special Power Generator Data

} // Relevant Namespace
