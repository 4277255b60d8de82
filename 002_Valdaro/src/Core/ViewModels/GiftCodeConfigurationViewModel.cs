/*
 * Carries the ID of a gift code configuration.
 */
namespace Valdaro.Core.ViewModels
{
	public class GiftCodeConfigurationViewModel
	{
		public string Id { get; set; }
	}
}
