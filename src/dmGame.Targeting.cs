using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public partial class dmGame : Game
    {
        #region Memember Functions

        //--------------------------------------------------------
        // Description: Checks to see if we're selecting a valid tile for the selection we have made
        // if not, the targetingIcon location is reset to Dungeonman's location
        // 
        // Parameters:
        // 
        // Returns: True if the tile selection we made is valid
        //--------------------------------------------------------
        public bool CheckTargetingTileValidty()
        {
            // This is a good time to run this
            DungeonmansIsStuckCheck();

            // if we don't have a targeting icon then we can't select anything
            if (targetingIcon == null)
            {
                // arbitrarily return false
                return false;
            }

            // find the tile
            WorldTile theTargetedTile = theCurrentLevel.GetTile(targetingIcon.Location);

            // if the tile didn't exist then we've seriously done something wrong
            if (theTargetedTile == null)
            {
                // If the icon sits on a tile that does not exist, snap it back onto the hero and
                // try once more before giving up.
                targetingIcon.Location = dungeonMans.Location;
                theTargetedTile = theCurrentLevel.GetTile(targetingIcon.Location);
                if (theTargetedTile == null)
                {
                    // If even the hero's own tile does not exist, hand off to the console stuck
                    // handler. The location is set again afterwards because that handler may have
                    // moved the hero.
                    ParseConsoleCommand("helpstuck");
                    targetingIcon.Location = dungeonMans.Location;
                    return false;
                }
            }

            // where we are relative to dungeonmans - note, this defines our selection range
            int iFlatDistance = targetingIcon.Location.FlatTileDistanceFrom(dungeonMans.Location);

            // reset the validity of the tile
            targetingIcon.SetTileValidity(true);

            // targeting an enemy
            if (dungeonMans.targetReason == TargetingReason.TR_Straight)
            {
                // can the player see the tile they are selecting?
                if (theTargetedTile.bHasHeroLOS)
                {
                    // Tiles in view are accepted at once. The checks for a chambered power further
                    // down can still reject them.
                    targetingIcon.SetTileValidity(true);
                }
                else
                {
                    // check to see if there's a revealed enemy in that tile
                    targetingIcon.SetTileValidity(false);
                    // Every contained object is cast to dmActor, so a tile holding any other kind
                    // of object throws here.
                    foreach (dmActor checkActor in theTargetedTile.ContainedObjects())
                    {
                        // if there's a revealed creature in the tile then we allow selecting it even though
                        // you can't see it
                        if (checkActor.iRevealedDespiteLOSRounds > 0 && checkActor is dmCreature)
                        {
                            // One revealed creature is enough. Later objects can only set validity
                            // to true again, never clear it.
                            targetingIcon.SetTileValidity(true);
                        }
                    }
                }
            }

            // see if the special power has any other requirements
            dmSpecialPower theChamberedPower = dungeonMans.chamberedSpecialPower;
            // All power checks below only ever clear validity, so their order does not change the
            // result.
            if (theChamberedPower != null)
            {
                // sky tiles can't be targeted by powers
                if (theTargetedTile.IsSky())
                {
                    targetingIcon.SetTileValidity(false);
                }

                // if the tile needs to have been explored by the player
                if ((theChamberedPower.tileTargetFlags & 2) != 0)
                {
                    // straight dungeon - explored is insufficient, must be in LOS
                    if (theCurrentLevel is dmDungeonLevel && !theTargetedTile.bHasHeroLOS)
                    {
                        // Bit 2 means the tile must be known to the hero. On dungeon levels it
                        // must be in view right now. On other levels, having explored it is
                        // enough.
                        targetingIcon.SetTileValidity(false);
                    }
                    else if (!theTargetedTile.bExplored) // all others just need to be listed as district explored
                    {
                        targetingIcon.SetTileValidity(false);
                    }
                }

                // make sure the tile is empty
                if ((theChamberedPower.tileTargetFlags & 1) != 0)
                {
                    // Bit 1 means the tile must be free. A wall always fails. Otherwise it fails
                    // only if some contained actor blocks tile entry, so objects that do not block
                    // leave it valid.
                    if (theTargetedTile.IsWall())
                    {
                        targetingIcon.SetTileValidity(false);
                    }
                    else if (!theTargetedTile.IsEmpty())
                    {
                        foreach (dmObject observer in theTargetedTile.ContainedObjects())
                        {
                            // This cast throws if a tile holds something that is not a dmActor.
                            dmActor checker = (dmActor)observer;
                            if (checker.bBlockTileEntry == true)
                            {
                                targetingIcon.SetTileValidity(false);
                                break;
                            }
                        }
                    }
                }

                // if we are targeting further away than this power allows us to, then declare the tile invalid
                if (theChamberedPower.GetSelectRange(dungeonMans) < iFlatDistance)
                {
                    // The distance is the flat tile distance, so the range check ignores the shape
                    // of the path.
                    targetingIcon.SetTileValidity(false);
                }

                // if the power moves us (but not by teleport), make sure we can path there
                if (theChamberedPower.powerMoveType != SpecialMovementType.Default &&
                    theChamberedPower.powerMoveType != SpecialMovementType.Teleport)
                {
                    LocValue blockedTile;
                    // Jumps, and powers that dash through anything, stop at the first thing they
                    // run into along the line.
                    bool bStopOnEnc = theChamberedPower.powerMoveType == SpecialMovementType.Jump || theChamberedPower.bDashThroughAnything;

                    // The move is valid only if the straight-line walk reaches the targeted tile
                    // itself. Any earlier stop means something is blocking the way.
                    if (theCurrentLevel.GetLineMovementBetween(
                          dungeonMans.Location,
                          theTargetedTile.Location,
                          out blockedTile,
                          bStopOnEnc,
                          theChamberedPower.bDashThroughAnything,
                          theChamberedPower.bDashThroughAnything || theChamberedPower.bAllowSpecialMovementThroughCreatures) != theTargetedTile.Location)
                    {
                        targetingIcon.SetTileValidity(false);
                    }
                }
            }

            // return a hard boolean value for whether the tile is valid or not
            return (targetingIcon.GetTileValidity());
        }

        /// <summary>
        /// Only entries exactly equal to "^9[Enter]" are blanked. They stay in place, so the log
        /// keeps its layout.
        /// </summary>
        void ClearEnterMessagesFromLog()
        {
            // if we have logged any tutorial hints - clear them
            for (int iTempMessageIndex = 0; iTempMessageIndex < logMessages.Length; iTempMessageIndex++)
            {
                // get the current log message
                if (logMessages[iTempMessageIndex] == null)
                {
                    // The log is filled from the front, so the first empty slot marks the end of
                    // the used entries.
                    break;
                }

                if (logMessages[iTempMessageIndex].strMessage == "^9[Enter]")
                {
                    logMessages[iTempMessageIndex].strMessage = "";
                }
            }
        }

        public void SortListBoxForMasteries()
        {
            // sort the mastery items by progression
            listBoxList.Sort(dmUtilities.SortMasteriesByProgression);
        }

        /// <summary>
        /// Both actors are taken out of their tiles before either moves. Otherwise each move would
        /// run encroachment and touch checks against the other actor. Return values are ignored, so
        /// if a move is refused that actor stays off the grid.
        /// </summary>
        public void ForceSwapActors(dmActor a1, dmActor a2)
        {
            // store locs
            LocValue oldLoc = a1.Location;
            // Both locations are stored first because the first move changes a2's position before
            // a1 moves.
            LocValue newLoc = a2.Location;

            // rebox actor 1
            theCurrentLevel.GetTile(a1.Location).RemoveObjectFromContainedList(a1);

            // and actor 2
            theCurrentLevel.GetTile(a2.Location).RemoveObjectFromContainedList(a2);

            // The moves still go through every path and encroach check, so a refused move is
            // silently lost here.
            MoveActorToTile(a2, oldLoc.X, oldLoc.Y);
            MoveActorToTile(a1, newLoc.X, newLoc.Y);
        }

        //--------------------------------------------------------
        // Description: Takes the actor, and moves it to the tile (iTileX, iTileY) if it's a valid move
        // 
        // Parameters: 
        //             actor    : u da MAN
        //             iTileX   : Where we're going to move to - X location
        //             iTileY   : Where we're going to move to - Y location
        // 
        // Returns: Whether it was valid to make that actor move to that tile
        //--------------------------------------------------------
        public bool MoveActorToTile(dmActor actor, int iTileX, int iTileY)
        {
            // Smooth movement is the default. Callers that need an instant snap use the overload
            // that takes the flag.
            return MoveActorToTile(actor, iTileX, iTileY, true);
        }

        /// <summary>
        /// Returns false, without changing any state, when the target tile is missing, clipped,
        /// cannot be pathed or refuses entry. Touch and encroach callbacks may already have run
        /// even when entry is refused.
        /// </summary>
        public bool MoveActorToTile(dmActor actor, int iTileX, int iTileY, bool bUseSmoothMove)
        {
            // where the actor is trying to move to
            WorldTile ending = theCurrentLevel.GetTile(iTileX, iTileY);

            // where the actor is if there was no movement AT ALL
            WorldTile starting = theCurrentLevel.GetTile(actor.Location.X, actor.Location.Y);

            // some actors ignore many conditions
            bool bDebugModeOverride = actor.bDebugMode || InEditMode();

            // if you're trying to move to where you already are then we already know this is a success
            if (ending == starting)
                return true;

            // if this is the wrong tile we get a null
            if (ending == null)
                return false;

            // in debug mode, clipping is ignored
            if (!bDebugModeOverride && ending.bClipped)
                return false;

            // see if we can path through this tile at all
            float fTempModifier = 0.0f;
            // The modifier only feeds the path check and is thrown away here.
            if (!bDebugModeOverride && !actor.CanPathThroughTile(ending, ref fTempModifier))
                return false;

            // determine if the module is allowed to move onto that tile
            bool allowEntry = true;

            // see if there's anything about encroachment that would affect this
            List<dmObject> copiedList = ending.CopyContainedObjects();

            // using a copy of the tile's list, we step through to perform the
            // encroachments, which we store if they're successful, and if ANYONE
            // of the things want to return false, just drop allowEntry to false
            if (!ending.IsEmpty())
            {
                // The loop works on a copy because touch and encroach callbacks can add objects to
                // the tile or remove them.
                foreach (dmObject observer in copiedList)
                {
                    // the hero can be stopped by whatever he touches in the tile
                    if (actor.GetType() == typeof(dmHero) == true && !observer.OnTouchHero(ref actor, this))
                    {
                        // A hero that gets stopped by a touch returns at once. Objects later in
                        // the list are not touched or encroached.
                        return false;
                    }

                    // Encroach runs even in debug or edit mode. Only the EncroachedBy veto below
                    // is skipped there.
                    actor.Encroach(observer, this);

                    // run encroachments if we're not dropping the actor into the tile and overriding everything
                    if (!bDebugModeOverride && !observer.bRemove)
                    {
                        // decide whether or not we are going to be stopped / allowed to continue with the EncroachedBy
                        if (allowEntry == true)
                        {
                            // we will allow entry if this object allows something encroaching on it
                            allowEntry = observer.EncroachedBy(actor, this);
                        }
                        else
                        {
                            // if we are supposed to stop, we're still encroaching, but our return doesn't count
                            observer.EncroachedBy(actor, this);
                        }
                    }
                }

            }

            // if we can't enter the tile no point doing anything else
            if (allowEntry == false)
                return false;

            // RemoveActor from the originating tile
            starting.RemoveObjectFromContainedList(actor);

            // add the actor to the destination tile
            theCurrentLevel.AddObjectToTile(actor, ending);

            // if we need to prepare the thing for smooth movement then let's do that
            if (bUseSmoothMove == true)
            {
                // remember how fast things are slithering
                float fThisSlideSpeed = 18.0f;
                // The hero moves manually at half the normal slide speed, 9 against 18, while
                // auto-pathing uses the faster 18.
                if (actor == dungeonMans)
                {
                    if (!dungeonMans.bInAutoPathingMode)
                    {
                        fThisSlideSpeed = 9.0f;
                    }
                }

                // mired creatures slide at half speed
                if (actor is dmCreature && (actor as dmCreature).bIsMired)
                {
                    // This halving stacks with the hero's speed, so a mired creature slides at 9.
                    fThisSlideSpeed = fThisSlideSpeed * 0.50f;
                }

                // commence smoothness
                actor.BeginSmoothMove(starting.Location, ending.Location, fThisSlideSpeed);

                // when the hero moves through a dungeon, update the LOS gradient along the way
                if (actor == dungeonMans && theCurrentLevel is dmDungeonLevel)
                {
                    dmDungeonLevel dLevel = (dmDungeonLevel)theCurrentLevel;
                    // The LOS gradient is only built on dungeon levels that enforce line of sight.
                    if (dLevel.enforceLOS())
                    {
                        dLevel.CreateLOSGradientFromOriginToDest(starting.Location, ending.Location);
                    }
                }

                // add the sliding guy to the list of smooth movers
                allSmoothMovingActors.Add(actor);

            }
            else
            {
                // otherwise set our smooth position right where we are
                actor.smoothMovement.vCurrentPosition = ending.Location;
                // With no smooth move, current and destination are both the new tile, so nothing
                // is left sliding.
                actor.smoothMovement.vDestinationPosition = actor.smoothMovement.vCurrentPosition;
            }

            // if there's anything else under the actor we're moving onto the tile
            // then tell them we've just moved ontop of them
            // CopyContainedObjects allows us to even delete objects while we're
            // checking for this - it's either this or tons of state checking
            if (!ending.IsEmpty())
            {
                // This is another fresh copy, because StandingOn may add or remove objects. Every
                // contained object is cast to dmActor, so any other kind throws here.
                foreach (dmActor checker in ending.CopyContainedObjects())
                {
                    if (checker != actor)
                    {
                        // The offset passed in is the move direction: the destination minus the
                        // origin.
                        checker.StandingOn(actor, this, ending.Location - starting.Location);
                    }
                }
            }

            // success
            return true;
        }

        //--------------------------------------------------------
        // Description: Helper function for determining the speed at which to adjust our menu values
        // The technique used is to give the player control at the start of the button press, then for a set
        // time after that, then zoom around when the player has been pressing it for a while. Resets when
        // button is no longer pressed. How pre-XBox360 of us.
        // 
        // Parameters: currentButtonstate  : is the button currently being pressed?
        //             prevButtonState     : was the button pressed last frame?
        //             iValueToAdjust      : the variable whose adjustment level we are going to determine
        // 
        // Returns: true if we're allowed to zip around the button
        //--------------------------------------------------------
        bool AdjustMenuValuesBasedOnDirection(ButtonState currentButtonState, ButtonState previousButtonState, ref int iValueToAdjust)
        {
            // start at 250 to allow a slight inkling, (n this case means that after half a second of holding the button
            // down, something will start happening) but then this lets the player determine the speed at which to go
            if (currentButtonState == ButtonState.Pressed && previousButtonState == ButtonState.Released)
            {
                // A fresh press fires at once and then waits 250 before repeating. Holding the
                // button fires every 100 after that, each time the caller brings the value down to
                // 0 or below.
                iValueToAdjust = 250;
                return true;
            }
            else if (currentButtonState == ButtonState.Pressed)
            {

                // after the first timer, we zip at 100 increments (10 times a second)
                if (iValueToAdjust <= 0)
                {
                    iValueToAdjust = 100;
                    return true;
                }
            }
            else
            {
                // On release the value is set to -1, so the next press is seen as new by the
                // previous-state check, not by this value.
                iValueToAdjust = -1;
            }
            return false;
        }

        //--------------------------------------------------------
        // Description: Finds the nearest valid creature in your previous LOS
        // to the dungeon man. Only considers enemies if bEnemyOnly is enabled
        // 
        // Parameters: iTargetRange :  How far to search
        //             bEnemyOnly   :  Do we only want to select from our enemies?
        // Returns: The found creature, or null if failed
        //--------------------------------------------------------
        public dmCreature GetNearestCreatureForDungeonmansToTarget(int iTargetRange, bool bEnemyOnly)
        {
            // if no range was given, use the range of the equipped ranged weapon
            if (iTargetRange < 1)
            {
                // we can assume that we're using DM's range
                dmRangedWeapon theBow = dungeonMans.equippedItems[(int)ESlot.ES_Ranged] as dmRangedWeapon;
                // A range below 1 means the caller gave none. With no ranged weapon it stays below
                // 1, and the search then finds nothing.
                if (theBow != null)
                {
                    iTargetRange = theBow.iRange;
                }
            }

            // make sure we have a holder
            if (creaturesThatWeCareAboutFromLastTurn == null || creaturesThatWeCareAboutFromLastTurn.Count == 0)
                return null;

            // you can't skip the dungeonman check because it's how we got these creatures in the
            // first place FOOL
            int iCheck = 0;

            // oh god
            for (iCheck = 0; iCheck < creaturesThatWeCareAboutFromLastTurn.Count; iCheck++)
            {
                // Get ouah creature
                dmCreature mustang = creaturesThatWeCareAboutFromLastTurn[iCheck];

                // if it's withing range
                if (mustang.iFlatDistanceFromHero <= iTargetRange)
                {
                    // just to be safe, check that we have an updated distance from
                    // dungeonman to this guy - because he ain't never gonna get
                    // updated or nothin'
                    if (mustang.iFlatDistanceFromHero < 1)
                    {
                        // A stored distance below 1 is treated as stale and worked out again.
                        // Anything still below 1 afterwards, such as a creature on the hero's own
                        // tile, is skipped.
                        mustang.iFlatDistanceFromHero = mustang.Location.FlatTileDistanceFrom(dungeonMans.Location);

                        // we've seriously messed up somewhere if this check
                        // occurs more than once - at all - ever
                        if (mustang.iFlatDistanceFromHero < 1)
                            continue;
                    }

                    // if we only want to consider enemies we make sure they're "enemies"
                    if (!bEnemyOnly || mustang.IsEnemyOf("allegiance_dungeonmans"))
                    {
                        // dunno what kind of creep would get through that aggro check but
                        WorldTile tile = theCurrentLevel.GetTile(mustang.Location);

                        // if it isn't explored then "GG NO RE"
                        if (tile != null && tile.bExplored)
                        {
                            // and also if you don't see it GG NO RE
                            if (tile.bHasHeroLOS && tile.bIsLit)
                            {
                                // ENCORE!!!
                                return mustang;
                            }
                        }
                    }
                }
            }

            // if we didn't find anyone then otherwise we return null
            return null;
        }


        //--------------------------------------------------------
        // Description: Creates an icon at the next valid creature, or returns to DM's position
        // 
        // Parameters: (nothing)
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        public void CreateTargetingIcon()
        {
            // This is a good time to run this
            DungeonmansIsStuckCheck();

            // see if we've got a specific startup location to use
            Vector2 startLoc = theInput.GetMouseLocIfHiddenThisFrame();

            // get rid of it if we have one
            if (targetingIcon != null)
            {
                // An existing icon's position takes priority over the hidden-mouse location, and
                // that icon is cleared before a new one is made.
                startLoc = targetingIcon.Location;
                targetingIcon.Clear();
            }

            // need a default range
            LocValue closestEnemyLoc = new LocValue();
            // 10 is the range when there is no power and no ranged weapon.
            int iMaximumRange = 10;

            // Provisions:
            // override us finding an enemy because we just came offa teleport, or have moved manually, or need
            // some other manner by which to override targeting the enemy

            // attach this to our guns right away, without question
            if ((dungeonMans.targetReason == TargetingReason.TR_SpecialAttack) ||
                (dungeonMans.targetReason == TargetingReason.TR_Straight))
            {
                // if we're an exotic then we've got to be able to select as far as other stuff
                // is constrained to (generaly)
                if (dungeonMans.chamberedSpecialPower != null &&
                    dungeonMans.targetReason == TargetingReason.TR_SpecialAttack)
                {
                    // PrepareTargetingIconRayCreation at this point works on the old icon, because
                    // a new one is created further down. The final call at the end redoes this on
                    // the new icon.
                    iMaximumRange = dungeonMans.chamberedSpecialPower.GetSelectRange(dungeonMans);

                    // how to draw the ray - Full Body Sweep
                    PrepareTargetingIconRayCreation(iMaximumRange);
                }
                else if (dungeonMans.equippedItems[(int)ESlot.ES_Ranged] != null)
                {
                    // otherwise its your equipped range
                    iMaximumRange = ((dmWeapon)dungeonMans.equippedItems[(int)ESlot.ES_Ranged]).iRange;

                }

                // targetting our nearest enemy
                dmCreature targetEnemy = dmUtilities.GetClosestEnemyInLOSAndRange(dungeonMans, iMaximumRange, true);

                // if there's no enemies in our LOS then we just put the icon where the player could see it
                if (targetEnemy != null)
                {
                    // If an enemy is in range, the icon starts on it rather than on the mouse or
                    // the previous position.
                    closestEnemyLoc = targetEnemy.Location;
                }
                else
                {
                    if (theInput.IsMouseHidden() == false)
                    {
                        // if the mouse is around then we ... um... if we're in edit mode then target the tile
                        closestEnemyLoc = editmode_mouseLocInWorld;
                    }
                    else
                    {
                        closestEnemyLoc = startLoc;
                    }
                }
            }
            else if(theInput.IsMouseHidden() == false)
            {
                // otherwise just target the mouse if it's there
                closestEnemyLoc = editmode_mouseLocInWorld;
            }
            else
            {
                // otherwise just initialize the thing where they're going to be anyway
                closestEnemyLoc = startLoc;
            }

            // never allow targeting a creature more than our attack range (so Dungeonman doesnt' end up next to a guy &
            // ... you know ... not use that) but this also works for teleporting - since Dungeonman teleports the icon
            // when it is created rather than while it's being moved around
            if (closestEnemyLoc.FlatTileDistanceFrom(dungeonMans.Location) > iMaximumRange)
            {
                // put it right where Dungeonman is
                closestEnemyLoc = dungeonMans.Location;
            }

            // create that bitch and kibbles and bits that sucka
            CreateTargetingIcon(closestEnemyLoc);
            // An icon left on the hero is moved one tile in the direction the hero faces. This
            // tile is not checked for validity again, and it may not exist.
            if(closestEnemyLoc == dungeonMans.Location)
            {
                // put it on the next tile if it doesn't make a difference
                LocValue newDest = dungeonMans.Location;
                if(dungeonMans.bFacingRight)
                {
                    newDest.X += 1;
                }
                else
                {
                    newDest.X -= 1;
                }
                // The validity stored by CheckTargetingTileValidty still refers to the hero's
                // tile, not this new one.
                targetingIcon.Location = newDest;
            }

            // get the machinery for an attack accessory path
            PrepareTargetingIconRayCreation(iMaximumRange);
        }

        /// <summary>
        /// This always replaces the icon and the cone area. Validity is checked straight away, so
        /// the icon starts out with a verdict.
        /// </summary>
        public void CreateTargetingIcon(LocValue startHere)
        {
            targetingIcon = new dmTargetingIcon();
            targetingIcon.AssignSprite(theRenderer.GetSpriteByName("targeting_icon"));
            // The cone area starts as a new empty list every time an icon is created.
            coneTargetArea = new List<WorldTile>();

            targetingIcon.Location = startHere;

            // need another machinery layer from Optimus
            PrepareTargetingIconRayCreation(10);

            // initialize us to not targeting ourselves
            CheckTargetingTileValidty();
        }

        
        //--------------------------------------------------------
        // Description: Prepares to create a targeting ray (if we need one)
        // This will regularly be called, preventing the potential for errors like not creating the right ray for the right
        // special power. There's an assumption here that the only thing in this function is our current selected special
        // power. If that changes then the list of conditions here will need to be improved.
        // 
        // Parameters: 
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        private void PrepareTargetingIconRayCreation(int iMaxDist)
        {
            // make sure there's an icon to put the ray on first
            if (targetingIcon == null)
            {
                // Making the icon here means the ray setup never works on null, even when it is
                // called before CreateTargetingIcon.
                targetingIcon = new dmTargetingIcon();
                targetingIcon.AssignSprite(theRenderer.GetSpriteByName("targeting_icon"));
            }

            // we're doing a cone - usually only from us, but who knows, maybe we got some power to do it from somewhere else
            // unlikely, since it would probably be stupid to do it that way... kinda.
            // NOTE: This only draws the first cone in the particular power - if we ever need 2 different cones on same icon
            // we'll have to fix this
            targetingIcon.Clear();

            // there should not be a special cone on here, but in case we selected something like clairvoyance?
            // or arrow cone or potion... this is a thing now
            targetingIcon.bUseRayTarget = false;

            // ray properties initialization to data depending for things that aren't special powers
            int iRayLength = 0;   // how long is the bitch?
            // The length and bounces stay at 0 unless a chambered power gives a ray length that is
            // not 0, and a length of 0 means no ray is shown.
            int iRayBounces = 0;  // does it cut off along walls?

            // must be a custom power that bobaloos this thang
            if (dungeonMans.chamberedSpecialPower != null && dungeonMans.targetReason == TargetingReason.TR_SpecialAttack)
            {
                // use its max range
                iMaxDist = dungeonMans.chamberedSpecialPower.GetSelectRange(dungeonMans);

                // if we define the size of the special power's ray from our multitude of source, then use that one
                if (dungeonMans.chamberedSpecialPower.iRayLength != 0)
                {
                    // The bounces are only copied together with a ray length that is not 0. A
                    // power with bounces but no length gets neither.
                    iRayLength = dungeonMans.chamberedSpecialPower.iRayLength;
                    iRayBounces = dungeonMans.chamberedSpecialPower.iRayBounces;
                }

                // con-grats ray! you can be seen now
                if (targetingIcon != null && iRayLength != 0)
                {
                    // create our ray for this special power
                    targetingIcon.bUseRayTarget = true;
                    // Ray blocking info is only set when a ray is used. It is left as it was when
                    // bUseRayTarget is false.
                    targetingIcon.rayBlockingInfo = dungeonMans.chamberedSpecialPower.rayTargetingInfo;
                    targetingIcon.iRayLength = iRayLength;
                    targetingIcon.iRayBounces = iRayBounces;
                }
            }
        }

        //--------------------------------------------------------
        // Description: Removes the targeting icon and resets targeting mode so there's no
        // worry if we select / act without targeting
        // 
        // Parameters: 
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        public void RemoveTargetingIcon()
        {
            if (targetingIcon != null)
            {
                targetingIcon.Clear();
            }

            // Clearing the targeting mode and reason together with the icon stops later input from
            // acting on a stale target.
            targetingIcon = null;
            bTargetingMode = false;
            strTargetingReason = "";
        }

        //--------------------------------------------------------
        // Description: helper for selecting a tile during targeting mode
        // doesn't reset anything, the calling function needs to deal with that
        // 
        // Parameters: 
        // 
        // Returns: FALSE if the player can't select that tile.
        //--------------------------------------------------------
        public bool HandleTileSelection()
        {
            // if we don't have a targeting icon the player can't select anything
            if (targetingIcon == null)
            {
                // Returns false with a log message and a failure sound. Nothing on the hero is
                // changed.
                AddStringToLog("^1Whoops: Targeting Icon doesn't exist, even though you probably thought it did. This is a bug!^7", null);
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            // see if there's a valid tile in the world
            WorldTile theTile = theCurrentLevel.GetTile(targetingIcon.Location);

            // if the tile didn't exist that's an important problem, hit it with our sack of rocks
            // or go to console mode
            if (theTile == null)
            {
                // A missing tile is reported the same way as a missing icon, and nothing is
                // selected.
                AddStringToLog("^1Whoops: HandleTileSelection() is looking for a tile that doesn't exist. This is a bug!^7", null);
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            // if we don't have the required conditions in the tile then we don't allow
            // them to select it
            if (targetingIcon.GetTileValidity() == false)
            {
                // The message names the chambered power if there is one. Otherwise it falls back
                // to generic text.
                string aftershock = "";
                if (dungeonMans.chamberedSpecialPower != null)
                    aftershock = "^3" + dungeonMans.chamberedSpecialPower.strPowerName;
                else
                    aftershock = "that action.";

                string dude = dungeonMans.Name.ToLowerInvariant();
                // These hero names get a different rejection line, and the rest of the failure
                // path is the same.
                if (dude == "oneletter" || dude == "j" || dude == "one_letter")
                {
                    AddStringToLog("^1STOP IT.^7", null);
                }
                else
                {
                    AddStringToLog("^1That tile isn't a valid target for " + aftershock + "^7", null);
                }
                dmAudio.PlayUIFX("ui_failure");
                // A quarter second of error time on the icon goes with the failure sound.
                targetingIcon.fErrorTime = 0.25f;
                return false;
            }

            // if the tile was empty then we deliberately select "nothing" - just in case it
            // does something.
            if (theTile.IsEmpty())
            {
                // Selecting an empty tile still passes null to the hero, so powers aimed at the
                // ground still fire.
                dungeonMans.ProcessSelectedActor(null, theTile.Location, this);
            }
            else
            {
                // each contained object is a possible candidate to apply DM's special effects, so play spin the bottle
                // over the list, but make a copy so we can remove items under the foot
                List<dmObject> objectList = theTile.CopyContainedObjects();
                // This tracks whether any actor reacted, so the tile itself can be used as the
                // target when none did.
                bool bDidIDoAnything = false;

                // The loop works on a copy because processing an actor can remove it from the tile
                // while the list is being walked.
                foreach (dmObject checkObject in objectList)
                {
                    if (checkObject == null)
                    {
                        AddStringToLog("^1Whoops: There's something wrong with the list of objects in this tile. This is a bug!^7", null);
                        continue;
                    }

                    // first see what the actor does (if it's like the pouch - or doesn't react to being attacked - then it's off
                    // and we have to do stuff on the tile
                    if (checkObject is dmActor && !(checkObject is dmBouncyDebris) && !(checkObject is dmWorldSelectActor))
                    {
                        // Bouncy debris and world-select actors are never passed to the hero as
                        // targets.
                        if (dungeonMans.ProcessSelectedActor((dmActor)checkObject, theTile.Location, this) == true)
                        {
                            bDidIDoAnything = true;
                        }
                    }
                }

                // if we found an actor that's off or something -solid- on the ground but we just didn't do anything
                if (bDidIDoAnything == false)
                {
                    // If no actor reacted, the hero gets the bare tile. This also covers tiles
                    // holding only debris or world-select actors.
                    dungeonMans.ProcessSelectedActor(null, theTile.Location, this);
                }
            }

            // Returns true once the selection is handled, even when no actor reacted.
            return true;
        }

        //--------------------------------------------------------
        // Description: Adds an item to the list of items the player can see in the inventory
        // *if* it isn't in the list already, or - if it's a stackable like an arrow or bomb - increments
        // the counter of number of those items the player has
        // 
        // Parameters: 
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        void AddToDisplayList(dmItem checkItem, bool bRejectEquipped)
        {
            // always assume we'll add something, unless proven otherwise
            bool bAddThis = true;

            // skip equipped items if we're rejecting them
            if (checkItem.bEquipped == true && bRejectEquipped == true)
                return;

            // figure out if this item is allowed to stack - as a rule we won't stack
            // "equippable" items
            if (checkItem is dmEquippable)
            {
                // An equippable can only stack while it is not equipped. This overwrites the
                // item's own stack flag each time it is listed.
                checkItem.bCanBeStacked = (checkItem.bEquipped == false);
            }

            // check if we need to increment a thing already there
            foreach (dmInventoryListItemHolder checkHolder in displayInventoryList)
            {
                // if already there we don't need to put it in - don't want 2+ of the same guy
                if (checkHolder.myItem == checkItem)
                {
                    // The same item instance is never listed twice.
                    return;
                }

                // two bulk items with the same id cant be added - only one
                // set of bulk items can be part of the inventory
                if (checkItem.IsBulkItem() == true)
                {
                    // Only one holder is allowed per bulk archetype. A second one is logged and
                    // dropped, not merged, because a bulk holder's count comes from GetBulkCount.
                    if (checkHolder.myItem.ArchetypeName == checkItem.ArchetypeName)
                    {
                        AddStringToLog("^1Warning:^7 Two or more bulk items with the same archetype are in the inventory. Uh oh.", null);
                        return;
                    }
                }

                // hammers are special -  we need to let more than one in - for now!
                if (checkItem is dmUpgradeHammer)
                {
                    dmUpgradeHammer hammyItem = checkItem as dmUpgradeHammer;
                    dmUpgradeHammer hammyHolder = checkHolder.myItem as dmUpgradeHammer;
                    if (hammyHolder != null)
                    {
                        // if the magic amount or the arc differs it gets its own entry
                        if (hammyItem.iMagicPlusToItem != hammyHolder.iMagicPlusToItem ||
                          hammyItem.strMagicModifierArcToApply != hammyHolder.strMagicModifierArcToApply)
                        {
                            // A hammer with a different bonus or arc moves on to compare against
                            // the next holder. The stacking checks below are skipped for this
                            // holder.
                            bAddThis = true;
                            continue;
                        }
                        else
                        {
                            // just stack them
                            checkHolder.iQuantity++;
                            // Matching hammers only bump the quantity. Unlike other stacked items,
                            // their id is not added to the holder's id list.
                            bAddThis = false;
                            break;
                        }
                    }
                }

                // if the item can't be stacked don't check for any other similar items
                if (!(checkItem is dmConsumable) && !checkItem.bCanBeStacked)
                {
                    // An item that is neither a consumable nor stackable stops the search after
                    // this holder, so it gets its own entry unless it was found earlier.
                    break;
                }
                else if (!(checkItem is dmConsumable) || (checkItem.Name == checkHolder.myItem.Name))
                {
                    // equipped items should never be stacked, but just in case
                    if (checkItem.bEquipped)
                    {
                        // An equipped consumable also stops the search here and gets its own
                        // entry.
                        break;
                    }

                    // see if the item can stack with other items
                    if (checkHolder.myItem.CanStackWith(checkItem))
                    {
                        checkHolder.iQuantity++;
                        // The holder keeps every id it stands for. It stays locked if any one of
                        // the stacked items is locked.
                        checkHolder.listItemIDsIRepresent.Add(checkItem.m_id);
                        checkHolder.bIsLocked = checkHolder.bIsLocked || checkItem.bInventoryLocked;
                        bAddThis = false;
                        break;
                    }
                }
            }

            // if it's not there, add it
            if (bAddThis == true)
            {
                dmInventoryListItemHolder newHolder = new dmInventoryListItemHolder();
                newHolder.myItem = checkItem;
                displayInventoryList.Add(newHolder);
                newHolder.listItemIDsIRepresent.Add(checkItem.m_id);
                // The quantity starts from the item's bulk count, not from 1, so bulk items show
                // their whole stack in one entry.
                newHolder.iQuantity = checkItem.GetBulkCount();
                newHolder.bIsLocked = checkItem.bInventoryLocked;
            }
        }

        //--------------------------------------------------------
        // Description: Clears all new flags from the player's inventory
        // 
        // Parameters: (nothing)
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        public void ClearInventoryNewItemState()
        {
            dungeonMans.ClearNewStatusFromInventoryItems();
        }

        //--------------------------------------------------------
        // Description: Identify something in the world directly with a scroll
        // 
        // Parameters: targetItem - the item to identify
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        public void IdentifyItemFromUIViaShortcut(dmItem targetItem)
        {
            // if we don't have a valid item for some reason
            if (targetItem == null)
            {
                // Each failure plays a sound and returns before any scroll is used.
                dmAudio.PlayUIFX("ui_failure");
                return;
            }

            // we have to have something that can be identified to get here, so this is *just in case*
            if (!targetItem.CanBeIdentifiedViaClick())
            {
                dmAudio.PlayUIFX("ui_failure");
                return;
            }

            // if we don't have an identify scroll to use up
            if (dungeonMans.RemoveItemFromInventory("scroll_identify", true) == null)
            {
                dmAudio.PlayUIFX("ui_failure");
                return;
            }

            // get the unidentified name before we do the identification
            string oldName = targetItem.unidName;

            // set the state
            dmGazetteer.IdentifyMe(targetItem);

            // final check
            targetItem.bIsIdentified = true;

            // a little feedback
            if (oldName != null && oldName != "")
            {
                AddStringToLog("^5" + oldName + "^7 is revealed to be a ^5" + targetItem.GetName() + "^7!", null);
            }
            else
            {
                // If the item has no unidentified name, its plain Name is used in the message
                // instead.
                AddStringToLog("^5" + targetItem.Name + "^7 is revealed to be a ^5" + targetItem.GetName() + "^7!", null);
            }

            // powerful sound effects kinda like we do with magic mirror
            dmAudio.PlayFX("ui_reveal");
        }

        //--------------------------------------------------------
        // Description: Fills a list with every piece of gear in the inventory that isn't a consumable,
        // turn-in or egg
        // 
        // Parameters: 
        // 
        // Returns: 
        //--------------------------------------------------------
        public void FillPlayerSaleListWithAllGearEvenEquippedOrLocked()
        {
            // A new list every time, not one cleared in place, so any earlier reference still
            // holds the old contents.
            playerBulkSaleList = new List<int>();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                if (!(checkItem is dmConsumable) &&
                    !(checkItem is dmTurnIn) &&
                    !(checkItem is dmBirdEgg))
                {
                    playerBulkSaleList.Add(checkItem.m_id);
                }
            }
        }

        /// <summary>
        /// This also leaves out legendary gear and anything that can be stored as wargear, as well
        /// as equipped items.
        /// </summary>
        public void FillPlayerSaleListWithEverythingButEquipped()
        {
            playerBulkSaleList = new List<int>();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                if (!(checkItem is dmConsumable) &&
                    !(checkItem is dmTurnIn) &&
                    !checkItem.bEquipped &&
                    !checkItem.bLegendary &&
                    !checkItem.CanBeStoredAsWargear() &&
                    !(checkItem is dmBirdEgg))
                {
                    playerBulkSaleList.Add(checkItem.m_id);
                }
            }
        }

        /// <summary>
        /// Same as the previous filter, but it also leaves out locked items.
        /// </summary>
        public void FillPlayerSaleListWithEverythingButEquippedAndLocked()
        {
            playerBulkSaleList = new List<int>();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                if (!(checkItem is dmConsumable) &&
                    !(checkItem is dmTurnIn) &&
                    !checkItem.bInventoryLocked &&
                    !checkItem.bEquipped &&
                    !checkItem.bLegendary &&
                    !checkItem.CanBeStoredAsWargear() &&
                    !(checkItem is dmBirdEgg))
                {
                    playerBulkSaleList.Add(checkItem.m_id);
                }
            }
        }

        /// <summary>
        /// This also leaves out magic items, so only plain gear that is not locked or equipped
        /// remains.
        /// </summary>
        public void FillPlayerSaleListWithVendorTrashArmsAndArmor()
        {
            playerBulkSaleList = new List<int>();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                if (!(checkItem is dmConsumable) &&
                    !(checkItem is dmTurnIn) &&
                    !checkItem.bInventoryLocked &&
                    !checkItem.bIsMagic &&
                    !checkItem.bEquipped &&
                    !checkItem.bLegendary &&
                    !checkItem.CanBeStoredAsWargear() &&
                    !(checkItem is dmBirdEgg)
                    )
                {
                    playerBulkSaleList.Add(checkItem.m_id);
                }
            }
        }

        /// <summary>
        /// This also leaves out anything that can be psycho-tossed.
        /// </summary>
        public void FillPlayerSaleListWithItemsICantPyschotoss()
        {
            playerBulkSaleList = new List<int>();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                if (!(checkItem is dmConsumable) &&
                    !(checkItem is dmTurnIn) &&
                    !checkItem.bInventoryLocked &&
                    !checkItem.bEquipped &&
                    !checkItem.bLegendary &&
                    !checkItem.CanBeStoredAsWargear() &&
                    !checkItem.CanBePsychoTossed() &&
                    !(checkItem is dmBirdEgg))
                {
                    playerBulkSaleList.Add(checkItem.m_id);
                }
            }
        }

        //--------------------------------------------------------
        // Description: Fills a list box with items that can be used in research.
        // 
        // Parameters: 
        // 
        // Returns: 
        //--------------------------------------------------------
        public void FillInventoryListWithResearchItems()
        {
            // This clears the list but does not clamp the selected index, so it can point past the
            // end.
            displayInventoryList.Clear();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                // An adventure map is checked separately and is listed whatever it is.
                if (checkItem is dmAdventureMap)
                {
                    AddToDisplayList(checkItem, false);
                }

                dmConsumable theConsumable = checkItem as dmConsumable;
                if (theConsumable != null && !string.IsNullOrEmpty(theConsumable.itemType))
                {
                    // The type is compared in lower case, so "Essence" and "essence" both count.
                    string type = theConsumable.itemType.ToLowerInvariant();
                    if (type == "essence" || type == "warding")
                    {
                        AddToDisplayList(checkItem, false);
                    }
                }
            }
        }

        public void FillInventoryListWithPoultryItems()
        {
            displayInventoryList.Clear();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                // Eggs, steaks and the two named archetypes all go to the same list.
                if (checkItem is dmBirdEgg || checkItem is dmEnemyBirdSteak)
                {
                    AddToDisplayList(checkItem, false);
                }
                else if (checkItem.ArchetypeName == "passionate_poultry_poultice")
                {
                    AddToDisplayList(checkItem, false);
                }
                else if(checkItem.ArchetypeName == "bird_battle_pipes")
                {
                    AddToDisplayList(checkItem, false);
                }
            }
        }

        //--------------------------------------------------------
        // Description: Fills the inventory display list with the player's favorited (locked) items.
        // 
        // Parameters: 
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        public void FillInventoryListWithFavoritedItems(bool bDontShowEquipped = true)
        {
            // The selected index is not clamped here, unlike the type-based fills.
            displayInventoryList.Clear();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                // if we're allowing it
                if (checkItem.bInventoryLocked == true)
                {
                    AddToDisplayList(checkItem, bDontShowEquipped);
                }
            }
        }

        //--------------------------------------------------------
        // Description: Fills display list with list of item... TYPE, elegant or additive -
        // one at a time or all the identified or non
        // 
        // Parameters: itemType  what type of item to fill
        // 
        // Returns: 
        //--------------------------------------------------------
        public void FillInventoryListWithItems(Type itemType, bool bDontShowEquipped = true)
        {
            List<Type> tempList = new List<Type>();
            tempList.Add(itemType);
            // These single-type overloads show identified and unidentified items alike and use no
            // extra filter.
            FillInventoryListWithItems(tempList, null, bDontShowEquipped, false, false, null);
        }

        public void FillInventoryListWithItems(Type itemType, bool bDontShowEquipped,
            bool bIdentifiedOnly, bool bUnidentifiedOnly)
        {
            List<Type> tempList = new List<Type>();
            tempList.Add(itemType);
            FillInventoryListWithItems(tempList, null, bDontShowEquipped, bIdentifiedOnly, bUnidentifiedOnly, null);
        }

        public void FillInventoryListWithItems(List<Type> itamType)
        {
            // This overload hides equipped items by default.
            FillInventoryListWithItems(itamType, null, true, false, false);
        }

        public void FillInventoryListWithItems(List<Type> itamType, bool bDontShowEquipped)
        {
            FillInventoryListWithItems(itamType, null, bDontShowEquipped, false, false);
        }

        //--------------------------------------------------------
        // Description: Fills display list with list of item... TYPE, elegant or additive -
        // one at a time or all the identified or non
        // 
        // Parameters: itemType  what type of item to fill
        // 
        // Returns: 
        //--------------------------------------------------------
        public void FillInventoryListWithItems(List<Type> itamType, List<Type> disallowedItemTypes, bool bDontShowEquipped, bool bIdentifiedOnly, bool bUnidentifiedOnly, Func<dmItem, bool> funcCheckItemValidity = null)
        {
            // An item that matches more than one listed type reaches AddToDisplayList more than
            // once. The same-instance check there stops it being added twice.
            displayInventoryList.Clear();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                // and we want this type of item in the list
                foreach (Type itemType in itamType)
                {
                    // if the item list type matches the item we're checking - or is
                    // a child of this item type - we have a hit
                    if (checkItem.GetType() == itemType || checkItem.GetType().IsSubclassOf(itemType))
                    {
                        // If both identified-only and unidentified-only are set, nothing can pass.
                        if (bUnidentifiedOnly == true && checkItem.bIsIdentified == true)
                            continue;

                        if (bIdentifiedOnly == true && checkItem.bIsIdentified == false)
                            continue;

                        if (funcCheckItemValidity == null || funcCheckItemValidity(checkItem))
                        {
                            // The disallowed types win over the allowed ones, including
                            // subclasses, so a subtype can be cut out of a broader type.
                            bool bFailedDisallow = false;
                            if (disallowedItemTypes != null)
                            {
                                foreach (Type disallowItemType in disallowedItemTypes)
                                {
                                    if (checkItem.GetType() == disallowItemType ||
                                        checkItem.GetType().IsSubclassOf(disallowItemType))
                                    {
                                        // if we encounter an item in our list we do not allow
                                        // we don't allow it at all
                                        bFailedDisallow = true;
                                    }
                                }
                            }

                            if (!bFailedDisallow)
                            {
                                // well we can just pass this through
                                AddToDisplayList(checkItem, bDontShowEquipped);
                            }
                        }
                    }
                }
            }

            // whatever the list items are, we want to make sure we're still looking at a valid one
            if (iSelectedInventoryItemIndex >= displayInventoryList.Count())
            {
                // On an empty list this gives -1, and the next check raises it to 0, so callers
                // must not index the list without checking its count.
                iSelectedInventoryItemIndex = displayInventoryList.Count() - 1;
            }

            if (iSelectedInventoryItemIndex < 0)
            {
                iSelectedInventoryItemIndex = 0;
            }
        }

        /// <summary>
        /// Any shared bit between the allowed flags and the item's flags is a match.
        /// bEverythingEvar lists every item and ignores the flags.
        /// </summary>
        public void FillInventoryListWithItems(int allowedItemFlags, bool bDontShowEquipped, bool bEverythingEvar = false)
        {
            displayInventoryList.Clear();

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                // and we want this type of item in the list
                if (((allowedItemFlags & (int)checkItem.itemInfoFlags) != 0) || bEverythingEvar == true)
                {
                    // well we can just pass this through
                    AddToDisplayList(checkItem, bDontShowEquipped);
                }
            }
        }
        //--------------------------------------------------------
        // Description: Fills the inventory display list with all the consumables the player carries.
        // 
        // Parameters: 
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        void FillInventoryListWithPotions()
        {
            // The potion list always puts the selection back at the top.
            displayInventoryList.Clear();
            // reset our list state
            iSelectedInventoryItemIndex = 0;

            // for each item on the player
            foreach (dmItem checkItem in dungeonMans.GetInventoryList())
            {
                // if it's a consumable of some sort, show it in our potions screen
                if (checkItem is dmConsumable)
                {
                    // then add it to the display list
                    AddToDisplayList(checkItem, false);
                }

            }
        }

        //--------------------------------------------------------
        // Description: Gets all the stuff the shopkeeper has in its inventory and puts it on
        // the displayInventoryList (a hold over of "Inventory" UI Times)
        // 
        // Parameters: shopMans - the vendor
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        public void FillInventoryListWithShopkeeperInventory(dmShopkeeper shopMans)
        {
            // empty out the list first
            displayInventoryList.Clear();

            // for each item the shopkeeper has
            foreach (dmItem checkItem in shopMans.GetInventoryList())
            {
                // resolve the state of the object - see if we are allowed to add it to the list
                AddToDisplayList(checkItem, false);
            }

            // The sort runs before the clamp, so the index is checked against the final order. An
            // empty list first gets -1, and the else branch does not run after that, so the index
            // stays at -1.
            displayInventoryList.Sort(dmUtilities.SortInventoryItems);

            // whatever the list items are, we want to make sure we're still looking at a valid one
            if (iSelectedInventoryItemIndex >= displayInventoryList.Count)
            {
                iSelectedInventoryItemIndex = (displayInventoryList.Count - 1);
            }
            else if (iSelectedInventoryItemIndex < 0)
                iSelectedInventoryItemIndex = 0;
        }

        //--------------------------------------------------------
        // Description: Lets us know how much XP to display on the XP bar
        // 
        // Parameters: (nothing)
        // 
        // Returns: float from 0.0 - 1.0 for percent
        //--------------------------------------------------------
        public float GetPercentXPTowardNextLevel(out int iCurrent, out int iRequired)
        {
            iCurrent = dungeonMans.iCurrentXP;
            // iLevel indexes the threshold table directly, so the table must have an entry at the
            // hero's current level or this throws.
            iRequired = dmGazetteer.RequiredExperienceToLevel[dungeonMans.iLevel];
            int iPrevious = 0;

            if (dungeonMans.iLevel > 0)
            {
                // Level 0 has no earlier threshold, so its band starts at 0 XP.
                iPrevious = dmGazetteer.RequiredExperienceToLevel[dungeonMans.iLevel - 1];
            }

            // Progress is measured inside the current level's band, not from zero. Example: with
            // thresholds 100 for the previous level and 250 for this one and 175 XP, the result is
            // (175-100)/(250-100) = 0.5. If both thresholds are equal the float division gives
            // infinity or NaN rather than throwing.
            return (float)(iCurrent - iPrevious) / (float)(iRequired - iPrevious);
        }

        //--------------------------------------------------------
        // Description: Ends the monster turn immediately - so it will do AP recovery next turn
        // Good for after heroic powers that put DM in active times
        // 
        // Parameters: (nothing)
        // 
        // Returns: (nothing)
        //--------------------------------------------------------
        public void EndMonsterTurnImmediately()
        {
            // Only creatures lose their AP. Other update actors are left alone.
            foreach (dmActor ac in allUpdateActors)
            {
                // all creatures just lose all their AP immediately
                if (ac is dmCreature)
                {
                    (ac as dmCreature).iCurrentAP = 0;
                }
            }

            // move back to DM's turn after recovering AP
            gamePhase = GameTurnPhase.RecoverAP;
        }


        //--------------------------------------------------------
        // Description: Starts fading the screen down to black
        //--------------------------------------------------------
        public void StartFadeToBlack(float fFadeTime)
        {
            // only do this if we're not already fading to black
            if (fadeState == ScreenFadeState.fading_down_to_black || fadeState == ScreenFadeState.black)
            {
                Console.WriteLine("Already fading to black!");

                // make sure you hit the black
                fadeState = ScreenFadeState.fading_down_to_black;
                // When already black or fading down, the timer is set to 0.01 so the next update
                // crosses zero and fires OnFadeFinished again. The max of 10 keeps percent close
                // to 1 (1 - 0.01/10 = 0.999) for that frame, so the screen does not flash.
                m_fMaxFadeTime = 10.0f;


                // very low fade timer because we're ALREADY BLACK
                m_fFadeTimer = 0.01f;
            }
            else
            {
                // getting out of here
                fadeState = ScreenFadeState.fading_down_to_black;
                // The timer starts at the full duration and counts down. Starting it at the max
                // gives percent 0 on the first frame.
                m_fMaxFadeTime = fFadeTime;

                // FROM a fade timer to another fade timer. Isn't this a beautiful tale of love
                m_fFadeTimer = fFadeTime;


            }
        }
        //--------------------------------------------------------
        // Description: Sets the screen to fade from black... unless we're already fading in from black
        //--------------------------------------------------------
        public void StartFadeUpFromBlack(float fFadeUpTime, bool bForceStartAtBlack = false)
        {
            // only do this if we're not already fading up (because that might be naughty)
            if (!bForceStartAtBlack)
            {
                // Being in no_fade counts as already faded up, so a fade-up from a clear screen is
                // ignored unless the caller forces it.
                if (fadeState == ScreenFadeState.fading_up_from_black ||
                    fadeState == ScreenFadeState.fading_up_from_white ||
                    fadeState == ScreenFadeState.no_fade)
                {
                    Console.WriteLine("Already fading up");
                    return;
                }
            }

            // jiggiddy jiggiddy jiggiddy genuine article
            fadeState = ScreenFadeState.fading_up_from_black;
            // The timer counts up from 0 to this duration. A zero duration finishes on the next
            // update. The overlay starts fully opaque because percent is 1 - 0/max.
            m_fMaxFadeTime = fFadeUpTime;

            // make sure we're black
            m_fFadeTimer = 0.0f;
        }

        //--------------------------------------------------------
        // Description: Sets the screen to fade from white... unless we're already fading up
        //--------------------------------------------------------
        public void StartFadeUpFromWhite(float fFadeUpTime, bool bForceStartAtBlack)
        {
            // only do this if we're not already fading up (because that might be naughty)
            if (!bForceStartAtBlack)
            {
                // Same guard as the fade from black, including treating no_fade as already up.
                if (fadeState == ScreenFadeState.fading_up_from_black ||
                    fadeState == ScreenFadeState.fading_up_from_white ||
                    fadeState == ScreenFadeState.no_fade)
                {
                    Console.WriteLine("Already fading up");
                    return;
                }
            }

            // jiggiddy jiggiddy jiggiddy genuine article
            fadeState = ScreenFadeState.fading_up_from_white;
            m_fMaxFadeTime = fFadeUpTime;

            // make sure we start fully white
            m_fFadeTimer = 0.0f;
        }

        //--------------------------------------------------------
        // Description: Updates the state of our fade if we are currently fading
        //--------------------------------------------------------
        public void UpdateFade()
        {
            switch (fadeState)
            {
                case ScreenFadeState.fading_up_from_black:
                    theRenderer.bFadeMode = true;
                    m_fFadeTimer += (float)GameUpdateFrameDeltaTime;

                    if (m_fFadeTimer >= m_fMaxFadeTime)
                    {
                        theRenderer.bFadeMode = false;
                        fadeState = ScreenFadeState.no_fade;
                        // OnFadeFinished runs after the state is already no_fade, so a handler can
                        // start a new fade without it being overwritten here.
                        this.OnFadeFinished();
                    }

                    break;
                case ScreenFadeState.fading_up_from_white:
                    theRenderer.bFadeMode = true;
                    m_fFadeTimer += (float)GameUpdateFrameDeltaTime;

                    if (m_fFadeTimer >= m_fMaxFadeTime)
                    {
                        theRenderer.bFadeMode = false;
                        fadeState = ScreenFadeState.no_fade;
                        this.OnFadeFinished();
                    }

                    break;
                case ScreenFadeState.fading_down_to_black:
                    theRenderer.bFadeMode = true;
                    m_fFadeTimer -= (float)GameUpdateFrameDeltaTime;

                    // Reaching black does not clear bFadeMode, so the overlay stays drawn until a
                    // fade-up finishes.
                    if (m_fFadeTimer <= 0.0f)
                    {
                        fadeState = ScreenFadeState.black;
                        this.OnFadeFinished();
                    }

                    break;
                case ScreenFadeState.black:
                    
                    theRenderer.bFadeMode = true;
                    // Pinning the timer to 0 and the max to 1 holds percent at exactly 1 while
                    // black, whatever the last fade left behind.
                    m_fFadeTimer = 0.0f;
                    m_fMaxFadeTime = 1.0f;

                    break;
                case ScreenFadeState.no_fade:
                    theRenderer.bFadeMode = false;
                    break;
                default:
                    break;
            }

            // For now our fade left and right colors are black. 
            float percent = 1.0f - (m_fFadeTimer / m_fMaxFadeTime);

            if(fadeState == ScreenFadeState.fading_up_from_white )
            {
                // The white fade scales colour and alpha together, so a full overlay is opaque
                // white and it fades to transparent black.
                theRenderer.fadeColor = new Color(percent, percent, percent, percent);
            }
            else if( fadeState != ScreenFadeState.no_fade )
            {
                // Every other fading state and the black state use a black overlay with only the
                // alpha changing. When there is no fade the colour is left as it was.
                theRenderer.fadeColor = new Color(0.0f, 0.0f, 0.0f, percent);
            }
        }

        #endregion
    }
}
