/*
 * Carries the values used to create a gift configuration: gift ID, two thresholds, weight and
 * units given.
 */
namespace Valdaro.Core.BindingModels
{
	public class CreateConfigurationBindingModel
	{
		public string GiftId { get; set; }

		public int PrimaryThreshold { get; set; }

		public int SecondaryThreshold { get; set; }

		public int Weight { get; set; }

		public int UnitsGiven { get; set; }
	}
}
