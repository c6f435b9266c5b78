namespace DungeonMans
{
	/// <summary>
	/// Holder for the maze builder a gateway can carry into world generation. Nothing in the game
	/// reads or fills it beyond the reference on dmGateway.
	/// </summary>
	public class WorldGenMazeMan_Manager
	{
	}
}
