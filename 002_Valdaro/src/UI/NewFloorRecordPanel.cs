/*
 * A screen that announces a new highest-floor record and lets the player share it.
 * Init(ObjectiveFailedData) is used after a failed run and shows the stored highest floor.
 * Init(int) is used during play, shows the given floor and plays a clip. The _isInGame flag set by
 * these two methods decides what cancelling does. In game, cancel only closes the screen. After a
 * failure, cancel opens GameOverPanel with the saved failure data. The share button renders a
 * hidden layout, captures it into a texture, opens the native share sheet and reports the share to
 * analytics.
 */
using System.Collections;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

namespace Valdaro.UI
{
    public class NewFloorRecordPanel : ScreenBaseOverride
    {
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _headlineBackgroundLabel;
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _headlineLabel;
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _shareBackgroundLabel;
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _shareLabel;
        [UsedImplicitly, SerializeField]
        private Button _shareButton;
        [UsedImplicitly, SerializeField]
        private Image _blackBackground;
        [UsedImplicitly, SerializeField]
        private RectTransform _screenShotRenderRect;
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _sheetShareLabel;
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _sheetShareLabelBG;
        
        /// <summary>
        /// Set only by the failure overload of Init; handed on to GameOverPanel when the player
        /// cancels.
        /// </summary>
        private ObjectiveFailedData _failedData;
        private StageOutroCompletedData _outroCompletedData;
        
        private ValdaroScreenManager _screenManager;
        private IAdsManager _adManager;
        private IGameManager _gameManager;
        /// <summary>
        /// Floor passed in by the in-game overload of Init; used only for the label text.
        /// </summary>
        private int _progressFloor;
        /// <summary>
        /// True after Init(int), false after Init(ObjectiveFailedData); ProceedButton reads it to
        /// choose between closing and moving on to the game-over screen.
        /// </summary>
        private bool _isInGame;

        /// <summary>
        /// Caches the screen, game and ads managers that the Init overloads and the share routine
        /// use.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this._screenManager = this.GetScreenManager();
            this._gameManager = this.GetGameManager();
            this._adManager = this.GetAdsManager();
        }
        
        private void Start()
        {
            // Registered once in Start, so repeated Show calls on this screen do not add duplicate
            // share handlers.
            _shareButton.SafeAddListenerWithTap(ShareScore);
        }

        public void Init(ObjectiveFailedData data)
        {
            _failedData = data;
            _isInGame = false;
            // The floor comes from the stored user stats, not from the failure data.
            int numFloor = _gameManager.UserStats.HighestFloor;
            _headlineLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordHeadFloor, numFloor));
            _headlineBackgroundLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordHeadFloor, numFloor));
            _shareBackgroundLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordShareFloor, numFloor));
            _shareLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordShareFloor, numFloor));
            _sheetShareLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordShareFloor, numFloor));
            _sheetShareLabelBG.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordShareFloor, numFloor));
        }

        public void Init(int floor)
        {
            _isInGame = true;
            _progressFloor = floor;
            _headlineLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordHeadFloor, _progressFloor));
            _headlineBackgroundLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordHeadFloor,  _progressFloor));
            _shareBackgroundLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordShareFloor,  _progressFloor));
            _shareLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordShareFloor,  _progressFloor));
            _sheetShareLabel.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordShareFloor,  _progressFloor));
            _sheetShareLabelBG.SetText(string.Format(I2.Loc.ScriptLocalization.Popups.TopFloorRecordShareFloor, _progressFloor));
            // The null-conditional call skips the clip when no sound manager is found.
            this.GetSoundManager()?.PlayClip("ShareMilestoneFloor");
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);

            BackButton.interactable = true;
            _blackBackground.DOFade(1, 0.5f);
                
            // The share layout stays hidden while the screen is open; it is switched on only for
            // the duration of a capture.
            _screenShotRenderRect.gameObject.SetActive(false);
        }

        protected override void CancelButtonClicked()
        {
            base.CancelButtonClicked();
            
            BackButton.interactable = false;
            // Cancelling disables the back button first, so a second tap cannot run ProceedButton
            // twice.
            ProceedButton(_isInGame);
        }

        private void ProceedButton(bool isInGame)
        {
            if (isInGame)
            {
                return;
            }

            // After a failed run, cancel replaces this screen with the game-over screen, then
            // clears the game manager's new-record flag.
            _screenManager.ShowScreen<GameOverPanel>().Init(_failedData);
            _gameManager.ResetHasNewFloorRecord();
        }

        private void ShareScore()
        {
            // The file is named under Application.persistentDataPath; ShareScoreAsync writes it
            // only when running in the editor.
            StartCoroutine(ShareScoreAsync(Application.persistentDataPath + "/floorShare.png"));
        }

        private IEnumerator ShareScoreAsync(string filePath)
        {
            // The floor reported to analytics is read from HighestFloor whichever Init overload
            // was used.
            int floor = _gameManager.UserStats.HighestFloor;

            _screenShotRenderRect.gameObject.SetActive(true);

            // The first yield lets the newly activated layout be laid out for one frame.
            // WaitForEndOfFrame then lets rendering finish, which ReadPixels needs so it copies a
            // complete frame.
            yield return 0;
            yield return new WaitForEndOfFrame();

            // The pixel rect of the share layout is converted to a texture size by truncation, so
            // a width of 540.7 becomes 540.
            Rect rect = _screenShotRenderRect.GetScreenSpacePixelRect(Canvas);
            Texture2D texture = new Texture2D((int)rect.width, (int)rect.height);
            // ReadPixels copies that screen region into the texture at its origin, and Apply
            // uploads the pixels.
            texture.ReadPixels(new Rect(rect.min.x, rect.min.y, rect.width, rect.height), 0, 0);
            texture.Apply();
            
            // In the editor only, the capture is also encoded to PNG and written to filePath.
            if (Application.isEditor && !string.IsNullOrEmpty(filePath))
            {
                var pngData = texture.EncodeToPNG();
                Destroy(texture);
                System.IO.File.WriteAllBytes(filePath, pngData);
            }

            // The layout is hidden straight after capture, so it appears for only the frames
            // needed to read it.
            _screenShotRenderRect.gameObject.SetActive(false);
            
            ShareSheet shareSheet = new ShareSheet();
            shareSheet.AttachImage(texture);
            // Anchors any popover-style share view at the player's last touch position before the
            // sheet opens.
            NPBinding.UI.SetPopoverPointAtLastTouchPosition();
            NPBinding.Sharing.ShowView(shareSheet, FinishedSharing);

            // The share is reported right after the sheet is shown, without waiting for its
            // result.
            this.GetAnalyticsManager().ReportFloorRecordShare(floor);
        }

        private void FinishedSharing(eShareResult result)
        {
            Debug.Log("Sharing succeeded");
        }

        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);
            // Fades out the black backdrop that Show fades in, using a shorter 0.3-second fade.
            _blackBackground.DOFade(0f, 0.3f);
        }
    }
}
