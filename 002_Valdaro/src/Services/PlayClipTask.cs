using Fox;
using UnityEngine;

namespace Valdaro.Services
{
	/// <summary>
	/// Represents the task to play audio clips, and allows for delayed starts and cancelling.
	/// </summary>
	public class PlayClipTask
	{
		#region Fields

		/// <summary>
		/// Set by Cancel and checked only when the delay expires, so cancelling before the start
		/// stops playback from ever beginning.
		/// </summary>
		private bool _cancelled;

		#endregion

		public AudioSource AudioSource { get; private set; }

		/// <summary>
		/// Cancel the sound from starting, or if it's already playing, stop it. 
		/// </summary>
		public void Cancel()
		{
			_cancelled = true;
			if (AudioSource != null)
			{
				AudioSource.Stop();
				AudioSource = null;
			}
		}

		/// <summary>
		/// Instantiate for simple delayed play.
		/// </summary>
		internal PlayClipTask(SoundManager soundManager, string clip, float delay)
		{
			soundManager.Delay(delay, () =>
			{
				if (!_cancelled)
				{
					// PlayClip returns null when sound effects are off, leaving AudioSource null
					// and making Cancel a no-op.
					AudioSource = soundManager.PlayClip(clip);
				}
			});
		}

		/// <summary>
		/// Instantiate for delayed play with a duration argument to wait before stopping
		/// </summary>
		internal PlayClipTask(SoundManager soundManager, string clip, float delay, float duration)
		{
			soundManager.Delay(delay, () =>
			{
				if (!_cancelled)
				{
					AudioSource = soundManager.PlayClip(clip);
					// The duration is counted from the moment playback starts, not from
					// construction, so the total time is delay plus duration.
					soundManager.Delay(duration, () =>
					{
						if (AudioSource != null)
						{
							AudioSource.Stop();
							AudioSource = null;
						}
					});
				}
			});
		}
	}
}
