/*
 * Reports a finished stage: its gift, time taken, passengers delivered, score, and the four
 * bonuses that IStageSession also exposes.
 */
using System;
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public interface IStageCompletedData
    {
        GiftItem Gift { get; }
        IStageSession StageSession { get; }
        bool HasGiftToClaim { get; }
        TimeSpan TimeToComplete { get; }
        int PassengersDelivered { get; }
        int Score { get; }
        int FloorBonus { get; }
        int TimeBonus { get; }
        int DeliveredPassengersBonus { get; }
        int DeadPassengersBonus { get; }
    }
}
