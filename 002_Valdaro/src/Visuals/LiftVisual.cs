/*
 * Drives the visible side of a lift: its thruster particles and effect objects, its animator,
 * sounds, passenger seats and the UI row of capacity slots. Setup must run first, since it stores
 * the lift and stage session and creates one capacity slot per unit of capacity; StartObjective
 * then builds fresh seats. During play, UpdateLoad keeps the capacity slots and seats in step with
 * boarding and unloading, and shows score and effects when passengers get off. When the lift is
 * carried between objectives, Disconnect hands its seats out through LiftTransferData and Revive
 * rebuilds them on the next lift. Pooling saves and restores the local transform.
 */
#pragma warning disable 0649
using Fox;
using Fox.UI;
using JetBrains.Annotations;
using System.Collections.Generic;
using System;
using DG.Tweening;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.UI;
using UnityEngine;
using System.Linq;
using System.Text;
using Fox.Extensions;
using Fox.Helpers;
using TMPro;
using UnityEngine.UI;

namespace Valdaro.Visuals {
  public class LiftVisual : PoolableNorreVio, ILiftVisual, IGameComponent {
    /// <summary>
    /// Parameter names passed to the Animator; they must match the parameters defined in the
    /// animator controller.
    /// </summary>
    private static class AnimationKeys {
      public const string Open = "Open";
      public const string Reveal = "Reveal";
    }

    #region Inspector
    [Header("General")]
    [UsedImplicitly]
    [SerializeField] private Bounds _floorBounds = new Bounds(Vector3.zero, Vector3.one / 2);
    [UsedImplicitly]
    [SerializeField] private int _seatsToVisualize = 8;
    #endregion

    public Bounds FloorBounds => _floorBounds;
    /// <summary>
    /// Distance from the transform pivot down to the centre of the main renderer's bounds.
    /// </summary>
    public float PivotCenterDiff => transform.position.y - Bounds.center.y;

    public AudioSource AudioSource { get { return _audioSource; } set { _audioSource = value; } }
    public AudioClipDictionary Clips => _clips;

    public Transform Transform => transform;
    public GameObject GameObject => gameObject;

    public float Height { get; private set; }

    public Bounds Bounds => _mainRenderer.bounds;

    public bool IsMovingIntoPosition { get; private set; }
    public LiftSpecialEffects LiftSpecialEffects => _liftSpecialEffects;

    #region Inspector
    [Header("Renderers")]
    [UsedImplicitly]
    [SerializeField] private Renderer _mainRenderer;
    [UsedImplicitly]
    [SerializeField] private Renderer _renderer;

    [Header("Animation")]
    [UsedImplicitly]
    [SerializeField] private Animator _animator;

    [Header("Capacity")]
    [UsedImplicitly]
    [SerializeField] private GameObject _capacityParent;
    [UsedImplicitly]
    [SerializeField] private GameObject _capacitySlotPrefab;

    [Header("Passenger Visualization")]
    [UsedImplicitly]
    [SerializeField] private Transform _seatParent;
    #endregion

    /// <summary>
    /// Kept sorted by Availability and then SiblingOrder each time UpdateVisibleSlots runs, so the
    /// slot lookups depend on that order.
    /// </summary>
    private List<CapacitySlot> _capacitySlots = new List<CapacitySlot>();
    /// <summary>
    /// Links each boarded passenger to the seat it was given in AssignVisualSeat, so UpdateLoad can
    /// find that seat on unload.
    /// </summary>
    private Dictionary<IPassenger, LiftSeat> _seatMap = new Dictionary<IPassenger, LiftSeat>();

    #region Inspector
    [Header("Effects")]
    [UsedImplicitly]
    [SerializeField] private List<ParticleSystem> _upwardThrusters;
    [UsedImplicitly]
    [SerializeField] private List<ParticleSystem> _downwardThrusters;
    [UsedImplicitly]
    [SerializeField] private List<ParticleSystem> _idleThrusters;
    [UsedImplicitly]
    [SerializeField] private List<GameObject> _upFX;
    [UsedImplicitly]
    [SerializeField] private List<GameObject> _downFX;
    [UsedImplicitly]
    [SerializeField] private List<GameObject> _idleFX;

    [Header("Menu")]
    [UsedImplicitly]
    [SerializeField] private bool _useMovingAnimationInMenu;

    [Header("Objective")]
    [UsedImplicitly]
    [SerializeField] private List<ParticleSystem> _dockingParticles;
    [UsedImplicitly]
    [SerializeField] private List<ParticleSystem> _speedChangeParticles;

