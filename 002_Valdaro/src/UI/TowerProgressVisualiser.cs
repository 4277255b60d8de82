namespace Valdaro.UI
{
	using DG.Tweening;
	using Valdaro.Core;
	using Valdaro.Services;
	using Newtonsoft.Json;
	using System.Collections.Generic;
	using System.Linq;
	using Fox;
	using JetBrains.Annotations;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Shows stage checkpoints in the tower and the progress bar along it.
	/// </summary>
	public class TowerProgressVisualiser : NorreVio
	{
		#region Helpers
		[System.Serializable]
		public class StageToggleSetup
		{
			[StageId]
			[UsedImplicitly]
			[SerializeField]
			private string _stage;
			public  string Stage => this._stage;

			[UsedImplicitly]
			[SerializeField]
			private Toggle _toggle;
			public  Toggle Toggle => this._toggle;

			[UsedImplicitly]
			[SerializeField]
			private GameObject _checkpointGO;
			public  GameObject CheckpointGameObject => this._checkpointGO;
			
			public StageToggleSetup(global::Valdaro.Core.Stage stage, Toggle toggle)
			{
				this._stage  = stage.Id;
				this._toggle = toggle;
			}

			public override string ToString()
			{
				// Shows the stage id with its toggle state, e.g. "stageId: True".
				return $"{this.Stage}: {this.Toggle.isOn}";
			}
		}
		#endregion

		#region serializeField
		private IGameManager _gameManager;

		[UsedImplicitly]
		[SerializeField]
		private List<StageToggleSetup> _stageToggles;
		public  List<StageToggleSetup> StageToggles => this._stageToggles;

		[UsedImplicitly]
		[SerializeField]
		private Slider _progressionSlider;
		#endregion

		/// <summary>
		/// Marks a newly unlocked stage: its toggle turns on and its child image fades out after
		/// the delay. Unknown ids and toggles already on are skipped, so a repeat call does
		/// nothing.
		/// </summary>
		public void Fade(string unlockedStageId, float duration, float delay)
		{
			var toggleCheckpointSetup = this._stageToggles.FirstOrDefault(setup => setup.Stage == unlockedStageId);
			if (toggleCheckpointSetup == null || toggleCheckpointSetup.Toggle.isOn) return;
			
			toggleCheckpointSetup.Toggle.isOn = true;
			GetComponentInChildrenOnly<Image>(toggleCheckpointSetup.Toggle.transform).DOFade(0, duration).SetDelay(delay);			
			
			// Particles start at the same moment as the fade; a toggle without a particle system
			// is skipped.
			this.Delay(delay,()=> toggleCheckpointSetup.Toggle.GetComponentInChildren<ParticleSystem>()?.Play());
		}
		
		[UsedImplicitly]
		private void OnEnable()
		{
			var session = this._gameManager.Session;
			var stageUnlockStatus = session.StageUnlockStatus;
			
			foreach (var stageToggleSetup in this._stageToggles)
			{
				if (stageUnlockStatus.ContainsKey(stageToggleSetup.Stage) && stageToggleSetup.Toggle != null)
				{
					// Toggle on means unlocked here; unknown stages and null toggles are left as
					// they are.
					stageToggleSetup.Toggle.isOn = stageUnlockStatus[stageToggleSetup.Stage];
					// Snaps the image back to full opacity in case an earlier Fade left it hidden.
					GetComponentInChildrenOnly<Image>(stageToggleSetup.Toggle.transform)?.DOFade(1, 0);
				}
			}

			this._progressionSlider.value = session.ProgressionInTower;
		}

		[UsedImplicitly]
		private void Awake()
		{
			this._gameManager = this.GetGameManager();
		}

		[UsedImplicitly]
		private void Reset()
		{
			// Editor reset rebuilds the list from child toggles whose name contains a stage id,
			// ignoring case; toggles that match no stage are left out.
			this._stageToggles = new List<StageToggleSetup>();
			var toggles = this.GetComponentsInChildren<Toggle>();
			foreach (var toggle in toggles)
			{
				// Find the matching stage id
				var stage = ContentManager.Stages.FirstOrDefault(s => toggle.name.ToLower().Contains(s.Id.ToLower()));

				if (stage != null)
				{
					this._stageToggles.Add(new StageToggleSetup(stage, toggle));
				}
			}
		}
	}
}
