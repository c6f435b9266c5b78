// Stand-in for XNA 4 (Microsoft.Xna.Framework.Media): see README.md
// Silent: the player keeps its state (volume, repeat, playing/stopped) and makes no sound.
namespace Microsoft.Xna.Framework.Media
{
	public enum MediaState
	{
		Stopped = 0,
		Playing = 1,
		Paused = 2
	}

	public sealed class Song
	{
		// Made by ContentManager.Load<Song>(name).
		internal Song(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public static class MediaPlayer
	{
		private static float volume = 1f;
		private static MediaState state = MediaState.Stopped;

		public static bool IsRepeating { get; set; }

		// As XNA: clamped to [0, 1].
		public static float Volume
		{
			get { return volume; }
			set { volume = value < 0f ? 0f : (value > 1f ? 1f : value); }
		}

		public static MediaState State
		{
			get { return state; }
		}

		public static void Play(Song song)
		{
			state = MediaState.Playing;
		}

		public static void Stop()
		{
			state = MediaState.Stopped;
		}
	}
}
