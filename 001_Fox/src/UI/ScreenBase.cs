/*
 * Base for screens that a ScreenManager shows and hides. Awake renames the object after its
 * concrete type and hooks submit and back buttons, including the alternate buttons, to
 * SubmitButtonClicked and CancelButtonClicked. A visit runs Show, then Shown, then Hide, then
 * Hidden. Show disables scroll rects, plays tweens, activates and themes the screen, and can open
 * a loader. Shown restores the scroll rects. Hide only raises Hiding, while Hidden pauses tweens,
 * records the time and deactivates the screen. Shown and Hidden are called from outside, for
 * example by PopupBase once its tweens end. FadeIn and FadeOut animate the panel's canvas group.
 */
using System;
using JetBrains.Annotations;
using System.Collections.Generic;
using Fox.Extensions;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Serialization;

namespace Fox.UI
{
	/// <summary>
	/// For screens are navigated to through a manager.
	/// </summary>
	public class ScreenBase : UIBase, IPanelBase
	{
		/// <summary>
		/// Remembers whether a scroll rect was enabled, so restoring it does not turn on one that
		/// was off before.
		/// </summary>
		[Serializable]
		public class ScrollRectSetup
        {
			[SerializeField]
			private ScrollRect _rect;
			[SerializeField]
			private bool _isEnabled;

			public ScrollRectSetup(ScrollRect rect)
            {
				_rect = rect;
				_isEnabled = rect.enabled;
            }

			public void Pause()
            {
				// The state is captured at each Pause. A second Pause before Restore records
				// false, and Restore then keeps the rect disabled.
				_isEnabled = _rect.enabled;
				_rect.enabled = false;
			}

			public void Restore()
            {
				_rect.enabled = _isEnabled;
            }
		}

		[Serializable]
		public class InputFieldActivation
		{
			public InputField Field;
			public Selectable NextObject;
		}

		/// <summary>
		/// FormerlySerializedAs keeps values saved under the old _supportsBack name.
		/// </summary>
		[FormerlySerializedAs("_supportsBack"), SerializeField] private bool _supportsGoingBackTo = true;
		[SerializeField] private bool _supportsGoingBackFrom = true;
		[SerializeField] private bool _supportsCaching = true;
		/// <summary>
		/// When set, Show opens the manager's loader, which waits until IsLoaded becomes true. A
		/// subclass has to set it.
		/// </summary>
		[SerializeField] private bool _userLoaderOnShow;
		/// <summary>
		/// With its own Canvas, a screen is hidden by turning off the canvas and raycaster while
		/// the GameObject stays active.
		/// </summary>
		[SerializeField] private bool _useCanvasDisableIfPossible = true;
		[SerializeField] private UnityEngine.UI.Button _submitButton;
		[SerializeField] private UnityEngine.UI.Button _backButton;
		[SerializeField] private List<UnityEngine.UI.Button> _submitButtonAlternates;
		[SerializeField] private List<UnityEngine.UI.Button> _backButtonAlternates;
		[SerializeField] private ScreenInTransitionMode _inTransitionMode = ScreenInTransitionMode.Inherit;
		[SerializeField] private ScreenInTransitionMode _outTransitionMode = ScreenInTransitionMode.Inherit;
		[SerializeField] private ScreenAnimationDirection _transitionAnimationDirection = ScreenAnimationDirection.FromRight;
		[SerializeField] private ScreenOrientation _orientation = default(ScreenOrientation);
		[SerializeField] private List<InputFieldActivation> _inputFields;
		[FormerlySerializedAs("_panelCanvas")]
		[SerializeField] private CanvasGroup _panelCanvasGroup;
		[SerializeField] private Canvas _canvas;
		[SerializeField] private GraphicRaycaster _rayCaster;
		/// <summary>
		/// FadeDuration adds _fadeTime and _fadeInDelay: with the defaults, 1.5 + 0.5 = 2.0
		/// seconds.
		/// </summary>
		[SerializeField] private float _fadeOutDelay;
		[SerializeField] private float _fadeTime = 1.5f;
		[SerializeField] private float _fadeInDelay = 0.5f;

