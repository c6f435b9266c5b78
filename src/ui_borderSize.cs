using System;

namespace DungeonMans
{
	/// <summary>
	/// Stack levels for click frames, by how far in front of the screen's backdrop (level 0)
	/// they sit.
	/// </summary>
	public static class ui_borderSize
	{
		public const int Small = 2;
	}
}
