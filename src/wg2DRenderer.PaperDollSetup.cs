/*
 * Sets up and draws several parts of the renderer's UI. The paper-doll slot table sets, for each
 * equipment slot, which item types it accepts, where it sits and which slot the cursor moves to in
 * each direction. The file also draws a scrolling list box, tile highlights and the targeting
 * overlay, a dimmed screen with a centred box, the game-menu tab bar, the level-editor HUD and the
 * full combat log, and it spawns beam effects. Several methods write into the shared screenPosRect
 * and textureRect fields just before each draw. DimScreenAfterSpriteBatchHasBegun needs a batch
 * already begun, while BeginCentredDarkBox, DrawLevelEditorInfo and DrawFullCombatLog begin one
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
	/////////////////////////////////////////////////////////////
	/////////////////////////////////////////////////////////////
	/////////////////////////////////////////////////////////////
	///
	///    Rendering engine
	///
	/////////////////////////////////////////////////////////////
	/////////////////////////////////////////////////////////////
	/////////////////////////////////////////////////////////////

    public partial class wg2DRenderer
	{
        /// <summary>
        /// Pairs a name with a loaded Texture2D so the texture can be looked up or logged by that
        /// name.
        /// </summary>
        public struct TextureInfo
        {
            public string Name;
            public Texture2D Texture;
        }

        //////////////////////////////////////////////////
        //////////////////////////////////////////////////

        public void SetupPaperDoll()
        {
            // Every entry is created before any slot is configured. The move* fields hold
            // references to other entries, so a neighbour link can only be set after its target
            // exists. Each entry starts with empty type lists and a 56x56 draw size, and the
            // blocks below override these per slot. Any direction that is never assigned keeps the
            // field's default.
            for (int i = 0; i < 13; i++)
            {
                dollPositions[i] = new PaperDollPosition();
                dollPositions[i].positionName = (ESlot)i;

                dollPositions[i].itemType = new List<Type>();
                dollPositions[i].disallowedItemType = new List<Type>();
                dollPositions[i].vDrawSize = new Vector2(56, 56);
            }

            // Offsets place the doll in three columns: x 16 on the left, x 94 in the centre and x
            // 161–183 on the right. Neighbours are set one slot at a time and are not always
            // mutual. For example, ARMOR's moveRight leads to SHOULDERS, but SHOULDERS' moveLeft
            // leads to NECK.
            dollPositions[(int)ESlot.SHOULDERS].itemType.Add(typeof(dmShoulders));
            dollPositions[(int)ESlot.SHOULDERS].vOffset = new Vector2(161, 50);
            dollPositions[(int)ESlot.SHOULDERS].moveDown = dollPositions[(int)ESlot.INVENTORY2];
            dollPositions[(int)ESlot.SHOULDERS].moveLeft = dollPositions[(int)ESlot.NECK];
            dollPositions[(int)ESlot.SHOULDERS].moveUpLeft = dollPositions[(int)ESlot.HELM];
            dollPositions[(int)ESlot.SHOULDERS].moveDownLeft = dollPositions[(int)ESlot.ARMOR];
            dollPositions[(int)ESlot.SHOULDERS].moveUp = dollPositions[(int)ESlot.HELM];

            // ARMOR allows dmArmor and also lists six other gear types as disallowed. It is the
            // only slot here with that many exclusions.
            dollPositions[(int)ESlot.ARMOR].itemType.Add(typeof(dmArmor));
            dollPositions[(int)ESlot.ARMOR].disallowedItemType.Add(typeof(dmShoulders));
            dollPositions[(int)ESlot.ARMOR].disallowedItemType.Add(typeof(dmPants));
            dollPositions[(int)ESlot.ARMOR].disallowedItemType.Add(typeof(dmBoots));
            dollPositions[(int)ESlot.ARMOR].disallowedItemType.Add(typeof(dmHelm));
            dollPositions[(int)ESlot.ARMOR].disallowedItemType.Add(typeof(dmGlove));
            dollPositions[(int)ESlot.ARMOR].disallowedItemType.Add(typeof(dmShield));
            dollPositions[(int)ESlot.ARMOR].vOffset = new Vector2(94, 98);
            dollPositions[(int)ESlot.ARMOR].moveUp = dollPositions[(int)ESlot.NECK];
            dollPositions[(int)ESlot.ARMOR].moveUpLeft = dollPositions[(int)ESlot.WANDINVENTORY2];
            dollPositions[(int)ESlot.ARMOR].moveUpRight = dollPositions[(int)ESlot.SHOULDERS];
            dollPositions[(int)ESlot.ARMOR].moveLeft = dollPositions[(int)ESlot.WANDINVENTORY2];
            dollPositions[(int)ESlot.ARMOR].moveRight = dollPositions[(int)ESlot.SHOULDERS];
            dollPositions[(int)ESlot.ARMOR].moveDown = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.ARMOR].moveDownLeft = dollPositions[(int)ESlot.INVENTORY3];
            dollPositions[(int)ESlot.ARMOR].moveDownRight = dollPositions[(int)ESlot.INVENTORY2];

            // The two hand slots take weapons but list dmRangedWeapon as disallowed. Ranged
            // weapons go only to WANDINVENTORY2, together with dmWizardStaff.
            dollPositions[(int)ESlot.INVENTORY3].itemType.Add(typeof(dmWeapon));
            dollPositions[(int)ESlot.INVENTORY3].disallowedItemType.Add(typeof(dmRangedWeapon));
            dollPositions[(int)ESlot.INVENTORY3].vOffset = new Vector2(16, 118);
            dollPositions[(int)ESlot.INVENTORY3].moveRight = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.INVENTORY3].moveDownRight = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.INVENTORY3].moveDown = dollPositions[(int)ESlot.LRING];
            dollPositions[(int)ESlot.INVENTORY3].moveUp = dollPositions[(int)ESlot.WANDINVENTORY2];
            dollPositions[(int)ESlot.INVENTORY3].moveUpRight = dollPositions[(int)ESlot.ARMOR];
            // Set on the slots with left-column offsets (x 16 or 28) and on EGG. The navigation
            // code uses it when the cursor moves left from these slots.
            dollPositions[(int)ESlot.INVENTORY3].bOnLeftGiveFocusToInventory = true;

            // INVENTORY2 is the only slot that accepts two allowed types, shields as well as
            // non-ranged weapons.
            dollPositions[(int)ESlot.INVENTORY2].itemType.Add(typeof(dmShield));
            dollPositions[(int)ESlot.INVENTORY2].itemType.Add(typeof(dmWeapon));
            dollPositions[(int)ESlot.INVENTORY2].disallowedItemType.Add(typeof(dmRangedWeapon));
            dollPositions[(int)ESlot.INVENTORY2].vOffset = new Vector2(171, 118);
            dollPositions[(int)ESlot.INVENTORY2].moveLeft = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.INVENTORY2].moveDownLeft = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.INVENTORY2].moveUp = dollPositions[(int)ESlot.SHOULDERS];
            dollPositions[(int)ESlot.INVENTORY2].moveUpLeft = dollPositions[(int)ESlot.ARMOR];
            dollPositions[(int)ESlot.INVENTORY2].moveDown = dollPositions[(int)ESlot.RRING];

            dollPositions[(int)ESlot.WANDINVENTORY2].itemType.Add(typeof(dmRangedWeapon));
            dollPositions[(int)ESlot.WANDINVENTORY2].itemType.Add(typeof(dmWizardStaff));
            dollPositions[(int)ESlot.WANDINVENTORY2].vOffset = new Vector2(16, 28);
            dollPositions[(int)ESlot.WANDINVENTORY2].moveDown = dollPositions[(int)ESlot.INVENTORY3];
            dollPositions[(int)ESlot.WANDINVENTORY2].moveRight = dollPositions[(int)ESlot.NECK];
            dollPositions[(int)ESlot.WANDINVENTORY2].moveDownRight = dollPositions[(int)ESlot.ARMOR];
            dollPositions[(int)ESlot.WANDINVENTORY2].moveUpRight = dollPositions[(int)ESlot.HELM];
            dollPositions[(int)ESlot.WANDINVENTORY2].bOnLeftGiveFocusToInventory = true;

            // PANTS sits at the centre of the lower body, so it has all eight directions except
            // straight right and left, which are set to the rings.
            dollPositions[(int)ESlot.PANTS].itemType.Add(typeof(dmPants));
            dollPositions[(int)ESlot.PANTS].vOffset = new Vector2(94, 168);
            dollPositions[(int)ESlot.PANTS].moveDown = dollPositions[(int)ESlot.BOOTS];
            dollPositions[(int)ESlot.PANTS].moveUp = dollPositions[(int)ESlot.ARMOR];
            dollPositions[(int)ESlot.PANTS].moveRight = dollPositions[(int)ESlot.RRING];
            dollPositions[(int)ESlot.PANTS].moveLeft = dollPositions[(int)ESlot.LRING];
            dollPositions[(int)ESlot.PANTS].moveDownRight = dollPositions[(int)ESlot.RRING];
            dollPositions[(int)ESlot.PANTS].moveUpRight = dollPositions[(int)ESlot.INVENTORY2];
            dollPositions[(int)ESlot.PANTS].moveDownLeft = dollPositions[(int)ESlot.LRING];
            dollPositions[(int)ESlot.PANTS].moveUpLeft = dollPositions[(int)ESlot.INVENTORY3];

            dollPositions[(int)ESlot.BOOTS].itemType.Add(typeof(dmBoots));
            dollPositions[(int)ESlot.BOOTS].vOffset = new Vector2(94, 238);
            dollPositions[(int)ESlot.BOOTS].moveUp = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.BOOTS].moveRight = dollPositions[(int)ESlot.RRING];
            dollPositions[(int)ESlot.BOOTS].moveLeft = dollPositions[(int)ESlot.GLOVE];
            dollPositions[(int)ESlot.BOOTS].moveUpRight = dollPositions[(int)ESlot.RRING];
            dollPositions[(int)ESlot.BOOTS].moveUpLeft = dollPositions[(int)ESlot.LRING];

            dollPositions[(int)ESlot.LRING].itemType.Add(typeof(dmRing));
            dollPositions[(int)ESlot.LRING].vOffset = new Vector2(28, 178);
            dollPositions[(int)ESlot.LRING].moveRight = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.LRING].moveUpRight = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.LRING].moveDownRight = dollPositions[(int)ESlot.BOOTS];
            dollPositions[(int)ESlot.LRING].moveUp = dollPositions[(int)ESlot.INVENTORY3];
            dollPositions[(int)ESlot.LRING].moveDown = dollPositions[(int)ESlot.GLOVE];
            // Rings use a 32x32 size centred in their 56-wide column: 16 + (56 - 32) / 2 = 28 on
            // the left, and 171 + 12 = 183 on the right.
            dollPositions[(int)ESlot.LRING].vDrawSize = new Vector2(32, 32);
            dollPositions[(int)ESlot.LRING].bOnLeftGiveFocusToInventory = true;

            dollPositions[(int)ESlot.RRING].itemType.Add(typeof(dmRing));
            dollPositions[(int)ESlot.RRING].vOffset = new Vector2(183, 178);
            dollPositions[(int)ESlot.RRING].moveLeft = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.RRING].moveDownLeft = dollPositions[(int)ESlot.BOOTS];
            dollPositions[(int)ESlot.RRING].moveUpLeft = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.RRING].moveUp = dollPositions[(int)ESlot.INVENTORY2];
            // RRING has no bOnLeftGiveFocusToInventory, since it is on the right side of the doll.
            dollPositions[(int)ESlot.RRING].vDrawSize = new Vector2(32, 32);

            dollPositions[(int)ESlot.NECK].itemType.Add(typeof(dmNeck));
            dollPositions[(int)ESlot.NECK].vOffset = new Vector2(105, 64);
            dollPositions[(int)ESlot.NECK].moveLeft = dollPositions[(int)ESlot.WANDINVENTORY2];
            dollPositions[(int)ESlot.NECK].moveDownLeft = dollPositions[(int)ESlot.INVENTORY3];
            dollPositions[(int)ESlot.NECK].moveUpLeft = dollPositions[(int)ESlot.WANDINVENTORY2];
            dollPositions[(int)ESlot.NECK].moveUp = dollPositions[(int)ESlot.HELM];
            dollPositions[(int)ESlot.NECK].moveDown = dollPositions[(int)ESlot.ARMOR];
            dollPositions[(int)ESlot.NECK].moveUpRight = dollPositions[(int)ESlot.SHOULDERS];
            dollPositions[(int)ESlot.NECK].moveRight = dollPositions[(int)ESlot.SHOULDERS];
            dollPositions[(int)ESlot.NECK].moveDownRight = dollPositions[(int)ESlot.INVENTORY2];
            // NECK also uses the smaller 32x32 size and is linked to all eight neighbours around
            // the upper body.
            dollPositions[(int)ESlot.NECK].vDrawSize = new Vector2(32, 32);

            dollPositions[(int)ESlot.HELM].itemType.Add(typeof(dmHelm));
            dollPositions[(int)ESlot.HELM].vOffset = new Vector2(94, 4);
            dollPositions[(int)ESlot.HELM].moveLeft = dollPositions[(int)ESlot.WANDINVENTORY2];
            dollPositions[(int)ESlot.HELM].moveRight = dollPositions[(int)ESlot.SHOULDERS];
            dollPositions[(int)ESlot.HELM].moveDown = dollPositions[(int)ESlot.NECK];
            dollPositions[(int)ESlot.HELM].moveDownLeft = dollPositions[(int)ESlot.WANDINVENTORY2];
            dollPositions[(int)ESlot.HELM].moveDownRight = dollPositions[(int)ESlot.SHOULDERS];

            dollPositions[(int)ESlot.GLOVE].itemType.Add(typeof(dmGlove));
            dollPositions[(int)ESlot.GLOVE].vOffset = new Vector2(16, 218);
            dollPositions[(int)ESlot.GLOVE].moveRight = dollPositions[(int)ESlot.BOOTS];
            dollPositions[(int)ESlot.GLOVE].moveDownRight = dollPositions[(int)ESlot.BOOTS];
            dollPositions[(int)ESlot.GLOVE].moveUp = dollPositions[(int)ESlot.LRING];
            dollPositions[(int)ESlot.GLOVE].moveUpRight = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.GLOVE].bOnLeftGiveFocusToInventory = true;

            // EGG uses the same neighbour links and left-focus flag as INVENTORY3, while its
            // offset matches INVENTORY2's right-column x of 171.
            dollPositions[(int)ESlot.EGG].itemType.Add(typeof(dmBirdEgg));
            dollPositions[(int)ESlot.EGG].vOffset = new Vector2(171, 218);
            dollPositions[(int)ESlot.EGG].moveRight = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.EGG].moveDownRight = dollPositions[(int)ESlot.PANTS];
            dollPositions[(int)ESlot.EGG].moveDown = dollPositions[(int)ESlot.LRING];
            dollPositions[(int)ESlot.EGG].moveUp = dollPositions[(int)ESlot.WANDINVENTORY2];
            dollPositions[(int)ESlot.EGG].moveUpRight = dollPositions[(int)ESlot.ARMOR];
            dollPositions[(int)ESlot.EGG].bOnLeftGiveFocusToInventory = true;
        }

        /// <summary>
        /// Draws up to iDisplayNum names from theGame.listBoxList, one every 20 pixels down from
        /// (tlX, tlY). It then draws the selected entry's description word-wrapped at (desc_x,
        /// desc_y) with desc_xwrap as the wrap width.
        /// </summary>
        public void DrawObjectListBox(int tlX, int tlY, int iDisplayNum, int desc_x, int desc_y, int desc_xwrap)
        {
            Vector2 vScreenPos = new Vector2(tlX, tlY);
            int iFirst = 0;
            // The view starts scrolling once the index reaches iDisplayNum. For example, with
            // index 12 and 10 rows, drawing starts at item 3, so the selected item is the 10th row
            // drawn. At most iDisplayNum rows are drawn.
            if (theGame.iListBoxIndex >= iDisplayNum)
            {
                iFirst = theGame.iListBoxIndex - iDisplayNum + 1;
            }

            // Only filled when the selected index falls inside the drawn range. If the index is
            // beyond the list, an empty description is drawn.
            string descString = "";
                
            for (int i=iFirst; i<theGame.listBoxList.Count && i<iFirst + iDisplayNum; i++)
            {
              
                dmObject obj = theGame.listBoxList[i];

                string name = "";
                string desc = "";

                obj.GetNameAndDescription(ref name, ref desc, true);

                if (i == theGame.iListBoxIndex)
                {
                    // The selected row gets the ^5 marker and a '>' cursor, and its description is
                    // kept for drawing after the loop.
                    name = "^5>" + name;
                    descString = desc;
                }
                else
                {
                    // A leading space keeps unselected names lined up with the selected name's '>'
                    // cursor.
                    name = " " + name;
                }

                DrawString(name, vScreenPos, Color.White);
                vScreenPos.Y += 20;
            }

            // draw description
            vScreenPos.X = desc_x;
            vScreenPos.Y = desc_y;

            // currentLineDrawColor is reset so the description does not inherit a colour left over
            // from the names.
            currentLineDrawColor = Color.White;
            DrawWordWrappedString(descString, vScreenPos, desc_xwrap, false);
        }

        /// <summary>
        /// Draws a faint overlay on one tile using the top-left 64x64 of the debug texture, at a
        /// fixed 64-pixel size at the tile's screen position, on layer depth 0.9.
        /// </summary>
        public void DrawTileHighlight(WorldTile t, Color drawColor)
        {
            if (t == null)
                return;

            Vector2 screenLoc = GetScreenSpaceFromWorldLocation(t.Location);
            screenPosRect.X = (int)screenLoc.X;
            screenPosRect.Y = (int)screenLoc.Y;
            screenPosRect.Width = screenPosRect.Height = 64;
            textureRect.X = 0;
            textureRect.Y = 0;
            textureRect.Width = textureRect.Height = 64;

            Vector2 origin = new Vector2(0, 0);
            // Color is a value type, so these changes only affect the local copy. For example,
            // yellow (255,255,0) becomes (42,42,0) with alpha 32.
            drawColor.R /= 6;
            drawColor.G /= 6;
            drawColor.B /= 6;
            drawColor.A = 32;
            spriteBatch.Draw(
                m_DebugTexture.Texture,
                screenPosRect,
                textureRect,
                drawColor,
                0, origin, SpriteEffects.None, 0.9f);
        }

        /// <summary>
        /// Walks every tile visible in the window and overlays selectedTileColor on tiles inside
        /// the selected power area. It also overlays the tile under the targeting icon, except when
        /// targeting is only for looking.
        /// </summary>
        public void DrawTileAlphaInformationToScreen(wgWorldData theCurrentLevel)
        {
            // Which tile on the map are we drawing?
            int mapx = (int)fXScreenPosThisFrame;
            int mapy = (int)fYScreenPosThisFrame;
            // For a 1280-pixel window and 64-pixel tiles this is 21, and the inclusive loop bound
            // draws 22 columns. That covers a partly visible column at each edge.
            int numXTiles = (int)(fWindowXSize / fTileSizeThisFrame) + 1;
            int numYTiles = (int)(fWindowYSize / fTileSizeThisFrame) + 1;
            // How far off to the left and down should we start drawing?

            float startVal = (float)(0 - fTileSizeThisFrame * (fXScreenPosThisFrame - mapx));
            // The negative fraction of a tile the view is scrolled by. For example, a screen x of
            // 10.25 with 64-pixel tiles starts drawing at -16.
            float rightNowY = (0 - fTileSizeThisFrame * (fYScreenPosThisFrame - mapy));

            float resetY = rightNowY;
            Color selectedTileColor = theGame.GetSelectedTileColor();
            // Draw a lot of tiles to fill up the screen
            for (int row = mapx; row <= mapx + numXTiles; row++)
            {
                // Negative x indexes are skipped but still advance the screen x, so the columns
                // after them stay in place.
                if (row < 0)
                    startVal += fTileSizeThisFrame;
                else
                {
                    for (int col = mapy; col <= mapy + numYTiles; col++)
                    {
                        WorldTile n = theCurrentLevel.GetTile(row, col);
                        if (n != null)
                        {
                            screenPosRect.X = (int)startVal;
                            screenPosRect.Y = (int)rightNowY;
                            screenPosRect.Width = screenPosRect.Height = 64;
                            textureRect.X = n.texCoords.X;
                            textureRect.Y = n.texCoords.Y;
                            textureRect.Width = textureRect.Height = 64;

                            // Area tiles are matched by iTileID and the target tile by Location.
                            // The TR_Look and TR_MouseLook reasons leave the target tile
                            // unhighlighted.
                            if (
                            (theGame.selectedPowerArea != null && theGame.selectedPowerArea.Contains(n.iTileID))
                            ||
                            ( theGame.targetingIcon!=null && theGame.targetingIcon.Location == n.Location  && theGame.dungeonMans.targetReason != TargetingReason.TR_Look && theGame.dungeonMans.targetReason != TargetingReason.TR_MouseLook)
                            )
                            {
                                Vector2 origin = new Vector2(0, 0);
                                spriteBatch.Draw(
                                    m_DebugTexture.Texture,
                                    screenPosRect,
                                    textureRect,
                                    selectedTileColor,
                                    0, origin, SpriteEffects.None, 0.9f);
                            }
                        }
                        // The screen y advances for every row, including missing tiles.
                        rightNowY += fTileSizeThisFrame;
                    }
                    // Each new x column starts again at the top row's screen y.
                    rightNowY = resetY;
                    startVal += fTileSizeThisFrame;
                }
            }
        }
        /// <summary>
        /// Draws black at alpha 128 over the whole window, so the screen is about half dimmed. A
        /// sprite batch must already be open.
        /// </summary>
        public void DimScreenAfterSpriteBatchHasBegun()
        {
            spriteBatch.Draw(
                m_DebugTexture.Texture,
                new Rectangle(0,0,(int)fWindowXSize,(int)fWindowYSize),
                new Color(0,0,0, 128));
        }

        // The caller draws over the box and ends the sprite batch.
        public void BeginCentredDarkBox(int width, int height, out int x, out int y)
        {
            // Integer halves centre the box. For example, a 1280x720 window with a 400x300 box
            // gives x 440 and y 210.
            x = (int)(fWindowXSize / 2) - width / 2;
            y = (int)(fWindowYSize / 2) - height / 2;
            BeginSpriteBatch();
            // The dimming is drawn first so the dark box is drawn on top of it.
            DimScreenAfterSpriteBatchHasBegun();
            DrawDarkBox(new Rectangle(x, y, width, height));
        }

        /// <summary>
        /// Draws a bordered bar from y 24 down to GAME_MENU_TOP, then six tab labels from gmtArray
        /// in a row. The tab matching selectedTab is drawn in yellow.
        /// </summary>
        public void DrawGameMenuTopBar()
        {
            float FUDGE = 16;

            // Tabs sit at 5% of the window height, which is y 36 for a 720-pixel window.
            float Ypos = fWindowYSize * 0.05f;
            float Xpos = GAME_MENU_LEFT + FUDGE;
            int boxheight = GAME_MENU_TOP - 24;

            DrawBorderedBox(GAME_MENU_LEFT, 24, GAME_MENU_RIGHT - GAME_MENU_LEFT, boxheight);

            for(int i=0; i<6; i++)
            {
                Vector2 vDrawAt = new Vector2(Xpos,Ypos);

                Color selectedColor = Color.White;
                if(i == (int)selectedTab)
                {
                    selectedColor = EvlatroColor.Yellow;
                }

                // Spacing is measured with fontCourier. Each next label starts 32 pixels after the
                // end of this one.
                Vector2 vLengthOfString = fontCourier.MeasureString(gmtArray[i].strDisplayText);

                DrawString(gmtArray[i].strDisplayText, vDrawAt, selectedColor);

                Xpos+=vLengthOfString.X + 32;
            }
        }

        /// <summary>
        /// Opens and closes its own sprite batch. It draws the level name, the three brush modes
        /// with the active one in yellow, and mode-specific help and previews next to the mouse.
        /// </summary>
        public void DrawLevelEditorInfo()
        {
            BeginSpriteBatch();

            this.SetActiveFont(fontNyala24);
            this.DrawString("Editor mode! Mouse required.", new Vector2(32, 16), Color.White);

            if (!String.IsNullOrEmpty(theGame.editmode_strCurrentLevelName))
            {
                this.DrawString("Level name: " + theGame.editmode_strCurrentLevelName, new Vector2(400, 16), Color.White);
            }
            else
                this.DrawString("Level has no name!", new Vector2(400, 16), Color.White);

            SetActiveFont(fontNyala18);
            this.DrawString("1: Tile Mode", new Vector2(32, 50), ((int)theGame.editmode_brushMode == (int)LevelEditBrushType.grounds) ? EvlatroColor.Yellow : Color.White);
            this.DrawString("2: Object Mode", new Vector2(32, 70), ((int)theGame.editmode_brushMode == (int)LevelEditBrushType.objects) ? EvlatroColor.Yellow : Color.White);
            this.DrawString("3: Room Mode", new Vector2(32, 90), ((int)theGame.editmode_brushMode == (int)LevelEditBrushType.paint_rooms) ? EvlatroColor.Yellow : Color.White);

            Vector2 vMouseLoc = theGame.theInput.vMousePosition;
            if ((int)theGame.editmode_brushMode == (int)LevelEditBrushType.grounds)
            {
                this.DrawString("Tile Mode: Use A<- >D to change terrain brush", new Vector2(200, 50), Color.White);
                string t1 = "";
                string t2 = "";

                // The two terrain strings are filled by reference and drawn next to the cursor.
                theGame.EditMode_GetTerrainStrings(ref t1, ref t2);

                // draw icon for current tile.
                DrawString(t1, new Vector2(vMouseLoc.X + 32, vMouseLoc.Y), Color.White);
                DrawString(t2, new Vector2(vMouseLoc.X + 32, vMouseLoc.Y + 20), Color.White);
            }
            else if (theGame.editmode_brushMode == LevelEditBrushType.paint_rooms)
            {
                this.DrawString("Paint Room Mode: Use A<- >D to change brush room ID.", new Vector2(200, 50), Color.White);
                this.DrawString("RClick to grab ID from current tile.", new Vector2(200, 70), Color.White);

                // draw icon for current room.
                DrawString("Room ID: " + theGame.editmode_CurrentPaintRoomId, new Vector2(vMouseLoc.X + 32, vMouseLoc.Y), theGame.EditMode_GetCurrentRoomPaintTileColor());
            }
            else if (((int)theGame.editmode_brushMode == (int)LevelEditBrushType.objects))
            {
                this.DrawString("Object Mode: Use W and S to change object to place", new Vector2(200, 50), Color.White);
                // Draw current preview object under the mouse.
                dmSprite theCurrentObject = theGame.EditMode_GetBrushObjectSprite();
                // The preview is centred horizontally on the mouse and raised by 80% of its
                // height. For example, a 64x64 sprite with the mouse at (500,300) is drawn at
                // (468,249), tinted semi-transparent grey.
                DrawSpriteToScreenCoordinates(theCurrentObject, (int)vMouseLoc.X-(theCurrentObject.Width/2), 
                    (int)vMouseLoc.Y-(int)((float)theCurrentObject.Height*0.8f), theCurrentObject.Width, theCurrentObject.Height, false, new Color(192, 192, 192, 192));

                // draw text for any Level Editor Actors.
                WorldTile mouseTile = theGame.theCurrentLevel.GetTile(this.theGame.editmode_mouseLocInWorld);
                // GetTile can return null when the mouse is off the map, so actor labels are only
                // drawn for a real tile.
                if (mouseTile != null)
                {
                    foreach (dmActor a in mouseTile.ContainedObjects())
                    {
                        if (a is dmLevelEditorActor)
                        {
                            // Every level-editor actor on the tile is drawn at the same point
                            // under the cursor, so several names overlap.
                            DrawStringCentered(a.ArchetypeName, new Vector2(vMouseLoc.X, vMouseLoc.Y + 20), EvlatroColor.Cyan, -1);
                        }
                    }
                }

                // Asks for a list built with 15 as its argument and draws it wrapped at 1280
                // pixels below the mode lines.
                string objectList = theGame.EditMode_GetListOfObjectStrings(15);
                this.DrawWordWrappedString(objectList, new Vector2(32, 128), 1280, false);
            }

            EndSpriteBatch();
        }

        /// <summary>
        /// Spawns a "quad_beam" actor and aims it from origin to destination in world space, with
        /// the same width at both ends. The caller receives the actor.
        /// </summary>
        public dmVertex_QuadBeam CreateVFXBeam(Vector2 originWorldLoc, Vector2 destWorldLoc, float fLifeTime, int iWidthPX, Color beamColor, bool bSuspendWhileNotFading = false)
        {
            dmVertex_QuadBeam vfx_beam = (dmVertex_QuadBeam)theGame.SpawnActorFromArchetype("quad_beam");

            Vector2 result = destWorldLoc - originWorldLoc;
            Vector2 normalizedResult = Vector2.Normalize(result);

            // This flag is set before Initialize() runs, and all other fields are set after it.
            vfx_beam.bUseExpandingTurningRayValues = false;

            vfx_beam.Initialize();

            vfx_beam.iWidthAtOrigin = iWidthPX;
            vfx_beam.iWidthAtDestination = iWidthPX;
            vfx_beam.worldDestination = destWorldLoc;
            vfx_beam.worldOrigin = originWorldLoc;
            // The distance and unit direction both come from the same destination minus origin
            // vector. For example, a beam from (0,0) to (3,4) has length 5 and direction
            // (0.6,0.8).
            vfx_beam.fRayDistance = result.Length();
            vfx_beam.vRayDirection = normalizedResult;
            vfx_beam.texture = texQuadBeam;
            vfx_beam.maxLifespan = fLifeTime;
            // Fading starts one second unit before the lifespan ends. For example, a lifetime of 3
            // fades after 2.
            vfx_beam.fadeAfter = vfx_beam.maxLifespan - 1f;
            vfx_beam.beamColor = beamColor;
            vfx_beam.bSuspendWhileNotFading = bSuspendWhileNotFading;

            return vfx_beam;
        }

        /// <summary>
        /// Copies a block of pixels into one shared 64x64 texture and draws it into screenRect.
        /// </summary>
        private void Copy64BlockIntoHackyColorArray( Texture2D sourceTexture, Rectangle sourceRect, Rectangle screenRect, string name)
        {
            // Must be less than or equal to 64x64, it uses hardcoded array max sizes!
            if (sourceRect.Height > 64 || sourceRect.Width > 64)
                return;

            // Always requests 4096 elements, which is the pixel count of a full 64x64 block.
            sourceTexture.GetData(0, sourceRect, hackyItemSourceArray, 0, 4096);

            // Reversing the flat pixel order turns the block upside down and left to right. For
            // example, pixel (0,0) at index 0 moves to index 4095, which is (63,63).
            for (int i = 0; i < 4096; i++)
                hackyItemDestArray[i] = hackyItemSourceArray[4095 - i];

            // The shared texture is rebuilt if it has been disposed, since SetData cannot be
            // called on a disposed texture.
            if (hackyItemShaderTexture.IsDisposed)
                hackyItemShaderTexture = new Texture2D(graphics.GraphicsDevice, 64, 64);

            hackyItemShaderTexture.SetData<Color>(hackyItemDestArray);

            spriteBatch.Draw(hackyItemShaderTexture, screenRect, Color.White);

            // The single shared texture is overwritten on every call, so its draw has to be
            // submitted before the next call. XNA also refuses SetData on a texture that is still
            // bound to the graphics device, which is why texture slot 0 is cleared.
            EnableSpriteAlphaAndStartNewBatch(true, true);
            graphics.GraphicsDevice.Textures[0] = null;
        }

        // Status Effects overlaid on top of Sprites.
        struct StoredItemGlyph
        {
            /// <summary>
            /// Sets all six fields in one call, so a glyph is never left partly filled in.
            /// </summary>
            public void Init(string strName, int width, int height, int xoffset, int yoffset, int spaceToNextLetter)
            {
                storeddrawsprite_name = strName;
                storeddrawsprite_width = width;
                storeddrawsprite_height = height;
                storeddrawsprite_xoffset = xoffset;
                storeddrawsprite_yoffset = yoffset;
                storeddrawsprite_nextletterspace = spaceToNextLetter;
            }

            public string storeddrawsprite_name;
            public int storeddrawsprite_width;
            public int storeddrawsprite_height;
            public int storeddrawsprite_xoffset;
            public int storeddrawsprite_yoffset;
            public int storeddrawsprite_nextletterspace;
        }

        /// <summary>
        /// These static layout values are shared by every renderer instance.
        /// </summary>
        static int itemCardYDefault = 64;

        static int posJustRightOfSkillBarsBase = 70;

        /// <summary>
        /// The y values fit 32-pixel boxes: 100 + 2 × 32 = 164 and 164 + 6 × 32 = 356, matching the
        /// title and gear heights below.
        /// </summary>
        static Point powerSelectBoxTitle = new Point(60, 100);
        static Point powerSelectBoxGearLoadout = new Point(60, 164);
        static Point powerSelectBoxPowers = new Point(60, 356);
        static int powerSelectBoxWidthInBoxes = 16;
        static int powerSelectTitleHeightInBoxes = 2;
        static int powerSelectGearLoadoutHeightInBoxes = 6;

        static int powerSelectListPowersMinimumHeightInBoxes = 12;

        /// <summary>
        /// Covers the whole window with a dark box and draws the log from combatLogStartingMessage
        /// at (32,32). A back button is drawn 96 pixels from the right edge. The sprite batch is
        /// opened and closed here.
        /// </summary>
        public void DrawFullCombatLog()
        {
            BeginSpriteBatch();
            // The full-window UI frame stays registered only while bDrawFullCombatLog is true.
            // Once the flag is cleared, the frame's removal check returns false and the frame is
            // dropped.
            theGame.theUIFrames.AddFrame(0, 0, (int)fWindowXSize, (int)fWindowYSize, kMaxStoredGlyphs, "deathlog_background").RemoveIfFalse =
                delegate(ui_mouseFrame frame)
                {
                    return theGame.bDrawFullCombatLog == true;
                };

            DrawDarkBox(new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize));

            this.DrawABunchOfLogStringSomewhere(new Vector2(32, 32), null, theGame.logMessages, theGame.combatLogStartingMessage);
            // The back button's callback uses the same flag check as the background frame.
            this.DrawBackButton((int)fWindowXSize - 96, 32, 11, delegate(ui_mouseFrame frame)
            {
                return DungeonMans.dmUtilities.theGame.bDrawFullCombatLog == true;
            }
            , false);
            EndSpriteBatch();
        }

        /// <summary>
        /// One static instance is shared by all wg2DRenderer objects and is seeded once when the
        /// type is initialised.
        /// </summary>
        private static Random ohBoyRandForMapRand=new Random();

        /// <summary>
        /// Holds a star's 3D position and its direction of travel.
        /// </summary>
        public struct StarfieldStar
        {
            public Vector3 vLocation;
            public Vector3 vDirection;
        }
 
    }
}
