/*
 * Shows the leaderboards screen and sends scores to Steam. dmLeaderboardManager holds only screen
 * state and reads everything through dmSteamLeaderboardInterface, which keeps one record per
 * board, created on first lookup. A board goes from NotAsked to Searching when its name is
 * requested, then to Found or NotFound when Steam's call result comes back. Only a Found board
 * downloads entries or takes uploads directly. Steam answers later through callbacks, so the
 * screen polls GetEntries every frame and Update asks again while nothing has arrived.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Steamworks;

namespace DungeonMans
{
	/// <summary>
	/// The leaderboards screen (title menu and in-game menu) and the score uploads. Every board
	/// lives on Steam: theSteamInterface finds the boards, uploads scores (keeping each player's
	/// best) and downloads the top entries. Scores uploaded before a board is found wait until it
	/// is. When Steam gives no answer the screen says so instead of listing scores.
	/// </summary>
	public class dmLeaderboardManager
	{
		public dmSteamLeaderboardInterface theSteamInterface;

		/// <summary>
		/// Index into boardsShown, kept between openings of the screen.
		/// </summary>
		int iSelectedBoard;
		/// <summary>
		/// Index of the top row shown. It is reset to 0 whenever the screen opens or the board
		/// changes.
		/// </summary>
		int iFirstEntryShown;
		/// <summary>
		/// Starts at 0, so the first Update after a board is found may ask at once.
		/// </summary>
		float fRetryTimer;

		/// <summary>
		/// Example: with 100 entries downloaded, scrolling stops with row 90 at the top, since 90 +
		/// 10 is not below 100.
		/// </summary>
		const int kEntriesShown = 10;
		const float kRetrySeconds = 2.0f;

		public dmLeaderboardManager()
		{
			theSteamInterface = new dmSteamLeaderboardInterface();
		}

		/// <summary>
		/// Asks Steam for every board. Called once Steam has been started.
		/// </summary>
		public void Init()
		{
			theSteamInterface.FindAllBoards();
		}

		/// <summary>
		/// While the screen is open, a board Steam found after the screen opened (or whose
		/// download failed) is asked for again every couple of seconds.
		/// </summary>
		public void Update()
		{
			dmGame theGame = dmUtilities.theGame;
			if (!theGame.bLeaderboardsMode)
			{
				return;
			}
			fRetryTimer -= (float)theGame.GameUpdateFrameDeltaTime;
			Leaderboard board = dmSteamLeaderboardInterface.boardsShown[iSelectedBoard];
			// Asks only when nothing has been downloaded and the board is found. RequestTopEntries
			// drops requests while a download runs, so the timer just spaces the asks two seconds
			// apart.
			if (fRetryTimer <= 0 && theSteamInterface.GetEntries(board) == null && theSteamInterface.IsBoardFound(board))
			{
				fRetryTimer = kRetrySeconds;
				theSteamInterface.RequestTopEntries(board);
			}
		}

		public void OpenMenu()
		{
			dmUtilities.theGame.bLeaderboardsMode = true;
			iFirstEntryShown = 0;
			// Entries are requested on every opening. Old entries stay on screen until the new
			// list replaces them.
			theSteamInterface.RequestTopEntries(dmSteamLeaderboardInterface.boardsShown[iSelectedBoard]);
		}

		void CloseMenu()
		{
			dmUtilities.theGame.bLeaderboardsMode = false;
		}

		void ChangeBoard(int iDelta)
		{
			int iCount = dmSteamLeaderboardInterface.boardsShown.Length;
			// Adding iCount before the modulo keeps the index from going negative. With 9 boards,
			// going left from 0 gives (0 - 1 + 9) % 9 = 8.
			iSelectedBoard = (iSelectedBoard + iDelta + iCount) % iCount;
			iFirstEntryShown = 0;
			theSteamInterface.RequestTopEntries(dmSteamLeaderboardInterface.boardsShown[iSelectedBoard]);
			dmAudio.PlayUIFX("ui_click_01");
		}

		public void HandleInput(List<ActionButton> actions)
		{
			if (actions.Contains(ActionButton.Close))
			{
				dmAudio.PlayUIFX("ui_back_01");
				CloseMenu();
				// Emptying the list keeps later code that reads it from acting on the same
				// presses.
				actions.Clear();
				return;
			}
			// Left wins when both are pressed. The board changes before the scroll check, so the
			// entries read below belong to the new board.
			if (actions.Contains(ActionButton.Left))
			{
				ChangeBoard(-1);
			}
			else if (actions.Contains(ActionButton.Right))
			{
				ChangeBoard(1);
			}

			List<dmSteamLeaderboardInterface.LeaderboardEntry> entries = theSteamInterface.GetEntries(dmSteamLeaderboardInterface.boardsShown[iSelectedBoard]);
			int iCount = entries != null ? entries.Count : 0;
			// One row per press. Down stops once the last entry is on screen.
			if (actions.Contains(ActionButton.Down) && iFirstEntryShown + kEntriesShown < iCount)
			{
				iFirstEntryShown++;
			}
			else if (actions.Contains(ActionButton.Up) && iFirstEntryShown > 0)
			{
				iFirstEntryShown--;
			}
		}

		public void Draw(wg2DRenderer tr)
		{
			int width = 800;
			int height = 576;
			Leaderboard board = dmSteamLeaderboardInterface.boardsShown[iSelectedBoard];

			tr.BeginCentredDarkBox(width, height, out int x, out int y);

			tr.SetActiveFont(tr.fontNyala30);
			tr.DrawStringCentered("Leaderboards", new Vector2(x + width / 2, y + 28), Color.White);
			tr.SetActiveFont(tr.fontNyala24);
			tr.DrawStringCentered("<  " + dmSteamLeaderboardInterface.GetBoardTitle(board) + "  >", new Vector2(x + width / 2, y + 72), Color.Yellow);

			tr.SetActiveFont(tr.fontNyala18);
			int rowY = y + 120;
			List<dmSteamLeaderboardInterface.LeaderboardEntry> entries = theSteamInterface.GetEntries(board);

			// Null means no download has arrived for this board, while an empty list means Steam
			// answered with no entries.
			if (entries == null)
			{
				tr.DrawStringCentered(theSteamInterface.GetStatusText(board), new Vector2(x + width / 2, rowY + 120), Color.LightGray);
			}
			else if (entries.Count == 0)
			{
				tr.DrawStringCentered("No scores on this board yet.", new Vector2(x + width / 2, rowY + 120), Color.LightGray);
			}
			else
			{
				tr.DrawString("Rank", new Vector2(x + 48, rowY), Color.Red);
				tr.DrawString("Name", new Vector2(x + 160, rowY), Color.Red);
				tr.DrawString("Score", new Vector2(x + width - 48, rowY), Color.Red, true, -1);
				rowY += 36;
				for (int i = iFirstEntryShown; i < entries.Count && i < iFirstEntryShown + kEntriesShown; i++)
				{
					dmSteamLeaderboardInterface.LeaderboardEntry e = entries[i];
					tr.DrawString(e.iRank.ToString(), new Vector2(x + 48, rowY), Color.White);
					tr.DrawString(e.strName, new Vector2(x + 160, rowY), Color.White);
					tr.DrawString(e.iScore.ToString(), new Vector2(x + width - 48, rowY), Color.White, true, -1);
					rowY += 32;
				}
			}

			tr.DrawStringCentered("Left / Right: change board    Up / Down: scroll    Close: back", new Vector2(x + width / 2, y + height - 40), Color.Gray);
			tr.EndSpriteBatch();
		}
	}

	/// <summary>
	/// The Steam side of the leaderboards. A board's Steam name is the Leaderboard member's name.
	/// </summary>
	public class dmSteamLeaderboardInterface
	{
		public class LeaderboardEntry
		{
			public int iRank;
			public string strName;
			public int iScore;
		}

		class PendingScore
		{
			public int iScore;
			public int[] details;
		}

		enum EBoardState
		{
			NotAsked,
			Searching,
			NotFound,
			Found,
		}

		class BoardInfo
		{
			public EBoardState state = EBoardState.NotAsked;
			public SteamLeaderboard_t handle;
			public CallResult<LeaderboardFindResult_t> findCall;
			public CallResult<LeaderboardScoresDownloaded_t> downloadCall;
			public bool bDownloading;
			public List<LeaderboardEntry> entries;
			/// <summary>
			/// At most one waiting score per board, the highest offered so far.
			/// </summary>
			public PendingScore pending;
		}

		/// <summary>
		/// The boards the screen pages through, in order.
		/// </summary>
		public static readonly Leaderboard[] boardsShown = new Leaderboard[]
		{
			Leaderboard.total_xp,
			Leaderboard.total_xp_ironmans,
			Leaderboard.highest_map_clear,
			Leaderboard.highest_map_clear_ironmans,
			Leaderboard.highest_p2l_clear,
			Leaderboard.highest_p2l_clear_ironmans,
			Leaderboard.LB_BrutalityWithHighestLevelReached,
			Leaderboard.LB_BrutalityWithHighestLevelReachedIronmans,
			Leaderboard.books_eaten_lol,
		};

		/// <summary>
		/// Detail values beyond four are not sent.
		/// </summary>
		const int kMaxScoreDetails = 4;

		Dictionary<Leaderboard, BoardInfo> boards = new Dictionary<Leaderboard, BoardInfo>();
		CallResult<LeaderboardScoreUploaded_t> uploadCall;

		public static string GetBoardTitle(Leaderboard board)
		{
			switch (board)
			{
				case Leaderboard.total_xp: return "Total XP";
				case Leaderboard.total_xp_ironmans: return "Total XP (Ironmans)";
				case Leaderboard.highest_map_clear: return "Highest Map Cleared";
				case Leaderboard.highest_map_clear_ironmans: return "Highest Map Cleared (Ironmans)";
				case Leaderboard.highest_p2l_clear: return "Highest Brutality Victory";
				case Leaderboard.highest_p2l_clear_ironmans: return "Highest Brutality Victory (Ironmans)";
				case Leaderboard.LB_BrutalityWithHighestLevelReached: return "Brutality at Highest Level";
				case Leaderboard.LB_BrutalityWithHighestLevelReachedIronmans: return "Brutality at Highest Level (Ironmans)";
				case Leaderboard.books_eaten_lol: return "Books Eaten";
			}
			// An unlisted board shows its enum name.
			return board.ToString();
		}

		/// <summary>
		/// Creates the record on first lookup, so every call gets one. A board never asked about
		/// reads as NotAsked with no entries.
		/// </summary>
		BoardInfo GetBoard(Leaderboard board)
		{
			BoardInfo info;
			if (!boards.TryGetValue(board, out info))
			{
				info = new BoardInfo();
				boards[board] = info;
			}
			return info;
		}

		public void FindAllBoards()
		{
			foreach (Leaderboard board in boardsShown)
			{
				FindBoard(board);
			}
		}

		/// <summary>
		/// Asks Steam for the board by name. Steam answers later through a call result; with Steam
		/// not running the request is never made and the board is marked not found.
		/// </summary>
		void FindBoard(Leaderboard board)
		{
			BoardInfo info = GetBoard(board);
			// NotAsked and NotFound boards are asked again, so a failed board is retried on each
			// later request or upload.
			if (info.state == EBoardState.Searching || info.state == EBoardState.Found)
			{
				return;
			}
			try
			{
				// The enum member's name is the board name, so Leaderboard.total_xp asks for
				// "total_xp".
				SteamAPICall_t call = SteamUserStats.FindLeaderboard(board.ToString());
				if (call == SteamAPICall_t.Invalid)
				{
					info.state = EBoardState.NotFound;
					return;
				}
				info.state = EBoardState.Searching;
				// The CallResult is kept on the record. The lambda captures board so the answer
				// updates the right record.
				info.findCall = CallResult<LeaderboardFindResult_t>.Create((result, bIOFailure) => OnBoardFound(board, result, bIOFailure));
				info.findCall.Set(call);
			}
			catch (Exception)
			{
				// An exception from the Steam call, for example with Steam not started, marks the
				// board not found.
				info.state = EBoardState.NotFound;
			}
		}

		void OnBoardFound(Leaderboard board, LeaderboardFindResult_t result, bool bIOFailure)
		{
			BoardInfo info = GetBoard(board);
			// A zero flag means Steam has no board by that name.
			if (bIOFailure || result.m_bLeaderboardFound == 0)
			{
				info.state = EBoardState.NotFound;
				return;
			}
			info.state = EBoardState.Found;
			info.handle = result.m_hSteamLeaderboard;
			// A score held while the board was searched for is sent as soon as the handle is
			// known.
			if (info.pending != null)
			{
				PendingScore p = info.pending;
				info.pending = null;
				SendScore(info, p.iScore, p.details);
			}
		}

		public void UploadScore(Leaderboard board, int iScore, int[] details = null)
		{
			BoardInfo info = GetBoard(board);
			if (info.state != EBoardState.Found)
			{
				// Held until Steam has found the board; only the best waiting score is kept.
				if (info.pending == null || iScore > info.pending.iScore)
				{
					// Example: 500 then 300 offered before the board is found leaves 500 waiting;
					// a later 700 replaces it.
					info.pending = new PendingScore() { iScore = iScore, details = details };
				}
				FindBoard(board);
				return;
			}
			SendScore(info, iScore, details);
		}

		void SendScore(BoardInfo info, int iScore, int[] details)
		{
			try
			{
				// A null details array sends no details; a longer array is cut to four.
				int iDetails = details != null ? Math.Min(details.Length, kMaxScoreDetails) : 0;
				SteamAPICall_t call = SteamUserStats.UploadLeaderboardScore(info.handle, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, iScore, details, iDetails);
				if (call != SteamAPICall_t.Invalid)
				{
					// One upload CallResult is made on first use and reused for later uploads, and
					// its handler ignores the result.
					if (uploadCall == null)
					{
						uploadCall = CallResult<LeaderboardScoreUploaded_t>.Create((result, bIOFailure) => { });
					}
					uploadCall.Set(call);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Asks Steam for the top of the board; the screen shows them once they arrive.
		/// </summary>
		public void RequestTopEntries(Leaderboard board)
		{
			BoardInfo info = GetBoard(board);
			// A board not yet found is searched for instead and no download starts. Update asks
			// again once the board is found.
			if (info.state != EBoardState.Found)
			{
				FindBoard(board);
				return;
			}
			// Only one download per board runs at a time.
			if (info.bDownloading)
			{
				return;
			}
			try
			{
				// Global ranks 1 to 100.
				SteamAPICall_t call = SteamUserStats.DownloadLeaderboardEntries(info.handle, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 100);
				if (call == SteamAPICall_t.Invalid)
				{
					return;
				}
				// Set only after Steam accepted the call. It is cleared in the callback, or here
				// if an exception is thrown.
				info.bDownloading = true;
				if (info.downloadCall == null)
				{
					// Created once per board and reused by later requests.
					info.downloadCall = CallResult<LeaderboardScoresDownloaded_t>.Create((result, bIOFailure) => OnEntriesDownloaded(board, result, bIOFailure));
				}
				info.downloadCall.Set(call);
			}
			catch (Exception)
			{
				info.bDownloading = false;
			}
		}

		void OnEntriesDownloaded(Leaderboard board, LeaderboardScoresDownloaded_t result, bool bIOFailure)
		{
			BoardInfo info = GetBoard(board);
			// Cleared first so the board can be asked again. On an IO failure the previous entries
			// stay.
			info.bDownloading = false;
			if (bIOFailure)
			{
				return;
			}
			List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
			for (int i = 0; i < result.m_cEntryCount; i++)
			{
				LeaderboardEntry_t steamEntry;
				// An entry Steam cannot return is skipped, so the list can be shorter than
				// m_cEntryCount. No detail values are read.
				if (!SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, i, out steamEntry, null, 0))
				{
					continue;
				}
				// Names come from Steam's persona lookup for each entry's user.
				entries.Add(new LeaderboardEntry()
				{
					iRank = steamEntry.m_nGlobalRank,
					strName = SteamFriends.GetFriendPersonaName(steamEntry.m_steamIDUser),
					iScore = steamEntry.m_nScore,
				});
			}
			// The whole list is swapped in at once, so the screen never reads a half-filled list.
			info.entries = entries;
		}

		/// <summary>
		/// The downloaded entries, or null while there are none to show.
		/// </summary>
		public List<LeaderboardEntry> GetEntries(Leaderboard board)
		{
			return GetBoard(board).entries;
		}

		/// <summary>
		/// What to show in place of the scores while Steam has not given them.
		/// </summary>
		public string GetStatusText(Leaderboard board)
		{
			BoardInfo info = GetBoard(board);
			switch (info.state)
			{
				case EBoardState.Searching:
					return "Asking Steam for this board...";
				case EBoardState.Found:
					// A found board with no entries is either still downloading or got an answer
					// with nothing in it.
					return info.bDownloading ? "Downloading scores from Steam..." : "Steam sent no scores for this board.";
			}
			// NotAsked and NotFound both end up here.
			return "Leaderboards need Steam, and Steam did not answer.";
		}

		public bool IsBoardFound(Leaderboard board)
		{
			return GetBoard(board).state == EBoardState.Found;
		}
	}
}
