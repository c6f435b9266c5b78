namespace DungeonMans
{
	/// <summary>
	/// For one item set: how many of its pieces a creature has equipped, and the set's bonus data.
	/// </summary>
	public class EquippedSetBonus
	{
		public eItemSet setId;
		public int itemCount;
		public dmSetBonus bonus;        // null for eItemSet.none
	}
}
