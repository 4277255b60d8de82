/*
 * Loads a Unity asset of the requested type from an asset bundle by path.
 */
using UnityEngine;

namespace I2.Loc
{
    public interface IResourceManager_Bundles
    {
        UnityEngine.Object LoadFromBundle(string path, System.Type assetType);
    }
}
