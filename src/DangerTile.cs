namespace DungeonMans
{
	/// <summary>
	/// A tile marked dangerous for a number of rounds, for example by a power that is about to
	/// land there, and the actor that made it so.
	/// </summary>
	public class DangerTile
	{
		public WorldTile tile;
		public int iDuration;           // rounds left; the tile is dropped at 0
		public dmActor dangerInducer;
	}
}
