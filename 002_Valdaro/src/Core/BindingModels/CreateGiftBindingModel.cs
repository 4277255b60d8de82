/*
 * Carries the values used to create a gift: its type, in-game currency amount and name.
 */
#region Usings

using Valdaro.Core.Data;

#endregion

namespace Valdaro.Core.BindingModels
{
	public class CreateGiftBindingModel
	{
		public GiftType Type { get; set; }

		public int InGameCurrency { get; set; }

		public string GiftName { get; set; }
	}
}
