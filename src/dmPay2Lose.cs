using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Steamworks;

namespace DungeonMans
{
	/// <summary>
	/// Custom difficulty ("Pay 2 Lose"), sold as downloadable content. A hero chooses its settings
	/// when it is created: each setting is one EPay2LoseModifiers value (a chance, a percentage, a
	/// cap or an on/off switch) that the rest of the game reads through GetModifier. The settings
	/// stay with the hero (saved beside its save file) and, summed by their difficulty, give the
	/// brutality posted to the leaderboards.
	/// The settings on offer are read from Content/Pay2Lose/p2l_options.txt, one per line, tab
	/// separated: description, min, max, granularity, difficulty, modifier, header, section,
	/// checkbox, section description (see ParsedDataBlock). Sections become the menu's pages.
	/// Everything here is open only to players who own the content: IsPurchased asks Steam.
	/// </summary>
	public static class dmPay2Lose
	{
		public static AppId_t steamID_P2LDLC = new AppId_t(636410);

		static readonly int iModifierCount = Enum.GetValues(typeof(EPay2LoseModifiers)).Cast<int>().Max() + 1;
		public static int[] modifiers = new int[iModifierCount];

		const string kOptionsFile = "Content/Pay2Lose/p2l_options.txt";

		static bool bActiveForThisHero;
		static string strForcedEpitaph;
		static Dictionary<string, string> tagDictionary = new Dictionary<string, string>();

		// The settings on offer
		static List<ParsedDataBlock> optionBlocks = new List<ParsedDataBlock>();
		static List<P2L_PageHeading> pages = new List<P2L_PageHeading>();
		static List<ui_slider> sliders = new List<ui_slider>();

		// The menu
		static bool bMenuForHeroCreation;
		static int iSelectedPage;
		static int iSelectedRow;
		static string strDialogText;
		static bool bDialogIsError;
		static string strWeeklyChallengeLoaded;		// the week whose settings are in the sliders, if any

		#region Setup and state
		public static void Init()
		{
			optionBlocks.Clear();
			pages.Clear();
			if (File.Exists(kOptionsFile))
			{
				try
				{
					foreach (string line in File.ReadAllLines(kOptionsFile))
					{
						if (string.IsNullOrEmpty(line.Trim()) || line.TrimStart().StartsWith("#"))
						{
							continue;
						}
						string[] f = line.Split('\t');
						if (f.Length < 6)
						{
							continue;
						}
						Func<int, string> field = i => i < f.Length ? f[i].Trim() : "";
						optionBlocks.Add(new ParsedDataBlock(field(0), field(1), field(2), field(3), field(4), field(5), field(6), field(7), field(8), field(9)));
					}
				}
				catch (Exception e)
				{
					dmUtilities.theGame.ConsoleWarning("Custom difficulty settings could not be read: " + e.Message);
				}
			}

			foreach (ParsedDataBlock block in optionBlocks)
			{
				string strSection = string.IsNullOrEmpty(block.strSection) ? "Settings" : block.strSection;
				if (!pages.Exists(p => p.strPageID == strSection))
				{
					pages.Add(new P2L_PageHeading(strSection, block.strSectionDescription));
				}
			}

			sliders = optionBlocks.Select(b => new ui_slider(new Rectangle(), b.iMinValue, b.iMaxValue, b.iGranularity, 0, b.bOnlyCheckbox || (b.iMinValue <= 1 && b.iMaxValue == 1))).ToList();
			ZeroOutAllModifiers();
		}

