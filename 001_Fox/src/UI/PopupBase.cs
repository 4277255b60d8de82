/*
 * Popup screen that slides a panel up from below the screen and fades a background in behind it.
 * Enabling the object starts the show animation, which calls Shown when the fade ends. Hide starts
 * the reverse animation, and Hidden runs only once the slide-out finishes. Pressing Escape presses
 * the back button when going back is allowed.
 */
using DG.Tweening;
using Fox.Extensions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Fox.UI
{
    public class PopupBase : ScreenBaseOverride
    {
        [SerializeField]
        private Ease _popupEase = Ease.InOutBack;

        [SerializeField]
        private Vector2 _popupOnAnchorMin = new Vector2(0f, 0.13f);

        [SerializeField]
        private Vector2 _popupOnAnchorMax = new Vector2(1f, 0.845f);

        /// <summary>
        /// The off anchors mirror the on anchors below the screen edge. On spans y 0.13 to 0.845
        /// and off spans −0.845 to −0.13, so the panel keeps its 0.715 height and its top sits 0.13
        /// below the bottom edge.
        /// </summary>
        [SerializeField]
        private Vector2 _popupOffAnchorMin = new Vector2(0f, -0.845f);

        [SerializeField]
        private Vector2 _popupOffAnchorMax = new Vector2(1f, -0.13f);

        [SerializeField]
        private float _transitionTime = 0.4f;

        [SerializeField]
        private float _onAlpha = 0.7f;

        [SerializeField]
        private RectTransform _popupRect;

        [SerializeField]
        private Image _background;

        [SerializeField]
        private float _offAlpha = 0f;        

        public virtual void OnEnable()
        {            
            if (_background != null)
            {
                // Resets the background to the off alpha so each show fades in from the same
                // starting point.
                _background.SetAlpha(_offAlpha);
            }

            TogglePopup(true);
        }

        protected virtual void TogglePopup(bool on)
        {
            if (on)
            {
                // Snaps to the off position before tweening, so every show starts from below even
                // if an earlier hide was interrupted.
                _popupRect.anchorMin = _popupOffAnchorMin;
                _popupRect.anchorMax = _popupOffAnchorMax;

                DOTween.To(() => _popupRect.anchorMin, x => _popupRect.anchorMin = x, _popupOnAnchorMin, _transitionTime).SetEase(_popupEase);
                DOTween.To(() => _popupRect.anchorMax, x => _popupRect.anchorMax = x, _popupOnAnchorMax, _transitionTime).SetEase(_popupEase);
                // Both anchor tweens and the fade share _transitionTime. Calling Shown on fade
                // completion therefore happens as the slide ends.
                _background.DOFade(_onAlpha, _transitionTime).OnComplete(()=> Shown());
            }
            else
            {
                DOTween.To(() => _popupRect.anchorMin, x => _popupRect.anchorMin = x, _popupOffAnchorMin, _transitionTime).SetEase(_popupEase);
                // Completion of the anchorMax tween calls DestroyPopup, which calls Hidden and so
                // deactivates the screen after it has slid out.
                DOTween.To(() => _popupRect.anchorMax, x => _popupRect.anchorMax = x, _popupOffAnchorMax, _transitionTime).SetEase(_popupEase).OnComplete(DestroyPopup);
                _background.DOFade(_offAlpha, _transitionTime);
            }
        }
        
        public override void Show(IPanelSubmitResult result, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(result, theme, isBackNav);
            // Later siblings draw over earlier ones in Unity UI, so this keeps the popup above
            // other screens under the same parent.
            transform.SetAsLastSibling();
        }
        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);
            // base.Hide only raises Hiding; the screen stays active until the slide-out tween
            // completes.
            TogglePopup(false);
        }

        protected override void CancelButtonClicked()
        {
            // Cancelling closes the popup itself with wasBack set, instead of raising
            // ScreenCancelled as the base class does.
            Hide(true);
        }

        public void DestroyPopup()
        {
            Hidden();
        }

        private void Update()
        {
            // Escape fires only when a back button is assigned and SupportsGoingBackFrom is set.
            // Invoking its onClick runs the listeners wired in Awake, which include
            // CancelButtonClicked.
            if(Input.GetKeyDown(KeyCode.Escape))
				if(BackButton != null)
                if(SupportsGoingBackFrom)
                {
                    BackButton.onClick.Invoke();
                }
        }
    }
}
