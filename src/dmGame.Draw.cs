/*
 * Renders one frame of the game by layering passes in a fixed order, all through the shared
 * renderer object. It first handles the menu and loading screens, which return early. Otherwise it
 * draws the world, unless the hero is blind: ground tiles, then terrain and actors row by row with
 * a forced sort value, then particles, floating text and champion glows. Next come the modal
 * screens and the HUD. The late passes run only outside edit mode: UI frames, tooltips and the
 * ally/enemy edge outlines. Mouse and gamepad icons go last. Flags such as bHideGameUI are set by
 * earlier passes in the frame and read by later ones, so moving a block changes which later blocks
 * run.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Timers;

using System.Diagnostics;
using DungeonMans.VSMode;

namespace DungeonMans
{
    public partial class dmGame : Game
    {
        /// <summary>
        /// The time between the reset at the start and the Stop at the end is the cost of drawing
        /// the frame, measured by renderUpdateTimer.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // Becomes true only if at least one of the 16 sampler slots was switched, so
            // ApplyChanges runs only on frames where a slot changed.
            bool bNeedsForceChange = false;

            // Every LinearWrap sampler state in the 16 slots is replaced with LinearClamp, so
            // texture sampling clamps at the edges instead of wrapping.
            for (int i = 0; i < 16; ++i)
            {
                if (GraphicsDevice.SamplerStates[i] == SamplerState.LinearWrap)
                {
                    bNeedsForceChange = true;
                    GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
                }
            }

            if (bNeedsForceChange)
            {
                graphics.ApplyChanges();
            }




            // The frame time arrives in milliseconds and is stored in seconds after the divide
            // below; for example, 16 ms becomes 0.016.
            m_dRenderUpdateFrameTime = gameTime.ElapsedGameTime.TotalMilliseconds;
            m_dRenderUpdateFrameTime /= 1000;

            renderUpdateTimer.Reset();
            renderUpdateTimer.Start();

            theRenderer.bUseForcedDrawSortValue = false;

            // The main menu and the data cruncher screen draw only an optional dialog box, then
            // return early. base.Draw still runs and the enter-for-render flag is still cleared,
            // as at the normal end of the method.
            if (bShowMainMenu || bShowDataCruncher)
            {
                if (bDialogBoxMode == true)
                {
                    theRenderer.DrawDialogBox(this);
                }

                bEnterForRenderFrame = false;
                base.Draw(gameTime);
                return;
            }

            if (bGameNotLoadedYet)
            {
                //init text to make it appear as if game crunching is progressing
                iJokeMessageTimeRemaining -= (int)(GameUpdateFrameDeltaTime * 1000d);

                if (iJokeMessageTimeRemaining < 0)
                {
                    // The new interval is added to the overshoot, not assigned. For a non-negative
                    // random value the next message change comes 3000 to 8999 ms later.
                    iJokeMessageTimeRemaining += 3000 + dmUtilities.RandomInt() % 6000;

                    if (strWorldGenMessages != null)
                    {
                        // Only the first line of the generation messages is replaced, and only
                        // when the array exists.
                        strWorldGenMessages[0] = dmUtilities.RollOnTable("comedy_loading_message");
                    }

                }
                theRenderer.UpdateScreenDuringFrameChokingGeneration(strWorldGenMessages);
                bEnterForRenderFrame = false;
                base.Draw(gameTime);
                return;
            }

            // This one-shot flag is cleared before the tile data is rebuilt, so the rebuild runs
            // on this draw only. If no level is loaded, nothing is rebuilt.
            if (bForceCymeroRenderRecalculateBeforeNextDraw)
            {
                bForceCymeroRenderRecalculateBeforeNextDraw = false;

                if (theCurrentLevel != null)
                {
                    theCurrentLevel.CreateCymeroRenderDataForTiles();
                }
            }


            // The integer division runs after the cast. A 1280-pixel-wide window gives 1280 / 128
            // = 10, so drawing starts 10 tiles left of the centre tile.
            int iStartingWorldDrawX = iXCenterScreenTile - (int)theRenderer.fWindowXSize / (2 * 64);
            int iStartingWorldDrawY = iYCenterScreenTile - (int)theRenderer.fWindowYSize / (2 * 64);

            if (camShakeTime > 0 && option_screenShake)
            {

                // Each shake offset falls in the range -0.5 to 0.5. While shaking, the frame
                // origin is fixed at 10 tiles left of and 5 tiles above the centre tile, instead
                // of being derived from the window size.
                double dOffsetX = -0.5 + rand.NextDouble();
                double dOffsetY = -0.5 + rand.NextDouble();


                theRenderer.BeginDrawFrame(iXCenterScreenTile - 10, iYCenterScreenTile - 5, 64, dOffsetX, dOffsetY, dungeonMans.iCurrentFloor - 1);
            }
            else
            {
                theRenderer.BeginDrawFrame(iStartingWorldDrawX, iStartingWorldDrawY, 64, 0, 0, dungeonMans.iCurrentFloor - 1);
            }


            // Collects monsters that get a glow pass later. Revealed-through-LOS monsters, retired
            // Dungeonmans and forced-glow monsters are tinted cyan. Champions above tier 2 are
            // added without a tint change, because their color is animated later.
            List<dmMonster> listInspectableActorsForGlow = new List<dmMonster>();

            for (int i = 0; i < allUpdateActors.Count; ++i)
            {
                dmMonster dmm = allUpdateActors[i] as dmMonster;

                if (dmm != null && dmm.iRevealedDespiteLOSRounds > 0 || allUpdateActors[i] is dmRetiredDungeonmansMonster || (dmm != null && dmm.fForcedGlowEffectScale > 0))
                {
                    listInspectableActorsForGlow.Add(dmm);
                    dmm.edgeShaderColor = EvlatroColor.Cyan;
                }
                else if (dmm is dmMonster && dmm.iChampionTier > 2)
                {
                    listInspectableActorsForGlow.Add(dmm);
                }
            }

            // A non-zero blindness counter skips the whole world pass, and only the renderer's own
            // Draw runs, in the else branch.
            if (dungeonMans.iBlindnessCounter == 0)
            {



                //DRAW TILES
                if (dungeonMans.bIsInOverworld)
                {

                    theRenderer.DrawOverworldGrassBase(theCurrentLevel);

                }
                else
                {

                    theRenderer.DrawTilesToScreen(theCurrentLevel);

                }




                //DRAW GRASS OVERLAYS AS NEEDED
                theRenderer.EnableSpriteAlphaAndStartNewBatch(true, true);
                theRenderer.DrawTileAlphaInformationToScreen(theCurrentLevel);


                //draw entity group by group by group

                Vector2 cameraWorldPosition = theRenderer.GetCameraPosition();

                // The grid starts two tiles left of and above the camera, so that sprites which
                // overhang from off-screen tiles are still drawn.
                int startingTileXForGrid = (int)cameraWorldPosition.X - 2;
                int startingTileYForGrid = (int)cameraWorldPosition.Y - 2;


                int iLocalReverseYIndex = 0;

                for (iLocalReverseYIndex = 0; iLocalReverseYIndex < allActors.Count; ++iLocalReverseYIndex)
                {
                    if (allActors[iLocalReverseYIndex].Location.Y >= startingTileYForGrid)
                    {
                        break;
                    }
                }

                // From here on, draw order comes from the forced sort value instead of each
                // sprite's own value. It is reset to the same 0.98 before each of the two row
                // loops.
                theRenderer.bUseForcedDrawSortValue = true;
                theRenderer.fForcedDrawSortValue = 0.98f;






                int iLocalWorldX = 0;
                int iLocalWorldY = 0;
                int iLocalWorldMaxX = (int)(theRenderer.fWindowXSize / 64);
                int iLocalWorldMaxY = (int)(theRenderer.fWindowYSize / 64);

                //draw base layer first

                float localStartingSortValue = theRenderer.fForcedDrawSortValue;

                // The terrain base pass covers the visible rows plus 4 extra. A 720-pixel-tall
                // window gives 11 + 4 = 15 rows, and the sort value steps down 0.03 per row, from
                // 0.98 to about 0.53.
                for (int i = startingTileYForGrid; i < (iLocalWorldMaxY + 4) + startingTileYForGrid; ++i)
                {
                    theRenderer.DrawWorldTerrainPass(theCurrentLevel, i, false);
                    theRenderer.fForcedDrawSortValue -= 0.03f;
                }

                theRenderer.fForcedDrawSortValue = localStartingSortValue;

                // The second row loop draws actors tile by tile and then the upper terrain pass
                // for each row. The sort value drops only 0.01 per row here, so 15 rows span 0.98
                // to about 0.83.
                for (int i = startingTileYForGrid; i < (iLocalWorldMaxY + 4) + startingTileYForGrid; ++i)
                {
                    for (int j = startingTileXForGrid; j < (iLocalWorldMaxX + 4) + startingTileXForGrid; ++j)
                    {
                        // Each iteration reads the tile one row below i, so the actors drawn in
                        // row i come from row i + 1.
                        WorldTile t = theCurrentLevel.GetTile(j, i + 1);


                        if (t != null)
                        {
                            foreach (dmActor a in t.ContainedObjects())
                            {

                                a.DrawActor(this, theRenderer);

                                if (a is dmMonster)
                                {
                                    dmMonster asMonster = a as dmMonster;

                                    // A monster joins the glow list only when the column and row
                                    // counters are within 5 columns and 4 rows of the window's
                                    // tile extent. Enemies of the hero's allegiance get red and
                                    // everyone else cyan, and this color later picks the edge
                                    // shader.
                                    if ((iLocalWorldMaxY - iLocalWorldY < 4) && (iLocalWorldMaxX - iLocalWorldX < 5))
                                    {
                                        listInspectableActorsForGlow.Add(asMonster);

                                        if (asMonster.IsEnemyOf(dungeonMans.strMyAllegiance) == true)
                                        {
                                            asMonster.edgeShaderColor = Color.Red;
                                        }
                                        else
                                        {
                                            asMonster.edgeShaderColor = Color.Cyan;
                                        }


                                    }


                                }


                            }

                            // The column counter advances only for non-null tiles at or right of
                            // the camera's X, and it restarts at zero for each row.
                            if (j >= cameraWorldPosition.X)
                            {
                                iLocalWorldX++;
                            }
                        }
                    }

                    iLocalWorldX = 0;

                    if (i >= cameraWorldPosition.Y)
                    {
                        iLocalWorldY++;
                    }


                    // The upper terrain pass for row i is drawn after that row's actors, at the
                    // same sort value they used.
                    theRenderer.DrawWorldTerrainPass(theCurrentLevel, i, true);
                    theRenderer.fForcedDrawSortValue -= 0.01f;
                }

                theRenderer.bUseForcedDrawSortValue = false;

                if (dungeonMans.bIsInOverworld)
                {
                    // In the overworld only heroes and gateways are drawn again, at sort value 0.
                    // The mountain and forest-mountain tiles and the cutout layer are drawn after
                    // them in a new batch.
                    foreach (dmActor a in allActors)
                    {
                        theRenderer.bUseForcedDrawSortValue = true;
                        theRenderer.fForcedDrawSortValue = 0;

                        if (a is dmHero || a is dmGateway)
                        {
                            a.DrawActor(this, theRenderer);
                        }

                    }

                    theRenderer.bUseForcedDrawSortValue = false;

                    theRenderer.DrawTilesToScreen(theCurrentLevel, TerrainType.TT_MOUNTAIN);
                    theRenderer.DrawTilesToScreen(theCurrentLevel, TerrainType.TT_FORESTMOUNTAIN);

                    theRenderer.EnableSpriteAlphaAndStartNewBatch(true, true);

                    theRenderer.DrawOverworldCutoutLayer();



                }
                else
                {


                    // In dungeons the line-of-sight lighting is drawn instead of the overworld
                    // mountain and cutout layers.
                    theRenderer.DrawNiceLightingForLos(theCurrentLevel);


                }


                if (theInput.bShiftIsDown && theInput.IsMouseHidden())
                {
                    theRenderer.DrawShiftArrows();
                }

                // The renderer's own Draw runs only after all tiles, actors and the lighting, with
                // forced sort values switched off just afterwards.
                theRenderer.Draw(gameTime);

                theRenderer.bUseForcedDrawSortValue = false;
                theRenderer.EnableSpriteAlphaAndStartNewBatch(true);



                //DRAW ANY PERSISTENT PARTICLES
                foreach (dmActor a in allActors)
                {
                    // Vertex particle emitters draw unless marked to skip, and any actor with
                    // juggling engaged draws again here, on top of the tile pass.
                    if (a is dmVertexParticleEmitter && a.bSkipDrawingThisUpdate == false)
                    {
                        a.DrawActor(this, theRenderer);
                    }
                    else
                    if (a.juggle_bJuggleEngaged == true)
                    {
                        a.DrawActor(this, theRenderer);
                    }



                    // The skip flag is cleared for every actor each frame, so a skip lasts for one
                    // draw only.
                    a.bSkipDrawingThisUpdate = false;




                }



                // The current batch ends so that champions can be drawn in a separate batch with
                // the glow effect. A normal alpha batch is restarted afterwards.
                if (listInspectableActorsForGlow.Count > 0)
                {
                    theRenderer.EndSpriteBatch();


                    Effect basicMonsterGlowEffect = theRenderer.echoMonsterGlowEffect;

                    theRenderer.BeginSpriteBatchEdge(basicMonsterGlowEffect);

                    foreach (dmMonster a in listInspectableActorsForGlow)
                    {
                        if (a.iChampionTier > 2)
                        {
                            // Total game time in seconds drives a color wheel. At 7.25 s with 4
                            // colors, idx = 3, idx2 = 0, and the color is 25% of the way from
                            // color 3 to color 0.
                            double fRainbowColorWheel = gameTime.TotalGameTime.TotalMilliseconds / 1 / 1000d; ;


                            int idx = (int)fRainbowColorWheel;
                            idx %= theRenderer.orderedColorsForSuperGlowing.Count;

                            int idx2 = (idx + 1) % theRenderer.orderedColorsForSuperGlowing.Count;

                            a.glowEffectColor = Color.Lerp(theRenderer.orderedColorsForSuperGlowing[idx], theRenderer.orderedColorsForSuperGlowing[idx2], (float)fRainbowColorWheel - (int)fRainbowColorWheel);

                            a.edgeShaderColor = a.glowEffectColor;


                            //handles drawing "super special" effect
                            a.sprite.bDrawSuperSaiyanEffect = true;

                            a.DrawActor(this, theRenderer);

                            a.sprite.bDrawSuperSaiyanEffect = false;

                        }
                    }


                    theRenderer.EndSpriteBatch();


                    theRenderer.EnableSpriteAlphaAndStartNewBatch(true);
                }



                foreach (dmActor a in allActors)
                {
                    // The type test is an exact match, so subclasses of dmFloatingText,
                    // dmParticleEffect or dmVertex_QuadBeam are not drawn in these two passes.
                    if (a.GetType() == typeof(dmFloatingText))
                    {
                        a.DrawActor(this, theRenderer);
                    }
                }

                foreach (dmActor a in allActors)
                {
                    if (a.GetType() == typeof(dmParticleEffect) || a.GetType() == typeof(dmVertex_QuadBeam))
                    {

                        a.DrawActor(this, theRenderer);

                    }
                }



                if (dungeonMans.bIsRaging == true)
                {
                    // The raging border is drawn at the hero's current world position and facing,
                    // in orange.
                    theRenderer.DrawShimmeringBorderAroundActor(dungeonMans, dungeonMans.GetWorldPosition().X, dungeonMans.GetWorldPosition().Y, 0, 2, dungeonMans.bFacingRight, EvlatroColor.Orange);
                    theRenderer.bUseForcedDrawSortValue = false;
                }

            }
            else
            {

                theRenderer.Draw(gameTime);
            }






            //indicator triangle for target
            if (targetingIcon != null)
            {






                // The location is copied so that the error jitter below moves only this frame's
                // draw, not the icon itself.
                float fXLocation = targetingIcon.Location.X;
                float fYLocation = targetingIcon.Location.Y;

                double dAmountToOffsetWavePeriod = targetingIcon.fWavePeriod;



                Color c = new Color(255, 255, 255, 255);

                // The alpha pulses as 127 + 127·sin(period·π), which ranges from 0 to 254; a
                // period of 0.5 gives the full 254.
                c.A = (byte)(127 + 127 * Math.Sin(dAmountToOffsetWavePeriod * Math.PI));

                //lighting error
                if (targetingIcon.fErrorTime > 0)
                {

                    // While an error is showing, the icon turns dark red and jitters by up to
                    // ±0.05 tiles on each axis.
                    c.G = 0;
                    c.B = 0;
                    c.R = 128;

                    fXLocation += (float)(0.05 - rand.NextDouble() * 0.1);
                    fYLocation += (float)(0.05 - rand.NextDouble() * 0.1);
                }




                theRenderer.DrawEffectInWorld(targetingIcon.sprite, fXLocation, fYLocation, 64, 64, 0, c, 0, false, false);
            }




            // This ends the world batch, whether or not the blind branch ran; the screens below
            // start their own drawing.
            theRenderer.EndSpriteBatch();


            UpdateSongAndDance();


            if (InEditMode())
            {
                theRenderer.DrawLevelEditorInfo();
                if (bConsoleMode)
                {
                    theRenderer.DrawConsole(this, consoleMessages);
                }
            }

            if (bDrawDeathLog)
            {
                theDeathLog.Draw();
            }


            if (bPay2LoseMenuMode)
            {
                dmPay2Lose.Draw(theRenderer);

                if (bConsoleMode)
                {
                    theRenderer.DrawConsole(this, consoleMessages);
                }

                // Setting bHideGameUI here suppresses the HUD, the debug data and the UI frames
                // later in this same frame. Leaderboards, renowned items, cartography, VS mode,
                // monster knowledge and the full combat log do the same.
                bHideGameUI = true;


            }

            if (bLeaderboardsMode)
            {
                theLeaderboards.Draw(theRenderer);
                bHideGameUI = true;
            }

            if (bRenownItemUIMode)
            {
                dmRenownedItemUI.Draw(theRenderer);
                bHideGameUI = true;
            }

            if (bShowPetMenuMode == true)
            {
                dmPetMenu.Draw(theRenderer);
            }

            if (bCartographyDeskMode == true)
            {
                dmCartographyDesk.Draw(theRenderer);
                bHideGameUI = true;
            }

            if (bVSMenuMode == true)
            {
                dmVSMode.Draw(theRenderer);
                bHideGameUI = true;
            }

            if (bMonsterKnowledgeMuseumMode == true)
            {
                theRenderer.DrawMonsterKnowledgeSheet();
                bHideGameUI = true;
            }

            if (bDrawFullCombatLog == true)
            {
                theRenderer.DrawFullCombatLog();
                bHideGameUI = true;
            }


            if (bHideGameUI == false)
            {
                // The text log window is hidden behind the area map, the monster knowledge sheet,
                // the cartography desk, the pet menu and power selection, and while a targeting
                // reason other than mouse-look is active.
                if (bAreaMapMode == false && bMonsterKnowledgeMuseumMode == false && bCartographyDeskMode == false && bShowPetMenuMode == false && bSelectPowerMode == false)
                {
                    if (targetingIcon == null || dungeonMans.targetReason == TargetingReason.TR_MouseLook)
                    {
                        {
                            // If the text window cannot be drawn, the window-resize handler runs
                            // and the method returns at once. The rest of the frame, base.Draw,
                            // the flag reset and the timer stop are all skipped.
                            if (theRenderer.DrawTextWindow(gameTime, logMessages, combatLogStartingMessage) == false)
                            {
                                Window_ClientSizeChanged(null, null);
                                return;
                            }
                        }
                    }
                }


                if (bInventoryMode == true || bSelectInventoryItemForEffectMode == true)
                {
                    theRenderer.DrawEquipmentManager();
                    if (bDialogBoxMode == true)
                    {
                        theRenderer.DrawDialogBox(this);
                    }
                }

                // Shop and armory are exclusive; the else-if chain below draws only the first
                // active mode in its order.
                Debug.Assert(bShopMode == false || bArmoryMode == false, "Both should never be true at same time. bShop = "+ bShopMode + " BArmory " + bArmoryMode);

                if (bShopMode == true)
                {
                    theRenderer.DrawShopInterface();
                }
                else if (bArmoryMode == true)
                {
                    dmArmory.DrawArmoryMenu();
                }
                else if (bMuseumItemMode == true)
                {
                    museumIdentifyItemsDialog.Draw();
                }
                else if (bMoveShardsMode == true)
                {
                    moveShardDialog.Draw();
                }

                else if (bSpendProofsMode == true)
                {
                    spendProofsDialog.Draw();
                }

                else if (bHelpMode == true)
                {
                    theRenderer.DrawHelpDialog();
                }
                else if (bShowMasteriesMode == true)
                {
                }
                else if (bAreaMapMode == true)
                {
                    if (dungeonMans.bIsInOverworld == true)
                    {
                        theOverworldMap.Draw();
                    }
                    else
                    {

                        theRenderer.DrawAreaMap(theCurrentLevel, dungeonMans.bIsInOverworld);
                    }
                }
                else if (bDrawDeathLog)
                {
                    theDeathLog.Draw();
                }
                else if (bQuestLogMode == true)
                {
                    theRenderer.DrawQuestLog();
                }
                else if (bQuestAcceptDialogMode == true)
                {
                    theRenderer.DrawQuestAcceptDialog(this);
                }
                else if (bQuestTurnInDialogMode == true)
                {
                    theRenderer.DrawQuestTurninDialog(this);
                }


                if (bShopMode == false)
                {
                    // The location strip is shown unless the shop is open or the overworld area
                    // map is up.
                    if (bAreaMapMode == false || dungeonMans.bIsInOverworld == false)
                    {
                        theRenderer.DrawLocationStrip();
                    }
                }

                if (bGenericHowManyMode == true)
                {
                    genericHowManyDialog.Draw();
                }
            }

            if (bSendFeedbackMode == true)
            {
                theRenderer.DrawFeedbackWindow();
            }

            //generic dialog box, including scrollboxen


            if (dialogTextBox.IsActive())
            {
                dialogTextBox.Draw();
            }

            if (dialogMultiLineTextBox.IsActive())
            {
                dialogMultiLineTextBox.Draw();
            }

            if (theRenderer.activeScrollboxes.Count > 0)
            {
                foreach (ui_scrollbox a in theRenderer.activeScrollboxes)
                {
                    a.Draw(theRenderer);
                }
            }



            if (dungeonMans.bDebugMode == true && bHideGameUI == false)
            {
                DrawDebugGameData();
            }







            if (InEditMode() == false)
            {





                // The target-range tile list is emptied on every frame outside edit mode.
                listWorldTilesInTargetRange.Clear();

                if (bHideGameUI == false)
                {
                    //UI Frames here
                    theRenderer.BeginSpriteBatch();


                    // The sliding panels use the game-update frame time, not the render frame time
                    // measured at the top.
                    theUIFrames.DrawSlidingPanels((float)m_dGameUpdateFrameTime);



                    theUIFrames.DrawBackpackUIButtons();
                    theUIFrames.DrawTextWindowUIButtons();

                    theUIFrames.DrawMapUIButton();



                    theRenderer.EndSpriteBatch();

                    if (bDrawMainInGameMenu)
                    {
                        theRenderer.DrawMainInGameMenu();
                    }

                    if (gamepadTargetedTileLocation.IsValid())
                    {
                        theRenderer.DrawGamepadSelectedTileWindow(theCurrentLevel.GetTile(gamepadTargetedTileLocation));
                    }
                }

                if (bSelectPowerMode == true)
                {
                    dmSkillsAndPowersMenu2023.Draw(theRenderer);
                }

                if (bShowPetChromificationMode == true)
                {
                    dmPetChromificationPanel.Draw(theRenderer);
                }

                if (targetingIcon != null)
                {


                    // For mouse-look, the targeting window appears only after hovering more than
                    // 0.5 with no dialog box open; other targeting reasons show it always.
                    if (dungeonMans.targetReason == TargetingReason.TR_MouseLook && bDialogBoxMode == false && fTileMouseoverTimer > 0.5f)
                    {
                        theRenderer.DrawTargetingWindow();


                    }
                    else if (dungeonMans.targetReason != TargetingReason.TR_MouseLook)
                    {
                        theRenderer.DrawTargetingWindow();
                    }
                }








                // Cached display items draw after the targeting window and before the dialog box,
                // console and tooltip, which therefore sit above them.
                theRenderer.DrawCachedDisplayItemsThisFrame();

                if (bDialogBoxMode == true)
                {
                    theRenderer.DrawDialogBox(this);
                }

                if (bConsoleMode)
                {
                    theRenderer.DrawConsole(this, consoleMessages);
                }


                if (mainTooltip != null && mainTooltip.bActive)
                {
                    mainTooltip.Draw((float)m_dGameUpdateFrameTime);
                }





                if (bHideGameUI == false)
                {
                    theRenderer.BeginSpriteBatch();
                    theUIFrames.Draw((float)m_dGameUpdateFrameTime);
                    theRenderer.EndSpriteBatch();



                    if (bContextMenuOpen == true && _contextSensitiveMenu != null)
                    {
                        _contextSensitiveMenu.Draw();
                    }
                }





                //Inspectable monster glow - drawn last just like psychonauts ocean thing

                if (bAreaMapMode == false && bInventoryMode == false && bHelpMode == false && bSelectInventoryItemForEffectMode == false && bPlayerDeadSongAndDanceStarted == false)
                {
                    // Monsters at tier 2 or below are outlined here, after all UI, so the outlines
                    // sit above the interface. Tier 3 and above were already drawn in the champion
                    // glow pass.
                    foreach (dmMonster a in listInspectableActorsForGlow)
                    {

                        if (a.iChampionTier <= 2)
                        {
                            a.bDrawOnlyBorder = true;

                            // An edge color equal to Color.Cyan selects the ally shader; any other
                            // color selects the enemy shader.
                            Effect edgeShader = a.edgeShaderColor == Color.Cyan ? theRenderer.edgeShader_Ally : theRenderer.edgeShader_Enemy;

                            // Each monster gets its own batch so that the border-only flag and the
                            // chosen shader apply to that one draw, and the flag is cleared
                            // afterwards.
                            theRenderer.BeginSpriteBatchEdge(edgeShader);
                            a.DrawActor(this, theRenderer);
                            theRenderer.EndSpriteBatch();
                            a.bDrawOnlyBorder = false;
                        }
                    }


                }





            }






            // The options dialog is drawn outside the edit-mode and hide-UI checks, so it appears
            // over every other screen state.
            if (bOptionsMode == true)
            {
                theRenderer.Dialog_Options();
            }


            DrawAllDebugTextBoxen();

            // The mouse and gamepad icons are drawn after everything else, so they stay on top of
            // dialogs and menus.
            theRenderer.DrawMouse();
            theRenderer.DrawGamepadIcon();






            // The finished frame is presented only after every layer above has been drawn.
            theRenderer.FinishDrawRenderToWindow();


            // Clearing this flag marks the end of the frame's rendering; the early returns for
            // menus and loading clear it the same way.
            bEnterForRenderFrame = false;



            base.Draw(gameTime);




            // Stopping here means the measured time covers the whole draw, base.Draw included.
            renderUpdateTimer.Stop();

        }
    }
}
