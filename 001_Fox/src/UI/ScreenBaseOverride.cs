/*
 * Adds a mask-scale and fade transition on top of the base screen's Show, Hide and Hidden logic,
 * but only when the matching transition mode is PanelControlled. Show grows the mask or fades the
 * panel in, and fades a dark overlay out. Hide fades the panel and shrinks the mask on back
 * navigation. Hidden then resets everything for the next Show.
 */
using DG.Tweening;
using Fox.Extensions;
using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.UI;

namespace Fox.UI
{
    public class ScreenBaseOverride : ScreenBase
    {
        [UsedImplicitly]
        [SerializeField]
        private float _fadeDuration = .75f;

        [UsedImplicitly]
        [SerializeField]
        private Ease _inEase = Ease.InSine;

        [UsedImplicitly]
        [SerializeField]
        private Ease _outEase = Ease.OutSine;

        [SerializeField]
        [UsedImplicitly]
        private Transform _mask;

        [SerializeField]
        [UsedImplicitly]
        private Image _blackerImage;

        public Transform Mask              => _mask;
        public float FadeDuration          => _fadeDuration;
        public Ease  InEase                => _inEase;
        public Ease  OutEase               => _outEase;

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);

            // Leaves the base transition alone unless the panel itself drives it.
            if (InTransitionMode != ScreenInTransitionMode.PanelControlled)
                return;

            if (!isBackNav)
            {
                PanelCanvasGroup.alpha = 1;
                // On forward entry the mask starts near zero, not at zero, and grows to 2.5x over
                // the fade duration to reveal the panel.
                _mask.localScale = new Vector3(0.001f, 0.001f, 1);
                _mask.DOScale(new Vector3(2.5f, 2.5f, 1), _fadeDuration).SetEase(_inEase);
                _blackerImage.SetAlpha(.65f);
                _blackerImage.DOFade(0, _fadeDuration);
            }
            else
            {
                // On back entry the mask does not grow: it starts at full size and the panel fades
                // in instead.
                _mask.transform.localScale = new Vector3(2.5f, 2.5f, 1);
                PanelCanvasGroup.alpha = 0;
                PanelCanvasGroup.DOFade(1, _fadeDuration);
                _blackerImage.SetAlpha(.65f);
                _blackerImage.DOFade(0, _fadeDuration);
            }
        }

        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);

            if (OutTransitionMode != ScreenInTransitionMode.PanelControlled)
                return;

            // The panel fade waits half the duration and then runs for the other half, so with
            // 0.75 it runs from 0.375 to 0.75 seconds.
            PanelCanvasGroup.DOFade(0, _fadeDuration / 2f).SetDelay(_fadeDuration / 2f);

            if (wasBack)
                _mask.DOScale(new Vector3(.001f, .001f, 1), _fadeDuration).SetEase(_outEase);
        }

        public override void Hidden()
        {
            base.Hidden();

            if (OutTransitionMode != ScreenInTransitionMode.PanelControlled)
                return;

            // Restores the forward-entry starting state: a shrunken mask, an opaque panel and a
            // clear overlay.
            _mask.localScale = new Vector3(0.001f, 0.001f, 1);
            PanelCanvasGroup.alpha = 1;
            _blackerImage.SetAlpha(0f);
        }
    }
}
