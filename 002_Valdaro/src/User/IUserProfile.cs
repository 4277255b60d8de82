using System;
using System.Collections.Generic;
using Valdaro.Core;

namespace Valdaro.User
{
    /// <summary>
    /// Saved user data: lifts, gifts, power-ups and counters.
    /// </summary>
    public interface IUserProfile
    {
        List<UserLift> Lifts { get; }
        List<ReceivedGift> Gifts { get; }
        UserLift CurrentLiftData { get; }
        int SessionCount { get; set; }
        int AppSessionCount { get; set; }
        DateTime LastSeenAt { get; set; }
        List<UserPowerUp> PowerUps { get; }

        bool OwnsLift(LiftProfile lift);

        /// <summary>
        /// Unlocks the local Lift.
        /// IMPORTANT: The lift cost must be already reduced.
        /// </summary>
        /// <param name="profile"> The Profile Data of the selected lift. </param>
        void AcquireLift(ILiftProfile profile);

        /// <summary>
        /// units defaults to 1.
        /// </summary>
        void AcquirePowerUp(IPowerUp powerUp, int units = 1);

        /// <summary>
        /// Returns false when the user lacks enough units.
        /// </summary>
        bool TryConsumePowerUp(IPowerUp powerUp, int units);

        bool CanUsePowerUp(IPowerUp powerUp);
    }
}