    [Header("Passenger Visualization")]
    [UsedImplicitly]
    [SerializeField] private Transform _heroSeat;
    [UsedImplicitly]
    [SerializeField] private Mesh _passengerMesh;
    [UsedImplicitly]
    [SerializeField] private LayoutGroup _capacityGroup;
    #endregion

    /// <summary>
    /// Ordinary seats only; when a hero seat is set, the seat at that spot is held apart in
    /// _prioritySeat.
    /// </summary>
    private LiftSeat[] _seats;
    private IGameManager _gamemanager;
    private ISoundManager _soundManager;
    /// <summary>
    /// Tint for the speed-change particles when the multiplier is 1 or more; the decreased colour
    /// below is used for multipliers under 1. Both have alpha 0.42.
    /// </summary>
    private Color _increasedSpeedColor = new Color(0, 1, 0, 0.42f);
    private Color _decreasedSpeedColor = new Color(1, 0.282f, 0, 0.42f);
    #region Inspector
    [Header("Move Up Arrow")]
    [UsedImplicitly]
    [SerializeField] private Image _moveUpArrow;

    [Header("AudioSource")]
    [UsedImplicitly]
    [SerializeField] private AudioSource _audioSource;
    [UsedImplicitly]
    [SerializeField] private AudioClipDictionary _clips;
    #endregion

    private AudioSource _arrowAudioSource;
    /// <summary>
    /// Seat at the hero seat's position; AssignVisualSeat fills it before any ordinary seat.
    /// </summary>
    private LiftSeat _prioritySeat;

    //Pooling fields
    private Vector3 _position = new Vector3();
    /// <summary>
    /// Local position and rotation saved by PoolNow and put back by ResumePooledObject.
    /// </summary>
    private Quaternion _rotation = new Quaternion();

    [UsedImplicitly]
    private void Awake() {
      // Starts in the idle state: up and down thrusters off, idle thrusters and idle FX on.
      StopThrusters();

      _clips.Init(_audioSource);

      _soundManager = this.GetSoundManager();
      _gamemanager = this.GetGameManager();

      // Removed again in OnDestroy.
      _gamemanager.GameOver += OnGameOver;

      // Prewarm stays off until HandleSpeedChanges turns it on just before it plays these systems.
      foreach (ParticleSystem particle in _speedChangeParticles) {
        ParticleSystem.MainModule mainModule = particle.main;
        mainModule.prewarm = false;
      }
    }

    [UsedImplicitly]
    private void OnDestroy() {
      // If Awake never ran there is no game manager and no handler to remove.
      if (_gamemanager == null) {
        return;
      }

      _gamemanager.GameOver -= OnGameOver;
    }

    private void OnGameOver(ObjectiveFailedData obj) {
      _audioSource.Stop();
    }

    private void FillCapacitySlot(IPassenger passenger) {
      // Takes the free slot that is first by Availability and then by sibling order. If there is
      // none, it logs the passenger and returns without loading.
      CapacitySlot slot = (from s in _capacitySlots where s.IsAvailable orderby s.Availability, s.SiblingOrder select s)
          .FirstOrDefault();

      if (slot == null) {
        Debug.LogError($"Failed to find a free slot when loading. Tried to load a {passenger.Profile.Id} passenger with weight {passenger.Type.Weight}");
        return;
      }

      slot.Load(passenger);

      UpdateVisibleSlots();
    }

    private void UpdateVisibleSlots() {
      // Shows every slot first, so a slot hidden earlier can come back once the extra weight
      // drops.
      foreach (CapacitySlot slot in _capacitySlots) {
        slot.Show();
      }


      // Slots for heavier passengers report ExtraWeight, and that many slots are hidden so the
      // visible row still matches capacity. Example: 6 slots with a total ExtraWeight of 2 leaves
      // 4 visible, and the last 2 in sorted order are hidden.
      int extra = _capacitySlots.Sum(s => s.ExtraWeight);
      int visibleCount = _capacitySlots.Count - extra;

      List<CapacitySlot> ordered = (from s in _capacitySlots
                                    orderby s.Availability, s.SiblingOrder
                                    select s).ToList();

      foreach (CapacitySlot slot in ordered.Skip(visibleCount)) {
        slot.Hide();
      }

      // The sorted list replaces the field, so later lookups that take the first or last match see
      // this order.
      _capacitySlots = ordered;
    }

