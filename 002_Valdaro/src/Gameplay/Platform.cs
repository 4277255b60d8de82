/*
 * Models one floor's platform on one side of the tower. It owns a queue of waiting passengers
 * sorted by absolute x position, a list of delivered arrivers and a list of confused arrivers who
 * may turn back and rejoin the queue. Setup binds the session, colour and visual, and must run
 * before anything reads _session or _visual. Each frame Refresh moves arrivers, converts confused
 * arrivers into queued ones, kills timed-out passengers, triggers panic and refreshes the queue,
 * deferring list removals until after iteration. Lifecycle calls such as StartObjective, Pause,
 * Revive and Destroy are passed on to every passenger in all three lists, and IsAvailable decides
 * whether a new passenger may be spawned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DOTween = DG.Tweening.DOTween;
using Fox;
using Fox.Extensions;
using Valdaro.Core;
using JetBrains.Annotations;
using Valdaro.Services;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class Platform : NorreVio, IPlatform, IGameComponent
    {
        [NotNull]
        private IPlatformVisual _visual;
        /// <summary>
        /// Session time of the last CreatePassenger; null until the first spawn, which means
        /// IsAvailable skips its 0.8 s cooldown.
        /// </summary>
        [CanBeNull] 
        private float? _lastGeneration;
        /// <summary>
        /// Floor index within the current objective: 1 is the floor checked by IsUnderControls and
        /// NumberOfFloors is the top floor.
        /// </summary>
        private int _floorInObjective;
        [CanBeNull]
        private ILift _dockedLift;
        private IStageSession _session;
        /// <summary>
        /// Parent of the visual before Setup adopted it, restored in Destroy before the visual is
        /// destroyed.
        /// </summary>
        private Transform _originalVisualParent;
        private IObjectiveSession _objectiveSession;
        /// <summary>
        /// Non-null while frozen; only its null state is read here, via IsFrozen, and Unfreeze
        /// clears it.
        /// </summary>
        private float? _freezeEndsAt;
        /// <summary>
        /// Waiting queue kept sorted by absolute XPosition through AddPassengerAndSort, so index 0
        /// has the smallest |x|.
        /// </summary>
        private readonly List<IPassenger> _passengers = 
            new List<IPassenger>();
        /// <summary>
        /// Passengers delivered here; confused ones go to _confusedArrivers unless the unload was
        /// forced.
        /// </summary>
        private readonly List<IPassenger> _arrivers = 
            new List<IPassenger>();
        private readonly List<IPassenger> _confusedArrivers = 
            new List<IPassenger>();
        /// <summary>
        /// Scratch list of passengers to remove once a foreach over another list has finished,
        /// since removing mid-iteration would throw.
        /// </summary>
        private List<IPassenger> _passengerBuffer = new List<IPassenger>();

        /// <summary>
        /// Lazily yields the queue, then arrivers, then confused arrivers; a caller that changes
        /// these lists while iterating invalidates the enumerator.
        /// </summary>
        public IEnumerable<IPassenger> PassengersAndArrivers
        {
            get
            {
                foreach (var passenger in _passengers)
                    yield return passenger;
                foreach (var arriver in _arrivers)
                    yield return arriver;
                foreach (var confusedArriver in _confusedArrivers)
                    yield return confusedArriver;
            }
        }

        public int FloorInTower { get; private set; }

        public IColorProfile ColorProfile { get; private set; }

        public Color Color => ColorProfile.BaseColor;

        public Transform Transform => transform;

        public GameObject GameObject => gameObject;

        /// <summary>
        /// The spawn lies along transform.right at the camera's outside-view distance minus the
        /// objective's offset, plus 0.5; e.g. distance 10 and offset 2 put it 8.5 units from the
        /// platform origin.
        /// </summary>
        public Vector3 SpawnPoint
        {
            get
            {
                var outsideViewDistance = _session.GameCamera.OutsideViewDistance;
                var offset = _session.CurrentObjective.Objective.SpawnPointOffset;
                return this.transform.position 
                       + transform.right * (outsideViewDistance - offset + 0.5f);
            }
        }

        public int Direction { get; private set; }

        Vector3 IPlatform.Position => Position;

        public float PlatformLength { get; private set; }

        /// <summary>
        /// A new passenger may spawn only when the platform is not frozen, is not the control
        /// floor, holds no passenger heavier than weight 2, was last used for a spawn at least 0.8
        /// s ago, and every queued passenger has |Movement| of at least 1.1.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                if (IsFrozen || IsUnderControls || HasLargePassengerInQueue)
                    return false;

                if (_lastGeneration != null)
                {
                    float? elapsed = _session.ElapsedTime - _lastGeneration;
                    if (elapsed < 0.8f)
                        return false;
                }

                return !_passengers.Any(
                    p => Mathf.Abs(p.Movement) < ActualEndOfPlatform);
            }
        }

        public List<IPassenger> Passengers => _passengers;

        public ILevel ParentLevel { get; set; }

        public bool IsLeftSide => Direction == 1;

        public bool IsTopFloor
            => _floorInObjective == _objectiveSession.Objective.NumberOfFloors;
        
        /// <summary>
        /// True for floor 1 on the side matching handedness: the left platform in left-handed mode,
        /// otherwise the right one; always false outside play mode.
        /// </summary>
        public bool IsUnderControls
            => Application.isPlaying 
               && _floorInObjective == 1
               && (IsLeftSide && _session.UserSettings.UseLeftHandedMode
                   || !IsLeftSide && !_session.UserSettings.UseLeftHandedMode);

        private bool IsDocked => _dockedLift != null;

        private bool IsFrozen => _freezeEndsAt != null;
        
        private bool HasLargePassengerInQueue
            => _passengers.Any(p => p.Type.Weight > 2);

        /// <summary>
        /// The actual end plus a 0.32 margin, 1.42 in total.
        /// </summary>
        public float SafeEndOfPlatform => 1.1f + 0.32f;

        public float ActualEndOfPlatform => 1.1f;

        public int Level => _floorInObjective;

        public IPlatformVisual Visual => _visual;

        public float YPosition => this.Transform.position.y;

        private bool IsRunning => _objectiveSession != null && _objectiveSession.IsActiveAndRunning;

        [NonSerialized]
        private Rect? _boundingRect;

        /// <summary>
        /// Computed on first read and cached until StartObjective clears it.
        /// </summary>
        public Rect BoundingRect => 
            _boundingRect ?? (_boundingRect = GetBoundingRect()).Value;

        /// <summary>
        /// Also used as the GameObject name, e.g. Left-2 followed by the colour id; any positive
        /// Direction reads as Left.
        /// </summary>
        public override string ToString() 
            => $"{(Direction > 0 ? "Left" : "Right")}-{_floorInObjective} ({ColorProfile.Id})";
        
        public void Dock(ILift lift)
        {
            _dockedLift = lift;
        }

        private void AddPassengerAndSort(IPassenger passenger)
        {
            _passengers.Add(passenger);
            // List.Sort is unstable, so passengers at equal |x| may swap places; Refresh takes
            // each passenger's queue neighbours from this order.
            _passengers.Sort((IPassenger passenger1, IPassenger passenger2) => 
                Mathf.Abs(passenger1.XPosition)
                    .CompareTo(Mathf.Abs(passenger2.XPosition)));
        }

        private Rect GetBoundingRect()
        {
            // The rect is 10 wide, from x -11.1 to -1.1 for a positive Direction or from 1.1 to
            // 11.1 otherwise, starts 0.6 below the platform and is 0.8 shorter than a level; e.g.
            // level height 3 gives a height of 2.2.
            float height = ContentManager.Stages.Constants.LevelHeight - 0.8f;
            Rect r = new Rect(
                Direction > 0 ? -11.1f : 1.1f,
                Transform.position.y - 0.6f,
                10f,
                height);
            return r;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(BoundingRect.center, BoundingRect.size);
        }

        public void ShowFriends(IEnumerable<string> users) 
            => _visual.ShowFriendsOnPlatform(users);

        /// <summary>
        /// Passengers are restarted before the lists are cleared, so none stays tracked by this
        /// platform afterwards, and the lift is undocked too.
        /// </summary>
        public void Restart()
        {
            foreach (var passenger in this.PassengersAndArrivers)
            {
                passenger.Restart();
            }

            _passengers.Clear();
            _arrivers.Clear();
            _confusedArrivers.Clear();
            _dockedLift = null;
        }
        
        public void FinishObjective(IObjectiveCompletedData data)
        {
            foreach (var passenger in this.PassengersAndArrivers)
            {
                passenger.FinishObjective(data);
            }
        }
        
        public void StartObjective(IObjectiveSession session)
        {
            _objectiveSession = session;
            
            foreach (var passenger in this.PassengersAndArrivers)
            {
                passenger.StartObjective(session);
            }
            
            Visual.StartObjective(session);
            
            // Drops the cached rect so BoundingRect is recomputed on its next read.
            _boundingRect = null;
        }

        public void Pause()
        {
            foreach (var passenger in this.PassengersAndArrivers)
            {
                passenger.Pause();
            }
        }
        
        public void Resume()
        {
            foreach (var passenger in this.PassengersAndArrivers)
            {
                passenger.Resume();
            }
        }
        
        public void Revive(IReviveData data)
        {
            foreach (var passenger in this.PassengersAndArrivers)
            {
                passenger.Revive(data);
            }
        }

        public void FinishStage(IStageCompletedData data)
        {
            foreach (var passenger in this.PassengersAndArrivers)
            {
                passenger.FinishStage(data);
            }
        }
        
        public void ObjectiveFailed(IObjectiveFailedData failedData)
        {
            foreach (var passenger in PassengersAndArrivers)
            {
                passenger.ObjectiveFailed(failedData);
            }
        }

        public void Destroy()
        {
            foreach (var passenger in this.PassengersAndArrivers)
            {
                passenger.Destroy();
            }

            // The visual is moved back under the parent it had before Setup and then destroyed;
            // the passenger lists are not cleared here.
            if (_originalVisualParent != null)
                _visual.Transform.parent = _originalVisualParent;
            
            _visual.Destroy();
        }

        public void SetColor(IColorProfile color, bool pending, bool autoActivateColor)
        {
            ColorProfile = color;
            _visual.SetColor(color, pending, autoActivateColor);
            name = ToString();
        }

        public void Setup(
            IStageSession session, 
            IColorProfile color,
            IPlatformVisual visual, 
            int direction,
            int floorInObjective, 
            int floorNumberInTower, 
            float visualWidth)
        {
            _floorInObjective = floorInObjective;
            _session = session;
            // Only the waiting queue is cleared; earlier arrivers and confused arrivers are kept.
            _passengers.Clear();
            _visual = visual;
            Direction = direction;
            PlatformLength = visualWidth;
            FloorInTower = floorNumberInTower;
            // Must be captured before the reparenting below, or Destroy would put the visual back
            // under this platform.
            _originalVisualParent = visual.Transform.parent;

            // A manually generated visual keeps its world position: the platform first moves to x
            // 0, z 0 at the visual's height, setting Transform.parent keeps world position, and
            // ResetLocal is skipped for it.
            if (_visual.WasManuallyGenerated)
            {
                transform.position = new Vector3(0, _visual.Transform.position.y, 0);
            }
            
            _visual.Transform.parent = transform;
            // SetColor also renames the GameObject, and it runs before the visual's own Setup.
            SetColor(color, false, false);
            if (!_visual.WasManuallyGenerated)
                _visual.Transform.ResetLocal();
            _visual.Setup(_session, floorInObjective, floorNumberInTower, IsLeftSide);
        }

        public void Undock()
        {
            _dockedLift = null;
        }

        public void PassengerArrived(IPassenger passenger, bool isForcedUnload)
        {
            // A forced unload never counts as confused, so those passengers always join the normal
            // arrivers.
            if (!isForcedUnload && passenger.IsConfused)
            {
                _confusedArrivers.Add(passenger);
                _visual.ConfusedPassengerArrived(passenger);
            }
            else
            {
                _arrivers.Add(passenger);
                _visual.PassengerArrived(passenger);
            }
        }

        public void PassengerLeft(IPassenger passenger)
        {
            // Only the waiting queue is searched; arrivers are not removed here.
            Passengers.Remove(passenger);
            _visual.PassengerLeft(passenger);
        }

        public bool HasColorPresent(IColorProfile colorProfile)
            => ColorProfile.Equals(colorProfile);

        public void Activate()
        {
            Visual.Activate();
        }

        public void Hibernate()
        {
            var color = new NeutralPlatformColor();
            // Fades to a neutral colour over 1 s and hibernates every passenger visual, queued and
            // arrived alike.
            SetToColorWithDelay(color, 1);
            foreach (var passenger in PassengersAndArrivers)
            {
                passenger.Visual.Hibernate();
            }
        }

        public void SetToColorWithDelay(IColorProfile color, float fadeTime)
        {
            _visual.ResetToColor(color, fadeTime);
            ColorProfile = color;
            name = ToString();
        }

        public void ReAttach(IPassenger passenger)
        {
            // Appended without sorting, so the queue can stay out of order until the next
            // AddPassengerAndSort.
            _passengers.Add(passenger);
        }

        public IPassenger CreatePassenger(
            IPassengerProfile profile,
            IPassengerType type,
            PassengerVisuals visuals,
            int passengerNumber)
        {
            var passenger = new Passenger(profile, type);
            GameObject go = visuals.Prefab;
            var pos = SpawnPoint;
            // Subtracting the profile's DepthOffset shifts the instance toward negative z by that
            // amount.
            pos.z -= profile.DepthOffset;
            GameObject inst = UnityEngine.Object.Instantiate(go, pos, Quaternion.identity);
            inst.transform.parent = transform;
            var passengerVisuals = NorreVio.GetInterface<IPassengerVisual>(inst.transform);

            // Starts the 0.8 s spawn cooldown that IsAvailable checks.
            _lastGeneration = _session.ElapsedTime;
            
            passenger.Setup(
                this,
                _session,
                passengerVisuals,
                ActualEndOfPlatform,
                passengerNumber);
            
            // The passenger's logic is set up before its visual, and it joins the sorted queue
            // last.
            passengerVisuals.Setup(_session, passenger, this, Direction);
            AddPassengerAndSort(passenger);
            return passenger;
        }

        public void Refresh(float deltaTime, bool hasLiftDocked, bool isCurrentObjective)
        {
            // Arrivers are refreshed on every call, whether or not this is the current objective.
            foreach (var passenger in _arrivers)
                passenger.Refresh(deltaTime, this);

            // On objectives other than the current one, confused arrivers just keep moving and the
            // queue is left untouched.
            if (!isCurrentObjective)
            {
                foreach (var passenger in _confusedArrivers)
                    passenger.Refresh(deltaTime, this);
                return;
            }

            _passengerBuffer.Clear();
            var firstPassenger 
                = _passengers.Count > 0 ? _passengers[0] : null;
            
            foreach (var passenger in _confusedArrivers)
            {
                if (passenger.Visual.IsDestroyed)
                    continue;
                
                // A confused arriver turns into the queue only when it is at or past
                // MinXPosForConfused, beyond the end of the first queued passenger (that
                // passenger's |x| plus width), and the objective is unfinished; e.g. a first
                // passenger at 2 with width 0.5 ends at 2.5, so one at 2.3 keeps walking and one
                // at 3 turns.
                float xPos = Mathf.Abs(passenger.XPosition);
                float firstEnd = firstPassenger != null
                                    ? Mathf.Abs(firstPassenger.XPosition) + firstPassenger.Type.Width
                                    : 0;
                bool canTurnInPlace
                    = firstPassenger != null
                      && firstEnd > xPos;
                if (xPos < _session.Constants.MinXPosForConfused
                    || canTurnInPlace 
                    || _session.CurrentObjective.IsCompleted)
                {
                    passenger.Refresh(deltaTime, this);
                }
                else
                {
                    passenger.TurnAndEnqueue(this);
                    this.AddPassengerAndSort(passenger);
                    _passengerBuffer.Add(passenger);
                }
            }
            
            // Removed after the loop because the foreach above was still enumerating
            // _confusedArrivers.
            foreach (var passenger in _passengerBuffer)
            {
                _confusedArrivers.Remove(passenger);
            }

            _passengerBuffer.Clear();
            
            var passengers = _passengers;
            // IndexOf finds each passenger's neighbours: back is index - 1 with the smaller |x|,
            // front is index + 1.
            foreach (IPassenger passenger in passengers)
            {
                int index = passengers.IndexOf(passenger);
                IPassenger backPassenger = index > 0 
                    ? passengers[index - 1] 
                    : null;
                IPassenger frontPassenger
                    = index < passengers.Count - 1 
                    ? passengers[index + 1] 
                    : null;
                // Timed-out passengers are killed, both neighbours are notified, and they skip
                // this frame's refresh; their removal waits until the loop ends.
                if (passenger.HasTimedOut)
                {
                    passenger.Kill();
                    backPassenger?.ClosePassengerDied(passenger);
                    frontPassenger?.ClosePassengerDied(passenger);
                    _passengerBuffer.Add(passenger);
                    continue;
                }

                if (passenger.IsAboutToDie)
                {
                    // Panic and the neighbour notifications happen only while InPanicSince is
                    // still null.
                    if (passenger.InPanicSince == null)
                    {
                        passenger.Panic();
                        frontPassenger?.ClosePassengerInPanic(passenger);
                        backPassenger?.ClosePassengerInPanic(passenger);
                    }
                }

                passenger.Refresh(deltaTime, backPassenger, hasLiftDocked);
            }

            foreach (var passenger in _passengerBuffer)
            {
                _passengers.Remove(passenger);
            }
        }

        public void Freeze(float freezeTime)
        {
            Visual.Freeze(freezeTime);
            this.GetSoundManager().PlayClip("PowerUpFreezeFreeze");
            foreach (var passenger in Passengers)
            {
                passenger.Freeze(freezeTime);
            }
            // Only queued passengers are frozen, not arrivers; IsFrozen stays true until Unfreeze,
            // whatever this end time says.
            _freezeEndsAt = _session.ElapsedTime + freezeTime;
        }

        public void Unfreeze()
        {
            Visual.Unfreeze();
            this.GetSoundManager().PlayClip("PowerUpFreezeUnfreeze");
            foreach (var passenger in Passengers)
            {
                passenger.Unfreeze();
            }
            _freezeEndsAt = null;
        }
    }
}
