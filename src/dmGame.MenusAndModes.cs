/*
 * Runs the game's modal screens and cursor targeting: the options menu, the in-game main menu,
 * shops, choosing an inventory item for a power, and the mouse and gamepad cursor icons. Each
 * Handle method reads this frame's theInput.ExecutedActions and changes shared mode flags and the
 * renderer's selection indices, which the rest of dmGame reads to decide what to update and draw.
 * TurnOffAllDialogModes is the common reset that most menu changes call before they turn a new
 * mode on. TurnOffTargetingAndItemUseMode is the matching reset for chambered powers and
 * consumables. Power use goes through TryUsingHeroPower, which checks loadout, cost and movement
 * before it hands the power to the hero's PrepareSpecialAttack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;

namespace DungeonMans
{
	public partial class dmGame : Game
	{
		/// <summary>
		/// Options are handled outside of TakeATurn() because we don't want to do any world updating
		/// while the Options menu is up.
		/// </summary>
		public void HandleOptionsInput()
		{
			// Close is checked first, so it wins over any other action queued in the same frame,
			// and the settings are saved as the menu closes.
			if (theInput.ExecutedActions.Contains(ActionButton.Close))
			{
				ToggleOptionsMode(false);
				WriteSettingsToDisk();
				dmAudio.PlayUIFX("ui_back_02");
				return;
			}

			// The rows run as follows: 0 is music volume, 1 is SFX volume, 2 to 2+Count-1 are the
			// entries of optionsList, and maxOptionIndex (Help), +1 and +2 are the three closing buttons.
			// For example, with 5 entries the list uses rows 2..6 and the buttons sit at rows 7, 8
			// and 9.
			int maxOptionIndex = 2 + theRenderer.optionsList.Count;

			if (theInput.ExecutedActions.Contains(ActionButton.Left) 
				|| theInput.ExecutedActions.Contains(ActionButton.Right))
			{
				// Left gives -1 and Right gives +1. Because Left is tested first, a frame holding
				// both counts as Left.
				int iCounterForewardOrBackward = theInput.ExecutedActions.Contains(ActionButton.Left) ? -1 : 1;
				if (theRenderer.ui_Options_SelectedOption == 0)
				{
					// The music volume moves by ten times the direction, so Left is -10 and Right
					// is +10.
					dmAudio.ChangeMusicVolume(10 * iCounterForewardOrBackward);
					dmAudio.PlayUIFX("ui_click_02");
					return;
				}
				else if (theRenderer.ui_Options_SelectedOption == 1)
				{
					dmAudio.ChangeSFXVolume(10 * iCounterForewardOrBackward);
					// A 1d4 roll picks one of four sample effects, so each change of the SFX level
					// is heard at the new volume.
					switch(dmUtilities.RollDice("1d4"))
					{
						case 1:
							dmAudio.PlayUIFX("weapon_1h_sword_hit");
							break;
						case 2:
							dmAudio.PlayUIFX("monster_attack_bite");
							break;
						case 3:
							dmAudio.PlayUIFX("pickup_armor");
							break;
						case 4:
							dmAudio.PlayUIFX("weapon_bow_fire");
							break;
					}
					return;
				}
				else if(theRenderer.ui_Options_SelectedOption > 1 &&
					theRenderer.ui_Options_SelectedOption < maxOptionIndex)
				{
					// Row numbers map to list entries by subtracting 2, so selected row 4 changes
					// optionsList[2]. Clearing ExecutedActions stops later checks in this frame
					// from seeing the same press again.
					int iOptionNumber = theRenderer.ui_Options_SelectedOption - 2;
					theRenderer.optionsList[iOptionNumber].ChangeValue(iCounterForewardOrBackward);
					theInput.ExecutedActions.Clear();
					return;
				}
				else if (theRenderer.ui_Options_SelectedOption == maxOptionIndex)
				{
					// Left or Right on a button row acts like Select. Window_ClientSizeChanged is
					// called with null sender and args, so that handler must not rely on them.
					ToggleOptionsMode(false);
					WriteSettingsToDisk();
					Window_ClientSizeChanged(null, null);
					ShowHelpFromOptions();
					return;
				}
				else if(theRenderer.ui_Options_SelectedOption == maxOptionIndex + 1)
				{
					ToggleOptionsMode(false);
					WriteSettingsToDisk();
					Window_ClientSizeChanged(null, null);
					return;
				}
				else if(theRenderer.ui_Options_SelectedOption == maxOptionIndex + 2)
				{
					// On the title menu there is no game to save, so the quit row only closes the
					// options, like the back row.
					if (bShowMainMenu)
					{
						ToggleOptionsMode(false);
						WriteSettingsToDisk();
						Window_ClientSizeChanged(null, null);
						return;
					}

					string[] strDialogOptions = new string[2];
					strDialogOptions[0]			= "Yes, I want to save and quit.";
					strDialogOptions[1]			= "No, not yet.";

					// dialogReason is set before SpawnDialog, so whatever reads the player's
					// answer knows it is a quit confirmation. Options mode is closed after the
					// dialog is spawned.
					dungeonMans.dialogReason = HeroDialogReason.HERODR_QuitGame;
					dmDialogBox noteSavedDia = new dmDialogBox( dungeonMans, "Save and exit game?", strDialogOptions);
					SpawnDialog(noteSavedDia);
					ToggleOptionsMode(false);
					WriteSettingsToDisk();
					return;
				}
			}
			else if(theInput.ExecutedActions.Contains(ActionButton.Up))
			{
				// Up moves toward row 0 and Down toward the closing buttons. Each plays a click.
				theRenderer.ui_Options_SelectedOption--;
				dmAudio.PlayUIFX("ui_click_01");
			}
			else if (theInput.ExecutedActions.Contains(ActionButton.Down))
			{
				theRenderer.ui_Options_SelectedOption++;
				dmAudio.PlayUIFX("ui_click_01");
			}
			else if(theInput.ExecutedActions.Contains(ActionButton.Select)
				|| theInput.ExecutedActions.Contains(ActionButton.Enter))
			{
				// Select and Enter act only on the three button rows. The volume and list rows
				// change only with Left and Right.
				if (theRenderer.ui_Options_SelectedOption == maxOptionIndex)
				{
					ToggleOptionsMode(false);
					WriteSettingsToDisk();
					Window_ClientSizeChanged(null, null);
					ShowHelpFromOptions();
					return;
				}
				else if (theRenderer.ui_Options_SelectedOption == maxOptionIndex + 1)
				{
					ToggleOptionsMode(false);
					WriteSettingsToDisk();
					Window_ClientSizeChanged(null, null);
					return;
				}
				else if (theRenderer.ui_Options_SelectedOption == maxOptionIndex + 2)
				{
					if (bShowMainMenu)
					{
						ToggleOptionsMode(false);
						WriteSettingsToDisk();
						Window_ClientSizeChanged(null, null);
						return;
					}

					string[] strDialogOptions = new string[2];
					strDialogOptions[0]			= "Yes, I want to save and quit.";
					strDialogOptions[1]			= "No, not yet.";

					dungeonMans.dialogReason = HeroDialogReason.HERODR_QuitGame;
					dmDialogBox noteSavedDia = new dmDialogBox( dungeonMans, "Save and exit game?", strDialogOptions);
					SpawnDialog(noteSavedDia);
					ToggleOptionsMode(false);
					WriteSettingsToDisk();
				}
			}
		}

		/// <summary>
		/// The options' Help row: in a game it opens the help page with the read-me; on the title
		/// menu, where there is no hero to draw it with, the mansual window.
		/// </summary>
		void ShowHelpFromOptions()
		{
			if (bShowMainMenu)
			{
				ShowMansual();
			}
			else
			{
				bHelpMode = true;
			}
		}

		/// <summary>
		/// Plays ui_confirm only when RandomInt() is a multiple of 50, and ui_click_02 otherwise.
		/// </summary>
		public void SillyUslessOption()
		{
			if (dmUtilities.RandomInt() % 50 == 0)
			{
				dmAudio.PlayUIFX("ui_confirm");
			}
			else
			{
				dmAudio.PlayUIFX("ui_click_02");
			}

		}

		public void OptionScreenShakeTest()
		{
			// Adds to camShakeTime instead of setting it, so repeated presses stack the shake
			// duration.
			camShakeTime += 200;
		}

		public void ToggleBottomHotbar()
		{
			// Sets option_numHotbarsToDisplay to 1 on every call.
			option_numHotbarsToDisplay = 1;
		}

		private void HandleMainGameMenuInput()
		{
			int iIndex = theRenderer.ui_iCharacterSheetRowIndex;
			int iMenuIndex = theRenderer.ui_iCharacterSheetColumnIndex;
			// Each arrow has its own if, so several arrows in one frame all apply. Only the column
			// is clamped, to 0..2.
			if (theInput.ExecutedActions.Contains(ActionButton.Up))
			{
				theRenderer.ui_iCharacterSheetRowIndex--;
			}
			if (theInput.ExecutedActions.Contains(ActionButton.Down))
			{
				theRenderer.ui_iCharacterSheetRowIndex++;
			}
			if (theInput.ExecutedActions.Contains(ActionButton.Left))
			{
				theRenderer.ui_iCharacterSheetColumnIndex--;
			}
			if (theInput.ExecutedActions.Contains(ActionButton.Right))
			{
				theRenderer.ui_iCharacterSheetColumnIndex++;
			}
			if (theRenderer.ui_iCharacterSheetColumnIndex > 2)
			{
				theRenderer.ui_iCharacterSheetColumnIndex = 2;
			}
			if (theRenderer.ui_iCharacterSheetColumnIndex < 0)
			{
				theRenderer.ui_iCharacterSheetColumnIndex = 0;
			}

			// Buttons live in column 2. Select or Enter there dispatches on the row, 0 through 8,
			// and any other row does nothing.
			if (theRenderer.ui_iCharacterSheetColumnIndex == 2) // Select button presses
			{
				if (theInput.ExecutedActions.Contains(ActionButton.Select)
					|| theInput.ExecutedActions.Contains(ActionButton.Enter))
				{
					switch (theRenderer.ui_iCharacterSheetRowIndex)
					{
					case 0:
						OpenInventoryPanel();
						break;
					case 1:
						theOverworldMap.ActivateMap();
						// The area map's draw anchor starts at the hero's current location.
						bAreaMapMode = true;
						dungeonMans.drawAreaMapAnchor = dungeonMans.Location;
						break;
					case 2:
						// Rows 2 to 7 call TurnOffAllDialogModes first, so only the newly opened
						// screen stays active. Rows 0, 1 and 8 do not.
						TurnOffAllDialogModes();
						bShowMasteriesMode = true;
						theUIFrames.skillsAndMasteriesPanel.OpenAndSlideOut();
						break;
					case 3:
						TurnOffAllDialogModes();
						dmSkillsAndPowersMenu2023.OpenMenu();
						break;
					case 4:
						TurnOffAllDialogModes();
						ToggleOptionsMode(true);
						break;
					case 5:
						TurnOffAllDialogModes();
						bSendFeedbackMode = true;
						break;
					case 6:
						TurnOffAllDialogModes();
						theLeaderboards.OpenMenu();
						break;
					case 7:
						TurnOffAllDialogModes();
						ToggleDrawFullCombatLog();
						break;
					case 8:
							// There are three outcomes. The menu opens only when the purchase
							// exists and is active for this hero. A purchase that is not active
							// for this hero gets a notice dialog. No purchase gets the other
							// dialog.
							if (dmPay2Lose.IsPurchased())
							{
								if (dmPay2Lose.IsActiveForThisHero())
								{
									dmPay2Lose.OpenMenu();
								}
								else
								{
									dmPay2Lose.ShowNotActiveForThisHeroDialog();
								}
							}
							else
							{
								dmPay2Lose.ShowShillDalog();
							}
							break;
					}
				}
				return;

			}
		}

		private void HandleShopInput(GameTime gameTime)
		{
			bool bEnterIsPressed = false;
			// GetInventoryKeyPresses moves the selection and reports Enter through the ref flag.
			bool bStillInShopMode = GetInventoryKeyPresses(ref bEnterIsPressed);
			// If we want to leave the shop, GetInventoryKeyPresses will return false!

			if (bStillInShopMode == false)
			{
				bShopMode = false;
				// actionOnShopClose runs once on leaving and is then nulled, so a later close
				// cannot fire it again.
				if (actionOnShopClose != null)
				{
					actionOnShopClose();
					actionOnShopClose = null;
				}
				return;
			}
			if (bEnterIsPressed)
			{
				// With nothing listed, Enter just closes the shop. This also keeps the index
				// lookup below from running on an empty list.
				if (displayInventoryList.Count == 0)
				{
					bShopMode = false;
					return;
				}
				// The chosen item is stored in itemInCurrentTransaction for the dialog or action
				// that follows. The transaction type decides between a confirmation dialog and an
				// immediate action. PlayerSellAllTrash does nothing on Enter.
				itemInCurrentTransaction = displayInventoryList[iSelectedInventoryItemIndex].myItem;

				switch (currentTransactionType)
				{
					case TransactionType.PlayerBuyFromMerchant:
						SpawnBuyFromMerchantDialog();
						break;
					case TransactionType.PlayerSellToMerchant:
						SpawnSellToMerchantDialog();
						break;
					case TransactionType.StoreWargear:
						SpawnStoreWargearDialog();
						break;
					case TransactionType.TakeWargear:
						SpawnTakeWargearDialog();
						break;
					case TransactionType.PlayerSellMeat:
						PlayerSellMeat();
						break;
					case TransactionType.BuyBirdStuff:
						PlayerBuyFromBirdMerchant();
						break;

					case TransactionType.PlayerSellAllTrash:
						break;
				}
			}
		}

		public void ExecuteEffectOnThisItem(dmItem thisItem)
		{
			// An item flagged bDefaultItemNoInventory always starts out invalid, and for such
			// items the list is not searched. Any other item is valid when displayInventoryList is
			// null. When the list exists, it is valid only if a holder refers to that same object.
			bool bShowInvalidTargetMessage = thisItem.bDefaultItemNoInventory;
			if (displayInventoryList != null && bShowInvalidTargetMessage == false)
			{
				bShowInvalidTargetMessage = true;
				foreach (dmInventoryListItemHolder thisHolder in displayInventoryList)
				{
					if (thisHolder.myItem == thisItem)
					{
						bShowInvalidTargetMessage = false;
						break;
					}
				}
			}

			if (bShowInvalidTargetMessage)
			{
				dmAudio.PlayUIFX("ui_failure");
				string invalidString = "";
				// The message names the item driving the effect when there is one, and otherwise
				// the actor's Name. The caret codes are the log's markup.
				if (itemBeingUsedInActiveEffect != null)
				{
					invalidString = "You can't use a ^3" + itemBeingUsedInActiveEffect.GetName() + "^7 on your ^3" + thisItem.GetName() + "^7";
				}
				else
				{
					invalidString = "You can't use the ^3" + actorBeingUsedInActiveEffect.Name + "^7 with your ^3" + thisItem.GetName() + "^7";
				}

				AddStringToLog(invalidString);
				// The mode stays on after a rejection so the player can pick again. The resort
				// flag keeps the list in its current order for that next pick.
				bDontResortItemsNextSortCall = true;
				return;
			}

			// The mode flag is cleared before the power runs. The power and item references are
			// cleared after it, while actorBeingUsedInActiveEffect is left as it is.
			bSelectInventoryItemForEffectMode = false;
			if (itemBeingUsedInActiveEffect != null)
			{
				powerToUseOnSelectedItem.ExecuteSpecialPowerOnItem(thisItem, dungeonMans, itemBeingUsedInActiveEffect);
			}
			else
			{
				powerToUseOnSelectedItem.ExecuteSpecialPowerOnItem(thisItem, dungeonMans, actorBeingUsedInActiveEffect);
			}
			powerToUseOnSelectedItem = null;
			itemBeingUsedInActiveEffect = null;

		}

		private void HandlePickAnItemFromInventoryToApplyEffectTo()
		{
			bool bEnterIsPressed = false;
			bool bStillInInventoryMode = GetInventoryKeyPresses(ref bEnterIsPressed);
			// If we want to leave the inventory, GetInventoryKeyPresses will return false!

			if (bStillInInventoryMode == false)
			{
				// Leaving the list cancels the pending effect. Both references are cleared so the
				// next use starts fresh.
				bSelectInventoryItemForEffectMode = false;
				powerToUseOnSelectedItem = null;
				itemBeingUsedInActiveEffect = null;
				return;

			}
			if (bEnterIsPressed)
			{
				// An index outside 0..Count-1, which includes every index when the list is empty,
				// makes Enter do nothing.
				if (iSelectedInventoryItemIndex >= displayInventoryList.Count()
					|| iSelectedInventoryItemIndex < 0)
				{
					return;
				}
				dmItem itamToApplyEffectTo = displayInventoryList[iSelectedInventoryItemIndex].myItem;
				ExecuteEffectOnThisItem(itamToApplyEffectTo);
			}
		}

		public void HighlightTilesInTargetingRange(LocValue centerLoc, int iRange, bool bRequireLOS, dmSpecialPower powerForTargeting = null)
		{

			// The list is created on first use and cleared on every call, so it holds only this
			// call's tile IDs.
			if (listWorldTilesInTargetRange == null)
			{
				listWorldTilesInTargetRange = new List<int>();
			}
			listWorldTilesInTargetRange.Clear();

			// When the center is the hero's own tile, the cached bHasHeroLOS can answer yes
			// without tracing a line.
			bool bDHasTheRange = dungeonMans.Location == centerLoc;

			// Scans a square of side 2*iRange+1 around the center. An iRange of 2 checks 25
			// positions, and off-map positions give null and are skipped.
			for (int x = -iRange; x <= iRange; x++)
			{
				for (int y = -iRange; y <= iRange; y++)
				{
					WorldTile thisTile = theCurrentLevel.GetTile(centerLoc.X + x, centerLoc.Y + y);
					if (thisTile == null)
					{
						continue;
					}
					if (thisTile.bClipped || thisTile.IsWall()|| thisTile.IsSky())
					{
						continue;
					}
					bool bHasWorldSelectActor = false;
					// Non-actor objects give null from as, so they never set the flag.
					foreach (var thisObject in thisTile.ContainedObjects())
					{
						var thisActor = thisObject as dmActor;
						if (thisActor is dmWorldSelectActor)
						{
							bHasWorldSelectActor = true;
						}
					}
					if (bHasWorldSelectActor)
					{
						// Tiles holding a dmWorldSelectActor are listed before the option and
						// line-of-sight checks, so they stay highlighted even when
						// option_highlightAttackRanged is off.
						listWorldTilesInTargetRange.Add(thisTile.iTileID);
						continue;//Can't go over these tiles
					}

					if (option_highlightAttackRanged == false)
					{
						continue;
					}

					if (bDHasTheRange)
					{
						if (bRequireLOS  // need the Line of sight
							&& thisTile.bHasHeroLOS == false // and we don't know we DO have a LOS
							&& theCurrentLevel.LineOfSightBetween(thisTile.Location, centerLoc) == false)
						{
							// We might not even know about whether our last checked tile has LOS because it could be out of lighting
							continue;
						}
					}
					else
					{
						if (bRequireLOS && 
							theCurrentLevel.LineOfSightBetween(thisTile.Location, centerLoc) == false)
						{
							continue;
						}
					}

					// Movement powers other than None and Teleport always need line of sight to
					// the center, even when bRequireLOS is false.
					if (powerForTargeting != null
						&& powerForTargeting.powerMoveType != SpecialMovementType.None
						&& powerForTargeting.powerMoveType != SpecialMovementType.Teleport)
					{
						bool bDashOrJumpThroughAnything = (powerForTargeting.powerMoveType == SpecialMovementType.Jump)
							|| powerForTargeting.bDashThroughAnything;

						if (theCurrentLevel.LineOfSightBetween(thisTile.Location, centerLoc) == false)
						{
							continue;
							
						}

					}

					listWorldTilesInTargetRange.Add(thisTile.iTileID);
				}
			}
		}
		
		private void ProcessTargetSelection()
		{
			dmCreature selectedCreature = null;

			if (targetingIcon == null)
			{
				return;
			}

			// If the icon is off the map, it snaps back to the hero and nothing is selected.
			WorldTile selectedTile = theCurrentLevel.GetTile(targetingIcon.Location);

			if (selectedTile == null)
			{
				targetingIcon.Location = dungeonMans.Location;
				return;
			}

			// The first dmCreature in the tile's contents is taken. If there is none,
			// ProcessSelectedActor gets null along with the tile's location.
			foreach (dmActor thisActor in selectedTile.ContainedObjects())
			{
				if (thisActor == null)
				{
					continue;
				}

				if (thisActor is dmCreature)
				{
					selectedCreature = (dmCreature)thisActor;
					break;
				}

			}

			dungeonMans.ProcessSelectedActor(selectedCreature, selectedTile.Location, this);

		}


		
		public void ToggleOptionsMode(bool bActive)
		{
			bOptionsMode = bActive;
			// The skills and masteries panel closes without its slide whether options mode is
			// being turned on or off.
			theUIFrames.skillsAndMasteriesPanel.CloseImmediately();
		}

		public void TurnOffAllDialogModes()
		{
			ToggleOptionsMode(false);
			bHelpMode = false;
			bQuestLogMode = false;
			bDialogBoxMode = false;
			// OnEscape runs on any current dialog box even though bDialogBoxMode has just been
			// cleared.
			if (currentDialogBox != null)
			{
				currentDialogBox.OnEscape();
			}

			// This must run before bInventoryMode is cleared on the next line, or the new-item
			// markers would never be reset.
			if (bInventoryMode && dungeonMans != null)
			{
				dungeonMans.ClearNewStatusFromInventoryItems();
			}
			bInventoryMode = false;
			bShouldShowEquippedItemsInInventoryList = false;

			theOverworldMap.DeactivateMap();
			bAreaMapMode = false;
			bShopMode = false;
			
			bMuseumItemMode = false;
			bArmoryMode = false;
			bCraftItemMode = false;
			bShowMasteriesMode = false;
			// The powers menu is closed only when bSelectPowerMode was on.
			if (bSelectPowerMode)
			{
				dmSkillsAndPowersMenu2023.CloseMenu();
			}
			bDrawMainInGameMenu = false;
			bSendFeedbackMode = false;

			bDrawMainInGameMenu = false;
			bSpendProofsMode = false;
			bGenericHowManyMode = false;
			bMoveShardsMode = false;

			bDrawDeathLog = false;
			bPay2LoseMenuMode = false;
			bLeaderboardsMode = false;
			bCartographyDeskMode = false;
			bVSMenuMode = false;

			bGameMenuIsOpen = false;
			// bSelectInventoryItemForEffectMode stays on while "using" items like ability scrolls,
			//  because the flag is expected to shut off when an item is chosen!
			bMonsterKnowledgeMuseumMode = false;
			bContextMenuOpen = false;

			theUIFrames.skillsAndMasteriesPanel.CloseAndSlideIn();

			theInput.ClearQueuedMovement(); // Keep us from running to the top every time
											// after we come from an inventory screen
		}

		/// <summary>
		/// Turn off context menu mode and sets the mouse position to the 
		/// expected location of the Context sensitive menu location.
		/// </summary>
		public void CloseContextMenu()
		{
			bContextMenuOpen = false;
			if (_contextSensitiveMenu != null)
			{
				// The stored menu position is copied into the input state first, and the cursor is
				// then moved there. The coordinates are truncated to int.
				theInput.vMousePosition = _contextSensitiveMenu.vPosition;
				Mouse.SetPosition((int)theInput.vMousePosition.X, (int)theInput.vMousePosition.Y);
			}
		}

		public ui_context_sensitive_window OpenContextMenu(Vector2 vPixelPosition)
		{
			// One window instance is created on first use and reused after that. It is returned so
			// the caller can add its entries.
			if (_contextSensitiveMenu == null)
			{
				_contextSensitiveMenu = new ui_context_sensitive_window();
			}
			_contextSensitiveMenu.SetActive(vPixelPosition);
			bContextMenuOpen = true;
			return _contextSensitiveMenu;
		}


		public void DisplayDestroyItemDialog(dmItem itam)
		{
			// Two responses, Yes at index 0 and No at index 1. The hero's dialogReason and
			// itemInDialogBox are set before SpawnDialog so the answer can be applied to this
			// item.
			dmDialogBox newDialog = new dmDialogBox();
			newDialog.instigatorSprites.Add(itam.sprite);
			newDialog.iNumResponses = 2;
			newDialog.strDialogText = "Destroy " + itam.GetName() + "?";
			newDialog.dialogResponses[0] = "Yes";
			newDialog.dialogResponses[1] = "No";
			newDialog.bUseInventoryEquipmentDialogBox = true;

			dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.ITEM_TryDestroy;
			dmUtilities.theGame.dungeonMans.itemInDialogBox = itam;
			dmUtilities.theGame.SpawnDialog(newDialog);
		}

		public Color GetSelectedTileColor()
		{
			if (targetingIcon != null)
			{
				return targetingIcon.GetSelectedTileColor();
			}
			// Falls back to white when no targeting icon exists.
			return Color.White;
		}

		public void EnterSpendProofsMode()
		{
			bSpendProofsMode = true;
			// The dialog is refilled from the hero's current stats each time the mode is entered.
			spendProofsDialog.FillWithHeroStats(dungeonMans);
		}

		public void EnterMoveShardsMode(dmActor shardOrb)
		{
			bMoveShardsMode = true;
			moveShardDialog.AssignOrb(shardOrb);
		}

		public void EnterGiveItemsToNPCsDialogMode(dmActor takerActor, string itemArchetype, int takerQuantity, int maxGive)
		{
			// Reuses moveShardDialog and its mode flag, and passes false as the last argument.
			moveShardDialog.InitForGiveItemsToNPC(takerActor, itemArchetype, takerQuantity, maxGive, false);
			bMoveShardsMode = true;
		}

		private void UpdateGamepadIconState()
		{
			// Does nothing while the gamepad icon is hidden.
			if (theInput.bHideGamepadIcon)
			{
				return;
			}

			// The gamepad's target location picks the icon. Off the map gives the UI pointer, and
			// an empty tile gives onestep or move depending on run mode.
			WorldTile workingTile = theCurrentLevel.GetTile((LocValue)theInput.vGamepadMoveLoc);
			if (workingTile == null)
			{
				theInput.SetMouseIconState(MouseActionState.uipointer);
				return;
			}
			if (workingTile.IsEmpty())
			{
				if (theInput.bGamepadRunMode == false)
				{
					theInput.SetMouseIconState(MouseActionState.onestep);
				}
				else
				{

					theInput.SetMouseIconState(MouseActionState.move);
				}
				return;
			}

			else
			{
				// Passes false where UpdateMouseIconState passes true for the same lookup.
				theInput.SetMouseIconState(theInput.ReturnBestIconForTileContents(workingTile, false));

				return;
			}
		}

		public void UpdateMouseIconState()
		{

			// While the mouse is hidden, only a mouse-look targeting icon is removed. Then the
			// method stops.
			if (theInput.IsMouseHidden() == true)
			{
				if (dungeonMans.targetReason == TargetingReason.TR_MouseLook)
				{
					RemoveTargetingIcon();
				}
				return;
			}
			else
			{
				// Once the mouse shows, keyboard look becomes mouse look.
				if (dungeonMans.targetReason == TargetingReason.TR_Look)
				{
					dungeonMans.targetReason = TargetingReason.TR_MouseLook;
				}
			}

			bool bCheckingForRangedAttack =
				dungeonMans.targetReason == TargetingReason.TR_RangedAttack;


			if (theInput.activeMouseFrame != null)
			{
				// A UI frame under the mouse decides the icon, and the world is not examined.
				theInput.SetMouseIconState(theInput.activeMouseFrame.GetDesiredMouseState());
				return;
			}

			if (theCurrentLevel == null)
			{
				theInput.SetMouseIconState(MouseActionState.melee);
				return;
			}

			// Renderer has a method that does this, use it instead of 
			// copy/pasting that function.
			editmode_mouseLocInWorld = theRenderer.GetLocValueFromScreenCoordinates(theInput.vMousePosition);

			lastFrameMouseLocForTargeting = editmode_mouseLocInWorld;

			// The previous tile is kept for comparison. If the mouse stays on one tile for three
			// frames, fTileMouseoverTimer holds the sum of three frame deltas, and moving to a new
			// tile resets it to 0.
			WorldTile workingTile = mouseTile;
			mouseTile = theCurrentLevel.GetTile(editmode_mouseLocInWorld);

			if (workingTile != mouseTile)
			{
				fTileMouseoverTimer = 0f;
			}
			else
			{
				fTileMouseoverTimer += (float)GameUpdateFrameDeltaTime;
			}

			if (mouseTile == null)
			{
				theInput.SetMouseIconState(MouseActionState.melee);
				return;
			}

			// With a power chambered, the icon follows the mouse and its validity is rechecked
			// every frame. The return leaves targetReason unchanged.
			if (dungeonMans.chamberedSpecialPower != null)
			{
				theInput.SetMouseIconState(MouseActionState.useskill);
				if (targetingIcon == null)
				{
					CreateTargetingIcon(editmode_mouseLocInWorld);
				}
				else
				{
					targetingIcon.Location = editmode_mouseLocInWorld;
				}
				CheckTargetingTileValidty();
				return;
			}

			if (bCheckingForRangedAttack)
			{
				theInput.SetMouseIconState(MouseActionState.ranged);
			}

			else if (mouseTile.IsEmpty())
			{
				if (dungeonMans.Location.IsAdjacentTo(mouseTile.Location, true))
				{
					theInput.SetMouseIconState(MouseActionState.onestep);
				}
				else
				{
					theInput.SetMouseIconState(MouseActionState.move);
				}
			}
			else
			{
				theInput.SetMouseIconState(theInput.ReturnBestIconForTileContents(mouseTile, true));
			}

			// Otherwise the targeting icon is created on first use and then follows the mouse
			// tile.
			if (targetingIcon == null)
			{
				CreateTargetingIcon(editmode_mouseLocInWorld);
			}
			else
			{
				targetingIcon.Location = editmode_mouseLocInWorld;
			}

			// Only None and MouseLook become MouseLook, so reasons such as TR_RangedAttack survive
			// mouse movement.
			if (dungeonMans.targetReason == TargetingReason.TR_None ||
				dungeonMans.targetReason == TargetingReason.TR_MouseLook)
			{
				dungeonMans.targetReason = TargetingReason.TR_MouseLook;
			}
		}


		private void SelectNextTargetFromDirection(CompassDirection dir)
		{
			// The list is rebuilt from last turn's creatures and keeps only enemies of the hero's
			// allegiance.
			creaturesDungeonmansCanTarget = new List<dmCreature>();
			foreach (dmCreature thisCreature in creaturesThatWeCareAboutFromLastTurn)
			{
				if (thisCreature.IsEnemyOf(dungeonMans.strMyAllegiance))
				{
					creaturesDungeonmansCanTarget.Add(thisCreature);
				}
			}

			LocValue lvStartingPoint = dungeonMans.Location;
			// The search starts from the targeting icon when there is one, so repeated presses hop
			// onward from the current target.
			if (targetingIcon != null)
			{
				lvStartingPoint = targetingIcon.Location;
			}

			LocValue lvLocClosestCreatureInTargetDirection = lvStartingPoint;
			// Starting at int.MaxValue lets the first qualifying enemy always win. Ties keep the
			// earlier enemy, and with no match the icon stays at the start.
			int iFTD = int.MaxValue;
			foreach (dmCreature thisEnemy in creaturesDungeonmansCanTarget)
			{
				bool bReallyInTargetDirection = false;
				// Only the four cardinal directions match. The comparisons are strict, so heading
				// east from (5,5) skips an enemy at (5,8).
				if (dir == CompassDirection.CD_E
					&& thisEnemy.Location.X > lvStartingPoint.X)
				{
					bReallyInTargetDirection = true;
				}
				else if (dir == CompassDirection.CD_N
					&& thisEnemy.Location.Y < lvStartingPoint.Y)
				{
					bReallyInTargetDirection = true;
				}
				else if (dir == CompassDirection.CD_W
					&& thisEnemy.Location.X < lvStartingPoint.X)
				{
					bReallyInTargetDirection = true;
				}
				else if (dir == CompassDirection.CD_S
					&& thisEnemy.Location.Y > lvStartingPoint.Y)
				{
					bReallyInTargetDirection = true;
				}

				if (bReallyInTargetDirection)
				{
					if (thisEnemy.Location.FlatTileDistanceFrom(lvStartingPoint) < iFTD)
					{
						iFTD = thisEnemy.Location.FlatTileDistanceFrom(lvStartingPoint);
						lvLocClosestCreatureInTargetDirection = thisEnemy.Location;
					}
				}
			}
			if (targetingIcon != null)
			{
				targetingIcon.Location = lvLocClosestCreatureInTargetDirection;
			}
		}

		public bool ShouldDoTargetHopping()
		{
			// Hopping happens only in targeting mode. It always applies when there is no target
			// reason, and otherwise only when the chambered power sets bUseTargetHopping.
			if (bTargetingMode == false)
			{
				return false;
			}
			if (dungeonMans.targetReason == TargetingReason.TR_None)
			{
				return true;
			}
			return dungeonMans.chamberedSpecialPower != null
				&& dungeonMans.chamberedSpecialPower.bUseTargetHopping;
		}

		public bool TryUsingHeroPower(string strPowerArc)
		{
			// An unknown archetype name returns false. The archetype's generation data must be a
			// dmSpecialPower for the cast below.
			if (CheckExistsGenerationData(strPowerArc) == false)
			{
				return false;
			}

			dmGeneratorData thisArc = GetNewGenerationDataArchetype(strPowerArc);
			dmSpecialPower power1 = (dmSpecialPower)thisArc;

			// The hero's own version of the power is used when it has one, and the default
			// otherwise.
			power1 = dungeonMans.GetSpecialPowerOrUseDefault(power1);

			return TryUsingHeroPower(power1);
		}

		public bool TryUsingHeroPower(dmSpecialPower p)
		{
			// Pressing the chambered power again while targeting confirms the target through
			// HandleTileSelection. If that used up the power, targeting is torn down and the world
			// updates this tick.
			if (dungeonMans.chamberedSpecialPower == p && bTargetingMode && HandleTileSelection()) // Magic catch all
			{
				if(dungeonMans.chamberedSpecialPower == null)
				{
					RemoveTargetingIcon();
					bUpdateWorldThisTick = true;
					bTargetingMode = false;
				}
				return true;
			}

			List<dmSpecialPower> heroPowers = dungeonMans.GetUsablePowers();
			bool bHasEquipExceptionForPower = false;
			// Usable powers are matched by ArchetypeName, not by reference, because the string
			// overload may hand in a different instance.
			foreach (dmSpecialPower hp in heroPowers)
			{
				if (hp.ArchetypeName == p.ArchetypeName)
				{
					bHasEquipExceptionForPower = true;
				}
			}

			if (!bHasEquipExceptionForPower)
			{
				if (!string.IsNullOrEmpty(p.specialErrorMessageIfPowerIsOnHotBarWithoutPerk))
				{
					AddStringToLog("^1" + p.specialErrorMessageIfPowerIsOnHotBarWithoutPerk + "^7");
				}
				else
				{
					AddStringToLog("^1Your equipment loadout prevents you from using that power.");
				}
				dmAudio.PlayUIFX("ui_failure");
				return false;
			}

			// A power the hero cannot pay for prints the hero's own messages and fails before any
			// mode changes.
			if (p.CanPayCastingCost(dungeonMans) == false)
			{
				// PrintCasterFatigueWarning() should be called again to give new feedback
				// if a player gets and casts dash TWICE in the same turn
				// AND we don't try allowing this to execute outside of this if statement

				dungeonMans.PrintCantAffordCastMessages(p);
				dmAudio.PlayUIFX("ui_failure");
				return false;
			}

			// Dash and Jump also fail while the hero cannot move.
			if (p.powerMoveType == SpecialMovementType.Dash ||
				p.powerMoveType == SpecialMovementType.Jump)
			{
				if (dungeonMans.CanMove()== false)
				{
					AddStringToLog("^1" + p.strPowerName + " can't be used while unable to move!^7");
					dmAudio.PlayUIFX("ui_failure");
					return false;
				}
			}

			// Open screens close before the attack is prepared, so targeting is not hidden behind
			// them.
			TurnOffAllDialogModes();

			dungeonMans.PrepareSpecialAttack(this, p.ArchetypeName);
			return true;
		}

		public void TurnOffTargetingAndItemUseMode()
		{
			bDontMessWithTheTargetingStringPlease = false;
			RemoveTargetingIcon();
			dungeonMans.chamberedSpecialPower = null;

			// The chambered consumable must be handled before it is nulled below. A scroll flagged
			// as just identified is always consumed. Above that, iPowerListIndex 2 or more
			// consumes it, while 0 or 1 resets it to 0 for reuse.
			if (dungeonMans.chamberedConsumable != null)
			{
				dmConsumable doneScroll = dungeonMans.chamberedConsumable;
				if (doneScroll.bDestroyMeIfUsedOrCanceledBecauseIWasJustIdentified)
				{
					dungeonMans.RemoveItemFromInventory(doneScroll, true);
					AddStringToLog("^3" + doneScroll.Name + "^7 is consumed because you identified it!");
				}
				else if (doneScroll.iPowerListIndex > 1)
				{
					dungeonMans.RemoveItemFromInventory(doneScroll, true);
					AddStringToLog("^3" + doneScroll.Name + "^7 is consumed and the remainder of its power is lost.");
				}
				else
				{
					doneScroll.iPowerListIndex = 0; // Reset ability scrolls for re-use
				}
			}
			dungeonMans.chamberedConsumable = null;
			
			bTargetingMode = false;

			theInput.ClearQueuedMovement();

			dungeonMans.targetReason = TargetingReason.TR_None;
			strTargetingReason = "";
		}

		public void HandleActorsOnAreaChange()
		{
			// Only dungeon levels are processed. Removals are collected and made after the loop
			// over allActors.
			if (theCurrentLevel is dmDungeonLevel)
			{
				List<dmActor> removeTheseAtTheEnd = new List<dmActor>();
				List<dmMonster> emboldenedByCowardiceMonsters = new List<dmMonster>();

				foreach (dmActor thisActor in allActors)
				{
					if (thisActor is dmBattleBanner)
					{
						removeTheseAtTheEnd.Add(thisActor);
						continue;
					}
					else if (thisActor is dmMonster)
					{
						dmMonster thisMon = thisActor as dmMonster;

						// A monster's func_onareachange names a public dmSpecialPower method.
						// Reflection invokes it on a new instance with the monster as its single
						// argument, so the method must take exactly one parameter that accepts a
						// dmMonster.
						string strOACmd = thisMon.GetScriptVar_String("func_onareachange");
						if (!string.IsNullOrEmpty(strOACmd))
						{
							object[] param = new object[1];
							param[0] = thisMon;
							MethodInfo actionMI = typeof(dmSpecialPower).GetMethod(strOACmd);
							dmSpecialPower omegaFriendAction = new dmSpecialPower();
							actionMI.Invoke(omegaFriendAction, param);
							if (thisMon.bRemove)
							{
								removeTheseAtTheEnd.Add(thisMon);
							}
						}

						if (thisMon.HasPerk("perk_omega_champion"))
						{
							// An omega champion leaving while echo_battle plays queues the level's
							// own music track instead.
							if (dmAudio.GetCurrentTrackName() == "echo_battle"
								&& theCurrentLevel.genData != null)
							{
								dmAudio.QueueTrack(theCurrentLevel.genData.trackBGM);
							}
						}

						// Collects activated enemies standing on tiles the hero can see.
						if (thisMon.bActivated == true
							&& thisMon.IsEnemyOf(dungeonMans.strMyAllegiance)
							&& theCurrentLevel.GetTile(thisMon.Location).bHasHeroLOS)
						{
							emboldenedByCowardiceMonsters.Add(thisMon);
						}
					}
				}

				// With two watching monsters and a modifier of 0, both are healed to maxHealth.
				// With a modifier above 0, neither is healed and the stair use is refused.
				if (emboldenedByCowardiceMonsters.Count > 0
					&& dmPay2Lose.GetModifier(EPay2LoseModifiers.stairs_block_if_monster) > 0)
				{
					AddStringToLog("^1STAIR FRIGHT^7: " + dungeonMans.Name + " can't use the stairs while monsters are watching!");
					dungeonMans.JuggleMe(2.0f, true);
					dmAudio.PlayFX("ui_failure");

					// Clearing bChangeMapThisFrame cancels the pending map change, while the
					// watchers stay activated.
					bChangeMapThisFrame = false;
					// We need to un-change the level, the monster(s) have been activated, that's all
				}
				else
				{
					foreach (dmMonster thisMon in emboldenedByCowardiceMonsters)
					{
						AddStringToLog(thisMon.Name + " is emboldened by the sight of a fleeing Dungeonmans!");
						thisMon.health = thisMon.maxHealth;
						SpawnEmitterFromArchetype("heal_burst_emitter").Location = thisMon.Location;
					}
				}


				// These get removed afterwards since we're already looping through allActors above.
				foreach (dmActor thisActor in removeTheseAtTheEnd)
				{
					thisActor.RemoveMeFromGame(this);
				}
			}

		}

		public void ShowMansual()
		{
			// Only one help form is opened while bHelpFormIsShown is true. Nothing in this method
			// sets the flag back.
			if (bHelpFormIsShown == false)
			{
				mansual_form = new helpForm();
				mansual_form.theGame = this;
				mansual_form.Show();
				bHelpFormIsShown = true;
			}
		}

		public void AddAutoStairsOptionToContextMenu()
		{
			if (theCurrentLevel is dmDungeonLevel)
			{
				dmGateway downGateway = null;
				dmGateway upGateway = null;
				// Needs _contextSensitiveMenu to exist, as after OpenContextMenu. Both directions
				// always add an entry, and an undiscovered stairwell gets a greyed entry with a
				// null action.
				dungeonMans.CheckDiscoveredStairwells(theCurrentLevel as dmDungeonLevel, ref downGateway, ref upGateway);

				if (downGateway != null)
				{
					_contextSensitiveMenu.AddMessageAndAction("Head to nearest Down stairs", dmUICallbacks.AutoStairsDown);
				}
				else
				{
					_contextSensitiveMenu.AddMessageAndAction("^8Haven't discovered Down stairs^7", null);
				}

				if (upGateway != null)
				{
					_contextSensitiveMenu.AddMessageAndAction("Head to nearest Up stairs", dmUICallbacks.AutoStairsUp);
				}
				else
				{
					_contextSensitiveMenu.AddMessageAndAction("^8Haven't discovered Up stairs^7", null);
				}
			}
		}

		public void DungeonmansIsStuckCheck()
		{
			// Debug mode and edit mode skip the check.
			if (dungeonMans.bDebugMode
				|| InEditMode())
			{
				// Not a valid location to check for stuckness
				return;
			}

			WorldTile heroTile = theCurrentLevel.GetTile(dungeonMans.Location);
			if (heroTile == null)
			{
				// A hero off the map runs helpstuck, and the targeting icon follows the hero.
				ParseConsoleCommand("helpstuck");
				if (targetingIcon != null)
				{
					targetingIcon.Location = dungeonMans.Location;
				}
				return;
			}

			if (heroTile.bClipped
				|| heroTile.IsWall())
			{
				bool bAllNeighborsAreWalls = true;
				// Walks every compass direction up to CD_NumCompassDirections. Null neighbours are
				// ignored, so a wall tile with no neighbours at all also counts as stuck.
				for (CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_NumCompassDirections; dir++)
				{
					WorldTile neighborTile = theCurrentLevel.GetTileNeighbor(heroTile, dir);
					if (neighborTile != null)
					{
						if (neighborTile.IsWall() == false)
						{
							bAllNeighborsAreWalls = false;
						}
					}
				}
				if (bAllNeighborsAreWalls)
				{
					// Oh noes! We're stuck!
					ParseConsoleCommand("helpstuck");
					if (targetingIcon != null)
					{
						targetingIcon.Location = dungeonMans.Location;
					}
				}
			}
		}

	}
}
