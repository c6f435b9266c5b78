/*
 * Pools and routes the game's clickable UI regions: 512 plain frames and 512 drag-and-drop frames
 * are created once and handed out by string ID, alongside five ten-slot hotbars, a 100-frame
 * skills-sheet bar, four scroll buttons and three gamepad trigger hotbars. Callers re-register
 * frames each frame through AddFrame, which finds the same pooled frame again by its ID, and
 * GetFrameForPosition hit-tests every collection to pick the topmost frame under the mouse. Update
 * ticks the pools every frame but holds off the hotbars and panels until the game is loaded.
 * Hotbar slots are addressed either as (bar, slot) or as one id equal to bar * 10 + slot. After a
 * load, PostLoadCleanupHotbars resolves hotbar contents recorded during loading and then refreshes
 * item counts.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace DungeonMans
{
	public class dmUIMouseFrameManager
	{
		/// <summary>
		/// Fixed pool of plain frames; entries are reused, never replaced, and a frame counts as
		/// free only while inactive and not marked bSpecialUseOnly.
		/// </summary>
		private ui_mouseFrame[] mouseFrames;
		/// <summary>
		/// Parallel pool of drag-and-drop frames, scanned instead of mouseFrames when AddFrame is
		/// asked for one; frames flagged bIsPaperDollFrame are drawn by Draw.
		/// </summary>
		private ui_mouseFrame_DragAndDrop[] dndFrames;

		private dmGame theGame;
		private wg2DRenderer theRenderer;
		private dmInput theInput;

		/// <summary>
		/// Aliases of the first 11 entries of mouseFrames, not separate objects, so they also take
		/// part in hit testing through the pool.
		/// </summary>
		public ui_mouseFrame[] dialogFrames;

		private const int m_iMaxFrames = 512;

		/// <summary>
		/// Five bars of ten slots each; a combined slot id 23 means bar 2, slot 3.
		/// </summary>
		private ui_mouseFrame_DragAndDrop[][] hotbarArray;
		/// <summary>
		/// Index of the bar shown as primary; AdjustHotbarIndex keeps it in 0..3.
		/// </summary>
		public int primaryHotbarIndex;

		/// <summary>
		/// Frames for the skills sheet; loops in Update, DrawDebug and GetFrameForPosition
		/// hard-code the same count of 100.
		/// </summary>
		public ui_mouseFrame_DragAndDrop[] skillsSheetBar;

		public ui_GamepadTriggerHotbar leftTriggerHotbar;
		public ui_GamepadTriggerHotbar rightTriggerHotbar;
		public ui_GamepadTriggerHotbar bothTriggerHotbar;
		/// <summary>
		/// Show/hide animation factor kept in 0..1 by Draw and used to scale the trigger hotbar
		/// layout.
		/// </summary>
		public float fGamepadBarDrawScale;
		/// <summary>
		/// Kept across frames so that when no trigger bar wants drawing, the fade-out still lays
		/// out the bars the way they were last shown.
		/// </summary>
		public int iHackyIntForLastDrawnTriggerBar; //0 = left, 1 = right, 2 = both
		public bool fGamepadBarBounce;

		public ui_scrollButton inventoryButtonUp;
		public ui_scrollButton inventoryButtonDown;
		public ui_scrollButton masteryButtonUp;
		public ui_scrollButton masteryButtonDown;
		public List<ui_scrollButton> scrollButtonCollection;

		public SlidingPanel_Skills skillsAndMasteriesPanel;

		/// <summary>
		/// Until assigned this is an empty rectangle at the origin, and an empty rectangle contains
		/// no point, so the map frame cannot be hit.
		/// </summary>
		public Rectangle topMapButtonRect;

		//--------------------------------
		// Constructors
		//--------------------------------
		private int maxFrames
		{
			get
			{
				return m_iMaxFrames;
			}
		}
		/// <summary>
		/// dmUtilities.theGame must already be set, since the renderer and input are read from it
		/// here.
		/// </summary>
		public dmUIMouseFrameManager()
		{
			// create our frames 
			mouseFrames = new ui_mouseFrame[m_iMaxFrames];
			dndFrames = new ui_mouseFrame_DragAndDrop[m_iMaxFrames];
			for (int index = 0; index < m_iMaxFrames; index++)
			{
				ui_mouseFrame newFrame = new ui_mouseFrame();
				mouseFrames[index] = newFrame;
				ui_mouseFrame_DragAndDrop newDNDFrame = new ui_mouseFrame_DragAndDrop();
				dndFrames[index] = newDNDFrame;
			}

			// Dialog frames reuse pool slots 0..10; marking them bSpecialUseOnly keeps AddFrame
			// from handing them out as free frames, and each gets a click action numbered 1 to 11.
			dialogFrames = new ui_mouseFrame[11];
			for (int i = 0; i < 11; i++)
			{
				dialogFrames[i] = mouseFrames[i];
				dialogFrames[i].action_mouseClick = (ui_mouseFrame.MAction)(i + 1);
				// Special hackery here to avoid detect on mouse click
				dialogFrames[i].bSpecialUseOnly = true;

				dialogFrames[i].stacklevel = 3;

			}

			this.inventoryButtonDown = new ui_scrollButton();
			this.inventoryButtonUp = new ui_scrollButton();
			this.masteryButtonDown = new ui_scrollButton();
			this.masteryButtonUp = new ui_scrollButton();
			// Only the mastery scroll buttons get their mouseover and mousedown rectangles here.
			this.masteryButtonUp.mouseoverRect = new Rectangle(0, 749, 64, 64);
			this.masteryButtonUp.mousedownRect = new Rectangle(64, 749, 64, 64);
			this.masteryButtonDown.mouseoverRect = new Rectangle(0, 813, 64, 64);
			this.masteryButtonDown.mousedownRect = new Rectangle(64, 813, 64, 64);

			// Collected so GetFrameForPosition can hit-test all four scroll buttons in one loop.
			scrollButtonCollection = new List<ui_scrollButton>();
			scrollButtonCollection.Add(inventoryButtonDown);
			scrollButtonCollection.Add(inventoryButtonUp);
			scrollButtonCollection.Add(masteryButtonDown);
			scrollButtonCollection.Add(masteryButtonUp);

			theGame = dmUtilities.theGame;
			theRenderer = theGame.theRenderer;
			theInput = theGame.theInput;

			skillsSheetBar = new ui_mouseFrame_DragAndDrop[100]; //has to match _SKILLS_SHEET_MAX
			for (int cntr = 0; cntr < 100; cntr++)
			{
				skillsSheetBar[cntr] = new ui_mouseFrame_DragAndDrop();
				skillsSheetBar[cntr].bSpawnButtonsWhenDragged = true;
			}

			skillsAndMasteriesPanel = new SlidingPanel_Skills();
			// The panel starts at its hidden position, X -463, and slides between vPanelIn and
			// vPanelOut.
			skillsAndMasteriesPanel.vPanelLocation = new Vector2(-463, 0);
			skillsAndMasteriesPanel.vPanelIn = new Vector2(-463, 0); //remove the icons off the screen
			skillsAndMasteriesPanel.vPanelOut = new Vector2(0, 0);// reset the v location to 0
			skillsAndMasteriesPanel.slideButton = new ui_mouseFrame();
			skillsAndMasteriesPanel.slideButton.funcOnClick = dmUICallbacks.ChangeSkillsSlideState;

			// One side-panel entry per hotbar slot: 5 bars times 10 slots gives 50.
			skillsAndMasteriesPanel.sideButtons = new SlidingPanel_Skills.SidePanelHotbarData[50];
			hotbarArray = new ui_mouseFrame_DragAndDrop[5][];
			for (int j = 0; j < 5; j++)
			{
				int iYLocation = 600;
				hotbarArray[j] = new ui_mouseFrame_DragAndDrop[10];
				ui_mouseFrame_DragAndDrop[] hotbar = hotbarArray[j];
				for (int i = 0; i < 10; i++)
				{
					//initialize on main bar, with off screen default
					hotbar[i] = new ui_mouseFrame_DragAndDrop();
					hotbar[i].bSpecialUseOnly = true;
					hotbar[i].bShouldDraw = true;
					hotbar[i].SetActive(true);
					// Placed off screen as a 1x1 rectangle until layout code moves it.
					hotbar[i].rect = new Rectangle(-32, -32, 1, 1);
					hotbar[i].strDefaultIcon = "hotbar_empty";

					//update, i is the current slot, j is the current bar
					hotbar[i].strFrameID = "hotbar_0" + j.ToString() + "_" + i.ToString();
					hotbar[i].iHotbarSlot = j * 10 + i;

					// Uses the same bar * 10 + slot index as iHotbarSlot, so side-panel entry k
					// refers to hotbar slot k.
					skillsAndMasteriesPanel.sideButtons[i + j * 10].myButton = hotbar[i]; 

					iYLocation += 64;
				}
			}

			primaryHotbarIndex = 0;
			SwapToHotbar(0);

			leftTriggerHotbar = new ui_GamepadTriggerHotbar("leftTriggerHotbar");
			rightTriggerHotbar = new ui_GamepadTriggerHotbar("rightTriggerHotbar");
			bothTriggerHotbar = new ui_GamepadTriggerHotbar("bothTriggerHotbar");
		}

		//--------------------------------
		// Frame Access
		//--------------------------------
		public ui_mouseFrame UpdateBackButton(int xCorner, int yCorner, int iStackLevel, ui_mouseFrame.UiFrameRemoveCheck removeIfFalse)
		{
			// Going through AddFrame with the fixed ID "back_button" means repeated calls reuse
			// one pooled frame.
			ui_mouseFrame backButtonFrame = theGame.theUIFrames.AddFrame(xCorner, yCorner, 64, 64, iStackLevel, "back_button");
			backButtonFrame.funcOnClick = dmUICallbacks.GenericClickAction_Close;
			backButtonFrame.RemoveIfFalse = removeIfFalse;

			return backButtonFrame;
		}
		/// <summary>
		/// Only records the index; nothing else is rebuilt when the bar changes.
		/// </summary>
		public void SwapToHotbar(int barIdx)
		{
			primaryHotbarIndex = barIdx;
		}

		public bool IsMouseOverHotBar()
		{
			// The frame under the mouse is the one the input system last recorded.
			ui_mouseFrame frame = theGame.theInput.activeMouseFrame;
			if (frame == null)
				return false;

			if (theGame.theInput.IsMouseHidden())
				return false; //This is to fix shoppinglists without shop visible

			// Mouse over any frames in the hotbar
			for (int i = 0; i < skillsAndMasteriesPanel.sideButtons.Length; i++)
			{
				if (frame == skillsAndMasteriesPanel.sideButtons[i].myButton) return true;
			}
			return false;
		}
		/// <summary>
		/// Plays a rise or fall sound, then wraps within 0..3: from 3, a delta of +1 gives 4, which
		/// resets to 0; from 0, -1 gives -1, which becomes 3. The wrap is not modular, so from 2,
		/// +3 gives 5, which also resets to 0. Bar 4 is never reached through this method.
		/// </summary>
		public int AdjustHotbarIndex(int iDelta)
		{
			//play a sound 
			if (iDelta > 0)
			{
				dmAudio.PlayUIFX("ui_increase_01");
			}
			else if (iDelta < 0)
			{
				dmAudio.PlayUIFX("ui_decrease_01");
			}
			primaryHotbarIndex += iDelta;
			int max = 4;
			if (primaryHotbarIndex < 0)
			{
				primaryHotbarIndex = max - 1;
			}
			else if (primaryHotbarIndex >= max)
			{
				primaryHotbarIndex = 0;
			}
			SwapToHotbar(primaryHotbarIndex);
			return primaryHotbarIndex;
		}
		public int GetHotbarIndexDisplayValue()
		{
			return primaryHotbarIndex + 1;
		}
		/// <summary>
		/// A negative iHotbarIndex, the default, reads from the primary bar; iSlot must be 0..9.
		/// </summary>
		public string GetHeldArchetypeOrID(int iSlot, int iHotbarIndex = -1)
		{
			ui_mouseFrame_DragAndDrop[] hotbar;
			if (iHotbarIndex < 0)
				hotbar = hotbarArray[primaryHotbarIndex];
			else
				hotbar = hotbarArray[iHotbarIndex];
			return hotbar[iSlot].strHeldArchetypeOrID;
		}
		/// <summary>
		/// Rebuilds a slot's content from names stored during loading. It tries a special power by
		/// archetype name, then an item by unique tag, and falls back to spawning a fresh item from
		/// the stored consumable archetype. Finally it reloads the item's sprite from the renderer.
		/// </summary>
		public void PostLoadCleanupIndividualHotbarButton(ui_mouseFrame_DragAndDrop butan)
		{
			var item = butan.GetContainedHotbarable();
			if (item == null)
			{
				// Work is attempted only when the slot holds nothing yet, so slots already
				// resolved are left untouched.
				if (!String.IsNullOrEmpty(butan.powerArchetypeDuringLoad))
				{
					//trying to find the power for after load
					dmSpecialPower findMe = dmUtilities.theGame.dungeonMans.specialPowers.Find(power => power.ArchetypeName == butan.powerArchetypeDuringLoad);
					if (findMe != null)
					{
						butan.SetContainedHotbarable(findMe);
						// The power name is cleared only when a match is found, so a missing power
						// leaves it in place.
						butan.powerArchetypeDuringLoad = null;
					}
				}
				if (!String.IsNullOrEmpty(butan.itemUniqueIDDuringLoad))
				{
					dmItem findItem = dmUtilities.GetItemByUniqueTag(butan.itemUniqueIDDuringLoad);
					if (findItem != null)
					{
						butan.SetContainedHotbarable(findItem);
					}
					else //ok, if we haven't found the item, spawn a new one from the archetype
					{
						// Reached when no live item carries the stored unique tag.
						dmItem pItem = theGame.SpawnItemFromArchetype(butan.consumableArchetypeDuringLoad);

						//only add non-equippables. Setbarbutton is really designed for that.
						if (pItem != null && !(pItem is dmEquippable))
						{
							//we need to handle the -1 hack on the swap - only things w/bulk counts put themselves in the containeditem on 'new'
							pItem.ChangeBulkCount(-1);
							butan.SetContainedHotbarable(pItem);
						}
					}
				}
				// Re-read because the branches above may have filled the slot.
				item = butan.GetContainedHotbarable();
			}
			dmItem pItem2 = item as dmItem;
			if (pItem2 != null)
			{
				pItem2.sprite = theRenderer.GetSpriteByName(pItem2.spriteName);
			}
		}
		/// <summary>
		/// Contents of every slot are resolved before UpdateAllHotbarItemCounts runs, so the counts
		/// reflect the restored items.
		/// </summary>
		public void PostLoadCleanupHotbars()
		{
			for (int i = 0; i < hotbarArray.Length; ++i)
			{
				if (hotbarArray[i] != null)
				{
					for (int j = 0; j < 10; ++j)
					{
						ui_mouseFrame_DragAndDrop slot = hotbarArray[i][j];
						if (slot != null)
						{
							this.PostLoadCleanupIndividualHotbarButton(slot);
						}
					}
				}
			}
			if (leftTriggerHotbar != null) leftTriggerHotbar.PostLoadCleanup();
			if (rightTriggerHotbar != null) rightTriggerHotbar.PostLoadCleanup();
			if (bothTriggerHotbar != null) bothTriggerHotbar.PostLoadCleanup();

			UpdateAllHotbarItemCounts();
		}
		public void ClearHotbars()
		{
			for (int i = 0; i < hotbarArray.Length; ++i)
			{
				for (int j = 0; j < 10; ++j)
				{
					if (hotbarArray[i] != null && hotbarArray[i][j] != null)
					{

						hotbarArray[i][j].Clear();
					}
				}
			}
			if (leftTriggerHotbar != null) leftTriggerHotbar.Clear();
			if (rightTriggerHotbar != null) rightTriggerHotbar.Clear();
			if (bothTriggerHotbar != null) bothTriggerHotbar.Clear();
		}
		/// <summary>
		/// Shrinks each dialog frame to a 1x1 rectangle and deactivates it; inactive frames fail
		/// the hit test in CompareMousePositionAndFrame.
		/// </summary>
		public void ClearDialogSelectBoxes()
		{
			// Clear all the dialog frames
			for (int i = 0; i < dialogFrames.Length; i++)
			{
				dialogFrames[i].rect = new Rectangle(1, 1, 1, 1);
				dialogFrames[i].SetActive(false);
				dialogFrames[i].RemoveIfFalse = null;
			}
		}
		public void Update(float fFrameTime)
		{
			// Pool frames are ticked every call, even before the game is loaded.
			for (int index = 0; index < m_iMaxFrames; index++)
			{
				mouseFrames[index].Update(fFrameTime);
				dndFrames[index].Update(fFrameTime);
			}

			if (theGame.bGameNotLoadedYet) return; //skip updating the hotbars until the game is truly loaded

			for (int j = 0; j < 5; j++)
			{
				for (int i = 0; i < 10; i++)
				{
					ui_mouseFrame_DragAndDrop current = hotbarArray[j][i];
					current.Update(fFrameTime);
				}
			}

			for (int i = 0; i < 100; i++) //must match skills sheet max
			{
				ui_mouseFrame_DragAndDrop current = skillsSheetBar[i];
				current.Update(fFrameTime);
			}

			skillsAndMasteriesPanel.Update(fFrameTime);

			leftTriggerHotbar.Update(fFrameTime);
			rightTriggerHotbar.Update(fFrameTime);
			bothTriggerHotbar.Update(fFrameTime);

			// Scroll buttons are activated only in their mode; because inactive frames fail hit
			// testing, this also decides whether they can be clicked.
			if (theGame.bInventoryMode)
			{
				this.inventoryButtonDown.SetActive(true);
				this.inventoryButtonDown.Update(fFrameTime);
				this.inventoryButtonUp.SetActive(true);
				this.inventoryButtonUp.Update(fFrameTime);
			}
			else
			{
				this.inventoryButtonDown.SetActive(false);
				this.inventoryButtonUp.SetActive(false);
			}
			if (theGame.bShowMasteriesMode)
			{
				this.masteryButtonDown.SetActive(true);
				this.masteryButtonDown.Update(fFrameTime);
				this.masteryButtonUp.SetActive(true);
				this.masteryButtonUp.Update(fFrameTime);
			}
			else
			{
				this.masteryButtonDown.SetActive(false);
				this.masteryButtonUp.SetActive(false);
			}
		}

		public void Draw(float fFrameTime)
		{
			if (leftTriggerHotbar.bShouldDraw || rightTriggerHotbar.bShouldDraw || bothTriggerHotbar.bShouldDraw)
			{
				// The scale moves toward 1 while any trigger bar wants drawing and toward 0
				// otherwise, at 8 per unit of fFrameTime. With fFrameTime 0.016 it changes by
				// 0.128 a call and reaches its limit after about 8 calls.
				fGamepadBarDrawScale += fFrameTime * 8;
				fGamepadBarDrawScale = MathHelper.Clamp(fGamepadBarDrawScale, 0f, 1f);
			}
			else
			{
				fGamepadBarDrawScale -= fFrameTime * 8;
				fGamepadBarDrawScale = MathHelper.Clamp(fGamepadBarDrawScale, 0f, 1f);
			}


			//Gamepad Hotbarsdraw
			int iShiftBarSize = (int)(64 * fGamepadBarDrawScale); //16*4 = 64, which is max draw scale size, so we want to cover the whole squares x4
			int iHotbarsMoveAwayFromCenterShiftByAmnt = iShiftBarSize / 4;
			Vector2 vStartForDrawForMainBar = new Vector2((theRenderer.fWindowXSize / 2), theRenderer.fWindowYSize - (iShiftBarSize * 2));

			Vector2 vStartForDrawForSideBars = vStartForDrawForMainBar;
			vStartForDrawForSideBars.X -= iShiftBarSize;
			vStartForDrawForSideBars.Y -= (iShiftBarSize + iHotbarsMoveAwayFromCenterShiftByAmnt);

			Vector2 vStartForDrawForLeftSideBar = vStartForDrawForSideBars;
			vStartForDrawForLeftSideBar.X -= (int)(iHotbarsMoveAwayFromCenterShiftByAmnt * 3.5);
			Vector2 vStartForDrawForRightSideBar = vStartForDrawForMainBar;
			vStartForDrawForRightSideBar.X += iShiftBarSize;
			vStartForDrawForRightSideBar.Y -= (iShiftBarSize + iHotbarsMoveAwayFromCenterShiftByAmnt);
			Vector2 vStartForDrawForFarRightSideBar = vStartForDrawForRightSideBar;
			vStartForDrawForFarRightSideBar.X += (int)(iHotbarsMoveAwayFromCenterShiftByAmnt * 3.5);


			// Checked in this order, so if more than one trigger bar wants drawing, left wins over
			// right and right wins over both.
			if (leftTriggerHotbar.bShouldDraw)
			{
				iHackyIntForLastDrawnTriggerBar = 0;
			}
			else if (rightTriggerHotbar.bShouldDraw)
			{
				iHackyIntForLastDrawnTriggerBar = 1;
			}
			else if (bothTriggerHotbar.bShouldDraw)
			{
				iHackyIntForLastDrawnTriggerBar = 2;
			}

			// The active bar is drawn at the main position with the full size; the other two use
			// the side positions and the smaller shift.
			if (fGamepadBarDrawScale > 0)
			{
				if (iHackyIntForLastDrawnTriggerBar == 0)
				{
					leftTriggerHotbar.Draw(fFrameTime, vStartForDrawForMainBar, iShiftBarSize);
					bothTriggerHotbar.Draw(fFrameTime, vStartForDrawForRightSideBar, iHotbarsMoveAwayFromCenterShiftByAmnt);
					rightTriggerHotbar.Draw(fFrameTime, vStartForDrawForFarRightSideBar, iHotbarsMoveAwayFromCenterShiftByAmnt);
				}
				if (iHackyIntForLastDrawnTriggerBar == 1)
				{
					rightTriggerHotbar.Draw(fFrameTime, vStartForDrawForMainBar, iShiftBarSize);
					leftTriggerHotbar.Draw(fFrameTime, vStartForDrawForLeftSideBar, iHotbarsMoveAwayFromCenterShiftByAmnt);
					bothTriggerHotbar.Draw(fFrameTime, vStartForDrawForSideBars, iHotbarsMoveAwayFromCenterShiftByAmnt);
				}
				if (iHackyIntForLastDrawnTriggerBar == 2)
				{
					bothTriggerHotbar.Draw(fFrameTime, vStartForDrawForMainBar, iShiftBarSize);
					leftTriggerHotbar.Draw(fFrameTime, vStartForDrawForSideBars, iHotbarsMoveAwayFromCenterShiftByAmnt);
					rightTriggerHotbar.Draw(fFrameTime, vStartForDrawForRightSideBar, iHotbarsMoveAwayFromCenterShiftByAmnt);
				}
			}

			//draw paper doll frames (equipped item icons)
			int numFrames = m_iMaxFrames;
			for (int index = 0; index < numFrames; index++)
			{
				// Only active, drawable paper-doll frames are drawn; every other pooled frame is
				// drawn elsewhere.
				if (!dndFrames[index].IsActive || !dndFrames[index].bShouldDraw || !dndFrames[index].bIsPaperDollFrame)
					continue;

				ui_mouseFrame_DragAndDrop frame = dndFrames[index];

				if (frame.bDrawPowerIcon)
				{
					// The held ID is looked up as an archetype and cast, so it must name a special
					// power when bDrawPowerIcon is set.
					theRenderer.DrawPowerIconToScreen(frame.rect, (dmSpecialPower)theGame.GetNewGenerationDataArchetype(frame.strHeldArchetypeOrID));
				}
				else if (frame.bDrawPerkIcon)
				{
					theRenderer.DrawPowerIconToScreen(frame.rect, (dmPerk)theGame.GetGameSystemDataArchetype(frame.strHeldArchetypeOrID));
				}
				else
				{
					//when the inventory is open, these frames contain the equipped_ items
					if (dndFrames[index].bIsPaperDollFrame)
					{
						// Plain item icons appear only while the inventory or the
						// select-item-for-effect mode is open.
						if (theGame.bInventoryMode || theGame.bSelectInventoryItemForEffectMode)
						{
							theRenderer.DrawSpriteToScreenCoordinates(frame.icon,
								frame.rect.X, frame.rect.Y, frame.rect.Width, frame.rect.Height, false);
						}
					}
				}
			}
		}

		public void DrawBackpackUIButtons()
		{
			// Despite the name, this registers a 250x220 click region in the window's bottom-right
			// corner rather than drawing. Its fixed ID lets repeated calls reuse one frame.
			ui_mouseFrame backpackUIFrame = AddFrame((int)theRenderer.fWindowXSize - (250), (int)theRenderer.fWindowYSize - (220), (250), (220), 1, "ui_openclose_backpack_frame");
			backpackUIFrame.funcOnClick = dmUICallbacks.ToggleInventoryBag;
			// The frame is dropped while targeting, or when GameNotInSongAndDance returns false.
			backpackUIFrame.RemoveIfTrue = dmUICallbacks.GameInTargetingMode;
			backpackUIFrame.RemoveIfFalse = dmUICallbacks.GameNotInSongAndDance;
		}
		public void DrawTextWindowUIButtons()
		{
		}
		public void DrawMapUIButton()
		{
			ui_mouseFrame mapUIFrame = AddFrame(topMapButtonRect.X, topMapButtonRect.Y, topMapButtonRect.Width, topMapButtonRect.Height, 1, "ui_map_frame");
			mapUIFrame.funcOnClick = dmUICallbacks.ToggleMap;
			mapUIFrame.RemoveIfTrue = dmUICallbacks.GameInTargetingMode;
			mapUIFrame.RemoveIfFalse = dmUICallbacks.GameNotInSongAndDance;
		}
		public void DrawSlidingPanels(float fFrameTime)
		{
			// Only draws when not in area map mode
			if (!dmUtilities.theGame.bAreaMapMode)
			{
				skillsAndMasteriesPanel.Draw(fFrameTime);
			}
		}

		public void DrawDebug()
		{
			// The active font is swapped for the overlay and restored at the end, so the caller's
			// font is kept.
			EvlatroSpriteFont oldFont = theRenderer.GetActiveFont();
			theRenderer.SetActiveFont(theRenderer.fontNyala18); // they will never see this beast!

			int framecount = 0;
			int dndFramecount = 0;
			for (int index = 0; index < m_iMaxFrames; index++)
			{
				if (mouseFrames[index].IsActive)
				{
					mouseFrames[index].DrawDebug();
					framecount++;
				}
				if (dndFrames[index].IsActive)
				{
					dndFrames[index].DrawDebug();
					dndFramecount++;
				}
			}
			for (int j = 0; j < 5; j++)
			{
				ui_mouseFrame_DragAndDrop[] hotbar = hotbarArray[j];
				for (int i = 0; i < 10; i++)
				{
					// Draw a hotbar slot
					if (hotbar[i].IsActive)
					{
						hotbar[i].DrawDebug();
					}
				}
			}
			for (int i = 0; i < 100; i++) // has to match skillsheet max
			{
				// Draw a hotbar slot
				if (skillsSheetBar[i].IsActive)
				{
					skillsSheetBar[i].DrawDebug();
				}
			}
			if (inventoryButtonDown.IsActive) { inventoryButtonDown.DrawDebug(); }
			if (inventoryButtonUp.IsActive) { inventoryButtonUp.DrawDebug(); }
			// Red counters of active plain frames and active drag-and-drop frames.
			theRenderer.DrawString("mf:"+ framecount.ToString()  , new Vector2(32, 32), Color.Red);
			theRenderer.DrawString("dndf:" + dndFramecount.ToString() , new Vector2(32, 48), Color.Red);

			theRenderer.SetActiveFont(oldFont);
		}

		/// <summary>
		/// Reuses the frame that already holds sp, compared by reference, or else the first
		/// inactive frame seen before it. Unlike AddFrame it does not call Clear on the chosen
		/// frame.
		/// </summary>
		public ui_mouseFrame_DragAndDrop AddSkillSheetButton(int xloc, int yloc, int width, int height, int iStackLevel, dmSpecialPower sp)
		{
			ui_mouseFrame_DragAndDrop frameToReturn = null;
			ui_mouseFrame_DragAndDrop replaceMeInsteadOfSpawnNew = null;
			for (int i = 0; i < skillsSheetBar.Length; i++)
			{
				ui_mouseFrame_DragAndDrop frame = skillsSheetBar[i];

				if (replaceMeInsteadOfSpawnNew == null && !frame.IsActive)
				{
					replaceMeInsteadOfSpawnNew = frame;
				}
	
				if (skillsSheetBar[i].GetContainedHotbarable() == sp)
				{
					frameToReturn = skillsSheetBar[i];
					break;
				}
			}

			if (frameToReturn == null)
				frameToReturn = replaceMeInsteadOfSpawnNew;

			if (frameToReturn == null) //we need to STOP CREATING IT
			{
				//not sure what to do here... returning null seems bad but I can't not return anything - I added a log since this is pretty bad, even if we somehow fail here we need to tell the user something went wrong
				theGame.AddStringToLog("^1Error: Too many skill sheet frames created! Please report this to support@gamestudio.example.");
				// With no match and no inactive frame, slot 0 comes back without any of the
				// settings below applied.
				return skillsSheetBar[0]; //something needs to be returned + this is better than returning outright null if we can do this
			}

			frameToReturn.rect = new Rectangle(xloc, yloc, width, height);
			frameToReturn.strFrameID = sp.ArchetypeName;
			frameToReturn.SetActive(true);
			frameToReturn.stacklevel = iStackLevel;
			frameToReturn.SetContainedHotbarable(sp);
			frameToReturn.bSpawnButtonsWhenDragged = true;

			return frameToReturn;
		}

		/// <summary>
		/// idx must be 0..49; idx 23 reads bar 2, slot 3, and values outside that range make the
		/// array access throw.
		/// </summary>
		public string GetHeldArchetypeFromHotbar(int idx)
		{
			int barIdx = idx / 10;
			int slotIdx = idx % 10;

			ui_mouseFrame_DragAndDrop[] bar = hotbarArray[barIdx];
			return bar[slotIdx].strHeldArchetypeOrID;
		}

		public IHotbarable GetHotbarableFromHotbar(int idx)
		{
			int barIdx = idx / 10;
			int slotIdx = idx % 10;

			ui_mouseFrame_DragAndDrop[] bar = hotbarArray[barIdx];
			return bar[slotIdx].GetContainedHotbarable();
		}

		public dmItem GetHeldItemFromHotbar(int idx)
		{
			int barIdx = idx / 10;
			int slotIdx = idx % 10;

			ui_mouseFrame_DragAndDrop[] bar = hotbarArray[barIdx];
			return bar[slotIdx].containedItem;
		}

		/// <summary>
		/// Only the item reference is dropped; the held ID and other slot fields are left as they
		/// are.
		/// </summary>
		public void RemoveHeldItemFromHotbar(int idx)
		{
			int barIdx = idx / 10;
			int slotIdx = idx % 10;

			ui_mouseFrame_DragAndDrop[] bar = hotbarArray[barIdx];
			bar[slotIdx].containedItem = null;
		}

		public ui_mouseFrame AddClickFrame(Rectangle location, int iStackLevel, string strFrameID, ui_mouseFrame.UiFrameRemoveCheck removeIfFalse)
		{
			return AddClickFrame(location.X, location.Y, location.Width, location.Height, iStackLevel, strFrameID, removeIfFalse);
		}

		public ui_mouseFrame AddClickFrame(int xloc, int yloc, int width, int height, int iStackLevel, string strFrameID, ui_mouseFrame.UiFrameRemoveCheck removeIfFalse)
		{
			ui_mouseFrame frame = AddFrame(xloc, yloc, width, height, iStackLevel, strFrameID);
			// Click frames differ from plain frames only in the enter click handler and the
			// removal check.
			frame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;
			frame.RemoveIfFalse = removeIfFalse;
			return frame;
		}

		public ui_mouseFrame AddFrame(Rectangle r, int iStackLevel, string strFrameID, bool bActuallyGetMeADNDFrame = false)
		{
			return AddFrame(r.X, r.Y, r.Width, r.Height, iStackLevel, strFrameID, bActuallyGetMeADNDFrame);
		}

		public ui_mouseFrame AddFrame(int xloc, int yloc, int width, int height, int iStackLevel, string strFrameID)
		{
			return AddFrame(xloc, yloc, width, height, iStackLevel, strFrameID, false);
		}

		/// <summary>
		/// Returns the pooled frame that already has strFrameID, active or not, so calling this
		/// every frame with the same ID keeps using one slot. Otherwise it takes the first free
		/// frame found before any match. The frame is cleared and then given its rectangle, ID,
		/// stack level and active flag; callers set handlers such as funcOnClick after it returns.
		/// </summary>
		public ui_mouseFrame AddFrame(int xloc, int yloc, int width, int height, int iStackLevel, string strFrameID, bool bActuallyGetMeADNDFrame)
		{
			ui_mouseFrame frameToReturn = null;
			ui_mouseFrame replaceMeInsteadOfSpawnNew = null;
			for (int i = 0; i < m_iMaxFrames; i++)
			{
				ui_mouseFrame frame = mouseFrames[i];
				// The same loop serves both pools; the flag only decides which array entry is
				// examined.
				if (bActuallyGetMeADNDFrame) //there should be a cleaner way to do this AND not check this 1500 times (???) but cut and paste works.
					frame = dndFrames[i];

				if (replaceMeInsteadOfSpawnNew == null && !frame.bSpecialUseOnly && !frame.IsActive)
				{
					replaceMeInsteadOfSpawnNew = frame;
				}

				if (frame.strFrameID == strFrameID)
				{
					frameToReturn = frame;
					break;
				}
			}

			if (frameToReturn == null)
				frameToReturn = replaceMeInsteadOfSpawnNew;

			if (frameToReturn == null) //this should NEVER HAPPEN, not enough frames to prevent this from happening?
			{
				//not sure what to do here... returning null seems bad but I can't not return anything - I added a log since this is pretty bad, even if we somehow fail here we need to tell the user something went wrong
				theGame.AddStringToLog("^1Error: Too many UI frames created! Please report this to support@gamestudio.example.");
				// When the pool is exhausted, slot 0 of the requested pool is returned without any
				// of the settings below.
				if (bActuallyGetMeADNDFrame)
					return dndFrames[0];
				return mouseFrames[0]; //something needs to be returned + this is better than returning outright null if we can do this
			}

			frameToReturn.Clear();
			frameToReturn.rect = new Rectangle(xloc, yloc, width, height);
			frameToReturn.strFrameID = strFrameID;
			frameToReturn.SetActive(true);
			frameToReturn.bInventoryButton = false;
			frameToReturn.stacklevel = iStackLevel;
			if (bActuallyGetMeADNDFrame) //there should be a cleaner way to do this AND not check this 1500 times but cut and paste works.
				((ui_mouseFrame_DragAndDrop)frameToReturn).bIsPaperDollFrame = false; //any new elements aren't paper doll frames - bug about the behavior convo was because dialog options were in a list

			return frameToReturn;
		}
		/// <summary>
		/// Searches only the plain-frame pool and deactivates just the first frame with that ID.
		/// </summary>
		public void DisableFrame(string strFrameName)
		{
			for (int index = 0; index < m_iMaxFrames; index++)
			{
				ui_mouseFrame searchframe = mouseFrames[index];
				if (searchframe.strFrameID == strFrameName)
				{
					searchframe.Deactivate();
					break;
				}
			}
		}

		/// <summary>
		/// Finds the highest-stack frame under the mouse across the plain pool, the drag-and-drop
		/// pool, the hotbars, the skills sheet and the scroll buttons, checked in that order. Ties
		/// go to the frame checked later: with two overlapping frames at stack level 3, the second
		/// one wins, while a level-1 frame loses to either. Starting at -1 lets any level of -1 or
		/// above qualify.
		/// </summary>
		public ui_mouseFrame GetFrameForPosition(Vector2 vMousePosition)
		{
			ui_mouseFrame frameToReturn = null;
			int iHighestStacklevel = -1;

			for (int index = 0; index < m_iMaxFrames; index++)
			{
				ui_mouseFrame searchframe = mouseFrames[index];
				if (this.CompareMousePositionAndFrame(searchframe, vMousePosition, iHighestStacklevel))
				{
					frameToReturn = mouseFrames[index];
					iHighestStacklevel = searchframe.stacklevel;
				}
				searchframe = dndFrames[index];
				if (this.CompareMousePositionAndFrame(searchframe, vMousePosition, iHighestStacklevel))
				{
					frameToReturn = searchframe;
					iHighestStacklevel = searchframe.stacklevel;
				}
			}


			for (int barItr = 0; barItr < 5; ++barItr)
			{
				for (int i = 0; i < 10; ++i)
				{
					ui_mouseFrame_DragAndDrop search = hotbarArray[barItr][i];
					if (CompareMousePositionAndFrame(search, vMousePosition, iHighestStacklevel))
					{
						frameToReturn = search;
						iHighestStacklevel = search.stacklevel;
					}
				}
			}

			for (int i = 0; i < 100; i++) //has to match skillsheet
			{
				ui_mouseFrame checkme = skillsSheetBar[i];
				if (CompareMousePositionAndFrame(checkme, vMousePosition, iHighestStacklevel))
				{
					frameToReturn = skillsSheetBar[i];
					iHighestStacklevel = checkme.stacklevel;
				}
			}

			foreach (ui_scrollButton current in scrollButtonCollection)
			{
				if (!this.CompareMousePositionAndFrame(current, vMousePosition, iHighestStacklevel))
					continue;
				frameToReturn = current;
				iHighestStacklevel = current.stacklevel;
			}

			return frameToReturn;
		}

		/// <summary>
		/// A frame passes only if it is active, its stack level is not below the current best, and
		/// it contains the mouse point. The point is truncated to ints, so 10.9 tests as 10.
		/// </summary>
		private bool CompareMousePositionAndFrame(ui_mouseFrame frame, Vector2 vMousePos, int iHighestStackLevel)
		{
			if (!frame.IsActive)
				return false;
			if (frame.stacklevel < iHighestStackLevel)
				return false;
			if (frame.rect.Contains((int)vMousePos.X, (int)vMousePos.Y))
				return true;
			return false;
		}

		/// <summary>
		/// Clears the content fields directly instead of calling Clear; compare SetItemInHotbar
		/// with a null item, which uses Clear.
		/// </summary>
		public void ClearHotbarSlot(int slotID)
		{
			int barID = slotID / 10;
			int barSlot = slotID % 10;
			ui_mouseFrame_DragAndDrop hotbarFrame = hotbarArray[barID][barSlot];
			hotbarFrame.bDrawPowerIcon = false;
			hotbarFrame.strHeldArchetypeOrID = null;
			hotbarFrame.specialPowerToMakeIntoTooltip = null;
			hotbarFrame.containedItem = null;
			hotbarFrame.bHotbarButtonContainsItem = false;
		}
		public void SetPowerInHotbar(int slotID, dmSpecialPower sp)
		{
			// A null power empties the slot instead of storing null.
			if (sp == null)
			{
				this.ClearHotbarSlot(slotID);
				return;
			}
			int barID = slotID / 10;
			int barSlot = slotID % 10;

			hotbarArray[barID][barSlot].SetContainedHotbarable(sp);
		}
		/// <summary>
		/// Stores only the archetype name, icon and item flag, not the item itself. Unlike
		/// SetItemInHotbar, it plays the pickup sound whatever the load state.
		/// </summary>
		public void SetConsumableInHotbarDuringLoad(int slotID, dmItem useMe)
		{
			ClearHotbarSlot(slotID);
			int barID = slotID / 10;
			int barSlot = slotID % 10;
			ui_mouseFrame_DragAndDrop hotbarButton = hotbarArray[barID][barSlot];
			hotbarButton.strHeldArchetypeOrID = useMe.ArchetypeName;
			hotbarButton.icon = useMe.sprite; //might be a pain - need to init generic items to correct sprite
			hotbarButton.bHotbarButtonContainsItem = true;

			dmAudio.PlayUIFX(useMe.GetPickupSFX());
		}
		/// <summary>
		/// If no item has the given ID, its number is stored as the held ID text with the item flag
		/// set, leaving the slot to be resolved later.
		/// </summary>
		public void SetItemInHotbar(int slotID, int itemID)
		{
			dmItem item = dmUtilities.GetItemByID(itemID);

			if (item != null)
			{
				this.SetItemInHotbar(slotID, item);
				return;
			}

			int barID = slotID / 10;
			int barSlot = slotID % 10;

			ui_mouseFrame_DragAndDrop hotbarButton = hotbarArray[barID][barSlot];
			hotbarButton.strHeldArchetypeOrID = itemID.ToString();
			hotbarButton.bHotbarButtonContainsItem = true;
			// We don't play a sound - this is gonna be during init

		}
		/// <summary>
		/// Prefers the live item carrying the unique tag and falls back to backupItem; a null
		/// backup empties the slot.
		/// </summary>
		public void SetItemInHotbar(int slotID, String strUniqueItemTag, dmItem backupItem)
		{
			int barID = slotID / 10;
			int barSlot = slotID % 10;

			dmItem itemOnGround = dmUtilities.GetItemByUniqueTag(strUniqueItemTag);
			if (itemOnGround != null)
			{
				this.SetItemInHotbar(barID, barSlot, itemOnGround);
				return;
			}
			this.SetItemInHotbar(barID, barSlot, backupItem);
		}
		internal void SetItemInHotbar(int slotID, dmItem useMe)
		{
			int barID = slotID / 10;
			int barSlot = slotID % 10;

			this.SetItemInHotbar(barID, barSlot, useMe);
		}
		/// <summary>
		/// A non-null item is placed without clearing the slot first. The pickup sound plays only
		/// once the game is loaded, so slots filled during load stay silent.
		/// </summary>
		internal void SetItemInHotbar(int iBarIndex, int iButton, dmItem useMe)
		{
			ui_mouseFrame_DragAndDrop hotbarButton = hotbarArray[iBarIndex][iButton];

			if (useMe != null)
			{
				hotbarButton.SetContainedHotbarable(useMe);

				// We don't play a sound - this is gonna be during init
				if (!theGame.bGameNotLoadedYet)
					dmAudio.PlayUIFX(useMe.GetPickupSFX());
				return; //don't clear!
			}
			hotbarButton.Clear();
		}

		public ui_mouseFrame_DragAndDrop GetHotbarButton(int idx)
		{
			int barIdx = idx / 10;
			int slotIdx = idx % 10;

			return hotbarArray[barIdx][slotIdx];
		}

		public ui_mouseFrame_DragAndDrop GetHotbarButton(int barIndex, int btnIndex)
		{
			return hotbarArray[barIndex][btnIndex];
		}

		/// <summary>
		/// Recounts every drag-and-drop pool frame, all 50 hotbar slots and the three trigger
		/// hotbars.
		/// </summary>
		public void UpdateAllHotbarItemCounts()
		{
			for (int index = 0; index < m_iMaxFrames; index++)
			{
				dndFrames[index].UpdateHotbarButtonHeldItemQuantity();
			}
			for (int barIndex = 0; barIndex < 5; ++barIndex)
			{
				for (int btnIndex = 0; btnIndex < 10; ++btnIndex)
				{
					hotbarArray[barIndex][btnIndex].UpdateHotbarButtonHeldItemQuantity();
				}
			}
			this.leftTriggerHotbar.UpdateItemCountsInHotbars();
			this.rightTriggerHotbar.UpdateItemCountsInHotbars();
			this.bothTriggerHotbar.UpdateItemCountsInHotbars();
		}
		/// <summary>
		/// Any inventory change triggers a full recount; the item argument is not consulted.
		/// </summary>
		public void OnInventoryItemAdded(dmItem newItem)
		{
			this.UpdateAllHotbarItemCounts();
		}

		public void OnInventoryItemRemoved(dmItem removedItem)
		{
			this.UpdateAllHotbarItemCounts();
		}
    }
}
