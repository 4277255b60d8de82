/*
 * Switches LocalizationManager's current language when this toggle is turned on. The language name
 * is the name of the label's parent GameObject, so that object must be named as the language.
 * Turning the toggle off changes nothing.
 */
using I2.Loc;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class UILanguage : MonoBehaviour
    {
        [UsedImplicitly, SerializeField] private Toggle _toggle;
        [UsedImplicitly, SerializeField] private TextMeshProUGUI _languageLabel;

        public Toggle Toggle => _toggle;

        public TextMeshProUGUI LanguageLabel => _languageLabel;

        private void Start()
        {
            _toggle.onValueChanged.AddListener(a => { ToggleValueChanged(_toggle); });
        }

        private void ToggleValueChanged(Toggle change)
        {
            if (change.isOn)
                LocalizationManager.CurrentLanguage = _languageLabel.transform.parent.name;
        }
    }
}
