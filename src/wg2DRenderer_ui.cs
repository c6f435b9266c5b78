/*
 * Sets up and draws parts of the renderer's on-screen interface. PrepareUIContent fills the fields
 * the draw methods read: the menu quads, the top and bottom texture lists, eleven mastery tabs,
 * six feedback category labels, the options list and the holiday names, so it has to run before
 * any of them are drawn. DrawPowerSelectMenu, DrawMainInGameMenu and DrawFeedbackWindow each open
 * and close their own spriteBatch pair. DrawItemGridInterface and ui_DrawFeedbackFirstPage draw
 * without calling Begin, so their caller must already have begun the batch. The power menu and the
 * feedback page add mouse frames to theGame.theUIFrames on every draw and read the active frame
 * back to move the selection, so drawing and input handling share iListBoxIndex and
 * ui_iSelectedFeedbackType.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Steamworks;
using Microsoft.Build.Evaluation;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Windows.Forms;

namespace DungeonMans
{
	/// <summary>
	/// This part of the 2d renderer deals with 'UI', which being the on-screen interface.
	/// </summary>
	public partial class wg2DRenderer
	{
		/// <summary>
		/// Runs once before the UI is drawn; the fields it assigns are read by the draw methods in
		/// this class.
		/// </summary>
		public void PrepareUIContent()
		{
			dmGame theGame = dmUtilities.theGame;
			// The array holds exactly eleven tabs and every index from 0 to 10 is filled below, so
			// adding a tab means raising this size as well.
			masteryColumnTabs = new MasteryLeftColumnTab[11];

			uiQuad = new dmVertex_QuadBeam();
			uiQuad.Initialize();

			ui_mmTopQuad = new dmVertex_QuadBeam();
			ui_mmTopQuad.Initialize();

			ui_mmBottomQuad = new dmVertex_QuadBeam();
			ui_mmBottomQuad.Initialize();

			ui_LogoQuad = new dmVertex_QuadBeam();
			ui_LogoQuad.Initialize();

			list_mmTopTextures = new List<Texture2D>();
			list_mmBottomTextures = new List<Texture2D>();

			// The order of these Add calls sets each texture's index in its list.
			list_mmTopTextures.Add(	GetTextureByName("textures/mm_top_03").Texture);
			list_mmTopTextures.Add(	GetTextureByName("textures/mm_top").Texture);
			list_mmTopTextures.Add(	GetTextureByName("textures/mm_top_02").Texture);

			list_mmBottomTextures.Add(GetTextureByName("textures/mm_bottom").Texture);
			list_mmBottomTextures.Add(GetTextureByName("textures/mm_bottom_02").Texture);

			f_mmSwitchTopTextureTimer = 6;
			f_mmSwitchBottomTextureTimer = 12;

			masteryColumnTabs[0] = new MasteryLeftColumnTab();
			masteryColumnTabs[0].sprite = GetSpriteByName("mastery_label_adventure");
			masteryColumnTabs[0].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_adventure101");
			// ShouldDisplay holds a delegate rather than a bool, so visibility is checked each
			// time it is called; tabs 5, 6 and 7 use unlock checks, and the rest use ReturnTrue.
			masteryColumnTabs[0].ShouldDisplay = dmGazetteer.ReturnTrue;
			masteryColumnTabs[0].containedMasteries = new List<dmMastery>();
			masteryColumnTabs[0].AddMastery("mastery_shieldcraft");
			masteryColumnTabs[0].AddMastery("mastery_weapons");
			masteryColumnTabs[0].AddMastery("mastery_bows");
			masteryColumnTabs[0].AddMastery("mastery_dungeon_dervish");
			masteryColumnTabs[0].strMasteryCategory = "mcategory_adventure101";
			masteryColumnTabs[0].strTitle = "Adventure 101";

			masteryColumnTabs[1] = new MasteryLeftColumnTab();
			masteryColumnTabs[1].sprite = GetSpriteByName("mastery_label_armor");
			masteryColumnTabs[1].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_armoring");
			masteryColumnTabs[1].ShouldDisplay = dmGazetteer.ReturnTrue;
			masteryColumnTabs[1].containedMasteries = new List<dmMastery>();
			masteryColumnTabs[1].AddMastery("mastery_light_armor");
			masteryColumnTabs[1].AddMastery("mastery_medium_armor");
			masteryColumnTabs[1].AddMastery("mastery_heavy_armor");
			masteryColumnTabs[1].strMasteryCategory = "mcategory_armor";
			masteryColumnTabs[1].strTitle = "Armor And You";

			masteryColumnTabs[2] = new MasteryLeftColumnTab();
			masteryColumnTabs[2].sprite = GetSpriteByName("mastery_label_fightermans");
			masteryColumnTabs[2].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_fightermans");
			masteryColumnTabs[2].ShouldDisplay = dmGazetteer.ReturnTrue;
			masteryColumnTabs[2].AddMastery("mastery_sword_and_board");
			masteryColumnTabs[2].AddMastery("mastery_legendary_armsman");
			masteryColumnTabs[2].strMasteryCategory = "mcategory_fightermans";
			masteryColumnTabs[2].strTitle = "Fightermans";

			masteryColumnTabs[3] = new MasteryLeftColumnTab();
			masteryColumnTabs[3].sprite = GetSpriteByName("mastery_label_wizardmans");
			masteryColumnTabs[3].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_wizardmans");
			masteryColumnTabs[3].ShouldDisplay = dmGazetteer.ReturnTrue;
			masteryColumnTabs[3].AddMastery("mastery_basic_wizard");
			masteryColumnTabs[3].AddMastery("mastery_foominology");
			masteryColumnTabs[3].AddMastery("mastery_cryoscience");
			masteryColumnTabs[3].AddMastery("mastery_tricksonometry");
			masteryColumnTabs[3].strMasteryCategory = "mcategory_wizardmans";
			masteryColumnTabs[3].strTitle = "Wizardmans";

			masteryColumnTabs[4] = new MasteryLeftColumnTab();
			masteryColumnTabs[4].sprite = GetSpriteByName("mastery_label_rangermans");
			masteryColumnTabs[4].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_rangermans");
			masteryColumnTabs[4].ShouldDisplay = dmGazetteer.ReturnTrue;
			masteryColumnTabs[4].AddMastery("mastery_iron_marksman");
			masteryColumnTabs[4].AddMastery("mastery_skirmish_archer");
			masteryColumnTabs[4].strMasteryCategory = "mcategory_rangermans";
			masteryColumnTabs[4].strTitle = "Rangermans";

			masteryColumnTabs[5] = new MasteryLeftColumnTab();
			masteryColumnTabs[5].sprite = GetSpriteByName("mastery_label_necromansy");
			masteryColumnTabs[5].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_necromansy");
			masteryColumnTabs[5].ShouldDisplay = dmGazetteer.IsNecromansyUnlocked;
			masteryColumnTabs[5].AddMastery("mastery_basic_necromansy");
			masteryColumnTabs[5].AddMastery("mastery_deadcrafting");
			masteryColumnTabs[5].AddMastery("mastery_necronomics");
			masteryColumnTabs[5].strMasteryCategory = "mcategory_necromanser";
			masteryColumnTabs[5].strTitle = "Necromanser";

			masteryColumnTabs[6] = new MasteryLeftColumnTab();
			masteryColumnTabs[6].sprite = GetSpriteByName("mastery_label_bannermans");
			masteryColumnTabs[6].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_bannermans");
			masteryColumnTabs[6].ShouldDisplay = dmGazetteer.IsBannermansUnlocked;
			masteryColumnTabs[6].AddMastery("mastery_polearms");
			masteryColumnTabs[6].AddMastery("mastery_herald_militant");
			masteryColumnTabs[6].AddMastery("mastery_herald_triumphant");
			masteryColumnTabs[6].strMasteryCategory = "mcategory_bannermans";
			masteryColumnTabs[6].strTitle = "Bannermans";

			masteryColumnTabs[7] = new MasteryLeftColumnTab();
			masteryColumnTabs[7].sprite = GetSpriteByName("mastery_label_southern_gentlemans");
			masteryColumnTabs[7].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_southern_gentlemans");
			masteryColumnTabs[7].ShouldDisplay = dmGazetteer.IsSouthernGentlemansUnlocked;
			masteryColumnTabs[7].AddMastery("mastery_decorum");
			masteryColumnTabs[7].AddMastery("mastery_fire_and_brimstone");
			masteryColumnTabs[7].AddMastery("mastery_sound_and_fury");
			masteryColumnTabs[7].strMasteryCategory = "mcategory_gentlemans";
			masteryColumnTabs[7].strTitle = "Southern Gentlemans";

			masteryColumnTabs[8] = new MasteryLeftColumnTab();
			masteryColumnTabs[8].sprite = GetSpriteByName("mastery_label_psychomanser");
			masteryColumnTabs[8].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_psychomanser");
			masteryColumnTabs[8].ShouldDisplay = dmGazetteer.ReturnTrue;
			masteryColumnTabs[8].AddMastery("mastery_psychomanser_martial");
			masteryColumnTabs[8].AddMastery("mastery_psychomanser_tk");
			masteryColumnTabs[8].AddMastery("mastery_psychomanser_punching");
			masteryColumnTabs[8].strMasteryCategory = "mcategory_psychomanser";
			masteryColumnTabs[8].strTitle = "Psychomanser";

			masteryColumnTabs[9] = new MasteryLeftColumnTab();
			masteryColumnTabs[9].sprite = GetSpriteByName("mastery_label_fieldwork");
			masteryColumnTabs[9].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_fieldwork");
			masteryColumnTabs[9].ShouldDisplay = dmGazetteer.ReturnTrue;
			masteryColumnTabs[9].AddMastery("mastery_cartography");
			masteryColumnTabs[9].AddMastery("mastery_advanced_delving");
			masteryColumnTabs[9].strMasteryCategory = "mcategory_fieldwork";
			masteryColumnTabs[9].strTitle = "Field Work";

			masteryColumnTabs[10] = new MasteryLeftColumnTab();
			masteryColumnTabs[10].sprite = GetSpriteByName("mastery_label_masters");
			masteryColumnTabs[10].backgroundBannerSprite = GetSpriteByName("ui_mastery_banner_mastersprograms");
			masteryColumnTabs[10].ShouldDisplay = dmGazetteer.ReturnTrue;
			masteryColumnTabs[10].strMasteryCategory = "mcategory_mastersprogram";
			masteryColumnTabs[10].strTitle = "Masters Programs";
			masteryColumnTabs[10].AddMastery("mastery_disintegral_calculus");
			masteryColumnTabs[10].AddMastery("mastery_grimdark_darkmans");
			masteryColumnTabs[10].AddMastery("mastery_king_of_battle");

			// The indices are assigned out of source order, but all six are set.
			// ui_DrawFeedbackFirstPage walks 0 to 5 and stores the row index as the selected type,
			// so index order is both the on-screen order and the stored value ("Broken" is 0).
			ui_strFeedbackCategories = new string[6];
			ui_strFeedbackCategories[1] = "Boring or Not Fun";
			ui_strFeedbackCategories[0] = "Broken";
			ui_strFeedbackCategories[2] = "Confusing";
			ui_strFeedbackCategories[3] = "Great";
			ui_strFeedbackCategories[4] = "Unbalanced";
			ui_strFeedbackCategories[5] = "Ugly!";

			// The order of the AddOption calls is the order of optionsList. Each entry names a
			// game property as a string, plus a function to call on change; null passes no
			// function name.
			optionsList = new List<GameOption>();
			AddOption("Show Enemy Health", "ON", "OFF", "option_showEnemyHealthBars", null, theGame.option_showEnemyHealthBars);
			AddOption("Lock Camera to Hero", "ON", "OFF", "option_lockCameraToDmans", null, theGame.option_lockCameraToDmans);
			AddOption("Hide Mouse", "Yes", "No", "option_disableMouse", null, theGame.option_disableMouse);
			AddOption("This Option", "Does Nothing", "Is Useless", "option_singleCoreMode", "SillyUslessOption", theGame.option_singleCoreMode);
			AddOption("Fullscreen", "Full Fullness", "Off", "option_fullScreen", null, theGame.option_fullScreen);
			AddOption("Screenshake", "On", "Off", "option_screenShake", "OptionScreenShakeTest", theGame.option_screenShake);
			AddOption("Combat Log Font Size", "Large", "Regular", "option_chatFontSizeLarge", null, theGame.option_chatFontSizeLarge);
			AddOption("Combat Log Density", "Everything", "Less Things", "option_chatLogDensity", null, theGame.option_chatLogDensity);
			AddOption("Show Targeting Grid", "Yes", "No", "option_highlightAttackRanged", null, theGame.option_highlightAttackRanged);
			AddOption("Auto Pickup Loot", "Of Course!", "Pass Turn To Get", "option_AutoPickupLoot", null, theGame.option_AutoPickupLoot);
			// This uses the integer overload, so the hotbar count is an int option limited to the
			// range 1 to 4.
			AddOption("Hotbars", "option_numHotbarsToDisplay", null, theGame.option_numHotbarsToDisplay, 1, 4);
			AddOption("Show Bottom Hotbar", "On", "Off", "option_showBottomHotbar", "ToggleBottomHotbar", theGame.option_showBottomHotbar);
			AddOption("Q Movement", "On", "Off", "option_enableQMovement", null, theGame.option_enableQMovement);
			AddOption("Experimental Zoom View", "On", "Off", "option_magnifiedView", null, theGame.option_magnifiedView);

			InitSliderUI();

			// The array is replaced on every call of this method rather than added to.
			kstrHolidayVarNames = new string[] {

				"halloween",
				"animuu",
				"birthday",
				"crushmas"
			};
		}
		/// <summary>
		/// Builds a two-state option with its ON and OFF labels and appends it to optionsList. This
		/// needs optionsList to have been created, which PrepareUIContent does just before its
		/// first call.
		/// </summary>
		private void AddOption(string strOptionName, string strTrue, string strFalse, 
			string strNameOfProperty, string strNameOfFunction, bool bInitialValue)
		{
			GameOption theOption = new GameOption();
			theOption.strOptionText = strOptionName;
			theOption.strTrue = strTrue;
			theOption.strFalse = strFalse;
			theOption.propertyToSetInGame = strNameOfProperty;
			theOption.functionToCallInGameOnChange = strNameOfFunction;
			theOption.SetBoolOption(bInitialValue);
			optionsList.Add(theOption);
		}
		/// <summary>
		/// Integer counterpart of the option builder: there are no true or false labels, and the
		/// start value and range go to SetIntOption.
		/// </summary>
		private void AddOption(string strOptionName, string strNameOfProperty, string strNameOfFunction, int initialValue, int minValue, int maxValue)
		{
			GameOption theOption = new GameOption();
			theOption.strOptionText = strOptionName;
			theOption.propertyToSetInGame = strNameOfProperty;
			theOption.functionToCallInGameOnChange = strNameOfFunction;
			theOption.SetIntOption(initialValue, minValue, maxValue);
			optionsList.Add(theOption);
		}

		/// <summary>
		/// Measures text as it will look once colour codes are removed. Each '^' is removed along
		/// with the character after it. For example, "^6(3)^7" is measured as "(3)". Because Remove
		/// takes two characters, a '^' must never be the last character in the text.
		/// </summary>
		public Vector2 MeasureString(string strText)
		{
			string strCopy = strText;
			while (strCopy.IndexOf('^') != -1)
			{
				strCopy = strCopy.Remove(strCopy.IndexOf('^'), 2);
			}

			return activeFont.MeasureString(strCopy);
		}

		/// <summary>
		/// Covers the whole window with black at alpha 128 to dim whatever is behind it. It needs a
		/// spriteBatch that has already begun.
		/// </summary>
		public void DimScreen()
		{
			spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));
		}

		/// <summary>
		/// Draws the power list and the loadout summary, then updates the selection from mouse or
		/// keyboard.
		/// </summary>
		public void DrawPowerSelectMenu()
		{
			dmHero theHero = theGame.dungeonMans;
			List<dmSpecialPower> usablePowers = theHero.GetUsablePowers();
			int nUsableCount = usablePowers.Count;
			// Powers that are known but not usable now go after the usable ones, with nulls and
			// duplicates skipped. nUsableCount marks where the usable block ends, and rows from
			// that index on are greyed out.
			foreach (var sp in theHero.specialPowers)
			{
				if (sp != null && !usablePowers.Contains(sp)) usablePowers.Add(sp);
			}

			usablePowers.RemoveAll(p => p.bHideFromLists);

			spriteBatch.Begin();

			bForceDropShadows = true;
			bUI_DrawShadow = true;


			DrawParchmentBox(powerSelectBoxTitle.X, powerSelectBoxTitle.Y, powerSelectBoxWidthInBoxes, powerSelectTitleHeightInBoxes);
			DrawParchmentBox(powerSelectBoxGearLoadout.X, powerSelectBoxGearLoadout.Y, powerSelectBoxWidthInBoxes, powerSelectGearLoadoutHeightInBoxes);
			DrawParchmentBox(powerSelectBoxPowers.X, powerSelectBoxPowers.Y, powerSelectBoxWidthInBoxes, powerSelectListPowersMinimumHeightInBoxes);

			bool bHasLightArmor, bHasMedArmor, bHasHeavyArmor;
			bHasLightArmor = false; bHasMedArmor = false; bHasHeavyArmor = false;
			int nMixedArmorTypesCount;
			// The armor flags are set through ref, but nMixedArmorTypesCount is an out value that
			// each call overwrites. Only the value from the heavy-armor call is left for the
			// "Mixed Armor Types" check further down.
			theHero.IsWearingSetOfThisArmorType(ItemInformation.II_LightArmor, ref bHasLightArmor, out nMixedArmorTypesCount);
			theHero.IsWearingSetOfThisArmorType(ItemInformation.II_MedArmor, ref bHasMedArmor, out nMixedArmorTypesCount);
			theHero.IsWearingSetOfThisArmorType(ItemInformation.II_HeavyArmor, ref bHasHeavyArmor, out nMixedArmorTypesCount);
			// Each loadout flag tests bits of currentEquipped. The sword-and-shield flag and the
			// two-hand flag need both of their bits set, and the other flags test one bit each.
			bool bShieldAndSword = ((theHero.currentEquipped & 32ul) != 0) &&
				((theHero.currentEquipped & 128ul) != 0);
			bool bTwoHandWeapon = ((theHero.currentEquipped & 64ul) != 0) &&
					((theHero.currentEquipped & 2ul) != 0);
			bool bPolearmsEquipped = (theHero.currentEquipped & 2048ul) != 0;
			bool bDualWieldWeaponEquipped = (theHero.currentEquipped & 4096ul) != 0;
			bool bBowEquipped = (theHero.currentEquipped & 16ul) != 0;
			bool bWizardStaffEquipped = (theHero.currentEquipped & 16384ul) != 0;
			// If this class feature bit is set, equipped polearms also count as a two-handed
			// weapon in the summary.
			if ((theHero.enabledClassFeatures & 268435456ul) != 0)
			{
				if (bPolearmsEquipped) bTwoHandWeapon = true;
			}


			Vector2 vScreenL = new Vector2(76f, 116f);
			SetActiveFont(fontNyala30);
			DrawStringCentered("Combat Powers", new Vector2(316f, 108f), Color.White);
			SetActiveFont(fontNyala18);
			DrawStringCentered("Assign with the number keys, optionally shift, ctrl, alt, or drag powers to bar.", new Vector2(316f, 140f), EvlatroColor.Cyan);
			vScreenL.Y = 384;
			DrawString("Mana", new Vector2(450f, 360f), EvlatroColor.Cyan);
			DrawString("Stam", new Vector2(500f, 360f), EvlatroColor.Yellow);
			// The Pulses and Ire headers are drawn only when they apply: Pulses needs class
			// feature bit 2, and Ire needs a positive maxIre. The row values below are drawn
			// whenever their cost strings are not null.
			if ((theGame.dungeonMans.enabledClassFeatures & 2ul) != 0)
			{
				DrawString("Pulses", new Vector2(390f, 360f), Color.LightGreen);
			}
			if (theGame.dungeonMans.maxIre > 0f)
			{
				DrawString("Ire", new Vector2(330f, 360f), EvlatroColor.Orange);
			}

			// Up to 15 rows are shown. Once the selection reaches 14, the window scrolls so the
			// selected row stays last. For example, with index 20, iFirstItem is 6 and rows 6 to
			// 20 are drawn.
			int iFirstItem = 0;
			if (theGame.iListBoxIndex >= 14)
			{
				iFirstItem = theGame.iListBoxIndex - 14;
			}
			// With nothing to list, the method shows a message, ends the batch and resets the font
			// itself before returning early, so no frames are added in this case.
			if (usablePowers.Count == 0)
			{
				SetActiveFont(fontNyala24);
				currentLineDrawColor = Color.White;
				DrawWordWrappedString("You don't have any powers yet!", new Vector2(100f, vScreenL.Y + 64f), 500);
				spriteBatch.End();
				SetActiveFont(fontNyala18);
				return;
			}
			// The selection wraps in both directions: past the end goes to the first power, and
			// below zero goes to the last. iFirstItem was worked out from the index before this
			// wrap.
			if (theGame.iListBoxIndex > usablePowers.Count - 1)
			{
				theGame.iListBoxIndex = 0;
			}
			if (theGame.iListBoxIndex < 0)
			{
				theGame.iListBoxIndex = usablePowers.Count - 1;
			}
			dmInput theInput = theGame.theInput;
			dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;
			// A full-window frame on layer 0 sits behind the layer-1 row buttons. It is removed
			// when the game leaves power-select mode, and so are the buttons.
			theUIFrames.AddFrame(0, 0, 1280, 800, 0, "skills_select_backdrop").RemoveIfFalse = dmUICallbacks.GameInSelectPowerMode;
			string strErrorString = "";
			dmSpecialPower selectedPower = null;
			vScreenL.X = 100f;
			int iLastItem = System.Math.Min(usablePowers.Count, iFirstItem + 15);
			for (int i = iFirstItem; i < iLastItem; i++)
			{
				dmSpecialPower sp = usablePowers[i];
				string strPowerName = sp.strPowerName;
				string sbTooltip = sp.GetPowerTooltip();
				ui_mouseFrame_DragAndDrop skillButton;
				skillButton = theUIFrames.AddSkillSheetButton((int)vScreenL.X, (int)vScreenL.Y, 450, 20, 1, sp);
				skillButton.RemoveIfFalse = dmUICallbacks.GameInSelectPowerMode;
				skillButton.var1 = sp.ArchetypeName;
				skillButton.specialPowerToMakeIntoTooltip = sp.ArchetypeName;
				bool bInFrame = false;
				// With the mouse hidden, the keyboard index picks the highlighted row. With the
				// mouse visible, hovering a button writes that row back into iListBoxIndex.
				if (theInput.IsMouseHidden() && i == theGame.iListBoxIndex)
				{
					bInFrame = true;
				}
				else
				{
					if (!theInput.IsMouseHidden() && theInput.activeMouseFrame == skillButton)
					{
						bInFrame = true;
						theGame.iListBoxIndex = i;
					}
				}
				Color theColor = Color.White;
				if (bInFrame)
				{
					DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), 52, (int)vScreenL.Y, 32, 16);
					theColor = EvlatroColor.Cyan;
					selectedPower = sp;
				}
				// The key label is drawn 24 pixels left of the name and X is then restored. The
				// first matching range decides the label: below kMaxStoredGlyphs the number alone,
				// then under 20 "C", under 30 "S", under 40 "A", and under 50 "F", where 40 shows
				// as "10". A value of 50 or more gives empty brackets. The ^6 and ^7 codes wrap
				// the label.
				if (sp.iKeyBind > -1)
				{
					vScreenL.X -= 24f;
					int iKeyBind = sp.iKeyBind;
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append("^6(");
					if (iKeyBind < kMaxStoredGlyphs)
					{
						stringBuilder.Append(iKeyBind);
					}
					else if (iKeyBind < 20)
					{
						stringBuilder.Append("C");
						stringBuilder.Append(iKeyBind);
					}
					else if (iKeyBind < 30)
					{
						stringBuilder.Append("S");
						stringBuilder.Append(iKeyBind);
					}
					else if (iKeyBind < 40)
					{
						stringBuilder.Append("A");
						stringBuilder.Append(iKeyBind);
					}
					else if (iKeyBind < 50)
					{
						stringBuilder.Append("F");
						if (iKeyBind == 40)
						{
							stringBuilder.Append("10");
						}
						else
						{
							stringBuilder.Append(iKeyBind);
						}
					}
					stringBuilder.Append(")^7");
					DrawString(stringBuilder.ToString(), vScreenL, Color.White);
					vScreenL.X += 24f;
				}
				// Rows past the usable block are slate gray. When such a row is highlighted, its
				// gear requirements become the tooltip's error string.
				if (i >= nUsableCount)
				{
					theColor = Color.SlateGray;
					if (bInFrame)
					{
						strErrorString = sp.GetGearRequirementsString();
					}
				}
				DrawString(strPowerName, vScreenL, theColor);
				// The cost columns use fixed X positions of 330, 390, 450 and 500, matching the
				// headers drawn above.
				vScreenL.X = 330f;
				if (sp.strIreCost != null)
				{
					DrawString(sp.strIreCost, vScreenL, EvlatroColor.Orange);
				}
				vScreenL.X = 390f;
				if (sp.strDeadpulsesCost != null)
				{
					DrawString(sp.strDeadpulsesCost, vScreenL, Color.LightGreen);
				}
				vScreenL.X = 450f;
				if (sp.strBaseManaCost != null)
				{
					// The printed mana value comes from GetManaCost for this hero, not from
					// strBaseManaCost, which only decides whether a value is shown.
					DrawString(sp.GetManaCost(theGame.dungeonMans).ToString(), vScreenL, EvlatroColor.Cyan);
				}
				vScreenL.X = 500f;
				int baseStaminaCost = sp.GetBaseStaminaCost(theGame.dungeonMans);
				int staminaCost = sp.GetStaminaCost(theGame.dungeonMans);
				// When the hero's stamina cost differs from the base cost, it is drawn in
				// goldenrod with the cooldown rounds added, for example "5(3rd)".
				if (staminaCost == baseStaminaCost)
				{
					DrawString(staminaCost.ToString(), vScreenL, Color.LightYellow);
				}
				else
				{
					DrawString(staminaCost.ToString() + "(" + sp.iCooldownRounds.ToString() + "rd)", vScreenL, Color.Goldenrod);
				}
				vScreenL.X = 100f;
				vScreenL.Y += 20f;
			}


			// vScreenL.X is 100 at this point whether or not the loop ran, so the heading starts
			// at 116 and the bullet lines at 132.
			vScreenL.Y = 188f;
			vScreenL.X += 16f;

			SetActiveFont(fontNyala18);
			DrawString("Your current equip loadout has these properties:",
				vScreenL,
				Color.White);
			vScreenL.Y += 32f;
			vScreenL.X += 16f;
			// Each flag that is true adds one line and moves the next line down 20 pixels, so the
			// list only holds lines that apply.
			if (bHasLightArmor)
			{
				DrawString("* Light 'Armor'", vScreenL, EvlatroColor.Cyan);
				vScreenL.Y += 20f;
			}
			if (bHasMedArmor)
			{
				DrawString("* Medium Armor", vScreenL, EvlatroColor.Cyan);
				vScreenL.Y += 20f;
			}
			if (bHasHeavyArmor)
			{
				DrawString("* Real Armor", vScreenL, EvlatroColor.Cyan);
				vScreenL.Y += 20f;
			}
			// When no full armor set is found, the heavy-armor call's mixed count decides between
			// "Mixed Armor Types" and "No Armor".
			if (!bHasLightArmor && !bHasMedArmor && !bHasHeavyArmor)
			{
				if (nMixedArmorTypesCount > 0)
				{
					DrawString("* Mixed Armor Types!", vScreenL, Color.Red);
				}else {
					DrawString("* No Armor!", vScreenL, Color.Red);
				}
				vScreenL.Y += 20f;
			}
			if (bShieldAndSword)
			{
				DrawString("* 1H Weapons + Shield", vScreenL, EvlatroColor.Cyan);
				vScreenL.Y += 20f;
			}
			if (bTwoHandWeapon)
			{
				DrawString("* 2H Axe, Hammer, or Sword", vScreenL, EvlatroColor.Cyan);
				vScreenL.Y += 20f;
			}
			if (bPolearmsEquipped)
			{
				DrawString("* Polearms", vScreenL, EvlatroColor.Cyan);
				vScreenL.Y += 20f;
			}
			if (bWizardStaffEquipped)
			{
				DrawString("* Wizard Staff", vScreenL, EvlatroColor.Cyan);
				vScreenL.Y += 20f;
			}
			if (bBowEquipped)
			{
				DrawString("* Bow", vScreenL, EvlatroColor.Cyan);
				vScreenL.Y += 20f;
			}
			if (bDualWieldWeaponEquipped)
			{
				DrawString("* Dual Wield", vScreenL, EvlatroColor.Cyan);
				vScreenL.Y += 20f;
			}

			// The fixed-position tooltip is only filled in keyboard mode, and only when a row is
			// highlighted.
			if (selectedPower != null && theInput.IsMouseHidden())
			{
				theGame.mainTooltip.bActive = true;
				theGame.mainTooltip.SetPayload(selectedPower);
				theGame.mainTooltip.strErrorString = strErrorString;
				theGame.mainTooltip.vScreenLoc = new Vector2(558f, 356f);
			}
			
			SetActiveFont(fontNyala18);
			spriteBatch.End();
		}
		public void DrawPowerSelectMenu2023()
		{

		}

		/// <summary>
		/// Dims the screen, then draws the character information panel at (64, 40) inside its own
		/// batch.
		/// </summary>
		public void DrawMainInGameMenu()
		{
			spriteBatch.Begin();

			spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));
			ui_DrawCharacterInformation(64, 40, false);
			SetActiveFont(fontNyala18);
			spriteBatch.End();
		}

		/// <summary>
		/// Draws the inventory as a 7-column grid inside a dark box with a parchment box on top.
		/// This method does not begin a batch itself.
		/// </summary>
		public void DrawItemGridInterface(bool bAsShop, int xCorner, int yCorner)
		{
			// Rows are the item count divided by 7, plus 2, with a maximum of 10. The box height
			// is 72*rows/32 + 2 in integer maths, capped at 20. For example, 20 items give 4 rows
			// and a height of 11, while 10 rows would give 24, which is capped to 20.
			int boxes = System.Math.Min(theGame.displayInventoryList.Count / 7 + 2, 10);
			int nDesiredHeightInBoxes = (72 * boxes / 32) + 2;
			if (nDesiredHeightInBoxes > 20) nDesiredHeightInBoxes = 20;
			// The shop layout takes 2 off the height, makes the dark box 4 boxes taller and moves
			// the grid 128 pixels down, so there is room above the grid.
			if (bAsShop)
			{
				nDesiredHeightInBoxes -= 2;
				DrawDarkBox(xCorner, yCorner, 17, nDesiredHeightInBoxes + 4);
				DrawParchmentBox(xCorner + 1 * 16, yCorner + 128, 16, nDesiredHeightInBoxes - 1);
				DrawInventoryGrid(xCorner + 32, yCorner + 128 + 10, 7,
					boxes, ref theGame.iSelectedInventoryItemIndex, false);

			}
			else
			{
				DrawDarkBox(xCorner, yCorner, 17, nDesiredHeightInBoxes);
				DrawParchmentBox(xCorner + 1 * 32, yCorner + 1 * 32, 15, nDesiredHeightInBoxes - 2);
				// The selected index is passed by ref, so the grid can change
				// theGame.iSelectedInventoryItemIndex directly.
				DrawInventoryGrid(xCorner + 32, yCorner + 1*32, 7, boxes, ref theGame.iSelectedInventoryItemIndex, false);
			}
		}
		public void DrawInventoryEquipmentDialogBox()
		{
			DrawSmallDialogBox(400, 200, 2, 0);
		}


		/// <summary>
		/// Dims the screen and draws the feedback page picked by ui_iFeedbackWindowPage. Any page
		/// number other than 0 or 1 draws only the dimming.
		/// </summary>
		public void DrawFeedbackWindow()
		{
			spriteBatch.Begin();
			spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));

			switch (ui_iFeedbackWindowPage)
			{
				case 0:
					ui_DrawFeedbackFirstPage();
					break;
				case 1:
					ui_DrawFeedbackSecondPage();
					break;
			}

			spriteBatch.End();
		}



		public void ui_DrawFeedbackFirstPage()
		{

			// dTotalGameSeconds times 6.28 makes the sine repeat about once a second. Scaled by 4,
			// this moves the selection sword up to 4 pixels either way.
			double dSin = System.Math.Sin(theGame.dTotalGameSeconds * 6.28);
			dmUIMouseFrameManager theFrames = theGame.theUIFrames;

			bUI_DrawShadow = true;
			bForceDropShadows = true;

			DrawParchmentBox(320, 50, 20, 8);
			DrawParchmentBox(320, 330, 20, 12);
			string titleText = "Dungeonmans needs your feedback!";
			string bodyText = "Alpha feedback is super important, every word of it gets read. Thank you! Please select whichever of " +
				"the following categories best fits your issue:";
			string choiceText = "I found something...";
			SetActiveFont(fontNyala48);
			currentLineDrawColor = Color.White;
			DrawString(titleText, new Vector2(336, 66), Color.White);
			SetActiveFont(fontNyala30);
			DrawWordWrappedString(bodyText, new Vector2(336, 140), 910);
			DrawString(choiceText, new Vector2(335, 346), Color.White);

			// Rows sit 32 pixels apart starting at y 400, so the last of the six is at 560. Each
			// row gets a click frame that is dropped when the game leaves the first feedback page.
			for (int i = 0; i < 6; i++)
			{
				int iY = 400 + i * 32;
				DrawString(ui_strFeedbackCategories[i], new Vector2(420, iY), Color.White);

				ui_mouseFrame aFrame = theFrames.AddClickFrame(420, iY, 600, 32, 2, "feedback_category_" + i.ToString(), dmUICallbacks.GameInFeedback0);

				// The active frame sets the selected type before the sword is drawn, so the sword
				// follows the mouse in the same frame.
				if (theGame.theInput.IsActiveFrame(aFrame)) ui_iSelectedFeedbackType = i;

				if (i == ui_iSelectedFeedbackType)
				{
					DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), 338 + (int)(4.0 * dSin), iY, 64, 20);
				}
			}

			// The font is set back to the 18-point default that the other UI draws in this class
			// also restore.
			SetActiveFont(fontNyala18);
		}

	}
}