		[SerializeField]
		private RectTransform _safeAreaParent;
		[SerializeField]
		private ScrollRectSetup[] _scrollRects;
		[SerializeField]
		private DOTweenAnimation[] _tweens;

        public event Action Showing;
		public event Action Hiding;
		public event Action ScreenShown;
		public event Action ScreenHidden;
		public event Action<ScreenBase> ScreenSubmitted;
		public event Action<ScreenBase> ScreenCancelled;

		private float? _hiddenAt;
		private string _defaultName;

		public string Name { get { return _defaultName; } }
		public RectTransform SafeAreaParent { get { return _safeAreaParent; } }
		public ScreenInTransitionMode OutTransitionMode { get { return _outTransitionMode; } }
		public ScreenInTransitionMode InTransitionMode { get { return _inTransitionMode; } set { _inTransitionMode = value; } }
		public ScreenAnimationDirection TransitionAnimationDirection { get { return _transitionAnimationDirection; } }
		/// <summary>
		/// The enum's zero value means no orientation override.
		/// </summary>
		public bool OverrideOrientation { get { return _orientation != default(ScreenOrientation); } }
		public ScreenOrientation Orientation { get { return _orientation; } }
		public bool CanGoBack { get { return ScreenManager.CanGoBack; } }
		public bool SupportsGoingBackTo { get { return _supportsGoingBackTo; } }
		public bool SupportsGoingBackFrom { get { return _supportsGoingBackFrom; } }
		public bool SupportsCaching { get { return _supportsCaching; } }

		public virtual float HideDelay { get { return _fadeOutDelay; } }
		public virtual float ShowDelay { get { return 0; } }

		public bool IsLoaded { get; protected set; }
		public bool IsShowing { get { return gameObject.activeInHierarchy; } }
		/// <summary>
		/// Objects whose names end in "_EDITMODE" skip all Awake setup, including renaming and
		/// button wiring.
		/// </summary>
		public bool IsInDebugMode { get { return name.EndsWith("_EDITMODE"); } }
		public CanvasGroup PanelCanvasGroup { get { return _panelCanvasGroup; } }
		public float FadeDuration { get { return _fadeTime + _fadeInDelay; } }
		public bool HasOwnCanvas { get { return _canvas != null; } }
		protected Button SubmitButton { get { return _submitButton; } }
		protected Button BackButton { get { return _backButton; } }
		protected bool WasCancelled { get; set; }
		protected bool WasSubmitted { get; set; }

		protected int ShowCount { get; private set; }

		protected float FadeInDelay { get { return _fadeInDelay; } }

		public float SafeAreaTopOffset { get; set; }

		public float SafeAreaBottomOffset { get; set; }
		/// <summary>
		/// Seconds since Hidden last ran, for example 2.5 if it ran at 10.0 and the time is now
		/// 12.5. The value is 0 before the first hide and after Shown.
		/// </summary>
		protected float HiddenDuration { get { return _hiddenAt.HasValue ? Time.time - _hiddenAt.Value : 0f; } }
		protected Canvas Canvas { get { return _canvas; } }

		private void Awake()
		{
			if (IsInDebugMode)
				return;

			// The type name becomes the base for the " (hidden)" suffix that SetActiveState adds.
			_defaultName = name = GetType().Name;

			// Initialize runs before any button listeners are added.
			Initialize();

			if (_backButton != null)
				_backButton.onClick.AddListener(CancelButtonClicked);
			if (_submitButton != null)
				_submitButton.onClick.AddListener(SubmitButtonClicked);

			foreach (var button in _backButtonAlternates)
				button.onClick.AddListener(CancelButtonClicked);

			foreach (var button in _submitButtonAlternates)
				button.onClick.AddListener(SubmitButtonClicked);

			foreach (var field in _inputFields)
			{
			}
		}

