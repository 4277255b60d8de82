/*
 * Adds pull-to-refresh to a ScrollRect. A drag that begins at the top or bottom edge records its
 * start point. The vertical distance, as a fraction of screen height, then moves the state through
 * initialized, ready, cancelled or refreshing, and each change raises RefreshStateChanged. If a
 * done callback was given to Init, a refresh shrinks the rect by the spinner height and polls the
 * callback each frame. It then holds for a minimum loading time, restores the size and sends Done.
 * Init must run before the first refresh, since the coroutine uses the rect and spinner height it
 * stores.
 */
using System;
using System.Collections;
using DG.Tweening;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fox.UI
{
	public class RefreshableScrollRect : ScrollRect
	{
		/// <summary>
		/// Both thresholds are fractions of Screen.height. Passing the first starts a refresh and
		/// passing the second arms it for release.
		/// </summary>
		[UsedImplicitly, SerializeField]
		private float _minMoveForDragInit = 0.15f;
		[UsedImplicitly, SerializeField]
		private float _minMoveForReleaseInit = 0.3f;
		[UsedImplicitly, SerializeField]
		private float _minimumLoadingTime = 0.5f;
		[UsedImplicitly, SerializeField]
		private float _fakeLoadTime = -1f;
        
        [SerializeField]
        private TweenSetup _scrollToTopTweenSetup = new TweenSetup(1.0f, Ease.InOutCubic, 0f, 1);

        /// <summary>
        /// Null when the drag began away from both edges; such a drag never changes refresh state.
        /// </summary>
        private Vector2? _dragStart;
		private float _refreshDeltaSizeChange;
		private Func<bool> _checkIfDoneCallback;
		private bool _isWaiting;
		private RectTransform _rect;

		public event Action<RefreshDragState> RefreshStateChanged;

		public RefreshDragState CurrentState { get; private set; }
		public float VerticalDragPercentage { get; private set; }

		public bool CanRefresh
		{
			get { return CurrentState != RefreshDragState.Disabled; }
			set
			{
				// RefreshStateChanged fires only when switching from enabled to disabled, and
				// before the state changes. Enabling resets the state to Idle without raising the
				// event.
				if (!value && CurrentState != RefreshDragState.Disabled)
				{
					RefreshStateChanged.SafeInvoke(RefreshDragState.Disabled);
				}
				CurrentState = value ? RefreshDragState.Idle : RefreshDragState.Disabled;
			}
		}

		private bool RefreshIsReady
		{
			// False while WaitForRefreshDone runs, so drags and state changes are ignored during a
			// refresh.
			get { return !_isWaiting && CanRefresh; }
		}

		public void Init(RectTransform spinner, Func<bool> checkIfDoneCallback = null)
		{
			_rect = GetComponent<RectTransform>();
			_checkIfDoneCallback = checkIfDoneCallback;
			_refreshDeltaSizeChange = spinner.sizeDelta.y;
		}

		public override void OnBeginDrag(PointerEventData eventData)
		{
			base.OnBeginDrag(eventData);
			if (!RefreshIsReady) return;
			CurrentState = RefreshDragState.Idle;
			// In ScrollRect, 1 is the top and 0 the bottom; 0.999 allows for a position just short
			// of the top.
			if (verticalNormalizedPosition >= 0.999f || verticalNormalizedPosition <= 0f)
			{
				_dragStart = eventData.position;
			}
			else
			{
				_dragStart = null;
			}
		}

		public override void OnDrag(PointerEventData eventData)
		{
			base.OnDrag(eventData);

			if (!RefreshIsReady) return;
			if (!_dragStart.HasValue) return;

			// Unity screen y grows upward, so pulling down gives a positive ratio. For example, a
			// start at y 1500 and a pointer at 1000 on a 2000-pixel screen gives 0.25. That lies
			// between 0.15 and 0.3, so the state becomes RefreshInitialized.
			var dragRatio = (_dragStart.Value - eventData.position).y / Screen.height;
			VerticalDragPercentage = dragRatio;

			// Dropping back below the first threshold cancels only from RefreshInitialized, not
			// from RefreshReady. A ratio exactly equal to a threshold matches no branch and leaves
			// the state unchanged.
			if (dragRatio < _minMoveForDragInit)
			{
				if (CurrentState == RefreshDragState.RefreshInitialized)
				{
					SendState(RefreshDragState.Cancelled);
				}
			}
			else if (dragRatio > _minMoveForDragInit && dragRatio < _minMoveForReleaseInit)
			{
				SendState(RefreshDragState.RefreshInitialized);
			}
			else if (dragRatio > _minMoveForReleaseInit)
			{
				SendState(RefreshDragState.RefreshReady);
			}
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			base.OnEndDrag(eventData);
			if (!RefreshIsReady) return;
			if (!_dragStart.HasValue) return;

			var dragRatio = (_dragStart.Value - eventData.position).y / Screen.height;
			VerticalDragPercentage = 0;
			// Releasing above the second threshold starts Refreshing; any shorter pull ends as
			// Cancelled.
			var newState = dragRatio > _minMoveForReleaseInit ? RefreshDragState.Refreshing : RefreshDragState.Cancelled;
			SendState(newState);

			// Without a callback no coroutine runs, and the state stays Refreshing until the next
			// drag resets it to Idle.
			if (newState == RefreshDragState.Refreshing && _checkIfDoneCallback != null)
			{
				StartCoroutine(WaitForRefreshDone());
			}
		}

		private void SendState(RefreshDragState state)
		{
			// Repeated states are dropped. Listeners get the event before HandleStateChanged runs.
			if (!RefreshIsReady || state == CurrentState) return;
			var oldState = CurrentState;
			CurrentState = state;
			RefreshStateChanged.SafeInvoke(state);
			HandleStateChanged(state, oldState);
		}

		protected virtual void HandleStateChanged(RefreshDragState newState, RefreshDragState oldState) { }

		private IEnumerator WaitForRefreshDone()
		{
			_isWaiting = true;
			var orgSizeDelta = _rect.sizeDelta;
			var loadingSizeDelta = orgSizeDelta;
			// Shrinks the rect by the spinner's height over 0.2 seconds, leaving room for the
			// spinner.
			loadingSizeDelta.y -= _refreshDeltaSizeChange;
			_rect.DOSizeDelta(loadingSizeDelta, 0.2f);

			var loadingStartTime = Time.time;
			while (!_checkIfDoneCallback())
			{
				yield return null;
			}

			if (_minimumLoadingTime > 0)
			{
				// With a 0.5 second minimum and a callback that returns true after 0.2 seconds,
				// the coroutine waits another 0.3 seconds. After 0.7 seconds of loading it does
				// not wait at all.
				var timeLeftToServe = _minimumLoadingTime - (Time.time - loadingStartTime);
				if (timeLeftToServe > 0)
				{
					yield return new WaitForSeconds(timeLeftToServe);
				}
			}
			_rect.DOSizeDelta(orgSizeDelta, 0.2f);
			// _isWaiting must be cleared first, because SendState ignores every state while
			// RefreshIsReady is false, which would drop Done.
			_isWaiting = false;
			SendState(RefreshDragState.Done);
		}

		public void Refresh()
		{
			// SetDirtyCaching marks the scroll rect for a layout rebuild.
			SetDirtyCaching();
		}

		public void ScrollToTop()
		{
		}

        public void TweenToTop()
        {
            // Normalized (0, 1) is the top. The tween length comes from the setup's Duration and
            // the rest of the setup is applied by ApplySettings.
            this.DONormalizedPos(new Vector2(0f, 1f), _scrollToTopTweenSetup.Duration).ApplySettings(_scrollToTopTweenSetup);
        }

        public void ScrollToBottom()
		{
			// Jumps instantly; (0, 0) is the bottom-left of the content.
			normalizedPosition = new Vector2(0f, 0f);
		}
	}
}