		/// <summary>
		/// Owning the content is Steam's answer alone; with Steam not running it is never owned.
		/// </summary>
		public static bool IsPurchased()
		{
			try
			{
				return SteamApps.BIsDlcInstalled(steamID_P2LDLC);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool IsActiveForThisHero()
		{
			return bActiveForThisHero;
		}

		public static void SetIsActiveForThisHero(bool bActive)
		{
			bActiveForThisHero = bActive;
		}

		public static void ZeroOutAllModifiers()
		{
			for (int i = 0; i < modifiers.Length; i++)
			{
				modifiers[i] = 0;
			}
		}

		public static int GetModifier(EPay2LoseModifiers mod)
		{
			int idx = (int)mod;
			if (idx < 0 || idx >= modifiers.Length)
			{
				return 0;
			}
			return modifiers[idx];
		}

		static bool AnyModifierSet()
		{
			return modifiers.Any(m => m != 0);
		}

		/// <summary>
		/// Forgets everything about the hero that was played.
		/// </summary>
		public static void CleanUpOnQuitGame()
		{
			ZeroOutAllModifiers();
			bActiveForThisHero = false;
			strForcedEpitaph = null;
			tagDictionary.Clear();
			strWeeklyChallengeLoaded = null;
			bMenuForHeroCreation = false;
			dmUtilities.theGame.bPay2LoseMenuMode = false;
		}

		public static void PrepareForHeroCreation()
		{
			bMenuForHeroCreation = true;
			ZeroOutAllModifiers();
			bActiveForThisHero = false;
			strForcedEpitaph = null;
			tagDictionary.Clear();
			strWeeklyChallengeLoaded = null;
		}

		/// <summary>
		/// The new hero keeps the chosen settings: they are saved with it, its items take them on
		/// and, if it plays a weekly challenge, it is tagged with the week.
		/// </summary>
		public static void CommitP2LSettingsToNewHero(dmHero hero)
		{
			bMenuForHeroCreation = false;
			if (!bActiveForThisHero || !AnyModifierSet())
			{
				bActiveForThisHero = false;
				ZeroOutAllModifiers();
				return;
			}

			hero.strP2LWeeklyChallenge = strWeeklyChallengeLoaded ?? "";
			int iHungerMax = GetModifier(EPay2LoseModifiers.hunger_active);
			if (iHungerMax > 0)
			{
				hero.SetScriptVar_Old("tum_food", iHungerMax.ToString());
			}
			hero.P2L_OnSettingsCommit();
			WriteP2lSettingsToDisk();
		}

		/// <summary>
		/// A saved hero with settings is loading: start clean before its settings are read back.
		/// </summary>
		public static void OnLoadGame()
		{
			ZeroOutAllModifiers();
			strForcedEpitaph = null;
			tagDictionary.Clear();
			strWeeklyChallengeLoaded = null;
			bMenuForHeroCreation = false;
		}
		#endregion

		#region Settings on disk and as text
		static string GetSettingsFilePath()
		{
			dmGame theGame = dmUtilities.theGame;
			string strFolder = Path.Combine(dmUtilities.GetSaveDirectory(theGame.iSaveSlot), "worlds", theGame.strActiveWorldName ?? "", theGame.strPlayerName);
			return Path.Combine(strFolder, theGame.strPlayerName + "_p2l.txt");
		}

		static void WriteP2lSettingsToDisk()
		{
			try
			{
				string strPath = GetSettingsFilePath();
				Directory.CreateDirectory(Path.GetDirectoryName(strPath));
				List<string> lines = new List<string>();
				foreach (EPay2LoseModifiers mod in Enum.GetValues(typeof(EPay2LoseModifiers)))
				{
					if (GetModifier(mod) != 0)
					{
						lines.Add(mod.ToString() + "=" + GetModifier(mod));
					}
				}
				foreach (KeyValuePair<string, string> kvp in tagDictionary)
				{
					lines.Add("tag:" + kvp.Key + "=" + kvp.Value);
				}
				File.WriteAllLines(strPath, lines);
			}
			catch (Exception e)
			{
				dmUtilities.theGame.ConsoleWarning("Custom difficulty settings could not be saved: " + e.Message);
			}
		}

		public static void ReadP2lSettingsFromDisk()
		{
			string strPath = GetSettingsFilePath();
			if (!File.Exists(strPath))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(strPath))
			{
				int iEquals = line.IndexOf('=');
				if (iEquals <= 0)
				{
					continue;
				}
				string key = line.Substring(0, iEquals);
				string value = line.Substring(iEquals + 1);
				if (key.StartsWith("tag:"))
				{
					tagDictionary[key.Substring(4)] = value;
					continue;
				}
				EPay2LoseModifiers mod;
				if (Enum.TryParse(key, out mod))
				{
					modifiers[(int)mod] = dmUtilities.GetIntValue(value);
				}
			}
		}

		/// <summary>
		/// The chosen settings as "modifier=value" pairs joined by ';' (only those not zero), the
		/// form the options server takes and hands back.
		/// </summary>
		public static string GetCurrentSettingsAsString()
		{
			List<string> pairs = new List<string>();
			foreach (EPay2LoseModifiers mod in Enum.GetValues(typeof(EPay2LoseModifiers)))
			{
				int iValue = GetModifier(mod);
				if (iValue != 0)
				{
					pairs.Add(mod.ToString() + "=" + iValue);
				}
			}
			return string.Join(";", pairs.ToArray());
		}

		/// <summary>
		/// Eight hex digits naming the settings (a hash of them), posted with leaderboard scores
		/// so equal settings can be compared. bIncludeWeeklyChallenge mixes in the hero's
		/// challenge week. Empty when nothing is set.
		/// </summary>
		public static string GetSettingsCode(bool bIncludeWeeklyChallenge = false)
		{
			string strSettings = GetCurrentSettingsAsString();
			if (string.IsNullOrEmpty(strSettings))
			{
				return "";
			}
			if (bIncludeWeeklyChallenge)
			{
				dmHero hero = dmUtilities.theGame.dungeonMans;
				if (hero != null && !string.IsNullOrEmpty(hero.strP2LWeeklyChallenge))
				{
					strSettings += "|" + hero.strP2LWeeklyChallenge;
				}
			}
			// FNV-1a, 32 bits
			uint hash = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes(strSettings))
			{
				hash ^= b;
				hash *= 16777619;
			}
			return hash.ToString("X8");
		}

