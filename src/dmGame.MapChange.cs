/*
 * Moves the hero between maps and drives the camera, the inventory grid, equipping, the feedback
 * form and area-map panning for the game class. ChangeMap pulls the hero, live kept pets and every
 * dmItem out of the global actor and object lists, saves and clears those lists, then loads or
 * generates the destination from currentActivatedGateway and the transition flags. It then puts
 * the kept objects back, recomputes fog and sight, saves again and starts a fade or a special
 * sequence. The camera code works from the hero's tile location or smooth-movement position,
 * clamped to the level size. The input handlers each read theInput.ExecutedActions for the current
 * frame and change selection or UI state held on the game, the renderer or the main menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    public partial class dmGame : Game
    {
        /// <summary>
        /// Runs one full map transition. It reads currentActivatedGateway,
        /// oe_LaunchNonUniqueOutdoorEncounter and bTeleportingToOverworldWithNoGateway and clears
        /// all three near the end, along with bChangeMapThisFrame. The order matters: kept objects
        /// must leave the global lists before the save and the clear, and they are added back only
        /// after the new level is in place.
        /// </summary>
        private void ChangeMap()
		{
            // Space-grid rendering and the song-and-dance state are switched off so neither
            // carries over into the new map.
            theRenderer.bSpaceGridMode = false;

            bSongAndDanceMode = false;

            ClearLog();

            // Unload callbacks run while theCurrentLevel is still the map being left.
            foreach (dmActor act in allActors)
            {
                act.OnMapUnload(theCurrentLevel);
            }

            if (dungeonMans != null)
            {
                // Status effects tick down once for each transition, and any pending rest
                // interrupt is dropped so it cannot fire on the new map.
                dungeonMans.TickDownStatusEffects();
                dungeonMans.bShouldInterruptRest = false;
                // When this modifier is above zero, every unequipped inventory item is removed on
                // each area change.
                if (dmPay2Lose.GetModifier(EPay2LoseModifiers.inventory_items_vanish_on_area_change) > 0)
                    dungeonMans.RemoveAllUnequippedItemsFromInventory();
                dungeonMans.RemoveAllVanishingItems();
            }
            // This must be computed before currentActivatedGateway can be changed below; a null
            // gateway with no outdoor encounter counts as a trip to the overworld.
            bool bGoingToOverworld = bTeleportingToOverworldWithNoGateway || !oe_LaunchNonUniqueOutdoorEncounter && (currentActivatedGateway == null || currentActivatedGateway.bSendToOverworld);

            //save hero and all pets
            //save pets here - they will join hero on the new map.
            List<dmActor> actorsToPersist = new List<dmActor>();
            // The hero is always the first entry, so it is restored before any pet.
            actorsToPersist.Add(dungeonMans);

            // Dead or nulled pet IDs are culled first; the loop below also skips any pet that is
            // null or dead.
            dungeonMans.CullDeadOrNulledPetsFromList();

            foreach (int iID in dungeonMans.GetKeptPetsByID())
            {
                dmActor keptPet = dmUtilities.GetGameActorByID(iID);

                if (keptPet != null && !keptPet.bDead)
                {
                    actorsToPersist.Add(keptPet);

                    // The pet is taken off its tile and out of the global lists, so the old level
                    // is saved without it and the clear below does not lose it.
                    WorldTile oldTile = theCurrentLevel.GetTile(keptPet.Location);
                    if (oldTile != null)
                    {
                        oldTile.RemoveObjectFromContainedList(keptPet);
                    }

                    allActors.Remove(keptPet);
                    allObjects.Remove(keptPet);
                }
            }

            List<dmObject> objectsToPersist = new List<dmObject>();
            // Battle banners are removed from the game. Every dmItem in the object list is kept
            // and re-added to allObjects after the switch.
            foreach (dmObject obj in allObjects)
            {
                if (obj is dmBattleBanner)
                {
                    obj.RemoveMeFromGame(this);
                }
                if (obj is dmItem)
                {
                    objectsToPersist.Add(obj);
                }
            }

            // Saves while the lists still hold the old level's objects, minus the pets pulled out
            // above.
            SaveAllGameData();

            // All three lists are emptied. Only the objects in actorsToPersist and
            // objectsToPersist come back, at the end of the method.
            allActors.Clear();
            allObjects.Clear();
            allUpdateActors.Clear();

            // Becomes true only when the hero enters a non-overworld map from the overworld. It
            // then steers music changes and the fade length.
            bool bLeavingOverworld = false;

            // Gazetteer bookkeeping applies only to gateway trips, not encounters. With no gateway
            // the trip is turned into a gatewayless teleport, so the visited-location step further
            // down is skipped.
            if (!bTeleportingToOverworldWithNoGateway && !oe_LaunchNonUniqueOutdoorEncounter)
            {
                if (currentActivatedGateway == null)
                {
                    bTeleportingToOverworldWithNoGateway = true;
                }
                else
                {
                    GazetteerLocationEntry entry = dmGazetteer.GetLocationEntry(currentActivatedGateway.locationDataID);
                    if (entry != null)
                    {
                        // Unvisited, rumored and seen-but-unvisited entries are promoted to
                        // visited. Any other status is kept, but bVisitedByHero is set in every
                        // case.
                        if (entry.status == LocationStatus.unvisited ||
                            entry.status == LocationStatus.rumored ||
                            entry.status == LocationStatus.unvisited_but_seen)
                        {
                            entry.status = LocationStatus.visited;
                            entry.bVisitedByHero = true;
                        }
                        entry.bVisitedByHero = true;
                    }
                }
            }

            // The disguise check is told whether the destination is the overworld, using the flag
            // computed before the gateway could change.
            dungeonMans.CheckForDisguiseChangeOnLevelTransition(bGoingToOverworld);

            if (bGoingToOverworld)
            {
                // If the overworld cannot be loaded, a new one is started and the method returns
                // at once. None of the steps below run in that case: restoring kept objects,
                // saving, and the fade.
                if (!LoadMapAndActors("overworld"))
                {
                    currentActivatedGateway = null;
                    StartCreateNewOverworldInGame();
                    return;
                }
                theCurrentLevel = theWorld;
                // lastOverworldPosition is the tile recorded when the hero last left the
                // overworld, in the else-branch below.
                dungeonMans.Location = lastOverworldPosition;
                dungeonMans.bIsInOverworld = true;
                dungeonMans.iCurrentFloor = 0;
                // This is the tick countdown before an encounter can roll: 30 normally, 50 when
                // the current level is a dmAcademy.
                dungeonMans.iTicksTillEncounterChance = 30;

                if (theCurrentLevel is dmAcademy)
                {
                    dungeonMans.iTicksTillEncounterChance = 50;
                }

                // theWorld is cast here, so it must be a dmVoronoiOverworld at this point, or the
                // cast throws.
                dmGazetteer.UpdateGatewayStatusOnOverworldLoad((dmVoronoiOverworld)theWorld);

                dmAudio.TransitionToOverworld();
            }
            else
            {
                wgWorldData newLevel = null;

                bool bSuccessfulMap = false;
                if (!oe_LaunchNonUniqueOutdoorEncounter)
                {
                    // A saved map is first looked up by the gateway's saveName. Only when coming
                    // from the overworld is a second name tried, with "_f_1" appended.
                    bSuccessfulMap = LoadAreaMap(currentActivatedGateway.saveName);
                    if (!bSuccessfulMap && dungeonMans.bIsInOverworld)
                    {
                        bSuccessfulMap = LoadAreaMap(currentActivatedGateway.saveName + "_f_1");
                    }
                }

                // This must come after the load attempt above, which reads bIsInOverworld. It
                // records where to return to on the overworld.
                if (dungeonMans.bIsInOverworld)
                {
                    lastOverworldPosition = dungeonMans.Location;
                    dungeonMans.bIsInOverworld = false;
                    bLeavingOverworld = true;

                }
                if (bSuccessfulMap)
                {
                    // A map restored from a save gets its actors loaded by the map's own saveName,
                    // then the level's post-load cleanup runs.
                    LoadActorsByMapName(theCurrentLevel.saveName);

                    theCurrentLevel.PostLoadMapCleanup(this);

                    if (bLeavingOverworld)
                    {
                        // A saved map changes music only when entered from the overworld, and only
                        // if its track differs from the one playing. 6.75f is passed to EnterArea
                        // with an empty stinger.
                        if (theCurrentLevel.genData.trackBGM != dmAudio.GetCurrentTrackName(false))
                        {
                            dmAudio.EnterArea(theCurrentLevel.genData.trackBGM, "", 6.75f);
                        }
                    }
                }
                else
                {
                    // No saved map was found, so a new level is built from the gateway's archetype
                    // name. The switch compares names in lower case, so it ignores case.
                    int iDesiredThreatLevel = currentActivatedGateway.nextAreaThreat;

                    switch (currentActivatedGateway.worldArchetypeToLoad.ToLowerInvariant())
                    {
                        case "dmoutdoorencounter":
                            theCurrentLevel = newLevel;
                            break;

                        case "dmhermithouse":
                            newLevel = new dmHermitHouse();
                            // Each generated level gets a fresh seed from rand.Next(). This case
                            // passes the gateway's destination floor, while the academy and town
                            // cases below pass 0.
                            newLevel.GenerateWorld(rand.Next(), this, currentActivatedGateway.levelName, currentActivatedGateway.iDestinationFloor, currentActivatedGateway.areaGenerationData, iDesiredThreatLevel);
                            theCurrentLevel = newLevel;
                            break;

                        case "dmacademy":
                            newLevel = new dmAcademy();
                            newLevel.GenerateWorld(rand.Next(), this, currentActivatedGateway.levelName, 0, currentActivatedGateway.areaGenerationData, iDesiredThreatLevel);
                            theCurrentLevel = newLevel;
                            // The academy starts its own track right away, with 0.0f passed to
                            // EnterArea.
                            dmAudio.EnterArea(TrackListing.academy, 0.0f);
                            break;
                        case "dmbraviantown":
                            newLevel = new dmBravianTown();
                            newLevel.GenerateWorld(rand.Next(), this, currentActivatedGateway.levelName, 0, currentActivatedGateway.areaGenerationData, iDesiredThreatLevel);
                            theCurrentLevel = newLevel;
                            break;
                        default:
                            string strWorldTypeToLoad = currentActivatedGateway.worldArchetypeToLoad;

                            // Any other archetype is created by reflection as "DungeonMans." plus
                            // the name as given, for example "DungeonMans.dmDungeonLevel_Space".
                            // This lookup is case-sensitive, unlike the switch, and the type needs
                            // a public parameterless constructor.
                            newLevel = (wgWorldData)System.Activator.CreateInstance(null, "DungeonMans." + strWorldTypeToLoad).Unwrap();

                            // Gateways that name a handmade map load it; all others generate
                            // procedurally with the same arguments as the hermit-house case.
                            if (!string.IsNullOrEmpty(currentActivatedGateway.strHandmadeMapToLoad))
                            {
                                newLevel.GenerateHandmadeMap(currentActivatedGateway);
                            }
                            else
                            {
                                newLevel.GenerateWorld(rand.Next(), this, currentActivatedGateway.levelName, currentActivatedGateway.iDestinationFloor, currentActivatedGateway.areaGenerationData, iDesiredThreatLevel);
                            }

                            theCurrentLevel = newLevel;

                            // Music rules in priority order. First, a pending random-dungeon track
                            // is played and its flag consumed. Second, outside infinite-dungeon
                            // mode, a differing level track plays with its entry stinger. Third,
                            // in infinite mode the track changes only when leaving the overworld,
                            // entering a space level or when forced. bForceNewMusicOnLevelSwitch
                            // is cleared by the last two branches.
                            if (dmFiniteDungeon.bMusicNeedsToChange)
                            {
                                dmAudio.EnterArea(dmFiniteDungeon.strCurrentRandomDungeonMusic);
                                dmFiniteDungeon.bMusicNeedsToChange = false;
                            }
                            else if (!dmFiniteDungeon.bInfiniteDungeonMode && newLevel.genData.trackBGM != dmAudio.GetCurrentTrackName(false))
                            {
                                dmAudio.EnterArea(newLevel.genData.trackBGM, newLevel.genData.trackEntryStinger, 6.75f);
                                bForceNewMusicOnLevelSwitch = false;
                            }
                            else if (bLeavingOverworld || newLevel is dmDungeonLevel_Space || bForceNewMusicOnLevelSwitch)
                            {
                                if (newLevel.genData.trackBGM != dmAudio.GetCurrentTrackName(false))
                                {
                                    dmAudio.EnterArea(newLevel.genData.trackBGM, newLevel.genData.trackEntryStinger, 6.75f);
                                }
                                bForceNewMusicOnLevelSwitch = false;
                            }
                            break;
                    }
                }

                // Saved and generated levels both place the hero at the level's start location for
                // this gateway. The floor number always comes from the gateway, even where 0 was
                // passed to GenerateWorld.
                dungeonMans.Location = theCurrentLevel.GetStartLocation(currentActivatedGateway);
                theCurrentLevel.AddObjectToTile(dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y);

                dungeonMans.iCurrentFloor = currentActivatedGateway.iDestinationFloor;
            }

            // Consumes the encounter request so the next transition takes the normal gateway path.
            oe_LaunchNonUniqueOutdoorEncounter = false;

            // A location ID is recorded on first arrival through a gateway, and this includes
            // gateways that send the hero to the overworld. The new-dungeon sequence plays only
            // for a dmDungeonLevel that is not a dmTown.
            if (!bTeleportingToOverworldWithNoGateway && !dungeonMans.visitedLocationIDs.Contains(currentActivatedGateway.locationDataID))
            {
                dungeonMans.visitedLocationIDs.Add(currentActivatedGateway.locationDataID);
                if (theCurrentLevel is dmDungeonLevel && !(theCurrentLevel is dmTown))
                {
                    StartSongAndDance(SongAndDanceType.new_dungeon);
                }
            }

            // The camera snaps rather than pans to the hero's new tile. The transition flags and
            // the gateway are then cleared.
            TelebamfCameraToPoint(dungeonMans.Location);
            bTeleportingToOverworldWithNoGateway = false;
            currentActivatedGateway = null;
            bChangeMapThisFrame = false;

            // Hero and pets go back into the actor and object lists. They are added to the update
            // list only off the overworld, so on the overworld none of them is in allUpdateActors.
            foreach (dmActor act in actorsToPersist)
            {
                allActors.Add(act);
                allObjects.Add(act);
                dmUpdateActor updateAct = act as dmUpdateActor;
                if (updateAct != null)
                {
                    if (!bGoingToOverworld)
                        allUpdateActors.Add(updateAct);
                }
            }

            // Kept items return to allObjects only; no tile is touched for them.
            foreach (dmObject obj in objectsToPersist)
            {
                allObjects.Add(obj);
            }

            // Fog and line of sight are computed before saving, so the saved map holds the hero's
            // first view. The sight pass uses a radius argument of 20 and is skipped on
            // always-visible levels.
            theCurrentLevel.ProcessFogOfWar(this);

            if (!theCurrentLevel.bAlwaysVisible)
            {
                theCurrentLevel.DoLineOfSightCalcuationForActor(dungeonMans, LOSCalculationType.LOSCalc_HeroLOS, 20, this);
            }

            // Map, actors, game data and gazetteer are saved right after arrival.
            SaveCurrentMap();
            SaveCurrentActors();
            SaveGameData();
            SaveGazetteerData();

            // The renderer takes its unlit and background colors from the new level.
            theRenderer.unlitColor = theCurrentLevel.unlitColor;
            theRenderer.dungeonBGColor = theCurrentLevel.dungeonBGColor;

            // The fade-up time is 4.0 only when leaving the overworld for a level that is not an
            // outdoor encounter, town or academy; otherwise it is 1.0.
            float darkTimeRemaining = 1.0f;

            if (bLeavingOverworld)
            {

                if (theCurrentLevel is dmOutdoorEncounter)
                {
                    darkTimeRemaining = 1.0f;

                }
                else if (theCurrentLevel is dmTown || theCurrentLevel is dmAcademy)
                {
                    darkTimeRemaining = 1.0f;
                }
                else
                {
                    darkTimeRemaining = 4.0f;
                }
            }

            WorldTile newDmansTile = theCurrentLevel.GetTile(dungeonMans.Location);
            // The hero is registered in the contents of its new tile, and the pets below are
            // stacked on the same tile.
            newDmansTile.AddObjectToContainedList(dungeonMans);

            // The camera anchor and the smooth-movement position are both reset to the new tile,
            // so nothing slides over from the old map's coordinates.
            vCameraAnchor = dungeonMans.Location;
            dungeonMans.smoothMovement.vCurrentPosition = dungeonMans.Location;

            // Drops the reference to a creature from the map that was left.
            dungeonMans.lastCreatureToTargetMe = null;

            // Effect emitters on the hero are restored for the new map.
            dungeonMans.RestoreEffectEmitters();

            if (!bGoingToOverworld)
            {
                // Pets follow only off the overworld. Each one is put on the hero's tile with its
                // goals and path reset, and starts with zero action points.
                foreach (int iID in dungeonMans.GetKeptPetsByID())
                {
                    dmCreature pet = dmUtilities.GetGameActorByID(iID) as dmCreature;
                    newDmansTile.AddObjectToContainedList(pet);

                    pet.Location = dungeonMans.Location;
                    pet.goalLocation = pet.Location;
                    pet.goalObject = null;
                    pet.desiredLocation = pet.Location;

                    pet.currentPath.Clear();

                    if (pet != null)
                    {
                        pet.iCurrentAP = 0;
                    }
                }
            }

            // One ending runs: credits, retiring to the tavern, or the normal fade up, which
            // resumes play when it finishes.
            if (dungeonMans.bRollCreditsNow)
            {
                StartSongAndDance(SongAndDanceType.credits);
            }
            else if (dungeonMans.bRetireAsInnkeeperOnMapSwitch)
            {
                bPlayerRetiredToTavern = true;
                RetireCurrentHeroToRunATavern();
                StartSongAndDance(SongAndDanceType.player_died);
            }
            else
            {
                StartFadeUpFromBlack(darkTimeRemaining);
                eventOnFade = FadeEvents.resume_game;
            }
        }

        /// <summary>
        /// Snaps the center tile, the camera anchor and the renderer's camera straight to a tile,
        /// with no chase movement.
        /// </summary>
        private void TelebamfCameraToPoint(LocValue moveHere)
        {
            iXCenterScreenTile = moveHere.X;
            iYCenterScreenTile = moveHere.Y;

            vCameraAnchor = moveHere;

            theRenderer.TelebamfCameraToPoint(moveHere);
        }

        /// <summary>
        /// Moves the hero within the current level. It returns without any change if either the
        /// hero's tile or the destination tile is missing. Action points drop to 0 unless
        /// bDontResetAP is true.
        /// </summary>
        public void TeleportHeroToLocation(LocValue teleportDestination, bool bDontResetAP = false)
        {
            WorldTile oldDmansTile = theCurrentLevel.GetTile(dungeonMans.Location);
            WorldTile newDmansTile = theCurrentLevel.GetTile(teleportDestination);

            if (oldDmansTile == null)
            {
                return;
            }
            if (newDmansTile == null)
            {
                return;
            }

            oldDmansTile.RemoveObjectFromContainedList(dungeonMans);
            theCurrentLevel.AddObjectToTile(dungeonMans, newDmansTile);

            // Current and destination smooth positions are both set to the target, so the sprite
            // jumps instead of sliding across the map.
            dungeonMans.smoothMovement.vCurrentPosition = teleportDestination;
            dungeonMans.smoothMovement.vDestinationPosition = dungeonMans.smoothMovement.vCurrentPosition;


            theRenderer.TelebamfCameraToPoint(teleportDestination);
            vCameraAnchor = dungeonMans.smoothMovement.vCurrentPosition;
            // The renderer snaps to the destination, and chase mode is set on the anchor from
            // there.
            theRenderer.bCameraInChaseMode = true;


            // A summoning poof emitter is spawned at the hero's location.
            var playerTeleportPoof = SpawnEmitterFromArchetype("summoning_poof");
            playerTeleportPoof.Location = dungeonMans.Location;

            if (!bDontResetAP)
            {
                dungeonMans.iCurrentAP = 0;
            }
            // Buffered movement is cleared so queued steps do not continue from the new spot.
            theInput.MovementQueue.Clear();

            // Off the overworld, every kept pet is moved onto the same destination tile as the
            // hero.
            if (theCurrentLevel != theWorld)
            {
                dungeonMans.CullDeadOrNulledPetsFromList();

                foreach (int iID in dungeonMans.GetKeptPetsByID())
                {
                    dmCreature pet = dmUtilities.GetGameActorByID(iID) as dmCreature;

                    oldDmansTile = theCurrentLevel.GetTile(pet.Location);
                    newDmansTile = theCurrentLevel.GetTile(teleportDestination);

                    if (oldDmansTile != null)
                    {
                        oldDmansTile.RemoveObjectFromContainedList(pet);
                    }
                    theCurrentLevel.AddObjectToTile(pet, newDmansTile);

                    // The pet's location comes from the destination tile. Its goals are reset to
                    // that tile, so its AI does not head back to where it was.
                    pet.Location = newDmansTile.Location;
                    pet.goalLocation = pet.Location;
                    pet.desiredLocation = pet.Location;
                    pet.goalObject = null;
                }
            }
        }

        /// <summary>
        /// Sets the camera anchor from an actor in one of three modes. A moving camera-anchor actor
        /// is followed at its exact smooth position. With the lock option on, the camera follows
        /// the tile once movement is done and not forced, and the smooth position otherwise. With
        /// the lock option off, the camera uses the dead-zone step in
        /// GetNewCamAnchorPositionBasedOnDelta.
        /// </summary>
        private void UpdateCameraBasedOnActor(dmActor focus)
        {
            if (focus is dmMovingCameraAnchorActor)
            {
                this.vCameraAnchor = focus.smoothMovement.vCurrentPosition;
                theRenderer.bCameraInChaseMode = true;
                return;
            }

            if (option_lockCameraToDmans)
            {
                if (focus.DoneSmoothMoving() && !focus.bInForcedMovement)
                {
                    this.vCameraAnchor = focus.Location;

                    if (focus.smoothMovement.vCurrentPosition != (Vector2)focus.Location)
                    {
                    }
                }
                else
                {
                    this.vCameraAnchor = focus.smoothMovement.vCurrentPosition;
                }

                // When juggle height is in use and movement is not forced, the anchor is raised by
                // the actor's juggle height.
                if (focus.juggle_bUseJuggleHeightForCamera && !focus.bInForcedMovement)
                {
                    this.vCameraAnchor.Y -= focus.juggle_fHeight;
                }

                theRenderer.bCameraInChaseMode = true;
            }
            else
            {
                // The gap runs from the current anchor to the actor's smooth position. The
                // bCameraWillMove result is not read here.
                Vector2 vDeltaBetweenCameraPosAndActorPos = (focus.smoothMovement.vCurrentPosition - this.vCameraAnchor);

                bool bCameraWillMove = true; 

                vCameraAnchor += GetNewCamAnchorPositionBasedOnDelta(vDeltaBetweenCameraPosAndActorPos, ref bCameraWillMove);
            
                if (focus.juggle_bUseJuggleHeightForCamera && !focus.bInForcedMovement)
                {
                    this.vCameraAnchor.Y -= focus.juggle_fHeight;
                }

                theRenderer.bCameraInChaseMode = true;
            }
        }

        /// <summary>
        /// Turns the actor-to-anchor gap into an anchor step. With the lock option off there is a
        /// dead zone of 3 tiles horizontally and 1 tile vertically, so a gap of (5, -0.5) gives a
        /// step of (2, 0). The return value is the camera step actually allowed when locked, and
        /// the raw dead-zone step when unlocked.
        /// </summary>
        public Vector2 GetNewCamAnchorPositionBasedOnDelta(Vector2 vDelta, ref bool bCameraWillMove)
        {
            Vector2 vAchorAdjust = Vector2.Zero;
            if (option_lockCameraToDmans)
            {
                vAchorAdjust = vDelta;
            }
            else
            {
                if (vDelta.X > 3)
                {
                    vAchorAdjust.X += (vDelta.X - 3);
                }
                else if (vDelta.X < -3)
                {
                    vAchorAdjust.X += (vDelta.X + 3);
                }

                if (vDelta.Y > 1)
                {
                    vAchorAdjust.Y += (vDelta.Y - 1);
                }
                else if (vDelta.Y < -1)
                {
                    vAchorAdjust.Y += (vDelta.Y + 1);
                }
            }

            // Half the window size in tiles, using integer division. A 1280-pixel-wide window
            // gives 10, and 1300 also gives 10.
            int fHalfWindowWidth = (int)theRenderer.fWindowXSize / 128;
            int fHalfWindowHeight = (int)theRenderer.fWindowYSize / 128;

            // The anchor is the view's center, so subtracting the half window gives the candidate
            // top-left camera position.
            Vector2 vNewCameraAnchor = vCameraAnchor + vAchorAdjust - new Vector2(fHalfWindowWidth, fHalfWindowHeight);
                    
            float fNewPosX = vNewCameraAnchor.X;
            float fNewPosY = vNewCameraAnchor.Y;

            // The camera is clamped to the level. With WorldSizeX 100 and a 1280-pixel window, X
            // stays between 0 and 100 - 20 = 80; the Y limit is one tile lower.
            fNewPosX = Math.Max(fNewPosX, 0f);
            fNewPosY = Math.Max(fNewPosY, 0f);

            fNewPosX = Math.Min(fNewPosX, (float)(this.theCurrentLevel.WorldSizeX - (int)theRenderer.fWindowXSize / 64));
            fNewPosY = Math.Min(fNewPosY, (float)(this.theCurrentLevel.WorldSizeY - (int)theRenderer.fWindowYSize / 64 - 1));

            // This reports whether the clamped position differs from where the renderer's camera
            // is now.
            bCameraWillMove = (fNewPosX != theRenderer.fCameraXPosition) || (fNewPosY != theRenderer.fCameraYPosition);

            if (option_lockCameraToDmans)
            {
                // In locked mode the caller adds this to the anchor, so the anchor moves only as
                // far as the clamped camera can.
                return new Vector2(fNewPosX - theRenderer.fCameraXPosition, fNewPosY - theRenderer.fCameraYPosition);
            }

            return vAchorAdjust;
        }

        /// <summary>
        /// Tile-based camera follow. When the focus actor is more than 3 tiles off the center
        /// horizontally, or more than 1 vertically, that axis of the center tile snaps to
        /// dungeonMans.Location.
        /// </summary>
        private void OldUpdateCameraBasedOnActor(dmActor focus)
        {
            int iXDistanceToCameraCenter = focus.Location.X - iXCenterScreenTile;
            int iYDistanceToCameraCenter = focus.Location.Y - iYCenterScreenTile;

            if (iXDistanceToCameraCenter < -3 || iXDistanceToCameraCenter > 3)
            {
                iXCenterScreenTile = dungeonMans.Location.X;
                theRenderer.bCameraInChaseMode = true;
            }
            if (iYDistanceToCameraCenter < -1 || iYDistanceToCameraCenter > 1)
            {
                iYCenterScreenTile = dungeonMans.Location.Y;
                theRenderer.bCameraInChaseMode = true;
            }
        }




        /// <summary>
        /// The equipment manager uses the same grid navigation as the inventory.
        /// </summary>
        public bool GetEquipmentManagerKeyPresses(ref bool bSelectPressed)
        {
            return GetInventoryKeyPresses(ref bSelectPressed);
        }


        /// <summary>
        /// Moves the selection in a grid of 7 items per row. Diagonals combine ±1 with ±7, so from
        /// index 10, UpRight gives 10 + 1 - 7 = 4. Only the first matching direction is applied in
        /// each call. The method returns false when Close is pressed, and true otherwise.
        /// bSelectPressed is only ever set to true here, so the caller must reset it.
        /// </summary>
        private bool GetInventoryKeyPresses(ref bool bSelectPressed)
        {
            int iItemsInRow = 7;
            int iIndexDeltaBasedOnInput = 0;

            // Forced to true on every call, so the navigation block below always runs.
            bOnLeftSideOfShopWindow = true;

            if (bOnLeftSideOfShopWindow)
            {

                if (theInput.ExecutedActions.Contains(ActionButton.UpLeft))
                {
                    iIndexDeltaBasedOnInput--;
                    iIndexDeltaBasedOnInput -= iItemsInRow;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.UpRight))
                {
                    iIndexDeltaBasedOnInput++;
                    iIndexDeltaBasedOnInput -= iItemsInRow;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.DownLeft))
                {
                    iIndexDeltaBasedOnInput--;
                    iIndexDeltaBasedOnInput += iItemsInRow;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.DownRight))
                {
                    iIndexDeltaBasedOnInput++;
                    iIndexDeltaBasedOnInput += iItemsInRow;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Right))
                {
                    if (bShopMode && !bOnLeftSideOfShopWindow)
                        return true;
                    iIndexDeltaBasedOnInput++;

                    // Pressing Right on the last column (index % 7 == 6, for example index 6 or
                    // 13) or on the last item clears the flag and plays a click.
                    if (iSelectedInventoryItemIndex % iItemsInRow == (iItemsInRow - 1) || iSelectedInventoryItemIndex + 1 >= displayInventoryList.Count)
                    {
                        bOnLeftSideOfShopWindow = false;
                        dmAudio.PlayUIFX("ui_click_02");
                    }

                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Left))
                {
                    if (!bOnLeftSideOfShopWindow)
                    {
                        if (theRenderer.currentDollPosition == theRenderer.dollPositions[7]
                        || theRenderer.currentDollPosition == theRenderer.dollPositions[11]
                        || theRenderer.currentDollPosition == theRenderer.dollPositions[9])
                        {
                            bOnLeftSideOfShopWindow = true;
                            iSelectedInventoryItemIndex = iItemsInRow - 1;
                        }
                    }
                    if (bShopMode && !bOnLeftSideOfShopWindow)
                        return true;

                    iIndexDeltaBasedOnInput--;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Up))
                {
                    iIndexDeltaBasedOnInput -= iItemsInRow;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Down))
                {
                    iIndexDeltaBasedOnInput += iItemsInRow;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.MouseWheel_Up))
                {
                    // The mouse wheel scrolls the shop's top item by one row without moving the
                    // selection.
                    this.theRenderer.lastShopTopItemValue -= iItemsInRow;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.MouseWheel_Down))
                {
                    this.theRenderer.lastShopTopItemValue += iItemsInRow;
                }
            }

            // The new index is clamped to the list, so moving Up from index 3 (3 - 7 = -4) lands
            // on 0.
            iSelectedInventoryItemIndex = (int)MathHelper.Clamp(iSelectedInventoryItemIndex + iIndexDeltaBasedOnInput, 0, displayInventoryList.Count - 1);

            // Select and Enter are checked after the move, so a select in the same frame acts on
            // the updated index.
            if (theInput.ExecutedActions.Contains(ActionButton.Select) || theInput.ExecutedActions.Contains(ActionButton.Enter))
            {
                bSelectPressed = true;
            }

            if (theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                return false;
            }

            return true;
        }




        /// <summary>
        /// Tries to equip an inventory item on the hero. Rings always open a dialog asking for a
        /// hand. A non-ranged weapon with the itemInfoFlags bit 32 set also opens a hand dialog,
        /// but only if the hero's proficientEquippableTypes has bit 4096 set. The dialog path
        /// returns before anything is equipped and leaves dialogReason and itemInDialogBox for the
        /// dialog's handler. Every other item is equipped directly.
        /// </summary>
        public EQuickEquipResult EquipHeroItem(dmItem equipItem, bool bAltSlot = false)
        {
            dmEquippable testEquippable = equipItem as dmEquippable;

            if (testEquippable == null)
            {
                return EQuickEquipResult.idk_what_this_is;
            }

            if (testEquippable.bEquipped)
            {
                return EQuickEquipResult.already_equipped;
            }

            if (testEquippable is dmRing)
            {
                dmDialogBox testDia = new dmDialogBox();
                testDia.instigatorSprites.Add(testEquippable.sprite);
                testDia.iNumResponses = 2;
                testDia.strDialogText = "Equip " + testEquippable.GetName() + " in which hand?";

                string dialogResponsePicker = "";
                // Response 0 is always the right ring slot and response 1 the left. An occupied
                // slot is offered as "Replace " plus the worn item's name.
                if (dungeonMans.equippedItems[(int)ESlot.ES_RingRight] == null)
                {
                    dialogResponsePicker = "Right hand";
                }
                else
                {
                    dialogResponsePicker = "Replace " + dungeonMans.equippedItems[(int)ESlot.ES_RingRight].GetName();
                }
                testDia.dialogResponses[0] = dialogResponsePicker;

                if (dungeonMans.equippedItems[(int)ESlot.ES_RingLeft] == null)
                {
                    dialogResponsePicker = "Left hand";
                }
                else
                {
                    dialogResponsePicker = "Replace " + dungeonMans.equippedItems[(int)ESlot.ES_RingLeft].GetName();
                }
                testDia.dialogResponses[1] = dialogResponsePicker;

                testDia.bUseInventoryEquipmentDialogBox = true;

                dungeonMans.dialogReason = HeroDialogReason.HERODR_EquipRing;
                dungeonMans.itemInDialogBox = testEquippable;

                this.SpawnDialog(testDia, 0.0f);
                return EQuickEquipResult.spawned_dialog_so_indecisive;
            }
            else if (testEquippable is dmWeapon)
            {
                dmWeapon testWeapon = (dmWeapon)testEquippable;
                if ((testWeapon.itemInfoFlags & 32ul) != 0 && !(testWeapon is dmRangedWeapon))
                {
                    if ((dungeonMans.proficientEquippableTypes & 4096ul) != 0)
                    {
                        dmDialogBox testDia = new dmDialogBox();
                        testDia.instigatorSprites.Add(testEquippable.sprite);
                        testDia.iNumResponses = 2;
                        testDia.strDialogText = "Equip " + testEquippable.GetName() + " in which hand?";

                        string dialogResponsePicker = "";
                        // Same layout as the ring dialog: response 0 is the right hand, response 1
                        // the left hand.
                        if (dungeonMans.equippedItems[(int)ESlot.ES_RightHand] == null)
                        {
                            dialogResponsePicker = "Right hand";
                        }
                        else
                        {
                            dialogResponsePicker = "Replace " + dungeonMans.equippedItems[(int)ESlot.ES_RightHand].GetName();
                        }
                        testDia.dialogResponses[0] = dialogResponsePicker;

                        if (dungeonMans.equippedItems[(int)ESlot.ES_LeftHand] == null)
                        {
                            dialogResponsePicker = "Left hand";
                        }
                        else
                        {
                            dialogResponsePicker = "Replace " + dungeonMans.equippedItems[(int)ESlot.ES_LeftHand].GetName();
                        }
                        testDia.dialogResponses[1] = dialogResponsePicker;
                        testDia.bUseInventoryEquipmentDialogBox = true;
                        dungeonMans.dialogReason = HeroDialogReason.HERODR_Equip1HWeaponInHands; //equip choice between main and off hands for 1 hand-wieldable weapons
                        dungeonMans.itemInDialogBox = testEquippable;
                        this.SpawnDialog(testDia, 0.0f);
                        return EQuickEquipResult.spawned_dialog_so_indecisive;
                    }
                }
            }

            // Any item displaced by Equip comes back through the ref argument and is not used
            // here. A failed equip plays the back sound.
            dmItem throwawayItem = null;
            bool bResult = dungeonMans.Equip(testEquippable, bAltSlot, ref throwawayItem);
            if (!bResult)
            {
                dmAudio.PlayUIFX("ui_back_01");
            }

            // The inventory tab is rebuilt after both success and failure, so the display matches
            // the hero's equipment.
            FillAndSortCurrentInventoryTab();

            if (bResult)
            {
                return EQuickEquipResult.successful_equip;
            }

            return EQuickEquipResult.cant_equip;
        }

        /// <summary>
        /// Equips the entry at iCymeroInvItemIdx in the displayed list. An index outside the list
        /// is reset to 0 and nothing is equipped.
        /// </summary>
        public EQuickEquipResult EquipHeroItemBasedOnSelectionInEquipmentManager(bool bAltSlot)
        {
            if (iCymeroInvItemIdx < 0 || iCymeroInvItemIdx >= displayInventoryList.Count)
            {
                iCymeroInvItemIdx = 0;
                return EQuickEquipResult.idk_what_this_is;
            }

            return EquipHeroItem(displayInventoryList[iCymeroInvItemIdx].myItem, bAltSlot);
        }


        /// <summary>
        /// Drives the two-page feedback form. Page 0 picks one of 6 feedback types, and Enter or
        /// Select moves on to page 1. On page 1, row 0 is the message, row 1 is the email and row 2
        /// is Send. Both text fields share one input buffer, which is copied into the current field
        /// and restored when the row changes. Close on end-game feedback sends straight away and
        /// opens the main menu.
        /// </summary>
        private void HandleFeedbackInput()
        {
            if (theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                if (theRenderer.ui_bEndGameFeedback)
                {
                    SendFeedbackMessage(true);
                    TurnOffAllDialogModes();
                    bShowMainMenu = true;
                    return;
                }
                else
                {
                    // Without end-game feedback, Close steps back one page. Reaching page 0 leaves
                    // feedback mode with the back sound.
                    theRenderer.ui_iFeedbackWindowPage--;
                    if (theRenderer.ui_iFeedbackWindowPage <= 0)
                    {
                        theRenderer.ui_iFeedbackWindowPage = 0;
                        bSendFeedbackMode = false;
                        dmAudio.PlayUIFX("ui_back_01");
                        return;
                    }
                }
            }

            if (theRenderer.ui_iFeedbackWindowPage == 0)
            {
                if (theInput.ExecutedActions.Contains(ActionButton.Enter) || theInput.ExecutedActions.Contains(ActionButton.Select))
                {
                    theRenderer.ui_iFeedbackWindowPage = 1;
                    theRenderer.ui_iSecondFeedbackPageWindowIndex = 0;
                    mainMenu.strCurrentInputText = ""; //reset input
                    dmAudio.PlayUIFX("ui_click_02");
                }
                else
                {
                    if (theInput.ExecutedActions.Contains(ActionButton.Up))
                    {
                        theRenderer.ui_iSelectedFeedbackType--;
                        dmAudio.PlayUIFX("ui_click_01");
                    }
                    else if (theInput.ExecutedActions.Contains(ActionButton.Down))
                    {
                        theRenderer.ui_iSelectedFeedbackType++;
                        dmAudio.PlayUIFX("ui_click_01");
                    }

                    // The type index wraps at both ends: -1 becomes 5 and 6 becomes 0.
                    if (theRenderer.ui_iSelectedFeedbackType < 0)
                    {
                        theRenderer.ui_iSelectedFeedbackType = 5;
                    }
                    else if (theRenderer.ui_iSelectedFeedbackType >= 6)
                    {
                        theRenderer.ui_iSelectedFeedbackType = 0;
                    }
                }
            }
            else
            {
                //add text input
                if (theRenderer.ui_iSecondFeedbackPageWindowIndex < 3)
                {
                    mainMenu.bInputBoxActive = true;
                    mainMenu.UpdateInputBox(this);
                }

                //keep copies of entered text in both
                if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 0)
                    mainMenu.strFeedbackMessage = mainMenu.strCurrentInputText;
                else if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 1)
                    mainMenu.strFeedbackEmail = mainMenu.strCurrentInputText;

                // The row before this frame's movement, kept so a row change can be detected
                // below. Rows move only on arrow-key or numpad actions.
                int priorFeedbackWindowSelection = theRenderer.ui_iSecondFeedbackPageWindowIndex;

                if (theInput.ExecutedActions.Contains(ActionButton.ArrowKey_Up) || theInput.ExecutedActions.Contains(ActionButton.Numpad_Up))
                {
                    theRenderer.ui_iSecondFeedbackPageWindowIndex--;
                    dmAudio.PlayUIFX("ui_click_01");
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.ArrowKey_Down) || theInput.ExecutedActions.Contains(ActionButton.Numpad_Down))
                {
                    theRenderer.ui_iSecondFeedbackPageWindowIndex++;
                    dmAudio.PlayUIFX("ui_click_01");
                }

                // The row is clamped to 0..2 rather than wrapped.
                if (theRenderer.ui_iSecondFeedbackPageWindowIndex < 0)
                {
                    theRenderer.ui_iSecondFeedbackPageWindowIndex = 0;
                }
                if (theRenderer.ui_iSecondFeedbackPageWindowIndex > 2)
                {
                    theRenderer.ui_iSecondFeedbackPageWindowIndex = 2;
                }

                // After a row change the buffer is reloaded from that row's stored text. Moving to
                // Send leaves the buffer as it was.
                if (priorFeedbackWindowSelection != theRenderer.ui_iSecondFeedbackPageWindowIndex)
                {
                    //restore text if room to write
                    if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 0)
                        mainMenu.strCurrentInputText = mainMenu.strFeedbackMessage;
                    if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 1)
                        mainMenu.strCurrentInputText = mainMenu.strFeedbackEmail;
                }

                if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 2) //selected Send
                {
                    //set input ready for collection
                    if (theInput.ExecutedActions.Contains(ActionButton.Enter) || theInput.ExecutedActions.Contains(ActionButton.Select))
                    {
                        // The ready flag is consumed right away: it is reset, the message is sent,
                        // feedback mode closes and both page indexes go back to 0.
                        mainMenu.bInputBoxReadyForCollection = true;
                    }

                    if (mainMenu.bInputBoxReadyForCollection)
                    {
                        mainMenu.bInputBoxReadyForCollection = false;
                        dmAudio.PlayUIFX("ui_back_01");

                        SendFeedbackMessage(false);

                        bSendFeedbackMode = false;
                        theRenderer.ui_iFeedbackWindowPage = 0;
                        theRenderer.ui_iSecondFeedbackPageWindowIndex = 0;

                        // For end-game feedback, sending also closes every dialog mode and shows
                        // the main menu.
                        if (theRenderer.ui_bEndGameFeedback)
                        {
                            TurnOffAllDialogModes();
                            bShowMainMenu = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pans the area-map view. When the overworld map is active it takes all input. Close,
        /// ShowMap and OpenGameMenu each close the map. Direction actions are summed, so a diagonal
        /// pressed together with a cardinal moves two steps on that axis.
        /// </summary>
        private void HandleMapInput()
        {
            if (theOverworldMap.IsActive())
            {
                theOverworldMap.HandleInput();
                return;
            }

            LocValue locationDelta = new LocValue(0, 0);

            if (theInput.ExecutedActions.Contains(ActionButton.Close) || theInput.ExecutedActions.Contains(ActionButton.ShowMap) || theInput.ExecutedActions.Contains(ActionButton.OpenGameMenu))
            {
                TurnOffAllDialogModes();
                return;
            }

            if (theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                locationDelta.Y--;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                locationDelta.Y++;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                locationDelta.X -= 1;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                locationDelta.X += 1;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.UpLeft))
            {
                locationDelta.Y--;
                locationDelta.X -= 1;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.UpRight))
            {
                locationDelta.Y--;
                locationDelta.X += 1;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.DownLeft))
            {
                locationDelta.Y++;
                locationDelta.X -= 1;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.DownRight))
            {
                locationDelta.Y++;
                locationDelta.X += 1;
            }

            // The anchor is clamped to X in [28, WorldSizeX - 10] and Y in [20, WorldSizeY - 10],
            // so an anchor at X 27 becomes 28. The lower bound is checked first.
            dungeonMans.drawAreaMapAnchor += locationDelta;

            if (dungeonMans.drawAreaMapAnchor.X < 28)
            {
                dungeonMans.drawAreaMapAnchor.X = 28;
            }
            else if (dungeonMans.drawAreaMapAnchor.X > (theCurrentLevel.WorldSizeX - 10))
            {
                dungeonMans.drawAreaMapAnchor.X = (theCurrentLevel.WorldSizeX - 10);
            }

            if (dungeonMans.drawAreaMapAnchor.Y < 20)
            {
                dungeonMans.drawAreaMapAnchor.Y = 20;
            }
            else if (dungeonMans.drawAreaMapAnchor.Y > (theCurrentLevel.WorldSizeY - 10))
            {
                dungeonMans.drawAreaMapAnchor.Y = (theCurrentLevel.WorldSizeY - 10);
            }
        }
    }
}
