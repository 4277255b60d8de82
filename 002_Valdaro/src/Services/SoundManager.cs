/*
 * Public playback entry points of SoundManager. Each checks the matching user setting and forwards
 * to a clip dictionary, returning the AudioSource it played on, or null when that sound is
 * disabled.
 */
using DG.Tweening;
using Fox;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.Audio;

namespace Valdaro.Services
{
	using Gameplay;
	using Visuals;

	/// <summary>
	/// Manages all in-game audio playback and music changes.
	/// </summary>
	public partial class SoundManager : Singleton<SoundManager>, ISoundManager
	{
		#region Public

		#region Properties
		public AudioClipDictionary Clips
		{
			get { return _clips; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Plays an audio clip, if the clip exists.
		/// </summary>
		public AudioSource PlayClip(string clip)
		{
			if (!UseSfx)
				return null;
			return _clips.SafePlayClip(clip);
		}

		public AudioSource PlayClipWithPan(string clip, float pan = 0.0f)
		{
			if (!UseSfx)
				return null;
			return _clips.SafePlayClip(clip, pan);
		}
		
		/// <summary>
		/// The delayed overloads return a PlayClipTask that calls PlayClip(string) when the delay
		/// ends, so the SFX setting is checked at play time rather than now.
		/// </summary>
		public PlayClipTask PlayClip(string clip, float delay)
		{
			return new PlayClipTask(this, clip, delay);
		}

		public PlayClipTask PlayClip(string clip, float delay, float duration)
		{
			return new PlayClipTask(this, clip, delay, duration);
		}

		/// <summary>
		/// Play an audio clip from an ExtendedAudioClip
		/// </summary>
		public AudioSource PlayClip(ExtendedAudioClip clip)
		{
			if (!UseSfx)
				return null;
			return _clips.SafePlayClip(clip);
		}

		public AudioSource PlayClipWithPan(ExtendedAudioClip clip, float pan)
		{
			if (!UseSfx)
				return null;
			return _clips.SafePlayClip(clip, pan);
		}

		public AudioSource PlayStinger(string stinger)
		{
			// Music is stopped and rewound before the mute check, so a stinger call ends the music
			// even when stingers are muted.
			StopMusic();
			if (!UseStinger)
				return null;
			return _stingerClips.SafePlayClip(stinger);
		}

		/// <summary>
		/// The delayed form discards the AudioSource and checks UseStinger only when the delay
		/// fires.
		/// </summary>
		public void PlayStinger(string stinger, float delay)
		{
			Delay(delay, () => PlayStinger(stinger));
		}

		public AudioSource PlayMusic(string music)
		{
			if (!UseMusic)
				return null;
			return _musicClips.SafePlayClip(music);
		}

		public void PlayMusic(string music, float delay)
		{
			Delay(delay, () => PlayMusic(music));
		}
		#endregion

		#endregion
	}
}
