/*
 * A debris variant that flies outward while slowing down, then sinks slowly while swaying side to
 * side, instead of bouncing. It reuses dmBouncyDebris's fields, wall test and fade timing but
 * replaces the motion with a two-state machine. Both states fall through to a shared tail that
 * sets X and Y and moves the feather between tile contained lists.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmFeatherDebris : dmBouncyDebris
    {
        enum EFeatherState
        {
            flying_out,
            slowly_dropping,
            max
        }

        EFeatherState myFeatherState;
        protected Vector3 initialFlightDirection;
        protected float initialFlightSpeed;
        float tinyDrift;
        protected Vector3 fallOrigin;
        /// <summary>
        /// Phase of the sideways sway. It starts at a random value between 0 and 6.28 so feathers
        /// spawned together do not move in step.
        /// </summary>
        float featherFloatyTimeyTimer;
        /// <summary>
        /// Tile whose contained list holds the feather; it is needed because Update never reassigns
        /// Location.
        /// </summary>
        WorldTile TileImActuallyInBecauseWeirdFloatingLogic;

        /// <summary>
        /// Does not call the base version, so no random sprite column is chosen; the upward
        /// component is a random value from 0.3 to 1.3.
        /// </summary>
        public override void SetWorldLocAndImpetus(Vector3 vWorldLoc, float fSpeed, Vector3 vDir)
        {
            bActive = true;
            vWorldBounceLocation = vWorldLoc;
            float upComponent = ((float)dmUtilities.RandomDouble() * 1.0f) +0.3f;
            initialFlightDirection = new Vector3(vDir.X, vDir.Y, upComponent);
            initialFlightSpeed = fSpeed;
            Location = new LocValue((int)vWorldLoc.X, (int)vWorldLoc.Y);
            myFeatherState = EFeatherState.flying_out;
            fallOrigin = vWorldBounceLocation;
            featherFloatyTimeyTimer = (float)dmUtilities.RandomDouble() * 6.28f;
        }

        public override void Update(dmGame theGame)
        {
            // Calls UpdateActorUpdate rather than base.Update, which skips dmBouncyDebris's bounce
            // physics.
            UpdateActorUpdate(theGame);
            UpdateFloating();
            if (bActive == false)
            {
                return;
            }
            // Unlike in the base class, fade mode does not stop movement; the feather keeps
            // drifting until it is removed.
            if (bInFadeMode)
            {
                fFadeoutTimer += (float)theGame.GameUpdateFrameDeltaTime;
                if (fFadeoutTimer > 3)
                {
                    RemoveMeFromGame(theGame);
                    return;
                }
            }

            float deltaTime = (float)theGame.GameUpdateFrameDeltaTime;

            switch (myFeatherState)
            {
                case EFeatherState.flying_out:
                    featherFloatyTimeyTimer += deltaTime;
                    fallOrigin += initialFlightDirection * initialFlightSpeed * deltaTime;
                    vWorldBounceLocation.Z = fallOrigin.Z;
                    // Speed drops by a random 2 to 8 percent on each update, not per second. At a
                    // steady 0.95, a speed of 2 falls below 0.2 after about 45 updates.
                    initialFlightSpeed *= ((float)dmUtilities.RandomDouble() * 0.06f + 0.92f);
                    if (initialFlightSpeed < 0.2f)
                    {
                        myFeatherState = EFeatherState.slowly_dropping;
                    }
                    goto case EFeatherState.max;
                case EFeatherState.slowly_dropping:
                    // Sinks one unit per second. The fade begins once the height reaches 1, and at
                    // 0 the height is clamped and the sway timer stops advancing.
                    vWorldBounceLocation.Z -= 1.0f*deltaTime;
                    if (vWorldBounceLocation.Z <= 1)
                    {
                        bInFadeMode = true;
                    }
                    if (vWorldBounceLocation.Z <= 0)
                    {

                        vWorldBounceLocation.Z = 0;
                        goto case EFeatherState.max;
                    }
                    featherFloatyTimeyTimer += deltaTime;
                    goto case EFeatherState.max;
                case EFeatherState.max:
                    vWorldBounceLocation.Y = fallOrigin.Y;
                    // Sways up to 0.5 to either side of fallOrigin.X; sin(t * 6.28 * 0.5) repeats
                    // every 2 seconds of the timer.
                    vWorldBounceLocation.X = fallOrigin.X + 0.5f*(float)Math.Sin(featherFloatyTimeyTimer * 6.28f * 0.5f);

                    LocValue headingTo = new LocValue((int)vWorldBounceLocation.X, (int)vWorldBounceLocation.Y);
                    // Location stays at the spawn tile, so this is true whenever the feather is
                    // over another tile. The feather is removed from both the Location tile and
                    // the tracked tile before being added to the destination.
                    if (headingTo != Location)
                    {
                        bool bShouldRemove = false;
                        if (DidGibHitWall(theGame, ref bShouldRemove) == true)
                        {
                            if (bShouldRemove == true)
                            {
                                RemoveMeFromGame(theGame);
                                return;
                            }

                            // A wall stops horizontal flight, leaving only the sideways sway.
                            initialFlightDirection.X = 0;
                            initialFlightDirection.Y = 0;

                        }
                        wgWorldData theWorld = theGame.theCurrentLevel;

                        WorldTile destinationTile = theWorld.GetTile(headingTo);
                        WorldTile sourceTile = theWorld.GetTile(Location);
                        sourceTile?.RemoveObjectFromContainedList(this);
                        if (TileImActuallyInBecauseWeirdFloatingLogic != null)
                        {
                            TileImActuallyInBecauseWeirdFloatingLogic?.RemoveObjectFromContainedList(this);
                        } 
                        destinationTile.AddObjectToContainedList(this);
                        TileImActuallyInBecauseWeirdFloatingLogic = destinationTile;
                    }
                    return;
                default:
                    // Any state other than the two motion states throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Removes the feather from the tracked tile; the base class then removes it from the tile
        /// at Location.
        /// </summary>
        public override void RemoveMeFromGame(dmGame theGame)
        {
            if (TileImActuallyInBecauseWeirdFloatingLogic != null)
            {
                TileImActuallyInBecauseWeirdFloatingLogic.RemoveObjectFromContainedList(this);
            }
            base.RemoveMeFromGame(theGame);
        }
    }
}
