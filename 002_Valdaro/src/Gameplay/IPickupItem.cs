/*
 * Describes a pickup placed in a stage: Setup binds it to one IPickup, which it later reports as
 * collected, with event data, or as expired.
 */
using System;
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public interface IPickupItem
    {
        event Action<IPickup, PickupEventData> PickupCollected;
        event Action<IPickup> PickupExpired;

        float YPosition { get; }
        float RemainingTime { get; }
        IPickup Pickup { get; }

        void Setup(IPickup pickup);
        void Expire();
    }
}
