using System;

namespace DungeonMans
{
	/// <summary>
	/// Size in pixels of one tile cell on the game's tile textures (and of a tile drawn at 1:1).
	/// </summary>
	public static class dmTextureTileSize
	{
		public const int x = 64;
		public const int y = 64;
	}
}