    private void ClearCapacitySlot(params IPassenger[] passengers) {
      foreach (IPassenger passenger in passengers) {
        // Finds the last taken slot in the current order, so Unload can be told whether the slot
        // being cleared is that one.
        CapacitySlot lastLoaded = (from i in _capacitySlots where i.IsTaken select i).LastOrDefault();

        if (lastLoaded == null) {
          throw new InvalidOperationException(ConstructErrorMessage("Could not find last loaded", passengers));
        }

        // Matches by profile, not by passenger instance, so any slot holding the same profile can
        // be cleared; the last match is used.
        CapacitySlot cap = (from s in _capacitySlots where s.IsLoadedWith(passenger.Profile) select s).LastOrDefault();

        if (cap == null) {
          throw new InvalidOperationException(ConstructErrorMessage("Could not find any slot with color " + passenger.Profile.Id, passengers));
        }

        cap.Unload(cap == lastLoaded);
      }

      UpdateVisibleSlots();
    }

    /// <summary>
    /// Builds the exception text: the base message, one line per slot in list order, then the
    /// passengers that were being unloaded.
    /// </summary>
    private string ConstructErrorMessage(string baseMsg, IPassenger[] passengers) {
      StringBuilder sb = new StringBuilder();

      sb.AppendLine(baseMsg);

      int i = 1;
      foreach (CapacitySlot slot in _capacitySlots) {
        sb.AppendLine($"Slot {i++}: {slot}");
      }

      sb.AppendLine("Tried to unload: " + passengers.ToCommaDelimited());

      return sb.ToString();
    }

    /// <summary>
    /// Puts the lift into its idle look: stops up and down thrusters, plays idle thrusters, swaps
    /// the FX objects, and opens the animator when its object is active.
    /// </summary>
    private void StopThrusters() {
      foreach (ParticleSystem particle in _upwardThrusters) {
        if (particle.isPlaying) {
          particle.Stop();
        }
      }

      foreach (ParticleSystem particle in _downwardThrusters) {
        if (particle.isPlaying) {
          particle.Stop();
        }
      }

      foreach (ParticleSystem particle in _idleThrusters) {
        particle.Play();
      }

      foreach (GameObject particle in _upFX) {
        particle.SetActive(false);
      }

      foreach (GameObject particle in _downFX) {
        particle.SetActive(false);
      }

      foreach (GameObject particle in _idleFX) {
        particle.SetActive(true);
      }

      if (_animator.gameObject.activeSelf)
        _animator.SetBool(AnimationKeys.Open, true);
    }

    /// <summary>
    /// Starts only the thrusters and FX for the given direction and turns off idle ones. It leaves
    /// the other direction's particles and FX as they are.
    /// </summary>
    private void StartThrusters(bool isUp) {
      List<ParticleSystem> thrusters = isUp ? _upwardThrusters : _downwardThrusters;
      List<GameObject> fx = isUp ? _upFX : _downFX;

      foreach (ParticleSystem particle in thrusters) {
        if (particle.isPlaying == false) {
          particle.Play();
        }
      }

      foreach (ParticleSystem particle in _idleThrusters) {
        if (particle.isPlaying)
          particle.Stop();
      }

      foreach (GameObject particle in fx) {
        particle.SetActive(true);
      }

      foreach (GameObject particle in _idleFX) {
        particle.SetActive(false);
      }
    }


    [UsedImplicitly]
    private void OnDrawGizmos() {
      // Only in the editor while not playing, so seat gizmos don't add to play-mode drawing.
      if (Application.isPlaying) {
        return;
      }

      // Seat positions are local, so Position is added to place them in world space; the hero seat
      // is drawn separately, in green, at its own world position.
      foreach (Vector3 seat in GetSeatPositions(_seatsToVisualize)) {
        Gizmos.DrawMesh(_passengerMesh, seat + Position, Quaternion.LookRotation(Vector3.up), new Vector3(3.984912f, 3.984912f, 3.984912f));
      }

      if (_heroSeat == null) {
        return;
      }

      Gizmos.color = Color.green;
      Gizmos.DrawMesh(_passengerMesh, _heroSeat.position, Quaternion.LookRotation(Vector3.up), new Vector3(3.984912f, 3.984912f, 3.984912f));
    }


