// Stand-in for XNA 4 (Microsoft.Xna.Framework.Input.Mouse, MouseState, ButtonState): see README.md
namespace Microsoft.Xna.Framework.Input
{
	public enum ButtonState
	{
		Released = 0,
		Pressed = 1
	}

	public struct MouseState
	{
		private int x;
		private int y;
		private int scrollWheelValue;
		private ButtonState leftButton;
		private ButtonState middleButton;
		private ButtonState rightButton;
		private ButtonState xButton1;
		private ButtonState xButton2;

		/// <summary>
		/// Internal here, while XNA's constructor with these arguments is public, so code outside
		/// this assembly cannot build a MouseState.
		/// </summary>
		internal MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton, ButtonState xButton1, ButtonState xButton2)
		{
			this.x = x;
			this.y = y;
			this.scrollWheelValue = scrollWheel;
			this.leftButton = leftButton;
			this.middleButton = middleButton;
			this.rightButton = rightButton;
			this.xButton1 = xButton1;
			this.xButton2 = xButton2;
		}

		public int X { get { return x; } }
		public int Y { get { return y; } }
		public int ScrollWheelValue { get { return scrollWheelValue; } }
		public ButtonState LeftButton { get { return leftButton; } }
		public ButtonState MiddleButton { get { return middleButton; } }
		public ButtonState RightButton { get { return rightButton; } }
		public ButtonState XButton1 { get { return xButton1; } }
		public ButtonState XButton2 { get { return xButton2; } }
	}

	// Reports the mouse over the game's form (see InputTracker); positions are relative to its client area.
	public static class Mouse
	{
		public static MouseState GetState()
		{
			return InputTracker.GetMouseState();
		}

		public static void SetPosition(int x, int y)
		{
			InputTracker.SetMousePosition(x, y);
		}
	}
}
