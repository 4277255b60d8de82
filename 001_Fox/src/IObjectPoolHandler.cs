/*
 * Hands out pooled instances of an object, optionally placed at a position and rotation or under a
 * parent, and takes instances back through AddInstanceToPool. PoolRoot is a root transform, the
 * same type as the argument that IPoolableObject.PoolNow takes.
 */
using UnityEngine;

namespace Fox
{
    public interface IObjectPoolHandler
    {
        Transform PoolRoot { get; }

        IPoolableObject GetInstance(Object obj);

        IPoolableObject GetInstance(Object obj, Vector3 pos);

        IPoolableObject GetInstance(Object obj, Vector3 pos, Quaternion rot);

        void AddInstanceToPool(IPoolableObject instance);

        IPoolableObject GetPoolableObject(GameObject obj);

        /// <summary>
        /// Generic overloads return the instance typed as T, which must be both a Component and an
        /// IPoolableObject. Here the parent defaults to null.
        /// </summary>
        T GetInstance<T>(Object obj, Transform parent = null) where T : Component, IPoolableObject;

        T GetInstance<T>(Object obj, Transform parent, Vector3? pos, Quaternion? rot) where T : Component, IPoolableObject;

        void DestroyPool<T>() where T : MonoBehaviour;
    }
}
