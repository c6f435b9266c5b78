using System;
using System.Collections.Generic;

namespace DungeonMans
{
	/// <summary>
	/// The combat powers sheet (bSelectPowerMode): the hero's powers, those usable with the
	/// current gear first, drawn by the renderer's power select menu. Up and Down pick a power
	/// (the game's iListBoxIndex), Enter uses it, the number keys (with Ctrl, Shift or Alt for the
	/// other bars) put it on a hotbar slot, Close or the powers key shuts the sheet.
	/// </summary>
	public static class dmSkillsAndPowersMenu2023
	{
		public static void Init()
		{
			dmUtilities.theGame.iListBoxIndex = 0;
		}

		public static void OpenMenu()
		{
			dmGame game = dmUtilities.theGame;
			game.bSelectPowerMode = true;
			game.bGameMenuIsOpen = true;
			game.iListBoxIndex = 0;
			dmAudio.PlayUIFX("open_dialog");
		}

		public static void CloseMenu()
		{
			dmGame game = dmUtilities.theGame;
			game.bSelectPowerMode = false;
			game.bGameMenuIsOpen = false;
			game.mainTooltip.bActive = false;
			game.theInput.ClearQueuedMovement();
		}

		/// <summary>
		/// The list as the sheet shows it: usable powers, then the hero's other visible powers.
		/// </summary>
		static List<dmSpecialPower> GetListedPowers(dmHero hero)
		{
			List<dmSpecialPower> powers = hero.GetUsablePowers();
			foreach (dmSpecialPower power in hero.specialPowers)
			{
				if (power != null && !powers.Contains(power))
				{
					powers.Add(power);
				}
			}
			powers.RemoveAll(p => p.bHideFromLists);
			return powers;
		}

		public static void HandleInput(List<ActionButton> actions)
		{
			dmGame game = dmUtilities.theGame;
			if (actions.Contains(ActionButton.Close) || actions.Contains(ActionButton.ShowUsablePowers))
			{
				dmAudio.PlayUIFX("ui_back_01");
				CloseMenu();
				actions.Clear();
				return;
			}

			List<dmSpecialPower> powers = GetListedPowers(game.dungeonMans);
			if (powers.Count == 0)
			{
				return;
			}

			if (actions.Contains(ActionButton.Up))
			{
				game.iListBoxIndex--;
			}
			if (actions.Contains(ActionButton.Down))
			{
				game.iListBoxIndex++;
			}
			// The selection wraps around at both ends.
			if (game.iListBoxIndex < 0)
			{
				game.iListBoxIndex = powers.Count - 1;
			}
			if (game.iListBoxIndex >= powers.Count)
			{
				game.iListBoxIndex = 0;
			}
			dmSpecialPower shownPower = powers[game.iListBoxIndex];

			if (actions.Contains(ActionButton.Enter))
			{
				// The sheet stays open only when the power could not be used.
				if (game.TryUsingHeroPower(shownPower))
				{
					CloseMenu();
				}
				return;
			}

			// Number keys 1 to 0 bind the power to that slot; Ctrl, Shift and Alt pick the
			// second, third and fourth bar (+10, +20, +30), as on the hotbars themselves.
			int number = 1;
			for (ActionButton hotkey = ActionButton.RecordSlot1; (int)hotkey <= 52; ++hotkey)
			{
				if (actions.Contains(hotkey))
				{
					int iHotbarButton = number;
					if (game.theInput.bCtrlIsDown)
					{
						iHotbarButton += 10;
					}
					else if (game.theInput.bShiftIsDown)
					{
						iHotbarButton += 20;
					}
					else if (game.theInput.bAltIsDown)
					{
						iHotbarButton += 30;
					}
					dmGazetteer.SetPowerHotkey(iHotbarButton, shownPower);
					dmAudio.PlayUIFX("ui_click_01");
				}
				number++;
			}
		}

		/// <summary>
		/// A hero who died or left the game while the sheet was open takes it with them.
		/// </summary>
		public static void Update()
		{
			dmGame game = dmUtilities.theGame;
			if (game.dungeonMans == null || game.dungeonMans.bDead)
			{
				CloseMenu();
			}
		}

		public static void Draw(wg2DRenderer tr)
		{
			tr.DrawPowerSelectMenu();
		}
	}
}
