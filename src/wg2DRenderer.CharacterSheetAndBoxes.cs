/*
 * Draws the final character-creation screen and the in-game character sheet, and builds the tiled
 * boxes and buttons that other UI code draws. The finalize screen restarts the sprite batch with
 * point sampling. It sizes a dark box from the hero's title, then lays out the hero sprite, sprite
 * and gender selector arrows, resources, stats, perks and a start button, and registers each arrow
 * and the button as a click frame. The character sheet draws current and maximum resources, stats
 * and cached battle values at fixed pixel positions. Every box method writes tile indices row by
 * row into the shared ui_renderblocks array and sets ui_dialog_textureSourceColumn, then calls
 * DrawPreparedUIRectangle, so the fill and the draw must not be interleaved with another box's
 * fill.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Runs once per frame while the finalize screen is shown. Click frames are added on every
        /// call, and hover state read back from the input layer moves iFinalizeCharacterSelectRow,
        /// so mouse hover and keyboard selection share one row index.
        /// </summary>
        public void DrawFinalizeCharacterScreen()
        {
            // XNA's End requires an open batch, so one must already be begun on entry. The batch
            // is re-begun with PointClamp and is left open when the method returns.
            spriteBatch.End();

            // Use pointsampling for unblurred pixels
            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);

            dmUIMouseFrameManager frameManager = theGame.theUIFrames;
            dmHero hero = theGame.dungeonMans;
            // The typed player name is copied onto the hero before the title string is built, so
            // the title shows the current name.
            hero.Name = theGame.strPlayerName;
            // The returned battle data is not used in this method.
            hero.GetBattleData();

            DrawSpriteToScreenCoordinates( GetSpriteByName("academy_background"), 0, 0, (int)fWindowXSize, (int)fWindowYSize, false, Color.White );

            String strTitle = hero.GetHeroNameAndTitle(true);
            SetActiveFont(fontNyala48);
            Vector2 titleSize = fontNyala48.MeasureString(strTitle);

            // Box width is counted in 32-pixel tiles: title width plus 64 pixels of padding,
            // divided by 32, with a floor of 18. For example, a 700 px title gives (700 + 64) / 32
            // = 23 tiles, and a 400 px title gives 14, which is raised to 18.
            int iBoxWidth = Math.Max( 18, (int)(titleSize.X + 64) / 32 );
            const int iBoxHeight = 15;
            // A tile is 32 px, so half the box in pixels is tiles * 16. In a 1280 x 800 window a
            // 23 x 15 box starts at x = 640 - 368 = 272 and y = 400 - 240 = 160.
            Vector2 boxPos = new Vector2((fWindowXSize / 2.0f) - (iBoxWidth * 16), (fWindowYSize / 2.0f) - (iBoxHeight * 16));
            DrawDarkBox((int)boxPos.X, (int)boxPos.Y, iBoxWidth, iBoxHeight);

            // Hover only changes the selected row while the mouse is visible, so keyboard
            // navigation with a hidden cursor is not overridden by wherever the pointer was left.
            bool bIsMouseHidden = theGame.theInput.IsMouseHidden();

            SetActiveFont(fontNyala48);
            DrawWordWrappedString(strTitle, new Vector2(boxPos.X + 24, boxPos.Y + 8), (int)fWindowXSize, false );

            // Everything below the title is placed relative to this lowered origin, 40 px down.
            boxPos.Y += 40;

            // The sprite is drawn at double size and bottom-aligned, so its lower edge sits at
            // boxPos.Y + 232. A 32 px tall sprite becomes 64 px tall, with its top at boxPos.Y +
            // 168.
            int iImageYPos = (int)boxPos.Y + 232 - (hero.sprite.Height * 2);
            int iImageXPos = (int)boxPos.X + 32;
            DrawSpriteToScreenCoordinates(hero.sprite, iImageXPos, iImageYPos, hero.sprite.Width * 2, hero.sprite.Height * 2, true);

            // This rectangle anchors the selector arrows and the gender row below it.
            Rectangle rectImage = new Rectangle(iImageXPos, iImageYPos, hero.sprite.Width * 2, hero.sprite.Height * 2);

            ui_mouseFrame frame = null;

            // Row 0 is the sprite selector. The two branches register identical frames and
            // callbacks and differ only in the arrow font: highlighted when row 0 is selected,
            // gray otherwise.
            if (theGame.mainMenu.iFinalizeCharacterSelectRow == 0)
            {
                SetActiveFont(fontXarHighlight30);
                DrawString("<", new Vector2(rectImage.Left - 16, boxPos.Y + 88), Color.White);
                // A 32 x 32 click frame over the arrow runs the left action when clicked. Hovering
                // it with a visible mouse makes row 0 the selected row.
                ui_mouseFrame mouserChangeRaceLeft = frameManager.AddClickFrame(rectImage.Left - 16, (int)boxPos.Y + 88, 32, 32, 2, "sprite_change_left", dmUICallbacks.MainMenu_Finalize);
                mouserChangeRaceLeft.funcOnClick = dmUICallbacks.GenericClickAction_ActionLeft;
                if (theGame.theInput.IsActiveFrame(mouserChangeRaceLeft) && bIsMouseHidden == false)
                {
                    theGame.mainMenu.iFinalizeCharacterSelectRow = 0;
                }

                DrawString(">", new Vector2(rectImage.Right + 16, boxPos.Y + 88), Color.White);
                // The right arrow mirrors the left one, placed 16 px past the sprite's right edge.
                ui_mouseFrame mouseChangeRaceRight = frameManager.AddClickFrame(rectImage.Right + 16, (int)boxPos.Y + 88, 32, 32, 2, "sprite_change_right", dmUICallbacks.MainMenu_Finalize);
                mouseChangeRaceRight.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
                if (theGame.theInput.IsActiveFrame(mouseChangeRaceRight) && bIsMouseHidden == false)
                {
                    theGame.mainMenu.iFinalizeCharacterSelectRow = 0;
                }
            }
            else
            {
                SetActiveFont(fontXarGray30);
                DrawString("<", new Vector2(rectImage.Left - 16, boxPos.Y + 88), Color.White);
                // Same frame and hover rule as the highlighted branch. Hovering here is what moves
                // the selection back to row 0.
                ui_mouseFrame mouserChangeRaceLeft = frameManager.AddClickFrame(rectImage.Left - 16, (int)boxPos.Y + 88, 32, 32, 2, "sprite_change_left", dmUICallbacks.MainMenu_Finalize);
                mouserChangeRaceLeft.funcOnClick = dmUICallbacks.GenericClickAction_ActionLeft;
                if (theGame.theInput.IsActiveFrame(mouserChangeRaceLeft) && bIsMouseHidden == false)
                {
                    theGame.mainMenu.iFinalizeCharacterSelectRow = 0;
                }

                DrawString(">", new Vector2(rectImage.Right + 16, boxPos.Y + 88), Color.White);


                ui_mouseFrame mouseChangeRaceRight = frameManager.AddClickFrame(rectImage.Right + 16, (int)boxPos.Y + 88, 32, 32, 2, "sprite_change_right", dmUICallbacks.MainMenu_Finalize);
                mouseChangeRaceRight.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
                if (theGame.theInput.IsActiveFrame(mouseChangeRaceRight) && bIsMouseHidden == false)
                {
                    theGame.mainMenu.iFinalizeCharacterSelectRow = 0;
                }
            }

            SetActiveFont(fontNyala24);
            // The gender row is drawn in cyan whenever the selected row is not 0, and in white
            // while the sprite row is selected.
            Color colSelected = (theGame.mainMenu.iFinalizeCharacterSelectRow == 0 ? Color.White : EvlatroColor.Cyan);
            DrawString("<", new Vector2(rectImage.Left, rectImage.Bottom + 24), colSelected);
            // The gender row is split at the sprite's horizontal centre. The left frame runs from
            // 32 px left of the sprite to the centre, and the right frame from the centre to 32 px
            // past the right edge, so clicking either half steps the gender in that direction.
            frame = frameManager.AddClickFrame(rectImage.Left - 32, rectImage.Bottom + 24, (rectImage.Width / 2) + 32, 24, 2, "gender_change_left", dmUICallbacks.MainMenu_Finalize);
            frame.funcOnClick = dmUICallbacks.GenericClickAction_ActionLeft;
            if (theGame.theInput.IsActiveFrame(frame) && bIsMouseHidden == false)
            {
                theGame.mainMenu.iFinalizeCharacterSelectRow = 1;
            }

            // The current font is saved and restored around measuring and drawing the gender text,
            // so the measurement and the draw both use the same active font.
            EvlatroSpriteFont oldFont = GetActiveFont();
            string strGender = dmUtilities.GetGenderDescription(theGame.dungeonMans.gender);
            Vector2 vGender = MeasureString(strGender);
            DrawString(strGender, new Vector2(rectImage.Left + 24, rectImage.Bottom + 24), colSelected);
            SetActiveFont(oldFont);


            // Hovering either half with a visible mouse selects row 1.
            frame = frameManager.AddClickFrame(rectImage.Left + (rectImage.Width / 2), rectImage.Bottom + 24, (rectImage.Width / 2) + 32, 24, 2, "gender_change_right", dmUICallbacks.MainMenu_Finalize);
            frame.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
            if (theGame.theInput.IsActiveFrame(frame) && bIsMouseHidden == false)
            {
                theGame.mainMenu.iFinalizeCharacterSelectRow = 1;
            }
            // The right arrow is placed after the gender text: 24 px text indent plus the measured
            // width plus 16 px of spacing.
            DrawString(">", new Vector2( rectImage.Left + vGender.X + 16 + 24, rectImage.Bottom + 24), colSelected);


            // The stats column starts 48 px right of the sprite. Its Y is replaced just below with
            // a fixed offset from the box.
            Vector2 vHealthPos = new Vector2(rectImage.Right + 48, rectImage.Top + 32);


            SetActiveFont(fontNyala30);
            const int kLineSpacing = 32;
            vHealthPos.Y = (int)boxPos.Y + 56;
            // Each resource line draws its label at X and its value 115 px to the right, then
            // restores X and moves down 32 px, so every line starts at the label column.
            const int kColOffset = 115;

            String strHealth = "^1Health:^7 ";
            DrawString(strHealth, vHealthPos, Color.White);
            vHealthPos.X += kColOffset;
            DrawString(hero.maxHealth.ToString(), vHealthPos, Color.White);
            vHealthPos.X -= kColOffset;
            vHealthPos.Y += kLineSpacing;

            // Stamina, mana and ire lines appear only when the maximum is above zero, so later
            // lines move up when a resource is absent.
            if (hero.maxStamina > 0)
            {
                strHealth = "^3Stamina:^7 ";
                DrawString(strHealth, vHealthPos, Color.White);
                vHealthPos.X += kColOffset;
                DrawString(hero.maxStamina.ToString(), vHealthPos, Color.White);
                vHealthPos.X -= kColOffset;
                vHealthPos.Y += kLineSpacing;
            }

            if (hero.maxMana > 0)
            {
                strHealth = "^5Mana:^7 ";
                DrawString(strHealth, vHealthPos, Color.White);
                vHealthPos.X += kColOffset;
                DrawString(hero.maxMana.ToString(), vHealthPos, Color.White);
                vHealthPos.X -= kColOffset;
                vHealthPos.Y += kLineSpacing;
            }

            if (hero.maxIre > 0)
            {
                strHealth = "^5Ire:^7 ";
                DrawString(strHealth, vHealthPos, Color.White);
                vHealthPos.X += kColOffset;
                DrawString(hero.maxIre.ToString(), vHealthPos, Color.White);
                vHealthPos.X -= kColOffset;
                vHealthPos.Y += kLineSpacing;
            }

            // Deadpulses appear only when the class feature bit is set. Current and maximum are
            // drawn in one string with no value column.
            if (( hero.enabledClassFeatures & (ulong)ClassFeatures.CAN_GAIN_DEADPULSES) != 0)
            {
                strHealth = "^pDeadpulses:^7 " + hero.GetDeadpulses().ToString() + " / " + hero.GetMaxDeadpulses().ToString();
                DrawString(strHealth, vHealthPos, Color.White);
                vHealthPos.Y += kLineSpacing;
            }

            // A blank line separates resources from the four core stats, which are drawn by
            // casting 0 to 3 to CharacterStat.
            vHealthPos.Y += kLineSpacing;
            for (int i = 0; i < 4; i++)
            {
                DrawStat((int)vHealthPos.X, (int)vHealthPos.Y, 115, (CharacterStat)i);
                vHealthPos.Y += kLineSpacing;
            }

            // Perks are listed from the box's left padding, one per line, below the stats.
            vHealthPos.X = boxPos.X + 24;
            vHealthPos.Y += kLineSpacing;
            for (int i = 0; i < hero.GetPerks().Count; i++)
            {
                dmPerk perk = hero.GetPerks()[i];
                DrawString(perk.Name, vHealthPos, Color.White);
                vHealthPos.Y += kLineSpacing;
            }

            // The start button sits at a fixed offset from the lowered box origin. A 9 x 3 tile
            // light box is 288 x 96 px, matching the click frame registered next.
            Vector2 beginGamePos = new Vector2((int)boxPos.X + 248, (int)boxPos.Y + 300);
            DrawLightBox((int)beginGamePos.X, (int)beginGamePos.Y, 9, 3);

            frame = frameManager.AddClickFrame((int)beginGamePos.X, (int)beginGamePos.Y, 288, 96, 2, "begingame", dmUICallbacks.MainMenu_Finalize);

            // Unlike the selector rows, the button highlight does not check whether the mouse is
            // hidden.
            bool bHighlight = theGame.theInput.IsActiveFrame(frame);
            if (bHighlight)
            {
                SetActiveFont(fontXarHighlight30);
            }
            else
            {
                SetActiveFont(fontXarNormal30);
            }
            DrawString("To Adventure!", new Vector2(beginGamePos.X + 24, beginGamePos.Y + 24), Color.White);

        }

        /// <summary>
        /// Draws the sheet over a fixed 1280 x 800 background. Positions are absolute pixels, and
        /// lines are 18 px apart.
        /// </summary>
        public void ui_DrawCharacterSheet()
        {
            dmHero hero = theGame.dungeonMans;
            // The cached battle data supplies the armor, block, hit and defeat values drawn below.
            CachedBattleData data = hero.GetBattleData();

            DrawSpriteToScreenCoordinates( sprite_characterSheet, 0, 0, 1280, 800, false );

            String strTitle = hero.GetHeroNameAndTitle(false);

            bool bSupportsOffhand = false;
            bool bSupportsRanged = false;

            // An offhand hit line is shown only when the hero is proficient with melee, one-handed
            // or two-handed types, and the left hand holds a dmWeapon that is not the same object
            // as the right-hand item and is not a dmWizardStaff.
            if ((hero.proficientEquippableTypes & (ulong)ItemInformation.IT_MELEE) !=0 ||
                (hero.proficientEquippableTypes & (ulong)(ItemInformation.INFO_1H | ItemInformation.INFO_2H)) != 0 )
            {
                dmItem offhand = hero.equippedItems[(int)ESlot.ES_LeftHand];
                dmItem weapon = hero.equippedItems[(int)ESlot.ES_RightHand];
                if( offhand != null && offhand != weapon && offhand is dmWeapon && (offhand is dmWizardStaff) == false )
                {
                    bSupportsOffhand = true;
                }
            }

            bSupportsRanged = false;
            // A ranged hit line is shown whenever anything is equipped in the ranged slot.
            if (hero.equippedItems[(int)ESlot.ES_Ranged] != null)
            {
                bSupportsRanged = true;
            }


            SetActiveFont(fontNyala48);
            DrawString(strTitle, new Vector2(32, 32), Color.White);
            DrawSpriteToScreenCoordinates(hero.sprite, 32, 62, hero.sprite.Width * 2, hero.sprite.Height * 2, true);

            const int kLineSpacing = 18;
            // Text starts 32 px right of the double-size sprite, whose left edge is at x = 32.
            Vector2 pos = new Vector2(32 + (hero.sprite.Width * 2) + 32, 32);

            string str = "";
            // Health is always shown as current / maximum. Stamina and mana follow only when their
            // maximum is above zero.
            str = "^1Health:^7 " + hero.health.ToString() + " / " + hero.maxHealth.ToString();
            DrawString(str, pos, Color.White );
            pos.Y += kLineSpacing;
            if (hero.maxStamina > 0)
            {
                str = "^3Stamina:^7 " + hero.stamina.ToString() + " / " + hero.maxStamina.ToString();
                DrawString(str, pos, Color.White);
                pos.Y += kLineSpacing;
            }

           
            if (hero.maxMana > 0)
            {
                str = "^5Mana:^7 " + hero.mana.ToString() + " / " + hero.maxMana.ToString();
                DrawString(str, pos, Color.White);
                pos.Y += kLineSpacing;
            }

            if ((hero.enabledClassFeatures & (ulong)ClassFeatures.CAN_GAIN_DEADPULSES) != 0)
            {
                str = "^pDeadpulses:^7 " + hero.GetDeadpulses().ToString() + " / " + hero.GetMaxDeadpulses().ToString();
                DrawString(str, pos, Color.White);
                pos.Y += kLineSpacing;
            }

            // A blank line separates resources from the four core stats.
            pos.Y += kLineSpacing;
            for (int i = 0; i < 4; i++)
            {
                DrawStat((int)pos.X, (int)pos.Y, 115, (CharacterStat)i);
                pos.Y += kLineSpacing;
            }

            pos.Y += kLineSpacing;

            // The defense values use the same label and 115 px value column pattern, each
            // advancing one line.
            DrawString("Armor: ", pos, Color.White);
            pos.X += 115;
            DrawString(data.iArmor.ToString(), pos, Color.White);
            pos.X -= 115;
            pos.Y += kLineSpacing;

            DrawString("Block: ", pos, Color.White);
            pos.X += 115;
            DrawString(data.iBlock.ToString(), pos, Color.White);
            pos.X -= 115;
            pos.Y += kLineSpacing;

            DrawString("Dodge: ", pos, Color.White);
            pos.X += 115;
            DrawString(data.iDodge.ToString(), pos, Color.White);
            pos.X -= 115;
            pos.Y += kLineSpacing;

            DrawString("Parry: ", pos, Color.White);
            pos.X += 115;
            DrawString(data.iParry.ToString(), pos, Color.White);
            pos.X -= 115;
            pos.Y += kLineSpacing;

            pos.Y += kLineSpacing;
            // Melee hit is always drawn. The offhand and ranged lines each step Y down before
            // drawing, so Y stays on the last hit line until the advance after them.
            DrawString("Melee Hit:", pos, Color.White);
            pos.X += 115;
            DrawString(data.iMeleeHit.ToString(), pos, Color.White);
            pos.X -= 115;

            if (bSupportsOffhand == true)
            {
                pos.Y += kLineSpacing;
                DrawString("Offhand Hit:", pos, Color.White);
                pos.X += 115;
                DrawString(data.iOffhandMeleeHit.ToString(), pos, Color.White);
                pos.X -= 115;
            }
            if (bSupportsRanged == true)
            {
                pos.Y += kLineSpacing;
                DrawString("Ranged Hit:", pos, Color.White);
                pos.X += 115;
                DrawString(data.iRangedHit.ToString(), pos, Color.White);
                pos.X -= 115;
            }

            // This advance closes the hit block, and the next one leaves a blank line before the
            // defeat values.
            pos.Y += kLineSpacing;

            pos.Y += kLineSpacing;
            DrawString("Defeat Armor: ", pos, Color.White);
            pos.X += 115;
            DrawString(data.iDefeatArmor.ToString(), pos, Color.White);
            pos.X -= 115;
            pos.Y += kLineSpacing;

            DrawString("Defeat Block: ", pos, Color.White);
            pos.X += 115;
            DrawString(data.iDefeatBlock.ToString(), pos, Color.White);
            pos.X -= 115;
            pos.Y += kLineSpacing;

            DrawString("Defeat Parry: ", pos, Color.White);
            pos.X += 115;
            DrawString(data.iDefeatParry.ToString(), pos, Color.White);
            pos.X -= 115;
            pos.Y += kLineSpacing;
        }

        /// <summary>
        /// Returns the 32 x 32 source rectangle of one dialog piece. Pieces sit on a 33 px stride
        /// starting at (1, 1), two across and five down. For example, BottomRight gives (34, 34)
        /// and Center gives (1, 133). Any other value falls through to (1, 1).
        /// </summary>
        public Rectangle GetCymeroDialogTileTextureSource( CymeroNewDialogBlock position )
        {
            Rectangle src = new Rectangle( 1, 1, 32, 32 );
            switch( position )
            {
                case CymeroNewDialogBlock.TopLeft:     return src;
                case CymeroNewDialogBlock.TopRight:    src.X += 33; break;
                case CymeroNewDialogBlock.BottomLeft:  src.Y += 33; break;
                case CymeroNewDialogBlock.BottomRight: src.Y += 33; src.X += 33; break;
                case CymeroNewDialogBlock.TopSide:     src.Y += 66; break;
                case CymeroNewDialogBlock.RightSide:   src.Y += 66; src.X += 33; break;
                case CymeroNewDialogBlock.LeftSide:    src.Y += 99; break;
                case CymeroNewDialogBlock.Bottom:      src.Y += 99; src.X += 33; break;
                case CymeroNewDialogBlock.Center:      src.Y += 132; break;
            }

            return src;
        }

        /// <summary>
        /// Pixel sizes become tile counts by integer division, so a 100 px width gives 3 tiles and
        /// the remaining 4 px are dropped.
        /// </summary>
        public void DrawLightBox(Rectangle rectPixels )
        {
            int xPos = rectPixels.X;
            int yPos = rectPixels.Y;
            int width = rectPixels.Width / 32;
            int height = rectPixels.Height / 32;
            DrawLightBox( xPos, yPos, width, height );
        }
        /// <summary>
        /// Uses texture column 2. The shrink loop, row fill and draw follow the same pattern as the
        /// other box methods.
        /// </summary>
        public void DrawLightBox(int xScreenPos, int yScreenPos, int width, int height)
        {

            int index = 0;
            ui_dialog_textureSourceColumn = 2;

            // Always keep the structure valid
            while (width * height >= ui_renderblocks.Length)
            {
                --width;
                --height;
            }

            // One top row, height - 2 middle rows and one bottom row give height rows in all. For
            // height below 2 the middle loop does nothing, but both edge rows are still written.
            AddCymeroDialogTopRow( width, ref index );
            for (int i = 0; i < height - 2; i++)
            {
                AddCymeroDialogRow(width, ref index);
            }
            AddCymeroDialogBottomRow(width, ref index);
            // Draws what the row helpers just wrote into ui_renderblocks, using the column chosen
            // above.
            DrawPreparedUIRectangle(xScreenPos, yScreenPos, width, height);
        }

        /// <summary>
        /// Pixel-to-tile conversion as in the light box, with the same truncation.
        /// </summary>
        public void DrawDarkBox(Rectangle rectPixels)
        {
            int xPos = rectPixels.X;
            int yPos = rectPixels.Y;
            int width = rectPixels.Width / 32;
            int height = rectPixels.Height / 32;
            DrawDarkBox(xPos, yPos, width, height);
        }
        public void DrawDarkBox(int xScreenPos, int yScreenPos, int width, int height)
        {
            int index = 0;
            // Texture column 0 is the dark variant.
            ui_dialog_textureSourceColumn = 0;

            // Always keep the structure valid
            while (width * height >= ui_renderblocks.Length)
            {
                --width;
                --height;
            }

            AddCymeroDialogTopRow(width, ref index);
            for (int i = 0; i < height - 2; i++)
            {
                AddCymeroDialogRow(width, ref index);
            }
            AddCymeroDialogBottomRow(width, ref index);
            DrawPreparedUIRectangle(xScreenPos, yScreenPos, width, height);
        }


        public void DrawDarkButton(Rectangle rectPixels)
        {
            int xPos = rectPixels.X;
            int yPos = rectPixels.Y;
            int width = rectPixels.Width / 32;
            int height = rectPixels.Height / 32;
            DrawDarkButton(xPos, yPos, width, height);
        }
        public void DrawDarkButton(int xScreenPos, int yScreenPos, int width, int height)
        {
            int index = 0;
            // Buttons use texture column 9.
            ui_dialog_textureSourceColumn = 9;

            // Always keep the structure valid
            while (width * height >= ui_renderblocks.Length)
            {
                --width;
                --height;
            }

            AddCymeroDialogTopRow(width, ref index);
            for (int i = 0; i < height - 2; i++)
            {
                AddCymeroDialogRow(width, ref index);
            }
            AddCymeroDialogBottomRow(width, ref index);

            // The shadow flag is cleared only for this draw, then set back to true rather than to
            // its previous value.
            bUI_DrawShadow = false;
            DrawPreparedUIRectangle(xScreenPos, yScreenPos, width, height);
            bUI_DrawShadow = true;
        }

        public void DrawHighlightButton(Rectangle rectPixels)
        {
            int xPos = rectPixels.X;
            int yPos = rectPixels.Y;
            int width = rectPixels.Width / 32;
            int height = rectPixels.Height / 32;
            DrawHighlightButton(xPos, yPos, width, height);
        }
        public void DrawHighlightButton(int xScreenPos, int yScreenPos, int width, int height)
        {
            int index = 0;
            // Highlighted buttons use texture column 10, with the same shadowless draw.
            ui_dialog_textureSourceColumn = 10;

            // Always keep the structure valid
            while (width * height >= ui_renderblocks.Length)
            {
                --width;
                --height;
            }

            AddCymeroDialogTopRow(width, ref index);
            for (int i = 0; i < height - 2; i++)
            {
                AddCymeroDialogRow(width, ref index);
            }
            AddCymeroDialogBottomRow(width, ref index);

            bUI_DrawShadow = false;
            DrawPreparedUIRectangle(xScreenPos, yScreenPos, width, height);
            bUI_DrawShadow = true;
        }

        public void DrawParchmentTextBox(Rectangle rectPixels, bool bSelected)
        {
            int xPos = rectPixels.X;
            int yPos = rectPixels.Y;
            int width = rectPixels.Width / 32;
            int height = rectPixels.Height / 32;
            DrawParchmentTextBox(xPos, yPos, width, height, bSelected);
        }
        public void DrawParchmentTextBox(int xScreenPos, int yScreenPos, int width, int height, bool bSelected)
        {
            int index = 0;
            // Unselected parchment text boxes use column 11, and selected ones the next column,
            // 12.
            ui_dialog_textureSourceColumn = 11;
            if (bSelected == true)
            {
                ui_dialog_textureSourceColumn += 1;
            }

            // Always keep the structure valid
            while (width * height >= ui_renderblocks.Length)
            {
                --width;
                --height;
            }

            AddCymeroDialogTopRow(width, ref index);
            for (int i = 0; i < height - 2; i++)
            {
                AddCymeroDialogRow(width, ref index);
            }
            AddCymeroDialogBottomRow(width, ref index);

            bUI_DrawShadow = false;
            DrawPreparedUIRectangle(xScreenPos, yScreenPos, width, height);
            bUI_DrawShadow = true;
        }

        public void DrawParchmentBox(Rectangle rectPixels)
        {
            int xPos = rectPixels.X;
            int yPos = rectPixels.Y;
            int width = rectPixels.Width / 32;
            int height = rectPixels.Height / 32;
            DrawParchmentBox(xPos, yPos, width, height);
        }
        /// <summary>
        /// The column is set after the shrink loop, to the same value the dark box uses.
        /// </summary>
        public void DrawParchmentBox(int xScreenPos, int yScreenPos, int width, int height)
        {
            int index = 0;
            // Always keep the structure valid
            while (width * height >= ui_renderblocks.Length)
            {
                --width;
                --height;
            }

            ui_dialog_textureSourceColumn = 0;
            AddCymeroDialogTopRow(width, ref index);
            for (int i = 0; i < height - 2; i++)
            {
                AddCymeroDialogRow(width, ref index);
            }
            AddCymeroDialogBottomRow(width, ref index);
            DrawPreparedUIRectangle(xScreenPos, yScreenPos, width, height);
        }

        /// <summary>
        /// Each row helper writes a first value, length - 2 copies of a middle value and a last
        /// value, advancing index by length. For length below 2 it still writes two entries.
        /// </summary>
        private void AddCymeroDialogTopRow( int length, ref int index )
        {
            ui_renderblocks[index++] = 0;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 4;
            }
            ui_renderblocks[index++] = 1;
        }

        /// <summary>
        /// Middle rows use their own edge values so the box sides line up between the top and
        /// bottom rows.
        /// </summary>
        private void AddCymeroDialogRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 6;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 8;
            }
            ui_renderblocks[index++] = 5;
        }
        
        /// <summary>
        /// The bottom row closes the box with its own corner and edge values.
        /// </summary>
        private void AddCymeroDialogBottomRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 2;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 7;
            }
            ui_renderblocks[index++] = 3;
        }

        /// <summary>
        /// Same first, middle, last shape as the other row helpers, with different tile values.
        /// </summary>
        private void AddLightTopRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 0;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 12;
            }
            ui_renderblocks[index++] = 1;
        }

        private void AddLightRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 18;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 9;
            }
            ui_renderblocks[index++] = 13;
        }

        private void AddLightBottomRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 6;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 19;
            }
            ui_renderblocks[index++] = 7;
        }

        /// <summary>
        /// Same row shape, with its own set of tile values.
        /// </summary>
        private void AddDarkTopRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 26;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 25;
            }
            ui_renderblocks[index++] = 27;
        }

        private void AddDarkRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 24;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 39;
            }
            ui_renderblocks[index++] = 31;
        }

        private void AddDarkBottomRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 32;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 30;
            }
            ui_renderblocks[index++] = 33;
        }


        /// <summary>
        /// Same row shape. It is also the first half of the tall title banner.
        /// </summary>
        private void AddParchTopRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 4;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 16;
            }
            ui_renderblocks[index++] = 5;
        }

        private void AddParchRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 22;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 28;
            }
            ui_renderblocks[index++] = 17;
        }

        private void AddParchBottomRow(int length, ref int index)
        {
            ui_renderblocks[index++] = 10;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 23;
            }
            ui_renderblocks[index++] = 11;
        }

        /// <summary>
        /// Writes a single banner row of length entries in the same first, middle, last shape.
        /// </summary>
        private void AddParchmentTitleBanner(int length, ref int index)
        {
            ui_renderblocks[index++] = 40;
            for (int i = 0; i < length - 2; i++)
            {
                ui_renderblocks[index++] = 41;
            }
            ui_renderblocks[index++] = 42;
        }

        /// <summary>
        /// Writes two rows, 2 * length entries in all, so the caller's index and height must allow
        /// for both.
        /// </summary>
        private void AddParchmentTitleBannerTall(int length, ref int index)
        {
            AddParchTopRow(length, ref index);
            AddParchBottomRow(length, ref index);
        }
    }
}
