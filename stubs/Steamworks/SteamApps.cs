// Stand-in for Steamworks.NET (Steam is not running): see README.md
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamApps
	{
		// Nothing is owned unless a test says so.
		static readonly HashSet<uint> owned = new HashSet<uint>();

		public static bool BIsDlcInstalled(AppId_t appID)
		{
			return owned.Contains(appID.m_AppId);
		}

		// For tests only.
		public static void SetOwnedForTest(AppId_t app, bool isOwned)
		{
			if (isOwned)
				owned.Add(app.m_AppId);
			else
				owned.Remove(app.m_AppId);
		}
	}
}
