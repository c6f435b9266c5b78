using System;

namespace DungeonMans
{
	/// <summary>
	/// One tab of the in-game menu: which page it opens and the label drawn for it. A struct, so
	/// the renderer's tab array can be filled in place.
	/// </summary>
	public struct GameMenuTab
	{
		public GameMenuTabInfo gmt;
		public string strDisplayText;
	}
}