    /// <summary>
    /// Lays out seats in rows of at most four across the floor bounds. Example: capacity 7 gives 2
    /// rows, at min.z and max.z. Row 0 has 4 seats at min.x plus 0, 1/3, 2/3 and the full size.x.
    /// Row 1 has 3 seats at min.x plus 0.2, about 0.53 and about 0.87 of size.x. A capacity of 0
    /// gives no rows and an empty list.
    /// </summary>
    private List<Vector3> GetSeatPositions(int capacity) {
      int rows = Mathf.CeilToInt(capacity / 4f);

      List<Vector3> seatPositions = new List<Vector3>();

      // With a single row the spacing is zero, so every seat sits at min.z.
      float seatSpacingX = rows > 1 ? _floorBounds.size.z / (rows - 1) : 0;
      float constraintZ = _floorBounds.min.z;

      int remainder = capacity;

      for (int row = 0; row < rows; row++) {
        int seatsInRow = Mathf.Clamp(remainder, 0, 4);
        remainder -= seatsInRow;
        float seatSpacingY = seatsInRow > 1 ? _floorBounds.size.x / 3 : 0;

        float seatPosY;
        switch (seatsInRow) {
          case 1:
            // A lone seat sits at one quarter or three quarters of the width. The side is random
            // only in play mode; gizmos always use one quarter.
            int location = Application.isPlaying && UnityEngine.Random.value > 0.5f ? 3 : 1;
            seatPosY = _floorBounds.min.x + (_floorBounds.size.x / 4) * location;
            break;
          case 2:
            // Two seats sit at one quarter and three quarters of the width.
            seatSpacingY = _floorBounds.size.x / 2;
            seatPosY = _floorBounds.min.x + (_floorBounds.size.x / 4);
            break;
          case 3:
            seatPosY = _floorBounds.min.x + (_floorBounds.size.x / 5);
            seatSpacingY = _floorBounds.size.x / 3;
            break;
          default:
            seatPosY = _floorBounds.min.x;
            seatSpacingY = _floorBounds.size.x / 3;
            break;
        }

        for (int seat = 0; seat < seatsInRow; seat++) {
          seatPositions.Add(new Vector3(seatPosY + (seat * seatSpacingY), _floorBounds.center.y, constraintZ + (row * seatSpacingX)));
        }
      }

      return seatPositions;
    }


    /// <summary>
    /// Rebuilds the seat array on a new lift from seats carried over by Disconnect. The first seat
    /// in the list is taken as the hero seat only if it is flagged as one and this lift has a hero
    /// seat position.
    /// </summary>
    private void SetupSeatsFromExisting(List<LiftSeat> existingSeats) {
      int capacity = _lift.Capacity;

      if (_heroSeat != null) {
        capacity -= 1;
      }

      _seatParent.DestroyAllChildren();
      List<Vector3> positions = GetSeatPositions(capacity);

      int cnt = 0;
      _seats = new LiftSeat[capacity];

      LiftSeat prioritySeat = existingSeats.FirstOrDefault();

      if (prioritySeat != null && prioritySeat.IsHeroSeat && _heroSeat != null) {
        _prioritySeat = prioritySeat;
        _prioritySeat.Reparent(_heroSeat.parent, _heroSeat.localPosition);
      }

      // Taken seats go first, so occupied seats get the first layout positions. Seats beyond the
      // number of positions are not kept in _seats; missing seats are created empty.
      LiftSeat[] processed = existingSeats.Where(s => !s.IsHeroSeat).OrderByDescending(s => s.IsTaken).ToArray();

      foreach (Vector3 seatPos in positions) {
        if (processed.Length > cnt) {
          _seats[cnt] = processed[cnt];

          _seats[cnt].Reparent(_seatParent, seatPos);
        }
        else {
          _seats[cnt] = new LiftSeat(seatPos, _seatParent, false);
        }
        cnt++;
      }
    }

    /// <summary>
    /// Used when capacity has grown: moves the existing seats to the new layout and creates empty
    /// seats for the extra positions.
    /// </summary>
    private void AddAdditionalSeats() {
      int capacity = _lift.Capacity;

      if (_heroSeat != null) {
        capacity -= 1;
      }

      List<Vector3> positions = GetSeatPositions(capacity);

      int cnt = 0;
      int existingCount = _seats.Length;

      List<LiftSeat> newSeats = new List<LiftSeat>();

      foreach (Vector3 seatPos in positions) {
        if (cnt < existingCount) {
          _seats[cnt].Reparent(_seatParent, seatPos);
        }
        else {
          newSeats.Add(new LiftSeat(seatPos, _seatParent, false));
        }
        cnt++;
      }

      // Union keeps existing seats first and appends the new ones, dropping duplicates.
      _seats = _seats.Union(newSeats).ToArray();
    }

    private CapacitySlot CreateCapacitySlot() {
      // worldPositionStays is false, so the slot keeps its prefab layout values under the capacity
      // parent.
      GameObject capacitySlot = Instantiate(_capacitySlotPrefab);
      capacitySlot.transform.SetParent(_capacityParent.transform, false);
      capacitySlot.name = "CapacitySlot";

      return capacitySlot.GetComponent<CapacitySlot>();
    }

