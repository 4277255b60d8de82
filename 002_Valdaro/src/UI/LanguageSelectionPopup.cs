/*
 * Fills a popup with one toggle per language known to I2 Localization, sorted by each language's
 * translated name. When shown, it turns on the toggle for the current language. Initialize builds
 * the list once, and Show matches each entry's object name against
 * LocalizationManager.CurrentLanguage.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Fox.UI;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Valdaro.UI
{
    public class LanguageSelectionPopup : PopupBase
    {
        [UsedImplicitly] [SerializeField] private GameObject _languageSelectionPrefab;
        [UsedImplicitly] [SerializeField] private Transform _languageSelectionParent;
        [UsedImplicitly] [SerializeField] private ToggleGroup _toggleGroup;

        private List<UILanguage> UILanguages;

        protected override void Initialize()
        {
            base.Initialize();

            UILanguages = new List<UILanguage>();

            var i2Languages = LocalizationManager.GetAllLanguages();

            Dictionary<string, string> translatedLanguages = new Dictionary<string, string>();
            foreach (var i2Language in i2Languages)
            {
                // Maps each language's name to the translation of its "Languages/" term;
                // Dictionary.Add throws if a name occurs twice.
                translatedLanguages.Add(i2Language, LocalizationManager.GetTranslation("Languages/" + i2Language));
            }


            foreach (var language in translatedLanguages.OrderBy(l => l.Value).Select(l => new {English = l.Key, Native = l.Value}))
            {
                var instance = Object.Instantiate(_languageSelectionPrefab);
                instance.transform.SetParent(_languageSelectionParent, false);
                // The object is named with the key rather than the translated text, because Show
                // finds the current language by this name.
                instance.name = language.English;

                var uiLang = instance.GetComponent<UILanguage>();
                uiLang.LanguageLabel.SetText(language.Native);
                // Sharing one group means that turning a toggle on turns the others off.
                uiLang.Toggle.group = _toggleGroup;

                UILanguages.Add(uiLang);
            }
        }

        public override void Show(IPanelSubmitResult result, [CanBeNull] IGUITheme theme, bool isBackNav = false)
        {
            base.Show(result, theme, isBackNav);

            foreach (var uiLanguage in UILanguages)
            {
                // Component.name returns the GameObject's name, which was set in Initialize.
                if (uiLanguage.name != LocalizationManager.CurrentLanguage)
                    continue;

                uiLanguage.Toggle.isOn = true;
            }
        }
    }
}
