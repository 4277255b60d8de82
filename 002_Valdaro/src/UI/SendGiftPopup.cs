/*
 * Lets the player share a gift code as a link. Init resolves services and wires the buttons;
 * submit disables both buttons, shows the loader and fetches a code, which is written into the
 * link metadata before sharing starts. Sharing finishes when the share callback fires or the app
 * regains focus, whichever comes first, and the _isSharing flag ensures only one of them hides the
 * popup and runs the submit action.
 */
using System.Collections.Generic;
using Fox;
using Fox.Extensions;
using Fox.Services;
using Fox.UI;
using Valdaro.Core;
using Valdaro.Core.ViewModels;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.Events;
using IDeeplinksHandler = Fox.IDeeplinksHandler;

namespace Valdaro.UI
{
    public class SendGiftPopup : PopupBase
    {
        [SerializeField] private LinkConfiguration _linkConfig;
        
        private IDeeplinksHandler _linkService;
        private IGiftCodeView _currentGiftCode;
        private IGiftCodeService _giftCodeService;
        private ISoundManager _soundManager;
        private ValdaroScreenManager _screenManager;
        private UnityAction _submitAction;
        private UnityAction _cancelAction;
        /// <summary>
        /// True from the start of sharing until CompleteSharing; it keeps the share callback and
        /// the focus return from both completing.
        /// </summary>
        private bool _isSharing;
        
        public void Init(UnityAction cancelAction = null, UnityAction submitAction = null)
        {
            BackButton.interactable = true;
            SubmitButton.interactable = true;
            _linkService = this.GetDeeplinksHandler();
            _giftCodeService = this.GetGiftCodeService();
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _submitAction = submitAction;
            _cancelAction = cancelAction;
            _isSharing = false;
            
            // The popup hides and plays its sound first; cancelAction is added as a second
            // listener on the same tap.
            BackButton.SafeAddListenersWithTap(() =>
            {
                BackButton.interactable = false;
                SubmitButton.interactable = false;
                Hide(false);
                _soundManager.PlayClip("PauseQuit");
            }, cancelAction);

            SubmitButton.SafeAddListenersWithTap(() =>
            {
                BackButton.interactable = false;
                SubmitButton.interactable = false;
                GetGiftCode();
            });
        }
        
        private void GetGiftCode()
        {
            // Loader and hide both pass whether the game-over screen is showing.
            _screenManager.ShowValdaroLoader(_screenManager.IsShowingScreen<GameOverPanel>(), 0.5f);

            _giftCodeService.GetGiftToShare((code, result) =>
            {
                // The fetched code rides in the shared link as the GiftCodeId and GiftCode that
                // GiftCodesPanel reads from a deeplink.
                _currentGiftCode = result;
                _linkConfig.ClearMetaData();
                // A null result still adds both keys, with null values.
                _linkConfig.AddMetaData(new KeyValuePair<string, string>("GiftCodeId", result?.Id), new KeyValuePair<string, string>("GiftCode", result?.Code));
                ShareGiftCode();
            });
        }
        
        private void ShareGiftCode()
        {
            _isSharing = true;
            
            _linkService.Share(_linkConfig, success =>
            {
                if (_isSharing)
                {
                    CompleteSharing();
                }
            });
        }
        
        private void CompleteSharing()
        {
            _isSharing = false;
            _screenManager.HideValdaroLoader(_screenManager.IsShowingScreen<GameOverPanel>(), 0.3f);
            Hide(false);

            if (_submitAction != null)
            {
                _submitAction();
            }
        }

        /// <summary>
        /// A share sheet that never calls back is still finished when the app comes back into
        /// focus.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus && _isSharing)
            {
                CompleteSharing();
            }
        }
    }
}
