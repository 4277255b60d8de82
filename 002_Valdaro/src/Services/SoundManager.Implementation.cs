/*
 * Drives music, stingers, SFX and UI sound from game events. Start subscribes to the game
 * manager's stage, pause, settings and objective events, builds the UI and SFX source pools, wires
 * each clip dictionary to its source and applies the current settings. Volumes change by tweening
 * exposed AudioMixer parameters over one second. The stage song is kept in _currentStageMusic,
 * which CurrentStageMusic and SelectDifferentStageMusic both read and write.
 */
using System;
using DG.Tweening;
using Fox;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.User;
using UnityEngine;
using UnityEngine.Audio;

namespace Valdaro.Services
{
	using Gameplay;
	using Visuals;

	public partial class SoundManager
	{
		#region Constants
		/// <summary>
		/// Names of exposed AudioMixer parameters; they must match the mixer asset.
		/// </summary>
		private const string SfxVolume = "SfxVolume";
		private const string UIVolume = "UIVolume";
		private const string MusicVolume = "MusicVolume";
		private const string StingerVolume = "StingerVolume";
		private const string EndSectionSfxVolume = "EndSectionSfxVolume";
        /// <summary>
        /// Mixer values for full level and for muted; FadeInSfx, FadeOutSfx and SettingsChanged
        /// choose between them.
        /// </summary>
        private const int DefaultVolume = 0;
		private const int MutedValue = -80;
		#endregion

		#region Private

		#region Fields
		[SerializeField, UsedImplicitly]
		private AudioSource _musicSource;
		[SerializeField, UsedImplicitly]
		private AudioSource _stingerSource;
		[SerializeField, UsedImplicitly]
		private AudioMixer _mixer;
		[SerializeField, UsedImplicitly]
		private SourcesPoolConfiguration _sourcePoolUI;
		[SerializeField, UsedImplicitly]
		private SourcesPoolConfiguration _sourcePoolSFX; 
		[SerializeField, UsedImplicitly]
		private AudioClipDictionary _clips;
		[SerializeField, UsedImplicitly]
		private AudioClipDictionary _musicClips;
		[SerializeField, UsedImplicitly]
		private AudioClipDictionary _stingerClips;

		private IGameManager _manager;
		private AudioSourcePool _sourcesUI;
		private AudioSourcePool _sourcesSFX;
		/// <summary>
		/// Built in Start, not serialized; it holds stage environment clips added by StageLoaded
		/// and plays them on the SFX pool.
		/// </summary>
		private AudioClipDictionary _specialClips;
		private string _currentStageMusic;
		#endregion

		#region Properties
		private bool UseMusic
		{
			get { return _manager.Settings.UseMusic; }
		}

		private bool UseSfx
		{
			get { return _manager.Settings.UseSfx; }
		}

		private bool UseStinger
		{
			get { return !IsMuted; }
		}

		private bool IsMuted
		{
			get { return !_manager.Settings.UseMusic && !_manager.Settings.UseSfx; }
		}

		/// <summary>
		/// This getter has side effects. Endless stages always get LabLoop, while other stages keep
		/// their song and pick a new one only when none is set or the last was LabLoop. It reads
		/// StageSession.Stage through IsEndlessMode, so it needs an active session.
		/// </summary>
		private string CurrentStageMusic
		{
			get
			{
				if (IsEndlessMode && _currentStageMusic != "LabLoop")
				{
					_currentStageMusic = "LabLoop";
				}
				else if(!IsEndlessMode)
				{
					if (_currentStageMusic == null || _currentStageMusic == "LabLoop")
					{
						_currentStageMusic = SelectDifferentStageMusic();
					}
				}
				return _currentStageMusic;
			}
		}

		private bool IsTutorial
		{
			get { return !_manager.UserStats.HasCompletedTutorial; }
		}

		private bool IsEndlessMode
		{
			get { return _manager.StageSession.Stage.IsEndlessModeStage; }
		}

		private bool IsInLevel
		{
			get { return _manager.StageSession != null; }
		}
		#endregion

		#region Methods
		[UsedImplicitly]
		private void Start()
		{
			_manager = this.GetGameManager();

			_manager.StageCompleted += StageCompleted;
			_manager.StageOutroCompleted += StageOutroCompleted;
			_manager.StageLoaded += StageLoaded;
			_manager.GameOver += GameOver;
			_manager.Paused += GamePaused;
			_manager.UnPaused += GameUnpaused;
			_manager.SettingsChanged += SettingsChanged;
			_manager.ObjectiveLoaded += ObjectiveLoaded;
			_manager.ObjectiveStarted += ObjectiveStarted;
			_manager.SessionDestroyed += SessionDestroyed;

			_sourcesUI = new AudioSourcePool(_sourcePoolUI.SourceRoot, _sourcePoolUI.Sources);
			_sourcesSFX = new AudioSourcePool(_sourcePoolSFX.SourceRoot, _sourcePoolSFX.Sources);

			_clips.Init(_sourcesUI.GetSource);
			_specialClips = new AudioClipDictionary();
			_specialClips.Init(_sourcesSFX.GetSource);
			_musicClips.Init(_musicSource);
			_stingerClips.Init(_stingerSource);
			// Applying the stored settings once here makes the mixer match them at launch, since
			// SettingsChanged otherwise runs only on later changes.
			SettingsChanged(_manager.Settings);
			if (IsTutorial)
				this.GetTutorialManager().TutorialStarted += TutorialStarted;
		}

