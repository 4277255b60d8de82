/*
 * Fetches a gift code to share and redeems received codes; both callbacks get an int with the
 * view, and GiftRedeemed reports redeemed gifts.
 */
using System;
using Valdaro.Core.ViewModels;

namespace Valdaro.Services
{
	public interface IGiftCodeService
	{
		event Action<IGiftView> GiftRedeemed;
		void GetGiftToShare(Action<int, IGiftCodeView> callback);
		void RedeemGift(string giftCodeId, string shortGiftCode, Action<int, IGiftView> callback);
		bool CanUseGiftCode(string giftCode);
	}
}
