/*
 * Holds the static callbacks that mouse-frame UI elements use to talk to the game, and keeps no
 * state of its own. Every method reads or changes the global dmUtilities.theGame. There are three
 * kinds. Click and wheel handlers take a frame and an int and return an object, which is usually
 * null; many of them only queue an ActionButton onto theInput.ExecutedActions, so a click travels
 * the same path as the matching key action. Predicates take a frame and return a bool built from
 * mode flags or menu states. String builders return tooltip lines worked out from the hero's
 * battle data. A frame passes its own data through string fields such as var1, which hold numbers
 * as text.
 */
using System;
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Steamworks;
using System.Linq;

namespace DungeonMans
{
	public static class dmUICallbacks
	{
		/// <summary>
		/// Queues the action and does nothing else, leaving the game's input handling to act on
		/// Enter later; the frame and button arguments are ignored.
		/// </summary>
		public static object GenericClickAction_Enter(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Enter);
			return null;
		}

		/// <summary>
		/// Plays the back sound at once, when clicked, and queues Close for the input handling to
		/// process later.
		/// </summary>
		public static object GenericClickAction_Close(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Close);
			dmAudio.PlayUIFX("ui_back_02");
			return null;
		}


		/// <summary>
		/// Up, Down, Left and Right each queue one directional action and ignore both arguments, so
		/// a click acts like one press of that direction.
		/// </summary>
		public static object GenericClickAction_ActionUp(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Up);
			return null;
		}

		public static object GenericClickAction_ActionDown(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Down);
			return null;
		}

		public static object GenericClickAction_ActionLeft(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Left);
			return null;
		}

		public static object GenericClickAction_ActionRight(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Right);
			return null;
		}

		/// <summary>
		/// A negative delta queues Down and any other delta queues Up, zero included. For example,
		/// -120 gives Down and 0 gives Up.
		/// </summary>
		public static object GenericClickAction_MouseWheel(ui_mouseFrame frame, int iDelta)
		{
			if(iDelta<0)
			{
				dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Down);
			}
			else
			{
				dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.Up);
			}

			return null;
		}

		/// <summary>
		/// Moves the first visible mastery row back by one per call and returns true; the allowed
		/// range of iFirstMasteryIdx is not enforced in this method.
		/// </summary>
		public static bool MoveMasteryScrollbarUp (ui_mouseFrame frame)
		{
			dmUtilities.theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx--;
			return true;
		}

		public static bool MoveMasteryScrollbarDown(ui_mouseFrame frame)
		{
			dmUtilities.theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx++;
			return true;
		}

		/// <summary>
		/// The sign is the reverse of the index change: a negative delta advances iFirstMasteryIdx
		/// by one and any other delta, zero included, moves it back by one.
		/// </summary>
		public static object Mastery_MouseWheel(ui_mouseFrame frame, int iDelta)
		{
			if(iDelta<0)
			{
				dmUtilities.theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx++;
			}
			else
			{
				dmUtilities.theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx--;
			}

			return null;
		}

		/// <summary>
		/// var1 holds the column number as decimal text; int.Parse throws if it is not a valid
		/// integer, and unlike the other var1 readers here it does not go through GetIntValue.
		/// </summary>
		public static object SelectMasteryCategory(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theRenderer.iMasteryColumnIndex = int.Parse(frame.var1);
			dmAudio.PlayUIFX("ui_click_01");
			return null;
		}

		/// <summary>
		/// A perk column reads as selected only while masteries mode is on and this frame's var1
		/// equals the column that SelectMasteryCategory last stored, so outside that mode no frame
		/// matches.
		/// </summary>
		public static bool PerkFrameIsCurrentlySelected(ui_mouseFrame frame)
		{
			if(GameInMasteriesMode(frame) == false)
			{
				return false;
			}

			return dmUtilities.theGame.theRenderer.iMasteryColumnIndex == dmUtilities.GetIntValue(frame.var1);
		}

		/// <summary>
		/// The frame records how many points the mastery had when it was built. If the live mastery
		/// differs, the click is stale and is refused with the failure sound. For example, a frame
		/// built at 2 points clicked after the mastery reached 3 returns false and adds nothing.
		/// Unlike most handlers, this one returns a boxed bool.
		/// </summary>
		public static object ApplyPointToMastery(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			// The archetype looked up by name is replaced by what GetMasteryOrUseDefault returns,
			// and that object is the one whose points are compared and then increased.
			var perk = (dmMastery)theGame.GetGameSystemDataArchetype(frame.masteryArchetypeNameForMyPerkOrPower);
			perk = theGame.dungeonMans.GetMasteryOrUseDefault(perk);
			if(perk.iPointsSpentByPlayer != dmUtilities.GetIntValue(frame.pointsSpentInMasteryForMyPerkOrPower)) // We're all out of sync! Abort!
			{
				dmAudio.PlayUIFX("ui_failure");
				return false;
			}

			// AddPointToMastery's result alone decides between the confirm and failure sounds and
			// the returned true or false.
			if(theGame.dungeonMans.AddPointToMastery(perk, false))
			{
				dmAudio.PlayUIFX("ui_confirm");
				return true;
			}

			dmAudio.PlayUIFX("ui_failure");
			return false;
		}

		/// <summary>
		/// The visible window is nine rows, from iFirstMasteryIdx to iFirstMasteryIdx+8 inclusive.
		/// With a first index of 3, rows 3 to 11 return false, and rows 2 or 12 return true.
		/// </summary>
		public static bool MasteryPanelNotBeingDrawn(ui_mouseFrame frame)
		{
			var iMasteryListIndex = dmUtilities.GetIntValue(frame.var1);
			var theGame = dmUtilities.theGame;

			if(iMasteryListIndex < theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx ||
				iMasteryListIndex > theGame.theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx + 8)
			{
				return true;
			}

			return false;
		}


		/// <summary>
		/// Queues ShowMap instead of opening the map directly, so it goes through the same input
		/// handling as the key.
		/// </summary>
		public static object ToggleMap(ui_mouseFrame frame, int iButton)
		{
		    dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.ShowMap);
			return null;
		}

		/// <summary>
		/// Queues ShowEquipment through the input action list like the other queued clicks.
		/// </summary>
		public static object ToggleInventoryBag(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.ShowEquipment);
			return null;
		}

		/// <summary>
		/// The tab index is stored before FillAndSortCurrentInventoryTab runs, so the rebuilt list
		/// reflects the newly chosen tab; the method returns a boxed true, not null.
		/// </summary>
		public static object SwitchToInventoryTab(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			theGame.iCymeroInvCurrentTab = dmUtilities.GetIntValue(frame.var1);
			theGame.FillAndSortCurrentInventoryTab();		
			return true;
		}

		/// <summary>
		/// The held object is read into a local before drag mode ends, and everything after uses
		/// that local. A held hotbarable that is not a dmItem becomes null through the as cast, so
		/// only the drag is stopped. The pickup sound plays only when AddItemToInventoryViaUI
		/// reports success.
		/// </summary>
		public static object DropHeldInventoryItem(ui_mouseFrame frame, int iButton)
		{
			var item = dmUtilities.theGame.theInput.mouseHeldHotbarable as dmItem;
			dmUtilities.theGame.theInput.StopMouseDragItemMode();
			if(item!=null)
			{
				if(dmUtilities.theGame.dungeonMans.AddItemToInventoryViaUI(item)==true)
				{
					dmAudio.PlayUIFX(item.GetPickupSFX());
				}
			}
            
            return true;
		}

		/// <summary>
		/// Moves the inventory display start by two entries per click; the bounds of
		/// iCymeroInvDisplayItemStart are not checked in this method.
		/// </summary>
		public static bool MoveInventoryScrollbarUp (ui_mouseFrame frame)
		{
			dmUtilities.theGame.iCymeroInvDisplayItemStart-=2;
			return true;
		}

		public static bool MoveInventoryScrollbarDown(ui_mouseFrame frame)
		{
			dmUtilities.theGame.iCymeroInvDisplayItemStart+=2;
			return true;
		}

		/// <summary>
		/// The Armory predicates below each require bArmoryMode together with one exact menuState,
		/// so a leftover menuState outside armory mode matches none of them.
		/// </summary>
		public static bool Armory_AnyState(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode;
		}

		public static bool Armory_InMainMenu(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.main;
		}

		public static bool Armory_InChooseMelt(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.choose_melt;
		}

		public static bool Armory_InConfirmMelt(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.confirm_melt;
		}

		public static bool Armory_InPostMelt(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.post_melt;
		}

		public static bool Armory_InUpgradeStartingGear(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.upgrade_gear_main_menu;
		}

		public static bool Armory_InPurchaseHammer(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.purchase_hammer_menu;
		}

		public static bool Armory_InWargearVaultMainMenu(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.storage_main_menu;
		}

		public static bool Armory_InWargearVaultUpgradeMenu(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.storage_upgrade_storage;
		}
		
		public static bool Armory_InDecideCraft(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.craft_item_mode;
		}

		public static bool Armory_InChooseBlueprint(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode && dmArmory.menuState == dmArmory.ArmoryMenuState.select_blueprint;
		}

        /// <summary>
        /// Reads the wheel amount from theInput.iMouseWheelDelta and not from its int parameter. In
        /// column 0, both the selection and the list top move by two first; then the direction is
        /// queued and HandleArmoryInput is called right away. For example, a positive delta in
        /// column 0 takes iSelectedIdx from 6 to 4 and the list top from 4 to 2, then handles Up. A
        /// zero delta changes nothing.
        /// </summary>
        public static object Armory_Mousewheel_Up_Or_Down_BlueprintMenu(ui_mouseFrame frame, int iButton)
        {
            var theGame       = dmUtilities.theGame;
            var iWheelMovement = theGame.theInput.iMouseWheelDelta;
            if (iWheelMovement > 0)
            {
                if (dmArmory.iColumnIdx == 0)
                {
                    dmArmory.iSelectedIdx -= 2;
                    dmArmory.iDrawBlueprintListFirstItem -= 2;
                }
                theGame.theInput.ExecutedActions.Add(ActionButton.Up);
                dmArmory.HandleArmoryInput();
            }
            else if (iWheelMovement < 0)
            {
                if (dmArmory.iColumnIdx == 0)
                {
                    dmArmory.iSelectedIdx += 2;
                    dmArmory.iDrawBlueprintListFirstItem += 2;
                }
                theGame.theInput.ExecutedActions.Add(ActionButton.Down);
                dmArmory.HandleArmoryInput();
            }
            return null;
        }

		/// <summary>
		/// Moves the selection and the list top by the same two steps, so the selection keeps its
		/// offset from the top; selection 5 with top 4 becomes 3 with top 2.
		/// </summary>
		public static object Armory_ListboxUp(ui_mouseFrame frame, int iButton)
		{
			dmArmory.iSelectedIdx-=2;
			dmArmory.iDrawBlueprintListFirstItem-=2;
			return null;
		}

		/// <summary>
		/// Mirrors Armory_ListboxUp, moving both indices forward by two; neither index is clamped
		/// in this method.
		/// </summary>
		public static object Armory_ListboxDown(ui_mouseFrame frame, int iButton)
		{
			dmArmory.iSelectedIdx+=2;
			dmArmory.iDrawBlueprintListFirstItem+=2;
			return null;
		}


		/// <summary>
		/// Hands off to the game's CloseContextMenu and ignores both arguments.
		/// </summary>
		public static object CloseContextMenu(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.CloseContextMenu();
			return null;
		}

		/// <summary>
		/// Each mode predicate below returns a single game flag unchanged, and ignores the frame.
		/// </summary>
		public static bool GameInDialogMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bDialogBoxMode;
		}

		public static bool GameInSelectPowerMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bSelectPowerMode;
		}

		public static bool GameInProofDialogMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bSpendProofsMode;
		}

		public static bool GameInMasteriesMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bShowMasteriesMode;
		}

		public static bool GameInInventoryMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bInventoryMode;
		}

		public static bool GameInUseItemOnInventoryMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bSelectInventoryItemForEffectMode;
		}

		/// <summary>
		/// True in either inventory mode, so a frame can serve both plain browsing and choosing an
		/// item to receive an effect.
		/// </summary>
		public static bool GameInInventoryOrUseItemOnItemMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bInventoryMode || dmUtilities.theGame.bSelectInventoryItemForEffectMode;
		}


		public static bool GameInShopMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bShopMode;
		}

		public static bool GameInGiveUIMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bGenericHowManyMode;
		}

		public static bool GameInArmoryMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bArmoryMode;
		}

		public static bool GameInMuseumItemMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bMuseumItemMode;
		}

		public static bool GameInSongAndDance(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bSongAndDanceMode;
		}
		/// <summary>
		/// The two feedback predicates split the feedback mode by page number; a page value other
		/// than 0 or 1 matches neither.
		/// </summary>
		public static bool GameInFeedback0(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bSendFeedbackMode && dmUtilities.theGame.theRenderer.ui_iFeedbackWindowPage == 0;
		}

		public static bool GameInFeedback1(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bSendFeedbackMode && dmUtilities.theGame.theRenderer.ui_iFeedbackWindowPage == 1;
		}

		public static bool GameInMainGameMenu(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bDrawMainInGameMenu;
		}

		public static bool GameInOptionsMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bOptionsMode;
		}

		public static bool GameInTargetingMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bTargetingMode;
		}

		public static bool GameHasContextMenuOpen(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bContextMenuOpen;
		}

		public static bool GameNotInSongAndDance(ui_mouseFrame frame)
		{
			return !dmUtilities.theGame.bSongAndDanceMode;
		}

		/// <summary>
		/// Reports visible whenever a targeting icon object exists, whatever mode flags are set.
		/// </summary>
		public static bool TargetingIconVisible(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.targetingIcon != null;
		}

		public static bool DeathLog_InDeathLogState(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bDrawDeathLog;
		}

		/// <summary>
		/// Only ever sets the fade flag to true; nothing in this class clears it.
		/// </summary>
		public static object DarkenTextWindow(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theRenderer.bFadeTextWindow = true;
			return null;
		}

		/// <summary>
		/// The main-menu predicates below compare eMainMenuState with one state each, except where
		/// noted.
		/// </summary>
		public static bool MainMenu_InTitleScreen(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_MainTitle;
		}


		public static bool MainMenu_LoadGame(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_SelectGameToLoad;
		}

		public static bool MainMenu_SelectNewAcademySlot(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_SelectNewAcademySlot;
		}

		public static bool MainMenu_InPreview(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_PreviewAlert;
		}

		/// <summary>
		/// Returns false while the Ironmans flag is set, and MainMenu_IronmansDialog checks only
		/// that flag, so the two can never both be true.
		/// </summary>
		public static bool MainMenu_WorldGeneration(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_WorldGeneration && !dmUtilities.theGame.mainMenu.bAboutToChooseIronmans;
		}

		public static bool MainMenu_IronmansDialog(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.bAboutToChooseIronmans;
		}

		public static bool MainMenu_Credits(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_Credits;
		}

		public static bool MainMenu_EnterName(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_EnterName;
		}
		public static bool MainMenu_ChoosePerks(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_ChoosePerks;
		}
		public static bool MainMenu_ChooseClass(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_ChooseClass;
		}

		public static bool MainMenu_RollStats(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_RollStats;
		}

		/// <summary>
		/// Matches the MMS_ChooseSprite state.
		/// </summary>
		public static bool MainMenu_Finalize(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_ChooseSprite;
		}
	
		public static bool MainMenu_WizardsHollow(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_WizardsHollow;
		}

		public static bool MainMenu_RejectCandidateConfirm(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_CharacterRejected;
		}
		public static bool MainMenu_OfferP2L(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_OfferPay2Lose;
		}

		/// <summary>
		/// Save slots show in two states, loading a game and choosing a new academy slot.
		/// </summary>
		public static bool MainMenu_DrawSaveSlot(ui_mouseFrame frame)
		{
			var eMainMenuState = dmUtilities.theGame.mainMenu.eMainMenuState;
			return eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_SelectGameToLoad || eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_SelectNewAcademySlot;
		}

		/// <summary>
		/// Depends only on bAboutToEraseAcademy and not on eMainMenuState, so it can be true in any
		/// menu state.
		/// </summary>
		public static bool MainMenu_RemoveAcademyDialog(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.bAboutToEraseAcademy;
		}


		/// <summary>
		/// Like the erase dialog, this reads only its own flag, whatever the menu state is.
		/// </summary>
		public static bool MainMenu_RejectCandidateDialog(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.mainMenu.bAboutToRejectCandidate;
		}
		public static object ClickZirconShill(ui_mouseFrame frame, int iButton)
		{
			// Opens the store page in the overlay when it is available. Otherwise it falls back to
			// the system's default handler for the URL; with no handler (no browser) nothing opens.
			if(SteamUtils.IsOverlayEnabled())
			{
				SteamFriends.ActivateGameOverlayToStore(dmPay2Lose.steamID_P2LDLC, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
			}
			else
			{
				// Any exception from Process.Start is caught and shown only through the failure
				// sound; the method returns null either way.
				try
				{
					System.Diagnostics.Process.Start("http://store.steampowered.com/app/636410/");	
				}
				catch (Exception)
				{
					dmAudio.PlayUIFX("ui_failure");
				}
			}

			return null;
		}

		/// <summary>
		/// The input box is turned off before the name is checked, so even a rejected name leaves
		/// it inactive. A valid name commits with false, the non-Ironmans choice.
		/// </summary>
		public static object WorldGeneration_ChooseNormal(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			theGame.mainMenu.bInputBoxActive = false;
			if(theGame.mainMenu.WorldGeneration_ValidName() == false)
			{
				// Failure here plays through PlayFX with a 0.0f argument, not through PlayUIFX as
				// in the other handlers.
				dmAudio.PlayFX("ui_failure", 0.0f);
				return null;
			}

			theGame.mainMenu.WorldGenerationCommit(false);
			return null;
		}

		/// <summary>
		/// Passes the same name check as the normal choice but commits nothing. Setting the flag
		/// hides the world generation frames and shows the Ironmans dialog, through the predicates
		/// above.
		/// </summary>
		public static object WorldGeneration_ChooseIronmans(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			theGame.mainMenu.bInputBoxActive = false;

			if(theGame.mainMenu.WorldGeneration_ValidName() == false)
			{
				dmAudio.PlayFX("ui_failure", 0.0f);
				return null;
			}

			// Give me this dialog first
			theGame.mainMenu.bAboutToChooseIronmans = true;
			return null;
		}

		/// <summary>
		/// The four how-many handlers pass straight through to genericHowManyDialog and ignore both
		/// arguments.
		/// </summary>
		public static object GenericHowManyUI_Subtract(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.genericHowManyDialog.DecreaseGiveCount();
			return null;
		}

		public static object GenericHowManyUI_Add(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.genericHowManyDialog.IncreaseGiveCount();
			return null;
		}

		public static object GenericHowManyUI_Cancel(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.genericHowManyDialog.CancelItemExchange();
			return null;
		}

		public static object GenericHowManyUI_Confirm(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.genericHowManyDialog.CommitItemExchange();
			return null;
		}


		/// <summary>
		/// The message and email fields share one edit buffer, strCurrentInputText, and clicking a
		/// page swaps it. For example, if the email page is active, the typed text is saved to
		/// strFeedbackEmail and the buffer reloads the saved message. If the message page is
		/// already active, the buffer is left alone so its text is not overwritten.
		/// </summary>
		public static object Feedback_MessageWindow(ui_mouseFrame frame, int iButton)
		{
			var renderer = dmUtilities.theGame.theRenderer;
			var mainMenu = dmUtilities.theGame.mainMenu;

			// Find out if we're already on this page. If we are, store it in our buffer instead of our output location.
			if(renderer.ui_iSecondFeedbackPageWindowIndex == 1)
			{
				mainMenu.strFeedbackEmail = mainMenu.strCurrentInputText;
				mainMenu.strCurrentInputText = mainMenu.strFeedbackMessage;		// we're on the not visible page. Store our text.
			}

			renderer.ui_iSecondFeedbackPageWindowIndex = 0;
			return null;
		}

		/// <summary>
		/// The reverse of Feedback_MessageWindow: leaving page 0 saves the buffer as the message
		/// and loads the saved email, then page 1 becomes active.
		/// </summary>
		public static object Feedback_EmailWindow(ui_mouseFrame frame, int iButton)
		{
			var renderer = dmUtilities.theGame.theRenderer;
			var mainMenu = dmUtilities.theGame.mainMenu;

			if(renderer.ui_iSecondFeedbackPageWindowIndex == 0)
			{
				mainMenu.strFeedbackMessage = mainMenu.strCurrentInputText;
				mainMenu.strCurrentInputText = mainMenu.strFeedbackEmail;		// we're on the not visible page. Store our text.
			}

			renderer.ui_iSecondFeedbackPageWindowIndex = 1;

			return null;
		}

		/// <summary>
		/// var1 gives the stat index. TryIncrease's result chooses only which sound plays, and the
		/// method returns null either way.
		/// </summary>
		public static object IncreaseStatViaProofOfStremf(ui_mouseFrame frame, int iButton)
		{
			var iStatToChange = dmUtilities.GetIntValue(frame.var1);
			if(dmUtilities.theGame.spendProofsDialog.TryIncrease(iStatToChange))
			{
				dmAudio.PlayUIFX("ui_increase_02"); return null;
			}
			else
			{
				dmAudio.PlayUIFX("ui_back_02"); return null;
			}
		}

		/// <summary>
		/// Same shape as the increase handler, calling TryDecrease and playing the decrease or back
		/// sound.
		/// </summary>
		public static object DecreaseStatViaProofOfStremf(ui_mouseFrame frame, int iButton)
		{
			var iStatToChange = dmUtilities.GetIntValue(frame.var1);
			if(dmUtilities.theGame.spendProofsDialog.TryDecrease(iStatToChange))
			{
				dmAudio.PlayUIFX("ui_decrease_02"); return null;
			}
			else
			{
				dmAudio.PlayUIFX("ui_back_02"); return null;
			}
		}

		/// <summary>
		/// Commits the proof spending and returns a boxed true, unlike the null returned by most
		/// handlers.
		/// </summary>
		public static object ProofDialog_SaveChanges(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.spendProofsDialog.ConfirmProofOfStremfSpending();
            return true;
		}

		/// <summary>
		/// Returns to the point-spending step of the proofs dialog and discards nothing itself;
		/// that is left to GoBackToSpendingPoints.
		/// </summary>
		public static object ProofDialog_RejectChanges(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.spendProofsDialog.GoBackToSpendingPoints();
            return true;
		}

		public static bool ProofDialogInConfirmMode(ui_mouseFrame mouseFrame)
		{
			return dmUtilities.theGame.spendProofsDialog.InConfirmMode();
		}

		/// <summary>
		/// Toggles the panel's slide and inverts bShowMasteriesMode in the same click, so each
		/// click switches the masteries mode on or off.
		/// </summary>
		public static object ChangeSkillsSlideState(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theUIFrames.skillsAndMasteriesPanel.ToggleSlideState();
			dmUtilities.theGame.bShowMasteriesMode = !dmUtilities.theGame.bShowMasteriesMode;
			return null;
		}

		public static object OpenMainGameMenu(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.OpenGameMenu);
			return null;
		}

		/// <summary>
		/// The hotbar handlers queue the index change instead of changing the index directly.
		/// </summary>
		public static object DecreaseHotBarIndex(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.DecreaseHotbarIndex);
			return null;
		}

		public static object IncreaseHotBarIndex(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.IncreaseHotbarIndex);
			return null;
		}


		/// <summary>
		/// Builds the bonus-damage tooltip. Only the first entry of the two-element array is
		/// filled, so the second stays null. The element label comes from the switch; a damage type
		/// not listed leaves the label empty.
		/// </summary>
		static public string[] GenerateBonusDamageStringsForElement(DamageTypes dtype)
		{
			var theHero = dmUtilities.theGame.dungeonMans;
			var bInfo = theHero.GetBattleData();
			string szElement = "";

			string[] descriptor = new string[2];
			switch(dtype)
			{
				case DamageTypes.DMG_MELEE:
					szElement = "Melee";
					break;

				case DamageTypes.DMG_RANGED:
					szElement = "Ranged";
					break;

				case DamageTypes.DMG_FIRE:
					szElement = "^1Fire^7";
					break;

				case DamageTypes.DMG_ICE:
					szElement = "^5Cold^7";
					break;

				case DamageTypes.DMG_POISON:
					szElement = "^2Poison^7";
					break;

				case DamageTypes.DMG_PURPLE:
					szElement = "^9Dread Purple^7";
					break;

				case DamageTypes.DMG_STARLIGHT:
					szElement = "^SS^+t^+a^+rli^-g^-h^-t^7";
					break;
				
				case DamageTypes.DMG_BLEED:
					szElement = "^1Bleed^7";
					break;
			}

			// The bonus amount is formatted by GetBonusDamageForElementAsString and placed between
			// fixed words.
			descriptor[0] = "Deal " + theHero.GetBonusDamageForElementAsString(dtype) + " extra " + szElement + " damage.";
			return descriptor;
		}

		/// <summary>
		/// Builds up to three resist lines into a four-slot array, using iLineCounter so that
		/// filled lines stay contiguous: the total resist, then the rating line if it applies, then
		/// the flat-effects line if it is nonzero. Unused slots stay null.
		/// </summary>
		static public string[] GenerateResistStringsForElement(DamageTypes dtype)
		{
			var theHero = dmUtilities.theGame.dungeonMans;
			var bInfo = theHero.GetBattleData();
			string[] descriptor = new string[4];

			string szAfter = ".";
			string szElement = "";
			float fRating = 0.0f;
			float fFlatResist = 0.0f;
			float fModFromRating;
			bool bArmorSkip = false;
			switch(dtype)
			{
				case DamageTypes.DMG_FIRE:
					szElement = "^1Fire^7";
					fRating = bInfo.fFireResistRating;
					fFlatResist = bInfo.fFireFlatResistPercent;
					break;

				case DamageTypes.DMG_ICE:
					szElement = "^5Cold^7";
					fRating = bInfo.fIceResistRating;
					fFlatResist = bInfo.fIceFlatResistPercent;
					break;

				case DamageTypes.DMG_POISON:
					szElement = "^2Poison^7";
					fRating = bInfo.fPoisonResistRating;
					fFlatResist = bInfo.fPoisonFlatResistPercent;
					break;

				case DamageTypes.DMG_PURPLE:
					szElement = "^9Dread Purple^7";
					fRating = bInfo.fDarkResistRating;
					fFlatResist = bInfo.fDarkFlatResistPercent;
					break;

				case DamageTypes.DMG_STARLIGHT:
					szElement = "^SS^+t^+a^+rli^-g^-h^-t^7";
					fRating = bInfo.fStarlightResistRating;
					fFlatResist = bInfo.fStarlightFlatResistPercent;
					break;

				// Bleed has no rating, and melee and ranged set no rating, so fRating stays 0 for
				// them; the armor-skip flag leaves the rating line out for all three.
				case DamageTypes.DMG_BLEED:
					szElement = "^1Bleed^7";
					fRating = 0.0f;
					fFlatResist = bInfo.fBleedFlatResistPercent;
					bArmorSkip = true;
					break;

				case DamageTypes.DMG_MELEE:
					szElement = "^3Melee^7";
					fFlatResist = bInfo.fMeleeFlatResistPercent;
					bArmorSkip = true;
					szAfter = " after Armor.";
					break;

				case DamageTypes.DMG_RANGED:
					szElement = "^3Ranged^7";
					fFlatResist = bInfo.fRangedFlatResistPercent;
					bArmorSkip = true;
					szAfter = " after Armor.";
					break;
			}
			// The all-resist bonus is added on top of each element's own flat resist, including
			// bleed, melee and ranged.
			fFlatResist += bInfo.fAllResistPercent;

			// The rating is turned into an effective fraction, and the out parameter receives the
			// extra rating added on top of fRating; both are used only for the rating line.
			float fRatingFromPercent = theHero.GetModifiedElementalResistFromRating(fRating, true, out fModFromRating);
			descriptor[0] = "Resist " + theHero.GetTotalResistForElementAsString(dtype) + " " + szElement + " damage" + szAfter;

			int iLineCounter = 1;
			// Both ratings are scaled by 100 for display. With fRating 0.25 and fModFromRating
			// 0.5, the line shows a rating of 75, followed by the returned fraction as a
			// percentage to two decimals.
			fModFromRating *= 100.0f;
			fRating *= 100.0f;
			if(!bArmorSkip)
			{
				// The rating line is left out when both the base rating and the added rating are
				// zero.
				if(fRating != 0.0f || fModFromRating != 0.0f)
				{
					descriptor[iLineCounter++] = "Resist Rating: " + (fRating+fModFromRating) + " (" + (fRatingFromPercent*100.0f).ToString("F2") + "%)";
				}
			}

			// A flat resist of 0.1 gives "10.00% resist from effects."; a zero total adds no line.
			if(fFlatResist != 0)
			{
				descriptor[iLineCounter++] = (fFlatResist*100.0f).ToString("F2") + "% resist from effects.";
			}


			return descriptor;
		}

		/// <summary>
		/// Each ShowBonusDamage_ wrapper fixes one element for GenerateBonusDamageStringsForElement
		/// and adds nothing else.
		/// </summary>
		public static string[] ShowBonusDamage_Melee()
		{
			return GenerateBonusDamageStringsForElement(DamageTypes.DMG_MELEE);
		}

		public static string[] ShowBonusDamage_Ranged()
		{
			return GenerateBonusDamageStringsForElement(DamageTypes.DMG_RANGED);
		}


		public static string[] ShowBonusDamage_Fire()
		{
			return GenerateBonusDamageStringsForElement(DamageTypes.DMG_FIRE);
		}

		public static string[] ShowBonusDamage_Ice()
		{
			return GenerateBonusDamageStringsForElement(DamageTypes.DMG_ICE);
		}

		public static string[] ShowBonusDamage_Poison()
		{
			return GenerateBonusDamageStringsForElement(DamageTypes.DMG_POISON);
		}
		public static string[] ShowBonusDamage_Dark()
		{
			return GenerateBonusDamageStringsForElement(DamageTypes.DMG_PURPLE);
		}
		public static string[] ShowBonusDamage_Starlight()
		{
			return GenerateBonusDamageStringsForElement(DamageTypes.DMG_STARLIGHT);
		}

		public static string[] ShowBonusDamage_Bleed()
		{
			return GenerateBonusDamageStringsForElement(DamageTypes.DMG_BLEED);
		}

		/// <summary>
		/// Fixed text with no reference to the hero's numbers.
		/// </summary>
		public static string[] ShowBonusDamage_MonsterAll()
		{
			return new string[]
			{
				"Extra damage against terrible horrible monsters."
			};
		}

		/// <summary>
		/// Each ShowStatDescriptor_Resist wrapper fixes one damage type for
		/// GenerateResistStringsForElement.
		/// </summary>
		public static string[] ShowStatDescriptor_ResistFire()
		{
			return GenerateResistStringsForElement(DamageTypes.DMG_FIRE);
		}

		public static string[] ShowStatDescriptor_ResistIce()
		{
			return GenerateResistStringsForElement(DamageTypes.DMG_ICE);
		}

		public static string[] ShowStatDescriptor_ResistPoison()
		{
			return GenerateResistStringsForElement(DamageTypes.DMG_POISON);
		}

		public static string[] ShowStatDescriptor_ResistPurple()
		{
			return GenerateResistStringsForElement(DamageTypes.DMG_PURPLE);
		}

		public static string[] ShowStatDescriptor_ResistStarlight()
		{
			return GenerateResistStringsForElement(DamageTypes.DMG_STARLIGHT);
		}

		public static string[] ShowStatDescriptor_ResistBleed()
		{
			return GenerateResistStringsForElement(DamageTypes.DMG_BLEED);
		}

		public static string[] ShowStatDescriptor_ResistMelee()
		{
			return GenerateResistStringsForElement(DamageTypes.DMG_MELEE);
		}

		public static string[] ShowStatDescriptor_ResistRanged()
		{
			return GenerateResistStringsForElement(DamageTypes.DMG_RANGED);
		}

		/// <summary>
		/// With no hero, a fixed placeholder pair is returned. Otherwise the first line is fixed
		/// text, and the second depends on the chest piece: none, or the first of three item flag
		/// bits that is set.
		/// </summary>
		public static string[] ShowStatDescriptor_Warding()
		{
			string[] descriptor = new string[2];
			if(dmUtilities.theGame.dungeonMans == null)
			{
				descriptor[0] = "lol?";
				descriptor[1] = "lol.";
				return descriptor;
			}

			int iWardingRank = dmUtilities.theGame.dungeonMans.GetWardingRank();
			descriptor[0] = "Your ^oWarding^7 rank is an average of the values on your Chest, Boots, Pants, and Shoulders.";
			var chest = dmUtilities.theGame.dungeonMans.GetItemForSlot(ESlot.ES_Chest) as dmArmor;
			// A missing chest piece or a non-dmArmor item fails the as cast and gives the
			// no-effect message.
			if(chest == null)
			{
				descriptor[1] = "\n ^oWarding^7 has ^1no effect^7 without wearing a chest piece.";
				return descriptor;
			}

			// The three flag bits are checked in order and the first set one wins. If none is set,
			// the second entry stays null. Rank 7 gives 14% on the first branch; on the third it
			// gives 7% and 7/2 = 3% through integer division.
			if((chest.itemInfoFlags & 256ul) != 0)
			{
				descriptor[1] = "\n In ^3Light 'Armor'^7, ^oWarding " + iWardingRank + "^7 increases ^3Light Shield^7 health by ^5" + iWardingRank*2 + "%^7.";
				return descriptor;	
			}

			if((chest.itemInfoFlags & 512ul) != 0)
			{
				descriptor[1] = "\n In ^3Medium Armor^7, ^oWarding " + iWardingRank + "^7 increases ^3AP Gain^7 by ^5" + iWardingRank + "^7.";
				return descriptor;	
			}

			if((chest.itemInfoFlags & 1024ul) != 0)
			{
				descriptor[1] = "\n In ^3Real Armor^7, ^oWarding " + iWardingRank + "^7 increases ^3Ranged Resist^7 by ^5" + iWardingRank + "%^7 and ^3Melee Resist^7 by ^5" + iWardingRank/2 + "%^7";
				return descriptor;	
			}

			return descriptor;
		}

		public static string[] ShowStatDescriptor_STAT_Stremf()
		{
			string[] descriptor = new string[1];

			descriptor[0] = "^5Stremf^7 is the heart and courage of a Dungeonmans. It directly affects your maximum health, stamina, and damage in melee.";

			return descriptor;
		}

		/// <summary>
		/// Crit chance is 2 plus the stat divided by 5 in integer division, so 12 Skills gives 2 +
		/// 2 = 4%.
		/// </summary>
		public static string[] ShowStatDescriptor_STAT_Skills()
		{
			string[] descriptor = new string[1];

			int iStat = dmUtilities.theGame.dungeonMans.currentStats[(int)CharacterStat.STAT_Skills];

			int iCritChance = 2 + iStat/5;

			descriptor[0] = "^5Skills^7 is a measure of dexterity and finesse. It increases your ability to hit, parry, dodge, and adds damage to ranged attacks. ^5" + iStat + "^7 Skills gives you a ^5" + iCritChance + "%^7 chance"+
							" to land critical strikes with your attacks.";

			return descriptor;
		}

		/// <summary>
		/// Passing a rating of zero leaves only the added rating in the out value; the method's
		/// return value is discarded, and the shown number is that out value times 100.
		/// </summary>
		public static string[] ShowStatDescriptor_STAT_Science()
		{
			string[] descriptor = new string[1];

			int iStat = dmUtilities.theGame.dungeonMans.currentStats[(int)CharacterStat.STAT_Science];
			float fRankFrom;
			dmUtilities.theGame.dungeonMans.GetModifiedElementalResistFromRating(0.0f, true, out fRankFrom);

			descriptor[0] = "^5Science^7 is mental mastery over the world. It increases the potency of your potions, scrolls, and the duration of your curses, bleeds, poisons, and other lasting offensive effects. ^5" + 
			iStat + "^7 Science adds ^5" + (fRankFrom * 100.0f).ToString("F2") + "^7 elemental resist rating.";


			return descriptor;
		}

		public static string[] ShowStatDescriptor_STAT_Cyriro()
		{
			string[] descriptor = new string[1];
			descriptor[0] = "^5Cyriro^7 is a measure of your connection with magic. It directly affects your spellpower and has a small effect on your maximum stamina and area damage.";

			return descriptor;
		}

		/// <summary>
		/// The hero's own level stands in for the attacker's level when the armor reduction is
		/// worked out.
		/// </summary>
		public static string[] ShowStatDescriptor_Armor()
		{
			string[] descriptor = new string[1];

			int iRelativeLevel = dmUtilities.theGame.dungeonMans.iLevel;

			int iArmorStat = dmUtilities.theGame.dungeonMans.GetBattleData().iArmor;

			int iDamageReduction = dmUtilities.CalculateHeroDamageReductionBasedOnArmor(iArmorStat, iRelativeLevel);

			descriptor[0] = "^5Armor^7 reduces physical damage taken. Higher rating is needed to fight stronger monsters! Armor Rating ^5" + iArmorStat + "^7 reduces damage from a level ^5" + 
			iRelativeLevel + "^7 attacker by ^5" + iDamageReduction + "^7%.";

			return descriptor;
		}

		/// <summary>
		/// The default monster hit for the hero's level, read at index level minus one, is
		/// subtracted from dodge, then the result is clamped to between 0 and the dodge cap. For
		/// example, dodge 60 against a monster hit of 35 with a cap of 90 shows 25%.
		/// </summary>
		public static string[] ShowStatDescriptor_Dodge()
		{
			string[] descriptor = new string[1];

			int iRelativeLevel = dmUtilities.theGame.dungeonMans.iLevel;

			int iDodgeStat = dmUtilities.theGame.dungeonMans.GetBattleData().iDodge;

			int iMonstersHitBasedOnDodge = iDodgeStat - dmDefaultMonsterStats.iHit[iRelativeLevel-1];

			int iDodgeCap = dmUtilities.theGame.dungeonMans.GetDodgeCap();

			if(iMonstersHitBasedOnDodge > iDodgeCap)
			{
				iMonstersHitBasedOnDodge = iDodgeCap;
			}

			if(iMonstersHitBasedOnDodge < 0)
			{
				iMonstersHitBasedOnDodge = 0;
			}

			string szReason = "Higher rating is needed to fight stronger monsters!";
			// A cap below 90 swaps the explanation text for the one about armor lowering the dodge
			// cap.
			if(iDodgeCap < 90)
			{
				szReason = "^3Real Armor reduces your maximum chance to dodge.^7";
			}

			descriptor[0] = "^5Dodge^7 makes it harder for enemies to hit you. " + szReason + " ^5Skills^7 affects Dodge on a 1:1 basis. Dodge Rating ^5" + iDodgeStat + "^7 means you will dodge attacks from level ^5" + 
			iRelativeLevel + "^7 attackers about ^5" + iMonstersHitBasedOnDodge + "%^7 of the time."; 

			return descriptor;
		}

		public static string[] ShowStatDescriptor_Parry()
		{
			string[] descriptor = new string[1];

			// The parry rating is shown directly as its percentage, with no level comparison.
			int iParryStat = dmUtilities.theGame.dungeonMans.GetBattleData().iParry;

			descriptor[0] = "^5Parry^7 allows you to deflect physical attacks with your weapon. ^5Skills^7 affects Parry on a 4:1 basis. Stronger enemies may have ^5Defeat Parry^7 ratings. Parry Rating ^5" + 
			iParryStat + "^7 means you will parry ^5" + iParryStat + "%^7 of attacks.";

			return descriptor;
		}

		public static string[] ShowStatDescriptor_Block()
		{
			string[] descriptor = new string[1];
			int iBlockStat = dmUtilities.theGame.dungeonMans.GetBattleData().iBlock;

			// The displayed chance is capped at 50 while the raw rating is still shown; rating 70
			// reads as 50%.
			int iBlockPercentage = Math.Min(iBlockStat, 50);

			descriptor[0] = "^5Block^7 allows you to deflect physical attacks with your shield. You cannot block without a shield. Stronger enemies may have ^5Defeat Block^7 ratings. Block Rating ^5" + 
			iBlockStat + "^7 means you will block ^5" + iBlockPercentage + "%^7 of attacks.";

			return descriptor;
		}

		public static string[] ShowStatDescriptor_Hit()
		{
			string[] descriptor = new string[1];

			int iRelativeLevel = dmUtilities.theGame.dungeonMans.iLevel;

			int iHitStat = dmUtilities.theGame.dungeonMans.GetBattleData().iMeleeHit;

			// Reads monster dodge at index iLevel, then shows 100 minus the gap. Dodge 40 against
			// hit 30 gives 90%. The result is floored at 0 but not capped at 100, so hit 50 gives
			// 110%.
			int iPercentageHitEnemies = dmDefaultMonsterStats.iDodge[iRelativeLevel] - iHitStat;
			iPercentageHitEnemies = 100 - iPercentageHitEnemies;

			if(iPercentageHitEnemies < 0)
			{
				iPercentageHitEnemies = 0;
			}

			descriptor[0] = "^5Hit^7 reduces an enemy's chance to Dodge an attack. Higher rating is needed to fight stronger monsters! Your stats affect Hit based on the weapon type. Hit Rating ^5" + 
			iHitStat + "^7 means you will hit level ^5" + iRelativeLevel + "^7 enemies about ^5" + 
			iPercentageHitEnemies + "%^7 of the time.";

			return descriptor;
		}

		public static string[] ShowStatDescriptor_DefeatArmor()
		{
			string[] descriptor = new string[1];
			int iDefeatArmor = dmUtilities.theGame.dungeonMans.GetBattleData().iDefeatArmor;

			descriptor[0] = "^5Defeat Armor^7 allows your attacks to penetrate enemy armor. " +
							"Defeat Armor Rating ^5" + iDefeatArmor + "^7 means enemy armor will reduce ^5" + iDefeatArmor + "^7 fewer points of damage."; 

			return descriptor;
		}

		public static string[] ShowStatDescriptor_DefeatBlock()
		{
			string[] descriptor = new string[1];
			int iDefeatBlock = dmUtilities.theGame.dungeonMans.GetBattleData().iDefeatBlock;

			descriptor[0] = "^5Defeat Block^7 reduces an enemy's chance to block your attacks. " +
							"Defeat Block Rating ^5" + iDefeatBlock + "^7 reduces an enemy's block chance by ^5" + iDefeatBlock + "%^7."; 

			return descriptor;
		}

		public static string[] ShowStatDescriptor_DefeatParry()
		{
			string[] descriptor = new string[1];
			int iDefeatParry = dmUtilities.theGame.dungeonMans.GetBattleData().iDefeatParry;

			descriptor[0] = "^5Defeat Parry^7 reduces an enemy's chance to parry your attacks. " +
							"Defeat Parry Rating ^5" + iDefeatParry + "^7 reduces an enemy's parry chance by ^5" + iDefeatParry + "%^7."; 

			return descriptor;
		}

		public static string[] ShowStatDescriptor_AP()
		{
			string[] descriptor = new string[1];
			// AP recovered is the bonus plus a base of 100. Exactly 100 gets a plain ending, a
			// bonus of -10 (90 AP) gets the enemies-act-more wording, and anything above 100 gets
			// the extra-actions wording.
			int apRestore = dmUtilities.theGame.dungeonMans.GetBattleData().iAPBonus+100;

			string extraDesc = "You currently recover ^5" + apRestore + "^7 AP at the end of your turn";
			if(apRestore == 100)
			{
				extraDesc+= ".";
			}
			else if(apRestore < 100){
				extraDesc+= ", meaning your enemies will sometimes take multiple actions before you can react.";
			}
			else{
				extraDesc+= ", meaning you will occasionally take multiple actions in a turn.";
			}

			descriptor[0] = "^5AP^7 allow you to act. Each of your actions consumes 100 AP, and when you have less than 100 AP remaining your turn ends. " + 
							extraDesc;

			return descriptor;
		}

		public static string[] ShowStatDescriptor_CritChance()
		{
			string[] descriptor = new string[1];

			// The static stat texts from here onward ignore the hero's current numbers.
			descriptor[0] = "Chance for your successful attacks to deal additional damage. Base: 2% + (^5Skills^3/5). Medium Armor increases this chance by 1 per ^3item rank.^7 Axes have a 5% bonus."; 

			return descriptor;
		}

		public static string[] ShowStatDescriptor_CritDamage()
		{
			string[] descriptor = new string[1];

			descriptor[0] = "Bonus damage done by your critical hits. Base: (^5Cyriro^7 x 2)% Critical chance > 100% is applied here as well."; 

			return descriptor;
		}

		public static string[] ShowStatDescriptor_Health()
		{
			string[] descriptor = new string[1];

			descriptor[0] = "^1Health^7 is your life force. You lose health when successfully attacked by enemies, traps, or maybe even yourself. You will die when this reaches zero."; 

			return descriptor;
		}

		public static string[] ShowStatDescriptor_Mana()
		{
			string[] descriptor = new string[1];

			descriptor[0] = "^5Mana^7 is your pool of magical power. You spend it to fuel powers involving the elements, explosions, teleportation, and creating things out of thin air. Every rank in ^5Wizardmans^7 increases your mana pool."; 

			return descriptor;
		}

		public static string[] ShowStatDescriptor_Stamina()
		{
			string[] descriptor = new string[1];
			descriptor[0] = "^3Stamina^7 is your pool of physical power. You spend it to fuel skills involving physical attacks, leaping, dashing, and feats of martial prowess. Keep some in the tank for getting out of trouble! ^5Cyriro^7 and ^5Stremf^7 affect the size of your stamina pool."; 
			return descriptor;
		}

		public static string[] ShowStatDescriptor_Ire()
		{
			string[] descriptor = new string[1];
			descriptor[0] = "^oIre^7 is a seething well of fury hidden behind a calm, gentle demeanor. You gain Ire while dealing or taking damage. Ire-based powers throw you into a ^oTantrum^7 which burns your Ire pool away in return for extra combat power. Ire decreases in real time -- like right now."; 
			return descriptor;
		}

		public static string[] ShowStatDescriptor_Deadpulses()
		{
			string[] descriptor = new string[1];
			descriptor[0] = "^pDeadpulses^7 are tiny skulls made of death, the only remainders of enemies slain by a Necromanser. You may hold up to 5 at one time, and use them to power your terrible, awful, super gross Necromansy powers."; 
			return descriptor;
		}


		/// <summary>
		/// Only sets the hero's resting flag and closes the menu; the resting itself is left to the
		/// code that reads bResting.
		/// </summary>
		public static object RestUntilHealed(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			theGame.dungeonMans.bResting = true;
			theGame.CloseContextMenu();
			return null;
		}

		/// <summary>
		/// Starts the hero's sleep state before closing the menu, in the same order as
		/// RestUntilHealed.
		/// </summary>
		public static object MakeCamp(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			theGame.dungeonMans.BeginSleepState();
			theGame.CloseContextMenu();
			return null;
		}

		/// <summary>
		/// The stair actions are queued as input and the context menu is closed right away, before
		/// the queued action is processed.
		/// </summary>
		public static object AutoStairsUp(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.EnterAreaUp);
			dmUtilities.theGame.CloseContextMenu();
			return null;
		}

		public static object AutoStairsDown(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.EnterAreaDown);
			dmUtilities.theGame.CloseContextMenu();
			return null;
		}

		/// <summary>
		/// Paths toward the hero's stored goalLocation, passing null as the second argument.
		/// </summary>
		public static object AutoPathToGoalLocation(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			theGame.dungeonMans.HeroAutoPathToLocation(theGame.dungeonMans.goalLocation, null);
			theGame.CloseContextMenu();
			return null;
		}

		/// <summary>
		/// The item comes from the context menu's mouseover item, or the selected inventory item if
		/// that is null. The display holder is found by searching each holder's listed ids for the
		/// item's m_id, and the lock is set to the opposite of the item's current state. The sound
		/// plays whenever an item exists, even if no holder matched, and the menu closes in every
		/// case.
		/// </summary>
		public static object ToggleItemLock(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			dmItem item = theGame.ContextSensitiveMenu.mouseoveritem ?? theGame.cymeroCurrentSelectedInventoryItem;
			if(item != null)
			{
				dmInventoryListItemHolder holder = theGame.displayInventoryList.FirstOrDefault(h => h.listItemIDsIRepresent.Contains(item.m_id));
				if(holder != null)
				{
					theGame.dungeonMans.ToggleLockStatusForItem(holder, !item.bInventoryLocked);
				}

				dmAudio.PlayUIFX("ui_back_01");
			}
			
			theGame.CloseContextMenu();
			return null;
		}

		/// <summary>
		/// Only opens the destroy confirmation dialog for the chosen item; destroying is left to
		/// that dialog.
		/// </summary>
		public static object DestroyItem(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			dmItem item = theGame.ContextSensitiveMenu.mouseoveritem ?? theGame.cymeroCurrentSelectedInventoryItem;
			if(item != null)
			{
				theGame.DisplayDestroyItemDialog(item);
			}

			theGame.CloseContextMenu();
			return null;
		}

		/// <summary>
		/// The chosen item is passed on even when it is null; no null check is made here.
		/// </summary>
		public static object IdentifyItemViaContextMenu(ui_mouseFrame frame, int iButton)
		{
			var theGame = dmUtilities.theGame;
			dmItem item = theGame.ContextSensitiveMenu.mouseoveritem ?? theGame.cymeroCurrentSelectedInventoryItem;
			theGame.IdentifyItemFromUIViaShortcut(item);
			theGame.CloseContextMenu();
			return null;
		}

		/// <summary>
		/// The overworld map handlers forward the frame or its var1 key to theOverworldMap and
		/// return null.
		/// </summary>
		public static object OverworldMap_ZoomMapWithWheel(ui_mouseFrame frame, int iDelta)
		{
			dmUtilities.theGame.theOverworldMap.ZoomMapWithWheel(frame, iDelta);
			return null;
		}

		public static bool OverworldMap_GameInMapMode(ui_mouseFrame frame)
		{
			return dmUtilities.theGame.bAreaMapMode;
		}

		/// <summary>
		/// var1 names the button or location that the map's mouseover and click methods act on.
		/// </summary>
		public static object OverworldMap_OnButtonMouseOverStart(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theOverworldMap.ButtonStartMouseover(frame.var1);
			return null;
		}

		public static object OverworldMap_OnButtonMouseOverEnd(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theOverworldMap.ButtonEndMouseover(frame.var1);
			return null;
		}

		public static object OverworldMap_OnMapLocationMouseOverStart(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theOverworldMap.LocationStartMouseover(frame.var1);
			return null;
		}

		public static object OverworldMap_OnMapLocationMouseOverEnd(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theOverworldMap.LocationEndMouseover(frame.var1);
			return null;
		}

		public static object OverworldMap_ClickOptionButton(ui_mouseFrame frame, int iButton)
		{
			dmUtilities.theGame.theOverworldMap.OptionButtonClicked(frame.var1);
			return null;
		}
	}
}
