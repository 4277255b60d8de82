/*
 * Fills a popup that shows the image and localized bio text for one passenger colour id, or closes
 * at once when there is nothing to show. Init hides all seven images first, then turns on at most
 * one, so repeated calls never leave an earlier image visible. Blue and Green are only shown when
 * showPopup is true; otherwise they, like any unknown id, hide the popup and run cancelAction
 * straight away. When the popup does stay open, the back button both hides it and runs
 * cancelAction.
 */
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class BioPopup : PopupBase
    {
        [UsedImplicitly] [SerializeField] private TextMeshProUGUI _infoTextLabel;
        [UsedImplicitly] [SerializeField] private Image _bluePassengerImage;
        [UsedImplicitly] [SerializeField] private Image _greenPassengerImage;
        [UsedImplicitly] [SerializeField] private Image _orangePassengerImage;
        [UsedImplicitly] [SerializeField] private Image _yellowCarPassengerImage;
        [UsedImplicitly] [SerializeField] private Image _yellowForkliftPassengerImage;
        [UsedImplicitly] [SerializeField] private Image _purplePassengerImage;
        [UsedImplicitly] [SerializeField] private Image _orange2PassengerImage;

        /// <summary>
        /// colorId must match a case exactly, so "orange" or null falls to the default branch and
        /// closes the popup.
        /// </summary>
        public void Init(string colorId, bool showPopup, UnityAction cancelAction = null)
        {
            _bluePassengerImage.gameObject.SetActive(false);
            _greenPassengerImage.gameObject.SetActive(false);
            _orangePassengerImage.gameObject.SetActive(false);
            _yellowCarPassengerImage.gameObject.SetActive(false);
            _yellowForkliftPassengerImage.gameObject.SetActive(false);
            _purplePassengerImage.gameObject.SetActive(false);
            _orange2PassengerImage.gameObject.SetActive(false);

            switch (colorId)
            {
                case "Orange":
                    _orangePassengerImage.gameObject.SetActive(true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioOrangeInfo;
                    break;
                
                case "Yellow":
                    _yellowCarPassengerImage.gameObject.SetActive(true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioYellowCarInfo;
                    break;
                
                case "YellowFork":
                    _yellowForkliftPassengerImage.gameObject.SetActive(true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioYellowForkliftInfo;
                    break;
                
                case "Purple":
                    _purplePassengerImage.gameObject.SetActive(true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioPurpleInfo;
                    break;
                
                case "Orange2":
                    _orange2PassengerImage.gameObject.SetActive(true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioOrangeSchoolInfo;
                    break;
                
                // Blue and Green share the showPopup gate; the other known colours ignore that
                // flag and always show.
                case "Blue":
                    if (!showPopup)
                    {
                        Hide(true);
                        cancelAction?.Invoke();
                        return;
                    }
                    
                    _bluePassengerImage.gameObject.SetActive(true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioBlueInfo;
                    break;
                
                case "Green":
                    if (!showPopup)
                    {
                        Hide(true);
                        cancelAction?.Invoke();
                        return;
                    }
                    
                    _greenPassengerImage.gameObject.SetActive(true);
                    _infoTextLabel.text = ScriptLocalization.Popups.BioGreenInfo;
                    break;
                
                // Returning here skips the back button wiring, since the popup is already closed
                // and cancelAction has run.
                default:
                    Hide(true);
                    cancelAction?.Invoke();
                    return;
            }

            // cancelAction is passed as a second listener, so leaving by the back button reaches
            // the same callback as the early-close paths.
            base.BackButton.SafeAddListeners(() =>
            {
                Hide(true);
            }, cancelAction);
        }
    }
}
