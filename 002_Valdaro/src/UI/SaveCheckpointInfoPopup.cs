/*
 * Offers the remove-ads purchase. Init resolves the services, wires the back and purchase buttons,
 * and disables purchasing while the device reports no network. TryBuyNoAd locks both buttons and
 * shows a loader while the store request runs. Success disables ads, closes the popup and runs the
 * caller's submitAction; failure only unlocks the buttons and hides the loader.
 */
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class SaveCheckpointInfoPopup : PopupBase
    {
        [SerializeField] private Button _removeAdsIapButton = null;
        [SerializeField] private Image _noConnectionImage = null;

        private Services.IGameManager _gameManager;
        private IStoreService _storeService;
        private ValdaroScreenManager _screenManager;
        
        public void Init(UnityEngine.Events.UnityAction cancelAction = null,
            UnityEngine.Events.UnityAction submitAction = null)
        {
            _screenManager = this.GetScreenManager();
            _storeService = this.GetStoreService();
            _gameManager = this.GetGameManager();
            
            // Back registers the hide call together with the optional cancelAction.
            BackButton.SafeAddListeners(() => Hide(true), cancelAction);
            _removeAdsIapButton.SafeAddListener(() => TryBuyNoAd(submitAction));
            
            // Reachability is checked only once, when Init runs; the button state stays as set
            // here if the connection changes while the popup is open.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                _removeAdsIapButton.interactable = false;
                _noConnectionImage.gameObject.SetActive(true);
            }
            else
            {
                _removeAdsIapButton.interactable = true;
                _noConnectionImage.gameObject.SetActive(false);
            }
        }

        private void TryBuyNoAd(UnityEngine.Events.UnityAction submitAction)
        {
            // Both buttons stay locked until one of the two store callbacks runs, so a second
            // purchase cannot be started meanwhile.
            _removeAdsIapButton.interactable = false;
            BackButton.interactable = false;
            _screenManager.ShowValdaroLoader();
            _storeService.BuyProduct("removeads", delegate(PurchaseEventArgs success)
            {
                _screenManager.HideValdaroLoader();
                _gameManager.DisableAds();
                Hide(true);
                
                submitAction.SafeInvoke();

                _removeAdsIapButton.interactable = true;
                BackButton.interactable = true;
               
            }, delegate(Product product, PurchaseFailureReason reason)
            {
                _removeAdsIapButton.interactable = true;
                BackButton.interactable = true;
                _screenManager.HideValdaroLoader();
            });
        }
    }
}
