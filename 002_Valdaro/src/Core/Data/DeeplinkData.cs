/*
 * Names two gift-code deep-link constants, GiftCode and GiftCodeId, each equal to its own
 * identifier.
 */
namespace Valdaro.Core.Data
{
	public static class DeeplinkData
	{
        public static class GiftCodes
        {
            public const string GiftCode = nameof(GiftCode);
            public const string GiftCodeId = nameof(GiftCodeId);
        }
	}
}