		/// <summary>
		/// Difficulty of every setting taken, each counted once per step above its lowest value.
		/// </summary>
		public static int GetCurrentBrutality()
		{
			int iBrutality = 0;
			foreach (ParsedDataBlock block in optionBlocks)
			{
				int iValue = GetModifier(block.modifier);
				if (iValue == 0)
				{
					continue;
				}
				int iSteps = 1 + Math.Max(0, (iValue - Math.Max(1, block.iMinValue)) / Math.Max(1, block.iGranularity));
				iBrutality += dmUtilities.GetIntValue(block.strDifficulty) * iSteps;
			}
			return iBrutality;
		}

		/// <summary>
		/// The options server's answer to a weekly-challenge request: the week's settings in the
		/// GetCurrentSettingsAsString form. They go into the menu, and a hero made with them is
		/// tagged with this week.
		/// </summary>
		public static void HandleDownloadedOptionsResult(string strResult)
		{
			if (string.IsNullOrEmpty(strResult) || strResult.IndexOf('=') < 0)
			{
				SetDialogErrorState("^1Error:^7 The server had no challenge for this week.");
				return;
			}
			int[] newValues = new int[modifiers.Length];
			foreach (string pair in strResult.Trim().Split(';'))
			{
				int iEquals = pair.IndexOf('=');
				if (iEquals <= 0)
				{
					continue;
				}
				EPay2LoseModifiers mod;
				if (Enum.TryParse(pair.Substring(0, iEquals).Trim(), out mod))
				{
					newValues[(int)mod] = dmUtilities.GetIntValue(pair.Substring(iEquals + 1).Trim());
				}
			}
			for (int i = 0; i < optionBlocks.Count; i++)
			{
				sliders[i].SetValue(newValues[(int)optionBlocks[i].modifier]);
			}
			strWeeklyChallengeLoaded = dmUtilities.theGame.GetWeekAndYearStringFromTodaysDate();
			strDialogText = "This week's challenge is loaded. Begin the adventure to take it on!";
			bDialogIsError = false;
		}

		public static void SetDialogErrorState(string strError)
		{
			strDialogText = strError;
			bDialogIsError = true;
		}
		#endregion

		#region Per-hero odds and ends
		/// <summary>
		/// A death caused by a setting writes its own epitaph. The first one stands unless
		/// bOverwrite is set.
		/// </summary>
		public static void SetForcedEpitaph(string strEpitaph, bool bOverwrite = false)
		{
			if (bOverwrite || string.IsNullOrEmpty(strForcedEpitaph))
			{
				strForcedEpitaph = strEpitaph;
			}
		}

		public static string GetForcedEpitaph()
		{
			return strForcedEpitaph;
		}

		public static void AddStringToTagDictionary(string strKey, string strValue)
		{
			tagDictionary[strKey] = strValue;
		}

		public static string GetStringFromTagDictionary(string strKey)
		{
			string strValue;
			tagDictionary.TryGetValue(strKey, out strValue);
			return strValue;
		}

		/// <summary>
		/// With hunger on, the hero is mad hungry once its tum is empty.
		/// </summary>
		public static bool IsMadHungry()
		{
			dmHero hero = dmUtilities.theGame.dungeonMans;
			if (hero == null || GetModifier(EPay2LoseModifiers.hunger_active) <= 0)
			{
				return false;
			}
			return dmUtilities.GetIntValue(hero.GetScriptVar("tum_food")) <= 0;
		}

