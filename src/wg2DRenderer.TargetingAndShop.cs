/*
 * Draws screen-space interface pieces for the renderer: line primitives, the console, the merchant
 * window with its scrolling item grid and tooltips, on-field monster health bars, the
 * look/targeting info window and the pulsing targeting cursor. DrawConsole, DrawShopInterface,
 * DrawTargetingWindow, DrawGamepadSelectedTileWindow and DrawMasteryInfo_Old open and close the
 * sprite batch themselves. DrawLine, DrawInventoryGrid, DrawItemWithInfo and
 * DrawMonsterHealthBarOnField draw into a batch the caller has already begun. World-to-screen
 * placement relies on the per-frame fields fXScreenPosThisFrame, fYScreenPosThisFrame and
 * fTileSizeThisFrame. Renderer state set here, such as activeFont, bForceDropShadows and the shop
 * scroll window, persists until another call changes it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Overload that takes the box size as fractions of the window, e.g. 1.0 by 0.30 on a
        /// 1280x800 window becomes a 1280x240 pixel box; the products are truncated to whole
        /// pixels.
        /// </summary>
        public void DrawBorderedBox(int xLoc, int yLoc, float fBoxXSize, float fBoxYSize)
        {
            DrawBorderedBox(xLoc, yLoc, (int)(this.fWindowXSize * fBoxXSize), (int)(this.fWindowYSize * fBoxYSize));
        }

        /// <summary>
        /// Builds the outline from four DrawLine strips: top, left, bottom, then right edge. Every
        /// edge runs left to right or straight down, the directions DrawLine's angle calculation
        /// expects.
        /// </summary>
        public void DrawRectangle(Rectangle rect, Color drawColor, int iLineWidth)
        {
            DrawLine(rect.X, rect.Y, rect.X + rect.Width, rect.Y, iLineWidth, drawColor);
            DrawLine(rect.X, rect.Y, rect.X, rect.Y + rect.Height, iLineWidth, drawColor);
            DrawLine(rect.X, rect.Y + rect.Height, rect.X + rect.Width, rect.Y + rect.Height, iLineWidth, drawColor);
            DrawLine(rect.X + rect.Width, rect.Y + 0, rect.X + rect.Width, rect.Y + rect.Height, iLineWidth, drawColor);
        }

        /// <summary>
        /// Both endpoints are converted to screen pixels, then swapped if needed so the start has
        /// the smaller X. DrawLine derives its rotation from an arcsine that only covers -90 to 90
        /// degrees, so a left-to-right order is what makes the drawn strip land on the segment.
        /// </summary>
        public void DrawDebugLine(Vector2 vStart, Vector2 vEnd, int iWidth, Color lineColor)
        {
            Vector2 vScreenA = GetScreenSpaceFromWorldLocation(vStart), vScreenB = GetScreenSpaceFromWorldLocation(vEnd);
            if (vScreenA.X < vScreenB.X)
                DrawLine((int)vScreenA.X, (int)vScreenA.Y, (int)vScreenB.X, (int)vScreenB.Y, iWidth, lineColor);
            else
                DrawLine((int)vScreenB.X, (int)vScreenB.Y, (int)vScreenA.X, (int)vScreenA.Y, iWidth, lineColor);
        }

        public void DrawLine(int xStartPos, int yStartPos, int xEndPos, int yEndPos, int iWidth, Color lineColor)
        {
            // Squared length from integer deltas, then its square root; e.g. (0,0) to (3,4) gives
            // 25, then 5.
            double iLength = (xEndPos - xStartPos) * (xEndPos - xStartPos) + (yEndPos - yStartPos) * (yEndPos - yStartPos);
            iLength = Math.Sqrt(iLength);
            // Rotation is asin(dy / length); for the 3,4 example that is asin(0.8), about 0.927
            // radians, measured clockwise in screen space because Y grows downward.
            double iArcSin = Math.Asin((yEndPos - yStartPos) / iLength);
            if (xEndPos < xStartPos) iArcSin *= -1;

            // textureRect is a reused field serving as the source rectangle: its width becomes the
            // segment length and its height the line thickness. With scale 1 the drawn strip is
            // exactly length by width pixels.
            this.textureRect.X = xStartPos;
            this.textureRect.Y = yStartPos;
            this.textureRect.Width = (int)iLength;
            this.textureRect.Height = iWidth;

            Vector2 origin = new Vector2((float)xStartPos, (float)yStartPos);

            // Layer depth is 0 unless a forced sort value is active, in which case lines sit 0.04
            // past it; depth only changes ordering when the batch sorts by depth.
            float fDrawSortValue = 0;
            if (bUseForcedDrawSortValue)
                fDrawSortValue = fForcedDrawSortValue + 0.04f;

            spriteBatch.Draw(m_DebugTexture.Texture, origin, sourceRectangle: this.textureRect, color: lineColor, rotation: (float)iArcSin, origin: Vector2.Zero, scale: 1,
                effects: SpriteEffects.None, layerDepth: fDrawSortValue);
        }

        /// <summary>
        /// Opens its own sprite batch, so it must not be called inside another Begin/End pair.
        /// </summary>
        public void DrawConsole(dmGame theGame, logMessageInfo[] arrayOfMessages)
        {
            spriteBatch.Begin();

            // The console panel covers the full width and the top 30% of the window.
            this.DrawBorderedBox(0, 0, 1.0f, 0.30f);

            // The blink timer wraps every 0.5 seconds, and the underscore shows during the first
            // 0.25, so the cursor blinks twice per second.
            fCursorBlinkTime += (float)theGame.GameUpdateFrameDeltaTime;
            if (fCursorBlinkTime > 0.5f)
                fCursorBlinkTime -= 0.5f;

            Vector2 vSlotLoc = new Vector2();
            vSlotLoc.X = 8;
            // The input line sits at 26% of window height; older log lines are stacked upward from
            // there.
            vSlotLoc.Y = (int)(this.fWindowYSize * 0.26f);

            if (fCursorBlinkTime < 0.25f)
                DrawString(">" + theGame.mainMenu.strCurrentInputText + "_", vSlotLoc, Color.White);
            else
                DrawString(">" + theGame.mainMenu.strCurrentInputText, vSlotLoc, Color.White);

            // The first message sits 18 pixels above the prompt, and each following one 15 pixels
            // higher.
            vSlotLoc.Y -= 18;

            // Shows at most 20 messages and stops at the first null, so the array needs either a
            // null entry or at least 20 slots.
            for (int i = 0; i < 20 && arrayOfMessages[i] != null; i++)
            {
                DrawString(arrayOfMessages[i].strMessage, vSlotLoc, Color.Gray);
                vSlotLoc.Y -= 15;
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws the merchant screen for the current displayInventoryList. An empty or null list
        /// draws nothing: in armory mode it queues a Close action and hands off to the armory input
        /// handler, otherwise it logs a message and leaves shop mode.
        /// </summary>
        public void DrawShopInterface()
        {
            if (theGame.displayInventoryList == null || theGame.displayInventoryList.Count == 0)
            {
                if (theGame.bArmoryMode)
                {
                    theGame.theInput.ExecutedActions.Add(ActionButton.Close);
                    dmArmory.HandleArmoryInput();
                    return;
                }

                theGame.AddStringToLog("^1But there were no items to sell!^7", null);
                theGame.bShopMode = false;
                
                // The close callback is invoked and then cleared so it runs only once per shop
                // session.
                if (theGame.actionOnShopClose != null)
                {
                    theGame.actionOnShopClose.Invoke();
                    theGame.actionOnShopClose = null;
                }
                
                return;
            }

            this.spriteBatch.Begin();

            // Marks the item grid as the focused side; DrawInventoryGrid reads this flag to choose
            // slot tint and whether to record the cursor.
            this.theGame.bOnLeftSideOfShopWindow = true;

            int yWindowPos = (int)(this.fWindowYSize * 0.05f);
            // Dims the whole window with black at half alpha behind the shop panels.
            DrawDebugTexture(new Rectangle(0, 0, (int)this.fWindowXSize, (int)this.fWindowYSize), new Color(0, 0, 0, 128));

            int xLeftWindowPos = GetXValueJustRightOfSkillBars();
            this.DrawItemGridInterface(true, xLeftWindowPos, yWindowPos);

            // Clamps a selection left past the end, e.g. after the list shrank from a sale: 12
            // items with index 15 becomes 11.
            if (theGame.iSelectedInventoryItemIndex >= theGame.displayInventoryList.Count)
                theGame.iSelectedInventoryItemIndex = theGame.displayInventoryList.Count - 1;

            dmItem currentItem = theGame.displayInventoryList[theGame.iSelectedInventoryItemIndex].myItem;

            // For equippable items the currently equipped counterpart, if any, is fetched so both
            // tooltips can be compared.
            dmEquippable equippedAlternate = null;
            if (currentItem is dmEquippable)
                equippedAlternate = theGame.dungeonMans.GetComparisonVsItem((dmEquippable)currentItem);

            // Prices on equipped items are hidden only when the player is selling to the merchant.
            bool bShowPriceOnEquippedItems = theGame.currentTransactionType != TransactionType.PlayerSellToMerchant;

            // The tooltip is drawn 564 pixels right of the grid; it returns the bottom edge, where
            // the comparison tooltip starts. That second tooltip compares against the selected
            // item, so each tooltip is measured against the other.
            int yBottomOfItemTooltip = DrawItemWithInfo(xLeftWindowPos + 564, yWindowPos + 0, currentItem, bShowPriceOnEquippedItems, equippedAlternate);
            if (equippedAlternate != null)
                DrawItemWithInfo(xLeftWindowPos + 564, yBottomOfItemTooltip, equippedAlternate, true, currentItem);
            
            if (this.theGame.currentShopkeeper != null)
            {
                dmSprite shopkeeperSprite = this.theGame.currentShopkeeper.sprite;
                // The shopkeeper sprite is centred horizontally on grid x + 64 and placed so its
                // bottom sits at y + 120.
                this.DrawSpriteToScreenCoordinates(shopkeeperSprite, xLeftWindowPos + 64 - shopkeeperSprite.Width / 2, yWindowPos + 120 - shopkeeperSprite.Height,
                     shopkeeperSprite.Width, shopkeeperSprite.Height, true);

                String banterLine1 = "", banterLine2 = "";
                // When the player sells, sells meat or takes wargear, the shopkeeper is buying, so
                // purchase banter is used; every other transaction uses sale banter.
                if (theGame.currentTransactionType == TransactionType.PlayerSellToMerchant || 
                    theGame.currentTransactionType == TransactionType.PlayerSellMeat || 
                    theGame.currentTransactionType == TransactionType.TakeWargear)
                        theGame.currentShopkeeper.GetBanterForPurchase(currentItem, ref banterLine1, ref banterLine2);
                else
                    theGame.currentShopkeeper.GetBanterForSale(currentItem, ref banterLine1, ref banterLine2);

                this.SetActiveFont(fontNyala24);

                String itemName = currentItem.GetName();

                // Reads the first character, so GetName must not return an empty string here. A
                // name that starts with a caret code keeps its two-character prefix ahead of the
                // bracket: "^3Sword^7" becomes "^3[Sword]^7", and a plain "Sword" becomes
                // "[Sword]".
                if (itemName[0] == '^')                
                {
                    itemName = itemName.Insert(2, "[");
                    if (itemName.EndsWith("^7"))
                        itemName = itemName.Insert(itemName.Length - 2, "]");
                    else itemName += "]";
                }
                else itemName = "[" + itemName + "]";

                // A trailing "^7" is always appended, so "^3[Sword]^7" ends as "^3[Sword]^7^7".
                itemName += "^7";

                // Banter line one, the bracketed item name and banter line two are stacked 28
                // pixels apart, 92 pixels in from the grid's left edge.
                this.DrawString(banterLine1, new Vector2(xLeftWindowPos + 32 + 60, yWindowPos + 32), Color.White);
                this.DrawString(itemName, new Vector2(xLeftWindowPos + 32 + 60, yWindowPos + 60), Color.White);
                this.DrawString(banterLine2, new Vector2(xLeftWindowPos + 32 + 60, yWindowPos + 88), Color.White);

                String shopTitle = this.theGame.currentShopkeeper.strShopName;
                // Falls back to "<Name>'s Store" when the shopkeeper has no shop name.
                if (String.IsNullOrEmpty(shopTitle)) shopTitle = this.theGame.currentShopkeeper.Name + "'s Store";

                int boxWidth = (512);
                int xmidpoint = xLeftWindowPos + boxWidth / 2;

                Vector2 statusDrawLocation = new Vector2(xmidpoint, yWindowPos - 20);
                DrawStringCentered(shopTitle, statusDrawLocation, Color.White);

                // The title box width is the measured title width rounded down to a multiple of
                // 32, plus 64. For a 150-pixel title that is 4*32+64 = 192 pixels, passed on as 6
                // tiles.
                int lightBoxWidth = ((int)this.activeFont.MeasureString(shopTitle).X / 32) * 32 + 64;
                statusDrawLocation.X += 16;
                // The light box is centred on the title shifted 16 pixels right, starts 16 pixels
                // above it and is 2 tiles tall. The title is drawn again after the box so it
                // appears on top.
                DrawLightBox((int)statusDrawLocation.X - lightBoxWidth / 2, (int)statusDrawLocation.Y - 16, lightBoxWidth / 32, 2);
                DrawStringCentered(shopTitle, statusDrawLocation, Color.White);
            }

            // Restores the default 18-point font before ending the batch, since the banter
            // switched to 24-point.
            SetActiveFont(fontNyala18);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws a title from ui_itemInfoString[0] in the large font and a word-wrapped body from
        /// ui_itemInfoString[2] 30 pixels below it. The wrap limit is an absolute x: the start x
        /// plus iWidth minus 32. It always returns 0 and leaves forced drop shadows on and the
        /// 18-point font active.
        /// </summary>
        int DrawConsumableInfo(Vector2 vTextLoc, dmItem item, int iInfoLineCount, bool bDrawForVendor, int iWidth)
        {
            bForceDropShadows = true;
            SetActiveFont(fontNyala24);
            DrawString(ui_itemInfoString[0], vTextLoc, Color.White);

            SetActiveFont(fontNyala18);

            vTextLoc.Y += 30;
            DrawWordWrappedString(ui_itemInfoString[2], vTextLoc, (int)(vTextLoc.X) + iWidth - 32, false);

            return 0;
        }

        /// <summary>
        /// Eggs that have never hatched fall back to the general item tooltip. Hatched eggs draw a
        /// paper backdrop with the bird's name banner 16 pixels up and left of it. Below that it
        /// shows wounded instructions or the bird's power list, 120 pixels down.
        /// </summary>
        int DrawBirdEggItem(int xPos, int yPos, dmBirdEgg egg)
        {
            if (egg.BirdHasEverHatched == false)
                return cymero_ui_DrawItemWithInfo(xPos, yPos, egg, false, null);

            dmSprite officialPaperSprite = GetSpriteByName("ui_official_bird_paper");
            DrawSpriteToScreenCoordinates(officialPaperSprite, xPos, yPos, officialPaperSprite.Width, officialPaperSprite.Height, false);
            dmPetMenu.DrawBirdNameBanner(this, new Vector2(xPos - 16, yPos - 16), false, 0, egg.GetStatInfo(), egg.GetBirdSprite(), egg.BirdName, egg.BirdLevel, false);

            Vector2 statusLocation = new Vector2(xPos + 16, yPos + 120);
            if (egg.GetStatInfo().bWounded)
            {
                DrawString("^1WOUNDED!^7", statusLocation, Color.White);
                statusLocation.Y += 20;
                DrawString("Return this egg to Professor Hatch at the Academy.", statusLocation, Color.White);
                statusLocation.Y += 20;
                DrawString("He will restore your poultry to health for free.", statusLocation, Color.White);
            }
            else
                dmPetMenu.DrawBirdPowerList(statusLocation, this, egg.GetStatInfo(), true);

            // The reported bottom is the paper sprite's height, so tooltips stacked below start
            // there regardless of how much text was drawn.
            return yPos + officialPaperSprite.Height;
        }

        /// <summary>
        /// Routes bird eggs to their special layout and every other item to the general tooltip;
        /// both paths return the tooltip's bottom y for stacking.
        /// </summary>
        public int DrawItemWithInfo(int xScreenPos, int yScreenPos, dmItem currentItem, bool bDrawForVendor = false, dmItem compareAgainstItem = null)
        {
            if (currentItem is dmBirdEgg)
                return DrawBirdEggItem(xScreenPos, yScreenPos, currentItem as dmBirdEgg);
            return cymero_ui_DrawItemWithInfo(xScreenPos, yScreenPos, currentItem, bDrawForVendor, compareAgainstItem);
        }

        /// <summary>
        /// Draws the scrollable 7-column item grid into an already-begun batch and registers mouse
        /// frames for it. The visible window runs from lastShopTopItemValue to
        /// lastShopBottomItemValue, which persist between frames. iSelectedIdx is updated by
        /// reference from both keyboard clamping and mouse hover.
        /// </summary>
        public void DrawInventoryGrid(int xLoc, int yLoc, int width, int height, ref int iSelectedIdx, bool bDrawPrices)
        {
            dmGame game = dmUtilities.theGame;
            dmUIMouseFrameManager theUIFrames = game.theUIFrames;

            // A full-window backdrop frame on layer 1 closes the shop when clicked outside the
            // cells, and is removed once shop mode ends.
            ui_mouseFrame backgroundFrame = theUIFrames.AddFrame(0, 0, 1280, 800, 1, "shop_backdrop");
            backgroundFrame.RemoveIfFalse = dmUICallbacks.GameInShopMode;
            backgroundFrame.funcOnClick = dmUICallbacks.GenericClickAction_Close;

            int frameXSize = 68;
            int frameYSize = 68;

            int gridColumns = 7;
            int gridRows = 7;
            int gridSlots = gridColumns * gridRows;


            // Clamps the selection into the list before the scroll window is adjusted.
            if (iSelectedIdx < 0) iSelectedIdx = 0;
            if (iSelectedIdx >= game.displayInventoryList.Count) iSelectedIdx = game.displayInventoryList.Count - 1;

            // When the mouse is hidden (keyboard or gamepad), the window scrolls up a whole row at
            // a time until the selection is no longer above the top.
            if (game.theInput.IsMouseHidden())
            {
                while (iSelectedIdx < lastShopTopItemValue)
                {
                    lastShopTopItemValue -= gridColumns;
                    lastShopBottomItemValue -= gridColumns;
                }
            }

            if (lastShopTopItemValue < 0)
                lastShopTopItemValue = 0;

            // If the list shrank below the top of the window, it steps back by whole rows. For
            // example, 10 items with top 14 gives top 7.
            while (lastShopTopItemValue >= game.displayInventoryList.Count)
                lastShopTopItemValue -= gridColumns;

            // Bottom is always recomputed as top + 49 (7 x 7), discarding any earlier drift.
            lastShopBottomItemValue = lastShopTopItemValue + gridSlots;

            // Keyboard scrolling downward: with top 0, bottom 49 and selection 52, one step makes
            // top 7 and bottom 56.
            if(game.theInput.IsMouseHidden())
            while (iSelectedIdx > lastShopBottomItemValue)
            {
                lastShopTopItemValue += gridColumns;
                lastShopBottomItemValue += gridColumns;
            }

            // With the mouse visible the window does not scroll; instead the selection is moved by
            // whole rows back inside it, keeping its column.
            while (iSelectedIdx < lastShopTopItemValue)
                iSelectedIdx = iSelectedIdx + gridColumns;

            while (iSelectedIdx > lastShopBottomItemValue)
                iSelectedIdx = iSelectedIdx - gridColumns;

            // Final clamp, since the row steps above can push the index past either end of the
            // list.
            iSelectedIdx = Math.Max(0, Math.Min(iSelectedIdx, game.displayInventoryList.Count - 1));

            int drawIndex = lastShopTopItemValue;
            int boxesDrawn = 0;

            dmSprite favoriteHeart = GetSpriteByName("ui_favorite_heart");

            // Reset every frame and set again only if a cell is under the active mouse frame this
            // frame.
            bLastShopItemSelectionWasViaMouse = false;

            bool bDrewCursor = false;
            int cursorXPos = 0, cursorYPos = 0;

            // Slots are filled row by row from the window top. Filling stops at the list end, at
            // the width by height grid, or after 56 boxes, whichever comes first.
            for (int y = 0; boxesDrawn < 56 && y < height && drawIndex < game.displayInventoryList.Count; y++)
            {
                for (int x = 0; boxesDrawn < 56 && x < width && drawIndex < game.displayInventoryList.Count; x++)
                {
                    boxesDrawn++;
                    // Slots are greyed when prices are shown and focus is not on the grid side.
                    // Items the hero cannot equip override this with a translucent red tint.
                    Color drawColor = bDrawPrices && !game.bOnLeftSideOfShopWindow ? new Color(64, 64, 64, 255) : Color.White;
                    dmItem itemAtIndex = game.displayInventoryList[drawIndex].myItem;

                    if(itemAtIndex.ShouldBeDrawnDarkBecauseCantEquip())
                        drawColor = new Color(128, 32, 32, 128);

                    int slotDrawXPos = xLoc + x * frameXSize;
                    int slotDrawYPos = yLoc + y * frameYSize;

                    DrawSpriteToScreenCoordinates(itemAtIndex.sprite, slotDrawXPos, slotDrawYPos, 64, 64, false, drawColor);

                    // Each cell's frame id uses the 1-based count of boxes drawn so far, so ids
                    // stay distinct within one frame.
                    ui_mouseFrame itemGridCell = theUIFrames.AddClickFrame(slotDrawXPos, slotDrawYPos, 68, 68, 2, "shop_frame_" + boxesDrawn.ToString(), dmUICallbacks.GameInShopMode);
                    // The cell the input system reports as active becomes the selection, which
                    // makes mouse hover drive the tooltip.
                    if (game.theInput.IsActiveFrame(itemGridCell))
                    {
                        iSelectedIdx = drawIndex;
                        bLastShopItemSelectionWasViaMouse = true;
                    }

                    int iQuantity = game.displayInventoryList[drawIndex].iQuantity;

                    bForceDropShadows = true;
                    // The bottom-right corner shows a stack count for quantities above 1, or "E"
                    // for an equipped single item. Shadows are forced only for these labels.
                    if (iQuantity > 1)
                        DrawString("x" + iQuantity.ToString(), new Vector2(xLoc + 48 + x * frameXSize, yLoc + 48 + y * frameYSize), Color.White);
                    else if (itemAtIndex.bEquipped)
                        DrawString("E", new Vector2(xLoc + 48 + x * frameXSize, yLoc + 48 + y * frameYSize), Color.White);

                    bForceDropShadows = false;

                    // A heart marks items locked in the inventory.
                    if (itemAtIndex.bInventoryLocked)
                        DrawSpriteToScreenCoordinates(favoriteHeart, xLoc + 22 + x * frameXSize, yLoc + 48 + y * frameYSize, 20, 20, false);

                    // The cursor position is recorded only while the grid side has focus.
                    if (iSelectedIdx == drawIndex && game.bOnLeftSideOfShopWindow && bDrewCursor == false)
                    {
                        cursorXPos = (xLoc + x * frameXSize);
                        cursorYPos = (yLoc + y * frameYSize);
                    }

                    drawIndex++;
                }
            }

            // The cursor is drawn once, after all slots; if no cell recorded a position it is
            // drawn at 0,0.
            DrawTargetingSpriteAtScreenLoc(cursorXPos, cursorYPos);
        }

        #region Monster Health Bars

        /// <summary>
        /// Draws a 64x16 bar frame above the creature and a fill strip over it into the current
        /// batch. The position uses the tile's bottom edge (world Y + 1) plus the creature's own
        /// pixel offsets.
        /// </summary>
        public void DrawMonsterHealthBarOnField(dmCreature c)
        {
            float healthRatio = ((float)c.health) / ((float)c.maxHealth);

            Vector2 targetingLoc = c.GetWorldPosition();
            int targetingX = (int)((targetingLoc.X - this.fXScreenPosThisFrame) * this.fTileSizeThisFrame);
            int targetingY = (int)((targetingLoc.Y - this.fYScreenPosThisFrame + 1.0f) * this.fTileSizeThisFrame);

            Rectangle barRectangle = new Rectangle(targetingX + c.iHorizontalOffsetFromLeftOfTile, targetingY + c.iVerticalOffsetFromBottomOfSprite, 64, 16);
            Rectangle sourceURectangle = new Rectangle(192, 976, 64, 16);
            float fInitialChange = fForcedDrawSortValue;

            // The frame uses the forced sort value as depth and the fill 0.001 less, which orders
            // the two when the batch sorts by depth.
            this.spriteBatch.Draw(miniHealthBarTexture, barRectangle, sourceURectangle, Color.White, 0, Vector2.Zero, SpriteEffects.None, fInitialChange);

            // The fill comes from the texture row 16 pixels above the frame for non-friends, or 16
            // below for creatures friendly to the hero's allegiance.
            int yAdjustment = -16;
            if(c.IsFriendOf(theGame.dungeonMans.strMyAllegiance))
                yAdjustment = 16;

            sourceURectangle.Y += yAdjustment;

            // The fill width is 3 plus the health fraction of 59 pixels. At 30 of 60 health that
            // is 29 + 3 = 32; full health gives 62 and zero gives 3. Source and destination widths
            // match, so the strip is cropped rather than stretched.
            int iHealthWidth = (int)(healthRatio * 59.0f) + 3;
            sourceURectangle.Width = iHealthWidth;
            barRectangle.Width = iHealthWidth;

            this.spriteBatch.Draw(miniHealthBarTexture, barRectangle, sourceURectangle, Color.White, 0, Vector2.Zero, SpriteEffects.None, fInitialChange - 0.001f);
        }

        #endregion

        #region Targeting

        /// <summary>
        /// Returns before Begin when there is no targeting icon, level or tile, so no batch is left
        /// open. Every later return ends the batch.
        /// </summary>
        public void DrawTargetingWindow()
        {
            if (theGame.targetingIcon == null) return;
            if (theGame.theCurrentLevel == null) return;
            WorldTile currentLocTile = theGame.theCurrentLevel.GetTile(theGame.targetingIcon.Location);
            if (currentLocTile == null) return;

            spriteBatch.Begin();

            String targetingReasonDraw = theGame.strTargetingReason;

            // strTargetingReason is the default caption; look and ranged modes replace it. Ranged
            // and special attacks also highlight the tiles in range every frame they are drawn.
            switch (theGame.dungeonMans.targetReason)
            {
                case TargetingReason.TR_Look: targetingReasonDraw = "Looking Around"; break;
                case TargetingReason.TR_RangedAttack: targetingReasonDraw = "Ranged Attack";
                    theGame.HighlightTilesInTargetingRange(theGame.dungeonMans.Location, theGame.dungeonMans.GetRangedAttackRange(), true); break;
                case TargetingReason.TR_SpecialAttack:
                    dmSpecialPower chamberedSp = theGame.dungeonMans.chamberedSpecialPower;
                    if (chamberedSp != null)
                        theGame.HighlightTilesInTargetingRange(theGame.dungeonMans.Location, chamberedSp.GetSelectRange(theGame.dungeonMans), chamberedSp.bRequiresLOS, chamberedSp);
                    break;
            }

            if (String.IsNullOrEmpty(targetingReasonDraw) == false)
            {
                this.activeFont = fontNyala30;
                Vector2 vCenterLineTop = new Vector2(this.fWindowXSize * 0.5f, 64);

                // When the target is no more than 2 tiles below the top of the view (or above it),
                // the caption moves to 100 pixels above the window bottom so it does not cover the
                // target.
                if (this.fYScreenPosThisFrame - theGame.targetingIcon.Location.Y >= -2)
                {
                    vCenterLineTop.Y = this.fWindowYSize-100;
                }

                DrawStringCentered(targetingReasonDraw, vCenterLineTop, Color.White);
                this.activeFont = fontNyala18;
            }

            this.theGame.targetingIcon.DrawActor(this.theGame, this);

            // An empty tile ends drawing only in the three look modes; attack modes continue to
            // the visibility check.
            if (currentLocTile.IsEmpty())
            {
                if (theGame.dungeonMans.targetReason == TargetingReason.TR_Look ||
                    theGame.dungeonMans.targetReason == TargetingReason.TR_MouseLook ||
                    theGame.dungeonMans.targetReason == TargetingReason.TR_GamepadLook)
                {
                    spriteBatch.End();
                    return; // nothing to draw here!
                }
            }

            // Nothing is described for unexplored tiles, or for tiles outside the hero's line of
            // sight in dungeons; the line-of-sight test is skipped in the overworld.
            if (currentLocTile.bExplored == false || (!theGame.dungeonMans.bIsInOverworld && currentLocTile.bHasHeroLOS == false))
            {
                spriteBatch.End();
                return; // nothing to draw here!
            }

            ExamineTileForCreatureOrActorAndDrawInfo(currentLocTile);

            spriteBatch.End();
        }

        /// <summary>
        /// Picks one actor on the tile: the first object, replaced by each creature found, so the
        /// last creature wins if any exists. Creatures get the full info window, while other actors
        /// get a floating name. The chosen actor, possibly null, is reported to OnLookatThisActor
        /// first.
        /// </summary>
        private void ExamineTileForCreatureOrActorAndDrawInfo(WorldTile currentLocTile)
        {
            dmActor mouseoverActor = null;

            if (currentLocTile.IsEmpty() == false)
            {
                foreach (dmActor a in currentLocTile.ContainedObjects())
                {
                    if (mouseoverActor == null)
                        mouseoverActor = a;
                    else if (a is dmCreature)
                        mouseoverActor = a;
                }
            }

            #region Targeting Inidicator Logic

            dmUtilities.OnLookatThisActor(mouseoverActor);

            if (mouseoverActor is dmCreature)
                DrawCreatureTargetingWindow(mouseoverActor as dmCreature, currentLocTile);
            else if (mouseoverActor != null)
            {
                String overheadName = mouseoverActor.Name;
                // Actors without a Name ask GetNameAndDescription for one; the description output
                // is discarded.
                if (String.IsNullOrEmpty(overheadName))
                {
                    String throwaway = null;
                    mouseoverActor.GetNameAndDescription(ref overheadName, ref throwaway, true);
                }

                if (!String.IsNullOrEmpty(overheadName))
                {
                    // The label is centred 32 pixels right of and 20 pixels above the actor's tile
                    // origin on screen.
                    Vector2 overheadDrawLocation = GetScreenSpaceFromWorldLocation((Vector2)mouseoverActor.Location);
                    overheadDrawLocation.X += 32;
                    overheadDrawLocation.Y -= 20;
                    DrawStringCentered(overheadName, overheadDrawLocation, Color.White);
                }
            }

            #endregion

        }

        /// <summary>
        /// Draws a 384x256 parchment panel (12 by 8 tiles of 32 pixels) describing the creature.
        /// The panel normally sits 32 pixels from the right edge, and moves to x = 64 when the
        /// target is at least 10 tiles right of the view's left edge.
        /// </summary>
        private void DrawCreatureTargetingWindow(dmCreature targetCreature, WorldTile currentTile)
        {
            float fInfoWindowX = 0;
            float fInfoWindowY = this.fWindowYSize * 0.03f;

            int iInfoBoxXsize = 384;
            int iInfoBoxYSize = 256;

            fInfoWindowX = this.fWindowXSize - iInfoBoxXsize - 32;

            if (theGame.targetingIcon != null && fXScreenPosThisFrame - theGame.targetingIcon.Location.X <= -10) fInfoWindowX = 64;

            DrawParchmentBox((int)fInfoWindowX, (int)fInfoWindowY, iInfoBoxXsize / 32, iInfoBoxYSize / 32);
            DrawLightBox((int)fInfoWindowX + 24, (int)fInfoWindowY + 48, 3, 4);

            Vector2 vTextLoc = new Vector2(fInfoWindowX + 16, fInfoWindowY + 16);

            this.bForceDropShadows = true;

            vTextLoc = new Vector2(fInfoWindowX + 40, fInfoWindowY + 36);
            int iWidth = targetCreature.sprite.Width, iHeight = targetCreature.sprite.Height;
            // The sprite's top is placed so its bottom lands 168 pixels (256 - 88) below the panel
            // top, whatever the sprite height.
            int iSpriteBottomPosition = iInfoBoxYSize - 88 - iHeight;

            // An invisible creature is drawn almost fully transparent and labelled as an empty
            // tile, then drawing stops, so looking reveals no stats.
            if (targetCreature.bInvisible)
            {
                DrawSpriteToScreenCoordinates(targetCreature.sprite, (int)fInfoWindowX + 34, (int)fInfoWindowY + iSpriteBottomPosition, iWidth, iHeight, true, new Color(0.1f, 0.1f, 0.1f, 0.1f));
                SetActiveFont(fontNyala24);
                DrawWordWrappedString("Completely empty tile", new Vector2(fInfoWindowX + 32, fInfoWindowY + 20), (int)(fInfoWindowX) + iInfoBoxXsize - 52, false);
                return;
            }

            DrawSpriteToScreenCoordinates(targetCreature.sprite, (int)fInfoWindowX + 34, (int)fInfoWindowY + iSpriteBottomPosition, iWidth, iHeight, false);

            String strOverheadName = "", strDescription = "";
            targetCreature.GetNameAndDescription(ref strOverheadName, ref strDescription, true);

            if (String.IsNullOrEmpty(strOverheadName)) strOverheadName = targetCreature.ArchetypeName;

            // Threat is the level gap to the hero; names of enemies of the hero's allegiance are
            // recoloured by it.
            int iThreatLevel = targetCreature.iLevel - theGame.dungeonMans.iLevel;
            if (targetCreature.IsEnemyOf("allegiance_dungeonmans"))
                strOverheadName = dmUtilities.ConvertStringToColoredThreatString(strOverheadName, iThreatLevel);

            SetActiveFont(fontNyala24);
            // Names over 30 characters switch to the smaller font to fit the panel.
            if (strOverheadName.Length > 30)
                SetActiveFont(fontNyala18);

            DrawWordWrappedString(strOverheadName, new Vector2(fInfoWindowX + 32, fInfoWindowY + 20), (int)(fInfoWindowX) + iInfoBoxXsize - 52, false);

            vTextLoc.Y += 12;
            vTextLoc.X += 84;
            SetActiveFont(fontNyala18);

            // A rank of 3 is the default and applies to everything except monsters with a
            // knowledge entry, so most non-monsters show exact stats.
            int mobRank = 3;

            // A bespoke tooltip replaces all remaining lines.
            String customTooltip = targetCreature.GetBespokeTextForMouseoverTooltip();
            if (customTooltip != null)
            {
                DrawWordWrappedString(customTooltip, vTextLoc, (int)(vTextLoc.X + iInfoBoxXsize - 100), false);
                return;
            }

            if (targetCreature is dmTownsmans == false)
            {
                // Monsters with a knowledge type use the higher of the current and hero knowledge
                // ranks.
                if (targetCreature is dmMonster && targetCreature.monsterKnowledgeType != MonsterKnowledgeEnum.MAX)
                {
                    dmMonsterKnowledge monsterKnowledge = dmGazetteer.academyMonsterKnowledge[(int)targetCreature.monsterKnowledgeType];
                    mobRank = Math.Max(monsterKnowledge.iCurrentKnowledgeRank, monsterKnowledge.iHero_KnowledgeRank);
                }

                // Rank 0 shows only a coloured health description; any other rank shows exact
                // current and maximum health.
                if (mobRank == 0)
                    DrawString(dmUtilities.GetColoredStringBasedOnCreatureHealth(targetCreature.GetHealthRatio()), vTextLoc, Color.White);
                else
                    DrawString("Health: " + targetCreature.health.ToString() + "/" + targetCreature.maxHealth.ToString(), vTextLoc, Color.White);

                vTextLoc.Y += 22;
            }

            // Townsmans are labelled Friendly and given rank -1, which hides the knowledge line
            // below.
            if (targetCreature is dmTownsmans)
            {
                DrawString("^5Friendly^7", vTextLoc, Color.White);
                mobRank = -1;
            }
            else if (targetCreature.GetUnleashedRank() > 0)
                DrawString("^U^l " + targetCreature.GetUnleashedRank().ToString(), vTextLoc, Color.White);
            else if (mobRank == 0)
            {
                String difficultyWrapper = "";

                // Champion tier adds to threat. For example, creature level 8, hero level 6 and
                // tier 1 give 3, which is "Heroic". The low tiers also require a low creature
                // level: a level-12 creature at threat -3 skips Trivial and Mundane and lands on
                // Adventurous.
                iThreatLevel += targetCreature.iChampionTier;

                // A pay2lose modifier to treat all mobs as extremely low threat
                if (dmPay2Lose.GetModifier(EPay2LoseModifiers.hide_area_difficulty) > 0)
                    difficultyWrapper = "^7Trash^7";
                else if (iThreatLevel < -2 && targetCreature.iLevel < 12)
                    difficultyWrapper = "^8Trivial^7";
                else if (iThreatLevel < -1 && targetCreature.iLevel < 12)
                    difficultyWrapper = "^2Mundane^7";
                else if (iThreatLevel < 1 && targetCreature.iLevel < 13)
                    difficultyWrapper = "Adventurous";
                else if (iThreatLevel < 3)
                    difficultyWrapper = "^3Dangerous^7";
                else if (iThreatLevel == 3)
                    difficultyWrapper = "^1Heroic^7";
                else
                    difficultyWrapper = "^9Legendary^7";

                DrawString(difficultyWrapper, vTextLoc, Color.White);
            }
            else
                DrawString(dmUtilities.ConvertStringToColoredThreatString("Level " + targetCreature.iLevel.ToString(), iThreatLevel), vTextLoc, Color.White);

            vTextLoc.Y += 22;

            if (mobRank != -1)
            {
                DrawString("Knowledge Rank " + mobRank.ToString(), vTextLoc, Color.White);
                vTextLoc.Y += 22;
            }

            // Extra look text from the battle data is word-wrapped beside the sprite, starting at
            // the current line.
            CachedBattleData attackInfoObject = targetCreature.GetBattleData();
            if (!String.IsNullOrEmpty(attackInfoObject.strAdditionalLookInfo))
                DrawWordWrappedString(attackInfoObject.strAdditionalLookInfo, vTextLoc, (int)(vTextLoc.X + iInfoBoxXsize - 100), false);

            // Protips need knowledge rank above 1 and an original name. They are drawn from the
            // panel's left side, 62 pixels lower, one line every 18 pixels. A missing dictionary
            // key leaves the array null, and nothing is drawn.
            if (mobRank > 1 && !String.IsNullOrEmpty(targetCreature.strOriginalNameForProtips))
            {
                vTextLoc.X -= 104;
                vTextLoc.Y += 62;

                String[] protipArray;
                dmGazetteer.protipsDictionary.TryGetValue(targetCreature.strOriginalNameForProtips, out protipArray);

                if (protipArray != null)
                {
                    for (int i = 0; i < protipArray.Length; i++)
                    {
                        DrawString(protipArray[i], vTextLoc, Color.White);
                        vTextLoc.Y += 18;
                    }
                }
            }
        }

        /// <summary>
        /// Gamepad variant: describes a given tile directly, without the targeting icon, caption or
        /// explored/line-of-sight checks, and uses the renderer's Begin/End wrappers.
        /// </summary>
        public void DrawGamepadSelectedTileWindow(WorldTile checkTile)
        {
            if (checkTile == null) return;

            BeginSpriteBatch();

            ExamineTileForCreatureOrActorAndDrawInfo(checkTile);

            EndSpriteBatch();
        }

        #endregion

        #region old Game Menu screens

        #region Masteries

        /// <summary>
        /// Opens its own batch, marks the masteries tab, rebuilds and sorts the list box from the
        /// hero's masteries each call, then draws the list. Above it, a caption mentions unspent
        /// points, using "Point" or "Points" by count.
        /// </summary>
        public void DrawMasteryInfo_Old(dmGame theGame, String strCaption)
        {
            this.spriteBatch.Begin();
            selectedTab = GameMenuTabInfo.GMTI_mAsteries;

            this.DrawGameMenuTopBar();
            this.DrawBorderedBox(GAME_MENU_LEFT, GAME_MENU_TOP, GAME_MENU_RIGHT - GAME_MENU_LEFT, GAME_MENU_BOTTOM - GAME_MENU_TOP);

            List<dmObject> masteries = theGame.dungeonMans.FillMasteriesList(theGame);

            theGame.FillListBoxWith(masteries);
            theGame.SortListBoxForMasteries();

            this.DrawObjectListBox(GAME_MENU_LEFT + 32, GAME_MENU_TOP + 80, 20, (int)(fWindowXSize * 0.5f), GAME_MENU_TOP + 80, 1200);

            Vector2 detailsDrawPos = new Vector2(GAME_MENU_LEFT + 32, GAME_MENU_TOP + 32);

            String caption = "";
            this.currentLineDrawColor = Color.White;

            if (theGame.dungeonMans.iUnspentMasteryPoints > 0)
            {
                String strPoints = theGame.dungeonMans.iUnspentMasteryPoints > 1 ? "Points" : "Point";

                caption = "You have ^3" + theGame.dungeonMans.iUnspentMasteryPoints.ToString() + "^7 unspent Mastery " + strPoints + "! You can use them to purchase new masteries, or train ones you already have further. ";
                caption += "Use the movement keys to view masteries, and press Enter to spend a point training.";
            }
            else
                caption = "Use the movement keys to view masteries.";

            this.DrawWordWrappedString(caption, detailsDrawPos, GAME_MENU_RIGHT - 12, false);
            this.spriteBatch.End();
        }

        #endregion

        #endregion

        #region screen space conversion
        /// <summary>
        /// Truncates to whole pixels: world X 12.5 with view left 10 and tile size 64 gives (2.5 *
        /// 64) = 160. Unlike the health bar, this gives the tile's top edge.
        /// </summary>
        public Vector2 GetScreenSpaceFromWorldLocation(Vector2 worldPosition)
        {
            int screenX = (int)((worldPosition.X - this.fXScreenPosThisFrame) * this.fTileSizeThisFrame);
            int screenY = (int)((worldPosition.Y - this.fYScreenPosThisFrame) * this.fTileSizeThisFrame);
            return new Vector2((float)screenX, (float)screenY);
        }
        /// <summary>
        /// Same conversion, using the actor's GetWorldPosition rather than its tile Location.
        /// </summary>
        public Vector2 GetScreenSpaceFromWorldLocation(dmActor actor)
        {
            Vector2 targetingLoc = actor.GetWorldPosition();
            int targetingX = (int)((targetingLoc.X - this.fXScreenPosThisFrame) * this.fTileSizeThisFrame);
            int targetingY = (int)((targetingLoc.Y - this.fYScreenPosThisFrame) * this.fTileSizeThisFrame);

            return new Vector2((float)targetingX, (float)targetingY);
        }

        #endregion


        #region targeting

        public void DrawPaperDollTargetAtScreenLoc(Rectangle r)
        {
            Color drawAlpha = new Color(255, 255, 255, 255);
            // Alpha pulses as 127 + 127 * sin(t * pi), from 0 up to 254 with a period of 2 timer
            // units; at t = 0.5 it is 254.
            drawAlpha.A = (byte)(127 + 127 * Math.Sin(theGame.dungeonMans.glowEffectTimer * Math.PI));

            this.DrawSpriteToScreenCoordinates(GetSpriteByName("targeting_icon"), r.X, r.Y, r.Width, r.Height, false, drawAlpha);
        }

        /// <summary>
        /// Wraps the screen point in a 64x64 rectangle.
        /// </summary>
        public void DrawTargetingSpriteAtScreenLoc(int xLoc, int yLoc)
        {
            Rectangle r = new Rectangle(xLoc, yLoc, 64, 64);
            DrawTargetingSpriteAtScreenLoc(r);
        }

        public void DrawTargetingSpriteAtScreenLoc(Rectangle r)
        {
            Color drawAlpha = new Color(255, 255, 255, 255);
            drawAlpha.A = (byte)(127 + 127 * Math.Sin(theGame.dungeonMans.glowEffectTimer * Math.PI));

            // While the error shake timer runs, the cursor turns dark red, keeping its pulsing
            // alpha. Each frame it jitters by a dice roll on each axis.
            if (theGame.cursorErrorShakeTime > 0)
            {
                drawAlpha.G = (byte)0;
                drawAlpha.B = (byte)0;
                drawAlpha.R = (byte)128;
                r.X += dmUtilities.RollDice("1d9-5");
                r.Y += dmUtilities.RollDice("1d9-5");
            }

            this.DrawSpriteToScreenCoordinates(GetSpriteByName("targeting_icon"), r.X, r.Y, r.Width, r.Height, false, drawAlpha);
        }


        #endregion
    }
}
