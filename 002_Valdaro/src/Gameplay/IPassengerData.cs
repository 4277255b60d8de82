/*
 * Pairs a passenger's profile with its type, both read-only.
 */
using Valdaro.Core;
using Valdaro.Visuals;

namespace Valdaro.Gameplay
{
    public interface IPassengerData
    {
        IPassengerProfile Profile { get; }
        IPassengerType Type { get; }
    }
}
