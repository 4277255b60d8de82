/*
 * Fills a popup's headline, info text and button labels, and wires its back and submit buttons.
 * Each button is shown only when a label for it is given. The headline is copied into three
 * stacked labels.
 */
using Fox.Extensions;
using Fox.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Valdaro.UI
{
    public class GenericPopup : PopupBase
    {
        #region Editor Fields

        [SerializeField] private TMPro.TextMeshProUGUI _headlineLabel;
        [SerializeField] TMPro.TextMeshProUGUI _headlineShadowLabel;
        [SerializeField] TMPro.TextMeshProUGUI _headlineBackLabel;
        [SerializeField] TMPro.TextMeshProUGUI _infoTextLabel;
        [SerializeField] TMPro.TextMeshProUGUI _closeLabel;
        [SerializeField] TMPro.TextMeshProUGUI _submitLabel;

        #endregion

        public void Init(string headline, string infotext, string submitText = null, string cancelText = null,
            UnityAction submitAction = null, UnityAction cancelAction = null)
        {
            // Each button gets a Hide call plus the caller's optional action. Hide is passed true
            // for the back button and false for submit.
            BackButton.SafeAddListeners(() => { Hide(true); }, cancelAction);
            SubmitButton.SafeAddListeners(() => { Hide(false); }, submitAction);
            var hasSubmit = !string.IsNullOrEmpty(submitText);
            var hasCancel = !string.IsNullOrEmpty(cancelText);

            _headlineLabel.text = headline;
            _headlineShadowLabel.text = headline;
            _headlineBackLabel.text = headline;
            _infoTextLabel.text = infotext;
            _submitLabel.text = submitText;
            _closeLabel.text = cancelText;
            // A null or empty label hides its button, so a popup given neither label shows no
            // buttons.
            SubmitButton.gameObject.SetActive(hasSubmit);
            BackButton.gameObject.SetActive(hasCancel);
        }
    }
}
