/*
 * Carries a gift's ID, type, currency amount, name and units given for IGiftView.
 */
using Valdaro.Core.Data;

namespace Valdaro.Core.ViewModels
{
	public class GiftViewModel : IGiftView
	{
		public string Id { get; set; }

		public GiftType Type { get; set; }

		public int InGameCurrency { get; set; }

		public string GiftName { get; set; }

		public int UnitsGiven { get; set; }
	}
}
