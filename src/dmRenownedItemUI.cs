using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// The renown rank-up screen (bRenownItemUIMode). An item whose renown fills up is queued;
	/// when the hero is free to act the screen opens for it, offers up to three renown boons, and
	/// the chosen one is granted as the item ranks up. Up and Down pick a boon, Enter takes it,
	/// Close puts the rank-up off until the item next gains renown.
	/// </summary>
	public static class dmRenownedItemUI
	{
		const int kBoonsOffered = 3;

		static List<dmEquippable> rankUpQueue = new List<dmEquippable>();
		static dmEquippable currentItem;
		static List<dmRenownedItemBoon> offeredBoons = new List<dmRenownedItemBoon>();
		static int iSelectedBoon;

		public static void Init()
		{
			Clear();
		}

		public static void Clear()
		{
			rankUpQueue.Clear();
			offeredBoons.Clear();
			currentItem = null;
			iSelectedBoon = 0;
			dmUtilities.theGame.bRenownItemUIMode = false;
		}

		public static void AddItemToRankUpQueue(dmEquippable item)
		{
			if (item != null && item != currentItem && !rankUpQueue.Contains(item))
			{
				rankUpQueue.Add(item);
			}
		}

		/// <summary>
		/// Opens the screen for the next queued item once the hero is waiting to act and no
		/// dialog or menu is up.
		/// </summary>
		public static void Update()
		{
			dmGame game = dmUtilities.theGame;
			if (game.bRenownItemUIMode || rankUpQueue.Count == 0 || game.bShowMainMenu || game.dungeonMans == null)
			{
				return;
			}
			if (game.bDialogBoxMode || game.bGameMenuIsOpen || game.bSongAndDanceMode || game.gamePhase != GameTurnPhase.WaitForHeroAction)
			{
				return;
			}

			currentItem = rankUpQueue[0];
			rankUpQueue.RemoveAt(0);
			if (!currentItem.ReadyToRankUpRenown())
			{
				currentItem = null;
				return;
			}

			// Up to three different boons, picked at random.
			List<dmRenownedItemBoon> allBoons = game.EnumerateAllGeneratorData<dmRenownedItemBoon>().Where(b => b != null).ToList();
			offeredBoons.Clear();
			while (offeredBoons.Count < kBoonsOffered && allBoons.Count > 0)
			{
				int idx = dmUtilities.RandomInt() % allBoons.Count;
				offeredBoons.Add(allBoons[idx]);
				allBoons.RemoveAt(idx);
			}
			iSelectedBoon = 0;
			game.bRenownItemUIMode = true;
			dmAudio.PlayUIFX("ui_confirm_big");
		}

		static void CloseMenu()
		{
			currentItem = null;
			offeredBoons.Clear();
			dmUtilities.theGame.bRenownItemUIMode = false;
		}

		public static void HandleInput(List<ActionButton> actions)
		{
			dmGame game = dmUtilities.theGame;
			if (currentItem == null)
			{
				CloseMenu();
				return;
			}
			if (actions.Contains(ActionButton.Close))
			{
				dmAudio.PlayUIFX("ui_back_01");
				CloseMenu();
				actions.Clear();
				return;
			}
			if (offeredBoons.Count > 0)
			{
				if (actions.Contains(ActionButton.Up))
				{
					iSelectedBoon = (iSelectedBoon + offeredBoons.Count - 1) % offeredBoons.Count;
				}
				if (actions.Contains(ActionButton.Down))
				{
					iSelectedBoon = (iSelectedBoon + 1) % offeredBoons.Count;
				}
			}
			if (actions.Contains(ActionButton.Enter))
			{
				string strBoon = null;
				if (offeredBoons.Count > 0)
				{
					dmRenownedItemBoon boon = offeredBoons[iSelectedBoon];
					strBoon = currentItem.GetDescriptionForBoonWhenAppliedToThisItem(boon);
					currentItem.GrantRenownBoonToItem(boon.ArchetypeName);
				}
				currentItem.RenownRankUp();
				game.AddStringToLog(currentItem.GetName() + " rises to renown rank ^R" + currentItem.RenownRank + "^7!" + (strBoon != null ? " " + strBoon : ""));
				dmAudio.PlayFX("cosmic_upgrade");
				CloseMenu();
				actions.Clear();
			}
		}

		public static void Draw(wg2DRenderer tr)
		{
			if (currentItem == null)
			{
				return;
			}
			int width = 704;
			int height = 448;
			tr.BeginCentredDarkBox(width, height, out int x, out int y);

			tr.DrawSpriteToScreenCoordinates(currentItem.sprite, x + 32, y + 32, 64, 64, false);
			tr.SetActiveFont(tr.fontNyala30);
			tr.DrawString(currentItem.GetName(), new Vector2(x + 112, y + 32), Color.White);
			tr.SetActiveFont(tr.fontNyala18);
			tr.DrawString("^RRenown rank " + currentItem.RenownRank + " -> " + (currentItem.RenownRank + 1) + "^7", new Vector2(x + 112, y + 72), Color.White);

			Vector2 vText = new Vector2(x + 64, y + 128);
			if (offeredBoons.Count == 0)
			{
				tr.DrawString("Its renown grows, but no boon answers the call.", vText, Color.LightGray);
			}
			else
			{
				tr.DrawString("Choose a boon:", vText, Color.White);
				vText.Y += 32;
				for (int i = 0; i < offeredBoons.Count; i++)
				{
					Color c = i == iSelectedBoon ? EvlatroColor.Cyan : Color.White;
					if (i == iSelectedBoon)
					{
						tr.DrawSpriteToScreenCoordinates(tr.GetSpriteByName("ui_sword"), x + 24, (int)vText.Y, 32, 16);
					}
					tr.DrawString(currentItem.GetDescriptionForBoonWhenAppliedToThisItem(offeredBoons[i]), vText, c);
					vText.Y += 32;
				}
			}

			tr.DrawStringCentered("Enter: rank up    Close: later", new Vector2(x + width / 2, y + height - 40), Color.Gray);
			tr.EndSpriteBatch();
		}
	}
}
