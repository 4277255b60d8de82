/*
 * Plays a timed cutscene that lives in its own scene. It fades the overlay image to transparent,
 * sets the cutscene camera depth to 0, enables the main animator and starts the "CutSceneFinal"
 * sound and music. The work passed to Delay with 20 then disables the camera, invokes the optional
 * finish callback and unloads the scene holding this object.
 */
using System;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Fox;
using Fox.Extensions;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine.SceneManagement;

public class CutsceneController : NorreVio
{

	[UsedImplicitly]
	[SerializeField]
	private bool _startCutsceneOnAwake;
	
	[UsedImplicitly]
	[SerializeField]
	private Image _fadeImage;
	
	[UsedImplicitly]
	[SerializeField]
	private Animator _mainAnimator;

	[UsedImplicitly]
	[SerializeField]
	private Camera _cutsceneCamera;
	
	private void Awake()
	{
		// Starting on Awake passes no callback, so nothing is notified when the cutscene ends.
		if (_startCutsceneOnAwake)
			StartCutscene(null);
	}

	public void StartCutscene(Action onCutsceneFinished)
	{
		_fadeImage.DOFade(0f, 0.333f);
		_cutsceneCamera.depth = 0;
		_mainAnimator.enabled = true;

		var sm = this.GetSoundManager();
		sm?.PlayClip("CutSceneFinal");
		sm?.PlayMusic("CutSceneFinal");
		
		Delay(20, () =>
		{
			_cutsceneCamera.enabled = false;
			onCutsceneFinished.SafeInvoke();
			// This comes last because unloading this object's own scene destroys this component
			// along with it.
			SceneManager.UnloadSceneAsync(gameObject.scene);
		});
	}
}
