/*
 * Describes a power-up instance in play. It is activated with a stage session and an IPowerUp, and
 * it reports consumption, pending state, remaining time and StateChanged events that carry two
 * PowerUpState values.
 */
using System;

using Valdaro.Core;

using static Valdaro.Gameplay.PowerUpImplementation;

namespace Valdaro.Gameplay
{
    public interface IInGamePowerUp
    {
        bool HasBeenConsumed { get; }
        bool IsActiveOrPending { get; }
        IPowerUp Type { get; }
        float RemainingTime { get; }

        event Action<PowerUpState, PowerUpState> StateChanged;
        void Activate(IStageSession session, IPowerUp powerUp);
        void DestroyNow();
    }
}
