namespace DungeonMans
{
	/// <summary>
	/// A waypoint used while carving a cave level from west to east. Markers of neighbouring
	/// sections are linked to each other as they are joined by a passage.
	/// </summary>
	public class CaveBuildMarker
	{
		public int iTileNum;            // tile index in the level
		public bool bIsWestEnd;
		public bool bIsEastEnd;
		public CaveBuildMarker west;
		public CaveBuildMarker east;
	}
}
