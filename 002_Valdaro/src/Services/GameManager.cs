/*
 * Runs a lift game: it loads and saves user settings, stats and profile as files, builds each
 * objective's floors out of level prefabs, and drives play every frame. Update refreshes the
 * active stage session, applies input to the lift, and docks it near levels. Docking hands
 * passengers to the session, and fulfilled requirements flow through HandleObjectiveCompleted to
 * HandleStageCompleted and UpdateUserProgression. The coroutines HandleGameAsync and
 * HandlePickupsAsync spawn passengers and pickups while the session runs, and ResetObjective stops
 * them and clears the shared pickup and input state. StartNextObjective creates the session when
 * none exists, so Update has nothing to drive until it has been called.
 */
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Core.Data;
using Valdaro.Core.ViewModels;
using Valdaro.Gameplay;
using Valdaro.UI;
using Valdaro.User;
using Valdaro.Visuals;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Debug = UnityEngine.Debug;

namespace Valdaro.Services
{
	public class GameManager : Singleton<GameManager>, IGameManager, IAppManager, ILogable
	{
		/// <summary>
		/// Chooses what PrepareStages returns: the single debug stage (debug builds only), the
		/// debug library (debug builds only, when assigned), or the content library's stages.
		/// </summary>
		[NotNull] [UsedImplicitly] [SerializeField] private StageSource _stageSource;

		[NotNull] [UsedImplicitly] [SerializeField]  private Stage _debugStage;
		[NotNull] [UsedImplicitly] [SerializeField]  private StageLibrary _debugStageLibrary;
		/// <summary>
		/// Stage ids removed from the prepared stage list in debug builds whenever the array is
		/// non-empty; in that case the user's ignored stages from settings are not applied.
		/// </summary>
		[UsedImplicitly] [SerializeField] [StageId(true)] [HideInInspector] private string[] _debugIgnoredStages;

		public StageSource StageSource => _stageSource;

		[NotNull] [UsedImplicitly] [SerializeField] private Rect _gameBounds;
		[NotNull] [UsedImplicitly] [SerializeField] private GameObject _levelPrefab;

		[NotNull] [UsedImplicitly] [SerializeField] private GameCamera _gameCamera;

		/// <summary>
		/// Replaced in Awake by the loaded or created collection, then looked up by floor number in
		/// UpdateUserProgression so each record notification is shown once.
		/// </summary>
		[NotNull] [UsedImplicitly] [SerializeField] private QueuedNotificationCollection _showProgressNotifications;

		[NotNull] [UsedImplicitly] [SerializeField] private iOSHapticFeedback _hapticFeedback;

		[UsedImplicitly] [SerializeField] private bool _showDebugLogs;
		/// <summary>
		/// Makes UseReleaseSecurity true even in debug builds, which changes both the save folder
		/// chosen by GetFilePath and the security flag passed to user file reads and writes.
		/// </summary>
		[UsedImplicitly] [SerializeField] private bool _forceReleaseSecurity;
		[UsedImplicitly] [SerializeField] private bool _exportContentJson;
		[NotNull] [UsedImplicitly] [SerializeField] private Texture2D _debugViewImage;
		[NotNull] [UsedImplicitly] [SerializeField] private LogHelper _logger;
		[NotNull] [UsedImplicitly] [SerializeField] private LogHelper _generalLogger;

		/// <summary>
		/// When set, Start downloads the lift and stage libraries; _liftConstants stays null until
		/// the lift download callback runs, so IsReady reports false until then.
		/// </summary>
		[UsedImplicitly] [SerializeField] private bool _loadExternalLibraries;

		/// <summary>
		/// Lift id left out of AvailableLifts, whether or not the user owns that lift.
		/// </summary>
		[UsedImplicitly] [SerializeField] [LiftId] private string _tutorialLift;
		
		private ICoinManager _coinManager;
		private IFacebookService _facebook;
		private ITutorialManager _tutorialManager;
		private ValdaroScreenManager _screenManager;
		private AnalyticsManager _analyticsManager;
		private ILeaderboardService _leaderboardService;
		private IStoreService _storeService;
		private IStageVisualsHandler _stageVisualsHandler;

		private ValdaroSession _session;
		private Objective _lastPlayedObjective;

		private UserStats _userStats;
		private UserSettings _settings;
		private UserProfile _profile;
		private LiftConstants _liftConstants;
		private GameConstants _gameConstants;
		
		/// <summary>
		/// Seconds accumulated while the lift is being driven; ResetMove and limited lifts set it
		/// back to zero, and it is passed to every lift movement call.
		/// </summary>
		private float _actionTime;
		/// <summary>
		/// Written by RequestUpMove, RequestDownMove and ResetMove, and read once per frame by the
		/// running and completed session handlers.
		/// </summary>
		private MoveInput _currentInput;

		/// <summary>
		/// True while WaitForPassengersToExit runs; it freezes lift control in both session states
		/// and holds RunAutomaticSession. StartNextObjective clears it, because stopping that
		/// coroutine early leaves it set.
		/// </summary>
		private bool _waitingForArrivers;
		private Stage _lastBuiltStage;
		/// <summary>
		/// Time.time of the last exception that triggered a log upload; later exceptions within 60
		/// seconds of it are ignored.
		/// </summary>
		private float? _lastExceptionLogTime;

		private IObjectiveSession _waitingObjective;
		/// <summary>
		/// Passed inverted to StageSession.Refresh as its second argument; PauseCountdown sets it
		/// and a delayed callback clears it.
		/// </summary>
		private bool _isCountdownPaused;
		/// <summary>
		/// True while SwapPlatformColorsAsync is recoloring platforms; HandleGameAsync holds
		/// passenger spawning until it clears.
		/// </summary>
		private bool _isSwappingColors;
		/// <summary>
		/// Holds the delayed thrust coroutine so ResetObjective can stop it before it adds time to
		/// a discarded session.
		/// </summary>
		private Coroutine _pickupCoroutine;

		/// <summary>
		/// Pickup items currently in the scene. CreatePickup adds them; collection, expiry and
		/// EnsureRemovedFromLists remove them; HandlePickupsAsync waits while the count reaches the
		/// stage's MaxSimultaneousPickups.
		/// </summary>
		private readonly List<IPickupItem> _currentPickupItems = new List<IPickupItem>();

		/// <summary>
		/// Usage record per pickup id: the first spawn adds an entry and later spawns confirm
		/// another use. It is passed to every CanSpawn check, and ResetObjective leaves it
		/// untouched, so the counts carry across objectives.
		/// </summary>
		private Dictionary<string, PickupUsage> _spawnedPickups = new Dictionary<string, PickupUsage>();
		/// <summary>
		/// Forced pickups already dequeued; HandlePickupsAsync skips them when it restarts, so a
		/// forced pickup spawns at most once per manager lifetime.
		/// </summary>
		private HashSet<ObjectivePickup> _objectivePickupsUsed = new HashSet<ObjectivePickup>();

		/// <summary>
		/// Endless mode score. Each dock adds the weight of its non-confused arrivers, each death
		/// subtracts that passenger's weight clamped at zero, reaching zero ends the game, and
		/// ResetObjective zeroes it.
		/// </summary>
		private int _endlessModeScore;

		/// <summary>
		/// Time.time of the last debug skip; another skip is accepted only four seconds later.
		/// </summary>
		private float _debugTimeSinceObjectiveCompleted;
		private bool _isDebugEnabled;
		private IGiftCodeService _giftCodeService;

		/// <summary>
		/// Swaps the meaning of up and down requests while an inverted-controls pickup is active.
		/// </summary>
		private bool _invertControls;
		/// <summary>
		/// Id of the stage the player quit from, set only by QuitCurrentGame.
		/// </summary>
		private string _lastPlayedStage;

		private const iOSHapticFeedback.iOSFeedbackType CurrentHapticFeedbackTypeType = iOSHapticFeedback.iOSFeedbackType.Selection;

		public int RecordScore => _userStats.HighestScore;
		public int EndlessScore => _endlessModeScore;
		public IEnumerable<IUserPowerUp> OwnedPowerUps => Profile.PowerUps;
		public string[] DebugIgnoredStages
		{
			get { return _debugIgnoredStages; }
			set { _debugIgnoredStages = value; }
		}
		/// <summary>
		/// Looked up on first use and cached; the null-coalescing assignment runs the lookup only
		/// while the field is still null.
		/// </summary>
		private IStageVisualsHandler VisualsHandler => _stageVisualsHandler ?? (_stageVisualsHandler = this.GetStageVisualsHandler());
		public int SessionCount => Profile.AppSessionCount;
		public ILiftProfile DefaultLift => ContentManager.Lifts.GetItemById("2");
		public IStageSession StageSession => _session?.CurrentStage;
		public int StageOrder => _session.CurrentStage.Stage.Order;
		public IValdaroSession Session => _session;
		/// <summary>
		/// Returns the debug library only when it is assigned and the source is DebugLibrary;
		/// unlike PrepareStages, this does not check for a debug build.
		/// </summary>
		public StageLibrary EditorLib => _debugStageLibrary != null && _stageSource == StageSource.DebugLibrary ? _debugStageLibrary : ContentManager.Stages;

		public LiftProfile CurrentLiftProfile => _profile.CurrentLift;
		/// <summary>
		/// Reports 100 when no stage session exists, for example in menus.
		/// </summary>
		public float CurrentThrustLevel => StageSession?.RemainingThrust ?? 100f;
		public bool IsLeftHanded => _settings.UseLeftHandedMode;
		private ILift ActiveLift => StageSession.Lift;
		private Stage ActiveStage => StageSession.Stage;
		public float CurrentSpeed => StageSession.Lift.TargetSpeed;
		public int RecordFloor => _userStats.HighestFloor;

		public IUserSettings Settings => _settings;
		public GameCamera GameCamera => _gameCamera;
		public IUserStats UserStats => _userStats;
		public Rect GameBounds => _gameBounds;
		/// <summary>
		/// Lift constants are assigned in Start, at once or after an external lift library load, so
		/// readiness tracks that assignment.
		/// </summary>
		public bool IsReady => _liftConstants != null;
		private FileInfo UserStatsFile => GetFilePath("stats");
		private FileInfo ProfileFile => GetFilePath("profile");
		private FileInfo SettingsFile => GetFilePath("settings");
		/// <summary>
		/// Release builds always use release security; debug builds use it only when
		/// _forceReleaseSecurity is set.
		/// </summary>
		public bool UseReleaseSecurity => !UnityEngine.Debug.isDebugBuild || _forceReleaseSecurity;

		public List<UserLift> OwnedLifts => _profile.Lifts.Where(l => l.IsOwned).ToList();
		public List<UserLift> AvailableLifts => _profile.Lifts.Where(l => l.LiftId != _tutorialLift).ToList();
		public IUserProfile Profile => _profile;

		/// <summary>
		/// Builds a multi-line text: build number, commit and build time only when real build info
		/// exists, then the Unity version, build target, app session count, and one version stamp
		/// per monitored library.
		/// </summary>
		public string VersionInfo
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				if (RuntimeBuildInfo.HasRealInfo)
				{
					builder.AppendLineFormat("Build number: {0}", RuntimeBuildInfo.Manifest.BuildNumber);
					builder.AppendLineFormat("Commit number: {0}", RuntimeBuildInfo.Manifest.ScmCommitId);
					builder.AppendLineFormat("Build time: {0}", RuntimeBuildInfo.Manifest.BuildStartTimeParsed.ToString("MMMM dd HH:mm"));
				}

				builder.AppendLineFormat("Unity version: {0}", RuntimeBuildInfo.Manifest.UnityVersion);
				builder.AppendLineFormat("Build target: {0}", RuntimeBuildInfo.Manifest.CloudBuildTargetName);
				builder.AppendLineFormat("Session count: {0}", SessionCount);
				foreach (ContentLibrary library in MonitoredLibs)
				{
					builder.AppendLine(library.VersionStamp);
				}

