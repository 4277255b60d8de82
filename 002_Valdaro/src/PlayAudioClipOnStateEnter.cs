/*
 * Plays a named clip through the PassengerVisualComponent on the animated object when its state is
 * entered, and applies the configured pitch. On exit it stops that source only if it is still
 * playing, is looping and still has that pitch.
 */
using JetBrains.Annotations;
using Valdaro.Gameplay;
using Valdaro.Services;
using UnityEngine;

public class PlayAudioClipOnStateEnter : StateMachineBehaviour
{
	[UsedImplicitly]
	[SerializeField] 
	private string _clipName;

	[UsedImplicitly]
	[SerializeField]
	private float _pitch = 1;

	private PassengerVisualComponent _pvc;
	private AudioSource _audioSource;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		_pvc = animator.GetComponent<PassengerVisualComponent>();

		// Objects without a PassengerVisualComponent play nothing and leave _audioSource as it
		// was.
		if (_pvc != null)
		{
			_audioSource = _pvc.PlayClip(_clipName);
			if (_audioSource != null)
				_audioSource.pitch = _pitch;
		}
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (_audioSource != null && _audioSource.isPlaying && _audioSource.loop)
        {
			// If the pitch differs from _pitch, the source keeps playing and stays referenced.
			if(_pitch == _audioSource.pitch)
            {
				_audioSource.Stop();
				_audioSource = null;
            }            
		}
	}
}
