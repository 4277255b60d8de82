/*
 * Models one passenger as a state machine that an outside loop drives through three Refresh
 * overloads: one while walking and queuing on a platform, one while entering a lift seat, and one
 * while leaving a lift onto a platform. Setup must run first, because nearly every member reads
 * the session or visual it stores. StartObjective must follow before the platform Refresh does
 * anything. State changes made through SetState raise StateChanged and are forwarded to the
 * visual. Lift, platform, freeze, panic and revive calls reset or stamp the wait and panic timers
 * that decide when the passenger is about to die or has timed out.
 */
using System;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
    [Serializable]
    public class Passenger : PassengerData, IPassenger
    {
        /// <summary>
        /// Session time at Setup; ElapsedTime counts from it.
        /// </summary>
        private float _spawnTime;

        private PassengerState _state;
        /// <summary>
        /// X position at Setup, the reference point for Movement.
        /// </summary>
        private float _startPos;
        private float _endOfPlatform;
        private int _passengerNumber;
        /// <summary>
        /// Value of _elapsedTimeWhileNotFrozen when waiting began. It is null before that and again
        /// after Revive or UnloadOntoPlatform, which makes ElapsedWaitTime read 0.
        /// </summary>
        private float? _waitStartTime;

        private IStageSession _session;
        /// <summary>
        /// Copied from the objective at Setup; when false, HasTimedOut stays false whatever the
        /// wait.
        /// </summary>
        private bool _usePatience;
        private ILift _assignedLift;
        private float? _panicStartedAt;
        private IPlatform _originalPlatform;
        private float _arrivePos;
        /// <summary>
        /// Set when unloaded onto a platform and cleared when loaded onto a lift; IsConfused is
        /// only evaluated while it holds a value.
        /// </summary>
        private float? _unloadTime;
        private float _halfWidth;
        private IObjectiveSession _objectiveSession;
        private float? _freezeEndsAt;

        /// <summary>
        /// Sum of deltaTime over platform Refresh calls made while the objective runs and the
        /// passenger is not frozen, so frozen periods never count as waiting.
        /// </summary>
        private float _elapsedTimeWhileNotFrozen;

        public float ElapsedTime => _session.ElapsedTime - _spawnTime;
        public bool IsSeated { get; set; }

        public bool IsWaiting => _state == PassengerState.Waiting;
        public string Name => Profile.Id + "-" + _passengerNumber;

        /// <summary>
        /// True once waiting has begun and the patience left is no more than the panic time. With
        /// patience 10 and panic time 3, a wait of 7.5 gives 10 - 7.5 - 3 = -0.5, so true.
        /// </summary>
        public bool IsAboutToDie
        {
            get
            {
                if (ElapsedWaitTime <= 0f)
                    return false;

                var isAboutToDie =
                    Patience - ElapsedWaitTime - _session.PassengerConstants.PanicTime <= 0f;
                return isAboutToDie;
            }
        }

        public IPassengerVisual Visual { get; private set; }

        /// <summary>
        /// Ignores patience entirely when the objective does not use it.
        /// </summary>
        public bool HasTimedOut => _usePatience && (ElapsedWaitTime >= Patience);
        public PassengerState State => _state;
        /// <summary>
        /// Start x minus current x, so it is positive after moving toward lower x.
        /// </summary>
        public float Movement => _startPos - Visual.Position.x;
        public float XPosition => Visual.Position.x;

        /// <summary>
        /// Only a passenger that has been unloaded and still has a platform can be confused. It is
        /// confused when its profile differs from that platform's color profile.
        /// </summary>
        public bool IsConfused
        {
            get
            {
                if (Platform == null || _unloadTime == null)
                    return false;

                return !Profile.Equals(Platform.ColorProfile);
            }
        }

        public bool IsInActiveState =>
            !IsDead &&
            _state != PassengerState.Celebrating &&
            _state != PassengerState.WalkingAway;

        public bool IsWaitingOrQueued => _state == PassengerState.Waiting ||
                                         _state == PassengerState.Queued ||
                                         _state == PassengerState.Frozen;

        /// <summary>
        /// No lift assigned yet, and either waiting or just arrived at the platform end.
        /// </summary>
        public bool IsReadyToBoard =>
            _assignedLift == null && (_state == PassengerState.Waiting ||
                                      _state == PassengerState.ReachedLift);

        /// <summary>
        /// Measured on the freeze-excluding clock, so a freeze pauses the wait; returns 0 before
        /// waiting starts.
        /// </summary>
        public float ElapsedWaitTime
        {
            get
            {
                if (_waitStartTime == null)
                    return 0f;

                return _elapsedTimeWhileNotFrozen - _waitStartTime.Value;
            }
        }

        /// <summary>
        /// Float division: a Patience of 0 gives infinity or NaN instead of throwing.
        /// </summary>
        public float ElapsedWaitPercent => ElapsedWaitTime / Patience;
        public IPlatform Platform { get; private set; }

        public bool IsBoarding => _state == PassengerState.PrepareForBoarding || 
                                  _state == PassengerState.EnteringLift;
        public bool IsLoading => Visual.IsLoading;

        /// <summary>
        /// Seconds of session time since Panic, which, unlike the wait time, keep running during a
        /// freeze; null when not panicking.
        /// </summary>
        public float? InPanicSince
        {
            get
            {
                if (_panicStartedAt == null)
                    return null;

                return _session.ElapsedTime - _panicStartedAt;
            }
        }

        /// <summary>
        /// Recomputed on each read from the profile, the current objective's factor, difficulty
        /// scaling and game speed, so it follows speed changes mid-wait. A profile patience of 20
        /// and a factor of 0.5 give 10 before difficulty and speed apply.
        /// </summary>
        public float Patience => (Profile.Patience *
                                  _session.CurrentObjective.Objective.PatienceFactor).ApplyDifficulty(true) * 
                                 _session.GetCurrentGameSpeed(true);

        public bool IsDead => _state == PassengerState.Dying;
        public int SpawnNumber => _passengerNumber;
        public float WalkSpeed => Profile.WalkSpeed * _session.GetCurrentGameSpeed(false);
        public float RunSpeed => Profile.RunSpeed * _session.GetCurrentGameSpeed(false);
        public bool IsFrozen => _state == PassengerState.Frozen;

        private bool IsRunning => _objectiveSession != null && _objectiveSession.IsActiveAndRunning;
        /// <summary>
        /// Wait minus patience, which is negative while patience remains: a wait of 7 against
        /// patience 10 gives -3. Panic passes this value to the visual.
        /// </summary>
        private float RemaingPatience => ElapsedWaitTime - Patience;

        public event Action<IPassenger> Died;
        public event Action<IPassenger, PassengerState, PassengerState> StateChanged;

        public Passenger(IPassengerProfile profile, IPassengerType type) : base(profile, type)
        {
        }

        public override string ToString()
        {
            return Name + ": " + _state;
        }

        /// <summary>
        /// Adjacent when the centre distance is no more than the two half widths combined. Widths 1
        /// and 2 give 1.5, so centres at 3.0 and 4.4, a distance of 1.4, count as adjacent.
        /// </summary>
        private bool IsNextTo(IPassenger otherPassenger)
        {
            var ownWidth = Type.Width;
            var minSpace = otherPassenger.Type.Width / 2.0f + ownWidth / 2.0f;

            return Mathf.Abs(otherPassenger.XPosition - XPosition) <= minSpace;
        }

        /// <summary>
        /// Setting the current state again does nothing. Otherwise listeners get (this, new, old)
        /// before the visual is told, and both already see the updated field.
        /// </summary>
        private void SetState(PassengerState newState)
        {
            if (_state == newState)
                return;

            var oldState = _state;
            _state = newState;
            StateChanged.SafeInvoke(this, newState, oldState);
            Visual.StateChanged(newState, oldState);
        }

        /// <summary>
        /// The state starts as Inactive; StartObjective moves it to Walking.
        /// </summary>
        public void Setup(IPlatform platform, IStageSession session, IPassengerVisual visual,
            float endOfPlatform, int passengerNumber)
        {

            _halfWidth = Type.Width / 2f;
            _session = session;
            _passengerNumber = passengerNumber;
            _spawnTime = session.ElapsedTime;

            Visual = visual;
            Platform = _originalPlatform = platform;
            _usePatience = _session.CurrentObjective.Objective.UsePatience;
            _startPos = visual.Position.x;
            _endOfPlatform = endOfPlatform;
            _state = PassengerState.Inactive;
        }

        /// <summary>
        /// Per-frame platform update. It re-derives the state from the neighbour and the platform
        /// end, starts the wait timer, moves the visual for the moving states and ends with
        /// Visual.Refresh. Nothing happens, not even time accumulation, until an objective is
        /// running, or while frozen.
        /// </summary>
        public void Refresh(float deltaTime, IPassenger passengerInFront, bool hasLiftDocked)
        {
            if (!IsRunning)
                return;
            
            // always first:
            if (IsFrozen)
                return;
            
            _elapsedTimeWhileNotFrozen += deltaTime;

            // Captured before this frame's state change, so the wait timer starts only on a frame
            // that both begins and ends waiting or queued, one frame after the passenger first
            // stops.
            var isQueued = IsWaitingOrQueued;

            var isNextToAnotherPassenger = passengerInFront != null && IsNextTo(passengerInFront);
            // Uses the absolute x, so either side of the origin works. At x = -4.5 with half width
            // 0.5 against an end of 4, the result is 4.0 <= 4, so the end is reached.
            var willWalkOut = Mathf.Abs(Visual.Position.x) - _halfWidth <= _endOfPlatform;
            
            // Once Waiting, the state is left alone here until an outside call changes it. Queuing
            // behind a stopped passenger wins over reaching the end, which wins over moving.
            if (!IsWaiting && !IsFrozen)
            {
                if (isNextToAnotherPassenger &&
                    passengerInFront.IsWaitingOrQueued)
                {
                    SetState(PassengerState.Queued);
                }
                else if (willWalkOut)
                {
                    // Reaching the end takes two frames: first ReachedLift, then Waiting on the
                    // next.
                    SetState(_state == PassengerState.ReachedLift 
                        ? PassengerState.Waiting
                        : PassengerState.ReachedLift);
                }
                else if (_state != PassengerState.PrepareForBoarding)
                {
                    // Running is chosen while a lift is docked, or when passengers run from the
                    // start.
                    var shouldRun = hasLiftDocked || _session.Constants.PassengersRunFromStart;
                    SetState(shouldRun ? PassengerState.Running : PassengerState.Walking);
                }
            }

            if (IsWaitingOrQueued && isQueued && _waitStartTime == null)
            {
                Visual.WaitingStarted();
                _waitStartTime = _elapsedTimeWhileNotFrozen;
            }

            // Only the moving states drive the visual, and the front passenger is passed only when
            // adjacent; otherwise null is passed.
            switch (_state)
            {
                case PassengerState.Walking:
                    if (isNextToAnotherPassenger)
                    {
                        Visual.Walk(deltaTime, passengerInFront);
                    }
                    else
                    {
                        Visual.Walk(deltaTime, null);
                    }

                    break;
                case PassengerState.Running:
                    if (isNextToAnotherPassenger)
                    {
                        Visual.Run(deltaTime, passengerInFront);
                    }
                    else
                    {
                        Visual.Run(deltaTime, null);
                    }

                    break;
                case PassengerState.PrepareForBoarding:
                    Visual.PrepareForBoarding(deltaTime, willWalkOut);
                    break;
            }

            Visual.Refresh(deltaTime, _state, ElapsedWaitTime);
        }

        /// <summary>
        /// Lift-entry update: advances the visual toward its seat until it arrives, then marks the
        /// passenger seated and switches to RidingLift once; later calls return at once.
        /// </summary>
        public void Refresh(float deltaTime)
        {
            if (IsSeated || Visual.IsDestroyed)
                return;

            Visual.Enter(deltaTime);

            if (Visual.HasArrivedAtSeat)
            {
                IsSeated = true;
                SetState(PassengerState.RidingLift);
            }
        }

        /// <summary>
        /// Reserving the lift makes IsReadyToBoard false until boarding is aborted, fails or the
        /// passenger is unloaded.
        /// </summary>
        public void PrepareForBoarding(ILift lift)
        {
            _assignedLift = lift;
            SetState(PassengerState.PrepareForBoarding);
        }

        /// <summary>
        /// Lift-exit update: ExitingLift while the absolute x is inside the platform's actual end,
        /// then WalkingAway beyond it. The Walking default is always replaced.
        /// </summary>
        public void Refresh(float deltaTime, IPlatform platform)
        {
            if(Visual.IsDestroyed)
                return;
            
            var state = PassengerState.Walking;
            if (Mathf.Abs(Visual.Position.x) < platform.ActualEndOfPlatform)
            {
                state = PassengerState.ExitingLift;
                Visual.Exit(deltaTime, platform);
            }
            else
            {
                Visual.Leave(deltaTime, platform);
                state = PassengerState.WalkingAway;
            }

            SetState(state);
        }

        /// <summary>
        /// Supplies the session checked by IsRunning; until this runs, the platform Refresh returns
        /// immediately.
        /// </summary>
        public void StartObjective(IObjectiveSession session)
        {
            _objectiveSession = session;
            Visual.StartObjective(session);
            SetState(PassengerState.Walking);
        }

        public void Pause()
        {
            Visual.Pause();
        }

        public void Resume()
        {
            Visual.Resume();
        }

        /// <summary>
        /// Clears the panic and wait timers, so waiting restarts from the next queued frame. The
        /// lift is swapped only when one was already assigned and the data offers a new one.
        /// </summary>
        public void Revive([CanBeNull] IReviveData data)
        {
            if (data != null && data.HasNewLift && _assignedLift != null)
                _assignedLift = data.NewLift;

            _panicStartedAt = null;
            _waitStartTime = null;
            Visual.Revive(data);
        }

        public void Restart()
        {
            Visual.Restart();
        }

        /// <summary>
        /// The visual is always told. The state becomes Celebrating except for passengers entering,
        /// riding or leaving a lift.
        /// </summary>
        public void FinishObjective(IObjectiveCompletedData data)
        {
            Visual.FinishObjective(data);

            if (_state == PassengerState.ExitingLift ||
                _state == PassengerState.WalkingAway ||
                _state == PassengerState.EnteringLift ||
                _state == PassengerState.RidingLift)
                return;

            SetState(PassengerState.Celebrating);
        }

        public void FinishStage(IStageCompletedData data)
        {
            Visual.FinishStage(data);

            if (_state == PassengerState.ExitingLift ||
                _state == PassengerState.RidingLift ||
                _state == PassengerState.WalkingAway ||
                _state == PassengerState.EnteringLift)
                return;

            SetState(PassengerState.Celebrating);
        }

        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            Visual.ObjectiveFailed(failedData);
        }

        /// <summary>
        /// Assigns the field directly, so neither StateChanged listeners nor the visual hear of
        /// this switch to Waiting.
        /// </summary>
        public void AbortBoarding(ILift lift)
        {
            _assignedLift = null;
            _state = PassengerState.Waiting;
        }

        /// <summary>
        /// Frees the lift but keeps the current state.
        /// </summary>
        public void UnsuccessfulBoarding(ILift lift)
        {
            _assignedLift = null;
            Visual.UnsuccessfulBoarding(lift);
        }

        /// <summary>
        /// Tells the old platform before dropping the reference. Clearing _unloadTime keeps
        /// IsConfused false while riding.
        /// </summary>
        public void LoadOntoLift(ILift lift)
        {
            if (Platform != null)
                Platform.PassengerLeft(this);

            Platform = null;
            _unloadTime = null;
            SetState(PassengerState.EnteringLift);
            Visual.Load();
        }

        /// <summary>
        /// Resets the seat, timers and lift, and stamps _unloadTime so IsConfused applies. Platform
        /// is set before the platform is told of the arrival. The state is not changed here.
        /// </summary>
        public void UnloadOntoPlatform(IPlatform platform, bool isForcedUnload)
        {
            IsSeated = false;
            _waitStartTime = null;
            _panicStartedAt = null;
            _assignedLift = null;
            _unloadTime = _session.ElapsedTime;
            Platform = platform;
            platform.PassengerArrived(this, isForcedUnload);
            Visual.Unload(platform);
        }

        /// <summary>
        /// The state becomes Dying first, so Died listeners already see IsDead as true.
        /// </summary>
        public void Kill()
        {
            SetState(PassengerState.Dying);
            Visual.Kill();
            Died.SafeInvoke(this);
        }

        public void ClosePassengerDied(IPassenger dyingPassenger)
        {
            Visual.ClosePassengerDied(dyingPassenger);
        }

        public void ClosePassengerInPanic(IPassenger panicingPassenger)
        {
            Visual.ClosePassengerInPanic(panicingPassenger);
        }

        /// <summary>
        /// Reparents the visual under the platform's transform.
        /// </summary>
        public void ReAttachToPlatform(IPlatform platform)
        {
            platform.ReAttach(this);
            Platform = platform;
            Visual.Transform.parent = platform.Transform;
            SetState(PassengerState.Celebrating);
        }

        public void TurnAndEnqueue(IPlatform platform)
        {
            Platform = platform;
            Visual.TurnAndEnqueue(platform);
            SetState(PassengerState.TurnAndEnqueue);
        }

        /// <summary>
        /// Frozen makes the platform Refresh return early, so the passenger neither moves nor
        /// accumulates wait time until Unfreeze.
        /// </summary>
        public void Freeze(float freezeTime)
        {
            _freezeEndsAt =  _session.ElapsedTime + freezeTime;
            Visual.Freeze();
            SetState(PassengerState.Frozen);
        }

        /// <summary>
        /// Unfrozen is neither Waiting nor Frozen, so the next platform Refresh derives a fresh
        /// state.
        /// </summary>
        public void Unfreeze()
        {
            Visual.UnFreeze();
            _freezeEndsAt = null;
            SetState(PassengerState.Unfrozen);
        }

        /// <summary>
        /// The visual refusal plays only when no already-loaded profile is given.
        /// </summary>
        public void RefusedBoarding([CanBeNull] IPassengerProfile alreadyLoadedPassenger = null)
        {
            if (alreadyLoadedPassenger == null)
                Visual.RefuseBoarding();
        }

        /// <summary>
        /// Records the panic start in session time for InPanicSince.
        /// </summary>
        public void Panic()
        {
            _panicStartedAt = _session.ElapsedTime;
            Visual.Panic(RemaingPatience);
        }

        public void Destroy()
        {
            Visual.Destroy();
        }
    }
}
