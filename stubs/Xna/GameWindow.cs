// Stand-in for XNA 4 (Microsoft.Xna.Framework.GameWindow): see README.md
// The window is a real Windows Forms form (Handle is its handle) that shows the back buffer at its top-left
// corner, black around it. When the user resizes it (AllowUserResizing), the back buffer takes the new client
// size and then ClientSizeChanged is raised, as in XNA; sizes set through GraphicsDeviceManager.ApplyChanges
// raise nothing.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Unlike XNA, where GameWindow is abstract and each platform supplies its own subclass, this
	/// stub is a concrete class with an internal constructor and has no ClientBounds property.
	/// </summary>
	public class GameWindow
	{
		private readonly Game game;
		private readonly GameForm form;
		private bool allowUserResizing;
		private bool fullScreen;
		private bool sizingFromCode;
		private bool isActive;
		private bool isClosed;

		internal GameWindow(Game game)
		{
			this.game = game;
			form = new GameForm();
			form.Text = string.Empty;
			form.ClientSize = new Size(800, 480);
			ApplyBorder();
			form.ClientSizeChanged += OnFormClientSizeChanged;
			form.Activated += delegate { isActive = true; };
			form.Deactivate += delegate { isActive = false; };
			form.FormClosed += delegate { isClosed = true; };
		}

		public IntPtr Handle
		{
			get { return form.Handle; }
		}

		public string Title
		{
			get { return form.Text; }
			set { form.Text = value ?? string.Empty; }
		}

		public bool AllowUserResizing
		{
			get { return allowUserResizing; }
			set
			{
				allowUserResizing = value;
				sizingFromCode = true;
				try
				{
					ApplyBorder();
				}
				finally
				{
					sizingFromCode = false;
				}
			}
		}

		public event EventHandler<EventArgs> ClientSizeChanged;

		internal Form Form
		{
			get { return form; }
		}

		// Activated and Deactivate need a window manager; without one (bare Xvfb) the keyboard focus tells.
		internal bool IsActive
		{
			get { return !IsClosed && (isActive || form.ContainsFocus); }
		}

		internal bool IsClosed
		{
			get { return isClosed || form.IsDisposed; }
		}

		internal void Show()
		{
			form.Show();
			form.Activate();
			Application.DoEvents();
		}

		internal void Close()
		{
			if (!form.IsDisposed)
				form.Close();
		}

		internal void Dispose()
		{
			if (!form.IsDisposed)
				form.Dispose();
		}

		// From GraphicsDeviceManager.ApplyChanges: full screen covers the primary screen without a border.
		internal void SetClientSize(int width, int height, bool isFullScreen)
		{
			sizingFromCode = true;
			try
			{
				fullScreen = isFullScreen;
				ApplyBorder();
				if (fullScreen)
					form.Location = Screen.PrimaryScreen.Bounds.Location;
				if (form.ClientSize.Width != width || form.ClientSize.Height != height)
					form.ClientSize = new Size(width, height);
			}
			finally
			{
				sizingFromCode = false;
			}
		}

		internal void Present(GraphicsDevice device)
		{
			form.ShowFrame(device);
		}

		private void ApplyBorder()
		{
			if (fullScreen)
			{
				form.FormBorderStyle = FormBorderStyle.None;
			}
			else
			{
				form.FormBorderStyle = allowUserResizing ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
				form.MaximizeBox = allowUserResizing;
			}
		}

		private void OnFormClientSizeChanged(object sender, EventArgs e)
		{
			if (sizingFromCode)
				return;
			Size size = form.ClientSize;
			if (size.Width <= 0 || size.Height <= 0)
				return;
			GraphicsDeviceManager manager = game.GraphicsDeviceManager;
			if (manager == null)
				return;
			GraphicsDevice device = manager.GraphicsDevice;
			if (device.BackBufferWidth == size.Width && device.BackBufferHeight == size.Height)
				return;
			manager.TakeWindowSize(size.Width, size.Height);
			EventHandler<EventArgs> handler = ClientSizeChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}

	internal sealed class GameForm : Form
	{
		private GraphicsDevice device;

		internal GameForm()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
			BackColor = System.Drawing.Color.Black;
		}

		internal void ShowFrame(GraphicsDevice device)
		{
			this.device = device;
			if (!Visible || IsDisposed)
				return;
			using (System.Drawing.Graphics target = CreateGraphics())
				Paint(target);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Paint(e.Graphics);
		}

		private void Paint(System.Drawing.Graphics target)
		{
			Size client = ClientSize;
			if (device == null)
			{
				target.Clear(System.Drawing.Color.Black);
				return;
			}
			Bitmap frame = device.BackBuffer.Bitmap;
			target.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
			target.DrawImageUnscaled(frame, 0, 0);
			if (client.Width > frame.Width)
				target.FillRectangle(Brushes.Black, frame.Width, 0, client.Width - frame.Width, client.Height);
			if (client.Height > frame.Height)
				target.FillRectangle(Brushes.Black, 0, frame.Height, Math.Min(client.Width, frame.Width), client.Height - frame.Height);
		}
	}
}
