using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    // 2d renderer class, responsible for drawing our tile-based world from a top-down view,
    // probably with sprites.
    public partial class wg2DRenderer 
    {
        /// <summary>
        /// Draws one world row, iRowNumber, of terrain across the screen. Columns run from the
        /// camera's integer x minus 3 through the number of tiles in the window width plus 5.
        /// Example: with a 1280 px window, 64 px tiles and camera x 10.5, columns 7 to 32 are
        /// visited and the first sits at x = -64 * (10.5 - 7) = -224.
        /// </summary>
        public void DrawWorldTerrainPass(
            wgWorldData theWorld, 
            int iRowNumber, bool bDrawHangingWallEdges)
        {
            int iStartingHoriz = (int)fXScreenPosThisFrame - 3;
            int iStartingVert = (int)fYScreenPosThisFrame - 1;
            
            if( (int)fYScreenPosThisFrame != fYScreenPosThisFrame )
            {
                // need an extra row
                iStartingVert++;
            }

            int iEndingHoriz = (int)( fWindowXSize / fTileSizeThisFrame );
            int iEndingVert = (int)( fWindowYSize / fTileSizeThisFrame );

            iEndingHoriz += 5;

            // Pixel x of the first visited column: the fractional camera offset plus the three
            // extra columns to the left.
            float xScreenPos = 0 - fTileSizeThisFrame * (fXScreenPosThisFrame - iStartingHoriz);
            // Pixel y of this row relative to the camera's y, so rows above the camera get a
            // negative y.
            float yScreenPos = 0 - fTileSizeThisFrame * (fYScreenPosThisFrame - iRowNumber);

            int[] terrainTileIDs = overworldTerrainTextureIDs;

            dmDungeonData dData = theWorld.GetAreaDungeonData();
            if (dData != null)
            {
                terrainTileIDs = dData.terrainTextureIDs;
            }

            // A negative row is clamped to row 0 for indexing, so rows above the map repeat row
            // 0's tiles. Example: row -2 gives madeInt 0 and index = curHorizTile.
            int madeInt = Math.Max( iRowNumber, 0 );

            for (int curHorizTile = iStartingHoriz; curHorizTile <= iStartingHoriz + iEndingHoriz; curHorizTile++)
            {
                // Row-major flat index into the world: column + row * WorldSizeX.
                int index = curHorizTile + madeInt * theWorld.WorldSizeX;

                // Columns left of -1 are not drawn but still advance xScreenPos so later columns
                // stay aligned to the grid.
                if (curHorizTile < -1)
                {
                    // skip over
                    xScreenPos += fTileSizeThisFrame;
                    continue;
                }
                else if (curHorizTile == -1)
                {
                    // get a tile in
                    index++;
                }

                // Only indices inside WorldSizeX * WorldSizeY are drawn, and xScreenPos advances
                // only inside this block.
                if (index >= 0 && index < theWorld.WorldSizeX * theWorld.WorldSizeY)
                {
                    // Hanging wall edges use their own drawer only when Cymero mode is on;
                    // otherwise the ordinary terrain tile is drawn for both passes.
                    if (bDrawHangingWallEdges && theGame.bCymeroMode)
                    {
                        DrawCymeroHangingEdgeTile(index, (int)xScreenPos, (int)yScreenPos);
                    }
                    else
                    {
                        DrawIndividualTerrainTile(index, theWorld, (int)xScreenPos, (int)yScreenPos);
                    }

                    // ugly hack city, but args

                    foreach( var t in theGame.dangerTiles )
                    {
                        // Each danger tile whose tile ID equals this index gets a 64x64 overlay
                        // sprite at the tile's pixel position, whatever the current tile size.
                        if( t.tile.iTileID == index )
                        {
                            // The overlay is drawn with the forced sort value raised by 0.1
                            // (capped at 1) and the saved value is restored afterwards, so
                            // following tiles keep the old value. Example: 0.95 becomes 1.0 for
                            // the overlay, then back to 0.95.
                            float draw = fForcedDrawSortValue;
                            fForcedDrawSortValue += 0.1f;
                            if( fForcedDrawSortValue > 1 )
                            {
                                fForcedDrawSortValue = 1;
                            }

                            DrawSpriteToScreenCoordinates(sprite_dangerTile, (int)xScreenPos, (int)yScreenPos, 64, 64);
                            fForcedDrawSortValue = draw;
                        }
                    }
                    xScreenPos += fTileSizeThisFrame;
                }
            }
        }


        public void DrawNiceLightingForLos(wgWorldData theWorld)
        {
        }

        /// <summary>
        /// Builds the overworld's unexplored-area layer: parchment is tiled into fowCutoutRT,
        /// copied opaque into unexploredOverworldRT, then each carve vector draws a scribble
        /// through fowScribbleShader. It expects an open batch on entry and leaves
        /// jankStretchTestRT bound with an open BackToFront AlphaBlend batch, on the normal path
        /// and on each failure path, so the caller can keep drawing.
        /// </summary>
        void DrawOverworldUnexploredAreaRT( wgWorldData theWorld, List<Vector3> carveVectors )
        {
            // render to RT
            spriteBatch.End();
            // Opaque blending makes the parchment overwrite whatever the target held.
            graphics.GraphicsDevice.SetRenderTarget( fowCutoutRT );
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null);

            // start with a picture of parchment as our backdrop, to be written over
            dmSprite parchment = GetSpriteByName("map_parchment");
            // The parchment scrolls with the camera: camera tiles times 64 pixels, wrapped by the
            // texture size. Example: camera x 10.5 and a 512 px wide parchment gives 672 % 512 =
            // 160, so tiling starts at x = -160.
            int xOffset = ((int)(fCameraXPosition * 64)) % parchment.Width;
            int yOffset = ((int)(fCameraYPosition * 64)) % parchment.Height;

            parchment.drawSort = 1; // nobody can beat this

            // Tiles start at the negative offset and repeat until past the window's right and
            // bottom edges, leaving no gap.
            for (int horIndex = 0 - xOffset; horIndex < fWindowXSize; horIndex += parchment.Width)
            {
                for (int vertIndex = 0 - yOffset; vertIndex < fWindowYSize; vertIndex += parchment.Height)
                {
                    DrawSpriteToScreenCoordinates(parchment, horIndex, vertIndex, parchment.Width, parchment.Height);
                }
            }
            
            // Ending the batch flushes the parchment into fowCutoutRT before the target changes.
            spriteBatch.End();

            // draw the cutout we want applied...
            graphics.GraphicsDevice.SetRenderTarget( unexploredOverworldRT );
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null);

            // render the alpha'd RT to the screen
            try
            {
                // Copies the whole parchment target, stretched to window size, into
                // unexploredOverworldRT.
                spriteBatch.Draw(fowCutoutRT, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), fowCutoutRT.Bounds, Color.White);
            }
            catch (Exception)
            {
                // If the draw throws, the method restores the same target and batch state it
                // leaves on success, then stops without carving.
                spriteBatch.End();
                graphics.GraphicsDevice.SetRenderTarget(jankStretchTestRT);

                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                graphics.ApplyChanges();

                return;
            }
            spriteBatch.End();

            // now render another rt over it for overlay-magic-is-real reals
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null, fowScribbleShader);
            fowScribbleShader.Parameters["fowScreenTexture"].SetValue(fowCutoutRT);


            // Two scribble sheets; carve values of 100 and above read from the second one.
            Texture2D tempTest = texturesByID[GetSpriteByName("map_scribble").iTextureID].Texture;
            Texture2D tempTest2 = texturesByID[GetSpriteByName("map_scribble_02").iTextureID].Texture;

            // Each vector holds a tile's screen x and y, and in Z the layer returned by
            // DrawTerrainTileToLocation during the grass pass.
            foreach( Vector3 posAndID in carveVectors )
            {
                // The carve position is passed to the shader normalised to the window, so x 640 on
                // a 1280 px window becomes 0.5.
                fowScribbleShader.Parameters["sourcePixelLoc"].SetValue(new Vector2( posAndID.X / fWindowXSize, posAndID.Y / fWindowYSize ) );

                fowScribbleShader.CurrentTechnique.Passes[0].Apply();
                graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                graphics.ApplyChanges();

                Rectangle scribbleRect = new Rectangle( 0, 0, 64, 64 );

                // A layer of 0 draws the plain alphaCarvingTexture at the tile position and skips
                // the scribble setup.
                if (posAndID.Z == 0)
                {
                    // oh god this is a bad idea but she's a fighter
                    try
                    {
                        spriteBatch.Draw(alphaCarvingTexture, new Rectangle((int)posAndID.X, (int)posAndID.Y, 64, 64), Color.White);
                        continue;
                    }
                    catch (Exception)
                    {
                        spriteBatch.End();
                        graphics.GraphicsDevice.SetRenderTarget(jankStretchTestRT);
                        spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                        return;
                    }
                }

                Texture2D carveTex = tempTest;
                // Z minus 1 picks the 64 px column in the sheet; values of 100 and above switch to
                // the second sheet after subtracting 99. Example: Z = 3 gives column 2, source x
                // 128 of map_scribble; Z = 101 gives column 1, source x 64 of map_scribble_02.
                int yeah = (int)posAndID.Z - 1;
                int isTheMan = 0;

                if( yeah >= 100 )
                {
                    yeah -= 99;
                    carveTex = tempTest2;
                }

                scribbleRect = new Rectangle(yeah * 64, isTheMan, 64, 64);

                // The shader receives the column index divided by 16, and the size of one 64 px
                // cell as a fraction of the window on each axis.
                fowScribbleShader.Parameters["carveUVRange"].SetValue( new Vector2( (float)yeah/16f, 0 ));
                fowScribbleShader.Parameters["overlayX"].SetValue( 64f/fWindowXSize );
                fowScribbleShader.Parameters["overlayY"].SetValue( 64f/fWindowYSize );

                // The pass is applied again so the parameter values just set are the ones used for
                // this draw.
                fowScribbleShader.CurrentTechnique.Passes[0].Apply();
                graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                graphics.ApplyChanges();

                try
                {
                    spriteBatch.Draw(carveTex, new Rectangle((int)posAndID.X, (int)posAndID.Y, 64, 64), scribbleRect, Color.White);
                }
                catch (Exception)
                {
                    spriteBatch.End();
                    graphics.GraphicsDevice.SetRenderTarget(jankStretchTestRT);

                    spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                    return;
                }
            }

            // Ending the batch flushes all carves into unexploredOverworldRT.
            spriteBatch.End();

            // but wait! we're not done. Draw to screen space time!
            graphics.GraphicsDevice.SetRenderTarget(jankStretchTestRT);

            // Restores the main target and an alpha-blended back-to-front batch for the rest of
            // the frame.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
        }


        /// <summary>
        /// Draws the overworld ground for the visible tiles into overworldGroundRT and records a
        /// carve vector for each tile whose draw returns a layer of zero or more. It then builds
        /// the unexplored layer and draws the ground target full-screen into the main target. It
        /// expects an open batch on entry.
        /// </summary>
        public void DrawOverworldGrassBase(wgWorldData theWorld)
        {
            // render grass only to RT
            spriteBatch.End();
            graphics.GraphicsDevice.SetRenderTarget(overworldGroundRT);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, null, null);

            WorldTile groundTile = theGame.GetTileArchetype("grass_tile");

            // Scratch tile: each world tile is copied into it before its texture is changed, so
            // the world's own tiles keep their textures.
            WorldTile disposableTile = new WorldTile();

            groundTile.bIsLit = true;
            groundTile.bExplored = true;
            groundTile.bHasHeroLOS = true;

            int xPos = (int)fXScreenPosThisFrame;
            int yPos = (int)fYScreenPosThisFrame;

            // Visible tile counts plus one for the partly shown tile at the far edge.
            int yash = (int)(fWindowXSize / fTileSizeThisFrame) + 1;
            int yar = (int)(fWindowYSize / fTileSizeThisFrame) + 1;

            // Negative pixel offset from the camera's fractional position, shared by every tile
            // this pass.
            float xup = 0 - fTileSizeThisFrame * (fXScreenPosThisFrame - xPos);
            float yup = 0 - fTileSizeThisFrame * (fYScreenPosThisFrame - yPos);

            float realYup = yup;

            // The ground pass draws with a forced sort value of 0.99, switched off again once the
            // loop ends.
            bUseForcedDrawSortValue = true;
            fForcedDrawSortValue = 0.99f;

            List<Vector3> carveVectors = new List<Vector3>();

            // Columns in the outer loop, rows in the inner; negative columns are skipped but still
            // advance xup.
            for (int xiter = xPos; xiter <= xPos + yash; xiter++)
            {
                if (xiter < 0)
                {
                    xup += fTileSizeThisFrame;
                    continue;
                }

                for (int yiter = yPos; yiter <= yPos + yar; yiter++)
                {
                    WorldTile yeah = theWorld.GetTile(xiter, yiter);

                    if( yeah != null )
                    {
                        disposableTile.CopyTile( yeah );
                        disposableTile.bIsInOverworld = true;

                        // dumb! This is a hack!
                        if (xiter > 80 && yiter > 80 )
                        {
                            // south pole
                            disposableTile.iTextureID = groundTile.iTextureID;
                            // Tiles with both coordinates above 80 use the ground texture with one
                            // of 8 frames from its second row. The seed is the tile ID squared, so
                            // a tile gets the same frame every frame. The frame times 64 gives a
                            // source x from 0 to 448.
                            int texValue = new Random( disposableTile.iTileID * disposableTile.iTileID ).Next() % 8;
                            texValue *= 64;
                            disposableTile.texCoords.X = texValue;
                            disposableTile.texCoords.Y = 64;
                        }
                        else
                        {
                            // Other non-default terrain also uses the ground texture, cycling
                            // through four frames by column. Example: column 6 gives 6 % 4 = 2,
                            // source x 128, row 0.
                            if (disposableTile.iTerrain != default(TerrainType))
                            {
                                disposableTile.iTextureID = groundTile.iTextureID;
                                disposableTile.texCoords.X = 64 * (xiter % 4);

                                disposableTile.texCoords.Y = 0;
                            }
                        }

                        // The returned layer feeds the carve list; a negative value means no carve
                        // for this tile.
                        int drawnLayer = DrawTerrainTileToLocation(disposableTile, (int)xup, (int)yup, (int)fTileSizeThisFrame, false);

                        // use last drawn layer to set a draw value later on?
                        if (drawnLayer >= 0)
                        {
                            carveVectors.Add(new Vector3(xup, yup, drawnLayer));
                        }
                    }

                    yup += fTileSizeThisFrame;
                }

                xup += fTileSizeThisFrame;
                // Back to the top row's pixel y for the next column.
                yup = realYup;
            }

            bUseForcedDrawSortValue = false;

            // This call ends the current batch and leaves jankStretchTestRT bound with a new
            // batch, so the draw below lands in the main target.
            DrawOverworldUnexploredAreaRT(theWorld, carveVectors);

            // draw the ground RT to the screen
            Rectangle theRect = new Rectangle( 0, 0, (int)fWindowXSize, (int)fWindowYSize );
            // Drawn at layer depth 1, the back of a BackToFront batch, so sprites queued later in
            // this batch sort over it.
            spriteBatch.Draw(overworldGroundRT, theRect, overworldGroundRT.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1);
            return;
        }

        public void DrawOverworldCutoutLayer()
        {
            Rectangle theRect = new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize);
            // Layer depth 0 is the front of the BackToFront batch left open by the unexplored
            // pass, so the cutout covers everything queued in that batch.
            spriteBatch.Draw(unexploredOverworldRT, theRect, unexploredOverworldRT.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
        }


        /// <summary>
        /// Renders the finished frame: binds the back buffer, clears it to black and stretches
        /// jankStretchTestRT to the full back buffer size. It begins its own batch, so no batch may
        /// be open on entry, which is how Draw leaves things.
        /// </summary>
        public void FinishDrawRenderToWindow()
        {
            // shut down the Render to texture code and render our game in standard resolution to the screen.
            graphics.GraphicsDevice.SetRenderTarget( null );

            graphics.GraphicsDevice.Clear(Color.Black);

            // Back buffer widths outside 1280 to 1920 use anisotropic filtering for the stretch;
            // widths inside that range use point sampling.
            if (graphics.PreferredBackBufferWidth < 1280 || graphics.PreferredBackBufferWidth > 1920)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, null, null);
            }
            else
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
            }

            float scale = (float)graphics.PreferredBackBufferHeight / fWindowYSize;
            int winWidthHere = graphics.PreferredBackBufferWidth;

            // The target fills the whole back buffer, so its aspect ratio is not preserved.
            Rectangle theRect = new Rectangle(0, 0, (int)(graphics.PreferredBackBufferWidth * 1f), (int)(graphics.PreferredBackBufferHeight * 1f));
            spriteBatch.Draw(jankStretchTestRT, theRect, jankStretchTestRT.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);

            spriteBatch.End();
        }


        /// <summary>
        /// Returns the visible area in tile coordinates, grown by the border on every side.
        /// Example: camera (10.5, 4.2), a 1280x720 window and 64 px tiles give (10, 4, 21, 12); a
        /// border of 2 gives (8, 2, 25, 16).
        /// </summary>
        public Rectangle GetRectangleForScreenViewThisFrame( int iOptionalBorderIncrease )
        {
            int xPos = (int)fXScreenPosThisFrame;
            int yPos = (int)fYScreenPosThisFrame;

            int xMax = (int)(fWindowXSize / fTileSizeThisFrame) + 1;
            int yMax = (int)(fWindowYSize / fTileSizeThisFrame) + 1;

            return new Rectangle( 
                xPos - iOptionalBorderIncrease, 
                yPos - iOptionalBorderIncrease, 
                xMax + iOptionalBorderIncrease * 2, 
                yMax + iOptionalBorderIncrease * 2 );
        }


        public void DrawTilesToScreen(wgWorldData theWorld)
        {
            // TT_MAX means no terrain filter: every tile is drawn.
            DrawTilesToScreen(theWorld, TerrainType.TT_MAX);
        }

        /// <summary>
        /// Draws an optional level backdrop and starfield, then the visible tile grid, optionally
        /// limited to one terrain type. It also stores the grid's pixel offset in m_xPixelPos and
        /// m_yPixelPos, which AdjustFOWColorArray uses to place the fog rectangle.
        /// </summary>
        public void DrawTilesToScreen(wgWorldData theWorld, TerrainType ttOnlyDrawThis)
        {
            if( theGame.theCurrentLevel != null && theGame.theCurrentLevel.ShouldDrawBackdrop() )
            {
                // draw someting
                TextureInfo tex = GetTextureByName("textures/tower_backdrop");

                Rectangle texRect = new Rectangle( 0, 0, tex.Texture.Width, tex.Texture.Height );

                // cute
                int hoffset = 0 - (int)(((float)theGame.dungeonMans.Location.X / (float)theGame.theCurrentLevel.WorldSizeX) * 100f);
                int voffset = 0 - (int)(((float)theGame.dungeonMans.Location.Y / (float)theGame.theCurrentLevel.WorldSizeY) * 100f);

                Rectangle screenRect = new Rectangle( hoffset, voffset, (int)fWindowXSize + 128, (int)fWindowYSize + 128 );
                spriteBatch.Draw( tex.Texture, screenRect, texRect, Color.White );
            
            }

            if (bSpaceGridMode)
            {
                DrawStarfield();
            }

            // Draw the tile grid
            int xPos = (int)fXScreenPosThisFrame;
            int yPos = (int)fYScreenPosThisFrame;

            int xMax = (int)(fWindowXSize / fTileSizeThisFrame) + 1;
            int yMax = (int)(fWindowYSize / fTileSizeThisFrame) + 1;

            float tempPixel = m_xPixelPos;

            // The offset is kept in fields as well as locals so the fog pass lines up with this
            // grid.
            m_xPixelPos = 0 - fTileSizeThisFrame * (fXScreenPosThisFrame - xPos);
            m_yPixelPos = 0 - fTileSizeThisFrame * (fYScreenPosThisFrame - yPos);

            float xup = m_xPixelPos;
            float yup = m_yPixelPos;
            float realYup = m_yPixelPos;

            // When filtering by terrain, DrawTerrainTileToLocation is asked to draw states as
            // well.
            bool doStates = ttOnlyDrawThis != TerrainType.TT_MAX;

            WorldTile replaceTile = null;
            if( theWorld != null && theWorld.genData != null )
            {
                replaceTile = theWorld.genData.groundTile;
            }

            for (int i = xPos; i <= xPos + xMax; i++)
            {
                if (i < 0)
                {
                    xup += fTileSizeThisFrame;
                    continue;
                }
                for (int j = yPos; j <= yPos + yMax; j++)
                {
                    // draw at (i, j)

                    WorldTile tile = theWorld.GetTile(i, j);

                    if (tile != null)
                    {
                        bool doIt = true;
                        if( ttOnlyDrawThis != TerrainType.TT_MAX )
                        {
                            if( tile.iTerrain != ttOnlyDrawThis )
                            {
                                doIt = false;
                            }
                        }

                        if( doIt )
                        {
                            // In generated worlds other than the Voronoi overworld, non-floor
                            // tiles are given the ground tile's texture. This writes straight into
                            // the world's tile objects.
                            if( theWorld.genData != null && ! ( theWorld is dmVoronoiOverworld ) )
                            {
                                // try to omg
                                if( ! tile.IsFloor() )
                                {
                                    tile.iTextureID = replaceTile.iTextureID;
                                    tile.texCoords = replaceTile.texCoords;

                                    if (theWorld is dmAcademy)
                                    {
                                        int tjid = tile.iTileID;
                                        // In the academy, column parity plus row parity picks a
                                        // source x of 0, 64 or 128. Example: width and height 40,
                                        // tile 83 gives 83 % 40 = 3, so 1, and 83 / 40 = 2, so 0,
                                        // for a source x of 64.
                                        tile.texCoords.X = ((tjid % theWorld.WorldSizeX) % 2 + (tjid / theWorld.WorldSizeY) % 2) * 64;
                                    }
                                    else
                                    {
                                        // Elsewhere the tile's x variance shifts the source one 64
                                        // px frame per step.
                                        tile.texCoords.X += 64 * tile.iXVariance;
                                    }
                                }
                            }

                            // Space grid mode draws a 2 px indigo 64x64 outline for unclipped
                            // tiles instead of textures; shatter mode draws no tiles.
                            if (bSpaceGridMode)
                            {
                                int hsize = 2;
                                Color lineColor = Color.Indigo;

                                if (!tile.bClipped)
                                {
                                    DrawRectangle(new Rectangle((int)xup, (int)yup, 64, 64), lineColor, hsize);
                                }
                            }
                            else if (!bShatterWorldMode)
                            {
                                DrawTerrainTileToLocation(tile, (int)xup, (int)yup, (int)fTileSizeThisFrame, doStates);
                            }
                        }
                    }
                    yup += fTileSizeThisFrame;
                }
                xup += fTileSizeThisFrame;
                yup = realYup;
            }
        }

        /// <summary>
        /// Optionally ends the current batch first, because Begin cannot be called while a batch is
        /// open.
        /// </summary>
        public void EnableSpriteAlphaAndStartNewBatch(bool bEnabled, bool bEndFirst)
        {
            if (bEndFirst)
            {
                spriteBatch.End();  // Done drawing sprites for this pass
            }

            EnableSpriteAlphaAndStartNewBatch(bEnabled);
        }

        /// <summary>
        /// Starts a back-to-front batch, alpha-blended when enabled and opaque otherwise; no batch
        /// may be open.
        /// </summary>
        public void EnableSpriteAlphaAndStartNewBatch(bool bEnabled)
        {
            if (bEnabled)
            {
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            }
            else
            {
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque);
            }
        }

        /// <summary>
        /// Ends the current batch and starts an immediate batch, so each sprite is sent as it is
        /// drawn, with non-premultiplied alpha.
        /// </summary>
        public void EnableNonPremultipliedDeferred()
        {
            spriteBatch.End();  // Done drawing sprites for this pass
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
        }

        /// <summary>
        /// Samples the level in a tile grid from the camera's tile and writes black, with alpha set
        /// by tile brightness, into any of the still, origin and destination fog arrays. The loop
        /// runs by column, but index outerCount + innerCount * width is row-major, so each array
        /// must hold the texture's width times height. The texture must be wider and taller than
        /// the grid, which is the window in tiles plus 5 per axis.
        /// </summary>
        public void AdjustFOWColorArray(dmDungeonLevel level, bool bFillStillArray, bool bFillOriginArray, bool bFillDestArray )
        {
            int xPos = (int)fXScreenPosThisFrame;
            int yPos = (int)fYScreenPosThisFrame;

            if( bFillDestArray || bFillOriginArray )
            {
                // do fix
                Vector2 deltaSinceStart = theGame.dungeonMans.smoothMovement.vDestinationPosition - theGame.vCameraAnchor;
                bool bCameraWillMove = true;
                Vector2 result = theGame.GetNewCamAnchorPositionBasedOnDelta(deltaSinceStart, ref bCameraWillMove );
                if( bCameraWillMove )
                {
                    if( result.X < 0 )
                    {
                        xPos--;
                    }

                    if( result.Y < 0 )
                    {
                        yPos--;
                    }
                }
            }

            int xToIter = (int)(fWindowXSize / fTileSizeThisFrame) + 4;
            int yToIter = (int)(fWindowYSize / fTileSizeThisFrame) + 4;

            int xOverage = (int)Math.Floor(fXScreenPosThisFrame - xPos);
            int yOverage = (int)Math.Floor(fYScreenPosThisFrame - yPos);

            // The fog rectangle starts at the pixel offset stored by DrawTilesToScreen, so that
            // method must run first in the frame.
            fowSmallRect.X = (int)m_xPixelPos;
            fowSmallRect.Y = (int)m_yPixelPos;

            int outerCount = 0;
            int innerCount = 0;
            for (int i = xPos; i <= xPos + xToIter; i++)
            {
                // draw at (i, j)
                for (int j = yPos; j <= yPos + yToIter; j++)
                {
                    WorldTile tile = level.GetTile(i, j);

                    // Brightened colors correspond to exploration (but may be dark), OR
                    // actively being looked at (by the party's collective LOS)
                    float replaceVal = 0;
                    if (tile != null)
                    {
                        replaceVal = tile.fBrightness;

                        if( tile.iTerrain == TerrainType.TT_NODRAW )
                        {
                            replaceVal = 1;
                        }
                    }

                    if (bFillStillArray)
                    {
                        // Multiplying black by (1 - brightness) scales alpha, so brightness 0.25
                        // gives black at alpha about 191.
                        fowColorArray[outerCount + innerCount * fowSmallTexture.Width] = Color.Black * (1 - replaceVal);
                    }

                    if (bFillOriginArray)
                    {
                        fowSmoothOriginColorArray[outerCount + innerCount * fowSmallTexture.Width] = Color.Black * (1 - replaceVal);
                    }
                    
                    if (bFillDestArray)
                    {
                        fowSmoothDestColorArray[outerCount + innerCount * fowSmallTexture.Width] = Color.Black * (1 - replaceVal);
                    }

                    innerCount++;
                }
                outerCount++;
                innerCount = 0;
            }
        }

        /// <summary>
        /// Draws the per-frame overlays: an optional fade, then the fog texture (blended during
        /// smooth moves outside the overworld), then the rage or low-health edge effect. It expects
        /// an open batch on entry, and every path ends its last batch before returning.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            vecXPLoc = GetScreenSpaceFromWorldLocation(theGame.dungeonMans);
            // The XP award anchor is placed 32 px below the hero's screen position.
            vecXPLoc.Y += 32;

            // The award counter resets once the float timer has run out.
            if( fXPAwardFloatTimer <= 0 )
            {
                iXPAwardCounters = 0;
            }

            // The fade tints a full-window quad with fadeColor in its own batch, drawn into
            // whatever target is current before the switch below.
            if (bFadeMode)
            {
                spriteBatch.End();

                spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);

                spriteBatch.Draw(
                    m_DebugTexture.Texture,
                    new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize),
                    fadeColor);
            }

            spriteBatch.End();
            graphics.GraphicsDevice.SetRenderTarget(jankStretchTestRT);

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            // chill out here for FOW
            fowSmallTexture.SetData<Color>(fowColorArray);

            if( bSpaceGridMode )
            {
                UpdateStarfield();
            }

            dmHero hero = theGame.dungeonMans;
            if (!hero.bDebugMode && !theGame.InEditMode() && !theGame.bDontDrawFOW)
            {

                // smoothie
                if( ! hero.DoneSmoothMoving() )
                {
                    // Blending happens only while the hero is mid-move on a dungeon level that
                    // enforces line of sight.
                    if(theGame.theCurrentLevel is dmDungeonLevel && (theGame.theCurrentLevel as dmDungeonLevel).enforceLOS() )
                    {
                        AdjustFOWColorArray((dmDungeonLevel)theGame.theCurrentLevel, true, false, false);

                        // She wrecked meh with multiplication but works!
                        float percent = hero.PercentRemainingInCurrentTileDuringSmoothMove();

                        Vector2 upDown = hero.smoothMovement.vDestinationPosition - hero.GetWorldPosition();
                        // When moving left or up, the shifted coordinate falls off the first
                        // column or row there, and those texels take the destination colour
                        // unblended.
                        int addYup = upDown.Y < 0 ? -1 : 0;

                        int addXup = upDown.X < 0 ? -1 : 0;

                        for (int x = 0; x < fowSmallTexture.Width; x++)
                        {

                            for (int y = 0; y < fowSmallTexture.Height; y++)
                            {


                                int modX = x + addXup;
                                int modY = y + addYup;

                                int index = x + y * fowSmallTexture.Width;

                                if ((modX < fowSmallTexture.Width) && (modY < fowSmallTexture.Height) && modY >= 0 && modX >= 0)
                                {
                                    Color resultOne = fowSmoothOriginColorArray[index] * percent;
                                    Color resultTwo = fowSmoothDestColorArray[index] * (1 - percent);

                                    fowMix[index].R = (byte)(resultTwo.R + resultOne.R);
                                    fowMix[index].G = (byte)(resultTwo.G + resultOne.G);
                                    fowMix[index].B = (byte)(resultTwo.B + resultOne.B);
                                    fowMix[index].A = (byte)(resultTwo.A + resultOne.A);
                                } 
                                else
                                {
                                    fowMix[index] = fowSmoothDestColorArray[index];
                                }
                            }

                        }
                        // Slot 0 is unbound first because XNA rejects SetData on a texture still
                        // set on the device.
                        graphics.GraphicsDevice.Textures[0] = null; 
                        fowSmallTexture.SetData<Color>(fowMix);
                    }
                }
                else
                {
                    bDebugBlendFOWHasBeenSet = false;
                }


                // The overworld has no fog quad; it uses the unexplored cutout layer instead.
                if( ! hero.bIsInOverworld )
                {
                    // dip only when not in overworld
                    spriteBatch.Draw(fowSmallTexture, fowSmallRect, Color.White);
                }
            }

            // Each edge effect below opens and ends its own batch.
            spriteBatch.End();

            int hackyVar = 0;


            if (theGame.dungeonMans != null )
            {
                // ugly edge
                int bottom = (int)fWindowYSize / 32;
                int right = (int)fWindowXSize / 32;

                // Raging: rows 0 and bottom are set to full red, rows 1 and bottom - 1 pulse red,
                // and all other texels are cleared. Only the red channel is written on the edge
                // rows. The texture must be 64x64, and randTable1 is read 128 times per frame.
                if (theGame.dungeonMans.bIsRaging)
                {
                    for (int horIndex = 0; horIndex < 64; horIndex++)
                    {
                        for (int vertIndex = 0; vertIndex < 64; vertIndex++)
                        {
                            int index = horIndex + vertIndex * 64;

                            if (vertIndex == 0 || vertIndex == bottom)
                            {
                                // full red
                                fowColorArray[index].R = (byte)(255);
                            }
                            else if (vertIndex == 1 || vertIndex == bottom - 1)
                            {
                                float randNum = dmUtilities.randTable1[hackyVar].X;
                                // Each texel pulses at its own random rate, with red between about
                                // 28 and 156.
                                fowColorArray[index].R = (byte)(((92) + Math.Sin(theGame.dTotalGameSeconds * 6.28 * randNum * 3) * 64));


                                hackyVar++;
                            }
                            else
                            {
                                fowColorArray[index] = new Color(0, 0, 0, 0);
                            }
                        }
                    }
                    spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                    graphics.GraphicsDevice.Textures[0] = null;
                    fowSmallTexture.SetData<Color>(fowColorArray);
                    spriteBatch.Draw(fowSmallTexture, new Rectangle(0, 0, 2048, 2048), Color.White);

                    spriteBatch.End();
                    // Returning skips the low-health effect while raging.
                    return;
                }
                else
                {
                    // rage strobe instead
                    if (theGame.dungeonMans.health <= theGame.dungeonMans.maxHealth * 0.4f)
                    {
                        float factor = 1 - (theGame.dungeonMans.health / (theGame.dungeonMans.maxHealth * 0.4f));
                        factor = Math.Max(0.2f, factor);

                        for (int horIndex = 0; horIndex < 64; horIndex++)
                        {
                            for (int vertIndex = 0; vertIndex < 64; vertIndex++)
                            {
                                int index = horIndex + vertIndex * 64;

                                // Border texels within one texel of each edge pulse at 2 * factor
                                // cycles per game second, with red 92 ± 64 * factor and alpha 255
                                // * factor, so the pulse speeds up and grows bolder as health
                                // falls.
                                if (vertIndex == 0 || vertIndex >= bottom - 1 || horIndex == 0 || horIndex >= right - 1 )
                                {
                                    // full red

                                    fowColorArray[index].R = (byte)(((92) + Math.Sin(theGame.dTotalGameSeconds * 6.28 * (2 * factor)) * 64 * factor));
                                    fowColorArray[index].A = (byte)((255f) * factor);

                                    // take it from vedar gal w guns blazing
                                    dmItem item = theGame.dungeonMans.equippedItems[(int)ESlot.ES_RightHand];
                                    // With that weapon in the right hand, the red base drops to 75
                                    // and blue pulses around 130 in step with it.
                                    if (item != null && item.ArchetypeName == "weapon_vedar_gal")
                                    {
                                        fowColorArray[index].R = (byte)(((75) + Math.Sin(theGame.dTotalGameSeconds * 6.28 * (2 * factor)) * 64 * factor));
                                        fowColorArray[index].B = (byte)((130) + Math.Sin(theGame.dTotalGameSeconds * 6.28 * (2 * factor)) * 64 * factor);
                                    }
                                }
                                else
                                {
                                    fowColorArray[index] = new Color(0, 0, 0, 0);
                                }
                            }
                        }
                        spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                        graphics.GraphicsDevice.Textures[0] = null;
                        fowSmallTexture.SetData<Color>(fowColorArray);
                        spriteBatch.Draw(fowSmallTexture, new Rectangle(0, 0, 2048, 2048), Color.White);

                        spriteBatch.End();
                    }
                }
            }
        }
    }
}
