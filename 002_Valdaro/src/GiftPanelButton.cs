/*
 * Opens the gift panel when its button is tapped. While enabled, it checks the coin manager right
 * away and then every 10 seconds, showing the new-gift marker only when a bonus can be claimed.
 * Awake fetches the managers before OnEnable's first check uses them.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Fox;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.UI;

public class GiftPanelButton : NorreVio
{
	[UsedImplicitly]
	[SerializeField]
	private Button _giftButton;

	[UsedImplicitly]
	[SerializeField]
	private GameObject _newGiftObject;

	private ValdaroScreenManager _screenManager;
	private ICoinManager _coinManager;

	private void Awake()
	{
		_coinManager = this.GetCoinManager();
		_screenManager = this.GetScreenManager();
		_giftButton.SafeAddListenerWithTap(() =>
		{
			_screenManager.ShowScreen<GiftPanel>();
		});
	}

	private void OnEnable()
	{
		InvokeRepeating(UpdateGiftButton, 0f, 10f);
	}

	private void OnDisable()
	{
		// Cancelling here stops the repeat, and each re-enable restarts it with an immediate
		// check.
		CancelInvoke(UpdateGiftButton);
	}

	private void UpdateGiftButton()
	{
		_newGiftObject.SetActive(_coinManager.HasBonusToClaim);
	}
}