		public static void Update()
		{
			dmGame theGame = dmUtilities.theGame;
			if (theGame.bPay2LoseMenuMode && bMenuForHeroCreation)
			{
				// Sliders of the page shown follow the mouse.
				for (int i = 0; i < optionBlocks.Count; i++)
				{
					if (IsOnSelectedPage(i))
					{
						sliders[i].Update();
					}
				}
			}
		}

		/// <summary>
		/// Once per game turn: with hunger on, the tum empties by one; the hero turns mad hungry
		/// when it runs out and calms down once it has eaten.
		/// </summary>
		public static void EndOfTurnUpdate()
		{
			dmHero hero = dmUtilities.theGame.dungeonMans;
			if (!bActiveForThisHero || hero == null)
			{
				return;
			}
			int iHungerMax = GetModifier(EPay2LoseModifiers.hunger_active);
			if (iHungerMax <= 0)
			{
				return;
			}
			int iFood = dmUtilities.GetIntValue(hero.GetScriptVar("tum_food"));
			bool bWasHungry = hero.HasStatusEffect("p2l_mad_hungry");
			if (iFood > 0)
			{
				iFood--;
				hero.SetScriptVar_Old("tum_food", iFood.ToString());
			}
			if (iFood <= 0 && !bWasHungry)
			{
				hero.OnHungerStateChange(true);
			}
			else if (iFood > 0 && bWasHungry)
			{
				hero.OnHungerStateChange(false);
			}
		}

		public static void ShowNotActiveForThisHeroDialog()
		{
			ShowHeroDialog("Custom difficulty settings are chosen when a hero is created. This hero set out without them.");
		}

		public static void ShowShillDalog()
		{
			ShowHeroDialog("Custom difficulty settings let you choose exactly how hard your next hero's adventure will be. They come with the Pay 2 Lose content, which this copy doesn't have.", new string[] { "Take me to the store!", "Not now." }, HeroDialogReason.P2L_ShillDialog);
		}

		static void ShowHeroDialog(string strText, string[] strResponses = null, HeroDialogReason reason = HeroDialogReason.HERODR_JustADialog)
		{
			dmGame theGame = dmUtilities.theGame;
			if (theGame.dungeonMans == null)
			{
				return;
			}
			dmDialogBox dBox = new dmDialogBox(theGame.dungeonMans, strText, strResponses ?? new string[] { "Ok!" });
			theGame.dungeonMans.dialogReason = reason;
			theGame.SpawnDialog(dBox, 0f);
		}
		#endregion

		#region Menu
		public static void OpenMenu()
		{
			dmGame theGame = dmUtilities.theGame;
			theGame.bPay2LoseMenuMode = true;
			iSelectedPage = 0;
			iSelectedRow = 0;
			strDialogText = null;
			for (int i = 0; i < optionBlocks.Count; i++)
			{
				sliders[i].SetValue(GetModifier(optionBlocks[i].modifier));
				sliders[i].bLocked = !bMenuForHeroCreation;
			}
		}

		static void CloseMenu()
		{
			dmUtilities.theGame.bPay2LoseMenuMode = false;
		}

		static bool IsOnSelectedPage(int iOption)
		{
			if (pages.Count == 0)
			{
				return false;
			}
			string strSection = string.IsNullOrEmpty(optionBlocks[iOption].strSection) ? "Settings" : optionBlocks[iOption].strSection;
			return strSection == pages[iSelectedPage].strPageID;
		}

		static List<int> GetOptionsOnPage()
		{
			List<int> list = new List<int>();
			for (int i = 0; i < optionBlocks.Count; i++)
			{
				if (IsOnSelectedPage(i))
				{
					list.Add(i);
				}
			}
			return list;
		}

		// Rows: the page row, the page's options, then (when creating a hero) the weekly challenge
		// and begin rows, or (in play) the close row.
		static int GetRowCount()
		{
			return 1 + GetOptionsOnPage().Count + (bMenuForHeroCreation ? 2 : 1);
		}

		static void ApplySlidersToModifiers()
		{
			ZeroOutAllModifiers();
			for (int i = 0; i < optionBlocks.Count; i++)
			{
				modifiers[(int)optionBlocks[i].modifier] = sliders[i].iValue;
			}
		}

