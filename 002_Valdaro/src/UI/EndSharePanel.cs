/*
 * A screen shown after the game ends: it fades in a dimmed backdrop, plays a sound, and lets the
 * player either share an image captured from one region of the UI or go on to the end panel.
 * Sharing runs as a coroutine that switches the capture region on, waits for the frame to finish
 * rendering, copies those screen pixels into a texture, hands it to the native share sheet and
 * reports the share to analytics. Escape triggers the proceed button, but only while the screen
 * manager accepts input and no popup is open.
 */
using System.Collections;
using System.IO;
using DG.Tweening;
using Fox;
using Fox.UI;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

namespace Valdaro.UI
{
    public class EndSharePanel : ScreenBaseOverride
    {
        [UsedImplicitly, SerializeField]
        private Button _shareButton;

        [UsedImplicitly, SerializeField]
        private Button _proceedButton;
        
        [UsedImplicitly, SerializeField]
        private Image _blackBackground;

		[UsedImplicitly, SerializeField]
		private RectTransform _screenShotRenderRect;

        private ValdaroScreenManager _screenManager;
        
        private void Start()
        {
            // Cached here because Update reads it every frame for the Escape check.
            _screenManager = this.GetScreenManager();
            _shareButton.SafeAddListenerWithTap(Share);
            _proceedButton.SafeAddListenerWithTap(() =>
            {
                this.GetScreenManager().ShowScreen<EndPanel>();
            });
        }

        public override void Show(IPanelSubmitResult previousPanelResult, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(previousPanelResult, theme, isBackNav);
            _blackBackground.DOFade(0.7f, 0.5f);
            // The capture region stays hidden while the panel is shown and is only switched on for
            // the frame being captured.
            _screenShotRenderRect.gameObject.SetActive(false);
            var soundManager = this.GetSoundManager();
            if (soundManager != null)
            {
                soundManager.PlayClip("ShareMilestoneFloor");
            }
        }

        private void Share()
        {
            string path = Application.persistentDataPath + "/floorShare.png";
            this.StartCoroutine(ShareScoreAsync(path));
        }

        private IEnumerator ShareScoreAsync(string filePath)
        {
            // The region is enabled, then one frame passes so it is laid out and drawn, and the
            // wait for end of frame lets ReadPixels read the fully rendered frame.
            _screenShotRenderRect.gameObject.SetActive(true);
            yield return 0;
            yield return new WaitForEndOfFrame();

            // Screen pixel rect of the capture region for this canvas; the casts below truncate
            // sizes, so a width of 300.7 becomes a 300-pixel texture.
            Rect textureRect = _screenShotRenderRect.GetScreenSpacePixelRect(Canvas);
            var texture = new Texture2D((int)textureRect.width, (int)textureRect.height);
            texture.ReadPixels(new Rect(
                textureRect.min.x,
                textureRect.min.y,
                textureRect.width,
                textureRect.height
            ), 0, 0);
            texture.Apply();

			// Only in the editor is the capture also written as a PNG to the path built in Share.
			if (Application.isEditor && !string.IsNullOrEmpty(filePath))
            {
                var bytes = texture.EncodeToPNG();
                Destroy(texture);
                File.WriteAllBytes(filePath, bytes);
            }
			// Hidden again once the pixels are read, so the region never stays visible after the
			// capture frame.
			_screenShotRenderRect.gameObject.SetActive(false);
            
            var shareSheet = new ShareSheet();
            shareSheet.AttachImage(texture);
            // Anchors the share view's popover at the player's last touch.
            NPBinding.UI.SetPopoverPointAtLastTouchPosition();
            NPBinding.Sharing.ShowView(shareSheet, FinishedSharing);

            // Report to analytics
            this.GetAnalyticsManager().ReportEndGameShare();
        }

        /// <summary>
        /// Callback for when the share view closes; the result value is not inspected.
        /// </summary>
        void FinishedSharing(eShareResult result) 
        {
            Debug.Log("Sharing succeeded");
        }

        public override void Hide(bool wasBack)
        {
            base.Hide(wasBack);
            // Fades the backdrop out over 0.3 seconds, quicker than the 0.5 second fade in Show.
            _blackBackground.DOFade(0.0f, 0.3f);
        }

        [UsedImplicitly]
        private void Update()
        {           
            // Escape acts like the proceed button.
            if (Input.GetKeyDown(KeyCode.Escape) && _screenManager.CanvasGroup.interactable && !_screenManager.IsShowingAnyPopup())
            {
                _proceedButton.onClick.Invoke();
            }
        }
    }
}
