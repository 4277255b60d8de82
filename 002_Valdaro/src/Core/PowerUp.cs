/*
 * Serialized power-up definition: an id, world, button and gifted prefabs, owned and not-owned
 * icons, and three localized texts for the gift messages and the tooltip.
 */
using Fox.Helpers;

using I2.Loc;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Core
{
[System.Serializable]
	public class PowerUp : IUpdateable<PowerUp>, IPowerUp {
		[SerializeField]
		private string _id;
		[SerializeField]
		private GameObject _prefab;
		[SerializeField]
		private GameObject _buttonPrefab;
		[SerializeField]
		private GameObject _giftedPrefab;
		[SerializeField] 
		private LocalizedString _receivedAsGiftHead;
		[SerializeField]
		private LocalizedString _receivedAsGiftSub;
		[SerializeField] 
		private LocalizedString _toolTipInfo; 
		
		[SerializeField]
		private Sprite _icon;

		[SerializeField]
		private Sprite _notOwnedIcon;

		public GameObject Prefab { get => _prefab; }
		public GameObject ButtonPrefab { get => _buttonPrefab; }
		public GameObject GiftedPrefab { get => _giftedPrefab; }
		public Sprite Icon { get => _icon; }
		public Sprite NotOwnedIcon { get => _notOwnedIcon; }
		public string Id => _id;

		/// <summary>
		/// The stored LocalizedString is converted to a string through its implicit conversion on
		/// every read, not once.
		/// </summary>
		public string ReceivedAsGiftHead => _receivedAsGiftHead;
		public string ReceivedAsGiftSub => _receivedAsGiftSub;
		public string ToolTipInfo => _toolTipInfo;

		/// <summary>
		/// Empty, so updating from another PowerUp changes nothing. Clone still gives a shallow
		/// copy that shares the prefabs and sprites.
		/// </summary>
		public void ReadValues(PowerUp source) {}

		public PowerUp Clone() => (PowerUp)MemberwiseClone();
	}
}
