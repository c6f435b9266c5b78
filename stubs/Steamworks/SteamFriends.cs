// Stand-in for Steamworks.NET (Steam is not running): see README.md
namespace Steamworks
{
	public enum EOverlayToStoreFlag
	{
		k_EOverlayToStoreFlag_None = 0,
	}

	public static class SteamFriends
	{
		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
		{
		}

		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			return "";
		}
	}
}
