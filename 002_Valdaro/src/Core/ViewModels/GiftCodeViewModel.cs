/*
 * Carries a gift code's ID and code text for IGiftCodeView.
 */
namespace Valdaro.Core.ViewModels
{
	public class GiftCodeViewModel : IGiftCodeView
	{
		public string Id { get; set; }
      
		public string Code { get; set; }
	}
}
