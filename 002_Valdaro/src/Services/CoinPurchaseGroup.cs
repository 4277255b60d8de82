namespace Valdaro.Services
{
	/// <summary>
	/// Keys coin setups; 0–3 are pack sizes and 10–14 social and ad offers, leaving a gap.
	/// </summary>
	public enum CoinPurchaseGroup
	{
		Small = 0,
		Medium = 1,
		Large = 2,
		ExtraLarge = 3,
		FacebookConnect = 10,
		FacebookShare = 11,
		WatchAd = 12,
		FacebookLike = 13,
		InstagramFollow = 14
	}
}