    private void ClearLoaded() {
      // With a zero change and no passengers, UpdateLoad returns before touching slots or seats,
      // so the emptying is done by the loop that follows.
      UpdateLoad(0, _lift.Capacity, null, 0);

      foreach (CapacitySlot passengerVisual in _capacitySlots) {
        passengerVisual.Unload(true);
      }
    }

    /// <summary>
    /// Builds a fresh set of empty seats for the objective, one fewer when a hero seat exists,
    /// since that position goes to the priority seat.
    /// </summary>
    public void StartObjective(IObjectiveSession session) {
      int capacity = _lift.Capacity;

      if (_heroSeat != null) {
        capacity -= 1;
      }

      _session = session;

      _seatParent.DestroyAllChildren();

      List<Vector3> positions = GetSeatPositions(capacity);

      _seats = positions.Select(p => new LiftSeat(p, _seatParent, false)).ToArray();

      if (_heroSeat != null) {
        _prioritySeat = new LiftSeat(_heroSeat.localPosition, _seatParent, true);
      }

      ClearLoaded();
    }

    public void Pause() {
    }

    public void Resume() {
    }

    public void Revive(IReviveData data) {
      // Without transfer data the lift stays in place: if capacity grew, seats are added and one
      // capacity slot is created for each extra seat.
      if (data.LiftTransferData == null) {
        int capacity = _lift.Capacity;

        if (_heroSeat != null) {
          capacity -= 1;
        }

        if (_seats.Length < capacity) {
          int diff = capacity - _seats.Length;

          AddAdditionalSeats();

          for (int i = 0; i < diff; i++) {
            _capacitySlots.Add(CreateCapacitySlot());
          }
        }

        return;
      }

      // With transfer data, seats and position come from the previous lift.
      _session = data.Session.CurrentObjective;

      SetupSeatsFromExisting(data.LiftTransferData.ExistingSeats);

      Transform.position = data.LiftTransferData.PreviousLiftPosition;
    }

    public void Restart() {
      StopThrusters();
    }

    public void FinishObjective(IObjectiveCompletedData data) {
      ClearLoaded();

      StopThrusters();
    }

    public void FinishStage(IStageCompletedData data) {
      ClearLoaded();
    }

    public void ObjectiveFailed(IObjectiveFailedData failedData) {
      StopThrusters();
    }

    public void Destroy() {
      if (gameObject != null) {
        Destroy(gameObject);
      }
    }

    public void ShowMoveUpArrow() {
      _moveUpArrow.DOFade(1f, 0.5f);
    }

    public void HideMoveUpArrow() {
      _moveUpArrow.DOFade(0, 0.5f);
      if (_arrowAudioSource != null) {
        _arrowAudioSource.Stop();
      }
    }

    public void Mute() {
      _audioSource.volume = 0f;
    }

    /// <summary>
    /// Call once before any other lift method, since _lift and _stageSession are set here. Creates
    /// one capacity slot per unit of capacity and raises the lift to the stage's start height.
    /// </summary>
    public void Setup(ILift lift, IStageSession stageSession) {
      _stageSession = stageSession;
      _lift = lift;

      name = $"Lift ({lift.Profile.Id})";

      for (int i = 0; i < lift.Capacity; ++i) {
        var passengerVisual = CreateCapacitySlot();

        _capacitySlots.Add(passengerVisual);
      }

      // Taken from the main renderer's bounds at setup, so it is a world-space size.
      Height = _mainRenderer.bounds.size.y;
      SetupAttributeDisplay();

      Transform.Translate(0, stageSession.Stage.LiftVerticalStartPosition, 0);
    }

    private void SetupAttributeDisplay() {
      // Creates the attributes display from the content prefab only when none is assigned in the
      // inspector.
      if (_liftAttributes == null) {
        GameObject attributes = Instantiate(ContentManager.Lifts.LiftAttributesDisplayPrefab);

        _liftAttributes = attributes.GetComponent<LiftAttributeController>();
      }

      RectTransform rt = _liftAttributes.GetComponent<RectTransform>();

      rt.SetParent(_arriversScoreLabel.transform.parent);
      rt.localScale = Vector3.one;
      rt.localRotation = Quaternion.identity;

      RectTransform capacityGroupRt = _capacityParent.transform.parent.GetComponent<RectTransform>();

      // Places the display 150 units above the capacity group.
      rt.anchoredPosition = new Vector3(0, capacityGroupRt.anchoredPosition.y + 150, 0);

      rt.GetChild(0).localPosition = new Vector3(0, 0, -200);

      _liftAttributes.Setup();
    }

    private const string _layerfxName = "UIFX";

