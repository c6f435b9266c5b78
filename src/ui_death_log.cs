/*
 * Shows a full-screen report after a character's death. It has a header for the character and
 * killer, three tabs for stats, the final message log and hints, and a back button. SetRIPData
 * stores the record and splits its log into lines. Update runs input each frame and hides the game
 * interface while the report stays open, and Draw renders the header, the tab bar and the current
 * tab. Keyboard arrows, tab clicks, scroll markers and the mouse wheel change currentSection or
 * iFirstLogLineIndex, which Draw reads on its next pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class ui_death_log
    {
        const int kDeathLogFStackLevel = 10;

        dmGame theGame;
        wg2DRenderer tr;
        dmUIMouseFrameManager uiMouse;
        bool bInitialized = false;

        RIP_Data rip_data;
        string [] deathLogSplit;
        int iFirstLogLineIndex;
        EDeathLogSections currentSection;

        public ui_death_log()
        {
            Init();
        }

        /// <summary>
        /// Guarded by bInitialized, so calling it again after the constructor does nothing.
        /// </summary>
        public void Init()
        {
            if (bInitialized) return;
            theGame = dmUtilities.theGame;
            tr = theGame.theRenderer;
            uiMouse = theGame.theUIFrames;
            bInitialized = true;
        }

        

        public void SetRIPData(RIP_Data r)
        {
            rip_data = r;
            // Lines are split on newline only, and at most one leading space is removed: " hit"
            // becomes "hit", while "  hit" keeps one space.
            deathLogSplit = r.DeathLog.Split('\n');
            //get rid of the stuff before after the new lines.
            for (int i = 0; i < deathLogSplit.Length; i++)
            {
                string var = deathLogSplit[i];
                if (var != null && var.Length > 0)
                {
                    if (var[0] == ' ')
                    deathLogSplit[i] = var.Substring(1);
                }
            }
        }

        public void Update()
        {
            // When HandleInput handles Close it returns false, so bHideGameUI is not set again on
            // the frame the log closes.
            if (!HandleInput())
            {
                return;
            }

            theGame.bHideGameUI = true;
        }

        bool HandleInput()
        {
            List<ActionButton> inputs = theGame.theInput.ExecutedActions;
            if (inputs.Contains(ActionButton.Close))
            {
                theGame.bDrawDeathLog = false;
                // Clearing the inputs keeps the same Close press from reaching other handlers this
                // frame.
                inputs.Clear();
                return false;
            }
            //Sections are the 3 tabs at the top.
            EDeathLogSections requestedSection = currentSection;
            if (inputs.Contains(ActionButton.Right))
            {
                // The section changes by enum arithmetic and is then clamped. Left on the first
                // tab or Right on hints leaves it where it is, with no click sound.
                requestedSection += 1;
            }
            else if (inputs.Contains(ActionButton.Left))
            {
                requestedSection -= 1;
            }

            //clamp the enum
            if (requestedSection < 0) requestedSection = 0;
            if (requestedSection > EDeathLogSections.hints) requestedSection = EDeathLogSections.hints;

            if (requestedSection != currentSection)
            {
                dmAudio.PlayUIFX("ui_click_01");
            }

            currentSection = requestedSection;
            // Line scrolling is read only while the log tab is shown.
            if (currentSection == EDeathLogSections.log)
            {
                if (inputs.Contains(ActionButton.Down) || inputs.Contains(ActionButton.CombatLogDown))
                {
                    ChangeMessageLoxIndex(1);
                }
                else if (inputs.Contains(ActionButton.Up) || inputs.Contains(ActionButton.CombatLogUp))
                {
                    ChangeMessageLoxIndex(-1);
                }
            }

            return true;
        }

        public void Draw()
        {
            tr.BeginSpriteBatch();
            theGame.theUIFrames.AddFrame(0, 0, (int)tr.fWindowXSize, (int)tr.fWindowYSize, kDeathLogFStackLevel, "deathlog_background").RemoveIfFalse = dmUICallbacks.DeathLog_InDeathLogState;
            tr.DrawDarkBox(new Rectangle(0, 0, (int)tr.fWindowXSize, 192));
            tr.DrawDarkBox(new Rectangle(0, 192, (int)tr.fWindowXSize, (int)tr.fWindowYSize - 192));


            // Without a record, only the dark backdrop is drawn, and the sprite batch is still
            // ended before returning.
            if (rip_data == null) { tr.EndSpriteBatch();  return; }

            DrawTopCharacterInfo();
            DrawSectionsBar();

            switch (currentSection)
            {
                case EDeathLogSections.character_stats:
                    DrawCharacterStats();
                    break;
                case EDeathLogSections.log:
                    DrawMessageLog();
                    break;
                case EDeathLogSections.hints:
                    DrawHintsSection();
                    break;
            }
            theGame.theRenderer.DrawBackButton((int)tr.fWindowXSize - 72, (int)tr.fWindowYSize - 72, 11, (frame) => theGame.bDrawDeathLog, false);
            tr.EndSpriteBatch();
        }

        void DrawSectionsBar()
        {
            // The rule under the tabs sits at y 230, and the headers start at x 32, 212 and 342.
            tr.DrawLine(16, 230, (int)tr.fWindowXSize - 16, 230, 2, Color.MidnightBlue);
            Vector2 textPos = new Vector2(32, 202);


            DrawHeaderAndHighlight("Character Stats", textPos, EDeathLogSections.character_stats);
            textPos.X += 180;
            DrawHeaderAndHighlight("Final Log", textPos, EDeathLogSections.log);
            textPos.X += 130;
            DrawHeaderAndHighlight("Post Mortem", textPos, EDeathLogSections.hints);
        }

        void DrawHeaderAndHighlight(string strText, Vector2 vTextAnchor, EDeathLogSections section)
        {
            Color textColor = section == currentSection ? tr.GetLegendaryTextColor(Color.White) : Color.White;

            Vector2 textSize = tr.MeasureString(strText);
            // The click area pads the measured text by 4 pixels on the left and top and extends 14
            // wider and 10 taller, the same box outlined for the current tab.
            ui_mouseFrame frame = theGame.theUIFrames.AddClickFrame((int)vTextAnchor.X - 4, (int)vTextAnchor.Y - 4, (int)textSize.X+14, (int)textSize.Y+10, 11, "deathlog_category_" + section.ToString(), result => theGame.bDrawDeathLog);
            frame.funcOnClick = (mouseFrame, button) => currentSection = section;
            frame.strSoundOnClick = "ui_click_01";

            // The gold hover colour applies only to tabs other than the current one, which keeps
            // its highlighted colour.
            if (theGame.theInput.IsActiveFrame(frame) && currentSection != section) textColor = Color.Gold;

            tr.DrawString(strText, vTextAnchor, textColor);

            if (section == currentSection)
            {
                tr.DrawHollowDebugLineBox((int)vTextAnchor.X - 4, (int)vTextAnchor.Y - 4, (int)textSize.X + 14, (int)textSize.Y + 10, tr.GetLegendaryTextColor(Color.White));
            }
        }

        void DrawTopCharacterInfo()
        {
            float fScale = 1.5f;
            dmSprite enemySprite = rip_data.Sprite;
            tr.DrawSpriteToScreenCoordinates(enemySprite, 16, 0, (int)(enemySprite.Width * fScale), (int)(enemySprite.Height * fScale), drawBorder:true);

            tr.SetActiveFont(tr.fontNyala48);
            tr.DrawString(rip_data.NameAndTitle, new Vector2(132,32), Color.White);

            tr.SetActiveFont(tr.fontNyala24);
            tr.DrawString(rip_data.DeathReason, new Vector2(132, 80), Color.White);
            tr.DrawString(rip_data.DeathLocation, new Vector2(132, 100), Color.White);

            // A KillerName of exactly "none" skips the killer sprite and labels.
            if (rip_data.KillerName != "none")
            {
                // The killer is right-aligned with a 32-pixel margin: a sprite 32 wide scales to
                // 48, so the offset is 80 and it is drawn from 80 pixels left of the edge.
                int iKillerSpriteOffset = (int)(rip_data.KillerSprite.Width * fScale) + 32;
                tr.DrawSpriteToScreenCoordinates(rip_data.KillerSprite, (int)tr.fWindowXSize - iKillerSpriteOffset, 0, (int)(rip_data.KillerSprite.Width * fScale), (int)(rip_data.KillerSprite.Height * fScale), drawBorder: false);
                tr.SetActiveFont(tr.fontNyala18);

                tr.DrawString(rip_data.KillerName, new Vector2((int)(tr.fWindowXSize - iKillerSpriteOffset -4), 140), Color.White, bBackdrop: true, width: -1);
                tr.DrawString("Killer", new Vector2((int)(tr.fWindowXSize - iKillerSpriteOffset - 4), 160), Color.Red, bBackdrop: true, width: -1);
            }
        }

        void DrawCharacterStats()
        {
            // Columns start at x 16, 166, 466 and 716, matching the offsets of the four headers
            // above them.
            Vector2 vTextPos = new Vector2(16, 238);
            tr.DrawString("Stats", vTextPos, Color.White);
            tr.DrawString("Masteries", new Vector2(vTextPos.X + 150, vTextPos.Y), Color.White);
            tr.DrawString("Perks + Powers", new Vector2(vTextPos.X + 180 + 150 + 120, vTextPos.Y), Color.White);
            tr.DrawString("Gear", new Vector2(vTextPos.X + 700, vTextPos.Y), Color.White);

            tr.SetActiveFont(tr.fontNyala18);
            vTextPos.Y += 32;
            tr.DrawWordWrappedString(rip_data.StatsList, vTextPos, (int)vTextPos.X + 300);
            vTextPos.X += 150;

            tr.DrawWordWrappedString(rip_data.MasteriesList, vTextPos, (int)vTextPos.X + 300);
            vTextPos.X += 300;

            tr.DrawWordWrappedString(rip_data.PerksList, vTextPos, (int)vTextPos.X + 300);
            vTextPos.X += 250;

            tr.DrawWordWrappedString(rip_data.GearList, vTextPos, (int)vTextPos.X + 800);
        }

        void DrawHintsSection()
        {
            tr.SetActiveFont(tr.fontNyala24);
            Vector2 vTextPos = new Vector2(16, 256);
            tr.DrawWordWrappedString(rip_data.HintsList, vTextPos, (int)tr.fWindowXSize - 32);
        }

        void DrawMessageLog()
        {
            //pretend like we know that it's size 18 but set the font anyway. At this rate, it's faster.
            tr.SetActiveFont(tr.fontNyala18);
            Vector2 vTextPos = new Vector2(16, 256);
            // Visible rows come from the space below y 256 in 18-pixel steps, minus two: a
            // 720-pixel window gives 464 / 18 = 25, then 23.
            int iNumLines = (int)(tr.fWindowYSize - vTextPos.Y) / 18;

            //leave room for some dots.
            iNumLines -= 2;

            //lines drawn from the first to the end
            for (int i = iFirstLogLineIndex; i < iFirstLogLineIndex + iNumLines && i < deathLogSplit.Length; i++)
            {
                //the text offset
                int iTextIndex = i - iFirstLogLineIndex;
                // When the log is scrolled down, the first row shows an up marker in place of that
                // log line and becomes a click target that scrolls up by one.
                if (i == iFirstLogLineIndex && iFirstLogLineIndex != 0)
                {
                    tr.DrawString("^1^^^^ MORE ^^^^^7", new Vector2(vTextPos.X, vTextPos.Y + iTextIndex * 18), Color.White);
                    theGame.theUIFrames.AddClickFrame(0, (int)vTextPos.Y + (iTextIndex * 18), 256, 20, 11, "deathlog_up", result => theGame.bDrawDeathLog && currentSection == EDeathLogSections.log).funcOnClick = (mouseFrame, button) => ChangeMessageLoxIndex(-1);

                }
                else if (i - iFirstLogLineIndex == iNumLines -1 && i < (deathLogSplit.Length - 1))
                {
                    // The last row becomes a down marker only while lines remain beyond it, so the
                    // marker takes the place of one log line.
                    tr.DrawString("^1vv MORE vv^7", new Vector2(vTextPos.X, vTextPos.Y + iTextIndex * 18), Color.White);

                    theGame.theUIFrames.AddClickFrame(0, (int)vTextPos.Y + (iTextIndex * 18), 256, 20, 11, "deathlog_down", result => theGame.bDrawDeathLog && currentSection == EDeathLogSections.log).funcOnClick = (mouseFrame, button) => ChangeMessageLoxIndex(1);


                }
                else
                {
                    tr.DrawString(deathLogSplit[i], new Vector2(vTextPos.X, vTextPos.Y + iTextIndex * 18), Color.White);
                }
            }


            ui_mouseFrame uiMouseFrame = theGame.theUIFrames.AddFrame(0, 0, (int)tr.fWindowXSize, (int)tr.fWindowYSize, kDeathLogFStackLevel, "deathlog_mousewheel");
            // A positive wheel delta scrolls up three lines, and any other delta scrolls down
            // three.
            uiMouseFrame.funcOnMouseWheel = ( frame, delta) => ChangeMessageLoxIndex((delta > 0) ? -3 : 3);
            uiMouseFrame.RemoveIfFalse = result => theGame.bDrawDeathLog && currentSection == EDeathLogSections.log;

        }

        public bool ChangeMessageLoxIndex(int iChange)
        {
            // The upper clamp runs before the lower one, so logs shorter than 12 lines always
            // settle at 0. With 40 lines the index tops out at 28, and with 5 lines the limit is
            // -7, which becomes 0.
            iFirstLogLineIndex += iChange;
            if (iFirstLogLineIndex > deathLogSplit.Length - 12) iFirstLogLineIndex = deathLogSplit.Length - 12;
            if (iFirstLogLineIndex < 0) iFirstLogLineIndex = 0;
            // The return value is true on every call.
            return true;
        }
    }
}
