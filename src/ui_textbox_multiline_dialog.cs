/*
 * Multiline variant of the text entry popup. It keeps the base input handling, callbacks and
 * cursor blink but draws a tall panel instead. The panel is 640 by 640, with the prompt at the
 * top, a dark inset area where the entry wraps across lines, and the two buttons along the bottom.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class ui_textbox_multiline_dialog : ui_textbox_dialog
    {

        public ui_textbox_multiline_dialog()
        {
            this.theGame = dmUtilities.theGame;
        }

        public override void Draw()
        {
            wg2DRenderer R = this.theGame.theRenderer;
            dmUIMouseFrameManager theUIFrames = this.theGame.theUIFrames;

            R.BeginSpriteBatch();
            R.SetActiveFont(R.fontNyala24);

            int textboxWidth = 640;
            int textboxHeight = 640;

            int textboxWidthInBlocks = textboxWidth / 32;
            int textboxHeightInBlocks = textboxHeight / 32;

            Vector2 vScreenCenter = new Vector2(R.fWindowXSize / 2.0f, R.fWindowYSize / 2.0f);
            // Both dimensions are 640, so the panel starts 320 left of and 320 above screen center
            // and is 20 tiles each way.
            Vector2 vTextboxStartPoint = new Vector2(vScreenCenter.X - textboxHeight / 2, vScreenCenter.Y - textboxWidth / 2);
            R.DrawLightBox((int)(vTextboxStartPoint.X), (int)(vTextboxStartPoint.Y), textboxHeightInBlocks, textboxWidthInBlocks);

            R.DrawStringCenteredMultiLine(this.strDialogText, new Vector2(vScreenCenter.X, vTextboxStartPoint.Y + 32), Color.White, -1, 400);

            // The inset begins 32 in and 96 down, below the prompt. It is two tiles narrower and
            // six tiles shorter than the panel, 18 by 14 tiles.
            R.DrawDarkBox((int)(vTextboxStartPoint.X + 32), (int)(vTextboxStartPoint.Y + 96), textboxHeightInBlocks - 2, textboxWidthInBlocks - 6);

            string charWithCursor = this.strCurrentMessage;
            if (this.fCursorBlinkTimer < 0.25f)
            {
                charWithCursor += '|';
            }

            // The wrapped text starts 16 and 24 inside the inset and wraps 48 short of the panel's
            // right edge.
            R.DrawWordWrappedString(charWithCursor, new Vector2(vTextboxStartPoint.X + 32 + 16, vTextboxStartPoint.Y + 96 + 24), (int)vTextboxStartPoint.X + textboxHeight - 48, false);

            // The field frame starts at the inset's corner, so hovering over the inset highlights
            // the text field.
            var textboxFrame = theUIFrames.AddFrame((int)(vTextboxStartPoint.X + 32), (int)(vTextboxStartPoint.Y + 96), textboxHeight, textboxWidth - 192, kTextboxDialogStackLevel + 1, "textbox_maintext");
            textboxFrame.RemoveIfFalse = (ui_mouseFrame frame) => { return bActivated; };
            if (theGame.theInput.IsActiveFrame(textboxFrame))
                currentField = ActiveField.textbox;

            ui_mouseFrame acceptFrame = null;
            ui_mouseFrame cancelFrame = null;

            //Cancel Button
            DrawButton(vTextboxStartPoint.X + 16.0f, vTextboxStartPoint.Y + textboxWidth - 88.0f, 256, 64, "Cancel", this.currentField == ActiveField.cancel_button, out cancelFrame);
            // Buttons sit 88 above the panel bottom, at 552 from its top, with the same horizontal
            // placement as in the base dialog.
            cancelFrame.RemoveIfFalse = (ui_mouseFrame frame) => { return bActivated; };
            cancelFrame.funcOnClick = (ui_mouseFrame frame, int button) => { return OnCancel(); };
            if (theGame.theInput.IsActiveFrame(cancelFrame))
                currentField = ActiveField.cancel_button;

            //Accept Button
            DrawButton(vTextboxStartPoint.X + 640 - 256 - 16, vTextboxStartPoint.Y + textboxWidth - 88.0f, 256, 64, "Submit", this.currentField == ActiveField.accept_button, out acceptFrame);
            acceptFrame.RemoveIfFalse = (ui_mouseFrame frame) => { return bActivated; };
            acceptFrame.funcOnClick = (ui_mouseFrame frame, int button) => { return OnSubmit(); };
            if (theGame.theInput.IsActiveFrame(acceptFrame))
                currentField = ActiveField.accept_button;

            R.EndSpriteBatch();
        }
    }
}