    public void SetupForMenu() {
      // The menu shows the lift opened unless the moving animation is enabled.
      _animator.SetBool(AnimationKeys.Open, !_useMovingAnimationInMenu);

      foreach (ParticleSystem particle in _idleThrusters) {
        foreach (Renderer particleRenderer in particle.GetComponentsInChildren<Renderer>()) {
          // Moves idle thruster renderers to the UI effects sorting layer, so they draw within the
          // menu.
          particleRenderer.sortingLayerName = _layerfxName;
        }
        particle.Play();
      }
    }

    public void DeSelectInMenu() {
    }

    public void DisplayCapacitySlots(int capacity) {
      for (int i = 0; i < capacity; i++) {
        CapacitySlot capacitySlot = CreateCapacitySlot();
        _capacitySlots.Add(capacitySlot);
      }
    }

    public void PlaySelectAnimation() {
      _animator.SetTrigger(AnimationKeys.Reveal);
    }

    #region Objective

    public void HandleSpeedChanges(bool hasAnyChangeActive, float speedMultiplier) {
      _liftAttributes.HandleSpeedChanges(hasAnyChangeActive, speedMultiplier);

      // When no change is active, the particles stop and shrink to zero over 0.5 s. The active
      // branch resets their scale to one, so a later change shows them again.
      if (hasAnyChangeActive == false) {
        foreach (ParticleSystem particle in _speedChangeParticles) {
          particle.Stop();
          particle.transform.DOScale(0, 0.5f);
        }

        return;
      }

      // A multiplier of exactly 1 with a change active counts as an increase.
      Color color = speedMultiplier < 1 ? _decreasedSpeedColor : _increasedSpeedColor;

      foreach (ParticleSystem particle in _speedChangeParticles) {
        particle.transform.localScale = Vector3.one;
        ParticleSystem.MainModule particleMain = particle.main;

        particleMain.startColor = color;
        // Turned on here after Awake disabled it, so the effect starts already filled in.
        particleMain.prewarm = true;

        particle.Play();
      }
    }

    public void Disconnect(LiftTransferData data) {
      // Detaches the seats from the lift, so they stay where they are when this lift is pooled or
      // destroyed.
      _seatParent.parent = null;

      List<LiftSeat> processed = new List<LiftSeat>();

      // The priority seat goes first; SetupSeatsFromExisting reads the first entry as the hero
      // seat.
      if (_prioritySeat != null) {
        processed.Add(_prioritySeat);
      }

      processed.AddRange(_seats);

      data.ExistingSeats = processed;
      data.PreviousLiftPosition = Transform.position;
    }

    public void HandleUpThrust(float duration) {
      // Both thrust directions play the same clip.
      _clips.SafePlayClip("ThrustUp");
      StartThrusters(true);

      if (_animator.gameObject.activeSelf)
        _animator.SetBool(AnimationKeys.Open, false);
    }

    public void HandleDownThrust(float duration) {
      _clips.SafePlayClip("ThrustUp");
      StartThrusters(false);

      if (_animator.gameObject.activeSelf)
        _animator.SetBool(AnimationKeys.Open, false);
    }

    [UsedImplicitly]
    [SerializeField] private GameObject _perfectUnloadParticleFXPrefab;
    [UsedImplicitly]
    [SerializeField] private TextMeshProUGUI _arriversScoreLabel;
    [UsedImplicitly]
    [SerializeField] private LiftAttributeController _liftAttributes;
    [UsedImplicitly]
    [SerializeField] private LiftSpecialEffects _liftSpecialEffects;
    private ILift _lift;

    #region Defaults
    [UsedImplicitly]
    [SerializeField] private IntToGameObjectDictionary _defaultUnloadVisuals;
    [UsedImplicitly]
    [SerializeField] private IntToGameObjectDictionary _perfectUnloadVisuals;

    [UsedImplicitly]
    [SerializeField] private Transform _unloadEffectRoot;
    [UsedImplicitly]
    [SerializeField] private Transform _perfectUnloadEffectRoot;
    #endregion
    public IntToGameObjectDictionary DefaultUnloadVisuals {
      get { return _defaultUnloadVisuals; }
      set { _defaultUnloadVisuals = value; }
    }

    public IntToGameObjectDictionary PerfectUnloadVisuals {
      get { return _perfectUnloadVisuals; }
      set { _perfectUnloadVisuals = value; }
    }

