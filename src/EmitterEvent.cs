using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// One timed event of a dmEmitter: the archetype of the emitter or particle effect to spawn,
	/// the time in milliseconds after the emitter starts at which it fires, an optional offset
	/// from the emitter, and whether it has fired in the current cycle.
	/// </summary>
	public class EmitterEvent
	{
		public string effect;
		public int iTimeToPlay;
		public Vector2 offsetFromEmitter;
		public bool bFired;
	}
}
