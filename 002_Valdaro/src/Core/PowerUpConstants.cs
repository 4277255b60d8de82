/*
 * Library-wide power-up settings: a passenger freeze time that defaults to 3 and a sprite for
 * power-ups that are not owned.
 */
using UnityEngine;

namespace Valdaro.Core
{
	[System.Serializable]
	public class PowerUpConstants {
		[SerializeField]
		private int _passengerFreezeTime = 3;

		[SerializeField]
		private Sprite _notOwnedSprite;
		public int PassengerFreezeTime => _passengerFreezeTime;
		public Sprite NotOwnedSprite => _notOwnedSprite;
	}
}
