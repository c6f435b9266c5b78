namespace DungeonMans
{
	/// <summary>
	/// One entry of a dmTable: the result text and its weight (for a non-random table, its sort
	/// order). A struct, so each Add into the member list stores a copy.
	/// </summary>
	public struct TableMember
	{
		public string value;
		public int weight;
	}
}
