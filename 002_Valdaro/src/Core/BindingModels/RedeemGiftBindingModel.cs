/*
 * Carries redeem request data for a gift code; the constructor starts ReceivedGifts as an empty
 * array, so it is non-null until something assigns null.
 */
#region Usings


#endregion

namespace Valdaro.Core.BindingModels
{
	public class RedeemGiftBindingModel
	{
		public string GiftCodeId { get; set; }

		public string UserId { get; set; }

		public string AppId { get; set; }
		public int PrimaryThreshold { get; set; }
		public int SecondaryThreshold { get; set; }
		public string[] ReceivedGifts { get; set; }
		public string ShortGiftCode { get; set; }
		public RedeemGiftBindingModel()
		{
			ReceivedGifts = new string[0];
		}
	}
}
