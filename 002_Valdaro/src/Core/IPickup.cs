/*
 * Extends IPickupBase with pickup tuning. Eight values are settable: coins, lives, thrust and
 * extra seconds, speed change percentage, SpawnFrequency, MaxPickupCount and ActiveDuration. The
 * spawn-cap and spacing flags, gift-code sharing, GroupId, MinSecondsBetweenSpawns and Type are
 * read-only.
 */
using System;
using UnityEngine;

namespace Valdaro.Core
{
    public interface IPickup : IPickupBase
    {
        int Coins { get; set; }
        int Lives { get; set; }
        int ThrustSeconds { get; set; }
        int ExtraSeconds { get; set; }
        int SpeedChangePercentage { get; set; }

        Fox.Helpers.IntRange SpawnFrequency { get; set; }
        bool HasSpawnCap { get; }

        int MaxPickupCount { get; set; }

        float ActiveDuration { get; set; }

        string GroupId { get; }

        bool HasSessionSpawnCap { get; }

        bool AllowsGiftCodeSharing { get; }

        bool HasSessionMinSpacing { get; }

        int MinSecondsBetweenSpawns { get; }
        PickupType Type { get; }
    }
}
