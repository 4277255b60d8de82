namespace Valdaro.Services
{
	/// <summary>
	/// Holds parameter names used with the gift-code API routes.
	/// </summary>
	public static class ApiParameters
	{
		public static class GiftCodes
		{
			public const string DeviceId = "deviceId";
		}
	}
}
