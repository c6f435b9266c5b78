/*
 * Runs a modal dialog that lets the player spend Proofs of Stremf on the hero's four base stats.
 * FillWithHeroStats snapshots the stats and the unspent proofs into working copies. Each frame,
 * Draw renders the rows and re-registers mouse frames whose callbacks act on the shared selection
 * index, while HandleInput does the same from keyboard or pad actions. Nothing reaches the hero
 * until the confirm state's "Yes" runs ConfirmProofOfStremfSpending. That method writes the stats
 * and the remaining proofs back and leaves spend-proofs mode.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace DungeonMans
{
    public class ui_spendProofsOfStremfDialog
    {
        /// <summary>
        /// spendpoints edits the stat rows, and confirm shows the Yes/Go back overlay. The two
        /// states also change what iSelectionIdx means.
        /// </summary>
        private enum ProofOfStremfDialogState
        {
            spendpoints,
            confirm
        }
        
        /// <summary>
        /// Tracks one stat's pending edit. The starting value is the floor for refunds, and
        /// pointsSpentSoFar and costOfIncrease are kept in step with currentValue by the step
        /// methods.
        /// </summary>
        private class StatChangeValue
        {
            public CharacterStat stat;

            public int startingValue;
            public int currentValue;    // We don't tell the dude his current value is changing until we confirm it
            public int pointsSpentSoFar;
            public int costOfIncrease;

            public string strStatName;
            /// <summary>
            /// Set as a side effect of every DetermineCostOfIncrease call. Draw uses it to colour
            /// the cost orange when the pay-to-lose modifier raised it.
            /// </summary>
            public bool bAdjustedByP2L;

            public StatChangeValue(CharacterStat _stat, int _currentValue)
            {
                stat = _stat;
                startingValue = _currentValue;
                currentValue = _currentValue;
                costOfIncrease = DetermineCostOfIncrease(currentValue);
                pointsSpentSoFar = 0;
                strStatName = dmUtilities.GetStatName(stat);
            }

            public bool CanAffordIncrease(int iProofsRemaining)
            {
                return iProofsRemaining >= costOfIncrease;
            }

            public bool CanDecrease()
            {
                // The value can never drop below its value at dialog open, so only proofs spent in
                // this session can be refunded.
                return (currentValue > startingValue);
            }

            public bool HasBeenAltered()
            {
                return startingValue != currentValue;
            }

            /// <summary>
            /// Cost starts at 1, plus the academy modifier when that modifier is positive, and
            /// gains 1 for each threshold 16, 20, 24 … that the value has reached. For example,
            /// with no modifier, 15 costs 1, 16 through 19 cost 2, and 18 costs 2, because 18
            /// passes 16 but stops at 20. The cost stops growing once the value reaches the last
            /// threshold, 496.
            /// </summary>
            private int DetermineCostOfIncrease(int iValue)
            {
                int iVal = 1;
                bAdjustedByP2L = dmPay2Lose.GetModifier(EPay2LoseModifiers.academy_need_more_proofs) > 0;
                if (bAdjustedByP2L)
                {
                    iVal += dmPay2Lose.GetModifier(EPay2LoseModifiers.academy_need_more_proofs);
                }
                for (int i = 16; i <500; i += 4)
                {
                    if (iValue < i)
                    {
                        return (iVal);
                    }
                    iVal++;
                }
                return (iVal++);
            }

            /// <summary>
            /// Charges the cost quoted at the old value, then re-quotes for the new one. For
            /// example, 15 costs 1 and becomes 16, the next cost becomes 2, and 1 is returned for
            /// the caller to subtract from its proofs.
            /// </summary>
            public int IncreaseStatOneStep()
            {
                currentValue++;
                int iCurrentCost = costOfIncrease;

                costOfIncrease = DetermineCostOfIncrease(currentValue);

                pointsSpentSoFar += iCurrentCost;

                return (iCurrentCost);
            }

            /// <summary>
            /// Refunds the cost of the step from value - 1 up to value, which matches what
            /// IncreaseStatOneStep charged for that step while the modifier is unchanged. For
            /// example, 16 refunds DetermineCostOfIncrease(15) = 1 and drops to 15. It returns 0 at
            /// the starting value, so callers adding the result leave the proof count unchanged.
            /// </summary>
            public int DecreaseStatOneStep()
            {
                if (!CanDecrease())
                {
                    return (0);
                }
                int iReturnAmount = DetermineCostOfIncrease(currentValue - 1);
                currentValue--;
                costOfIncrease = DetermineCostOfIncrease(currentValue);
                pointsSpentSoFar -= iReturnAmount;

                return (iReturnAmount);
            }
        }

        dmGame theGame;
        dmCreature activeCreature;
        wg2DRenderer tr;

        dmSprite swordSprite;

        StatChangeValue[] statChanges;
        ProofOfStremfDialogState pstate;

        /// <summary>
        /// In spendpoints this is a stat row from 0 to 3. In confirm it is 0 for "Yes" and 1 for
        /// "Go back". Mouse hover in Draw and key actions in HandleInput both write it.
        /// </summary>
        int iSelectionIdx;
        /// <summary>
        /// Working copy of the unspent proofs. It is stored back only by
        /// ConfirmProofOfStremfSpending, so backing out discards the spending.
        /// </summary>
        int iProofsRemaining;

        public ui_spendProofsOfStremfDialog()
        {
            theGame = dmUtilities.theGame;
        }

        /// <summary>
        /// Must run before Draw or HandleInput, because it creates statChanges and sets the
        /// renderer and sprite they use. Indices 0 to 3 are cast straight to CharacterStat, so row
        /// i always holds stat i. This index match is what ConfirmProofOfStremfSpending relies on.
        /// </summary>
        public void FillWithHeroStats(dmCreature hero)
        {
            statChanges = new StatChangeValue[4];
            for (int i = 0; i < 4; i++)
            {
                statChanges[i] = new StatChangeValue((CharacterStat)i, hero.GetBaseStat((CharacterStat)i));
            }
            iProofsRemaining = dmGazetteer.academyProgress.iUnspentProofsOfStremf;

            pstate = ProofOfStremfDialogState.spendpoints;
            tr = theGame.theRenderer;
            swordSprite = tr.GetSpriteByName("ui_sword");
            activeCreature = hero;
        }

        public void Draw()
        {
            // Sine of seconds times about 2π gives one swing per second between -1 and 1.
            // Multiplied by 8, it slides the sword cursor up to 8 px either way.
            float fCursorBlinkCounter = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);

            dmInput theInput = theGame.theInput;
            dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;

            tr = theGame.theRenderer;
            tr.BeginSpriteBatch();
            tr.bForceDropShadows = true;

            int iDialogWidth = 512;
            int iDialogHeight = 448;

            int iDialogX = (int)(tr.fWindowXSize * 0.5f) - (iDialogWidth / 2);
            int iDialogY = (int)(tr.fWindowYSize * 0.5f) - (iDialogHeight / 2);

            Rectangle drawRect = new Rectangle(iDialogX, iDialogY, iDialogWidth, iDialogHeight);
            tr.DrawParchmentBox(drawRect.X, drawRect.Y, 16, 4);
            tr.DrawParchmentBox(drawRect.X, drawRect.Y + 128, 16, 10);

            // Base frame under the whole dialog at stack level 0. It and every frame below are
            // re-added each frame, and they are dropped once the game leaves proof dialog mode.
            theUIFrames.AddFrame(drawRect.X, drawRect.Y, 512, 448, 0, "proofs_dialog_base").RemoveIfFalse = dmUICallbacks.GameInProofDialogMode;
            
            tr.DrawBackButton(drawRect.Right - 32, drawRect.Y - 20, 2, dmUICallbacks.GameInProofDialogMode);

            dmSprite academySprite = tr.GetSpriteByName("npc_academy_drill_sgt");
            dmSprite academyNPCSprite = tr.GetSpriteByName("proof_of_stremf_sprite");
            if (dmGazetteer.bIronmansMode)
            {
                academySprite = tr.GetSpriteByName("npc_ruined_headmaster");
            }
            tr.DrawSpriteToScreenCoordinates(academySprite, drawRect.X + 16, drawRect.Y - 24, academySprite.Width, academySprite.Height);

            if (dmGazetteer.bIronmansMode)
            {
                tr.SetActiveFont(tr.fontNyala18);
                tr.DrawString("Each ^oProof of Stremf^7 spent will ", new Vector2(drawRect.X + 100, drawRect.Y + 32), Color.White);
                tr.DrawString("increase your max health by 1.", new Vector2(drawRect.X + 100, drawRect.Y + 48), Color.White);
            }
            else
            {
                tr.SetActiveFont(tr.fontNyala24);
                tr.DrawString("Crush more champions,", new Vector2(drawRect.X + 100, drawRect.Y + 16), Color.White);
                tr.DrawString("get more stats!", new Vector2(drawRect.X + 100, drawRect.Y + 40), Color.White);
                tr.DrawString("Go show 'em all who's boss!", new Vector2(drawRect.X + 100, drawRect.Y + 66), Color.White);
            }

            tr.SetActiveFont(tr.fontNyala30);
            tr.DrawSpriteToScreenCoordinates(academyNPCSprite, drawRect.X + 360, drawRect.Y + 16, 64, 64);

            // Shows the working count, so it changes live as points are spent or refunded before
            // anything is saved.
            tr.DrawString(" X " + iProofsRemaining.ToString(), new Vector2(drawRect.X + 420, drawRect.Y + 36), EvlatroColor.Yellow);

            //
            // Start showing off the stats
            //
            Vector2 infoPosition = new Vector2(drawRect.X + 100, drawRect.Y + 172);
            Color drawColor = Color.White;

            tr.DrawLine(drawRect.X + 16, drawRect.Y + 160, drawRect.X + 494, drawRect.Y + 160, 2, Color.White);

            // Total Cost
            tr.DrawString("Cost", new Vector2(infoPosition.X + 260.0f, infoPosition.Y - 44.0f), EvlatroColor.Yellow);

            // Go through each stat like a big old dummy
            CharacterStat selectedStat = CharacterStat.STAT_Stremf;
            string[] descriptionString;
            for (int i = 0; i < 4; i++)
            {

                Vector2 tempPos = infoPosition;
                int x = (int)infoPosition.X;
             
                drawColor = Color.White;
                tr.DrawString(statChanges[i].strStatName, infoPosition, drawColor);

                drawColor = statChanges[i].CanDecrease() ? Color.White : Color.DarkGray;
                infoPosition.X += 120;
                tr.DrawString("-", infoPosition, drawColor);
                // The plus and minus click frames exist only while spending. They also register
                // RemoveIfTrue on confirm mode, so they vanish under the confirm overlay.
                if (pstate == ProofOfStremfDialogState.spendpoints)
                {
                    // The frame starts 32 px left of the "-" glyph and is 64 px wide, which makes
                    // the click target extend on both sides of the sign.
                    ui_mouseFrame theFrame = theUIFrames.AddFrame((int)infoPosition.X - 32, (int)infoPosition.Y, 64, 32, 1, "proofs_subtract_point_" + i.ToString());
                    theFrame.var1 = i.ToString();
                    theFrame.funcOnClick = dmUICallbacks.DecreaseStatViaProofOfStremf;
                    theFrame.RemoveIfFalse = dmUICallbacks.GameInProofDialogMode;
                    theFrame.RemoveIfTrue = dmUICallbacks.ProofDialogInConfirmMode;

                    // Hovering a plus or minus frame moves the selection to that row. The click
                    // callbacks then act on this row through TryIncrease or TryDecrease.
                    if (theInput.IsActiveFrame(theFrame))
                    {
                        iSelectionIdx = i;
                    }
                }

                infoPosition.X += 30;

                drawColor = statChanges[i].HasBeenAltered() ? EvlatroColor.Cyan : Color.White;
                tr.DrawString(statChanges[i].currentValue.ToString(), infoPosition, drawColor);

                infoPosition.X += 30;

                drawColor = statChanges[i].CanAffordIncrease(iProofsRemaining) ? Color.White : Color.DarkGray;
                tr.DrawString("+", infoPosition, drawColor);

                if (pstate == ProofOfStremfDialogState.spendpoints)
                {
                    ui_mouseFrame theFrame = theUIFrames.AddFrame((int)infoPosition.X, (int)infoPosition.Y, 64, 32, 1, "proofs_add_point_" + i.ToString());
                    theFrame.var1 = i.ToString();
                    theFrame.funcOnClick = dmUICallbacks.IncreaseStatViaProofOfStremf;
                    theFrame.RemoveIfFalse = dmUICallbacks.GameInProofDialogMode;
                    theFrame.RemoveIfTrue = dmUICallbacks.ProofDialogInConfirmMode;

                    if (theInput.IsActiveFrame(theFrame))
                    {
                        iSelectionIdx = i;
                    }
                }

                infoPosition.X += 100;
                drawColor = EvlatroColor.Yellow;
                if (statChanges[i].bAdjustedByP2L)
                {
                    drawColor = EvlatroColor.Orange;
                }

                // Shows the quote for the next point, not the total spent, and it is recomputed
                // after every step.
                tr.DrawString(statChanges[i].costOfIncrease.ToString(), infoPosition, drawColor);

                infoPosition.X = x;
                infoPosition.Y += 50;

                // Skips the cursor in confirm mode, because there iSelectionIdx refers to the
                // Yes/Go back buttons rather than a row.
                if (i == iSelectionIdx && pstate != ProofOfStremfDialogState.confirm)
                {
                    tr.DrawSpriteToScreenCoordinates(swordSprite, (int)(tempPos.X - 80 + (8 * fCursorBlinkCounter)), (int)tempPos.Y, 64, 20, false);

                    selectedStat = (CharacterStat)i;
                }
            }


            tr.SetActiveFont(tr.fontNyala18);
            // After the loop X is back at drawRect.X + 100 and Y has moved down four 50-px rows.
            // Taking off 78 starts the description at drawRect.X + 22, and the 468 wrap width ends
            // it at drawRect.X + 490, inside the 512-wide box.
            infoPosition.X -= 78;

            // Looks up a public static parameterless method named from the enum member, for
            // example ShowStatDescriptor_STAT_Stremf, and casts its result to string[]. Renaming
            // either side breaks this only at run time: GetMethod returns null and the call then
            // throws.
            descriptionString = (string[])typeof(dmUICallbacks).GetMethod("ShowStatDescriptor_" + selectedStat.ToString()).Invoke(null, null);

            for (int i = 0; i < descriptionString.Length; i++)
            {
                // Null or empty lines are skipped without moving Y, so they leave no gap.
                if (!String.IsNullOrEmpty(descriptionString[i]))
                {
                    tr.DrawWordWrappedString(descriptionString[i], infoPosition, (int)infoPosition.X + 468);
                    infoPosition.Y += 20;
                }
            }

            // Drawn last in the same sprite batch so the dimmed overlay covers the stat rows.
            if (pstate == ProofOfStremfDialogState.confirm)
            {
                DrawConfirmDialog(tr);
            }

            tr.SetActiveFont(tr.fontNyala18);

            tr.EndSpriteBatch();
        }

        /// <summary>
        /// Draws the Yes/Go back box over a dimmed screen. A full-window frame at stack level 3
        /// sits under the two button frames at level 4. All three frames are registered each frame
        /// and only while in confirm mode.
        /// </summary>
        private void DrawConfirmDialog(wg2DRenderer tr)
        {
            dmInput theInput = theGame.theInput;
            dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;
            float fCursorBlinkCounter = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);

            tr.currentLineDrawColor = Color.White;
            tr.DimScreen();

            int iDialogWidth = 640;
            int iDialogHeight = 128;

            int iDialogX = (int)(tr.fWindowXSize * 0.5f) - (iDialogWidth / 2);
            int iDialogY = (int)(tr.fWindowYSize * 0.5f) - (iDialogHeight / 2);

            Rectangle drawRect = new Rectangle(iDialogX, iDialogY, iDialogWidth, iDialogHeight);
            Vector2 drawPos = new Vector2(drawRect.X, drawRect.Y);

            tr.DrawParchmentBox((int)drawPos.X, (int)drawPos.Y, 20, 4);

            theUIFrames.AddFrame(0, 0, (int)tr.fWindowXSize, (int)tr.fWindowYSize, 3, "proofdialog_confirmbox").RemoveIfFalse = dmUICallbacks.ProofDialogInConfirmMode;

            drawPos.Y += 16;
            drawPos.X += 20;

            tr.DrawWordWrappedString("Save these stat changes?", drawPos, (int)drawPos.X + 600);
            tr.SetActiveFont(tr.fontNyala30);
            drawPos.X += 100;
            drawPos.Y += 60;

            // The sword cursor appears only when the mouse is hidden, that is, when choosing by
            // keyboard or pad. Index 0 marks "Yes!".
            if (iSelectionIdx == 0 && theInput.IsMouseHidden())
            {
                tr.DrawSpriteToScreenCoordinates(swordSprite, (int)(drawPos.X - 80 + (int)(8 * fCursorBlinkCounter)), (int)drawPos.Y, 64, 20, false);
            }
            tr.DrawString("Yes!", drawPos, Color.White);

            ui_mouseFrame asdf = theUIFrames.AddFrame((int)drawPos.X - 16, (int)drawPos.Y, 64, 32, 4, "proofdialog_confirmchanges");
            asdf.RemoveIfFalse = dmUICallbacks.ProofDialogInConfirmMode;
            asdf.funcOnClick = dmUICallbacks.ProofDialog_SaveChanges;

            drawPos.X += 300;

            if (iSelectionIdx == 1 && theInput.IsMouseHidden())
            {
                // The "Go back." cursor is flipped and placed to the right of the text, mirroring
                // the "Yes!" cursor.
                tr.DrawSpriteToScreenCoordinates(swordSprite, (int)(drawPos.X + 110 + (int)(8 * fCursorBlinkCounter)), (int)drawPos.Y, 64, 20, true);
            }
            ui_mouseFrame asdf2 = theUIFrames.AddFrame((int)drawPos.X - 16, (int)drawPos.Y, 64, 32, 4, "proofdialog_rejectchanges");
            asdf2.RemoveIfFalse = dmUICallbacks.ProofDialogInConfirmMode;
            asdf2.funcOnClick = dmUICallbacks.ProofDialog_RejectChanges;
            tr.DrawString("Go back.", drawPos, Color.White);
        }

        /// <summary>
        /// Writes all four working values back as base stats. Untouched stats are written with
        /// their unchanged value. It also stores the remaining proofs and clears bSpendProofsMode,
        /// which ends the dialog and makes InConfirmMode return false.
        /// </summary>
        public void ConfirmProofOfStremfSpending()
        {
            // Save our stuff to the saved whatever
            for (CharacterStat theStat = CharacterStat.STAT_Stremf; (int)theStat < 4; theStat++)
            {
                activeCreature.AssignBaseStat(theStat, statChanges[(int)theStat].currentValue);
            }
            dmGazetteer.academyProgress.iUnspentProofsOfStremf = iProofsRemaining;

            dmAudio.PlayFX("ui_confirm");

            theGame.bSpendProofsMode = false;
        }

        /// <summary>
        /// Acts on the row in iSelectionIdx, which Draw has already set from the hovered frame. It
        /// returns whether a point was actually bought.
        /// </summary>
        public bool TryIncrease(int statIndex)
        {
            if (statChanges[iSelectionIdx].CanAffordIncrease(iProofsRemaining))
            {
                iProofsRemaining -= statChanges[iSelectionIdx].IncreaseStatOneStep();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refunds one step on the selected row if it is above its starting value. It returns
        /// whether anything changed.
        /// </summary>
        public bool TryDecrease(int statIndex)
        {
            if (statChanges[iSelectionIdx].CanDecrease())
            {
                iProofsRemaining += statChanges[iSelectionIdx].DecreaseStatOneStep();
                return true;
            }

            return false;
        }

        public void HandleInput()
        {
            List<ActionButton> ExecutedActions = theGame.theInput.ExecutedActions;
            // The else-if chain handles at most one action per call, in the order Up, Down, Right,
            // Left, then Close/Enter.
            if (pstate == ProofOfStremfDialogState.spendpoints)
            {
                if (ExecutedActions.Contains(ActionButton.Up))
                {
                    iSelectionIdx--;
                }
                else if (ExecutedActions.Contains(ActionButton.Down))
                {
                    iSelectionIdx++;
                }
                else if (ExecutedActions.Contains(ActionButton.Right))
                {
                    if (statChanges[iSelectionIdx].CanAffordIncrease(iProofsRemaining))
                    {
                        iProofsRemaining -= statChanges[iSelectionIdx].IncreaseStatOneStep();
                        dmAudio.PlayUIFX("ui_click_01");
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_back_02");
                    }
                }
                else if (ExecutedActions.Contains(ActionButton.Left))
                {
                    if (statChanges[iSelectionIdx].CanDecrease())
                    {
                        iProofsRemaining += statChanges[iSelectionIdx].DecreaseStatOneStep();
                        dmAudio.PlayUIFX("ui_click_02");
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_back_02");
                    }
                }
                else if (ExecutedActions.Contains(ActionButton.Close) || ExecutedActions.Contains(ActionButton.Enter))
                {
                    // Entering confirm preselects "Go back", so a repeated Enter press returns to
                    // editing instead of saving.
                    iSelectionIdx = 1;
                    pstate = ProofOfStremfDialogState.confirm;
                }

                // Clip the selection index
                if (iSelectionIdx < 0)
                {
                    iSelectionIdx = 0;
                }
                else if (iSelectionIdx >= 4)
                {
                    iSelectionIdx = 3;
                }
            }
            else if (pstate == ProofOfStremfDialogState.confirm)
            {
                if (ExecutedActions.Contains(ActionButton.Left))
                {
                    iSelectionIdx = 0;
                }
                else if (ExecutedActions.Contains(ActionButton.Right))
                {
                    iSelectionIdx = 1;
                }
                else if (ExecutedActions.Contains(ActionButton.Close))
                {
                    // Returning to spending keeps iSelectionIdx at 0 or 1, and both are valid stat
                    // rows.
                    pstate = ProofOfStremfDialogState.spendpoints;

                }
                else if (ExecutedActions.Contains(ActionButton.Enter))
                {
                    if (iSelectionIdx == 0)
                    {
                        ConfirmProofOfStremfSpending();
                    }
                    else
                    {
                        pstate = ProofOfStremfDialogState.spendpoints;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the pending stat changes and proof count as they are, so the player can keep
        /// editing.
        /// </summary>
        public void GoBackToSpendingPoints()
        {
            pstate = ProofOfStremfDialogState.spendpoints;
        }

        public bool InConfirmMode()
        {
            // Returns false once spend-proofs mode has ended, even if pstate was left at confirm
            // when the changes were saved.
            if (!theGame.bSpendProofsMode)
            {
                return false;
            }
            return (pstate == ProofOfStremfDialogState.confirm);
        }
    }
}
