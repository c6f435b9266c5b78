// Stand-in for Steamworks.NET (Steam is not running): see README.md
namespace Steamworks
{
	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return new AppId_t(0);
		}

		public static bool IsOverlayEnabled()
		{
			return false;
		}
	}
}
