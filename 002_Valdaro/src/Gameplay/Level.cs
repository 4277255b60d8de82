/*
 * Models one tower floor made of a left and a right platform. Lifecycle calls are forwarded to
 * both platforms, left first, while the level tracks the docked lift and the objective session.
 * Dock unloads the lift's passengers onto the matching platforms and then boards passengers who
 * are waiting. Refresh keeps boarding while a lift stays docked, the level is the current
 * objective and the lift has room. Undock and Restart clear the docked lift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdaro.Core;
using Random = UnityEngine.Random;

namespace Valdaro.Gameplay
{
    public class Level : ILevel, IGameComponent
    {
        private readonly IPlatform _left;
        private readonly IPlatform _right;
        private readonly IStageSession _session;
        /// <summary>
        /// This is non-null from Dock until Undock or Restart, and IsDocked reads it.
        /// </summary>
        private ILift _dockedLift;
        /// <summary>
        /// Set by StartObjective.
        /// </summary>
        private IObjectiveSession _objectiveSession;

        /// <summary>
        /// The level's height is read from the left platform alone.
        /// </summary>
        public float YPosition
        {
            get { return _left.YPosition; }
        }

        public int LevelInTower { get; private set; }
        public IPlatform LeftPlatform
        {
            get { return _left; }
        }

        public IPlatform RightPlatform
        {
            get { return _right; }
        }

        /// <summary>
        /// Always yields left then right, so every loop in this class visits the platforms in that
        /// order.
        /// </summary>
        public IEnumerable<IPlatform> Platforms
        {
            get
            {
                yield return LeftPlatform;
                yield return RightPlatform;
            }
        }

        public IEnumerable<IPassenger> Passengers
        {
            get { return Platforms.SelectMany(p => p.Passengers); }
        }

        private bool IsDocked
        {
            get { return _dockedLift != null; }
        }

        private bool IsRunning
        {
            get { return _objectiveSession != null && _objectiveSession.IsActiveAndRunning; }
        }

        /// <summary>
        /// Both platforms are linked back to this level through ParentLevel.
        /// </summary>
        public Level(IStageSession session, IPlatform left, IPlatform right, int levelInTower)
        {
            LevelInTower = levelInTower;
            _session = session;
            _left = left;
            _right = right;
            _right.ParentLevel = this;
            _left.ParentLevel = this;
        }

        /// <summary>
        /// Both platforms are refreshed on every call with the docked and current-objective flags,
        /// even when boarding is skipped below.
        /// </summary>
        public void Refresh(float deltaTime, bool isCurrentObjective)
        {
            _left.Refresh(deltaTime, IsDocked, isCurrentObjective);
            _right.Refresh(deltaTime, IsDocked, isCurrentObjective);

            if (!isCurrentObjective)
            {
                return;
            }

            if (!IsDocked)
            {
                return;
            }

            // Boarding is attempted only when the level is the current objective, a lift is docked
            // and the lift has room.
            if (!_dockedLift.HasAnyRoom)
            {
                return;
            }

            // Ready passengers from both platforms are offered longest-waiting first. For example,
            // a passenger who has waited 12 s comes before one who has waited 3 s.
            var ready = Platforms.SelectMany(p => p.Passengers)
                .Where(p => p.IsReadyToBoard)
                .OrderByDescending(p => p.ElapsedWaitTime)
                .ToArray();

            if (ready.Any())
            {
                _dockedLift.TryLoadPassengers(ready);
            }
        }

        public bool HasColorPresent(IColorProfile colorProfile)
        {
            return LeftPlatform.HasColorPresent(colorProfile) || RightPlatform.HasColorPresent(colorProfile);
        }

        public IEnumerable<IPassenger> Dock(ILift lift)
        {
            _dockedLift = lift;
            var unloaded = new Dictionary<IPlatform, List<IPassenger>>();
            // One coin flip per docking picks the side for passengers who exit anywhere but find
            // no platform of their colour here. All such passengers go to the same side.
            var useLeftForConfused = Random.value < 0.5f;

            foreach (var platform in Platforms)
            {
                // Example: a red passenger leaves at the red platform. A blue passenger who exits
                // anywhere, on a level with no blue platform, leaves on the left when
                // useLeftForConfused is true and on the right otherwise.
                unloaded[platform] = lift.Passengers
                    .Where(p =>
                            // If platform color matches
                            p.Profile.Equals(platform.ColorProfile)
                            // or the passenger will exit anywhere, no platform on this level has its color and this is the randomly chosen platform for such passengers
                            || p.Type.WillExitAnywhere && !HasColorPresent(p.Profile) && platform.IsLeftSide == useLeftForConfused
                    ).ToList();
            }

            // Unloading happens before loading, so the room freed by leaving passengers is
            // available to those boarding.
            lift.Unload(unloaded);

            var ready = Platforms.SelectMany(p => p.Passengers)
                .Where(p => p.IsReadyToBoard)
                .OrderByDescending(p => p.ElapsedWaitTime)
                .ToArray();

            if (ready.Any())
            {
                lift.TryLoadPassengers(ready);
            }

            // Returns the passengers unloaded across both platforms.
            return unloaded.SelectMany(a => a.Value);
        }

        public void Undock()
        {
            _dockedLift = null;
            foreach (var platform in Platforms)
            {
                platform.Undock();
            }
        }

        public void Activate()
        {
            foreach (var platform in Platforms)
            {
                platform.Activate();
            }
        }

        public void StartObjective(IObjectiveSession session)
        {
            _objectiveSession = session;
            foreach (var platform in Platforms)
            {
                platform.StartObjective(session);
            }
        }

        public void Pause()
        {
            foreach (var platform in Platforms)
            {
                platform.Pause();
            }
        }

        public void Resume()
        {
            foreach (var platform in Platforms)
            {
                platform.Resume();
            }
        }

        public void Revive(IReviveData data)
        {
            // The docked lift is swapped only when one was docked and the data carries a new lift,
            // so an undocked level stays undocked after a revive.
            if (data != null && data.HasNewLift)
            {
                if (_dockedLift != null)
                {
                    _dockedLift = data.NewLift;
                }
            }

            foreach (var platform in Platforms)
            {
                platform.Revive(data);
            }
        }

        public void Restart()
        {
            _dockedLift = null;
            foreach (var platform in Platforms)
            {
                platform.Restart();
            }
        }

        public void FinishObjective(IObjectiveCompletedData data)
        {
            foreach (var platform in Platforms)
            {
                platform.FinishObjective(data);
            }
        }

        public void FinishStage(IStageCompletedData data)
        {
            foreach (var platform in Platforms)
            {
                platform.FinishStage(data);
            }
        }

        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            foreach (var platform in Platforms)
            {
                platform.ObjectiveFailed(failedData);
            }
        }

        public void Destroy()
        {
            foreach (var platform in Platforms)
            {
                platform.Destroy();
            }
        }
    }
}
