/*
 * Runs the in-game command console and a level editor that paints terrain, room ids and placeable
 * editor objects onto the current map, then saves and loads it as a binary .dmans file.
 * ToggleMountainEditMode has to run before the editor handlers are used, because it clears
 * monsters and hazards and builds the terrain and object palettes from the area data. Those
 * palettes, the brush indexes and the current brush actor are shared editor state, and the mouse
 * and keyboard handlers read and change them each frame. Each mouse handler action goes to the
 * tile brush, the room brush or the object brush, depending on the active brush mode. Saving
 * writes a versioned header and then each tile in id order, and loading reads the same layout back
 * into a level and rebuilds its render data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DungeonMans
{
    public partial class dmGame : Game
    {
        #region Console

        /// <summary>
        /// Holds the external console form, or null when it is closed. A form the user closed is
        /// disposed, so ShowExternalConsole builds a new one whenever this is null or disposed.
        /// </summary>
        dmExternalConsoleForm externalConsole;

        /// <summary>
        /// Debug mode brings up the external console window beside the game: it types into the
        /// same parser and shows what the console prints. Leaving debug mode closes it.
        /// </summary>
        void ShowExternalConsole(bool bShow)
        {
            if (bShow && (externalConsole == null || externalConsole.IsDisposed))
            {
                // A disposed form can't be shown again, so a fresh one is made. SetGame runs
                // before Show so the form has its game link before it appears.
                externalConsole = new dmExternalConsoleForm();
                externalConsole.SetGame(this);
                externalConsole.Show();
            }
            else if (!bShow && externalConsole != null)
            {
                externalConsole.Close();
                // Dropping the reference after Close means the next ShowExternalConsole(true)
                // builds a new form rather than reusing a closed one.
                externalConsole = null;
            }
        }

        private void HandleConsoleInput()
        {
            // The Console or Close action leaves console mode and returns at once, so that frame
            // does no history recall, no drawing and no parsing.
            if(theInput.ExecutedActions.Contains(ActionButton.Console) || theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                bConsoleMode = false;
                return;
            }

            // consoleCommands is a fixed-size history array whose unused slots are null. Down
            // steps forward and wraps to slot 0 past the end or on the first null slot. Example:
            // three stored commands in an array of ten, counter 2 goes to 3, finds null, and
            // becomes 0.
            if(theInput.KeyPressedList.Contains(Keys.Down))
            {
                iLastConsoleCommandCounter++;
                if(iLastConsoleCommandCounter >= consoleCommands.Length || consoleCommands[iLastConsoleCommandCounter] == null)
                {
                    iLastConsoleCommandCounter = 0;
                }

                if(consoleCommands[iLastConsoleCommandCounter] != null)
                {
                    mainMenu.strCurrentInputText = consoleCommands[iLastConsoleCommandCounter];
                }
            }
            else if(theInput.KeyPressedList.Contains(Keys.Up))
            {
                // Up stops at slot 0 instead of wrapping, so repeated presses stay on the oldest
                // entry.
                if(iLastConsoleCommandCounter > 0)
                {
                    iLastConsoleCommandCounter--;
                }

                if(consoleCommands[iLastConsoleCommandCounter] != null)
                {
                    mainMenu.strCurrentInputText = consoleCommands[iLastConsoleCommandCounter];
                }
            }

            // The input box takes this frame's keys first, then the console is drawn with its
            // message list, then a finished entry is collected, all within this handler.
            mainMenu.UpdateInputBox(this);

            theRenderer.DrawConsole(this, consoleMessages);

            if(mainMenu.bInputBoxReadyForCollection)
            {
                // An empty entry is neither echoed nor parsed. A nonempty one is echoed to the
                // console before ParseConsoleCommand runs, so the command shows above any output
                // it prints.
                if(!string.IsNullOrEmpty(mainMenu.strCurrentInputText))
                {
                    AddStringToConsole(mainMenu.strCurrentInputText);
                    ParseConsoleCommand(mainMenu.strCurrentInputText);
                }
                // Console is a special case...always toggle the input box when ready for collection.
                mainMenu.bInputBoxReadyForCollection = false;
                mainMenu.bInputBoxActive = true;
                // The text is cleared after parsing, so history recall starts from an empty box
                // while the counter keeps its slot.
                mainMenu.strCurrentInputText = "";
            }
        }

        #endregion

        #region Editor stuff

        /// <summary>
        /// Any mode other than none counts as editing. ToggleMountainEditMode switches between none
        /// and mountain.
        /// </summary>
        public bool InEditMode() { return currentEditMode != LevelEditMode.none; }

        public void ToggleMountainEditMode()
        {
            // The hero is made undying both when entering and when leaving. Nothing in this method
            // turns it back off.
            dungeonMans.bUndying = true;
            
            // The leaving path clears monsters and hazards, pulses the editor actors with null,
            // puts the turn phase back to waiting for the hero and shows the UI again.
            if(currentEditMode == LevelEditMode.mountain)
            {
                currentEditMode = LevelEditMode.none;
                gamePhase = GameTurnPhase.WaitForHeroAction;

                // Monsters of allegiance_monster and every dmHazard in allUpdateActors are removed
                // on both paths, whether entering or leaving.
                dmUtilities.RemoveAllMonstersOfThisAllegiance("allegiance_monster");

                foreach(dmActor actor in allUpdateActors)
                {
                    if(actor is dmHazard)
                    {
                        actor.RemoveMeFromGame(this);
                    }
                }
                
                EditMode_PulseAllEditorActors(null);

                bHideGameUI = false;
            }
            else
            {
                dmUtilities.RemoveAllMonstersOfThisAllegiance("allegiance_monster");
                foreach (dmActor actor in allUpdateActors)
                {
                    if (actor is dmHazard)
                    {
                        actor.RemoveMeFromGame(this);
                    }
                }

                // Entering sets the mountain mode and the NoGameEditPhase turn phase. The left
                // brush starts on terrain palette slot 0 and the right brush on slot 1.
                currentEditMode = LevelEditMode.mountain;
                gamePhase = GameTurnPhase.NoGameEditPhase;
                editmode_primaryTerrain = 0;
                editmode_secondaryTerrain = 1;

                {
                    dmAreaData mountainData = theCurrentLevel.GetAreaDungeonData();
                    // With no archetypes listed, this default list of four is used, each shown
                    // by its type name.
                    if(mountainData.strEditorTileArchetypes == null || mountainData.strEditorTileArchetypes.Count == 0)
                    {
                        editmode_iMaxTerrains = 4;
                        editmode_ListOfTerrains = new TerrainType[editmode_iMaxTerrains];
                        editmode_ListOfTerrains[0] = TerrainType.TT_FLOOR;
                        editmode_ListOfTerrains[1] = TerrainType.TT_FENCE;
                        editmode_ListOfTerrains[2] = TerrainType.TT_HALLWAY;
                        editmode_ListOfTerrains[3] = TerrainType.TT_NODRAW;
                        editmode_ListOfNamesTerrains = editmode_ListOfTerrains.Select(t => t.ToString()).ToArray();
                    }
                    else
                    {
                        // Each archetype entry is "TERRAIN[,display name]". The part before the
                        // comma is uppercased for Enum.Parse, so "tt_floor,Stone Floor" gives
                        // TT_FLOOR shown as "Stone Floor". An entry with no comma shows its type
                        // text as written. Enum.Parse throws if the name is not a TerrainType.
                        editmode_iMaxTerrains = mountainData.strEditorTileArchetypes.Count;
                        editmode_ListOfNamesTerrains = new string[editmode_iMaxTerrains];
                        editmode_ListOfTerrains = new TerrainType[editmode_iMaxTerrains];

                        for(int m = 0; m < editmode_iMaxTerrains; m++)
                        {
                            string[] split = mountainData.strEditorTileArchetypes[m].Split(',');
                            editmode_ListOfTerrains[m] = (TerrainType)Enum.Parse(typeof(TerrainType), split[0].ToUpperInvariant());
                            if(split.Count() > 1)
                            {
                                editmode_ListOfNamesTerrains[m] = split[1];
                            }
                            else
                            {
                                editmode_ListOfNamesTerrains[m] = split[0];
                            }
                        }
                    }
                    
                    //================
                    // Editor Objects
                    //================
                    // If you're not dungeons, then these will be empty, and thus you can't place object.
                    if (mountainData.strEditorObjectArchetypes == null || mountainData.strEditorObjectArchetypes.Count == 0)
                    {
                        // The fallback palette has the single object edit_spawner_scrobold. The
                        // names array is the same array as the archetypes, so its display name is
                        // its archetype name.
                        editmode_iMaxEditorObjects = 1;
                        editmode_ListOfEditorObjects = new string[editmode_iMaxEditorObjects];
                        editmode_ListOfEditorObjects[0] = "edit_spawner_scrobold";
                        editmode_ListOfNamesEditorObjects = editmode_ListOfEditorObjects;
                    }
                    else
                    {
                        // The area data's own list is sorted alphabetically in place, which
                        // changes it for later readers too. It is then copied and sorted again
                        // with SortEditorObjectNameStrings, and that second sort sets the final
                        // palette order.
                        mountainData.strEditorObjectArchetypes.Sort(dmUtilities.SortStringAlpha);
                        
                        editmode_iMaxEditorObjects = mountainData.strEditorObjectArchetypes.Count;
                        editmode_ListOfNamesEditorObjects = new string[editmode_iMaxEditorObjects];
                        editmode_ListOfEditorObjects = new string[editmode_iMaxEditorObjects];

                        List<string> sortedObjectsPlusStrings = new List<string>();
                        for(int i = 0; i < editmode_iMaxEditorObjects; i++)
                        {
                            sortedObjectsPlusStrings.Add(mountainData.strEditorObjectArchetypes[i]);
                        }
                        sortedObjectsPlusStrings.Sort(dmUtilities.SortEditorObjectNameStrings);

                        for (int i = 0; i < editmode_iMaxEditorObjects; i++)
                        {
                            // Uses the same "archetype[,display name]" format as terrains.
                            // Example: "edit_spawner_bat,Bat Spawner" gives archetype
                            // edit_spawner_bat shown as "Bat Spawner".
                            string[] split = sortedObjectsPlusStrings[i].Split(',');
                            editmode_ListOfEditorObjects[i] = split[0];
                            if (split.Count() > 1)
                            {
                                editmode_ListOfNamesEditorObjects[i] = split[1];
                            }
                            else
                            {
                                editmode_ListOfNamesEditorObjects[i] = split[0];
                            }
                        }
                    }
                }

                // The brush actor is the archetype whose name matches object palette slot 0. If
                // several match, the last one wins. If none match, the previous brush stays. The
                // cast throws if the match is not a dmLevelEditorActor.
                foreach(dmActor editorActor in actorArchetypes.Values)
                {
                    if(editorActor.ArchetypeName == editmode_ListOfEditorObjects[0])
                    {
                        editmode_currentLevelEditorActor = (dmLevelEditorActor)editorActor;
                    }
                }

                // While editing, the game UI is hidden and the camera is locked to the hero.
                // Leaving restores the UI but leaves the camera lock as it is.
                bHideGameUI = true;
                option_lockCameraToDmans = true;
            }
        }

        public void EditMode_GetTerrainStrings(ref string primary, ref string secondary)        
        {
            // Builds the left and right mouse brush labels from their palette slots through the
            // display-name lookup, for example "L: Stone Floor".
            primary = "L: " + EditMode_GetStringFromTerrainType(editmode_ListOfTerrains[editmode_primaryTerrain]);
            secondary = "R: " + EditMode_GetStringFromTerrainType(editmode_ListOfTerrains[editmode_secondaryTerrain]);
        }

        string EditMode_GetStringFromTerrainType(TerrainType tt)
        {
            // Returns the display name of the first palette slot holding tt, or null when tt is
            // not in the palette.
            for(int i = 0; i < editmode_iMaxTerrains; i++)
            {
                if(editmode_ListOfTerrains[i] == tt)
                {
                    return editmode_ListOfNamesTerrains[i];
                }
            }
            return null;
        }

        // Takes an archetype name for current editor objects, and returns the full name with spaces.
        public string EditMode_GetStringFromObjectArc(string strArc)
        {
            // This is a linear search. An unknown archetype returns its own name instead of null,
            // unlike the terrain lookup.
            for (int i = 0; i < editmode_iMaxEditorObjects; i++)
            {
                if (editmode_ListOfEditorObjects[i] == strArc)
                {
                    return editmode_ListOfNamesEditorObjects[i];
                }
            }
            return strArc;
        }

        public string EditMode_GetListOfObjectStrings(int iMaxDisplay)
        {
            // Scrolls the list so it starts up to five entries above the selection and runs for
            // iMaxDisplay entries. Example: selection 8, iMaxDisplay 6, 20 objects gives iStart 3
            // and iEnd 9, so entries 3 to 8 are shown with 8 last.
            int iStart = Math.Max(editmode_iCurrentEditorObjectIndex - 5, 0);
            int iEnd = Math.Min(iStart + iMaxDisplay, editmode_ListOfEditorObjects.Count());

            string strReturn = "";
            for(int i = iStart; i < iEnd; i++)
            {
                if(i == editmode_iCurrentEditorObjectIndex)
                {
                    // The selected entry is wrapped in ^o and ^7 colour codes, the same caret
                    // scheme the console messages use, and every entry ends with " \n ".
                    strReturn += "^o" + editmode_ListOfNamesEditorObjects[i] + "^7";
                }
                else
                {
                    strReturn += editmode_ListOfNamesEditorObjects[i];
                }
                strReturn += " \n ";
            }
            return strReturn;
        }

        public Color EditMode_GetColorForTileRoomId(int id)
        {
            if(id < 0)
            {
                // Clear Black, invisible
                return new Color(0,0,0,0);
            }

            // Room ids cycle through four colours by id % 4. Example: id 6 gives 6 % 4 = 2, which
            // is Blue. A non-negative id always hits one of the four cases, so White is reached
            // only as a fallback.
            switch(id % 4)
            {
                case 0:
                    return Color.Red;
                case 1:
                    return Color.Green;
                case 2:
                    return Color.Blue;
                case 3:
                    return Color.Orange;
            }
            return Color.White;
        }

        public void EditMode_ChangeTileToPrimaryTerrain(LocValue location)
        {
            // The left mouse brush paints the primary palette terrain and the right brush paints
            // the secondary one.
            EditMode_ChangeTileTo(location, editmode_ListOfTerrains[editmode_primaryTerrain]);
        }

        public void EditMode_ChangeTileToSecondaryTerrain(LocValue location)
        {
            EditMode_ChangeTileTo(location, editmode_ListOfTerrains[editmode_secondaryTerrain]);
        }

        public void EditMode_ClonePrimaryTerrainFrom(LocValue location)
        {
            WorldTile iTile = theCurrentLevel.GetTile(location);
            if (iTile != null)
            {
                // Acts as an eyedropper. It points the primary slot at the palette entry matching
                // the tile's terrain, and the last match wins if the palette repeats a terrain. If
                // the terrain is not in the palette, the slot is unchanged.
                for (int i = 0; i < editmode_ListOfTerrains.Length; i++)
                {
                    if (iTile.iTerrain == editmode_ListOfTerrains[i])
                    {
                        editmode_primaryTerrain = i;
                    }
                }
            }
        }

        public void EditMode_CloneSecondaryTerrainFrom(LocValue location)
        {
            WorldTile iTile = theCurrentLevel.GetTile(location);
            if (iTile != null)
            {
                // Works the same as the primary eyedropper, but sets the right-button terrain
                // slot.
                for (int i = 0; i < editmode_ListOfTerrains.Length; i++)
                {
                    if (iTile.iTerrain == editmode_ListOfTerrains[i])
                    {
                        editmode_secondaryTerrain = i;
                    }
                }
            }
        }

        void EditMode_ChangeTileTo(LocValue location, TerrainType iTerrain)
        {
            WorldTile iTile = theCurrentLevel.GetTile(location);
            // Nothing is done unless the terrain actually changes, so holding the button over
            // tiles already painted costs no rebuild work each frame.
            if (iTile != null && iTile.iTerrain != iTerrain)
            {
                theCurrentLevel.ChangeTileToArchetype(ref iTile, iTerrain, true);

                // Refresh the tile color variants of this tile and its neighbors.
                int iTopLeft = iTile.iTileID - theCurrentLevel.WorldSizeX;
                // Tile ids step by WorldSizeX per row, so the loop visits the rows above, at and
                // below the tile, each at offsets -1, 0 and +1: a 3x3 block. Example: width 50,
                // tile 120 gives rows 70, 120 and 170, covering 69–71, 119–121 and 169–171.
                int iBottomRight = iTile.iTileID + theCurrentLevel.WorldSizeX;

                int iNextLine = theCurrentLevel.WorldSizeX;

                WorldTile checkTile;
                for (int checkID = iTopLeft; checkID <= iBottomRight; checkID += iNextLine)
                {
                    checkTile = null;
                    checkTile = theCurrentLevel.GetTile(checkID - 1);
                    if (checkTile != null)
                    {
                        // Each neighbour gets its own terrain re-applied with the flag set, which
                        // refreshes its variant without changing its type. A null from GetTile
                        // skips ids that give no tile.
                        theCurrentLevel.ChangeTileToArchetype(checkTile.iTileID, checkTile.iTerrain, true);
                    }

                    checkTile = theCurrentLevel.GetTile(checkID + 0);
                    if (checkTile != null)
                    {
                        theCurrentLevel.ChangeTileToArchetype(checkTile.iTileID, checkTile.iTerrain, true);
                    }

                    checkTile = theCurrentLevel.GetTile(checkID + 1);
                    if (checkTile != null)
                    {
                        theCurrentLevel.ChangeTileToArchetype(checkTile.iTileID, checkTile.iTerrain, true);
                    }
                }

                // Render tiles are rebuilt for the same 3x3 block only after every archetype
                // change above is done. The Cymero render data is then rebuilt once for the level.
                for(int renderID = iTopLeft; renderID <= iBottomRight; renderID += iNextLine)
                {
                    theCurrentLevel.CreateSingleRenderTile(renderID - 1);
                    theCurrentLevel.CreateSingleRenderTile(renderID);
                    theCurrentLevel.CreateSingleRenderTile(renderID + 1);
                }

                theCurrentLevel.CreateCymeroRenderDataForTiles();
            }
        }

        /// <summary>
        /// Runs each frame while editing and shifts the mouse states through the ref parameters.
        /// The buttons are read as held, not as newly pressed, so dragging paints, places or
        /// removes on every tile the cursor crosses.
        /// </summary>
        public void EditMode_HandleMouseInput(ref MouseState currentMouseState, ref MouseState previousMouseState)
        {
            theInput.ShowMouse();

            previousMouseState = currentMouseState;
            currentMouseState = Mouse.GetState();

            // Had to add this because mouse position was out of sync with the map for some reason b/t runs.
            float fScaleX = theRenderer.fWindowXSize / GraphicsDevice.Viewport.Width;
            float fScaleY = theRenderer.fWindowYSize / GraphicsDevice.Viewport.Height;
            Vector2 mousePos = new Vector2(currentMouseState.X, currentMouseState.Y);
            mousePos.X *= fScaleX;
            mousePos.Y *= fScaleY;
            theInput.vMousePosition = mousePos;

            editmode_mouseLocInWorld = theRenderer.GetLocValueFromScreenCoordinates(theInput.vMousePosition);
            bool leftPressed = currentMouseState.LeftButton == ButtonState.Pressed;
            bool rightPressed = currentMouseState.RightButton == ButtonState.Pressed;

            // In tile mode, left paints the primary terrain and right the secondary, and holding
            // Shift makes either one an eyedropper. In room mode, left paints the room id and
            // right picks it up. In object mode, left places and right removes. Both buttons can
            // act in the same frame.
            if (editmode_brushMode == LevelEditBrushType.tiles)
            {
                if (leftPressed)
                {
                    if (theInput.bShiftIsDown)
                    {
                        EditMode_ClonePrimaryTerrainFrom(editmode_mouseLocInWorld);
                    }
                    else
                    {
                        EditMode_ChangeTileToPrimaryTerrain(editmode_mouseLocInWorld);
                    }
                }

                if (rightPressed)
                {
                    if (theInput.bShiftIsDown)
                    {
                        EditMode_CloneSecondaryTerrainFrom(editmode_mouseLocInWorld);
                    }
                    else
                    {
                        EditMode_ChangeTileToSecondaryTerrain(editmode_mouseLocInWorld);
                    }
                }
            }
            else if (editmode_brushMode == LevelEditBrushType.paint_rooms)
            {
                if (leftPressed)
                {
                    EditMode_ChangeTileRoomIDToCurrent(editmode_mouseLocInWorld);
                }

                if (rightPressed)
                {
                    EditMode_CloneTileRoomIDFrom(editmode_mouseLocInWorld);
                }
            }
            else if(editmode_brushMode == LevelEditBrushType.objects)
            {
                if (leftPressed)
                {
                    EditMode_AddBrushObjectToTileAt(editmode_mouseLocInWorld);
                }
                if (rightPressed)
                {
                    EditMode_RemoveEditorObjectsFromTileAt(editmode_mouseLocInWorld);
                }
            }

            // Queued hero movement is cleared at the end of every call, after the brush has acted.
            theInput.ClearQueuedMovement();
        }

        public void EditMode_HandleKeyboardInput()
        {
            if(bConsoleMode)
            {
                return;
            }

            // Ctrl+S saves under the current level name and returns, so the same Editor_S action
            // doesn't also move the object selection below.
            if(theInput.bCtrlIsDown)
            {
                if(theInput.ExecutedActions.Contains(ActionButton.Editor_S))
                {
                    EditMode_SaveLevel(null);
                    return;
                }
            }

            // Keys 1, 2 and 3 pick the brush mode and 0 re-sorts rooms. The else-if chain means at
            // most one of them acts per frame.
            if (theInput.ExecutedActions.Contains(ActionButton.Editor_1))
            {
                editmode_brushMode = LevelEditBrushType.tiles;
                dmAudio.PlayUIFX("ui_click_01");
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.Editor_2))
            {
                editmode_brushMode = LevelEditBrushType.objects;
                dmAudio.PlayUIFX("ui_click_01");
            }
            else if(theInput.ExecutedActions.Contains(ActionButton.Editor_3))
            {
                editmode_brushMode = LevelEditBrushType.paint_rooms;
                dmAudio.PlayUIFX("ui_click_01");
            }
            else if(theInput.ExecutedActions.Contains(ActionButton.Editor_0))
            {
                EditMode_ResortRooms(theCurrentLevel as dmDungeonLevel);
            }

            if (editmode_brushMode == LevelEditBrushType.tiles)
            {
                int iNewTerrain = editmode_primaryTerrain;
                if (theInput.ExecutedActions.Contains(ActionButton.Editor_A))
                {
                    iNewTerrain--;
                    dmAudio.PlayUIFX("ui_decrease_01");
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Editor_D))
                {
                    iNewTerrain++;
                    dmAudio.PlayUIFX("ui_increase_01");
                }

                // A and D step the primary terrain and wrap at both ends. With 4 terrains, 3+1=4
                // and 4 % 4 = 0. Going down, 0-1=-1 and C#'s -1 % 4 is -1, so the negative check
                // sets it to 3.
                iNewTerrain %= editmode_iMaxTerrains;
                if (iNewTerrain < 0)
                {
                    iNewTerrain = editmode_iMaxTerrains - 1;
                }

                editmode_primaryTerrain = iNewTerrain;
            }
            else if (editmode_brushMode == LevelEditBrushType.paint_rooms)
            {
                if (theInput.ExecutedActions.Contains(ActionButton.Editor_A))
                {
                    // Decreasing the paint room id stops at 0 and plays a failure sound.
                    // Increasing it has no upper limit.
                    editmode_CurrentPaintRoomId--;
                    if (editmode_CurrentPaintRoomId < 0)
                    {
                        editmode_CurrentPaintRoomId = 0;
                        dmAudio.PlayUIFX("ui_failure");
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_decrease_01");
                    }
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Editor_D))
                {
                    editmode_CurrentPaintRoomId++;
                    dmAudio.PlayUIFX("ui_increase_01");
                }
            }
            else if(editmode_brushMode == LevelEditBrushType.objects)
            {
                // W and S move the object selection up and down. With Shift held they raise or
                // lower the champ rank of editor actors under the cursor instead. A and D turn
                // their trap facing.
                if (theInput.ExecutedActions.Contains(ActionButton.Editor_W))
                {
                    if(theInput.bShiftIsDown)
                    {
                        EditMode_AdjustChampRankOfObjectInTileAt(editmode_mouseLocInWorld, 1);
                        dmAudio.PlayUIFX("ui_increase_01");
                    }
                    else
                    {
                        editmode_iCurrentEditorObjectIndex--;
                        dmAudio.PlayUIFX("ui_decrease_01");
                    }
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Editor_S))
                {
                    if(theInput.bShiftIsDown)
                    {
                        EditMode_AdjustChampRankOfObjectInTileAt(editmode_mouseLocInWorld, -1);
                        dmAudio.PlayUIFX("ui_decrease_01");
                    }
                    else
                    {
                        editmode_iCurrentEditorObjectIndex++;
                        dmAudio.PlayUIFX("ui_increase_01");
                    }
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Editor_A))
                {
                    EditMode_ChangeTrapDirectionOfObjectInTileAt(editmode_mouseLocInWorld, -1);
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Editor_D))
                {
                    EditMode_ChangeTrapDirectionOfObjectInTileAt(editmode_mouseLocInWorld, 1);
                }

                // Clamp.
                if(editmode_iCurrentEditorObjectIndex < 0)
                {
                    editmode_iCurrentEditorObjectIndex = 0;
                }
                else if(editmode_iCurrentEditorObjectIndex >= editmode_iMaxEditorObjects)
                {
                    editmode_iCurrentEditorObjectIndex = editmode_iMaxEditorObjects - 1;
                }

                // The brush actor is re-matched by archetype name on every frame in object mode,
                // not just when the selection changes.
                foreach (dmActor editorActor in actorArchetypes.Values)
                {
                    if (editorActor.ArchetypeName == editmode_ListOfEditorObjects[editmode_iCurrentEditorObjectIndex])
                    {
                        editmode_currentLevelEditorActor = (dmLevelEditorActor)editorActor;
                    }
                }
            }
                        
            // Each arrow action moves the hero one tile by itself. All four are checked
            // separately, so two pressed in one frame give a diagonal step.
            if(theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                MoveActorToTile(dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y - 1, false);
            }

            if(theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                MoveActorToTile(dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y + 1, false);
            }

            if(theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                MoveActorToTile(dungeonMans, dungeonMans.Location.X + 1, dungeonMans.Location.Y, false);
            }

            if(theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                MoveActorToTile(dungeonMans, dungeonMans.Location.X - 1, dungeonMans.Location.Y, false);
            }
        }

        void EditMode_AdjustChampRankOfObjectInTileAt(LocValue location, int iDelta)
        {
            WorldTile iTile = theCurrentLevel.GetTile(location);
            if (iTile != null)
            {
                // The delta is applied to every editor actor on the tile, and other objects are
                // skipped.
                foreach (dmObject o in iTile.ContainedObjects())
                {
                    dmLevelEditorActor editorActor = o as dmLevelEditorActor;
                    if(editorActor != null)
                    {
                        editorActor.ChangeChampRank(iDelta);
                    }
                }
            }
        }

        void EditMode_ChangeTrapDirectionOfObjectInTileAt(LocValue location, int iDelta)
        {
            WorldTile iTile = theCurrentLevel.GetTile(location);
            if(iTile != null)
            {
                foreach(dmObject o in iTile.ContainedObjects())
                {
                    dmLevelEditorActor editorActor = o as dmLevelEditorActor;
                    if(editorActor != null)
                    {
                        // A sound plays for each editor actor turned, so a tile holding two of
                        // them plays two.
                        editorActor.ChangeTrapDirection(iDelta);

                        if (iDelta < 0)
                        {
                            dmAudio.PlayUIFX("ui_decrease_01");
                        }
                        else
                        {
                            dmAudio.PlayUIFX("ui_increase_01");
                        }
                    }
                }
            }
        }

        void EditMode_ChangeTileRoomIDToCurrent(LocValue location)
        {
            WorldTile iTile = theCurrentLevel.GetTile(location);
            if (iTile != null)
            {
                // The tile takes the current paint id as it is. No check is made against rooms the
                // level already knows.
                iTile.iOwningRoom = editmode_CurrentPaintRoomId;
            }
        }

        void EditMode_CloneTileRoomIDFrom(LocValue location)
        {
            WorldTile iTile = theCurrentLevel.GetTile(location);
            if (iTile != null)
            {
                // The picker clamps negative ids, which are drawn transparent, to 0. The brush
                // never holds a negative id, the same as the A-key clamp.
                editmode_CurrentPaintRoomId = iTile.iOwningRoom;
                if(editmode_CurrentPaintRoomId < 0)
                {
                    editmode_CurrentPaintRoomId = 0;
                }
            }
        }

        void EditMode_AddBrushObjectToTileAt(LocValue location)
        {
            WorldTile iTile = theCurrentLevel.GetTile(location);
            if (iTile != null)
            {
                // Check to see if it already contains this object. If it does, ignore (or later create code for variable number of objects).
                bool bIsNewObject = true;
                foreach (dmObject actor in iTile.ContainedObjects())
                {
                    if ( ((dmActor)actor).ArchetypeName == editmode_currentLevelEditorActor.ArchetypeName)
                    {
                        bIsNewObject = false;
                    }
                }

                if (bIsNewObject)
                {
                    dmActor newActor = SpawnActorFromArchetype(editmode_currentLevelEditorActor.ArchetypeName);
                    theCurrentLevel.AddObjectToTile(newActor, iTile);
                    dmAudio.PlayUIFX("ui_increase_02");
                }
            }
        }

        void EditMode_RemoveEditorObjectsFromTileAt(LocValue mouseLocInWorld)
        {
            WorldTile iTile = theCurrentLevel.GetTile(mouseLocInWorld);
            if (iTile != null)
            {
                List<dmActor> actorsToRemove = new List<dmActor>();
                // Normally only editor actors are removed. With Shift, every object except the
                // hero goes.
                bool bForceRemove = theInput.bShiftIsDown;
                foreach (dmActor actor in iTile.ContainedObjects())
                {
                    if ((bForceRemove && !(actor is dmHero)) || actor is dmLevelEditorActor)
                    {
                        // Actors are flagged and dropped from allActors during the scan, but
                        // removed from the tile's list only in the second loop, after enumeration
                        // of ContainedObjects is finished.
                        actor.bRemove = true;
                        allActors.Remove(actor);
                        actorsToRemove.Add(actor);
                    }
                }

                foreach (dmActor actorToRemove in actorsToRemove)
                {
                    iTile.RemoveObjectFromContainedList(actorToRemove);
                    dmAudio.PlayUIFX("ui_decrease_02");
                }
            }
        }

        public void EditMode_SaveLevel(string strSaveName)
        {
            // Saves go in a DungeonmansLevelEdit folder under the user's Personal folder, which is
            // created if it is missing.
            string levelDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + "DungeonmansLevelEdit";

            if (!Directory.Exists(levelDirectory))
            {
                Directory.CreateDirectory(levelDirectory);
            }

            // A null name reuses the current level name, and a given name becomes the current name
            // for later Ctrl+S saves.
            if (strSaveName == null)
            {
                strSaveName = editmode_strCurrentLevelName;
            }
            editmode_strCurrentLevelName = strSaveName;
            
            // With no name at all, the save warns in the console and log, shakes the camera and
            // writes nothing.
            if(string.IsNullOrEmpty(editmode_strCurrentLevelName))
            {
                dmAudio.PlayFX("magic_purple_impact", 0.0f);
                AddStringToConsole("^1Please use edit_savelevel followed by a level name to save as.^7");
                AddStringToLog("^1Please use edit_savelevel followed by a level name to save as.^7", null, false);
                camShakeTime += 0.5f;
                return;
            }

            // The level name is lowercased, and the loader lowercases it as well, so names
            // differing only in case map to the same file. The folder keeps its case.
            string saveName = levelDirectory + "\\" + strSaveName.ToLowerInvariant() + ".dmans";

            // FileMode.Create replaces any existing file. The layout is the int -2 header, width
            // and height, then for each tile in id order its terrain, owning room and object
            // count. Each object then has its length-prefixed archetype string, champ rank and
            // trap facing.
            FileStream fs = new FileStream(saveName, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fs);

            writer.Write((int)-2);
            writer.Write(theCurrentLevel.WorldSizeX);
            writer.Write(theCurrentLevel.WorldSizeY);

            for(int i = 0; i < theCurrentLevel.worldTileData.Length; i++)
            {
                WorldTile iTile = theCurrentLevel.GetTile(i);
                writer.Write((int)(iTile.iTerrain));
                writer.Write(iTile.iOwningRoom);

                List<string> objectArcs = new List<string>();
                // Two ints are stored per object in the order rank then facing, and the write loop
                // takes them back in that order with intCounter.
                List<int> editorIntValues = new List<int>();
                foreach(dmActor o in iTile.ContainedObjects())
                {
                    // Only dmLevelEditorActor objects are saved, so the hero and any other tile
                    // contents are left out of the file.
                    if(o is dmLevelEditorActor)
                    {
                        dmLevelEditorActor editorActor = o as dmLevelEditorActor;                        
                        objectArcs.Add(o.ArchetypeName);
                        editorIntValues.Add(editorActor.iChampRank);
                        editorIntValues.Add((int)editorActor.dirTrapFacing);
                    }
                }

                writer.Write(objectArcs.Count());
                if(objectArcs.Count() > 0)
                {
                    int intCounter = 0;
                    foreach (string arc in objectArcs)
                    {
                        writer.Write(arc);
                        writer.Write(editorIntValues[intCounter++]);
                        writer.Write(editorIntValues[intCounter++]);
                    }
                }
            }

            // The writer is closed before the copy below, so the backup copies a finished file.
            writer.Close();
            fs.Close();

            // A backup copy is named with the whole seconds since a fixed reference time, e.g.
            // "mylevel_123456789.dmans", and sits beside the main file. Each save keeps a
            // timestamped copy, and a second save within the same second overwrites it.
            DateTime tStartingDate = new DateTime(2014, 7, 31);
            DateTime tNow = DateTime.Now;
            Int64 currentTicks = tNow.Ticks - tStartingDate.Ticks;
            TimeSpan timeInEpic = new TimeSpan(currentTicks);
            int timeInSeconds = (int)timeInEpic.TotalSeconds;

            string tempTime = timeInSeconds.ToString();

            string saveNameTimeStamp = levelDirectory + "\\" + strSaveName.ToLowerInvariant() + "_" + tempTime + ".dmans";

            System.IO.File.Copy(saveName, saveNameTimeStamp, true);

            dmAudio.PlayUIFX("ui_confirm");
        }

        public void EditMode_ResortRooms(dmDungeonLevel level)
        {
            // The cast from theCurrentLevel gives null for any level that is not a dungeon, and
            // then only a failure message appears.
            if(level == null)
            {
                dmAudio.PlayUIFX("ui_failure");
                AddStringToConsole("Can only resort rooms in dungeon levels");
                AddStringToLog("^1Can only resort rooms in dungeon levels^7", null, false);
                return;
            }
            
            // The room count is reset before SortTilesIntoDynamicRooms recomputes the rooms, and
            // the tile room id overlay is turned on so the new grouping shows.
            level.iRoomCount = 0;
            level.SortTilesIntoDynamicRooms();
            bDebugShowTileRoomID = true;
            dmAudio.PlayUIFX("ui_increase_02");
        }

        public bool EditMode_LoadLevel(string strLoadName, wgWorldData level)
        {
            string saveName;
            
            try
            {
                // Looks first in the user's level folder, using the lowercased name the save
                // writes. If building that path throws, a rooted CraftedMaps path is used instead.
                saveName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + "DungeonmansLevelEdit" + "\\" + strLoadName.ToLowerInvariant() + ".dmans";
            }
            catch
            {
                saveName = "/Content/CraftedMaps" + "/" + strLoadName.ToLowerInvariant() + ".dmans";
            }

            // The user's level folder is tried first, then the shipped Content/CraftedMaps folder
            // relative to the working directory; false is returned only when neither exists. Only
            // the level name is lowercased, as the save does.
            if(!System.IO.File.Exists(saveName))
            {
                AddStringToConsole("No " + strLoadName + " in DungeonmansLevelEdit...");
                saveName = "Content/CraftedMaps" + "/" + strLoadName.ToLowerInvariant() + ".dmans";

                if(!System.IO.File.Exists(saveName))
                {
                    AddStringToConsole("and no " + strLoadName + " in Content/CraftedMaps");
                    return false;
                }                
            }

            // The loaded name becomes the current name, so a later Ctrl+S writes into the user's
            // folder under that name even when the map came from CraftedMaps.
            editmode_strCurrentLevelName = strLoadName;

            FileStream fs = new FileStream(saveName, FileMode.Open);

            int iFileVersion = 0;

            BinaryReader reader = new BinaryReader(fs);

            // A negative first int is a version header: -2 gives version 2, and the real width
            // follows. A positive first int is the width of a version-0 file. Version 2 or later
            // adds room ids, and version 1 or later adds rank and facing per object.
            int worldSizeX = reader.ReadInt32();

            // New version file?!?! 
            if (worldSizeX < 0)
            {
                iFileVersion = worldSizeX * -1;
                worldSizeX = reader.ReadInt32();
            }
            int worldSizeY = reader.ReadInt32();

            // The level is rebuilt at the stored size, then filled in the same tile id order the
            // save used.
            level.CreateNewFromLevelEditor(worldSizeX, worldSizeY);
            for(int i = 0; i < (worldSizeX*worldSizeY); i++)
            {
                WorldTile iTile = level.GetTile(i);

                iTile.iTerrain = (TerrainType)reader.ReadInt32();
                // The terrain is re-applied through its archetype so the tile takes that terrain's
                // archetype data, not just the enum value.
                level.ChangeTileToArchetype(ref iTile, iTile.iTerrain, true);

                if (iFileVersion >= 2)
                {
                    iTile.iOwningRoom = reader.ReadInt32();
                }

                int iObjects = reader.ReadInt32();
                if (iObjects > 0)
                {
                    for (int j = 0; j < iObjects; j++)
                    {
                        string strArcType = reader.ReadString();
                        // An archetype that doesn't spawn a dmLevelEditorActor is reported and not
                        // placed. Its rank and facing ints are still read, so the stream stays
                        // aligned for the next object.
                        dmLevelEditorActor newEditorActor = SpawnActorFromArchetype(strArcType) as dmLevelEditorActor;
                        if(newEditorActor == null)
                        {
                            AddStringToConsole("Warning! Couldn't load '" + strArcType + "', maybe you removed it?");
                        }
                        else
                        {
                            level.AddObjectToTile(newEditorActor, iTile);
                        }

                        if (iFileVersion >= 1)
                        {
                            int iChampRank = reader.ReadInt32();
                            CompassDirection dirTrapFacing = (CompassDirection)reader.ReadInt32();
                            if (newEditorActor != null)
                            {
                                newEditorActor.iChampRank = iChampRank;
                                newEditorActor.dirTrapFacing = dirTrapFacing;
                            }
                        }
                        if (newEditorActor != null)
                        {
                            // ChangeChampRank is called with 0 on each loaded actor after its
                            // saved values are set, and this happens for files of every version.
                            newEditorActor.ChangeChampRank(0);
                        }
                    }
                }
            }

            reader.Close();
            fs.Close();

            // Wall and floor variants are applied only to dungeon levels, after all tiles are
            // loaded. The Cymero render data and the render tiles are rebuilt after that.
            if (level is dmDungeonLevel)
            {
                (level as dmDungeonLevel).ApplyWallAndFloorVariants();
            }

            level.CreateCymeroRenderDataForTiles();
            level.GenerateRenderTiles();
            
            // The hero stays where it is if that location exists in the loaded map. Otherwise it
            // is moved to (3, 3).
            if (level.GetTile(dungeonMans.Location) != null)
            {
                MoveActorToTile(dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y, false);
            }
            else
            {
                MoveActorToTile(dungeonMans, 3, 3, false);
            }

            return true;
        }

        public dmSprite EditMode_GetBrushObjectSprite()
        {
            // Looks up the current brush actor's sprite by name, to draw under the cursor in
            // object mode.
            return theRenderer.GetSpriteByName(editmode_currentLevelEditorActor.spriteName);
        }

        public Color EditMode_GetCurrentRoomPaintTileColor()
        {
            // Uses the same id % 4 mapping as painted tiles, so the brush colour matches the tiles
            // it paints.
            return EditMode_GetColorForTileRoomId(editmode_CurrentPaintRoomId);
        }

        #endregion
    }
}
