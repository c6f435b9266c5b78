using System;

namespace DungeonMans
{
	/// <summary>
	/// One achievement as kept for Steam by dmChievo: its id (whose name is the Steam API name),
	/// the friendly name and description, and whether it was granted this session.
	/// </summary>
	public class SteamAchievement_t
	{
		public AchievementEnum m_eAchievementID;
		public string m_strName;
		public string m_strDescription;
		public bool m_bAchieved;

		public SteamAchievement_t(AchievementEnum achievementID, string strName, string strDescription)
		{
			m_eAchievementID = achievementID;
			m_strName = strName;
			m_strDescription = strDescription;
			m_bAchieved = false;
		}
	}
}
