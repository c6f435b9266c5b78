/*
 * Immediate-mode drawing and hit-testing for several renderer screens: the second feedback page,
 * small dialog boxes with lettered responses, a compact equipment paper doll, the game-over menu,
 * option rows, the options screen, a patch notice and a community prompt. Most methods draw and
 * also register mouse frames with the UI frame manager on every call, then ask the input whether a
 * frame is active. They store the result in renderer fields such as
 * ui_iSecondFeedbackPageWindowIndex, ui_iSelectedDialogResponseIndex, ui_iMainGameMenuSelectedBox
 * or ui_Options_SelectedOption, so the next frame draws the highlight in the right place.
 * DrawSmallDialogBox, Dialog_ShowWizardsHollow, Draw_OfferCommunity and Dialog_Options_2021 open
 * and close spriteBatch themselves. The others draw into a batch the caller must already have
 * begun. They share the active font and the bForceDropShadows and bUI_DrawShadow flags, so the
 * order of calls affects how later text looks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// ui_iSecondFeedbackPageWindowIndex sets the focus: 0 is the message field, 1 the email
        /// field and 2 the send button. The focused field gets a lighter backing (alpha 128) before
        /// its text is drawn. The unfocused text field gets a darker overlay (alpha 192) after its
        /// text, so that text is dimmed. With index 2 the email field keeps its lighter backing and
        /// the message field is dimmed.
        /// </summary>
        public void ui_DrawFeedbackSecondPage()
        {
            dmUIMouseFrameManager uiFrames = theGame.theUIFrames;

            // Shadow flags are set before the light box and header so those first draws already
            // get drop shadows.
            bUI_DrawShadow = true;
            bForceDropShadows = true;
            DrawLightBox(320, 50, 20, 20);

            SetActiveFont(fontNyala30);
            // The header reads from ui_strFeedbackCategories at ui_iSelectedFeedbackType unless
            // the page was opened from the end of a game.
            if (ui_bEndGameFeedback == false)
            {
                DrawString("I found something ^3" + ui_strFeedbackCategories[ui_iSelectedFeedbackType] + "^7:", new Microsoft.Xna.Framework.Vector2(336, 50 + 16), Color.White);
            }
            else
            {
                DrawString("I finished a game of Dungeonmans, and...", new Microsoft.Xna.Framework.Vector2(336, 50 + 16), Color.White);
            }

            if (ui_iSecondFeedbackPageWindowIndex == 0)
            {
                spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 120, 608, 320), new Color(0, 0, 0, 128));
            }
            else
            {
                spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 480, 608, 32), new Color(0, 0, 0, 128));
            }
            // The message frame uses the same rectangle as the message backing and is registered
            // again on every call. Clicking it runs Feedback_MessageWindow, and GameInFeedback1
            // decides when the frame is dropped.
            ui_mouseFrame buttonFrame = uiFrames.AddFrame(336, 120, 608, 320, 2, "feedback_message");
            buttonFrame.funcOnClick = dmUICallbacks.Feedback_MessageWindow;
            buttonFrame.RemoveIfFalse = dmUICallbacks.GameInFeedback1;
            SetActiveFont(fontNyala18);

            // The text is copied into locals so the blinking underscore is added only to the drawn
            // text, never to the stored feedback strings.
            string strMessage = theGame.mainMenu.strFeedbackMessage;
            string strEmail = theGame.mainMenu.strFeedbackEmail;
            // The blink timer adds the frame delta and wraps by 0.5 s. The cursor shows while the
            // timer is above 0.25. Example: 0.40 + 0.16 = 0.56 wraps to 0.06, which hides the
            // cursor.
            fCursorBlinkTime += (float)theGame.GameUpdateFrameDeltaTime;
            if (fCursorBlinkTime > 0.5f)
            {
                fCursorBlinkTime -= 0.5f;
            }
            if (fCursorBlinkTime > 0.25f)
            {
                if(ui_iSecondFeedbackPageWindowIndex == 1)
                {
                    strEmail += "_";
                }
                else if (ui_iSecondFeedbackPageWindowIndex == 0)
                {
                    strMessage += "_";
                }
            }

            DrawWordWrappedString(strMessage, new Vector2(336 + 4, 120 + 4), 608 + 322, false);
            DrawWordWrappedString(strEmail, new Vector2(336 + 4, 480 + 4), 608 + 322, false);

            //"Optional email address?"
            SetActiveFont(fontNyala30);
            DrawString("Optional email address?", new Microsoft.Xna.Framework.Vector2(336, 480 - 32 - 32), Color.White);

            // These overlays are drawn after the text on purpose so they cover the unfocused
            // field's characters too.
            if (ui_iSecondFeedbackPageWindowIndex == 0)
            {
                spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 480, 608, 32), new Color(0, 0, 0, 192));
            }
            if (ui_iSecondFeedbackPageWindowIndex == 1)
            {
                spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 120, 608, 320), new Color(0, 0, 0, 192));
            }
            else if(ui_iSecondFeedbackPageWindowIndex == 2)
            {
                spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 120, 608, 320), new Color(0, 0, 0, 192));
            }

            // The email frame is registered after the overlays and uses the same removal predicate
            // as the message frame.
            buttonFrame = uiFrames.AddFrame(336, 480, 608, 32, 2, "feedback_email");
            buttonFrame.funcOnClick = dmUICallbacks.Feedback_EmailWindow;
            buttonFrame.RemoveIfFalse = dmUICallbacks.GameInFeedback1;

            //"Click here to send!"
            SetActiveFont(fontNyala30);
            // The send button is a click frame at the same X as the fields, 76 px below the email
            // box. Whenever the input reports it active, the focus index becomes 2, which takes
            // focus away from both text fields.
            buttonFrame = uiFrames.AddClickFrame(336, 480 + 32 + 12 + 32, 160, 64, 2, "feedback_send", dmUICallbacks.GameInFeedback1);

            if (theGame.theInput.IsActiveFrame(buttonFrame))
            {
                ui_iSecondFeedbackPageWindowIndex = 2;
            }

            // Focus 2 draws the button as a light box with yellow text; the other states draw a
            // dark box with white text.
            if (ui_iSecondFeedbackPageWindowIndex == 2)
            {
                DrawLightBox(336, 480 + 32 + 12 + 32, 5, 2);
                DrawString("Send!", new Vector2(336 + 80 - 64 + 20, 480 + 32 + 12 + 32 + 14), EvlatroColor.Yellow);
            }
            else
            {
                DrawDarkBox(336, 480 + 32 + 12 + 32, 5, 2);
                DrawString("Send!", new Vector2(336 + 80 - 64 + 20, 480 + 32 + 12 + 32 + 14), Color.White);
            }

            SetActiveFont(fontNyala18);
            // A null input string is replaced with an empty one so reading Length cannot throw.
            // The counter shows 4000 minus that length; for example, 150 typed characters shows
            // "3850 characters remaining".
            if (theGame.mainMenu.strCurrentInputText == null)
            {
                theGame.mainMenu.strCurrentInputText = "";
            }
            DrawString((4000 - theGame.mainMenu.strCurrentInputText.Length).ToString() + " characters remaining", new Vector2(336 + 80 - 64 + 100 + 260 + 50, 480 + 32 + 12 + 32 + 14), Color.White);
        }

        /// <summary>
        /// Opens and closes its own sprite batch. A negative _yLoc places the box at 40% of the
        /// window height. A negative _xLoc becomes 0, and any X of 0 triggers automatic horizontal
        /// placement. A positive X keeps the given position and dims the whole screen with a
        /// half-transparent overlay first.
        /// </summary>
        public void DrawSmallDialogBox(int _xLoc, int _yLoc, int iBonusWidth, int iBonusHeight)
        {
            spriteBatch.Begin();
            dmDialogBox currentBox = theGame.currentDialogBox;

            int xLoc = _xLoc >= 0 ? _xLoc : 0;
            int yLoc = _yLoc >= 0 ? _yLoc : (int)(fWindowYSize * 0.4f);

            const int diameter = 10;

            if (xLoc == 0)
            {
                // The box side is chosen from this frame's screen X minus the player's Location.X,
                // with a 10 px tolerance. If the difference is -10 or more the box goes to 60% of
                // the width, otherwise to 10%. On a 1280-wide window that is X 768 or 128.
                if (this.fXScreenPosThisFrame - theGame.dungeonMans.Location.X >= -diameter)
                {
                    xLoc = (int)(fWindowXSize * 0.6f);
                }
                else
                {
                    xLoc = (int)(fWindowXSize * 0.1f);
                }
            }
            else
            {
                //We need to darken the rest of the screen a little
                //To the PRIVACY OF THEIR OWN HOMES
                Rectangle rect = new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize);
                spriteBatch.Draw(m_DebugTexture.Texture, rect, textureRect, new Color(0, 0, 0, 128));
            }
            bUI_DrawShadow = true;
            // The width in tiles is kMaxStoredGlyphs plus the extra width, and the height is 7
            // tiles plus the extra height.
            DrawParchmentBox(xLoc, yLoc, kMaxStoredGlyphs + iBonusWidth, 7 + iBonusHeight);

            //Draw the instigator sprite at (xLoc + 16, yLoc + 16) with a width of 64 and height of 64
            if (currentBox.dialogInstigator != null && currentBox.bUseInstigatorSpriteList == false)
            {
                var tile = theGame.theCurrentLevel.GetTile(currentBox.dialogInstigator.Location);

                //show creatures as well now as people, because this is actually important lol
                if (currentBox.dialogInstigator != null)
                {
                    foreach (var sprite in currentBox.dialogInstigator.SpritesToDrawInDialogBox())
                    {
                        // Each instigator sprite is centred in a 64 px wide slot and
                        // bottom-aligned in a 64 px tall slot. For example, a 32x48 sprite lands
                        // at (xLoc+32, yLoc+32). bDontReverseSprite is inverted to form the flip
                        // argument.
                        this.DrawSpriteToScreenCoordinates(sprite, xLoc + 16 + (32 - sprite.Width / 2), yLoc + 16 + (64 - sprite.Height), sprite.Width, sprite.Height, !currentBox.bDontReverseSprite);
                    }
                }
            }
            else
            {
                // This branch runs when there is no instigator or when bUseInstigatorSpriteList is
                // set. These sprites are left-aligned at xLoc+16 and still bottom-aligned.
                foreach (var sprite in currentBox.instigatorSprites)
                {
                    this.DrawSpriteToScreenCoordinates(sprite, xLoc + 16, yLoc + 16 + (64 - sprite.Height), sprite.Width, sprite.Height, !currentBox.bDontReverseSprite);
                }
            }

            //Draw the dialog text at xLoc + 96, yLoc + 16 with word wrap at xLoc + 300
            Vector2 drawPosition = new Vector2(xLoc + 96, yLoc + 16);
            currentLineDrawColor = Color.White;
            bForceDropShadows = true;
            // Dialog text always starts white, with drop shadows forced on, at 96 px right of the
            // box edge.
            DrawWordWrappedString(currentBox.strDialogText, drawPosition, xLoc + 300, false);

            //Draw the dialog responses at xLoc + 80, above the bottom of the box, with word wrap at xLoc + 400
            drawPosition = new Vector2(xLoc + 80, yLoc + 200 - currentBox.iNumResponses * 18 - 32);

            // The response index wraps. Past the end it goes to 0, and below 0 it goes to the last
            // response, so moving up from the first response selects the last. The first response
            // starts at yLoc+200-18n-32; for example, with 3 responses at yLoc 200 that is Y 314.
            if (ui_iSelectedDialogResponseIndex >= currentBox.iNumResponses)
            {
                ui_iSelectedDialogResponseIndex = 0;
            }
            else if (ui_iSelectedDialogResponseIndex < 0)
            {
                ui_iSelectedDialogResponseIndex = currentBox.iNumResponses - 1;
            }



            float glowEffectTimer = theGame.dungeonMans.glowEffectTimer;

            dmUIMouseFrameManager uiFrames = theGame.theUIFrames;

            dmInput theInput = theGame.theInput;
            // uiFrames.dialogFrames is indexed by response number, so it must hold at least
            // iNumResponses frames.
            for (int i = 0; i < currentBox.iNumResponses; i++)
            {
                bool bIsMousedOver = false;
                // With the mouse hidden, the keyboard index alone decides the highlight. Otherwise
                // a response is highlighted only when the input's active mouse frame is that
                // response's frame.
                if (theInput.IsMouseHidden() == true)
                {
                    if (i == ui_iSelectedDialogResponseIndex)
                    {
                        bIsMousedOver = true;
                    }
                }
                else if (theInput.activeMouseFrame != null && theInput.activeMouseFrame == uiFrames.dialogFrames[i])
                {
                    bIsMousedOver = true;
                }
                // Responses are labelled with lowercase letters from ASCII 97: index 0 is "a)",
                // index 1 is "b)", and so on.
                char letter = (char)(i + 97);
                var pStr = letter + ") " + currentBox.dialogResponses[i];
                if (bIsMousedOver == true)
                {
                    // The sword cursor sits 64 px left of the response text. It sways up to 8 px
                    // along a sine wave driven by the player's glowEffectTimer.
                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)drawPosition.X - 64 - (int)(Math.Sin(glowEffectTimer * 3.14) * 8), (int)drawPosition.Y, 64, 20, false);
                    pStr = "^3" + pStr + "^7";
                }

                // The return value is used as the count of extra wrapped lines. It sets both the
                // frame height and the step to the next response.
                int iNumNewLines = DrawWordWrappedString(pStr, drawPosition, xLoc + 400, false);

                // The frame rectangle is moved on every draw so mouse hit tests follow the
                // response after wrapping. A response that wraps to two lines (one extra) gets a
                // 36 px tall frame, and the next response starts 40 px lower.
                uiFrames.dialogFrames[i].rect.X = (int)drawPosition.X;
                uiFrames.dialogFrames[i].rect.Y = (int)drawPosition.Y;
                uiFrames.dialogFrames[i].rect.Width = xLoc + 400;
                uiFrames.dialogFrames[i].rect.Height = (iNumNewLines + 1) * 18;
                uiFrames.dialogFrames[i].SetActive(true);
                // The frame is tied to dialog mode through GameInDialogMode and is dropped once
                // that predicate fails.
                uiFrames.dialogFrames[i].RemoveIfFalse = dmUICallbacks.GameInDialogMode;

                if (bIsMousedOver == true)
                {
                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), xLoc + 16 - (int)(Math.Sin(glowEffectTimer * 3.14) * 8), (int)drawPosition.Y, 64, 20, false);
                }

                drawPosition.Y += 22 + iNumNewLines * 18;
            }
            spriteBatch.End();
        }

        public void DrawTransactionDialogBox()
        {
            // Uses a fixed position with a positive X, so the transaction box always gets the
            // full-screen dimming and never uses automatic side placement.
            DrawSmallDialogBox(400, 200, 0, 0);
        }

        /// <summary>
        /// Rectangle is a struct, so the spriteRect.X change below affects only this call's copy
        /// and the caller's grid walk is left alone. The slot is indexed by casting ESlot into
        /// equippedItems.
        /// </summary>
        void ui_DrawSkinnyItemSlot(int iSlotIdx, ESlot slot, Texture2D tex, Rectangle destRect, Rectangle spriteRect)
        {
            dmEquippable[] equippedItems = theGame.dungeonMans.equippedItems;
            var drawColor = Color.White;
            if (theGame.bOnLeftSideOfShopWindow == false)
            {
                // The cursor slot gets a cyan tint, updates currentDollPosition and gets a
                // targeting sprite afterwards, but only when the shop focus is not on the left
                // side.
                if (ui_iSkinnyPaperDollSlotNum == iSlotIdx)
                {
                    currentDollPosition = dollPositions[(int)slot];
                    drawColor = EvlatroColor.Cyan;
                }
            }

            if (equippedItems[(int)slot] == null)
            {
                spriteBatch.Draw(tex, destRect, spriteRect, drawColor);
            }
            else
            {
                // An occupied slot draws grid column 0 as its background and then the item's
                // sprite at 48x48. An empty slot keeps its own column.
                spriteRect.X = 0;
                spriteBatch.Draw(tex, destRect, spriteRect, drawColor);
                this.DrawSpriteToScreenCoordinates(equippedItems[(int)slot].sprite, destRect.X, destRect.Y, 48, 48, false);
            }

            if (theGame.bOnLeftSideOfShopWindow == false)
            {
                if (ui_iSkinnyPaperDollSlotNum == iSlotIdx)
                {
                    DrawTargetingSpriteAtScreenLoc(destRect);
                }
            }
        }
        /// <summary>
        /// Clamps the cursor to 0..8, one value per slot drawn below. The grid source advances 48
        /// px per slot from X 48 at Y 383, so slot k uses column X 48(k+1). The destinations,
        /// relative to (xLoc, yLoc), trace out this layout: right hand (40,96), left hand (104,96),
        /// ranged (72,160), shoulders (40,224), chest (104,224), pants (40,288), boots (104,288),
        /// right ring (40,352), left ring (104,352).
        /// </summary>
        void ui_DrawSkinnyPaperDoll(int xLoc, int yLoc)
        {
            DrawDarkBox(xLoc, yLoc, 6, 14);
            DrawSpriteToScreenCoordinates(theGame.dungeonMans.sprite, xLoc + 64, yLoc + 20, 64, 64, false);

            if(ui_iSkinnyPaperDollSlotNum < 0)
            {
                ui_iSkinnyPaperDollSlotNum = 0;
            }
            if (ui_iSkinnyPaperDollSlotNum > 8)
            {
                ui_iSkinnyPaperDollSlotNum = 8;
            }

            Texture2D tex =  this.texturesByID[GetSpriteByName("equipment_grid").iTextureID].Texture;
            Rectangle destRect = new Rectangle();
            Rectangle spriteRect = new Rectangle();
            spriteRect.X = 48;
            spriteRect.Y = 383;
            spriteRect.Width = 48;
            spriteRect.Height = 48;

            destRect.X = xLoc + 32 + 8;
            destRect.Y = yLoc + 80 + 16;
            destRect.Height = 48;
            destRect.Width = 48;

            ui_DrawSkinnyItemSlot(0, ESlot.ES_RightHand, tex, destRect, spriteRect);

            spriteRect.X += 48;
            destRect.X += 64;

            ui_DrawSkinnyItemSlot(1, ESlot.ES_LeftHand, tex, destRect, spriteRect);

            spriteRect.X += 48;
            destRect.X -= 64;
            destRect.X += 32;
            destRect.Y += 64;

            ui_DrawSkinnyItemSlot(2, ESlot.ES_Ranged, tex, destRect, spriteRect);

            spriteRect.X += 48;
            destRect.X -= 32;
            destRect.Y += 64;

            ui_DrawSkinnyItemSlot(3, ESlot.ES_Shoulders, tex, destRect, spriteRect);

            spriteRect.X += 48;
            destRect.X += 64;

            ui_DrawSkinnyItemSlot(4, ESlot.ES_Chest, tex, destRect, spriteRect);

            spriteRect.X += 48;
            destRect.X -= 64;
            destRect.Y += 64;

            ui_DrawSkinnyItemSlot(5, ESlot.ES_Pants, tex, destRect, spriteRect);

            spriteRect.X += 48;
            destRect.X += 64;

            ui_DrawSkinnyItemSlot(6, ESlot.ES_Boots, tex, destRect, spriteRect);

            spriteRect.X += 48;
            destRect.X -= 64;
            destRect.Y += 64;

            ui_DrawSkinnyItemSlot(7, ESlot.ES_RingRight, tex, destRect, spriteRect);

            spriteRect.X += 48;
            destRect.X += 64;

            ui_DrawSkinnyItemSlot(8, ESlot.ES_RingLeft, tex, destRect, spriteRect);
        }

        /// <summary>
        /// Ignores the given X and centres a 12-tile (384 px) box. On a 1280-wide window that gives
        /// X 448.
        /// </summary>
        public void Dialog_GameOver(Vector2 vPos, int iWordWrapX)
        {
            bForceDropShadows = true;
            bUI_DrawShadow = true;

            //widen this box so it can be bigger, I need to die in style
            vPos.X = fWindowXSize / 2 - 32 * 12 / 2;

            // T runs one full sine cycle per unit of dTotalGameSeconds and gives the sword an 8 px
            // sway.
            float T = (float)(Math.Sin(this.theGame.dTotalGameSeconds * 6.28));

            DrawParchmentBox((int)vPos.X, (int)vPos.Y, 12, 4);//place it along the bottom-center of the screen please
            dmUIMouseFrameManager frames = theGame.theUIFrames;
            ui_mouseFrame frame;

            // There are three rows at Y offsets 16, 48 and 80, each 384x30. Hovering a row sets
            // ui_iMainGameMenuSelectedBox to 0, 1 or 2. All three frames close with
            // GameInSongAndDance.
            frame = frames.AddClickFrame((int)vPos.X, (int)vPos.Y + 16, 32 * 12, 30, 2, "dead_see_log", dmUICallbacks.GameInSongAndDance);
            DrawString("See Final Report", new Microsoft.Xna.Framework.Vector2(vPos.X + 0 + 100, vPos.Y + 16), Color.White);
            if (theGame.theInput.IsActiveFrame(frame))
            {
                ui_iMainGameMenuSelectedBox = 0;
            }

            frame = frames.AddClickFrame((int)vPos.X, (int)vPos.Y + 48, 32 * 12, 30, 2, "dead_send_feedback", dmUICallbacks.GameInSongAndDance);
            DrawString("Send in feedback!", new Microsoft.Xna.Framework.Vector2(vPos.X + 0 + 100, vPos.Y + 48), Color.White);
            if (theGame.theInput.IsActiveFrame(frame) == true)
            {
                ui_iMainGameMenuSelectedBox = 1;
            }

            frame = frames.AddClickFrame((int)vPos.X, (int)vPos.Y + 80, 32 * 12, 30, 2, "dead_just_die", dmUICallbacks.GameInSongAndDance);
            DrawString("Return to Main Menu", new Microsoft.Xna.Framework.Vector2(vPos.X + 0 + 100, vPos.Y + 80), Color.White);
            if (theGame.theInput.IsActiveFrame(frame) == true)
            {
                ui_iMainGameMenuSelectedBox = 2;
            }

            // The sword's Y is vPos.Y+16+32 times the selection, so it lines up with the selected
            // row's text.
            DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)vPos.X + 0 + 16 + (int)(8 * T), (int)vPos.Y + 0 + 16 + 32 * ui_iMainGameMenuSelectedBox, 64, 20, false);
        }

        public void DrawDebugTexture(Rectangle drawRect, Color color)
        {
            spriteBatch.Draw(m_DebugTexture.Texture, drawRect, color);
        }
        /// <summary>
        /// Adds a layer depth. The null source rectangle draws the whole debug texture.
        /// </summary>
        public void DrawDebugTexture(Rectangle drawRect, Color color, float fDepth)
        {
            spriteBatch.Draw(m_DebugTexture.Texture, drawRect, null, color, 0f, Vector2.Zero, SpriteEffects.None, fDepth);
        }
        /// <summary>
        /// Registers a 400x30 frame at priority 12 named after the option text. A click runs the
        /// right-action callback. The value text is drawn 320 px right of the label. bIsMousedOver
        /// is true only while the input reports this frame active.
        /// </summary>
        public void DrawOption_Bool(string strOption, string strOn, string strOff, bool bValue, Vector2 vStringLoc, out bool bIsMousedOver)
        {
            bIsMousedOver = false;

            ui_mouseFrame frame = theGame.theUIFrames.AddFrame((int)vStringLoc.X, (int)vStringLoc.Y, 32 * 12 + 16, 30, 12, "drawoption_" + strOption);
            frame.RemoveIfFalse = dmUICallbacks.GameInOptionsMode;
            frame.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
            if (theGame.theInput.IsActiveFrame(frame))
            {
                bIsMousedOver = true;
            }

            DrawString(strOption, vStringLoc, Color.White);

            vStringLoc.X += 32 * 10;

            if (bValue == true)
            {

                DrawString(strOn, vStringLoc, Color.White);
            }
            else
            {
                DrawString(strOff, vStringLoc, Color.White);
            }
        }
        /// <summary>
        /// Draws two 48x30 arrow frames side by side in the value column. The left one runs the
        /// left action and the right one the right action. vStringLoc is a copied struct, so moving
        /// it here does not move the caller's position.
        /// </summary>
        public void DrawOption_Value(string strOption, string strValue, Vector2 vStringLoc, out bool bIsMousedOver)
        {
            bIsMousedOver = false;

            dmUIMouseFrameManager framer = theGame.theUIFrames;

            ui_mouseFrame frame = null;
            int iFrameIndex = 0;
            DrawString(strOption, vStringLoc, Color.White);

            vStringLoc.X += 32 * 10;

            Color color = Color.White;
            
            //Lower Frame
            frame = framer.AddFrame((int)vStringLoc.X, (int)vStringLoc.Y, 48, 30, 12, "drawoption_" + strOption + "_less");
            frame.RemoveIfFalse = dmUICallbacks.GameInOptionsMode;
    
            frame.funcOnClick = dmUICallbacks.GenericClickAction_ActionLeft;
            if (theGame.theInput.IsActiveFrame(frame))
            {
                iFrameIndex = 1;
                bIsMousedOver = true;
            }

            //Raise Frame
            frame = framer.AddFrame((int)vStringLoc.X + 48, (int)vStringLoc.Y, 48, 30, 12, "drawoption_" + strOption + "_moar");
            frame.RemoveIfFalse = dmUICallbacks.GameInOptionsMode;

            frame.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
            if (theGame.theInput.IsActiveFrame(frame))
            {
                iFrameIndex = 2;
                bIsMousedOver = true;
            }

            // Only the hovered arrow gets the highlight markup. If both frames report active, the
            // later check sets 2 and wins.
            switch (iFrameIndex)
            {
                case 0:

                    DrawString(" < " + strValue + " > ", vStringLoc, Color.White);
                        break;
                case 1:

                    DrawString(" ^3<^7 " + strValue + " > ", vStringLoc, Color.White);
                        break;
                case 2:

                    DrawString(" < " + strValue + " ^3>^7 ", vStringLoc, Color.White);
                        break;
            }
            
        }
        /// <summary>
        /// Opens its own batch and dims the screen. The 36-tile box is 1152 px wide, so it starts
        /// at half the window width minus 576. Text is centred at half the width and moved down by
        /// fixed steps. The back button sits 1104 px into the box.
        /// </summary>
        public void Dialog_ShowWizardsHollow()
        {
            spriteBatch.Begin();

            spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));
            int iStartXPos = (int)fWindowXSize / 2;
            iStartXPos -= 32 * 36 / 2;

            this.DrawParchmentBox(iStartXPos, 64, 36, 20);
            SetActiveFont(fontNyala48);
            Vector2 vStringLoc = new Vector2(fWindowXSize / 2, 80);

            this.DrawStringCentered("Welcome to the Wizard's Hollow patch!", vStringLoc, Color.White, -1);

            SetActiveFont(fontNyala24);
            vStringLoc.Y += 64;
            this.DrawStringCentered("The Wizardmans masteries have gone through a large overhaul!", vStringLoc, Color.White, -1);

            vStringLoc.Y += 30;
            this.DrawStringCentered("You can go to patchnotes.example for a full changelist, but here's the high notes:", vStringLoc, Color.White, -1);

            vStringLoc.Y += 30;
            this.DrawStringCentered("Mana is only used by Wizardmens.", vStringLoc, Color.White, -1);

            vStringLoc.Y += 30;
            this.DrawStringCentered("Mana does not recover on its own anymore.", vStringLoc, Color.White, -1);


            vStringLoc.Y += 30;
            this.DrawStringCentered("^3Bolt of Cyriro^7 now ^3generates mana^7 when cast.", vStringLoc, Color.White, -1);

            vStringLoc.Y += 30;
            this.DrawStringCentered("Maximum mana is determined by points spent in the Wizardmans mastery.", vStringLoc, Color.White, -1);

            vStringLoc.Y += 30;
            this.DrawStringCentered("Wizard Staves are ^3no longer ranged weapons^7! Check the new passive abilities.", vStringLoc, Color.White, -1);

            vStringLoc.Y += 50;

            this.SetActiveFont(fontNyala48);
            // The title string mixes caret markup codes that are passed to DrawStringCentered as
            // written.
            this.DrawStringCentered("The Tale of the ^oHo^+rs^+el^+es^+s H^-ea^-ds^-ma^-ns!^7", vStringLoc, Color.White, -1);
            this.SetActiveFont(fontNyala24);
            vStringLoc.Y += 50;

            this.DrawStringCentered("A most unwelcome visitor is camping the Academy grounds,", vStringLoc, Color.White, -1);
            vStringLoc.Y += 30;
            this.DrawStringCentered("and rumors of a new undead menace have made the rounds.", vStringLoc, Color.White, -1);
            vStringLoc.Y += 30;
            this.DrawStringCentered("Holiday adventure with tricks and treats, here for a limited time.", vStringLoc, Color.White, -1);
            vStringLoc.Y += 30;
            this.DrawStringCentered("New bosses, weapons, candy corn! I hope you like to rhyme.", vStringLoc, Color.White, -1);

            vStringLoc.Y += 96;

            this.SetActiveFont(fontNyala48);
            this.DrawStringCentered("Let's go die in a dungeon!", vStringLoc, Color.White, -1);

            this.DrawBackButton(iStartXPos + 1120 - 16, 48, 2, dmUICallbacks.MainMenu_WizardsHollow, false);

            spriteBatch.End();
            // The shadow flag is set after End, so it takes effect for whatever draws next.
            this.bForceDropShadows = true;
        }

        /// <summary>
        /// Registers no mouse frames. It returns the answer rectangles through the out parameters,
        /// so the caller does its own hit testing.
        /// </summary>
        public void Draw_OfferCommunity(out Rectangle rectYes, out Rectangle rectNo)
        {
            spriteBatch.Begin();

            spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));
            int iStartXPos = (int)fWindowXSize / 2;
            iStartXPos -= 512;
            int iStartYPos = 64;
            // The panel starts 512 px left of centre and is sized as 960/32 = 30 by 384/32 = 12
            // units.
            this.DrawDarkButton(iStartXPos, iStartYPos, 960/32, 384/32);
            SetActiveFont(fontNyala48);
            Vector2 vStringLoc = new Vector2(fWindowXSize / 2, 80);

            this.DrawStringCentered("Connect with your fellow Dungeonfans!", vStringLoc, Color.White, -1);

            SetActiveFont(fontNyala24);

            DrawSpriteToScreenCoordinates(GetSpriteByName("ui_community_sprite"), iStartXPos + 32, iStartYPos + 90, 256, 256, false);

            vStringLoc.X = iStartXPos + 620;
            vStringLoc.Y += 78;
            this.DrawStringCenteredMultiLine("Come talk about dungeons on the official Dungeonmans", vStringLoc, Color.White, -1, 600);

            vStringLoc.Y += 32;
            this.SetActiveFont(fontNyala48);
            this.DrawStringCenteredMultiLine("^9^+^+^+^+Discord Server!^7", vStringLoc, Color.White, -1, 600);
            SetActiveFont(fontNyala24);

            vStringLoc.Y += 52;
            this.DrawStringCenteredMultiLine("Ask questions, get ideas, talk builds, submit bugs, feature requests, and post screenshots of that sweet Terribow you enchanted.", vStringLoc, Color.White, -1, 600);

            // After the description, Y moves down by three 32 px lines plus 4. Starting from 80,
            // the Y values go 158, 190, 242, then the "yes" line at 342 and the "no" line at 372,
            // both 400x28.
            vStringLoc.Y += 32 * 3 + 4;
            vStringLoc.X = iStartXPos + 370;
            this.DrawString("Sweet, take me to the Discord!", vStringLoc, Color.White);
            rectYes = new Rectangle((int)vStringLoc.X, (int)vStringLoc.Y, 32 * 12 + 16, 28);
            vStringLoc.Y += 30;

            this.DrawString("No thank you.", vStringLoc, Color.White);
            rectNo = new Rectangle((int)vStringLoc.X, (int)vStringLoc.Y, 32 * 12 + 16, 28);

            spriteBatch.End();
            this.bForceDropShadows = true;
        }

        /// <summary>
        /// numToShow counts two audio rows, every entry in optionsList, Help and Save &amp; Close,
        /// plus Save Game and Quit when the main menu is not showing. The selection is clamped into
        /// that range. bMouseHits uses the same indexes: 0 and 1 for audio, 2 through Count+1 for
        /// optionsList, then Help, Save and Quit.
        /// </summary>
        public void Dialog_Options_2021()
        {
            float T = (float)Math.Sin(this.theGame.dTotalGameSeconds * 6.28f);
            int numToShow = 4 + optionsList.Count;
            if (theGame.bShowMainMenu == false) { numToShow++; }
            if (ui_Options_SelectedOption > numToShow - 1)
            {
                ui_Options_SelectedOption = numToShow - 1;
            }
            else if (ui_Options_SelectedOption < 0)
            {
                ui_Options_SelectedOption = 0;
            }

            dmSprite cursorSprite = GetSpriteByName("ui_sword");

            dmUIMouseFrameManager frames = theGame.theUIFrames;

            spriteBatch.Begin();

            Rectangle rect = new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize);
            spriteBatch.Draw(m_DebugTexture.Texture, rect, new Color(0, 0, 0, 128));
            // A full-screen frame at priority 9 is registered on each call. Its predicate drops it
            // once bOptionsMode is false.
            theGame.theUIFrames.AddFrame(rect, 9, "options_background", false).RemoveIfFalse = (frame) => { return theGame.bOptionsMode; } ;

            const int kMaxOptionsPerColumn = 8;
            const int kColumnWidth = 1024;

            // The height uses integer division. For example, numToShow 10 gives (400+32)/2/32+4 =
            // 6+4 = 10 tiles.
            int iFrameHeightInTiles = (numToShow * 40 + 32) / 2 / 32 + 4;
            int iCenterX = (int)(fWindowXSize * 0.5f);
            int iFrameWidthInPixels = kColumnWidth;
            int iFrameWidthInTiles = iFrameWidthInPixels / 32;
            var vFramePos = new Vector2(iCenterX - iFrameWidthInPixels / 2, 32);
            this.DrawParchmentBox((int)vFramePos.X, (int)vFramePos.Y, iFrameWidthInTiles, iFrameHeightInTiles);

            SetActiveFont(fontNyala30);
            bForceDropShadows = true;
            bool[] bMouseHits = new bool[numToShow];

            // The first row sits at frame Y 32 + 48 = 80, which matches the constant 80 in the
            // cursor maths below.
            var vStringLoc = new Vector2(vFramePos.X + 32, vFramePos.Y + 48);
            var origStringLoc = vStringLoc;

            //Music Volume <##### numbers>
            if (dmAudio.bInitialized)
            {
                this.DrawOption_Value("Music Volume", dmAudio.musicVolume.ToString(), vStringLoc, out bMouseHits[0]);
                vStringLoc.Y += 40;

                //SFX Volume <##### numbers>
                this.DrawOption_Value("SFX Volume", dmAudio.sfxVolume.ToString(), vStringLoc, out bMouseHits[1]);
                vStringLoc.Y += 40;
            }
            else
            {
                DrawString("Music Disabled: No audio output", vStringLoc, Color.SlateGray);
                vStringLoc.Y += 40;
                DrawString("SFX Disabled: No audio output", vStringLoc, Color.SlateGray);
                vStringLoc.Y += 40;
            }

            // startNextCol starts as the optionsList index where the second column begins. At that
            // index drawing jumps back to the first row and 512 px to the right.
            int startNextCol = kMaxOptionsPerColumn + 0;

            for (int i = 0; i < this.optionsList.Count; i++)
            {
                if(i == startNextCol)
                {
                    vStringLoc.Y = origStringLoc.Y;
                    vStringLoc.X = origStringLoc.X + kColumnWidth / 2;
                }

                var gameOption = this.optionsList[i];
                if (gameOption.OptionType == EGameOptionType.boolean)
                {
                    // Entries from optionsList use hit slots from 2 on because the two audio rows
                    // come first.
                    DrawOption_Bool(gameOption.strOptionText, gameOption.strTrue, gameOption.strFalse, gameOption.GetBooleanValue(), vStringLoc, out bMouseHits[i + 2]);
                }
                else
                {
                    DrawOption_Value(gameOption.strOptionText, gameOption.GetIntValue().ToString(), vStringLoc, out bMouseHits[i + 2]);
                }

                vStringLoc.Y += 40;
            }

            int iOptionIndex = 2 + this.optionsList.Count;
            // Adding 2 turns the column break from a list index into a selection index, so for the
            // cursor the break is at selection 10.
            startNextCol += 2;

            DrawOption_Bool("Help", "", "", true, vStringLoc, out bMouseHits[iOptionIndex]);
            vStringLoc.Y += 40;
            iOptionIndex++;

            //Save & Exit
            DrawOption_Bool("Save Changes & Close", "", "", true, vStringLoc, out bMouseHits[iOptionIndex]);
            vStringLoc.Y += 40;
            iOptionIndex++;

            //Quit Game
            if (theGame.bShowMainMenu == false)
            {
                this.DrawOption_Bool("Save Game and Quit", "", "", true, vStringLoc, out bMouseHits[iOptionIndex]);
            }

            vStringLoc.Y += 60;

            // Any hovered row overrides the keyboard selection, and the last hovered index wins.
            // With nothing hovered, the previous selection stays.
            for (int i = 0; i < numToShow; i++)
            {
                if (bMouseHits[i] == true)
                {
                    ui_Options_SelectedOption = i;
                }
            }

            // The cursor sways 8 px with T. A selection at or beyond startNextCol moves the cursor
            // into the right column. For example, selection 11 is drawn 512 px right at Y 80 + 40
            // × 1 = 120.
            Vector2 spriteRect = new Vector2(origStringLoc.X - 80 + 8 * T, 80 + 40 * ui_Options_SelectedOption);
            if (ui_Options_SelectedOption >= startNextCol)
            {
                spriteRect.X += kColumnWidth / 2;
                spriteRect.Y = 80 + 40 * (ui_Options_SelectedOption - startNextCol);
            }
            DrawSpriteToScreenCoordinates(cursorSprite, (int)(spriteRect.X), (int)(spriteRect.Y), 64, 20, false);

            spriteBatch.End();
            // Restores the 18 pt font after the batch ends, since the rows were drawn at 30 pt.
            this.SetActiveFont(fontNyala18);
        }
        public void Dialog_Options()
        {
            this.Dialog_Options_2021();
        }
    }
}
