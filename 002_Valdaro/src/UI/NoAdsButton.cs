using System;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    /// <summary>
    /// Opens the remove-ads offer. NoAdButtonPressed gets false when the offer opens and true when
    /// it has closed, so the owning panel can pause and resume around it.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class NoAdsButton : MonoBehaviour
    {
        public event Action<bool> NoAdButtonPressed;

        [UsedImplicitly]
        private void Awake()
        {
            GetComponent<Button>().SafeAddListenerWithTap(ShowOffer);
        }

        private void ShowOffer()
        {
            NoAdButtonPressed.SafeInvoke(false);
            this.GetScreenManager().ShowPopup<SaveCheckpointInfoPopup>().Init(
                () => NoAdButtonPressed.SafeInvoke(true),
                () => NoAdButtonPressed.SafeInvoke(true));
        }
    }
}
