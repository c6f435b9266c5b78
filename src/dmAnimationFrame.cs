using System;

namespace DungeonMans
{
	/// <summary>
	/// One frame of a dmAnimation: the cell of the sprite sheet to show (xLoc, yLoc) and the time,
	/// in seconds from the start of the animation, at which this frame begins. A struct, so the
	/// frame lists of copied animations hold their own values.
	/// </summary>
	public struct dmAnimationFrame
	{
		public int xLoc;
		public int yLoc;
		public float fTimeToPlay;
	}
}
