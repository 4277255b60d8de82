using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class LeaderboardPanel : UIListPanel<LeaderboardItem, ILeaderboardEntry>
    {
        [UsedImplicitly] [SerializeField] private CanvasGroup _scrollGroup = null;
        [UsedImplicitly] [SerializeField] private int _numberOfEntriesIOS = 10;
        [UsedImplicitly] [SerializeField] private int _numberOfEntriesAndroid = 10;

        [UsedImplicitly] [SerializeField] private LeaderboardItem _topPlayerItem = null;

        [UsedImplicitly] [SerializeField] private LeaderboardItem _myPlayerItem = null;

        [UsedImplicitly] [SerializeField] private GameObject _notConnectedToGameCenterGO = null;

        [UsedImplicitly] [SerializeField] private GameObject _highScoresPanelGO = null;

        [UsedImplicitly] [SerializeField] private Button _connectToGameServicesButton = null;

        [UsedImplicitly] [SerializeField] private TextMeshProUGUI _infoLabel = null;

        [UsedImplicitly] [SerializeField] private Image _spinngerImage = null;

        [UsedImplicitly] [SerializeField] private ScrollRect _leaderboardScroller = null;

        [UsedImplicitly] [SerializeField] private Image _localPlayerBottomTop3Image = null;

        [UsedImplicitly] [SerializeField] private GameObject _localPlayerBottomImageTop3GO = null;
        [UsedImplicitly] [SerializeField] private GameObject _localPlayerBottomImageNotTop3GO = null;


        [UsedImplicitly] [SerializeField] private TextMeshProUGUI _localPlayerBottomImageTop3Label = null;
        [UsedImplicitly] [SerializeField] private TextMeshProUGUI _localPlayerBottomImageNotTop3Label = null;

        [UsedImplicitly] [SerializeField] private LogHelper _logger = LogHelper.CreateDefaults(nameof(LeaderboardPanel));

        [UsedImplicitly] [SerializeField] private Sprite[] _localPlayerBottomPlacementSprites = null;

        private ILeaderboardManager _manager;

        private LeaderboardGroup _currentGroup;
        private readonly float _fadeDuration = 0.4f;
        private ValdaroScreenManager _screenManager;
        private IGameManager _gameManager;


        protected override void Initialize()
        {
            base.Initialize();
            _manager = this.GetLeaderboardManager();
            _screenManager = this.GetScreenManager();
            _gameManager = this.GetGameManager();
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);
            _myPlayerItem.gameObject.SetActive(false);
            _topPlayerItem.gameObject.SetActive(false);
            _infoLabel.text = "";
            _spinngerImage.SetAlpha(0);


            var connectedToGC = (_manager.GlobalLeaderboard.IsAvailable &&
                                 NPBinding.GameServices.LocalUser.IsAuthenticated) || Application.isEditor;
            _notConnectedToGameCenterGO.SetActive(!connectedToGC);
        }

        public override void Shown(bool isBackNav = false)
        {
            base.Shown(isBackNav);

            bool shouldLogin = (!_manager.GlobalLeaderboard.IsAvailable ||
                                !NPBinding.GameServices.LocalUser.IsAuthenticated) && !Application.isEditor;
            if (!shouldLogin)
            {
                LoadGroup(_currentGroup, true);
                return;
            }

            _manager.GlobalLeaderboard.Init(true, success =>
            {
                if (success)
                {
                    LoadGroup(_currentGroup, true);
                }
                else
                {
                    ShowFailPopup();
                }
            });
        }

        private void ShowFailPopup()
        {
            _screenManager.HideValdaroLoader();

            var popUp = _screenManager.ShowPopup<GenericPopup>();

            popUp.Init(
                ScriptLocalization.Popups.AdsFailedHead,
                ScriptLocalization.Leaderboards.NoConnection,
                null,
                ScriptLocalization.Popups.IAPSuccessButton);
        }

        private void LoadGroup(LeaderboardGroup group, bool useFade)
        {
            ShowInfo(ScriptLocalization.Leaderboards.LoadingScores);
            _spinngerImage.DOFade(1f, _fadeDuration);
            _highScoresPanelGO.SetActive(true);

            var duration = useFade ? _fadeDuration : 0f;


            _localPlayerBottomImageNotTop3GO.SetActive(false);
            _localPlayerBottomImageTop3GO.SetActive(false);


            _scrollGroup.DOFade(0, duration);

            var numberOfEntries = 10;
#if UNITY_IOS
            numberOfEntries = _numberOfEntriesIOS;
#elif UNITY_ANDROID
            numberOfEntries = _numberOfEntriesAndroid;
#endif
            _manager.GetLeaderboard(group, numberOfEntries,
                (success, entries, localEntry, error) =>
                {
                    if (!success)
                    {
                        ShowInfo(ScriptLocalization.Leaderboards.NoConnection);
                        _spinngerImage.DOFade(0f, 0.2f);
                        this.HandleError(Errors.FailedToLoadHighscore);
                    }
                    else
                    {
                        var entriesArray = entries.ToArray();
                        _logger.LogInfo("entriesArray in panel  = " + entriesArray.Length);
                        if (entriesArray.Length == 0)
                        {
                            SetupEmptyPanel();
                        }
                        else
                        {
                            _logger.LogInfo("local user found, name is = " + localEntry.Name);
                            _leaderboardScroller.enabled = entriesArray.Length > 10;
                            _topPlayerItem.SetupItem(entriesArray.FirstOrDefault());

                            _myPlayerItem.SetupItem(localEntry);
                            var placementString = localEntry.Placement == 0 ? "-" : localEntry.Placement.ToString();
                            _localPlayerBottomImageTop3Label.text = placementString;
                            _localPlayerBottomImageNotTop3Label.text = placementString;
                            if (localEntry.Placement < 4 && localEntry.Placement > 0)
                            {
                                _localPlayerBottomTop3Image.sprite = _localPlayerBottomPlacementSprites.Length > localEntry.Placement
                                    ? _localPlayerBottomPlacementSprites[localEntry.Placement]
                                    : _localPlayerBottomPlacementSprites[0];

                                _localPlayerBottomImageTop3GO.SetActive(true);
                            }
                            else
                            {
                                if (localEntry.Placement < 0)
                                {
                                    var popUp = _screenManager.ShowPopup<GenericPopup>();
                                    popUp.Init(ScriptLocalization.Leaderboards.PrivateProfileHeader,
                                        ScriptLocalization.Leaderboards.PrivateProfileText,
                                        null,
                                        ScriptLocalization.Popups.IAPSuccessButton);
                                }
                                else
                                {
                                    _localPlayerBottomImageNotTop3GO.SetActive(true);
                                }
                            }

                            _myPlayerItem.gameObject.SetActive(true);
                            _topPlayerItem.gameObject.SetActive(true);

                            if (entriesArray.Length == 1 && localEntry.Placement >= 0)
                            {
                                SetupEmptyPanel(true);
                            }
                            else
                            {
                                var others = entriesArray.Skip(1).ToArray();
                                CreateItems(others);
                                UpdateItems(others);
                                _infoLabel.DOFade(0f, duration);
                                _leaderboardScroller.verticalNormalizedPosition = 0f;
                                _spinngerImage.DOFade(0f, _fadeDuration);
                                _scrollGroup.DOFade(1, duration);
                            }
                        }
                    }
                });
        }

        private void ShowInfo(string message)
        {
            _infoLabel.CrossFadeTo(message);
        }

        private void AutFailedOnIOS()
        {
            _notConnectedToGameCenterGO.SetActive(false);
            ShowInfo(ScriptLocalization.Leaderboards.AutFailedIOS);
        }


        private void SetupEmptyPanel(bool singleScoreOnly = false)
        {
            _spinngerImage.DOFade(0f, 0.4f);
            ShowInfo(
                singleScoreOnly ? ScriptLocalization.Leaderboards.SingleScore : ScriptLocalization.Leaderboards.NoScoresYet);
        }

        public override void PrepareForPrefabSave()
        {
            base.PrepareForPrefabSave();
            _highScoresPanelGO.SetActive(false);
        }
    }
}