		static void BeginAdventure()
		{
			dmGame theGame = dmUtilities.theGame;
			ApplySlidersToModifiers();
			bActiveForThisHero = AnyModifierSet();
			CloseMenu();
			dmAudio.PlayFX("p2l_choice", 0);
			theGame.mainMenu.eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_OfferPay2Lose;
			theGame.OnClick_ConfirmCharacterFromMainMenu();
		}

		static void CancelMenu()
		{
			dmGame theGame = dmUtilities.theGame;
			CloseMenu();
			dmAudio.PlayUIFX("ui_back_01");
			if (bMenuForHeroCreation)
			{
				// Back to the offer: the hero is not made yet.
				ZeroOutAllModifiers();
				strWeeklyChallengeLoaded = null;
				theGame.mainMenu.eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_OfferPay2Lose;
			}
		}

		public static void HandleInput(List<ActionButton> actions)
		{
			dmGame theGame = dmUtilities.theGame;
			if (!theGame.bPay2LoseMenuMode)
			{
				return;
			}

			// A message box takes the next confirm or close.
			if (strDialogText != null)
			{
				if (actions.Contains(ActionButton.Enter) || actions.Contains(ActionButton.Select) || actions.Contains(ActionButton.Close))
				{
					strDialogText = null;
					actions.Clear();
				}
				return;
			}

			if (actions.Contains(ActionButton.Close))
			{
				CancelMenu();
				actions.Clear();
				return;
			}

			int iRows = GetRowCount();
			if (actions.Contains(ActionButton.Down))
			{
				iSelectedRow = (iSelectedRow + 1) % iRows;
				dmAudio.PlayUIFX("ui_click_01");
			}
			else if (actions.Contains(ActionButton.Up))
			{
				iSelectedRow = (iSelectedRow + iRows - 1) % iRows;
				dmAudio.PlayUIFX("ui_click_01");
			}

			int iStep = actions.Contains(ActionButton.Left) ? -1 : (actions.Contains(ActionButton.Right) ? 1 : 0);
			bool bConfirm = actions.Contains(ActionButton.Enter) || actions.Contains(ActionButton.Select);
			List<int> options = GetOptionsOnPage();

			if (iSelectedRow == 0)
			{
				if (iStep != 0 && pages.Count > 0)
				{
					iSelectedPage = (iSelectedPage + iStep + pages.Count) % pages.Count;
					dmAudio.PlayUIFX("ui_click_02");
				}
			}
			else if (iSelectedRow <= options.Count)
			{
				ui_slider slider = sliders[options[iSelectedRow - 1]];
				if (slider.bLocked)
				{
					if (iStep != 0 || bConfirm)
					{
						dmAudio.PlayUIFX("ui_failure");
					}
				}
				else if (iStep != 0)
				{
					slider.ChangeValue(iStep);
					dmAudio.PlayUIFX(iStep > 0 ? "ui_increase_01" : "ui_decrease_01");
				}
				else if (bConfirm && slider.bCheckbox)
				{
					slider.ChangeValue(1);
					dmAudio.PlayUIFX("ui_click_02");
				}
			}
			else if (bConfirm)
			{
				int iExtra = iSelectedRow - options.Count - 1;
				if (!bMenuForHeroCreation)
				{
					CloseMenu();
					dmAudio.PlayUIFX("ui_back_01");
				}
				else if (iExtra == 0)
				{
					dmAudio.PlayUIFX("ui_confirm");
					theGame.RequestP2l(theGame.GetWeekAndYearStringFromTodaysDate());
				}
				else
				{
					BeginAdventure();
				}
			}

			if (iStep != 0 || bConfirm)
			{
				actions.Clear();
			}
		}

		/// <summary>
		/// Brutality of the values in the menu (the sliders), before they are committed.
		/// </summary>
		static int GetMenuBrutality()
		{
			int[] saved = (int[])modifiers.Clone();
			if (bMenuForHeroCreation)
			{
				ApplySlidersToModifiers();
			}
			int iBrutality = GetCurrentBrutality();
			Array.Copy(saved, modifiers, modifiers.Length);
			return iBrutality;
		}

