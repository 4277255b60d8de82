/*
 * Manages one canvas of full-screen UI panels: it loads or reuses screens and popups by type name,
 * keeps a back-navigation history, animates screens in and out, and drives a shared fader for
 * fade-ins, status messages and a loader. Start sets up the canvas, builds the screen and popup
 * archives from the preloaded lists, then runs Init and InitAsync, waits for IsReady, and calls
 * AddStartScreen. ShowScreen and NavigateBack both end in ShowScreenInternal, which blocks canvas
 * input until the chosen in-transition reaches ScreenShowDone. HideScreen picks an out-transition
 * that ends in ScreenHideDone, which destroys or caches the hidden screen and trims the history.
 * Safe-area layout is recomputed for every screen shown, from the device or editor debug rectangle
 * plus an optional status-bar height derived from DPI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Fox.Extensions;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Fox.UI
{
    public partial class ScreenManager : Singleton<ScreenManager>, IScreenManager
    {
        /// <summary>
        /// Applied in Start, and again after every screen change unless the shown screen sets
        /// OverrideOrientation.
        /// </summary>
        [SerializeField]
        private ScreenOrientation _orientation = ScreenOrientation.AutoRotation;

        /// <summary>
        /// Copied to Application.targetFrameRate in Start; -1 leaves Unity's platform default rate
        /// in place.
        /// </summary>
        [SerializeField]
        private int _frameRate = -1;

        /// <summary>
        /// Used whenever a screen's own InTransitionMode is Inherit.
        /// </summary>
        [SerializeField]
        private ScreenInTransitionMode _inTransitionMode;

        /// <summary>
        /// Used whenever a screen's own OutTransitionMode is Inherit.
        /// </summary>
        [SerializeField]
        private ScreenInTransitionMode _outTransitionMode;

        [SerializeField]
        private bool _enableMultiTouch = false;

        /// <summary>
        /// Length of slide-in tweens, and of the fixed wait before ScreenShowDone in
        /// PanelControlled mode.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_screenAniDuration")]
        private float _screenTransitionInDuration = .45f;

        /// <summary>
        /// Length of slide-out tweens, and of the wait before ScreenHideDone in delayed
        /// (PanelControlled, forward Overlay) hides.
        /// </summary>
        [SerializeField]
        private float _screenTransitionOutDuration = .45f;

        [SerializeField]
        private Ease _screenEase = Ease.InOutSine;

        [SerializeField]
        private Canvas _canvas;

        [SerializeField]
        private CanvasScaler _canvasScaler;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private GameObject _debugPanel;

        /// <summary>
        /// Full-screen overlay whose alpha is tweened for fade-to-black, messages and the loader
        /// backdrop; it is kept as the last sibling so it draws above screens.
        /// </summary>
        [SerializeField]
        private CanvasGroup _fader;

        [SerializeField]
        private TextMeshProUGUI _statusLabel;

        [SerializeField]
        private Button _messageOkButton;

        /// <summary>
        /// Only its GameObject is toggled; when it is also an Image, its alpha is tweened in and
        /// out with the loader.
        /// </summary>
        [SerializeField]
        private UnityEngine.Component _loader;

        [SerializeField]
        private string _screenRootPath = "\\Resources\\UI\\Screens\\";

        [SerializeField]
        private string _popupsRootPath = "\\Resources\\UI\\Screens\\Popups\\";

        [SerializeField]
        private bool _useFadeInOnStart = true;

        [SerializeField]
        private Rect _debugSafeArea;

        [SerializeField]
        private bool _useDebugSafeArea;

        [SerializeField]
        private bool _useStatusBarAsSafeArea;

        [SerializeField]
        private RuntimePlatform _debugPlatform = RuntimePlatform.WindowsEditor;

        [SerializeField]
        private int _debugDPI;

        [SerializeField]
        private bool _forcePhoneScreenInEditor = true;

        /// <summary>
        /// Turned into _screenArchive in Start, keyed by each component's runtime type name, so
        /// ShowScreen reuses these instances instead of loading new ones.
        /// </summary>
        [SerializeField]
        private List<ScreenBase> _preloadedScreens;

        [SerializeField]
        private List<PopupBase> _preloadedPopups;

        /// <summary>
        /// Cached screens are reparented here when hidden; ShowScreenInternal moves them back under
        /// the canvas before showing.
        /// </summary>
        [SerializeField]
        private Transform _screenCacheParent;

        /// <summary>
        /// When non-empty, LoadScreen clones the first prefab of the requested type from this list
        /// instead of loading from Resources.
        /// </summary>
        [SerializeField]
        private List<ScreenBase> _screenContainer;

        /// <summary>
        /// Shown immediately in Start and seeded as the only history entry, before the archives
        /// exist.
        /// </summary>
        [SerializeField]
        private ScreenBase _startScreen;

        [SerializeField]
        private LogHelper _logger = LogHelper.CreateDefaults("ScreenManager", Color.HSVToRGB (.72f, .63f, .95f));

        private ScreenBase _currentScreen;

        /// <summary>
        /// Type name to reusable screen instance; filled from _preloadedScreens and by ShowScreen
        /// for screens with SupportsCaching.
        /// </summary>
        private Dictionary<string, ScreenBase> _screenArchive;

        /// <summary>
        /// Type name to reusable popup instance; filled from _preloadedPopups and by ShowPopup for
        /// popups with SupportsCaching.
        /// </summary>
        private Dictionary<string, PopupBase> _popupArchive;

        private RectTransform _canvasTransform;

        private PopupBase _currentPopup;

        /// <summary>
        /// Navigation history, oldest first; the last entry is normally the visible screen, and
        /// NavigateBack walks it backwards.
        /// </summary>
        private readonly List<ScreenBase> _viewList = new List<ScreenBase>();

        /// <summary>
        /// Assembly-qualified type name of the debug panel, resolved again with Type.GetType in
        /// ShowCurrentDebugPanel; null means no debug panel is set.
        /// </summary>
        [SerializeField,HideInInspector]
        private string _currentDebugType;

        /// <summary>
        /// Cached bucket from AndroidScreen; reused only while playing so editor changes to the
        /// debug DPI take effect.
        /// </summary>
        private AndroidScreenSize? _androidSize;

        private iOSScreenSize? _iOSSize;

        /// <summary>
        /// Screen that was current just before the last ShowScreenInternal, read by
        /// WasShowingScreen.
        /// </summary>
        private ScreenBase _previousScreen;

        public event Action<IGUITheme> ThemeChanged;

        public Canvas Canvas
        {
            get
            {
                return _canvas;
            }
        }

        public CanvasGroup CanvasGroup
        {
            get
            {
                return _canvasGroup;
            }
        }

        /// <summary>
        /// Reference resolution of the CanvasScaler, truncated to whole units.
        /// </summary>
        public int NativeHeight
        {
            get
            {
                return (int) _canvasScaler.referenceResolution.y;
            }
        }

        public int NativeWidth
        {
            get
            {
                return (int) _canvasScaler.referenceResolution.x;
            }
        }

        /// <summary>
        /// Start polls this once per frame after InitAsync and calls AddStartScreen only once it is
        /// true.
        /// </summary>
        public virtual bool IsReady
        {
            get
            {
                return true;
            }
        }

        public string PopupsRootPath
        {
            get
            {
                return _popupsRootPath;
            }
        }

        public string ScreenRootPath
        {
            get
            {
                return _screenRootPath;
            }
        }

        public GameObject DebugPanel
        {
            get
            {
                return _debugPanel;
            }
            set
            {
                _debugPanel = value;
            }
        }

        /// <summary>
        /// Returns null here; Start shows the serialized _startScreen, not this property.
        /// </summary>
        public virtual ScreenBase StartScreen
        {
            get
            {
                return null;
            }
        }

        public virtual IGUITheme CurrentTheme { get; }

        /// <summary>
        /// Mirrors the search in NavigateBack, so it is true exactly when NavigateBack would find a
        /// screen to return to.
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                if (_viewList.Count < 2)
                {
                    return false;
                }
                // Latest history entry other than the current screen that accepts being returned
                // to.
                return _viewList.LastOrDefault(s => s != _currentScreen && s.SupportsGoingBackTo) != null;
            }
        }

        public bool HasDebugPanel => _currentDebugType != null;

        public bool UseDebugSafeArea
        {
            get
            {
                return _useDebugSafeArea;
            }
            set
            {
                _useDebugSafeArea = value;
            }
        }

        public Rect DebugSafeArea
        {
            get
            {
                return _debugSafeArea;
            }
            set
            {
                _debugSafeArea = value;
            }
        }

        public ScreenBase CurrentScreen
        {
            get
            {
                return _currentScreen;
            }
        }

        public ScreenBaseOverride CurrentScreenOverride
        {
            get
            {
                return _currentScreen as ScreenBaseOverride;
            }
        }
        public ScreenBaseOverride CurrentScreenOverridePopup
        {
            get
            {
                return _currentPopup;
            }
        }

        /// <summary>
        /// Width used to place screens off to the side: canvas units in ScreenSpaceCamera mode,
        /// pixels otherwise, matching the localPosition versus position choice in
        /// PrepareDefaultTransition.
        /// </summary>
        private float ScreenWidth
        {
            get
            {
                var mode = _canvas.renderMode;
                if (mode == RenderMode.ScreenSpaceCamera)
                {
                    return _canvasTransform.sizeDelta.x;
                }
                return Screen.width;
            }
        }

        protected virtual bool EnableMultiTouch
        {
            get
            {
                return _enableMultiTouch;
            }
        }

        /// <summary>
        /// Picks the last bucket, in the order GetEnumValues yields, whose description threshold
        /// the DPI reaches; in declared order a 300 DPI device passes 160 and 240 but not 320,
        /// giving HDPI (2).
        /// </summary>
        private AndroidScreenSize AndroidScreen
        {
            get
            {
                if (_androidSize.HasValue && Application.isPlaying)
                {
                    return _androidSize.Value;
                }
                // In the editor a positive _debugDPI replaces the reported DPI; Screen.dpi is 0
                // when the platform cannot report it, which leaves the MDPI default.
                var dpi = Application.isEditor && _debugDPI > 0 ? _debugDPI : Screen.dpi;

                _androidSize = AndroidScreenSize.MDPI;

                // Each description starts with its threshold number, so splitting on a space and
                // parsing the first token yields it.
                foreach (var size in FoxUtilities.GetEnumValues<AndroidScreenSize>())
                {
                    var sizeDpiString = size.GetDescription().Split(' ');
                    var sizeDpi = int.Parse(sizeDpiString.First());
                    if (dpi >= sizeDpi)
                    {
                        _androidSize = size;
                    }
                }

                return _androidSize.Value;
            }
        }

        /// <summary>
        /// Same threshold scan as AndroidScreen; a 326 DPI device passes 1 and 300 but not 400,
        /// giving TwoX (2).
        /// </summary>
        private iOSScreenSize iOSScreen
        {
            get
            {
                if (_iOSSize.HasValue && Application.isPlaying)
                {
                    return _iOSSize.Value;
                }
                var dpi = Application.isEditor && _debugDPI > 0 ? _debugDPI : Screen.dpi;

                _iOSSize = iOSScreenSize.OneX;

                foreach (var size in FoxUtilities.GetEnumValues<iOSScreenSize>())
                {
                    var sizeDpiString = size.GetDescription().Split(' ');
                    var sizeDpi = int.Parse(sizeDpiString.First());
                    if (dpi >= sizeDpi)
                    {
                        _iOSSize = size;
                    }
                }

                return _iOSSize.Value;
            }
        }

        /// <summary>
        /// Status-bar height in pixels to subtract from the safe area: the platform's base height
        /// times its DPI bucket, e.g. Android HDPI gives 24 × 2 = 48.
        /// </summary>
        private float StatusBarSafeSize
        {
            get
            {
                // Returns 0 when the option is off, or when the safe area is already shorter than
                // the screen, so a reported inset is not reduced a second time.
                if (!_useStatusBarAsSafeArea ||
                    SafeArea.height < ScreenHeight)
                {
                    return 0;
                }
                var iScale = 0;
                var iHeight = 0;
#pragma warning disable 162
                // The editor simulates the chosen debug platform; any platform other than iPhone
                // or Android leaves the height at 0.
                var rPlatform = Application.isEditor ? _debugPlatform : Application.platform;

                #pragma warning disable 162
                switch (rPlatform)
                {
				    case RuntimePlatform.IPhonePlayer:
                        iHeight = 20;
					    iScale = (int) iOSScreen;
					    break;
                    case RuntimePlatform.Android:
					    iHeight = 24;
					    iScale = (int) AndroidScreen;
					    break;
                }
                #pragma warning restore 162
                #pragma warning restore 162
                return iHeight * iScale;
            }
        }

        /// <summary>
        /// Outside the editor this is the device's Screen.safeArea; in the editor the debug
        /// rectangle replaces it while UseDebugSafeArea is on.
        /// </summary>
        private Rect SafeArea
        {
            get
            {
                if (!Application.isEditor)
                {
                    return Screen.safeArea;
                }
				var safeArea = Screen.safeArea;
                if (Application.isEditor && _useDebugSafeArea)
                {
                    return _debugSafeArea;
                }
                return safeArea;
            }
        }

        private int ScreenHeight
        {
            get
            {
                return Screen.height;
            }
        }

        protected bool ForcePhoneScreenInEditor
        {
            get
            {
                return _forcePhoneScreenInEditor;
            }
        }

        public event Action<IPanelBase, bool> ScreenChanged;

        /// <summary>
        /// Coroutine run by Unity on the first frame; each yield pauses it until the awaited work
        /// completes.
        /// </summary>
        [UsedImplicitly]
        private IEnumerator Start()
        {
            // The start screen is shown before any other setup, so it is visible during the
            // fade-in and InitAsync.
            _currentScreen = _startScreen;
            if (_startScreen != null)
            {
                _viewList.Add(_startScreen);
                SetupSafeArea(_startScreen);
                _startScreen.Show(null, null);
            }

            // Cached here because ScreenWidth reads it in ScreenSpaceCamera mode.
            _canvasTransform = _canvas.GetComponent<RectTransform>();
            if (_loader != null)
            {
                _loader.gameObject.SetActive(false);
            }

            if (_fader != null)
            {
                _fader.transform.SetAsLastSibling();
            }

            if (_statusLabel != null)
            {
                _statusLabel.text = "";
            }

            if (_messageOkButton != null)
            {
                _messageOkButton.gameObject.SetActive(false);
            }

            // Starts fully black, then fades out over 1 second, or with duration 0 when
            // _useFadeInOnStart is off.
            if (_fader != null)
            {
                _fader.alpha = 1;
                FadeFromBlack (_useFadeInOnStart ? 1 : 0);
            }

            if (DebugPanel != null)
            {
                Destroy(DebugPanel);
            }
            // Destroys any debug panel left in the scene, so it appears at runtime only through
            // SetCurrentDebugPanel.
            Application.targetFrameRate = _frameRate;

            Input.multiTouchEnabled = EnableMultiTouch;

            HandleScreenOrientation(_orientation);

            // Keys are runtime type names, the same keys ShowScreen and ShowPopup look up; two
            // preloaded items of one type make ToDictionary throw ArgumentException.
            _screenArchive = _preloadedScreens.ToDictionary(s => s.GetType().Name, s => s);
            _popupArchive = _preloadedPopups.ToDictionary(s => s.GetType().Name, s => s);

            Init();

            // Init runs synchronously first; the coroutine then waits for InitAsync to finish
            // before polling IsReady.
            yield return this.StartCoroutine(InitAsync);

            while (!IsReady)
            {
                yield return new WaitForEndOfFrame();
            }

            // Hook for subclasses to push their first screen once initialization is complete.
            AddStartScreen();

            // Raised again so screens added by AddStartScreen draw beneath the fader.
            if (_fader != null)
            {
                _fader.transform.SetAsLastSibling();
            }

            if (Debug.isDebugBuild && !Application.isEditor)
            {
                _logger.Log($"Reported safe area: {Screen.safeArea}");
            }

            if (Application.isEditor || Application.platform == RuntimePlatform.Android)
            {
                _logger.Log($"Detected screen resolution: {AndroidScreen}");
            }
        }

        /// <summary>
        /// Sizes the screen's SafeAreaParent to the safe area in canvas units and stores the gaps
        /// above and below it on the screen; screens without a SafeAreaParent are left unchanged.
        /// </summary>
        public void SetupSafeArea(ScreenBase screen)
        {
            if (screen.SafeAreaParent == null)
            {
                return;
            }

            var safeZone = SafeArea;
            var screenHeight = ScreenHeight;
            // Divides pixel values by the canvas scale; with a scaleFactor of 1.5, a 1920 px
            // height becomes 1280 canvas units.
            var cvsScale = 1 / Canvas.scaleFactor;
            var fixHeight = StatusBarSafeSize * cvsScale;
            // Example: 1080×1920 screen, full-height safe area, scale 1.5 and a 48 px status bar
            // give fixHeight 32, safe height 1280 − 32 = 1248 and width 720.
            var adjustedSafeHeight = safeZone.height * cvsScale - fixHeight;
            var adjustedSafeWidth = safeZone.width * cvsScale;
            var adjustedScreenHeight = screenHeight * cvsScale;
            var adjustedSafeY = safeZone.y * cvsScale;
            var adjustedSafeX = safeZone.x * cvsScale;

            var rt = screen.SafeAreaParent;
            rt.sizeDelta = new Vector2(adjustedSafeWidth, adjustedSafeHeight);
            rt.anchoredPosition = new Vector3(adjustedSafeX, adjustedSafeY);

            // Gap from the safe area's top to the screen top, excluding the status-bar part; for
            // the example above 1280 − 1248 − 0 − 32 = 0, and for a safe area of y 100 and height
            // 1720 px it is 1280 − 1146.7 − 66.7 = 66.7.
            screen.SafeAreaTopOffset = adjustedScreenHeight - adjustedSafeHeight - adjustedSafeY - fixHeight;
            screen.SafeAreaBottomOffset = adjustedSafeY;
        }

        /// <summary>
        /// Subclass hook run in Start after the archives are built and before InitAsync.
        /// </summary>
        protected virtual void Init()
        {
        }

        protected virtual void AddStartScreen()
        {
        }

        /// <summary>
        /// Subclass hook awaited in Start; the default finishes at once.
        /// </summary>
        protected virtual IEnumerator InitAsync()
        {
            yield break;
        }

        [UsedImplicitly]
        protected void Update()
        {
            // Escape, which is also the Android back key in Unity, goes back only while the canvas
            // accepts input, so a key press during a transition is ignored.
            if (Input.GetKeyDown(KeyCode.Escape) && _canvasGroup.interactable && _currentScreen != null &&
                _currentScreen.SupportsGoingBackFrom)
            {
                NavigateBack();
            }
        }

        [Obsolete("The AddScreen method has been replaced by the ShowScreen method for clarity.")]
        public TScreen AddScreen<TScreen>(IPanelSubmitResult content = null) where TScreen : ScreenBase
        {
            return ShowScreen<TScreen>(content);
        }

        private void ScreenSubmitted(ScreenBase screen)
        {
        }

        /// <summary>
        /// Subscribed to every screen ShowScreen loads; a cancelled screen returns to the previous
        /// history entry.
        /// </summary>
        private void ScreenCancelled(ScreenBase screen)
        {
            NavigateBack();
        }

        /// <summary>
        /// Shared second half of ShowScreen and NavigateBack: it reparents and lays out the screen,
        /// updates current and previous, calls Show, and starts the in-transition that ends by
        /// restoring input.
        /// </summary>
        private void ShowScreenInternal(ScreenBase screenToShow, bool isBackNav, IPanelSubmitResult content = null)
        {
            // Cached screens are parked under _screenCacheParent after hiding, so they must be
            // moved back under the canvas first; worldPositionStays keeps their on-screen
            // position.
            if (screenToShow.transform.parent != _canvas.transform)
            {
                screenToShow.transform.SetParent(_canvas.transform, true);

                // Going back, the returning screen takes the leaving screen's sibling index, which
                // pushes the leaving one up so it draws on top while it animates out.
                if (isBackNav)
                {
                    screenToShow.transform.SetSiblingIndex(_currentScreen.transform.GetSiblingIndex());
                }
            }

            // Canvas input stays off until ScreenShowDone runs at the end of the transition.
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;

			// Falls back to the result of the screen being left; NavigateBack passes no content,
			// so the returning screen receives the leaving screen's result.
			var cRes = content ?? (_currentScreen != null ? _currentScreen.GetResult() : null);

            SetupSafeArea(screenToShow);
            _previousScreen = _currentScreen;
            _currentScreen = screenToShow;
            screenToShow.Show(cRes, CurrentTheme, isBackNav);

			// A screen's own mode wins unless it is Inherit, in which case the manager's default
			// applies.
			var rInTransitionMode = screenToShow.InTransitionMode != ScreenInTransitionMode.Inherit
                ? screenToShow.InTransitionMode
                : _inTransitionMode;

            switch (rInTransitionMode)
            {
                case ScreenInTransitionMode.Default:
                    HandleDefaultTransition(screenToShow, isBackNav);
                    break;

                case ScreenInTransitionMode.Overlay:
                    HandleOverlayTransition(screenToShow, isBackNav);
                    break;

                case ScreenInTransitionMode.PanelControlled:
                    StartCoroutine(ShowScreenAsync(screenToShow, isBackNav, _screenTransitionInDuration));
                    break;

                case ScreenInTransitionMode.Fade:
                    HandleFadeInTransition(screenToShow, isBackNav);
                    break;
            }
            // Screens that override orientation get theirs; all others restore the manager's.
            HandleScreenOrientation(screenToShow.OverrideOrientation ? screenToShow.Orientation : _orientation);
        }

        /// <summary>
        /// End of every in-transition: it notifies the screen, re-enables canvas input and raises
        /// ScreenChanged.
        /// </summary>
        protected void ScreenShowDone(ScreenBase screenToShow, bool isBackNav)
        {
            screenToShow.Shown(isBackNav);

            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            ScreenChanged.SafeInvoke(screenToShow, isBackNav);
        }

        /// <summary>
        /// Used where the screen animates itself; the manager simply waits the given time before
        /// finishing.
        /// </summary>
        private IEnumerator ShowScreenAsync(ScreenBase screenToShow, bool isBackNav, float duration)
        {
            yield return new WaitForSeconds(duration);
            ScreenShowDone(screenToShow, isBackNav);
        }

        public void RemoveFromViewList(ScreenBase screen)
        {
            _viewList.Remove(screen);
        }

        /// <summary>
        /// Polls checkForDisable at the end of each frame; once it returns true, the fader's
        /// running tweens are stopped and the fader and loader image fade out over 0.3 s, after
        /// which the loader is deactivated.
        /// </summary>
        public IEnumerator WaitForLoadToEnd(Func<bool> checkForDisable)
        {
            while (!checkForDisable())
            {
                yield return new WaitForEndOfFrame();
            }

            if (_fader != null)
            {
                _fader.DOKill();
            }
            var rImage = _loader as Image;

            if (rImage != null)
            {
                rImage.DOFade(0, .3f);
            }

            FadeFromBlack(.3f, () => _loader.gameObject.SetActive(false));
        }

        /// <summary>
        /// Limits autorotation to the requested orientation, or allows all four for AutoRotation,
        /// then applies it; other enum values leave the autorotate flags unchanged.
        /// </summary>
        private static void HandleScreenOrientation(ScreenOrientation orientation)
        {
            switch (orientation)
            {
            case ScreenOrientation.Portrait:
                Screen.autorotateToLandscapeRight = false;
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToPortrait = true;
                Screen.autorotateToPortraitUpsideDown = false;
                break;

            case ScreenOrientation.PortraitUpsideDown:
                Screen.autorotateToLandscapeRight = false;
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = true;
                break;

            case ScreenOrientation.LandscapeLeft:
                Screen.autorotateToLandscapeRight = false;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
                break;

            case ScreenOrientation.LandscapeRight:
                Screen.autorotateToLandscapeRight = true;
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
                break;

            case ScreenOrientation.AutoRotation:
                Screen.autorotateToLandscapeRight = true;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToPortrait = true;
                Screen.autorotateToPortraitUpsideDown = true;
                break;
            }

            Screen.orientation = orientation;
        }

        protected virtual void HandleDefaultTransition(ScreenBase screenToShow, bool isBackNav)
        {
            HandleOverlayTransition(screenToShow, isBackNav);
        }

        /// <summary>
        /// Tweens the screen from its prepared off-screen position to 0 after the screen's
        /// ShowDelay, then finishes the show.
        /// </summary>
        protected virtual void HandleOverlayTransition(ScreenBase screenToShow, bool isBackNav)
        {
            GetMoveMethod(screenToShow)(0, _screenTransitionInDuration, true)
                .SetEase(_screenEase)
                .SetDelay(screenToShow.ShowDelay)
                .OnComplete(() => ScreenShowDone(screenToShow, isBackNav));
        }

        /// <summary>
        /// Keeps only the current screen in history before showing; from history [A, B] with B
        /// current this yields [B, C] after showing C.
        /// </summary>
        public TScreen ResetAndAddScreen<TScreen>(IPanelSubmitResult content = null) where TScreen : ScreenBase
        {
            _viewList.RemoveAll(s => s != _currentScreen);

            return ShowScreen<TScreen>(content);
        }

        /// <summary>
        /// Waits delay, shows the screen, then hands the new instance to callback.
        /// </summary>
        public void ShowScreenAsync<TScreen>(float delay, Action<TScreen> callback, IPanelSubmitResult content = null)
            where TScreen : ScreenBase
        {
            Delay(delay, () => callback.SafeInvoke(ShowScreen<TScreen>(content)));
        }

        /// <summary>
        /// Throws when the requested type is already current; otherwise it reuses or loads the
        /// screen, positions it for its transition, hides the last history entry and appends the
        /// new screen before ShowScreenInternal.
        /// </summary>
        public virtual TScreen ShowScreen<TScreen>(IPanelSubmitResult content = null) where TScreen : ScreenBase
        {
            if (IsShowingScreen<TScreen>())
            {
                if(_viewList != null && _viewList.Last().GetType() == typeof(TScreen))
                {
                    _logger.LogError("This should not happen");
                    Debug.Break();
                }

                throw new InvalidOperationException($"Trying to show screen {typeof(TScreen).Name} when its already the active screen");
            }
            // Taken before _currentScreen changes, so the new screen receives the result of the
            // screen being left.
            if (content == null && _currentScreen != null)
            {
                content = _currentScreen.GetResult();
            }
            var rTypeName = typeof(TScreen).Name;
            // Lookup by type name only, so one cached instance exists per screen type.
            var screenToShow = _screenArchive.ContainsKey(rTypeName) ? (TScreen) _screenArchive[rTypeName] : default(TScreen);
            if (screenToShow == null)
            {
                screenToShow = LoadScreen<TScreen>(rTypeName);
                if (screenToShow.SupportsCaching)
                {
                    _screenArchive[rTypeName] = screenToShow;
                }

                // worldPositionStays false keeps the prefab's layout relative to the canvas.
                screenToShow.transform.SetParent(_canvas.transform, false);
                // Handlers are attached only when a screen is first loaded; cached instances keep
                // their earlier subscriptions.
                screenToShow.ScreenSubmitted += ScreenSubmitted;
                screenToShow.ScreenCancelled += ScreenCancelled;
            }
            else
            {
                // Reused instances may have been deactivated and need to be visible again.
                screenToShow.gameObject.SetActive(true);
            }

            // Only the sliding modes need an off-screen start position; Fade and PanelControlled
            // start where they are.
            var inTransitionMode = screenToShow.InTransitionMode != ScreenInTransitionMode.Inherit
                ? screenToShow.InTransitionMode
                : _inTransitionMode;

            switch (inTransitionMode)
            {
                case ScreenInTransitionMode.Default:
                    PrepareDefaultTransition(screenToShow);
                    break;
                case ScreenInTransitionMode.Overlay:
                    PrepareOverlayTransition(screenToShow);
                    break;
            }

            // The previous screen leaves as a forward hide (wasBack false), so it stays in history
            // if it supports being returned to.
            if (_viewList.Count != 0)
            {
                var rCurrent = _viewList.Last();
                HideScreen(rCurrent);
            }
			// Matches on GameObject name and drops the older entry, so revisiting a screen moves
			// it to the end instead of duplicating it.
			var rEarlierEntry = _viewList.FirstOrDefault(s => s.name == screenToShow.name);
            if (rEarlierEntry != null)
            {
                _viewList.Remove(rEarlierEntry);
            }
            _viewList.Add(screenToShow);

            ShowScreenInternal(screenToShow, false, content);
            return screenToShow;
        }

        /// <summary>
        /// Clones the first prefab of type TScreen from _screenContainer when that list has
        /// entries, otherwise loads "UI/screens/" plus the type name from Resources; logs and
        /// returns null when nothing is found.
        /// </summary>
        private TScreen LoadScreen<TScreen>(string screenName) where TScreen : ScreenBase
        {
            if (_screenContainer.Any())
            {
				var rScreen = _screenContainer.FirstOrDefault(s => s is TScreen) as TScreen;

                if (rScreen == null)
                {
                    _logger.LogError("Screen of type " + screenName + " was not found in the screen container.");
                    return default(TScreen);
                }

                return Instantiate(rScreen.gameObject).GetComponent<TScreen>();
            }

            var go = Instantiate(Resources.Load("UI/screens/" + screenName)) as GameObject;

            if (go == null)
            {
                _logger.LogError("Unable to instantiate screen with name: " + screenName);
                return default(TScreen);
            }

            return go.GetComponent<TScreen>();
        }

        /// <summary>
        /// The screen runs its own fade and is raised above its siblings; the show finishes after
        /// its FadeDuration.
        /// </summary>
        private void HandleFadeInTransition(ScreenBase screenToShow, bool isBackNav)
        {
            screenToShow.FadeIn();
            screenToShow.transform.SetAsLastSibling();
            StartCoroutine (ShowScreenAsync(screenToShow, isBackNav, screenToShow.FadeDuration));
        }

        /// <summary>
        /// Overlay differs from Default only by drawing the new screen above the old one.
        /// </summary>
        private void PrepareOverlayTransition(ScreenBase screenToShow)
        {
            screenToShow.transform.SetAsLastSibling();
            PrepareDefaultTransition(screenToShow);
        }

        /// <summary>
        /// Places the screen one screen width to the side given by its TransitionAnimationDirection
        /// cast to int; with width 1080 and direction 1 it starts at x = 1080 and slides to 0.
        /// </summary>
        protected virtual void PrepareDefaultTransition(ScreenBase screenToShow)
        {
            var posVec = new Vector3(ScreenWidth * (int) screenToShow.TransitionAnimationDirection, 0, 0);

            // Overlay canvases use pixel world positions and camera canvases use local canvas
            // units, matching the two cases of ScreenWidth; other render modes throw.
            switch (_canvas.renderMode)
            {
                case RenderMode.ScreenSpaceOverlay:
                    screenToShow.transform.position = posVec;
                    break;
                case RenderMode.ScreenSpaceCamera:
                    screenToShow.transform.localPosition = posVec;
                    break;
                default:
                    throw new NotSupportedException("Render mode not supported.");
            }
        }

        /// <summary>
        /// Calls the screen's Hide, then runs its out-transition; every case ends in
        /// ScreenHideDone.
        /// </summary>
        public virtual void HideScreen(ScreenBase screenToHide, bool wasBack = false)
        {
            screenToHide.Hide(wasBack);
            switch (screenToHide.OutTransitionMode != ScreenInTransitionMode.Inherit
                ? screenToHide.OutTransitionMode
                : _outTransitionMode)
            {
                case ScreenInTransitionMode.Default:
                    HandleDefaultOutTransition(screenToHide, wasBack);
                    break;
                case ScreenInTransitionMode.Overlay:
                    HandleOverlayOutTransition(screenToHide, wasBack);
                    break;
                case ScreenInTransitionMode.PanelControlled:
                    HandlePanelControlledOutTransition(screenToHide, wasBack);
                    break;
                case ScreenInTransitionMode.Fade:
                    HandleFadeOutTransition(screenToHide, wasBack);
                    break;
            }
        }

        private void HandleFadeOutTransition(ScreenBase screenToHide, bool wasBack)
        {
            screenToHide.FadeOut(() => ScreenHideDone(screenToHide, wasBack));
        }

        private void HandlePanelControlledOutTransition(ScreenBase screenToHide, bool wasBack)
        {
            StartCoroutine(HideScreenAsync(screenToHide, wasBack));
        }

        /// <summary>
        /// Going forward the old screen stays put and is cleaned up after the out duration, hidden
        /// behind the new one; going back it slides away like Default.
        /// </summary>
        private void HandleOverlayOutTransition(ScreenBase screenToHide, bool wasBack)
        {
            if (wasBack)
            {
                HandleDefaultOutTransition(screenToHide, true);
                return;
            }
            StartCoroutine(HideScreenAsync(screenToHide, false));
        }

        private IEnumerator HideScreenAsync(ScreenBase screenToHide, bool wasBack)
        {
            yield return new WaitForSeconds(_screenTransitionOutDuration);
            ScreenHideDone(screenToHide, wasBack);
        }

        protected virtual void HandleDefaultOutTransition(ScreenBase screenToHide, bool wasBack)
        {
            // Forward hides slide the opposite way from the incoming screen and back hides slide
            // the other way; with width 1080 and direction 1, forward goes to -1080 and back to
            // 1080.
            var distance = ScreenWidth * (int) screenToHide.TransitionAnimationDirection;
            GetMoveMethod(screenToHide)(wasBack ? distance : -distance, _screenTransitionOutDuration, true)
                .SetEase(_screenEase)
                .SetDelay(screenToHide.HideDelay)
                .OnComplete(() => ScreenHideDone(screenToHide, wasBack));
        }

        /// <summary>
        /// End of every out-transition: it notifies the screen, destroys non-caching screens, trims
        /// history and parks cached screens.
        /// </summary>
        protected void ScreenHideDone(ScreenBase screenToHide, bool wasBack)
        {
            screenToHide.Hidden();

            if (!screenToHide.SupportsCaching)
            {
                Destroy(screenToHide.gameObject);
            }

            // Removes the screen from the history when it cannot be returned to, was left by
            // going back, or was destroyed above. The non-short-circuit | evaluates every operand,
            // with the same result.
            if (!screenToHide.SupportsGoingBackTo | wasBack | !screenToHide.SupportsCaching)
            {
                _viewList.Remove(screenToHide);
            }

            // Parking under the cache parent is what ShowScreenInternal detects when it moves the
            // screen back under the canvas.
            if (screenToHide.SupportsCaching && _screenCacheParent != null)
            {
                screenToHide.CachedTransform.SetParent(_screenCacheParent);
            }
        }

        /// <summary>
        /// Reuses a popup of the same type from the archive, or loads "UI/screens/Popups/" plus the
        /// type name from Resources; logs and returns null when loading fails.
        /// </summary>
        public virtual TPopup ShowPopup<TPopup>(IPanelSubmitResult content = null) where TPopup : PopupBase
        {
            var rTypeName = typeof(TPopup).Name;

            var popupToShow = _popupArchive.ContainsKey(rTypeName) ? (TPopup) _popupArchive[rTypeName] : default(TPopup);
            if (popupToShow == null)
            {
                var go = Instantiate(Resources.Load("UI/screens/Popups/" + rTypeName)) as GameObject;

                if (go == null)
                {
                    _logger.LogError("Unable to instantiate popup with name: " + rTypeName);
                    return default(TPopup);
                }

                popupToShow = go.GetComponent<TPopup>();
                if (popupToShow.SupportsCaching)
                {
                    _popupArchive[rTypeName] = popupToShow;
                }

                popupToShow.transform.SetParent(_canvas.transform, false);
            }
            SetupSafeArea(popupToShow);
            popupToShow.Show(content, CurrentTheme);

            // Tracks the visible popup for IsShowingPopup and IsShowingAnyPopup; it is cleared
            // when that popup raises ScreenHidden.
            _currentPopup = popupToShow;
            _currentPopup.ScreenHidden += () => { _currentPopup = null; };

            return popupToShow;
        }

        /// <summary>
        /// Returns to the latest earlier history entry that supports going back to, doing nothing
        /// when there is none; the screen left behind is hidden with wasBack true, so
        /// ScreenHideDone removes it from history.
        /// </summary>
        public virtual void NavigateBack()
        {
            var rCurrentScreen = _viewList.Last();
            if (_viewList.Count < 2)
            {
                return;
            }

            var rScreenToShow = _viewList.LastOrDefault(s => s != rCurrentScreen && s.SupportsGoingBackTo);
            if (rScreenToShow == null)
            {
                return;
            }
            HideScreen(rCurrentScreen, true);
            // The target is already in history, so it is shown without adding a new entry.
            ShowScreenInternal(rScreenToShow, true);
        }

        /// <summary>
        /// With no fader, onComplete runs at once; otherwise input passes through the fader right
        /// away while it fades to transparent, and the message label and OK button are cleared when
        /// the fade ends.
        /// </summary>
        public void FadeFromBlack(float duration = 1, Action onComplete = null)
        {
            if (_fader == null)
            {
                onComplete.SafeInvoke();
                return;
            }

            _fader.blocksRaycasts = false;
            _fader.interactable = false;
            _fader.DOFade(0, duration).OnComplete(() =>
            {
                if (_statusLabel != null)
                {
                    _statusLabel.text = "";
                }

                if (_messageOkButton != null)
                {
                    _messageOkButton.gameObject.SetActive(false);
                }
                onComplete.SafeInvoke();
            });
        }

        /// <summary>
        /// Stops any running fader tween and raises the fader above everything before fading to the
        /// given alpha; with no fader it returns without calling doneCallback.
        /// </summary>
        public void FadeToBlack(float duration = 1, float alpha = 1, Action doneCallback = null)
        {
            if (_fader == null)
            {
                return;
            }
            _fader.DOKill();
            _fader.transform.SetAsLastSibling();

            _fader.DOFade(alpha, duration).OnComplete(() => { doneCallback.SafeInvoke(); });
        }

        /// <summary>
        /// Shows the message over a 90% dark fader faded in over 0.4 s; with a positive duration
        /// ClearMessage is scheduled after that many seconds, otherwise the message stays until
        /// cleared.
        /// </summary>
        public virtual void ShowMessage(string message, float duration = -1, bool blocksRaycasts = true)
        {
            _fader.DOKill();
            _fader.transform.SetAsLastSibling();

            _fader.blocksRaycasts = blocksRaycasts;
            _fader.interactable = blocksRaycasts;

            _fader.DOFade(.9f, .4f);

            _statusLabel.text = message;

            if (duration > 0)
            {
                this.Invoke(ClearMessage, duration);
            }
        }

        /// <summary>
        /// Shows a blocking message with the OK button; pressing it runs callback and then
        /// ClearMessage, whose fade-out hides the button again.
        /// </summary>
        public virtual void ShowDismissableMessage(string message, Action callback)
        {
            if (_messageOkButton == null)
            {
                throw new NotSupportedException("No OK button has been connected to the screen manager.");
            }
            ShowMessage(message, blocksRaycasts: true);
            _messageOkButton.gameObject.SetActive(true);
            _messageOkButton.SafeAddListener(() =>
            {
                callback();
                ClearMessage();
            });
        }

        /// <summary>
        /// Fades the fader out over 0.8 s, which also clears the label and hides the OK button.
        /// </summary>
        public virtual void ClearMessage()
        {
            FadeFromBlack(.8f);
        }

        public virtual void ClearMessage(float duration)
        {
            FadeFromBlack(duration);
        }

        /// <summary>
        /// Shows the loader above a darkened fader, then starts WaitForLoadToEnd, which removes
        /// both once checkForDisable returns true.
        /// </summary>
        public virtual void ShowLoader(Func<bool> checkForDisable, bool blocksRaycasts = true, float dur = .45f)
        {
            if (_fader != null)
            {
                _fader.transform.SetAsLastSibling();

                _fader.blocksRaycasts = blocksRaycasts;
                _fader.interactable = blocksRaycasts;

                // dur sets both the fader's target alpha and the loader image's fade time; with
                // the default .45 the fader reaches 45% over 0.4 s.
                _fader.DOFade(dur, .4f);
            }

            _loader.gameObject.SetActive(true);

            var rLoader = _loader as Image;
            if (rLoader != null)
            {
                rLoader.DOFade(1, dur);
            }

            _loader.transform.SetAsLastSibling();

            this.StartCoroutine(WaitForLoadToEnd, checkForDisable);
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of TScreen does not match.
        /// </summary>
        public bool IsShowingScreen<TScreen>() where TScreen : ScreenBase
        {
            return _currentScreen != null && _currentScreen.GetType() == typeof(TScreen);
        }

        /// <summary>
        /// Reads the screen replaced by the latest ShowScreenInternal call, by exact type.
        /// </summary>
        public bool WasShowingScreen<TScreen>() where TScreen : ScreenBase
        {
            return _previousScreen != null && _previousScreen.GetType() == typeof(TScreen);
        }

        public bool IsShowingPopup<TPopup>() where TPopup : PopupBase
        {
            return _currentPopup != null && _currentPopup.GetType() == typeof(TPopup);
        }

        public bool IsShowingAnyPopup()
        {
            return _currentPopup != null;
        }

        protected void ClearHistory()
        {
            _viewList.Clear();
        }

        /// <summary>
        /// A null panel destroys the current debug panel at once and clears the recorded type;
        /// otherwise the panel's screen type is recorded, its safe area is laid out, and the
        /// subclass hook receives it.
        /// </summary>
        public void SetCurrentDebugPanel(GameObject panelGo)
        {
            if (panelGo == null)
            {
                DestroyImmediate (DebugPanel);
                _currentDebugType = null;
                SetupDebugMode();
            }
            else
            {
                _currentDebugType = panelGo.GetComponent<ScreenBase>().GetType().AssemblyQualifiedName;
                var rPanel = panelGo.GetComponent<ScreenBase>();

				SetupSafeArea(rPanel);
                SetupDebugMode(rPanel);
            }

			DebugPanel = panelGo;
        }

        protected virtual void SetupDebugMode(ScreenBase panel = null)
        {
            
        }

        /// <summary>
        /// Finds ShowScreen by name through reflection, makes it generic over the recorded debug
        /// type and calls it.
        /// </summary>
        public void ShowCurrentDebugPanel()
        {
            var rMethod = GetType().GetMethod("ShowScreen");
            // Every argument is null, so content is null and ShowScreen falls back to the current
            // screen's result.
            var rParams = new object[rMethod.GetParameters().Length];
            var rType = Type.GetType(_currentDebugType);
            rMethod.MakeGenericMethod(rType).Invoke(NorreVio.GetObject<ScreenManager>(), rParams);
        }

        /// <summary>
        /// Values double as status-bar scale factors in StatusBarSafeSize; each description begins
        /// with the lowest DPI for that bucket.
        /// </summary>
        private enum AndroidScreenSize
        {
            [Description("160 DPI")]
            MDPI = 1,
            [Description("240 DPI")]
            HDPI = 2,
            [Description("320 DPI")]
            XHDPI = 3,
            [Description("480 DPI")]
            XXHDPI = 4,
            [Description("680 DPI")]
            XXXHDPI = 5,
        }

        /// <summary>
        /// Values double as status-bar scale factors; each description begins with the lowest DPI
        /// for that bucket, read by the iOSScreen scan.
        /// </summary>
        private enum iOSScreenSize
        {
            [Description("1 DPI")]
            OneX = 1,
            [Description("300 DPI")]
            TwoX = 2,
            [Description("400 DPI")]
            ThreeX = 3,
        }
    }
}
