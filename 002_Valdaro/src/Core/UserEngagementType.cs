using System;

namespace Valdaro.Core
{
    /// <summary>
    /// A set of flags used to identify a user's engagement with the game and whether they have ever made a purchase in the app.
    /// </summary>
    [Flags]
    public enum UserEngagementType
    {
        /// <summary>
        /// Any combines all four flags; Disengaged | Inactive | Paying | NonPaying = 2 + 4 + 16 +
        /// 32 = 54.
        /// </summary>
        Any = Disengaged | Inactive | Paying | NonPaying,
        Disengaged = 2,
        Inactive = 4,
        Paying = 16,
        NonPaying = 32,
        /// <summary>
        /// Engaged = 16 | 32 = 48, so it is true for both paying and non-paying users.
        /// </summary>
        Engaged = Paying | NonPaying,
    }
}
