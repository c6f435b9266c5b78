/*
 * Single-line text entry popup. Activate sets the prompt and the starting text, and HandleInput
 * edits the text and turns the Close and Enter actions into cancel and submit. Update drives the
 * cursor blink, and Draw lays out the box and registers mouse frames for the field and both
 * buttons. Submit and cancel pass the current text to callbacks supplied by the caller, and each
 * callback's return value decides whether the popup closes. Every frame Draw registers is removed
 * once the popup is inactive.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class ui_textbox_dialog
    {
        /// <summary>
        /// Stack level for the button frames; the text field frame sits one level above it. Draw
        /// also passes this value as the light box width in tiles.
        /// </summary>
        protected const int kTextboxDialogStackLevel = 20;
        protected dmGame theGame;
        protected string strCurrentMessage;
        protected string strDialogText;
        /// <summary>
        /// Both callbacks must be assigned before submit or cancel can run; returning true closes
        /// the dialog.
        /// </summary>
        public Func<string, bool> funcOnSubmit;
        public Func<string, bool> funcOnCancel;
        protected bool bActivated;

        protected enum ActiveField
        {
            textbox = 0,
            accept_button,
            cancel_button
        }

        /// <summary>
        /// Which field is highlighted. Draw sets it from mouse hover, and Activate resets it to the
        /// text field.
        /// </summary>
        protected ActiveField currentField;

        /// <summary>
        /// Cycles from 0 up to 0.5 in Update; Draw shows the cursor during the first 0.25 of each
        /// cycle.
        /// </summary>
        protected float fCursorBlinkTimer;

        public ui_textbox_dialog()
        {
            this.theGame = dmUtilities.theGame;
        }

        public void Activate(string dialogText, string defaultText)
        {
            this.strDialogText = dialogText;
            this.strCurrentMessage = defaultText;
            this.bActivated = true;
            this.currentField = ActiveField.textbox;
        }

        public void Deactivate()
        {
            this.bActivated = false;

        }

        public bool IsActive()
        {
            return this.bActivated;
        }

        public void Update()
        {
            this.fCursorBlinkTimer += (float)theGame.GameUpdateFrameDeltaTime;
            // Subtracts instead of zeroing so leftover frame time carries into the next cycle; for
            // example, 0.52 becomes 0.02.
            if (this.fCursorBlinkTimer >= 0.5f)
            {
                this.fCursorBlinkTimer -= 0.5f;
            }
        }


        public void HandleInput()
        {
            // Typing is applied before the action checks, so the text passed to the callbacks
            // includes this frame's edits.
            dmUtilities.UpdateStringViaPlayerInput(ref this.strCurrentMessage);

            List<ActionButton> lstActionButtons = this.theGame.theInput.ExecutedActions;
            // Close is handled first. Clearing the list also drops any Enter from the same frame,
            // so cancel wins over submit. No later handler sees the consumed action.
            if (lstActionButtons.Contains(ActionButton.Close))
            {
                lstActionButtons.Clear();
                OnCancel();
            }

            if (lstActionButtons.Contains(ActionButton.Enter))
            {
                lstActionButtons.Clear();
                OnSubmit();
            }
        }

        public object OnSubmit()
        {
            bool deactivate = this.funcOnSubmit(this.strCurrentMessage);
            if (deactivate)
                this.Deactivate();

            return null;
        }

        public object OnCancel()
        {
            bool deactivate = this.funcOnCancel(this.strCurrentMessage);
            if (deactivate)
                this.Deactivate();
            return null;
        }

        public virtual void Draw()
        {
            wg2DRenderer R = this.theGame.theRenderer;
            dmUIMouseFrameManager theUIFrames = this.theGame.theUIFrames;

            R.BeginSpriteBatch();
            R.SetActiveFont(R.fontNyala24);

            Vector2 vScreenCenter = new Vector2(R.fWindowXSize / 2.0f, R.fWindowYSize / 2.0f);
            // The box is 640 wide and centered horizontally, with its top 128 above screen center.
            // Its 20 by 8 tiles of 32 pixels give 640 by 256.
            Vector2 vTextboxStartPoint = new Vector2(vScreenCenter.X - 320, vScreenCenter.Y - 128);
            R.DrawLightBox((int)vTextboxStartPoint.X, (int)vTextboxStartPoint.Y, kTextboxDialogStackLevel, 8);

            R.DrawStringCenteredMultiLine(this.strDialogText, new Vector2(vScreenCenter.X, vTextboxStartPoint.Y + 32), Color.White, -1, 400);

            // Underline for the entry text, 32 in from each side of the box and 32 below center.
            R.DrawLine((int)vTextboxStartPoint.X + 32, (int)vScreenCenter.Y + 32, (int)vTextboxStartPoint.X + 640 - 32, (int)vScreenCenter.Y + 32, 2, Color.DarkBlue);

            string charWithCursor = this.strCurrentMessage;
            if (this.fCursorBlinkTimer < 0.25f)
            {
                charWithCursor += '|';
            }

            R.DrawStringCentered(charWithCursor, new Vector2(vScreenCenter.X, vScreenCenter.Y), Color.White);

            // The text field frame sits one stack level above the buttons and covers 64 pixels
            // around the entry line.
            var textboxFrame = theUIFrames.AddFrame((int)(vTextboxStartPoint.X + 32), (int)(vScreenCenter.Y - 32), 640 - 32, 64, kTextboxDialogStackLevel + 1, "textbox_maintext");
            textboxFrame.RemoveIfFalse = (ui_mouseFrame frame) => { return bActivated; };
            if (theGame.theInput.IsActiveFrame(textboxFrame))
                currentField = ActiveField.textbox;

            ui_mouseFrame acceptFrame = null;
            ui_mouseFrame cancelFrame = null;

            //Cancel Button
            DrawButton(vTextboxStartPoint.X + 16.0f, vTextboxStartPoint.Y + 176.0f, 256, 64, "Cancel", this.currentField == ActiveField.cancel_button, out cancelFrame);
            // Cancel sits 16 in from the left edge and 176 below the box top; submit mirrors it at
            // 368 in (640 - 256 - 16). Clicking either button takes the same path as the keyboard
            // action.
            cancelFrame.RemoveIfFalse = (ui_mouseFrame frame) => { return bActivated; };
            cancelFrame.funcOnClick = (ui_mouseFrame frame, int button) => { return OnCancel(); };
            if (theGame.theInput.IsActiveFrame(cancelFrame))
                currentField = ActiveField.cancel_button;

            //Accept Button
            DrawButton(vTextboxStartPoint.X + 640 - 256 - 16, vTextboxStartPoint.Y + 176.0f, 256, 64, "Submit", this.currentField == ActiveField.accept_button, out acceptFrame);
            acceptFrame.RemoveIfFalse = (ui_mouseFrame frame) => { return bActivated; };
            acceptFrame.funcOnClick = (ui_mouseFrame frame, int button) => { return OnSubmit(); };
            if (theGame.theInput.IsActiveFrame(acceptFrame))
                currentField = ActiveField.accept_button;

            R.EndSpriteBatch();
        }

        /// <summary>
        /// Draws a box of width/32 by height/32 tiles with a centered label, highlighted when
        /// selected. It returns the button's mouse frame at the base stack level, named after the
        /// label.
        /// </summary>
        protected virtual void DrawButton(float x, float y, float width, float height, string text, bool bSelected, out ui_mouseFrame frame)
        {
            wg2DRenderer R = this.theGame.theRenderer;
            dmUIMouseFrameManager theUIFrames = this.theGame.theUIFrames;

            Color textColor = bSelected ? R.GetLegendaryTextColor(Color.White) : Color.White;

            Vector2 textPosition = new Vector2(x + width / 2.0f, y + height / 2.0f - 16);

            R.DrawLightBox((int)x, (int)y, (int)width / 32, (int)height / 32);
            R.DrawStringCentered(text, textPosition, textColor);

            frame = theUIFrames.AddFrame((int)x, (int)y, (int)width, (int)height, kTextboxDialogStackLevel, "txtbox_" + text);
        }
    }
}
