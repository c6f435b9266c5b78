namespace DungeonMans
{
	/// <summary>
	/// A mastery a character class starts with, from the class def's "mastery" keys: the mastery
	/// archetype and the points already spent in it.
	/// </summary>
	public struct ClassStartingMastery
	{
		public string strClass;
		public int iRanks;
	}
}
