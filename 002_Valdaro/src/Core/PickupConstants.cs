/*
 * Library-wide pickup tuning values: the minimum time between pickups, minimum distances between
 * pickups and to a lift, a spawn-area range that defaults to 0.1–0.85, and a minimum
 * remaining-seconds value that defaults to 10. Only the minimum time and the lift distance have
 * setters.
 */
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Core
{
	[System.Serializable]
	public class PickupConstants
	{
		[SerializeField, UsedImplicitly]
		private int _minTimeBetweenPickups;

		[SerializeField, UsedImplicitly]
		private float _minDistanceToLift = 3f;
		[SerializeField, UsedImplicitly]
		private float _minDistanceBetweenPickups = 3f;
		[SerializeField, UsedImplicitly]
		private FloatRange _spawnAreaLimits = new FloatRange(0.1f, 0.85f);
		[SerializeField, UsedImplicitly]
		private int _minSecondsRemainingForTimeSpawn = 10;
		public float MinDistanceBetweenPickups => _minDistanceBetweenPickups;
		public FloatRange SpawnAreaLimits => _spawnAreaLimits;
		public int MinTimeBetweenPickups { get => _minTimeBetweenPickups; set => _minTimeBetweenPickups = value; }
		public float MinDistanceToLift { get => _minDistanceToLift; set => _minDistanceToLift = value; }
		public int MinSecondsRemainingForTimeSpawn => _minSecondsRemainingForTimeSpawn;
	}
}