    /// <summary>
    /// A positive loadChange fills one capacity slot per passenger and marks every slot full once
    /// load reaches capacity. Otherwise any given passengers are cleared from slots. Only a
    /// negative change with passengers goes on to empty their seats and show the unload score and
    /// effects.
    /// </summary>
    public void UpdateLoad(int load, int capacity, IPassenger[] passengers, int loadChange) {
      if (loadChange > 0) {
        foreach (IPassenger passenger in passengers) {
          FillCapacitySlot(passenger);
        }

        if (load >= capacity) {
          foreach (CapacitySlot capacitySlot in _capacitySlots) {
            capacitySlot.IndicateFull();
          }
        }
      }

      else if (passengers != null) {
        ClearCapacitySlot(passengers);
      }

      if (passengers == null || loadChange >= 0) {
        return;
      }



      foreach (IPassenger passenger in passengers) {
        if (_seatMap.ContainsKey(passenger)) {
          _seatMap[passenger].Unload();
        }
      }
      var nonConfusedPassengers = passengers.Where(p => p.IsConfused == false).ToArray();
      bool hadArrivers = nonConfusedPassengers.Length != 0;
      // Perfect only when the whole capacity leaves at once and no passenger is confused. Example:
      // capacity 6 and loadChange -6 with nobody confused is perfect; -5, or any confused
      // passenger, is not.
      bool perfectUnload = Mathf.Abs(loadChange) == _lift.Capacity && passengers.Any(p => p.IsConfused) == false;
      int totalWeight = nonConfusedPassengers.Sum(p => p.Type.Weight);

      if (hadArrivers) {
        ShowArriversScore(nonConfusedPassengers.Length, perfectUnload, totalWeight);
      }

      if (hadArrivers) {
        HandleArriverEffects(nonConfusedPassengers.Length, perfectUnload);
      }
    }

    /// <summary>
    /// Picks an effect prefab keyed by arriver count, capped at 5, from the perfect or default set.
    /// It returns quietly when no entry exists for that count.
    /// </summary>
    private void HandleArriverEffects(int arriverCount, bool isPerfectUnload) {
      IntToGameObjectDictionary particles = isPerfectUnload ? _perfectUnloadVisuals : _defaultUnloadVisuals;

      arriverCount = Mathf.Clamp(arriverCount, 0, 5);
      if (particles.ContainsKey(arriverCount) == false) {
        return;
      }

      Transform effectRoot = isPerfectUnload ? _perfectUnloadEffectRoot : _unloadEffectRoot;
      GameObject effectPrefab = particles[arriverCount].Object;
      PassengerUnloadEffect effect = _stageSession.PoolHandler.GetInstance<PassengerUnloadEffect>(effectPrefab, effectRoot);
      // The effect goes back to the pool once its Duration has passed.
      Delay(effect.Duration, () => _stageSession.PoolHandler.AddInstanceToPool(effect));
    }

    private void ShowArriversScore(int passengerCount, bool isPerfectUnload, int passengersTotalWeight) {
      int score = 0;
      _arriversScoreLabel.fontSize = 104;
      // Endless-mode stages show total passenger weight in a larger font; other stages use the
      // session's arriver score. The size is reset to 104 each call so the larger size doesn't
      // carry over.
      if (_stageSession.Stage.IsEndlessModeStage) {
        _arriversScoreLabel.fontSize = 200;
        score = passengersTotalWeight;
      }
      else {
        score = _stageSession.CalcScoreForArrivers(passengerCount);
      }
      LiftConstants constants = _stageSession.LiftConstants;
      _arriversScoreLabel.color = isPerfectUnload ? constants.PerfectUnloadTextColor : constants.DefaultUnloadTextColor;

      AnimateArriversScore(score);
    }

    private bool _arriversScoreDefaultLocationStored;

    private Vector3 _arriversScoreDefaultLocation;
    private IObjectiveSession _session;
    private IStageSession _stageSession;

    /// <summary>
    /// Records the label's resting position only once, so a new animation started mid-move still
    /// returns to the original spot instead of a shifted one.
    /// </summary>
    private void ArriversScoreStoreDefaultLocation() {
      if (_arriversScoreDefaultLocationStored) {
        return;
      }
      _arriversScoreDefaultLocationStored = true;
      _arriversScoreDefaultLocation = _arriversScoreLabel.transform.localPosition;
    }

    /// <summary>
    /// Over 0.5 s the label grows from zero to full size, drops 60 units and fades in; then over 1
    /// s it shrinks to zero, moves back and fades out.
    /// </summary>
    private void AnimateArriversScore(int score) {
      _arriversScoreLabel.alpha = 0;
      _arriversScoreLabel.SetText("+" + score);

      ArriversScoreStoreDefaultLocation();
      _arriversScoreLabel.transform.localScale = Vector3.zero;

      _arriversScoreLabel.transform.DOScale(Vector3.one, 0.5f).OnComplete(() => { _arriversScoreLabel.transform.DOScale(0, 1); });
      Vector3 defaultPosition = _arriversScoreDefaultLocation;
      float newY = defaultPosition.y - 60;
      _arriversScoreLabel.transform.DOLocalMoveY(newY, 0.5f).SetEase(Ease.InOutSine).OnComplete(() => { _arriversScoreLabel.transform.DOLocalMoveY(defaultPosition.y, 1).SetEase(Ease.InOutSine); });
      _arriversScoreLabel.DOFade(1, 0.5f).OnComplete(() => { _arriversScoreLabel.DOFade(0, 1); });
    }

