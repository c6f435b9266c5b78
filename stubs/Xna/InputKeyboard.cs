// Stand-in for XNA 4 (Microsoft.Xna.Framework.Input.Keyboard, KeyboardState): see README.md
namespace Microsoft.Xna.Framework.Input
{
	public struct KeyboardState
	{
		private Keys[] pressed;

		public KeyboardState(params Keys[] keys)
		{
			pressed = keys == null ? new Keys[0] : (Keys[])keys.Clone();
		}

		public Keys[] GetPressedKeys()
		{
			return pressed == null ? new Keys[0] : (Keys[])pressed.Clone();
		}
	}

	// Reports the keys held on the game's form (see InputTracker).
	public static class Keyboard
	{
		public static KeyboardState GetState(PlayerIndex playerIndex)
		{
			return new KeyboardState(InputTracker.GetPressedKeys());
		}
	}
}
