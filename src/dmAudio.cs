using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
	/// <summary>
	/// Sound effects and music. Sounds are loaded by name from Content/Audio and music from
	/// Content/Music the first time they are asked for; a name with no content is remembered and
	/// stays silent. Volumes are 0 to 100 and are kept in settings.ini by the game.
	/// One song plays at a time. A queued song starts when the current one ends, a song can be
	/// held back for some seconds (EnterArea), and the music can fade out or be ducked under
	/// dialogue and brought back up. Update must run every frame for any of that to move.
	/// </summary>
	public static class dmAudio
	{
		public static bool bInitialized;
		public static int musicVolume = 80;
		public static int sfxVolume = 100;

		static Dictionary<string, SoundEffect> loadedSounds = new Dictionary<string, SoundEffect>();
		static Dictionary<string, Song> loadedSongs = new Dictionary<string, Song>();
		static List<SoundEffectInstance> playingSounds = new List<SoundEffectInstance>();

		static string strCurrentTrack;			// the song MediaPlayer is playing
		static string strQueuedTrack;			// starts when the current song ends
		static string strDelayedTrack;			// starts when fDelayedTrackTimer runs out
		static float fDelayedTrackTimer;

		static bool bFadingOut;
		static float fFadeTime;
		static float fFadeTimer;

		static float fDuckLevel = 1.0f;			// share of the music volume while ducked
		static float fDuckTarget = 1.0f;
		static float fDuckSpeed;				// change of fDuckLevel per second

		const float kDefaultDuckLevel = 0.3f;
		const string kTitleTrack = "title";
		const string kOverworldTrack = "overworld";

		public static void Initialize()
		{
			MediaPlayer.IsRepeating = true;
			ApplyMusicVolume();
			bInitialized = true;
		}

		#region Volume
		public static void SetMusicVolume(int iVolume)
		{
			musicVolume = (int)MathHelper.Clamp(iVolume, 0, 100);
			ApplyMusicVolume();
		}

		public static void SetSFXVolume(int iVolume)
		{
			sfxVolume = (int)MathHelper.Clamp(iVolume, 0, 100);
		}

		public static void ChangeMusicVolume(int iDelta)
		{
			SetMusicVolume(musicVolume + iDelta);
		}

		public static void ChangeSFXVolume(int iDelta)
		{
			SetSFXVolume(sfxVolume + iDelta);
		}

		static void ApplyMusicVolume()
		{
			float fVolume = musicVolume / 100.0f * fDuckLevel;
			if (bFadingOut && fFadeTime > 0)
			{
				fVolume *= MathHelper.Clamp(fFadeTimer / fFadeTime, 0.0f, 1.0f);
			}
			MediaPlayer.Volume = fVolume;
		}
		#endregion

		#region Sound effects
		static T GetAsset<T>(Dictionary<string, T> loaded, string strFolder, string strWhat, string strName) where T : class
		{
			T asset;
			if (!loaded.TryGetValue(strName, out asset))
			{
				try
				{
					asset = dmUtilities.theGame.Content.Load<T>(strFolder + "\\" + strName);
				}
				catch (Exception)
				{
					dmUtilities.theGame.ConsoleWarning("No " + strWhat + " named '" + strName + "'.");
				}
				loaded[strName] = asset;
			}
			return asset;
		}

		static void StartSound(string strName, float fPitch)
		{
			if (!bInitialized || string.IsNullOrEmpty(strName) || sfxVolume <= 0)
			{
				return;
			}
			SoundEffect sound = GetAsset(loadedSounds, "Audio", "sound", strName.ToLowerInvariant());
			if (sound == null)
			{
				return;
			}
			SoundEffectInstance instance = sound.CreateInstance();
			instance.Volume = sfxVolume / 100.0f;
			instance.Pitch = MathHelper.Clamp(fPitch, -1.0f, 1.0f);
			instance.Play();
			playingSounds.Add(instance);
		}

		/// <summary>
		/// A sound in the world. fPitch is -1 (an octave down) to 1 (an octave up). False when
		/// there is no sound of that name, so the caller can fall back to another.
		/// </summary>
		public static bool PlayFX(string strName, float fPitch = 0.0f)
		{
			StartSound(strName, fPitch);
			return bInitialized && !string.IsNullOrEmpty(strName) && GetAsset(loadedSounds, "Audio", "sound", strName.ToLowerInvariant()) != null;
		}

		/// <summary>
		/// A sound of the interface: clicks, confirmations, failures.
		/// </summary>
		public static void PlayUIFX(string strName)
		{
			StartSound(strName, 0.0f);
		}

		/// <summary>
		/// A sound started by a particle effect or emitter (launch, hit, expiry).
		/// </summary>
		public static void PlayParticleFX(string strName)
		{
			StartSound(strName, 0.0f);
		}
		#endregion

		#region Music
		/// <summary>
		/// Starts a song right away, cutting off whatever played, any fade and any held-back song.
		/// It loops unless another song is queued behind it.
		/// </summary>
		static void StartSong(string strName)
		{
			bFadingOut = false;
			strDelayedTrack = null;
			fDelayedTrackTimer = 0;

			if (string.IsNullOrEmpty(strName))
			{
				return;
			}
			strCurrentTrack = strName.ToLowerInvariant();

			if (!bInitialized)
			{
				return;
			}
			Song song = GetAsset(loadedSongs, "Music", "music track", strCurrentTrack);
			MediaPlayer.Stop();
			MediaPlayer.IsRepeating = string.IsNullOrEmpty(strQueuedTrack);
			ApplyMusicVolume();
			if (song != null)
			{
				MediaPlayer.Play(song);
			}
		}

		public static void PlayTrack(TrackListing track)
		{
			PlayTrack(track.ToString());
		}

		static void PlayTrack(string strTrack)
		{
			StartSong(strTrack);
		}

		public static void PlayTitleTrack()
		{
			strQueuedTrack = null;
			StartSong(kTitleTrack);
		}

		/// <summary>
		/// Plays the song after the current one ends, and from then on loops it. With nothing
		/// playing it starts at once.
		/// </summary>
		public static void QueueTrack(TrackListing track)
		{
			QueueTrack(track.ToString());
		}

		public static void QueueTrack(string strTrack)
		{
			if (string.IsNullOrEmpty(strTrack))
			{
				return;
			}
			if (string.IsNullOrEmpty(strCurrentTrack) && string.IsNullOrEmpty(strDelayedTrack))
			{
				StartSong(strTrack);
				return;
			}
			strQueuedTrack = strTrack.ToLowerInvariant();
			MediaPlayer.IsRepeating = false;
		}

		/// <summary>
		/// Music for arriving in an area: the entry stinger (if any) plays first, and the area's
		/// song starts fDelaySeconds later.
		/// </summary>
		public static void EnterArea(string strTrack, string strStinger = "", float fDelaySeconds = 0.0f)
		{
			strQueuedTrack = null;
			if (!string.IsNullOrEmpty(strStinger))
			{
				StartSong(strStinger);
				MediaPlayer.IsRepeating = false;
			}
			else
			{
				StopMusic();
			}

			if (fDelaySeconds <= 0)
			{
				StartSong(strTrack);
				return;
			}
			strDelayedTrack = string.IsNullOrEmpty(strTrack) ? null : strTrack.ToLowerInvariant();
			fDelayedTrackTimer = fDelaySeconds;
		}

		public static void EnterArea(TrackListing track, float fDelaySeconds)
		{
			EnterArea(track.ToString(), "", fDelaySeconds);
		}

		public static void TransitionToOverworld()
		{
			strQueuedTrack = null;
			if (strCurrentTrack != kOverworldTrack || bFadingOut)
			{
				StartSong(kOverworldTrack);
			}
		}

		public static void TransitionOutOfOverworld(float fFadeSeconds)
		{
			FadeOut(fFadeSeconds);
		}

		/// <summary>
		/// Lowers the music to silence over fSeconds and then stops it.
		/// </summary>
		public static void FadeOut(float fSeconds = 1.0f)
		{
			strQueuedTrack = null;
			strDelayedTrack = null;
			if (string.IsNullOrEmpty(strCurrentTrack))
			{
				return;
			}
			if (fSeconds <= 0)
			{
				StopMusic();
				return;
			}
			bFadingOut = true;
			fFadeTime = fSeconds;
			fFadeTimer = fSeconds;
		}

		public static void StopMusic()
		{
			bFadingOut = false;
			strCurrentTrack = null;
			strQueuedTrack = null;
			strDelayedTrack = null;
			fDelayedTrackTimer = 0;
			MediaPlayer.Stop();
		}

		/// <summary>
		/// Stops the music and every sound still playing, and lifts any ducking.
		/// </summary>
		public static void StopEverything()
		{
			StopMusic();
			foreach (SoundEffectInstance instance in playingSounds)
			{
				instance.Stop();
			}
			playingSounds.Clear();
			fDuckLevel = 1.0f;
			fDuckTarget = 1.0f;
			ApplyMusicVolume();
		}

		/// <summary>
		/// Drops the music to fLevel of its volume at once, so speech can be heard over it.
		/// </summary>
		public static void DuckMusic(float fLevel = kDefaultDuckLevel)
		{
			fDuckLevel = MathHelper.Clamp(fLevel, 0.0f, 1.0f);
			fDuckTarget = fDuckLevel;
			ApplyMusicVolume();
		}

		/// <summary>
		/// Brings ducked music back to full volume over fSeconds.
		/// </summary>
		public static void UnDuckMusic(float fSeconds)
		{
			fDuckTarget = 1.0f;
			if (fSeconds <= 0)
			{
				fDuckLevel = 1.0f;
				ApplyMusicVolume();
				return;
			}
			fDuckSpeed = (1.0f - fDuckLevel) / fSeconds;
		}

		/// <summary>
		/// The song playing now, or with bIncludePending the song about to play (held back by
		/// EnterArea or queued behind the current one). An empty string when there is none.
		/// </summary>
		public static string GetCurrentTrackName(bool bIncludePending = true)
		{
			if (bIncludePending)
			{
				if (!string.IsNullOrEmpty(strDelayedTrack))
				{
					return strDelayedTrack;
				}
				if (!string.IsNullOrEmpty(strQueuedTrack))
				{
					return strQueuedTrack;
				}
			}
			if (bFadingOut || string.IsNullOrEmpty(strCurrentTrack))
			{
				return "";
			}
			return strCurrentTrack;
		}
		#endregion

		public static void Update(float fDeltaTime)
		{
			playingSounds.RemoveAll(s => s.State == SoundState.Stopped);

			if (bFadingOut)
			{
				fFadeTimer -= fDeltaTime;
				if (fFadeTimer <= 0)
				{
					StopMusic();
				}
				else
				{
					ApplyMusicVolume();
				}
			}

			if (fDuckLevel < fDuckTarget)
			{
				fDuckLevel = Math.Min(fDuckTarget, fDuckLevel + fDuckSpeed * fDeltaTime);
				ApplyMusicVolume();
			}

			if (!string.IsNullOrEmpty(strDelayedTrack))
			{
				fDelayedTrackTimer -= fDeltaTime;
				if (fDelayedTrackTimer <= 0)
				{
					StartSong(strDelayedTrack);
				}
			}
			else if (!string.IsNullOrEmpty(strQueuedTrack) && bInitialized && MediaPlayer.State == MediaState.Stopped)
			{
				string strNext = strQueuedTrack;
				strQueuedTrack = null;
				StartSong(strNext);
			}
		}
	}
}
