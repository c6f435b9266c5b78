// Stand-in for XNA 4 (Microsoft.Xna.Framework.Game, GameTime): see README.md
// Run() works on the thread that calls it, through the window's Windows Forms message pump: Initialize (whose
// base calls LoadContent), show the window, then loop { Application.DoEvents(); Update and Draw; sleep to the
// next step } until Exit() or the window closes, then UnloadContent. With IsFixedTimeStep each Update advances
// the game by TargetElapsedTime (several Updates catch up after a slow frame, at most 500 ms worth), and one
// Draw follows; without it each frame has one Update and one Draw of the real time gone. After each Draw the
// back buffer is shown on the window.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	public class Game : IDisposable
	{
		private static readonly TimeSpan MaxElapsedTime = TimeSpan.FromMilliseconds(500);

		private readonly GameWindow window;
		private readonly ContentManager content;
		private TimeSpan targetElapsedTime = TimeSpan.FromTicks(166667);
		private bool exitRequested;
		private bool disposed;

		public Game()
		{
			window = new GameWindow(this);
			content = new ContentManager(this);
			IsFixedTimeStep = true;
			Microsoft.Xna.Framework.Input.InputTracker.Attach(window.Form);
		}

		internal GraphicsDeviceManager GraphicsDeviceManager { get; set; }

		public GameWindow Window
		{
			get { return window; }
		}

		public ContentManager Content
		{
			get { return content; }
		}

		public GraphicsDevice GraphicsDevice
		{
			get { return GraphicsDeviceManager != null ? GraphicsDeviceManager.GraphicsDevice : null; }
		}

		// True while the game's window is the active window.
		public bool IsActive
		{
			get { return window.IsActive; }
		}

		public bool IsFixedTimeStep { get; set; }

		public TimeSpan TargetElapsedTime
		{
			get { return targetElapsedTime; }
			set
			{
				if (value <= TimeSpan.Zero)
					throw new ArgumentOutOfRangeException("value");
				targetElapsedTime = value;
			}
		}

		public void Run()
		{
			if (GraphicsDevice == null)
				throw new InvalidOperationException("No graphics device: the game must make a GraphicsDeviceManager.");
			Initialize();
			window.Show();

			Stopwatch clock = Stopwatch.StartNew();
			TimeSpan previous = clock.Elapsed;
			TimeSpan total = TimeSpan.Zero;
			TimeSpan accumulated = TimeSpan.Zero;
			while (!ShouldStop())
			{
				Application.DoEvents();
				if (ShouldStop())
					break;

				TimeSpan now = clock.Elapsed;
				TimeSpan elapsed = now - previous;
				previous = now;

				if (!IsFixedTimeStep)
				{
					total += elapsed;
					GameTime frameTime = new GameTime(total, elapsed);
					Update(frameTime);
					if (ShouldStop())
						break;
					DrawFrame(frameTime);
					continue;
				}

				accumulated += elapsed;
				if (accumulated < targetElapsedTime)
				{
					Thread.Sleep((int)(targetElapsedTime - accumulated).TotalMilliseconds);
					continue;
				}
				if (accumulated > MaxElapsedTime)
					accumulated = MaxElapsedTime;

				int steps = 0;
				while (accumulated >= targetElapsedTime && !ShouldStop())
				{
					accumulated -= targetElapsedTime;
					total += targetElapsedTime;
					steps++;
					Update(new GameTime(total, targetElapsedTime));
				}
				if (ShouldStop())
					break;
				DrawFrame(new GameTime(total, TimeSpan.FromTicks(targetElapsedTime.Ticks * steps)));
			}

			UnloadContent();
			window.Close();
		}

		public void Exit()
		{
			exitRequested = true;
		}

		protected virtual void Initialize()
		{
			LoadContent();
		}

		protected virtual void LoadContent()
		{
		}

		protected virtual void UnloadContent()
		{
		}

		protected virtual void Update(GameTime gameTime)
		{
		}

		protected virtual void Draw(GameTime gameTime)
		{
		}

		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			window.Dispose();
		}

		private bool ShouldStop()
		{
			return exitRequested || window.IsClosed;
		}

		private void DrawFrame(GameTime gameTime)
		{
			Draw(gameTime);
			window.Present(GraphicsDevice);
		}
	}

	public class GameTime
	{
		private readonly TimeSpan totalGameTime;
		private readonly TimeSpan elapsedGameTime;

		public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
		{
			this.totalGameTime = totalGameTime;
			this.elapsedGameTime = elapsedGameTime;
		}

		public TimeSpan TotalGameTime
		{
			get { return totalGameTime; }
		}

		public TimeSpan ElapsedGameTime
		{
			get { return elapsedGameTime; }
		}
	}
}
