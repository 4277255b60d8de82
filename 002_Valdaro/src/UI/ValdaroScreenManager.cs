/*
 * Extends the shared ScreenManager to drive this game's screen flow. In Awake it subscribes to the
 * game manager's game-over, stage-completed and outro-completed events and to the deeplink
 * handler. Each event is routed to the right screen after a fixed delay or an ad. Screen, popup
 * and back navigation play transition clips, and ShowScreenNoAudio bypasses that clip. At startup
 * a white overlay can offer a tutorial-skip window before ProceedToCorrectScreen picks the first
 * screen. LoadCutscene starts loading the crown cutscene when a stage completes, and StartCutscene
 * waits for that load later. Gift codes from deeplinks are tracked in a seen-list that lives for
 * this object's lifetime.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class ValdaroScreenManager : ScreenManager
    {
        [UsedImplicitly, SerializeField]
        private Transform _placementDummy;
        [UsedImplicitly, SerializeField]
        private Image _whiteOnStartOverlay;
        [UsedImplicitly, SerializeField]
        private Color _debugSkipColor;
        [UsedImplicitly, SerializeField]
        private Image _loaderBackgroundImage;
        [UsedImplicitly, SerializeField]
        private Image _loaderBackgroundSpinner;
        [UsedImplicitly, SerializeField]
        private AnimationCurve _buttonAnimationCurve;
        [UsedImplicitly, SerializeField]
        private LiftScroller _liftScroller;

        [Header("Debug previewing")] [SerializeField]
        private DebugConnections _debugConnections;

        public Transform PlacementDummy => _placementDummy;

        /// <summary>
        /// Readiness is delegated entirely to the game manager.
        /// </summary>
        public override bool IsReady => _gameManager.IsReady;

        public AnimationCurve ButtonAnimationCurve => _buttonAnimationCurve;

        /// <summary>
        /// True between ShowValdaroLoader and HideValdaroLoader.
        /// </summary>
        public bool IsShowingLoadingPanel { get; private set; }
        public bool UseDebugTransparentUI { get; set; }

        /// <summary>
        /// Multi-touch is turned on whenever tutorial skipping is allowed, because the skip gesture
        /// in AddStartScreen needs three or more touches.
        /// </summary>
        protected override bool EnableMultiTouch => Valdaro.Core.ContentManager.GameConstants.StartValues.AllowTutorialSkip  || base.EnableMultiTouch;

        private IGameManager _gameManager;
        private ISoundManager _soundManager;
        private IAdsManager _adsManager;
        private IDeeplinksHandler _deeplinksHandler;
        /// <summary>
        /// Assigned by LoadCutscene when a final stage completes; StartCutscene waits on it.
        /// </summary>
        private AsyncOperation _cutsceneLoadOperation;

        [System.Serializable]
        public class DebugConnections
        {
            [SerializeField] private Canvas _canvasToEnable;
            [SerializeField] private Camera _cameraToEnable;
            [SerializeField] private GameObject _valdaroLoaderObject;
            [SerializeField] private GameObject _tutorialCamOffsetObject;

            /// <summary>
            /// With debugMode true, enables the debug canvas and camera and hides the loader and
            /// tutorial camera offset objects; with false, it does the reverse.
            /// </summary>
            public void Toggle(bool debugMode)
            {
                _canvasToEnable.enabled = debugMode;
                _cameraToEnable.enabled = debugMode;

                _tutorialCamOffsetObject.SetActive(!debugMode);
                _valdaroLoaderObject.SetActive(!debugMode);                
            }
        }

        /// <summary>
        /// Builds whose cloud build target name is in this list never get the tutorial-skip window.
        /// </summary>
        private string[] _externalTargetNames = new string[]
        {
            "major-frank-external",
            "android"
        };
        
        
        [UsedImplicitly]
        private void Awake()
        {
            _gameManager = this.GetGameManager();
            _gameManager.GameOver += ShowGameOverScreen;
            _gameManager.StageCompleted += LoadCutscene;
            _gameManager.StageOutroCompleted += ShowProgressScreen;
            
            _soundManager = this.GetSoundManager();
            _adsManager = this.GetAdsManager();

            _deeplinksHandler = this.GetDeeplinksHandler();
            _deeplinksHandler.NewDeeplinkDetected += NewDeepLinkDetected;
            
            // The canvas starts disabled with the start overlay fully opaque and the loader
            // invisible; ProceedToCorrectScreen later fades the overlay out.
            Canvas.enabled = false;
            _whiteOnStartOverlay.SetAlpha(1f);
            _loaderBackgroundImage.SetAlpha(0f);
            _loaderBackgroundSpinner.SetAlpha(0f);
        }

        protected override void AddStartScreen()
        {
            // The skip window opens only when the build target is not in the list above, tutorial
            // skipping is allowed, and the tutorial is not yet completed.
            if (!_externalTargetNames.Contains(RuntimeBuildInfo.Manifest.CloudBuildTargetName) &&
                Valdaro.Core.ContentManager.GameConstants.StartValues.AllowTutorialSkip && !_gameManager.UserStats.HasCompletedTutorial)
            {
                // For the 1-second colour tween, each update checks for three or more touches, or
                // a held mouse button in the editor, and calls SkipTutorial. The first screen is
                // chosen only in OnComplete, after the window has closed.
                _whiteOnStartOverlay.DOColor(_debugSkipColor, 1f).SetLoops(1, LoopType.Yoyo).OnUpdate(
                    () =>
                    {
                        if (Input.touchCount >= 3 || Application.isEditor && Input.GetMouseButton(0))
                        {
                            _gameManager.SkipTutorial();
                        }
                    }).OnComplete(ProceedToCorrectScreen);
                return;
            }

            ProceedToCorrectScreen();
        }

        /// <summary>
        /// Calls the base ShowScreen directly, so the TransitionZoomIn clip added by the override
        /// below is not played.
        /// </summary>
        public TScreen ShowScreenNoAudio<TScreen>(IPanelSubmitResult content = null) where TScreen : ScreenBase
        {
            return base.ShowScreen<TScreen>(content);
        }
        
        public override TScreen ShowScreen<TScreen>(IPanelSubmitResult content = null)
        {
            _soundManager.PlayClip("TransitionZoomIn");
            return base.ShowScreen<TScreen>(content);
        }

        public override void HideScreen(ScreenBase screenToHide, bool wasBack = false)
        {
            base.HideScreen(screenToHide, wasBack);
            _soundManager.PlayClip("TransitionZoomOut");
        }

        public void ToggleLiftSelectorInteraction(bool on)
        {
            // The scroller speed is set to 1 when interaction is on and 0 when it is off.
            _liftScroller.Speed = !on ? 0 : 1;
        }

        public override TPopup ShowPopup<TPopup>(IPanelSubmitResult content = null)
        {
            _soundManager.PlayClip("PopUpOpen");
            TPopup instantiated = base.ShowPopup<TPopup>(content);

            // The close clip is attached to each popup instance when it is shown, so it plays
            // whenever that popup hides.
            instantiated.Hiding += () => _soundManager.PlayClip("PopUpClose");
            return instantiated;
        }

        public override void NavigateBack()
        {
            base.NavigateBack();
            this.GetSoundManager().PlayClip("ButtonBackTap");
        }

        /// <summary>
        /// Returning players go to the gift-code panel if an unseen gift code is waiting, otherwise
        /// to SelectionPanel. Players still in the tutorial go to the HUD and their next objective
        /// starts.
        /// </summary>
        private void ProceedToCorrectScreen()
        {
            var delay = 1f;

            if (_gameManager.UserStats.HasCompletedTutorial)
            {
                if (HasAnyUnseenGiftCodes()) GoToForcedGiftCodePanel();
                else ShowScreenNoAudio<SelectionPanel>();
            }
            else
            {
                // The tutorial path starts fading the overlay after 0.5 seconds instead of 1
                // second.
                delay = 0.5f;
                ShowScreenNoAudio<HUDPanel>();
                _gameManager.StartNextObjective();
            }

            // The overlay is moved to the last sibling so it covers the newly shown screen while
            // it fades out.
            _whiteOnStartOverlay.transform.SetAsLastSibling();
            _whiteOnStartOverlay.DOFade(0f, 1f).SetDelay(delay);
        }

        /// <summary>
        /// The checks run in order: tutorial stage; final stage with TowerCompletedSession equal to
        /// SessionCount, which plays the cutscene; any other final stage, which returns to
        /// selection; stage-end ad; and finally the normal progress animation. For example, a final
        /// stage completed when both counters are 7 starts the cutscene.
        /// </summary>
        private void ShowProgressScreen(StageOutroCompletedData data)
        {
            if (data.StageSession.Stage.IsTutorial)
            {
                ShowScreenAsync<ProgressPanel>(
                    0.75f,
                    screen => screen.AnimateIntro());
                
                return;
            }
            
            if (data.WasFinalStage && _gameManager.UserStats.TowerCompletedSession == _gameManager.Profile.SessionCount)
            {
                StartCoroutine(StartCutscene());
                
                return;
            }
            
            if (data.WasFinalStage)
            {
                _gameManager.QuitCurrentGame();
                ShowScreen<SelectionPanel>();
                
                return;
            }
            
            if (data.StageSession.Stage.ShowAdOnCompletion
                && !_gameManager.UserStats.AdsDisabled
                && Valdaro.Core.ContentManager.GameConstants.UseAdsOnStageComplete)
            {
                // The ad is a rewarded video for every stage except the two stage IDs named here.
                bool isRewardedVideo = data.StageSession.Stage.Id != "Gold Mine" && data.StageSession.Stage.Id != "Subway";
                // The ad callback ignores its arguments and always continues to the progress
                // screen.
                _adsManager.ShowAd(_gameManager.StageSession, (related, res) =>
                {
                    HandleStageCompletedAdResult(data);
                }, isRewardedVideo);
                
                return;
            }
            
            ShowScreenAsync<ProgressPanel>(
                0.75f,
                screen => screen.AnimateProgress(data));
        }

        void LoadCutscene(StageCompletedData data)
        {
            // The cutscene scene is loaded early, when the stage completes, so StartCutscene
            // usually finds it ready after the outro.
            if (data.WasFinalStage && !_gameManager.UserStats.HasCompletedAllStages())
            {
                _cutsceneLoadOperation = SceneManager.LoadSceneAsync("Cutscene_Crown", LoadSceneMode.Additive);
            }
        }
        
        IEnumerator StartCutscene()
        { 
            // StartCutscene waits one second, then checks the load operation once per frame until
            // it is done.
            yield return new WaitForSeconds(1f);
            
            //finish load cutscene
            while (!_cutsceneLoadOperation.isDone)
            {
                yield return null;
            }
            
            // The controller is looked up in the loaded scene; when the cutscene ends,
            // EndSharePanel is shown.
            var cutscene = FindObjectOfType<CutsceneController>();
            
            cutscene.StartCutscene(
                () =>
                {
                    ShowScreen<EndSharePanel>();
                });
        }
        
        #region Ad Completed Handlers
        private void HandleStageCompletedAdResult(StageOutroCompletedData data)
        {
            ShowScreenAsync<ProgressPanel>(0f, screen => screen.AnimateProgress(data));
        }
        #endregion
        
        #region Full Screens
        /// <summary>
        /// A tutorial failure fades to black, restarts and resumes the game, then fades back in. A
        /// new record outside endless-mode stages shows the record screen after 2 seconds. Any
        /// other failure shows the game-over screen after 2.4 seconds.
        /// </summary>
        private void ShowGameOverScreen(ObjectiveFailedData data)
        {
            if(data.Stage.IsTutorial)
            {
                Delay(1.3f, () => 
                {                
                    FadeToBlack(1.25f, 1f, () => 
                    {
                        _gameManager.Restart();
                        _gameManager.Resume();                   
                        FadeFromBlack(1f);
                    });
                });
                return;
            }

            if (_gameManager.UserStats.HasNewRecord && !(data.Stage.IsEndlessModeStage))
            {
                Delay(2f, ()=>
                {
                    var panel = ShowScreen<NewFloorRecordPanel>();
                    panel.Init(data);
                });
                return;
            }

            Delay(2.4f, ()=>
            {
                var panel = ShowScreen<GameOverPanel>();
                panel.Init(data);
            });  
        }

        #endregion

        /// <summary>
        /// Shows the dimming loader above every screen and makes the canvas non-interactive until
        /// HideValdaroLoader is called; optionally also disables the lift scroller.
        /// </summary>
        public void ShowValdaroLoader(bool pauseLiftScroller = false, float duration = 0.5f)
        {
            if (pauseLiftScroller)
            {
                _liftScroller.enabled = false;
            }

            IsShowingLoadingPanel = true;
            // Moving the loader to the last sibling draws it above every screen; HideValdaroLoader
            // moves it back to the first sibling.
            _loaderBackgroundImage.transform.gameObject.transform.SetAsLastSibling();
            
            CanvasGroup.interactable = false;
            //Block normal touch input to current screen

            _loaderBackgroundImage.DOKill();
            // The background dims to 80% opacity, and the spinner fades to full opacity over the
            // same duration.
            _loaderBackgroundImage.DOFade(0.8f, duration);
            _loaderBackgroundSpinner.DOFade(1f, duration);
        }

        public void HideValdaroLoader(bool unPauseLiftScroller = false, float duration = 0.3f)
        {
            IsShowingLoadingPanel = false;
            
            CanvasGroup.interactable = true;
            //Allow normal touch input to current screen

            if (unPauseLiftScroller)
            {
                _liftScroller.enabled = true;
            }

            // Any running fades are killed first, so a fade-in still in progress cannot override
            // this fade-out.
            _loaderBackgroundImage.DOKill();
            _loaderBackgroundImage.DOFade(0f, duration);
            _loaderBackgroundSpinner.DOKill();
            _loaderBackgroundSpinner.DOFade(0f, duration);

            _loaderBackgroundImage.transform.gameObject.transform.SetAsFirstSibling();
        }

        public void AddBlackBackground()
        {
            // Reuses the start overlay as an instant full black cover; the zero-duration fades
            // apply at once.
            _whiteOnStartOverlay.color = Color.black;
            _whiteOnStartOverlay.DOFade(1, 0f);
        }

        public void RemoveBlackbackground()
        {
            _whiteOnStartOverlay.color = Color.white;
            _whiteOnStartOverlay.DOFade(0, 0f);
        }

        #region Deep Link Gift Code Checks

        /// <summary>
        /// Gift-code IDs already acted on in this session; the list is created lazily and a null
        /// list means none have been seen.
        /// </summary>
        private List<string> _seenDeepLinkIds;

        private void NewDeepLinkDetected()
        {
            // The handler acts only when a gift code is present and has not been seen yet.
            if (!_deeplinksHandler.TryGetDeeplinkedData("GiftCodeId", out string code) || HasSeenDeepLinkID(code)) return;

            // On the listed menu screens the forced gift-code panel opens; on the pause screen
            // only the info popup appears. On any other screen the code stays unseen, so
            // HasAnyUnseenGiftCodes can still pick it up later.
            bool eligibleScreen = IsShowingScreen<SelectionPanel>() || IsShowingScreen<CoinStorePanel>() ||
                                  IsShowingScreen<GiftPanel>() || IsShowingScreen<SettingsPanel>() ||
                                  IsShowingScreen<TowerStageSelectionPanel>();
            bool eligibleScreenNoStageSession = IsShowingScreen<CoinStorePanel>() && _gameManager.StageSession == null;
            if (eligibleScreen || eligibleScreenNoStageSession) GoToForcedGiftCodePanelInternal(code);
            else if (IsShowingScreen<PausePanel>()) ShowGiftInfoPopupInternal(code);
        }

        private void ShowGiftInfoPopupInternal(string code, UnityAction cancelAction = null)
        {
            // Marking the code as seen before showing the popup keeps a repeat of the same
            // deeplink from opening it again.
            ConfirmGiftCodeSeen(code);
            ShowPopup<PickupPopup>().InitAvailableGift(cancelAction);
        }

        public void ShowGiftInfoPopup(UnityAction cancelAction = null)
        {
            _deeplinksHandler.TryGetDeeplinkedData("GiftCodeId", out string code);
            ShowGiftInfoPopupInternal(code, cancelAction);
        }

        private void GoToForcedGiftCodePanelInternal(string code)
        {
            ConfirmGiftCodeSeen(code);
            // Passing true to Init opens the gift-code panel in its forced mode.
            ShowScreenNoAudio<GiftCodesPanel>().Init(true);
        }

        private void GoToForcedGiftCodePanel()
        {
            _deeplinksHandler.TryGetDeeplinkedData("GiftCodeId", out string code);
            GoToForcedGiftCodePanelInternal(code);
        }

        public bool HasAnyUnseenGiftCodes()
        {
            return _deeplinksHandler.TryGetDeeplinkedData("GiftCodeId", out string code) && !HasSeenDeepLinkID(code);
        }

        private bool HasSeenDeepLinkID(string id) { return _seenDeepLinkIds != null && _seenDeepLinkIds.Contains(id); }

        /// <summary>
        /// Adds the ID only if it is not already in the list, so the list never holds duplicates.
        /// </summary>
        private void ConfirmGiftCodeSeen(string id)
        {
            if (_seenDeepLinkIds == null)
            {
                _seenDeepLinkIds = new List<string>();
            }

            if (!_seenDeepLinkIds.Contains(id))
            {
                _seenDeepLinkIds.Add(id);
            }
        }

        #endregion
    }
}
