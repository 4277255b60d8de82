namespace Valdaro.Services
{
	/// <summary>
	/// Builds gift-code API paths from one base, giving "GiftCodes/GetGiftToShare" and
	/// "GiftCodes/RedeemGift".
	/// </summary>
	public static class ApiRoutes
	{
		public static class GiftCodes
		{
			public const string Base = "GiftCodes";
			public const string GetGiftToShare = Base + "/GetGiftToShare";
			public const string RedeemGift = Base + "/RedeemGift";
		}
	}
}
