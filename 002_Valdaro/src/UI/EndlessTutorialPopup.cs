/*
 * Tutorial popup whose Init turns off its layout element and makes the back button hide the popup,
 * followed by the optional cancelAction.
 */
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class EndlessTutorialPopup : PopupBase
    {
        [UsedImplicitly, UnityEngine.SerializeField]
        private LayoutElement _layoutElement;
        
        public void Init(UnityAction cancelAction = null)
        {
            _layoutElement.enabled = false;
            BackButton.SafeAddListeners(() => Hide(false), cancelAction);
        }
    }
}
