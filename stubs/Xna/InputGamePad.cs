// Stand-in for XNA 4 (Microsoft.Xna.Framework.Input.GamePad and its state types): see README.md
using System;

namespace Microsoft.Xna.Framework.Input
{
	[Flags]
	public enum Buttons
	{
		DPadLeft = 4,
		DPadRight = 8,
		Start = 16,
		Back = 32,
		LeftStick = 64,
		RightStick = 128,
		LeftShoulder = 256,
		A = 4096,
		B = 8192,
		X = 16384,
		Y = 32768
	}

	public struct GamePadButtons
	{
		public ButtonState A { get { return ButtonState.Released; } }
		public ButtonState B { get { return ButtonState.Released; } }
		public ButtonState X { get { return ButtonState.Released; } }
		public ButtonState RightShoulder { get { return ButtonState.Released; } }
	}

	public struct GamePadThumbSticks
	{
		public Vector2 Left { get { return Vector2.Zero; } }
	}

	public struct GamePadTriggers
	{
		public float Left { get { return 0f; } }
		public float Right { get { return 0f; } }
	}

	// No game pad is ever connected (XNA's state of a disconnected pad): all released, sticks centred.
	public struct GamePadState
	{
		public GamePadButtons Buttons { get { return new GamePadButtons(); } }
		public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
		public GamePadTriggers Triggers { get { return new GamePadTriggers(); } }

		public bool IsButtonDown(Buttons button)
		{
			return false;
		}
	}

	public static class GamePad
	{
		/// <summary>
		/// playerIndex is ignored and every player gets the same empty state, where XNA reads that
		/// player's own pad.
		/// </summary>
		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			return new GamePadState();
		}
	}
}
