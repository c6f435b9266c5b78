/*
 * Creates status effects, particle effects and emitters by finding an archetype by name in a list
 * and building a new instance of that archetype's own runtime type, which InitFromArchetype then
 * fills from the archetype. Each new object is registered by the bDuringUpdate flag: outside an
 * update it goes straight into allObjects (plus allActors and allUpdateActors for particle effects
 * and emitters), and during an update into the deferred *AfterUpdate lists. The rest reveals tiles
 * around actors of one type, tears down the current actors and starts a fresh overworld on a
 * worker thread while keeping items, and ticks coroutines.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Linq;
using DungeonMans.VSMode;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Linear search that returns the archetype object itself, not a new instance, so changes
        /// made to it reach every later spawn that copies from it. The first name match wins, and
        /// null comes back when nothing matches.
        /// </summary>
        public dmStatusEffect GetStatusEffectInfo(string _archetype)
        {
            for (int i=0;i<statusEffectArchetypes.Count;++i)
            {
                if (statusEffectArchetypes[i].ArchetypeName == _archetype)
                {
                    return statusEffectArchetypes[i];
                }
            }

            return null;
        }

        public dmStatusEffect SpawnStatusEffectFromArchetype(string _archetype)
        {
            dmStatusEffect newEffect = null;

            int i;
            // i is declared outside the loop so that after the break it still indexes the matching
            // archetype, which InitFromArchetype needs below.
            for (i=0;i<statusEffectArchetypes.Count;++i)
            {
                if (statusEffectArchetypes[i].ArchetypeName == _archetype)
                {
                    // CreateInstance builds the same concrete subclass as the archetype through
                    // its public parameterless constructor. A type without one throws here.
                    newEffect = (dmStatusEffect)Activator.CreateInstance(statusEffectArchetypes[i].GetType());
                    break;
                }
            }

            // An unknown archetype name returns null and registers nothing, so callers must check
            // the result.
            if (newEffect == null)
            {
                return newEffect;
            }

            newEffect.ArchetypeName = _archetype;
            newEffect.InitFromArchetype(statusEffectArchetypes[i]);

            // Status effects go only into the object list and never into the actor or update-actor
            // lists.
            if (bDuringUpdate == false)
            {
                allObjects.Add(newEffect);
            }
            else
            {
                objectsToAddAfterUpdate.Add(newEffect);
            }

            return newEffect;
        }

        public dmParticleEffect SpawnParticleEffectFromArchetype(string _archetype)
        {
            dmParticleEffect newEffect = null;

            int i;
            for (i=0;i<particleEffectArchetypes.Count;++i)
            {
                if (particleEffectArchetypes[i].ArchetypeName == _archetype)
                {
                    newEffect = (dmParticleEffect)Activator.CreateInstance(particleEffectArchetypes[i].GetType());
                    break;
                }
            }

            if (newEffect == null)
            {
                return newEffect;
            }

            newEffect.ArchetypeName = _archetype;
            newEffect.InitFromArchetype(particleEffectArchetypes[i]);

            // A sprite is looked up only when the archetype gave a non-empty sprite name.
            // Otherwise the effect keeps whatever InitFromArchetype set.
            if (!string.IsNullOrEmpty(newEffect.strSpriteName))
            {
                newEffect.AssignSprite(theRenderer.GetSpriteByName(newEffect.strSpriteName));
            }

            //1.0.0 - moving the take from archetype sprite information INTO dmObject sprite level
            newEffect.PostCreateCleanup();

            // Outside an update the effect joins all three lists at once. During an update it goes
            // only into the two deferred lists shown.
            if (!bDuringUpdate)
            {
                allActors.Add(newEffect);
                allUpdateActors.Add(newEffect);
                allObjects.Add(newEffect);
            }
            else
            {
                actorsToAddAfterUpdate.Add(newEffect);
                objectsToAddAfterUpdate.Add(newEffect);
            }

            //handle battle effects that suspend the game
            if (newEffect.bSuspendGameWhileExists)
            {
                // This method only sets the flag. Nothing in this file clears it.
                bDelayingUpdate = true;
            }

            return newEffect;
        }

        public dmEmitter SpawnEmitterFromArchetype(string _archetype)
        {
            dmEmitter newEffect = null;
            

            int i;
            // Emitters are looked up in the particle archetype list. A name match whose instance
            // is not a dmEmitter is thrown away and the search goes on, so the first emitter-typed
            // archetype with that name is used.
            for (i=0;i<particleEffectArchetypes.Count;++i)
            {
                if (particleEffectArchetypes[i].ArchetypeName == _archetype)
                {
                    Object obj = Activator.CreateInstance(particleEffectArchetypes[i].GetType());

                    if (obj is dmEmitter)
                    {
                        newEffect = (dmEmitter)obj;
                        break;
                    }
                }
            }

            if (newEffect == null)
            {
                return newEffect;
            }

            newEffect.ArchetypeName = _archetype;
            // The break happens only after the type check, so i still points at the archetype
            // whose type produced newEffect.
            newEffect.InitFromArchetype(particleEffectArchetypes[i]);

            if (!bDuringUpdate)
            {
                allActors.Add(newEffect);
                allUpdateActors.Add(newEffect);
                allObjects.Add(newEffect);
            }
            else
            {
                actorsToAddAfterUpdate.Add(newEffect);
                objectsToAddAfterUpdate.Add(newEffect);
            }

            //handle battle effects that suspend the game
            if (newEffect.bSuspendGameWhileExists)
            {
                bDelayingUpdate = true;
            }

            return newEffect;
        }

        /// <summary>
        /// Matching uses exact runtime type equality, so subclasses of _thisType are not revealed.
        /// Each match lights and explores a 3x3 block centred on it: an actor at (5,7) covers x
        /// 4..6 and y 6..8. Tiles for which GetTile returns null, such as those off the map, are
        /// skipped.
        /// </summary>
        public void RevealAll(Type _thisType)
        {
           foreach (dmActor actor in allActors)
            {
                if (actor.GetType() == _thisType)
                {
                    LocValue theLoc = actor.Location;

                    for (int i=theLoc.X-1;i<=theLoc.X+1;++i)
                    {
                        for (int j=theLoc.Y-1;j<=theLoc.Y+1;++j)
                        {
                            WorldTile thisTile = theCurrentLevel.GetTile(i, j);

                            if (thisTile != null)
                            {
                                thisTile.bIsLit = true;
                                theCurrentLevel.OnTileExplored(thisTile);
                            }
                        }
                    }

                    // Besides lighting tiles, teleportals are made visible and secret doors are
                    // flagged revealed.
                    if (actor is dmTeleportal)
                    {
                        dmTeleportal tele = (dmTeleportal)actor;
                        tele.bHiddenUntilUsed = false;
                        tele.bDontDrawMe = false;
                    }

                    if (actor is dmSecretDoor)
                    {
                        dmSecretDoor doorDoor = (dmSecretDoor)actor;
                        doorDoor.bRevealed = true;
                    }
                }
            }
        }

        //1.0.0 - not sure overworlds should be regenerating when loading, deleting overworld saves and overworlds
        public void CreateNewOverworldButKeepAcademy()
        {
            // Order matters here. Every actor gets OnMapUnload while the old level is still
            // current, and only then are the lists cleared. Of all objects, only dmItem instances
            // survive into the new allObjects; everything else is dropped.
            bDuringUpdate = false;
            gamePhase = GameTurnPhase.WaitForHeroAction;

            foreach (dmActor act in allActors)
            {
                act.OnMapUnload(theCurrentLevel);
            }
            allActors.Clear();

            List<dmObject> itemsToRetain = new List<dmObject>();
            foreach (dmObject obj in allObjects)
            {
                if (obj is dmItem)
                {
                    itemsToRetain.Add(obj);
                }
            }
            allObjects.Clear();

            dmUtilities.AddAllItemsFrom<dmObject>(allObjects, itemsToRetain);

            allUpdateActors.Clear();

            bBuildingNewOverworldInGame = true;
            bGameNotLoadedYet = true;

            dmGazetteer.TransferGazetteerToNewOverworldButKeepAcademy();
            iThreadCompleteNumber = 0;
            iOldThreadCompleteNumber = 0;

            theWorld = new dmVoronoiOverworld();
            theWorld.InitializeWorld(80, 80, "Overworld", strActiveWorldName, this);
            iLastOverworldRandSeed = dmUtilities.RandomInt();
            // Map saves are deleted under the current hero's name, so dungeonMans must be set. The
            // new seed is stored before it is handed to the worker thread.
            DeleteAllMapsInSaveFolder(dungeonMans.Name);
            theWorld.PrepareForThread(iLastOverworldRandSeed, this, strActiveWorldName, 0, "base_overworld", null);
            // Generation runs on its own thread and this method returns at once; bGameNotLoadedYet
            // stays true until setup finishes elsewhere.
            WorldGenThread = new Thread(theWorld.GenerateWorldViaThread);
            WorldGenThread.Start();
        }

        /// <summary>
        /// Builds nothing now. It starts a three-second fade, pauses turns, and records
        /// create_new_overworld as the event to handle when the fade ends.
        /// </summary>
        public void StartCreateNewOverworldInGame()
        {
            StartFadeToBlack(3.0f);
            gamePhase = GameTurnPhase.PauseGamePhase;
            eventOnFade = FadeEvents.create_new_overworld;
        }

        public void TickCoroutines()
        {
            // Every active coroutine is updated once per tick. Finished ones are removed only
            // after the loop, because changing a List while a foreach runs over it throws.
            foreach (Coroutine coroutine in activeCoroutines)
            {
                coroutine.Update();
            }

            activeCoroutines.RemoveAll(c => c.State == ECoroutineState.finished);

            // While any remaining coroutine delays gameplay, queued movement input is thrown away
            // every tick.
            if (activeCoroutines.Any(c => c.bDelayGameplayUntilFinished))
            {
                theInput.ClearQueuedMovement();
            }
        }

        /// <summary>
        /// True only when no delayed game event is queued and no active coroutine has the delay
        /// flag set.
        /// </summary>
        public bool NoDelayingEventsOrCoroutines()
        {
            if (delayedGameEvents.Count > 0)
                return false;

            if (activeCoroutines.Any(c => c.bDelayGameplayUntilFinished))
                return false;

            return true;
        }

    }
}
