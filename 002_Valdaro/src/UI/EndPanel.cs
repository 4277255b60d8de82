/*
 * End-of-stage screen that offers a new endless run or a return to the menu. It plays a sound cue
 * on show and maps the Escape key to the menu button.
 */
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class EndPanel : ScreenBaseOverride
    {
        [UsedImplicitly, SerializeField]
        private Button _letsPlayButton;
        [UsedImplicitly, SerializeField]
        private Button _playAgainButton;
        [UsedImplicitly, SerializeField]
        private Button _menuButton;
        
        private ValdaroScreenManager _screenManager;
        private IGameManager _gameManager;
        private ISoundManager _soundManager;

        protected override void Initialize()
        {
            base.Initialize();

            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();

            _letsPlayButton.SafeAddListenerWithTap(() =>
            {
                // Disabled on the first tap so the game can't be restarted twice; Show turns it
                // back on. The current game is quit before the HUD is shown and the endless stage
                // is started.
                _letsPlayButton.interactable = false;
                var stage = ContentManager.Stages.EndlessStage;
                _gameManager.QuitCurrentGame();
                _screenManager.ShowScreen<HUDPanel>();
                _gameManager.StartNextObjective(stage);
            });
            
            _menuButton.SafeAddListenerWithTap(() =>
            {
                _gameManager.QuitCurrentGame();
                NavigateTo<SelectionPanel>();
            });
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);
            _soundManager.PlayClip("StageCompletedHeadingAppear");
            _letsPlayButton.interactable = true;
        }

        [UsedImplicitly]
        private void Update()
        {
            // Escape only acts when the screen manager accepts input and no popup is open, so it
            // doesn't act on the panel underneath a popup.
            if (Input.GetKeyDown(KeyCode.Escape) && _screenManager.CanvasGroup.interactable && !_screenManager.IsShowingAnyPopup())
            {
                _menuButton.onClick.Invoke();
            }
        }
    }
}
