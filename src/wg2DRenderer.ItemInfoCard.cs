/*
 * Draws the current level's tile layers and the item information card through the shared
 * spriteBatch. Each of the three tile methods fetches a WorldTile and returns false when the tile
 * is not one it handles. Otherwise it issues one or two Draw calls into a 64x64 screen cell,
 * tinted while a menu is open. The floor and hanging-edge draws also jitter under tile shake and
 * fly apart in shatter-world mode. cymero_ui_DrawItemWithInfo first fills and measures
 * ui_itemInfoString to size the card, then builds the card from sub-rectangles of one texture
 * described by the lazily created cymeroItemCard, and then writes the text, price and tier stars
 * over it. These methods expect spriteBatch to be between Begin and End already; the card method
 * may end and restart it.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Returns true after drawing the tile's floor into the cell at (xPixelPos, yPixelPos).
        /// Returns false without drawing when the tile is neither a floor tile nor a skybridge
        /// edge. A null tile that IsFloorTile rejects reaches the skybridge test, where
        /// tile?.iTerrain yields null, so it also returns false instead of throwing.
        /// </summary>
        private bool DrawCymeroFloorTile(int iTileNum, int xPixelPos, int yPixelPos)
        {
            var world= theGame.theCurrentLevel;
            WorldTile tile= world.GetTile(iTileNum);
            if (!world.IsFloorTile(tile))
            {
                if (tile?.iTerrain != TerrainType.TT_SKYBRIDGE_EDGE)
                {
                    return false;
                }
            }

            // The terrain type indexes the level's genData.terrainTextureIDs table. A table entry
            // of 0 is treated as unset, and the tile's own iTextureID is used instead.
            int iTerrainTextureID= world.genData.terrainTextureIDs[(int)tile.iTerrain];
            if (iTerrainTextureID == 0)
            {
                iTerrainTextureID = tile.iTextureID; // backwards compatible version
            }
            Texture2D textureToUse = null;
            // A per-tile special texture overrides the terrain texture entirely. The source
            // rectangle is still rectCymeroFloor.
            if (tile.iSpecialSnowflakeTexture != 0)
            {
                textureToUse = texturesByID[tile.iSpecialSnowflakeTexture].Texture;
            }
            else
            {
                textureToUse= texturesByID[iTerrainTextureID].Texture;
            }
            Rectangle rectSourceSubset = tile.rectCymeroFloor;
            // Every tile covers a fixed 64x64 cell on screen whatever the size of its source
            // rectangle, so the texture region is scaled to fit.
            Rectangle rectOnScreen = new Rectangle(xPixelPos, yPixelPos, 64, 64);
            Color drawColor = Color.White;
            // While a menu is open, the tile is drawn with a fixed tint instead of white. The
            // banner and target-range checks further down can still replace this color.
            if (bMenuActive)
            {
                drawColor = new Color(224, 168, 148, 255);
            }
            // With a zero origin, any rotation applied below pivots around the cell's top-left
            // corner rather than its center.
            Vector2 textureOrigin= new Vector2(0.0f, 0.0f);

            SpriteEffects effect = SpriteEffects.None;
            if (tile.bMirrorFloorTile == true)
            {
                effect = SpriteEffects.FlipHorizontally;
            }
            // Each draw adds a fresh random offset per axis: -4 + 8 * RandomDouble(), truncated
            // toward zero. For random values between 0 and 1 this is roughly -4 to 4 pixels, so
            // the tile jitters anew every frame while fTileShake is positive.
            if (theGame.fTileShake > 0.0f)
            {
                rectOnScreen.X = rectOnScreen.X + (int)(-4.0 + 8.0 * dmUtilities.RandomDouble());
                rectOnScreen.Y = rectOnScreen.Y + (int)(-4.0 + 8.0 * dmUtilities.RandomDouble());
            }
            float fRotationRadians = 0.0f;
            // sadworld toys
            if (bShatterWorldMode)
            {
                // Only tiles that ShatterWorldSad_ShouldTileShatter picks are moved. All other
                // tiles draw in place even in shatter-world mode.
                if (theGame.ShatterWorldSad_ShouldTileShatter(iTileNum))
                {
                    // fExtraFlavorCost serves as a per-tile time accumulator here. It grows by the
                    // frame delta on every shattering draw, so the offsets below grow linearly
                    // with the accumulated time.
                    tile.fExtraFlavorCost += (float)theGame.GameUpdateFrameDeltaTime;
                    // The spin rate comes from the tile number modulo 31. Example: tile 33 gives
                    // 33 % 31 = 2, so the rotation is sad_ShatterWorldTimer * 0.628 radians. Tiles
                    // whose number is a multiple of 31 never rotate.
                    fRotationRadians = theGame.sad_ShatterWorldTimer * (iTileNum % 31) * 0.1f * 3.14f;
                    // The sine of the tile number sets a per-tile horizontal direction and speed.
                    // Any magnitude under 0.1 is replaced by +0.1, even when the sine was slightly
                    // negative, so no shattering tile stays nearly still.
                    float xVal = (float)Math.Sin(iTileNum);
                    if (xVal < 0.1f && xVal > -0.1f)
                    {
                        xVal = 0.1f;
                    }
                    // Example: tile 0 has sine 0, which is clamped to 0.1. After 0.5 accumulated
                    // seconds it moves (int)(1024 * 0.1 * 0.5) = 51 pixels left.
                    rectOnScreen.X = rectOnScreen.X - (int)((1024.0f) * xVal * tile.fExtraFlavorCost);
                    // The vertical factor uses iTileNum % 6, so there are only six distinct
                    // vertical rates, and tiles with the same remainder drift vertically at the
                    // same speed.
                    xVal = (float)Math.Sin(iTileNum % 6);
                    if (xVal < 0.1f && xVal > -0.1f)
                    {
                        xVal = 0.1f;
                    }
                    rectOnScreen.Y = rectOnScreen.Y - (int)((1024.0f) * xVal * tile.fExtraFlavorCost);
                }
            }
            // end sadworld
            if (tile.iBannerCount > 0)
            {
                // A bannered tile's tint takes precedence over both the menu tint and the
                // target-range glow.
                drawColor = tile.bannerTintColor;
            }
            else if (theGame.listWorldTilesInTargetRange != null && theGame.listWorldTilesInTargetRange.Contains(tile.iTileID))
            {
                // 6.28 is about 2π, so the glow completes one cycle for each 1.0 increase of
                // glowEffectTimer. fVal swings between -32 and 32 and is added equally to each of
                // cyan's three channels, brightening and darkening it in step.
                float fVal= 32*(float)Math.Sin(theGame.dungeonMans.glowEffectTimer* 6.28f);
                drawColor = new Color(EvlatroColor.Cyan.R + (int)fVal, EvlatroColor.Cyan.G+ (int)fVal, EvlatroColor.Cyan.B + (int)fVal, 255);
            }
            // Layer depth 1.0 is passed here, while the path overlay uses 0.9999 and the hanging
            // edge uses fForcedDrawSortValue. These values only decide order if the active batch
            // sorts by depth.
            spriteBatch.Draw(textureToUse, rectOnScreen, rectSourceSubset, drawColor, fRotationRadians, textureOrigin, effect, 1.0f);
            return true;
        }


        /// <summary>
        /// Draws the path overlay for a floor tile from its pathTerrain texture and returns false
        /// for null or non-floor tiles. A tile with a bottom wall style gets one full cell from
        /// rectCymeroWall. Any other tile is drawn as two 32-pixel-wide halves, whose textures can
        /// come from separate left and right wall terrains. No shake, shatter or mirroring is
        /// applied here, so the overlay stays at the unmodified cell position.
        /// </summary>
        private bool DrawCymeroPathTileOverFloor(int iTileNum, int xPixelPos, int yPixelPos)
        {
            var world= theGame.theCurrentLevel;
            WorldTile tile = world.GetTile(iTileNum);
            if ((tile==null)|| (!world.IsFloorTile(tile)))
            {
                return false;
            }
            int iTerrainTextureID= world.genData.terrainTextureIDs[(int)tile.pathTerrain];
            var textureInfo = texturesByID[iTerrainTextureID];
            Rectangle rectSourceSubset = new Rectangle(0, 0, 64, 64);
            Rectangle rectOnScreen = new Rectangle(xPixelPos, yPixelPos, 64, 64);
            Color drawColor = Color.White;
            if (bMenuActive)
            {
                drawColor = new Color(224, 168, 148, 255);
            }
            Vector2 textureOrigin = new Vector2(0.0f, 0.0f);
            if (tile.bottomWallStyle != WorldTile.cymeroBottomWallStyle.none)
            {
                rectSourceSubset = tile.rectCymeroWall;
                spriteBatch.Draw(textureInfo.Texture, rectOnScreen, rectSourceSubset, drawColor, 0.0f, textureOrigin, SpriteEffects.None, 0.9999f);
                return true;
            }

            // draw yer halfsies
            Rectangle rectCymeroLeftWallHalfTemp = new Rectangle(0, 0, 32, 64);
            Rectangle rectCymeroRightWallHalfTemp = new Rectangle(0, 0, 32, 64);

            rectOnScreen.Width = 32;
            // Both halves default to the path terrain texture. A half switches to its own wall
            // terrain's texture only when that terrain is not TT_NONE.
            Texture2D theTextureL = textureInfo.Texture;
            Texture2D theTextureR = textureInfo.Texture;
            if (tile.leftWallTerrain != TerrainType.TT_NONE)
            {
                theTextureL = texturesByID[world.genData.terrainTextureIDs[(int)tile.leftWallTerrain]].Texture;
            }
            if (tile.rightWallTerrain != TerrainType.TT_NONE)
            {
                theTextureR = texturesByID[world.genData.terrainTextureIDs[(int)tile.rightWallTerrain]].Texture;
            }

            // The source regions for the halves come from the tile itself, so each half can sample
            // a different part of its texture.
            rectCymeroLeftWallHalfTemp = tile.rectCymeroLeftWallHalf;
            rectCymeroRightWallHalfTemp = tile.rectCymeroRightWallHalf;
            rectOnScreen.Width = 32; // one 32x64 pixelblock for the left
            spriteBatch.Draw(theTextureL, rectOnScreen, rectCymeroLeftWallHalfTemp, drawColor, 0.0f, textureOrigin, SpriteEffects.None, 0.9999f);
            // The second half is placed 32 pixels right of the first, so together the halves fill
            // the 64-pixel cell exactly.
            rectOnScreen.X = rectOnScreen.X + 32; // one 32x64 pixelblock for the right
            spriteBatch.Draw(theTextureR, rectOnScreen, rectCymeroRightWallHalfTemp, drawColor, 0.0f, textureOrigin, SpriteEffects.None, 0.9999f);
            return true;
        }


        /// <summary>
        /// Draws the overhanging wall edge at the tile's cell and returns false when the tile is
        /// null or has no hanging wall edge style. The source rectangle comes from this tile, but
        /// the texture is normally the one for the terrain of the tile directly south.
        /// </summary>
        private bool DrawCymeroHangingEdgeTile(int iTileNum, int xPixelPos, int yPixelPos)
        {
            var world= theGame.theCurrentLevel;
            WorldTile tile = world.GetTile(iTileNum);
            if (tile == null || tile.hangingWallEdgeStyle == WorldTile.cymeroTopWallStyle.none)
            {
                return false;
            }
            Rectangle rectSourceSubset = tile.rectCymeroHangingWall;
            Rectangle rectOnScreen = new Rectangle(xPixelPos, yPixelPos, 64, 64);
            int iTerrainTextureID= world.genData.terrainTextureIDs[(int)tile.iTerrain];
            // The texture switches to the south neighbor's terrain whenever that neighbor exists.
            // The tile's own terrain is used only when GetTileNeighbor returns null, for example
            // at the map's edge.
            WorldTile neighbor = world.GetTileNeighbor(tile, CompassDirection.CD_S);
            if (neighbor != null)
            {
                iTerrainTextureID = world.genData.terrainTextureIDs[(int)neighbor.iTerrain];
            }
            Color drawColor = Color.White;
            if (bMenuActive)
            {
                drawColor = new Color(224, 168, 148, 255);
            }
            Vector2 textureOrigin = new Vector2(0.0f, 0.0f);
            // The shake jitter and the shatter motion below use the same formulas as
            // DrawCymeroFloorTile and read and advance the same tile.fExtraFlavorCost.
            if (theGame.fTileShake > 0.0f)
            {
                rectOnScreen.X = rectOnScreen.X + (int)(-4.0 + 8.0 * dmUtilities.RandomDouble());
                rectOnScreen.Y = rectOnScreen.Y + (int)(-4.0 + 8.0 * dmUtilities.RandomDouble());
            }
            float fRotationRadians = 0.0f;
            // sadworld toys
            if (bShatterWorldMode)
            {
                if (theGame.ShatterWorldSad_ShouldTileShatter(iTileNum))
                {
                    tile.fExtraFlavorCost += (float)theGame.GameUpdateFrameDeltaTime;
                    fRotationRadians = theGame.sad_ShatterWorldTimer * (iTileNum % 31) * 0.1f * 3.14f;
                    float xVal = (float)Math.Sin(iTileNum);
                    if (xVal < 0.1f && xVal > -0.1f)
                    {
                        xVal = 0.1f;
                    }
                    rectOnScreen.X = rectOnScreen.X - (int)((1024.0f) * xVal * tile.fExtraFlavorCost);
                    xVal = (float)Math.Sin(iTileNum % 6);
                    if (xVal < 0.1f && xVal > -0.1f)
                    {
                        xVal = 0.1f;
                    }
                    rectOnScreen.Y = rectOnScreen.Y - (int)((1024.0f) * xVal * tile.fExtraFlavorCost);
                }
            }
            // end sadworld
            var textureToUse= texturesByID[iTerrainTextureID];
            // The edge is drawn at a depth 0.02 below the current forced sort value, floored at 0.
            // Example: 0.5 becomes 0.48, and 0.01 becomes 0.0. The saved value is restored right
            // after the draw, so later draws are not affected.
            float savedSortValue= fForcedDrawSortValue;
            fForcedDrawSortValue-= 0.02f;
            if (fForcedDrawSortValue < 0.0f)
            {
                fForcedDrawSortValue= 0.0f;
            }
            spriteBatch.Draw(textureToUse.Texture, rectOnScreen, rectSourceSubset, drawColor, fRotationRadians, textureOrigin, SpriteEffects.None, fForcedDrawSortValue);
            fForcedDrawSortValue= savedSortValue;
            return true;

        }

        /// <summary>
        /// Draws a full item card with its top-left corner at (xScreenPos, yScreenPos). Returns the
        /// screen Y of the bottom cap's lower edge, which is an absolute coordinate rather than a
        /// height. The method first measures the title, stat lines and flavor text to get
        /// middleWidth and heightTotal, then draws the frame, item sprite, text, price and stars.
        /// compareAgainstItem is passed only to FillItemInfoStrings, and bDrawForVendor only to
        /// DrawConsumableInfo.
        /// </summary>
        public int cymero_ui_DrawItemWithInfo(int xScreenPos, int yScreenPos, dmItem currentItem, bool bDrawForVendor, dmItem compareAgainstItem)
        {
            // The card layout object is created on first use and shared with DrawItemTierStars.
            if (cymeroItemCard == null)
            {
                cymeroItemCard = new itemcard();
            }
            int totalItemCardHeight = 0;
            // Every slot is reset to an empty string, not null. The later null checks on slot 19
            // therefore fail only if FillItemInfoStrings stores null there.
            for (int i=0; i < ui_itemInfoString.Length; i++)
            {
                ui_itemInfoString[i]= "";
            }

            Vector2 topLeft= new Vector2(xScreenPos, yScreenPos);
            // Items with renown boons use a second texture. Both textures are sliced with the same
            // cymeroItemCard rectangles.
            Texture2D textureUsed = GetTextureByName("textures/cymero_ui_itemcard").Texture;
            if (currentItem.renownBoonsOnItem != null && currentItem.renownBoonsOnItem.Count > 0)
            {
                textureUsed = GetTextureByName("textures/cymero_ui_itemcard_renown").Texture;
            }
            // A missing or disposed texture breaks into the debugger, but the method does not
            // return early.
            if (textureUsed == null || textureUsed.IsDisposed)
            {
                Debugger.Break();
            }
            // The title is tried at size 24 first, then at 18 if it is wider than 556 pixels.
            // Example: 600 wide at 24 and 500 at 18 gives one line at 18. If it is still 640 at
            // 18, it becomes multiline, and its width is clamped to 556.
            EvlatroSpriteFont titleFont = fontNyala24;
            Vector2 textContentTitle= fontNyala24.MeasureString(currentItem.GetName());
            int iTitleMaxWidth= 556;
            if (textContentTitle.X > iTitleMaxWidth)
            {
                textContentTitle= fontNyala18.MeasureString(currentItem.GetName());
                titleFont= fontNyala18;
            }
            bool bTitleIsMultiline= false;
            if (textContentTitle.X > iTitleMaxWidth)
            {
                textContentTitle.X = iTitleMaxWidth;
                bTitleIsMultiline= true;
            }
            // The multiline flag is set on cymeroItemCard before any of its rectangles are read,
            // starting with topLeftCorner on the next line.
            cymeroItemCard.SetMultilineTitle(bTitleIsMultiline);

            // AdjustedCardRect keeps the corner's size and moves it to the card's top-left screen
            // position.
            Rectangle rectDestination = AdjustedCardRect(cymeroItemCard.topLeftCorner, topLeft);
            Rectangle rectSource= new Rectangle(0,0,0,0);
            Rectangle rectSourceTop = rectDestination;
            Rectangle rectSourceSide = rectSource;

            // The card's middle section is at least as wide as the top wall art and widens to fit
            // the measured title.
            int middleWidth= Math.Max(cymeroItemCard.topWall.Width, (int)textContentTitle.X);
            int heightTotal= cymeroItemCard.itemBlock.Height + cymeroItemCard.topWall.Height;
            /// /////////////////
            ///  textflow
            /// 
            SetActiveFont(fontNyala18);
            int iStatLines= currentItem.FillItemInfoStrings(ref ui_itemInfoString, compareAgainstItem);
            int iMixedInLines= 0;

            int iLinesAllottedToTopSection= 0;
            

            Vector2 textFlowStartPos= new Vector2(xScreenPos+ 20, yScreenPos);
            // now write statically placed stuff
            iStatLines = 0;
            // Slots from 3 onward are counted except 19 to 23; slot 19 holds the flavor text,
            // which is sized on its own below. The calls before the drawing section pass true, and
            // only their returned line counts are used. The same strings are drawn later with
            // false.
            for (int i= 3; i < ui_itemInfoString.Length; i++)
            {
                if (i >= 19 && i <= 23)
                {
                    continue;
                }
                if (!String.IsNullOrEmpty(ui_itemInfoString[i]))
                {
                    // Each non-empty slot counts its wrapped lines plus one spacer line. Example:
                    // slots wrapping to 1 and 2 lines give iStatLines = 2 + 3 = 5.
                    int iLinesWritten= DrawWordWrappedString(ui_itemInfoString[i], textFlowStartPos, xScreenPos + middleWidth, true);
                    iStatLines+= iLinesWritten+1;
                }
            }

            // The stat area gets 24 pixels per counted line, with a minimum of three lines.
            // Example: 5 lines need 120 pixels, while a single one-line slot (2 lines) still gets
            // 72.
            int iBaseLineHeightInPixels= 24;

            // will the description (and the flavortext line) need to be wider than the stat area?
            int flavorWidth= 0;
            if (ui_itemInfoString[19] != null)
            {
                // Despite its name, flavorWidth receives a wrapped line count. The allowed width
                // is middleWidth plus the corner width, which is wider than the stat text.
                flavorWidth += DrawWordWrappedString(ui_itemInfoString[19], textFlowStartPos, (int)(textFlowStartPos.X + middleWidth + cymeroItemCard.topLeftCorner.Width), true);
            }
            // Each flavor line takes 22 pixels, and the art's center height is the minimum.
            // Example: 4 lines need 88 pixels, so with a 64-pixel center the box becomes 88 tall.
            int flavorHeight= Math.Max(cymeroItemCard.flavorCenter.Height, flavorWidth*22);
            int flavorTotalHeight= cymeroItemCard.flavorTopCorner.Height + flavorHeight + cymeroItemCard.flavorBottomCorner.Height;

            // need to calc how much total block height we need, and from that how many sidewalls do we need to draw
            heightTotal += Math.Max(iBaseLineHeightInPixels*3, iBaseLineHeightInPixels* (iStatLines + iMixedInLines));
            // Only the flavor growth beyond the art's own height is added. In the example above,
            // the card grows by 24 pixels.
            if (flavorHeight > cymeroItemCard.flavorCenter.Height)
            {
                // add the difference in heights to our total height
                heightTotal= heightTotal + (flavorHeight - cymeroItemCard.flavorCenter.Height);
            }

            //
            // drawing starts here, after measuring
            //
            // top row
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.topLeftCorner, Color.White);
            // The top-right corner sits just past the top-left corner plus the stretched middle.
            rectSourceTop.X = rectSourceTop.X + middleWidth + cymeroItemCard.topLeftCorner.Width;
            spriteBatch.Draw(textureUsed, rectSourceTop, cymeroItemCard.topRightCorner, Color.White);

            // The top wall art is stretched across middleWidth between the two corners.
            rectDestination.X = (int)topLeft.X + cymeroItemCard.topLeftCorner.Width;
            rectDestination.Y = (int)topLeft.Y;
            rectDestination.Width = middleWidth;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.topWall, Color.White);

            // The side strips start below the top corner. heightLeftToGo counts from the corner's
            // height, so the corner is part of heightTotal.
            int heightLeftToGo= cymeroItemCard.topLeftCorner.Height;
            topLeft.Y = (yScreenPos + cymeroItemCard.topLeftCorner.Height);

            rectDestination = AdjustedCardRect(cymeroItemCard.leftWall, topLeft);
            rectSource = cymeroItemCard.leftWall;

            // Left-wall strips are stacked until they reach heightTotal, and the last strip is cut
            // short in both source and destination. Example: corner 30, strips 40, total 140 gives
            // 70, 110, then a 30-pixel final strip.
            while (heightLeftToGo < heightTotal)
            {
                int drawHeight = cymeroItemCard.leftWall.Height;
                heightLeftToGo += drawHeight;
                if (heightLeftToGo > heightTotal)
                {
                    int extraNeeded = heightLeftToGo - heightTotal;
                    drawHeight = drawHeight - extraNeeded;
                    rectDestination.Height = drawHeight;
                    rectSource.Height = drawHeight;
                }
                spriteBatch.Draw(textureUsed, rectDestination, rectSource, Color.White);
                // The right wall reuses the left strip's source Y and possibly trimmed height,
                // taking only its X from rightWall. It is drawn past the middle.
                rectSourceTop = rectDestination;
                rectSourceSide = rectSource;
                rectSourceSide.X = cymeroItemCard.rightWall.X;
                rectSourceTop.X = rectSourceTop.X + cymeroItemCard.topLeftCorner.Width + middleWidth;
                // The center fill is one pixel wider than middleWidth, overlapping the right wall
                // by a pixel.
                Rectangle rectCenterBar= new Rectangle(rectDestination.X + rectDestination.Width, rectDestination.Y, middleWidth+1, rectDestination.Height);
                spriteBatch.Draw(textureUsed, rectCenterBar, cymeroItemCard.centerBlock, Color.White);
                spriteBatch.Draw(textureUsed, rectSourceTop, rectSourceSide, Color.White);

                topLeft.Y += drawHeight;
                rectDestination.Y = (int)topLeft.Y;
            }

            // bottom cap
            int capCornerWidth= cymeroItemCard.bottomLeftCorner.Width- cymeroItemCard.topLeftCorner.Width;
            // capCornerWidth is how far the bottom corners reach into the middle. That amount is
            // taken off both sides of the bottom wall. Example: a corner 20 wider than the top
            // corner with middleWidth 400 leaves a 360-pixel bottom wall.
            int capCenterWidth= middleWidth- (capCornerWidth*2);
            rectDestination.Width= cymeroItemCard.bottomLeftCorner.Width;
            rectDestination.Height= cymeroItemCard.bottomLeftCorner.Height;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.bottomLeftCorner, Color.White);
            rectDestination.X= rectDestination.X+ cymeroItemCard.bottomLeftCorner.Width;
            rectDestination.Width= capCenterWidth;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.bottomWall, Color.White);
            // The price is drawn later at this spot: the center of the bottom wall, shifted 16
            // left and 28 down.
            Vector2 elementsSpot= new Vector2(rectDestination.X + (capCenterWidth / 2) - (16), rectDestination.Y+28);

            rectDestination.X= rectDestination.X+ capCenterWidth;
            rectDestination.Width= cymeroItemCard.bottomRightCorner.Width;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.bottomRightCorner, Color.White);
            // This value is what the method returns: the bottom of the last thing drawn in the
            // frame, in screen coordinates.
            totalItemCardHeight= rectDestination.Y + rectDestination.Height;

            // back to top, draw big box
            rectDestination= cymeroItemCard.itemBlock;
            // The item box overlaps the top area, 16 pixels in from the left and 24 pixels above
            // the bottom of the top wall.
            rectDestination.X= xScreenPos+ 16;
            rectDestination.Y= yScreenPos+cymeroItemCard.topWall.Height- 24;
            Vector2 boxRectPosition= new Vector2(rectDestination.X, rectDestination.Y);
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.itemBlock, Color.White);

            // draw item
            dmSprite itemSprite= currentItem.GetSpriteForItemCard();
            // draw a glow for special items
            if (itemSprite.magicEffectDrawColor != Color.White)
            {
                // flip to single-color draws to get add
                spriteBatch.End();
                // The glow needs additive blending, so the current batch is ended and the glow is
                // drawn in its own additive batch. The batch is then restarted with Begin() and
                // default settings, which replaces whatever sort and blend mode the caller had set
                // before.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive);

                rectDestination= cymeroItemCard.glowyPart;
                rectDestination.X= xScreenPos- 32;
                rectDestination.Y= yScreenPos+cymeroItemCard.topWall.Height-49-13; // 49+13 = 64-2
                spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.glowyPart, itemSprite.magicEffectDrawColor);
                spriteBatch.End();
                spriteBatch.Begin();
            }

            // This archetype is drawn at a fixed 64x64, with both offsets rolled anew on every
            // call, so its position can change from frame to frame.
            if (currentItem.ArchetypeName == "animu_dragonorb")
            {
                int dragOrbXOffset= dmUtilities.RollDice("1d6+6");
                int dragOrbYOffset= dmUtilities.RollDice("1d6+6");
                DrawSpriteToScreenCoordinates(itemSprite, ((int)boxRectPosition.X + dragOrbXOffset), (int)(boxRectPosition.Y + dragOrbYOffset), 64, 64, false);
            }
            else
            {
                // Other sprites keep their own size and are bottom-aligned at boxY + 73. Example:
                // a 48-pixel-tall sprite has its top at boxY + 25.
                DrawSpriteToScreenCoordinates(itemSprite, ((int)boxRectPosition.X + 10), (int)(boxRectPosition.Y + 9 + 64 - itemSprite.Height), itemSprite.Width, itemSprite.Height,false);
            }
            // set up text stuff
            Vector2 titleSpotPosition= new Vector2(xScreenPos + cymeroItemCard.topLeftCorner.Width + middleWidth/2, yScreenPos + 10);
            // The title is centered over the middle section, using the font chosen during
            // measuring.
            SetActiveFont(titleFont);
            string stringForMedalia= currentItem.GetName();
            stringForMedalia+= "^7"; // be defensive about names after format broke name color on itemcards
            if (bTitleIsMultiline == false)
            {
                DrawStringCentered(stringForMedalia, titleSpotPosition, Color.White,-1);
            }
            else
            {
                // The multiline title wraps at its clamped width plus 84 pixels.
                DrawStringCenteredMultiLine(stringForMedalia, titleSpotPosition, Color.White, -1, textContentTitle.X+84);
            }
            // stat dividers
            Vector2 elementDrawPosition= new Vector2(xScreenPos, boxRectPosition.Y + 84);
            // The separator below the item box is built from five pieces: left edge, left bar,
            // center piece, right bar and right edge. The two bars share middleWidth minus the
            // center width.
            rectDestination= cymeroItemCard.leftSepEdge;
            rectDestination.Y= (int)(elementDrawPosition.Y);
            rectDestination.X= (int)elementDrawPosition.X;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.leftSepEdge, Color.White);
            rectDestination.X= rectDestination.X+ cymeroItemCard.leftSepEdge.Width;
            int iHorizBarWidth;
            iHorizBarWidth= middleWidth;
            iHorizBarWidth -= cymeroItemCard.sepCenter.Width;
            // Integer halving drops an odd remainder. Example: middleWidth 401 with a 40-wide
            // center gives two bars of 180, one pixel short.
            rectDestination.Width = iHorizBarWidth / 2;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.leftSepBar, Color.White);
            rectDestination.X= rectDestination.X+ iHorizBarWidth/2;

            rectDestination.Width= cymeroItemCard.sepCenter.Width;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.sepCenter, Color.White);
            rectDestination.X= rectDestination.X+ cymeroItemCard.sepCenter.Width;

            rectDestination.Width = iHorizBarWidth / 2;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.rightSepBar, Color.White);
            rectDestination.X= rectDestination.X+ iHorizBarWidth/2;

            rectDestination.Width= cymeroItemCard.rightSepEdge.Width;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.rightSepEdge, Color.White);

            // flavortext

            // set the upper left to be in line with the top-left corner of the stat block
            rectDestination= cymeroItemCard.flavorTopCorner;
            // The flavor frame is anchored from the bottom of heightTotal, so a taller flavor box
            // extends upward over the stat area.
            rectDestination.X = xScreenPos;
            rectDestination.Y = yScreenPos + heightTotal- flavorTotalHeight+34;

            // The right-hand pieces are the left-hand art mirrored and placed this far to the
            // right.
            int flavorTotalWidth = middleWidth+ cymeroItemCard.leftWall.Width;

            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.flavorTopCorner, Color.White);
            rectDestination.X += flavorTotalWidth;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.flavorTopCorner, Color.White,
                0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.FlipHorizontally, 1.0f);
            rectDestination.X -= flavorTotalWidth;
            rectDestination.X += cymeroItemCard.flavorLeft.Width;
            rectDestination.Width = middleWidth;
            rectDestination.Height = cymeroItemCard.flavorTop.Height;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.flavorTop, Color.White);

            rectDestination.Width = cymeroItemCard.flavorLeft.Width;
            rectDestination.Height = flavorHeight;
            rectDestination.Y+= cymeroItemCard.flavorTopCorner.Height;
            rectDestination.X = xScreenPos;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.flavorLeft, Color.White);
            rectDestination.X += flavorTotalWidth;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.flavorLeft, Color.White,
                0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.FlipHorizontally, 1.0f);
            rectDestination.X -= flavorTotalWidth;
            rectDestination.X += cymeroItemCard.flavorLeft.Width;
            rectDestination.Width = middleWidth;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.flavorCenter, Color.White);
            rectDestination.X -= cymeroItemCard.flavorLeft.Width;
            rectDestination.Width = cymeroItemCard.flavorBottomCorner.Width;
            rectDestination.Height = cymeroItemCard.flavorBottomCorner.Height;
            rectDestination.Y+= flavorHeight;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.flavorBottomCorner, Color.White);
            rectDestination.X += flavorTotalWidth;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.flavorBottomCorner, Color.White,
                0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.FlipHorizontally, 1.0f);
            rectDestination.X -= flavorTotalWidth;
            // The bottom edge of the flavor frame reuses flavorTop flipped vertically.
            rectDestination.X = xScreenPos + cymeroItemCard.flavorLeft.Width;
            rectDestination.Width = middleWidth;
            rectDestination.Height = cymeroItemCard.flavorTop.Height;
            spriteBatch.Draw(textureUsed, rectDestination, cymeroItemCard.flavorTop, Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.FlipVertically, 1.0f);

            /////////////
            ///
            int iCenteredTextX= xScreenPos + 16 + 100;
            // The header text starts to the right of the item box: 16 for the box inset plus 100.
            textFlowStartPos = new Vector2(iCenteredTextX, yScreenPos + (cymeroItemCard.topWall.Height - 76) + 46);
            SetActiveFont(fontNyala18);
            int starBounds= 6; // to stop the stars from going past the right border
            
            int iItemLevel= currentItem.GetItemTier();

            // Anything that is not a dmEquippable, any dmBirdEgg, and any item flagged to draw as
            // a consumable gets the consumable layout. Only the remaining equippables use the
            // branches below.
            if ((!(currentItem is dmEquippable)) || (currentItem is dmBirdEgg) || (currentItem.bDrawItemCardAsConsumable == true))
            {
                textFlowStartPos.X -= starBounds;
                iLinesAllottedToTopSection += DrawConsumableInfo(textFlowStartPos, currentItem, iStatLines, bDrawForVendor, middleWidth);
                /// ///////////////////////
                ///
                textFlowStartPos.X = xScreenPos + 20;
                textFlowStartPos.X = xScreenPos + 22;
                textFlowStartPos.Y = yScreenPos + (cymeroItemCard.topWall.Height - 76) + 20 + 96 + 28;

                // The slots from 3 onward are refilled with secondary strings for this layout,
                // replacing the measured stat strings.
                currentItem.GetItemDataSecondaryStrings(ref ui_itemInfoString, 3);
                
                // Unlike the other branches, this loop has no empty-string check. Each slot's
                // spacing depends on the line count DrawWordWrappedString returns for it, at 18
                // pixels per line plus one spacer line.
                for (int i = 3; i < ui_itemInfoString.Length; i++)
                { // the last few items GetItemDataSecondaryStrings() on the view-on-hover widget
                    if (i >= 19 && i <= 23)
                    {
                        continue;
                    }
                    int iLinesWritten= DrawWordWrappedString(ui_itemInfoString[i], textFlowStartPos, (int)(textFlowStartPos.X + middleWidth + 64), false);
                    textFlowStartPos.Y += (18 * (iLinesWritten+1)); 
                }
            }
            else
            {
                // dmPsychoFocus shows slot 0 at size 30 and wraps slot 2 32 pixels narrower than
                // the middle. Slot 1 is not drawn.
                if (currentItem is dmPsychoFocus)
                {
                    SetActiveFont(fontNyala30);
                    DrawString(ui_itemInfoString[0], textFlowStartPos, Color.White);
                    textFlowStartPos.Y += 30;
                    SetActiveFont(fontNyala18);
                    DrawWordWrappedString(ui_itemInfoString[2], textFlowStartPos, (int)(textFlowStartPos.X + middleWidth) - 32, false);
                    textFlowStartPos.X = xScreenPos + 22;
                    textFlowStartPos.Y = yScreenPos + (cymeroItemCard.topWall.Height - 76) + 20 + 96 + 28;

                    for (int i = 3; i < ui_itemInfoString.Length; i++)
                    { // the last few items GetItemDataSecondaryStrings() on the view-on-hover widget
                        if (i >= 19 && i <= 23)
                        {
                            continue;
                        }
                        if (!String.IsNullOrEmpty(ui_itemInfoString[i]))
                        {
                            int iLinesWritten = DrawWordWrappedString(ui_itemInfoString[i], textFlowStartPos, (int)(textFlowStartPos.X + middleWidth + 64), false);
                            textFlowStartPos.Y += (18 * (iLinesWritten + 1));
                        }
                    }
                }
                else
                {
                    // Other equippables stack slot 0 small, slot 1 at size 48 and slot 2 small,
                    // with 18- and 46-pixel steps between them.
                    DrawString(ui_itemInfoString[0], textFlowStartPos, Color.White);
                    textFlowStartPos.Y += 18;
                    SetActiveFont(fontNyala48);
                    DrawString(ui_itemInfoString[1], textFlowStartPos, Color.White);
                    textFlowStartPos.Y += 46;
                    SetActiveFont(fontNyala18);
                    DrawString(ui_itemInfoString[2], textFlowStartPos, Color.White);
                    textFlowStartPos.X = xScreenPos + 22;
                    // Stat lines start at a fixed Y below the top wall, regardless of how tall the
                    // header text turned out.
                    textFlowStartPos.Y = yScreenPos + (cymeroItemCard.topWall.Height - 76) + 20 + 96 + 28;


                    for (int i = 3; i < ui_itemInfoString.Length; i++)
                    { // the last few items GetItemDataSecondaryStrings() on the view-on-hover widget
                        if (i >= 19 && i <= 23)
                        {
                            continue;
                        }
                        if (!String.IsNullOrEmpty(ui_itemInfoString[i]))
                        {
                            int iLinesWritten = DrawWordWrappedString(ui_itemInfoString[i], textFlowStartPos, (int)(textFlowStartPos.X + middleWidth + 64), false);
                            textFlowStartPos.Y += (18 * (iLinesWritten + 1));
                        }
                    }
                }
            }
            // The flavor text begins 38 pixels below the top of the flavor frame, which was drawn
            // at +34. Its X is 2 pixels right of where the branch above left it.
            textFlowStartPos.Y = yScreenPos + heightTotal - flavorTotalHeight + 72;
            textFlowStartPos.X += 2;
            // Drop shadows and line color are shared renderer state that persists after this call.
            // Both are set before the flavor text.
            bForceDropShadows = false;
            currentLineDrawColor = Color.White;
            if (ui_itemInfoString[19] != null)
            {
                DrawWordWrappedString(ui_itemInfoString[19], textFlowStartPos, (int)(textFlowStartPos.X+middleWidth+cymeroItemCard.topLeftCorner.Width), false);
            }
            // /// ////////////////////
            // rarity
            string priceString= dmUtilities.ConvertIntToCoinString(currentItem.GetItemBaseValue());
            
            // The price is drawn centered on the bottom wall spot computed earlier.
            DrawStringCentered(priceString, elementsSpot, Color.White,-1);

            // Stars start 8 pixels left of the middle section's right end, 24 pixels above the
            // bottom of the top wall.
            Rectangle mu_starRect= new Rectangle(xScreenPos + middleWidth- 8, yScreenPos + cymeroItemCard.topWall.Height - 24, 16, 16);
            if (iItemLevel > 5)
            {
                
                // iPicker is forced to 0 for tiers up to 9000, so those tiers always show the
                // stars plus the tier number. Above that, the label cycles once per second with
                // the game clock. Example: at 13.6 total seconds, 13 % 4 = 1 shows "GOD TIER".
                int iPicker= (int)theGame.dTotalGameSeconds;
                if (iItemLevel <= 9000)
                {
                    iPicker= 0;
                }
                Color textColor= GetLegendaryTextColor(Color.White);
                Vector2 textDrawSpot= new Vector2(mu_starRect.X, mu_starRect.Y-3);
                switch (iPicker % 4)
                {
                    case 0:
                    {
                        // legendary
                        textDrawSpot.X += (float)16;
                        SetActiveFont(fontNyala18);

                        // Five filled stars are layered in a growing halo. Each one is 4 pixels
                        // larger and re-centered (16, 20, 24, 28, 32), and its color, alpha
                        // included, is halved each time (1, 0.5, 0.25, 0.125, 0.0625).
                        for (int i=0; i < 5; i++)
                        {
                        spriteBatch.Draw(textureUsed, mu_starRect, cymeroItemCard.filledStar, textColor);
                        textColor*= 0.5f;
                        mu_starRect.X-=2;
                        mu_starRect.Y-=2;
                        mu_starRect.Width+=4;
                        mu_starRect.Height+=4;
                        }
                        DrawString("^lx "+(iItemLevel).ToString()+"^7", textDrawSpot, GetLegendaryTextColor(Color.White));
                        break;
                    }
                    case 1:
                    {
                        SetActiveFont(fontNyala18);
                        DrawString("^lGOD TIER^7", textDrawSpot, textColor);
                        break;
                    }
                    case 2:
                    {
                        SetActiveFont(fontNyala18);
                        DrawString("^lSSS Rank^7", textDrawSpot, textColor);
                        break;
                    }
                    case 3:
                    {
                        SetActiveFont(fontNyala18);
                        DrawString("^lToo Stronk^7", textDrawSpot, textColor);
                        break;
                    }
                }
            }
            else
            {
                // Tiers here are at most 5, so exactly five stars are drawn, 16 pixels apart.
                // Example: tier 3 gives three filled stars and two empty ones.
                for (int i=0; i < Math.Max(5,iItemLevel); i++)
                {
                    if (i+1 <= iItemLevel)
                    {
                        spriteBatch.Draw(textureUsed, mu_starRect, cymeroItemCard.filledStar, Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(textureUsed, mu_starRect, cymeroItemCard.emptyStar, Color.White);
                    }
                    mu_starRect.X+=16;
                }
            }
            
            return totalItemCardHeight;
        }
        /// <summary>
        /// Returns a rectangle with trect's size at coords, with the coordinates truncated to whole
        /// pixels. trect's own position is ignored.
        /// </summary>
        Rectangle AdjustedCardRect(Rectangle trect, Vector2 coords)
        {
            return new Rectangle((int)coords.X, (int)coords.Y, trect.Width, trect.Height);
        }
        /// <summary>
        /// Draws the card's tier-star row on its own at vStartPos, using the same rules as the
        /// card. Above tier 5 it draws the fading star halo and the tier number. At tier 5 or below
        /// it draws five filled or empty stars. It creates cymeroItemCard if no card has been drawn
        /// yet.
        /// </summary>
        public void DrawItemTierStars(Vector2 vStartPos, int iTier)
        {
            if (cymeroItemCard == null)
            {
                cymeroItemCard = new itemcard();
            }
            Texture2D textureUsed = GetTextureByName("textures/cymero_ui_itemcard").Texture;
            Rectangle mu_starRect= new Rectangle((int)vStartPos.X, (int)vStartPos.Y, 16,16);
            Rectangle rectFilledStar = new Rectangle(425 , 96, 16, 16);
            Rectangle rectEmptyStar = new Rectangle(441, 96, 16, 16);
            if (iTier > 5)
            {
                // vStartPos is a copy, so moving it to place the tier number does not affect the
                // caller. Unlike on the card, the text is not raised by 3 pixels.
                vStartPos.X += (float)16;
                SetActiveFont(fontNyala18);
                Color textColor= GetLegendaryTextColor(Color.White);
                for (int i = 0; i < 5; i++)
                {
                    spriteBatch.Draw(textureUsed, mu_starRect, cymeroItemCard.filledStar, textColor);
                    textColor *= 0.5f;
                    mu_starRect.X -= 2;
                    mu_starRect.Y -= 2;
                    mu_starRect.Width += 4;
                    mu_starRect.Height += 4;
                }
                DrawString("^lx " + (iTier).ToString() + "^7", vStartPos, GetLegendaryTextColor(Color.White));
            }
            else
            {
                // As on the card, there are always five stars for tiers 5 and below. These use
                // fixed source rectangles, while the legendary branch uses cymeroItemCard.filledStar.
                for (int i=0; i < Math.Max(5,iTier); i++)
                {
                    if (i+1 <= iTier)
                    {
                        spriteBatch.Draw(textureUsed, mu_starRect, rectFilledStar, Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(textureUsed, mu_starRect, rectEmptyStar, Color.White);
                    }
                    mu_starRect.X+=16;
                }
            }
        }

    }
}
