/*
 * Keeps a single shared store of map fragments and per-damage-type essence counts, plus a reward
 * message that expires after a set time. HandleInput spends fragments to spawn an Adventure Map
 * scaled to the hero's level, and Draw shows the current counts. Save writes the fragment element
 * and then the essence element, and Load reads them back in that same order, so the two methods
 * must stay in step. Load and Init both reset everything through Clear first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// The Academy's cartography desk (bCartographyDeskMode), opened by bumping the research desk.
	/// It keeps the map fragments won by taking Adventure Maps apart and the elemental essences
	/// handed in at the Academy, and draws a new Adventure Map, scaled to the hero, for
	/// kFragmentsPerMap fragments. Enter draws a map, Close leaves. Its stores are part of the
	/// world's gazetteer save.
	/// </summary>
	public static class dmCartographyDesk
	{
		public const int kFragmentsPerMap = 5;

		static int iFragments;
		static Dictionary<DamageTypes, int> essences = new Dictionary<DamageTypes, int>();
		static string strDisassemblyReward;
		static float fRewardStringTime;

		public static void Init()
		{
			Clear();
		}

		public static void Clear()
		{
			iFragments = 0;
			essences.Clear();
			strDisassemblyReward = null;
			fRewardStringTime = 0f;
		}

		public static void AddFragments(int iCount)
		{
			// Clamped at zero so a negative count cannot leave a deficit: 3 fragments plus -5
			// gives 0, not -2.
			iFragments = Math.Max(0, iFragments + iCount);
		}

		public static void AddEssence(DamageTypes essenceType)
		{
			int iCount;
			// For a type not yet stored, TryGetValue leaves iCount at 0, so the first essence of
			// that type stores 1.
			essences.TryGetValue(essenceType, out iCount);
			essences[essenceType] = iCount + 1;
		}

		/// <summary>
		/// What the last map taken apart gave ("+3 Fragments"); floats over the hero and shows on
		/// the desk for a few seconds.
		/// </summary>
		public static void SetDisassemblyRewardString(string strReward)
		{
			strDisassemblyReward = strReward;
			// Update counts this down by the frame delta; once it reaches zero the message is
			// dropped and the desk stops showing it.
			fRewardStringTime = 4f;
			dmGame game = dmUtilities.theGame;
			// The floating text needs a hero location, so it is skipped when there is no hero; the
			// desk line is still set.
			if (game.dungeonMans != null)
			{
				game.CreateFloatingText(strReward, false, Color.Gold, (Vector2)game.dungeonMans.Location, 2.0, 32);
			}
		}

		public static void Update()
		{
			if (fRewardStringTime > 0f)
			{
				fRewardStringTime -= (float)dmUtilities.theGame.GameUpdateFrameDeltaTime;
				if (fRewardStringTime <= 0f)
				{
					strDisassemblyReward = null;
				}
			}
		}

		public static void OpenMenu()
		{
			dmGame game = dmUtilities.theGame;
			game.TurnOffAllDialogModes();
			game.bCartographyDeskMode = true;
			dmAudio.PlayUIFX("pickup_papers");
		}

		static void CloseMenu()
		{
			dmUtilities.theGame.bCartographyDeskMode = false;
		}

		public static void HandleInput(List<ActionButton> actions)
		{
			dmGame game = dmUtilities.theGame;
			if (actions.Contains(ActionButton.Close))
			{
				dmAudio.PlayUIFX("ui_back_01");
				CloseMenu();
				// Empties the caller's list, so the Close button is consumed along with any other
				// buttons pressed this frame.
				actions.Clear();
				return;
			}
			if (actions.Contains(ActionButton.Enter))
			{
				// Enter is consumed before the checks, so a failed draw also swallows the input.
				actions.Clear();
				if (iFragments < kFragmentsPerMap)
				{
					dmAudio.PlayUIFX("ui_failure");
					return;
				}
				dmAdventureMap map = game.SpawnItemFromArchetype("adventure_map", -1) as dmAdventureMap;
				if (map == null)
				{
					dmAudio.PlayUIFX("ui_failure");
					return;
				}
				// Fragments are spent only after the spawn succeeds, so a failed spawn costs
				// nothing. With 7 fragments, a draw leaves 2.
				iFragments -= kFragmentsPerMap;
				map.ScaleItem(game.dungeonMans.iLevel);
				game.dungeonMans.GiveItemToCharacter(map);
				game.AddStringToLog("You piece together a new ^3" + map.GetName() + "^7 from " + kFragmentsPerMap + " fragments.");
				dmAudio.PlayUIFX("pickup_papers");
			}
		}

		public static void Draw(wg2DRenderer tr)
		{
			int width = 640;
			int height = 416;
			tr.BeginCentredDarkBox(width, height, out int x, out int y);

			tr.SetActiveFont(tr.fontNyala30);
			tr.DrawStringCentered("Cartography Desk", new Vector2(x + width / 2, y + 32), Color.White);
			tr.SetActiveFont(tr.fontNyala18);

			Vector2 vText = new Vector2(x + 48, y + 96);
			tr.DrawString("Map fragments: ^3" + iFragments + "^7", vText, Color.White);
			vText.Y += 28;
			string strEssences = "Essences:";
			if (essences.Count == 0)
			{
				strEssences += " none yet";
			}
			foreach (KeyValuePair<DamageTypes, int> essence in essences)
			{
				strEssences += " " + dmUtilities.GetFriendlyNameForDamageType(essence.Key) + " x" + essence.Value;
			}
			tr.DrawString(strEssences, vText, Color.White);
			vText.Y += 28;
			if (strDisassemblyReward != null)
			{
				tr.DrawString("Last map taken apart: ^3" + strDisassemblyReward + "^7", vText, Color.LightGray);
			}
			vText.Y += 48;

			// Cyan when a draw is affordable and grey otherwise, matching the check in
			// HandleInput.
			Color cOption = iFragments >= kFragmentsPerMap ? EvlatroColor.Cyan : Color.SlateGray;
			tr.DrawString("Enter: draw a new Adventure Map (" + kFragmentsPerMap + " fragments)", vText, cOption);

			tr.DrawStringCentered("Close: back to the Academy", new Vector2(x + width / 2, y + height - 40), Color.Gray);
			tr.EndSpriteBatch();
		}

		public static void Save(EvlatroWriter_XML writer)
		{
			writer.WriteElementString("cartography_fragments", iFragments.ToString());
			// Essences as "type:count" pairs split by ';', the type as its number.
			List<string> pairs = new List<string>();
			foreach (KeyValuePair<DamageTypes, int> essence in essences)
			{
				pairs.Add((int)essence.Key + ":" + essence.Value);
			}
			writer.WriteElementString("cartography_essences", string.Join(";", pairs.ToArray()));
		}

		public static void Load(XmlReader reader)
		{
			Clear();
			iFragments = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
			// RemoveEmptyEntries makes an empty essence element, written when no essences were
			// saved, yield no pairs.
			foreach (string pair in reader.ReadElementContentAsString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = pair.Split(':');
				// Each pair is the numeric damage type and its count. For example, "3:2" sets the
				// type numbered 3 to a count of 2.
				essences[(DamageTypes)dmUtilities.GetIntValue(parts[0])] = dmUtilities.GetIntValue(parts[1]);
			}
		}
	}
}