    public void Move(float y) {
      transform.Translate(0, y, 0);
    }

    public void GetIntoPosition(TweenSetup tweenSetup, float targetY, Transform levelParent, float objectiveDelay) {
      _animator.SetBool(AnimationKeys.Open, true);
      // Tween time scales with distance: 10 units away with a setup duration of 1 s gives a factor
      // of 2 and a 2 s move.
      float correctionTimeFactor = Mathf.Abs(Transform.position.y - targetY) / 5f;

      IsMovingIntoPosition = true;

      float duration = tweenSetup.Duration;
      Ease ease = tweenSetup.Ease;
      float delay = tweenSetup.Delay;

      Transform.parent = levelParent;

      // Thrusters start only for a move of 0.05 units or more.
      if (Mathf.Abs(Transform.position.y - targetY) >= 0.05f)
        StartThrusters(true);

      Transform.DOMoveY(targetY, duration * correctionTimeFactor).SetEase(ease).SetDelay(delay + objectiveDelay).OnComplete(() => {
        StopThrusters();
        IsMovingIntoPosition = false;
      });

      // Stops thrusters 0.45 s before the unscaled setup time ends, in addition to the stop on
      // tween completion. With the example above, this fires at about 0.55 s plus the delays.
      Delay(duration + delay + objectiveDelay - 0.45f, StopThrusters);
    }


    public void HandleConfirmedDocking(ILevel level) {
      StopThrusters();

      if (_animator.gameObject.activeSelf)
        _animator.SetBool(AnimationKeys.Open, true);

      foreach (ParticleSystem particle in _dockingParticles) {
        particle.Play();
      }
    }

    public void HandleGravity(float duration) {
      _clips.SafePlayClip("Idle");
      StopThrusters();
    }

    public void HandleDocking(float duration, ILevel level) {
      // The arrival clip plays only after the objective has run for more than 0.5 s; earlier, any
      // playing sound is stopped.
      if (_session != null && _session.ElapsedTime > 0.5f) {
        _clips.SafePlayClip("Arrive");
      }
      else {
        _audioSource?.Stop();
      }

      StopThrusters();
    }

    #endregion

    public void PrepareForNewObjective() {
    }

    public void AssignVisualSeat(IPassengerVisual visual, int currentLoad) {
      LiftSeat seat;

      // The priority seat is filled first while it is free; after that a random free ordinary seat
      // is used.
      if (_prioritySeat != null && _prioritySeat.IsTaken == false) {
        seat = _prioritySeat;
      }
      else {
        seat = _seats.Where(s => !s.IsTaken).ToArray().GetRandomElement();
      }

      Vector3? overrideLocation = null;

      // Passengers heavier than 2 get the seat position plus the visual's SeatOffset, but only on
      // lifts that have a hero seat.
      if (visual.Passenger.Type.Weight > 2 && _heroSeat != null) {
        overrideLocation = seat.Transform.localPosition + visual.SeatOffset;
      }

      seat.Load(visual.Passenger, overrideLocation);
      _seatMap[visual.Passenger] = seat;
    }

    /// <summary>
    /// Fills one capacity slot per passenger already aboard and does not use the load or capacity
    /// values.
    /// </summary>
    public void UpdateLoad(int currentLoad, int capacity, IEnumerable<IPassenger> existingPassengers) {
      foreach (IPassenger p in existingPassengers) {
        FillCapacitySlot(p);
      }
    }

    public void ThrustDepleted() {
      StopThrusters();
    }

    public override void PoolNow(Transform poolRoot) {
      base.PoolNow(poolRoot);

      // Saved before reparenting, so the values are local to the lift's previous parent.
      _position = transform.localPosition;
      _rotation = transform.localRotation;

      transform.parent = poolRoot;
      gameObject.SetActive(false);
    }

    public override void ResumePooledObject() {
      base.ResumePooledObject();

      transform.localPosition = _position;
      transform.localRotation = _rotation;
      // Scale is reset rather than restored, so the lift always comes back at unit scale.
      transform.localScale = Vector3.one;

      gameObject.SetActive(true);
    }

  }
}
