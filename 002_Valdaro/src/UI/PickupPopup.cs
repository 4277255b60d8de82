/*
 * Fills a popup that announces a collected pickup or a received gift. The head text, image and
 * description come either from a per-pickup inspector entry or from fixed gift content. Both entry
 * points end the same way: the layout element is switched off, and the back button is wired to
 * hide the popup and then run the optional cancel action.
 */
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Extensions;
using Fox.UI;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valdaro.UI {
public class PickupPopup : PopupBase {
    [UsedImplicitly, SerializeField] private List<PickupPopupSetup> _pickupPopups;
    [UsedImplicitly, SerializeField] private TextMeshProUGUI _descriptionLabel;
    [UsedImplicitly, SerializeField] private List<TextMeshProUGUI> _headLabels;
    [UsedImplicitly, SerializeField] private Image _image;
    [UsedImplicitly, SerializeField] private Sprite _giftReceivedSprite;
    [UsedImplicitly, SerializeField] private LayoutElement _layoutElement;

    public void Init(IPickup pickup, UnityAction cancelAction = null) {
      // Compares the pickup's Id with each inspector entry's Pickup string; the first match
      // supplies the sprite and description used below.
      var setup = _pickupPopups.FirstOrDefault(s => s.Pickup == pickup.Id);

      // Gift-sharing pickups get their own heading and every other pickup type shares one; all
      // head labels get the same text.
      var head = pickup.Type == PickupType.GiftSharing
          ? ScriptLocalization.Popups.PickupCollectedHeadGift
          : ScriptLocalization.Popups.PickupCollectedHead;
      foreach (var label in _headLabels) {
        label.text = head;
      }
      _image.sprite = setup.Sprite;
      // The LocalizedString is assigned through its implicit conversion to string.
      _descriptionLabel.text = setup.PopupDescriptionKey;
      _layoutElement.enabled = false;
      BackButton.SafeAddListeners(() => Hide(false), cancelAction);
    }

    public void InitAvailableGift(UnityAction cancelAction = null) {
      foreach (var label in _headLabels) {
        label.text = ScriptLocalization.Popups.GiftReceivedHead;
      }
      _image.sprite = _giftReceivedSprite;
      _descriptionLabel.text = ScriptLocalization.Popups.GiftReceivedText;
      _layoutElement.enabled = false;
      BackButton.SafeAddListeners(() => Hide(false), cancelAction);
    }


    /// <summary>
    /// Inspector row that ties one pickup id to the sprite and localized description its popup
    /// shows.
    /// </summary>
    [System.Serializable]
    private class PickupPopupSetup {
      [UsedImplicitly, SerializeField, PickupId] private string _pickup;
      [UsedImplicitly, SerializeField] private LocalizedString _popUpDescriptionKey;
      [UsedImplicitly, SerializeField] private Sprite _sprite;

      public Sprite Sprite => _sprite;
      public string Pickup => _pickup;
      public LocalizedString PopupDescriptionKey => _popUpDescriptionKey;
    }

}
}
