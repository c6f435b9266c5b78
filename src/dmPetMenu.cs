using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// The battlebird sheet: the hero's active pet with its name banner, health, stat leanings,
	/// breeding record and the powers it has unlocked. Opened with the pet menu key or a
	/// shift-click on the bird, closed with Close or the same key. The banner and power list are
	/// also drawn on a hatched egg's item card, inside the renderer's open sprite batch.
	/// </summary>
	public static class dmPetMenu
	{
		static dmPetBird currentBird;

		const int kBannerWidth = 320;
		const int kBannerHeight = 96;

		public static void Init()
		{
			currentBird = null;
		}

		public static void SetBird(dmPetBird bird)
		{
			currentBird = bird;
		}

		static void CloseMenu()
		{
			dmUtilities.theGame.bShowPetMenuMode = false;
			currentBird = null;
		}

		public static void HandleInput(List<ActionButton> actions)
		{
			// The bird may have left the world (dismissed, slain) while the sheet was open.
			if (currentBird == null || currentBird.bRemove)
			{
				CloseMenu();
				return;
			}
			if (actions.Contains(ActionButton.Close) || actions.Contains(ActionButton.OpenPetMenu) || actions.Contains(ActionButton.Enter))
			{
				dmAudio.PlayUIFX("ui_back_01");
				CloseMenu();
				actions.Clear();
			}
		}

		public static void Draw(wg2DRenderer tr)
		{
			if (currentBird == null)
			{
				return;
			}
			int width = 640;
			int height = 480;
			BirdStatInfo info = currentBird.GetStatInfo();
			tr.BeginCentredDarkBox(width, height, out int x, out int y);

			DrawBirdNameBanner(tr, new Vector2(x + 32, y + 24), true, currentBird.health, info, currentBird.sprite, currentBird.Name, currentBird.iLevel, true);

			tr.SetActiveFont(tr.fontNyala18);
			Vector2 vText = new Vector2(x + 48, y + 32 + kBannerHeight);
			tr.DrawString("Health: " + currentBird.health + " / " + currentBird.maxHealth, vText, Color.White);
			vText.Y += 24;
			tr.DrawString(dmPetBird.GetFriendlyStatDisplay(info.birdStats[(int)EBirdStatAxis.toughspeedy], "Tough", "Swift"), vText, Color.White);
			vText.Y += 24;
			tr.DrawString(dmPetBird.GetFriendlyStatDisplay(info.birdStats[(int)EBirdStatAxis.rangedmelee], "Ranged", "Melee"), vText, Color.White);
			vText.Y += 24;
			if (info.bWounded)
			{
				tr.DrawString("^1WOUNDED!^7 Professor Hatch at the Academy can heal this bird.", vText, Color.White);
				vText.Y += 24;
			}
			vText.Y += 12;

			DrawBirdPowerList(vText, tr, info, false);

			tr.DrawStringCentered("Close: back to the adventure", new Vector2(x + width / 2, y + height - 32), Color.Gray);
			tr.EndSpriteBatch();
		}

		/// <summary>
		/// The bird's portrait, name and level on a light banner; with bShowHealth its health, and
		/// with bShowRecord its generation and champion points. Draws into an open sprite batch.
		/// </summary>
		public static void DrawBirdNameBanner(wg2DRenderer tr, Vector2 vTopLeft, bool bShowHealth, int iHealth, BirdStatInfo info, dmSprite birdSprite, string strName, int iLevel, bool bShowRecord)
		{
			int xPos = (int)vTopLeft.X;
			int yPos = (int)vTopLeft.Y;
			tr.DrawLightBox(xPos, yPos, kBannerWidth / 32, kBannerHeight / 32);

			// The portrait sits on the left, scaled to fit the banner's height.
			int iPortrait = kBannerHeight - 16;
			float fScale = Math.Min(iPortrait / (float)Math.Max(1, birdSprite.Width), iPortrait / (float)Math.Max(1, birdSprite.Height));
			int iSpriteW = (int)(birdSprite.Width * fScale);
			int iSpriteH = (int)(birdSprite.Height * fScale);
			tr.DrawSpriteToScreenCoordinates(birdSprite, xPos + 8 + (iPortrait - iSpriteW) / 2, yPos + 8 + (iPortrait - iSpriteH), iSpriteW, iSpriteH, false);

			Vector2 vText = new Vector2(xPos + iPortrait + 24, yPos + 12);
			tr.SetActiveFont(tr.fontNyala24);
			tr.DrawString(string.IsNullOrEmpty(strName) ? "Battlebird" : strName, vText, Color.White);
			vText.Y += 28;
			tr.SetActiveFont(tr.fontNyala18);
			string strLine = "Level " + iLevel;
			if (bShowHealth)
			{
				strLine += "   Health " + iHealth;
			}
			tr.DrawString(strLine, vText, Color.White);
			if (bShowRecord && info != null)
			{
				vText.Y += 20;
				tr.DrawString("Generation " + info.generation + "   Champion points " + info.championPointsEarned, vText, Color.LightGray);
			}
		}

		/// <summary>
		/// The powers the bird has unlocked, one to a line. bCompact leaves out the heading.
		/// Draws into an open sprite batch.
		/// </summary>
		public static void DrawBirdPowerList(Vector2 vTopLeft, wg2DRenderer tr, BirdStatInfo info, bool bCompact)
		{
			tr.SetActiveFont(tr.fontNyala18);
			Vector2 vText = vTopLeft;
			if (!bCompact)
			{
				tr.DrawString("^3Powers^7", vText, Color.White);
				vText.Y += 22;
			}
			if (info == null || info.powersUnlockedArchetypes == null || info.powersUnlockedArchetypes.Count == 0)
			{
				tr.DrawString("No powers unlocked yet.", vText, Color.LightGray);
				return;
			}
			foreach (string strPower in info.powersUnlockedArchetypes)
			{
				dmSpecialPower power = dmUtilities.theGame.Debug_GetGenerationDataArchetype(strPower) as dmSpecialPower;
				string strPowerName = (power != null && !string.IsNullOrEmpty(power.GetHotbarableName())) ? power.GetHotbarableName() : strPower;
				tr.DrawString("- " + strPowerName, vText, Color.White);
				vText.Y += 20;
			}
		}
	}
}
