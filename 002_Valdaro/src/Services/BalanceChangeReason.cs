namespace Valdaro.Services
{
	/// <summary>
	/// Tags why a coin balance changed; Purchase is -1 and the default reason of
	/// ICoinManager.TryConsumeCost, and Unknown is 0.
	/// </summary>
	public enum BalanceChangeReason
	{
		Purchase = - 1,

		Unknown = 0,
		FacebookConnection = 1,
		CoinPickup = 2,
		DailyBonus = 3,
		DebugCoins = 4,
		WatchedAd = 5,
		InitialCoins = 6,
		CoinGift = 7,
		InstagramConnection = 8,
		PassengerBonus = 9,
		WheelSpin = 10
	}
}
