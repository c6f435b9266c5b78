/*
 * Draws a vertical list of arbitrary objects as stacked boxes and moves a selection through it
 * with keys, gamepad, mouse wheel and hover. Callers fill dataObjects and set the callbacks:
 * actionDrawObject paints each visible entry and actionOnSelect fires on select or enter.
 * actionOnCancel or actionOnClosed fire before bShouldCloseMe is raised. Each Draw registers a
 * mouse frame per visible row and records the hovered row. The next HandleInput adopts that row,
 * applies key moves, and may ask the next Draw to warp the mouse onto the new selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    ///  The scroll box widget is similar to most of the other scroll boxes.
    /// The implementation is the same, but the arguments passed might
    /// be slightly different. We are trying to reduce the amount of similiar
    /// code tight to specific widgets.
    /// </summary>
    
    public class ui_scrollbox
    {
        //  ====  Action Delegates  ==== //
        public Action<object, ui_scrollbox, Vector2, bool> actionDrawObject;
        /// <summary>
        /// Receives the chosen object, its index and this box.
        /// </summary>
        public Action<object, int, ui_scrollbox> actionOnSelect;
        public Action actionOnCancel;
        public Action actionOnClosed;







        public List<Object> dataObjects = new List<object>();
        public Vector2 topLeftPositionPx;
        /// <summary>
        /// Box sizes are in 32-pixel units, so a value of 4 is 128 pixels.
        /// </summary>
        public Vector2 boxSizeUnselectedInUnits;
        public Vector2 boxSizeSelectedInUnits;
        private Object selectedDataObject;
        public int spaceBetweenBoxesPx;
        /// <summary>
        /// Index into dataObjects of the selected entry, clamped to 0..Count-1 by
        /// UpdateSelectedBox.
        /// </summary>
        public int idxCurrentBox;
        /// <summary>
        /// Index of the first visible entry; Draw adjusts it to keep the selection in view.
        /// </summary>
        public int iTopBoxIdx;
        public int maxBoxesToDisplay;
        public bool bIsFocused;
        public bool bFullScreenSoloOnlyMe = true;
        public bool bShouldCloseMe;
        /// <summary>
        /// Data index hovered by the mouse during the last Draw, or -1 once HandleInput has used
        /// it.
        /// </summary>
        private int lastFrameIdxSelectedViaMouse;
        private ui_mouseFrame lastSelectedFrame = null;
        /// <summary>
        /// Set by HandleInput when input moved the selection, so the next Draw moves the mouse onto
        /// the selected box. It is cleared at the start of each HandleInput.
        /// </summary>
        private bool bSetMousePositionToCenterOfSelectedBoxNextFrame;
        public string titleMessage;

        public bool bCreateDragAndDropBoxes;


        public bool bDrawParchmentBoxesForEveryItem = true;
        /// <summary>
        /// Row size in pixels, used for layout and mouse frames when parchment boxes are off.
        /// </summary>
        public Vector2 itemSizeIfNotParchmentBoxes = new Vector2(128, 24);
        public bool bSnapMouseToBoxOnMovement = true;


        /// <summary>
        /// Recomputes the scroll window, paints the visible rows, registers their mouse frames, and
        /// stores the selected object that GetSelectedDataObject returns.
        /// </summary>
        public void Draw(wg2DRenderer tr)
        {
            dmUIMouseFrameManager frameManager = dmUtilities.theGame.theUIFrames;

            // In solo mode this call opens and closes its own sprite batch. It blocks the whole
            // screen with a frame on layer 10, a lower number than the row frames on 12, which is
            // removed once bShouldCloseMe is set.
            if (this.bFullScreenSoloOnlyMe == true)
            {
                tr.BeginSpriteBatch();

                // dim the background to give dialog prominence
                tr.DimScreen();

                // frame it up to prevent mouse click-throughs
                ui_mouseFrame okayFrame = frameManager.AddFrame(0, 0, (int)tr.fWindowXSize, (int)tr.fWindowYSize, 10, "screenblocker");
                okayFrame.RemoveIfTrue = (ui_mouseFrame frame) =>
                {
                    return this.bShouldCloseMe;
                };
            }

            if (String.IsNullOrEmpty(this.titleMessage) == false)
            {
                // The title offset is added to the stored position for the rows and taken off
                // again before the title is drawn, so it doesn't build up across frames.
                this.topLeftPositionPx.Y += 48.0f;
            }

            // bump the scrollbox display down a notch if there's a caption
            // thing.


            // slide the scrollbox draw offset based the selected index
            if (this.idxCurrentBox < this.iTopBoxIdx) { this.iTopBoxIdx = this.idxCurrentBox; }
            // Keeps the selection off the last visible row. With maxBoxesToDisplay 8 and top 0,
            // selecting 6 leaves top at 0. Selecting 7 moves top to 1, so it still sits on row 6.
            if (this.idxCurrentBox >= iTopBoxIdx + (maxBoxesToDisplay - 2)) { this.iTopBoxIdx = this.idxCurrentBox - maxBoxesToDisplay + 2; }
            if (this.iTopBoxIdx < 0) { this.iTopBoxIdx = 0; }
            // With no entries this keeps the top at 0; entry 0 is then past the end and the loop
            // stops right away.
            if (this.iTopBoxIdx >= this.dataObjects.Count) { this.iTopBoxIdx = Math.Max(0, this.dataObjects.Count - 1); }

            int idxTopDataObject = this.iTopBoxIdx;




            for (int i = 0; i < this.maxBoxesToDisplay; i++)
            {
                int idxDataObject = i + idxTopDataObject;

                if (idxDataObject >= this.dataObjects.Count)
                {
                    // we're done! no more boxes for you
                    break;
                }

                // what's my y offset?
                int iOffsetPxY = 0;


                if (this.bDrawParchmentBoxesForEveryItem)
                {
                    // Row pitch is the gap plus the box height in pixels; with a gap of 8 and a
                    // height of 2 units, rows sit 72 pixels apart.
                    iOffsetPxY = (int)(i * (this.spaceBetweenBoxesPx + (this.boxSizeUnselectedInUnits.Y * 32)));
                }
                else
                {
                    iOffsetPxY = i * (this.spaceBetweenBoxesPx + (int)this.itemSizeIfNotParchmentBoxes.Y);
                }




                bool bIsSelected = this.idxCurrentBox == idxTopDataObject + i;

                if (this.bDrawParchmentBoxesForEveryItem)
                {

                    // draw the representative background for the scrollbox.
                    if (bIsSelected == true)
                    {
                        // The selected box is drawn 32 pixels up and left of its slot at the
                        // selected size, so it can extend past the slot.
                        tr.DrawLightBox(
                            (int)this.topLeftPositionPx.X - 32,
                            (int)this.topLeftPositionPx.Y - 32 + iOffsetPxY,
                            (int)this.boxSizeSelectedInUnits.X,
                            (int)this.boxSizeSelectedInUnits.Y);
                    }
                    else
                    {
                        tr.DrawParchmentBox(
                            (int)this.topLeftPositionPx.X,
                            (int)this.topLeftPositionPx.Y + iOffsetPxY,
                            (int)this.boxSizeUnselectedInUnits.X,
                            (int)this.boxSizeUnselectedInUnits.Y);
                    }
                }

                // offsets so the icon is always in the correct spot
                Vector2 vTopLeftOfData = new Vector2(topLeftPositionPx.X + 16, topLeftPositionPx.Y + iOffsetPxY + 16);
                // Without parchment boxes the data starts at the row's own corner, dropping the
                // 16-pixel inset.
                if (!this.bDrawParchmentBoxesForEveryItem)
                {
                    vTopLeftOfData.X -= 16;
                    vTopLeftOfData.Y -= 16;
                }


                if (idxDataObject < this.dataObjects.Count)
                {
                    this.actionDrawObject(this.dataObjects[idxDataObject], this, vTopLeftOfData, bIsSelected);

                    // if the mastery is selected, store a reference to it.
                    if (bIsSelected == true)
                    {
                        // Kept for GetSelectedDataObject, so that value only updates when the
                        // selected row is drawn.
                        this.selectedDataObject = this.dataObjects[idxDataObject];

                    }
                }
                Vector2 vTopLeftPx;
                vTopLeftPx = new Vector2(this.topLeftPositionPx.X, this.topLeftPositionPx.Y + iOffsetPxY);
                
                // Mouse frames use the unselected size for every row, including the selected one.
                Vector2 vFrameBoxSize = this.bDrawParchmentBoxesForEveryItem ? new Vector2(this.boxSizeUnselectedInUnits.X * 32, this.boxSizeUnselectedInUnits.Y * 32) : this.itemSizeIfNotParchmentBoxes;
                ui_mouseFrame colorFrame;

                if (bCreateDragAndDropBoxes)
                {
                    colorFrame =
                        frameManager.AddFrame(
                            (int)vTopLeftPx.X, (int)vTopLeftPx.Y, (int)vFrameBoxSize.X, (int)vFrameBoxSize.Y, 12, "scrollbox_frame_" + i.ToString(), true);

                    ui_mouseFrame_DragAndDrop ddFrame = colorFrame as ui_mouseFrame_DragAndDrop;
                    if (idxDataObject >= 0 && idxDataObject < dataObjects.Count)
                    {
                        // Entries that aren't IHotbarable become null through the as cast.
                        ddFrame.SetContainedHotbarable(this.dataObjects[idxDataObject] as IHotbarable);
                    }
                    else
                    {
                        ddFrame.SetContainedHotbarable(null);
                    }

                    ddFrame.RemoveIfFalse = (ui_mouseFrame frame) =>
                            {
                                return !this.bShouldCloseMe;
                            };
                }
                else
                {
                    colorFrame =
                        frameManager.AddClickFrame(
                            (int)vTopLeftPx.X, (int)vTopLeftPx.Y, (int)vFrameBoxSize.X, (int)vFrameBoxSize.Y, 12, "scrollbox_frame_" + i.ToString(),
                            (ui_mouseFrame frame) =>
                            {
                                return !this.bShouldCloseMe;
                            });
                }

                // While a warp is pending, hover is not read, so the row under the old mouse
                // position can't pull the selection back.
                if (this.bSetMousePositionToCenterOfSelectedBoxNextFrame)
                {
                    if (bIsSelected)
                    {
                        // units*16 is half the box in pixels, measured from the slot corner, not
                        // from the shifted corner the light box is drawn at.
                        int iNewMouseX = (int)(this.topLeftPositionPx.X + (this.boxSizeSelectedInUnits.X * 16));
                        int iNewMouseY = (int)(this.topLeftPositionPx.Y + iOffsetPxY + (this.boxSizeSelectedInUnits.Y * 16));
                        dmUtilities.theGame.theInput.SetMousePositionPx(iNewMouseX, iNewMouseY);
                    }
                }
                else
                {
                    if (dmUtilities.theGame.theInput.IsActiveFrame(colorFrame))
                    {
                        if (colorFrame != this.lastSelectedFrame)
                        {
                            this.lastFrameIdxSelectedViaMouse = idxDataObject;
                            this.lastSelectedFrame = colorFrame;
                        }
                    }
                }
            }

            // unoffset the title so other overlays work the way they're supposed to
            if (String.IsNullOrEmpty(this.titleMessage) == false)
            {
                this.topLeftPositionPx.Y -= 48.0f;

                tr.SetActiveFont(tr.fontNyala30);
                tr.DrawStringCentered(titleMessage, new Vector2(tr.fWindowXSize * 0.5f, this.topLeftPositionPx.Y), Color.White);
                tr.SetActiveFont(tr.fontNyala18);
            }

            if (this.bFullScreenSoloOnlyMe == true)
            {
                tr.EndSpriteBatch();
            }
        }

        /// <summary>
        /// Runs each frame after Draw. It adopts the hover index Draw recorded and resets it to -1
        /// at the end.
        /// </summary>
        public void HandleInput()
        {
            this.bSetMousePositionToCenterOfSelectedBoxNextFrame = false;

            // make the mouse work
            if (this.lastFrameIdxSelectedViaMouse > -1)
            {
                // Hover replaces the stored selection first; key and wheel moves then apply on top
                // of it.
                this.idxCurrentBox = this.lastFrameIdxSelectedViaMouse;
            }

            // store the current box.

            int idxStoredPriorCurrentBox = this.idxCurrentBox;
            // With an empty list the maximum is -1, and the clamp then lands on 0.
            this.UpdateSelectedBox(this.dataObjects.Count - 1, ref this.idxCurrentBox);



            // Close takes precedence: the cancel callback runs and the empty-list check is skipped
            // for this call.
            if (dmUtilities.theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                if (this.actionOnCancel != null)
                {
                    this.actionOnCancel();
                }
                this.bShouldCloseMe = true;

            }
            else if (this.dataObjects.Count == 0)
            {
                // An empty list closes itself through actionOnClosed without any user input.
                if (this.actionOnClosed != null)
                {
                    this.actionOnClosed();
                }
                this.bShouldCloseMe = true;
            }

            // The prior index was taken after hover adoption, so only key, wheel or gamepad moves
            // ask for the mouse warp.
            if (idxStoredPriorCurrentBox != this.idxCurrentBox && this.bSnapMouseToBoxOnMovement == true)
            {
                this.bSetMousePositionToCenterOfSelectedBoxNextFrame = true;
            }


            this.lastFrameIdxSelectedViaMouse = -1;
        }


        /// <summary>
        /// Updates the selected box index, and sets related variables, based on mouse and keyboard actions
        /// defined in the game.
        /// </summary>
        private void UpdateSelectedBox(int maxValue, ref int currentValue)
        {
            // Up, Down and gamepad targets step by one. With snapping on, a wheel notch also steps
            // by one; with it off, the wheel steps by five. Opposite inputs in the same call
            // cancel out.
            int iPriorBoxIndex = currentValue;

            //
            // Box selection changes
            //
            dmInput input = dmUtilities.theGame.theInput;

            // UP
            bool hasMouseWheelUp = input.ExecutedActions.Contains(ActionButton.MouseWheel_Up);
            bool hasMouseWheelDown = input.ExecutedActions.Contains(ActionButton.MouseWheel_Down);

            if (input.ExecutedActions.Contains(ActionButton.Up) ||
                    (this.bSnapMouseToBoxOnMovement == true && hasMouseWheelUp is true) ||
                    input.ExecutedActions.Contains(ActionButton.GamepadTargetUp))
            {
                // UP
                currentValue -= 1;
            }

            if (input.ExecutedActions.Contains(ActionButton.Down) ||
                (this.bSnapMouseToBoxOnMovement == true && hasMouseWheelDown == true) ||
                input.ExecutedActions.Contains(ActionButton.GamepadTargetDown))
            {
                // DOWN
                currentValue += 1;
            }

            if (this.bSnapMouseToBoxOnMovement is false)
            {
                // MOUSE WHEEL unsnapped
                if (hasMouseWheelUp is true)
                {
                    currentValue -= 5;
                }
                if (hasMouseWheelDown is true)
                {
                    currentValue += 5;
                }
            }

            // CLAMP OVERSHOOTS
            if (currentValue > maxValue)
            {
                // Overshoot clamps rather than wraps: at index 2 of 4 entries, an unsnapped
                // wheel-down gives 7, clamped to 3.
                currentValue = maxValue;
            }
            if (currentValue < 0)
            {
                currentValue = 0;
            }

            // validate your choice
            if (this.dataObjects.Count > 0 &&
                (input.ExecutedActions.Contains(ActionButton.Select) || input.ExecutedActions.Contains(ActionButton.Enter)))
            {
                // Fires with the clamped index, so it names an existing entry whenever the list is
                // non-empty.
                this.actionOnSelect(this.dataObjects[currentValue], currentValue, this);
            }

            // feedback noise
            if (iPriorBoxIndex != currentValue)
            {
                // The click plays only when the clamped index moved, so pressing Up at the top is
                // silent.
                dmAudio.PlayUIFX("ui_click_01");
            }
        }

        /// <summary>
        /// Returns what the last Draw recorded, which is null before any row has been drawn as
        /// selected.
        /// </summary>
        public Object GetSelectedDataObject()
        {
            return this.selectedDataObject;
        }

        /// <summary>
        /// Raising the flag lets the frame predicates that read bShouldCloseMe remove their frames.
        /// </summary>
        public void CleanupForClose()
        {
            this.bShouldCloseMe = true;
        }

    }
}
