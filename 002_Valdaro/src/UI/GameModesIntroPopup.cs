/*
 * Popup whose back button both hides it and runs the optional submit action supplied to Init.
 */
using Fox.UI;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class GameModesIntroPopup : PopupBase
    {
        public void Init(UnityAction submitAction = null)
        {
            BackButton.SafeAddListeners(() => Hide(false), submitAction);
        }
    }
}
