/*
 * Builds the settings screen. SettingsPanel connects utility and debug buttons to the game
 * manager, store service and screen manager. SettingsSection keeps a local UserSettings copy that
 * mirrors the player's toggles. Initialize gets the services and calls SettingsSection.Setup to
 * create that copy, then builds one toggle per stage and per possible passenger from a shared
 * prefab and passes each to the section. Show refreshes each control from current state before the
 * base class displays the panel. Toggle changes go into the local copy and reach the game manager
 * only when they differ from the stored settings.
 */
using System;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using static Valdaro.Core.ContentManager;
using Valdaro.Services;
using Valdaro.User;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class SettingsPanel : ScreenBaseOverride
    {
        /// <summary>
        /// Every read and write of the speed multiplier and the endless bypass flag goes through
        /// the shared object ContentManager exposes, so changes made here affect whatever else
        /// reads it.
        /// </summary>
        private static GameConstants GameConstants => ContentManager.GameConstants;

        [UsedImplicitly, SerializeField]
        private SettingsSection _settingsSection;

        [UsedImplicitly, SerializeField]
        private Button _resetUserButton;

        [UsedImplicitly, SerializeField]
        private GameObject _unlockPanel;

        [UsedImplicitly, SerializeField]
        private Button _unlockLiftsButton;

        [UsedImplicitly, SerializeField]
        private GameObject _lockPanel;

        [UsedImplicitly, SerializeField]
        private Button _lockLiftsButton;

        [UsedImplicitly, SerializeField]
        private Button _languageSelectionButton;

        [UsedImplicitly, SerializeField]
        private Button _creditsButton;

        [UsedImplicitly, SerializeField]
        private Button _sendLogsButton;

        [UsedImplicitly, SerializeField]
        private Button _addCoinsButton;

        [UsedImplicitly, SerializeField]
        private Button _resetIapButton;

        [UsedImplicitly, SerializeField]
        private Button _disableLevelsButton;

        /// <summary>
        /// Shows "&lt; Open &gt;" or "&lt; Close &gt;" to match whether the levels panel is
        /// currently visible.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _diableLevelsButtonLabel;

        [UsedImplicitly, SerializeField]
        private Button _enablePassengersButton;

        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _enablePassengersButtonLabel;

        [UsedImplicitly, SerializeField]
        private Button _enableObjectiveCompleteButton;

        [UsedImplicitly, SerializeField]
        private Button _enableTransparentUIButton;

        [UsedImplicitly, SerializeField]
        private Button _enableEndlessButton;

        [UsedImplicitly, SerializeField]
        private Button _disableEndlessButton;

        /// <summary>
        /// Used for both level and passenger toggles; Initialize expects a TextMeshProUGUI and a
        /// Toggle among the instance's children.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private GameObject _uiLevelTogglePrefab;

        [UsedImplicitly, SerializeField]
        
        private GameObject _settingsPassengerPanel;
        [UsedImplicitly, SerializeField]
        private GameObject _settingsLevelsPanel;

        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _versionInfoLabel;

        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _speedFactorLabel;

        [UsedImplicitly, SerializeField]
        private Slider _speedFactorSlider;

        /// <summary>
        /// Each entry binds a slider to a named property on the endless stage's first objective;
        /// see UpdateEndlessSlider.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private System.Collections.Generic.List<EndlessSettingsSliderSetup> _endlessSettingsSliders;

        /// <summary>
        /// Their spacing is recalculated from the screen width on every Show.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private System.Collections.Generic.List<HorizontalLayoutGroup> _layoutGroups;

        [UsedImplicitly, SerializeField]
        private Button _debugSettingsButton;

        [UsedImplicitly, SerializeField]
        private GameObject _debugSettings;

        /// <summary>
        /// Inspector-filled binding between one slider, its label text and the objective property
        /// it writes.
        /// </summary>
        [Serializable]
        private class EndlessSettingsSliderSetup
        {
            [UsedImplicitly, SerializeField]
            private Slider _endlessSlider;
            [UsedImplicitly, SerializeField]
            private string _prefixInLabel;
            [UsedImplicitly, SerializeField]
            private TextMeshProUGUI _label;
            /// <summary>
            /// Must equal a property name on the objective's runtime type, because
            /// UpdateEndlessSlider looks it up by reflection.
            /// </summary>
            [UsedImplicitly, SerializeField]
            private string _propertyToUpdate;

            public Slider Slider => _endlessSlider;
            public TextMeshProUGUI Label => _label;
            public string Prefix => _prefixInLabel;
            public string PropertyToUpdate => _propertyToUpdate;
        }
        
        private IGameManager _gameManager;
        private IStoreService _storeService;
        private ValdaroScreenManager _screenManager;

        [UsedImplicitly]
        private void Start()
        {
            // Each handler below reads _gameManager, _storeService or _screenManager, which
            // Initialize assigns.
            _sendLogsButton.SafeAddListenerWithTap(SendAllLogs);

            // This button may be left unassigned, so its handler is attached only when it exists.
            if (_resetUserButton != null)
            {
                _resetUserButton.SafeAddListenerWithTap(() =>
                {
                    // The reset runs only from the confirm callback; the cancel callback is null,
                    // so cancelling only closes the popup.
                    _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.ResetUserConfirmHead,
                        ScriptLocalization.Popups.ResetUserConfirmText, ScriptLocalization.Popups.ResetUserConfirmOK,
                        ScriptLocalization.Popups.ResetUserConfirmCancel,
                        delegate
                        {
                            Debug.Log("Reset");
                            _gameManager.ResetUserStats();

                            // The result popup is shown 0.75 seconds after the stats reset,
                            // through the base class Delay, instead of in the same call.
                            Delay(0.75f, delegate
                            {
                                _screenManager.ShowPopup<GenericPopup>().Init(ScriptLocalization.Popups.ResetUserHead,
                                    ScriptLocalization.Popups.ResetUserText, null, ScriptLocalization.Popups.ResetUserButton, null, null);
                            });
                        }, null);
                });
            }

            // After changing lift ownership, ToggleLockButtons swaps which of the lock and unlock
            // panels is visible.
            _unlockLiftsButton.SafeAddListenerWithTap(() =>
            {
                _gameManager.UnlockAllLifts();
                ToggleLockButtons();
            });

            _debugSettingsButton.SafeAddListenerWithTap(() =>
            {
                // Flips the debug settings block between visible and hidden on each tap.
                _debugSettings.SetActive(!_debugSettings.activeSelf);
            });
            
            _lockLiftsButton.SafeAddListenerWithTap(() =>
            {
                _gameManager.LockAllLifts();
                ToggleLockButtons();
            });

            _addCoinsButton.SafeAddListenerWithTap(() =>
            {
                _gameManager.AddDebugCoins(5000);
            });

            _languageSelectionButton.SafeAddListenerWithTap(() =>
            {
                _screenManager.ShowPopup<LanguageSelectionPopup>();
            });
            
            _creditsButton.SafeAddListenerWithTap(() =>
            {
                _screenManager.ShowPopup<CreditsPopup>();
            });

            _resetIapButton.SafeAddListenerWithTap(() =>
            {
                // The popup is chosen in the restore callback, so its text depends on the reported
                // success rather than on the tap.
                _storeService.InitiateProductRestore(succeeded =>
                {
                    var popup = _screenManager.ShowPopup<GenericPopup>();

                    if (succeeded)
                    {
                        popup.Init(ScriptLocalization.Popups.IAPSuccessHead, ScriptLocalization.Popups.IAPSuccessText,
                            ScriptLocalization.Popups.IAPSuccessButton);
                    }
                    else
                    {
                        popup.Init(ScriptLocalization.Popups.IAPFailedHead, ScriptLocalization.Popups.IAPFailedText,
                            ScriptLocalization.Popups.IAPFailedButton);
                    }
                });
            });
            
            // Despite the name, this only opens or closes the level toggle list; the toggles
            // inside change which stages are ignored.
            _disableLevelsButton.SafeAddListenerWithTap(() =>
                {
                    if (_settingsLevelsPanel.activeSelf)
                    {
                        _diableLevelsButtonLabel.text = "< Open >";
                        _settingsLevelsPanel.SetActive(false);
                    }
                    else
                    {
                        _diableLevelsButtonLabel.text = "< Close >";
                        _settingsLevelsPanel.SetActive(true);
                    }
                });

            _enablePassengersButton.SafeAddListenerWithTap(() =>
                {
                    if (_settingsPassengerPanel.activeSelf)
                    {
                        _enablePassengersButtonLabel.text = "< Open >";
                        _settingsPassengerPanel.SetActive(false);
                    }
                    else
                    {
                        _enablePassengersButtonLabel.text = "< Close >";
                        _settingsPassengerPanel.SetActive(true);
                    }
                });
            
            // Calls EnableDebug; the button name ties it to objective completion.
            _enableObjectiveCompleteButton.SafeAddListenerWithTap(() =>
            {
                _gameManager.EnableDebug();
            });
            
            _enableTransparentUIButton.SafeAddListenerWithTap(() =>
            {
                // Only switches the flag on; no button here sets it back to false.
                _screenManager.UseDebugTransparentUI = true;
            });
            
            _enableEndlessButton.SafeAddListenerWithTap(() =>
            {
                // Both endless buttons write the shared flag and then ToggleEndlessButtons shows
                // only the button that undoes the new state.
                GameConstants.BypassHasCompletedAllStages = true;
                ToggleEndlessButtons();
            });
            
            _disableEndlessButton.SafeAddListenerWithTap(() =>
            {
                GameConstants.BypassHasCompletedAllStages = false;
                ToggleEndlessButtons();
            });
        }

        protected override void Initialize()
        {
            // The three service fields are set here and used by the Start handlers and by Show.
            _gameManager = this.GetGameManager();
            _storeService = this.GetStoreService();
            _screenManager = this.GetScreenManager();
            // Setup must run before the loops below, because ConnectLevelToggle and
            // ConnectPassengerToggle read the local settings it creates.
            _settingsSection.Setup();

            // Clearing both containers first keeps each stage and passenger to one toggle if
            // Initialize runs more than once.
            _settingsLevelsPanel.transform.DestroyAllChildren();
            _settingsPassengerPanel.transform.DestroyAllChildren();
            _debugSettingsButton.gameObject.SetActive(false);
            _debugSettingsButton.gameObject.SetActive(false);
            
            foreach (var stage in ContentManager.Stages)
            {
                var t = Instantiate(_uiLevelTogglePrefab, _settingsLevelsPanel.transform);
                t.name = "LevelToggle";
                // The first text component in the prefab instance is used as the toggle's caption,
                // here the stage Id.
                t.GetComponentInChildren<TextMeshProUGUI>().text = stage.Id;
                var toggle = t.GetComponentInChildren<Toggle>();
                _settingsSection.ConnectLevelToggle(toggle, stage);
            }
            
            // Each item here is a PassengerSetup, labelled by its ColorId and wired through
            // ConnectPassengerToggle.
            foreach (var stage in ContentManager.Stages.PossiblePassengers)
            {
                var t = Instantiate(_uiLevelTogglePrefab, _settingsPassengerPanel.transform);
                t.name = "PassengerToggle";
                t.GetComponentInChildren<TextMeshProUGUI>().text = stage.ColorId;
                var toggle = t.GetComponentInChildren<Toggle>();
                _settingsSection.ConnectPassengerToggle(toggle, stage);
            }
        }

        public override void Show(IPanelSubmitResult result, IGUITheme theme, bool isBackNav = false)
        {
            // Reloads the toggles from the game manager's settings, so changes made elsewhere show
            // on each opening.
            _settingsSection.Update();
            _versionInfoLabel.text = _gameManager.VersionInfo;
            // The slider is set first so the label below and the slider show the same multiplier.
            _speedFactorSlider.value = GameConstants.GameSpeedMultiplier;
            UpdateSpeedFactorValue(GameConstants.GameSpeedMultiplier);

            // Each configured endless slider rewrites its label and pushes its current value into
            // the objective by index.
            foreach (var settingsEndlessSlider in _endlessSettingsSliders)
            {
                UpdateEndlessSlider(_endlessSettingsSliders.IndexOf(settingsEndlessSlider));
            }
            ToggleLockButtons();
            ToggleEndlessButtons();

            foreach (var group in _layoutGroups)
            {
                // Spacing scales with screen width: a 1080-pixel-wide screen gives 1080 / 25 =
                // 43.2 units between items.
                group.spacing = Screen.width / 25f;
                group.ForceRefresh();
            }
            
            // Calls the base Show only after all values are refreshed.
            base.Show(result, theme, isBackNav);
        }

        private void SendAllLogs()
        {
            _gameManager.SendAllLogs(true);
            // The popup confirms right after SendAllLogs(true) returns; nothing here checks
            // whether sending succeeded.
            _screenManager.ShowPopup<GenericPopup>().Init("Publish logs", "Logs has been sent. Thank you!", null, "OK", null, null);
        }

        public void UpdateSpeedFactorValue(float val)
        {
            // Also writes the multiplier back, so this label update changes game speed. "F" uses
            // the culture's default decimals, e.g. 1.5 shows as 1.50 where that is two.
            _speedFactorLabel.text = "Speed Factor: " + val.ToString("F");
            GameConstants.GameSpeedMultiplier = val;
        }

        public void UpdateEndlessSlider(int indexOfSlider)
        {
            // The index comes from Show's loop or from a caller, and it must be inside the list's
            // range.
            var settingsEndlessSlider = _endlessSettingsSliders[indexOfSlider];
            settingsEndlessSlider.Label.text = settingsEndlessSlider.Prefix + " " + settingsEndlessSlider.Slider.value.ToString("F");
                        
            // First throws if the endless stage has no objectives, so at least one must exist.
            var objective = ContentManager.Stages.EndlessStage.Objectives.First();
            PropertyInfo pInfo = objective.GetType().GetProperty(settingsEndlessSlider.PropertyToUpdate);
            // Convert.ChangeType fits the float slider value to the property's type; for an int
            // property, 3.6 becomes 4.
            pInfo.SetValue(objective, Convert.ChangeType(settingsEndlessSlider.Slider.value, pInfo.PropertyType));
        }

        private void ToggleLockButtons()
        {
            // All is true for an empty lift list as well, so with no lifts the lock panel is
            // shown.
            var isUnlocked = _gameManager.AvailableLifts.All(l => l.IsOwned);
            _unlockPanel.SetActive(!isUnlocked);
            _lockPanel.SetActive(isUnlocked);
        }
        
        private void ToggleEndlessButtons()
        {
            var isEnabled = GameConstants.BypassHasCompletedAllStages;
            // The parents are toggled rather than the buttons, so each button's surrounding
            // container hides with it.
            _enableEndlessButton.transform.parent.gameObject.SetActive(!isEnabled);
            _disableEndlessButton.transform.parent.gameObject.SetActive(isEnabled);
        }
    }

    [Serializable]
    public class SettingsSection
    {
        [UsedImplicitly, SerializeField]
        private Toggle _leftHandToggle;

        [UsedImplicitly, SerializeField]
        private Image _leftHandBG;

        [UsedImplicitly, SerializeField]
        private Image _rightHandBG;

        [UsedImplicitly, SerializeField]
        private Toggle _musicToggle;

        [UsedImplicitly, SerializeField]
        private Toggle _sfxToggle;

        [UsedImplicitly, SerializeField]
        private Toggle _vibroToggle;

        [UsedImplicitly, SerializeField]
        private Button _shareButton;

        [UsedImplicitly, SerializeField]
        private Button _rateButton;
        
        /// <summary>
        /// Working copy edited by the toggles. UpdateIfNeeded compares it with the game manager's
        /// settings before applying it.
        /// </summary>
        private UserSettings _localSettings;
        private IGameManager _gameManager;
        private IValdaroAppServices _appServices;

        public void Setup()
        {
            _gameManager = this.GetGameManager();
            _appServices = this.GetAppServices();
            
            // Chosen once per Setup by platform and captured by the rate button handler below.
            string AppID = (Application.platform == RuntimePlatform.Android)
                ? "YOUR_ANDROID_PACKAGE_NAME"
                : "YOUR_IOS_APP_ID";

            // The copy is created and filled by Update before any toggle handler is attached here.
            _localSettings = new UserSettings();
            Update();

            // Each toggle handler below writes one field of the local copy and then lets
            // UpdateIfNeeded decide whether to push it.
            _leftHandToggle.SafeAddListenerWithTap(val =>
            {
                _localSettings.UseLeftHandedMode = val;
                UpdateIfNeeded();

                // Without a left-hand image, the setting is still saved but no fade runs.
                if (_leftHandBG == null)
                {
                    return;
                }

                if (val)
                {
                    _leftHandBG.DOFade(1, 0.3f);
                    _rightHandBG.DOFade(0, 0.3f);
                }
                else
                {
                    _leftHandBG.DOFade(0, 0.3f);
                    _rightHandBG.DOFade(1, 0.3f);
                }
            });

            _musicToggle.SafeAddListenerWithTap(val =>
            {
                _localSettings.UseMusic = val;
                UpdateIfNeeded(); 
            });

            _sfxToggle.SafeAddListenerWithTap(val =>
            {
                _localSettings.UseSfx = val;
                UpdateIfNeeded();
            });
            
            // The vibration toggle is only shown when iOSHapticFeedback reports support, but its
            // handler is attached either way.
            _vibroToggle.gameObject.SetActive(iOSHapticFeedback.Instance.IsSupported());
            _vibroToggle.SafeAddListenerWithTap(val =>
            {
                _localSettings.UseVibro = val;
                UpdateIfNeeded();
            });

            _shareButton.SafeAddListenerWithTap(() =>
            {
                _appServices.ShowShareAppSheet(null, true);
            });

            _rateButton.SafeAddListenerWithTap(() =>
            {
                // Opens the store page for the platform ID chosen at the start of Setup.
                NPBinding.Utility.OpenStoreLink(AppID);
            });
        }

        private void UpdateIfNeeded()
        {
            // Avoids calling UpdateSettings when a toggle change leaves the stored settings
            // unchanged.
            if (_gameManager.Settings.HasChanges(_localSettings))
            {
                _gameManager.UpdateSettings(_localSettings);
            }
        }

        public void Update()
        {
            // The local copy is overwritten from the game manager's current settings, then each
            // toggle is set from that copy.
            _localSettings.Read(_gameManager.Settings);
            _leftHandToggle.isOn = _localSettings.UseLeftHandedMode;
            _musicToggle.isOn = _localSettings.UseMusic;
            _sfxToggle.isOn = _localSettings.UseSfx;
            _vibroToggle.isOn = _localSettings.UseVibro;
            
            if (_leftHandBG != null)
            {
                if (_leftHandToggle.isOn)
                {
                    _leftHandBG.DOFade(1, 0.3f);
                    _rightHandBG.DOFade(0, 0.3f);
                }
                else
                {
                    _leftHandBG.DOFade(0, 0.3f);
                    _rightHandBG.DOFade(1, 0.3f);
                }
            }
        }

        public void ConnectLevelToggle(Toggle toggle, Stage stage)
        {
            // A toggle that is on means the stage is ignored, so it starts on for stages
            // ShouldIgnoreStage reports.
            toggle.isOn = _localSettings.ShouldIgnoreStage(stage);
            toggle.SafeAddListenerWithTap(isOn =>
            {
                // The Contains check keeps each stage Id in IgnoredStages at most once.
                if (isOn && !_localSettings.IgnoredStages.Contains(stage.Id))
                {
                    _localSettings.IgnoredStages.Add(stage.Id);
                }
                else if (!isOn)
                {
                    // RemoveAll drops every copy of the Id, so a stage turned off is no longer
                    // ignored even if the list held it twice.
                    _localSettings.IgnoredStages.RemoveAll(s => s == stage.Id);
                }

                UpdateIfNeeded();
            });
        }
        
        public void ConnectPassengerToggle(Toggle toggle, PassengerSetup passenger)
        {
            // Inverted meaning: on means the passenger is locked, so an unlocked passenger starts
            // with the toggle off.
            toggle.isOn = !_gameManager.UserStats.HasPassengerUnlocked(passenger);
            toggle.SafeAddListenerWithTap(isOn =>
            {
                if (!isOn)
                {
                    _gameManager.UnlockPassenger(passenger);
                }
                else
                {
                    _gameManager.LockPassenger(passenger);
                }

                // Lock and unlock go straight to the game manager; this call only pushes any
                // pending change in the local settings copy.
                UpdateIfNeeded();
            });
        }
    }
}
