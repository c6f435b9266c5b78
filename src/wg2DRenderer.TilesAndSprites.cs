/*
 * Draws sprites, terrain tiles and debug text for the 2D renderer, converting between world tile
 * coordinates and screen pixels through the per-frame camera position (fXScreenPosThisFrame,
 * fYScreenPosThisFrame) and tile size. Most draw methods fill the shared fields screenPosRect and
 * textureRect as scratch rectangles before each spriteBatch.Draw, so their contents change on
 * every call and helpers called mid-draw can overwrite them. A sprite with a fancyShader makes the
 * method end the running sprite batch, restart it with that effect, draw, and end it again to
 * return to a plain batch. The per-sprite draws expect a batch the caller has already begun, while
 * DrawBigFillBar and DebugDrawRoomIDsToScreen begin and end their own. Terrain is drawn either as
 * a whole tile by DrawTerrainTileToLocation, which also reports which neighbours are explored, or
 * as four 32-pixel quadrants per tile by DrawIndividualTerrainTile.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Steamworks;

using dm2DRenderer = DungeonMans.wg2DRenderer;
using dmGame = DungeonMans.dmGame;
using dmUtilities = DungeonMans.dmUtilities;
using wgWorldData = DungeonMans.wgWorldData;
using LocValue = DungeonMans.LocValue;
using dmSprite = DungeonMans.dmSprite;

/// <summary>
/// Callback type for code that receives a single sprite.
/// </summary>
public delegate void SpriteCallBack(dmSprite theSprite);

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        #region Tile-Wide Draw Functions
        /// <summary>
        /// Draws a sprite anchored to a map tile: it is centred horizontally on the 64-pixel tile
        /// and its bottom sits on the tile's bottom edge. iTexture is the texture used when the
        /// sprite has no texture ID of its own. iXVariance steps the source frame right by whole
        /// sprite widths. depthLayer sorts the main draw, while the gold glow uses
        /// fForcedDrawSortValue.
        /// </summary>
        void DrawTile(int iTexture, dmSprite sprite, int xLocation, int yLocation, int xPixelOffset, int yPixelOffset, 
                      int iXVariance, bool bReversed, Color tintColor, float depthLayer, bool bUseEdgeShader, float rotationRads, bool bSuperGoldGlowy)
        {
            // A SpriteBatch applies one effect to its whole batch, so a sprite with its own shader
            // needs a batch begun with that effect. The batch is restarted only when this effect
            // isn't already the active one.
            if (sprite.fancyShader != null)
            {
                if (sprite.fancyShader != currentSpriteBatchFX)
                {
                    EndSpriteBatch();
                    BeginSpriteBatchEdge(sprite.fancyShader);
                }
                sprite.ApplyShaderParameters();

                // Puts the mask texture in sampler slot 1 so the effect can read it alongside the
                // sprite texture that SpriteBatch binds to slot 0.
                dmUtilities.theGame.GraphicsDevice.Textures[1] = chickenMaskTexture;

                sprite.fancyShader.CurrentTechnique.Passes[0].Apply();
            }

            // World tile to pixel: tile 12 with the camera at 10.5 and 64-pixel tiles gives (1.5 *
            // 64) = 96, plus the pixel offset.
            int xPos = (int)((xLocation - fXScreenPosThisFrame) * fTileSizeThisFrame) + xPixelOffset;
            int yPos = (int)((yLocation - fYScreenPosThisFrame) * fTileSizeThisFrame) + yPixelOffset;
            ///Set up drawing rectangle...
            screenPosRect.X = xPos + 32 - sprite.ScreenWidth/2; //Sprite is 1.5 tile wide, and is half to the right...
            // With a ScreenWidth of 96, X becomes xPos - 16, so the sprite spans xPos-16 to
            // xPos+80 around the 64-pixel tile. With a ScreenHeight of 128, Y becomes yPos - 64,
            // so the sprite rises one tile above its own tile.
            screenPosRect.Y = yPos + 64 - sprite.ScreenHeight;           //Sprite is 2 tiles tall, and the bottom aligns to the bottom of the tile

            screenPosRect.Width = sprite.ScreenWidth;
            screenPosRect.Height = sprite.ScreenHeight;

            ///Set up texture picking rectangle...   
            textureRect.X = sprite.xLoc;
            textureRect.Y = sprite.yLoc;
            // Variance picks a neighbouring frame on the same sheet row: variance 2 with a
            // 32-pixel sprite moves the source 64 pixels right.
            textureRect.X += (iXVariance * sprite.Width);
            textureRect.Width = sprite.Width;
            textureRect.Height = sprite.Height;

            // Animation offsets are added after the variance step, so both shift the same base
            // frame.
            textureRect.X += sprite.xAnimLoc;
            textureRect.Y += sprite.yAnimLoc;

            // Mirroring is expressed in the source rectangle itself. X moves to the right edge and
            // the width turns negative, so X 100 and width 32 become X 132 and width -32. The Draw
            // calls below pass SpriteEffects.None.
            if (bReversed == true)
            {
                textureRect.X = textureRect.X + textureRect.Width;
                textureRect.Width = -textureRect.Width;
            }

            int iTextureIDToUse = iTexture;

            // The sprite's own texture ID takes precedence whenever it is zero or more, and
            // iTexture is used only when it is -1 or less.
            if (sprite.iTextureID > -1)
            {
                iTextureIDToUse = sprite.iTextureID;
            }
            

            Color drawColor = tintColor;
            // While a menu is up, this fixed tint replaces tintColor for the sprite draws, but the
            // edge shader below still reads tintColor.
            if (bMenuActive)
            {
                drawColor = new Color(224, 168, 148, 255);
            }

            Vector2 origin = Vector2.Zero;
            // With rotation, the origin is half the destination size and the destination moves
            // right and down by the same half. The pivot then lies at the sprite's middle instead
            // of its top-left corner. The origin's X is negated for reversed sprites to match the
            // negative source width.
            if (rotationRads != 0)
            {
                origin = new Vector2(screenPosRect.Width / 2, screenPosRect.Height / 2);
                if (bReversed)
                {
                    origin.X *= -1;
                }
                screenPosRect.X += screenPosRect.Width / 2;
                screenPosRect.Y += screenPosRect.Height / 2;
            }

            // The wavy effect redraws the sprite as one-pixel-high rows and pushes each row
            // sideways. The first row is drawn before any shift is applied, and the unconditional
            // Draw after this block draws once more with the one-row rectangles left here.
            if (fDrawWithWaveyTiems > 0)
            {
                int iSavedTextureHeight = textureRect.Height;
                int iSavedTextureY = textureRect.Y;

                int iSavedX = screenPosRect.X;
                int iSavedY = screenPosRect.Y;
                // Each screen row advances the source row by a matching fraction. With a screen
                // height of 128 and a texture height of 64, each row moves half a texel, and the
                // int cast makes pairs of screen rows share one source row.
                float waveOffset = 1.0f / (screenPosRect.Height);
                float texOffset = 0;
                screenPosRect.Height = 1;
                textureRect.Height = 1;

                int groovyMixerMultiplier = 1;
                // The per-row time starts at fDrawWithWaveyTiems - 10 and grows by 10 over
                // sprite.Height rows, clamped at 0. With a value of 12 and a Height of 64, row 32
                // gets 2 + 5 = 7. The loop counts ScreenHeight rows, so this ratio passes 1 when
                // ScreenHeight exceeds Height.
                for (int i=0;i<sprite.ScreenHeight;i++)
                {
                    float fOffsetTiem = fDrawWithWaveyTiems - 10.0f;
                    fOffsetTiem += 10.0f * ((float)i / sprite.Height);
                    if(fOffsetTiem < 0)
                    {
                        fOffsetTiem = 0;
                    }

                    spriteBatch.Draw(texturesByID[iTextureIDToUse].Texture, screenPosRect, textureRect, drawColor,rotationRads,origin, SpriteEffects.None, depthLayer);

                    screenPosRect.Y = iSavedY + i;

                    texOffset += waveOffset;
                    textureRect.Y = iSavedTextureY + (int)(texOffset * iSavedTextureHeight);

                    // Below 3, a row sways on a sine wave of 72-pixel amplitude, one full cycle as
                    // the time goes from 0 to 3. From 3 up, it is thrown out by the cube times 16,
                    // so a time of 7 gives 343 * 16 = 5488 pixels.
                    if(fOffsetTiem < 3.0f)
                    {
                        screenPosRect.X = iSavedX + (int)(Math.Sin((fOffsetTiem/3.0f)*6.28f)*groovyMixerMultiplier*72);
                    }
                    else
                    {
                        screenPosRect.X = iSavedX + (int)(fOffsetTiem*fOffsetTiem*fOffsetTiem * groovyMixerMultiplier * 16);
                    }
                    
                    // The sign flips every row, so neighbouring rows move in opposite directions.
                    groovyMixerMultiplier *= -1;
                }
            }
            else if (bDrawWithSubmergeGradient)
            {
                // Submerging drops the bottom 32 pixels of both rectangles and draws the rest
                // normally. The rows just below are then drawn one at a time, fading out.
                screenPosRect.Height -= 32;
                textureRect.Height -= 32;
                spriteBatch.Draw(texturesByID[iTextureIDToUse].Texture, screenPosRect, textureRect, drawColor, rotationRads, origin, SpriteEffects.None, depthLayer);

                // Both rectangles move to the first row below the part just drawn, so source and
                // screen stay aligned row for row.
                textureRect.Y += textureRect.Height;
                screenPosRect.Y += screenPosRect.Height;

                textureRect.Height = 1;
                screenPosRect.Height = 1;

                Color saveColor = drawColor;

                // The gradient runs 0.875, 0.75 and on down to 0.0 in exact binary steps, which is
                // eight rows. Only 8 of the 32 trimmed rows are drawn.
                for(float gradient = 0.875f; gradient >= 0.0f; gradient -= 0.125f)
                {
                    drawColor = saveColor;
                    // All four channels are scaled, alpha included: R 200 at gradient 0.5 becomes
                    // 100, and the last row at 0.0 is fully transparent black.
                    drawColor.R = (byte)((float)drawColor.R * gradient);
                    drawColor.G = (byte)((float)drawColor.G * gradient);
                    drawColor.B = (byte)((float)drawColor.B * gradient);
                    drawColor.A = (byte)((float)drawColor.A * gradient);
                    spriteBatch.Draw(texturesByID[iTextureIDToUse].Texture, screenPosRect, textureRect, drawColor, rotationRads, origin, SpriteEffects.None, depthLayer);

                    textureRect.Y += 1;
                    screenPosRect.Y += 1;

                }

            }

            if(bUseEdgeShader)
            {
                // An exact Cyan tint selects the ally outline shader and any other tint selects
                // the enemy one. The tint becomes the edge colour, and the window size is passed
                // as width and height before the pass is applied for the draw below.
                Effect usingEdgeShader = (tintColor == Color.Cyan) ? edgeShader_Ally : edgeShader_Enemy;
                usingEdgeShader.Parameters["edgeColor"].SetValue(tintColor.ToVector4()) ;
                usingEdgeShader.Parameters["width"].SetValue(fWindowXSize);
                usingEdgeShader.Parameters["height"].SetValue(fWindowYSize);
                usingEdgeShader.CurrentTechnique.Passes[0].Apply();
            }

		    // This is the main draw. After the wavy or submerge paths it uses the rectangles those
		    // paths left behind.
		    spriteBatch.Draw(texturesByID[iTextureIDToUse].Texture, screenPosRect, textureRect, drawColor, rotationRads, origin, SpriteEffects.None, depthLayer);

            // With a fancy shader, the batch is ended straight after this sprite and restarted
            // through EnableSpriteAlphaAndStartNewBatch. The next sprite therefore doesn't inherit
            // this effect, and the check above compares against whatever effect the new batch has.
            if (sprite.fancyShader != null)
            {
                EndSpriteBatch();
                EnableSpriteAlphaAndStartNewBatch(true);
            }

            // The glow helper reads textureRect and overwrites screenPosRect, so it must run after
            // the main draw. It is passed the final destination rectangle, rotation 0 and the
            // forced sort value rather than depthLayer.
            if (bSuperGoldGlowy == true)
            {
                DrawSpriteGlowyItemEffect(sprite, screenPosRect.X, screenPosRect.Y, screenPosRect.Width, screenPosRect.Height,
                                          bReversed, sprite.magicEffectDrawColor, 0,fForcedDrawSortValue,Vector2.Zero);
            }


            // textureRect is replaced with a 64x64 box region, which is why this debug outline
            // comes last.
            if(bShowDebugSpriteBorder == true)
            {
                textureRect = new Rectangle(0, 0, 64, 64);
                spriteBatch.Draw(m_blueDebugBox.Texture, screenPosRect, textureRect, drawColor, rotationRads, origin, SpriteEffects.None, depthLayer);
            }
        }
        #endregion

        #region map/ObjectCoordinates --> ObjectCoordinates

        public LocValue GetLocValueFromScreenCoordinates(Vector2 vScreenCoordinates)
        {
            // Both coordinates are truncated to whole pixels before the conversion.
            return GetLocValueFromScreenCoordinates((int)vScreenCoordinates.X, (int)vScreenCoordinates.Y);
        }

        /// <summary>
        /// This is the inverse of the world-to-pixel mapping. With the camera at 10.5 and 64-pixel
        /// tiles, pixel 96 gives 10.5 + 1.5 = 12. The int cast truncates toward zero, so a
        /// fractional -0.5 becomes tile 0, not -1.
        /// </summary>
        public LocValue GetLocValueFromScreenCoordinates(int xPixel, int yPixel)
        {
            float fXLoc = fXScreenPosThisFrame + xPixel / fTileSizeThisFrame;
            float fYLoc = fYScreenPosThisFrame + yPixel / fTileSizeThisFrame;

            return new LocValue((int)fXLoc, (int)fYLoc);
        }

        #endregion

        #region map/WorldCoordinates --> ObjectPos
        /// <summary>
        /// Unlike DrawTile, this overload doesn't centre the sprite or align its bottom. The
        /// sprite's top-left lands on the tile's top-left plus the offsets, at the given width and
        /// height.
        /// </summary>
        public void DrawSpriteToGameCoordinates(dmSprite sprite, int xLocation, int yLocation, int width, int height, bool bReversed, Color drawColor, int xOffset = 0, int yOffset = 0)
        {
            int xPos = (int)((xLocation - fXScreenPosThisFrame) * fTileSizeThisFrame) + xOffset;
            int yPos = (int)((yLocation - fYScreenPosThisFrame) * fTileSizeThisFrame) + yOffset;

            DrawSpriteToScreenCoordinates(sprite, xPos, yPos, width, height, bReversed, drawColor);
        }

        /// <summary>
        /// The float overload allows placement inside a tile: x 10.25 with the camera at 10 and
        /// 64-pixel tiles gives pixel 16.
        /// </summary>
        public void DrawSpriteToGameCoordinates(dmSprite sprite, float xLocation, float yLocation, int width, int height, bool bReversed, Color drawColor, int xOffset = 0, int yOffset = 0)
        {
            int xPos = (int)((xLocation - fXScreenPosThisFrame) * fTileSizeThisFrame) + xOffset;
            int yPos = (int)((yLocation - fYScreenPosThisFrame) * fTileSizeThisFrame) + yOffset;

            DrawSpriteToScreenCoordinates(sprite, xPos, yPos, width, height, bReversed, drawColor);
        }
        #endregion

        /// <summary>
        /// This overload takes the colour before the reversed flag, unlike the int overloads.
        /// </summary>
        public void DrawSpriteToScreenCoordinates(dmSprite sprite, Rectangle position, Color color, bool bReversed = false, float fRotationDegress = 0)
        {
            DrawSpriteToScreenCoordinates(sprite, position.X, position.Y, position.Width, position.Height, bReversed, color, fRotationDegress);
        }

        #region objectPos --> ObjectPos
        /// <summary>
        /// When drawBorder is set, a 2-pixel white outline is drawn around the destination after
        /// the sprite.
        /// </summary>
        public void DrawSpriteToScreenCoordinates(dmSprite sprite, int xLoc, int yLoc, int width, int height, bool bReversed = false, bool drawBorder = false)
        {
            DrawSpriteToScreenCoordinates(sprite, xLoc, yLoc, width, height, bReversed, Color.White, 0);
            if (drawBorder)
                DrawRectangle(new Rectangle(xLoc, yLoc, width, height), Color.White, 2);
        }

        public void DrawSpriteToScreenCoordinates(dmSprite sprite, int xLoc, int yLoc, int width, int height, bool bReversed, Color drawColor)
        {
            DrawSpriteToScreenCoordinates(sprite, xLoc, yLoc, width, height, bReversed, drawColor, 0);
        }

        /// <summary>
        /// Rotation is converted to radians with 6.28 per turn, so 90 degrees gives 1.57. The
        /// origin stays at the top-left, so rotation pivots on the destination's corner.
        /// </summary>
        public void DrawSpriteToScreenCoordinates(dmSprite sprite, int xLoc, int yLoc, int width, int height, bool bReversed, Color drawColor, float fRotationDegrees)
        {
            float fRotationRadians = fRotationDegrees / 360.0f * 6.28f;
            float drawDepth;
            Vector2 origin = new Vector2(0, 0);


            // textureRect must be filled before the glow helper runs, because that helper draws
            // from it.
            textureRect.X = sprite.xLoc;
            textureRect.Y = sprite.yLoc;
            textureRect.Width = sprite.Width;
            textureRect.Height = sprite.Height;

            textureRect.X += sprite.xAnimLoc;
            textureRect.Y += sprite.yAnimLoc;

            if (bReversed == true)
            {
                textureRect.X += sprite.Width;
                textureRect.Width = -textureRect.Width;
            }

            // A forced sort value, when switched on, overrides the sprite's own drawSort.
            drawDepth = bUseForcedDrawSortValue ? fForcedDrawSortValue : sprite.drawSort;

            // The glow is drawn before the sprite only when the magic colour is not white and has
            // some alpha. The helper overwrites screenPosRect, which is why the destination is
            // filled after it.
            if (sprite.magicEffectDrawColor != Color.White && sprite.magicEffectDrawColor.A > 0)
            {
                DrawSpriteGlowyItemEffect(sprite, xLoc, yLoc, width, height, bReversed, sprite.magicEffectDrawColor, fRotationRadians, drawDepth, origin);
            }

            screenPosRect.X = xLoc;
            screenPosRect.Y = yLoc;
            screenPosRect.Width = width;
            screenPosRect.Height = height;

            if (sprite.fancyShader != null)
            {
                if (sprite.fancyShader != currentSpriteBatchFX)
                {
                    EndSpriteBatch();
                    BeginSpriteBatchEdge(sprite.fancyShader);
                }
                sprite.ApplyShaderParameters();

                dmUtilities.theGame.GraphicsDevice.Textures[1] = chickenMaskTexture;

                sprite.fancyShader.CurrentTechnique.Passes[0].Apply();
            }
            // This path only trims the bottom 32 pixels and has none of the fading rows that
            // DrawTile adds.
            if(bDrawWithSubmergeGradient)
            {
                screenPosRect.Height -= 32;
                textureRect.Height -= 32;
                spriteBatch.Draw(texturesByID[sprite.iTextureID].Texture, screenPosRect, textureRect, drawColor, fRotationRadians, origin, SpriteEffects.None, drawDepth);
            }
            else
            {
                spriteBatch.Draw(texturesByID[sprite.iTextureID].Texture, screenPosRect, textureRect, drawColor, fRotationRadians, origin, SpriteEffects.None, drawDepth);
            }

            if (bShowDebugSpriteBorder == true)
            {
                textureRect = new Rectangle(0, 0, 64, 64);
                spriteBatch.Draw(m_blueDebugBox.Texture, screenPosRect, textureRect, drawColor, fRotationRadians, origin, SpriteEffects.None, drawDepth);
            }
            // The plain batch is restored with BeginSpriteBatch, whereas DrawTile restarts through
            // EnableSpriteAlphaAndStartNewBatch.
            if (sprite.fancyShader != null)
            {
                EndSpriteBatch();
                BeginSpriteBatch();
            }
        }

        /// <summary>
        /// Draws a tinted, pulsing copy of the sprite and then 2-pixel-wide vertical slices that
        /// drift upward over time. The slices are drawn twice, half a cycle apart. It reads
        /// textureRect as set by the caller, and the sparkle layers use sort values 0.1 and 0.5
        /// above drawSortValue.
        /// </summary>
        public void DrawSpriteGlowyItemEffect(dmSprite sprite, int xLoc, int yLoc, int width, int height, bool bReversed, Microsoft.Xna.Framework.Color magicEffectColor, float fRotationRads, float drawSortValue, Microsoft.Xna.Framework.Vector2 origin)
        {
            //Every once in a while, this object has a "sparkly" effect happen.
            float magicSparkleTimer = (float)(Math.Sin(theGame.iEnvironmentTicks * 0.25f * 2 * Math.PI));
            screenPosRect.X = xLoc;
            screenPosRect.Y = yLoc;
            screenPosRect.Width = width;
            screenPosRect.Height = height;

            //Draw "sparkly effect above the item.


            Color saveColor = sprite.magicEffectDrawColor;
            // Alpha swings around 128 with the sine of the environment ticks. A timer of 0.5 gives
            // 128 + 32 = 160.
            saveColor.A = (byte)(128 + (byte)(64 * magicSparkleTimer));
            

            spriteBatch.Draw(texturesByID[sprite.iTextureID].Texture, screenPosRect, textureRect, saveColor, fRotationRads, origin, SpriteEffects.None, drawSortValue + 0.1f);


            int segmentXLoc = textureRect.X;
            Rectangle textureSegment = textureRect;

            int _width = 2;

            // There is one slice per 2 pixels of destination width, so a width of 64 gives 32
            // slices.
            for (int i = 0; i < width; i += _width)
            {
                // Shift binds looser than multiply, so this is (i * i) << 2 = 4i²: i 10 gives 400,
                // whose log10 of about 2.6 subtracts 260 in the next line.
                int xOffsetInSegment = i * i << 2;  //parabolic with multiplier.
                // A term rising 24 per second, minus the log term, made non-negative. The % 16
                // below turns it into a 0 to 15 pixel lift that cycles.
                int _yPosOffset = (int)(theGame.dTotalGameSeconds * 24) - (int)(System.Math.Log((xOffsetInSegment), 10) * 100);
                _yPosOffset = System.Math.Abs(_yPosOffset);

                screenPosRect.Y = yLoc - 1 - _yPosOffset % 16;
                screenPosRect.Width = _width;
                // Integer division: the height grows by 1 only when alpha is exactly 255.
                screenPosRect.Height = height + saveColor.A / 255;
                textureSegment.Width = _width;


                // Source slices follow the destination proportionally. At i 32 of width 64, with a
                // 32-pixel source, the slice starts 16 pixels in. A negative width from reversal
                // steps leftward instead.
                textureSegment.X = segmentXLoc + (int)((float)i / (float)width * textureRect.Width);


                // X advances before the draw, so the first slice sits at xLoc + 2.
                screenPosRect.X += _width;
                spriteBatch.Draw(texturesByID[sprite.iTextureID].Texture, screenPosRect, textureSegment, saveColor, fRotationRads, origin, SpriteEffects.None, drawSortValue + 0.5f);

                // The second copy uses the lift shifted by 8 and doubled. With an offset of 20,
                // the first copy sits at yLoc - 5 and the second at yLoc - 25.
                screenPosRect.Y = yLoc - 1 - 2 * ((_yPosOffset + 8) % 16);
                spriteBatch.Draw(texturesByID[sprite.iTextureID].Texture, screenPosRect, textureSegment, saveColor, fRotationRads, origin, SpriteEffects.None, drawSortValue + 0.5f);
            }
        }


        /// <summary>
        /// Begins and ends its own batch, so it must be called while no other batch is active. The
        /// texture holds the empty bar in its top 512x64 row and the filled bar in the next 64
        /// rows.
        /// </summary>
        public void DrawBigFillBar(Rectangle screenPositionRect, float fPercentFull)
        {
            //Draw background image
            spriteBatch.Begin();
            Texture2D texture = GetTextureByName("textures/fillbar_gray").Texture;
            Rectangle renderRectangle = new Rectangle(0, 0, 512, 64);         //offset from (0,0) to (512,64)
            spriteBatch.Draw(texture, screenPositionRect, renderRectangle, Color.White);     //Draw this imeage.

            //draw "fill bar" part of image
            int fillWidth = (int)(512 * fPercentFull);
            // Source and screen widths are scaled by the same fraction so the fill isn't stretched
            // relative to the background. At 0.25 on a 400-pixel bar, 128 source pixels fill 100
            // screen pixels.
            int screenFillWidth = (int)(screenPositionRect.Width * fPercentFull);
            Rectangle changedScreenRect = new Rectangle(screenPositionRect.X, screenPositionRect.Y, screenFillWidth, screenPositionRect.Height);
            renderRectangle = new Rectangle(0, 64, fillWidth, 64);
            spriteBatch.Draw(texture, changedScreenRect, renderRectangle, Color.White);

            spriteBatch.End();
            
        }

        /// <summary>
        /// Places an effect sprite at a fractional world position, using a fixed 64 pixels per tile
        /// rather than fTileSizeThisFrame. It mirrors through SpriteEffects.FlipHorizontally
        /// instead of a negative source width.
        /// </summary>
        public void DrawEffectInWorld(dmSprite sprite,float xWorldLoc, float yWorldLoc, int width, int height,
                                      double rotation, Microsoft.Xna.Framework.Color drawColor,
                                      int iSpriteXVariance, bool bReversed, bool bAllowDrawingInAnyDirection)
        {
            bAllowDrawingInAnyDirection = true;
            // World 12.25 with the camera at 10 gives pixel 144.
            screenPosRect.X = (int)((xWorldLoc - fXScreenPosThisFrame) * 64);
            screenPosRect.Y = (int)((yWorldLoc - fYScreenPosThisFrame) * 64);

            screenPosRect.Width = width;
            screenPosRect.Height = height;

            // The origin is the centre of the source frame, and the destination is shifted by the
            // same amount so rotation turns the effect about its middle.
            Vector2 origin = new Vector2(sprite.Width / 2, sprite.Height / 2);

            screenPosRect.X += (int)origin.X;
            screenPosRect.Y += (int)origin.Y;

            textureRect.X = sprite.xLoc;
            textureRect.Y = sprite.yLoc;
            textureRect.X += (iSpriteXVariance * sprite.Width);

            textureRect.Width = sprite.Width;
            textureRect.Height = sprite.Height;

            textureRect.X += sprite.xAnimLoc;
            textureRect.Y += sprite.yAnimLoc;

            SpriteEffects _mirrorImageSpriteEffect = (bReversed == true) ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

            // As elsewhere, a forced sort value overrides the sprite's own drawSort.
            float drawSortValue = sprite.drawSort;
            if (bUseForcedDrawSortValue == true)
            {
                drawSortValue = fForcedDrawSortValue;
            }

            // A null texture for the ID falls back to the missing-texture image and logs the
            // sprite's name and ID. Nothing is logged when the entry exists and holds a texture.
            Texture2D textureToDraw = texturesByID[sprite.iTextureID].Texture;
            if(textureToDraw == null)
            {
                textureToDraw = missingTexture.Texture;
                dmUtilities.LogError("Sprite '" + sprite.Name + "' has texture ID (" + sprite.iTextureID.ToString() + ") and there's no texture for that.");
            }

		    spriteBatch.Draw(textureToDraw, screenPosRect, textureRect, drawColor, (float)rotation, origin, _mirrorImageSpriteEffect, drawSortValue);
            if(bShowDebugSpriteBorder == true)
            {
                textureRect = new Rectangle(0, 0, 64, 64);
                spriteBatch.Draw(m_blueDebugBox.Texture, screenPosRect, textureRect, drawColor, (float)rotation, origin, SpriteEffects.None, drawSortValue);
            }
        }


         #endregion

        #region dungeon
 
              
        /// <summary>
        /// Overlays per-tile debug numbers in its own batch. Visible tiles are walked column by
        /// column from the camera's truncated tile, drawing only explored tiles that aren't border
        /// tiles.
        /// </summary>
        public void DebugDrawRoomIDsToScreen(wgWorldData theWorld, dmGame theGame)
        {
            spriteBatch.Begin();

            /// first determine, starting from the tile in the upper left hand corner, 
            /// where, in screen coordinates, we actually are..
            int xmapPos = (int)fXScreenPosThisFrame;
            int ymapPos = (int)fYScreenPosThisFrame;

            //Don't draw a room if it doesn't intersect with the view...
            int xMaxTilesToDraw = (int)(fWindowXSize / fTileSizeThisFrame) + 1;  //if the tile is 32 pixels, we need to draw almost two more rows  to cover the border...
            // The loops below use <=, so a 1280-pixel window with 64-pixel tiles gives 20 + 1 and
            // covers 22 columns, enough for a partly scrolled edge.
            int yMaxTilesToDraw = (int)(fWindowYSize / fTileSizeThisFrame) + 1;  //if the tile is 32 pixels, we need to draw almost two more rows  to cover the border...

            // The fractional camera offset pulls the first column left: a camera at 10.25 with
            // 64-pixel tiles starts at column 10, drawn at x -16.
            float fdxScreenPos = (float)(fTileSizeThisFrame * (fXScreenPosThisFrame - xmapPos));
            float fdyScreenPos = (float)(fTileSizeThisFrame * (fYScreenPosThisFrame - ymapPos));

            float fXDrawStart = 0.0f - fdxScreenPos;
            float fYDrawStart = 0.0f - fdyScreenPos;

            float fYCurrDrawPos = fYDrawStart;

            int xWorldPos;
            int yWorldPos;

            for (xWorldPos = xmapPos; xWorldPos <= (xmapPos + xMaxTilesToDraw); xWorldPos++)
            {
                // Columns left of the world are skipped but still advance the draw position, so
                // later columns keep their screen place.
                if (xWorldPos < 0)
                {
                    fXDrawStart += fTileSizeThisFrame;
                }
                else
                {
                    for (yWorldPos = ymapPos; yWorldPos <= (ymapPos + yMaxTilesToDraw); yWorldPos++)
                    {
                        WorldTile currentTile = theWorld.GetTile(xWorldPos, yWorldPos);

                        //Check to see if this tile should be drawn at all..
                        if ((currentTile != null) &&
                            (currentTile.bExplored) &&
                            (currentTile.bBorderTile == false))
                        {
                            screenPosRect.X = (int)fXDrawStart;
                            screenPosRect.Y = (int)fYCurrDrawPos;
                            screenPosRect.Height = screenPosRect.Width = (int)fTileSizeThisFrame;
                            Vector2 textPos = new Vector2(screenPosRect.Left, screenPosRect.Top);
                            // The room ID and wilderness text both start at the tile's top-left,
                            // and the depth value is drawn 16 pixels lower.
                            if (theGame.bDebugShowTileRoomID == true)
                            {
                                this.DrawString(currentTile.iOwningRoom.ToString(), textPos, Color.White);
                            }
                            if (theGame.bDebugShowTileRoomDepth == true)
                            {
                                textPos.Y += 16;

                                this.DrawString((currentTile.iDepthFromCenter.ToString()), textPos, Color.HotPink);
                            }
                            if (theGame.bDebugShowTileWilderness == true)
                            {
                                string rank = currentTile.iWildernessRank.ToString();
                                string lparen = "^o(";
                                string threat = theWorld.DetermineThreatFromLocation(currentTile.Location).ToString();

                                // The wilderness rank is followed by the threat at this location
                                // in parentheses, wrapped in the markup strings passed to
                                // DrawString.
                                string rankIngameValue = rank + lparen + threat + ")^7";
                                this.DrawString(rankIngameValue, textPos, Color.White);
                            }


                        }
                        fYCurrDrawPos += fTileSizeThisFrame;
                    }
                    // The row position resets for each new column.
                    fYCurrDrawPos = fYDrawStart;
                    fXDrawStart += fTileSizeThisFrame;
                }
            }

            spriteBatch.End();
        }

        #endregion

        #region game/terrain --> screen

        /// <summary>
        /// If a tile is pathed out, it'll return -1.  Otherwise, it'll be drawn, and will return the magic number or 
        /// pathed data, if any applies, to specify where convex structures are attached to the terrain.
        /// </summary>
        /// <param name="currentTile"></param>
        /// <param name="xPixelPos"></param>
        /// <param name="yPixelPos"></param>
        /// <returns></returns>
        public int DrawTerrainTileToLocation(WorldTile currentTile, int xPixelPos, int yPixelPos, int size)
        {
            // Not forced to the front, so the tile sorts at 0.9 unless a forced sort value is on.
            return DrawTerrainTileToLocation(currentTile, xPixelPos, yPixelPos, size, false);
        }

        /// <summary>
        /// Throws on a null tile. It returns -1 when nothing is drawn. Otherwise it returns 0 for
        /// no neighbour data, 1 to 15 as a bitmask of explored even-direction neighbours, or 100
        /// plus the last explored odd direction.
        /// </summary>
        public int DrawTerrainTileToLocation(WorldTile currentTile, int xPixelPos, int yPixelPos, int size, bool bForceToFront)
        {
            int extraBitrate = 0;
            if(currentTile == null)
            {
                throw new Exception("Null tile passed into DrawTerrain");
            }

            bool bShouldDraw = false;
            // A tile qualifies on its own if it is explored, seen by the hero, or lit.
            if (currentTile.bExplored || currentTile.bHasHeroLOS || currentTile.bIsLit)
            {
                bShouldDraw = true;
            }

            bool bShouldUseCheckeredTile = false;

            //look around this tile.
            if (bShouldDraw == false && currentTile.bIsInOverworld == true)
            {
                // Only unseen overworld tiles look at neighbours. Directions 0, 2, 4 and 6 map to
                // bits 1, 2, 4 and 8, so explored neighbours at 0 and 4 give 5 and a checkered
                // draw.
                int iCurrBit = 1;

                for (int i = 0; i < 7; i += 2)
                {
                    WorldTile neighbor = theGame.theCurrentLevel.GetTileNeighbor(currentTile, i);

                    if (neighbor != null)
                    {
                        if (neighbor.bExplored == true)
                        {
                            bShouldDraw = true;
                            bShouldUseCheckeredTile = true;
                            extraBitrate |= iCurrBit;
                        }
                    }
                    iCurrBit <<= 1;
                }

                if (bShouldUseCheckeredTile == false)
                {
                    iCurrBit = 1;

                    // If no even-direction neighbour is explored, the odd directions 1, 3, 5 and 7
                    // are checked. The last explored one is stored as a plain index, so explored 3
                    // and 7 give 7, which then becomes 107.
                    for (int i = 1; i <= 7; i += 2)
                    {
                        WorldTile neighbor = theGame.theCurrentLevel.GetTileNeighbor(currentTile, i);

                        if (neighbor != null)
                        {
                            if (neighbor.bExplored == true)
                            {
                                //a hack.
                                extraBitrate = i;

                            }
                        }
                        iCurrBit <<= 1;
                    }
                    if (extraBitrate > 0)
                    {
                        extraBitrate += 100;
                        bShouldDraw = true;
                    }

                }
            }

            if (bShouldDraw == true)
            {
                if (currentTile.bIsInOverworld)
                {
                    // Overworld tiles are always drawn white.
                    currentTile.tintColor = Color.White;
                }
                else if (currentTile.tintColor != Color.Pink || currentTile.tintColor != Color.Blue)
                {
                    if (bShouldUseCheckeredTile)
                    {
                        currentTile.tintColor = Color.DarkGray;
                    }
                    else if(!currentTile.bExplored)
                    {
                        // A non-overworld tile that reached this point without being explored is
                        // lit or in view, and is drawn black.
                        currentTile.tintColor = Color.Black;
                    }
                    else if (currentTile.bIsLit || currentTile.bHasHeroLOS)
                    {
                        currentTile.tintColor = Color.White;
                    }
                    else
                    {
                        currentTile.tintColor = Color.White;
                    }
                }

                // Border tiles skip drawing but still return their neighbour value. The 64x64
                // source cell at texCoords is scaled to size.
                if (currentTile.bBorderTile == false)
                {
                    screenPosRect.X = xPixelPos;
                    screenPosRect.Y = yPixelPos;
                    screenPosRect.Width = screenPosRect.Height = size;

                    textureRect.X = currentTile.texCoords.X;
                    textureRect.Y = currentTile.texCoords.Y;
                    textureRect.Width = textureRect.Height = 64;

                     
                    
                    Color drawColor = currentTile.tintColor;
                    // A non-zero banner count replaces the tint with the banner colour.
                    if(currentTile.iBannerCount != 0)
                    {
                        drawColor = currentTile.bannerTintColor;
                    }

                    Vector2 origin = new Vector2(0, 0);

                    // Priority runs forced sort value first, then depth 0 when forced to the
                    // front, otherwise 0.9.
                    float drawSortValue = bUseForcedDrawSortValue ? fForcedDrawSortValue : (bForceToFront ? 0 : 0.9f);

                    try   //this is a hack.  We should really just get rid of textured terrain; sadly, for expedience we'll duplicate this design.
                    {
                        // A negative texture ID skips the terrain itself, but the pathfinding
                        // overlay below can still draw.
                        if (currentTile.iTextureID >= 0)
                        {
                            spriteBatch.Draw(texturesByID[currentTile.iTextureID].Texture, screenPosRect, textureRect, drawColor,
                                0.0f, origin, SpriteEffects.None, drawSortValue);
                        }
                        // Debug overlay: tiles both in the open list and closed get a
                        // half-transparent blue wash.
                        if (currentTile.bInOpenList && currentTile.bClosed)
                        {
                            spriteBatch.Draw(m_DebugTexture.Texture, screenPosRect, textureRect, new Microsoft.Xna.Framework.Color(64, 64, 255, 128), 0.0f, origin, SpriteEffects.None, drawSortValue);
                        }
                    }
                    catch
                    {
                        //resizing the screen can sometimes mess up the shader...
                        for (int i = 0; i < 16; i++)
                        {
                            // Every one of the 16 sampler slots is reset inside its own try, so a
                            // failing slot doesn't stop the rest. The tile that failed is not
                            // redrawn in this call.
                            try
                            {
                                graphics.GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
                            }
                            catch
                            {
                            }
                        }
                        graphics.ApplyChanges();
                    }
                }

                return extraBitrate;
            }
            return -1;
        }

        public Vector2 GetCameraPosition()
        {
            // Returns the camera fields, which are separate from the per-frame screen position
            // used for drawing.
            return new Vector2(fCameraXPosition, fCameraYPosition);
        }

        #endregion

        
        /// <summary>
        /// Draws overlay terrain for one tile as four 32x32 quadrants shifted half a tile right and
        /// down, so they straddle this tile and its right, lower-right and lower neighbours. It
        /// returns early for a missing tile or missing render data.
        /// </summary>
        public void DrawIndividualTerrainTile(int iTileNum, wgWorldData theWorld, int xPixelPos, int yPixelPos)
        {
            worldRenderTile currTile = theWorld.renderTileData[iTileNum];
            WorldTile tile = theWorld.GetTile(iTileNum);

            bool bOverworld = theGame.dungeonMans.bIsInOverworld;

            if (tile == null)
            {
                return;
            }

            // Cymero mode draws a floor tile when it can, otherwise a wall. Normal terrain drawing
            // continues after that.
            if (theGame.bCymeroMode == true && tile.iTerrain != TerrainType.TT_NODRAW)
            {
                // In Cymero mode a wall is drawn only when the floor draw reports false, and the
                // normal terrain drawing still follows.
                if (DrawCymeroFloorTile(iTileNum, xPixelPos, yPixelPos) == false)
                {
                    DrawCymeroWallTile(iTileNum, xPixelPos, yPixelPos);
                }

            }

            if (currTile == null)
            {
                return;
            }

            Color unitBorderColor = EvlatroColor.Cyan;

            {
                // The target-range border pulses ±32 around cyan. A glow timer of 0.25 gives a
                // sine of about 1, or +32.
                float fadeByte = 32* (float)Math.Sin(theGame.dungeonMans.glowEffectTimer * 6.28f);
                unitBorderColor = new Color(EvlatroColor.Cyan.R + (int)fadeByte, EvlatroColor.Cyan.G + (int)fadeByte, EvlatroColor.Cyan.B + (int)fadeByte, 255);
            }
            {
                float brightnessToUse = 0.0f;
                int gatheredExplored = 0;


                int wallsToDraw = 0;

                WorldTile tilePlaceholder = theWorld.GetTile(iTileNum);



                // Neighbours come from row-major indices: +1 is right, +WorldSizeX is below, and
                // both together are below-right.
                WorldTile tileOne = theWorld.GetTile(iTileNum + 1);
                WorldTile tileTwo = theWorld.GetTile(iTileNum + 1 + theWorld.WorldSizeX);
                WorldTile tileThree = theWorld.GetTile(iTileNum + theWorld.WorldSizeX);

                bool bContainsPathed = false;

                int iCurrBitField = 0;

                int snowFlakeTexture = 0;

                if (tilePlaceholder != null)
                {
                    // Bits 1, 2, 4 and 8 stand for self, right, lower-right and lower. If self and
                    // lower are in view, iCurrBitField becomes 1 | 8 = 9.
                    iCurrBitField |= tilePlaceholder.bHasHeroLOS ? 1 : 0;
                    gatheredExplored |= tilePlaceholder.bExplored ? 1 : 0;
                    ++wallsToDraw;
                    brightnessToUse += tilePlaceholder.fBrightness;
                    if ((int)tilePlaceholder.pathTerrain != (int)TerrainType.TT_NONE)
                    {
                        bContainsPathed = true;
                    }

                    // Each non-null tile overwrites the snowflake value, so the last one present
                    // in the order self, right, lower-right, lower decides it.
                    snowFlakeTexture = tilePlaceholder.iSpecialSnowflakeTexture;
                }
                if (tileOne != null)
                {
                    iCurrBitField |= tileOne.bHasHeroLOS ? 2 : 0;
                    gatheredExplored |= tileOne.bExplored ? 2 : 0;
                    ++wallsToDraw;
                    brightnessToUse += tileOne.fBrightness;
                    if ((int)tileOne.pathTerrain != (int)TerrainType.TT_NONE)
                    {
                        bContainsPathed = true;
                    }

                    snowFlakeTexture = tileOne.iSpecialSnowflakeTexture;
                }
                if (tileTwo != null)
                {
                    iCurrBitField |= tileTwo.bHasHeroLOS ? 4 : 0;
                    gatheredExplored |= tileTwo.bExplored ? 4 : 0;
                    ++wallsToDraw;
                    brightnessToUse += tileTwo.fBrightness;
                    if ((int)tileTwo.pathTerrain != (int)TerrainType.TT_NONE)
                    {
                        bContainsPathed = true;
                    }

                    snowFlakeTexture = tileTwo.iSpecialSnowflakeTexture;
                }
                if (tileThree != null)
                {
                    iCurrBitField |= tileThree.bHasHeroLOS ? 8 : 0;
                    gatheredExplored |= tileThree.bExplored ? 8 : 0;
                    ++wallsToDraw;

                    brightnessToUse += tileThree.fBrightness;
                    if ((int)tileThree.pathTerrain != (int)TerrainType.TT_NONE)
                    {
                        bContainsPathed = true;
                    }

                    snowFlakeTexture = tileThree.iSpecialSnowflakeTexture;
                }





                // Outside the overworld, quadrants are drawn only when one of the four tiles has
                // path terrain. Otherwise only the target-range outline is drawn, then the method
                // returns.
                if (bOverworld ==false && bContainsPathed == false)
                {
                    if (theGame.listWorldTilesInTargetRange != null)
                    {
                        if (theGame.listWorldTilesInTargetRange.Contains(iTileNum))
                        {
                            this.DrawRectangle(new Rectangle(xPixelPos, yPixelPos, 64, 64), unitBorderColor, 1);
                        }
                    }
                    return;
                }

                // Averages over the tiles found, so 0.4 and 0.8 give 0.6. The next assignment sets
                // it to 1, so the brightness multiplications below leave colours unchanged.
                if (wallsToDraw != 0)
                {
                    brightnessToUse /= (float)wallsToDraw;
                }

                //dunno!
                brightnessToUse = 1;


                Color usedColor = Color.White;

                if (tile.iBannerCount > 0)
                {
                    usedColor = tile.bannerTintColor;
                }

                // Texture IDs are indexed by terrain type: the overworld table is used unless the
                // world has dungeon data.
                int[] vArchetypeTextures = overworldTerrainTextureIDs;

                dmDungeonData currDungeon = theWorld.GetAreaDungeonData();
                if (currDungeon != null)
                {
                    vArchetypeTextures = currDungeon.terrainTextureIDs;
                }


                for(int i=0;i<(int)TerrainType.TT_MAX;i++)
                {
                    if (theGame.dungeonMans.bIsInOverworld == true)
                    {
                        // Overworld tiles in the last column or last row get a TT_EXIT_WALL score
                        // of 15 in the stored render data, written again on each pass of the loop.
                        if((iTileNum % theGame.theCurrentLevel.WorldSizeX == theGame.theCurrentLevel.WorldSizeX - 1)||
                           (iTileNum / theGame.theCurrentLevel.WorldSizeX == theGame.theCurrentLevel.WorldSizeY - 1))
                        {
                            currTile.terrainScores[(int)TerrainType.TT_EXIT_WALL] = (char)15;
                        }
                    }
                    else
                    {
                        // In dungeons only pitfall and pit edge scores are drawn.
                        if(i != (int)TerrainType.TT_PITFALL && i != (int)TerrainType.TT_PIT_EDGE)
                        {
                            continue;
                        }
                    }
                    if (currTile.terrainScores[i] != 0)
                    {
                        if (i != (int)TerrainType.TT_MAGIC_SPINNER &&
                            i != (int)TerrainType.TT_NODRAW &&
                            i != (int)TerrainType.TT_GATE &&
                            i != (int)TerrainType.TT_SHRINE &&
                            i != (int)TerrainType.TT_TRAP)
                        {

                            // Terrain sorts at 0.999 by default. Stairs and fog use the forced
                            // sort value, exit edge uses 0.989, exit wall and switch use 0.979,
                            // and TT_SNOOPIN_FOR_BREAD uses 0.
                            float drawSort = .999f;
                            if (i == (int)TerrainType.TT_STAIRS || i == (int)TerrainType.TT_FOG)
                            {
                                drawSort = fForcedDrawSortValue;
                            }
                            else if (i == (int)TerrainType.TT_EXIT_EDGE)
                            {
                                drawSort = drawSort - 0.01f;
                            }
                            else if (i == (int)TerrainType.TT_EXIT_WALL)
                            {
                                drawSort = drawSort - 0.02f;
                            }
                            else if (i == (int)TerrainType.TT_SWITCH)
                            {
                                drawSort = drawSort - 0.02f;
                            }

                            if (i == (int)TerrainType.TT_SNOOPIN_FOR_BREAD)
                            {
                                drawSort = 0.0f;
                            }

                            Rectangle screenPosition = new Rectangle(xPixelPos + 32, yPixelPos + 32, 32, 32);
                            // A score selects a 64-pixel-wide source column, so score 3 starts at
                            // X 128. Zero scores were skipped above, so the column is never
                            // negative.
                            Rectangle textureRectangle = new Rectangle((((int)(currTile.terrainScores[i]) - 1) * 64), 0, 32, 32);
                            

                            if (bOverworld == true)
                            {
                                if (i == (int)TerrainType.TT_EXIT || i == (int)TerrainType.TT_EXIT_WALL)
                                {
                                    // Overworld exits take their texture row from the snowflake
                                    // value: 6 % 4 = 2 gives Y 128. Switches reuse the exit's
                                    // column at row 4, Y 256.
                                    textureRectangle.Y = 64 * (snowFlakeTexture % 4);
                                }
                                else if(i == (int)TerrainType.TT_SWITCH)
                                {
                                    textureRectangle = new Rectangle((((int)(currTile.terrainScores[(int)TerrainType.TT_EXIT]) - 1) * 64), 0, 32, 32);
                                    textureRectangle.Y = 64*4;
                                }
                            }
                            else if(theGame.theCurrentLevel.GetWorldArchetype() == "dmOutdoorGraveyard")
                            {
                                // In C#, ^ is XOR and + binds tighter, so this is X ^ (2 + Y) ^ 3.
                                // X 5 and Y 1 give 5 ^ 3 ^ 3 = 5, and 5 % 4 = 1, so Y 64.
                                textureRectangle.Y = 64 * ((tile.Location.X ^ 2 + tile.Location.Y ^ 3) % 4);

                            }

                            // Corners 1, 2, 4 and 8 line up with the bits gathered above, visiting
                            // top-left, top-right, bottom-right and bottom-left.
                            for (int iCorner = 1; iCorner < 16; iCorner *= 2)
                            {
                                bool bUseCheckeredFloor = false;
                                // usedColor is not reset between corners or terrain types, so the
                                // multiplications add up. With brightnessToUse at 1 they change
                                // nothing.
                                if ((iCurrBitField & iCorner) == 0)
                                {
                                    if ((gatheredExplored & iCorner) != 0)
                                    {
                                        if (bOverworld == true)
                                        {
                                            usedColor = Color.White;
                                        }
                                        else
                                        {
                                            usedColor *= brightnessToUse;
                                        }
                                    }
                                    else
                                    {
                                        bUseCheckeredFloor = true;
                                    }
                                }
                                else
                                {
                                    usedColor *= brightnessToUse;
                                }

                                if (bOverworld == false)
                                {
                                    bUseCheckeredFloor = false;
                                }

                                if (bUseCheckeredFloor == false || bOverworld == true)
                                {
                                    DrawTerrainTextureToScrenCoordinates(vArchetypeTextures[i],
                                        screenPosition,
                                        textureRectangle, drawSort,
                                        usedColor);
                                }

                                // Screen and source move together: right, then down, then left.
                                // This visits offsets (32,32), (64,32), (64,64) and (32,64) from
                                // the tile's top-left.
                                if (iCorner == 1)
                                {
                                    screenPosition.X += 32;
                                    textureRectangle.X += 32;
                                }
                                else if (iCorner == 2)
                                {
                                    screenPosition.Y += 32;
                                    textureRectangle.Y += 32;
                                }
                                else if (iCorner == 4)
                                {
                                    screenPosition.X -= 32;
                                    textureRectangle.X -= 32;
                                }
                            }
                        }
                    }
                }
                // The pulsing 1-pixel target-range outline goes over the terrain quadrants,
                // covering the tile's own 64x64 square.
                if(theGame.listWorldTilesInTargetRange != null)
                {
                    if(theGame.listWorldTilesInTargetRange.Contains(iTileNum))
                    {
                        this.DrawRectangle(new Rectangle(xPixelPos, yPixelPos, 64, 64), unitBorderColor,1);
                    }
                }
            }
        }
    }
}
