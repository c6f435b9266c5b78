using System.Collections.Generic;

namespace DungeonMans
{
	/// <summary>
	/// One seed of the overworld's Voronoi terrain pass: its anchor tile, the terrain it paints and
	/// the ids of the tiles closest to it. A struct, so a freshly made array of zones is usable at
	/// once.
	/// </summary>
	public struct VoronoiZone
	{
		public LocValue anchorTile;
		public TerrainType myTerrainType;
		public List<int> containedTileIDs;
	}
}
