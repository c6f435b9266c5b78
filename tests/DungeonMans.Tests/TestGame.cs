using System;
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DungeonMans.Tests
{
    /// <summary>
    /// The game as Program.Main starts it (constructor, then Initialize, which loads the content), with the
    /// frames stepped by the test instead of Game.Run's loop.
    /// </summary>
    public class TestGame : dmGame, IDisposable
    {
        static readonly TimeSpan step = TimeSpan.FromMilliseconds(16);
        TimeSpan total;

        public static TestGame Start()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            TestGame game = new TestGame();
            game.Initialize();
            return game;
        }

        /// <summary>
        /// A feedback upload the test started finishes before the next test's game takes over the statics.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (PhoneHomeThread != null)
                PhoneHomeThread.Join();
            Dispose();
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                total += step;
                GameTime time = new GameTime(total, step);
                Update(time);
                Draw(time);
            }
        }
    }
}
