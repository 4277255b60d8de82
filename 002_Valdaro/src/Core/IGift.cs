/*
 * Extends IPickupBase with read-only awards: lift Ids, a coin count, and the HasLiftAward,
 * SetAsCurrentLift and HasCoinAward flags.
 */
using UnityEngine;

namespace Valdaro.Core
{
    public interface IGift : IPickupBase
    {
        string[] AwardedLiftIds { get; }

        bool HasLiftAward { get; }
        bool SetAsCurrentLift { get; }

        int AwardedCoins { get; }

        bool HasCoinAward { get; }
    }
}
