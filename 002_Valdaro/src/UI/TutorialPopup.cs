/*
 * Fills a tutorial popup from an inspector list of setups keyed by objective number. Init finds
 * the matching setup, applies its sprite at native size and its localized headline and
 * description, and wires the back button to hide the popup and run an optional cancel action. Show
 * adds nothing to the base behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class TutorialPopup : PopupBase
    {
        [UsedImplicitly, SerializeField] private TextMeshProUGUI _headlineLabel;
        [UsedImplicitly, SerializeField] private TextMeshProUGUI _headlineShadowLabel;
        [UsedImplicitly, SerializeField] private TextMeshProUGUI _headlineBackLabel;
        [UsedImplicitly, SerializeField] private TextMeshProUGUI _descLabel;
        [UsedImplicitly, SerializeField] private Image _image;
        [UsedImplicitly, SerializeField] private List<TutorialPopupSetup> _tutorialPopupSetups;
        [UsedImplicitly, SerializeField] private LayoutElement _layoutElement;

        public void Init(int objective, UnityEngine.Events.UnityAction cancelAction = null)
        {
            _layoutElement.enabled = true;
            // First throws when no setup has Order equal to objective, so every objective that
            // opens this popup needs an entry.
            var setup = _tutorialPopupSetups.First(s => s.Order == objective);
            _image.sprite = setup.Sprite;
            _image.SetNativeSize();
            // The same headline goes to the main, shadow and back labels so the layered text stays
            // identical; each LocalizedString is converted to the string assigned to text.
            _headlineLabel.text = setup.PopupheadKey;
            _headlineShadowLabel.text = setup.PopupheadKey;
            _headlineBackLabel.text = setup.PopupheadKey;
            _descLabel.text = setup.PopupDescriptionKey;
            // The layout element is only enabled while the sprite is resized and the texts are
            // set.
            _layoutElement.enabled = false;
            BackButton.SafeAddListeners(() => { Hide(true); }, cancelAction);
        }

        public override void Show(IPanelSubmitResult result, IGUITheme theme, bool isBackNav = false)
        {
            base.Show(result, theme, isBackNav);
        }

        [System.Serializable]
        private class TutorialPopupSetup
        {
            [UsedImplicitly, SerializeField] private int _order;
            [UsedImplicitly, SerializeField] private LocalizedString _popUpDescriptionKey;
            [UsedImplicitly, SerializeField] private LocalizedString _popUpHeadKey;
            [UsedImplicitly, SerializeField] private Sprite _sprite;

            public Sprite Sprite => _sprite;
            public int Order => _order;

            public LocalizedString PopupDescriptionKey => _popUpDescriptionKey;
            public LocalizedString PopupheadKey => _popUpHeadKey;
        }
    }
}
