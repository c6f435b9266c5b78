/*
 * A piece of debris flies through world space with a decaying speed, falls under gravity, bounces
 * off the floor and walls, and then fades out. SetWorldLocAndImpetus starts it. Each Update moves
 * it, keeps it in the contained list of the tile it occupies, and switches it to fade mode once
 * its speed or bounce count runs out; it is removed three seconds after that.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmBouncyDebris : dmUpdateActor
    {
        /// <summary>
        /// Continuous position. The integer parts of X and Y give the tile Location, and Z is the
        /// height above the floor.
        /// </summary>
        public Vector3 vWorldBounceLocation;
        public Vector3 vBounceDirection;
        public float fBounceImpetus;
        public bool bActive;
        public float fFadeoutTimer;
        public bool bInFadeMode;
        public int iNumBounces;

        public dmBouncyDebris()
        {

        }
        public virtual void SetWorldLocAndImpetus(Vector3 vWorldLoc, float fSpeed, Vector3 vDir)
        {
            bActive = true;
            vWorldBounceLocation = vWorldLoc;
            vBounceDirection = vDir;
            fBounceImpetus = fSpeed;
            Location = new LocValue((int)vWorldLoc.X, (int)vWorldLoc.Y);

            // Picks a random sprite column offset of 0 to spriteXVariance frames, each 16 pixels
            // wide; with a variance of 3, the roll 1d4-1 gives 0, 16, 32 or 48.
            sprite.xLoc += dmUtilities.RollDice("1d"+((spriteXVariance+1).ToString()) + "-1") * 16;
        }

        public override void Update(dmGame theGame)
        {
            base.Update(theGame);
            if (bActive == false)
            {
                return;
            }
            if (bInFadeMode)
            {
                // Fade mode stops all motion, and the debris is removed once more than 3 seconds
                // have passed.
                fFadeoutTimer += (float)theGame.GameUpdateFrameDeltaTime;
                if (fFadeoutTimer > 3)
                {
                    RemoveMeFromGame(theGame);
                }
                return;
            }
            vWorldBounceLocation += vBounceDirection * fBounceImpetus * (float)theGame.GameUpdateFrameDeltaTime;

            float fDamp = 0.5f;

            // Each floor or wall bounce halves the speed, so a starting speed of 1.6 reaches 0.1
            // after four bounces and the debris starts fading.
            if (fBounceImpetus <= 0.1f)
            {
                bInFadeMode = true;
                return;
            }
            // Hitting the floor reflects the vertical motion and halves the speed.
            if (vWorldBounceLocation.Z <= 0)
            {
                vWorldBounceLocation.Z = 0;
                vBounceDirection.Z *= -1;
                fBounceImpetus *= fDamp;
            }
            LocValue headingTo = new LocValue((int)vWorldBounceLocation.X, (int)vWorldBounceLocation.Y);
            if (headingTo != Location)
            {
                bool bShouldRemove = false;
                // Crossing into a clipped or off-map tile removes the debris. A wall or sky tile
                // reflects each axis whose tile coordinate changed and keeps the debris in its
                // current tile. The fifth such bounce sends it into fade mode.
                if (DidGibHitWall(theGame, ref bShouldRemove) == true)
                {
                    if (bShouldRemove == true)
                    {
                        RemoveMeFromGame(theGame);
                        return;
                    }
                    if (headingTo.X != Location.X)
                    {
                        vBounceDirection.X *= -1;
                    }
                    if (headingTo.Y != Location.Y)
                    {
                        vBounceDirection.Y *= -1;
                    }
                    headingTo = Location;

                    fBounceImpetus *= fDamp;
                    ++iNumBounces;
                    if (iNumBounces >= 5)
                    {
                        bInFadeMode = true;
                        return;
                    }
                }
                wgWorldData theWorld = theGame.theCurrentLevel;

                WorldTile destinationTile = theWorld.GetTile(headingTo);
                WorldTile sourceTile = theWorld.GetTile(Location);
                // Moves the debris between the tiles' contained lists; when a wall bounce has
                // reset headingTo, source and destination are the same tile.
                sourceTile?.RemoveObjectFromContainedList(this);
                destinationTile.AddObjectToContainedList(this);
            }

            Location = headingTo;
            // Gravity lowers the vertical direction by 4.5 per second.
            vBounceDirection.Z -= (4.5f * (float)theGame.GameUpdateFrameDeltaTime);
        }

        /// <summary>
        /// Compares the tile under the continuous position with Location. It sets bShouldRemove for
        /// an off-map or clipped tile, and reports a hit for wall and sky tiles.
        /// </summary>
        protected bool DidGibHitWall(dmGame theGame, ref bool bShouldRemove)
        {
            LocValue destination = new LocValue((int)vWorldBounceLocation.X, (int)vWorldBounceLocation.Y);
            if (destination != Location)
            {
                WorldTile tileImHeadingTo = theGame.theCurrentLevel.GetTile(destination);
                if (tileImHeadingTo == null || (tileImHeadingTo.bClipped == true))
                {
                    bShouldRemove = true;
                    return true;
                }
                return (tileImHeadingTo.IsWall() == true || tileImHeadingTo.IsSky() == true);
            }
            return false;
        }
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            Color drawColor = Color.White;
            // Opacity falls linearly from 1 to 0 over the 3-second fade, for example 0.5 at 1.5
            // seconds.
            drawColor = drawColor * ((3 - fFadeoutTimer) / 3);


            // First draws the frame 16 pixels lower in the sprite sheet at floor level. It then
            // restores yLoc and draws the normal frame raised by half of the height Z.
            sprite.yLoc += 16;
            theRenderer.DrawSpriteToGameCoordinates(sprite, vWorldBounceLocation.X, vWorldBounceLocation.Y, 16, 16, false, drawColor, 0, 0);
            sprite.yLoc -= 16;
            theRenderer.DrawSpriteToGameCoordinates(sprite, vWorldBounceLocation.X, vWorldBounceLocation.Y - (vWorldBounceLocation.Z * 0.5f), 16, 16, false, drawColor, 0, 0);
        }

        public override void RemoveMeFromGame(dmGame theGame)
        {
            if (theGame.theCurrentLevel != null)
            {
                WorldTile tileStandingOn = theGame.theCurrentLevel.GetTile(Location);
                tileStandingOn?.RemoveObjectFromContainedList(this);
            }
            // Cleared so that any later Update returns at once.
            bActive = false;
            base.RemoveMeFromGame(theGame);
        }
        public override void PostCreateCleanup()
        {
            bDontSave = true;
            base.PostCreateCleanup();
        }
    }
}
