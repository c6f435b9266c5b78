/*
 * Records what happens to the hero in play, writes heroes out as key=value game data, and tallies
 * many such files into statistics tables. AssignGame must come first; until then every recording
 * call sees no hero. AddMoney, TakeStep and RecordMonsterKill fill per-hero tallies that
 * CheckCurrentHero resets whenever the game's hero object changes, and GetGamedataFromHero writes
 * those tallies out only for that same hero. ReadDRBFile parses one file per call into
 * bookCollection, then CrunchData rebuilds every table from the whole collection and re-sorts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace DungeonMans
{
	/// <summary>
	/// Keeps the record of the hero being played (coin earned per level, steps, monsters slain),
	/// turns a hero into a game-data report (the memorial screen's sections, the feedback file and
	/// the phone-home upload), and crunches downloaded game-data files (.drb, the same key=value
	/// lines) into the Data Cruncher screens: per-level averages, the hall of fame, the deadliest
	/// monsters and how often each class, perk and mastery was chosen.
	/// Phone-home and error reports go to the game server at strGameServerAddress, only when the
	/// player allowed it; any network failure is ignored.
	/// </summary>
	public static class dmRecordBook
	{
		/// <summary>
		/// One parsed game-data file, built by ReadDRBFile and read by CrunchData.
		/// </summary>
		public class GameRecord
		{
			public string strPlayerName = "";
			public string strClass = "";
			public int iFinalLevel;
			public int iFinalXPTotal;
			public int iTotalMoneyEarned;
			public bool bVictory;
			public string strMonsterThatKilledYou = "";
			public List<string> perks = new List<string>();
			public List<string> masteries = new List<string>();
			/// <summary>
			/// Keys are levels already clamped to 0..30; repeated levelmoney lines for a level are
			/// summed.
			/// </summary>
			public Dictionary<int, int> moneyPerLevel = new Dictionary<int, int>();
			/// <summary>
			/// Each array holds six counts in this order: attacks out, hits out, damage out,
			/// attacks in, hits in, damage in.
			/// </summary>
			public Dictionary<int, int[]> combatPerLevel = new Dictionary<int, int[]>();
		}

		public class LevelRecord
		{
			public int iOutgoingAttacks;
			public int iOutgoingHit;
			public float fOutgoingPercentHit;
			public float fDamagePerOutgoingHit;
			public int iIncomingAttacks;
			public int iIncomingHits;
			public float fIncomingPercentHit;
			public float fDamagePerIncomingHit;
			public float fPercentWhoDieHere;
			/// <summary>
			/// Holds a float average, the coin gained at this level divided by the games that
			/// reached it.
			/// </summary>
			public float iMoneyGainedThisLevel;
		}

		public class MonsterRecord
		{
			public string strMonsterName = "";
			public int iNumKills;
		}

		/// <summary>
		/// The game server that phone-home data, error reports, feedback and Pay2Lose options go to
		/// (host:port, settings.ini key game_server).
		/// </summary>
		public static string strGameServerAddress = "127.0.0.1:47801";

		/// <summary>
		/// Levels run 0..30; ClampLevel folds anything outside into the ends, so level 45 is
		/// tallied as 30 and -2 as 0.
		/// </summary>
		const int kMaxLevels = 31;
		/// <summary>
		/// CrunchData pads deadliestMonsters to exactly this many entries.
		/// </summary>
		const int kDeadliestCount = 20;

		/// <summary>
		/// Grows with every ReadDRBFile call and is never emptied here, so crunching twice after
		/// more reads counts the earlier files again.
		/// </summary>
		public static List<GameRecord> bookCollection = new List<GameRecord>();
		public static LevelRecord[] levelRecs = NewLevelRecords();
		public static Dictionary<string, int> perksChosen = new Dictionary<string, int>();
		public static Dictionary<string, int> masteriesChosen = new Dictionary<string, int>();
		public static Dictionary<string, int> classesChosen = new Dictionary<string, int>();
		public static List<MonsterRecord> deadliestMonsters = new List<MonsterRecord>();

		/// <summary>
		/// Null until AssignGame; CheckCurrentHero then treats the hero as null.
		/// </summary>
		static dmGame theGame;

		// The hero being played now.
		static dmHero recordedHero;
		/// <summary>
		/// These three tallies belong to recordedHero and are discarded when the hero object
		/// changes.
		/// </summary>
		static int[] moneyEarnedPerLevel = new int[kMaxLevels];
		static int iStepsTaken;
		static Dictionary<string, int> monstersSlain = new Dictionary<string, int>();

		static LevelRecord[] NewLevelRecords()
		{
			LevelRecord[] recs = new LevelRecord[kMaxLevels];
			for (int i = 0; i < kMaxLevels; i++)
			{
				recs[i] = new LevelRecord();
			}
			return recs;
		}

		public static void AssignGame(dmGame _theGame)
		{
			theGame = _theGame;
		}

		/// <summary>
		/// A new hero starts a new record.
		/// </summary>
		static void CheckCurrentHero()
		{
			dmHero hero = theGame != null ? theGame.dungeonMans : null;
			// A reference comparison, so a different hero object, or none, wipes the tallies even
			// when names match.
			if (hero == recordedHero)
			{
				return;
			}
			recordedHero = hero;
			moneyEarnedPerLevel = new int[kMaxLevels];
			iStepsTaken = 0;
			monstersSlain.Clear();
		}

		static int ClampLevel(int iLevel)
		{
			return Math.Max(0, Math.Min(kMaxLevels - 1, iLevel));
		}

		#region Recording the hero in play
		public static void AddMoney(int iCoppers)
		{
			CheckCurrentHero();
			if (recordedHero == null)
			{
				return;
			}
			// Coin earned past level 30 accumulates in the last slot.
			moneyEarnedPerLevel[ClampLevel(recordedHero.iLevel)] += iCoppers;
		}

		public static void TakeStep()
		{
			CheckCurrentHero();
			// No null check here, so steps taken without a hero still count until the next hero
			// change resets them.
			iStepsTaken++;
		}

		public static void RecordMonsterKill(string strArchetype)
		{
			if (string.IsNullOrEmpty(strArchetype))
			{
				return;
			}
			CheckCurrentHero();
			int iCount;
			// A missing key leaves iCount at 0, so the first kill stores 1.
			monstersSlain.TryGetValue(strArchetype, out iCount);
			monstersSlain[strArchetype] = iCount + 1;
		}
		#endregion

		#region The game-data report
		/// <summary>
		/// Fills report with the memorial screen's sections (stats, masteries, perks, gear, log,
		/// coin, xp, hints) and returns the whole record as key=value lines, the .drb format.
		/// </summary>
		public static string GetGamedataFromHero(dmHero h, Dictionary<string, string> report)
		{
			// Run first so that recordedHero is the current hero; if h is some other hero, steps
			// are written as 0 and the levelmoney and slain lines are left out.
			CheckCurrentHero();
			StringBuilder data = new StringBuilder();

			string strClass = !string.IsNullOrEmpty(h.strFriendlyClassName) ? h.strFriendlyClassName : h.strCharacterClassArch;
			// All coin in coppers: 2 gold, 3 silver and 45 copper give 20000 + 300 + 45 = 20345.
			int iCoppers = h.GetCurrency(CoinType.CT_GOLD) * 10000 + h.GetCurrency(CoinType.CT_SILVER) * 100 + h.GetCurrency(CoinType.CT_COPPER);
			// Victory comes from the gazetteer's global count, not from anything on h.
			bool bVictory = dmGazetteer.iNumTimesDreadCyriroKilled > 0;
			string strKiller = GetKillerName(h);

			data.AppendLine("name=" + h.Name);
			data.AppendLine("class=" + strClass);
			data.AppendLine("level=" + h.iLevel);
			data.AppendLine("xp=" + h.iCurrentXP);
			data.AppendLine("money=" + iCoppers);
			data.AppendLine("steps=" + (h == recordedHero ? iStepsTaken : 0));
			data.AppendLine("victory=" + (bVictory ? "true" : "false"));
			data.AppendLine("killer=" + strKiller);

			// Stats
			StringBuilder stats = new StringBuilder();
			string[] statNames = { "Stremf", "Cyriro", "Science", "Skills" };
			CharacterStat[] statIds = { CharacterStat.STAT_Stremf, CharacterStat.STAT_Cyriro, CharacterStat.STAT_Science, CharacterStat.STAT_Skills };
			for (int i = 0; i < statIds.Length; i++)
			{
				// A stat missing from currentStats, or a null array, reports 0 rather than
				// failing.
				int iValue = h.currentStats != null && (int)statIds[i] < h.currentStats.Length ? h.currentStats[(int)statIds[i]] : 0;
				stats.Append(statNames[i] + ": " + iValue + "\n");
				data.AppendLine("stat=" + statNames[i] + "," + iValue);
			}
			stats.Append("Health: " + h.maxHealth + "\n");
			stats.Append("Level: " + h.iLevel);

			// Masteries
			StringBuilder masteries = new StringBuilder();
			if (h.masteries != null)
			{
				foreach (dmMastery m in h.masteries)
				{
					if (m == null)
					{
						continue;
					}
					masteries.Append(m.strMasteryName + " " + m.iMasteryLevel + "\n");
					data.AppendLine("mastery=" + m.ArchetypeName);
				}
			}

			// Perks
			StringBuilder perks = new StringBuilder();
			List<dmPerk> heroPerks = h.GetPerks();
			if (heroPerks != null)
			{
				foreach (dmPerk p in heroPerks)
				{
					if (p == null)
					{
						continue;
					}
					perks.Append(p.Name + "\n");
					data.AppendLine("perk=" + p.ArchetypeName);
				}
			}

			// Gear
			StringBuilder gear = new StringBuilder();
			if (h.equippedItems != null)
			{
				foreach (dmEquippable e in h.equippedItems)
				{
					if (e == null)
					{
						continue;
					}
					gear.Append(e.GetName() + "\n");
					data.AppendLine("gear=" + e.ArchetypeName);
				}
			}

			// The message log, oldest line first
			StringBuilder log = new StringBuilder();
			if (theGame != null && theGame.logMessages != null)
			{
				foreach (logMessageInfo msg in theGame.logMessages)
				{
					if (msg == null)
					{
						// Reading stops at the first empty slot, so nothing after a null entry is
						// logged.
						break;
					}
					log.Append(msg.strMessage + "\n");
				}
			}

			if (h == recordedHero)
			{
				for (int i = 0; i < kMaxLevels; i++)
				{
					if (moneyEarnedPerLevel[i] != 0)
					{
						data.AppendLine("levelmoney=" + i + "," + moneyEarnedPerLevel[i]);
					}
				}
				foreach (KeyValuePair<string, int> kvp in monstersSlain)
				{
					data.AppendLine("slain=" + kvp.Key + "," + kvp.Value);
				}
			}

			if (report != null)
			{
				// Each section is built with a newline after every entry; the trailing ones are
				// trimmed off.
				report["stats"] = stats.ToString().TrimEnd('\n');
				report["masteries"] = masteries.ToString().TrimEnd('\n');
				report["perks"] = perks.ToString().TrimEnd('\n');
				report["gear"] = gear.ToString().TrimEnd('\n');
				report["log"] = log.ToString().TrimEnd('\n');
				report["coin"] = dmUtilities.ConvertIntToCoinString(iCoppers);
				report["xp"] = h.iCurrentXP.ToString();
				report["hints"] = GetHints(h);
			}

			return data.ToString();
		}

		static string GetKillerName(dmHero h)
		{
			// A living hero has no killer; otherwise the first recorded attacker that is not the
			// hero itself is named.
			if (h.health > 0)
			{
				return "";
			}
			foreach (HeroTakeDamageEvent e in h.GetLastDamageTakenList())
			{
				if (e != null && e.attacker != null && e.attacker != h)
				{
					return e.attacker.Name;
				}
			}
			return "";
		}

		/// <summary>
		/// What the last hits taken say about how the end came.
		/// </summary>
		static string GetHints(dmHero h)
		{
			List<HeroTakeDamageEvent> hits = h.GetLastDamageTakenList().Where(e => e != null).ToList();
			if (hits.Count == 0)
			{
				return "No damage was taken recently.";
			}

			StringBuilder hints = new StringBuilder();
			// The first hit is taken as the latest turn: hits on turns 12, 12 and 10 give two hits
			// in the last turn and a span of 12 - 10 + 1 = 3 turns.
			int iLastTurn = hits[0].iTurnDamageWasTaken;
			List<HeroTakeDamageEvent> lastTurn = hits.Where(e => e.iTurnDamageWasTaken == iLastTurn).ToList();
			// fPercentOfMaxHealth is a fraction, so hits of 0.30 and 0.25 sum to 55%, which also
			// triggers the retreat hint below.
			float fLastTurnPercent = lastTurn.Sum(e => e.fPercentOfMaxHealth) * 100.0f;
			hints.Append("In the last turn, " + lastTurn.Count + " " + dmUtilities.Pluralize("hit", lastTurn.Count) + " took " + (int)fLastTurnPercent + "% of your max health.\n");

			HeroTakeDamageEvent biggest = hits.OrderByDescending(e => e.damageTaken).First();
			string strBiggestFrom = biggest.attacker != null ? biggest.attacker.Name : "something";
			hints.Append("The biggest recent hit was " + biggest.damageTaken + " damage (" + (int)(biggest.fPercentOfMaxHealth * 100.0f) + "% of max health) from " + strBiggestFrom + ".\n");

			int iTurns = hits[0].iTurnDamageWasTaken - hits[hits.Count - 1].iTurnDamageWasTaken + 1;
			hints.Append("The last " + hits.Count + " " + dmUtilities.Pluralize("hit", hits.Count) + " came over " + iTurns + " " + dmUtilities.Pluralize("turn", iTurns) + ".");
			if (fLastTurnPercent >= 50.0f)
			{
				hints.Append("\nHalf your health or more went in one turn: retreat or heal before a fight turns that fast.");
			}
			return hints.ToString();
		}
		#endregion

		#region Data Cruncher
		/// <summary>
		/// Reads one downloaded game-data file into the book. Unknown keys are skipped.
		/// </summary>
		public static void ReadDRBFile(string strPath)
		{
			GameRecord rec = new GameRecord();
			string[] lines;
			try
			{
				// An unreadable file adds no record at all.
				lines = File.ReadAllLines(strPath);
			}
			catch (Exception)
			{
				return;
			}

			foreach (string rawLine in lines)
			{
				int iEquals = rawLine.IndexOf('=');
				// Lines with no '=' or with nothing before it are skipped.
				if (iEquals <= 0)
				{
					continue;
				}
				// Keys match case-insensitively; values keep their case.
				string key = rawLine.Substring(0, iEquals).Trim().ToLowerInvariant();
				string value = rawLine.Substring(iEquals + 1).Trim();
				string[] parts = value.Split(',');

				switch (key)
				{
					// The money, steps, stat, gear and slain lines written by GetGamedataFromHero
					// match no case here and are dropped.
					case "name": rec.strPlayerName = value; break;
					case "class": rec.strClass = value; break;
					case "level": rec.iFinalLevel = dmUtilities.GetIntValue(value); break;
					case "xp": rec.iFinalXPTotal = dmUtilities.GetIntValue(value); break;
					case "victory": rec.bVictory = value.ToLowerInvariant() == "true"; break;
					case "killer": rec.strMonsterThatKilledYou = value; break;
					case "perk": rec.perks.Add(value); break;
					case "mastery": rec.masteries.Add(value); break;
					case "levelmoney":
						if (parts.Length >= 2)
						{
							int iLevel = ClampLevel(dmUtilities.GetIntValue(parts[0]));
							int iMoney = dmUtilities.GetIntValue(parts[1]);
							int iOld;
							rec.moneyPerLevel.TryGetValue(iLevel, out iOld);
							rec.moneyPerLevel[iLevel] = iOld + iMoney;
							// The total adds the raw amounts, so it still counts coin whose level
							// was clamped.
							rec.iTotalMoneyEarned += iMoney;
						}
						break;
					case "levelcombat":
						// level, attacks out, hits out, damage out, attacks in, hits in, damage in
						if (parts.Length >= 7)
						{
							int[] combat = new int[6];
							for (int i = 0; i < 6; i++)
							{
								combat[i] = dmUtilities.GetIntValue(parts[i + 1]);
							}
							// A later levelcombat line for the same level replaces the earlier one
							// instead of adding to it.
							rec.combatPerLevel[ClampLevel(dmUtilities.GetIntValue(parts[0]))] = combat;
						}
						break;
				}
			}

			// Added even when no line was recognised, leaving a record with empty and zero fields.
			bookCollection.Add(rec);
		}

		static void CountChoice(Dictionary<string, int> counts, string strKey)
		{
			// Null or empty keys, such as a victory with no killer, are never counted.
			if (string.IsNullOrEmpty(strKey))
			{
				return;
			}
			int iCount;
			counts.TryGetValue(strKey, out iCount);
			counts[strKey] = iCount + 1;
		}

		/// <summary>
		/// Works the whole book into the cruncher tables, and sorts the book best game first for
		/// the hall of fame.
		/// </summary>
		public static void CrunchData()
		{
			// Every table is rebuilt from the whole book, so no earlier crunch leaks in.
			levelRecs = NewLevelRecords();
			perksChosen.Clear();
			masteriesChosen.Clear();
			classesChosen.Clear();

			int[] gamesReachingLevel = new int[kMaxLevels];
			int[] deathsAtLevel = new int[kMaxLevels];
			long[] moneyAtLevel = new long[kMaxLevels];
			long[,] combat = new long[kMaxLevels, 6];
			Dictionary<string, int> killers = new Dictionary<string, int>();

			foreach (GameRecord rec in bookCollection)
			{
				int iFinal = ClampLevel(rec.iFinalLevel);
				// A game ending at level 5 counts as reaching levels 1 to 5; level 0 is never
				// counted as reached.
				for (int i = 1; i <= iFinal; i++)
				{
					gamesReachingLevel[i]++;
				}
				if (!rec.bVictory)
				{
					// Any game without victory counts as a death at its final, clamped level.
					deathsAtLevel[iFinal]++;
					CountChoice(killers, rec.strMonsterThatKilledYou);
				}
				foreach (KeyValuePair<int, int> kvp in rec.moneyPerLevel)
				{
					// Keys were clamped in ReadDRBFile, so they always index inside the arrays.
					moneyAtLevel[kvp.Key] += kvp.Value;
				}
				foreach (KeyValuePair<int, int[]> kvp in rec.combatPerLevel)
				{
					for (int c = 0; c < 6; c++)
					{
						combat[kvp.Key, c] += kvp.Value[c];
					}
				}
				CountChoice(classesChosen, rec.strClass);
				// Distinct makes these counts the number of games that took a choice, not the
				// number of times it was taken.
				foreach (string p in rec.perks.Distinct())
				{
					CountChoice(perksChosen, p);
				}
				foreach (string m in rec.masteries.Distinct())
				{
					CountChoice(masteriesChosen, m);
				}
			}

			int iGames = bookCollection.Count;
			for (int i = 0; i < kMaxLevels; i++)
			{
				LevelRecord lr = levelRecs[i];
				// At least 1 to avoid dividing by zero; level 0 is never reached, so its coin
				// average is the plain total.
				int iReached = Math.Max(1, gamesReachingLevel[i]);
				lr.iOutgoingAttacks = (int)combat[i, 0];
				lr.iOutgoingHit = (int)combat[i, 1];
				// For example, 40 attacks with 30 hits give 75%, and 90 damage over those 30 hits
				// gives 3 per hit.
				lr.fOutgoingPercentHit = combat[i, 0] > 0 ? 100.0f * combat[i, 1] / combat[i, 0] : 0.0f;
				lr.fDamagePerOutgoingHit = combat[i, 1] > 0 ? (float)combat[i, 2] / combat[i, 1] : 0.0f;
				lr.iIncomingAttacks = (int)combat[i, 3];
				lr.iIncomingHits = (int)combat[i, 4];
				lr.fIncomingPercentHit = combat[i, 3] > 0 ? 100.0f * combat[i, 4] / combat[i, 3] : 0.0f;
				lr.fDamagePerIncomingHit = combat[i, 4] > 0 ? (float)combat[i, 5] / combat[i, 4] : 0.0f;
				// Divided by every game, victories included, so the level percentages sum to the
				// share of games lost.
				lr.fPercentWhoDieHere = iGames > 0 ? 100.0f * deathsAtLevel[i] / iGames : 0.0f;
				// If 3 games reached level 4 and earned 600 coppers there, the average is 200.
				lr.iMoneyGainedThisLevel = (float)moneyAtLevel[i] / iReached;
			}

			deadliestMonsters = killers.OrderByDescending(k => k.Value)
				.Select(k => new MonsterRecord() { strMonsterName = k.Key, iNumKills = k.Value })
				.Take(kDeadliestCount).ToList();
			// Padding entries have an empty name and zero kills.
			while (deadliestMonsters.Count < kDeadliestCount)
			{
				deadliestMonsters.Add(new MonsterRecord());
			}

			// Victories first, then higher final XP; List.Sort is unstable, so games equal on both
			// may swap order.
			bookCollection.Sort((a, b) =>
			{
				if (a.bVictory != b.bVictory)
				{
					return a.bVictory ? -1 : 1;
				}
				return b.iFinalXPTotal.CompareTo(a.iFinalXPTotal);
			});
		}
		#endregion

		#region Phoning home
		public static string GetServerUrl(string strPage)
		{
			// The page is appended to the configured host:port over plain HTTP.
			return "http://" + strGameServerAddress + "/" + strPage;
		}

		/// <summary>
		/// Thread entry: sends the current hero's game data to the game server.
		/// </summary>
		public static void ExecutePhoneHome()
		{
			try
			{
				if (theGame == null || theGame.dungeonMans == null)
				{
					return;
				}
				// A null report makes GetGamedataFromHero produce only the key=value text.
				string strData = GetGamedataFromHero(theGame.dungeonMans, null);
				using (WebClient client = new WebClient())
				{
					client.Headers.Add("Content-Type", "binary/octet-stream");
					// The game-data text goes up as the UTF-8 body of a POST.
					client.UploadData(GetServerUrl("upload_gamedata.php"), "POST", Encoding.UTF8.GetBytes(strData));
				}
			}
			catch (Exception)
			{
				// The server may be unreachable; the game goes on.
			}
		}

		/// <summary>
		/// Reports a data error to the game server in the background, if the player allowed
		/// phoning home.
		/// </summary>
		public static void SendErrorMessageHome(string strMessage)
		{
			if (theGame == null || !theGame.bAllowPhoneHome || string.IsNullOrEmpty(strMessage))
			{
				return;
			}
			// The upload runs off the calling thread; failures are swallowed inside it.
			System.Threading.Thread errorThread = new System.Threading.Thread(() =>
			{
				try
				{
					using (WebClient client = new WebClient())
					{
						client.Headers.Add("Content-Type", "binary/octet-stream");
						client.UploadData(GetServerUrl("upload_error.php"), "POST", Encoding.UTF8.GetBytes(strMessage));
					}
				}
				catch (Exception)
				{
				}
			});
			// A background thread does not keep the process alive if the game exits mid-upload.
			errorThread.IsBackground = true;
			errorThread.Start();
		}
		#endregion
	}
}
