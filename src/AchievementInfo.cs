using System;

namespace DungeonMans
{
	/// <summary>
	/// One entry of dmChievo.achievementInfoList: the title shown for an achievement, its id and
	/// where it counts.
	/// </summary>
	public class AchievementInfo
	{
		public string strFriendlyName;
		public AchievementEnum id;
		public AchievementScope scope;
	}
}
