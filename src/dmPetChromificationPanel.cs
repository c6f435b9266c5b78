using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// The chicken chromafication device's paint panel (bShowPetChromificationMode). It paints the
	/// bird of the egg the hero carries: chromafication on or off, the top and bottom coat colours
	/// (any chroma unlocked so far, or the coat's own colour) and the sheen on each coat. Up and
	/// Down pick a line, Left and Right change it, Enter toggles, Close leaves. The egg keeps the
	/// paint, and a bird out in the world takes it at once.
	/// </summary>
	public static class dmPetChromificationPanel
	{
		enum EPaintLine { chromafication, top_coat, bottom_coat, top_sheen, bottom_sheen, count }

		static int iSelectedLine;

		public static void Init()
		{
			iSelectedLine = 0;
		}

		static dmBirdEgg GetEgg()
		{
			dmHero hero = dmUtilities.theGame.dungeonMans;
			return hero != null ? hero.GetItemForSlot(ESlot.ES_BirdEggPocket) as dmBirdEgg : null;
		}

		public static void OnDeviceUsedByPlayer()
		{
			if (GetEgg() == null)
			{
				dmUtilities.theGame.AddStringToLog("The Chromafication Device whirs expectantly. It needs a ^3bird egg^7 in your egg pocket.");
				dmAudio.PlayUIFX("ui_failure");
				return;
			}
			OpenMenu();
		}

		public static void OpenMenu()
		{
			dmGame game = dmUtilities.theGame;
			game.TurnOffAllDialogModes();
			game.bShowPetChromificationMode = true;
			iSelectedLine = 0;
			dmAudio.PlayUIFX("open_dialog");
		}

		static void CloseMenu()
		{
			dmUtilities.theGame.bShowPetChromificationMode = false;
		}

		/// <summary>
		/// The next coat colour from iColor in direction iStep that may be used: an unlocked chroma,
		/// or the coat's current one.
		/// </summary>
		static int StepCoat(int iColor, int iStep)
		{
			const int kMax = (int)ChromaMaterial.num_chroma;
			int idx = iColor;
			for (int i = 0; i < kMax; i++)
			{
				idx = ((idx + iStep) % kMax + kMax) % kMax;
				if (dmGazetteer.IsChromaUnlocked(idx))
				{
					return idx;
				}
			}
			return iColor;
		}

		public static void HandleInput(List<ActionButton> actions)
		{
			dmBirdEgg egg = GetEgg();
			if (egg == null || actions.Contains(ActionButton.Close))
			{
				dmAudio.PlayUIFX("ui_back_01");
				CloseMenu();
				actions.Clear();
				return;
			}

			int iLines = (int)EPaintLine.count;
			if (actions.Contains(ActionButton.Up))
			{
				iSelectedLine = (iSelectedLine + iLines - 1) % iLines;
			}
			if (actions.Contains(ActionButton.Down))
			{
				iSelectedLine = (iSelectedLine + 1) % iLines;
			}

			int iStep = actions.Contains(ActionButton.Left) ? -1 : (actions.Contains(ActionButton.Right) ? 1 : 0);
			bool bToggle = actions.Contains(ActionButton.Enter) || iStep != 0;
			bool bChanged = false;
			switch ((EPaintLine)iSelectedLine)
			{
				case EPaintLine.chromafication:
					if (bToggle) { egg.SetChromaEnabled(!egg.IsChromaEnabled()); bChanged = true; }
					break;
				case EPaintLine.top_coat:
					if (iStep != 0) { egg.SetChromaTopCoat(StepCoat(egg.GetChromaTopCoat(), iStep)); bChanged = true; }
					break;
				case EPaintLine.bottom_coat:
					if (iStep != 0) { egg.SetChromaBottomCoat(StepCoat(egg.GetChromaBottomCoat(), iStep)); bChanged = true; }
					break;
				case EPaintLine.top_sheen:
					if (bToggle) { egg.ToggleTopSheen(); bChanged = true; }
					break;
				case EPaintLine.bottom_sheen:
					if (bToggle) { egg.ToggleBottomSheen(); bChanged = true; }
					break;
			}

			if (bChanged)
			{
				dmAudio.PlayUIFX("ui_click_02");
				dmPetBird pet = dmUtilities.theGame.dungeonMans.GetActivePet();
				if (pet != null)
				{
					egg.CopyChromaValues(pet.GetStatInfo());
				}
			}
		}

		/// <summary>
		/// Losing the egg (dropped, swapped, hero gone) closes the panel.
		/// </summary>
		public static void Update()
		{
			if (GetEgg() == null)
			{
				CloseMenu();
			}
		}

		public static void Draw(wg2DRenderer tr)
		{
			dmBirdEgg egg = GetEgg();
			if (egg == null)
			{
				return;
			}
			int width = 576;
			int height = 384;
			tr.BeginCentredDarkBox(width, height, out int x, out int y);

			tr.SetActiveFont(tr.fontNyala30);
			tr.DrawStringCentered("Chromafication", new Vector2(x + width / 2, y + 32), Color.White);
			tr.DrawSpriteToScreenCoordinates(egg.GetSpriteForItemCard(), x + 32, y + 32, 64, 64, false);
			tr.SetActiveFont(tr.fontNyala18);

			string[] strLines = new string[(int)EPaintLine.count];
			strLines[(int)EPaintLine.chromafication] = "Chromafication: " + (egg.IsChromaEnabled() ? "On" : "Off");
			strLines[(int)EPaintLine.top_coat] = "Top coat: < colour " + egg.GetChromaTopCoat() + " >";
			strLines[(int)EPaintLine.bottom_coat] = "Bottom coat: < colour " + egg.GetChromaBottomCoat() + " >";
			strLines[(int)EPaintLine.top_sheen] = "Top coat sheen: " + (egg.GetTopSheen() ? "On" : "Off");
			strLines[(int)EPaintLine.bottom_sheen] = "Bottom coat sheen: " + (egg.GetBottomSheen() ? "On" : "Off");

			Vector2 vText = new Vector2(x + 64, y + 112);
			for (int i = 0; i < strLines.Length; i++)
			{
				if (i == iSelectedLine)
				{
					tr.DrawSpriteToScreenCoordinates(tr.GetSpriteByName("ui_sword"), x + 24, (int)vText.Y, 32, 16);
				}
				tr.DrawString(strLines[i], vText, i == iSelectedLine ? EvlatroColor.Cyan : Color.White);
				// Each coat shows a swatch of its colour.
				if (i == (int)EPaintLine.top_coat || i == (int)EPaintLine.bottom_coat)
				{
					int iColor = i == (int)EPaintLine.top_coat ? egg.GetChromaTopCoat() : egg.GetChromaBottomCoat();
					tr.DrawDebugTexture(new Rectangle(x + width - 96, (int)vText.Y, 48, 20), dmUtilities.GetPetChromaColor(iColor).color);
				}
				vText.Y += 36;
			}

			tr.DrawStringCentered("Up/Down: choose   Left/Right: change   Close: done", new Vector2(x + width / 2, y + height - 40), Color.Gray);
			tr.EndSpriteBatch();
		}
	}
}
