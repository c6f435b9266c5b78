/*
 * Routes one frame of player input, already collected as actions in theInput.ExecutedActions, to
 * whichever screen, dialog or gameplay code currently owns it. One method walks a priority ladder
 * of mode flags held as game fields. Overlays such as the context menu, console, text boxes and
 * full-screen panels come first and usually return after handling. After them the Close action is
 * matched against open dialogs, then menu hotkeys are handled, and last come hero actions:
 * waiting, entering areas, targeting and movement. Many branches set shared flags such as
 * bUpdateWorldThisTick and bChangeMapThisFrame, so the order of checks decides which mode wins
 * when several flags are set at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using static System.String;
using static Steamworks.SteamAPI;
using static Steamworks.SteamUtils;
using static Steamworks.SteamClient;
using static Steamworks.SteamFriends;
using static Steamworks.SteamUserStats;
using System.Windows.Forms;
using Steamworks;

namespace DungeonMans
{
    public partial class dmGame : Game
    {


		/// <summary>
		/// The frame's GameTime stamps lastInputReceivedTime and is passed on to the shop and
		/// inventory handlers. Each early return means a mode has claimed this frame's actions.
		/// Code placed after a branch therefore runs only when none of the earlier modes is active.
		/// A new mode check must go at the point in the ladder where it should outrank, or yield
		/// to, the existing ones.
		/// </summary>
		private void CheckControllerInputForGame(PlayerIndex _playerIndex, GameTime gameTime)
		{
            // Icon states are refreshed before any mode check, so the mouse and gamepad prompts
            // stay current even in frames where an overlay takes all input and returns early.
            UpdateMouseIconState();
            UpdateGamepadIconState();


            // An open context menu sees input first. If its HandleInput returns false the frame
            // ends here. If it returns true, routing carries on through the rest of the ladder
            // with the same actions.
            if (bContextMenuOpen && _contextSensitiveMenu != null)
            {
                if (!_contextSensitiveMenu.HandleInput())
                {
                    return; // The context menu will kill itself when it is done.
                }
            }

            // Any executed action stops resting and records the time of the input. This runs
            // before the console and overlay checks, so input that goes to a text box or the
            // console also counts as activity.
            if (theInput.ExecutedActions.Count > 0)
            {
                dungeonMans.bResting = false;
                lastInputReceivedTime = gameTime.TotalGameTime;
            }

            #region CYMERO!
            // Console mode takes the whole frame, so none of the text box, menu or gameplay
            // handlers below run while it is on.
            if (bConsoleMode)
            {
                HandleConsoleInput();
                return;
            }
            #endregion


            // Only a visible active text box owns the input. A hidden one is ignored and routing
            // falls through to the next mode.
            if (theInput.activeTextbox != null && theInput.activeTextbox.Hidden == false)
            {
                theInput.activeTextbox.HandleInput();
                return;
            }

            // The feedback entry and then the single-line and multi-line dialog text boxes each
            // take the frame in turn, so the first one that is active wins.
            if (bSendFeedbackMode)
            {
                HandleFeedbackInput();
                return;
            }


            if (dialogTextBox.IsActive())
            {
                dialogTextBox.HandleInput();
                return;
            }

            if (dialogMultiLineTextBox.IsActive())
            {
                dialogMultiLineTextBox.HandleInput();
                return;
            }

 

            // The full-screen panels from here on receive the executed action list directly and
            // end the frame. Their order sets precedence when more than one of these flags is set.
            if (bPay2LoseMenuMode)
            {
                dmPay2Lose.HandleInput(theInput.ExecutedActions);
                return;
            }

            if (bLeaderboardsMode)
            {
                theLeaderboards.HandleInput(theInput.ExecutedActions);
                return;
            }


            if (bRenownItemUIMode)
            {
                dmRenownedItemUI.HandleInput(theInput.ExecutedActions);
                return;
            }


            if (bSelectPowerMode)
            {
                dmSkillsAndPowersMenu2023.HandleInput(theInput.ExecutedActions);
                return;
            }

            else if (bShowPetChromificationMode)
            {
                // The panels in this else-if chain do not return. All remaining routing sits in
                // the final else, though, so a set flag here still ends processing for the frame
                // once its handler finishes.
                dmPetChromificationPanel.HandleInput(theInput.ExecutedActions);
            }
            else if (bShowPetMenuMode)
            {
                dmPetMenu.HandleInput(theInput.ExecutedActions);
            }
            else if (bCartographyDeskMode)
            {
                dmCartographyDesk.HandleInput(theInput.ExecutedActions);
            }
            else if (bVSMenuMode)
            {
                DungeonMans.VSMode.dmVSMode.HandleInput(theInput.ExecutedActions);
            }
            else if (bDrawFullCombatLog)
            {
                // While the full combat log is shown, Close or the log toggle hides it and brings
                // the game UI back. The up actions lower combatLogStartingMessage by one and the
                // down actions raise it by one.
                if (theInput.ExecutedActions.Contains(ActionButton.Close) || theInput.ExecutedActions.Contains(ActionButton.ToggleFullCombatLog))
                {
                    ToggleDrawFullCombatLog();
                    bHideGameUI = false;
                }
                if (theInput.ExecutedActions.Contains(ActionButton.MouseWheel_Up) || theInput.ExecutedActions.Contains(ActionButton.CombatLogUp) || theInput.ExecutedActions.Contains(ActionButton.Up))
                {
                    combatLogStartingMessage -= 1;
                }
                if (theInput.ExecutedActions.Contains(ActionButton.MouseWheel_Down) || theInput.ExecutedActions.Contains(ActionButton.CombatLogDown) || theInput.ExecutedActions.Contains(ActionButton.Down))
                {
                    combatLogStartingMessage += 1;
                }

                // Clamps the scroll offset into 0..iMaxLogMessages. With iMaxLogMessages of 50,
                // for example, an offset of 51 becomes 50 and -1 becomes 0, so repeated presses at
                // either end have no effect.
                combatLogStartingMessage = Math.Max(0, Math.Min(iMaxLogMessages, combatLogStartingMessage));
            }
            else
            {
                // Outside the inventory the dedicated log keys scroll the small log: CombatLogUp
                // raises the offset and CombatLogDown lowers it. Inside the inventory they are
                // ignored. The same clamp then applies in both cases.
                if (!bInventoryMode)
                {
                    if (theInput.ExecutedActions.Contains(ActionButton.CombatLogUp))
                    {
                        combatLogStartingMessage += 1;
                    }
                    if (theInput.ExecutedActions.Contains(ActionButton.CombatLogDown))
                    {
                        combatLogStartingMessage -= 1;
                    }
                }
                combatLogStartingMessage = Math.Max(0, Math.Min(iMaxLogMessages, combatLogStartingMessage));

                // Any open scrollbox captures the frame. Only focused ones receive input, and
                // closed ones are pruned after the loop rather than inside it, because removing
                // from a List during foreach throws. The return means no Close handling, hotkeys
                // or hero actions run while the scrollbox list is non-empty.
                if (theRenderer.activeScrollboxes.Count > 0)
                {
                    foreach (ui_scrollbox scrollbox in theRenderer.activeScrollboxes)
                    {
                        if (scrollbox.bIsFocused)
                        {
                            scrollbox.HandleInput();
                        }
                    }
                    theRenderer.activeScrollboxes.RemoveAll(sb => sb.bShouldCloseMe);

                    return;
                }


                // Close is matched against a fixed priority list: targeting, console, options, the
                // how-many dialog, crafting, armory, shop, the shared group of menu modes, then
                // the proof, shard and museum dialogs, the context menu and the death log. Only
                // the first matching mode reacts. If none match, the options menu opens.
                if (theInput.ExecutedActions.Contains(ActionButton.Close))
                {
                    // Every Close press cancels any chambered special power before the mode
                    // checks, whichever mode then handles the press. The null-conditional calls
                    // make this do nothing when there is no hero or no chambered power.
                    dungeonMans?.chamberedSpecialPower?.HandleCancel();


                    // Cancelling targeting ends the frame, so the same Close press cannot also
                    // close a menu underneath.
                    if (targetingIcon != null)
                    {
                        TurnOffTargetingAndItemUseMode();
                        return;
                    }
                    else if (bConsoleMode == true)
                    {
                        bConsoleMode = false;
                    }
                    else if (bOptionsMode)
                    {
                        // Leaving options with Close writes the settings to disk at once and plays
                        // the back sound.
                        ToggleOptionsMode(false);
                        WriteSettingsToDisk();
                        dmAudio.PlayUIFX("ui_back_02");
                    }
                    else if (bGenericHowManyMode && genericHowManyDialog != null)
                    {
                        // The how-many dialog cancels its exchange and ends the frame. Crafting
                        // and armory instead pass the press on to their own handlers, which decide
                        // how to back out.
                        genericHowManyDialog.CancelItemExchange();
                        return;
                    }
                    else if (bCraftItemMode)
                    {
                        dmArmory.HandleCraftItemInput();
                        return;
                    }
                    else if (bArmoryMode)
                    {
                        dmArmory.HandleArmoryInput();
                        return;
                    }
                    else if (bShopMode)
                    {
                        // In the shop, Close first dismisses an open dialog box through OnEscape
                        // and leaves the shop open. A second Close, with no dialog left, closes
                        // the shop.
                        if (currentDialogBox != null)
                        {
                            bDialogBoxMode = false;
                            if (currentDialogBox != null)
                            {
                                currentDialogBox.OnEscape();
                            }
                            return;
                        }
                        else
                        {
                            bShopMode = false;
                            // actionOnShopClose is a one-shot callback. It is invoked once and
                            // then cleared, so a later shop closing does not run it again.
                            if (actionOnShopClose != null)
                            {
                                actionOnShopClose.Invoke();
                                actionOnShopClose = null;
                            }
                            if (dungeonMans != null)
                            {
                                dungeonMans.ClearNewStatusFromInventoryItems();
                            }
                            bHideGameUI = false;
                        }
                    }
                    else if (bGameMenuIsOpen || bMonsterKnowledgeMuseumMode || bHelpMode || bDialogBoxMode || bInventoryMode || bAreaMapMode || bShowMasteriesMode || bSelectPowerMode || bShouldShowEquippedItemsInInventoryList || bSendFeedbackMode)
                    {
                        // The one place where all the dialog modes get turned off.
                        bool bWasAmbushingBros = false;
                        // The ambush reason is read before TurnOffAllDialogModes runs, so the
                        // decision reflects the dialog that was open when Close was pressed.
                        // Closing that dialog this way still spawns the encounter at the hero's
                        // location. The start condition is then reset to normal, so a special
                        // start applies only once.
                        if (bDialogBoxMode && dungeonMans != null && dungeonMans.dialogReason == HeroDialogReason.HERODR_OutdoorAmbush)
                        {
                            bWasAmbushingBros = true;
                        }
                        // This one call closes every mode named in the condition above together.
                        // Inventory items then lose their new status and the game UI is shown
                        // again.
                        TurnOffAllDialogModes();
                        dungeonMans.ClearNewStatusFromInventoryItems();
                        if (bWasAmbushingBros)
                        {
                            SpawnOutdoorEncounter(dungeonMans.Location, dungeonMans.strOverworldEncounterArc, dungeonMans.overworldEncounterStartCondition);

                            dungeonMans.overworldEncounterStartCondition = OverworldEncounterStartCondition.normal; // we did it, we've paid off our debt for the 'best encounter' perk
                        }
                        bHideGameUI = false;
                    }
                    else if (bSpendProofsMode)
                    {
                        // The proof, shard and museum dialogs get the Close press through their
                        // own HandleInput, which lets each dialog decide whether to close. The
                        // frame ends either way.
                        spendProofsDialog?.HandleInput();
                        return;
                    }

                    else if (bMoveShardsMode)
                    {
                        moveShardDialog?.HandleInput();
                        return;
                    }
                    else if (bMuseumItemMode)
                    {
                        museumIdentifyItemsDialog?.HandleInput();
                        return;
                    }

                    else if (bContextMenuOpen)
                    {
                        // The context menu is closed by Close only when no higher-priority mode
                        // matched, and the frame then ends.
                        CloseContextMenu();
                        return;
                    }
                    else if (bDrawDeathLog)
                    {
                        // do nothing! We want the Hero's Log on display and we're ok with keeping it open.
                        return;
                    }
                    else
                    {
                        // With nothing open, Close brings up the options menu. Close is then
                        // removed from the action list so that handlers reached later in this same
                        // frame do not act on the same press.
                        ToggleOptionsMode(true);
                        theInput.ExecutedActions.Remove(ActionButton.Close);
                    }
                } // Close Action is handled above here


                // Cymero Updates!
                if (bSpendProofsMode)
                {
                    // These dialogs also receive input in frames without Close. The proof and
                    // museum dialogs end the frame. The other branches of this chain skip the
                    // hotkey block, which sits in the final else, so they end the method too.
                    spendProofsDialog?.HandleInput();
                    return;
                }
                if (bMuseumItemMode)
                {
                    museumIdentifyItemsDialog?.HandleInput();
                    return;
                }
                else if (bMonsterKnowledgeMuseumMode)
                {
                    // Capture input so the player can't go around while in this mode.
                }

                else if (bGenericHowManyMode)
                {
                    // If console mode is on while the how-many dialog is open, console input is
                    // also processed in the same frame, after the dialog has handled its input.
                    if (genericHowManyDialog != null)
                    {
                        genericHowManyDialog.HandleInput();
                        if (bConsoleMode)
                        {
                            HandleConsoleInput();
                        }
                    }
                }
                else if (bMoveShardsMode)
                {
                    if (moveShardDialog != null)
                    {
                        moveShardDialog.HandleInput();
                    }
                }
                else if (bOptionsMode)
                {
                    // Both renderer sliders are updated only when the first one exists, so
                    // tempTestoSlider2 must be non-null whenever tempTestoSlider is. The options
                    // handler then takes the rest of the frame.
                    if (theRenderer.tempTestoSlider != null)
                    {
                        theRenderer.tempTestoSlider.Update();
                        theRenderer.tempTestoSlider2.Update();
                    }
                    HandleOptionsInput();
                    // and that should be that
                    return;
                }
                else if (bAreaMapMode)
                {
                    // The area map handles its own input. The death log branch below is empty, so
                    // while that log is shown no hotkeys or hero actions run.
                    HandleMapInput();
                }
                else if (bDrawDeathLog)
                {
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.OpenPetMenu))
                {
                    // OpenPetMenu toggles the pet menu. With an active pet, the menu opens on that
                    // pet with a sound. With no pet, the hero can summon a bird instead, but only
                    // if the bird egg pocket holds an item and the inventory holds a
                    // bird_battle_pipes item.
                    if (bShowPetMenuMode)
                    {
                        bShowPetMenuMode = false;
                    }
                    else
                    {
                        if (dungeonMans.GetActivePet() != null)
                        {
                            bShowPetMenuMode = true;
                            dmPetMenu.SetBird(dungeonMans.GetActivePet());
                            dmAudio.PlayUIFX("open_dialog");
                        }
                        else // If you don't have a pet
                        {
                            // The summon runs through the sp_press_bird_button archetype's script
                            // method, with the hero's own location passed as both positions. The
                            // cast requires that archetype to be a dmSpecialPower. The 100 action
                            // points are deducted here, not by the power.
                            if (dungeonMans.GetItemForSlot(ESlot.ES_BirdEggPocket) != null && dungeonMans.GetItemInInventoryOfThisArchetype("bird_battle_pipes") != null)
                            {
                                dmSpecialPower power = ReadGenerationDataArchetype_DontChangeTheseReturnValuesAlviria("sp_press_bird_button") as dmSpecialPower;

                                power.dmscript_summon_pet_bird(dungeonMans, dungeonMans.Location, dungeonMans.Location);
                                dungeonMans.iCurrentAP -= 100;
                            }
                        }
                    }

                }
                else if (theInput.ExecutedActions.Contains(ActionButton.ToggleFullCombatLog))
                {
                    // Switching to the full combat log here means that from the next frame the
                    // full-log branch near the top owns the input.
                    ToggleDrawFullCombatLog();
                }
                else
                {
                    // The item to act on is the one under the mouse when the mouse is visible.
                    // Otherwise, with the inventory open, it is the highlighted row.
                    if (theInput.ExecutedActions.Contains(ActionButton.IdentifySelectedItem))
                    {
                        // The highlighted row is used only when iCymeroInvItemIdx lies inside
                        // displayInventoryList. An index of -1, or one past the end, yields no
                        // item and the shortcut does nothing.
                        dmItem identItem = null;
                        if (!theInput.IsMouseHidden())
                        {
                            identItem = theInput.GetItemInActiveFrame();
                        }
                        else if (bInventoryMode == true && displayInventoryList != null && iCymeroInvItemIdx >= 0 && iCymeroInvItemIdx < displayInventoryList.Count)
                        {
                            identItem = displayInventoryList[iCymeroInvItemIdx].myItem;
                        }
                        if (identItem != null)
                        {
                            // A handled identify ends the frame, so the same press cannot also
                            // trigger a drop or other hotkeys. When no item is found, routing
                            // continues.
                            IdentifyItemFromUIViaShortcut(identItem);
                            return;
                        }
                    }
                    if (theInput.ExecutedActions.Contains(ActionButton.DropItem))
                    {
                        // Drop picks its item the same way as identify. It does not drop directly:
                        // it opens the destroy-item confirmation dialog and ends the frame.
                        dmItem dropItem = null;
                        if (!theInput.IsMouseHidden())
                        {
                            dropItem = theInput.GetItemInActiveFrame();
                        }
                        else if (bInventoryMode == true && displayInventoryList != null && iCymeroInvItemIdx >= 0 && iCymeroInvItemIdx < displayInventoryList.Count)
                        {
                            dropItem = displayInventoryList[iCymeroInvItemIdx].myItem;
                        }
                        if (dropItem != null)
                        {
                            DisplayDestroyItemDialog(dropItem);
                            return;
                        }
                    }

                    if (theInput.ExecutedActions.Contains(ActionButton.Debug))
                    {
                        // Debug flips the hero's debug flag and shows or hides the external
                        // console to match the new value.
                        dungeonMans.bDebugMode = !dungeonMans.bDebugMode;
                        ShowExternalConsole(dungeonMans.bDebugMode);
                    }
                    // We are checking for console mode HERE so the hotkey doesn't input "`" into the text box.
                    if (theInput.ExecutedActions.Contains(ActionButton.Console))
                    {
                        // The main menu's input box is reset to an active, empty,
                        // not-yet-collected state before console mode starts, and the game UI is
                        // unhidden.
                        this.mainMenu.bInputBoxActive = true;
                        this.mainMenu.bInputBoxReadyForCollection = false;
                        this.mainMenu.strCurrentInputText = "";

                        bConsoleMode = true;
                        bHideGameUI = false;
                    }





                    // Exactly one handler is chosen from here: a standard dialog box (not the
                    // inventory-equipment kind), the shop, the quest dialogs, or else the general
                    // hotkey and gameplay path. Reading currentDialogBox here requires it to be
                    // set whenever bDialogBoxMode is.
                    if (bDialogBoxMode && currentDialogBox.bUseInventoryEquipmentDialogBox == false)
                    {
                        HandleDialogBoxInput();
                    }
                    else if (bShopMode)
                    {
                        HandleShopInput(gameTime);
                    }
                    else if (bQuestAcceptDialogMode || bQuestTurnInDialogMode)
                    {
                        HandleQuestDialogInput();
                    }
                    else
                    {
                        // Hotkeys that are always active!
                        if (bWaitingForPlayerToPressEnterOrSpace)
                        {
                            // While a log message waits for Enter or Space, Select clears the wait
                            // flag and removes those prompt messages from the log. Other actions
                            // still go on below in the same frame.
                            if (theInput.ExecutedActions.Contains(ActionButton.Select))
                            {
                                bWaitingForPlayerToPressEnterOrSpace = false;
                                ClearEnterMessagesFromLog();
                            }
                        }

                        // On a hero with bUndying, the O key refills stamina, mana and ire to
                        // their maxima and sets five deadpulses. This reads KeyPressedList, the
                        // raw key list, not ExecutedActions.
                        if (theInput.KeyPressedList.Contains(Microsoft.Xna.Framework.Input.Keys.O) && dungeonMans.bUndying)
                        {
                            dungeonMans.stamina = dungeonMans.maxStamina;
                            dungeonMans.mana = dungeonMans.maxMana;
                            dungeonMans.ireValue = dungeonMans.maxIre;
                            dungeonMans.SetDeadpulses(5);
                        }

                        if (bHelpMode)
                        {
                            // Help text scrolls three lines per press, and iReadMeLine is not
                            // bounded here.
                            if (theInput.ExecutedActions.Contains(ActionButton.Up))
                            {
                                iReadMeLine -= 3;
                            }

                            if (theInput.ExecutedActions.Contains(ActionButton.Down))
                            {
                                iReadMeLine += 3;
                            }
                        }

                        // The armory also receives input in the general path, not only when Close
                        // is pressed.
                        if (bArmoryMode)
                        {
                            dmArmory.HandleArmoryInput();
                        }





                        // Movement is queued only when no overlay mode is open and no delaying
                        // event or coroutine is running. Otherwise the queue is cleared, so a step
                        // held while a menu or blocking event was up is not replayed when it ends.
                        if (!bHelpMode && !bMuseumItemMode && !bArmoryMode && !bDialogBoxMode && !bInventoryMode && !bDrawDeathLog && !bAreaMapMode &&
                            !bShopMode && !bShowMasteriesMode && !bSelectPowerMode && !bSelectInventoryItemForEffectMode && !bArmoryMode && NoDelayingEventsOrCoroutines() == true)
                        {
                            // Queue movement so that if the player is holding down a direction, but an artifact is taking a while to speak, we can respond immediately
                            for (int i = (int)ActionButton.Up; i <= 7; ++i)
                            {
                                // A pressed direction replaces the queue unless it is already
                                // queued, so the queue holds at most one step. If two directions
                                // fire in one frame, the one with the higher ActionButton value in
                                // the range Up..7 ends up queued, because each later match clears
                                // the earlier one.
                                if ((theInput.MovementQueue.Count <= 0 || !theInput.MovementQueue.Contains((ActionButton)i)) && theInput.MovementQueue.Count <= 3 && theInput.ExecutedActions.Contains((ActionButton)i))
                                {
                                    theInput.MovementQueue.Clear();
                                    theInput.MovementQueue.Enqueue((ActionButton)i);
                                }
                            }
                        }
                        else
                        {
                            theInput.ClearQueuedMovement();
                        }


                        // The hotbar index shifts by one per press. If both keys fire in the same
                        // frame, the decrease wins.
                        if (theInput.ExecutedActions.Contains(ActionButton.DecreaseHotbarIndex))
                        {
                            theUIFrames.AdjustHotbarIndex(-1);
                        }
                        else if (theInput.ExecutedActions.Contains(ActionButton.IncreaseHotbarIndex))
                        {
                            theUIFrames.AdjustHotbarIndex(1);
                        }



                        #region Hero Platform Is PLAY!
                        // Everything below acts in the world, so it waits until the turn phase is
                        // WaitForHeroAction and the hero's smooth move has finished. Until then
                        // the frame ends here, and any queued movement stays queued for a later
                        // frame.
                        if (gamePhase != GameTurnPhase.WaitForHeroAction || !dungeonMans.DoneSmoothMoving())
                        {
                            return;
                        }

                        // Each gamepad target direction is checked separately, so several can fire
                        // in one frame, each selecting from the result of the previous one.
                        if (theInput.ExecutedActions.Contains(ActionButton.GamepadTargetLeft))
                        {
                            SelectNextTargetFromDirection(CompassDirection.CD_W);
                        }

                        if (theInput.ExecutedActions.Contains(ActionButton.GamepadTargetRight))
                        {
                            SelectNextTargetFromDirection(CompassDirection.CD_E);
                        }

                        if (theInput.ExecutedActions.Contains(ActionButton.GamepadTargetUp))
                        {
                            SelectNextTargetFromDirection(CompassDirection.CD_N);
                        }

                        if (theInput.ExecutedActions.Contains(ActionButton.GamepadTargetDown))
                        {
                            SelectNextTargetFromDirection(CompassDirection.CD_S);
                        }
                        #endregion

                        // Hotbar actions need positive action points, and they are ignored while
                        // the masteries, inventory or power selection screens are open.
                        if (dungeonMans.iCurrentAP > 0 && !bShowMasteriesMode && !bInventoryMode && !bSelectPowerMode)
                        {
                            // Now look for an executed hotbar action!
                            for (int iHotbarButton = 0; iHotbarButton < 10; iHotbarButton++)
                            {
                                int iActualButton = -1;
                                // Top-bar slot numbers are offset by held modifiers: Ctrl adds 10,
                                // otherwise Shift adds 20, otherwise Alt adds 30. For example,
                                // Hotbar3 (iHotbarButton 2) with Shift held resolves to slot 22.
                                // With Ctrl and Shift both held Ctrl wins, giving 12.
                                if (theInput.ExecutedActions.Contains((ActionButton)(((int)ActionButton.Hotbar1) + iHotbarButton)))
                                {
                                    iActualButton = iHotbarButton;
                                    if (theInput.bCtrlIsDown == true)
                                    {
                                        iActualButton += 10;
                                    }
                                    else if (theInput.bShiftIsDown == true)
                                    {
                                        iActualButton += 20;
                                    }
                                    else if (theInput.bAltIsDown == true)
                                    {
                                        iActualButton += 30;
                                    }
                                }
                                // The bottom bar maps to slots 40-49 and is read only when
                                // option_showBottomHotbar is on. It is checked after the top bar,
                                // so a bottom press in the same iteration overrides a top one.
                                if (theInput.ExecutedActions.Contains((ActionButton)(((int)ActionButton.BottomHotbar1) + iHotbarButton)) && option_showBottomHotbar)
                                {
                                    iActualButton = iHotbarButton + 40; // 40-49 are on the bottom bar
                                }

                                if (iActualButton != -1)
                                {
                                    // The first slot found activates its hotbar entry and ends the
                                    // frame. At most one hotbar action fires per frame, and the
                                    // lowest-numbered button wins.
                                    theInput.HandleActivationOfHotbarable(theUIFrames.GetHotbarableFromHotbar(iActualButton), theUIFrames.GetHotbarButton(iActualButton));
                                    return;
                                }
                            }
                        }

                        // ShowMap toggles the area map. Opening it closes other dialogs and
                        // anchors the map on the hero; on the overworld level it activates the
                        // overworld map first. It does not open while an inventory item is being
                        // chosen for an effect. The frame ends in every case.
                        if (theInput.ExecutedActions.Contains(ActionButton.ShowMap))
                        {
                            if (bAreaMapMode)
                            {
                                TurnOffAllDialogModes();
                            }
                            else if (!bSelectInventoryItemForEffectMode)
                            {
                                TurnOffAllDialogModes();
                                dungeonMans.drawAreaMapAnchor = dungeonMans.Location;
                                if (theCurrentLevel == theWorld)
                                {
                                    theOverworldMap.ActivateMap();
                                }
                                bAreaMapMode = true;
                                bGameMenuIsOpen = true;
                            }
                            return;
                        }

                        // OpenGameMenu is a separate if, not part of the chain below. After it
                        // opens the main menu, the same frame can still reach the
                        // bDrawMainInGameMenu branch and pass input to HandleMainGameMenuInput
                        // when no other menu key was pressed.
                        if (theInput.ExecutedActions.Contains(ActionButton.OpenGameMenu))
                        {
                            if (bGameMenuIsOpen)
                            {
                                TurnOffAllDialogModes();
                            }
                            else
                            {
                                TurnOffAllDialogModes();
                                bDrawMainInGameMenu = true;
                                bGameMenuIsOpen = true;
                                dmAudio.PlayUIFX("open_dialog");
                            }
                        }

                        // ShowCharacterStatus closes the main menu if it is drawn. Otherwise it
                        // marks the battle cache dirty and recalculates the hero's stats before
                        // opening that menu.
                        if (theInput.ExecutedActions.Contains(ActionButton.ShowCharacterStatus))
                        {
                            if (bDrawMainInGameMenu)
                            {
                                TurnOffAllDialogModes();
                            }
                            else
                            {
                                TurnOffAllDialogModes();
                                dungeonMans.DirtyBattleCache();
                                dungeonMans.RecalculateStats();
                                bDrawMainInGameMenu = true;
                                bGameMenuIsOpen = true;
                            }

                        }
                        else if (theInput.ExecutedActions.Contains(ActionButton.ShowMasteries))
                        {
                            // Masteries slide in or out with the panel. Opening them turns off
                            // inventory mode, so the two screens are not shown together.
                            theUIFrames.skillsAndMasteriesPanel.ToggleSlideState();
                            bShowMasteriesMode = !bShowMasteriesMode;
                            if (bShowMasteriesMode == true)
                            {
                                bInventoryMode = false;
                            }
                        }
                        else if (theInput.ExecutedActions.Contains(ActionButton.ShowUsablePowers))
                        {
                            // The power menu is opened and closed through its own methods rather
                            // than by setting bSelectPowerMode directly.
                            if (bSelectPowerMode)
                            {
                                dmSkillsAndPowersMenu2023.CloseMenu();
                            }
                            else
                            {
                                dmSkillsAndPowersMenu2023.OpenMenu();
                            }
                        }
                        else if (theInput.ExecutedActions.Contains(ActionButton.ShowHelp))
                        {
                            ShowMansual();
                        }
                        else if (theInput.ExecutedActions.Contains(ActionButton.ShowQuests))
                        {
                            // The quest log, inventory and equipment keys toggle. A second press
                            // closes all dialog modes through TurnOffAllDialogModes.
                            if (bQuestLogMode)
                            {
                                TurnOffAllDialogModes();
                            }
                            else
                            {
                                TurnOffAllDialogModes();
                                bQuestLogMode = true;

                                bGameMenuIsOpen = true;
                            }
                        }
                        else if (theInput.ExecutedActions.Contains(ActionButton.ShowInventory))
                        {
                            // ShowInventory opens the list filtered to dmConsumable items.
                            // ShowEquipment opens the inventory panel through OpenInventoryPanel
                            // and cancels any active targeting first.
                            if (bInventoryMode)
                            {
                                TurnOffAllDialogModes();
                            }
                            else
                            {
                                TurnOffAllDialogModes();
                                bInventoryMode = true;
                                
                                FillInventoryListWithItems(typeof(dmConsumable));
                                bGameMenuIsOpen = true;
                            }
                        }
                        else if (theInput.ExecutedActions.Contains(ActionButton.ShowEquipment))
                        {
                            if (bInventoryMode)
                            {
                                TurnOffAllDialogModes();
                            }
                            else
                            {
                                if (targetingIcon != null)
                                {
                                    TurnOffTargetingAndItemUseMode();
                                }
                                OpenInventoryPanel();
                            }
                        }
                        else if (bDrawMainInGameMenu)
                        {
                            // When no toggle key fired, the open menu gets its handler. The
                            // inventory handler also runs while an item is being picked for an
                            // effect.
                            HandleMainGameMenuInput();
                        }
                        else if (bInventoryMode || bSelectInventoryItemForEffectMode == true)
                        {
                            HandleCymeroInventoryInput(gameTime);
                        }
                        else if (bQuestLogMode)
                        {
                            HandleQuestLogInput();
                        }
                        else if (bShowMasteriesMode)
                        {
                            // The masteries handler's result is stored on the renderer as the
                            // perk-select button state for drawing.
                            theRenderer.bPerkSelectButtonPressed = GetMasteriesMenuInput();
                        }
                        else if (bSelectPowerMode)
                        {
                            // The power list shows usable powers first, then the powers not usable
                            // right now, with hidden ones removed. An empty list ends the frame.
                            bool bSelectButtonPressed = GetPowerSelectBoxInput();

                            List<dmSpecialPower> usablePowers = dungeonMans.GetUsablePowers();
                            
                            int successfulSpecialPowerCount = usablePowers.Count;

                            // Also list the powers that aren't usable right now.
                            foreach (dmSpecialPower power in dungeonMans.specialPowers)
                            {
                                if (!power.bHideFromLists && !usablePowers.Contains(power))
                                {
                                    usablePowers.Add(power);
                                }
                            }

                            usablePowers.RemoveAll(p => p.bHideFromLists); //just to be safe
                            successfulSpecialPowerCount  = usablePowers.Count;
                            if (successfulSpecialPowerCount
                                == 0)
                            {
                                return;
                            }

                            // iListBoxIndex wraps around the list. With four powers, any negative
                            // index becomes 3, and 4 or more becomes 0.
                            if (iListBoxIndex < 0)
                            {
                                iListBoxIndex = successfulSpecialPowerCount -  1;
                            }

                            if (iListBoxIndex >= successfulSpecialPowerCount)
                            {
                                iListBoxIndex = 0;
                            }

                            dmSpecialPower shownPower = usablePowers[iListBoxIndex];

                            // Select tries the shown power. The menu stays open when
                            // TryUsingHeroPower returns false and closes when it returns true.
                            if (bSelectButtonPressed)
                            {
                                bSelectPowerMode = !TryUsingHeroPower(shownPower);
                            }

                            // Hotkey configuration
                            int number = 1; // KeyboardNumberRowShortcut

                            // A record-slot action pressed while a power is shown binds that power
                            // to a hotkey. number starts at 1 for RecordSlot1 and rises with each
                            // enum step up to value 52. The Ctrl +10, Shift +20 and Alt +30
                            // offsets then apply, so the third record slot with Alt held stores
                            // slot 33.
                            for (ActionButton hotkey = ActionButton.RecordSlot1; (int)hotkey <= 52; ++hotkey)
                            {
                                if (theInput.ExecutedActions.Contains(hotkey))
                                {
                                    int iHotbarButton = number;
                                    if (theInput.bCtrlIsDown == true)
                                    {
                                        iHotbarButton += 10;
                                    }
                                    else if (theInput.bShiftIsDown == true)
                                    {
                                        iHotbarButton += 20;
                                    }
                                    else if (theInput.bAltIsDown == true)
                                    {
                                        iHotbarButton += 30;
                                    }
                                    dmGazetteer.SetPowerHotkey(iHotbarButton, shownPower);
                                }

                                number += 1;
                            }
                        }
                        else if (theInput.ExecutedActions.Contains(ActionButton.RestUntilHealed))
                        {
                            // The rest prompt is a small dialog tagged HERODR_AskForRest. When the
                            // sleepyness modifier is active, a third "Sleep." response is added
                            // and the question mentions making camp, so response index 2 exists
                            // only in that case.
                            string strAskYouForRest = "Rest until healed?";
                            string[] possibleResponses;

                            if (dmPay2Lose.GetModifier(EPay2LoseModifiers.sleepyness_active) > 0)
                            {
                                possibleResponses = new string[3]; possibleResponses[0] = "Yes."; possibleResponses[1] = "No."; possibleResponses[2] = "Sleep.";
                                strAskYouForRest = "Rest or make camp and Sleep?";
                            }
                            else
                            {
                                possibleResponses = new string[2]; possibleResponses[0] = "Yes."; possibleResponses[1] = "No.";
                            }

                            dmDialogBox db = new dmDialogBox(dungeonMans, strAskYouForRest, possibleResponses);
                            db.bUseSmallBox = true;
                            dungeonMans.dialogReason = HeroDialogReason.HERODR_AskForRest;
                            SpawnDialog(db);
                        }
                        else
                        {
                            // Wait is refused, with a log message and a failure sound, while
                            // targeting or while a power or consumable is chambered. Otherwise,
                            // with positive AP, it spends 100 AP, runs the hero's wait actions and
                            // drops any queued movement.
                            if (theInput.ExecutedActions.Contains(ActionButton.Wait))
                            {
                                if (bTargetingMode)
                                {
                                    AddStringToLog("^1Can't Wait while targeting.^7");
                                    dmAudio.PlayUIFX("ui_failure");
                                }
                                else if (dungeonMans != null && dungeonMans.chamberedSpecialPower != null || dungeonMans.chamberedConsumable != null)
                                {
                                    AddStringToLog("^1Can't Wait while preparing a special power.^7");
                                    dmAudio.PlayUIFX("ui_failure");
                                }
                                else
                                {
                                    if (dungeonMans.iCurrentAP > 0)
                                    {
                                        dungeonMans.iCurrentAP -= 100;
                                        dungeonMans.ExecuteSpecialWaitActions();
                                        theInput.MovementQueue.Clear();
                                    }
                                }
                            }

                            // These deltas collect this frame's step direction from the smart
                            // attack and from the movement event chosen further down.
                            int iDXPlayer = 0;
                            int iDYPlayer = 0;

                            // Saving does not end the frame, so other actions pressed in the same
                            // frame still run.
                            if (theInput.ExecutedActions.Contains(ActionButton.SaveGame))
                            {
                                SaveAllGameData();
                            }

                            // Target toggles look-targeting: cancelling removes the icon and
                            // starting creates it. When the mouse is hidden, the target reason is
                            // set to TR_Look.
                            if (theInput.ExecutedActions.Contains(ActionButton.Target))
                            {
                                if (bTargetingMode == true) // Cancel targeting mode
                                {
                                    bTargetingMode = false;
                                    RemoveTargetingIcon();
                                }
                                else
                                {
                                    bTargetingMode = true;
                                    CreateTargetingIcon();
                                    if (theInput.IsMouseHidden())
                                    {
                                        dungeonMans.targetReason = TargetingReason.TR_Look;
                                    }
                                }
                            }




							// Right-click opens a context menu shifted 16 pixels up and left of
							// the cursor. "Go here" is offered only for an explored, unclipped
							// tile that is neither wall nor sky. That tile's location is stored as
							// the hero's goalLocation before the AutoPathToGoalLocation entry is
							// added. Any other tile gets an entry with no action.
							if (theInput.ExecutedActions.Contains(ActionButton.ContextMenu_ViaRClick))
                            {
                                
                                Vector2 mousePosition = theInput.vMousePosition;
                                mousePosition.X -= 16; // Offset to center the context menu!
                                mousePosition.Y -= 16;
                                OpenContextMenu(mousePosition);
                                WorldTile tileUnderMouse = theCurrentLevel.GetTile(theRenderer.GetLocValueFromScreenCoordinates(theInput.vMousePosition));
                                
                                if (tileUnderMouse != null && tileUnderMouse.bExplored && !tileUnderMouse.bClipped && !tileUnderMouse.IsWall() && !tileUnderMouse.IsSky())
                                {
                                    dungeonMans.goalLocation = tileUnderMouse.Location;
                                    _contextSensitiveMenu.AddMessageAndAction("Go here", dmUICallbacks.AutoPathToGoalLocation);
                                }
                                else
                                {
                                    _contextSensitiveMenu.AddMessageAndAction("^8Can't go here^7", null);
                                }                     

                                // Rest is always offered. Sleep appears only under the sleepyness
                                // modifier, and the auto-stairs option only on dungeon levels.
                                _contextSensitiveMenu.AddMessageAndAction("Rest until healed", dmUICallbacks.RestUntilHealed);
                                if (dmPay2Lose.GetModifier(EPay2LoseModifiers.sleepyness_active) > 0)
                                {
                                    _contextSensitiveMenu.AddMessageAndAction("Sleep here", dmUICallbacks.MakeCamp);

                                }

                                if (theCurrentLevel is dmDungeonLevel)
                                {
                                    AddAutoStairsOptionToContextMenu();
                                }
                            }

                            // The gamepad context menu is anchored at the hero's screen position.
                            // It has no "Go here" entry, only the rest, sleep and stairs options.
                            if (theInput.ExecutedActions.Contains(ActionButton.ContextMenu_ViaGamepad))
                            {
                                Vector2 screenSpotOnHeroHead = theRenderer.GetScreenSpaceFromWorldLocation(dungeonMans.Location);
                                OpenContextMenu(screenSpotOnHeroHead);
                                _contextSensitiveMenu.AddMessageAndAction("Rest until healed", dmUICallbacks.RestUntilHealed);
                                if (dmPay2Lose.GetModifier(EPay2LoseModifiers.sleepyness_active) > 0)
                                {
                                    _contextSensitiveMenu.AddMessageAndAction("Sleep here", dmUICallbacks.MakeCamp);
                                }

                                if (theCurrentLevel is dmDungeonLevel)
                                {
                                    AddAutoStairsOptionToContextMenu();
                                }
                            }

                            // Delayed updates and help mode stop the frame here: menus and hotkeys
                            // have already run, but the world-update flag has not been reset and
                            // no movement or area change has happened yet.
                            if (bDelayingUpdate || bHelpMode)
                            {
                                return;
                            }

                            // bUpdateWorldThisTick is false on every pass that reaches this point.
                            // The actions below set it to true when the world should advance.
                            bUpdateWorldThisTick = false;



                            // The gamepad smart attack adds a direction only when no gateway is
                            // active and targeting is off. Its vector is cast to ints and later
                            // clamped like any other step.
                            if (currentActivatedGateway == null && !bTargetingMode)
                            {
                                if (theInput.ExecutedActions.Contains(ActionButton.GamepadSmartAttack))
                                {
                                    Vector2 vAttackDirection = GetDirectionForGamepadSmartAttack();
                                    iDXPlayer += (int)vAttackDirection.X;
                                    iDYPlayer += (int)vAttackDirection.Y;
                                }
                            }

                            // Any carried actor is dropped before the gateway logic runs.
                            if (!bTargetingMode && (theInput.ExecutedActions.Contains(ActionButton.EnterArea) || theInput.ExecutedActions.Contains(ActionButton.Enter))
                                || theInput.ExecutedActions.Contains(ActionButton.EnterAreaUp) || theInput.ExecutedActions.Contains(ActionButton.EnterAreaDown) || bFakeUsingEnterAreaNextFrame)
                            {
                                if (dungeonMans.actorImCarrying != null)
                                {
                                    dungeonMans.DropCarriedActor();
                                }

                                if (currentActivatedGateway != null)
                                {


                                    // If EnterAreaUp or EnterAreaDown does not match the gateway's
                                    // direction, the hero starts pathing to the nearest stairwell,
                                    // with true passed for down. A matching or plain enter uses
                                    // the gateway.
                                    if (theInput.ExecutedActions.Contains(ActionButton.EnterAreaUp) && currentActivatedGateway.direction != GatewayDirection.up)
                                    {
                                        dungeonMans.StartPathingToNearestStairwell();
                                    }
                                    else if (theInput.ExecutedActions.Contains(ActionButton.EnterAreaDown) && currentActivatedGateway.direction != GatewayDirection.down)
                                    {
                                        dungeonMans.StartPathingToNearestStairwell(true);
                                    }
                                    else
                                    {
                                        // Unless infinite dungeon mode is on, the
                                        // gateway_to_finite_dungeon gateway is not entered
                                        // directly. A two-answer warning dialog tagged
                                        // HERODR_EnterFiniteDungeon is shown instead, and the
                                        // frame ends with both change flags false.
                                        if (currentActivatedGateway.ArchetypeName == "gateway_to_finite_dungeon" && !dmFiniteDungeon.bInfiniteDungeonMode)
                                        {
                                            dmDialogBox dbIntroFinite = new dmDialogBox();
                                            dbIntroFinite.dialogInstigator = dungeonMans;
                                            dbIntroFinite.iNumResponses = 2;
                                            dbIntroFinite.dialogResponses[0] = "I understand, I'm going in!";
                                            dbIntroFinite.dialogResponses[1] = "Maybe I'll come back some other time. For sure. Yeah.";
                                            dbIntroFinite.strDialogText = "You stand before ^9Amaranth Pandemonium^7, a bizarre reality composed entirely of dungeons. All dungeons. Deeper, darker, dangerouser dungeons with numbers that go off the scale. ";
                                            dbIntroFinite.strDialogText += "Understand this: ^1This is a one-way trip.^7 Things are going to be different in there, and you've got to figure out the rules yourself. ^UGlory^U awaits you, if you've got the Stremf to make your way through. Alright?";
                                            dungeonMans.dialogReason = HeroDialogReason.HERODR_EnterFiniteDungeon;
                                            SpawnDialog(dbIntroFinite);
                                            bChangeMapThisFrame = false;
                                            bUpdateWorldThisTick = false; // Otherwise, it'll update the world before you submit the dialog
                                            return;
                                        }
                                        else
                                        {
                                            // bNextAreaOnlyHasOneFloor is reset before the checks.
                                            // Only the trivial-dungeon and out-of-date overworld
                                            // branches set it back to true.
                                            bNextAreaOnlyHasOneFloor = false;

                                            if (dungeonMans.bIsInOverworld)
                                            {
                                                // Every check below tests dngEntry for null. A
                                                // gateway with no gazetteer entry, or one that is
                                                // not a dungeon entry, therefore falls through to
                                                // the academy, town or default branches.
                                                GazetteerDungeonEntry dngEntry = dmGazetteer.GetLocationEntry(currentActivatedGateway.locationDataID) as GazetteerDungeonEntry;
                                                // A hero who chose "coward" at the purple tower is
                                                // refused, and the checks that follow are skipped.
                                                if (dngEntry != null && dngEntry.dungeonArchetype == "purple_plot_tower_dungeon_data")
                                                {
                                                    if (dungeonMans.GetScriptVar("purpletower_decision") == "coward")
                                                    {
                                                        dmDialogBox dbPurple = new dmDialogBox();
                                                        dbPurple.dialogInstigator = dungeonMans;
                                                        dbPurple.iNumResponses = 1;
                                                        dbPurple.dialogResponses[0] = "It's probably better this way.";
                                                        dbPurple.strDialogText = "You've already been here, and when challenged to face the ^9Purpleonians^7 on the third floor, you decided against it. Meh, some other Dungeonmans can handle this place one day.";
                                                        SpawnDialog(dbPurple);
                                                        bChangeMapThisFrame = false;
                                                        bUpdateWorldThisTick = false;
                                                        bFakeUsingEnterAreaNextFrame = false;
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        // A hero who did not choose "coward" gets the change
                                                        // flags set here, and entry continues through the
                                                        // checks below. The archetype name contains
                                                        // "purple", so it also reaches the overworld-version
                                                        // check unless an adventure map modifier applies.
                                                        bChangeMapThisFrame = true;
                                                        bUpdateWorldThisTick = true;
                                                    }
                                                }
                                                
                                                // A dungeon changed by an adventure map shows its
                                                // modifier's detail lines, one per line, between the
                                                // formatting markers. It waits for a yes/no answer
                                                // tagged ADVENTUREMAP_EnterDungeon, with both change
                                                // flags false.
                                                if (dngEntry != null && dngEntry.bDungeonHasBeenModdedByAdventureMap && dngEntry.GetDungeonModifier() != null)
                                                {
                                                    dmDungeonModifier myMod = dngEntry.GetDungeonModifier();
                                                    string strMySpecialDungeonMessage = "This dungeon was discovered via an ^oAdventure Map^7! Here's the details:^F-  \n \n ";

                                                    foreach (string details in myMod.listOfMapInformationToDisplay)
                                                    {
                                                        strMySpecialDungeonMessage += details + " \n ";
                                                    }
                                                    strMySpecialDungeonMessage += "^F+";
                                                    dmDialogBox adventureMapInfoDialog = new dmDialogBox(dungeonMans, strMySpecialDungeonMessage, new string[] { "Right! In we go!", "Hmm, not right now." });
                                                    dungeonMans.dialogReason = HeroDialogReason.ADVENTUREMAP_EnterDungeon;
                                                    SpawnDialog(adventureMapInfoDialog);
                                                    bChangeMapThisFrame = false;
                                                    bUpdateWorldThisTick = false; // Otherwise, it'll update the world before you submit the dialog
                                                }
                                                else if (dngEntry != null && dngEntry.dungeonArchetype.Contains("standard") && !dngEntry.bDungeonHasBeenModdedByAdventureMap)
                                                {
                                                    // Do we want to tell the player that this is an easy dungeon?
                                                    int iMyModification = theWorld.DetermineThreatFromLocation(dungeonMans.Location) - dungeonMans.iLevel;
                                                    // iMyModification is the location's threat minus the
                                                    // hero's level, and the dungeon counts as trivial
                                                    // below the limit. The default limit is -2;
                                                    // dungeon_no_mundane raises it to 0 and
                                                    // dungeon_no_adventurous to 1, which wins if both
                                                    // are set. Threat 5 at level 8 gives -3, trivial by
                                                    // default; threat 9 at level 9 gives 0, trivial only
                                                    // under dungeon_no_adventurous.
                                                    int iFlexibleDifficultyLimit = -2;
                                                    if (dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_no_mundane) > 0) // Easier to touch grey dungeons
                                                    {
                                                        iFlexibleDifficultyLimit = 0;
                                                    }
                                                    if (dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_no_adventurous) > 0) // Easier to touch grey dungeons
                                                    {
                                                        iFlexibleDifficultyLimit = 1;
                                                    }
                                                    // Only a dungeon the hero has not yet visited
                                                    // triggers the trivial prompt. A visited one enters
                                                    // normally.
                                                    if (iMyModification < iFlexibleDifficultyLimit && dngEntry.bVisitedByHero == false)
                                                    {
                                                        dmDialogBox dbTrivialArea = new dmDialogBox();
                                                        dbTrivialArea.dialogInstigator = dungeonMans;
                                                        // Under dungeon_no_pillage, a trivial dungeon is
                                                        // refused outright with a single-answer dialog and
                                                        // both change flags false.
                                                        if (dmPay2Lose.GetModifier(EPay2LoseModifiers.dungeon_no_pillage) > 0)
                                                        {
                                                            dbTrivialArea.dialogInstigator = dungeonMans;
                                                            dbTrivialArea.iNumResponses = 1;
                                                            dbTrivialArea.dialogResponses[0] = "I asked for this.";
                                                            dbTrivialArea.strDialogText = "This dungeon? No, this dungeon is beneath you. So far beneath you that you won't even consider entering it.";
                                                            SpawnDialog(dbTrivialArea);
                                                            bChangeMapThisFrame = false;
                                                            bUpdateWorldThisTick = false; // Otherwise, it'll update the world before you submit the dialog
                                                        }
                                                        else
                                                        {
                                                            // A cleared trivial dungeon gets a one-answer dialog
                                                            // tagged HERODR_CannotEnterClearedTrivialArea. An
                                                            // uncleared one offers to skip ahead with
                                                            // HERODR_EnterTrivialArea. Both mark the next area
                                                            // as single-floor. Neither sets the change flags
                                                            // here, so bUpdateWorldThisTick keeps the false it
                                                            // was given above.
                                                            if (dngEntry.status == LocationStatus.cleared)
                                                            {
                                                                dbTrivialArea.iNumResponses = 1;
                                                                dbTrivialArea.dialogResponses[0] = "Guess I've wrung this place dry!";
                                                                dbTrivialArea.strDialogText = "This dungeon is ^3Trivial^7 for a Dungeonmans of your level, and you've already cleared out the loot. Stop slacking! ";
                                                                dbTrivialArea.strDialogText += "Greater challenges can be found to the South and East, so push onward! Let this place be, your stremf is needed elsewhere!";
                                                                dungeonMans.dialogReason = HeroDialogReason.HERODR_CannotEnterClearedTrivialArea;
                                                                bNextAreaOnlyHasOneFloor = true;
                                                            }
                                                            else
                                                            {
                                                                dbTrivialArea.iNumResponses = 2;
                                                                dbTrivialArea.dialogResponses[0] = "No, I'm ignoring this place.";
                                                                dbTrivialArea.dialogResponses[1] = "Yes, let's do that!";
                                                                dbTrivialArea.strDialogText = "This dungeon is ^3Trivial^7 for a Dungeonmans of your level! Fighting here would be an exercise in grindy boredom, let's just skip ahead to where you crush all the monsters and scoop up the loots, ok?";
                                                                dungeonMans.dialogReason = HeroDialogReason.HERODR_EnterTrivialArea;
                                                                bNextAreaOnlyHasOneFloor = true;
                                                            }
                                                            SpawnDialog(dbTrivialArea);
                                                        }

                                                        
                                                    }
                                                    else
                                                    {
                                                        bChangeMapThisFrame = true;
                                                        bUpdateWorldThisTick = true;

                                                    }
                                                }
                                                else if (dngEntry != null && dngEntry.dungeonArchetype == "scrobold_warren" && dungeonMans != null && dungeonMans.HasStatusEffect("scroboss_4p_bonus"))
                                                {
                                                    // A scrobold warren, for a hero carrying the
                                                    // scroboss_4p_bonus status, starts the scroboss
                                                    // discussion instead of entering, with both change
                                                    // flags false.
                                                    bChangeMapThisFrame = false;
                                                    bUpdateWorldThisTick = false; // Otherwise, it'll update the world before you submit the dialog
                                                    BeginScrobossDiscussion();
                                                }
                                                else if (dngEntry != null && dngEntry.dungeonArchetype.Contains("purple"))
                                                {
                                                    // TryGetValue leaves overworldEntry null when the
                                                    // fixed key is absent from locationDictionary. When
                                                    // the entry exists, the map change goes ahead.
                                                    GazetteerLocationEntry overworldEntry;
                                                    dmGazetteer.locationDictionary.TryGetValue(20011, out overworldEntry);
                                                    // Older overworlds lack this entry, so warn the player instead of entering.
                                                    if (overworldEntry == null)
                                                    {
                                                        dmDialogBox dbOW = new dmDialogBox();
                                                        dbOW.dialogInstigator = dungeonMans;
                                                        dbOW.iNumResponses = 1;
                                                        dbOW.dialogResponses[0] = "All the way back to the Academy? Aw man.";
                                                        dbOW.strDialogText = "^1Your overworld is out of date!^7 To get the new version of the Dread Spire, you need to hoof it back to the Headmaster and ask him ";
                                                        dbOW.strDialogText += "to cook up a brand new overworld for you. You can do it.";
                                                        // The out-of-date warning reuses the
                                                        // HERODR_CannotEnterClearedTrivialArea reason and
                                                        // also sets the single-floor flag.
                                                        dungeonMans.dialogReason = HeroDialogReason.HERODR_CannotEnterClearedTrivialArea;
                                                        bNextAreaOnlyHasOneFloor = true;
                                                        SpawnDialog(dbOW);
                                                    }
                                                    else
                                                    {
                                                        bChangeMapThisFrame = true;
                                                        bUpdateWorldThisTick = true;
                                                    }

                                                }

                                                else if (currentActivatedGateway.areaGenerationData == "academy_data") // with the modifier, u only get ONE trip to the academy between level ups
                                                {
                                                    // The academy is entered by default. Under
                                                    // academy_one_visit_level, the flags are cleared and
                                                    // a refusal is shown when the stored
                                                    // last_academy_visit_level is at least the hero's
                                                    // level and cleared_spire is not "true". A last
                                                    // visit at level 6 blocks a level 6 hero but not a
                                                    // level 7 one.
                                                    bChangeMapThisFrame = true;
                                                    bUpdateWorldThisTick = true;
                                                    if (dmPay2Lose.GetModifier(EPay2LoseModifiers.academy_one_visit_level) > 0 && dmUtilities.GetIntValue(dungeonMans.GetScriptVar("last_academy_visit_level")) >= dungeonMans.iLevel && dungeonMans.GetScriptVar("cleared_spire") != "true")
                                                    {
                                                        dmDialogBox dbAcademyY = new dmDialogBox();
                                                        dbAcademyY.dialogInstigator = dungeonMans;
                                                        dbAcademyY.iNumResponses = 1;
                                                        dbAcademyY.dialogResponses[0] = "I asked for this!";
                                                        dbAcademyY.strDialogText = "^1The Academy's Doors are closed to you!^7 You have chosen to prove your Stremf by only allowing yourself one visit to the Academy between level ups.";
                                                        dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                                                        bChangeMapThisFrame = false;
                                                        bUpdateWorldThisTick = false;
                                                        SpawnDialog(dbAcademyY);
                                                    }

                                                }
                                                else if (currentActivatedGateway.areaGenerationData == "town_generation_data") // hey dont go here if you're bad luck!
                                                {
                                                    // A town is entered unless town_no_enter is active.
                                                    // In that case both flags are cleared and a refusal
                                                    // dialog is shown.
                                                    bChangeMapThisFrame = true;
                                                    bUpdateWorldThisTick = true;
                                                    if (dmPay2Lose.GetModifier(EPay2LoseModifiers.town_no_enter) > 0) // for y'all trolls
                                                    {
                                                        dmDialogBox dbTownN = new dmDialogBox();
                                                        dbTownN.dialogInstigator = dungeonMans;
                                                        dbTownN.iNumResponses = 1;
                                                        dbTownN.dialogResponses[0] = "I asked for this!";
                                                        dbTownN.strDialogText = "^1This town refuses you entry!^7 Perhaps they've become Dungeonmansphobic after the last one started yelling at old men and spraying bees everywhere.";
                                                        dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                                                        bChangeMapThisFrame = false;
                                                        bUpdateWorldThisTick = false;
                                                        SpawnDialog(dbTownN);
                                                    }
                                                }
                                                else
                                                {
                                                    bChangeMapThisFrame = true;
                                                    bUpdateWorldThisTick = true;
                                                }
                                            }
                                            else
                                            {
                                                // Outside the overworld, the gateway is taken
                                                // without any of these checks, and
                                                // HandleActorsOnAreaChange runs at once.
                                                bChangeMapThisFrame = true;
                                                bUpdateWorldThisTick = true;
                                                HandleActorsOnAreaChange();
                                            }
                                        }
                                    }
                                }
                                else if (theInput.ExecutedActions.Contains(ActionButton.EnterAreaUp) || theInput.ExecutedActions.Contains(ActionButton.EnterAreaDown))
                                {
                                    // With no active gateway, EnterAreaUp or EnterAreaDown sends
                                    // the hero pathing to the nearest stairwell, with true meaning
                                    // down.
                                    dungeonMans.StartPathingToNearestStairwell(theInput.ExecutedActions.Contains(ActionButton.EnterAreaDown) ? true : false);
                                }
                            }

                            // The fake enter flag lasts one pass. It is cleared here whether or
                            // not it led to an area change.
                            bFakeUsingEnterAreaNextFrame = false;

                            // Use triggers each object on the hero's tile whose exact runtime type
                            // is dmUsableActor, so subclasses are skipped. It ends the frame even
                            // when nothing was used.
                            if (theInput.ExecutedActions.Contains(ActionButton.Use))
                            {
                                foreach (dmObject o in theCurrentLevel.GetTile(dungeonMans.Location).ContainedObjects())
                                {
                                    if (o.GetType() == typeof(dmUsableActor))
                                    {
                                        ((dmUsableActor)o).UsedByActor(dungeonMans, this);
                                        bUpdateWorldThisTick = true;
                                    }
                                }
                                return;
                            }
                            else if (theInput.ExecutedActions.Contains(ActionButton.RangedTarget))
                            {
                                // Outside targeting, RangedTarget asks the hero to begin ranged
                                // targeting. Inside it, the key confirms the tile: a successful
                                // selection advances the world and closes targeting.
                                if (!bTargetingMode)
                                {
                                    // Open targeting mode
                                    if (dungeonMans != null)
                                    {
                                        dungeonMans.OnRangedTargetActionPressed();
                                    }
                                }
                                else
                                {
                                    if (HandleTileSelection())
                                    {
                                        bUpdateWorldThisTick = true;
                                        bTargetingMode = false;
                                        RemoveTargetingIcon();
                                    }
                                }

                            }



                            if (theInput.IsMouseHidden())
                            {
                                lastFrameMouseLocForTargeting.Invalidate();
                            }

                            // Select confirms the target tile. Targeting stays open if a special
                            // power is still chambered after the selection; otherwise the icon is
                            // removed and the world advances.
                            if (bTargetingMode == true && theInput.ExecutedActions.Contains(ActionButton.Select) && HandleTileSelection())
                            {
                                if (dungeonMans.chamberedSpecialPower == null)
                                {
                                    RemoveTargetingIcon();
                                    bUpdateWorldThisTick = true;
                                    bTargetingMode = false;

                                }
                            }

                            // Auto-pathing takes one step toward the goal on each pass, refreshes
                            // line of sight with radius 20 unless the level is always visible,
                            // advances the world and ends the frame. Manual movement input is
                            // ignored while it runs.
                            if (dungeonMans.bInAutoPathingMode == true)
                            {
                                dungeonMans.TakeAutoStepTowardsGoal();
                                if (theCurrentLevel.bAlwaysVisible == false)
                                {
                                    theCurrentLevel.DoLineOfSightCalcuationForActor(dungeonMans, LOSCalculationType.LOSCalc_HeroLOS, 20, this);
                                }
                                bUpdateWorldThisTick = true;
                                return;
                            }

                            #region Hero Platform Is Play! Live.
                            // The movement event prefers a queued direction, then a mouse step or
                            // melee click turned into the best direction toward the cursor. Ranged
                            // and skill mouse clicks resolve at once instead and leave newEvent as
                            // NoAction.
                            ActionButton newEvent = ActionButton.NoAction;

                            if (theInput.MovementQueue.Count > 0)
                            {
                                newEvent = theInput.MovementQueue.Dequeue();
                            }
                            else if (theInput.ExecutedActions.Contains(ActionButton.MouseTakeStep))
                            {
                                newEvent = theInput.GetBestMoveActionFromMouse();
                            }
                            else if (theInput.ExecutedActions.Contains(ActionButton.MouseAttackMelee))
                            {
                                newEvent = theInput.GetBestMoveActionFromMouse();
                            }
                            else if (theInput.ExecutedActions.Contains(ActionButton.MouseAttackRanged))
                            {
                                // The ranged mouse attack uses TR_RangedAttack only for this
                                // selection, then sets the reason to TR_MouseLook.
                                dungeonMans.targetReason = TargetingReason.TR_RangedAttack;
                                ProcessTargetSelection();
                                RemoveTargetingIcon();
                                bTargetingMode = false;
                                bUpdateWorldThisTick = true;
                                dungeonMans.targetReason = TargetingReason.TR_MouseLook;
                            }
                            else if (theInput.ExecutedActions.Contains(ActionButton.MouseExecuteSkill))
                            {
                                // A skill click selects the tile for the chambered power. If no
                                // power remains chambered afterward, the target reason, targeting
                                // text, flag and icon are all reset.
                                dungeonMans.targetReason = TargetingReason.TR_SpecialAttack;
                                if (HandleTileSelection())
                                {
                                    if (dungeonMans == null || dungeonMans.chamberedSpecialPower == null)
                                    {
                                        dungeonMans.targetReason = TargetingReason.TR_None;
                                        strTargetingReason = "";
                                        bUpdateWorldThisTick = true;
                                        bTargetingMode = false;
                                        RemoveTargetingIcon();
                                    }
                                }
                            }

                            // Each direction adds its unit offset to the deltas, which are then
                            // clamped to -1..1 on each axis. A smart attack of (1, 0) plus a
                            // queued Right gives dx 2, clamped to 1; a queued Left against the
                            // same smart attack cancels to 0.
                            if (newEvent != ActionButton.NoAction || iDXPlayer != 0 || iDYPlayer != 0)
                            {
                                if (newEvent == ActionButton.Left)
                                {
                                    iDXPlayer -= 1;
                                }
                                if (newEvent == ActionButton.Right)
                                {
                                    iDXPlayer += 1;
                                }
                                if (newEvent == ActionButton.Up)
                                {
                                    iDYPlayer -= 1;
                                }
                                if (newEvent == ActionButton.Down)
                                {
                                    iDYPlayer += 1;
                                }
                                if (newEvent == ActionButton.DownLeft)
                                {
                                    iDXPlayer -= 1;
                                    iDYPlayer += 1;
                                }
                                if (newEvent == ActionButton.UpLeft)
                                {
                                    iDXPlayer -= 1;
                                    iDYPlayer -= 1;
                                }
                                if (newEvent == ActionButton.UpRight)
                                {
                                    iDXPlayer += 1;
                                    iDYPlayer -= 1;
                                }
                                if (newEvent == ActionButton.DownRight)
                                {
                                    iDXPlayer += 1;
                                    iDYPlayer += 1;
                                }

                                iDYPlayer = Math.Min(1, iDYPlayer);
                                iDYPlayer = Math.Max(-1, iDYPlayer);
                                iDXPlayer = Math.Min(1, iDXPlayer);
                                iDXPlayer = Math.Max(-1, iDXPlayer);
                                // While targeting, the step moves the icon rather than the hero,
                                // and the frame ends. If the sticks moved and the selection range
                                // is 1, the icon snaps to the tile next to the hero in that
                                // direction, provided that tile is in range.
                                if (bTargetingMode == true)
                                {
                                    LocValue oldLocation = targetingIcon.Location;
                                    if (theInput.bHeyWeMovedTheSticksThisTurn && targetingIcon.GetSelectionRange() == 1)
                                    {
                                        if (targetingIcon.IsInSelectionRange(dungeonMans.Location.X + iDXPlayer, dungeonMans.Location.Y + iDYPlayer))
                                        {
                                            targetingIcon.Location.X = dungeonMans.Location.X + iDXPlayer;
                                            targetingIcon.Location.Y = dungeonMans.Location.Y + iDYPlayer;
                                        }
                                        // fErrorTime is set to 0.25 when the icon could not move
                                        // and to 0 when it did, and the tile's validity is then
                                        // rechecked.
                                        if (targetingIcon.Location == oldLocation)
                                        {
                                            targetingIcon.fErrorTime = 0.25f;
                                        }
                                        else
                                        {
                                            targetingIcon.fErrorTime = 0.0f;
                                        }

                                        CheckTargetingTileValidty();
                                        return;
                                    }
                                    else
                                    {

                                        // Otherwise the icon steps from its current spot. A
                                        // blocked diagonal falls back to moving only vertically,
                                        // then only horizontally, so a down-right step at the
                                        // range edge can become a single step down.
                                        if (targetingIcon.IsInSelectionRange(oldLocation.X + iDXPlayer, oldLocation.Y + iDYPlayer))
                                        {
                                            targetingIcon.Location.X += iDXPlayer;
                                            targetingIcon.Location.Y += iDYPlayer;
                                        }
                                        else if (iDXPlayer != 0 && iDYPlayer != 0)
                                        {
                                            if (targetingIcon.IsInSelectionRange(oldLocation.X, oldLocation.Y + iDYPlayer))
                                            {
                                                targetingIcon.Location.Y += iDYPlayer;
                                            }
                                            else if (targetingIcon.IsInSelectionRange(oldLocation.X + iDXPlayer, oldLocation.Y))
                                            {
                                                targetingIcon.Location.X += iDXPlayer;
                                            }
                                        }



                                        if (targetingIcon.Location == oldLocation)
                                        {
                                            targetingIcon.fErrorTime = 0.25f;
                                        }
                                        else
                                        {
                                            targetingIcon.fErrorTime = 0.0f;
                                        }
                                        CheckTargetingTileValidty();
                                        // Bypass movement while targeting
                                        return;
                                    }
                                }
                                else
                                {
                                    // Outside targeting, any leftover icon is removed and the hero
                                    // tries the move, with the CanMove result passed negated. A
                                    // step is recorded only when the location actually changed,
                                    // and line of sight is recomputed unless the level is always
                                    // visible.
                                    RemoveTargetingIcon();
                                    LocValue oldLocation = dungeonMans.Location;
                                    dungeonMans.UpdatePositionBasedOnPlayerInput(iDXPlayer, iDYPlayer, this, !dungeonMans.CanMove());
                                    if (oldLocation != dungeonMans.Location)
                                    {
                                        dmRecordBook.TakeStep();
                                    }
                                    if (theCurrentLevel.bAlwaysVisible == false)
                                    {
                                        theCurrentLevel.DoLineOfSightCalcuationForActor(dungeonMans, LOSCalculationType.LOSCalc_HeroLOS, 20, this);
                                    }
                                }

                                // The world advances whenever a direction was present, even if the
                                // hero's move was blocked.
                                bUpdateWorldThisTick = true;
                            }
                            #endregion
                        }//Action Buttons - ActionButton.AnyAction
                    }
                }
            }
        }
    }
}
