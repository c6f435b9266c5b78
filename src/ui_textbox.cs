/*
 * Provides a single-line text entry box drawn on parchment. Update registers a click frame each
 * frame, and clicking that frame makes this box the input's active textbox and marks it selected.
 * HandleInput applies backspace, submit, close and typed characters to the text within maxLength.
 * Draw renders the text centred with a blinking cursor while the box is selected. The text
 * position is derived from the rectangle and a per-font vertical offset, and is recomputed
 * whenever either changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace DungeonMans
{
    public class ui_textbox
    {
        private int iMaxTextLength = 255;
        private string strTextboxName;
        private bool bHidden;
        public bool bSelected;

        public bool Hidden { get { return bHidden; } }

        private string strCurrentText;

        public int maxLength { get { return iMaxTextLength; } set { iMaxTextLength = value; } }
        /// <summary>
        /// The setter truncates to maxLength. With a maximum of 5, "abcdefg" is stored as "abcde".
        /// Changing maxLength later does not trim text that is already stored.
        /// </summary>
        public string text { get { return strCurrentText; } set { if (value.Length >= iMaxTextLength) { strCurrentText = value.Substring(0, iMaxTextLength); } else { strCurrentText = value; } } }

        private Rectangle rectPosition;
        private Vector2 vTextCenter;
        public ui_mouseFrame frame;
        private EvlatroSpriteFont font;
        private Color drawColor;

        public System.Action FuncOnSubmitText;

        private Dictionary<EvlatroSpriteFont, int> dictFontOffsets;

        private float fCursorBlinkTimer;
            
        public ui_textbox(string strName)
        {
            InitOffsets();
            rectPosition = new Rectangle(0, 0, 0, 0);
            vTextCenter = new Vector2(0, 0);
            strTextboxName = strName;
        }

        /// <summary>
        /// The centre set here has no font offset. SetFont or SetRectangle applies that offset.
        /// </summary>
        public ui_textbox(string strName, Rectangle rect)
        {
            InitOffsets();
            rectPosition = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
            vTextCenter = new Vector2(rectPosition.Center.X, rectPosition.Center.Y);
            strTextboxName = strName;
        }

        /// <summary>
        /// Each font maps to the number of pixels the text anchor is lifted above the rectangle's
        /// centre. Fonts missing from the table get an offset of 0 in SetFont.
        /// </summary>
        private void InitOffsets()
        {
            wg2DRenderer tr = dmUtilities.theGame.theRenderer;

            dictFontOffsets = new Dictionary<EvlatroSpriteFont, int>();
            dictFontOffsets[tr.fontNyala18] = 16;
            dictFontOffsets[tr.fontNyala24] = 20;
            dictFontOffsets[tr.fontNyala30] = 26;
            dictFontOffsets[tr.fontNyala48] = 28;

            font = tr.fontNyala18;
        }

        public void SetRectangle(Rectangle newRect)
        {
            rectPosition = new Rectangle(newRect.X, newRect.Y, newRect.Width, newRect.Height);
            // Reapplies the current font so the text centre follows the new rectangle, including
            // its offset.
            SetFont(font);
        }

        public void SetFont(EvlatroSpriteFont newFont)
        {
            wg2DRenderer tr = dmUtilities.theGame.theRenderer;

            int offsetAmount = 0;
            dictFontOffsets.TryGetValue(newFont, out offsetAmount);
            font = newFont;

            vTextCenter = new Vector2(rectPosition.Center.X, rectPosition.Center.Y - offsetAmount);
        }

        public void SetFont(EvlatroSpriteFont newFont, Color newColor)
        {
            SetFont(newFont);
            drawColor = newColor;
        }

        public void SetColor(Color newColor)
        {
            drawColor = newColor;
        }

        /// <summary>
        /// Must be called every frame to keep the click frame registered. The frame is removed when
        /// removeIfFalse reports false.
        /// </summary>
        public ui_mouseFrame Update(dmUIMouseFrameManager ui, int iStackLevel, ui_mouseFrame.UiFrameRemoveCheck removeIfFalse)
        {
            frame = ui.AddClickFrame(rectPosition, iStackLevel, "textbox_frame_" + strTextboxName, removeIfFalse);
            frame.funcOnClick = FuncOnClick;
            return frame;
        }

        object FuncOnClick(ui_mouseFrame frame, int iButton)
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.theInput.activeTextbox = this;
            dmAudio.PlayUIFX("ui_click_01");

            bSelected = true;

            return null;
        }

        public void Draw(wg2DRenderer tr)
        {
            tr.SetActiveFont(font);

            // The timer wraps every 0.5 s and the cursor shows only in the first 0.25 s of each
            // wrap, so it blinks twice a second. For example, an accumulated 0.55 wraps to 0.05
            // and the cursor shows.
            fCursorBlinkTimer += (float)dmUtilities.theGame.RenderUpdateFrameDeltaTime;

            if (fCursorBlinkTimer > 0.5f)
            {
                fCursorBlinkTimer -= 0.5f;
            }

            tr.DrawParchmentTextBox(rectPosition, bSelected);

            string toDraw = strCurrentText;
            if (fCursorBlinkTimer < 0.25f && bSelected)
            {
                toDraw += "|";
            }

            tr.DrawStringCentered(toDraw, vTextCenter, drawColor);
        }

        public void HandleInput()
        {
            dmGame theGame = dmUtilities.theGame;
            // Text is null until first set, so it is normalised before any Length or
            // concatenation.
            if (strCurrentText == null)
            {
                strCurrentText = "";
            }

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Backspace) && strCurrentText.Length > 0)
            {
                strCurrentText = strCurrentText.Substring(0, strCurrentText.Length - 1);
                dmAudio.PlayUIFX("textbox_remove");
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
            {
                // Clearing the executed actions stops the submit key from also being handled
                // elsewhere this frame. FuncOnSubmitText must be assigned, because it is called
                // without a check.
                theGame.theInput.ExecutedActions.Clear();

                FuncOnSubmitText();
                return;
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                // Close releases the keyboard focus and deselects the box, but keeps the text.
                theGame.theInput.activeTextbox = null;
                bSelected = false;
                return;
            }

            // Text coming back from the clipboard is appended and cut to maxLength. Otherwise at
            // most one typed character is added, and only while there is room; a full box plays
            // the failure sound instead.
            string inTxt = GetPasteFromClipboard();
            if (inTxt != null)
            {
                strCurrentText += inTxt;

                if (strCurrentText.Length > iMaxTextLength)
                {
                    strCurrentText = strCurrentText.Substring(0, iMaxTextLength);
                }
            }
            else
            {
                char ch = theGame.theInput.GetSingleCharacter();

                if (ch != '\0')
                {
                    if (strCurrentText.Length < iMaxTextLength)
                    {
                        strCurrentText += ch.ToString();
                        dmAudio.PlayUIFX("textbox_add");
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_failure");
                    }
                }
            }

            // Runs on every call and always uses the 18-point font's character set, whichever font
            // the box draws with.
            strCurrentText = theGame.theRenderer.fontNyala18.ReplaceMissingCharsWithDefaults(strCurrentText);
        }

        public string GetPasteFromClipboard()
        {
            dmInput input = dmUtilities.theGame.theInput;
            KeyboardState k = input.GetKeyState();
            if (k.GetPressedKeys().Contains(Keys.LeftControl) || k.GetPressedKeys().Contains(Keys.RightControl))
            {
                if (dmUtilities.theGame.theInput.KeyPressedList.Contains<Keys>(Keys.V))
                {
                    Thread thread = new Thread(() =>
                    {
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join();

                    string strReturnString = null;
                    if (!String.IsNullOrEmpty(strReturnString))
                    {
                        dmAudio.PlayFX("poof_appear");
                    }
                    return null;
                }
            }
            return null;
        }
    }
}
