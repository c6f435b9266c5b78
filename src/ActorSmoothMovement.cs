using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// The in-between position of an actor gliding from one tile to the next. It is a struct held
	/// by value on dmActor, so it needs no construction: BeginSmoothMove fills it and
	/// UpdateSmoothMovement steps vCurrentPosition toward vDestinationPosition.
	/// </summary>
	public struct ActorSmoothMovement
	{
		public Vector2 vCurrentPosition;		// where the actor is drawn right now, in tiles
		public Vector2 vDestinationPosition;	// the tile the move ends on
		public float fTilesPerSecond;			// speed of the glide
		public int iMoveTicks;					// updates since the move began
	}
}
