namespace DungeonMans
{
	/// <summary>
	/// An item a creature holds in telekinetic orbit: the item to throw and the emitter that draws
	/// it circling, which is removed when the item is thrown.
	/// </summary>
	public class TKOrbitingItem
	{
		public dmItem item;
		public dmEmitter emitter;
	}
}
