/*
 * Tracks one pickup definition within a stage run: how often it has spawned, when it last did, and
 * the items now in the scene. The caller asks CanSpawn first, with session state and the
 * per-session usage table, then calls Spawn with the time and the created item. Expire removes
 * every live item.
 */
using System.Collections.Generic;
using Valdaro.Core;
using Valdaro.Gameplay;

namespace Valdaro.Services
{
	public class PickupHolder
	{
		private readonly IPickup _pickup;
		private float _lastSpawnTime;
		private int _spawnCount;
		private readonly List<IPickupItem> _spawnInstances;
        
		public IPickup Pickup
		{
			get { return _pickup; }
		}

		public List<IPickupItem> Instances
		{
			get { return _spawnInstances; }
		}

		public IPickupItem MainInstance { get; private set; }

		public PickupHolder(IPickup pickup)
		{
			_pickup = pickup;
			_spawnInstances = new List<IPickupItem>();
		}

		/// <summary>
		/// The cap and spacing checks from spawnedPickups hold even for forced spawns; the checks
		/// after isForcedSpawn cover normal spawns only. Time pickups need a time limit and at
		/// least 3 seconds left, life pickups need a lost life, and coin pickups need passengers.
		/// </summary>
		public bool CanSpawn(IStageSession session, bool isForcedSpawn, bool useOnlyTimePickups, Dictionary<string, PickupUsage> spawnedPickups)
		{
			//check for max pickup per session
			if (_pickup.HasSessionSpawnCap && spawnedPickups.ContainsKey(_pickup.Id))
				if (spawnedPickups[_pickup.Id].Usages >= _pickup.MaxPickupCount)
				{
					return false;
				}
            
			
			//check for min spacing between spawns during a run
			if (_pickup.HasSessionMinSpacing && spawnedPickups.ContainsKey(_pickup.Id) && spawnedPickups[Pickup.Id].NeedsCooldown)
			{
				return false;
			}

			if (isForcedSpawn)
				return true;
			
			if (useOnlyTimePickups && Pickup.ExtraSeconds <= 0)
			{
				return false;
			}
			if (Pickup.ExtraSeconds > 0 && !session.HasTimeLimit)
				return false;
			if (Pickup.ExtraSeconds > 0 && session.RemainingTimeInSeconds < 3)
				return false;
			if (Pickup.Lives > 0 && !session.HasLiftLimit)
				return false;
			if (Pickup.Coins > 0 && session.CurrentObjective.PlatformPassengers == 0)
				return false;
			var elapsedTime = session.ElapsedTime;		
			if (!(session.CurrentObjective.RemainingLives < session.CurrentObjective.Objective.MaximumDeathCount) && Pickup.Lives > 0)
				return false;
			// _lastSpawnTime starts at 0, so with SpawnFrequency.Min 10 the first spawn waits
			// until elapsed time reaches 10; after Spawn(25, …) the next needs 35.
			return (!_pickup.HasSpawnCap || _spawnCount < _pickup.MaxPickupCount) &&
			       elapsedTime - _lastSpawnTime >= _pickup.SpawnFrequency.Min;
		}

		public void Spawn(float time, IPickupItem spawned)
		{
			MainInstance = spawned;
			_spawnInstances.Add(spawned);
			_spawnCount++;
			_lastSpawnTime = time;
		}

		/// <summary>
		/// Only live items are cleared; the spawn count, last spawn time and MainInstance are kept,
		/// so the spawn cap still counts expired items.
		/// </summary>
		public void Expire()
		{
			foreach (var item in _spawnInstances)
			{
				item.Expire();
			}
			_spawnInstances.Clear();
		}
	}
}
