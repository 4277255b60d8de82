// The "Main" scene: the game's managers, camera, canvas and ValdaroScreenManager as the game's scene holds
// them. Each manager sits on its own GameObject with the serialized values its jobs need; references between
// scene objects are set before the loader fills the rest, so no stray placeholder stands in for them.
// Settings read here: VALDARO_SERVER (the gift-code/token server, default http://127.0.0.1:5057),
// VALDARO_EXTERNAL_LIBS=1 (GameManager loads newer libraries from ExternalLibUrl),
// VALDARO_FORCE_RELEASE_SECURITY=1 (save files encrypted in a development build too),
// VALDARO_BOT=1 (a BotPlayer plays the stages), VALDARO_TEST_LAB_SCENARIO=N (TestLoopHandler runs game-loop scenario N).
using System;
using System.Linq;
using Fox.Helpers;
using Fox.Managers;
using Fox.Services;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.UI;
using Valdaro.Visuals;
using static Valdaro.Host.SceneKit;

namespace Valdaro.Host
{
    internal static partial class Scenes
    {
        // The scene's fixed AES key (32 bytes) and vector (16 bytes), shared by the encrypted save files,
        // user.prefs and the data handler's refresh token.
        private const string EncryptionKey = "RNZAT8Ipo1S3SLJyjARfBWa67//1M/ve+nip3BF6TEk=";
        /// <summary>
        /// Both strings are put into the JSON fills below by plain interpolation, so they may hold
        /// no quote or backslash. EncryptionService, ValdaroAppServices and ValdaroDataHandler each
        /// receive this same pair.
        /// </summary>
        private const string EncryptionVector = "+bbYOAybbu1z3s8iN5MIjA==";

        /// <summary>
        /// This is half the view height in world units, shared by the main, intro and cutscene
        /// cameras. Twice it, 8.65, is the height of GameManager's _gameBounds, and the bounds'
        /// width 4.865747 is about 8.65 × 1080 / 1920, the canvas reference aspect.
        /// </summary>
        private const float OrthographicSize = 4.325f;

