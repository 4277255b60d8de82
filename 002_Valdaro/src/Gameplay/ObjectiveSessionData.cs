/*
 * Holds the changing per-objective state of a stage session: lives, deaths, arrivals, spawned
 * passengers, timing, activated power-ups, and failure and revive data.
 */
using System.Collections.Generic;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Gameplay
{
    [System.Serializable]
    public class ObjectiveSessionData
    {
        private readonly IStageSession _session;
        public int DeadPassengers { get; set; }
        public float? StartTime { get; set; }
        public List<IPassenger> Arrivers { get; set; }
        public float? EndTime { get; set; }
        public int NumberOfLives { get; set; }
        public float? RevivedAt { get; set; }
        public float? RestartedAt { get; set; }
        public IObjectiveFailedData FailedData { get; set; }
        public IReviveData ReviveData { get; private set; }
        /// <summary>
        /// Completion depends only on whether EndTime is set.
        /// </summary>
        public bool IsCompleted => EndTime != null;
        public List<IPassenger> SpawnedPassengers { get; private set; }

        public List<ObjectiveItem> GeneratedRequirements { get; set; }
        public bool InstantiationIsComplete { get; set; }

        public ObjectiveSessionData(IStageSession session, Objective objective)
        {
            _session = session;
            Arrivers = new List<IPassenger>();
            SpawnedPassengers = new List<IPassenger>();
            // Lives start at the objective's maximum death count. The times, generated
            // requirements and failure data start as null.
            NumberOfLives = objective.MaximumDeathCount;
            ActivatedPowerUps = new List<PowerUpImplementation>();
        }

        /// <summary>
        /// Adds lives and stamps the stage's elapsed time. Each call overwrites ReviveData and
        /// RevivedAt, so only the latest revive is kept. For example, 1 life left plus 2 added
        /// gives 3.
        /// </summary>
        public void Revive(int livesToAdd, IReviveData data)
        {
            ReviveData = data;
            NumberOfLives += livesToAdd;
            RevivedAt = _session.ElapsedTime;
        }

        public List<PowerUpImplementation> ActivatedPowerUps { get; set; }
    }
}
