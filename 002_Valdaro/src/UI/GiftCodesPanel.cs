/*
 * Runs the gift-code screen, from code entry to claiming the gift. A code is typed on a pad field
 * or prefilled from deeplink data, then sent to the gift-code service on submit. On success it
 * reveals the gift with timed tweens and sound, and spawns a power-up model under the game camera.
 * Claiming fades everything out, destroys that model and shows the selection screen. The deeplink
 * code and id fields are shared between loading, submitting and confirming. The spawned model is
 * shared between the reveal and the claim.
 */
using DG.Tweening;
using Fox;
using Fox.Data;
using Fox.Extensions;
using Fox.Services;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Core.Data;
using Valdaro.Core.ViewModels;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class GiftCodesPanel : ScreenBaseOverride
    {
        #region Editor Fields

        [UsedImplicitly] [SerializeField] private Button _goBackButton;
        [UsedImplicitly] [SerializeField] private Button _claimGiftButton;
        [SerializeField] private Transform _padTransform;
        
        [SerializeField] private TMPro.TextMeshProUGUI _giftReceivedSubLabel;
        [SerializeField] private TMPro.TextMeshProUGUI _giftReceivedHeadLabel;
        [SerializeField] private TMPro.TextMeshProUGUI _giftReceivedHeadShadowLabel;
        [SerializeField] private CanvasGroup _inputAndPadCanvasGroup;
        [SerializeField] private CanvasGroup _newGiftLabelCanvasGroup;
        [SerializeField] private ParticleSystem _giftParticles;
        [SerializeField] private InputPadConnectedField _padField;
        [UsedImplicitly] [SerializeField] private CanvasGroup _claimGiftCanvasGroup;

        [SerializeField] private LinkConfiguration _linkConfig;

        #endregion

        #region Private Fields

        /// <summary>
        /// Holds the last code and id read from deeplink data. The id is sent with a redemption
        /// only while the typed input still equals this code.
        /// </summary>
        private string _giftCode = "";
        private string _giftCodeId = "";
        private IGiftCodeService _giftCodeService;
        private IGiftCodeView _currentGiftCode;
        private IDeeplinksHandler _linkService;
        private IGameManager _gameManager;
        private ValdaroScreenManager _screenManager;
        private ISoundManager _soundManager;
        /// <summary>
        /// Model spawned on a successful redemption; ClaimGift shrinks and destroys it.
        /// </summary>
        private GameObject _giftPrefab;

        #endregion

        #region Initialization

        /// <summary>
        /// Resolves the services and subscribes to deeplink and pad events. Show, Init and the
        /// handlers all use these fields, so this must run before them.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            _giftCodeService = this.GetGiftCodeService();
            _linkService = this.GetDeeplinksHandler();
            // Lets a deeplink that arrives while the panel exists refill the pad.
            _linkService.NewDeeplinkDetected += NewDeeplinkDetected;
            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _padField.TextChanged += TextChanged;
            _claimGiftButton.SafeAddListenerWithBackTap(ClaimGift);
        }

        /// <summary>
        /// With forcedView the back button always leads to the selection screen instead of
        /// navigating back through history.
        /// </summary>
        public void Init(bool forcedView)
        {
            if (forcedView)
            {
                _goBackButton.SafeAddListenerWithBackTap(() =>
                {
                    _screenManager.ShowScreen<SelectionPanel>();
                });
            }
            else
            {
                _goBackButton.SafeAddListenerWithBackTap(_screenManager.NavigateBack);
            }
        }
        

        #endregion

        #region Show / Hide

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);
            // Resets every animated element to its start state: pad and gift labels scaled to
            // zero, labels emptied, claim group hidden and inert. This way each visit replays the
            // intro.
            _padTransform.localScale = Vector3.zero;
            _inputAndPadCanvasGroup.alpha = 1;
            _giftReceivedHeadLabel.transform.localScale = Vector3.zero;
            _giftReceivedHeadShadowLabel.transform.localScale = Vector3.zero;
            _giftReceivedSubLabel.transform.localScale = Vector3.zero;
            _giftReceivedHeadLabel.text = "";
            _giftReceivedSubLabel.text = "";
            _giftReceivedHeadShadowLabel.text = "";
            _newGiftLabelCanvasGroup.alpha = 1;
            _claimGiftCanvasGroup.interactable = false;
            _claimGiftCanvasGroup.blocksRaycasts = false;
            _claimGiftButton.interactable = true;
            _claimGiftCanvasGroup.alpha = 0;
            _padField.SetText("");
            // The pad grows to full size over 0.7 s after a 0.55 s delay, so it settles at 1.25 s.
            _padTransform.DOScale(1, 0.7f)
                .SetDelay(0.55f)
                .SetEase(_screenManager.ButtonAnimationCurve);
            _goBackButton.gameObject.SetActive(true); //Reset for fixes..
            // The link is loaded after the pad is cleared, so a deeplinked code replaces the empty
            // text. The submit state is then read from the pad's final contents.
            LoadGiftCodeFromLink();
            SubmitButton.interactable = _padField.IsComplete;
        }

        #endregion

        #region Action Handling

        protected override void SubmitButtonClicked()
        {
            base.SubmitButtonClicked();
            // Incomplete input stops here, before any sound, loader or service call.
            if (!_padField.IsComplete)
            {
                return;
            }

            _soundManager.PlayClip("ButtonTap");
            _screenManager.ShowValdaroLoader();
            // Example: a link gave code X with id Y. Typing X sends Y; editing the text to
            // anything else sends a null id.
            var giftId = _padField.CurrentInput == _giftCode ? _giftCodeId : null;
            _giftCodeService.RedeemGift(giftId, _padField.CurrentInput,
                (code, receivedGift) =>
                {
                    _screenManager.HideValdaroLoader();
                    // A code other than OK (200) is treated as a failure and cast to ResultCode for
                    // the error text; OK means the gift was granted.
                    if (code != Fox.Data.Errors.OK.Code)
                    {
                        HandleRedeemError((ResultCode) code);
                    }
                    else
                    {
                        HandleConfirmedGift(receivedGift);
                    }
                });
        }

        private void TextChanged(string currentText, bool isComplete)
        {
            // Keeps submit enabled only while the pad reports complete input.
            SubmitButton.interactable = isComplete;
        }

        private void NewDeeplinkDetected()
        {
            LoadGiftCodeFromLink();
        }

        private void LoadGiftCodeFromLink()
        {
            // The id is read even when no code follows. The pad is filled only if the service
            // accepts the code.
            _linkService.TryGetDeeplinkedData("GiftCodeId", out _giftCodeId);
            if (!_linkService.TryGetDeeplinkedData("GiftCode", out _giftCode))
            {
                return;
            }

            if (_giftCodeService.CanUseGiftCode(_giftCode))
            {
                _padField.SetText(_giftCode);
            }
        }

        #endregion

        #region Redeem Callbacks

        /// <summary>
        /// Shows a localized error popup whose body comes from the result code. The cancel label is
        /// null, so the popup's back button stays hidden.
        /// </summary>
        private void HandleRedeemError(ResultCode resultCode)
        {
            _screenManager
                .ShowPopup<GenericPopup>()
                .Init(ScriptLocalization.Popups.AdsFailedHead, resultCode.ToErrorString(),
                    ScriptLocalization.Popups.ResetUserButton, null);
        }

        private void HandleConfirmedGift(IGiftView gift)
        {
            // The deeplink is consumed only when an id was present. Clearing the id stops a later
            // success from consuming again.
            if (!string.IsNullOrEmpty(_giftCodeId))
            {
                _linkService.ConsumeLink();
                _giftCodeId = null;
            }
            //Get prefab, spawn 2D/3D (transform is set correctly) and follow camera so it's always in the same pos
            PowerUp gifted = null;
            // Only power-up gifts are looked up. Any other type, or an unknown name, leaves gifted
            // null: the labels stay empty and no model spawns, but the reveal still runs.
            if (gift.Type == GiftType.PowerUp)
            {
                gifted = ContentManager.PowerUps.GetItemById(gift.GiftName);
            }

            if (gifted != null)
            {
                _giftReceivedHeadLabel.text = gifted.ReceivedAsGiftHead;
                _giftReceivedHeadShadowLabel.text = gifted.ReceivedAsGiftHead;
                _giftReceivedSubLabel.text = gifted.ReceivedAsGiftSub;
                _giftPrefab = Instantiate(gifted.GiftedPrefab, _gameManager.GameCamera.transform);
                // Zero-duration tweens place the model at once: 2.25 forward and 0.5 down in
                // camera-local space.
                _giftPrefab.transform.DOLocalMoveZ(2.25f, 0);
                _giftPrefab.transform.DOLocalMoveY(-0.5f, 0);
            }

            // The claim group fades in from 2.5 s to 3.0 s. It becomes clickable only when the
            // fade completes, so claim cannot be tapped mid-reveal.
            _claimGiftCanvasGroup.DOFade(1, 0.5f).SetDelay(1f + 1.5f).OnComplete(() =>
            {
                _claimGiftCanvasGroup.blocksRaycasts = true;
                _claimGiftCanvasGroup.interactable = true;
            });
            _inputAndPadCanvasGroup.DOFade(0, 0.2f);
            _goBackButton.gameObject.SetActive(false);
            // The headline and its shadow scale in from 0.3 s to 1.0 s, with particles starting
            // alongside. The sub label follows from 0.6 s to 1.3 s.
            _giftReceivedHeadLabel.transform.DOScale(1, 0.7f)
                .SetDelay(0.3f)
                .SetEase(_screenManager.ButtonAnimationCurve).OnStart(() =>
                {
                    _giftParticles.Play();
                });
            _giftReceivedHeadShadowLabel.transform.DOScale(1, 0.7f)
                .SetDelay(0.3f)
                .SetEase(_screenManager.ButtonAnimationCurve);
            _giftReceivedSubLabel.transform.DOScale(1, 0.7f)
                .SetDelay(0.6f)
                .SetEase(_screenManager.ButtonAnimationCurve);
            _soundManager.PlayClip("GiftReveal");
            _soundManager.PlayClip("DailyGiftOpen");
        }

        private void ClaimGift()
        {
            _soundManager.PlayClip("DailyGiftClaim");
            // Disabled at once so a second tap cannot start another claim sequence.
            _claimGiftButton.interactable = false;
            _newGiftLabelCanvasGroup.DOFade(0, 0.3f);
            _claimGiftCanvasGroup.DOFade(0, 0.2f);
            _giftParticles.Play();

            // The null check covers reveals where no power-up model was spawned.
            if (_giftPrefab != null)
                _giftPrefab.transform.GetChild(0).DOScale(0, 0.5f);
            // The 0.7 s wait outlasts the 0.5 s shrink before the model is removed and the screen
            // switches.
            Delay(0.7f,()=>
            {
                Destroy(_giftPrefab);
                _screenManager.ShowScreen<SelectionPanel>();
            });
        }

        #endregion

        #region Back Key Handling

        [UsedImplicitly]
        private void Update()
        {
            // Escape counts only on the frame it is pressed, while the screen canvas is
            // interactable and no popup is open.
            if (!Input.GetKeyDown(KeyCode.Escape) || !_screenManager.CanvasGroup.interactable ||
                _screenManager.IsShowingAnyPopup())
            {
                return;
            }

            // Acts as a back-button tap only while that button is visible. It is hidden after a
            // successful redemption, so Escape does nothing during the reveal.
            if (_goBackButton.gameObject.activeInHierarchy)
                _goBackButton.onClick.Invoke();
        }

        #endregion
    }
}
