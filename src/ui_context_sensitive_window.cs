/*
 * Shows a popup menu of text entries, each paired with an action, driven by keyboard, gamepad or
 * mouse. SetActive resets the position, entries and selection. AddMessageAndAction appends to two
 * parallel lists, so message i runs action i. Draw lays out the window once, then draws it and
 * registers click frames every frame. HandleInput moves the shared iSelectedValue, which mouse
 * hover in Draw also updates, and then runs or rejects the selected action.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class ui_context_sensitive_window
    {

        public bool bActive;
        public Vector2 vPosition;
        List<string> strMessages;
        List<ui_mouseFrame.UIActionFunction> actionFunctionList;
        /// <summary>
        /// This is true once the size has been measured and the position clamped for the current
        /// entries. SetActive clears it, so the next Draw measures again.
        /// </summary>
        bool bPositionAdjustedBasedOnContext = false;

        int iPxWidth;
        int iPxHeight;
        public dmItem mouseoveritem;
        int iSelectedValue;



        /// <summary>
        /// This must be called before AddMessageAndAction, because it creates the lists that method
        /// appends to.
        /// </summary>
        public void SetActive(Vector2 vPixelPositionTopLeft)
        {
            vPosition = vPixelPositionTopLeft;
            bPositionAdjustedBasedOnContext = false;
            strMessages = new List<string>();
            actionFunctionList = new List<ui_mouseFrame.UIActionFunction>();
            iSelectedValue = 0;
        }

        public void AddMessageAndAction(string strNewMessage, ui_mouseFrame.UIActionFunction newAction)
        {
            strMessages.Add(strNewMessage);
            actionFunctionList.Add(newAction);
        }

        private void GenerateWindowMeasurements()
        {
            if (bPositionAdjustedBasedOnContext)
            {
                return;
            }

            wg2DRenderer tr = dmUtilities.theGame.theRenderer;
            float fMaxTextLen = 0;

            //figure out how wide the contents are.
            tr.SetActiveFont(tr.fontNyala18);
            foreach (string strMessage in strMessages)
            {
                Vector2 thisMessageSize = tr.MeasureString(strMessage);
                if (thisMessageSize.X > fMaxTextLen)
                {
                    fMaxTextLen = thisMessageSize.X;
                }
            }

            // Width is the widest message plus 64 pixels, and height is 64 plus 22 per entry. With
            // a 100-pixel widest message and 3 entries, that gives 164 by 130.
            iPxWidth = ((int)fMaxTextLen + 64) * 32 / 32;
            iPxHeight = (64 + strMessages.Count * 22) * 32 / 32;

            // The window is pulled left or up so its far edge stays on screen: on a 1280-wide
            // window, X 1200 with width 164 becomes min(1200, 1116) = 1116.
            vPosition.X = Math.Min(vPosition.X, tr.fWindowXSize - iPxWidth);
            vPosition.Y = Math.Min(vPosition.Y, tr.fWindowYSize - iPxHeight);

            bPositionAdjustedBasedOnContext = true;
        }


        public bool HandleInput()
        {
            dmGame theGame = dmUtilities.theGame;
            dmInput theInput = theGame.theInput;
            int iSaveSelect = iSelectedValue;

            // Down is checked before Up, so if both arrive in one frame only Down moves the
            // selection. The clamp below keeps it inside the entry list.
            if (theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iSelectedValue++;
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iSelectedValue--;
            }
            if (iSelectedValue < 0) iSelectedValue = 0;
            if (iSelectedValue > strMessages.Count - 1) iSelectedValue = strMessages.Count - 1;

            if (iSaveSelect != iSelectedValue)
            {
                dmAudio.PlayUIFX("ui_click_01");
            }

            if (theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                theGame.CloseContextMenu();
                return false;
            }

            if (theInput.ExecutedActions.Contains(ActionButton.Enter) ||
                theInput.ExecutedActions.Contains(ActionButton.Select) ||
                theInput.ExecutedActions.Contains(ActionButton.ContextMenu_ViaGamepad))
            {
                //do the thing.
                ui_mouseFrame.UIActionFunction func = actionFunctionList[iSelectedValue];
                if (func != null)
                {
                    // Clearing the executed actions before the call means nothing later in this
                    // frame reacts to the same key press.
                    theInput.ExecutedActions.Clear();
                    func.Invoke(null, 0);
                    theGame.CloseContextMenu();
                    return true;
                }
                else
                {
                    // An entry without an action keeps the menu open and returns false.
                    dmAudio.PlayFX("ui_failure", 0);
                    return false;
                }
            }

            return false;
        }


        public void Draw()
        {
            if (!bPositionAdjustedBasedOnContext)
            {
                GenerateWindowMeasurements();
            }

            dmGame theGame = dmUtilities.theGame;
            wg2DRenderer tr = theGame.theRenderer;
            dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;

            tr.BeginSpriteBatch();
            tr.fForcedDrawSortValue = 1f;
            //click outside the window to cancel.
            theUIFrames.AddClickFrame(0, 0, (int)tr.fWindowXSize, (int)tr.fWindowYSize, 5, "context_dialog_backdrop", dmUICallbacks.GameHasContextMenuOpen).funcOnClick = dmUICallbacks.CloseContextMenu;

            // The box is sized in 32-pixel units by integer division, so 164 by 130 pixels becomes
            // a 5 by 4 box.
            tr.DrawParchmentBox((int)vPosition.X, (int)vPosition.Y, iPxWidth/32, iPxHeight/32);

            Vector2 vStringPosWithPadding = vPosition;
            vStringPosWithPadding.X += 16;
            vStringPosWithPadding.Y += 16;

            int iYOffMULT = 0;

            foreach (string strMessage in strMessages)
            {
                Vector2 vDrawAt = vStringPosWithPadding;
                vDrawAt.Y += iYOffMULT * 22;

                tr.DrawString(strMessage, vDrawAt, Color.White);
                // Line frames use stack level 6, above the backdrop's 5, and each is bound to the
                // action at the same index as its message.
                ui_mouseFrame clickFrame = theUIFrames.AddClickFrame((int)vDrawAt.X, (int)vDrawAt.Y, iPxWidth, 20, 
                    6, "context_frame_" + iYOffMULT.ToString(), dmUICallbacks.GameHasContextMenuOpen);
                clickFrame.funcOnClick = actionFunctionList[iYOffMULT];

                // Hovering a line makes it the selection, so mouse and keyboard share one
                // highlighted entry.
                if (theGame.theInput.IsActiveFrame(clickFrame))
                {
                    iSelectedValue = iYOffMULT;
                }

                iYOffMULT++;
            }

            Vector2 arrowPos = new Vector2(vStringPosWithPadding.X, vStringPosWithPadding.Y + 22 * iSelectedValue);
            tr.DrawSelectSword(arrowPos, true);
            // Only entries with an action are redrawn in yellow over the white text, while the
            // sword marker is drawn for any selection.
            if (actionFunctionList[iSelectedValue] != null)
            {
                tr.DrawString(strMessages[iSelectedValue], arrowPos, EvlatroColor.Yellow);
            }

            tr.EndSpriteBatch();
        }
    }
}