		public static void Draw(wg2DRenderer tr)
		{
			int width = Math.Min(1152, (int)tr.fWindowXSize - 64);
			int height = Math.Min(672, (int)tr.fWindowYSize - 64);
			Color selectedColor = tr.GetLegendaryTextColor(Color.White);

			tr.BeginCentredDarkBox(width, height, out int x, out int y);

			dmSprite logo = tr.GetSpriteByName("p2l_logo_text");
			tr.DrawSpriteToScreenCoordinates(logo, x + width / 2 - logo.Width / 2, y + 8, logo.Width, logo.Height, false);
			int rowY = y + 16 + logo.Height;

			if (pages.Count == 0)
			{
				tr.SetActiveFont(tr.fontNyala24);
				tr.DrawStringCentered("No custom difficulty settings are installed.", new Vector2(x + width / 2, rowY + 64), Color.LightGray);
			}
			else
			{
				// The page row
				P2L_PageHeading page = pages[iSelectedPage];
				tr.SetActiveFont(tr.fontNyala30);
				tr.DrawStringCentered("<  " + page.strDisplayName + "  >", new Vector2(x + width / 2, rowY + 16), iSelectedRow == 0 ? selectedColor : Color.White);
				rowY += 40;
				tr.SetActiveFont(tr.fontNyala18);
				if (!string.IsNullOrEmpty(page.strDescription))
				{
					int iLines = tr.DrawWordWrappedString(page.strDescription, new Vector2(x + 48, rowY), x + width - 48);
					rowY += 22 * Math.Max(1, iLines);
				}
				rowY += 8;

				// The page's settings
				List<int> options = GetOptionsOnPage();
				string strLastHeader = null;
				for (int r = 0; r < options.Count; r++)
				{
					ParsedDataBlock block = optionBlocks[options[r]];
					ui_slider slider = sliders[options[r]];
					if (!string.IsNullOrEmpty(block.strHeader) && block.strHeader != strLastHeader)
					{
						tr.DrawString("^3" + block.strHeader + "^7", new Vector2(x + 48, rowY), Color.White);
						rowY += 26;
						strLastHeader = block.strHeader;
					}
					bool bSelected = iSelectedRow == r + 1;
					tr.DrawString((bSelected ? "> " : "  ") + block.strDescription, new Vector2(x + 48, rowY), bSelected ? selectedColor : Color.White);
					slider.rectPosition = new Rectangle(x + width - 400, rowY, slider.bCheckbox ? 32 : 256, 24);
					slider.Draw(tr);
					if (!slider.bCheckbox)
					{
						tr.DrawString(slider.iValue.ToString(), new Vector2(x + width - 128, rowY), Color.White);
					}
					rowY += 30;
				}
			}

			// Closing rows
			{
				List<int> options = GetOptionsOnPage();
				rowY = Math.Max(rowY + 16, y + height - 150);
				tr.SetActiveFont(tr.fontNyala24);
				tr.DrawString("Brutality: " + GetMenuBrutality(), new Vector2(x + 48, rowY), Color.OrangeRed);
				rowY += 40;
				int iFirstExtraRow = options.Count + 1;
				if (bMenuForHeroCreation)
				{
					tr.DrawString((iSelectedRow == iFirstExtraRow ? "> " : "  ") + "Load this week's challenge", new Vector2(x + 48, rowY), iSelectedRow == iFirstExtraRow ? selectedColor : Color.White);
					tr.DrawString((iSelectedRow == iFirstExtraRow + 1 ? "> " : "  ") + "Begin the adventure!", new Vector2(x + width / 2, rowY), iSelectedRow == iFirstExtraRow + 1 ? selectedColor : Color.White);
				}
				else
				{
					tr.DrawString((iSelectedRow == iFirstExtraRow ? "> " : "  ") + "Close", new Vector2(x + 48, rowY), iSelectedRow == iFirstExtraRow ? selectedColor : Color.White);
				}
			}

			if (strDialogText != null)
			{
				Rectangle box = new Rectangle((int)tr.fWindowXSize / 2 - 320, (int)tr.fWindowYSize / 2 - 96, 640, 192);
				tr.DrawLightBox(box.X, box.Y, box.Width / 32, box.Height / 32);
				tr.SetActiveFont(tr.fontNyala24);
				tr.DrawWordWrappedString(strDialogText, new Vector2(box.X + 32, box.Y + 32), box.Right - 32);
				tr.DrawStringCentered(bDialogIsError ? "^1Ok^7" : "Ok", new Vector2(box.Center.X, box.Bottom - 36), Color.White);
			}

			tr.EndSpriteBatch();
		}
		#endregion
	}
}
