namespace DungeonMans
{
	/// <summary>
	/// One upgrade hammer of the armory: the magic modifier it applies, how it is shown, its type
	/// and tier, and whether the player has unlocked it.
	/// </summary>
	public class HammerUnlockData
	{
		public string strArchetype;         // magic modifier archetype
		public string strFriendlyName;
		public string strDescription;
		public UpgradeHammerType hammerType;
		public int iTier;
		public bool bUnlocked;
		public bool bRemoveThisBecauseWeRetiredTheHammer;
	}
}
