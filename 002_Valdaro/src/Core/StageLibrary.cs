/*
 * Serves the stage list used by the game, preferring externally read runtime content over the
 * serialized list. TowerStages filters out endless-mode stages, and counts, passenger lists and
 * level numbers are computed from it. Init links each tower stage to the unlocks of the stage
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	public class StageLibrary : GenericContentLibrary<Stage, StageConstants>
	{
		[UsedImplicitly, SerializeField] List<Stage> _stages;
		[NonSerialized]
		List<Stage> _towerStages;
		List<Stage> _allStages;

		protected override List<Stage> Contents
		{
			get
			{
				// Runtime content wins only when it was read and holds at least one stage;
				// otherwise the serialized _stages list is used.
				if (HasReadExternal && RuntimeContent != null && RuntimeContent.Any())
				{
					return RuntimeContent;
				}
				return _stages;
			}
		}

		public List<Stage> TowerStages
		{
			get
			{
				// Cached on first access, so later changes to the contents are not reflected here. The
				// list comes from Contents.
				return _towerStages ?? (_towerStages = Contents.Where(s => !s.IsEndlessModeStage).ToList());
			}
		}

		public List<Stage> AllStages
		{
			get
			{
				return Contents;
			}
		}
		/// <summary>
		/// Returns null when no stage is marked as an endless-mode stage.
		/// </summary>
		public Stage EndlessStage { get { return AllStages.FirstOrDefault(s => s.IsEndlessModeStage); } }

		public int TotalNumberOfLevels
		{
			get
			{
				return TowerStages.Sum(s => s.FloorCount);
			}
		}

		public IEnumerable<PassengerSetup> PossiblePassengers
		{
			get
			{
				return TowerStages.SelectMany(s => s.PassengersToUnlock);
			}
		}

		public override void Init()
		{
			// TowerStages is built after base.Init runs, and later reads reuse that cached list.
			base.Init();
			List<PassengerSetup> mandatory = null;
			foreach (Stage stage in TowerStages)
			{
				// Each stage receives the previous tower stage's unlock list, so the first stage
				// gets null.
				stage.MandatoryPassengerTypes = mandatory;
				mandatory = stage.PassengersToUnlock;
			}
		}

		/// <summary>
		/// Adds the floors of all earlier non-tutorial tower stages to the floors of the objectives
		/// before this one in the stage. Example: a tutorial, then stage A with 10 floors, then
		/// stage B whose first two objectives have 2 and 3 floors; B's third objective gives 10 + 5
		/// = 15. A stage or objective not found has index -1, and Take(-1) yields nothing.
		/// </summary>
		public int GetLevelBaseNumber(Stage stage, Objective objective)
		{
			int stageIndex = TowerStages.IndexOf(stage);
			int objectiveIndex = stage.Objectives.IndexOf(objective);
			var previousStages = TowerStages.Take(stageIndex).Where(s => !s.IsTutorial);//We remove the tutorial levels
			var objectives = stage.Objectives.Take(objectiveIndex);
			int bonusFloors = previousStages.Sum(s => s.FloorCount);
			return objectives.Sum(o => o.NumberOfFloors) + bonusFloors;
		}
	}
}
