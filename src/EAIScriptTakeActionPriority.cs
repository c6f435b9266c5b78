namespace DungeonMans
{
	/// <summary>
	/// Order in which a creature's "take action" AI scripts (from perks, key "actionpriority")
	/// are tried each turn: the battle cache keeps them in a sorted list, lowest value first. Two
	/// scripts on one creature can't share a priority.
	/// </summary>
	public enum EAIScriptTakeActionPriority
	{
		highest,
		high,
		normal,
		low,
		lowest,
	}
}
