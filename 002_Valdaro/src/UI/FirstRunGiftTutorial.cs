/*
 * Plays the first-launch gift intro: Init activates the object, makes the backdrop, arrow, gift
 * button and welcome popup invisible, then fades and scales them in on staggered delays. The gift
 * button accepts taps only after the arrow has faded in; a tap fades everything out and shows the
 * gift panel through the screen manager passed to Init.
 */
using DG.Tweening;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class FirstRunGiftTutorial : NorreVio
    {
        [UsedImplicitly, SerializeField]
        private CanvasGroup _welcomePopupCanvasGroup;
        
        [UsedImplicitly, SerializeField]
        private RectTransform _welcomePopupRectTransform;
        
        [UsedImplicitly, SerializeField]
        private Image _background;
        
        [UsedImplicitly, SerializeField]
        private Image _arrowImage;

        [UsedImplicitly, SerializeField]
        private Image _giftImage;

        [UsedImplicitly, SerializeField]
        private Button _giftButton;

        public void Init(ValdaroScreenManager screenManager)
        {
            gameObject.SetActive(true);
            
            // Blocked during the intro so the gift cannot be opened before the animation ends.
            _giftButton.interactable = false;
            _giftButton.SafeAddListenerWithTap(() =>
            {
                // Blocked again at once so a second tap during the fade-out cannot show the gift
                // panel twice.
                _giftButton.interactable = false;
                _welcomePopupCanvasGroup.DOFade(0.0f, 0.3f);
                _arrowImage.DOFade(0.0f, 0.3f);
                _background.DOFade(0.0f, 0.3f);
                _giftButton.transform.DOScale(0.0f, 0.3f);
                screenManager.ShowScreen<GiftPanel>();
            });
            
            // Everything starts invisible so the delayed tweens below bring it in from nothing.
            _background.SetAlpha(0.0f);
            _arrowImage.SetAlpha(0.0f);
            _giftButton.transform.localScale = Vector3.zero;
            _welcomePopupRectTransform.transform.localScale = Vector3.zero;
            
            _welcomePopupCanvasGroup.alpha = 0.0f;
            
            // Timeline: backdrop 2.0 to 2.5 s, button and popup scale 2.2 to 2.95 s, popup fade
            // 2.2 to 3.0 s, arrow 3.2 to 3.7 s, and the button becomes tappable at about 3.7 s.
            _background.DOFade(1.0f, 0.5f).SetDelay(2f);
            _arrowImage.DOFade(1.0f, 0.5f).SetDelay(3.2f).OnComplete(() =>
            {
                _giftButton.interactable = true;
            });
            
            _giftButton
                .transform
                .DOScale(1f, 0.75f)
                .SetEase(screenManager.ButtonAnimationCurve)
                .SetDelay(2.2f);
            _welcomePopupCanvasGroup.DOFade(1f, 0.8f).SetDelay(2.2f);
            _welcomePopupRectTransform
                .transform
                .DOScale(1f, 0.75f)
                .SetEase(screenManager.ButtonAnimationCurve)
                .SetDelay(2.2f);
        }
    }
}
