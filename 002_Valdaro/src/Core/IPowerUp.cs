/*
 * Identifies a power-up by Id, together with its prefab and button prefab GameObjects.
 */
using UnityEngine;

namespace Valdaro.Core
{
    public interface IPowerUp
    {
        string Id { get; }
        GameObject Prefab { get; }
        GameObject ButtonPrefab { get; }
    }
}
