// Stand-in for XNA 4 (Microsoft.Xna.Framework.Audio): see README.md
// Silent: sounds keep their state (volume, playing/stopped) and make no sound.
using System;

namespace Microsoft.Xna.Framework.Audio
{
	public enum SoundState
	{
		Playing = 0,
		Paused = 1,
		Stopped = 2
	}

	public class SoundEffect
	{
		// Made by ContentManager.Load<SoundEffect>(name).
		internal SoundEffect(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public SoundEffectInstance CreateInstance()
		{
			return new SoundEffectInstance();
		}
	}

	public class SoundEffectInstance : IDisposable
	{
		private float volume = 1f;
		private SoundState state = SoundState.Stopped;

		internal SoundEffectInstance()
		{
		}

		public float Pitch { get; set; }

		// As XNA: 0 to 1.
		public float Volume
		{
			get { return volume; }
			set
			{
				if (value < 0f || value > 1f)
					throw new ArgumentOutOfRangeException("value");
				volume = value;
			}
		}

		public SoundState State
		{
			get { return state; }
		}

		public void Play()
		{
			state = SoundState.Playing;
		}

		public void Stop()
		{
			state = SoundState.Stopped;
		}

		public void Dispose()
		{
			state = SoundState.Stopped;
		}
	}
}
