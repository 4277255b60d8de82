using System.ComponentModel;

namespace Valdaro.Core
{
    /// <summary>
    /// The available pricing tiers. The associated values form the localization key used in the XLSX for the given value
    /// </summary>
    public enum PriceTier
    {
        /// <summary>
        /// The Free tier has an empty description, so it has no localization key.
        /// </summary>
        [Description("")]
        Free = 0,
        /// <summary>
        /// The numeric value of each tier is fixed explicitly, so keep it when editing or adding
        /// tiers.
        /// </summary>
        [Description("4638304153722218283")]
        Tier1 = 1,
		[Description("4638365988391098269")]
		Tier3 = 3,
		[Description("4638258747803633264")]
		Tier7 = 7,
        [Description("4635047154081838042")]
        Tier25 = 25,
        [Description("4634740404063860446")]
        Tier54 = 54,
    }
}
