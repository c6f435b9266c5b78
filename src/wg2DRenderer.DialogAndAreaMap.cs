/*
 * Draws several full-screen and overlay views: the large conversation box, power and perk icons
 * cut from a shared icon sheet, the end-of-game screen, a scrolling message list, the dungeon or
 * overworld area map, and the help page. It also fills the game menu tab table and sets the paper
 * doll position. DrawDialogBox picks one dialog variant and falls through to DrawDialogBox2012,
 * which measures text first, then lays out its boxes and writes each response's hit rectangle into
 * the shared dialog mouse frames so the input side can detect hover. DrawAreaMap fills a fixed
 * seeded number table on its first call, and GetSpriteOffsetForNonOverworldMapTile reads that
 * table to vary sky tiles. The dialog, kill-screen, map and help methods each begin and end their
 * own spriteBatch, while the icon overloads call spriteBatch.Draw directly, so their caller must
 * already have begun a batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans {
    public partial class wg2DRenderer {

        /// <summary>
        /// Lays out the standard dialog in two stacked boxes: a parchment box holding the speaker
        /// sprites, the name and the wrapped dialog text, and a light box below it listing lettered
        /// responses. Each response's screen rectangle is written into theUIFrames.dialogFrames for
        /// mouse hit testing.
        /// </summary>
        void DrawDialogBox2012() {
            dmDialogBox db = theGame.currentDialogBox;

            // The box is 896 px wide and centered horizontally, and text wraps at right, 64 px
            // short of the box's right edge; with a 1280 px window, left = 192 and right = 1024.
            int left = (int)(fWindowXSize / 2 - 448);
            int right = left + 896 - 64;

            EvlatroSpriteFont preSpecialFont = activeFont;

            SetActiveFont(fontNyala24);
            Vector2 point = Vector2.Zero;

            // This call is used only for its returned line count at a 642 px width, which sizes
            // the box before anything is drawn.
            int smartDialogLines = DrawWordWrappedString(db.strDialogText, new Vector2(0, 0), 642, true);
            // Each text line takes 32 px, plus one spare line, with a floor of 96 px; 4 lines give
            // 160 px, while 1 line gives 64 px and is raised to 96.
            int dialogTextHeightInPixels = (int)Math.Max((float)(96), (float)((smartDialogLines + 1) * 32));
            int optionsHeightInPixels = Math.Max(96, (db.iNumResponses + 1) * 32);

            // The 128 px adds padding around both areas; with 4 text lines and 3 responses this is
            // 160 + 128 + 128 = 416, so halfHeight = 208.
            int heightInPixels = dialogTextHeightInPixels + optionsHeightInPixels + 128;

            int halfHeight = heightInPixels / 2;

            // The box is centered on a point 40% down the window and pushed down to start no
            // higher than 15%; in a 720 px window, 288 - 208 = 80 is below the 108 px limit, so
            // the box starts at 108.
            int boxYCoord = (int)(fWindowYSize * 0.4f) - halfHeight;

            if (boxYCoord < fWindowYSize * 0.15f) {
                boxYCoord = (int)(fWindowYSize * 0.15f);
            }

            Rectangle rect = new Rectangle();
            rect.X = left;
            rect.Y = boxYCoord;

            bUI_DrawShadow = true;
            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);

            // The parchment is 28 tiles wide and about half the total height in 32 px rows, plus
            // two; the response box starts just past that half, at underBoxYCoord.
            DrawParchmentBox(left, boxYCoord, 28, (halfHeight / 32) + 2);

            int underBoxYCoord = boxYCoord + halfHeight + 16;

            // Counts the light box's rows: 2 rows of padding, plus one row per response and one
            // extra row for each full 642 px (right - left - 190) of its unwrapped width. A 1300
            // px response adds 1 + 2 = 3. Counting stops at the first empty response.
            int iTotalUnderlines = 2;

            for (int i = 0; i < db.iNumResponses; i++) {
                if (string.IsNullOrEmpty(db.dialogResponses[i])) {
                    break;
                }

                Vector2 vMeasure = activeFont.MeasureString(db.dialogResponses[i]);
                iTotalUnderlines += 1 + (((int)vMeasure.X) / ((right - (left + 190 /* Neato magic numbers */))));
            }

            DrawLightBox(left + 90, underBoxYCoord, 24, iTotalUnderlines);

            bForceDropShadows = true;

            // Speaker sprites are drawn at double size with their bottoms on this line and are
            // centered horizontally on left + 96.
            int idrawsprites = boxYCoord + 176;// 128 + 48;

            // The instigator's own sprite list is used unless there is no instigator or
            // bUseInstigatorSpriteList is set, in which case the box's stored instigatorSprites
            // are drawn.
            if (db.dialogInstigator != null && !db.bUseInstigatorSpriteList) {
                foreach (dmSprite theSprite in db.dialogInstigator.SpritesToDrawInDialogBox()) {
                    DrawSpriteToScreenCoordinates(theSprite, left + 96 - theSprite.Width, idrawsprites - theSprite.Height * 2, theSprite.Width * 2, theSprite.Height * 2, (!db.bDontReverseSprite));

                }
            } else {
                foreach (dmSprite theSprite in db.instigatorSprites) {
                    DrawSpriteToScreenCoordinates(theSprite, left + 96 - theSprite.Width, idrawsprites - theSprite.Height * 2, theSprite.Width * 2, theSprite.Height * 2, (!db.bDontReverseSprite));
                }
            }


            // An explicit name on the box takes priority; the instigator's Name fills in only when
            // that name is empty.
            string SpeakerNameString = db.strName;
            if (db.dialogInstigator != null && string.IsNullOrEmpty(SpeakerNameString)) {
                SpeakerNameString = db.dialogInstigator.Name;
            }

            if (!string.IsNullOrEmpty(SpeakerNameString)) {
                // The name is centered over the box's midpoint (left + 448), 24 px above its top
                // edge.
                Vector2 npcNamePos = new Vector2(left + 448, rect.Y - 24);
                DrawStringCentered(SpeakerNameString, npcNamePos, Color.White);

                // The name plate width is the text width rounded down to a multiple of 32, plus
                // 64; a 150 px name gives 128 + 64 = 192 px, or 6 tiles. The name is drawn again
                // after the plate so that it sits on top of it.
                int boxwidth = (int)activeFont.MeasureString(SpeakerNameString).X / 32 * 32 + 64;
                DrawLightBox((int)npcNamePos.X - boxwidth / 2, (int)npcNamePos.Y - 16, boxwidth / 32, 2);

                DrawStringCentered(SpeakerNameString, npcNamePos, Color.White);
            }


            // The back button sits past the top-right corner and uses the same dialog-mode removal
            // check as the response frames.
            DrawBackButton(left + 864, rect.Y - 32, 3, (ui_mouseFrame.UiFrameRemoveCheck)dmUICallbacks.GameInDialogMode, false);

            Vector2 lineLoc = new Vector2(left + 190, rect.Y + 32);

            currentLineDrawColor = Color.White;

            DrawWordWrappedString(db.strDialogText, lineLoc, right, false);

            Vector2 optionsPos = new Vector2(left + 168, underBoxYCoord + 32);

            // The glow timer drives the sword's bobbing and stays 0 when there is no player
            // object.
            float fGlowEffect = 0;
            if (theGame.dungeonMans != null) {
                fGlowEffect = theGame.dungeonMans.glowEffectTimer;
            }

            // Wraps the keyboard selection, so moving past the last response returns to the first
            // and moving above the first goes to the last.
            if (ui_iSelectedDialogResponseIndex >= db.iNumResponses) {
                ui_iSelectedDialogResponseIndex = 0;
            } else if (ui_iSelectedDialogResponseIndex < 0) {
                ui_iSelectedDialogResponseIndex = db.iNumResponses - 1;
            }

            dmUIMouseFrameManager fsm = theGame.theUIFrames;
            dmInput theInput = theGame.theInput;
            for (int i = 0; i < db.iNumResponses; i++) {

                point = activeFont.MeasureString(db.dialogResponses[i]);

                // Labels responses a), b), c) and so on by adding the index to 'a'.
                char j = (char)((ushort)i + (ushort)('a'));// 'a';

                string sX = j + ") " + db.dialogResponses[i];


                // Hover means the keyboard selection while the mouse is hidden, and otherwise
                // means that the active mouse frame is this response's frame.
                bool mouseFrameHover = false;
                if (theInput.IsMouseHidden() && i == ui_iSelectedDialogResponseIndex) {
                    mouseFrameHover = true;
                } else if (!theInput.IsMouseHidden() && theInput.activeMouseFrame != null && i < fsm.dialogFrames.Length && theInput.activeMouseFrame == fsm.dialogFrames[i]) {
                    mouseFrameHover = true;
                }

                if (mouseFrameHover) {
                    // The sword pointer sits 64 px left of the option and bobs sideways by up to 8
                    // px as the glow timer advances.
                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)optionsPos.X - 64 - (int)(Math.Sin(fGlowEffect * 3.14f) * 8), (int)optionsPos.Y, 64, 20, false);
                    // Swapping every ^7 for ^5 keeps color resets inside the text from ending the
                    // highlight; the whole string is then wrapped in ^5 ... ^7.
                    sX = sX.Replace("^7", "^5");
                    sX = "^5" + sX + "^7";
                }


                int vLines = DrawWordWrappedString(sX, optionsPos, right, false);

                if (i < fsm.dialogFrames.Length) {
                    // The frame covers the option's full wrapped height, (line height + 2) ×
                    // (lines + 1), and is rebuilt every frame. Responses past the end of
                    // dialogFrames get no clickable frame.
                    fsm.dialogFrames[i].rect = new Rectangle((int)optionsPos.X, (int)optionsPos.Y, (int)(right - optionsPos.X), (int)(point.Y + 2) * (vLines + 1));
                    fsm.dialogFrames[i].SetActive(true);
                    fsm.dialogFrames[i].RemoveIfFalse = (ui_mouseFrame.UiFrameRemoveCheck)dmUICallbacks.GameInDialogMode;
                }

                // Advances by the same height given to the frame, so the hit areas line up with
                // the drawn text.
                optionsPos.Y += (point.Y + 2) * (vLines + 1);
            }


            // Restores the font that was active on entry, because SetActiveFont changed it for the
            // whole renderer.
            SetActiveFont(preSpecialFont);
            spriteBatch.End();
        }

        /// <summary>
        /// Dispatches the current dialog. A null box switches dialog mode off, and a positive
        /// fDialogDelay is reduced by the render frame time with nothing drawn until it runs out.
        /// After that the first set flag picks the variant, checked in order: small box,
        /// inventory/equipment, then shop transaction; otherwise the standard box is drawn.
        /// </summary>
        public void DrawDialogBox(dmGame dmGame) {
            if (theGame.currentDialogBox == null) {
                theGame.bDialogBoxMode = false;
                return;
            }
            if (theGame.fDialogDelay > 0) {
                theGame.fDialogDelay -= (float)theGame.RenderUpdateFrameDeltaTime;
                return;
            }

            dmDialogBox db = theGame.currentDialogBox;

            if (db.bUseSmallBox) {
                DrawSmallDialogBox(-1, -1, 0, 0);
                return;
            }
            if (db.bUseInventoryEquipmentDialogBox) {
                DrawInventoryEquipmentDialogBox();
                return;

            }
            if (db.bItemShopTransactionDialogBox) {
                DrawTransactionDialogBox();
                return;
            }


            DrawDialogBox2012();
        }

        /// <summary>
        /// Augh bad coupling
        /// </summary>
        public void DrawPowerIconToScreen(Rectangle destRect, dmSpecialPower power, bool bDrawActive = true, bool bDrawPurchaseable = false) {
            // A null power draws the sheet cell at column 7, row 0, variant 0 instead of an icon.
            if (power == null) {
                DrawPowerIconToScreen(destRect, 7, 0, 0);
                return;
            }
            // Variant 0 is active, 1 is purchaseable and 2 is neither; active wins when both flags
            // are set.
            int iOffset = 2;
            if (bDrawActive) {
                iOffset = 0;
            } else if (bDrawPurchaseable) {
                iOffset = 1;
            }

            DrawPowerIconToScreen(destRect, power.powerIconCoordinates.X, power.powerIconCoordinates.Y, iOffset);

        }

        /// <summary>
        /// Works like the power overload, but reads the icon cell from the perk's vPowerIconIndex
        /// and can add a purchase highlight.
        /// </summary>
        public void DrawPowerIconToScreen(Rectangle destRect, dmPerk perk, bool bDrawActive = true, bool bDrawPurchaseable = false) {
            if (perk == null) {
                DrawPowerIconToScreen(destRect, 7, 0, 0);
                return;
            }
            int iOffset = 2;
            if (bDrawActive) {
                iOffset = 0;
            } else if (bDrawPurchaseable) {
                iOffset = 1;
            }

            DrawPowerIconToScreen(destRect, (int)perk.vPowerIconIndex.X, (int)perk.vPowerIconIndex.Y, iOffset);

            // When the perk can be bought and the player has unspent mastery points, a frame from
            // (901, 0) is drawn over the icon, followed by the highlighted frame 50 px to its
            // right. The highlight's alpha pulses between 0 and 1, one cycle per unit of the glow
            // timer.
            if (bDrawPurchaseable && theGame.dungeonMans != null && theGame.dungeonMans.iUnspentMasteryPoints > 0) {
                var sourceRect = new Rectangle(901, 0, 48, 48);
                spriteBatch.Draw(iconTexture, destRect, sourceRect, Color.White);

                sourceRect.X += 50; // Highligtned box is right next to the other one.

                float glow = 0.5f + 0.5f * (float)(Math.Sin((theGame.dungeonMans.glowEffectTimer) * 6.28f));
                Color tint = new Color(glow, glow, glow, glow);
                spriteBatch.Draw(iconTexture, destRect, sourceRect, tint);
            }
        }

        void DrawPowerIconToScreen(Rectangle destRect, int iX, int iY, int iOffset) {
            // Each icon cell is 150 px wide and holds three 48 px variants 50 px apart, with rows
            // 50 px high and a 1 px margin; iX = 2, iY = 1, iOffset = 1 gives source (351, 51).
            var sourceRect = new Rectangle(1 + iX * 150, 1 + iY * 50, 48, 48);

            sourceRect.X += iOffset * 50;

            spriteBatch.Draw(iconTexture, destRect, sourceRect, Color.White);
        }


        /// <summary>
        /// Clears the screen and shows either the victory text or the wrapped epitaph, then an
        /// optional upload notice, then the recent log lines.
        /// </summary>
        internal void DrawKillScreen() {
            graphics.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();

            Vector2 messagePos = new Vector2(32, 32);

            if (theGame.bGameWon) {
                DrawString("And so goes the legend of ^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " + theGame.dungeonMans.strFriendlyClassName + ", and true Dungeonmans for all time!", messagePos, Color.White);
                messagePos.Y += 16;
                DrawString("Having traveled to the very bottom of ^5" + theGame.theCurrentLevel.levelName + "^7 and crushing the terrible ^1OP 11th Floor Boss Wizard.", messagePos, Color.White);
                messagePos.Y += 16;
                messagePos.Y += 32;
                DrawString("^3You Win!!", messagePos, Color.White);
            } else {
                // The epitaph wraps at 1200 px, and the cursor moves down 18 px per wrapped line
                // plus 18 more.
                messagePos.Y += 18 + 18 * DrawWordWrappedString(theGame.strEpitaph, messagePos, 1200);
            }

            if (theGame.bAllowPhoneHome) {
                DrawString("^1Please wait while Dungeonmans uploads the gripping legend of your courage and valor...^7", messagePos, Color.White);
            }



            messagePos.Y += 16;
            // Reads at most 40 log entries and stops at the first null, so logMessages must hold
            // 40 entries or contain a null before its end.
            for (int i = 0; i < 40; i++) {

                if (theGame.logMessages[i] == null)
                    break;

                DrawString(theGame.logMessages[i].strMessage, messagePos, Color.White);
                messagePos.Y += 16;

            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws a window of lines starting at firstMessageIdx. The plain messages array takes
        /// precedence, and logMessages is read only when messages is null; when both are null
        /// nothing is drawn.
        /// </summary>
        public void DrawABunchOfLogStringSomewhere(Vector2 vTopAnchor, string[] messages, logMessageInfo[] logMessages, int firstMessageIdx) {
            SetActiveFont(fontNyala18);
            int iChatterPixHeight = 18;

            if (theGame.option_chatFontSizeLarge) {
                SetActiveFont(fontNyala24);
                iChatterPixHeight = 24;
            }

            // Lines that fit below the anchor, less two for the taller scroll markers; a 720 px
            // window with the anchor at 300 and 18 px lines gives 23 - 2 = 21.
            int iMaxVisibleMessages = (int)((fWindowYSize - vTopAnchor.Y) / iChatterPixHeight);
            iMaxVisibleMessages -= 2; // ^^ and vv are a little taller usually.

            int iTotalMessages = 0;
            if (messages != null) {
                iTotalMessages = messages.Length;
            } else if (logMessages == null) {
                return;
            } else {
                iTotalMessages = logMessages.Length;
            }


            for (int i = firstMessageIdx; i < firstMessageIdx + iMaxVisibleMessages && i < iTotalMessages; i++) {
                int iDrawOffset = i - firstMessageIdx;
                // When the view is scrolled down, the first slot shows an up marker in place of
                // that message, and the last slot shows a down marker whenever later messages
                // remain. Drawing stops at the first null entry.
                if (i == firstMessageIdx && firstMessageIdx != 0) {
                    DrawString("^1^^^^ MORE ^^^^^7", new Vector2(vTopAnchor.X, vTopAnchor.Y + iDrawOffset * iChatterPixHeight), Color.White);
                } else if (i - firstMessageIdx == iMaxVisibleMessages - 1 && i < iTotalMessages - 1) {
                    DrawString("^1vv MORE vv^7", new Vector2(vTopAnchor.X, vTopAnchor.Y + iDrawOffset * iChatterPixHeight), Color.White);
                } else if (messages != null && messages[i] != null) {
                    DrawString(messages[i], new Vector2(vTopAnchor.X, vTopAnchor.Y + iDrawOffset * iChatterPixHeight), Color.White);
                } else if (logMessages != null && logMessages[i] != null) {
                    DrawString(logMessages[i].strMessage, new Vector2(vTopAnchor.X, vTopAnchor.Y + iDrawOffset * iChatterPixHeight), Color.White);
                } else
                    break;
            }
        }

        /// <summary>
        /// Maps overworld terrain to a column of the small-tile sheet. Badlands share column 4, the
        /// two corrupt terrains share column 9, and any unlisted terrain falls back to column 0,
        /// like plains.
        /// </summary>
        public int GetSpriteOffsetForOverworldMapTile(WorldTile checkTile) {
            switch (checkTile.iTerrain) {
                case TerrainType.TT_PLAINS:
                    return 0;
                case TerrainType.TT_FOREST:
                    return 1;
                case TerrainType.TT_FORESTMOUNTAIN:
                    return 2;
                case TerrainType.TT_WATER:
                    return 3;
                case TerrainType.TT_BADLANDS:
                    return 4;
                case TerrainType.TT_BADLANDS_BUSTED_MOUNTAIN:
                    return 4;
                case TerrainType.TT_MOUNTAIN:
                    return 5;
                case TerrainType.TT_ROAD:
                    return 6;
                case TerrainType.TT_DESERT:
                    return 7;
                case TerrainType.TT_CORRUPT_CRYSTAL:
                    return 9;
                case TerrainType.TT_CORRUPT_PLAINS:
                    return 9;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Picks the dungeon map sheet column for a tile. A wall takes a column from 0 to 3 derived
        /// from its tile ID; ID 27 gives 27 × 2 = 54, and 54 % 4 = 2, while IDs below 13 always
        /// give 0. A sky tile is 14, or 15 when its entry in the table built by DrawAreaMap is
        /// divisible by 37, so that table must already exist.
        /// </summary>
        int GetSpriteOffsetForNonOverworldMapTile(WorldTile checkTile, wgWorldData area) {
            if (checkTile.IsWall()) {
                return (checkTile.iTileID * (checkTile.iTileID / 13)) % 4;

            } else if (checkTile.IsSky()) {
                int iSkyExtraDrawOff = (lookAtAllTheseNumbers[checkTile.iTileID % 10000] % 37 == 0) ? 1 : 0;
                return 14 + iSkyExtraDrawOff;
            }

            // Floor defaults to column 4. Contents are scanned in order, and the first door,
            // gateway or visible monster returns at once. Treasure and blocking objects only set
            // returnVal, so whichever of them is scanned last wins unless a returning actor
            // appears later.
            int returnVal = 4;
            foreach (dmActor theTileActorContained in checkTile.ContainedObjects()) {
                if (theTileActorContained.bDontDrawMe)
                    continue;
                if (theTileActorContained is dmDoor) {
                    if (((dmDoor)theTileActorContained).GetDoorOrientation(area) == DoorOrientation.n_s) {
                        return 7;
                    } else {
                        return 6;
                    }
                } else if (theTileActorContained is dmGateway) { // Quick exception
                    if (((dmGateway)theTileActorContained).direction == GatewayDirection.down) {
                        return 9;
                    } else {
                        return 8;
                    }
                } else if (theTileActorContained is dmTreasure) {
                    returnVal = kMaxStoredGlyphs;
                    continue;
                } else if (theTileActorContained is dmMonster) {
                    if (theTileActorContained is dmPetBird) {
                        return 12;
                    }
                    // Monsters on either obstacle allegiance get their own column, 13, ahead of
                    // the invisibility check.
                    if (((dmMonster)theTileActorContained).strMyAllegiance == "allegiance_monster_obstacle" ||
                        ((dmMonster)theTileActorContained).strMyAllegiance == "allegiance_obstacle") {
                        return 13;
                    }
                    if (((dmMonster)theTileActorContained).bInvisible) {
                        continue;
                    }
                    return 11; // is monster
                } else if (!(theTileActorContained is dmCreature)) { // Ignore peeps.
                    if (theTileActorContained.bBlockTileEntry) {
                        returnVal = 5;
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Draws a window of the area's explored tiles as 16 px squares starting at (32, 32), marks
        /// the player's tile, and on the overworld adds a numbered legend of known locations.
        /// </summary>
        public void DrawAreaMap(wgWorldData area, bool bIsOverworld) {
            // The table is filled once from a fixed seed of 2, so sky tile variation stays the
            // same between frames and between runs.
            if (lookAtAllTheseNumbers == null) {
                lookAtAllTheseNumbers = new int[10000];
                ohBoyRandForMapRand = new Random(2);
                for (int i = 0; i < 10000; i++) {
                    lookAtAllTheseNumbers[i] = ohBoyRandForMapRand.Next();
                }
            }


            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);

            DrawSpriteToScreenCoordinates(GetSpriteByName("overworld_map_background"), 0, 0, (int)fWindowXSize, (int)fWindowYSize, false);


            // With the dungeon no-map modifier, only a sprite at 8× scale is drawn, hanging off
            // the bottom-right corner, and the batch is ended before the early return.
            if (!bIsOverworld && dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_no_map) > 0) {
                dmSprite jibbaSnap = GetSpriteByName("jibbasnap_sprite");

                int iWidth = jibbaSnap.Width * 8;
                int iHeight = jibbaSnap.Height * 8;

                int spriteInt = (int)fWindowXSize - iWidth / 2;
                int spriteFloat = (int)fWindowYSize - (int)((float)iHeight * 0.75f);

                DrawSpriteToScreenCoordinates(jibbaSnap, spriteInt, spriteFloat, jibbaSnap.Width * 8, jibbaSnap.Height * 8, false);
                SetActiveFont(fontNyala18);
                spriteBatch.End();

                if (theGame.dungeonMans.bDebugMode) {
                    theGame.DrawDebugGameData();
                }
                return;
            }




            // Tile counts per screen; a 1280 × 720 window gives 60 columns and 39 rows.
            int iTilesPerRow = (int)(fWindowXSize / 21.333f);
            int iTilesPerCol = (int)(fWindowYSize / 18.18181f);

            int leftTile = theGame.dungeonMans.drawAreaMapAnchor.X - iTilesPerRow / 2;
            int topTile = theGame.dungeonMans.drawAreaMapAnchor.Y - iTilesPerCol / 2;

            // Clamps the view to the map, applying the upper limit last; on a map narrower than
            // the view, leftTile can end up negative, and the x < 0 branch below then leaves those
            // columns blank.
            leftTile = Math.Max(0, leftTile);
            topTile = Math.Max(0, topTile);
            leftTile = Math.Min(area.WorldSizeX - iTilesPerRow, leftTile);
            topTile = Math.Min(area.WorldSizeY - iTilesPerCol, topTile);

            float cx = 32;

            float cy = 32;

            float originalY = cy;

            dmSprite overworldSS = GetSpriteByName("overworld_map_small_tiles");

            // The bounds are inclusive, so iTilesPerRow + 1 columns and iTilesPerCol + 1 rows are
            // visited. Null tiles, and unexplored ones outside debug mode, still advance the
            // cursor and leave a gap.
            for (int x = leftTile; x <= leftTile + iTilesPerRow; x++) {
                if (x < 0) {
                    cx += 16;
                    continue;
                }
                for (int y = topTile; y <= topTile + iTilesPerCol; y++) {
                    WorldTile checkTile = area.GetTile(x, y);
                    if (checkTile == null) {
                        cy += 16;
                        continue;
                    }

                    if (!checkTile.bExplored && !theGame.dungeonMans.bDebugMode) {
                        cy += 16;
                        continue;
                    }


                    // The one shared sheet sprite is re-pointed for each tile: row 0 holds
                    // overworld terrain and row 16 holds dungeon glyphs, with the column given by
                    // offset × 16.
                    if (bIsOverworld) {
                        overworldSS.xLoc = GetSpriteOffsetForOverworldMapTile(checkTile) * 16;
                        overworldSS.yLoc = 0;
                    } else {
                        overworldSS.xLoc = GetSpriteOffsetForNonOverworldMapTile(checkTile, area) * 16;
                        overworldSS.yLoc = 16;
                    }

                    Color glowTint = Color.White;

                    // The player's tile pulses, and a marker from sheet x = 128 is drawn over it,
                    // growing by up to 8 px and shifted up-left by half that growth so it stays
                    // centered.
                    if (theGame.dungeonMans.Location == checkTile.Location) {
                        float glow = 0.5f + 0.5f * (float)(Math.Sin((theGame.dungeonMans.glowEffectTimer) * 6.28f));
                        glowTint = new Color(glow, glow, glow);
                        DrawSpriteToScreenCoordinates(overworldSS, (int)cx, (int)cy, 16, 16, false, glowTint);

                        // Draw exclamation point
                        overworldSS.xLoc = 128;
                        overworldSS.yLoc = 0;
                        DrawSpriteToScreenCoordinates(overworldSS, (int)(cx - glow * 4), (int)(cy - glow * 4), 16 + (int)(glow * 8), 16 + (int)(glow * 8), false, glowTint);


                    } else
                        DrawSpriteToScreenCoordinates(overworldSS, (int)cx, (int)cy, 16, 16, false);



                    cy += 16;
                }
                cy = originalY;
                cx += 16;
            }

            // Numbers each known location in view on its tile and lists the same numbers in a
            // parchment sidebar on the right.
            if (bIsOverworld) {
                DrawParchmentBox((int)fWindowXSize - 276, 32, 8, (int)(fWindowYSize / 32) - 2);
                List<GazetteerLocationEntry> knownLocations = dmGazetteer.GetKnownLocationsOnOverworldMap(leftTile, topTile, iTilesPerRow, iTilesPerCol, theGame.dungeonMans.Location);

                int iIdx = 1;
                var drawPoint = new Vector2(fWindowXSize - 260, 48);
                bForceDropShadows = true;
                foreach (GazetteerLocationEntry gle in knownLocations) {
                    // Uses the same 32 + 16 × offset formula as the tile loop, so each number
                    // lands on its location's tile.
                    int xCoord = gle.location.X - leftTile;
                    int yCoord = gle.location.Y - topTile;
                    int drawCx = 32 + xCoord * 16;
                    int drawCy = 32 + yCoord * 16;

                    var tilePoint = new Vector2(drawCx, drawCy);
                    SetActiveFont(fontNyala30);
                    currentLineDrawColor = Color.White;
                    DrawString(iIdx.ToString(), tilePoint, Color.White);
                    SetActiveFont(fontNyala18);
                    DrawString(iIdx.ToString(), drawPoint, Color.White);
                    drawPoint.X += 20;
                    int vLines = DrawWordWrappedString(gle.strLocationName + " " + gle.GetExplorationStatusString(), drawPoint, (int)(fWindowXSize - 20), false);
                    drawPoint.X -= 20;
                    // Each entry moves the list down 20 px plus 20 px per value returned by the
                    // wrap call.
                    drawPoint.Y += 20 + vLines * 20;
                    iIdx++;
                }
            }

            SetActiveFont(fontNyala18);
            spriteBatch.End();

            if (theGame.dungeonMans.bDebugMode) {
                theGame.DrawDebugGameData();
            }
        }

        /// <summary>
        /// Draws the help tab: a parchment panel with the player sprite, a title, scroll hints
        /// above and below, and the readme text wrapped within 82% of the window width.
        /// </summary>
        public void DrawHelpDialog() {
            spriteBatch.Begin();
            selectedTab = GameMenuTabInfo.GMTI_Help;

            Rectangle rect = new Rectangle();
            rect.X = GAME_MENU_LEFT;
            rect.Y = GAME_MENU_TOP;
            rect.Width = GAME_MENU_RIGHT - GAME_MENU_LEFT;
            rect.Height = GAME_MENU_BOTTOM - GAME_MENU_TOP;
            bForceDropShadows = true;
            DrawParchmentBox(rect.X, rect.Y, 36, 20);

            DrawSpriteToScreenCoordinates(theGame.dungeonMans.sprite, rect.X + 32, rect.Y - 16, 80, 128, true);

            Vector2 v = new Vector2(rect.X + 128, rect.Y + 32);

            SetActiveFont(fontNyala30);
            DrawString("Dungeonmans Quickstart Guide", v, Color.White);
            SetActiveFont(fontNyala18);
            DrawString("Use the arrow keys or numpad to scroll through the read me!", new Vector2(rect.X + 128, rect.Y + 58), EvlatroColor.Yellow);

            Vector2 blp = new Vector2(rect.X + 32, rect.Y + 108);


            currentLineDrawColor = Color.White;

            // Set before the readme is drawn, so that DrawWordWrappedString draws it in section
            // mode.
            bUseSectionOfWordWrappedString = true;

            DrawWordWrappedString(theGame.readMeFile, blp, (int)(fWindowXSize * 0.82f), false);

            blp.Y = GAME_MENU_BOTTOM - 64;

            DrawString("Use the arrow keys or numpad to scroll through the read me!", blp, EvlatroColor.Yellow);

            spriteBatch.End();

        }



        /// <summary>
        /// Allocates eight tab slots and fills slots 0 through 5; slots 6 and 7 keep default
        /// values. The slot order, not the order of assignment here, sets the tab sequence.
        /// </summary>
        public void SetupGameMenuTabs() {
            gmtArray = new GameMenuTab[8];
            gmtArray[0].gmt = GameMenuTabInfo.GMTI_Character;
            gmtArray[0].strDisplayText = "(C)haracter";

            gmtArray[1].gmt = GameMenuTabInfo.GMTI_Equipment;
            gmtArray[1].strDisplayText = "(E)quipment";

            gmtArray[5].gmt = GameMenuTabInfo.GMTI_Help;
            gmtArray[5].strDisplayText = "(H)elp";

            gmtArray[3].gmt = GameMenuTabInfo.GMTI_UseItem;
            gmtArray[3].strDisplayText = "(I)tems";

            gmtArray[4].gmt = GameMenuTabInfo.GMTI_Quests;
            gmtArray[4].strDisplayText = "(Q)uests";

            gmtArray[2].gmt = GameMenuTabInfo.GMTI_mAsteries;
            gmtArray[2].strDisplayText = "m(A)steries";

        }

        /// <summary>
        /// Indexes outside 0 to NumPositions - 1 are ignored and leave the current doll position
        /// unchanged.
        /// </summary>
        public void SetDollPosition(int iPos) {
            if (iPos < 0 || iPos >= PaperDollPosition.NumPositions) {
                return;
            }
            currentDollPosition = dollPositions[iPos];
        }
    }
}
