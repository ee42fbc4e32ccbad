// Stand-in for Steamworks.NET's SteamUserStats: stats, achievements and leaderboards of the local user, kept under persistentDataPath/steam.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	public static class SteamUserStats
	{
		private class StatsFile
		{
			public Dictionary<string, int> stats = new Dictionary<string, int>();
			public Dictionary<string, bool> achievements = new Dictionary<string, bool>();
		}

		private class BoardFile
		{
			public bool descending;
			public List<BoardEntry> entries = new List<BoardEntry>();
		}

		private class BoardEntry
		{
			public ulong user;
			public int score;
			public int[] details;
		}

		private const string StatsFileName = "stats.json";

		// The stats as the client holds them (null until RequestCurrentStats); StoreStats writes them to the file.
		private static StatsFile current;
		private static readonly List<string> boards = new List<string>();
		private static readonly List<LeaderboardEntry_t[]> downloads = new List<LeaderboardEntry_t[]>();
		private static readonly List<int[][]> downloadDetails = new List<int[][]>();

		internal static void Forget()
		{
			current = null;
			boards.Clear();
			downloads.Clear();
			downloadDetails.Clear();
		}

		public static bool RequestCurrentStats()
		{
			if (!SteamAPI.IsRunning)
				return false;
			if (current == null)
				current = SteamAPI.Load<StatsFile>(StatsFileName);
			SteamAPI.Broadcast(new UserStatsReceived_t { m_nGameID = (uint)SteamUtils.GetAppID(), m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			if (current == null)
				return false;
			// Any name reads as 0 here; Steamworks.NET returns false for a stat missing from the
			// app's schema.
			current.stats.TryGetValue(pchName, out pData);
			return true;
		}

		public static bool SetStat(string pchName, int nData)
		{
			if (current == null)
				return false;
			// Any name is accepted here, where Steamworks.NET refuses one missing from the schema.
			current.stats[pchName] = nData;
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = false;
			if (current == null)
				return false;
			current.achievements.TryGetValue(pchName, out pbAchieved);
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			if (current == null)
				return false;
			current.achievements[pchName] = true;
			return true;
		}

		public static bool ClearAchievement(string pchName)
		{
			if (current == null)
				return false;
			current.achievements[pchName] = false;
			return true;
		}

		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			if (current == null)
				return false;
			SteamAPI.Broadcast(new UserAchievementStored_t { m_nGameID = (uint)SteamUtils.GetAppID(), m_rgchAchievementName = pchName, m_nCurProgress = nCurProgress, m_nMaxProgress = nMaxProgress });
			return true;
		}

		// Writes the stats; each achievement unlocked since the last store is reported as stored (max progress 0).
		public static bool StoreStats()
		{
			if (current == null || !SteamAPI.IsRunning)
				return false;
			StatsFile stored = SteamAPI.Load<StatsFile>(StatsFileName);
			// No UserStatsStored_t is broadcast here, unlike Steamworks.NET, which sends one after
			// each store.
			SteamAPI.Save(StatsFileName, current);
			foreach (KeyValuePair<string, bool> a in current.achievements)
			{
				bool was;
				if (a.Value && !(stored.achievements.TryGetValue(a.Key, out was) && was))
					SteamAPI.Broadcast(new UserAchievementStored_t { m_nGameID = (uint)SteamUtils.GetAppID(), m_rgchAchievementName = a.Key });
			}
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			if (current == null)
				return false;
			current.stats.Clear();
			if (bAchievementsToo)
				current.achievements.Clear();
			SteamAPI.Save(StatsFileName, current);
			return true;
		}

		private static string BoardFileName(string name)
		{
			return "leaderboard_" + name + ".json";
		}

		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
		{
			if (!SteamAPI.IsRunning)
				return new SteamAPICall_t();
			if (!System.IO.File.Exists(SteamAPI.PathOf(BoardFileName(pchLeaderboardName))))
				SteamAPI.Save(BoardFileName(pchLeaderboardName), new BoardFile { descending = eLeaderboardSortMethod == ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending });
			if (!boards.Contains(pchLeaderboardName))
				boards.Add(pchLeaderboardName);
			SteamLeaderboard_t handle = new SteamLeaderboard_t((ulong)(boards.IndexOf(pchLeaderboardName) + 1));
			return SteamAPI.Post(new LeaderboardFindResult_t { m_hSteamLeaderboard = handle, m_bLeaderboardFound = 1 });
		}

		private static string BoardName(SteamLeaderboard_t hSteamLeaderboard)
		{
			int index = (int)hSteamLeaderboard.m_SteamLeaderboard - 1;
			return SteamAPI.IsRunning && index >= 0 && index < boards.Count ? boards[index] : null;
		}

		// Global rank (from 1) of the user's entry, 0 when the user has none.
		private static int RankOf(BoardFile board, ulong user)
		{
			return board.entries.FindIndex(e => e.user == user) + 1;
		}

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			string name = BoardName(hSteamLeaderboard);
			if (name == null)
				return new SteamAPICall_t();
			BoardFile board = SteamAPI.Load<BoardFile>(BoardFileName(name));
			ulong user = SteamAPI.LocalUser.m_SteamID;
			int previousRank = RankOf(board, user);
			BoardEntry old = board.entries.Find(e => e.user == user);
			bool better = old == null || (board.descending ? nScore > old.score : nScore < old.score);
			bool changed = better || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate;
			if (changed)
			{
				// The new score goes after those it ties with, which reached it first.
				board.entries.Remove(old);
				// Details are kept without Steamworks' limit of 64 per entry.
				board.entries.Add(new BoardEntry { user = user, score = nScore, details = (pScoreDetails ?? new int[0]).Take(cScoreDetailsCount).ToArray() });
				board.entries = (board.descending ? board.entries.OrderByDescending(e => e.score) : board.entries.OrderBy(e => e.score)).ToList();
				SteamAPI.Save(BoardFileName(name), board);
			}
			return SteamAPI.Post(new LeaderboardScoreUploaded_t
			{
				m_bSuccess = 1,
				m_hSteamLeaderboard = hSteamLeaderboard,
				m_nScore = nScore,
				m_bScoreChanged = (byte)(changed ? 1 : 0),
				m_nGlobalRankNew = RankOf(board, user),
				m_nGlobalRankPrevious = previousRank,
			});
		}

		// Global: the ranks from nRangeStart to nRangeEnd (both counted from 1); Friends: the local user, who has no friends here.
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends)
				return Download(hSteamLeaderboard, (e, rank) => e.user == SteamAPI.LocalUser.m_SteamID);
			return Download(hSteamLeaderboard, (e, rank) => rank >= Math.Max(nRangeStart, 1) && rank <= nRangeEnd);
		}

		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			return Download(hSteamLeaderboard, (e, rank) => prgUsers.Take(cUsers).Any(u => u.m_SteamID == e.user));
		}

		private static SteamAPICall_t Download(SteamLeaderboard_t hSteamLeaderboard, Func<BoardEntry, int, bool> wanted)
		{
			string name = BoardName(hSteamLeaderboard);
			if (name == null)
				return new SteamAPICall_t();
			List<BoardEntry> all = SteamAPI.Load<BoardFile>(BoardFileName(name)).entries;
			List<int> ranks = Enumerable.Range(1, all.Count).Where(rank => wanted(all[rank - 1], rank)).ToList();
			downloads.Add(ranks.Select(rank => new LeaderboardEntry_t { m_steamIDUser = new CSteamID(all[rank - 1].user), m_nGlobalRank = rank, m_nScore = all[rank - 1].score }).ToArray());
			downloadDetails.Add(ranks.Select(rank => all[rank - 1].details).ToArray());
			return SteamAPI.Post(new LeaderboardScoresDownloaded_t
			{
				m_hSteamLeaderboard = hSteamLeaderboard,
				m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t((ulong)downloads.Count),
				m_cEntryCount = ranks.Count,
			});
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = new LeaderboardEntry_t();
			int download = (int)hSteamLeaderboardEntries.m_SteamLeaderboardEntries - 1;
			if (download < 0 || download >= downloads.Count || index < 0 || index >= downloads[download].Length)
				return false;
			pLeaderboardEntry = downloads[download][index];
			int[] details = downloadDetails[download][index];
			if (pDetails != null)
				Array.Copy(details, pDetails, Math.Min(Math.Min(cDetailsMax, pDetails.Length), details.Length));
			return true;
		}
	}
}
