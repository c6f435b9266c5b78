// Stand-in for XNA 4 (Microsoft.Xna.Framework.Input): see README.md
// Feeds Keyboard and Mouse from the game's Windows Forms form. The form's UI thread writes, the game thread
// reads; every access takes the same lock.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
	internal static class InputTracker
	{
		private static readonly object sync = new object();
		private static readonly bool[] keyDown = new bool[256];
		private static Form form;
		private static int mouseX;
		private static int mouseY;
		private static int wheel;
		private static ButtonState left;
		private static ButtonState middle;
		private static ButtonState right;
		private static ButtonState x1;
		private static ButtonState x2;

		// Called by the game window once its form exists.
		internal static void Attach(Form target)
		{
			lock (sync)
			{
				form = target;
			}
			target.KeyPreview = true;
			target.KeyDown += OnKeyDown;
			target.KeyUp += OnKeyUp;
			target.Deactivate += OnDeactivate;
			target.LostFocus += OnDeactivate;
			HookMouse(target);
		}

		// Mouse events go to the control under the cursor, so child controls of the form report too.
		private static void HookMouse(Control control)
		{
			control.PreviewKeyDown += OnPreviewKeyDown;
			control.MouseMove += OnMouseMove;
			control.MouseDown += OnMouseDown;
			control.MouseUp += OnMouseUp;
			control.MouseWheel += OnMouseWheel;
			control.ControlAdded += OnControlAdded;
			foreach (Control child in control.Controls)
				HookMouse(child);
		}

		private static void OnControlAdded(object sender, ControlEventArgs e)
		{
			HookMouse(e.Control);
		}

		// Arrow keys and Tab reach KeyDown instead of moving the focus between controls.
		private static void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			e.IsInputKey = true;
		}

		// Windows Forms key codes are the Windows virtual-key codes, as XNA's Keys; the generic
		// Shift/Control/Alt codes become the left-hand keys.
		private static int ToXnaKey(System.Windows.Forms.Keys keyCode)
		{
			switch (keyCode)
			{
				case System.Windows.Forms.Keys.ShiftKey:
					return (int)Keys.LeftShift;
				case System.Windows.Forms.Keys.ControlKey:
					return (int)Keys.LeftControl;
				case System.Windows.Forms.Keys.Menu:
					return (int)Keys.LeftAlt;
			}
			int code = (int)(keyCode & System.Windows.Forms.Keys.KeyCode);
			if (code <= 0 || code > 255 || !Enum.IsDefined(typeof(Keys), code))
				return -1;
			return code;
		}

		private static void OnKeyDown(object sender, KeyEventArgs e)
		{
			int key = ToXnaKey(e.KeyCode);
			if (key < 0)
				return;
			lock (sync)
			{
				keyDown[key] = true;
			}
		}

		private static void OnKeyUp(object sender, KeyEventArgs e)
		{
			int key = ToXnaKey(e.KeyCode);
			if (key < 0)
				return;
			lock (sync)
			{
				keyDown[key] = false;
			}
		}

		// Keys and buttons released outside the window would never report their release. Without a window
		// manager no form is ever activated, so losing the keyboard focus counts too.
		private static void OnDeactivate(object sender, EventArgs e)
		{
			lock (sync)
			{
				Array.Clear(keyDown, 0, keyDown.Length);
				left = middle = right = x1 = x2 = ButtonState.Released;
			}
		}

		private static void TrackPosition(object sender, MouseEventArgs e)
		{
			Control control = (Control)sender;
			System.Drawing.Point p = new System.Drawing.Point(e.X, e.Y);
			Form target = form;
			if (target != null && control != target)
				p = target.PointToClient(control.PointToScreen(p));
			mouseX = p.X;
			mouseY = p.Y;
		}

		private static void OnMouseMove(object sender, MouseEventArgs e)
		{
			lock (sync)
			{
				TrackPosition(sender, e);
			}
		}

		private static void SetButton(MouseButtons button, ButtonState state)
		{
			switch (button)
			{
				case MouseButtons.Left:
					left = state;
					break;
				case MouseButtons.Middle:
					middle = state;
					break;
				case MouseButtons.Right:
					right = state;
					break;
				case MouseButtons.XButton1:
					x1 = state;
					break;
				case MouseButtons.XButton2:
					x2 = state;
					break;
			}
		}

		private static void OnMouseDown(object sender, MouseEventArgs e)
		{
			lock (sync)
			{
				TrackPosition(sender, e);
				SetButton(e.Button, ButtonState.Pressed);
			}
			// A click on the game window takes the keyboard back from another window of the game.
			if (form != null && !form.ContainsFocus)
				form.Focus();
		}

		private static void OnMouseUp(object sender, MouseEventArgs e)
		{
			lock (sync)
			{
				TrackPosition(sender, e);
				SetButton(e.Button, ButtonState.Released);
			}
		}

		// XNA's ScrollWheelValue is the running sum of wheel deltas (120 a notch).
		private static void OnMouseWheel(object sender, MouseEventArgs e)
		{
			lock (sync)
			{
				wheel += e.Delta;
			}
		}

		// In ascending key order, as XNA lists them.
		internal static Keys[] GetPressedKeys()
		{
			List<Keys> keys = new List<Keys>();
			lock (sync)
			{
				for (int i = 0; i < keyDown.Length; i++)
				{
					if (keyDown[i])
						keys.Add((Keys)i);
				}
			}
			return keys.ToArray();
		}

		internal static MouseState GetMouseState()
		{
			lock (sync)
			{
				return new MouseState(mouseX, mouseY, wheel, left, middle, right, x1, x2);
			}
		}

		// Moves the real cursor to a point of the form's client area (on the form's thread).
		internal static void SetMousePosition(int x, int y)
		{
			Form target;
			lock (sync)
			{
				mouseX = x;
				mouseY = y;
				target = form;
			}
			if (target == null || target.IsDisposed || !target.IsHandleCreated)
				return;
			MethodInvoker move = delegate
			{
				Cursor.Position = target.PointToScreen(new System.Drawing.Point(x, y));
			};
			if (target.InvokeRequired)
				target.BeginInvoke(move);
			else
				move();
		}
	}
}
