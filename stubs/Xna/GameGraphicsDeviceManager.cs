// Stand-in for XNA 4 (Microsoft.Xna.Framework.GraphicsDeviceManager): see README.md
// Makes the game's GraphicsDevice at once (back buffer 800x480, as XNA's default). ApplyChanges gives the back
// buffer the preferred size and sizes the window's client area to match (full screen: borderless at the
// screen's top-left corner). Vertical sync is only a setting.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	public class GraphicsDeviceManager
	{
		private readonly Game game;
		private readonly GraphicsDevice graphicsDevice;

		public GraphicsDeviceManager(Game game)
		{
			if (game == null)
				throw new ArgumentNullException("game");
			if (game.GraphicsDeviceManager != null)
				throw new ArgumentException("The game already has a GraphicsDeviceManager.", "game");
			this.game = game;
			PreferredBackBufferWidth = 800;
			PreferredBackBufferHeight = 480;
			SynchronizeWithVerticalRetrace = true;
			graphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
			game.GraphicsDeviceManager = this;
			game.Window.SetClientSize(PreferredBackBufferWidth, PreferredBackBufferHeight, false);
		}

		public GraphicsDevice GraphicsDevice
		{
			get { return graphicsDevice; }
		}

		public int PreferredBackBufferWidth { get; set; }

		public int PreferredBackBufferHeight { get; set; }

		public bool IsFullScreen { get; set; }

		public bool SynchronizeWithVerticalRetrace { get; set; }

		public void ApplyChanges()
		{
			graphicsDevice.ResizeBackBuffer(PreferredBackBufferWidth, PreferredBackBufferHeight);
			game.Window.SetClientSize(graphicsDevice.BackBufferWidth, graphicsDevice.BackBufferHeight, IsFullScreen);
		}

		// The user resized the window: the back buffer follows its client area.
		internal void TakeWindowSize(int width, int height)
		{
			PreferredBackBufferWidth = width;
			PreferredBackBufferHeight = height;
			graphicsDevice.ResizeBackBuffer(width, height);
		}
	}
}
