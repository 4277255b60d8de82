/*
 * Credits popup whose two buttons open the privacy policy and EULA addresses. The addresses come
 * from the localization tables, so each language can point to its own page.
 */
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class CreditsPopup : PopupBase
    {
        [UsedImplicitly, SerializeField]
        private Button _privacyPolicyButton;
        [UsedImplicitly, SerializeField]
        private Button _eulaButton;
        
        private void Start()
        {
            _privacyPolicyButton.SafeAddListenerWithTap(() => { Application.OpenURL(ScriptLocalization.Popups.CreditsPrivacyURL); });
            _eulaButton.SafeAddListenerWithTap(() => { Application.OpenURL(ScriptLocalization.Popups.CreditsEulaURL); });
        }
    }
}
