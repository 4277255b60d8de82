/*
 * Defines the base pickup contract: a settable Prefab, plus a read-only expiry in seconds, an Id,
 * a collect effect prefab and a Trail.
 */
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Core
{
    public interface IPickupBase
    {
        GameObject Prefab { get; set; }
        int ExpiryInSeconds { get; }
        string Id { get; }
        GameObject CollectEffectPrefab { get; }
        Trail Trail { get; }
    }
}
