/*
 * Drives one lift through a stage. Per-frame input calls (GoUp, GoDown, HandleNoInput, Dock)
 * update movement state held in a LiftSession and move the visual. Boarding runs as a coroutine
 * that reserves capacity, waits its turn and then loads passengers one at a time. All motion,
 * docking, loading and bounds state lives in the session rather than on the lift, so Disconnect
 * can hand it over in a LiftTransferData and Revive can adopt one back. Any movement call first
 * undocks or aborts docking. Lifecycle calls are forwarded to the visual and to each passenger.
 */
using Fox;
using Fox.Extensions;
using Fox.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valdaro.Core;
using Valdaro.Visuals;
using UnityEngine;
using Vector3Extensions = Fox.Extensions.Vector3Extensions;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Valdaro.Gameplay
{
    public class Lift : ILift, IGameComponent
    {
        public event Action<ILift, ILevel> DockingStarted;
        public event Action<ILift, ILevel> DockingAborted;
        public event Action<ILift, ILevel> Docked;
        public event Action<ILift, ILevel> Undocked;

        public float TargetSpeed { get; private set; }

        /// <summary>
        /// The setter replaces only the y component of the visual's world position, keeping x and z
        /// as they are.
        /// </summary>
        public float YPosition
        {
            get => Visual.Transform.position.y;
            set => Visual.Transform.position = Vector3Extensions.ReplaceY(Visual.Transform.position, value);
        }

        /// <summary>
        /// Once passengers are loaded, this is the merged box of the lift and its passengers;
        /// otherwise it is the visual's own bounds.
        /// </summary>
        public Bounds Bounds => LiftSession.LoadedBounds ?? Visual.Bounds;
        public ILiftVisual Visual { get; private set; }
        public float Speed { get; private set; }
        public bool IsLimited { get; private set; }

        public string LiftId => Profile.Id;

        public bool IsDocked => LiftSession.DockedLevel != null;
        /// <summary>
        /// Docking is in progress from the first Dock call until the docking curve reaches 1, and
        /// it is tracked by whether a start position was recorded.
        /// </summary>
        public bool IsDocking => LiftSession.DockingStartPos != null;

        /// <summary>
        /// This is true with even one free unit of weight, which is looser than HasRoomFor, where a
        /// passenger's full weight must fit.
        /// </summary>
        public bool HasAnyRoom => Capacity - CurrentLoad > 0;
        public int RemainingCapacity => Capacity - CurrentLoad;
        public List<IPassenger> Passengers => _liftSession.Passengers;
        public ILiftProfile Profile { get; private set; }

        /// <summary>
        /// An undocked lift always reports true. A docked lift reports false while any passenger is
        /// still in its boarding walk.
        /// </summary>
        public bool CanUndock
        {
            get
            {
                if (IsDocked == false)
                    return true;

                //we are docked, so an unfinished boarding is blocking the undock
                //also, do not allow undocking when we are loading right now
                foreach (var passenger in Passengers)
                {
                    if (passenger.IsLoading)
                        return false;
                }

                return true;
            }
        }

        public int Capacity => Profile.Capacity + _upgrades.CapacityUpgrades;

        /// <summary>
        /// For example, a profile speed of 2, one speed upgrade and a session multiplier of 1.5
        /// give (2 + 1) * 1.5 = 4.5.
        /// </summary>
        public float TotalSpeed => (Profile.Speed + _upgrades.SpeedUpgrades) * LiftSession.Session.SpeedChangesMultiplier;

        public float TotalAcceleration => Profile.Acceleration + _upgrades.SpeedUpgrades;
        public float TotalDecceleration => Profile.Decceleration + _upgrades.SpeedUpgrades;
        public bool IsMovingIntoPosition => Visual.IsMovingIntoPosition;
        public bool IsHidden => !Visual.GameObject.activeSelf;

        /// <summary>
        /// Load is the sum of passenger type weights, not a head count, so an empty lift has a load
        /// of 0.
        /// </summary>
        public int CurrentLoad
        {
            get
            {
                var result = 0;
                foreach (var passenger in Passengers)
                {
                    result += passenger.Type.Weight;
                }

                return result;
            }
        }

        private float YMaxPosition => LiftSession.Session.GameCamera.CalcViewBounds(Objective.CameraSizeOffset).yMax;
        private float YMinPosition => LiftSession.Session.GameCamera.CalcViewBounds(Objective.CameraSizeOffset).yMin;

        private float MaxSpeed
        {
            get
            {
                // The combined speed is mapped onto 0..1 of the configured speed level. For
                // example, TotalSpeed 3 with MaxSpeedLevel 6 gives half of Constants.MaxSpeed. Any
                // value above the level clamps to the full maximum.
                var lerp = Mathf.Clamp01(TotalSpeed / LiftSession.Session.LiftConstants.MaxSpeedLevel);
                return Constants.MaxSpeed * lerp;
            }
        }

        private readonly ILiftUpgrade _upgrades;
        private LiftConstants Constants => LiftSession.Session.LiftConstants;
        private LiftSession _liftSession;

        /// <summary>
        /// During the stage outro gravity is capped at 0, so a lift without thrust does not sink.
        /// </summary>
        private float MaxGravity => LiftSession.IsInOutro ? 0 : Constants.MaxGravity;

        private Objective Objective => LiftSession.Session.CurrentObjective == null ? null : LiftSession.Session.CurrentObjective.Objective;

        public ILevel DockedLevel => LiftSession.DockedLevel;

        public LiftSession LiftSession => _liftSession;

        private IStageSession _stageSession;

        /// <summary>
        /// Each lift gets its own fresh session built from the stage constants and curves. The
        /// visual is created immediately at the given height.
        /// </summary>
        public Lift(IStageSession stageSession, LiftMovement curves, ILiftProfile profile, ILiftUpgrade upgrades, float yPos)
        {
            _liftSession = new LiftSession(stageSession.LiftConstants, curves, stageSession);
            _upgrades = upgrades;
            _stageSession = stageSession;
            SetProfile(profile, yPos, stageSession);
        }

        private void SetProfile(ILiftProfile profile, float yPos, IStageSession stageSession)
        {
            Profile = profile;
            // The profile's visual prefab is spawned at x = 0 and z = 0, and then set up with a
            // back reference to this lift.
            var newLift = Object.Instantiate(profile.Visual, new Vector3(0, yPos, 0), Quaternion.identity);
            Visual = newLift.transform.GetInterface<ILiftVisual>();
            Visual.Setup(this, stageSession);
        }

        /// <summary>
        /// Any movement ends docking: a docked lift undocks and a lift that is still docking
        /// aborts. Only after that are the limits and speeds computed.
        /// </summary>
        private void Move(float deltaTime)
        {
            if (IsDocked)
                Undock();
            else if (IsDocking)
                AbortDocking();

            // The lift counts as moving upward while thrusting up or while its net speed is still
            // positive.
            var hasMomentum = LiftSession.State == MoveState.UpThrust || Speed > 0;

            var lowerLimit = YMinPosition + LiftSession.LowerMargin;
            var upperLimit = YMaxPosition - LiftSession.UpperMargin;

            var atLowerLimit = YPosition >= upperLimit - Visual.Height & hasMomentum;
            var atUpperLimit = YPosition <= lowerLimit && !hasMomentum;

            IsLimited = LiftSession.Session.IsRunning && atLowerLimit || atUpperLimit;

            switch (LiftSession.State)
            {
                case MoveState.DownThrust:
                case MoveState.UpThrust:
                    // Thrust progress is the held duration scaled by acceleration over the time
                    // for full acceleration. For example, acceleration 2, duration 0.5 and max
                    // time 4 give 0.25 as the position on the thrust curve.
                    var accelPart = TotalAcceleration * LiftSession.ActionDuration;
                    accelPart /= Constants.AccelerationMaxTime;
                    var speedCurve = LiftSession.State == MoveState.UpThrust ? LiftSession.Curves.ThrustUp : LiftSession.Curves.ThrustDown;
                    // Leftover gravity from the previous free fall fades out along the falloff
                    // curve while thrust is held.
                    LiftSession.Gravity = LiftSession.Curves.GravityFalloff.Evaluate(LiftSession.ActionDuration) * LiftSession.LastGravity;
                    // Speed blends from the speed at the moment of the state change toward the
                    // target. LastThrustSpeed is kept so that the post-thrust falloff starts from
                    // it.
                    LiftSession.ThrustSpeed = LiftSession.LastThrustSpeed = Mathf.Lerp(LiftSession.SpeedAtChange, TargetSpeed, speedCurve.Evaluate(accelPart));
                    break;
                case MoveState.PostUpThrust:
                case MoveState.PostDownThrust:
                    // After thrust is released, the thrust speed decays along a falloff curve
                    // indexed by free-fall time scaled by deceleration.
                    var falloffStep = TotalDecceleration * LiftSession.FreeFallTime;
                    falloffStep /= Constants.DeccelerationMaxTime;
                    AnimationCurve falloff = LiftSession.State == MoveState.PostDownThrust ? LiftSession.Curves.ThrustDownFalloff : LiftSession.Curves.ThrustUpFalloff;
                    LiftSession.ThrustSpeed = falloff.Evaluate(falloffStep) * LiftSession.LastThrustSpeed;
                    if (LiftSession.State == MoveState.PostDownThrust)
                    {
                        // After a downward thrust, gravity takes up whatever the fading thrust no
                        // longer supplies, so the total downward pull approaches MaxGravity.
                        LiftSession.Gravity = MaxGravity - Mathf.Abs(LiftSession.ThrustSpeed);
                    }
                    else
                    {
                        // After an upward thrust, gravity grows with the square of free-fall time.
                        // For example, 0.5 s with a gravity constant of 10 gives 2.5.
                        LiftSession.Gravity = LiftSession.FreeFallTime * LiftSession.FreeFallTime * Constants.Gravity;
                    }

                    LiftSession.Gravity = Mathf.Clamp(LiftSession.Gravity, 0, MaxGravity);
                    LiftSession.LastGravity = LiftSession.Gravity;
                    break;
            }

            if (IsLimited)
            {
                // The speed is captured only on the first limited frame and reused until the lift
                // leaves the limit.
                if (LiftSession.SpeedOnLimitStart == null)
                    LiftSession.SpeedOnLimitStart = Speed;

                LiftSession.LimitTime += deltaTime;
                var limitSpeedCurve = LiftSession.Curves.ScreenLimitCurve.Evaluate(LiftSession.LimitTime * Constants.LimitSpeedMultiplier);

                // Negative curve values push the lift back. Below the lower limit this push is
                // scaled by how far past the limit it is; for example, 0.5 past with a reference
                // distance of 2 gives a quarter of the push.
                if (limitSpeedCurve < 0)
                {
                    //slow down below ground
                    if (YPosition < lowerLimit)
                    {
                        var distanceLerp = Mathf.Clamp01((lowerLimit - YPosition) / Constants.LimitSpeedRefDistance);
                        limitSpeedCurve *= distanceLerp;
                    }
                }

                LiftSession.LimitSpeed = limitSpeedCurve * LiftSession.SpeedOnLimitStart.Value;
                // Movement state is zeroed while limited, so thrust after leaving the limit starts
                // again from zero speed.
                ResetMovements();
            }
            else
            {
                // Leaving the limit clears the captured speed and timer, so the next limit contact
                // starts a new curve.
                LiftSession.SpeedOnLimitStart = null;
                LiftSession.LimitTime = 0;
                LiftSession.LimitSpeed = Speed;
            }

            if (IsLimited == false)
            {
                // Thrust and gravity are applied as two separate moves. Only the thrust part is
                // scaled by the current game speed.
                Visual.Move(LiftSession.DeltaTime * LiftSession.ThrustSpeed * _stageSession.GetCurrentGameSpeed(false));
                Visual.Move(LiftSession.DeltaTime * -LiftSession.Gravity);
            }
            else
            {
                Visual.Move(LiftSession.DeltaTime * LiftSession.LimitSpeed);
            }

            Speed = LiftSession.ThrustSpeed - LiftSession.Gravity;
           

            // The merged bounds are moved to follow the visual while keeping the vertical offset
            // measured in Load. Bounds is a struct, so it has to be copied, changed and assigned
            // back.
            if (LiftSession.LoadedBounds != null)
            {
                var copy = LiftSession.LoadedBounds.Value;
                copy.center = Visual.Bounds.center + Vector3.up * LiftSession.BoundsDiff;
                LiftSession.LoadedBounds = copy;
            }
        }

        private void Undock()
        {
            // The event fires before the level is cleared, so handlers still receive the level
            // being left.
            Undocked.SafeInvoke(this, LiftSession.DockedLevel);
            LiftSession.DockedLevel = null;
            LiftSession.DockingStartPos = null;
        }

        private void AbortDocking()
        {
            DockingAborted.SafeInvoke(this, LiftSession.DockingLevel);
            LiftSession.DockingLevel = null;
            LiftSession.DockingStartPos = null;
        }

        /// <summary>
        /// All speeds, gravities and timers are set to zero, but the move state itself is left
        /// unchanged.
        /// </summary>
        private void ResetMovements()
        {
            LiftSession.ThrustSpeed = 0;
            LiftSession.SpeedAtChange = 0;
            LiftSession.Gravity = 0;
            LiftSession.ActionDuration = 0;
            LiftSession.FreeFallTime = 0;
            LiftSession.LastThrustSpeed = 0;
            LiftSession.LastGravity = 0;
        }

        /// <summary>
        /// Phase one filters the waiting passengers and reserves their weight. Phase two waits for
        /// any other batch and the boarding interval, then boards the queued passengers one per
        /// interval.
        /// </summary>
        private IEnumerator LoadPassengersAsync(IPassenger[] waitingPassengers)
        {
            var queue = new Queue<IPassenger>();
            var loadedInThisBatch = 0;
            // Weight reserved by other batches still in flight also counts as taken. For example,
            // capacity 6, 2 reserved and a load of 1 leave 3; then passengers weighing 2 and 2
            // give one boarding and one unsuccessful boarding.
            var remainingSpace = Capacity - (LiftSession.ReservedLoad + CurrentLoad);
            // A passenger already aboard who only rides with the same profile locks the lift to
            // that profile for this batch.
            var profilePassenger = Passengers.FirstOrDefault(p => p.Profile.OnlyRidesWithSameProfile);
            var profile = profilePassenger?.Profile;
            foreach (var passenger in waitingPassengers)
            {
                var passengerWeight = passenger.Type.Weight;
                //discard passengers that we don't have any room left for, as this gets prioritized
                if (remainingSpace < passengerWeight)
                {
                    passenger.UnsuccessfulBoarding(this);
                    continue;
                }

                //if we require profiles to be the same (optional), do not board any other profiles, different from this profile
                if (profile != null && passenger.Profile != profile)
                {
                    passenger.RefusedBoarding(profile);
                    continue;
                }

                // The first same-profile-only passenger may board only if nobody aboard or already
                // queued has another profile id. It then locks the profile for the rest of the
                // batch.
                if (passenger.Profile.OnlyRidesWithSameProfile)
                {
                    //check if we already have other profiles and exit
                    if (Passengers.Any(p => p.Profile.Id != passenger.Profile.Id) || queue.Any(p => p.Profile.Id != passenger.Profile.Id))
                    {
                        passenger.RefusedBoarding(null);
                        continue;
                    }
                    else
                    {
                        //no profiles yet, assign the profile of the first passenger
                        profile = passenger.Profile;
                    }
                }

                remainingSpace -= passengerWeight;
                loadedInThisBatch += passengerWeight;

                passenger.PrepareForBoarding(this);

                queue.Enqueue(passenger);
            }

            // The reservation keeps concurrent batches from overbooking capacity until these
            // passengers are actually loaded.
            LiftSession.ReservedLoad += loadedInThisBatch;
            var loadingDelay = LiftSession.Session.LiftConstants.BoardingInterval;
            var currentObj = LiftSession.Session.CurrentObjective;
            //wait until there are no more passengers in this lift
            while (LiftSession.IsLoading || LiftSession.Session.ElapsedTime - LiftSession.LastLoadingTime < loadingDelay)
            {
                yield return null;
            }

            //there was apparently a win or fail or what so ever in the meantime, abort
            if (LiftSession.Session.CurrentObjective != currentObj)
            {
                LiftSession.ReservedLoad -= loadedInThisBatch;
                Debug.LogWarning("Leaving the async load cause the objective changed while waiting");
                yield break;
            }

            LiftSession.IsLoading = true;
            while (queue.Any())
            {
                // Undocking or the objective becoming inactive stops boarding, and whoever is
                // still queued gets AbortBoarding below.
                if (IsDocked == false || _stageSession.CurrentObjective.IsActiveAndRunning == false)
                {
                    break;
                }

                var passengerWaitingForLift = queue.Dequeue();
                // The time is stamped even for passengers that are skipped, so the interval still
                // spaces the next boarding.
                LiftSession.LastLoadingTime = LiftSession.Session.ElapsedTime;
                //ignore if meanwhile dead
                if (passengerWaitingForLift.IsDead)
                {
                    Debug.Log($"Aborting load of passenger {passengerWaitingForLift} as the passenger died while waiting");
                }
                else if (passengerWaitingForLift.Visual.IsDestroyed)
                {
                    Debug.LogWarning($"Passenger Visual for passenger {passengerWaitingForLift} was destroyed when trying to Load, this should not happen");
                }
                else
                {
                    Load(passengerWaitingForLift);
                }

                // Breaking here avoids a pointless wait after the last passenger.
                if (queue.Any() == false)
                    break;

                yield return new WaitForSeconds(loadingDelay);
            }

            // The reservation is released because the boarded passengers now count through
            // CurrentLoad.
            LiftSession.ReservedLoad -= loadedInThisBatch;
            //give back the last passengers in row that could not make the boarding
            foreach (var otherPassenger in queue)
            {
                otherPassenger.AbortBoarding(this);
            }

            LiftSession.IsLoading = false;
        }

        /// <summary>
        /// This only moves passengers off when docked. Either way, the passenger list ends up
        /// empty.
        /// </summary>
        private void UnloadRemainingPassengers()
        {
            //don't unload the passengers that are still boarding, they go back to their platform below
            var passengers = Passengers.Where(p => p.IsLoading == false).ToArray();
            if (LiftSession.DockedLevel != null)
            {
                foreach (var passenger in passengers)
                {
                    // Each settled passenger goes to the left or right platform of the docked
                    // level at random.
                    passenger.UnloadOntoPlatform(Random.value > 0.5f ? LiftSession.DockedLevel.LeftPlatform : LiftSession.DockedLevel.RightPlatform, true);
                }
            }

            //unload all the rest too
            var allPassengers = Passengers.Where(p => p.IsLoading && p.Visual.IsDestroyed == false).ToArray();
            if (LiftSession.DockedLevel != null)
            {
                foreach (var passenger in allPassengers)
                {
                    // Passengers still boarding are reattached to the platform on the side of
                    // their x position: negative goes left.
                    passenger.ReAttachToPlatform(passenger.XPosition < 0 ? LiftSession.DockedLevel.LeftPlatform : LiftSession.DockedLevel.RightPlatform);
                }
            }

            Passengers.Clear();
        }

        private void AssignSeat(IPassengerVisual passengerVisual)
        {
            // This is called after the passenger is added, so the load passed in already includes
            // the new passenger.
            Visual.AssignVisualSeat(passengerVisual, CurrentLoad);
        }

        private void UpdateAnalyticsData()
        {
            _stageSession.AnalyticsHandler.UpdateRunningSessionMetaData(_stageSession, CurrentLoad, Capacity, Passengers);
        }

        // IGameComponent area

        public void StartObjective(IObjectiveSession session)
        {
            Visual.StartObjective(session);
        }

        public void Pause()
        {
            Visual.Pause();
            foreach (var p in Passengers)
            {
                p.Pause();
            }
        }

        public void Resume()
        {
            Visual.Resume();
            foreach (var p in Passengers)
            {
                p.Resume();
            }
        }

        /// <summary>
        /// Transfer data carries the session of a disconnected lift. Adopting it brings back its
        /// passengers, motion and docking state, and the load display is refreshed to match.
        /// </summary>
        public void Revive(IReviveData data)
        {
            if (data.LiftTransferData != null)
            {
                _liftSession = data.LiftTransferData.LiftSession;
                Visual.UpdateLoad(CurrentLoad, Capacity, Passengers);
            }

            Visual.Revive(data);
            foreach (var p in Passengers)
            {
                p.Revive(data);
            }
        }

        /// <summary>
        /// This clears the passengers and all motion and docking state without firing undock or
        /// abort events.
        /// </summary>
        public void Restart()
        {
            Visual.UpdateLoad(0, Capacity, null, 0);
            Visual.Restart();
            Passengers.Clear();
            ResetMovements();
            LiftSession.DockingLevel = LiftSession.DockedLevel = null;
            LiftSession.DockingStartPos = null;
        }

        // IGameComponent area end
        public void FinishObjective(IObjectiveCompletedData data)
        {
            Visual.FinishObjective(data);
            foreach (var p in Passengers)
            {
                p.FinishObjective(data);
            }

            UnloadRemainingPassengers();
        }

        public void FinishStage(IStageCompletedData data)
        {
            Visual.FinishStage(data);
            // Entering the outro sets MaxGravity to 0 and makes GoDown target zero speed, until
            // CompleteOutro clears it.
            LiftSession.IsInOutro = true;
            foreach (var p in Passengers)
            {
                p.FinishStage(data);
            }

            UnloadRemainingPassengers();
        }

        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            Visual.ObjectiveFailed(failedData);
            foreach (var p in Passengers)
            {
                p.ObjectiveFailed(failedData);
            }
        }

        public void Destroy()
        {
            Visual.Destroy();

            // After Disconnect the session is null, so only the visual is destroyed and passengers
            // are left to whoever took the session.
            if (LiftSession == null)
                return;

            foreach (var p in Passengers)
            {
                p.Destroy();
            }
        }

        public void DrawGUI()
        {
            // These debug labels use Unity's immediate-mode GUI, so this only works when called
            // during an OnGUI pass.
            GUILayout.Space(100);
            GUILayout.Label("Speed: " + Speed.ToString("F2"));
            GUILayout.Label("Gravity: " + LiftSession.Gravity.ToString("F2"));
            GUILayout.Label("State: " + LiftSession.State);
            GUILayout.Label("Actual speed: " + LiftSession.ThrustSpeed.ToString("F2"));
            GUILayout.Label("Speed at change: " + LiftSession.SpeedAtChange.ToString("F2"));
            GUILayout.Label("Limit speed: " + LiftSession.LimitSpeed.ToString("F2"));
            GUILayout.Label("Action duration: " + LiftSession.ActionDuration.ToString("F2"));
        }

        public void Refresh(float deltaTime)
        {
            foreach (var p in Passengers)
            {
                p.Refresh(deltaTime);
            }
        }

        public void GoUp(float duration, float deltaTime)
        {
            // The base speed is captured only when switching into up-thrust, so repeated calls
            // while held keep blending from the same start.
            if (LiftSession.State != MoveState.UpThrust)
                LiftSession.SpeedAtChange = LiftSession.ThrustSpeed;
            Visual.HandleUpThrust(duration);
            LiftSession.ActionDuration = duration;
            LiftSession.FreeFallTime = 0;
            LiftSession.DeltaTime = deltaTime;
            LiftSession.State = MoveState.UpThrust;
            TargetSpeed = MaxSpeed;
            Move(deltaTime);
        }

        public void GoDown(float duration, float deltaTime)
        {
            if (LiftSession.State != MoveState.DownThrust)
                LiftSession.SpeedAtChange = LiftSession.ThrustSpeed;
            LiftSession.FreeFallTime = 0;
            LiftSession.ActionDuration = duration;
            LiftSession.DeltaTime = deltaTime;
            LiftSession.State = MoveState.DownThrust;
            // In the outro, down thrust targets zero speed and shows no thrust visuals.
            TargetSpeed = LiftSession.IsInOutro ? 0 : -MaxSpeed;

            if (LiftSession.IsInOutro == false)
                Visual.HandleDownThrust(duration);

            Move(deltaTime);
        }

        public void Dock(ILevel level, float duration, float deltaTime)
        {
            // The first call of a docking sequence records the start position and stops all
            // motion. Later calls only advance it.
            if (LiftSession.DockingStartPos.HasValue == false)
            {
                LiftSession.DockingTime = 0;
                LiftSession.DockingLevel = level;
                LiftSession.DockingStartPos = Visual.Transform.position;
                ResetMovements();

                DockingStarted.SafeInvoke(this, level);
            }

            LiftSession.DockingTime += deltaTime;

            var percent = LiftSession.Curves.Docking.Evaluate(LiftSession.DockingTime);
            var startPos = Visual.Transform.position;

            var targetPosition = new Vector3(startPos.x, level.YPosition, startPos.z);
            // Each frame interpolates from the fixed start position, not from the current one, so
            // the curve alone sets the path to the level height.
            Visual.Transform.position = Vector3.Lerp(LiftSession.DockingStartPos.Value, targetPosition, percent);
            // Speed is this frame's vertical displacement divided by deltaTime.
            Speed = (Visual.Transform.position.y - startPos.y) / deltaTime;
            Visual.HandleDocking(duration, level);

            // Docking completes only once the curve reaches 1; until then the lift stays in the
            // docking state.
            if (percent < 1)
                return;

            Speed = 0;
            LiftSession.DockingTime = 0;
            LiftSession.DockingStartPos = null;
            LiftSession.DockedLevel = level;
            Visual.HandleConfirmedDocking(level);

            Docked.SafeInvoke(this, level);
        }

        public void HandleNoInput(float duration, float deltaTime)
        {
            // Releasing input turns a thrust state into its post-thrust state, which Move uses to
            // pick the falloff curve.
            if (LiftSession.State == MoveState.DownThrust)
                LiftSession.State = MoveState.PostDownThrust;
            else if (LiftSession.State == MoveState.UpThrust)
                LiftSession.State = MoveState.PostUpThrust;

            LiftSession.FreeFallTime += deltaTime;

            LiftSession.DeltaTime = deltaTime;

            Visual.HandleGravity(duration);
            Move(deltaTime);
        }

        public void PrepareForNewObjective()
        {
            // Movement margins are the objective's offsets added to the default margins, and they
            // narrow the range allowed by the camera view. This needs a current objective.
            LiftSession.UpperMargin = LiftSession.Session.CurrentObjective.Objective.UpperLiftLimitOffset + LiftSession.Session.LiftConstants.DefaultLiftUpperLimit;
            LiftSession.LowerMargin = LiftSession.Session.CurrentObjective.Objective.LowerLiftLimitOffset + LiftSession.Session.LiftConstants.DefaultLiftLowerMargin;
 
            LiftSession.DockedLevel = null;
            foreach (var p in Passengers)
            {
                p.Destroy();
            }

            Passengers.Clear();
            Visual.PrepareForNewObjective();
        }

        /// <summary>
        /// Checks if the passenger can still fit into the lift
        /// </summary>
        /// <param name="passenger"></param>
        /// <returns></returns>
        public bool HasRoomFor(IPassenger passenger)
        {
            return Capacity - CurrentLoad >= passenger.Type.Weight;
        }

        /// <summary>
        /// The passenger is added first so the seat and load display see the new load. After that,
        /// the passenger is moved onto the lift and the bounds are grown.
        /// </summary>
        public void Load(IPassenger passenger)
        {
            Passengers.Add(passenger);
            AssignSeat(passenger.Visual);

            Visual.UpdateLoad(CurrentLoad, Capacity, new[] {passenger}, passenger.Type.Weight);

            passenger.LoadOntoLift(this);

            //add bounds of passengers to the lifts bounds so that level furnishing doesnt collide with any passengers
            var newBounds = LiftSession.LoadedBounds ?? Visual.Bounds;
            newBounds.Encapsulate(Visual.Bounds);
            newBounds.Encapsulate(passenger.Visual.Bounds);
            // The vertical offset between the merged center and the lift center is what Move keeps
            // as the lift travels.
            LiftSession.BoundsDiff = (newBounds.center - Visual.Bounds.center).y;
            LiftSession.LoadedBounds = newBounds;

            UpdateAnalyticsData();
        }

        public void Unload(IDictionary<IPlatform, List<IPassenger>> arrivers)
        {
            // Passengers from all platforms are flattened into one array, which is used both to
            // remove them and to total their weight.
            var toUnload = arrivers.SelectMany(a => a.Value).ToArray();
            Passengers.RemoveRange(toUnload);

            foreach (var arrival in arrivers)
            {
                foreach (var passenger in arrival.Value)
                {
                    passenger.UnloadOntoPlatform(arrival.Key, false);
                }
            }

            var summedWeightLoss = toUnload.Sum(p => p.Type.Weight);
            Visual.UpdateLoad(CurrentLoad, Capacity, toUnload, -summedWeightLoss);
            // With no load left, the merged bounds are dropped so Bounds falls back to the
            // visual's own.
            if (CurrentLoad == 0)
            {
                LiftSession.LoadedBounds = null;
            }

            UpdateAnalyticsData();
        }

        /// <summary>
        /// This returns immediately; boarding happens over later frames in the coroutine.
        /// </summary>
        public void TryLoadPassengers(IPassenger[] waitingPassengers)
        {
            LiftSession.Session.CoroutineRunner.StartCoroutine(LoadPassengersAsync(waitingPassengers));
        }

        public void ThrustDepleted()
        {
            Visual.ThrustDepleted();
        }

        public void CompleteOutro()
        {
            LiftSession.IsInOutro = false;
            Visual.ThrustDepleted();
        }

        public void GetIntoPosition(TweenSetup tweenSetup, float targetY, Transform levelParent, float delay)
        {
            Visual.GetIntoPosition(tweenSetup, targetY, levelParent, delay);
        }

        public void HandleSpeedChanged(bool anySpeedChangeActive, float changeMultiplier)
        {
            Visual.HandleSpeedChanges(anySpeedChangeActive, changeMultiplier);
        }

        public void GiftSequenceStarted()
        {
            Visual.GameObject.SetActive(false);
        }

        /// <summary>
        /// The live session is handed over and this lift no longer holds one. Destroy checks for
        /// that; other members read LiftSession without a check.
        /// </summary>
        public LiftTransferData Disconnect()
        {
            var result = new LiftTransferData {LiftSession = _liftSession};
            Visual.Disconnect(result);
            _liftSession = null;
            return result;
        }
    }
}