        /// <summary>
        /// Builds the scene in three passes. First every root node, then the camera, canvas and
        /// components, each added after the objects its fill refers to exist. Last come the screen
        /// manager and GameManager, whose cross-object references are set with Prepare and Set
        /// before their fills.
        /// </summary>
        private static void BuildMain()
        {
            // Roots are created in this order, which is the order their Awake runs: GameManager reads the
            // save files in its Awake, and GameCamera/NotificationManager read them in theirs.
            var gameManagerGo = Node("GameManager");
            var encryptionGo = Node("EncryptionService");
            var coinGo = Node("CoinManager");
            var soundGo = Node("SoundManager");
            var adsGo = Node("AdsManager");
            var applovinGo = Node("ApplovinManager");
            var tutorialGo = Node("TutorialManager");
            var localNotificationsGo = Node("LocalNotificationsHandler");
            var notificationGo = Node("NotificationManager");
            var leaderboardGo = Node("LeaderboardManager");
            var externalLeaderboardGo = Node("ExternalLeaderboardHandler");
            var logglyGo = Node("LogglyHandler");
            var appServicesGo = Node("AppServices");
            var dataHandlerGo = Node("DataHandler");
            var iapGo = Node("IAPManager");
            var branchGo = Node("BranchService");
            var oneSignalGo = Node("OneSignalService");
            var poolGo = Node("ObjectPoolManager");
            var testLoopGo = Node("TestLoopHandler");
            var eventSystemGo = Node("EventSystem");
            var rig = Node("CameraRig");
            var visualsGo = Node("StageVisuals");
            var liftsGo = Node("Lifts");
            // PlacementDummy gets no component; its transform is handed to the screen manager as
            // _placementDummy.
            var placementDummy = Node("PlacementDummy");
            // The third argument true is given to this node and to every node built under it in
            // BuildCanvas, unlike the world nodes above.
            var canvasGo = Node("Canvas", null, true);

            // Camera rig: GameCamera, on the main camera's own object (its transitions tween the camera's
            // transform to the heights it follows at), moves with the lift; its parent is shifted so the view's
            // bottom edge sits at y 0; the intro camera's rig is destroyed when the intro ends. GameCamera starts
            // at its follow height for the reference four floors (its _verticalOffsetFromLift).
            var gameCameraGo = Node("GameCamera", rig.transform);
            // A z of -10 keeps the camera behind the z = 0 plane it looks at. With
            // OrthographicSize 4.325 the view spans local y 5.65 − 4.325 = 1.325 up to 9.975
            // relative to the rig.
            gameCameraGo.transform.localPosition = new Vector3(0f, 5.65f, -10f);
            // The Camera, MainCamera tag and AudioListener share GameCamera's object. The tag is
            // what lets Camera.main, used by Game.TapWorld, find this camera.
            var cameraGo = gameCameraGo;
            cameraGo.tag = "MainCamera";
            var camera = Add<Camera>(cameraGo);
            camera.orthographicSize = OrthographicSize;
            // The camera starts disabled. It is passed to the screen manager's debug connections
            // as _cameraToEnable and becomes the canvas's worldCamera.
            camera.enabled = false;
            Add<AudioListener>(cameraGo);
            // The intro rig is a child of GameCamera, so it moves with it. It is also handed to
            // the debug connections as _tutorialCamOffsetObject.
            var introRig = Node("IntroCameraRig", gameCameraGo.transform);
            var introCamera = Add<Camera>("IntroCamera", introRig.transform);
            introCamera.orthographicSize = OrthographicSize;
            Add<SpriteRenderer>("IntroPlane", introRig.transform);
            Add<Animator>(gameCameraGo);
            // CameraShake's camTransform points at the GameCamera object, so the shake acts on the
            // same transform GameCamera tweens.
            Add<CameraShake>(gameCameraGo, @"{ ""camTransform"": ""#GameCamera"", ""shakeAmount"": 0.08, ""decreaseFactor"": 1, ""_shakeDuration"": 0.25 }");
            // Kept in a variable because GameManager's _gameCamera is set to it with Set before
            // GameManager's fill runs.
            var gameCamera = Add<GameCamera>(gameCameraGo, @"{
                ""_camera"": ""#GameCamera"",
                ""_introCamera"": ""#GameCamera/IntroCameraRig/IntroCamera"",
                ""_introPlane"": ""#GameCamera/IntroCameraRig/IntroPlane"",
                ""_cameraShake"": ""#GameCamera"",
                ""_animator"": ""#GameCamera"" }");

            // This must run before the screen manager is prepared. The debug connections look up
            // LoaderBackground with Transform.Find, which returns null for a missing child, and
            // the .gameObject access would then throw.
            BuildCanvas(canvasGo, camera);

            // The menu's lift row: LiftSelector puts the lifts under the scroller's own object and the
            // scroller slides that object.
            Add<LiftScroller>(liftsGo, @"{
                ""_speed"": 1, ""_drag"": 0.5, ""_stopSpeedThreshold"": 0.035, ""_scrollRoot"": ""#"",
                ""_highlightMoveTweenSetup"": { ""_duration"": 0.3, ""_ease"": ""OutQuad"" },
                ""_highlightScaleTweenSetup"": { ""_duration"": 0.3, ""_ease"": ""OutBack"", ""_vector3Value"": { ""x"": 1.15, ""y"": 1.15, ""z"": 1.15 } },
                ""_itemSelectionTweenSetup"": { ""_duration"": 0.35, ""_ease"": ""OutQuad"" },
                ""_snappingTweenSetup"": { ""_duration"": 0.25, ""_ease"": ""OutQuad"" } }");

            // BuildStageVisuals creates its child nodes before adding StageVisualsHandler, so the
            // handler's fill can refer to them.
            BuildStageVisuals(visualsGo);

            // The same key and vector constants reach ValdaroAppServices and ValdaroDataHandler
            // further down, so changing a constant changes all three together.
            Add<EncryptionService>(encryptionGo, $@"{{ ""_encryptionKey"": ""{EncryptionKey}"", ""_encryptionVector"": ""{EncryptionVector}"" }}");
            Add<CoinManager>(coinGo);
            BuildSound(soundGo);
            Add<AdsManager>(adsGo);
            Add<ApplovinManager>(applovinGo);
            // TutorialSteps matches its steps to stage objectives by objective id and passenger
            // number. Renumbering the Tutorial stage's objectives therefore means changing these
            // ids as well.
            Add<TutorialManager>(tutorialGo, TutorialSteps);
            Add<LocalNotificationsHandler>(localNotificationsGo, $@"{{ ""_type"": 54, ""_logger"": {Logger("Local notifications")} }}");
            Add<NotificationManager>(notificationGo, $@"{{
                ""_prePermissionRequests"": [ {{ ""_triggerValue"": 1 }}, {{ ""_triggerValue"": 2 }} ],
                ""_logger"": {Logger("Notifications manager")} }}");
            BuildLeaderboards(leaderboardGo);
            Add<ExternalLeaderboardHandler>(externalLeaderboardGo, $@"{{ ""_logger"": {Logger("ExternalLeaderboard")} }}");
            Add<LogglyHandler>(logglyGo, @"{ ""_token"": ""valdaro-loggly-token"" }");
            // Rate and share prompts each get three trigger values, 3, 6, 10 and 3, 8, 15. The
            // language list is SupportedLanguages.
            Add<ValdaroAppServices>(appServicesGo, $@"{{
                ""_rateAppNotifications"": {{ ""_name"": ""rateApp"", ""_notifications"": [ {{ ""_triggerValue"": 3 }}, {{ ""_triggerValue"": 6 }}, {{ ""_triggerValue"": 10 }} ] }},
                ""_shareAppNotifications"": {{ ""_name"": ""shareApp"", ""_notifications"": [ {{ ""_triggerValue"": 3 }}, {{ ""_triggerValue"": 8 }}, {{ ""_triggerValue"": 15 }} ] }},
                ""_encryptionKeys"": ""{EncryptionKey}"", ""_encryptionVector"": ""{EncryptionVector}"",
                ""_supportedLanguages"": {SupportedLanguages},
                ""_logger"": {Logger("AppServices")} }}");
            // The single service host carries the same name as _hostName, "Valdaro", and its URL
            // is Server. VALDARO_SERVER therefore changes where the data handler connects without
            // touching this fill.
            Add<ValdaroDataHandler>(dataHandlerGo, $@"{{
                ""_host"": ""LocalHost"", ""_hostName"": ""Valdaro"",
                ""_serviceHosts"": [ {{ ""_name"": ""Valdaro"", ""_url"": ""{Server}"" }} ],
                ""_encryptionKeys"": ""{EncryptionKey}"", ""_encryptionVector"": ""{EncryptionVector}"",
                ""_autoInitAnonymous"": true, ""_clientId"": ""MobileApp"", ""_clientSecret"": ""valdaro-mobile-secret"", ""_apiRootPath"": ""api"",
                ""_logger"": {Logger("DataHandler")} }}");
            // Products are read from the Content/ProductLibrary path, with ids under the given
            // prefix, and initialization starts on its own (_autoInitialize).
            Add<IAPManager>(iapGo, $@"{{
                ""_productIdPrefix"": ""com.calteren.valdaro."", ""_productLibrary"": ""Content/ProductLibrary"", ""_autoInitialize"": true,
                ""_logger"": {Logger("IAP Manager")} }}");
            // Branch share texts are given as localization terms under "Branch/" rather than
            // literal text, and the default channel is Email.
            Add<BranchService>(branchGo, $@"{{
                ""_defaultConfiguration"": {{ ""_title"": {{ ""mTerm"": ""Branch/Title"" }}, ""_contentDescription"": {{ ""mTerm"": ""Branch/Description"" }},
                    ""_emailSubject"": {{ ""mTerm"": ""Branch/EmailSubject"" }}, ""_emailBody"": {{ ""mTerm"": ""Branch/EmailBody"" }}, ""_channel"": ""Email"" }},
                ""_logger"": {Logger("BranchService")} }}");
            Add<OneSignalService>(oneSignalGo, $@"{{ ""_appId"": ""valdaro-onesignal-app"", ""_logger"": {Logger("Push")} }}");
            // PooledObjects is created before ObjectPoolManager is added, so its _pooledObjectRoot
            // reference has an object to point at.
            Node("PooledObjects", poolGo.transform);
            Add<ObjectPoolManager>(poolGo, @"{ ""_pooledObjectRoot"": ""#PooledObjects"" }");
            // VALDARO_TEST_LAB_SCENARIO=N: the game is started by a Test Lab harness with game-loop scenario N.
            int.TryParse(Environment.GetEnvironmentVariable("VALDARO_TEST_LAB_SCENARIO"), out Firebase.TestLab.TestLabManager.LaunchScenario);
            // The int.TryParse just above leaves LaunchScenario at 0 when the variable is unset or
            // not a whole number. That value is in place before TestLoopHandler is added here.
            Add<TestLoopHandler>(testLoopGo);
            // Game's Tap and Press build their pointer data from EventSystem.current, and TapWorld
            // clears its selection, so this scene needs an EventSystem.
            Add<EventSystem>(eventSystemGo);
            Add<DragThresholdUtil>(eventSystemGo);
            // Only the exact value "1" turns the bot on. The bot gets its own new root object,
            // created after all the roots above.
            if (Setting("VALDARO_BOT"))
                Add<BotPlayer>("BotPlayer", null, @"{ ""_minDistanceForRelease"": 1, ""_minDistanceForReleaseGoingUp"": 1, ""_minElapsedForPanic"": 0.65 }");

            // Prepare attaches the component without filling it (or takes one already there). The
            // Set calls give it references to objects outside the canvas, and the later Add on
            // canvasGo fills the remaining fields.
            var screenManager = Prepare<ValdaroScreenManager>(canvasGo);
            Set(screenManager, "_liftScroller", liftsGo.GetComponent<LiftScroller>());
            Set(screenManager, "_placementDummy", placementDummy.transform);
            // DebugConnections is a nested object, so it is filled field by field with Set and
            // then stored whole in _debugConnections.
            var debugConnections = new ValdaroScreenManager.DebugConnections();
            Set(debugConnections, "_canvasToEnable", canvasGo.GetComponent<Canvas>());
            Set(debugConnections, "_cameraToEnable", camera);
            Set(debugConnections, "_valdaroLoaderObject", canvasGo.transform.Find("LoaderBackground").gameObject);
            Set(debugConnections, "_tutorialCamOffsetObject", introRig);
            Set(screenManager, "_debugConnections", debugConnections);
            // Screen transitions last 0.45 s, about 13.5 of the host's 1/30 s frames. The bare "#"
            // references take the Canvas, CanvasScaler and CanvasGroup that BuildCanvas put on
            // this object.
            Add<ValdaroScreenManager>(canvasGo, @"{
                ""_orientation"": ""Portrait"", ""_frameRate"": 60,
                ""_inTransitionMode"": ""PanelControlled"", ""_outTransitionMode"": ""PanelControlled"",
                ""_enableMultiTouch"": true, ""_screenTransitionInDuration"": 0.45, ""_screenTransitionOutDuration"": 0.45, ""_screenEase"": ""InOutSine"",
                ""_canvas"": ""#"", ""_canvasScaler"": ""#"", ""_canvasGroup"": ""#"",
                ""_fader"": ""#Fader"", ""_statusLabel"": ""#Fader/StatusLabel"", ""_messageOkButton"": ""#Fader/MessageOkButton"",
                ""_loader"": ""#Loader"", ""_screenCacheParent"": ""#ScreenCache"", ""_useFadeInOnStart"": true,
                ""_whiteOnStartOverlay"": ""#WhiteOnStartOverlay"", ""_debugSkipColor"": { ""r"": 1, ""g"": 0.55, ""b"": 0.55, ""a"": 1 },
                ""_loaderBackgroundImage"": ""#LoaderBackground"", ""_loaderBackgroundSpinner"": ""#LoaderBackground/Spinner"",
                ""_buttonAnimationCurve"": { ""keys"": [ { ""time"": 0, ""value"": 0 }, { ""time"": 0.6, ""value"": 1.15 }, { ""time"": 1, ""value"": 1 } ] } }");
            // The scene has no start screen or debug panel: AddStartScreen picks the first screen.
            Clear(screenManager, "_startScreen");
            Clear(screenManager, "_debugPanel");

            // This uses the same prepare-then-fill pattern as the screen manager: _gameCamera is
            // set to the GameCamera built above before the fill runs.
            var gameManager = Prepare<GameManager>(gameManagerGo);
            Set(gameManager, "_gameCamera", gameCamera);
            // iOSHapticFeedback is added first so GameManager's "_hapticFeedback": "#" has a
            // component on this object to refer to.
            Add<iOSHapticFeedback>(gameManagerGo);
            // The bounds are centred on x 0, with x = -2.4328735 being minus half the width, and
            // run from y 0 to 8.65. Setting and Json turn the two environment switches into JSON
            // booleans. Only these two loggers send automatically on an exception.
            Add<GameManager>(gameManagerGo, $@"{{
                ""_stageSource"": ""Default"",
                ""_debugStageLibrary"": ""Content/StageLibrary"",
                ""_gameBounds"": {{ ""x"": -2.4328735, ""y"": 0, ""width"": 4.865747, ""height"": 8.65 }},
                ""_levelPrefab"": ""Prefabs/Level"",
                ""_showProgressNotifications"": {{ ""_name"": ""floorRecords"", ""_notifications"": [ {{ ""_triggerValue"": 10 }}, {{ ""_triggerValue"": 25 }}, {{ ""_triggerValue"": 50 }}, {{ ""_triggerValue"": 75 }}, {{ ""_triggerValue"": 100 }} ] }},
                ""_hapticFeedback"": ""#"",
                ""_showDebugLogs"": true,
                ""_forceReleaseSecurity"": {Json(Setting("VALDARO_FORCE_RELEASE_SECURITY"))},
                ""_loadExternalLibraries"": {Json(Setting("VALDARO_EXTERNAL_LIBS"))},
                ""_tutorialLift"": """",
                ""_logger"": {Logger("GameManager", true)},
                ""_generalLogger"": {Logger("General", true)} }}");
        }

        /// <summary>The UI canvas (a camera canvas on the game camera) with the screen manager's own objects:
        /// the screen cache, the start overlay, the loader, and the fader with its status text and OK
        /// button. Screens and popups are put on the canvas itself when shown.</summary>
        private static void BuildCanvas(GameObject canvasGo, Camera camera)
        {
            // The canvas uses ScreenSpaceCamera with the main game camera. The screen manager's
            // _canvas, _canvasScaler and _canvasGroup read the components added here.
            var canvas = Add<Canvas>(canvasGo, @"{ ""renderMode"": ""ScreenSpaceCamera"" }");
            canvas.worldCamera = camera;
            Add<CanvasScaler>(canvasGo, @"{ ""referenceResolution"": { ""x"": 1080, ""y"": 1920 }, ""matchWidthOrHeight"": 1 }");
            Add<CanvasGroup>(canvasGo);
            // The GraphicRaycaster lets the event system hit UI on this canvas; Game.Visible
            // treats anything under a disabled Canvas as neither shown nor tappable.
            Add<GraphicRaycaster>(canvasGo);
            ((RectTransform)canvasGo.transform).sizeDelta = new Vector2(1080f, 1920f);

            // LoaderBackground and its Spinner start fully transparent (alpha 0). Both go to the
            // screen manager as its loader background image and spinner.
            var loaderBackground = Node("LoaderBackground", canvasGo.transform, true);
            Add<Image>(loaderBackground, @"{ ""color"": { ""r"": 0, ""g"": 0, ""b"": 0, ""a"": 0 } }");
            Add<Image>(Node("Spinner", loaderBackground.transform, true), @"{ ""color"": { ""r"": 1, ""g"": 1, ""b"": 1, ""a"": 0 } }");
            Node("ScreenCache", canvasGo.transform, true);
            // This is the opaque white _whiteOnStartOverlay, used together with _useFadeInOnStart.
            Add<Image>(Node("WhiteOnStartOverlay", canvasGo.transform, true), @"{ ""color"": { ""r"": 1, ""g"": 1, ""b"": 1, ""a"": 1 } }");
            Add<Image>(Node("Loader", canvasGo.transform, true));
            // The fader is created after the other children, so by Unity's sibling order it draws
            // over the loader, the cache and the white overlay.
            var fader = Node("Fader", canvasGo.transform, true);
            Add<Image>(fader, @"{ ""color"": { ""r"": 0, ""g"": 0, ""b"": 0, ""a"": 1 } }");
            // The fader gets its own CanvasGroup, separate from the canvas's.
            Add<CanvasGroup>(fader);
            // The status label and OK button are children of the fader, referred to as
            // "#Fader/StatusLabel" and "#Fader/MessageOkButton", so they deactivate whenever the
            // fader does.
            Add<TextMeshProUGUI>(Node("StatusLabel", fader.transform, true));
            var ok = Node("MessageOkButton", fader.transform, true);
            // The Image gives the Button a graphic that raycasts can hit.
            Add<Image>(ok);
            Add<Button>(ok);
        }

        /// <summary>Stage visuals: the level parent the objectives are built under, the animation root that
        /// scrolls between objectives with the stage backgrounds under it, and the best-floor marker.</summary>
        private static void BuildStageVisuals(GameObject visualsGo)
        {
            // LevelParent, AnimationRoot and its StageVisualsRoot child are plain nodes; the
            // handler's fill refers to them by these paths.
            Node("LevelParent", visualsGo.transform);
            var animationRoot = Node("AnimationRoot", visualsGo.transform);
            Node("StageVisualsRoot", animationRoot.transform);
            var indicator = Node("TopFloorIndicator", visualsGo.transform);
            // The label uses world-space TextMeshPro rather than the UI variant, since the
            // indicator lives in the stage, outside the canvas.
            Add<TextMeshPro>(Node("RecordLabel", indicator.transform), @"{ ""text"": ""BEST"" }");
            Add<LineRenderer>(Node("RecordLine", indicator.transform));
            Add<ParticleSystem>(Node("TopFloorFX", visualsGo.transform));
            Add<StageVisualsHandler>(visualsGo, $@"{{
                ""_levelParent"": ""#LevelParent"", ""_animationRoot"": ""#AnimationRoot"", ""_stageVisualsRoot"": ""#AnimationRoot/StageVisualsRoot"",
                ""_topFloorIndicator"": ""#TopFloorIndicator"", ""_topFloorFX"": ""#TopFloorFX"",
                ""_objectiveChangeTween"": {{ ""_duration"": 1.2, ""_ease"": ""InOutSine"" }},
                ""_objectiveChangeLiftTween"": {{ ""_duration"": 0.6, ""_ease"": ""OutBack"" }},
                ""_indicatorTween"": {{ ""_duration"": 0.5, ""_ease"": ""OutQuad"", ""_vibrato"": 6 }},
                ""_logger"": {Logger("StageVisuals")} }}");
        }

        /// <summary>The sound manager's sources (music, stinger, a UI pool and an SFX pool) and its clip
        /// dictionaries, one entry per clip name the game plays.</summary>
        private static void BuildSound(GameObject soundGo)
        {
            // The music source loops; the stinger source has no loop set.
            Add<AudioSource>(Node("Music", soundGo.transform), @"{ ""loop"": true }");
            Add<AudioSource>(Node("Stinger", soundGo.transform));
            // There are two pools of four sources each, Source0 to Source3 under UISources and
            // SFXSources.
            foreach (var pool in new[] { "UISources", "SFXSources" })
            {
                var root = Node(pool, soundGo.transform);
                for (var i = 0; i < 4; i++)
                    Add<AudioSource>(Node("Source" + i, root.transform));
            }
            // Builds a pool's JSON path list: Sources("UISources") gives "#UISources/Source0"
            // through "#UISources/Source3". Its count of four must match the loop above.
            string Sources(string pool) => "[" + string.Join(", ", Enumerable.Range(0, 4).Select(i => $@"""#{pool}/Source{i}""")) + "]";
            // Each name becomes one dictionary entry with volume 1; only the music dictionary
            // passes looping true.
            string Clips(string[] names, bool looping) => @"{ ""_items"": [" +
                string.Join(", ", names.Select(n => $@"{{ ""_name"": ""{n}"", ""_volume"": 1, ""_looping"": {Json(looping)} }}")) + "] }";
            // Kept in a variable so the clip dictionaries can be read back by reflection below.
            // That reflection needs the private field names exactly; for a renamed field GetField
            // returns null and the loop throws.
            var soundManager = Add<SoundManager>(soundGo, $@"{{
                ""_musicSource"": ""#Music"", ""_stingerSource"": ""#Stinger"",
                ""_sourcePoolUI"": {{ ""_sourceRoot"": ""#UISources"", ""_sources"": {Sources("UISources")} }},
                ""_sourcePoolSFX"": {{ ""_sourceRoot"": ""#SFXSources"", ""_sources"": {Sources("SFXSources")} }},
                ""_clips"": {Clips(ClipNames, false)},
                ""_musicClips"": {Clips(MusicNames, true)},
                ""_stingerClips"": {Clips(StingerNames, false)} }}");
            // Each blank clip carries its entry's name (the stages' environment clips too), so the audio
            // stand-in's record tells the clips apart.
            foreach (var field in new[] { "_clips", "_musicClips", "_stingerClips" })
                foreach (var clip in ((AudioClipDictionary)typeof(SoundManager).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(soundManager)).Items)
                    clip.Clip.name = clip.Name;
            // The ?. check skips stages whose environment clip, or its Clip, is null.
            foreach (var stage in Valdaro.Core.ContentManager.Stages.Where(s => s.EnvironmentClip?.Clip != null))
                stage.EnvironmentClip.Clip.name = stage.EnvironmentClip.Name;
        }

        /// <summary>The leaderboard manager with its two proxy boards (friends always; global in the editor)
        /// and the local player's entry.</summary>
        private static void BuildLeaderboards(GameObject leaderboardGo)
        {
            // There are twelve names, so each board lists twelve players with placements 1 to 12.
            var names = new[] { "Ava", "Noah", "Mia", "Liam", "Zoe", "Leo", "Ivy", "Max", "Ada", "Finn", "Ella", "Otto" };
            // Scores fall in equal integer steps of top / 14. Players(420) steps by 30 from 420
            // down to 90, and Players(98000) by 7000 from 98000 down to 21000.
            string Players(int top) => "[" + string.Join(", ", names.Select((n, i) =>
                $@"{{ ""_name"": ""{n}"", ""_placement"": {i + 1}, ""_score"": {top - i * (top / 14)} }}")) + "]";
            Add<ProxyLeaderboard>(Node("FriendsLeaderboard", leaderboardGo.transform), $@"{{ ""_players"": {Players(420)} }}");
            Add<ProxyLeaderboard>(Node("GlobalLeaderboard", leaderboardGo.transform), $@"{{ ""_players"": {Players(98000)} }}");
            // The local player entry starts at placement 0 with score 0.
            Add<LeaderboardManager>(leaderboardGo, @"{
                ""_localPlayerEntry"": { ""_name"": ""You"", ""_placement"": 0, ""_score"": 0 },
                ""_proxyFriendsLeaderboard"": ""#FriendsLeaderboard"", ""_proxyGlobalLeaderboard"": ""#GlobalLeaderboard"" }");
        }

        /// <summary>Adds the component without filling it, so references can be set before the fill gives
        /// the rest placeholders.</summary>
        private static T Prepare<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();

        /// <summary>Empties a reference the scene leaves unset, removing the placeholder the fill gave it.</summary>
        private static void Clear(Component component, string field)
        {
            // Walks from the component's runtime type up through its base types. DeclaredOnly
            // makes GetField see only fields declared on each exact type, so a private field on a
            // base class is found only this way.
            for (var t = component.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
                if (f == null)
                    continue;
                // The check uses UnityEngine.Object's bool conversion, so a null or already
                // destroyed value is skipped. A component placeholder is removed together with its
                // whole GameObject.
                if (f.GetValue(component) is UnityEngine.Object placeholder && placeholder)
                    UnityEngine.Object.DestroyImmediate(placeholder is Component c ? c.gameObject : placeholder);
                // The field is nulled even when it held no placeholder.
                f.SetValue(component, null);
                return;
            }
            // Reached only when no type in the chain declares the field, so a renamed field stops
            // scene building here instead of being ignored.
            throw new MissingFieldException(component.GetType().Name, field);
        }

        /// <summary>
        /// Only the exact string "1" counts; an unset variable, "true" or "yes" all read as off.
        /// </summary>
        private static bool Setting(string name) => Environment.GetEnvironmentVariable(name) == "1";

        /// <summary>
        /// An unset or empty VALDARO_SERVER gives the built-in local default. Any other value has
        /// its trailing slashes trimmed, so a value ending in "/" and one without it give the same
        /// URL.
        /// </summary>
        private static string Server => Environment.GetEnvironmentVariable("VALDARO_SERVER") is string s && s.Length > 0 ? s.TrimEnd('/') : "http://127.0.0.1:5057";

        /// <summary>
        /// JSON needs lowercase true and false, which bool.ToString does not give (it gives
        /// "True").
        /// </summary>
        private static string Json(bool value) => value ? "true" : "false";

        /// <summary>A LogHelper set up for the editor, development and release players (release keeps only
        /// errors), keeping its history so SendAllLogs has something to send.</summary>
        private static string Logger(string tag, bool autoSend = false)
        {
            // Lists every log type; it is used for the editor and development players.
            const string All = "Error, Assert, Warning, Log, Exception, Debug";
            // Env builds one environment entry. Every entry keeps its history and uses the
            // HH:mm:ss time stamp, and autoSend decides whether it sends on an exception.
            string Env(string environment, string filter) =>
                $@"{{ ""_environment"": ""{environment}"", ""_typeFilter"": ""{filter}"", ""_tag"": ""{tag}"", ""_timeStampFormat"": ""HH:mm:ss"", ""_storeHistory"": true, ""_autoSendOnException"": {Json(autoSend)} }}";
            return $@"{{ ""_generalSettings"": {{ ""_logColor"": {{ ""r"": 1, ""g"": 1, ""b"": 1, ""a"": 1 }} }},
                ""_environmentSettings"": [ {Env("Editor", All)}, {Env("DebugPlayer", All)}, {Env("ReleasePlayer", "Error, Assert, Exception")} ] }}";
        }

        /// <summary>
        /// There is a single language, English with code "en".
        /// </summary>
        private const string SupportedLanguages = @"[ { ""_name"": ""English"", ""_code"": ""en"" } ]";

        /// <summary>The tutorial's steps, matched to the "Tutorial" stage's objectives by objective id and
        /// passenger number: the first passenger greets as it reaches the lift, the intro camera gives way
        /// and the first popup explains the controls (closing it makes the HUD ready for input); once it
        /// rides, its destination is highlighted; each later objective opens with its own popup when its
        /// first passenger reaches the lift.</summary>
        private const string TutorialSteps = @"{ ""_infoSteps"": [
            { ""_name"": ""Greeting"", ""_objectiveId"": ""1"", ""_passengerNumber"": 1, ""_state"": ""ReachedLift"",
              ""_triggers"": [ { ""_trigger"": ""InTutorial"", ""_type"": ""Int"", ""_value"": 1, ""_delay"": 0 } ],
              ""_tutorialEventTypes"": [ { ""_type"": ""PlayHelloSound"", ""_delay"": 0.2 }, { ""_type"": ""DisableIntroCam"", ""_delay"": 0.5 },
                                         { ""_type"": ""ShowTutorialPopup"", ""_delay"": 1.0 } ] },
            { ""_name"": ""Destination"", ""_objectiveId"": ""1"", ""_passengerNumber"": 1, ""_state"": ""RidingLift"",
              ""_triggers"": [], ""_tutorialEventTypes"": [ { ""_type"": ""HighlightPlatform"", ""_delay"": 0 } ] },
            { ""_name"": ""Colours"", ""_objectiveId"": ""2"", ""_passengerNumber"": 1, ""_state"": ""ReachedLift"",
              ""_triggers"": [], ""_tutorialEventTypes"": [ { ""_type"": ""ShowTutorialPopup"", ""_delay"": 0.5 } ] },
            { ""_name"": ""Patience"", ""_objectiveId"": ""3"", ""_passengerNumber"": 1, ""_state"": ""ReachedLift"",
              ""_triggers"": [], ""_tutorialEventTypes"": [ { ""_type"": ""ShowTutorialPopup"", ""_delay"": 0.5 } ] } ] }";

        /// <summary>
        /// The music entries are built with looping true.
        /// </summary>
        private static readonly string[] MusicNames = { "MainMenuTheme", "Tutorial", "InGameTwo", "InGameThree", "LabLoop", "CutSceneFinal" };

        /// <summary>
        /// The stinger entries are built non-looping, for the single Stinger source.
        /// </summary>
        private static readonly string[] StingerNames = { "TutorialIntro", "GameOver", "GameOverMenu", "StageCompleteProgressToGift", "TowerReveal" };

        /// <summary>
        /// Each name becomes a non-looping entry whose blank clip is then renamed to it, so the
        /// audio record shows which names played.
        /// </summary>
        private static readonly string[] ClipNames =
        {
            "Alert", "ArcadeArrive", "ArcadeIdle", "ArcadeThrust", "Arrive", "ArrowDownPress", "ArrowRelease",
            "ArrowUpPress", "ButtonBackTap", "ButtonTap", "CarparkCarRampDrive", "CarparkEnvironment", "Celebration",
            "CelebrationDance", "CelebrationJump", "Checkpoint", "CheckpointSave", "ClappingMultiple", "CoinCountUp",
            "CoinCountUpDouble", "CoinCountUpEnd", "CoinCountUpSingle", "CoinStoreOpen", "CounterUp", "CounterUpEnd",
            "CupcakeArrive", "CupcakeIdle", "CupcakeThrust", "DailyGiftClaim", "DailyGiftOpen", "DeliveryAppear1",
            "DeliveryDeadLifties", "DeliveryTap1", "Drive", "Explode", "Explode1", "Explode2", "Explode3",
            "GiftClaim", "GiftCollect", "GiftOpen_PopsSingles1", "GiftOpen_PopsSingles2", "GiftOpen_PopsSingles3",
            "GiftReveal", "GiftRotating", "GoldMineEnvironment", "Idle", "LifeHeartBeat", "LiftSelectorCapacity",
            "LiftSelectorSpeed", "LiftSelectorSwipe", "LiftTransitionLiftAttributesIn", "LiftTransitionLiftsIn",
            "LiftTransitionPlayIn", "MainMenuIconsAppear", "MainMenuPlay", "MallEnvironment",
            "ObjectiveCompleteBadgeAppear", "ObjectiveCompleteLastBadgeAppear", "ObjectivePopUpHeartAppear1",
            "ObjectivePopUpHeartAppear2", "ObjectivePopUpHeartAppear3", "ObjectivePopUpValdaroAppear1",
            "ObjectivePopUpValdaroAppear2", "ObjectivePopUpValdaroAppear3", "ObjectivePopUpValdaroAppear4",
            "ObjectivePopUpValdaroAppear5", "ObjectivePopUpValdaroAppear6", "ObjectiveRewind", "PassengerDropOff_1",
            "PassengerDropOff_2", "PassengerDropOff_2Complete", "PassengerDropOff_3", "PassengerDropOff_3Complete",
            "PassengerDropOff_4", "PassengerDropOff_4Complete", "PassengerTimerExpiry",
            "PassengerUnlockCharacterAppear", "PassengerUnlockHeadingAppear", "PauseQuit", "PickUpBombActive",
            "PickUpBombAppear", "PickUpBombDisappear", "PickUpCoinAppear", "PickUpCoinDisappear", "PickUpCoinTrail",
            "PickUpColorSwapActive", "PickUpColorSwapAppear", "PickUpColorSwapDisappear", "PickUpHeartAppear",
            "PickUpHeartDisappear", "PickUpHeartTrail", "PickUpLightningActive", "PickUpLightningAppear",
            "PickUpLightningCollect", "PickUpLightningEnd", "PickUpReverseActive", "PickUpReverseAppear",
            "PickUpReverseDisappear", "PickUpSnailActive", "PickUpSnailAppear", "PickUpSnailCollect",
            "PickUpSnailEnd", "PickUpWatchAppear", "PickUpWatchDisappear", "PickUpWatchTrail", "PlayOnHeartFill",
            "PlayOptionsSingles1", "PlayOptionsSingles2", "PokerReelBounceBlue", "PokerReelBounceStop1",
            "PokerReelSpin", "PopUpClose", "PopUpOpen", "PowerUpFreezeActivate", "PowerUpFreezeFreeze",
            "PowerUpFreezeUnfreeze", "PrizeWheelPin1", "PrizeWheelPin2", "PrizeWheelPin3", "PrizeWheelPin4",
            "PrizeWheelSnareRoll_Loop", "PrizeWheelStart", "PrizeWheelWin", "RibbonBreak", "RunBellyFlop",
            "RunForwardRoll", "RunHandsUp", "RunJump", "RunKiss", "RunLeft", "RunRight", "RunSkipLeft",
            "RunSkipRight", "ScoreScoreIn", "ScoreScoreOut", "ShareMilestoneFloor", "StageCompleteFireworks",
            "StageCompleteFireworksDull", "StageCompleteGiftOpen", "StageCompleteGiftSpin",
            "StageCompleteScoreCountUp", "StageCompleteScoreCountUpEnd", "StageCompleteScoreCountUpFinalScore",
            "StageCompleteScoreIn", "StageCompleteScoreOut", "StageCompletedHeadingAppear",
            "StageCompletedLiftsAppear", "SubwayEnvironment", "SubwayTrainFast", "SubwayTrainSlow", "ThrustUp",
            "TimerCountUp", "TimerCountdown", "TowerProgress", "TransitionZoomIn", "TransitionZoomOut",
            "TutorialEnvironment", "TutorialPoint", "TutorialUpArrow", "TutorialWave", "UnPauseCountdown",
            "UpgradeCapacity", "UpgradeSpeed", "WalkJump", "WalkLeft", "WalkRight", "WarehouseEnvironment"
        };
    }
}
