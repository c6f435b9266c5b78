/*
 * Draws the main-menu screens: save-slot cards, the title screen with its swaying, crossfading
 * backgrounds, logo and option list, and the name-entry, stat-choice, world-naming and yes/no
 * dialog screens. Each draw method runs once per frame. While drawing, it registers clickable
 * mouse frames with the game's UI frame manager, asks the input which frame is active, and writes
 * the hovered choice back into shared selection state such as mainMenu.iMainMenuSelect or
 * ui_SelectedStartMenuOption, so drawing and hover selection happen in one pass. Animations such
 * as crossfades, cursor blink, sword bob and error shake advance from the frame delta or total
 * game seconds. Their state lives in renderer fields, so it only moves while that screen is drawn.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Draws one 1024x160 save slot at vCorner and registers it as a mouse frame named by id.
        /// iCurrentSelected is shared by every slot drawn in the frame, so hovering a slot writes
        /// its id back for the caller. A null lwd shows the found-new-academy prompt. Otherwise the
        /// text depends on bFoundNewAcademyMode, which turns occupied slots into delete prompts,
        /// and on whether the world has an active hero.
        /// </summary>
        public void DrawSaveSlot(Vector2 vCorner, loadableWorldData lwd, int id, ref int iCurrentSelected, bool bFoundNewAcademyMode)
        {
            dmUIMouseFrameManager UIFrames = theGame.theUIFrames;
            SetActiveFont(fontNyala30);
            bForceDropShadows = true;

            ui_mouseFrame frameThisSlot = UIFrames.AddFrame((int)vCorner.X, (int)vCorner.Y, 1024, 160, 2, "saveslot_" + id.ToString() );
            frameThisSlot.RemoveIfFalse = dmUICallbacks.MainMenu_DrawSaveSlot;
            frameThisSlot.funcOnClick = dmUICallbacks.GenericClickAction_Enter;

            // Hover only moves the selection when id lies within the window's min/max drawable
            // slot bounds, so a slot outside that range can't take the selection even if its frame
            // is under the mouse.
            if ((id >= theGame.mainMenu.saveSelectWindow_MinAcceptableSelectSlotForDrawing) &&
                (id <= theGame.mainMenu.saveSelectWindow_MaxAcceptableSelectSlotForDrawing) &&
                (theGame.theInput.IsActiveFrame(frameThisSlot)))
            {                
                iCurrentSelected = id;
            }

            // The selected slot gets a larger light box pulled 16 pixels up and left so it
            // surrounds the slot; every other slot gets a plain parchment box at the corner.
            if (id == iCurrentSelected)
            {
                DrawLightBox((int)vCorner.X - 16, (int)vCorner.Y - 16, 33, 6);

            }

            else
            {
                DrawParchmentBox((int)vCorner.X, (int)vCorner.Y, 32, 5);
            }

            // A null lwd is an empty slot. Because this branch returns, lwd is non-null for all
            // the code below.
            if ((lwd == null))
            {
                SetActiveFont(fontNyala30);
                DrawString("^3Found a New Academy!", new Vector2(vCorner.X + 128.0f, vCorner.Y + 32.0f), Color.White);
                
                return;
            }


            // In found-new-academy mode every occupied slot is offered for deletion, named by
            // world if it has no hero, or by the hero's adventure text otherwise.
            if ((bFoundNewAcademyMode) && (lwd != null))
            {
                if (lwd.activeHero == null )
                {
                    SetActiveFont(fontNyala30);
                    DrawString("^1Delete^3 the Academy in " + lwd.strWorldName + "!", new Vector2(vCorner.X + 128.0f, vCorner.Y + 32.0f), Color.White);
                    
                    return;
                }

                // The hero sprite is drawn at double size and bottom-aligned inside the 160-pixel
                // slot: y = top + 160 - 2*height, so a 32-pixel-tall sprite lands at top+96 and
                // fills 64 pixels.
                DrawSpriteToScreenCoordinates(lwd.activeHero.sprite, (int)vCorner.X, (int)vCorner.Y + 160 - lwd.activeHero.sprite.Height * 2, 
                    lwd.activeHero.sprite.Width * 2, lwd.activeHero.sprite.Height * 2, true );

                // The adventure string is split on newlines; index 0 is drawn as the 30-point
                // heading and index 1 in 24 point below it, so at least two lines are needed.
                string[] split = lwd.activeHero.currentAdventureString.Split('\n');

                SetActiveFont(fontNyala30);

                DrawString("^1Delete ^3" + split[0], new Vector2(vCorner.X + 128.0f, vCorner.Y + 24.0f), Color.White);

                SetActiveFont(fontNyala24);
                // The first character of the second line is dropped before it is drawn.
                split[1] = split[1].Substring(1);
                DrawString("^3" + split[1], new Vector2(vCorner.X + 128.0f, vCorner.Y + 60.0f), Color.White);
                
                return;
            }

            // Same layout as the delete branch, but without the delete prefix; a world without a
            // hero instead invites creating one.
            if (lwd != null )
            {
                if (lwd.activeHero == null)
                {
                    SetActiveFont(fontNyala30);
                    DrawString("^3Create a new Hero in " + lwd.strWorldName + "!", new Vector2(vCorner.X + 128.0f, vCorner.Y + 32.0f), Color.White);
                    
                    return;
                }

                DrawSpriteToScreenCoordinates(lwd.activeHero.sprite, (int)vCorner.X, (int)vCorner.Y + 160 - lwd.activeHero.sprite.Height * 2,
                    lwd.activeHero.sprite.Width * 2, lwd.activeHero.sprite.Height * 2, true );

                string[] split = lwd.activeHero.currentAdventureString.Split('\n');

                SetActiveFont(fontNyala30);
                DrawString("^3" + split[0], new Vector2(vCorner.X + 128.0f, vCorner.Y + 24.0f), Color.White);

                SetActiveFont(fontNyala24);
                split[1] = split[1].Substring(1);
                DrawString("^3" + split[1], new Vector2(vCorner.X + 128.0f, vCorner.Y + 60.0f), Color.White);
                
                return;
            }           
        }


        /// <summary>
        /// Draws one background quad that cycles through texList. fTimer counts down by the frame
        /// delta; when it reaches zero, idxTexture advances, wrapping to 0, and 12 seconds are
        /// added. During the last 2 seconds before a switch, the current and next textures are both
        /// drawn to crossfade. The index and timer come by ref so the caller's fields keep the
        /// cycle across frames.
        /// </summary>
        void MainMenu_DrawTextureToLocation( float fLeft, float fTop, float fWidth, float fHeight, dmVertex_QuadBeam quad, List<Texture2D> texList,
            ref int idxTexture, ref float fTimer )
        {
            // Maps the quad's four corners to the target screen rectangle before any draw, so both
            // crossfade passes share the same placement.
            quad.ConvertScreenVectorsToIndices(new Vector2(fLeft, fTop), new Vector2(fLeft + fWidth, fTop),
                new Vector2(fLeft, fTop + fHeight), new Vector2(fLeft + fWidth, fTop + fHeight));


            float MAX_LERP_TIME_SECONDS = 2;

            fTimer -= (float)theGame.GameUpdateFrameDeltaTime;
            if (fTimer <= 0 )
            {
                
                idxTexture++;
                if (idxTexture >= texList.Count )
                {
                    idxTexture = 0;
                }

                // Adding rather than assigning keeps the overshoot: a timer at -0.02 becomes
                // 11.98, so the cycle length doesn't drift with frame timing.
                fTimer += 12;
            }

            // fAmt rises from 0 to 1 as the timer falls from 2 to 0; a timer of 0.5 gives fAmt
            // 0.75.
            if (fTimer < MAX_LERP_TIME_SECONDS )
            {
                float fAmt = (MAX_LERP_TIME_SECONDS - fTimer) / MAX_LERP_TIME_SECONDS;

               

                // The next texture wraps to index 0, so a one-texture list crossfades into itself.
                int idxNext = idxTexture+1;
                if (idxNext >= texList.Count )
                {
                    idxNext = 0;
                }


                // The current texture darkens from white toward black while the next fades in from
                // transparent to white. At fAmt 0.75 the current one is tinted to a quarter of
                // white and the next is drawn at about three-quarters alpha.
                Color cToTex1 = Color.Lerp(Color.White, Color.Black, fAmt);
                Color cToTex2 = Color.Lerp(Color.White, new Color(0,0,0,0), 1f - fAmt );


                // The outgoing texture is drawn opaque first, and the incoming one is blended over
                // it with non-premultiplied alpha; swapping this order would hide the fade.
                quad.SetColor(cToTex1);
                quad.SetBlendState(BlendState.Opaque);                
                quad.texture = texList[idxTexture];
                quad.DrawActor(theGame, this);


                quad.SetColor(cToTex2);
                quad.SetBlendState(BlendState.NonPremultiplied);
                quad.texture = texList[idxNext];
                quad.DrawActor(theGame, this);
            }
            else
            {
                quad.SetColor(Color.White);
                quad.SetBlendState(BlendState.Opaque);
                quad.texture = texList[idxTexture];
                quad.DrawActor(theGame, this);
            }


        }


        /// <summary>
        /// Draws the title screen: two half-screen background bands that sway in opposite
        /// directions and crossfade their own texture lists, then the logo. If bAlsoDrawMenuOptions
        /// is set, it also draws the right-aligned option list with hover selection, the
        /// highlighted entry, a bobbing sword and a beam. When the purchase check fails, it adds a
        /// clickable promotional sprite.
        /// </summary>
        public void DrawMainMenu_TitleScreen(bool bAlsoDrawMenuOptions, bool bCanLoadGame)
        {
            dmMainMenuInterface i = theGame.mainMenu;
            dmUIMouseFrameManager UIFrames = theGame.theUIFrames;

            // fSin swings between -32 and +32 with a 30-second period, since 6.28 approximates a
            // full circle in radians.
            float fSin = (float)(Math.Sin(theGame.dTotalGameSeconds / 30.0 * 6.28) * 32.0);

            // The top band's left edge is fSin-32 and the bottom band's is -fSin-32, so they sway
            // in opposite directions; at fSin=32 the top starts at 0 and the bottom at -64.
            float fLeftTop = fSin - 32;
            float fLeftBottom = fLeftTop * -1 - 64;

            // Layout is computed against a viewport clamped to 1920x1080.
            int iWidth = Math.Min(graphics.GraphicsDevice.Viewport.Width, 1920);
            int iHeight = Math.Min(graphics.GraphicsDevice.Viewport.Height, 1080);

            int iHalfWidth = (int)fSin;

            // rTmp is the top half band, made 64 pixels wider than the screen so the swaying edge
            // never exposes a gap on the right.
            Rectangle rDraw = new Rectangle(-32 + iHalfWidth, 0, iWidth + 64, iHeight / 2);
            Rectangle rTmp = new Rectangle(rDraw.X, rDraw.Y, rDraw.Width, rDraw.Height);

            rDraw.X = iHalfWidth * -1;
            rDraw.Y = iHeight / 2;

            // rTmp2 is the bottom half band, starting at half the layout height.
            Rectangle rTmp2 = new Rectangle(rDraw.X, rDraw.Y, rDraw.Width, rDraw.Height);

            rDraw.X = 58;
            rDraw.Height = (int)(0.33125f * (float)iHeight);
            rDraw.Y = iHeight / 2 - rDraw.Height / 2;
            rDraw.Width = iWidth - 116;
            rDraw.Height = (int)(0.33125f * (float)iHeight);

            Vector2 vStrLocation = new Vector2(240, 200);

            SetActiveFont(fontNyala18);
            vStrLocation.Y += 80;
            vStrLocation.X = 450;

            // Restarts the sprite batch with point-clamp sampling so scaled art keeps hard pixel
            // edges.
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);


            MainMenu_DrawTextureToLocation(fLeftTop, rTmp.Top, rTmp.Width, rTmp.Height, ui_mmTopQuad, list_mmTopTextures,
                ref i_mmTopTextureIndex, ref f_mmSwitchTopTextureTimer);

            MainMenu_DrawTextureToLocation(fLeftBottom, rTmp2.Top, rTmp2.Width, rTmp2.Height, ui_mmBottomQuad, list_mmBottomTextures,
                ref i_mmBottomTextureIndex, ref f_mmSwitchBottomTextureTimer);


            // The logo rectangle keeps a 58-pixel margin on each side and is 0.33125 of the
            // height, centred vertically; at 1080 high it is 357 tall with its top at 362.
            rDraw.X = 58;
            rDraw.Height = (int)(0.33125f * (float)iHeight);
            rDraw.Y = iHeight / 2 - rDraw.Height / 2;
            rDraw.Width = iWidth - 116;
            rDraw.Height = (int)(0.33125f * (float)iHeight);

            ui_LogoQuad.ConvertScreenVectorsToIndices(new Vector2((float)rDraw.Left, (float)rDraw.Top),
                new Vector2((float)rDraw.Right, (float)rDraw.Top), new Vector2((float)rDraw.Left, (float)rDraw.Bottom),
                new Vector2((float)rDraw.Right, (float)rDraw.Bottom));

            ui_LogoQuad.SetColor(Color.White);
            ui_LogoQuad.SetBlendState(BlendState.AlphaBlend);
            ui_LogoQuad.texture = texMainMenuLogo;
            ui_LogoQuad.DrawActor(theGame, this);

            // Without menu options, only the backgrounds and logo are drawn.
            if (bAlsoDrawMenuOptions == false)
            {
                return;
            }

            bUI_DrawShadow = true;
            // The array index is what ui_SelectedStartMenuOption stores, so it identifies the menu
            // action.
            int iEntryCount = 7;

            string[] strEntries = new string[iEntryCount];

            strEntries[0] = "Load Game";
            strEntries[1] = "New Academy";
            strEntries[2] = "Options";
            strEntries[3] = "Leaderboards";
            strEntries[5] = "Credits";
            strEntries[4] = "Community";
            strEntries[6] = "Exit";


            vStrLocation = new Vector2( (float)iWidth - 0.15625f, (float)iHeight - (0.37f * (float)iHeight ));

            SetActiveFont(fontXarNormal30);

            string strCurrentWorldName = theGame.strActiveWorldName;

            double fTimeOffCenter = Math.Sin(theGame.dTotalGameSeconds * 6.28);

            Vector2 vHighlightLocation = Vector2.Zero;
            // Entries are right-aligned 68 pixels from the layout's right edge, in rows 30 pixels
            // apart.
            for (int j = 0; j < iEntryCount; j++)
            {
                Vector2 vSize = fontXarNormal30.MeasureString(strEntries[j]);
                // When no game can be loaded, Load Game is drawn in the gray font, and the check
                // below stops hover from selecting it.
                if (j == 0 && bCanLoadGame == false )
                {
                    SetActiveFont(fontXarGray30);
                    vSize = fontXarGray30.MeasureString(strEntries[j]);
                    vStrLocation.X = (float)iWidth - 68 - vSize.X;

                    DrawString(strEntries[j], vStrLocation, Color.White);
                    SetActiveFont(fontXarNormal30);
                }
                else
                {
                    vStrLocation.X = (float)iWidth - 68 - vSize.X;

                    // The Community entry is drawn in the highlight font with an animated colour
                    // until a hard-coded cutoff time passes.
                    if ( (j == 4) && (DateTime.Now < new DateTime(2017, 7, 25)))
                    {

                        SetActiveFont(fontXarHighlight30);
                        DrawString(strEntries[j], vStrLocation, GetLegendaryTextColor(Color.White));
                        SetActiveFont(fontXarNormal30);
                    }

                    else
                    {
                    DrawString(strEntries[j], vStrLocation, Color.White);
                    }
                }

                // Each row's frame spans the full layout width, so hovering anywhere across the
                // row selects that entry.
                ui_mouseFrame f = UIFrames.AddFrame(0, (int)vStrLocation.Y, iWidth, (int)vSize.Y, 2, "mainmenu_" + strEntries[j]);
                f.RemoveIfFalse = dmUICallbacks.MainMenu_InTitleScreen;
                f.funcOnClick = dmUICallbacks.GenericClickAction_Enter;
                

                if (theGame.theInput.IsActiveFrame(f))
                {
                    if ((bCanLoadGame == true) || (j != 0))
                    {
                        ui_SelectedStartMenuOption = j;
                    }
                }

                if (ui_SelectedStartMenuOption == j)
                {
                    vHighlightLocation = vStrLocation;
                }

                           

                vStrLocation.Y += 30;
            }


            // The selected entry is drawn again over itself in the highlight font at the recorded
            // position.
            SetActiveFont(fontXarHighlight30);
            DrawString(strEntries[ui_SelectedStartMenuOption], vHighlightLocation, Color.White);

            // The sword sits 76 pixels left of the selected entry and bobs 4 pixels either way
            // once per second.
            DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)vHighlightLocation.X - 76 + (int)(fTimeOffCenter * 4), (int)vHighlightLocation.Y + 8, 64, 20);

            // The beam's y scales the highlight position by window height over layout height,
            // capped at 1; with a 540-pixel window and a 1080 layout, a highlight at 700 puts the
            // beam at 350.
            int iBeamDrawHeight = (int)(vHighlightLocation.Y * Math.Min(1.0f, fWindowYSize / (float)iHeight));


            // The beam runs from 100 pixels left of the entry to 80 pixels short of the right edge
            // and spans 44 pixels vertically.
            uiQuad.ConvertScreenVectorsToIndices(new Vector2(vHighlightLocation.X - 100, (float)iBeamDrawHeight + 40),
                new Vector2(vHighlightLocation.X - 100, (float)iBeamDrawHeight - 4), new Vector2((float)iWidth - 80, (float)iBeamDrawHeight + 40),
                new Vector2((float)iWidth - 80, (float)iBeamDrawHeight - 4));

            uiQuad.SetColor(Color.White);
            uiQuad.texture = texQuadExplosionRay;
            uiQuad.DrawActor(theGame, this);
          

            spriteFont_SpacingAdjustment = 0;
            SetActiveFont(fontNyala18);


            // While unpurchased, a promotional sprite bobs 8 pixels about a point 256 pixels above
            // the window bottom, with its own click frame on stack level 3 so it sits above the
            // level-2 menu rows.
            if (!dmPay2Lose.IsPurchased())
            {
                dmSprite sP2L = GetSpriteByName("ui_p2l_shill");

                int iDrawHeight = (int)(256.0f + (Math.Sin(theGame.dTotalGameSeconds * 4) * 8));

                DrawSpriteToScreenCoordinates(sP2L, 16, (int)fWindowYSize - iDrawHeight, sP2L.Width, sP2L.Height);

                ui_mouseFrame mfShill = UIFrames.AddFrame(16, (int)fWindowYSize - iDrawHeight, sP2L.Width, sP2L.Height, 3, "mainmenu_zircon_shill");
                mfShill.RemoveIfFalse = dmUICallbacks.MainMenu_InTitleScreen;
                mfShill.funcOnClick = dmUICallbacks.ClickZirconShill;

            }
        }

        /// <summary>
        /// Draws the hero-name entry screen: a prompt, the typed text with a blinking cursor, an
        /// optional random-name choice, and a shaking error message. iMainMenuSelect 0 is the text
        /// line and 1 the random-name option.
        /// </summary>
        public void DrawMainMenu_EnterName()
        {
            dmMainMenuInterface i = theGame.mainMenu;

            int iTextX = 96, iTextY = 164;
            
            bUI_DrawShadow = true;
            bForceDropShadows = true;

            DrawParchmentBox(0, 0, (int)fWindowXSize / 32, (int)fWindowYSize / 32);
            dmUIMouseFrameManager UIFrames = theGame.theUIFrames;

            bUI_DrawShadow = true;
            bForceDropShadows = true;

            DrawSpriteToScreenCoordinates(GetSpriteByName("academy_background"), 0, 0, (int)fWindowXSize, (int)fWindowYSize);

            SetActiveFont(fontNyala30);
            DrawString("What is the candidate's name?", new Vector2((float)iTextX, (float)64), Color.White);

            DrawLine(iTextX, 128, 640, 128, 2, Color.White);


            if (theGame.mainMenu.iMainMenuSelect == 0)
            {
                DrawSelectSword(new Vector2(iTextX - 8, 110), true);
            }

            string strInputLine = i.strCurrentInputText;


            // The cursor cycle is 0.5 seconds, and the bar is appended only in its second half.
            fCursorBlinkTime += (float)theGame.GameUpdateFrameDeltaTime;
            if (fCursorBlinkTime > 0.5f)
            {
                fCursorBlinkTime -= 0.5f;
            }
            if (fCursorBlinkTime > 0.25f)
            {
                strInputLine += "|";
            }


            DrawString(strInputLine, new Vector2((float)iTextX, 102), EvlatroColor.Cyan);





            // The random-name line appears only when names remain. It pushes iTextY down 64, so
            // any error text lands below it.
            if (theGame.randomHeroNameList.AreNamesAvailable())
            {


                bool bIsSelected = (theGame.mainMenu.iMainMenuSelect == 1);

                DrawString("Use a random name from the list I've thoughtfully curated!", new Vector2(iTextX, iTextY),
                    (bIsSelected ? EvlatroColor.Yellow : Color.White));

                if (bIsSelected)
                {
                    DrawSelectSword(new Vector2(iTextX - 8, iTextY), true);
                }

                iTextY += 64;
            }

            // While fErrorTextShakeTime is positive it counts down, and each frame the error text
            // is offset by fresh 1d8-4 rolls; the offsets go to locals, so the text snaps back
            // once shaking stops.
            if (i.strErrorText.Length > 0)
            {
                if (fErrorTextShakeTime > 0)
                {
                    fErrorTextShakeTime -= (float)theGame.GameUpdateFrameDeltaTime;
                    iTextX += dmUtilities.RollDice("1d8-4");
                    iTextY += dmUtilities.RollDice("1d8-4");
                }
                theGame.theRenderer.DrawWordWrappedString(i.strErrorText, new Vector2((float)iTextX, (float)iTextY), 1200, false);
            }
        }

        /// <summary>
        /// Draws a 64x64 back button. With bOnlyDraw set it only draws and returns null; otherwise
        /// it registers a close-action frame using the caller's removal check and returns that
        /// frame.
        /// </summary>
        public ui_mouseFrame DrawBackButton(int xCorner, int yCorner, int iStackLevel, ui_mouseFrame.UiFrameRemoveCheck removeIfFalse, bool bOnlyDraw = false)
        {
            if (bOnlyDraw)
            {
                DrawSpriteToScreenCoordinates(sprite_backButton, xCorner, yCorner, 64, 64);
                return null;
            }

            ui_mouseFrame mfThisOption = theGame.theUIFrames.AddFrame(xCorner, yCorner, 64, 64, iStackLevel, "back_button");
            mfThisOption.funcOnClick = dmUICallbacks.GenericClickAction_Close;
            mfThisOption.RemoveIfFalse = removeIfFalse;

            DrawSpriteToScreenCoordinates(sprite_backButton, xCorner, yCorner, 64, 64);

            return mfThisOption;
        }





        /// <summary>
        /// Writes four stat headers in 64-pixel columns; vStrLoc is a struct copy, so the caller's
        /// position is unchanged.
        /// </summary>
        public void DrawLineOfStatNames(Vector2 vStrLoc)
        {

            DrawString("STR", vStrLoc, Color.White);
            vStrLoc.X += 64;
            DrawString("SKL", vStrLoc, Color.White);
            vStrLoc.X += 64;
            DrawString("SCI", vStrLoc, Color.White);
            vStrLoc.X += 64;
            DrawString("CYRIRO", vStrLoc, Color.White);
            vStrLoc.X += 64;

        }

        /// <summary>
        /// Draws the stat-choice screen: five rolled stat rows plus a reject line. Hovering any of
        /// the six frames sets iMainMenuSelect, and the sword marks the chosen row.
        /// </summary>
        public void DrawMainMenu_ChooseStats()
        {
            bUI_DrawShadow = true;
            bForceDropShadows = true;

            DrawParchmentBox(0, 0, (int)fWindowXSize / 32, (int)fWindowYSize / 32);

            dmMainMenuInterface i = theGame.mainMenu;

            dmUIMouseFrameManager UIFrames = theGame.theUIFrames;

            DrawSpriteToScreenCoordinates(GetSpriteByName("academy_background"), 0, 0, (int)fWindowXSize, (int)fWindowYSize);

            SetActiveFont(fontNyala30);
            DrawString("Candidate ^5" + theGame.strPlayerName + "^7", new Vector2(16, 16), Color.White);

            Vector2 vStrLoc = new Vector2(100, 100);
            DrawString("Select one of the following stat blocks:", vStrLoc, Color.White);

            vStrLoc.Y += 80;
            vStrLoc.X = 96;
            SetActiveFont(fontNyala24);

            DrawLightBox((int)vStrLoc.X - 32, (int)vStrLoc.Y - 32, 12, 14);

            DrawLineOfStatNames(vStrLoc);

            Vector2 vOption1 = vStrLoc;
            vOption1.Y += 60;

            // Six 800x30 frames, 40 pixels apart: indices 0 to 4 match the stat rows and 5 the
            // reject line drawn after them.
            for (int j = 0; j < 6; j++)
            {
                ui_mouseFrame mfThisOption = UIFrames.AddClickFrame((int)vOption1.X, (int)vOption1.Y, 800, 30, 2, "rollstats_" + j.ToString(), dmUICallbacks.MainMenu_RollStats);
                if (theGame.theInput.IsActiveFrame(mfThisOption))
                {
                    i.iMainMenuSelect = j;
                }
                vOption1.Y += 40;
            }

            int iNextRoll = 0;
            char cHighlight = 'a';
            float fTimeOffCenter = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);

            // While the reject dialog is pending, -1 matches no row, so no sword or enlarged font
            // appears here.
            int iSelectedOption = i.iMainMenuSelect;
            if (i.bAboutToRejectCandidate)
            {
                iSelectedOption = -1;
            }

            vStrLoc.Y += 60;
            vStrLoc.X = 96;
            // Reads statRolls sequentially, four per row across five rows, so at least 20 values
            // are needed; row 2 shows indices 8 to 11, each prefixed with colour code ^3.
            for (int j = 0; j < 5; j++)
            {
                if (j == iSelectedOption)
                {
                    SetActiveFont(fontNyala30);
                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)vStrLoc.X - 80 + (int)(fTimeOffCenter * 8), (int)vStrLoc.Y, 64, 20);
                }
                else
                {
                    SetActiveFont(fontNyala24);
                }
                for (int k = 0; k < 4; k++)
                {
                    theGame.theRenderer.DrawString("^" + (j+1).ToString() + i.statRolls[iNextRoll].ToString(),
                        vStrLoc, Color.White);
                    vStrLoc.X += 64;
                    iNextRoll++;
                }
                cHighlight++;
                vStrLoc.Y += 40;
                vStrLoc.X = 96;
            }

            
            SetActiveFont(fontNyala24);
            Color cColor = Color.White;
            string strMessage = "I don't like any of these. ";
            // Option 5 is the reject line: it gets the sword, an animated colour and the extra
            // rejection text.
            if (iSelectedOption == 5)
            {
                SetActiveFont(fontNyala30);
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)vStrLoc.X - 80 + (int)(fTimeOffCenter * 8), (int)vStrLoc.Y, 64, 20);

                cColor = GetLegendaryTextColor(cColor);
                strMessage += "\n What garbage rolls! \n ^5" + theGame.strPlayerName + "^1 \n is not Dungeonmans material. \n ^1Reject this Candidate.";
                
            }

            SetActiveFont(fontNyala24);
            // DrawWordWrappedString is given no colour here, so the message colour is set through
            // currentLineDrawColor first.
            currentLineDrawColor = cColor;

            DrawWordWrappedString(strMessage, vStrLoc, 600);
        }

        /// <summary>
        /// Draws the world-naming screen: story text, the typed world name with a one-second
        /// blinking cursor, and either the ironmans confirmation dialog or the two start options. A
        /// validity warning follows for the current name.
        /// </summary>
        public void DrawMainMenu_CreateWorld()
        {
            dmMainMenuInterface i = theGame.mainMenu;
            dmUIMouseFrameManager UIFrames = theGame.theUIFrames;

            bUI_DrawShadow = true;
            bForceDropShadows = true;

            DrawDarkBox( 320, 50, 20, 20 );

            SetActiveFont(fontNyala30);

            Vector2 vStrLoc = new Vector2(100, 200);

            string strTitleCardLine01 = "^7Our story begins in a forgotten age, a legend lost in histories " +
                "that were buried " +
                "in old myth. On the unfamiliar shores of an untamed land, a hero strode forth to--";


            string strTitleCardLine02 = "No, don't be silly. That hero is not you." ;

            string strTitleCardLine03 = "--strode forth to bring the light of knowledge and civilization to a wild continent known only as...";


            currentLineDrawColor = Color.White;
            DrawWordWrappedString(strTitleCardLine01, new Vector2(340, 70), 950);
            DrawWordWrappedString(strTitleCardLine02, new Vector2(340, 230), 950);
            DrawWordWrappedString(strTitleCardLine03, new Vector2(340, 300), 950);

            vStrLoc.Y += 40;

            string strInputLine = i.strCurrentInputText;

            // The cursor cycle here is 1 second, with the bar shown in the second half.
            fCursorBlinkTime += (float)theGame.GameUpdateFrameDeltaTime;
            if (fCursorBlinkTime > 1.0f)
            {
                fCursorBlinkTime -= 1.0f;
            }
            if (fCursorBlinkTime > 0.5f)
            {
                strInputLine += "|";
            }

            DrawLine(400, 450, 880, 450, 2, Color.White);

            SetActiveFont(fontNyala48);
            theGame.theRenderer.DrawString(strInputLine, new Vector2(400, 410), EvlatroColor.Cyan);


            // While the ironmans choice is pending, its dialog is drawn instead of the start
            // options and the method returns before the name check.
            if (theGame.mainMenu.bAboutToChooseIronmans)
            {
               theGame.mainMenu.Dialog_AboutToChooseIronmans();
                return;
            }
            else
            {
                Rectangle rNormal = new Rectangle(400, 500, 800, 32);
                Rectangle rIronmans = new Rectangle(400, 532, 800, 32);

                ui_mouseFrame mfNormalGame = UIFrames.AddClickFrame(rNormal.X, rNormal.Y, rNormal.Width, rNormal.Height, 2,
                   "startNormalGame", dmUICallbacks.MainMenu_WorldGeneration);

                ui_mouseFrame mfIronmansGame = UIFrames.AddClickFrame(rIronmans.X, rIronmans.Y, rIronmans.Width, rIronmans.Height, 2,
                    "startIronmansGame", dmUICallbacks.MainMenu_WorldGeneration);


                mfNormalGame.funcOnClick = dmUICallbacks.WorldGeneration_ChooseNormal;
                mfIronmansGame.funcOnClick = dmUICallbacks.WorldGeneration_ChooseIronmans;

                // Up and Down set the selection directly rather than stepping it, and any value
                // above 1 falls back to 0.
                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
                {
                    i.iMainMenuSelect = 0;
                }
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
                {
                    i.iMainMenuSelect = 1;
                }

                if (i.iMainMenuSelect > 1)
                {
                    i.iMainMenuSelect = 0;
                }

                // By default the heroic option takes the animated colour; the two colours swap
                // when the ironmans option is chosen.
                Color cUnSelectedOptionColor = GetLegendaryTextColor(Color.White);
                Color cSelectedOptionColor = Color.White;

                Vector2 vSwordLoc = new Vector2(rNormal.X, rNormal.Y + 8);

                // With the mouse hidden, the keyboard selection decides. With it shown, only
                // hovering the ironmans frame does, so the heroic option is the default.
                if ( (theGame.theInput.IsMouseHidden() && (i.iMainMenuSelect == 1))
                    || ((theGame.theInput.IsMouseHidden() == false) && (theGame.theInput.IsActiveFrame(mfIronmansGame))))
                {
                    vSwordLoc = new Vector2(rIronmans.X, rIronmans.Y + 8);
                    cUnSelectedOptionColor = Color.White;
                    cSelectedOptionColor = GetLegendaryTextColor(Color.White);
                }


                SetActiveFont(fontNyala24);
                DrawString("Start Heroic Adventure!", new Vector2(rNormal.X, rNormal.Y), cUnSelectedOptionColor);

                DrawString("Start ^oIronmans^D Adventure!", new Vector2(rIronmans.X, rIronmans.Y), cSelectedOptionColor);

                DrawSelectSword(vSwordLoc, true );

            }

            // The name is checked every frame, so the warning appears and disappears as the text
            // changes.
            string strError = "";
            if (theGame.mainMenu.CheckStringForValidity(theGame.mainMenu.strCurrentInputText) == false )
            {
                strError = "^1Special characters aren't allowed in the world name!^7";
            }
            DrawWordWrappedString(strError, new Vector2(340, 620), 950, false );

           

        }

        /// <summary>
        /// Draws the custom-difficulty offer over the academy background: a dark 512x256 panel with
        /// a logo, the question, and Yes/Nope choices whose hover sets iMainMenuSelect to 0 or 1.
        /// </summary>
        public void DrawMainMenu_DialogOfferPay2Lose()
        {
            dmGame g = dmUtilities.theGame;

            dmUIMouseFrameManager UIFrames = g.theUIFrames;
            dmMainMenuInterface i = g.mainMenu;

            DrawSpriteToScreenCoordinates(GetSpriteByName("academy_background"), 0, 0, (int)fWindowXSize, (int)fWindowYSize);

            // The panel is centred horizontally and vertically centred at 30% of the window
            // height.
            Rectangle rToDrawButton = new Rectangle((int)fWindowXSize / 2 - 256, (int)(fWindowYSize * 0.3f) - 128, 512, 256);

            DrawDarkButton(rToDrawButton);

            dmSprite pLogo = GetSpriteByName("p2l_logo_text");

            Rectangle rToDrawLogo = new Rectangle(rToDrawButton.Center.X - (pLogo.Width / 2), rToDrawButton.Top, pLogo.Width, pLogo.Height);

            DrawSpriteToScreenCoordinates(pLogo, rToDrawLogo, Color.White );

            string strOfferLine1 = "Would you like to engage custom difficulty settings for this hero's great adventure?";

            SetActiveFont(fontNyala30);
            DrawStringCenteredMultiLine(strOfferLine1, new Vector2(rToDrawButton.Center.X, rToDrawButton.Center.Y - 64), Color.White );

            // Yes sits 96 pixels in from the panel's left edge and Nope 128 in from its right,
            // both in the bottom 64 pixels.
            Rectangle rYes = new Rectangle(rToDrawButton.Left + 96, rToDrawButton.Bottom - 64, 64, 64);
            Rectangle rNo = new Rectangle(rToDrawButton.Right - 128, rToDrawButton.Bottom - 64, 64, 64);

            ui_mouseFrame mfYesPay2Lose = UIFrames.AddClickFrame(rYes.X, rYes.Y, rYes.Width, rYes.Height, 2,
                                    "select_p2l_yes", dmUICallbacks.MainMenu_OfferP2L);


            ui_mouseFrame mfNopePay2Lose = UIFrames.AddClickFrame(rNo.X, rNo.Y, rNo.Width, rNo.Height, 2,
                                    "select_p2l_no", dmUICallbacks.MainMenu_OfferP2L);

            // Values above 1 left over from other screens reset to Yes.
            if (i.iMainMenuSelect > 1)
            {
                i.iMainMenuSelect = 0;
            }

            if (g.theInput.IsActiveFrame(mfYesPay2Lose))
            {
                i.iMainMenuSelect = 0;
            }
            else if (g.theInput.IsActiveFrame(mfNopePay2Lose))
            {
                i.iMainMenuSelect = 1;
            }


            Color cUnSelectedOptionColor = GetLegendaryTextColor(Color.White);
            Color cSelectedOptionColor = Color.White;

            Vector2 vSwordLoc = new Vector2(rYes.X, rYes.Y + 8);


            // Choosing Nope moves the sword and swaps the colours, so the animated colour always
            // marks the current choice.
            if (i.iMainMenuSelect == 1)
            {
                i.iMainMenuSelect = 1;
                vSwordLoc = new Vector2(rNo.X, rNo.Y + 8);
                cSelectedOptionColor = cUnSelectedOptionColor;
                cUnSelectedOptionColor = Color.White;
            }


            DrawString("Yes!", new Vector2(rYes.X, rYes.Y), cUnSelectedOptionColor);

            DrawString("Nope.", new Vector2(rNo.X, rNo.Y), cSelectedOptionColor);

            DrawSelectSword(vSwordLoc, true);

        }




        /// <summary>
        /// Draws the reject-candidate confirmation over a half-transparent black overlay, with two
        /// clickable answers; hover sets iMainMenuSelect to 0 to reconsider or 1 to reject, and the
        /// sword marks the current one.
        /// </summary>
        public void DrawMainMenu_DialogRejectCandidate()
        {
            

            dmMainMenuInterface i = theGame.mainMenu;

            dmUIMouseFrameManager UIFrames = theGame.theUIFrames;

            float fTimeOffCenter = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);


            // The overlay stretches one texture across the whole window, tinted black at alpha
            // 128, to dim the stat screen behind it.
            spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color( 0,0,0,128));

            DrawParchmentBox(320, 64, 20, 4);

            DrawWordWrappedString("Not everyone is cut out to be a Dungeonmans. Will ^5" + theGame.strPlayerName +
                "^7 walk away from the Academy?", new Vector2(340, 80), 960 );

            Vector2 vStrLocation = new Vector2(420, 140);

            SetActiveFont(fontNyala30);
            DrawString("Let's reconsider.", vStrLocation, Color.White);

            ui_mouseFrame f = UIFrames.AddClickFrame(420, 140, 400, 30, 2, "rejectcandidate_no", dmUICallbacks.MainMenu_RejectCandidateDialog);

            if ( theGame.theInput.IsActiveFrame(f) )
            {
                i.iMainMenuSelect = 0;
            }

            DrawString("^1Get out.^7", new Vector2(720, 140), Color.White);

            f = UIFrames.AddClickFrame(720, 140, 400, 30, 2, "rejectcandidate_yes", dmUICallbacks.MainMenu_RejectCandidateDialog);

            if (theGame.theInput.IsActiveFrame(f))
            {
                i.iMainMenuSelect = 1;
            }



            // The sword bobs 8 pixels either way beside the chosen answer; selections other than 0
            // or 1 draw no sword.
            if (i.iMainMenuSelect == 0 )
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), 340 + (int)(fTimeOffCenter * 8), 140, 64, 20);
            }

            else if (i.iMainMenuSelect == 1)
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), 840 + (int)(fTimeOffCenter * 8), 140, 64, 20, true);
            }


        }
    }


}
