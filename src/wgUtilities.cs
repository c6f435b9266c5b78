using System;

namespace DungeonMans
{
	/// <summary>
	/// Helpers shared by the world generator's file handling.
	/// </summary>
	public static class wgUtilities
	{
		// The separator the save code writes between folders of a save path ("worlds\" + name + "\").
		public const string strFileLocationSeperator = "\\";
	}
}
