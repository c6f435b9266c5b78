/*
 * Draws a tooltip near a screen location for whatever the mouse frame under the cursor supplies.
 * Each draw first syncs the payload with the active frame. It then draws one of three things: a
 * power-style tooltip when there is a payload, a cached item's info card, or a plain titled text
 * box. The last two only appear in power selection or masteries mode. The power-style path lays
 * out its text twice through DrawAllWordsInTooltipBox, once off screen to learn its height and
 * then again inside a box sized and shifted to fit the window.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class ui_tooltip
    {
        /// <summary>
        /// Nothing draws while this is false.
        /// </summary>
        public bool bActive;
        public Vector2 vScreenLoc;
        string strTitleText;
        string strMainTooltipText;
        string strFlavorTooltipText;
        public string strErrorString;
        public dmSprite iconSprite;
        public dmPerk tooltipPerk;
        public dmSpecialPower tooltipPower;
        public string strTooltipItem;
        public dmItem tooltipCachedItem;
        /// <summary>
        /// When true and the mouse is visible, the payload follows the active mouse frame on every
        /// draw. When false, the payload set by the caller stays.
        /// </summary>
        public bool bCheckMouseFrameForPayload = true;
        /// <summary>
        /// Lets a caller that is already inside a sprite batch skip the begin and end calls done by
        /// the power tooltip.
        /// </summary>
        public bool bNeedSpriteBatch = true;

        ITooltippable payload;

        /// <summary>
        /// Fetches the payload's error string once here and blanks the cached text, which
        /// DrawPowerTooltip refills on its next call. A null payload also clears the error string.
        /// </summary>
        public void SetPayload(ITooltippable newPayload)
        {
            this.payload = newPayload;

            this.strErrorString = newPayload != null ? newPayload.GetErrorStringForUseByHero() : null;
            this.strFlavorTooltipText = "";
            this.strTitleText = "";
            this.strMainTooltipText = "";
        }

        public void Draw(float fFrameTime)
        {
            DrawActual(fFrameTime);
        }

        private void DrawActual(float fFrameTime)
        {
            if (!bActive)
                return;

            dmGame theGame = dmUtilities.theGame;

            //Reset payload if activeMouseFrame's payload has been set to something other than what we have as our payload.
            if (!theGame.theInput.IsMouseHidden() && bCheckMouseFrameForPayload)
            {
                ui_mouseFrame activeFrame = theGame.theInput.activeMouseFrame;
                // With no active frame, or a frame that shows no tooltip, nothing is drawn this
                // call.
                if (activeFrame == null || activeFrame.bDisplayTooltip == false)
                    return;

                ITooltippable framePayload = activeFrame.GetTooltipPayload();
                // Resets only when the payload changes, so the error string is not fetched again
                // every frame.
                if (framePayload != this.payload)
                {
                    this.SetPayload(framePayload);
                }
            }

            if (this.payload != null)
            {
                DrawPowerTooltip(payload);
                return;
            }
            else if (!theGame.bSelectPowerMode && !theGame.bShowMasteriesMode)
                return;
            // Reaching this point requires no payload and either power selection or masteries
            // mode. A cached item then takes the place of the text tooltip.
            if (this.tooltipCachedItem != null)
            {
                theGame.theRenderer.BeginSpriteBatch();
                theGame.theRenderer.DrawItemWithInfo((int)this.vScreenLoc.X, (int)this.vScreenLoc.Y, this.tooltipCachedItem);
                theGame.theRenderer.EndSpriteBatch();
                return;
            }

            wg2DRenderer R = theGame.theRenderer;
            R.BeginSpriteBatch();
            R.SetActiveFont(R.fontNyala30);

            //Measure the title for the tooltip
            int iTitleWidth = 0;
            if (!string.IsNullOrEmpty(this.strTitleText))
            {
                iTitleWidth = (int)R.MeasureString(this.strTitleText).X;
            }

            //Draw the tooltip
            int iTooltipWidth = Math.Max(iTitleWidth, 320);

            // Called at the origin with the flag set, to learn how many lines the text needs
            // before the box is drawn.
            int draw_line_count = R.DrawWordWrappedString(this.strMainTooltipText, new Vector2(0, 0), iTooltipWidth, true);

            Vector2 vTooltipStartPoint = this.vScreenLoc;
            // Pulls the tooltip back inside the window with a 16 pixel margin. At X 1100 with
            // width 320 in a 1280 window, it moves to 944.
            if (vTooltipStartPoint.X + iTooltipWidth > R.fWindowXSize)
            {
                vTooltipStartPoint.X -= (vTooltipStartPoint.X + iTooltipWidth) - R.fWindowXSize;
                vTooltipStartPoint.X -= 16;
            }

            int iNumOfTiles = iTooltipWidth / 32;
            // Rounds the tile count up to even: a width of 320 gives 10 tiles, while a 360-wide
            // title gives 11, which becomes 12.
            if (iNumOfTiles % 2 != 0) ++iNumOfTiles;

            int iTileWidth = iNumOfTiles * 32;

            if (iTitleWidth != 0)
            {
                // The title strip is 2 tiles tall. The body always starts 52 below the start
                // point, with or without a title.
                R.DrawLightBox((int)vTooltipStartPoint.X, (int)vTooltipStartPoint.Y, iNumOfTiles, 2);
                R.DrawStringCentered(this.strTitleText, new Vector2((int)vTooltipStartPoint.X + iTileWidth / 2, (int)vTooltipStartPoint.Y + 8), Color.White);
                vTooltipStartPoint.X = (int)vTooltipStartPoint.X;
                vTooltipStartPoint.Y = (int)vTooltipStartPoint.Y;
            }

            vTooltipStartPoint.Y += 52;

            R.SetActiveFont(R.fontNyala18);

            // Body height is 2 tiles of padding plus one tile for every two wrapped lines, so 7
            // lines give 5 tiles.
            R.DrawDarkBox((int)vTooltipStartPoint.X, (int)vTooltipStartPoint.Y, iNumOfTiles, 2 + draw_line_count /2);
            R.currentLineDrawColor = Color.White;
            R.DrawWordWrappedString(this.strMainTooltipText, new Vector2(vTooltipStartPoint.X + 20, vTooltipStartPoint.Y + 20), (int)vTooltipStartPoint.X + iNumOfTiles * 32 - 20, false);

            R.EndSpriteBatch();
        }

        private void DrawRectangleParchmentTooltip(Vector2 startPos, int textWrapXPoint, string title, string mainText , string flavorText, string errorInfo, string metRequirementsInfo, dmSprite icon, dmSpecialPower referencePower)
        {
            var R = dmUtilities.theGame.theRenderer;

            Vector2 vCurrentDrawLineLoc = startPos;

            vCurrentDrawLineLoc.Y = vCurrentDrawLineLoc.Y + 64;
            R.SetActiveFont(R.fontNyala18);
        }

        private void DrawPowerTooltip(ITooltippable tooltipPayload)
        {
            wg2DRenderer R = dmUtilities.theGame.theRenderer;
            // Begin and end are both skipped when bNeedSpriteBatch is false.
            if(this.bNeedSpriteBatch)
                R.BeginSpriteBatch();
            R.SetActiveFont(R.fontNyala30);

            //Measure the title for the tooltip
            int iTitleWidth = 0;
            // Text is reread from the payload on every draw, so changes to the payload show up
            // without a new SetPayload.
            this.strTitleText = tooltipPayload.GetTooltipTitle();
            this.strMainTooltipText = tooltipPayload.GetTooltipMainText();
            this.strFlavorTooltipText = tooltipPayload.GetTooltipFlavorText();

            if (!string.IsNullOrEmpty(this.strTitleText))
            {
                iTitleWidth = (int)R.MeasureString(this.strTitleText).X;
            }

            //Draw the tooltip
            int iTooltipWidth = Math.Max(iTitleWidth + 100, 352);

            // Width is the title plus 100 for the icon and margins, with a minimum of 352. That
            // minimum rounds to 12 tiles, 384 pixels.
            Vector2 vTooltipStartPoint = this.vScreenLoc;
            if (vTooltipStartPoint.X + iTooltipWidth > R.fWindowXSize)
            {
                vTooltipStartPoint.X -= (vTooltipStartPoint.X + iTooltipWidth) - R.fWindowXSize;
                vTooltipStartPoint.X -= 16;
            }

            int iNumOfTiles = iTooltipWidth / 32;
            if (iNumOfTiles % 2 != 0) ++iNumOfTiles;

            R.SetActiveFont(R.fontNyala18);
            // Right edge for wrapping, 20 inside the box. The text starts 20 in and 20 down.
            int iTextWrapXPoint = (int)vTooltipStartPoint.X + iNumOfTiles * 32 - 20;
            Vector2 vCurrentDrawLineLoc = new Vector2(vTooltipStartPoint.X + 20, vTooltipStartPoint.Y + 20);

            dmSpecialPower referencePower = tooltipPayload.GetSpecialPowerFromData();
            // The first call lays the text out below the visible screen only to find its bottom edge.
            // That sets the box height and lets the box be moved up before the real draw.
            Vector2 vMeasureLoc = new Vector2(vCurrentDrawLineLoc.X, vCurrentDrawLineLoc.Y + R.fWindowYSize);
            Vector2 vEndLoc = DrawAllWordsInTooltipBox(vMeasureLoc, iTextWrapXPoint, referencePower);
            // Removing the offset gives the end point as if the text had been drawn at the real
            // position.
            vEndLoc.Y -= R.fWindowYSize;

            // Despite the name, this is the text height in pixels measured from the box top.
            int iDrawLineCount = (int)(vEndLoc.Y - vTooltipStartPoint.Y);

            float f = 0.0f;
            // If the text would run past the bottom of the window, the whole box moves up by the
            // overflow plus 32.
            if (vEndLoc.Y > R.fWindowYSize)
            {
                f = vEndLoc.Y - R.fWindowYSize;
                f += 32;
            }

            vTooltipStartPoint.Y -= f;

            // Adds 48 pixels of padding before converting to tiles, so a height of 200 gives 248 /
            // 32 = 7 tiles.
            int iNumOfTilesVertical = (iDrawLineCount + 48) / 32;

            R.SetActiveFont(R.fontNyala30);

            bool bTitleDrawn = false;

            if (iTitleWidth != 0)
            {
                // Rounded to whole pixels so the box, icon and title line up. The rounded start is
                // kept for the text pass.
                int x = (int)vTooltipStartPoint.X;
                int y = (int)vTooltipStartPoint.Y;
                R.DrawDarkBox(x, y, iNumOfTiles, iNumOfTilesVertical);
                vTooltipStartPoint.X = x;
                vTooltipStartPoint.Y = y;

                // The icon is 48 pixels square at 20 in and 20 down, and the title follows at 72
                // in. The text pass starts 64 lower to clear this row.
                Rectangle dest = new Rectangle(x + 16 + 4, y + 20, 48, 48);

                R.DrawSpriteToScreenCoordinates(tooltipPayload.GetTooltipSprite(), dest, Color.White, false, 0);
                R.DrawString(this.strTitleText, new Vector2(x + 16 + 8 + 48, y + 20), Color.White);
                
                bTitleDrawn = true;
            }

            // Without a title, only the box is drawn, at the same size.
            if(!bTitleDrawn)
                R.DrawDarkBox((int)vTooltipStartPoint.X, (int)vTooltipStartPoint.Y, iNumOfTiles, iNumOfTilesVertical);
            vCurrentDrawLineLoc = new Vector2(vTooltipStartPoint.X + 20, vTooltipStartPoint.Y + 20);
            // The second pass draws the text for real inside the repositioned box.
            this.DrawAllWordsInTooltipBox(vCurrentDrawLineLoc, iTextWrapXPoint, referencePower );

            if (this.bNeedSpriteBatch)
                R.EndSpriteBatch();
        }

        /// <summary>
        /// Draws the tooltip body starting at vStartPosition and returns the point just below its
        /// last line. DrawPowerTooltip uses that point to size the box and calls this method again
        /// for the visible pass. When a power is given, its text replaces the cached main and
        /// flavor text. Each line advances 20 pixels.
        /// </summary>
        private Vector2 DrawAllWordsInTooltipBox(Vector2 vStartPosition, int iTextWrapXPoint, dmSpecialPower referencePower)
        {
            dmGame theGame = dmUtilities.theGame;
            wg2DRenderer R = theGame.theRenderer;

            if (referencePower != null)
            {
                this.strMainTooltipText = referencePower.GetPowerTooltip();
                this.strFlavorTooltipText = referencePower.strFlavorText;
            }

            int iNumLines = R.DrawWordWrappedString(this.strMainTooltipText, vStartPosition, iTextWrapXPoint, true);
            if (!string.IsNullOrEmpty(this.strErrorString))
            {
                ++iNumLines;
            }
            if (!string.IsNullOrEmpty(this.strFlavorTooltipText))
            {
                iNumLines += 1 + R.DrawWordWrappedString(this.strFlavorTooltipText, vStartPosition, iTextWrapXPoint, true);
            }

            int iStaminaCost = 0;
            string strErrorStringToDisplay = this.strErrorString;
            if (referencePower != null)
            {
                int iExtraLineCount = 0;
                if (referencePower.strDeadpulsesCost != null) ++iExtraLineCount;
                if (referencePower.strBaseManaCost != null) ++iExtraLineCount;

                // The base cost decides later whether a stamina line appears; the actual cost from
                // GetStaminaCost is what gets printed.
                iStaminaCost = referencePower.GetBaseStaminaCost(theGame.dungeonMans);
                if (iStaminaCost != 0) ++iExtraLineCount;
                if (referencePower.strIreCost != null) ++iExtraLineCount;
                if (iExtraLineCount != 0)
                    iNumLines += iExtraLineCount;
                else
                    iNumLines++;

                // With no error, the power's gear requirements show in color code ^5, and an
                // existing error is wrapped in ^1. ^7 restores the default color afterwards.
                if (string.IsNullOrEmpty(strErrorStringToDisplay))
                {
                    strErrorStringToDisplay = referencePower.GetGearRequirementsString();
                    if (!string.IsNullOrEmpty(strErrorStringToDisplay)) strErrorStringToDisplay = "^5" + strErrorStringToDisplay + "^7";
                }
                else
                {
                    strErrorStringToDisplay = "^1" + strErrorStringToDisplay + "^7";
                }
                if (!string.IsNullOrEmpty(strErrorStringToDisplay))
                {
                    iNumLines += 1 + R.DrawWordWrappedString(strErrorStringToDisplay, vStartPosition, iTextWrapXPoint, true);
                }
            }

            Vector2 vDrawPenLocation = vStartPosition;
            // Starts 64 lower so the text clears the icon and title row.
            vDrawPenLocation.Y += 64;

            R.SetActiveFont(R.fontNyala18);
            if (!string.IsNullOrEmpty(strErrorStringToDisplay))
            {
                int iNumberOfLinesToDrawErrorMessage = 1 + R.DrawWordWrappedString(strErrorStringToDisplay, vDrawPenLocation, iTextWrapXPoint, false);

                // The error block moves the pen down 20 for each line it used plus one spare line.
                vDrawPenLocation.Y += 20 * iNumberOfLinesToDrawErrorMessage;
            }

            R.currentLineDrawColor = Color.White;

            // The main text follows the error block, and the end point is placed one blank line
            // past it.
            iNumLines = 1 + R.DrawWordWrappedString(this.strMainTooltipText, vDrawPenLocation, iTextWrapXPoint, false);

            Vector2 vEndloc = new Vector2(vStartPosition.X, vDrawPenLocation.Y + iNumLines * 20);
            // Without a power, only the flavor text follows before the end point is returned.
            if (referencePower == null)
            {
                if (this.strFlavorTooltipText != null)
                {
                    int iNumberOfLinesToDrawFlavorText = R.DrawWordWrappedString(this.strFlavorTooltipText, vEndloc, iTextWrapXPoint, false);
                    vEndloc.Y += (1 + iNumberOfLinesToDrawFlavorText) * 20;
                }
                return vEndloc;
            }
            if (referencePower.strDeadpulsesCost != null)
            {
                // "all" is a special value, shown as its own sentence instead of a number.
                if (referencePower.strDeadpulsesCost == "all")
                {
                    R.DrawString("Consumes All Deadpulses", vEndloc, Color.LightGreen);
                }
                else
                {
                    R.DrawString("Deadpulses: " + referencePower.strDeadpulsesCost, vEndloc, Color.LightGreen);
                }
                vEndloc.Y += 20;
            }
            if (referencePower.strBaseManaCost != null)
            {
                R.DrawString("Mana: " + referencePower.GetManaCost(theGame.dungeonMans).ToString(), vEndloc, EvlatroColor.Cyan);
                vEndloc.Y += 20;
            }
            int iActualStaminaCost = referencePower.GetStaminaCost(theGame.dungeonMans);
            // A nonzero base cost with a cooldown shows both the cost and the rounds, for example
            // "Stamina: 5 (3rd)". Otherwise, a base above 1 with a positive actual cost shows the
            // cost alone. A base of 0, or of 1 without a cooldown, shows no stamina line.
            if (iStaminaCost != 0 && referencePower.iCooldownRounds > 0)
            {
                R.DrawString("Stamina: " + iActualStaminaCost.ToString() + " (" + referencePower.iCooldownRounds.ToString() + "rd)", vEndloc, Color.Goldenrod);
                vEndloc.Y += 20;
            }
            else if (iStaminaCost > 1 && iActualStaminaCost > 0)
            {
                R.DrawString("Stamina: " + iActualStaminaCost.ToString(), vEndloc, EvlatroColor.Yellow);
                vEndloc.Y += 20;
            }

            if (referencePower.strIreCost != null)
            {
                string strIreDesc = referencePower.strIreCost;
                // Powers that cause rage also state that they start a Tantrum.
                if (referencePower.bCauseRage)
                {
                    R.DrawString("^oRequires " + strIreDesc + " Ire and starts a Tantrum!^7", vEndloc, Color.White);
                }
                else
                {
                    R.DrawString("^oRequires " + strIreDesc + " Ire^7", vEndloc, Color.White);
                }
                vEndloc.Y += 20;
            }

            if (referencePower.strVerveCost != null)
            {
                R.DrawString("^2Requires at least " + referencePower.strVerveCost + " Verve^7", vEndloc, Color.White);
                vEndloc.Y += 20;
            }
            if (this.strFlavorTooltipText != null)
            {
                // Flavor text gets a blank line above it and one below.
                vEndloc.Y += 20;
                int iNumberOfLinesToDrawFlavorText = R.DrawWordWrappedString(this.strFlavorTooltipText, vEndloc, iTextWrapXPoint, false);
                vEndloc.Y += (1 + iNumberOfLinesToDrawFlavorText) * 20;
            }

            return vEndloc;
        }
    }
}
