/*
 * Exposes read-only lift stats and identity: Capacity and Speed with their maxima, Acceleration,
 * Decceleration, AvailableFromLevel, the names and a Visual GameObject.
 */
using UnityEngine;

namespace Valdaro.Core
{
    public interface ILiftProfile
    {
        int Capacity { get; }
        int Speed { get; }
        string Id { get; }
        int Acceleration { get; }
        int Decceleration { get; }
        int AvailableFromLevel { get; }
        GameObject Visual { get; }
        string ReadableId { get; }
        string Name { get; }
        int MaxCapacity { get; }
        int MaxSpeed { get; }
    }
}