				return builder.ToString();
			}
		}

		public MoveInput CurrentInput => _currentInput;
		public ILift CurrentLift => ActiveLift;
		public Stage LastBuiltStage
		{
			get { return _lastBuiltStage; }
			set { _lastBuiltStage = value; }
		}
		public string LastPlayedStage => _lastPlayedStage;

		/// <summary>
		/// Yields the lift library and then the stage library; VersionInfo prints their stamps in
		/// this order.
		/// </summary>
		private IEnumerable<ContentLibrary> MonitoredLibs
		{
			get
			{
				yield return ContentManager.Lifts;
				yield return ContentManager.Stages;
			}
		}

		private PassengerLibrary PassengerLibrary => ContentManager.Passengers;
		#region Events
		public event Action<IUserSettings> SettingsChanged;
		public event Action<ObjectiveFailedData> GameOver;
		public event Action<ObjectiveLoadedData> ObjectiveLoaded;
		public event Action<ObjectiveCompletedData> ObjectiveCompleted;
		public event Action<StageCompletedData> StageCompleted;
		public event Action<PassengerSavedData> PassengersSaved;
		public event Action<IPassenger> PassengerDied;
		public event Action<PausedData> Paused;
		public event Action UnPaused;
		public event Action<IStageSession> SessionRevived;
		public event Action<ValdaroSession, bool> SessionDestroyed;
		public event Action<IStageSession> SessionRestarted;
		public event Action<IStageSession, float> SessionUpdate;
		public event Action<ILift, ILevel> LiftDocked;
		public event Action<ILift, ILevel> LiftUndocked;
		public event Action<ILift, ILevel> LiftDockingStarted;
		public event Action<ILift, ILevel> LiftDockingAborted;
		public event Action<IUserStats> ProgressChanged;
		public event Action<IGift, GiftPickupEventData> GiftClaimed;
		public event Action<PassengerSpawnedData> PassengerSpawned;
		public event Action<StageLoadedData> StageLoaded;
		public event Action<StageOutroCompletedData> StageOutroCompleted;
		public event Action<IPickup, PickupEventData> PickupConfirmed;
		public event Action<IPickup> NewPickupSpawned;
		public event Action<IValdaroSession, Stage> VisualResetNeeded;
		public event Action<IObjectiveSession, Stage> ObjectiveBuildStarted;
		public event Action<IObjectiveSession> ObjectiveStarted;
		public event Action EndOfLevelGiftCollected;
		public event Action NewHighestFloorAchieved;
		public event Action ColorSwapCompleted;
		#endregion

		[UsedImplicitly]
		private void Awake()
		{
			// Awake connects logging, caches constants, and loads user data before any Start runs,
			// so other components can read settings, stats and profile from their own Start.
			_generalLogger.ConnectToOutput();
			_gameConstants = ContentManager.GameConstants;

			_showProgressNotifications = QueuedNotificationCollection.LoadOrCreate(_showProgressNotifications);

			SetupUserData();
		}

		[UsedImplicitly]
		private void Start()
		{
			// Editor-only export of the lift and stage libraries plus a debug build manifest into
			// the project's data folder.
			if (Application.isEditor && _exportContentJson)
			{
				this.WriteData(new FileInfo(Application.dataPath + "/lifts.json"), new ExternalLiftLibrary().Create(ContentManager.Lifts, ContentManager.Lifts.Constants), false);
				this.WriteData(new FileInfo(Application.dataPath + "/stages.json"), new ExternalStageLibrary().Create(ContentManager.Stages, ContentManager.Stages.Constants), false);
				this.WriteData(new FileInfo(Application.dataPath + "/UnityCloud/UnityCloudBuildManifest_Debug.json.txt "), CloudBuildManifest.CreateFakeManifest(), false);
			}

			_coinManager = this.GetCoinManager();
			_tutorialManager = this.GetTutorialManager();
			_screenManager = this.GetScreenManager();
			_analyticsManager = this.GetAnalyticsManager();
			_leaderboardService = this.GetExternalLeaderboardService();
			_storeService = this.GetStoreService();
			// Restored store products arrive through ProductRestored, which disables ads or
			// unlocks the matching lift.
			_storeService.OwnedProductConfirmed += ProductRestored;

			_giftCodeService = this.GetGiftCodeService();
			_giftCodeService.GiftRedeemed += GiftRedeemed;

			_analyticsManager.InitializeGameAnalytics();

			if (_loadExternalLibraries)
			{
				// The callback sets _liftConstants from the lift library after the download
				// finishes, whether the external data was applied, ignored or failed to parse.
				LoadExternalLibrary<ExternalLiftLibrary, LiftProfile, LiftConstants>(ContentManager.Lifts, () => _liftConstants = ContentManager.Lifts.Constants);
				LoadExternalLibrary<ExternalStageLibrary, Stage, StageConstants>(ContentManager.Stages, null);
			}
			else
			{
				_liftConstants = ContentManager.Lifts.Constants;
			}

			// Routes every Unity log message to HandleExceptionLog, which filters for exceptions.
			Application.logMessageReceived += HandleExceptionLog;
			// HandlePickupCollection applies pickup effects whenever PickupCollected raises
			// PickupConfirmed.
			PickupConfirmed += HandlePickupCollection;
		}

		private void GiftRedeemed(IGiftView gift)
		{
			// Power-up gifts add the given units of the named power-up to the profile; every
			// redeemed gift, whatever its type, is also recorded in the stats and saved.
			GiftType type = gift.Type;
			if (type == GiftType.PowerUp)
			{
				Profile.AcquirePowerUp(ContentManager.PowerUps.GetItemById(gift.GiftName), gift.UnitsGiven);
				SaveProfile();
			}

			_userStats.GiftRedeemed(gift);
			SaveUserStats();
		}

		private void ProductRestored(string productId, string receipt)
		{
			// The product id "removeads" disables ads and stops. Any other id is matched against
			// each lift's lowercased ReadableId, so a lift with ReadableId "Rocket" matches
			// product id "rocket" only.
			_logger.LogDebug("Purchase restored with ID {0}", productId);
			if (productId == "removeads")
			{
				DisableAds();
				_logger.LogDebug("Successfully restored remove ads");
				return;
			}

			LiftProfile lift = ContentManager.Lifts.FirstOrDefault(l => l.ReadableId.ToLower() == productId);
			if (lift != null && TryUnlockLift(lift))
			{
				_logger.LogDebug("Successfully unlocked lift: " + lift.Name);
			}
		}

		private void HandleExceptionLog(string condition, string stackTrace, LogType type)
		{
			// Only exceptions outside the editor count. For example, an exception at t=10 s sends
			// logs, one at t=50 s is dropped, and one at t=71 s sends again.
			if (type != LogType.Exception || Application.isEditor)
			{
				return;
			}

			if (_lastExceptionLogTime.HasValue && Time.time - _lastExceptionLogTime.Value < 60)
			{
				return;
			}

			_lastExceptionLogTime = Time.time;
			// Log sending waits one second after the exception is logged.
			Delay(1f, () =>
			{
				Log("Exception detected, sending applicable logs", false);
				SendAllLogs(false);
			});
		}

		private void FacebookUserLoggedIn()
		{
			Log("Facebook user connected", false);
			// Stores the connected user id in the profile and saves it at once.
			_profile.ConnectFacebook(_facebook.User.Id);

			SaveProfile();
		}
		#region Setup
		private void SetupUserData()
		{
			// Settings are read without the security flag, while stats and profile use
			// UseReleaseSecurity. When the profile read returns true, default lifts are added;
			// otherwise the stored lift list is updated.
			this.ReadDataOrDefault(SettingsFile, out _settings, false);

			this.ReadDataOrDefault(UserStatsFile, out _userStats, UseReleaseSecurity);
			if (this.ReadDataOrDefault(ProfileFile, out _profile, UseReleaseSecurity))
			{
				_profile.AddDefaultLifts();
			}
			else
			{
				_profile.UpdateLifts();
			}

			// Every call counts as an app session, including the one after ResetUserStats.
			_profile.UpdateAppSessionCount();

			// A missing checkpoint falls back to the "Gold Mine" stage.
			if (string.IsNullOrEmpty(_userStats.CheckpointStage))
			{
				_userStats.CheckpointStage = "Gold Mine";
			}
		}

		[UsedImplicitly]
		private void OnApplicationFocus(bool focus)
		{
			// Losing focus stamps the time. Regaining it after more than MinutesBetweenAppSessions
			// counts a new app session; with a 30 minute setting, 45 minutes away increments the
			// count and 10 minutes does not. The profile is saved on every focus change.
			if (!focus)
			{
				_profile.LastSeenAt = DateTime.UtcNow;
			}
			else if ((DateTime.UtcNow - _profile.LastSeenAt).TotalMinutes > _gameConstants.MinutesBetweenAppSessions)
			{
				_profile.UpdateAppSessionCount();
			}

			SaveProfile();
		}

		private void LoadExternalLibrary<TExternalLib, TItem, TConstants>(IContentLibrary<TItem, TConstants> localLibrary, Action callback)
			where TExternalLib : ExternalLibrary<TItem, TConstants>
			where TItem : IUpdateable<TItem>
		{
			// The downloaded bytes are decoded as ASCII and deserialized into the external library
			// type. A parse failure, or a null result turned into a JsonException, falls back to
			// the local asset and still runs the callback.
			StartCoroutine(LoadExternalDataAsync(localLibrary.ExternalLibUrl, (result) =>
			{
				string rawData = Encoding.ASCII.GetString(result);

				TExternalLib externalLib;
				try
				{
					externalLib = JsonConvert.DeserializeObject<TExternalLib>(rawData) ?? throw new JsonException("The loaded library is empty.");
				}
				catch (JsonException)
				{
					Debug.LogError("Failed to deserialize the loaded library, falling back on the local asset.");
					callback.SafeInvoke();
					return;
				}

				// The external data replaces local values only when its version is strictly newer:
				// with local version 5, external 5 is ignored and external 6 is applied.
				if (externalLib.Version <= localLibrary.Version)
				{
					Log("{0}: the external source was ignored as the version number ({1}) was lower than or equal to the current ({2}).",
						false, localLibrary.GetType().Name, externalLib.Version, localLibrary.Version);
				}
				else
				{
					Log("{0}: updated to version {1} from external source.",
						false, localLibrary.GetType().Name, externalLib.Version);
					localLibrary.ReadExternalValues(externalLib);
				}

				callback.SafeInvoke();
			}));
		}

		/// <summary>
		/// Yields the request until it completes, then hands its raw bytes to the callback.
		/// </summary>
		private IEnumerator LoadExternalDataAsync(string url, Action<byte[]> callback)
		{
			WWW rawDataCall = new WWW(url);
			yield return rawDataCall;
			
			callback.SafeInvoke(rawDataCall.bytes);
		}
		#endregion
		#region Update
		[UsedImplicitly]
		private void Update()
		{
			// With no active stage session, only the editor's debug keys are read.
			if (StageSession == null || !StageSession.IsActive)
			{
				if (Application.isEditor)
				{
					HandleDebugInput();
				}
				return;
			}

			float deltaTime = Time.deltaTime;
			// The session advances by frame time; the countdown flag tells it whether its
			// countdown may tick this frame.
			StageSession.Refresh(deltaTime, !_isCountdownPaused);
			SessionUpdate.SafeInvoke(StageSession, deltaTime);

			// Keyboard shortcuts run outside mobile, in the editor, or after EnableDebug. Some of
			// them (the reset key, or the tutorial skip through HandleDebugInput) clear _session,
			// so StageSession is checked again before use.
			if (!Application.isMobilePlatform || Application.isEditor || _isDebugEnabled)
			{
				HandleDesktopInput();

				if (StageSession == null)
				{
					return;
				}
			}

			// Only Running and Completed states move the lift; other states leave it untouched
			// this frame.
			switch (StageSession.State)
			{
				case SessionState.Running:
					HandleRunningSession(StageSession, deltaTime);
					break;

				case SessionState.Completed:
					HandleCompletedSession(StageSession, deltaTime);
					break;
			}
		}

		private void CreateNewValdaroSession(Stage stage)
		{
			Log("CreateNewValdaroSession", true);
			// Clears the new-record flag, then increments and saves the profile's session counter,
			// which the new session receives.
			ResetHasNewFloorRecord();
			
			_profile.SessionCount++;
			SaveProfile();

			IEnumerable<Stage> stagesCompleted;
			// Stages before the starting one come back as completed so the session knows what was
			// already done.
			IEnumerable<Stage> stages = PrepareStages(out stagesCompleted, stage);

			_session = new ValdaroSession(this, stages, stagesCompleted, CurrentLiftProfile, _profile.CurrentLiftData, _gameCamera, _profile.SessionCount);
			CreateNewStageSession();
		}

		private void CreateNewStageSession()
		{
			Log("Create new session", true);
			// Pooled props and backgrounds are destroyed so the next stage builds its own visuals
			// instead of reusing the previous stage's.
			this.GetPoolHandler().DestroyPool<PlatformProps>();
			this.GetPoolHandler().DestroyPool<StageBackground>();

			// _lastPlayedObjective is set only by a restart under the StartOfObjective checkpoint
			// mode; it is cleared right after use so it applies to one stage session only.
			IStageSession stageSession = _session.CreateNextStageSession(_lastPlayedObjective);
			_lastPlayedObjective = null;
			StageLoaded.SafeInvoke(new StageLoadedData(stageSession.Stage));
			_userStats.StageUnlocked(stageSession.Stage);
			SaveUserStats();

			// StageSession now refers to the session just created, so each stage session gets its
			// own time-depleted handler.
			StageSession.TimeDepleted += HandleTimeDepleted;

			if (ActiveStage.IsTutorial)
			{
				_tutorialManager.Init(this);
			}
		}

		private void HandleRunningSession(IStageSession session, float deltaTime)
		{
			// Lift control is frozen while the tutorial drives the scene or while arrivers are
			// still leaving the lift.
			if (_tutorialManager.IsControllingScene || _waitingForArrivers)
			{
				return;
			}

			ILift activeLift = session.Lift;
			_actionTime += deltaTime;
			ILevel toDock = null;
			// Takes the first level whose height is within DockingDistance of the lift: with
			// DockingDistance 0.5, a lift at 3.2 docks to a level at 3.0 because 0.2 ≤ 0.5.
			foreach (ILevel lvl in StageSession.CurrentObjective.Levels)
			{
				if (Mathf.Abs(activeLift.YPosition - lvl.YPosition) <= _liftConstants.DockingDistance)
				{
					toDock = lvl;
					break;
				}
			}

			// Limited lifts restart their action time every frame, so movement calls always
			// receive zero for them.
			if (activeLift.IsLimited)
			{
				_actionTime = 0;
			}

			MoveInput input = _currentInput;
			// A lift that cannot undock ignores input and falls through to the no-input case.
			if (!activeLift.CanUndock)
			{
				input = MoveInput.None;
			}

			switch (input)
			{
				case MoveInput.Up:
					session.ConsumeThrust(deltaTime);
					activeLift.GoUp(_actionTime, deltaTime);
					break;

				case MoveInput.Down:
					session.ConsumeThrust(deltaTime);
					activeLift.GoDown(_actionTime, deltaTime);
					break;

				// With no input, a lift near a level docks to it, an undocked lift elsewhere gets
				// its idle behavior, and a docked lift gets neither.
				default:
					if (toDock != null && !activeLift.IsDocked)
					{
						activeLift.Dock(toDock, _actionTime, deltaTime);
					}
					else if (!activeLift.IsDocked)
					{
						activeLift.HandleNoInput(_actionTime, deltaTime);
					}
					break;
			}
		}

		private void HandleCompletedSession(IStageSession session, float deltaTime)
		{
			// After the stage is finished the lift still follows input, but it uses no thrust and
			// never docks; it is ignored while hidden or while arrivers unload.
			ILift activeLift = session.Lift;
			_actionTime += deltaTime;

			if (_waitingForArrivers || activeLift.IsHidden)
			{
				return;
			}
			switch (_currentInput)
			{
				case MoveInput.Up:
					activeLift.GoUp(_actionTime, deltaTime);
					break;

				case MoveInput.Down:
					activeLift.GoDown(_actionTime, deltaTime);
					break;

				default:
					activeLift.HandleNoInput(_actionTime, deltaTime);
					break;
			}
		}

		private void HandleDesktopInput()
		{
			if (Input.GetKeyDown(KeyCode.R))
			{
				ResetUserStats();
			}

			if (Input.GetKeyDown(KeyCode.Space))
			{
				Pause();
			}

			if (Input.GetKeyDown(KeyCode.B))
			{
				// Restarting the coroutine stops a running swap first, so only one swap runs at a
				// time.
				StopCoroutine(SwapPlatformColorsAsync);
				StartCoroutine(SwapPlatformColorsAsync);
			}

			// Pressing or releasing an arrow resets the action time; holding one sets the input
			// every frame, with Up taking priority when both are held.
			if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
			{
				ResetMove();
			}
			else if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow))
			{
				ResetMove();
			}

			if (Input.GetKey(KeyCode.UpArrow))
			{
				RequestUpMove();
			}
			else if (Input.GetKey(KeyCode.DownArrow))
			{
				RequestDownMove();
			}

			if (Input.GetKeyDown(KeyCode.A))
			{
				StartCoroutine(RunAutomaticSession);
			}

			if (Input.GetKeyDown(KeyCode.E))
			{
				throw new InvalidOperationException("Debugging error from Editor");
			}

			// The S key, or more than two touches, with a four-second cooldown: a paused session
			// shows an ad, otherwise the current objective completes, and on the last objective
			// the stage is forced to complete.
			if (Input.GetKeyDown(KeyCode.S) || Input.touchCount > 2)
			{
				if (Time.time > _debugTimeSinceObjectiveCompleted + 4f)
				{
					if (StageSession.IsPaused)
					{
						Singleton<AdsManager>.Instance.ShowAd(StageSession, (relatedSession, result) =>
						{
							if (result == ShowResult.Finished)
							{
								Log("Ad display finished.");
							}
							else
							{
								_screenManager.ShowPopup<GenericPopup>()
									.Init(ScriptLocalization.Popups.AdsFailedHead, ScriptLocalization.Popups.AdsTFailedext, null, ScriptLocalization.Popups.IAPSuccessButton);
							}
						});
					}
					else
					{
						HandleObjectiveCompleted(StageSession.CurrentObjective.IsLastObjective);
					}
					_debugTimeSinceObjectiveCompleted = Time.time;
				}
			}
			if (Input.GetKeyDown(KeyCode.M))
			{
				AddDebugCoins(3);
			}

			// Number keys spawn pickups from the session's holders: key "2" uses holder index 1.
			// The holders are assigned by HandlePickupsAsync.
			for (int i = 1; i <= StageSession.Stage.AvailablePickups.Length; i++)
			{
				if (Input.GetKeyDown(i.ToString()))
				{
					PickupHolder holder = StageSession.PickupHolders[i - 1];
					IPickup pickup = holder.Pickup;
					
					StartCoroutine(CreatePickup(ContentManager.Pickups.Constants, pickup, holder));
				}
			}
			HandleDebugInput();
		}

		public void SpawnGiftBox()
		{
			// The tutorial stage skips the tutorial, "Gold Mine" does nothing, and every other
			// stage spawns the pickup of the first holder.
			switch (StageSession.Stage.Id)
			{
				case "Tutorial":
					SkipTutorial();
					break;
				case "Gold Mine":
					break;
				default:
					PickupHolder holder = StageSession.PickupHolders[0];
					IPickup pickup = holder.Pickup;

					StartCoroutine(CreatePickup(ContentManager.Pickups.Constants, pickup, holder));
					break;
			}
		}

		private void HandleDebugInput()
		{
			// T skips the tutorial and drops the session; PageUp starts a new session from the
			// default starting stage.
			if (Input.GetKeyDown(KeyCode.T))
			{
				SkipTutorial();
				_session = null;
			}
			else if (Input.GetKeyDown(KeyCode.PageUp))
			{
				CreateNewValdaroSession(null);
			}
		}
		#endregion
		#region Coroutines
		/// <summary>
		/// Auto-play loop. It waits for the session to run, places the lift at a random level's
		/// height, waits to dock, and retries when it docks elsewhere. It then waits while the lift
		/// has room and the first waiting passenger fits, pauses 0.3 seconds, waits for unloading,
		/// and takes one idle step of 0.02 seconds.
		/// </summary>
		private IEnumerator RunAutomaticSession()
		{
			GetObject<HUDPanel>();
			while (true)
			{
				while (!StageSession.IsRunning)
				{
					yield return null;
				}

				ILevel dockPlatform = StageSession.CurrentObjective.Levels.GetRandomElement();
				CurrentLift.YPosition = dockPlatform.YPosition;

				while (!CurrentLift.IsDocked)
				{
					yield return null;
				}

				if (CurrentLift.DockedLevel != dockPlatform)
				{
					yield return null;
					continue;
				}
				
				while (CurrentLift.HasAnyRoom && dockPlatform.Passengers.Any() &&
				       dockPlatform.Passengers.First().Type.Weight <= CurrentLift.RemainingCapacity)
				{
					yield return null;
				}

				yield return new WaitForSeconds(.3f);
				while (_waitingForArrivers)
				{
					yield return null;
				}

				CurrentLift.HandleNoInput(0f, 0.02f);
			}
		}

		private void HandleTimeDepleted()
		{
			HandleGameOver(FailReason.TimeDepleted);
		}

		private void HandleLiftUndocked(ILift lift, ILevel level)
		{
			// Listeners are told first, then the level is undocked.
			LiftUndocked.SafeInvoke(lift, level);
			level.Undock();
		}

		private void HandleLiftDocked(ILift lift, ILevel level)
		{
			// Docks in the first second of an objective give no haptic feedback.
			if (StageSession.CurrentObjective.ElapsedTime > 1f)
			{
				TriggerHapticFeedback(iOSHapticFeedback.iOSFeedbackType.Impact);
			}

			LiftDocked.SafeInvoke(lift, level);
			// The level returns the passengers that leave it for the lift; with none there is
			// nothing more to process.
			IPassenger[] arrivers = level.Dock(lift).ToArray();
			if (!arrivers.Any())
			{
				return;
			}

			StageSession.ConfirmArrivers(arrivers, level);

			if (StageSession.Stage.IsEndlessModeStage)
			{
				// Only non-confused arrivers score: arrivers of weights 1 and 2 plus a confused
				// one of weight 3 add 3.
				var score = arrivers.Where(passenger => passenger.IsConfused == false).Sum(passenger => passenger.Type.Weight);
				_endlessModeScore += score;
			}

			PassengersSaved.SafeInvoke(new PassengerSavedData(StageSession, arrivers));
			// Blocks lift control until the arrivers have walked off the platform.
			StartCoroutine(WaitForPassengersToExit, arrivers);

			// A fulfilled objective moves on to completion; otherwise progression is still
			// updated, with objectiveIsFinished false, so new floor records are saved.
			if (StageSession.CurrentObjective.HasAllRequirementsFulfilled)
			{
				HandleObjectiveCompleted();
			}
			else
			{
				UpdateUserProgression(false);
			}
		}

		private void HandleObjectiveCompleted(bool debugCompleteStage = false)
		{
			// Pickups, coroutines and input are reset before the session is told that the
			// objective finished.
			ResetObjective();
			if (StageSession.IsCompleted || debugCompleteStage)
			{
				HandleStageCompleted();
			}
			else
			{
				ObjectiveCompletedData data = new ObjectiveCompletedData(StageSession, false);
				StageSession.FinishObjective(data);
				ObjectiveCompleted.SafeInvoke(data);
			}
		}

		private void HandleObjectiveSkipped()
		{
			ResetObjective();
			ObjectiveCompletedData data = new ObjectiveCompletedData(StageSession, true);
			StageSession.FinishObjective(data);
			ObjectiveCompleted.SafeInvoke(data);
		}

		private IEnumerable<Stage> PrepareStages()
		{
			IEnumerable<Stage> stagesCompleted;
			// Discards the completed stages; ResetGame uses only the first stage of the result.
			return PrepareStages(out stagesCompleted, null);
		}

		private IEnumerable<Stage> PrepareStages(out IEnumerable<Stage> stagesCompleted, Stage startStage)
		{
			Log("PrepareStages", true);
			stagesCompleted = Enumerable.Empty<Stage>();
			if (Debug.isDebugBuild && _stageSource == StageSource.DebugStage)
			{
				// The single debug stage is returned without any completed stages.
				return new[] {_debugStage};
			}

			bool useDebugLibrary = _stageSource == StageSource.DebugLibrary;
			StageLibrary libraryToUse = Debug.isDebugBuild && useDebugLibrary && _debugStageLibrary != null ? _debugStageLibrary : ContentManager.Stages;
			// An endless start stage selects every endless stage; otherwise the tower stages are
			// used.
			List<Stage> stages = (startStage != null && startStage.IsEndlessModeStage) ? libraryToUse.AllStages.Where(s => s.IsEndlessModeStage).ToList() : libraryToUse.TowerStages;
			int tutorialCount = stages.Count(s => s.IsTutorial);

			// A finished tutorial starts after the tutorial stages, which are counted as a block
			// from the front of the list.
			int startIndex = _userStats.HasCompletedTutorial ? tutorialCount : 0;
			// Under an enabled checkpoint mode, a previously built normal stage becomes the start;
			// otherwise an explicit start stage does. When _lastBuiltStage is set but the mode is
			// neither StartOfStage nor StartOfObjective, the start index computed from the
			// tutorial stays.
			if (_lastBuiltStage != null && !_lastBuiltStage.IsTutorial && !_lastBuiltStage.IsEndlessModeStage && _gameConstants.CheckpointMode != CheckpointMode.Disabled)
			{
				if (_gameConstants.CheckpointMode == CheckpointMode.StartOfStage || _gameConstants.CheckpointMode == CheckpointMode.StartOfObjective)
				{
					startIndex = stages.IndexOf(_lastBuiltStage ?? startStage);
				}
			}
			else if (startStage != null)
			{
				startIndex = stages.IndexOf(startStage);
			}

			// Example: stages [Tutorial, A, B, C] with last built B gives start index 2, completed
			// [Tutorial, A] and result [B, C]. A stage that is not found gives −1, which becomes 0
			// with no completed stages.
			if (startIndex > 0)
			{
				stagesCompleted = stages.GetRange(0, startIndex);
			}
			if (startIndex < 0)
			{
				startIndex = 0;
			}

			int amount = stages.Count - startIndex;
			Stage[] result = stages.GetRange(startIndex, amount).ToArray();
			// The debug ignore list wins in debug builds; the settings' ignore list applies only
			// when it is not used.
			if (Debug.isDebugBuild && _debugIgnoredStages.Any())
			{
				result = result.Where(s => !_debugIgnoredStages.Contains(s.Id)).ToArray();
			}
			else if (Settings.HasIgnoredStages)
			{
				result = result.Where(s => !Settings.IgnoredStages.Contains(s.Id)).ToArray();
			}

			return result;
		}

		private void HandleStageCompleted()
		{
			Log("HandleStageCompleted", true);
			// The stage's gift is used when it has a gift id. When the stats already show every
			// stage completed and no stage follows, a fixed gift replaces it. This check runs
			// before UpdateUserProgression records the current stage.
			Gift awardedGift = ActiveStage.GiftId.HasValue() ? ContentManager.Gifts.GetItemById(ActiveStage.GiftId) : null;
			if (UserStats.HasCompletedAllStages() && !Session.HasMoreStages)
			{
				awardedGift = ContentManager.Gifts.GetItemById("MuseumCompletedBeforeGift");
			}

			GiftItem giftBox = GetObject<GiftItem>();
			// The gift box gets its gift and the outro handler only when both the box and a gift
			// exist.
			if (giftBox != null && awardedGift != null)
			{
				giftBox.Setup(awardedGift);
				giftBox.PickupCollected += HandleOutroCompleted;
			}

			StageCompletedData data = new StageCompletedData(Session, giftBox);
			StageCompleted.SafeInvoke(data);
			StageSession.FinishStage(data);

			UpdateUserProgression(true);
		}

		public void PrepareForNextStage()
		{
			Log("PrepareForNextStage", true);
			// Destroys the current stage session and, unless the whole session is completed,
			// creates the next one.
			ResetGame(false);
		}

		private IEnumerator WaitForPassengersToExit(IPassenger[] arrivers)
		{
			_waitingForArrivers = true;

			// Two end-of-frame waits give the arrivers time to begin moving before their positions
			// are checked.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			// A passenger counts as still leaving while its visual exists and it has not passed
			// ±1.1 on its side: a left-side passenger at x = −0.5 still blocks, one at −1.2 does
			// not. A missing platform is reported and treated as done.
			Func<IPassenger, bool> condition = p =>
			{
				if (p.Visual.IsDestroyed)
				{
					return false;
				}
				
				if (p.Platform == null)
				{
					Exception ex = new Exception(string.Format("Passenger {0} with visual {1} had a null platform when waiting for unload.", p, p.Visual));
					_analyticsManager.ReportException(ex);
					return false;
				}

				if (p.Platform.IsLeftSide)
				{
					return p.XPosition > -1.1f;
				}

				return p.XPosition < 1.1f;
			};
			while (arrivers.Any(condition))
			{
				yield return null;
			}

			_waitingForArrivers = false;
		}

		private IEnumerator HandleGameAsync()
		{
			// The lift is created and its dock events are hooked before the objective transition
			// starts.
			SetupCurrentLift();

			IObjectiveSession objectiveSession = StageSession.CurrentObjective;
			Objective objective = objectiveSession.Objective;
			List<ObjectiveItem> requirements = objectiveSession.Requirements;
			int passengerNumber = 1;

			// Wait for transition
			VisualsHandler.RunObjectiveTransition(StageSession, prevObjective => StageSession.DestroyPreviousIfNeeded(prevObjective));

			while (VisualsHandler.IsInTransition)
			{
				yield return null;
			}

			// A revived objective keeps its lift state; other objectives prepare the lift anew.
			if (!StageSession.CurrentObjective.WasRevived)
			{
				ActiveLift.PrepareForNewObjective();
			}

			// Generate requirement targets
			Dictionary<string, int> passengerCounts = new Dictionary<string, int>();
			// Counts passengers spawned per requirement id, starting at zero.
			foreach (ObjectiveItem req in requirements)
			{
				passengerCounts[req.UniqueId] = 0;
			}

			// Start the game
			while (!StageSession.IsRunning)
			{
				yield return null;
			}

			// Pickups run in their own coroutine, started only once the session is running.
			if (ActiveStage.AllowPickups)
			{
				StartCoroutine(HandlePickupsAsync);
			}

			List<ILevel> allLevels = StageSession.CurrentObjective.Levels;
			IPlatform[] allPlatforms = allLevels.SelectMany(l => l.Platforms).ToArray();

			// Both spawn interval bounds are scaled by difficulty before use.
			float minSpawnInterval = objective.PassengerIntervalMin.ApplyDifficulty();
			float maxSpawnInterval = objective.PassengerIntervalMax.ApplyDifficulty();

			StageSession.StartObjective(objectiveSession);
			ObjectiveStarted.SafeInvoke(objectiveSession);

			while (true)
			{
				yield return new WaitForGameRunning(StageSession);

				// Locate spawns
				ObjectiveItem[] remainingReqs = requirements
					.Where(r => (!r.IsFulfilled(objectiveSession.Arrivers) && r.PassengersGenerated < 0) || passengerCounts[r.UniqueId] < r.PassengersGenerated)
					.ToArray();

				ObjectiveItem[] availableSpawns = remainingReqs.Where(r => r.IsAvailable(objectiveSession.ElapsedTime) && objectiveSession.CanSpawnPassenger(r)).ToArray();

				// Falback in case none can be used
				if (!remainingReqs.Any())
				{
					objectiveSession.InstantiationComplete();
					Log("Done generating passengers", true);
					break;
				}

				// If nothing can spawn now, wait until some remaining requirement becomes
				// available by elapsed time, then start over.
				if (!availableSpawns.Any())
				{
					while (remainingReqs.All(r => !r.IsAvailable(objectiveSession.ElapsedTime)))
					{
						yield return null;
					}
					continue;
				}

				if (_isSwappingColors)
				{
					while (_isSwappingColors)
					{
						yield return null;
					}

					continue;
				}

				ObjectiveItem currentRequirement = availableSpawns.GetRandomElement();
				PassengerProfile passengerProfile = PassengerLibrary.PassengerColors.First(c => c.Id == currentRequirement.PassengerColorId);
				// Requirements without a type id use the "Normal" passenger type.
				string selectedTypeId = string.IsNullOrEmpty(currentRequirement.PassengerTypeId) ? "Normal" : currentRequirement.PassengerTypeId;
				PassengerType type = PassengerLibrary.PassengerTypes.First(c => c.Id == selectedTypeId);
				PassengerVisuals visuals = ActiveStage.GetVisualsForType(type.Id);
				// Random placement only considers available platforms on levels where this color
				// is not already present.
				IPlatform[] platforms = allLevels
					.Where(l => !l.HasColorPresent(passengerProfile))
					.SelectMany(l => l.Platforms)
					.Where(p => p.IsAvailable)
					.ToArray();

				// The count rises before placement, so the first passenger (count 1) uses
				// FixedPassengerPlacements[0]. With two fixed placements, passengers 1 and 2 use
				// them and the third is placed at random; a placement marked UseForAllPassengers
				// places every passenger.
				passengerCounts[currentRequirement.UniqueId]++;

				int totalForReq = passengerCounts[currentRequirement.UniqueId];
				IPlatform platformOfChoice;
				PassengerPlatformPlacement globalPlacement = currentRequirement.FixedPassengerPlacements.FirstOrDefault(f => f.UseForAllPassengers);

				if (globalPlacement != null || (totalForReq <= currentRequirement.FixedPassengerPlacements.Count))
				{
					PassengerPlatformPlacement fixedPlacement = globalPlacement ?? currentRequirement.FixedPassengerPlacements[totalForReq - 1];
					platformOfChoice = allPlatforms.FirstOrDefault(p => p.Level == fixedPlacement.Level && p.IsLeftSide == fixedPlacement.IsLeftSide);
					if (platformOfChoice == null)
					{
						throw new InvalidOperationException($"Could not find a platform on level {fixedPlacement.Level}, {(fixedPlacement.IsLeftSide ? "left" : "right")} side.");
					}
				}
				else
				{
					// With no free platform, the loop waits one real second and tries again.
					if (!platforms.Any())
					{
						_logger.LogWarning("No free platforms available, please overlook the current objective configuration. If this occurs often on this objective, look over the spawn frequency.");
						yield return new WaitForSeconds(1f);
						continue;
					}

					platformOfChoice = platforms.GetRandomElement();
				}

				IPassenger passenger = platformOfChoice.CreatePassenger(passengerProfile, type, visuals, passengerNumber);
				passenger.Died += HandlePassengerDied;
				PassengerSpawned.SafeInvoke(new PassengerSpawnedData(StageSession, passenger, platformOfChoice, passengerNumber));
				passengerNumber++;

				passenger.StartObjective(objectiveSession);
				objectiveSession.PassengerSpawned(passenger);

				// A minimum interval of zero or less ends spawning after this passenger.
				if (minSpawnInterval <= 0f)
				{
					yield break;
				}

				// A session's fixed interval overrides the random value between the
				// difficulty-scaled bounds.
				float interval = StageSession.FixedSpawnInterval ?? UnityEngine.Random.Range(minSpawnInterval, maxSpawnInterval);
				yield return new WaitForGameSeconds(StageSession, interval, () => objectiveSession.HasAnyActivePassenger());
			}
		}

		private IEnumerator HandlePickupsAsync()
		{
			PickupConstants constants = ContentManager.Pickups.Constants;
			IStageSession session = StageSession;

			// Holders for the stage's pickups, ordered from the highest average spawn frequency
			// down; the debug number keys index this same array.
			PickupHolder[] randomizedPickups =
				ContentManager.Pickups
					.Where(p => ActiveStage.AvailablePickups.Contains(p.Id))
					.OrderByDescending(p => p.SpawnFrequency.Average)
					.Select(p => new PickupHolder(p))
					.ToArray();

			// Forced pickups not yet used, queued by spawn time so the earliest comes first.
			Queue<ObjectivePickup> forcedPickups = new Queue<ObjectivePickup>(session.CurrentObjective.Objective.ForcedPickups.Where(op => !_objectivePickupsUsed.Contains(op))
				.OrderBy(op => op.SpawnTime(session.CurrentObjective.Objective)));

			session.PickupHolders = randomizedPickups;
			_currentPickupItems.Clear();
			while (true)
			{
				yield return new WaitForGameSeconds(StageSession, 1f);
				
				// The loop checks once per game second. Forced pickups come first, using their
				// spawn time as the delay; otherwise a random spawnable holder is chosen.
				bool useOnlyTimePickups = false;
				ObjectivePickup objPickup = null;
				PickupHolder chosenPickup;
				IPickup pickup;
				float delay;
				if (forcedPickups.Any())
				{
					objPickup = forcedPickups.Dequeue();
					chosenPickup = new PickupHolder(objPickup.Pickup);
					pickup = objPickup.Pickup;
					delay = objPickup.SpawnTime(session.CurrentObjective.Objective);
					_objectivePickupsUsed.Add(objPickup);
				}
				else
				{
					// Near the end of a timed session only time pickups may spawn: with a 10
					// second threshold and 8 seconds left, only they qualify.
					useOnlyTimePickups = session.HasTimeLimit && session.RemainingTimeInSeconds <= constants.MinSecondsRemainingForTimeSpawn;
					PickupHolder[] spawns = randomizedPickups.Where(s => s.CanSpawn(StageSession, false, useOnlyTimePickups, _spawnedPickups)).ToArray();
					
					if (spawns.Length == 0)
					{
						continue;
					}

					chosenPickup = spawns.GetRandomElement();
					pickup = chosenPickup.Pickup;
					// The delay is drawn between zero and the pickup's spawn frequency span.
					delay = UnityEngine.Random.Range(0, pickup.SpawnFrequency.Span);
				}

				Log("Spawning {0} in {1} seconds.", true, pickup.Id, delay);
				yield return new WaitForGameSeconds(StageSession, delay);
				// Validity is checked again after the delay, with the forced flag set for forced
				// pickups, because the session may have changed meanwhile.
				if (!chosenPickup.CanSpawn(StageSession, objPickup != null, useOnlyTimePickups, _spawnedPickups))
				{
					Log("Aborting spawn of " + pickup.Id + " as it's not valid anymore after the delay.", true);
				}
				else
				{
					yield return CreatePickup(constants, pickup, chosenPickup);
				
					// After a spawn, waits until fewer than the stage's maximum pickups are on
					// screen, then waits the minimum gap between pickups.
					while (_currentPickupItems.Count >= ActiveStage.MaxSimultaneousPickups)
					{
						yield return null;
					}

					yield return new WaitForGameSeconds(StageSession, constants.MinTimeBetweenPickups, constants.MinSecondsRemainingForTimeSpawn);
					objPickup = null;
				}
			}
		}

		private IEnumerator CreatePickup(PickupConstants constants, IPickup pickup, PickupHolder chosenPickup)
		{
			Rect viewBounds = StageSession.GameCamera.CalcViewBounds(StageSession.CurrentObjective.Objective.CameraSizeOffset);

			// Usage is recorded before placement, so a placement that is aborted below still
			// counts as a use.
			if (!_spawnedPickups.ContainsKey(pickup.Id))
			{
				_spawnedPickups.Add(pickup.Id, new PickupUsage(pickup));
			}
			else
			{
				_spawnedPickups[pickup.Id].ConfirmUsage();
			}

			// The spawn band is a fraction of the view height: with view yMin 0, height 10 and
			// limits 0.2 to 0.8, the band is 2 to 8.
			float minLevel = viewBounds.yMin + viewBounds.size.y * constants.SpawnAreaLimits.Min;
			float maxLevel = viewBounds.yMin + viewBounds.size.y * constants.SpawnAreaLimits.Max;
			float liftBottomLevel = viewBounds.center.y - ActiveLift.Bounds.size.y / 2f;
			// When the lift is above its lower view position, the band ends MinDistanceToLift
			// below the lift; otherwise it starts that far above it.
			if (ActiveLift.YPosition > liftBottomLevel)
			{
				maxLevel = ActiveLift.YPosition - constants.MinDistanceToLift;
			}
			else
			{
				minLevel = ActiveLift.YPosition + constants.MinDistanceToLift;
			}

			float pos = UnityEngine.Random.Range(minLevel, maxLevel);

			// If previous exists
			if (_currentPickupItems.Count > 0)
			{
				IPickupItem currentItem = _currentPickupItems.FirstOrDefault();
				if (currentItem != null)
				{
					float newY = pos;
					float height = 0;

					height = currentItem.YPosition;

					// Only the first tracked item is checked. If the new position is closer to it
					// than MinDistanceBetweenPickups it is pushed away: item at 5, gap 2, new
					// position 6 becomes 7. A result outside the band cancels the spawn.
					if (Mathf.Abs(height - pos) < constants.MinDistanceBetweenPickups)
					{
						if (pos > height)
						{
							newY = height + constants.MinDistanceBetweenPickups;
						}
						else
						{
							newY = height - constants.MinDistanceBetweenPickups;
						}
					}

					if (newY < minLevel || newY > maxLevel)
					{
						// Just abort for now.
						yield break;
					}
					
					pos = newY;
				}
			}

			Vector3 position = new Vector3(0f, pos);
			// Pickups spawn at x = 0; their collect and expire events keep _currentPickupItems
			// current.
			IPickupItem pickupItem = GetInterface<IPickupItem>(Instantiate(pickup.Prefab, position, Quaternion.identity).transform);
			pickupItem.PickupCollected += PickupCollected;
			pickupItem.PickupExpired += PickupExpired;
			pickupItem.Setup(pickup);

			_currentPickupItems.Add(pickupItem);
			// A pickup the user has not seen before, outside endless mode, raises NewPickupSpawned
			// once and is recorded as seen.
			if (!_userStats.HasSeenPickup(pickup) && !StageSession.Stage.IsEndlessModeStage)
			{
				NewPickupSpawned.SafeInvoke(pickup);
				_userStats.PickupSeen(pickup);
				SaveUserStats();
			}

			chosenPickup.Spawn(StageSession.ElapsedTime, pickupItem);
		}

		private IEnumerator HandleReviveAsync(ReviveMethod method)
		{
			// Revival waits for the end of the frame; the lift is rebuilt and rehooked only when
			// the revive brought a new lift.
			yield return new WaitForEndOfFrame();

			ReviveData data = new ReviveData(method, StageSession);
			StageSession.Revive(data);
			SessionRevived.SafeInvoke(StageSession);

			if (data.HasNewLift)
			{
				SetupCurrentLift();
			}
		}

		private IEnumerator HandleRestartAsync()
		{
			yield return new WaitForEndOfFrame();

			// Restarts the stage session and its game coroutine after the frame ends; Restart has
			// already stopped the previous coroutines.
			StageSession.Restart();
			StartCoroutine(HandleGameAsync);

			SessionRestarted.SafeInvoke(StageSession);
		}

		private void HandleOutroCompleted(IGift gift, GiftPickupEventData giftPickupEventData)
		{
			// Both branches apply the gift at once; only StageOutroCompleted waits for a positive
			// collect delay.
			if (giftPickupEventData.CollectDelay > 0)
			{
				StageSession.OutroCompleted(gift, giftPickupEventData);
				HandleGift(gift, giftPickupEventData);
				StartCoroutine(MiscExtensions.DelayInvoke(() => StageOutroCompleted.SafeInvoke(new StageOutroCompletedData(Session)), giftPickupEventData.CollectDelay));
			}
			else
			{
				StageSession.OutroCompleted(gift, giftPickupEventData);
				HandleGift(gift, giftPickupEventData);
				StageOutroCompleted.SafeInvoke(new StageOutroCompletedData(Session));
			}
		}

		private void PickupExpired(IPickup pickup)
		{
			// Matches by pickup rather than by item reference.
			IPickupItem pickupItem = _currentPickupItems.FirstOrDefault(i => i.Pickup == pickup);
			if (pickupItem != null)
			{
				_currentPickupItems.Remove(pickupItem);
			}
		}

		private void PickupCollected(IPickup pickup, PickupEventData pickupEventData)
		{
			Log($"Picked up: {pickup}");

			// Only a still-tracked item confirms its pickup, so one collected after expiry or
			// removal has no effect.
			IPickupItem pickupItem = _currentPickupItems.FirstOrDefault(i => i.Pickup == pickup);
			if (pickupItem != null)
			{
				_currentPickupItems.Remove(pickupItem);

				PickupConfirmed.SafeInvoke(pickup, pickupEventData);
				Session.ConfirmPickup(pickup);
			}
		}

		private void HandlePickupCollection(IPickup pickup, PickupEventData eventData)
		{
			// One pickup can apply thrust, a speed change and a type effect together.
			if (pickup.ThrustSeconds > 0)
			{
				HandleThrustPickup(pickup, eventData);
			}
			if (pickup.SpeedChangePercentage != 0)
			{
				HandleSpeedChangePickup(pickup, eventData);
			}

			switch (pickup.Type)
			{
				case PickupType.ColorSwap:
					HandleColorSwapPickup(pickup, eventData);
					break;
				case PickupType.InvertedControls:
					HandleInvertedControlsPickup(pickup, eventData);
					break;
			}
		}

		private void HandleThrustPickup(IPickup pickup, IPickupEventData eventData)
		{
			if (eventData.CollectDelay > 0)
			{
				// The seconds are captured when collected, and the coroutine is stored so
				// ResetObjective can cancel the delayed addition.
				float seconds = pickup.ThrustSeconds;
				_pickupCoroutine = StartCoroutine(MiscExtensions.DelayInvoke(() =>
				{
					StageSession.AddThrustTime(seconds);
				}, eventData.CollectDelay));
			}
			else
			{
				StageSession.AddThrustTime(pickup.ThrustSeconds);
			}
		}

		private void HandleInvertedControlsPickup(IPickup pickup, IPickupEventData eventData)
		{
			if (eventData.CollectDelay > 0)
			{
				throw new NotImplementedException();
			}
			// Restarting the coroutine makes a new pickup replace the remaining duration instead
			// of stacking it.
			StopCoroutine<float>(InvertControlsAsync);
			StartCoroutine<float>(InvertControlsAsync, pickup.ActiveDuration);
		}

		private void HandleColorSwapPickup(IPickup pickup, IPickupEventData eventData)
		{
			if (eventData.CollectDelay > 0)
			{
				throw new NotImplementedException();
			}
			StopCoroutine(SwapPlatformColorsAsync);
			StartCoroutine(SwapPlatformColorsAsync);
		}

		private void HandleSpeedChangePickup(IPickup pickup, IPickupEventData eventData)
		{
			if (eventData.CollectDelay > 0)
			{
				throw new NotImplementedException();
			}
			StageSession.HandleSpeedChange(pickup);
		}
		#endregion
		#region Gameplay
		private void SetupCurrentLift()
		{
			// A stage with a forced lift replaces the user's current lift and saves the profile
			// before the lift is created.
			if (ActiveStage.HasForcedLift && CurrentLiftProfile.Id != ActiveStage.ForcedLiftId)
			{
				Debug.LogWarning("Updating current stage lift as it was not the correct one.");
				SetCurrentLift(ContentManager.Lifts.GetItemById(ActiveStage.ForcedLiftId), true);
			}
			
			StageSession.CreateLift(StageSession.CurrentObjective);

			// Unsubscribing first keeps a reused lift from receiving each handler twice; removing
			// a handler that is not attached does nothing.
			ActiveLift.Docked -= HandleLiftDocked;
			ActiveLift.Undocked -= HandleLiftUndocked;
			ActiveLift.DockingStarted -= DockingStarted;
			ActiveLift.DockingAborted -= DockingAborted;

			ActiveLift.Docked += HandleLiftDocked;
			ActiveLift.Undocked += HandleLiftUndocked;
			ActiveLift.DockingStarted += DockingStarted;
			ActiveLift.DockingAborted += DockingAborted;
		}

		private void HandlePassengerDied(IPassenger passenger)
		{
			// Deaths outside a running session are ignored.
			if (!StageSession.IsRunning)
				return;
			
			// In endless mode the death costs the passenger's weight: a score of 2 minus a weight
			// of 3 clamps to 0 and ends the game.
			if (StageSession.Stage.IsEndlessModeStage)
			{
				_endlessModeScore -= passenger.Type.Weight;
				if (_endlessModeScore < 0)
				{
					_endlessModeScore = 0;
				}
			}

			StageSession.PassengerDied(passenger);
			PassengerDied.SafeInvoke(passenger);
			if (StageSession.Stage.IsEndlessModeStage && _endlessModeScore <= 0)
			{
				HandleGameOver(FailReason.EndlessModeDeath);
			}
			else if (StageSession.CurrentObjective.Objective.HasLifeLimit && StageSession.CurrentObjective.RemainingLives <= 0)
			{
				HandleGameOver(FailReason.TooManyDead);
			}
		}

		private void HandleGameOver(FailReason reason)
		{
			Log("HandleGameOver", true);
			bool newScore = false;
			// Objectives that the player cannot fail ignore every failure.
			if (!StageSession.CurrentObjective.Objective.PlayerCanFail)
			{
				return;
			}

			if (reason != FailReason.EndlessModeDeath)
			{
				// Ordinary failures still record progression, such as a new highest floor.
				UpdateUserProgression(true);
			}
			else
			{
				// Endless score is elapsed time in milliseconds: 42.5 seconds posts 42500. The
				// personal best is stored in seconds.
				float points = Session.ElapsedTime * 1000;

				if (_leaderboardService.IsAvailable)
				{
					_leaderboardService.PostScore((int)points, null, true);
				}

				if (Session.ElapsedTime > _userStats.HighestEndlessScore)
				{
					newScore = true;
					_userStats.HighestEndlessScore = Session.ElapsedTime;
					SaveUserStats();
				}
			}

			ObjectiveFailedData data = new ObjectiveFailedData(reason, Session, newScore);
			StageSession.ObjectiveFailed(data);
			GameOver.SafeInvoke(data);
		}
		
		private void UpdateUserProgression(bool objectiveIsFinished)
		{
			try
			{
				bool isDirty = false;
				// Floor progress is measured before the stage completion changes anything;
				// tutorial floors never count.
				bool floorProgress = !StageSession.Stage.IsTutorial && StageSession.HighestFloorWithArrivers > RecordFloor;
				// Stage completion unlocks the stage's passengers and variations, records the
				// stage, stamps the session count the first time every stage is done, and posts
				// the score.
				if (StageSession.IsCompleted && objectiveIsFinished)
				{
					StageSession.UnlockedPassengers = _userStats.UnlockPassengers(StageSession.Stage.PassengersToUnlock.ToArray());
					StageSession.UnlockedPassengerVariations = _userStats
						.UnlockPassengerVariations(StageSession.Stage.PassengerVariationsToUnlock.ToArray())
						.Select(v => ContentManager.Passengers.PassengerVisualVariations.First(pv => pv.Id == v)).ToList();

					_userStats.StageCompleted(StageSession.Stage);

					if (_userStats.HasCompletedAllStages())
					{
						if (!_userStats.TowerCompletedSession.HasValue)
						{
							_userStats.TowerCompletedSession = _profile.SessionCount;
						}
					}

					if (_leaderboardService.IsAvailable)
					{
						_leaderboardService.PostScore(_session.Score, null, false);
					}

					isDirty = true;

					if (!StageSession.Stage.IsTutorial && _session.Score > RecordScore && objectiveIsFinished)
					{
						_logger.LogInfo($"New high score detected: {_session.Score}, has leaderboard service available: {_leaderboardService.IsAvailable}");
						_userStats.HighestScore = _session.Score;
					}
				}

				if (floorProgress)
				{
					int floorsWithPassengers = StageSession.HighestFloorWithArrivers;
					Log("Progression changed to {0}", false, floorsWithPassengers);
					isDirty = true;
					_userStats.HighestFloor = floorsWithPassengers;
					_userStats.HasNewRecord = true;
					
					NewHighestFloorAchieved.SafeInvoke();

					// Check if the for this new floor we have a record notification lined up.
					QueuedNotification notification = _showProgressNotifications.GetNotification(floorsWithPassengers);
					if (notification != null && !notification.HasBeenConsumed && !StageSession.Stage.IsEndlessModeStage)
					{
						Pause(false);

						_screenManager.ShowScreen<NewFloorRecordPanel>().Init(notification.TriggerValue);
						_showProgressNotifications.ConsumeQueuedNotification(notification, false, false);
					}
				}

				// Stats are saved and ProgressChanged raised only when something changed.
				if (!isDirty)
				{
					return;
				}

				SaveUserStats();
				ProgressChanged.SafeInvoke(_userStats);
			}
			catch (Exception ex)
			{
				// A failure anywhere in the update is logged and reported instead of being thrown,
				// so the game flow continues.
				_logger.LogError("Something went wrong when changing the user progression: {0}\n{1}", ex.Message, ex.StackTrace);
				
				string errorMessage = string.Format("Something went wrong when changing the user progression. StageSession.IsCompleted = {2}, objectiveIsFinished = {3}, UnlockedPassengers null = {4}." +
				                                    "\nException: {0}\n{1}", ex.Message, ex.StackTrace, StageSession.IsCompleted, objectiveIsFinished, StageSession.UnlockedPassengers == null);
				_analyticsManager.ReportError(errorMessage);
			}
		}
		#endregion
		#region Player Interaction
		public bool TrySaveCheckpoint(Stage stage)
		{
			// The tutorial stage checkpoints at "Gold Mine"; every call returns true.
			if (stage.IsTutorial)
			{
				_userStats.CheckpointStage = "Gold Mine";
				SaveUserStats();
				return true;
			}

			_userStats.CheckpointStage = stage.Id;
			SaveUserStats();
			return true;
		}

		public bool TrySkipObjective(Objective obj)
		{
			// Only charges the skip cost and saves the profile; the skip itself happens through
			// SkipObjective.
			int cost = obj.SkipCost;
			if (!_coinManager.CanAffordCost(cost))
			{
				return false;
			}

			if (!_coinManager.TryConsumeCost(cost, BalanceChangeReason.Purchase))
			{
				return false;
			}

			SaveProfile();
			return true;
		}

		private bool TryUpgradeLift(int speedChange, int capacityChange)
		{
			UserLift currentLift = _profile.CurrentLiftData;

			// An upgrade may reach the maximum level but not exceed it: speed 4 plus 1 with
			// maximum 5 passes.
			if (currentLift.TotalCapacity + capacityChange > _liftConstants.MaxCapacityLevel)
			{
				return false;
			}

			if (currentLift.TotalSpeed + speedChange > _liftConstants.MaxSpeedLevel)
			{
				return false;
			}

			int cost = _liftConstants.GetSpeedUpgradeCost(currentLift, speedChange) + _liftConstants.GetCapacityUpgradeCost(currentLift, capacityChange);
			if (!_coinManager.CanAffordCost(cost))
			{
				return false;
			}

			// The profile is upgraded before charging; if the charge then fails, the opposite
			// upgrade undoes it.
			if (!_profile.TryUpgradeLift(speedChange, capacityChange))
			{
				return false;
			}

			if (!_coinManager.TryConsumeCost(cost, BalanceChangeReason.Purchase))
			{
				// Just in case...
				_profile.TryUpgradeLift(-speedChange, -capacityChange);
				return false;
			}

			SaveProfile();
			
			// A running session receives the upgraded lift data.
			_session?.SetLiftProfile(_profile.CurrentLift, _profile.CurrentLiftData);
			_analyticsManager.ReportLiftUpgrade(currentLift, speedChange, capacityChange, cost);
			
			return true;
		}

		public bool TryShowPrizeWheelOffer(float chanceInPercentage)
		{
			if (!_coinManager.CanAffordCost(ContentManager.GameConstants.SpinWheelCost))
			{
				return false;
			}

			// A percentage chance: 25 passes when Random.value ≤ 0.25, and 100 always passes.
			return UnityEngine.Random.value <= (chanceInPercentage / 100);
		}

		public bool TryShowAdButtonOffer(float chanceInPercentage)
		{
			return UnityEngine.Random.value <= (chanceInPercentage / 100);
		}
		
		public bool TrySpinPriceWheel()
		{
			if (!_coinManager.CanAffordCost(ContentManager.GameConstants.SpinWheelCost))
			{
				return false;
			}

			if (!_coinManager.TryConsumeCost(ContentManager.GameConstants.SpinWheelCost, BalanceChangeReason.WheelSpin))
			{
				return false;
			}

			SaveProfile();
			return true;
		}
		#endregion
		#region Utility
		private void Log(string message, bool debug = true, params object[] args)
		{
			// Messages default to debug level; passing false logs them as info.
			if (debug)
			{
				_logger.LogDebug(message, args);
			}
			else
			{
				_logger.LogInfo(message, args);
			}
		}

		private void DockingStarted(ILift lift, ILevel level)
		{
			LiftDockingStarted.SafeInvoke(lift, level);
		}

		private void DockingAborted(ILift lift, ILevel level)
		{
			LiftDockingAborted.SafeInvoke(lift, level);
		}

		private void ResetGame(bool resetSession, float delay = 0f, Action callback = null, bool isRestart = false)
		{
			Action action = () =>
			{
				// Stops the unloading wait, resets the objective, prepares visuals, and destroys
				// the stage session, in that order.
				StopCoroutine<IPassenger[]>(WaitForPassengersToExit);
				ResetObjective();
				VisualsHandler.PrepareForStageDestroy(StageSession);
				StageSession.Destroy();

				if (resetSession)
				{
					SessionDestroyed.SafeInvoke(_session, isRestart);
					// Quitting forgets the last built stage. Restarting keeps it by checkpoint
					// mode: Disabled forgets both stage and objective, StartOfObjective also
					// remembers the current objective, and other modes keep the stage only.
					if (!isRestart)
					{
						_lastBuiltStage = null;
					}
					else
					{
						switch (_gameConstants.CheckpointMode)
						{
							case CheckpointMode.Disabled:
								_lastBuiltStage = null;
								_lastPlayedObjective = null;
								break;
							case CheckpointMode.StartOfObjective:
								_lastPlayedObjective = _session.CurrentStage.CurrentObjective.Objective;
								break;
						}
					}

					_session = null;

				}
				else if (!_session.IsCompleted)
				{
					CreateNewStageSession();
				}

				// PrepareStages runs after the checkpoint fields change, so visuals reset to the
				// stage the next session will start from.
				VisualsHandler.ResetVisuals(Session, PrepareStages().First());
				callback.SafeInvoke();
			};

			// A zero delay runs the reset at once; any other delay schedules it.
			if (Mathf.Approximately(delay, 0f))
			{
				action();
			}
			else
			{
				Delay(delay, action);
			}
		}

		private void ResetObjective()
		{
			// Iterates a copy, so the list can change while items expire.
			foreach (IPickupItem pickupItem in _currentPickupItems.ToArray())
			{
				pickupItem.Expire();
			}

			if (_pickupCoroutine != null)
			{
				StopCoroutine(_pickupCoroutine);
			}

			// Both game coroutines and a running color swap stop, and the swap flag, input,
			// inverted controls and endless score return to their start values.
			StopCoroutine(HandleGameAsync);
			StopCoroutine(HandlePickupsAsync);
			
			StopCoroutine(SwapPlatformColorsAsync);
			_isSwappingColors = false;
			_currentInput = MoveInput.None;
			_invertControls = false;
			_endlessModeScore = 0;
		}

		private void HandleGift(IGift gift, GiftPickupEventData eventData)
		{
			// A lift gift marked as current becomes the current lift if the profile has it.
			// Completing the tutorial stage through such a gift marks the tutorial done and sets
			// the checkpoint.
			ILiftProfile liftProfile = _profile.CollectGift(gift);
			if (liftProfile != null && gift.SetAsCurrentLift)
			{
				if (_profile.GetLift(liftProfile.Id) != null)
				{
					SetCurrentLift(liftProfile, true);
				}

				if (!_userStats.HasCompletedTutorial && StageSession.IsCompleted && StageSession.Stage.IsTutorial)
				{
					_userStats.HasCompletedTutorial = true;
					TrySaveCheckpoint(StageSession.Stage);
					SaveUserStats();
				}
			}

			GiftClaimed.SafeInvoke(gift, eventData);
			SaveProfile();
			// Doubled gifts report twice the coins: 50 becomes 100.
			int giftValue = gift.AwardedCoins * (eventData.WasDoubled ? 2 : 1);

			_analyticsManager.ReportCoinGiftClaim(giftValue, StageSession.Stage);
		}

		private IEnumerator ResumeAsync()
		{
			// Resuming waits for visual transitions to finish.
			while (VisualsHandler.IsInTransition)
			{
				yield return null;
			}

			StageSession.Resume();
		}

		public void EnsureRemovedFromLists(IPickupItem pickupItem)
		{
			// Matches by pickup, so any tracked item carrying the same pickup is removed.
			IPickupItem item = _currentPickupItems.FirstOrDefault(i => i.Pickup == pickupItem.Pickup);
			if (item != null)
			{
				_currentPickupItems.Remove(item);
			}
		}

		public void CollectGift()
		{
			EndOfLevelGiftCollected.SafeInvoke();
		}

		public void BuildObjective(IStageSession stageSession, IObjectiveSession session, bool isPending)
		{
			Stage stage = stageSession.Stage;
			Objective objective = session.Objective;
			float height = ContentManager.Stages.Constants.LevelHeight;
			StageVisuals visuals = stage.Visuals;
			string objectiveId = objective.Id;
			// Only the stage's last objective can receive special top platforms.
			bool isLastObjective = stage.Objectives.Last() == objective;

			// Create objective root
			Transform root = new GameObject(objective.Id).transform;
			root.parent = VisualsHandler.LevelParent;
			session.RootObject = root;

			IObjectiveSession prevObjective = stageSession.GetPreviousObjective(session);
			if (prevObjective != null)
			{
				// A new objective sits above the previous one: 5 floors of height 2 plus an offset
				// of 10 places it at 20, unless the previous objective uses fixed movement.
				float bounds = prevObjective.HasFixedMovement ? prevObjective.Objective.FixedTransitionMovement : prevObjective.Objective.NumberOfFloors * height;
				bounds += prevObjective.RootObjectOffset;
				root.Translate(0f, bounds, 0f);
			}
			VisualsHandler.BuildStageVisuals(session, stageSession.Stage);

			NeutralPlatformColor neutralColor = new NeutralPlatformColor();

			int debugLevel = ContentManager.Stages.GetLevelBaseNumber(stage, objective);
			float normalizedHeight = _gameBounds.yMin + objective.BaseLevelOffset;
			
			// Hide every platform visual that is not hidden already.
			List<PlatformVisual> allPlatformVisuals = GetObjects<PlatformVisual>();
			foreach (PlatformVisual platformVisual in allPlatformVisuals)
			{
				platformVisual.Hide();
			}
			
			for (int floor = 1; floor <= objective.NumberOfFloors; floor++)
			{
				// Floor positions start at the bottom of the game bounds plus the objective
				// offset: yMin −4, offset 1 and height 2 put floor 3 at 1.
				Vector3 pos = new Vector3(0f, normalizedHeight + height * (floor - 1));
				// The left level is the prefab turned 180 degrees about Y; the right one keeps its
				// rotation.
				Quaternion rotation = Quaternion.Euler(0f, 180f, 0f);

				GameObject levelLeft = Instantiate(_levelPrefab, pos, rotation, root);
				GameObject levelRight = Instantiate(_levelPrefab, pos, Quaternion.identity, root);
				bool isTopLevel = isLastObjective && floor == objective.NumberOfFloors;

				// Local positions are set after parenting, so floors sit relative to the objective
				// root.
				levelRight.transform.localPosition = pos;
				levelLeft.transform.localPosition = pos;

				int debugNumber = debugLevel + floor;
				List<GameObject> targetObject = isTopLevel && visuals.SpecialPlatforms.Any() ? visuals.SpecialPlatforms : visuals.NormalPlatforms;
				bool isGenericTarget = targetObject.Any();

				PlatformVisual existingRightPlatformVisual = allPlatformVisuals.FirstOrDefault(p => p.IsPlatform(stage.Id, objectiveId, floor, false));
				// An error is logged only when no matching visual exists and there are no generic
				// prefabs to fall back on.
				if (existingRightPlatformVisual == null && !isGenericTarget)
				{
					_logger.LogError("Failed to locate platform on level {0}, right side", floor);
				}

				IPlatformVisual rightPlatformVisual = GetInterface<IPlatformVisual>((existingRightPlatformVisual != null ? existingRightPlatformVisual.gameObject : Instantiate(targetObject.GetRandomElement())).transform, true);

				
				PlatformVisual existingLeftPlatformVisual = allPlatformVisuals.FirstOrDefault(p => p.IsPlatform(stage.Id, objectiveId, floor, true));
				if (existingLeftPlatformVisual == null && !isGenericTarget)
				{
					_logger.LogError("Failed to locate platform on level {0}, left side", floor);
				}

				IPlatformVisual leftPlatformVisual = GetInterface<IPlatformVisual>((existingLeftPlatformVisual != null ? existingLeftPlatformVisual.gameObject : Instantiate(targetObject.GetRandomElement())).transform, true);

				Platform platformL = levelLeft.GetComponent<Platform>();
				Platform platformR = levelRight.GetComponent<Platform>();

				// The left platform gets side sign 1 and the right −1, both at half the camera's
				// default width.
				platformL.Setup(stageSession, neutralColor, leftPlatformVisual, 1, floor, debugNumber, _gameCamera.DefaultWidth / 2f);
				platformR.Setup(stageSession, neutralColor, rightPlatformVisual, -1, floor, debugNumber, _gameCamera.DefaultWidth / 2f);

				session.CreateLevel(platformL, platformR, debugNumber);
			}

			SetPlatformColors(session, stage, isPending, neutralColor);

			VisualsHandler.SetupBuiltObjective(session, isPending);

			// PrepareStages uses this stage as its checkpoint.
			_lastBuiltStage = stage;
		}

		private void SetPlatformColors(IObjectiveSession session, Stage stage, bool isPending, NeutralPlatformColor neutral, bool autoActivateColor = false)
		{
			List<ILevel> levels = session.Levels;
			Objective objective = session.Objective;

			// Total platforms to color across requirements, used to detect when every candidate
			// must be used.
			int totalPassengers = session.Requirements.Sum(r => r.PlatformsGenerated);

			// Find spawn platforms
			int colorIndex = 0;
			// Requirements needing the most platforms are placed first, while more neutral
			// platforms remain.
			foreach (ObjectiveItem objectiveItem in session.Requirements.OrderByDescending(r => r.PlatformsGenerated))
			{
				PassengerProfile ruleColor = PassengerLibrary.PassengerColors.First(c => c.Id == objectiveItem.PassengerColorId);
				for (int i = 0; i < objectiveItem.PlatformsGenerated; i++)
				{
					// Locate a platform to set up
					IPlatform[] platforms = levels
						.Where(level => !level.HasColorPresent(ruleColor))
						.SelectMany(level => level.Platforms)
						.Where(platform => !platform.IsUnderControls && platform.ColorProfile.IsNeutral)
						.OrderBy(p => p.Level).ToArray();

					if (platforms.Length == 0)
					{
						throw new InvalidOperationException($"The current objective (objective {objective.Id}, {stage.Id}) can not be built as there are not enough platforms to accomodate for the color settings.");
					}

					if (objectiveItem.FixedPlatformPlacements != null && objectiveItem.FixedPlatformPlacements.Count > i)
					{
						PlatformPlacement fixedSetup = objectiveItem.FixedPlatformPlacements[i];
						IPlatform platformOfChoice = platforms.FirstOrDefault(p => p.Level == fixedSetup.Level && p.IsLeftSide == fixedSetup.IsLeftSide);
						if (platformOfChoice == null)
						{
							throw new InvalidOperationException($"Could not find a platform on level {fixedSetup.Level}, {(fixedSetup.IsLeftSide ? "left" : "right")} side.");
						}
						platformOfChoice.SetColor(ruleColor, isPending, autoActivateColor);
					}
					else
					{
						IPlatform platform = platforms.GetRandomElement();
						// When the total demand equals the candidates, the first placement takes
						// the lowest platform: 4 needed with 4 candidates picks the first one.
						if (colorIndex == 0 && totalPassengers == platforms.Length)
						{
							platform = platforms.First();
						}

						platform.SetColor(ruleColor, isPending, autoActivateColor);
					}

					colorIndex++;
				}
			}
		}

		private IEnumerator SwapPlatformColorsAsync()
		{
			_isSwappingColors = true;
			NeutralPlatformColor neutral = new NeutralPlatformColor();

			IObjectiveSession objective = StageSession.CurrentObjective;
			// Platforms are shuffled, faded to neutral over one second, and recolored after a
			// slightly longer wait so every fade has ended.
			objective.ShufflePlatforms(StageSession.Stage.IsEndlessModeStage ? 1 : -1);

			foreach (IPlatform platform in objective.Levels.SelectMany(l => l.Platforms))
			{
				platform.SetToColorWithDelay(neutral, 1f);
			}

			yield return new WaitForSeconds(1f + 0.01f);

			SetPlatformColors(objective, ActiveStage, false, neutral, true);
			
			_isSwappingColors = false;

			// A docked lift is docked again so arrivals at the new colors are processed.
			if (CurrentLift.IsDocked)
			{
				HandleLiftDocked(CurrentLift, CurrentLift.DockedLevel);
			}

			ColorSwapCompleted.SafeInvoke();
		}

		private IEnumerator InvertControlsAsync(float duration)
		{
			_invertControls = true;
			// Game seconds are used, so pausing extends the effect.
			yield return new WaitForGameSeconds(StageSession, duration);
			_invertControls = false;
		}
		#endregion
		#region IGameManager
		public void RequestDownMove()
		{
			// Held keys request a move every frame, so an inversion applies even during a hold.
			_currentInput = _invertControls ? MoveInput.Up : MoveInput.Down;
		}

		public void RequestUpMove()
		{
			_currentInput = _invertControls ? MoveInput.Down : MoveInput.Up;
		}

		public void ResetMove()
		{
			_currentInput = MoveInput.None;
			_actionTime = 0;
		}

		public void StartNextObjective(Stage stage = null)
		{
			// A new session starts when none exists or when an endless stage is requested.
			if (_session == null || (stage != null && stage.IsEndlessModeStage))
			{
				CreateNewValdaroSession(stage);
			}

			Log("Start new objective", true);
			Log("Score is " + _userStats.HighestScore, true);
			// Clears the unloading flag, builds the current objective if needed, prebuilds the
			// pending one as pending, then starts the game coroutine.
			IObjectiveSession currentObjective = StageSession.SetupNextObjective(ActiveStage.PreCreateNextObjective, UserStats);
			_waitingForArrivers = false;

			if (!currentObjective.IsBuilt)
			{
				BuildObjective(StageSession, currentObjective, false);
			}

			if (StageSession.PendingObjective != null && ActiveStage.PreCreateNextObjective)
			{
				BuildObjective(StageSession, StageSession.PendingObjective, true);
			}

			ObjectiveLoaded.SafeInvoke(new ObjectiveLoadedData(Session));
			StartCoroutine(HandleGameAsync);
		}

		public void Pause(bool usePausePanel = true)
		{
			// Listeners learn of the pause before the session pauses.
			Paused.SafeInvoke(new PausedData(StageSession, usePausePanel));
			StageSession.Pause();
		}

		public void UnPause()
		{
			Resume();
			UnPaused.SafeInvoke();
		}

		public void Resume()
		{
			StartCoroutine(ResumeAsync);
		}

		public void PauseCountdown(float time)
		{
			// Freezes the countdown for the given seconds: 3 freezes it for three seconds.
			_isCountdownPaused = true;
			Delay(time, () => _isCountdownPaused = false);
		}

		public bool TryRevive(ReviveMethod method)
		{
			// The revive method must be allowed for the failure reason; the coin method also pays
			// the current revive cost before reviving next frame.
			if (!_session.CanReviveUsingMethod(method, StageSession.CurrentObjective.FailedData.Reason))
			{
				Debug.LogWarning("Trying to revive even though we can't, this should not happen.");
				return false;
			}

			if (method == ReviveMethod.UseCoins)
			{
				if (!_coinManager.TryConsumeCost(_session.CurrentReviveCost, BalanceChangeReason.Purchase))
				{
					return false;
				}
			}

			StartCoroutine(HandleReviveAsync, method);
			return true;
		}

		public void Restart()
		{
			// Objective activity stops now; the session restarts at the end of the frame.
			ResetObjective();

			StartCoroutine(HandleRestartAsync);
		}

		public void ResetToFirstStage(Stage startStage = null)
		{
			Log("ResetToFirstStage", true);
			// Resets as a restart, then starts the next objective once the reset has run.
			ResetGame(true, 0, () => StartNextObjective(startStage), isRestart: true);
		}

		public void ResumeToNextStage()
		{
			Log("ResumeToNextStage", true);
			StartNextObjective();
		}

		public void QuitCurrentGame()
		{
			// Records the stage before the reset destroys the session.
			_lastPlayedStage = StageSession.Stage.Id;
			ResetObjective();
			_gameCamera.SetCameraToLiftSelectorValues();
			Log("QuitCurrentGame", true);
			ResetGame(true);
		}

		public void SendAllLogs(bool forceSend = true)
		{
			ILogPublisher publisher = GetInterface<ILogPublisher>();
			if (publisher == null)
			{
				return;
			}

			foreach (ILogable logable in GetAllInterfaces<ILogable>())
			{
				// A forced send collects every logger; otherwise only loggers set to auto-send on
				// exceptions.
				foreach (ILogContainer container in logable.FetchLogContainers(!forceSend))
				{
					publisher.PublishLogContainer(container);
				}
			}
		}
		#endregion
		#region IProfileService
		public void UpdateSettings(IUserSettings newSettings)
		{
			_settings.Read(newSettings);
			this.WriteData(SettingsFile, _settings, false);
			SettingsChanged.SafeInvoke(_settings);
		}

		public void ResetUserStats()
		{
			Log("Reseting user stats", true);
			// Deletes all user files, reloads defaults, clears coins, drops the session, and wipes
			// PlayerPrefs.
			UserStatsFile.Delete();
			ProfileFile.Delete();
			SettingsFile.Delete();

			this.GetNotificationManager().Reset();

			SetupUserData();

			_coinManager.ClearBalance();
			_session = null;
			PlayerPrefs.DeleteAll();
		}

		public void SetCurrentLift(ILiftProfile newLift, bool saveProfile)
		{
			// Setting the same non-null lift does nothing.
			if (CurrentLiftProfile == newLift && newLift != null)
			{
				return;
			}

			_profile.UpdateLiftProfile(newLift);

			if (saveProfile)
			{
				SaveProfile();
			}

			_session?.SetLiftProfile(newLift, _profile.CurrentLiftData);
		}

		public void SaveProfile()
		{
			this.WriteData(ProfileFile, _profile, UseReleaseSecurity);
		}

		public void SaveUserStats()
		{
			this.WriteData(UserStatsFile, _userStats, UseReleaseSecurity);
		}

		public ILiftProfile GetActualLiftToClaim(IGift gift)
		{
			return _profile.CheckLiftInGift(gift);
		}

		public void SkipTutorial()
		{
			// Marks the tutorial done, unlocks the first stage's passengers, unlocks the second
			// tower stage, completes the first, and equips the first lift from its gift.
			_userStats.HasCompletedTutorial = true;

			_userStats.UnlockPassengers(ContentManager.Stages.First().PassengersToUnlock.ToArray());
			_userStats.UnlockPassengerVariations(ContentManager.Stages.First().PassengerVariationsToUnlock.ToArray());

			_userStats.CheckpointStage = "Gold Mine";

			_userStats.StageUnlocked(ContentManager.Stages.TowerStages[1]);
			_userStats.StageCompleted(ContentManager.Stages.First());

			Gift gift = ContentManager.Gifts.GetItemById(ContentManager.Stages.First().GiftId);
			LiftProfile lift = ContentManager.Lifts.GetItemById(gift.AwardedLiftIds[0]);
			TryUnlockLift(lift);

			if (lift != null)
			{
				SetCurrentLift(lift, true);
			}
			
			SaveUserStats();

			// The three-finger skip at start comes before any stage session exists.
			if (StageSession != null)
				Pause(false);
			_screenManager.ShowPopup<GenericPopup>().Init("RESTART", "Tutorial skipped, please restart the app.");
		}

		public void ResetHasNewFloorRecord()
		{
			_userStats.HasNewRecord = false;
			SaveUserStats();
		}

		public void SkipObjective()
		{
			HandleObjectiveSkipped();
		}

		public void DisableAds()
		{
			_userStats.AdsDisabled = true;
			SaveUserStats();
		}

		public void UpdatePlayButtonPressesStats()
		{
			_userStats.CurrentPlayButtonPresses += 1;
			SaveUserStats();
		}

		public void UpdateRestartStats()
		{
			_userStats.CurrentRestarts += 1;
			SaveUserStats();
		}

		public void ResetRestartStats()
		{
			_userStats.CurrentRestarts = 0;
			SaveUserStats();
		}

		public void ResetPlayButtonPressesStats()
		{
			_userStats.CurrentPlayButtonPresses = 0;
			SaveUserStats();
		}
        
        public void ConfirmCheckpointPopupSeen()
        {
            _userStats.HasSeenCheckpointPopup = true;
            SaveUserStats();
        }

		public void ConfirmGameModesPopupSeen()
		{
			_userStats.HasSeenGameModesPopup = true;
			SaveUserStats();
		}

        public void ConfirmEndlessTutorialPopupSeen()
        {
            _userStats.HasSeenEndlessTutorialPopup = true;
            SaveUserStats();
        }

		public IUserPowerUp GetUserPowerup(IPowerUp powerUp)
		{
			return _profile.GetPowerUp(powerUp);
		}
		
		public IInGamePowerUp ConsumePowerUp(IPowerUp powerUp)
		{
			// Consumes one unit, saves, and activates the power-up in the current objective.
			Profile.TryConsumePowerUp(powerUp, 1);
			SaveProfile();
			return StageSession.CurrentObjective.ActivatePowerUp(powerUp);
		}
		#endregion
		#region Content Management
		public FileInfo GetFilePath(string fileName)
		{
			// Debug data lives in a subfolder: "stats" becomes persistentDataPath/Debug/stats.ld
			// without release security.
			string securitySuffix = UseReleaseSecurity ? "" : "/Debug";
			return new FileInfo(Application.persistentDataPath + securitySuffix + "/" + fileName + ".ld");
		}
		#endregion
		#region Debug
		public bool TryUpgradeLiftSpeed()
		{
			return TryUpgradeLift(1, 0);
		}

		public bool TryUpgradeLiftCapacity()
		{
			return TryUpgradeLift(0, 1);
		}

		public void TriggerHapticFeedback()
		{
			TriggerHapticFeedback(GameManager.CurrentHapticFeedbackTypeType);
		}

		public void TriggerHapticFeedback(iOSHapticFeedback.iOSFeedbackType feedbackType)
		{
			// Feedback fires only when vibration is enabled in settings.
			if (Settings.UseVibro)
			{
				_hapticFeedback.Trigger(feedbackType);
			}
		}

		public bool TryUnlockLift(ILiftProfile profile)
		{
			_logger.LogDebug("Aquiring lift: " + profile.Name);
			// Adds the lift, saves, and returns true.
			Profile.AcquireLift(profile);
			SaveProfile();
			return true;
		}

		public void BuyLiftForMoney(ILiftProfile liftProfile, Action<ILiftProfile, bool> callback)
		{
			_logger.LogDebug("Initiate lift purchase: " + liftProfile.Name);
			// Both outcomes fade from black and hide the loader; only success unlocks the lift.
			_storeService.BuyProduct(liftProfile.ReadableId, purchase =>
			{
				bool success = TryUnlockLift(liftProfile);
				_screenManager.FadeFromBlack(0.3f, null);
				_logger.LogDebug("Lift purchase succeeded: {0}", success);
				callback.SafeInvoke(liftProfile, success);
				_screenManager.HideValdaroLoader(true, 0.3f);
			},
			(product, reason) =>
			{
				_screenManager.FadeFromBlack(0.3f, null);
				_logger.LogError("Lift purchase failed: {0}", reason);
				callback.SafeInvoke(liftProfile, false);
				_screenManager.HideValdaroLoader(true, 0.3f);
			});
		}

		public void UnlockAllLifts()
		{
			_profile.AddAllLifts();
			SaveProfile();
		}

		public void LockAllLifts()
		{
			_profile.ResetLifts();
			SaveProfile();
		}

		public void UnlockPassenger(PassengerSetup passenger)
		{
			_userStats.UnlockPassengers(passenger);
			SaveUserStats();
		}

		public void LockPassenger(PassengerSetup passenger)
		{
			_userStats.LockPassengers(passenger);
			SaveUserStats();
		}

		public void EnableDebug()
		{
			_isDebugEnabled = true;
		}

		public void AddDebugCoins(int coins)
		{
			_coinManager.AddBalance(coins, BalanceChangeReason.DebugCoins);
		}
		#endregion

		#region ILogable
		public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
		{
			// Each logger's container is taken and cleared when it auto-sends or when all are
			// requested.
			if (_logger.AutoSendOnException || !autoConfiguredOnly)
			{
				yield return _logger.GetContainerAndClear();
			}
			if (_generalLogger.AutoSendOnException || !autoConfiguredOnly)
			{
				yield return _generalLogger.GetContainerAndClear();
			}
		}
		#endregion
	}
}
