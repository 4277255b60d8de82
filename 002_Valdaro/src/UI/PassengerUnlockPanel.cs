/*
 * Runs the screen shown after a stage that unlocked passengers. Show styles the share card from
 * the first unlocked passenger's profile and drops the title in. After three seconds it opens that
 * passenger's bio popup, whose delegate slides the bottom buttons and the share card into view.
 * The share card is a two-step control tracked by _shareImageIsShowing: a first share tap brings
 * the card in, and a later tap captures the screenshot rect and opens the native share sheet. When
 * no passengers were unlocked, Show skips the screen by pressing the menu button itself, whose
 * destination Init sets.
 */
using System;
using System.Collections;
using Fox.Extensions;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Sharing;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Valdaro.UI
{
    public class PassengerUnlockPanel : ScreenBaseOverride
    {
        [UsedImplicitly, SerializeField]
        private Button _menuButton;
        
        [UsedImplicitly, SerializeField]
        private RectTransform _movableRect;
        
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _titleLabel;
        
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _titleBackLabel;
        
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _titleShadowLabel;

        [UsedImplicitly, SerializeField] 
        private List<PassengerImageVisualiser> _passengers;

        [UsedImplicitly, SerializeField]
        private RectTransform _bottomButtonsRect;
        
        [UsedImplicitly, SerializeField] 
        private RectTransform _shareImageHolder;
        
        [UsedImplicitly, SerializeField] 
        private Image _shareImage;
        
        [UsedImplicitly, SerializeField] 
        private Button _closeShareButton;
        
        [UsedImplicitly, SerializeField] 
        private Button _shareButton;
        
        [UsedImplicitly, SerializeField] 
        private Button _shareImageButton;
        
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _iJustUnlockedBackgroundLabel;
        
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _shareImageLabelBackground;

        [UsedImplicitly, SerializeField]
        private RectTransform _screenShotRenderRect;

        [UsedImplicitly, SerializeField]
        private Image _bigShareSprite;
        
        /// <summary>
        /// True only once the share card has finished rotating into view. It decides whether a
        /// share-button tap opens the card or shares it.
        /// </summary>
        private bool _shareImageIsShowing;

        private ValdaroScreenManager _screenManager;
        
        private AnalyticsManager _analyticsManager;
        private IGameManager _gameManager;

        protected override void Initialize()
        {
            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _analyticsManager = this.GetAnalyticsManager();
        }

        [UsedImplicitly]
        void Start()
        {
            _screenManager = this.GetScreenManager();
            
            _closeShareButton.SafeAddListenerWithTap(delegate
            {
                // Screen input stays blocked until the slide-out finishes. The flag drops at once,
                // so a share tap after closing reopens the card instead of sharing.
                _screenManager.CanvasGroup.interactable = false;
                _shareImageIsShowing = false;
                _shareImageHolder.DOAnchorPosY(-330, 0.5f).OnComplete(delegate
                {
                    _screenManager.CanvasGroup.interactable = true;
                });
                _shareImageHolder.DOLocalRotate(new Vector3(0f, 0f, -90f), 0.5f);
            });

            _shareButton.SafeAddListenerWithTap(delegate
            {
                if(!_shareImageIsShowing)
                {
                    _screenManager.CanvasGroup.interactable = false;

                    _shareImageHolder.DOAnchorPosY(150f, 0.4f).SetEase(Ease.OutSine);
                    // The completion hook sits on the 0.6s rotation, the longer of the two tweens,
                    // so input returns and the flag is set only after the card settles.
                    _shareImageHolder.DOLocalRotate(Vector3.zero, 0.6f).SetEase(Ease.OutBack).OnComplete(delegate
                    {
                        _shareImageIsShowing = true;
                        _screenManager.CanvasGroup.interactable = true;
                    });
                    return;
                }
                SharePassengerUnlock();
            });
            
            _shareImageButton.SafeAddListenerWithTap(delegate
            {
                if (_shareImageIsShowing)
                {
                    SharePassengerUnlock();
                }
            });
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            // The capture rect stays hidden except during a screenshot. The menu button is
            // re-enabled here because its own tap handler disables it.
            _screenShotRenderRect.gameObject.SetActive(false);
            _menuButton.interactable = true;

            var unlockedPassengers = _gameManager.Session.PreviousStage.UnlockedPassengers;
            if (unlockedPassengers != null && unlockedPassengers.Count > 0)
            {
                // Zero-duration tweens snap the buttons and the share card to their off-screen
                // starting points: the buttons below, the card lowered and turned -90 degrees.
                _bottomButtonsRect.DOAnchorPosY(-150f, 0f);
                _shareImageHolder.DOAnchorPosY(-200, 0f);
                _shareImageHolder.DOLocalRotate(new Vector3(0f, 0f, -90f), 0f);
                // Only the first unlocked passenger's profile styles the share card, even when
                // several were unlocked.
                _iJustUnlockedBackgroundLabel.color = unlockedPassengers[0].Profile.ShareImageLabelBackgroundColor;
                _shareImageLabelBackground.color = unlockedPassengers[0].Profile.ShareImageLabelBackgroundColor;
                _shareImage.sprite = unlockedPassengers[0].Profile.ShareImage;
                _bigShareSprite.sprite = unlockedPassengers[0].Profile.ShareImage;
            
                // From() makes each title label start 400 units up and fall to its placed position
                // over 0.35s after a 0.5s wait.
                _titleLabel.rectTransform.DOAnchorPosY(400f, 0.35f).SetEase(Ease.OutCubic).From().SetDelay(0.5f);
                _titleBackLabel.rectTransform.DOAnchorPosY(400f, 0.35f).SetEase(Ease.OutCubic).From().SetDelay(0.5f);
                _titleShadowLabel.rectTransform.DOAnchorPosY(400f, 0.35f).SetEase(Ease.OutCubic).From().SetDelay(0.5f);

                var soundManager = this.GetSoundManager();
                soundManager.PlayClip("PassengerUnlockHeadingAppear", 0.5f);
            
                float buttonsMoveInDuration = 0f;

                buttonsMoveInDuration = 0.3f;
                Delay(3f, () =>
                {
                    // The delegate handed to the bio popup raises the buttons to y 220 over 0.3s.
                    // It then brings the share card in after the same 0.3s and marks it showing
                    // once the rotation ends.
                    _screenManager.ShowPopup<BioPopup>().Init(unlockedPassengers[0].Profile.Id, false, delegate
                    {
                        _bottomButtonsRect.DOAnchorPosY(220f, buttonsMoveInDuration).SetEase(Ease.InOutSine);
                        _shareImageHolder.DOAnchorPosY(150f, 0.4f).SetEase(Ease.OutSine).SetDelay(buttonsMoveInDuration);
                        _shareImageHolder.DOLocalRotate(Vector3.zero, 0.6f).SetEase(Ease.OutBack).SetDelay(buttonsMoveInDuration).OnComplete(delegate
                        {
                            _shareImageIsShowing = true;
                        });
                    });
                });
            
                // base.Show is called only in this branch, so the empty case never shows the
                // panel.
                base.Show(previousPanelResult, theme, isBackNav);
            }
            else
            {
                // With nothing unlocked, the panel deactivates and fires the menu button's click
                // on a zero delay, sending the player wherever Init pointed it.
                Delay(0f, () => {
                    gameObject.SetActive(false);
                    _menuButton.onClick.Invoke();
                });
            }
        }

        public void Init(StageOutroCompletedData data = null)
        {
            _menuButton.SafeAddListenerWithTap(delegate
            {
                // Disabling the button stops a double tap from opening two screens. Null data
                // leads to the selection panel; otherwise the stage-completed panel receives the
                // same data.
                _menuButton.interactable = false;
                if (data == null)
                {
                    _screenManager.ShowScreen<SelectionPanel>();
                }
                else
                {
                    _screenManager.ShowScreen<StageCompletedPanel>().Init(data);
                }
            }); 
        }

        private void SharePassengerUnlock()
        {
            StartCoroutine(SharePassengerUnlockAsync(Application.persistentDataPath + "/newPassengerShare.png"));
        }

        IEnumerator SharePassengerUnlockAsync(string filePath)
        {
            //Show screenShotMask rect
            _screenShotRenderRect.gameObject.SetActive(true);
            
            // Waiting one frame lets the newly activated capture rect lay out. WaitForEndOfFrame
            // then makes ReadPixels copy the finished frame.
            yield return 0;
            
            yield return new WaitForEndOfFrame();
            
            // The rect is converted to screen pixels through the panel's canvas, so the texture
            // matches the capture area's on-screen size. For example, a 600x800 pixel rect yields
            // a 600x800 texture read from its bottom-left corner.
            var noSrollmaskRect = _screenShotRenderRect.GetScreenSpacePixelRect(Canvas);
            var screenshot = new Texture2D((int)noSrollmaskRect.width, (int)noSrollmaskRect.height);
                
            screenshot.ReadPixels(new Rect(noSrollmaskRect.min.x, noSrollmaskRect.min.y, noSrollmaskRect.width, noSrollmaskRect.height), 0, 0);
            screenshot.Apply();

            //For writing to file
            if (Application.isEditor && !string.IsNullOrEmpty(filePath))
            {
                var bytes = screenshot.EncodeToPNG();
                Object.Destroy(screenshot);

                System.IO.File.WriteAllBytes(filePath, bytes);
            }
            
            _screenShotRenderRect.gameObject.SetActive(false);
            
            var shareSheet = new ShareSheet();
            shareSheet.AttachImage(screenshot);
            
            // Anchors the share sheet's popover to the last touch before showing it.
            // FinishedSharing is passed as the completion callback.
            NPBinding.UI.SetPopoverPointAtLastTouchPosition();
            NPBinding.Sharing.ShowView(shareSheet, FinishedSharing);

            // The ids of all unlocked variations are joined for analytics, so ids A and B become
            // "A, B".
            var idString = _gameManager.Session.PreviousStage.UnlockedPassengerVariations.Select(pv => pv.Id).Aggregate((current, next) => current + ", " + next);
            _analyticsManager.ReportPassengerUnlockShare(idString);
        }
        
        void FinishedSharing (eShareResult _result) 
        {
            Debug.Log("Sharing succeeded");
        }
    }
}
