/*
 * Draws two menus in the renderer: the museum screen for identifying mysterious relics, and the
 * book-style inventory panel with its tabs, item rows, selection highlight, bookmark and scroll
 * buttons. Each screen is drawn again every frame. As it draws, it also registers clickable frames
 * with the game's UI frame manager, and it reads or writes the selection state held on the game
 * object and the dialog. The museum menu opens and closes its own sprite batch. The inventory code
 * draws into a batch that must already be open. TileTextureOverArea and
 * SetFontAndClipNameForLongItems are helpers shared by the inventory drawing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Steamworks;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        #region Museum Node

        #region Identify Your Mysterious Relics Menu

        /// <summary>
        /// Lays out five rank icons 96 pixels apart in a row. Each rank that has items gets a click
        /// frame. The selected rank is drawn enlarged, with its item name above the row. The method
        /// opens and closes spriteBatch itself, so it must not be called while another Begin on the
        /// same batch is still open.
        /// </summary>
        public void Museum_DrawRevealItemsMenu(ui_identifyMysteriousItemsDialog dialog)
        {
            this.spriteBatch.Begin();
            var drawPos = new Vector2(100, 100);
            var theGame = dmUtilities.theGame;
            var uiFrames = theGame.theUIFrames;
            // Full-window backdrop frame, tied to museum item mode through RemoveIfFalse.
            var frame = uiFrames.AddFrame(0, 0, (int)this.fWindowXSize, (int)this.fWindowYSize, 0, "armory_backdrop");
            frame.RemoveIfFalse = dmUICallbacks.GameInMuseumItemMode;
            DrawParchmentBox((int)drawPos.X, (int)drawPos.Y, 16, 10);

            // draw icons 
            int iSelected = dialog.iSelectedItemRank;
            // With the mouse visible, the keyboard selection is dropped and only a hovered icon
            // below can set iSelected. With the mouse hidden, the dialog's stored rank is kept.
            if (!theGame.theInput.IsMouseHidden())// then ignore keyboard controls 
                iSelected = -1;
            // The caller's font is saved here and restored near the end, so the font changes in
            // this menu do not leak out.
            var oldActiveFont = this.activeFont;
            this.SetActiveFont(fontNyala30);
            for (int i = 0; i < 5; ++i)
            {
                // Icon i sits at x = 132 + 96*i and y = 250. For example, i = 2 gives (324, 250).
                var iconDrawPos = new Vector2(drawPos.X + 32 + i * 96, drawPos.Y + 150);
                // Loop index i is zero-based, but dialog ranks start at 1, hence i + 1 here and in
                // the count lookup.
                if (dialog.HasItemsOfRank(i + 1))
                {
                    DrawSpriteToScreenCoordinates(dialog.itemIcons[i], (int)iconDrawPos.X, (int)iconDrawPos.Y, 64, 64);
                    // + 1 since ranks start at 1.
                    frame = uiFrames.AddClickFrame((int)iconDrawPos.X, (int)iconDrawPos.Y, 64, 64, 1, "museum_identify_" + "0" + i.ToString(), dmUICallbacks.GameInMuseumItemMode);
                    // Hovering a live icon selects it for this frame; the choice is written back
                    // to the dialog below.
                    if (theGame.theInput.IsActiveFrame(frame))
                        iSelected = i;
                }
                else
                {
                    // Ranks with no items lose their click frame and are drawn tinted a dark gray.
                    uiFrames.DisableFrame("museum_identify_" + "0" + i.ToString());
                    DrawSpriteToScreenCoordinates(dialog.itemIcons[i], (int)iconDrawPos.X, (int)iconDrawPos.Y, 64, 64, false, new Color(90, 90, 90, 255));
                }

                int count = dialog.GetMuseumItemCount(i + 1);
                var countColor = (count > 0) ? Color.White : Color.Gray;
                // The count label is centered 32 pixels into the 64-pixel icon and sits just under
                // it.
                DrawStringCentered(count.ToString(), new Vector2(iconDrawPos.X + 32, iconDrawPos.Y + 62), countColor, -1);
            }

            // Selected one gets emphasized 
            if (iSelected != -1)
            {
                // Redraws the selected icon at 80x80, shifted 8 pixels up and left so it grows
                // evenly around the 64x64 original. For i = 2 that gives (316, 242), and the
                // yellow count at x = 356 stays centered over the same column as the small icon.
                Vector2 imgPos = new Vector2(drawPos.X + 32 + (iSelected) * 96, drawPos.Y + 150f);
                imgPos.X -= 8;
                imgPos.Y -= 8;
                DrawSpriteToScreenCoordinates(dialog.itemIcons[iSelected], (int)imgPos.X, (int)imgPos.Y, 80, 80);
                int count = dialog.GetMuseumItemCount(iSelected + 1);
                var countColor = (count > 0) ? Color.White : Color.Gray;
                DrawStringCentered(count.ToString(), new Vector2((int)imgPos.X + 40, (int)imgPos.Y + 70), Color.Yellow, -1);
                // Storing the selection keeps a mouse-hover choice as the dialog's current rank.
                dialog.iSelectedItemRank = iSelected;
            }

            // Draw UI Text 
            Vector2 textDrawPos = drawPos;
            textDrawPos.X += 256;
            textDrawPos.Y += 24;

            this.SetActiveFont(fontNyala24);
            DrawStringCentered("After tireless research, we're ready to identify", textDrawPos, Color.White);
            textDrawPos.Y += 24;
            DrawStringCentered("some Mysterious Artifacts!", textDrawPos, Color.White);
            if (iSelected > -1)
            {
                // The item name is looked up by rank number (iSelected + 1), so icon index 0 maps
                // to rank 1.
                string name = theGame.GetItemArchetype("academyitem_mysterious_item_" + "0" + (iSelected + 1).ToString()).Name;
                textDrawPos.Y = drawPos.Y + 110;
                DrawStringCentered(name, textDrawPos, EvlatroColor.Orange);
            }

            // The instruction line changes wording to match the current input mode: keyboard when
            // the mouse is hidden, mouse clicks otherwise.
            textDrawPos.Y = drawPos.Y + 264f;
            if (theGame.theInput.IsMouseHidden())
            {
                DrawStringCentered("Select an artifact and press enter to identify!", textDrawPos, Color.White);
            }
            else
            {
                DrawStringCentered("Click on an artifact to identify!", textDrawPos, Color.White);
            }

            this.SetActiveFont(oldActiveFont);

            this.spriteBatch.End();
        }

        #endregion

        #endregion

        /// <summary>
        /// Fills target by repeating the source rectangle in columns and rows. Tiles that would
        /// spill over the right or bottom edge are trimmed, and the source rectangle is trimmed by
        /// the same amount, so the texture is cropped rather than squashed. For example, with a
        /// 32-wide source over an 80-wide target, tiles start at 0, 32 and 64. The last one
        /// overruns by 16, so it becomes 16 wide on screen and takes only the left 16 pixels of the
        /// source. A source with zero width or height never advances the loop.
        /// </summary>
        public void TileTextureOverArea(Texture2D tex, Rectangle source, Rectangle target)
        {
            Rectangle fullDrawRect = source;
            for (int i = 0; i < target.Width; i += source.Width)
            {
                for (int j = 0; j < target.Height; j += source.Height)
                {
                    // Reset per tile so a trim made for the previous tile does not carry over.
                    fullDrawRect = source;
                    var drawRect = new Rectangle(target.X + i, target.Y + j, source.Width, source.Height);
                    if (drawRect.X + source.Width > target.X + target.Width)
                    {
                        drawRect.Width -= (drawRect.X + source.Width) - (target.X + target.Width);
                        fullDrawRect.Width = drawRect.Width;
                    }
                    if (drawRect.Y + source.Height > target.Y + target.Height)
                    {
                        drawRect.Height -= (drawRect.Y + source.Height) - (target.Y + target.Height);
                        fullDrawRect.Height = drawRect.Height;
                    }
                    this.spriteBatch.Draw(tex, drawRect, fullDrawRect, Color.White);
                }
            }
        }
        /// <summary>
        /// Draws the inventory book at the given screen position in this order: tiled center,
        /// corners and walls, tabs, up to 20 item rows with their drag-and-drop frames, selection
        /// highlight, scrollbars and bookmark. It also clamps the shared scroll and selection
        /// indices on the game object. Every spriteBatch.Draw here assumes the caller has already
        /// begun the batch.
        /// </summary>
        public void cymero_ui_DrawInventory(int xScreenPos, int yScreenPos)
        {
            // While the player picks an item for an effect, the whole window is dimmed with
            // half-transparent black.
            if (theGame.bSelectInventoryItemForEffectMode)
            {
                DrawDebugTexture(new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));
            }

            // The page layout and the game's tab list are created on first use.
            if (this.cymeroInventoryPage == null)
                this.cymeroInventoryPage = new inventoryPage();
            if (theGame.inventoryTabs == null)
                theGame.CreateInventoryTabs();

            // The first texture supplies the walls, center, tabs and bookmark; the second supplies
            // only the four corners.
            Texture2D book = GetTextureByName("textures/cymero_ui_inventory").Texture;
            Texture2D books = GetTextureByName("textures/cymero_ui_inventory_corners").Texture;
            Rectangle drawRect = new Rectangle(xScreenPos, yScreenPos, this.cymeroInventoryPage.topLeftCorner.Width, this.cymeroInventoryPage.topLeftCorner.Height);

            // these vars needed for drawing the center.
            int topWallWidth = this.cymeroInventoryPage.topWall.Width;
            // Full book size is the top wall plus both top corners across, and the left wall plus
            // both left corners down. These sizes drive the center fill, the row frame width and
            // the wall placement.
            int fullBookWidth = topWallWidth + this.cymeroInventoryPage.topLeftCorner.Width + this.cymeroInventoryPage.topRightCorner.Width;
            int leftWallHeight = this.cymeroInventoryPage.leftWall.Height;
            int fullBookHeight = leftWallHeight + this.cymeroInventoryPage.topLeftCorner.Height + this.cymeroInventoryPage.bottomLeftCorner.Height;
            // The center is drawn first so the frame pieces drawn after it overlap its edges. It
            // is inset 16 pixels from the left and top and shrunk by 32 in width and 34 in height.
            this.TileTextureOverArea(book, this.cymeroInventoryPage.centerBlock, new Rectangle(xScreenPos + 16, yScreenPos + 16, (fullBookWidth - 32), (fullBookHeight - 34)));

            // top left corner
            this.spriteBatch.Draw(books, drawRect, this.cymeroInventoryPage.topLeftCorner, Color.White);
            // top wall
            drawRect.X += this.cymeroInventoryPage.topLeftCorner.Width;
            drawRect.Width = this.cymeroInventoryPage.topWall.Width;
            drawRect.Height = this.cymeroInventoryPage.topWall.Height;
            this.spriteBatch.Draw(book, drawRect, this.cymeroInventoryPage.topWall, Color.White);
            // top right corner
            drawRect.X += this.cymeroInventoryPage.topWall.Width;
            drawRect.Width = this.cymeroInventoryPage.topRightCorner.Width;
            drawRect.Height = this.cymeroInventoryPage.topRightCorner.Height;
            this.spriteBatch.Draw(books, drawRect, this.cymeroInventoryPage.topRightCorner, Color.White);

            // The side walls are drawn at their own offsets from the corners (10 for the left
            // wall, 8 for the right) rather than flush against them.
            int offset = 10;
            // left wall
            drawRect = new Rectangle(xScreenPos + offset, yScreenPos + this.cymeroInventoryPage.topLeftCorner.Height, this.cymeroInventoryPage.leftWall.Width, this.cymeroInventoryPage.leftWall.Height);
            this.spriteBatch.Draw(book, drawRect, this.cymeroInventoryPage.leftWall, Color.White);
            // right wall 
            offset = 8;
            drawRect.X = xScreenPos + this.cymeroInventoryPage.topLeftCorner.Width + topWallWidth + offset;
            this.spriteBatch.Draw(book, drawRect, this.cymeroInventoryPage.rightWall, Color.White);
            // bottom left corner
            drawRect = new Rectangle(xScreenPos, yScreenPos + this.cymeroInventoryPage.topLeftCorner.Height + leftWallHeight, this.cymeroInventoryPage.bottomLeftCorner.Width, this.cymeroInventoryPage.bottomLeftCorner.Height);
            this.spriteBatch.Draw(books, drawRect, this.cymeroInventoryPage.bottomLeftCorner, Color.White);
            // bottom wall 
            drawRect.X += this.cymeroInventoryPage.bottomLeftCorner.Width;
            drawRect.Width = topWallWidth;
            drawRect.Height = this.cymeroInventoryPage.bottomWall.Height;
            // Only the bottom wall is pushed down by 79 pixels. The shift is undone right after,
            // so the bottom-right corner lines up with the bottom-left corner again.
            drawRect.Y += 79;
            this.spriteBatch.Draw(book, drawRect, this.cymeroInventoryPage.bottomWall, Color.White);
            drawRect.Y -= 79;
            // bottom right corner 
            drawRect.X += topWallWidth;
            drawRect.Width = this.cymeroInventoryPage.bottomRightCorner.Width;
            drawRect.Height = this.cymeroInventoryPage.bottomRightCorner.Height;
            this.spriteBatch.Draw(books, drawRect, this.cymeroInventoryPage.bottomRightCorner, Color.White);

            // /////// draw the rest...	
            dmUIMouseFrameManager uiFrames = theGame.theUIFrames;
            // A level-0 frame covering 2000x2000 pixels from the screen origin. Its click and its
            // mouse-up both drop whatever inventory item is being held.
            ui_mouseFrame frame = uiFrames.AddFrame(0, 0, 2000, 2000, 0, "inventory_backgroundframe");
            frame.RemoveIfFalse = dmUICallbacks.GameInInventoryOrUseItemOnItemMode;
            frame.funcOnMouseUp = dmUICallbacks.DropHeldInventoryItem;
            frame.funcOnClick = dmUICallbacks.DropHeldInventoryItem;
            offset = 32;
            int tabSpacingOffset = xScreenPos + offset;
            // Tabs are not drawn or made clickable while an item is being picked for an effect.
            if (!this.theGame.bSelectInventoryItemForEffectMode)
            {
                // Tabs are laid out left to right from xScreenPos + 32. Each tab moves the running
                // offset by its own width: 120 for the current tab, the small-tab width for the
                // others.
                for (int i = 0; i < 12; i++)
                {
                    if (theGame.iCymeroInvCurrentTab == i)
                    {
                        int bigTabWidth = 120;
                        // The big tab is a left cap, a tiled middle and a right cap filling a
                        // fixed 120 pixels, so the middle gets whatever the two caps leave over.
                        int centerPart = bigTabWidth - this.cymeroInventoryPage.bigTabLeft.Width - this.cymeroInventoryPage.bigTabRight.Width;
                        drawRect.X = tabSpacingOffset;
                        drawRect.Y = yScreenPos - 7;
                        drawRect.Width = this.cymeroInventoryPage.bigTabLeft.Width;
                        drawRect.Height = this.cymeroInventoryPage.bigTabLeft.Height;

                        this.spriteBatch.Draw(book, drawRect, this.cymeroInventoryPage.bigTabLeft, Color.White);
                        drawRect.X += this.cymeroInventoryPage.bigTabLeft.Width;
                        drawRect.Width = centerPart;
                        TileTextureOverArea(book, this.cymeroInventoryPage.bigTabMiddle, drawRect);
                        drawRect.X += centerPart;
                        drawRect.Width = this.cymeroInventoryPage.bigTabRight.Width;
                        drawRect.Height = this.cymeroInventoryPage.bigTabRight.Height;
                        this.spriteBatch.Draw(book, drawRect, this.cymeroInventoryPage.bigTabRight, Color.White);

                        if (theGame.inventoryTabs[i].strTabTitle != null)
                        {
                            string drawString = theGame.inventoryTabs[i].strTabTitle;
                            int maxItems = dmPay2Lose.GetModifier(EPay2LoseModifiers.inventory_item_cap);
                            // With a positive item cap, the "All" tab title gets the bag count and
                            // cap appended. A different marker is added at or over the cap, and
                            // another when within 4 of it. For example, with cap 30, a count of 27
                            // passes 27 > 25 and gets the second marker, then "(27/30)".
                            if (drawString == "All" && maxItems > 0)
                            {
                                int num = theGame.dungeonMans.GetItemCountInBag();
                                if (num >= maxItems)
                                    drawString += "^1";
                                else if (num > maxItems - 5)
                                    drawString += "^o";
                                drawString += "(" + num.ToString() + "/" + maxItems.ToString() + ")^7";
                            }
                            DrawStringCentered(drawString, new Vector2(tabSpacingOffset + this.cymeroInventoryPage.bigTabLeft.Width + (centerPart / 2), yScreenPos + 8), Color.White);
                        }
                        frame = uiFrames.AddFrame(tabSpacingOffset, drawRect.Y, bigTabWidth, drawRect.Height, 2, "tabframe_" + i);
                        // var1 carries the tab index as text for the SwitchToInventoryTab
                        // callback.
                        frame.var1 = i.ToString();
                        frame.RemoveIfFalse = dmUICallbacks.GameInInventoryMode;
                        frame.funcOnClick = dmUICallbacks.SwitchToInventoryTab;
                        tabSpacingOffset += bigTabWidth;
                    }
                    else
                    {
                        drawRect.X = tabSpacingOffset;
                        drawRect.Y = yScreenPos - 3;
                        drawRect.Width = this.cymeroInventoryPage.smallTab.Width;
                        drawRect.Height = this.cymeroInventoryPage.smallTab.Height;
                        Rectangle tabRect = cymeroInventoryPage.smallTab;
                        // Small tab images sit side by side in one horizontal strip starting at x
                        // 0, so tab i uses the strip slice at smallTab.Width * i instead of
                        // smallTab's own X.
                        tabRect.X = (tabRect.Width * i);
                        spriteBatch.Draw(book, drawRect, tabRect, Color.White);

                        //mouse frame
                        frame = uiFrames.AddFrame(drawRect.X, drawRect.Y, drawRect.Width, drawRect.Height, 2, "tabframe_" + i);
                        frame.var1 = i.ToString();
                        frame.RemoveIfFalse = dmUICallbacks.GameInInventoryMode;
                        frame.funcOnClick = dmUICallbacks.SwitchToInventoryTab;
                        // done drawing small tabs and their frames.
                        tabSpacingOffset += drawRect.Width;
                    }
                }
            }
            // The first item row starts 40 pixels below the top of the book. Later rows step by
            // 26.
            int yPos = yScreenPos + 40;// MAGIC

            this.bForceDropShadows = true;

            // draw inventory text. 
            EvlatroSpriteFont oldFont = this.activeFont;
            this.SetActiveFont(this.fontNyala24);

            // Pulls the selected index back inside the list if the list has shrunk since it was
            // set.
            if (theGame.iCymeroInvItemIdx >= theGame.displayInventoryList.Count)
                theGame.iCymeroInvItemIdx = theGame.displayInventoryList.Count - 1;

            // In keyboard mode the visible window scrolls to keep the selection between slots 6
            // and 15. For example, index 20 with start 0 is in slot 20, so start becomes 5 and the
            // selection lands in slot 15. Index 5 with start 3 gives start -1, which is clamped to
            // 0 below.
            if (theGame.theInput.IsMouseHidden())
            {
                int spotInWindow = theGame.iCymeroInvItemIdx - theGame.iCymeroInvDisplayItemStart;
                if (spotInWindow <= 5)
                    theGame.iCymeroInvDisplayItemStart = theGame.iCymeroInvItemIdx - 6;
                else if (spotInWindow >= 16)
                    theGame.iCymeroInvDisplayItemStart = theGame.iCymeroInvItemIdx - 15;
            }
            // These clamps keep the window start within the list and keep the selected index at or
            // past the window start.
            if (theGame.iCymeroInvDisplayItemStart < 0)
                theGame.iCymeroInvDisplayItemStart = 0;
            if (theGame.iCymeroInvDisplayItemStart >= theGame.displayInventoryList.Count)
                theGame.iCymeroInvDisplayItemStart = theGame.displayInventoryList.Count - 1;
            if (theGame.iCymeroInvItemIdx < theGame.iCymeroInvDisplayItemStart)
                theGame.iCymeroInvItemIdx = theGame.iCymeroInvDisplayItemStart;
            if (theGame.iCymeroInvItemIdx > theGame.displayInventoryList.Count)
                theGame.iCymeroInvItemIdx = theGame.displayInventoryList.Count;

            #region Iteration and Draw Inventory Text Over Rect Loop
            int itemNo = System.Math.Max(theGame.iCymeroInvDisplayItemStart, 0);
            int drawSpot = 0;
            int selectedSpot = 0;
            dmItem itemOver = null;
            Vector2 itemOverDrawPos = Vector2.Zero;
            string itemText = "";
            // Always builds 20 row frames, named by row slot 0 to 19 rather than by item index.
            // Each frame's contents are cleared first, so rows past the end of the list stay empty
            // but still exist as drop targets.
            for (int i = itemNo; i < itemNo + 20; i++)
            {
                ui_mouseFrame_DragAndDrop frame2 = (ui_mouseFrame_DragAndDrop)uiFrames.AddFrame(xScreenPos + 34, yPos - 4, fullBookWidth - 94, 24, 2, "inventory_item_bar_" + drawSpot, true);
                frame2.RemoveIfFalse = dmUICallbacks.GameInInventoryOrUseItemOnItemMode;
                frame2.var1 = "";
                frame2.bInventoryButton = true;
                frame2.containedItem = null;
                if (i < theGame.displayInventoryList.Count)
                {
                    dmItem myItem = theGame.displayInventoryList[i].myItem;
                    int quant = theGame.displayInventoryList[i].iQuantity;

                    this.SetActiveFont(this.fontNyala24);
                    if (quant > 1)
                        DrawString(quant.ToString() + "x ", new Vector2(xScreenPos + 40, yPos), Color.White);

                    DrawSpriteToScreenCoordinates(myItem.sprite, xScreenPos + 68, yPos, 24, 24);
                    itemText = myItem.GetName();

                    // Clipping also picks the font for the row: the small font for long names or
                    // items flagged to always use it, the normal font otherwise.
                    SetFontAndClipNameForLongItems(ref itemText, myItem.bAlwaysUseSmallFontInItemList);

                    Color color = Color.White;
                    // Equippable items the character cannot equip are drawn in a translucent gray
                    // (96 on every channel).
                    if (myItem is dmEquippable)
                    {
                        dmEquippable eq = myItem as dmEquippable;
                        if (!theGame.dungeonMans.CanEquipItem(eq))
                        {
                            color.R = 96;
                            color.G = 96;
                            color.B = 96;
                            color.A = 96;
                        }
                    }
                    DrawString(itemText, new Vector2(xScreenPos + 90, yPos), color);
                    // The row frame carries the item's id, the item itself and its hotbar binding,
                    // so drag-and-drop and hotbar actions work from the row.
                    frame2.var1 = myItem.m_id.ToString();
                    frame2.containedItem = myItem;
                    frame2.SetContainedHotbarable(myItem);

                    // Mouse hover moves the selection only when the mouse is visible; otherwise
                    // keyboard navigation owns the index.
                    if (!theGame.theInput.IsMouseHidden())
                    {
                        // highlight the correct frame.  
                        if (theGame.theInput.IsActiveFrame(frame2))
                            theGame.iCymeroInvItemIdx = i;
                    }

                    if (theGame.iCymeroInvItemIdx == i)
                    {
                        itemOver = myItem;
                        itemOverDrawPos = new Vector2(xScreenPos + 90, yPos);
                    }

                    #region icons
                    // Only one marker is shown per row, in this order of priority: locked heart,
                    // then new sign, then an "E" for equipped.
                    if (myItem.bInventoryLocked)
                    {
                        DrawSpriteToScreenCoordinates(GetSpriteByName("ui_favorite_heart"), xScreenPos + 12, yPos, 20, 20);
                    }
                    else if (myItem.bNewItem)
                    {
                        DrawSpriteToScreenCoordinates(GetSpriteByName("ui_new_sign"), xScreenPos + 12, yPos, 32, 16);
                    }
                    else if (myItem.bEquipped)
                    {
                        EvlatroSpriteFont oldFont3 = this.activeFont;
                        this.SetActiveFont(this.fontNyala30);
                        DrawString("E", new Vector2(xScreenPos + 12, yPos - 2), Color.White);
                        this.SetActiveFont(oldFont3);
                    }
                    #endregion
                }

                // selectedSpot stays 0 when no visible row matches the selection, so the sword
                // pointer then sits at y 0.
                if (theGame.iCymeroInvItemIdx == i)
                    selectedSpot = yPos;
                yPos += 26;
                drawSpot++;
            }
            #endregion
            DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), xScreenPos - 50, selectedSpot, 64, 20, false);
            // The game is told about the current item and pointer position even when the item is
            // null.
            this.theGame.SetCurrentSelectedInventoryItem(itemOver, xScreenPos, selectedSpot);
            if (itemOver != null)
            {
                // The selected name is drawn again over a 486x28 strip of yellow at 20% opacity.
                // The strip starts 48 pixels left of the name so it also covers the row icon.
                Rectangle itemBackgroundRect = new Rectangle((int)itemOverDrawPos.X - 48, (int)itemOverDrawPos.Y, 486, 28);
                Color c2 = Color.Yellow;
                c2 *= 0.2f;


                itemText = itemOver.GetName();
                SetFontAndClipNameForLongItems(ref itemText, itemOver.bAlwaysUseSmallFontInItemList);

                this.spriteBatch.Draw(m_DebugTexture.Texture, itemBackgroundRect, null, c2, 0, Vector2.Zero, SpriteEffects.None, 1f);

                DrawString(itemText, itemOverDrawPos, Color.White);
            }

            DrawInventoryScrollbars(uiFrames, xScreenPos);

            // draw book mark  
            drawRect.X = xScreenPos + 520;
            // The bookmark's height tracks scroll progress over a 500-pixel range from y 86. For
            // example, start 10 of 40 items gives 86 + 0.25 * 500 = 211.
            drawRect.Y = 86 + (int)((float)theGame.iCymeroInvDisplayItemStart / theGame.displayInventoryList.Count * 500f);
            drawRect.Width = cymeroInventoryPage.bookmarkRect.Width;
            drawRect.Height = cymeroInventoryPage.bookmarkRect.Height;
            this.spriteBatch.Draw(book, drawRect, this.cymeroInventoryPage.bookmarkRect, Color.White);

            int xPosOfInventoryItemChar = GetXValueJustRightOfSkillBars();
            dmItem equippedItemOfType = null;
            // For equippable items, the comparison item comes from the character, and both are
            // cached for drawing only while the inventory panel has focus.
            if (itemOver is dmEquippable)
                equippedItemOfType = theGame.dungeonMans.GetComparisonVsItem(itemOver as dmEquippable);
            if (itemOver != null && theGame.DoesInventoryPanelHaveFocus())
                this.CacheItemForDrawThisFrame(itemOver, equippedItemOfType);
            this.SetActiveFont(oldFont);
        }
        /// <summary>
        /// for when the inventory panel or a skillbar is up.
        /// </summary>
        public static int GetXValueJustRightOfSkillBars()
        {
            // Windows 1280 wide or narrower use a fixed spot 32 left of the base. Wider windows
            // shift right 64 pixels per extra hotbar. For example, 3 hotbars gives base + 128.
            if (dmUtilities.theGame.theRenderer.fWindowXSize <= 1280)
                return posJustRightOfSkillBarsBase - 32;
            return posJustRightOfSkillBarsBase + 64 * (dmUtilities.theGame.option_numHotbarsToDisplay - 1);
        }
        /// <summary>
        /// Chooses the row font from the name length and the small-font flag, and cuts names longer
        /// than 60 characters to 60, followed by "...". The normal-font limit is 60 minus
        /// kMaxStoredGlyphs.
        /// </summary>
        private void SetFontAndClipNameForLongItems(ref string strItemName, bool bForceSmallName = false)
        {
            int maxStringLength = 60;
            int maxStringForNormalFont = maxStringLength - kMaxStoredGlyphs;
            if (strItemName.Length > maxStringForNormalFont | bForceSmallName)
                SetActiveFont(this.fontNyala18);
            else
                SetActiveFont(this.fontNyala24);

            if (strItemName.Length > maxStringLength)
            {
                strItemName = strItemName.Substring(0, maxStringLength);
                // If the cut leaves '^' as the last character, it is dropped too, so the name does
                // not end with a lone '^' before the ellipsis.
                if (strItemName.LastIndexOf("^") == strItemName.Length - 1)
                    strItemName = strItemName.Substring(0, maxStringLength - 1);
                strItemName += "...";
            }

        }

        public void DrawInventoryScrollbars(dmUIMouseFrameManager theUIFrames, int leftSideOfInventoryWindow)
        {
            ui_scrollButton barDown = theUIFrames.inventoryButtonDown;
            ui_scrollButton barUp = theUIFrames.inventoryButtonUp;
            // Both buttons share one texture, loaded again if it is missing or has been disposed.
            if (barDown.drawTex == null || barDown.drawTex.IsDisposed)
            {
                barDown.drawTex = barUp.drawTex = GetTextureByName("textures/cymero_ui_inventory").Texture;
            }

            // Button positions are fixed: x is 527 to the right of the window's left side, with up
            // at y 70 and down at y 611.
            DrawScrollbutton(barDown, leftSideOfInventoryWindow + 527, 611);
            DrawScrollbutton(barUp, leftSideOfInventoryWindow + 527, 70);
        }

        /// <summary>
        /// A button with an empty source rectangle is skipped entirely, and its hit rectangle is
        /// left as it was.
        /// </summary>
        public void DrawScrollbutton(ui_scrollButton btn, int x, int y)
        {
            Rectangle sourceRect = btn.GetDrawingRect();
            if (sourceRect.Width == 0 && sourceRect.Height == 0)
                return;
            Rectangle drawRect = sourceRect;
            drawRect.X = x;
            drawRect.Y = y;
            // The button's rect is set to where it was drawn on screen. Its stacklevel is 3,
            // higher than the level 2 used by the tab and item-row frames.
            btn.rect = drawRect;
            btn.stacklevel = 3;
            spriteBatch.Draw(btn.drawTex, drawRect, sourceRect, Color.White);
        }


        /// <summary>
        /// Can be read from anywhere, but assigned only from inside this class.
        /// </summary>
        public string[] kstrHolidayVarNames {
            get;
            private set;
        }
    }
}
