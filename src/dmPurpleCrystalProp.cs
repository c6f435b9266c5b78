/*
 * A crystal prop asks dmGazetteer on every Update whether it should glow and draws one of two base
 * frames to match. When it is glowing and the tile passes the visibility tests, a third frame is
 * drawn on top, tinted with a brightness that pulses with glowEffectTimer.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmPurpleCrystalProp : dmUpdateActor
    {
        public bool bCrystalActive;

        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);

            // Starts glowing until the first Update replaces the value with the dmGazetteer
            // result.
            bCrystalActive = true;
        }

        public override void Update(dmGame theGame)
        {
            base.Update(theGame);

            bCrystalActive = ShouldCrystalGlow();
        }

        public virtual bool ShouldCrystalGlow()
        {
            return dmGazetteer.ShouldThisCrystalBeGlowing(this);
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {

            if(bCrystalActive == false)
            {
                // xLoc picks the frame: 0 for the unlit crystal, 128 for the lit base, and 64 for
                // the glow overlay drawn later.
                sprite.xLoc = 0;
                base.DrawActor(theGame, theRenderer);
            }
            else
            {
                sprite.xLoc = 128;
                base.DrawActor(theGame, theRenderer);
                // glowing crystal, draw it
                // locate our entity and see if it's drawn. If so, draw this. 
                WorldTile theTile = theGame.theCurrentLevel.GetTile(Location);
                if (theTile == null)
                {
                    return;
                }

                // Debug mode or bDrawUnderFogOfWar skips the visibility tests; otherwise an
                // unexplored or unlit tile returns before the overlay is drawn.
                if (theGame.dungeonMans.bDebugMode == false && bDrawUnderFogOfWar == false)
                {
                    if (theTile.bExplored == false)
                    {
                        return;
                    }

                    if (theTile.bIsLit == false)
                    {
                        return;
                    }

                    if (theTile.bHasHeroLOS == false && theTile.IsWall() == false)
                    {
                        // there's something here
                        if (theTile.bIsLit == false || CanDrawInOutOfLOSAsMemory() == false)
                        {
                            return;
                        }
                    }
                }

                sprite.xLoc = 64;

                // update our glow key from the glow effect timer, which is ticked during each update
                byte c = (byte)(127.0f * Math.Sin(glowEffectTimer * 6.28f * 0.5f));
                c += 128;
                Color rColor = new Color(c, c, c, c);
                

                theRenderer.DrawSpriteToGameCoordinates(sprite, Location.X, Location.Y-1, sprite.Width, sprite.Height, false, rColor, 0, 0);
            }
        }
    }
}
