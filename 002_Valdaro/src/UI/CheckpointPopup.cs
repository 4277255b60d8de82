/*
 * Sets up a checkpoint popup offering either a restart or a resume from a given stage, both
 * returning to the HUD and starting the next objective. Managers are fetched in Start, and the
 * button handlers use them when tapped. Each button disables itself on tap to block repeat
 * presses, and Init turns both back on. If the play count reaches 3, ads are not disabled and the
 * game setting allows it, an ad runs first, and the game only goes on from its completion
 * callback, whatever the result.
 */
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using Button = UnityEngine.UI.Button;

namespace Valdaro.UI
{
    public class CheckpointPopup : PopupBase
    {
        [UsedImplicitly] [SerializeField] private Button _resumeButton;
        [UsedImplicitly] [SerializeField] private Button _restartButton;

        private IGameManager _gameManager;
        private ValdaroScreenManager _screenManager;
        private ISoundManager _soundManager;
        private IAdsManager _adsManager;

        private void Start()
        {
            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _adsManager = this.GetAdsManager();
        }

        /// <summary>
        /// Init re-enables both buttons, so calling it again readies the popup for another use.
        /// </summary>
        public void Init(Stage checkpointStage, UnityAction cancelAction = null)
        {
            _restartButton.interactable = true;
            _resumeButton.interactable = true;
            
            _restartButton.SafeAddListenerWithTap(() =>
            {
                _restartButton.interactable = false;

                Hide(false);
                
                // After this ad path the press counter is reset; the path without an ad leaves it
                // alone.
                if (_gameManager.UserStats.CurrentPlayButtonPresses >= 3 && !_gameManager.UserStats.AdsDisabled &&
                    ContentManager.GameConstants.UseAdsEveryXPlay)
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    // The session and result are ignored, so a skipped or failed ad still resumes
                    // play.
                    _adsManager.ShowAd(null, (session, result) =>
                    {
                        _gameManager.ResetPlayButtonPressesStats();
                        _screenManager.ShowScreen<HUDPanel>();
                        _gameManager.StartNextObjective();
                    });
                }
                else
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    _screenManager.ShowScreen<HUDPanel>();
                    // Restart starts the next objective with no stage; resume below passes
                    // checkpointStage instead.
                    _gameManager.StartNextObjective();
                }
            });

            _resumeButton.SafeAddListenerWithTap(() =>
            {
                _resumeButton.interactable = false;
                
                Hide(false);
                
                if (_gameManager.UserStats.CurrentPlayButtonPresses >= 3 && !_gameManager.UserStats.AdsDisabled &&
                    ContentManager.GameConstants.UseAdsEveryXPlay)
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    _adsManager.ShowAd(null, (session, result) =>
                    {
                        _gameManager.ResetPlayButtonPressesStats();
                        _screenManager.ShowScreen<HUDPanel>();
                        _gameManager.StartNextObjective(checkpointStage);
                    });
                }
                else
                {
                    _soundManager.PlayClip("MainMenuPlay");
                    _screenManager.ShowScreen<HUDPanel>();
                    _gameManager.StartNextObjective(checkpointStage);
                }
            });

            base.BackButton.SafeAddListeners(() =>
            {
                Hide(true);
            }, cancelAction);
        }
    }
}
