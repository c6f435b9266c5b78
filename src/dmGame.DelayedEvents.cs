/*
 * Queues timed game events and fires them as they come due, and also holds two small UI helpers
 * for the combat log and the hotbar. Each Prepare method fills a DelayedGameEvent with a countdown
 * and one kind of payload, then appends it to the shared delayedGameEvents list. Some of these
 * methods return the event, so the caller can set more fields on it before it fires.
 * TickDelayedGameEvents counts every pending event down by the frame delta, runs the handlers of
 * those at or below zero, and drops them from the list. It returns the number of events still
 * pending, and while that number is above zero it clears the player's queued movement on each
 * tick.
 */
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace DungeonMans
{
    public partial class dmGame : Game 
    {
        /// <summary>
        /// The rest of the game UI is hidden exactly while the full log is shown, and the log's
        /// starting message index goes back to 0 on both opening and closing.
        /// </summary>
        private void ToggleDrawFullCombatLog()
        {
            bDrawFullCombatLog = !bDrawFullCombatLog;
            bHideGameUI = bDrawFullCombatLog;
            combatLogStartingMessage = 0;
            dmAudio.PlayUIFX("open_dialog");
        }

        /// <summary>
        /// Returns true when the activation was handled here, refusals included. It returns false
        /// only for a non-null object that is not a dmItem, which leaves that object to the caller.
        /// </summary>
        bool DetermineResultFromHotbarAction(IHotbarable activatedObject)
        {
            // An empty hotbar slot counts as handled, so the caller tries nothing else.
            if (activatedObject == null)
            {
                return true;
            }

            dmItem theItem = activatedObject as dmItem;
            if (theItem != null)
            {
                // Items cannot be used while targeting or while picking an inventory item for an
                // effect. The failure sound plays and the activation is still reported as handled.
                if (bTargetingMode || bSelectInventoryItemForEffectMode)
                {
                    dmAudio.PlayUIFX("ui_failure");
                    return true;
                }

                // Quantity is looked up by archetype name rather than by this instance, so a
                // hotbar entry works as long as any matching item is held.
                if (dungeonMans.GetItemQuantity(theItem.ArchetypeName) > 0)
                {
                    dmConsumable theConsumable = theItem as dmConsumable;
                    if (theConsumable != null)
                    {
                        dungeonMans.UseConsumable(theConsumable, this, false);
                    }
                    else if (theItem is dmEquippable)
                    {
                        // Equip takes an item by ref, and the value it leaves there is never read
                        // here, so a throwaway local is passed.
                        dmItem dummyItem = null;
                        dungeonMans.Equip((dmEquippable)theItem, false, ref dummyItem);
                    }
                    // An item that is neither consumable nor equippable does nothing here but is
                    // still reported as handled.
                    return true;
                }

                // Reached when the held quantity is 0 or less.
                dmAudio.PlayUIFX("ui_failure");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the status effect to the victim when the delay runs out. The victim must be
        /// non-null whenever an effect is given, because the tick handler calls it without a check.
        /// </summary>
        public DelayedGameEvent PrepareDelayedStatusEffect(dmCreature victim, dmCreature inflictor, dmStatusEffect effect, float delayInSeconds)
        {
            DelayedGameEvent theEvent = new DelayedGameEvent()
            {
                fRemainingTime = delayInSeconds,
                delayedStatusEffect_Effect = effect,
                delayedStatusEffect_Inflictor = inflictor,
                delayedStatusEffect_Victim = victim
            };
            // Returned so the caller can adjust the event before it fires.
            delayedGameEvents.Add(theEvent);
            return theEvent;
        }

        /// <summary>
        /// Runs the callback when due. A delay of 0 or less fires on the next call to
        /// TickDelayedGameEvents, because the check comes after the frame delta is subtracted.
        /// </summary>
        public void PrepareDelayedScriptAction(Action scriptAction, float fDelayInSeconds)
        {
            DelayedGameEvent theEvent = new DelayedGameEvent()
            {
                fRemainingTime = fDelayInSeconds,
                actionScriptToRun = scriptAction
            };
            delayedGameEvents.Add(theEvent);
        }

        /// <summary>
        /// Launches the power from startLoc to endLoc for the caster when due. After launching, the
        /// tick handler resets the power's launch-effect flag so that the same power object can be
        /// queued again.
        /// </summary>
        public void PrepareDelayedSpecialPower(dmSpecialPower castPower, dmCreature caster, LocValue startLoc, LocValue endLoc, float fDelayInSeconds)
        {
            DelayedGameEvent theEvent = new DelayedGameEvent()
            {
                caster = caster,
                startLoc = startLoc,
                endLoc = endLoc,
                fRemainingTime = fDelayInSeconds,
                power = castPower
            };

            delayedGameEvents.Add(theEvent);
        }

        /// <summary>
        /// The default SongAndDanceType value is read as none, so queuing the default does nothing
        /// when the event fires.
        /// </summary>
        public DelayedGameEvent PrepareDelayedSongAndDance(SongAndDanceType sadTimes, float delay)
        {
            DelayedGameEvent dsadEvent = new DelayedGameEvent()
            {
                delayedSAD = sadTimes,
                fRemainingTime = delay
            };
            delayedGameEvents.Add(dsadEvent);
            return dsadEvent;
        }

        /// <summary>
        /// Plays the sound when due. The tile-change event fills the same field for its optional
        /// sound.
        /// </summary>
        public DelayedGameEvent PrepareDelayedSFX(string sfx, float fDelay)
        {
            DelayedGameEvent sfxEvent = new DelayedGameEvent()
            {
                strSFX = sfx,
                fRemainingTime = fDelay
            };
            delayedGameEvents.Add(sfxEvent);
            return sfxEvent;
        }

        /// <summary>
        /// Removes the actor when due and first places the optional emitter at the actor's
        /// location. The emitter field is shared with spawn and attack events.
        /// </summary>
        public DelayedGameEvent PrepareDelayedRemoveActorEvent(dmActor removeMe, float fDelayInSeconds, string optionalEmitter = null)
        {
            DelayedGameEvent removalEvent = new DelayedGameEvent()
            {
                actorToRemoveFromGame = removeMe,
                delayedAttack_strEmitterToAddToDefender = optionalEmitter,
                fRemainingTime = fDelayInSeconds
            };
            delayedGameEvents.Add(removalEvent);
            return removalEvent;
        }

        /// <summary>
        /// Spawns an actor of the archetype on the tile at location when due. A chained event has
        /// its caster set to the new actor when the spawn fires, or to null if the new actor is not
        /// a creature.
        /// </summary>
        public DelayedGameEvent PrepareDelayedSpawnActorEvent(string strActorArchetype, LocValue location, float fDelayInSeconds, string optionalEmitter = null, DelayedGameEvent chainEvent = null)
        {
            DelayedGameEvent spawnEvent = new DelayedGameEvent()
            {
                strActorToSpawn = strActorArchetype,
                delayedAttack_strEmitterToAddToDefender = optionalEmitter,
                startLoc = location,
                fRemainingTime = fDelayInSeconds
            };

            // Linking must happen before this spawn fires. A chained event that comes due
            // afterwards then runs with the spawned creature as its caster.
            if (chainEvent != null)
            {
                spawnEvent.ChainCreatureSpawnedToEvent(chainEvent);
            }
            delayedGameEvents.Add(spawnEvent);

            return spawnEvent;
        }

        /// <summary>
        /// Overload with no juggle: it forwards an impetus of 0, which the tick handler treats as
        /// no juggle. The default delay of 0 fires on the next tick.
        /// </summary>
        public DelayedGameEvent PrepareDelayedAttack(dmCreature attacker, dmCreature defender, bool bIsMelee, bool bIsRanged, dmAttackRecord optionalPayload = null, string optionalStrEmitter = null, dmStatusEffect optionalStatusEffect = null, float fDelayInSeconds = 0f)
        {
            return PrepareDelayedAttack(attacker, defender, bIsMelee, bIsRanged, optionalPayload, optionalStrEmitter, optionalStatusEffect, 0.0f, fDelayInSeconds);
        }

        /// <summary>
        /// When due, the attack fizzles if either side is null, dead or flagged for removal.
        /// Otherwise a payload takes precedence over melee, and melee over ranged. The status
        /// effect, the defender emitter and the juggle follow the attack.
        /// </summary>
        public DelayedGameEvent PrepareDelayedAttack(dmCreature attacker, dmCreature defender, bool bIsMelee, bool bIsRanged, dmAttackRecord optionalPayload, string optionalStrEmitter, dmStatusEffect optionalStatusEffect, float fJuggleImpetus, float fDelayInSeconds)
        {
            DelayedGameEvent attackEvent = new DelayedGameEvent()
            {
                bIsDelayedAttack = true,
                delayedAttack_attacker = attacker,
                delayedAttack_defender = defender,
                delayedAttack_payload = optionalPayload,
                fRemainingTime = fDelayInSeconds,
                delayedAttack_isMelee = bIsMelee,
                delayedAttack_isRanged = bIsRanged,
                delayedAttack_statusToAddToDefender = optionalStatusEffect,
                delayedAttack_strEmitterToAddToDefender = optionalStrEmitter,
                juggleImpetus = fJuggleImpetus
            };
            delayedGameEvents.Add(attackEvent);

            return attackEvent;
        }

        /// <summary>
        /// Tosses the item from spawnLoc toward endLoc when due.
        /// </summary>
        public void PrepareDelayedTreasureEvent(dmItem treasureToToss, LocValue spawnLoc, LocValue endLoc, float fDelayInSeconds)
        {
            DelayedGameEvent treasureEvent = new DelayedGameEvent()
            {
                startLoc = spawnLoc,
                endLoc = endLoc,
                treasureToDrop = treasureToToss,
                fRemainingTime = fDelayInSeconds
            };
            delayedGameEvents.Add(treasureEvent);
        }

        /// <summary>
        /// Shows the dialog box when due. An event that has a dialog box skips the attack and power
        /// handlers, which sit in the same else-if chain.
        /// </summary>
        public void PrepareDelayedDialogBox(dmDialogBox dbox, float fDelayInSeconds)
        {
            DelayedGameEvent dboxEvent = new DelayedGameEvent()
            {
                dbox = dbox,
                fRemainingTime = fDelayInSeconds
            };
            delayedGameEvents.Add(dboxEvent);
        }

        /// <summary>
        /// MAX_TRACKS is the value the tick handler reads as no track, so it can never be started
        /// through this path.
        /// </summary>
        public void PrepareDelayedAudioTrack(TrackListing trackToPlay, float fDelayInSeconds)
        {
            DelayedGameEvent trackEvent = new DelayedGameEvent()
            {
                trackToStart = trackToPlay,
                fRemainingTime = fDelayInSeconds
            };
            delayedGameEvents.Add(trackEvent);
        }

        /// <summary>
        /// Reuses the first pending death-flag event if there is one. Its countdown is replaced,
        /// not extended: with 1.2 seconds left, a call with 3.0 gives 3.0 rather than 4.2, and a
        /// call with 0.5 brings it forward to 0.5.
        /// </summary>
        public void PrepareDelayedDeathEventFlag(float fDelayInSeconds)
        {
            foreach (DelayedGameEvent theEvent in delayedGameEvents)
            {
                if (theEvent.bSendDeathFlagToActors)
                {
                    theEvent.fRemainingTime = fDelayInSeconds;
                    return;        //return if we find a death flag that was already there, push the event by the new time passed
                }
            }

            // Only reached when no pending event carries the death flag.
            DelayedGameEvent dboxEvent = new DelayedGameEvent()
            {
                fRemainingTime = fDelayInSeconds,
                bSendDeathFlagToActors = true               //No actor death animation should occur until this flag is set.
            };
            delayedGameEvents.Add(dboxEvent);
        }
        
        /// <summary>
        /// Overload with no script to run when the move ends.
        /// </summary>
        public DelayedGameEvent PrepareDelayedMoveActorEvent(float fDelayInSeconds, dmActor actorToMove, SpecialMovementType moveType, float fSpeed, LocValue destLoc)
        {
            return PrepareDelayedMoveActorEvent(fDelayInSeconds, actorToMove, moveType, fSpeed, destLoc, null);
        }

        /// <summary>
        /// Moves the actor to destLoc with the given movement type and speed when due. Only
        /// creatures can move this way: the actor is cast to dmCreature, and a non-creature leaves
        /// the caster null, so the move handler skips it.
        /// </summary>
        public DelayedGameEvent PrepareDelayedMoveActorEvent(float fDelayInSeconds, dmActor actorToMove, SpecialMovementType moveType, float fSpeed, LocValue destLoc, string scriptOnEnd)
        {
            DelayedGameEvent dboxEvent = new DelayedGameEvent()
            {
                fRemainingTime = fDelayInSeconds,
                caster = actorToMove as dmCreature,
                movementType = moveType,
                endLoc = destLoc,
                fMoveSpeed = fSpeed,
                bShouldMoveActor = true,
                script_runOnMovementEnd = scriptOnEnd
            };
            delayedGameEvents.Add(dboxEvent);

            return dboxEvent;
        }
        
        /// <summary>
        /// Queues an event with no payload. It does nothing when due, but until its time runs out
        /// it keeps the pending count above zero and keeps queued movement cleared.
        /// </summary>
        public void DelayNextPhaseForSeconds(float fSeconds)
        {
            DelayedGameEvent blankEvent = new DelayedGameEvent()
            {
                fRemainingTime = fSeconds,
            };
            delayedGameEvents.Add(blankEvent);
        }

        /// <summary>
        /// When due, applies the impetus to the actor and anchors the optional emitter to it. An
        /// impetus of 0 applies no juggle but still spawns the emitter.
        /// </summary>
        public void PrepareDelayedJuggle(dmActor juggleActor, float fImpetus, string strEmitter, float fDelayInSeconds)
        {
            DelayedGameEvent juggleEvent = new DelayedGameEvent()
            {
                fRemainingTime = fDelayInSeconds,
                juggleImpetus = fImpetus,
                juggleActor = juggleActor,
                juggleEmitter = strEmitter
            };
            delayedGameEvents.Add(juggleEvent);
        }

        /// <summary>
        /// Changes the tile at tileLoc to the new terrain when due, with an optional emitter on the
        /// tile and an optional sound. The emitter goes in the juggle emitter field, which the
        /// juggle handler reads only when a juggle actor is set.
        /// </summary>
        public void PrepareDelayedTileChangeEvent(LocValue tileLoc, TerrainType newTerrain, float fDelayInSeconds, string optionalEmitter, string strOptionalSFX)
        {
            DelayedGameEvent reactionEvent = new DelayedGameEvent()
            {
                fRemainingTime = fDelayInSeconds,
                iChangeToThisTerrain = (int)newTerrain,
                startLoc = tileLoc,
                juggleEmitter = optionalEmitter,
                strSFX = strOptionalSFX
            };
            delayedGameEvents.Add(reactionEvent);
        }

        /// <summary>
        /// Meant to be called once per game update. Returns how many events remain queued after
        /// this tick's due events have been handled.
        /// </summary>
        int TickDelayedGameEvents()
        {
            // Due events are gathered first and handled from this separate list. Handlers can
            // therefore queue new events into delayedGameEvents without breaking the enumeration.
            // Events queued during handling are not in this list and wait for a later tick.
            List<DelayedGameEvent> eventsDue = new List<DelayedGameEvent>();
            foreach (DelayedGameEvent devent in delayedGameEvents)
            {
                // Every pending event counts down by the same frame delta. With a delta of 1/60, a
                // 0.5 second delay comes due after about 30 ticks.
                devent.fRemainingTime -= (float)GameUpdateFrameDeltaTime;
                if (devent.fRemainingTime <= 0.0f)
                {
                    eventsDue.Add(devent);
                }
            }

            // One event can carry several payloads. Each handler below checks only its own field,
            // so every payload that is set runs, in this order.
            foreach (DelayedGameEvent devent in eventsDue)
            {
                ////////////transitional assets
                if (devent.delayedSAD != default(SongAndDanceType))
                {
                    // The default type means no song and dance was queued.
                    StartSongAndDance(devent.delayedSAD);
                }

                if (!String.IsNullOrEmpty(devent.strSFX))
                {
                    dmAudio.PlayFX(devent.strSFX, 0.0f);
                }

                if (devent.trackToStart != TrackListing.MAX_TRACKS)
                {
                    dmAudio.PlayTrack(devent.trackToStart);
                }

                if (devent.actorToRemoveFromGame != null)
                {
                    // The emitter is placed from the actor's location before the actor is removed
                    // from the game.
                    if (devent.delayedAttack_strEmitterToAddToDefender != null)
                    {
                        dmEmitter pop = SpawnEmitterFromArchetype(devent.delayedAttack_strEmitterToAddToDefender);
                        pop.Location = devent.actorToRemoveFromGame.Location;
                    }
                    devent.actorToRemoveFromGame.RemoveMeFromGame(this);
                }
                
                if (!String.IsNullOrEmpty(devent.strActorToSpawn))              //not always "delayedattacks"
                {
                    // The new actor goes on the tile at startLoc. Its emitter and spawn callback
                    // are handled only after the actor has been added to the tile.
                    dmActor newActor = SpawnActorFromArchetype(devent.strActorToSpawn);
                    theCurrentLevel.AddObjectToTile(newActor, devent.startLoc.X, devent.startLoc.Y);
                    
                    if (devent.delayedAttack_strEmitterToAddToDefender != null)
                    {
                        dmEmitter pop = SpawnEmitterFromArchetype(devent.delayedAttack_strEmitterToAddToDefender);
                        pop.Location = newActor.Location;
                    }

                    if (devent.actionOnSpawnActor != null)
                    {
                        devent.actionOnSpawnActor(newActor);
                    }

                    // Chained events get the spawned actor as caster, or null if it is not a
                    // creature.
                    if (devent.chainEvents != null)
                    {
                        foreach (DelayedGameEvent childEvent in devent.chainEvents)
                        {
                            childEvent.caster = newActor as dmCreature;
                        }
                    }
                }
               
                // The script runs before the dialog, attack and power handlers of the same event.
                if (devent.actionScriptToRun != null)
                {
                    devent.actionScriptToRun();
                }

                // A dialog box, an attack and a power exclude one another on a single event: only
                // the first of these three that is set gets handled.
                if (devent.dbox != null)
                {
                    SpawnDialog(devent.dbox, 0f);
                }
                else if (devent.bIsDelayedAttack)
                {
                    // This continue, and the one below, also skips every later handler of this
                    // event. A fizzled attack therefore runs none of its movement, treasure,
                    // juggle, death flag, terrain or status payloads, yet the event is still
                    // removed.
                    if (devent.delayedAttack_defender == null || devent.delayedAttack_defender.bDead || devent.delayedAttack_defender.bRemove)
                    {
                        continue;                                                       //this means defender is dead or removed, the delayed attack fizzles out
                    }

                    if (devent.delayedAttack_attacker == null || devent.delayedAttack_attacker.bDead || devent.delayedAttack_attacker.bRemove)
                    {
                        continue;                                                       //this means attacker is incapacitated, dead, or out of range, the delayed attack fizzles out
                    }

                    // A payload replaces the weapon swings, but the facing, status, emitter and
                    // juggle steps below still run.
                    if (devent.delayedAttack_payload != null)
                    {
                        devent.delayedAttack_payload.DeliverPayload(this);
                    }
                    else if (devent.delayedAttack_isMelee)
                    {
                        // A hand slot that holds something other than a weapon yields null through
                        // these as casts.
                        dmWeapon primaryWeapon = devent.delayedAttack_attacker.equippedItems[(int)ESlot.ES_RightHand] as dmWeapon;
                        dmWeapon secondaryWeapon = devent.delayedAttack_attacker.equippedItems[(int)ESlot.ES_LeftHand] as dmWeapon;

                        // The off-hand swing is dropped when both hands hold the same item, which
                        // includes both being null. It is also dropped when the off-hand weapon is
                        // a fist and the attacker lacks the flag this mask tests in
                        // proficientEquippableTypes.
                        if (secondaryWeapon == primaryWeapon || (secondaryWeapon is dmFist && (devent.delayedAttack_attacker.proficientEquippableTypes & 1048576ul) == (ulong)0))
                        {
                            secondaryWeapon = null;
                        }

                        if (!String.IsNullOrEmpty(devent.delayedAttack_strEmitterToAddToDefender))
                        {
                            //dodgy: temporarily storing the base particle for this creature so as not to have multiple fx playing with duplication
                            string temporaryString = devent.delayedAttack_attacker.strBasicAttackParticle;
                            // Both swings happen while the particle is blank. The emitter that
                            // stands in for it is spawned after the attack, at the defender.
                            devent.delayedAttack_attacker.strBasicAttackParticle = "";
                            dmUtilities.MeleeAttack(devent.delayedAttack_attacker, devent.delayedAttack_defender, this, devent.power, primaryWeapon);
                            if (secondaryWeapon != null)
                            {
                                dmUtilities.MeleeAttack(devent.delayedAttack_attacker, devent.delayedAttack_defender, this, devent.power, secondaryWeapon);
                            }
                            devent.delayedAttack_attacker.strBasicAttackParticle = temporaryString;
                        }
                        else
                        {
                            dmUtilities.MeleeAttack(devent.delayedAttack_attacker, devent.delayedAttack_defender, this, devent.power, primaryWeapon);
                            if (secondaryWeapon != null)
                            {
                                dmUtilities.MeleeAttack(devent.delayedAttack_attacker, devent.delayedAttack_defender, this, devent.power, secondaryWeapon);
                            }
                        }
                    }
                    else if (devent.delayedAttack_isRanged)
                    {
                        // numAttacks comes from the attacker and is passed by ref, so RangedAttack
                        // can change it.
                        dmWeapon rangedWeapon = (dmWeapon)devent.delayedAttack_attacker.equippedItems[(int)ESlot.ES_Ranged];
                        int numAttacks = devent.delayedAttack_attacker.GetNumRangedAttacks();
                        dmUtilities.RangedAttack(devent.delayedAttack_attacker, devent.delayedAttack_defender, this, devent.power, rangedWeapon, ref numAttacks);
                    }

                    //turn the attacker to face the victim at this phase of the battle
                    if (devent.delayedAttack_attacker.Location.X < devent.delayedAttack_defender.Location.X)
                    {
                        devent.delayedAttack_attacker.bFacingRight = true;
                    }
                    else if (devent.delayedAttack_attacker.Location.X > devent.delayedAttack_defender.Location.X)
                    {
                        // When both X values are equal, the current facing is left unchanged.
                        devent.delayedAttack_attacker.bFacingRight = false;
                    }

                    if (devent.delayedAttack_statusToAddToDefender != null)
                    {
                        devent.delayedAttack_defender.AddNewStatusEffect(devent.delayedAttack_statusToAddToDefender, devent.delayedAttack_attacker);
                    }

                    if (!String.IsNullOrEmpty(devent.delayedAttack_strEmitterToAddToDefender))      //this is how we delay attack fx, with destination archetype emitters.
                    {
                        dmEmitter newEmitter = SpawnEmitterFromArchetype(devent.delayedAttack_strEmitterToAddToDefender);
                        // The emitter is placed at the defender's world position, shifted by minus
                        // its juggle height on Y, so it follows a defender that has been lifted.
                        newEmitter.SetExactLocation(devent.delayedAttack_defender.GetWorldPosition() + (new Vector2(0.0f, -1.0f * devent.delayedAttack_defender.juggle_fHeight)));
                    }

                    // An impetus of 0 means no juggle. Only the nine-argument PrepareDelayedAttack
                    // overload can set a nonzero value.
                    if (devent.juggleImpetus != 0f)
                    {
                        devent.delayedAttack_defender.JuggleMe(devent.juggleImpetus);
                    }
                }
                else if (devent.power != null)
                {
                    // The power launches with whatever caster the event holds, which a spawn event
                    // may have set through chaining.
                    devent.power.LaunchSpecialPower(devent.caster, devent.startLoc, devent.endLoc, this);
                    // Reset so the launch effect plays again the next time this power object is
                    // launched.
                    devent.power.bLaunchEffectHasBeenPlayed = false;
                }

                //Bring up special movement for actors, can be a particle effect on the cast power.
                if (devent.bShouldMoveActor && devent.caster != null)
                {
                    // This runs after the else-if chain above, so an event that carries both a
                    // power and a move does both. Any due event with the move flag and a non-null
                    // caster goes through it.
                    dmParticleEffect movementEffect = dmUtilities.CreatureSpecialMovement(devent.caster, theCurrentLevel.GetTile(devent.endLoc),
                        devent.fMoveSpeed, this, devent.movementType, true, false, devent.caster, false);
                    if (movementEffect != null)
                    {
                        // The end facing and the end script are handed to the movement effect.
                        // When CreatureSpecialMovement returns null, both are dropped.
                        movementEffect.facingOnEnd = devent.facingOnEnd;
                        if (!String.IsNullOrEmpty(devent.script_runOnMovementEnd))
                        {
                            movementEffect.script_runOnEnd = devent.script_runOnMovementEnd;
                            movementEffect.script_actorInvoker = devent.caster;
                        }
                    }
                }

                //Common enough event to warrant a generic treasure toss into a delayed game event
                if (devent.treasureToDrop != null)
                {
                    dmUtilities.TossLoot(devent.startLoc, devent.endLoc, devent.treasureToDrop, false);
                }

                //Common enough event to warrant a generic juggle
                if (devent.juggleActor != null)
                {
                    // An impetus of 0 skips the juggle, but the emitter below still spawns.
                    if (devent.juggleImpetus != 0f)
                    {
                        devent.juggleActor.JuggleMe(devent.juggleImpetus);
                    }

                    if (!String.IsNullOrEmpty(devent.juggleEmitter))
                    {
                        dmEmitter newEmitter = SpawnEmitterFromArchetype(devent.juggleEmitter);
                        newEmitter.SetAnchorActor(devent.juggleActor);
                        newEmitter.Location = devent.juggleActor.Location;
                    }
                }

                //Certain animations must be clipped off during delayed death animations, those animations will be checked when damn was 0 or less, and not allowed to fire this off until
                //this flag is sent down.
                if (devent.bSendDeathFlagToActors)
                {
                    // Releasing the flag affects every creature in the suspended death state, not
                    // only those tied to the event that set it.
                    foreach (dmActor deadActor in allUpdateActors)
                    {
                        if (deadActor is dmCreature)
                        {
                            dmCreature dCreature = deadActor as dmCreature;
                            if (dCreature.bInSuspendedDeathCinemaState)
                            {
                                dCreature.bInSuspendedDeathCinemaState = false;
                                foreach (dmStatusEffect deathEffect in dCreature.statusEffects)
                                {
                                    // Every status effect on the creature has its death prevention
                                    // cleared.
                                    deathEffect.bPreventDeath = false;
                                }
                            }
                        }
                    }
                }

                //Common enough event to warrant a generic terrain reaction
                if (devent.iChangeToThisTerrain > -1)
                {
                    // Any negative value means no terrain change. A missing or clipped tile is
                    // skipped together with its emitter, while the event's sound has already
                    // played in the earlier handler.
                    WorldTile changeTile = theCurrentLevel.GetTile(devent.startLoc);
                    if (changeTile != null && !changeTile.bClipped)
                    {
                       dmUtilities.ChangeTileDuringGameplay(changeTile.Location, (TerrainType)devent.iChangeToThisTerrain);

                        if (!String.IsNullOrEmpty(devent.juggleEmitter))
                        {
                            dmEmitter newEmitter = SpawnEmitterFromArchetype(devent.juggleEmitter);
                            newEmitter.Location = changeTile.Location;
                        }
                    }
                }
                
                // This runs last, so the status effect is added after every other payload on the
                // same event.
                if (devent.delayedStatusEffect_Effect != null)
                {
                    devent.delayedStatusEffect_Victim.AddNewStatusEffect(devent.delayedStatusEffect_Effect, devent.delayedStatusEffect_Inflictor);
                }
            }
            // Every event that came due this tick is removed here, including attacks that fizzled out
            // through continue, unless a handler gave it a new delay.
            delayedGameEvents.RemoveAll(d => eventsDue.Contains(d) && d.fRemainingTime <= 0.0f);

            // While any event is pending, queued player movement is discarded on every tick, so
            // input cannot pile up during a delayed sequence.
            if (delayedGameEvents.Count > 0)
            {
                theInput.ClearQueuedMovement();
            }

            return delayedGameEvents.Count;
        }
    }
}
