/*
 * Runs one stage of play. The stage's objectives are queued from the last played one onward and
 * turned into objective sessions one or two at a time. The session owns the lift and forwards
 * pause, resume, finish, failure, revive and restart calls to the current objective and the lift.
 * Each Refresh advances elapsed time, the optional countdown, the lift, the objective sessions,
 * endless-mode speed and spawn interpolation, and the expiry of speed pickups. The score is summed
 * from floor, time, delivered-passenger and dead-passenger bonuses. The file also holds pickup
 * value snapshots, timed speed changes, a static registry of UI targets, train audio panning and
 * coroutine yield instructions that wait on session state or session time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.User;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
    /// <summary>
    /// Starts Paused and becomes Running only through Resume; the finish, failure and outro calls
    /// move it to Paused, Completed, GameOver or Done.
    /// </summary>
    [Serializable]
    public class StageSession : IStageSession, IGameComponent
    {
		/// <summary>
		/// Seconds of thrust left. It starts at the stage's ThrustAllowance, and ConsumeThrust
		/// clamps it at zero.
		/// </summary>
		private float _remainingThrustTime;
		/// <summary>
		/// Objective countdown in seconds. SetupNextObjective resets it for time-limited
		/// objectives, and Refresh lowers it.
		/// </summary>
		private float _remainingTime;

		private SessionState _state;
        private float _currentGameSpeed;
        private float _startLerpVal;

        /// <summary>
        /// Objectives not yet turned into sessions. CreateSession dequeues from the front, and
        /// CreateLift peeks the front to find the lift's base offset.
        /// </summary>
        private readonly Queue<Objective> _objectives;
		private readonly Stage _stage;
		private readonly IGameCamera _camera;

		private IValdaroSession _valdaroSession;
        private IObjectiveSession _currentSession;
        /// <summary>
        /// Lift profile and upgrades waiting to be applied. CreateLift consumes and clears both, so
        /// it rebuilds the lift only after UpdateLift has set one of them.
        /// </summary>
        private ILiftProfile _pendingLiftProfile;
        private ILiftUpgrade _pendingUpgrades;
        private bool _isDestroyed;

        private IObjectPoolHandler _poolHandler;

        #region Properties

	    /// <summary>
	    /// Evaluates to 0.2595; SpeedMultiplier scales it by the camera's screen multiplier.
	    /// </summary>
	    public float MetersPerSecond { get { return 25.95f / 100f; } }

		public int Score { get { return FloorBonus + TimeBonus + DeliveredPassengersBonus + DeadPassengersBonus; } }

		public List<IReviveData> Revives { get; set; }

		public IObjectiveSession PreviousObjective { get; private set; }

		public IObjectiveSession PendingObjective { get; private set; }

        public IObjectiveSession DelayedDestroyObjective { get; private set; }

		public AnalyticsManager AnalyticsHandler { get; private set; }

        public float? FixedSpawnInterval { get; private set; }

        /// <summary>
        /// True only when the queue is empty, the current objective is completed and no following
        /// objective has been pre-built.
        /// </summary>
        public bool IsCompleted { get { return !_objectives.Any() && CurrentObjective.IsCompleted && PendingObjective == null; } }

        public bool IsPaused { get { return _state == SessionState.Paused; } }

        /// <summary>
        /// Counts every created session, including a pending one, so it turns false as soon as a
        /// following objective is pre-built.
        /// </summary>
        public bool IsInFirstObjective { get { return ObjectiveSessions.Count == 1; } }

        /// <summary>
        /// Percentage of thrust left; for example, 3 s left of a 12 s allowance gives 25.
        /// </summary>
        public float RemainingThrust { get { return (_remainingThrustTime / _stage.ThrustAllowance) * 100f; } }

        public float RemainingTimeInSeconds { get { return _remainingTime; } }
        public float ElapsedTime { get; private set; }

        public int DeadPassengers { get { return ObjectiveSessions.Sum(o => o.DeadPassengers); } }

        public ILift Lift { get; private set; }

        public IObjectiveSession CurrentObjective { get { return _currentSession; } }

        public bool IsRunning { get { return _state == SessionState.Running; } }

        public float SpeedMultiplier { get { return MetersPerSecond * ScreenMultiplier; } }

	    public Stage Stage
	    {
			get { return _stage; }
	    }

	    public int HighestFloorWithArrivers { get; private set; }

		public LiftConstants LiftConstants { get { return ContentManager.Lifts.Constants; } }
        public PassengerConstants PassengerConstants { get { return ContentManager.Passengers.Constants; } }

        public float ScreenMultiplier { get { return GameCamera.ScreenMultiplier; } }

        public SessionState State { get { return _state; } }

		public NorreVio CoroutineRunner { get { return GameManager.Instance; } }

        public float SpeedChangesMultiplier
        {
            // Active speed pickups add their fractional changes to 1; for example, +20% and -10%
            // give 1.1.
            get { return 1f + SpeedChanges.Sum(s => s.Change); }
        }

        /// <summary>
        /// Reused by each Refresh to collect depleted speed changes, which are removed only after
        /// the loop over SpeedChanges ends, because changing a List during foreach throws.
        /// </summary>
        private List<SpeedChange> _speedChangeBuffer = new List<SpeedChange>();

		public IGameCamera GameCamera
	    {
			get { return _camera; }
	    }

	    public GameConstants Constants { get; private set; }

        /// <summary>
        /// Builds a new list from all objective sessions on every access; DeliveredPassengersBonus
        /// uses its count.
        /// </summary>
        public List<IPassenger> PassengersDelivered
        {
            get { return ObjectiveSessions.SelectMany(s => s.PassengersDelivered).ToList(); }
        }

        public IUserSettings UserSettings { get; private set; }

		public int ReviveAttempts { get { return Revives.Count; } }

		/// <summary>
		/// Fetched lazily on first access and cached afterwards.
		/// </summary>
		public IObjectPoolHandler PoolHandler { get { return _poolHandler ?? (_poolHandler = this.GetPoolHandler()); } }

		/// <summary>
		/// The latest created session that is not the pre-built pending one, which is the one being
		/// played. It is null before any session exists.
		/// </summary>
		private ObjectiveSession ObjectiveSession { get { return ObjectiveSessions.LastOrDefault(s => s != PendingObjective); } }

	    public List<PassengerSetup> UnlockedPassengers { get; set; }

	    public List<PassengerVisuals> UnlockedPassengerVariations { get; set; }

	    #endregion

		private List<SpeedChange> SpeedChanges { get; set; }

        private string LiftId { get { return Lift?.LiftId; } }

        private bool HasPendingLiftChanges { get { return _pendingLiftProfile != null || _pendingUpgrades != null; } }

        private string StageId { get; set; }

        private List<ObjectiveSession> ObjectiveSessions { get; set; }

        /// <summary>
        /// False before the first SetupNextObjective and after Destroy.
        /// </summary>
        public bool IsActive { get { return _currentSession != null && !_isDestroyed; } }

	    public event Action ThrustDepleted;
		public event Action TimeDepleted;

        #region Constructor

		/// <summary>
		/// When lastPlayedObjective is given, the queue starts at that objective. If it is not in
		/// the stage list, IndexOf returns -1, and Skip(-1) keeps every objective.
		/// </summary>
		public StageSession(IValdaroSession valdaroSession, Stage stage, ILiftProfile liftProfile, ILiftUpgrade uprades, IGameCamera camera, Objective lastPlayedObjective)
        {
            Constants = ContentManager.GameConstants;
            UserSettings = valdaroSession.UserSettings;
            ObjectiveSessions = new List<ObjectiveSession>();
            StageId = stage.Id;
            SpeedChanges = new List<SpeedChange>();
            Revives = new List<IReviveData>();
            _currentGameSpeed = Constants.GameSpeedMultiplier;

		    _valdaroSession = valdaroSession;
		    _stage = stage;
            _remainingThrustTime = stage.ThrustAllowance;

			AnalyticsHandler = this.GetAnalyticsManager();

            var objectiveIndex = 0;
            if (lastPlayedObjective != null)
                objectiveIndex = _stage.Objectives.IndexOf(lastPlayedObjective);

            _objectives = new Queue<Objective>(_stage.Objectives.Skip(objectiveIndex));
		    _state = SessionState.Paused;
			_camera = camera;

            // The lift is built at once from the first queued objective's base offset; this needs
            // _objectives and _valdaroSession to be assigned first.
            UpdateLift(liftProfile, uprades, true);
        }

        /// <summary>
        /// Sets only the stage. The queue, lists, constants and lift stay unassigned.
        /// </summary>
        public StageSession(Stage stage)
        {
            _stage = stage;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Session for stage {0}. Elasped time: {1:f0}", StageId, ElapsedTime);
        }

		#region Objective
        /// <summary>
        /// Dequeues the next objective and wraps it in an ObjectiveSession, which is added to
        /// ObjectiveSessions. The world flag is true when the dequeued objective was the last one
        /// queued. Queue.Dequeue throws on an empty queue, so callers may only ask when objectives
        /// remain.
        /// </summary>
        private ObjectiveSession CreateSession(List<PassengerSetup> unlockedPassengers)
        {
            var objective = _objectives.Dequeue();
            var world = !_objectives.Any();

			// For a level-1 objective whose previous stage recorded no unlocked passengers, this
			// block reports an analytics error listing the unlocked passengers as ColorId:TypeId
			// lines. It only reports and does not change the flow.
			if(objective.LevelNumber == 1 && _valdaroSession != null)
			{
				if(_valdaroSession.PreviousStage != null && _valdaroSession.PreviousStage.UnlockedPassengers == null)
				{
					var passengers = unlockedPassengers.Select(up => up.ColorId + ":" + up.TypeId).Aggregate((a, b) => a + "\n" + b);
					var message = "Something is about to go wrong! PreviousStage.UnlockedPassengers is null. Stage " + StageId + ". Passengers:\n" + passengers;
					this.GetAnalyticsManager().ReportError(message);
				}
			}

            var session = new ObjectiveSession(
                    this, 
                    objective,
                        unlockedPassengers,
                        world,
                        Stage.MandatoryPassengerTypes
                );

            ObjectiveSessions.Add(session);
            return session;
       }
        #endregion

        #region Game logic
        /// <summary>
        /// Used only in endless mode. Game speed is interpolated through SpeedFactorIntervals and
        /// grows linearly after the last point. Example: last point 60 s with value 2 and a
        /// continuous increase of 0.5 per 30 s give, at 90 s, (90-60)/30 = 1, so the speed is 2 +
        /// 0.5 = 2.5.
        /// </summary>
        private void RefreshIntervals(float elapsed)
        {
            _currentGameSpeed = CalcValueInIntervalMap(Stage.SpeedFactorIntervals, elapsed, _currentGameSpeed);
            
            var last = Stage.SpeedFactorIntervals.Last();
            if (elapsed > last.Seconds)
            {   
                var currentGameSpeed = (elapsed - last.Seconds) / Stage.ContinousSpeedIncrease.Seconds;
                var inc = Stage.ContinousSpeedIncrease.Value * currentGameSpeed;
                _currentGameSpeed = last.Value + inc;
            }

            // When no later spawn point exists, the previous fixed interval is kept; on the first
            // call the objective's minimum passenger interval is used instead.
            var defaultVal = FixedSpawnInterval.HasValue ? FixedSpawnInterval.Value : ObjectiveSession.Objective.PassengerIntervalMin;
            FixedSpawnInterval = CalcValueInIntervalMap(Stage.PassengerSpawnIntervals, elapsed, defaultVal);
        }

        /// <summary>
        /// Walks the points in order and interpolates linearly between the last point before
        /// elapsed and the first point after it. With no earlier point, it starts from time 0 and
        /// value 1.2. Example: points (10 s, 2) and (20 s, 4) at elapsed 15 give Lerp(2, 4, 0.5) =
        /// 3. It returns defaultValue when there are no points or elapsed is at or past the last
        /// point.
        /// </summary>
        private static float CalcValueInIntervalMap(IReadOnlyCollection<IntervalValue> intervals, float elapsed, float defaultValue)
        {
            if (intervals == null || intervals.Count == 0)
                return defaultValue;

            IntervalValue next = null;
			IntervalValue current = null;
            foreach (var interval in intervals)
            {
                if (elapsed > interval.Seconds)
                    current = interval;

                if (interval.Seconds > elapsed)
                {
                    next = interval;
                    break;
                }
            }

            if (next == null)
                return defaultValue;

            var nextTime = next.Seconds;
            var nextValue = next.Value;

            var currentTime = current != null ? current.Seconds : 0;
            var currentValue = current != null ? current.Value : 1.2f;
            
			var iDelta = nextTime - currentTime;
            var passedTime = (elapsed - currentTime) / iDelta;

			return Mathf.Lerp(currentValue, nextValue, passedTime);
        }
        #endregion

        #region IValdaroSession

		/// <summary>
		/// The objective session receives itself as the argument and is started before the lift.
		/// </summary>
		public void StartObjective(IObjectiveSession objectiveSession)
		{
			objectiveSession.StartObjective(objectiveSession);
			Lift.StartObjective(objectiveSession);
		}

        public void Pause()
        {
            _state = SessionState.Paused;
            CurrentObjective.Pause();
            Lift.Pause();
        }

        public void Resume()
        {
            _state = SessionState.Running;
            CurrentObjective.Resume();
            Lift.Resume();
        }

        /// <summary>
        /// Finishing an objective pauses the session. FinishStage marks it Completed and
        /// ObjectiveFailed marks it GameOver. Each call forwards to the current objective and then
        /// to the lift.
        /// </summary>
        public void FinishObjective(IObjectiveCompletedData data)
        {
            _state = SessionState.Paused;
            CurrentObjective.FinishObjective(data);
            Lift.FinishObjective(data);
        }

        public void FinishStage(IStageCompletedData data)
        {
            CurrentObjective.FinishStage(data);
            _state = SessionState.Completed;
            Lift.FinishStage(data);
        }

        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            _state = SessionState.GameOver;
            CurrentObjective.ObjectiveFailed(failedData);
            Lift.ObjectiveFailed(failedData);
        }

        /// <summary>
        /// Runs only once, because later calls see _isDestroyed and return. The previous and
        /// delayed objectives are skipped if they are already destroyed.
        /// </summary>
        public void Destroy()
        {
            if (_isDestroyed)
                return;

            Lift?.Destroy();
            CurrentObjective?.Destroy();

            if (PreviousObjective != null && !PreviousObjective.IsDestroyed)
                PreviousObjective.Destroy();

            if (DelayedDestroyObjective != null && !DelayedDestroyObjective.IsDestroyed)
                DelayedDestroyObjective.Destroy();

            PendingObjective?.Destroy();

            _isDestroyed = true;
        }

		/// <summary>
		/// Records the revive, which is counted by ReviveAttempts and GetReviveAttemptsForReason.
		/// Countdown seconds are added only when the failure reason was TimeDepleted. If a lift
		/// change is pending, the old lift is disconnected and replaced by one built for the played
		/// objective, and both the transfer data and the new lift travel in data before the lift
		/// and the objective are revived.
		/// </summary>
		public void Revive(IReviveData data)
		{
			Revives.Add(data);

			var failReason = CurrentObjective.FailedData.Reason;
			if(failReason == FailReason.TimeDepleted)
			{
				_remainingTime += Constants.GetSecondsForReviveMethod(data.Method);                
			}

            if (_pendingLiftProfile != null)
            {
                data.LiftTransferData = Lift.Disconnect();
                CreateLift(ObjectiveSession);
                data.NewLift = Lift;
            }   

			Lift.Revive(data);    
			CurrentObjective.Revive(data);
		}

        public void Restart()
        {
            // The lift is prepared and restarted before the current objective restarts.
            Lift.PrepareForNewObjective();
            Lift.Restart();
            CurrentObjective.Restart();             
        }
        #endregion

        /// <summary>
        /// Makes the pre-built pending session current, or creates one when none exists. When
        /// setupFollowing is set and that session is not the last objective, it pre-builds the next
        /// one as PendingObjective. Example: the first call creates A and B, making A current and B
        /// pending; the next call makes B current and creates C as pending.
        /// </summary>
        public IObjectiveSession SetupNextObjective(bool setupFollowing, IUserStats userStats)
        {
            // Captured before the switch, so it holds the session that was being played.
            PreviousObjective = ObjectiveSessions.Any() ? ObjectiveSession : null;
            var prevSession = PendingObjective;
            PendingObjective = null;

            if (prevSession == null || (setupFollowing && !prevSession.IsLastObjective))
            {
                var newObjective = CreateSession(userStats.UnlockedPassengerTypes);

                if (prevSession == null)
                {
                    prevSession = newObjective;

                    if (setupFollowing && !prevSession.IsLastObjective)
                        PendingObjective = CreateSession(userStats.UnlockedPassengerTypes);
                }
                else
                {
                    PendingObjective = newObjective;
                }
            }

            // Lives carry over from the current session; on the first call the new session's own
            // lives are used.
            var remainingLives = _currentSession?.RemainingLives ?? prevSession.RemainingLives;
            _currentSession = prevSession;
            prevSession.Activate(remainingLives);

            if (prevSession.Objective.HasTimeLimit)
                _remainingTime = prevSession.Objective.MaxTime.ApplyDifficulty(true);

            return prevSession;
        }

        /// <summary>
        /// Elapsed time, the countdown, the time-out check and the lift advance only while Running.
        /// Objective sessions, endless-mode intervals and speed-change expiry advance in every
        /// state.
        /// </summary>
        public void Refresh(float deltaTime, bool refreshCountdown)
		{
			if (IsRunning)
			{
			    ElapsedTime += deltaTime;

			    if (refreshCountdown)
			    {
			        _remainingTime -= deltaTime;
			        _remainingTime = Mathf.Clamp(_remainingTime, 0f, int.MaxValue);
			    }

                // Fires on every running frame while a time-limited countdown stays at zero, not
                // only once.
                if(ObjectiveSession.Objective.HasTimeLimit && _remainingTime <= 0f)
				    TimeDepleted.SafeInvoke();

                Lift.Refresh(deltaTime);
            }

            if (PreviousObjective != null && !PreviousObjective.IsDestroyed)
                PreviousObjective.Refresh(deltaTime, false);

            CurrentObjective.Refresh(deltaTime, true);

			if (Stage.IsEndlessModeStage)
				RefreshIntervals(ElapsedTime);

            _speedChangeBuffer.Clear();

		    foreach (var speedChange in SpeedChanges)
		    {
		        if (speedChange.Consume(deltaTime))
		            _speedChangeBuffer.Add(speedChange);
		    }

		    if (_speedChangeBuffer.Count == 0)
		        return;
		    
		    foreach (var speedChange in _speedChangeBuffer)
		    {
		        SpeedChanges.Remove(speedChange);
		    }

		    // The lift hears about speed changes only on frames where at least one expired; the
		    // flag says whether any are still active.
		    Lift.HandleSpeedChanged(SpeedChanges.Count > 0, SpeedChangesMultiplier);
		}

        /// <summary>
        /// Tracks the highest floor that had arrivals, for FloorBonus. Confused passengers are not
        /// passed on as delivered.
        /// </summary>
        public void ConfirmArrivers(IEnumerable<IPassenger> undocked, ILevel level)
        {
            HighestFloorWithArrivers = Mathf.Max(HighestFloorWithArrivers, level.LevelInTower);
            CurrentObjective.ConfirmArrivers(undocked.Where(a => !a.IsConfused));
        }

        /// <summary>
        /// Stores the new profile and upgrades. When createLiftNow is false, they wait until the
        /// next CreateLift, such as the one in Revive.
        /// </summary>
        public void UpdateLift(ILiftProfile newLift, ILiftUpgrade upgrades, bool createLiftNow)
        {
            _pendingLiftProfile = newLift;
            _pendingUpgrades = upgrades;

            if(createLiftNow)
                this.CreateLift();
        }

        /// <summary>
        /// Does nothing unless a lift change is pending. Without an explicit session, it also needs
        /// a queued objective to take the base offset from. The old lift is destroyed, and the new
        /// one starts at the bottom of the game bounds plus the objective's BaseLevelOffset.
        /// </summary>
        public void CreateLift(IObjectiveSession objectiveSession = null)
        {
            if (objectiveSession == null && !_objectives.Any())
                return;

            if (!HasPendingLiftChanges)
                return;

            if (Lift != null)
            {
                Lift.Destroy();
                Lift = null;
            }

            var baseOffset = (objectiveSession != null ? objectiveSession.Objective : _objectives.Peek()).BaseLevelOffset;
            Lift = new Lift(this, ContentManager.Lifts.Curves, _pendingLiftProfile, _pendingUpgrades, _valdaroSession.GameBounds.yMin + baseOffset);

            _pendingLiftProfile = null;
            _pendingUpgrades = null;
        }

        public void PassengerDied(IPassenger passenger)
        {
            CurrentObjective.PassengerDied(passenger);
        }

        /// <summary>
        /// Stores the gift outcome for later reads and marks the session Done.
        /// </summary>
        public void OutroCompleted(IGift gift, GiftPickupEventData eventData)
        {
            Lift.CompleteOutro();
            AwardedGift = gift;
            GiftWasDoubled = eventData.WasDoubled;
            _state = SessionState.Done;
        }

        /// <summary>
        /// While the stage has a thrust limit, ThrustDepleted fires on every call that leaves the
        /// thrust at zero.
        /// </summary>
        public void ConsumeThrust(float timeSpent)
        {
            _remainingThrustTime -= timeSpent;
            _remainingThrustTime = Mathf.Clamp(_remainingThrustTime, 0f, int.MaxValue);

            if(Stage.HasThrustLimit && _remainingThrustTime <= 0f)
                ThrustDepleted.SafeInvoke();
        }

        /// <summary>
        /// For example, 3 arrivals score three times the PassengerDelivered bonus.
        /// </summary>
        public int CalcScoreForArrivers(int arrivalCount)
        {
            return arrivalCount * Constants.ScoreBonuses.PassengerDelivered;
        }

        /// <summary>
        /// With KeepPreviousObjectiveAlive, only one hibernated objective is kept; the one held
        /// before is destroyed when a new one takes its place.
        /// </summary>
        public void DestroyPreviousIfNeeded(IObjectiveSession prevObjective)
        {
            if (Stage.KeepPreviousObjectiveAlive)
            {
                DelayedDestroyObjective?.Destroy();
                DelayedDestroyObjective = prevObjective;
                prevObjective.Hibernate();
            }
            else
            {
                prevObjective.Destroy();
            }
        }

        /// <summary>
        /// Follows the chain pending to current to previous; any other session gets null.
        /// </summary>
        public IObjectiveSession GetPreviousObjective(IObjectiveSession session)
        {
            if (session == CurrentObjective)
                return PreviousObjective;

            return session == PendingObjective ? CurrentObjective : null;
        }

        public void SetRemainingTime(float remainingTime)
        {
            _remainingTime = remainingTime;
        }

        public void SetRemainingLives(int remainingLives)
        {
            CurrentObjective.SetRemainingLives(remainingLives);
        }

        /// <summary>
        /// Not capped at the allowance, so RemainingThrust can exceed 100.
        /// </summary>
        public void AddThrustTime(float additionalTime)
        {
            _remainingThrustTime += additionalTime;
        }

        /// <summary>
        /// Pickups with zero speed percentage are ignored. Otherwise the lift gets the new
        /// multiplier at once.
        /// </summary>
        public void HandleSpeedChange(IPickup pickup)
        {
            if (pickup.SpeedChangePercentage == 0)
                return;

            SpeedChanges.Add(new SpeedChange(pickup));
            Lift.HandleSpeedChanged(SpeedChanges.Count > 0, SpeedChangesMultiplier);
        }

        /// <summary>
        /// For example, a game speed of 2 returns 0.5 when inverted.
        /// </summary>
        public float GetCurrentGameSpeed(bool invert = false)
        {
            return invert ? (1f/_currentGameSpeed) : _currentGameSpeed;
        }

        /// <summary>
        /// Counts only coin-paid revives for the given reason.
        /// </summary>
        public int GetReviveAttemptsForReason(FailReason reason)
        {
            return Revives.Count(r => r.FailReason == reason && r.Method == ReviveMethod.UseCoins);
        }

        public IGift AwardedGift { get; private set; }

        public bool GiftWasDoubled { get; private set; }

        public bool HasTimeLimit { get { return CurrentObjective != null && CurrentObjective.Objective.HasTimeLimit; } }

        public bool HasLiftLimit { get { return CurrentObjective != null && CurrentObjective.Objective.HasLifeLimit; } }

		public PickupHolder[] PickupHolders { get; set; }

		#region Scorebonuses

		/// <summary>
		/// Example: highest floor 5, a HighestFloor bonus of 100 and 120.7 s elapsed give 500 +
		/// 1000 - 120 = 1380. The bonus drops one point per elapsed second.
		/// </summary>
		public int FloorBonus { get { return (HighestFloorWithArrivers * Constants.ScoreBonuses.HighestFloor) + 1000 - Mathf.FloorToInt(ElapsedTime); } }

		public int TimeBonus { get { return Mathf.RoundToInt(RemainingTimeInSeconds); } }

		public int DeliveredPassengersBonus { get { return CalcScoreForArrivers(PassengersDelivered.Count); } }

		/// <summary>
		/// Pays NoDeadBonus when no passenger died; otherwise it pays the number of dead passengers
		/// times the PassengerDied bonus.
		/// </summary>
		public int DeadPassengersBonus { get { return DeadPassengers <= 0 ? Constants.ScoreBonuses.NoDeadBonus : DeadPassengers * Constants.ScoreBonuses.PassengerDied; } }

		#endregion

        public float Progression
        {
            get
            {
                // Uses the objective being played; it is 0 before any session exists.
                if (ObjectiveSession != null)
                    return Stage.GetPercentageOfObjective(ObjectiveSession.Objective);

                return 0f;
            }
        }
    }

    /// <summary>
    /// Snapshots each value before the pickup next to the value after adding the pickup's effect.
    /// Speed is in percent, for example a multiplier of 1.1 gives 110. Thrust always has zero
    /// change.
    /// </summary>
    public class PickupResult
    {
        public ChangedValue Coins { get; private set; }
        public ChangedValue Lives { get; private set; }
        public ChangedValue Speed { get; private set; }
        public ChangedValue Thrust { get; private set; }
        public ChangedValue Time { get; private set; }

		public PickupResult(IStageSession session, IPickup pickup)
        {
            Coins = new ChangedValue(this.GetCoinManager().CurrentBalance, pickup.Coins);
            Lives = new ChangedValue(session.CurrentObjective.RemainingLives, pickup.Lives);
            Speed = new ChangedValue(Mathf.RoundToInt(session.SpeedChangesMultiplier * 100f), pickup.SpeedChangePercentage);
            Thrust = new ChangedValue(session.RemainingThrust, 0);
            Time = new ChangedValue(session.RemainingTimeInSeconds, pickup.ExtraSeconds);
        }
    }

    /// <summary>
    /// Example: old 3 with diff 2 gives NewValue 5 and Change 2. NewValue stays settable, so Change
    /// follows later edits.
    /// </summary>
    public class ChangedValue
    {
        public float NewValue { get; set; }
        public float OldValue { get; private set; }
        public float Change { get { return NewValue - OldValue; } }

        public ChangedValue(float oldValue, float diff)
        {
            OldValue = oldValue;
            NewValue = OldValue + diff;
        }
    }

    /// <summary>
    /// Converts the pickup percentage into a fraction that is added to the speed multiplier until
    /// the pickup's active duration runs out.
    /// </summary>
    public class SpeedChange
    {
        public float Change { get; private set; }
        public bool IsDepleted { get { return RemainingTime <= 0f; } }
        public float RemainingTime { get; private set; }

        public SpeedChange(IPickup pickup)
        {
            RemainingTime = pickup.ActiveDuration;
            Change = pickup.SpeedChangePercentage / 100f;
        }

        /// <summary>
        /// Counts down by deltaTime and returns true once the time reaches zero or below;
        /// StageSession then removes the change.
        /// </summary>
        public bool Consume(float deltaTime)
        {
            RemainingTime -= deltaTime;
            return IsDepleted;
        }
    }

    /// <summary>
    /// Static registry of UI transforms that pickup trails fly toward. Register ignores null, and
    /// deregister clears a slot only if it still holds the same transform.
    /// </summary>
    public static class TrailManager
    {
        private static Transform _time;
        private static Transform _coinTally;

        public static void RegisterTimeTransform(Transform t)
        {
            if (t != null)
                _time = t;
        }

        public static void DeregisterTimeTransform(Transform t)
        {
            if (t == null)
                return;

            if(_time == t)
                _time = null;
        }

        public static Transform GetTimeTarget()
        {
            if (_time != null)
                return _time;

            Debug.LogError("Unable to find TimeTally transform.");
            return null;
        }

        public static void RegisterCoinTallyTransform(Transform t)
        {
            if (t != null)
                _coinTally = t;
        }

        public static void DeregisterCoinTallyTransform(Transform t)
        {
            if (t == null)
                return;

            if (_coinTally == t)
                _coinTally = null;
        }

        public static Transform GetCoinTarget()
        {
            if (_coinTally != null)
                return _coinTally;

            Debug.LogError("Unable to find CoinTally transform.");
            return null;
        }

        private static readonly List<UI.UILife> _hearts = new List<UI.UILife>();

        public static void RegisterHeartTallyIcon(UI.UILife l)
        {
            if (l == null)
                return;

            if (!_hearts.Contains(l))
                _hearts.Add(l);
        }

        public static void DeregisterHeartTallyIcon(UI.UILife l)
        {
            if(l == null)
                return;

            // Removes every copy, in case the same icon was added more than once.
            while (_hearts.Contains(l))
            {
                _hearts.Remove(l);
            }
        }

        /// <summary>
        /// Scans the hearts in registration order. It switches to a later heart when both are
        /// consumed and the later one is further right, when the later one is consumed and the
        /// current pick is not, or otherwise when the later one is further left.
        /// </summary>
        public static Transform GetHeartTarget()
        {
            if (_hearts.Count <= 0)
            {
                Debug.LogError("No HeartTally transform(s) are registered.");
                return null;
            }

            UI.UILife target = null;
            foreach (var heart in _hearts)
            {
                if (target == null)
                    target = heart;
                else if (target.Consumed && heart.Consumed && target.PickupTarget.position.x < heart.PickupTarget.position.x) 
                    target = heart;
                else if (!target.Consumed && heart.Consumed)
                    target = heart;
                else if (target.PickupTarget.position.x > heart.PickupTarget.position.x)
                    target = heart;
            }

            if (target != null)
                return target.PickupTarget;

            Debug.LogError("Unable to find HeartTally transform.");
            return null;
        }
    }

    /// <summary>
    /// Chooses the clip from the first particle's z speed. Below 10 it plays the slow clip and pans
    /// over 7 s; otherwise it plays the fast clip and pans over 3 s. The pan sweeps from one side
    /// to the other according to _rightToLeft, starting after 2 s.
    /// </summary>
    public class TrainAudioEmitter : ParticleSystemAudioEmitter
    {
        [UsedImplicitly, SerializeField]
        private bool _rightToLeft;

        /// <summary>
        /// A one-element buffer, because only the first particle's velocity is read.
        /// </summary>
        private ParticleSystem.Particle[] _particles  = new ParticleSystem.Particle[1];

        protected override void PlaySFX()
        {
            ParticleSystem.GetParticles(_particles);
            var value = Mathf.Abs(_particles[0].velocity.z) < 10f ? 7f : 3f;
            var sound = Mathf.Abs(_particles[0].velocity.z) < 10f ? "SubwayTrainSlow" : "SubwayTrainFast";
            var audioSource = SoundManager.PlayClipWithPan(sound, _rightToLeft ? 1f : -1f);
            DOTween.To(() => audioSource.panStereo, val => audioSource.panStereo = val, _rightToLeft ? -1f : 1, value).SetDelay(2f);
        }
    }

    /// <summary>
    /// Waits only while the session is Paused; any other state ends the wait.
    /// </summary>
    public class WaitForGameRunning : CustomYieldInstruction
    {
        private IStageSession _session;

        public override bool keepWaiting { get { return _session.State == SessionState.Paused; } }

        public WaitForGameRunning(IStageSession session)
        {
            _session = session;
        }
    }

    /// <summary>
    /// The target is fixed at construction in session ElapsedTime, which advances only while
    /// Running, so the wait stretches across pauses.
    /// </summary>
    public class WaitForGameSeconds : CustomYieldInstruction
    {
        private readonly float _targetTime;
        
        private IStageSession _session;

        private Func<bool> _keepWaitingIfTrue;

        public override bool keepWaiting
        {
            get
            {
                if (_keepWaitingIfTrue == null)
                    return _session.ElapsedTime < _targetTime;

                // The predicate can end the wait early by returning false.
                return _session.ElapsedTime < _targetTime && _keepWaitingIfTrue();
            }
        }

        public WaitForGameSeconds(IStageSession session, float delay)
        {
            _session = session;
            _targetTime = session.ElapsedTime + delay;
        }

        public WaitForGameSeconds(IStageSession session, float delay, Func<bool> keepWaitingIfTrue) 
            : this(session, delay)
        {
            _keepWaitingIfTrue = keepWaitingIfTrue;
        }

        public WaitForGameSeconds(IStageSession session, float delay, float minRemainingTime)
            : this(session, delay)
        {
            // For example, with minRemainingTime 5 the wait ends once the countdown drops to 5 s
            // or below.
            _keepWaitingIfTrue = () => session.RemainingTimeInSeconds > minRemainingTime;
        }
    }
}
