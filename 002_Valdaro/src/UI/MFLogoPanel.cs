/*
 * Runs the startup splash sequence in one coroutine. It shows the logo, picks a random loading
 * image and tint, and reports the first init time. It then fades the logo out and the loading
 * group in, and loads the "Main" scene additively at low background priority. It polls until that
 * load is nearly done and the game manager reports ready. Then it fades everything out, turns off
 * its own camera, and unloads the "MFLogo" scene 30 seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fox.Services;
using Valdaro.Core;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class MFLogoPanel : MonoBehaviour
    {
        /// <summary>
        /// One sprite-and-tint pair; Start picks one entry from _loadingImages at random on each
        /// launch and applies the sprite to _loadingImage and the colour to _colorizedImage.
        /// </summary>
        [System.Serializable]
        class LoadingImageSetup
        {
            [JetBrains.Annotations.UsedImplicitly, SerializeField]
            Sprite _sprite;
            [JetBrains.Annotations.UsedImplicitly, SerializeField]
            Color _color;

            public Sprite Sprite => _sprite;

            public Color Color => _color;
        }

        #pragma warning restore CS0649
        
        [SerializeField]
        Image _logo;
        [SerializeField]
        Image _logoIpad;

        [SerializeField]
        Image _background;
        [SerializeField]
        Image _loadingImage;
        [SerializeField]
        Image _colorizedImage;
        [SerializeField]
        CanvasGroup _loadingCanvasGroup;
        [SerializeField]
        Camera _mfCamera;

        [SerializeField]
        List<LoadingImageSetup> _loadingImages = null;
        [SerializeField]
        OBBDownloadHelper _obbHelper;

        Image _currentLogo;

        AnalyticsManager _analyticsManager;

        [JetBrains.Annotations.UsedImplicitly]
        IEnumerator Start()
        {
            _currentLogo = null;

            _logo.gameObject.SetActive(false);
            _logoIpad.gameObject.SetActive(false);

            // The integer overload of Random.Range excludes the upper bound, so with 3 entries the
            // index is 0, 1 or 2; the list must hold at least one entry or the indexer throws.
            var loadingImage = _loadingImages[UnityEngine.Random.Range(0, _loadingImages.Count)];
            _loadingImage.sprite = loadingImage.Sprite;
            _colorizedImage.color = loadingImage.Color;

            _currentLogo = _logo;

            _currentLogo.gameObject.SetActive(true);

            _analyticsManager = Extensions.GetAnalyticsManager(this);
            _analyticsManager.ReportFirstInitTime();

            // The logo stays fully visible for 1 second, then fades over 0.5 seconds; the wait
            // after each fade matches or exceeds its tween duration so the steps do not overlap.
            yield return new WaitForSeconds(1f);

            _currentLogo.DOFade(0f, 0.5f);

            yield return new WaitForSeconds(0.5f);

            _loadingCanvasGroup.DOFade(1f, 0.5f);
            
            yield return new WaitForSeconds(0.6f);
            

            // The current priority is saved so it can be restored once the additive load has
            // finished; Low keeps the splash animation smooth while loading.
            var priority = Application.backgroundLoadingPriority;
            Application.backgroundLoadingPriority = ThreadPriority.Low;

            var asyncOp = SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);
            var wait = new WaitForSeconds(0.05f);
            
            // The loop leaves only when the load progress is above 0.99, a game manager can be
            // found and it reports IsReady. It checks every 50 ms and reuses one cached
            // WaitForSeconds instance.
            while (asyncOp.progress <= 0.99f || Extensions.GetGameManager(this) == null ||
                   !Extensions.GetGameManager(this).IsReady)
            {
                yield return wait;
            }

            Application.backgroundLoadingPriority = priority;

            _background.DOFade(0f, 0.25f);

            // Players who have finished the tutorial keep the loading group on screen for one
            // extra second after the background starts fading.
            if (Extensions.GetGameManager(this).UserStats.HasCompletedTutorial)
            {
                yield return new WaitForSeconds(1f);
            }

            // The camera is disabled only in OnComplete, so it keeps rendering the loading group
            // until the fade to zero has finished.
            _loadingCanvasGroup.DOFade(0f, 0.5f).OnComplete(() =>
            {
                _mfCamera.enabled = false;
            });

            // Unloading "MFLogo" removes the scene that holds this panel, so this is the last step
            // the coroutine runs.
            yield return new WaitForSeconds(30f);

            SceneManager.UnloadSceneAsync("MFLogo");
        }
    }
}