		protected virtual void Initialize() { }

		protected virtual void SetActiveState(bool isActive)
		{
			if (_useCanvasDisableIfPossible && HasOwnCanvas)
			{
				// On this path the GameObject stays active, so IsShowing still reports true while
				// the screen is hidden. _rayCaster must be assigned whenever _canvas is.
				_canvas.enabled = isActive;
				_rayCaster.enabled = isActive;
				name = isActive ? _defaultName : _defaultName + " (hidden)";
			}
			else
			{
				gameObject.SetActive(isActive);
			}
		}

		public virtual void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
		{
			// Scroll rects stay disabled from Show until Shown restores them.
			foreach (var rect in _scrollRects)
				rect.Pause();

			foreach (var tween in _tweens)
				tween.DOPlay();

			// Resets IsLoaded so the loader waits for this showing's load and not an earlier one.
			IsLoaded = false;
			// ShowCount is 1 during the first Show and grows with every later Show.
			ShowCount++;
			WasCancelled = WasSubmitted = false;
			SetActiveState(true);
			AdjustToTheme(theme);
			Showing.SafeInvoke();

			if (_userLoaderOnShow)
			{
				// The lambda reads IsLoaded each time it is called, so the loader sees the value
				// set later by the subclass.
				UIBase.ScreenManager.ShowLoader(() => IsLoaded, false, 0.2f);
			}
		}

		public virtual void Shown(bool isBackNav = false)
		{
			foreach (var rect in _scrollRects)
				rect.Restore();

			ScreenShown.SafeInvoke();
			// Clearing the hide time makes HiddenDuration 0 while the screen is visible.
			_hiddenAt = null;
		}

		public virtual void Hide(bool wasBack)
		{
			// Deactivation happens only in Hidden, which is called once any hide transition has
			// finished.
			Hiding.SafeInvoke();
		}

		public virtual void Hidden()
		{
			foreach (var tween in _tweens)
				tween.DOPause();

			// The time is recorded before deactivation so HiddenDuration counts from this moment.
			_hiddenAt = Time.time;

			SetActiveState(false);
			ScreenHidden.SafeInvoke();
		}

		/// <summary>
		/// The default screen passes no result to the next screen.
		/// </summary>
		public virtual IPanelSubmitResult GetResult()
		{
			return null;
		}

		protected virtual void SubmitButtonClicked()
		{
			// The flag is set before the event, so handlers can read it.
			WasSubmitted = true;
			ScreenSubmitted?.Invoke(this);
		}

		protected virtual void CancelButtonClicked()
		{
			WasCancelled = true;
			ScreenCancelled?.Invoke(this);
		}

		protected TScreen NavigateTo<TScreen>(IPanelSubmitResult content = null) where TScreen : ScreenBase
		{
			return UIBase.ScreenManager.ShowScreen<TScreen>(content);
		}

		protected void NavigateBack()
		{
			UIBase.ScreenManager.NavigateBack();
		}

		protected TPopup ShowPopup<TPopup>(IPanelSubmitResult content = null) where TPopup : PopupBase
		{
			return UIBase.ScreenManager.ShowPopup<TPopup>(content);
		}

		public virtual void PrepareForPrefabSave()
		{

		}

		public virtual void FadeIn()
		{
			PanelCanvasGroup.alpha = 0;
			// Starts from fully transparent and waits _fadeInDelay before fading in.
			PanelCanvasGroup.DOFade(1, _fadeTime).SetDelay(_fadeInDelay);
		}

		public virtual void FadeOut(Action onComplete = null)
		{
			// The fade waits _fadeOutDelay, the same value HideDelay returns by default.
			PanelCanvasGroup.DOFade(0, _fadeTime).SetDelay(_fadeOutDelay).OnComplete(() => onComplete.SafeInvoke());
		}
	}
}
