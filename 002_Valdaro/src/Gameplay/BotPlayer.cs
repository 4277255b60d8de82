/*
 * Drives the lift automatically by issuing up, down and reset move requests through the game
 * manager from a coroutine loop. Game manager events start the loop when an objective loads or the
 * session is revived, and they stop it and clear all targets on completion, game over or session
 * destruction. The loop advances a three-state machine every 0.1 s. Unknown chooses a target,
 * Fetching moves to a pickup platform until no eligible passenger remains there, and Leaving heads
 * to the nearest level showing a carried passenger's profile. The states share _state,
 * _targetPlatform and _targetLevel.
 */
using System;
using System.Collections;
using System.Linq;
using Fox;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Valdaro.Gameplay
{
    public class BotPlayer : NorreVio
    {
        private IGameManager _gameManager;
        private State _state;
        private ILift _lift;
        private IStageSession _session;

        /// <summary>
        /// Distance within which a downward move is released; upward moves use the field below
        /// scaled by lift speed.
        /// </summary>
        [UsedImplicitly, SerializeField] private float _minDistanceForRelease = 1f;
        [UsedImplicitly, SerializeField] private float _minDistanceForReleaseGoingUp = 1f;
        /// <summary>
        /// Wait fraction above which a passenger too heavy for the remaining room counts as
        /// panicking and blocks fetching.
        /// </summary>
        [UsedImplicitly, SerializeField] private float _minElapsedForPanic = 0.65f;

        private IPlatform _targetPlatform;
        private ILevel _targetLevel;

        /// <summary>
        /// Valid only after HandleInputAsync has assigned _session.
        /// </summary>
        private IObjectiveSession ObjectiveSession => _session.CurrentObjective;

        private HUDPanel _hudPanel;

        [UsedImplicitly]
        private void Awake()
        {
            _gameManager = this.GetGameManager();
            _gameManager.ObjectiveLoaded += data => { this.StartCoroutine(HandleInputAsync); };
            _gameManager.ObjectiveCompleted += data => { this.Reset(); };
            _gameManager.StageCompleted += data => { this.Reset(); };
            _gameManager.GameOver += data => { this.Reset(); };
            _gameManager.SessionRevived += (rev) => { this.StartCoroutine(HandleInputAsync); };

            _gameManager.SessionDestroyed += (session, isRestart) =>
            {
                this.Reset();
            };
            
        }

        private void Reset()
        {
            // Stops every coroutine on this component, including the decision loop, and returns to
            // Unknown so the next start picks a fresh target.
            this.StopAllCoroutines();
            _targetPlatform = null;
            _targetLevel = null;
            _state = State.Unknown;
        }

        private IEnumerator HandleInputAsync()
        {
            _session = _gameManager.StageSession;

            _lift = _session.Lift;

            // Polls every 0.3 s until the HUD panel exists, then gives it a skip callback that
            // always returns true.
            while (_hudPanel == null)
            {
                yield return new WaitForSeconds(.3f);
                _hudPanel = GetObject<HUDPanel>();
            }
            _hudPanel.SkipCallback = () => true;
            
            // Waits frame by frame so no move is requested before the session runs.
            while (!_session.IsRunning)
            {
                yield return  new WaitForEndOfFrame();
            }

            while (true)
            {
                switch (_state)
                {
                    case State.Unknown:
                        DecideTarget();
                        break;
                    case State.Fetching:
                        HandleFetching();
                        break;
                    case State.Leaving:
                        HandleDroppingOff();
                        break;
                    default:
                        // Only the three declared states are handled; any other value throws.
                        throw new ArgumentOutOfRangeException();
                }

                yield return new WaitForSeconds(.1f);
            }
        }

        private float MoveTowardsPlatform(IPlatform platform)
        {
            // A positive dif means the platform is above the lift.
            var dif = platform.YPosition - _lift.YPosition;
            var diffAbs = Mathf.Abs(dif);

            if (dif > 0)
            {
                // The upward release distance grows with speed: with a factor of 1 and speed 3,
                // the move is released within 3 units.
                if (diffAbs < _minDistanceForReleaseGoingUp * _lift.Speed)
                {
                    _gameManager.ResetMove();
                }
                else if (!_lift.IsDocking && _lift.DockedLevel != _targetLevel)
                {
                    _gameManager.RequestUpMove();
                }
            }
            else
            {
                // True only when the lift is docked at a level other than the target, so the bot
                // keeps pushing down instead of releasing at the wrong level.
                var isDocked = _lift.IsDocked && _lift.DockedLevel != _targetLevel;
                if (diffAbs < _minDistanceForRelease && !isDocked)
                {
                    _gameManager.ResetMove();
                }
                else if (!_lift.IsDocking)
                {
                    _gameManager.RequestDownMove();
                }
            }

            // Returns the absolute distance; the callers here ignore it.
            return diffAbs;
        }

        private void HandleFetching()
        {
            MoveTowardsPlatform(_targetPlatform);
            if (_lift.IsDocked && _lift.DockedLevel == _targetLevel)
            {
                // With capacity 4 and load 3, only passengers of weight 1 or less qualify.
                var remainingCapacity = _lift.Capacity - _lift.CurrentLoad;
                // Fetching ends once no passenger at the target level both fits and still lacks a
                // fulfilled requirement when checked on their own.
                var waiters = _targetLevel.Passengers
                    .Where(p => p.Type.Weight <= remainingCapacity)
                    .Where(p => !ObjectiveSession.HasRequirementFulfilledForPassenger(p, new []{p}));

                if (!waiters.ToArray().Any())
                {
                    _state = State.Unknown;
                }
            }
        }

        private void HandleDroppingOff()
        {
            MoveTowardsPlatform(_targetPlatform);

            // While a move is in progress and the lift has room, the bot re-decides with the
            // current level so that a pickup can interrupt the drop-off; a non-null argument keeps
            // DecideTarget out of the leaving branch.
            if (_gameManager.CurrentInput != MoveInput.None)
            {
                if (_lift.HasAnyRoom)
                {
                    DecideTarget(_targetLevel);
                }
            }
            
            // Docking at the target level ends the drop-off, and the next tick decides again.
            if (_lift.IsDocked && _lift.DockedLevel == _targetLevel)
            {
                _state = State.Unknown;
            }
        }
        
        /// <summary>
        /// With a non-null currentLeaveTarget, this method can only switch to fetching or return;
        /// it never picks a new drop-off level.
        /// </summary>
        private void DecideTarget(ILevel currentLeaveTarget = null)
        {
            var remainingCapacity = _lift.Capacity - _lift.CurrentLoad;

            var passengers = ObjectiveSession.Levels.SelectMany(l => l.Passengers).ToArray();
            // Requirements are checked against both the passengers on board and those who already
            // arrived.
            var existingPassengers = _lift.Passengers.Union(ObjectiveSession.Arrivers).ToList();

            var allReqFulfilled = ObjectiveSession.RemainingRequirements.Select(q => q.Key).All(o => o.IsFulfilled(existingPassengers));

            // Any panicking passenger who cannot fit diverts the bot to dropping off in order to
            // free room.
            var waitingPaniced = passengers.Any(p => p.ElapsedWaitPercent > _minElapsedForPanic && p.Type.Weight > remainingCapacity);

            if ((passengers.Any(p => p.Type.Weight <= remainingCapacity && p.IsWaitingOrQueued) || _lift.CurrentLoad == 0)
                && !waitingPaniced && !allReqFulfilled
                && remainingCapacity > 0)
            {
                // Candidates fit the remaining room and either lack a fulfilled requirement with
                // the current load or have waited over half their time. They are ordered by
                // longest wait, with ties going to the lower spawn number.
                var highestWaiterGroups = passengers
                    .Where(p => p.Type.Weight <= remainingCapacity
                                && (!ObjectiveSession.HasRequirementFulfilledForPassenger(p, _lift.Passengers.ToArray())
                                    || p.ElapsedWaitPercent > .5f)
                                )
                    .OrderByDescending(p => p.ElapsedWaitPercent)
                    .ThenBy(p => p.SpawnNumber)
                    .ToArray();
                
                if (highestWaiterGroups.Any())
                {
                    var highestWaiter = highestWaiterGroups.First();
                    // While heading up to drop off, a pickup below the lift is ignored and the
                    // drop-off continues.
                    if (currentLeaveTarget != null && currentLeaveTarget.YPosition > _lift.YPosition && highestWaiter.Platform.YPosition < _lift.YPosition)
                    {
                        return;
                    }
                    if(currentLeaveTarget != null)
                        Debug.Log("New decision made when leaving passenger");
                    _targetPlatform = highestWaiter.Platform;
                    // If the chosen passenger dies, the target is decided again immediately.
                    highestWaiter.Died += data =>
                    {
                        Debug.Log("Reset target as passenger died");
                        DecideTarget();
                    };
                    _state = State.Fetching;
                    _targetLevel = _targetPlatform.ParentLevel;
                    return;
                }
            }
            else if (currentLeaveTarget == null && _lift.Passengers.Any())
            {
                // Groups the carried passengers by profile. Groups with an unfulfilled requirement
                // come first, then groups containing someone who exits anywhere, then the largest
                // groups.
                var highestLeaverTypeGroups = _lift.Passengers
                    .GroupBy(p => p.Profile)
                    .OrderByDescending(g => !ObjectiveSession.HasRequirementFulfilledForPassenger(g.First()))
                    .ThenByDescending(g => g.Any(p => p.Type.WillExitAnywhere))
                    .ThenByDescending(g => g.Count())
                    .ToArray();
                
                var targetColor = highestLeaverTypeGroups.First().Key;

                var liftPos = _lift.YPosition;
                // Picks the level with that profile present that is closest vertically to the
                // lift.
                var levelOfChoice = ObjectiveSession.Levels
                    .Where(l => l.HasColorPresent(targetColor))
                    .OrderBy(l => Mathf.Abs(liftPos - l.YPosition))
                    .FirstOrDefault();

                // When no level shows the profile, the state is left unchanged and the decision is
                // retried on a later tick.
                if (levelOfChoice == null)
                {
                    return;
                }
                
                // The left platform is preferred whenever it shows the profile.
                _targetPlatform = levelOfChoice.LeftPlatform.HasColorPresent(targetColor) ?
                    levelOfChoice.LeftPlatform : levelOfChoice.RightPlatform;
                _targetLevel = levelOfChoice;
                _state = State.Leaving;
            }
        }
        
        private enum State
        {
            /// <summary>
            /// Being zero, Unknown is the default, so a fresh bot starts by deciding.
            /// </summary>
            Unknown = 0,
            Fetching = 1,
            Leaving = 2,
        }
    }
}