		/// <summary>
		/// With rewind false the source is paused, keeping its position, instead of stopped.
		/// </summary>
		private void StopMusic(bool rewind = true)
		{
			if (rewind)
			{
				_musicSource.Stop();
			}
			else
			{
				_musicSource.Pause();
			}
		}

		private void ResumeMusic()
		{
			if (IsInLevel)
			{
				_musicClips.SafePlayClip(CurrentStageMusic);
			}
			else
			{
				_musicClips.SafePlayClip("MainMenuTheme");	
			}
		}

		private void FadeOutSfx()
		{
			_mixer.DOSetFloat(SfxVolume, MutedValue, 1.0f);
		}

		private void FadeInSfx()
		{
			_mixer.DOSetFloat(SfxVolume, UseSfx ? DefaultVolume : MutedValue, 1.0f);
		}

		private void StopSfx()
		{
			_sourcesSFX.StopAll();
		}

		#region EventHandlers
		private void SettingsChanged(IUserSettings settings)
		{
			_mixer.DOSetFloat(MusicVolume, settings.UseMusic ? DefaultVolume : MutedValue, 1.0f);
			// While a session is paused the SFX level stays faded out; GameUnpaused later applies
			// the setting through FadeInSfx.
			if (_manager.StageSession != null && !_manager.StageSession.IsPaused || _manager.StageSession == null)
			{
				_mixer.DOSetFloat(SfxVolume, settings.UseSfx ? DefaultVolume : MutedValue, 1.0f);
			}
			
			_mixer.DOSetFloat(UIVolume, settings.UseSfx ? DefaultVolume : MutedValue, 1.0f);
			// Stingers stay audible when either music or SFX is enabled, matching UseStinger.
			_mixer.DOSetFloat(StingerVolume, settings.UseSfx || settings.UseMusic ? DefaultVolume : MutedValue, 1.0f);
			AudioListener.volume = IsMuted ? 0 : 1;
		}

		private void TutorialStarted()
		{
			var intro = PlayStinger("TutorialIntro");
			// When the stinger did not play the delay is 0, and tutorial music starts at once.
			var introLength = intro != null && intro.clip != null ? intro.clip.length : 0f;
			Delay(introLength, () => _musicClips.SafePlayClip("Tutorial"));
		}

		private void StageLoaded(StageLoadedData data)
		{
			FadeInSfx();
			StopMusic();
			var clip = data.Stage.EnvironmentClip;
			if (clip == null)
				return;
			// Environment clips are registered under their Name on first load, so later loads of
			// the same stage reuse the entry.
			if (!_specialClips.ContainsKey(clip.Name))
				_specialClips.Add(clip.Name, clip);
			_specialClips.SafePlayClip(clip);
		}

		private void SessionDestroyed(ValdaroSession session, bool isRestart)
		{
			StopSfx();
		}

		private void GameUnpaused()
		{
			if (!IsTutorial && !_musicSource.isPlaying)
			{
				ResumeMusic();
			}
			FadeInSfx();
		}

		private void GamePaused(PausedData obj)
		{
			// Music is paused only for the pause panel; SFX fade out in every pause.
			if (obj.UsePausePanel)
			{
				StopMusic(false);
			}
			FadeOutSfx();
		}
		
		private void GameOver(ObjectiveFailedData obj)
		{
			PlayStinger("GameOver");
		}

		private void StageCompleted(StageCompletedData obj)
		{
			StopMusic();
			// Picking the next song here makes the following stage start on a different track from
			// the one just played.
			SelectDifferentStageMusic();
		}

		private void StageOutroCompleted(StageCompletedData obj)
		{
			StopMusic();
			StopSfx();
		}

		private void ObjectiveLoaded(ObjectiveLoadedData obj)
		{
			if (obj.Id == "1")
				StopMusic();
		}

		private void ObjectiveStarted(IObjectiveSession obj)
		{
			if (!IsTutorial)
			{
				if (!_musicSource.isPlaying)
				{
					_musicClips.SafePlayClip(CurrentStageMusic);
				}
			}
			else
			{
				// The tutorial replays the clip already assigned to the music source instead of
				// choosing stage music.
				if (!_musicSource.isPlaying)
				{
					_musicSource.Play();
				}
			}
		}
		#endregion
		#endregion
		#endregion
		
		/// <summary>
		/// Redraws until the song differs from the current one; the int Random.Range gives index 0
		/// or 1. With two songs, a current InGameTwo always yields InGameThree, while null or
		/// LabLoop accept the first draw.
		/// </summary>
		private string SelectDifferentStageMusic()
		{
			string newSong;
			var songs = new[] {"InGameTwo", "InGameThree"};
			do
			{
				newSong = songs[UnityEngine.Random.Range(0, songs.Length)];
			} while (newSong == _currentStageMusic);

			_currentStageMusic = newSong;
			return _currentStageMusic;
		}
	}


}
