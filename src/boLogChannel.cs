using System;

namespace DungeonMans
{
	/// <summary>
	/// Levels passed to Debugger.Log for the game's own diagnostics.
	/// </summary>
	public enum boLogChannel
	{
		WARNING
	}
}
