/*
 * Pools reusable scene objects by source prefab, with one queue per source object's instance ID.
 * GetInstance either takes a parked instance from the queue and resumes it, or clones the source
 * and stamps the clone with that ID through InitPooledObject. AddInstanceToPool later reads the
 * stamped ObjectId to park the instance in the matching queue under PoolRoot, and destroys it
 * instead when that queue already holds MaxCount. The dictionary is static and is only created in
 * Start, so every other method needs Start to have run first.
 */
namespace Fox.Managers
{
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using UnityEngine;

    /// <summary>
    /// Maintains pooling of objects end retrive IPoolable instances
    /// </summary>
    public class ObjectPoolManager : Singleton<ObjectPoolManager>, IObjectPoolHandler
    {
        [UsedImplicitly]
        [SerializeField]
        private Transform _pooledObjectRoot;

        /// <summary>
        /// Maps a source object's instance ID to the instances parked from it, and is shared by all
        /// manager objects because it is static.
        /// </summary>
        private static Dictionary<int, Queue<IPoolableObject>> ObjectPool { get; set; }

        [UsedImplicitly]
        void Start()
        {
            ObjectPool = new Dictionary<int, Queue<IPoolableObject>>();
        }

        public Transform PoolRoot => _pooledObjectRoot;
        /// <summary>
        /// This is the per-source cap on parked instances. AddInstanceToPool reads it from the
        /// singleton Instance, not from the object it was called on.
        /// </summary>
        public int MaxCount = 3;

        public IPoolableObject GetInstance(Object obj)
        {
            return GetInstance(obj, Vector3.zero, Quaternion.identity);
        }

        public T GetInstance<T>(Object obj, Transform parent = null) where T : Component, IPoolableObject
        {
            return GetInstance<T>(obj, parent, null, null);
        }

        public IPoolableObject GetInstance(Object obj, Vector3 pos)
        {
            return GetInstance(obj, pos, Quaternion.identity);
        }

        public IPoolableObject GetInstance(Object obj, Vector3 pos, Quaternion rot)
        {
            // The key is the source's ID, not the clone's, so all clones of one prefab share a
            // queue.
            int id = obj.GetInstanceID();
            if (ObjectPool.ContainsKey(id) && ObjectPool[id].Count > 0)
            {
                var pooledObject = ObjectPool[id].Dequeue();
                // Position and rotation are applied after ResumePooledObject, so they override any
                // transform it sets.
                pooledObject.ResumePooledObject();
                pooledObject.CachedTransform.position = pos;
                pooledObject.CachedTransform.rotation = rot;
                return pooledObject;
            }

            // The cast requires obj to be a GameObject; any other Object type throws
            // InvalidCastException here.
            var instance = GetInterface<IPoolableObject>
                (((GameObject) Instantiate(obj, pos, rot)).transform);
            // Stamps the clone with the source ID so AddInstanceToPool can return it to this queue
            // later.
            instance.InitPooledObject(id);
            return instance;
        }

        public T GetInstance<T>(Object obj, Transform parent = null, Vector3? pos = null, Quaternion? rot = null) 
            where T : Component, IPoolableObject
        {
            int id = obj.GetInstanceID();
            if (ObjectPool.ContainsKey(id) && ObjectPool[id].Count > 0)
            {
                var pooledObject = ObjectPool[id].Dequeue();
                // A null parent, pos or rot leaves the reused instance's current parent, position
                // or rotation as it is.
                if (parent != null)
                {
                    pooledObject.CachedTransform.SetParent(parent);
                }
                pooledObject.ResumePooledObject();
                if (pos != null)
                {
                    pooledObject.CachedTransform.position = (Vector3)pos;
                }
                if (rot != null)
                {
                    pooledObject.CachedTransform.rotation = (Quaternion)rot;
                }
                return (T)pooledObject;
            }

            GameObject instance;
            // For new clones, rot is ignored when pos is null. Parent with pos places the clone at
            // pos under parent. Parent alone keeps the prefab's local placement under parent, and
            // no parent places it in world space.
            if (parent != null)
            {
                if (pos != null)
                {
                    instance = pos != null 
                        ? (GameObject)Instantiate(obj, (Vector3)pos, rot != null ? (Quaternion)rot : Quaternion.identity, parent) 
                        : (GameObject)Instantiate(obj, parent);
                }
                else
                {
                    instance = (GameObject) Instantiate(obj, parent);
                }
            }
            else
            {
                instance = pos != null ? (GameObject)Instantiate(obj, (Vector3)pos, rot != null ? (Quaternion)rot : Quaternion.identity) : (GameObject)Instantiate(obj);
            }
            // GetComponent only searches the clone's root object, so T must sit on the prefab
            // root.
            var pooled = instance.GetComponent<T>();
            pooled.InitPooledObject(id);
            return pooled;
        }

        public void AddInstanceToPool(IPoolableObject instance)
        {
            if (Instance == null)
            {
                // if there is no game manager then this object might be in another scene while shutting down
                return;
            }
            var objectId = instance.ObjectId;
            if (!ObjectPool.ContainsKey(objectId))
            {
                ObjectPool[objectId] = new Queue<IPoolableObject>();
            }

            // Example: with MaxCount 3 and three instances already parked, a fourth returned
            // instance is destroyed instead of queued.
            if (ObjectPool[objectId].Count >= Instance.MaxCount)
            {
                Destroy(instance.Object);
                return;
            }

            ObjectPool[objectId].Enqueue(instance);
            instance.PoolNow(PoolRoot);
        }

        public IPoolableObject GetPoolableObject(GameObject obj)
        {
            var pooled = GetInterface<IPoolableObject>(obj.transform);
            if (pooled == null)
            {
                Debug.Log("No poolable component found on object: " + obj.name);
            }
            return pooled;
        }


        /// <summary>
        /// Destroys a pool for a specific object type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void DestroyPool<T>() where T : MonoBehaviour
        {
            // IDs are removed after the loop because removing dictionary keys during enumeration
            // throws InvalidOperationException.
            var idsToRemove = new List<int>();
            foreach (var kvp in ObjectPool)
            {
                var queue = kvp.Value;
                // Only the head of the queue is type-checked. Empty queues are skipped and stay in
                // the dictionary.
                if (queue.Count > 0 && queue.Peek() is T)
                {
                    idsToRemove.Add(kvp.Key);
                    while (queue.Count > 0)
                    {
                        Destroy(((T)queue.Dequeue()).gameObject);
                    }
                }
            }

            foreach (var id in idsToRemove)
            {
                ObjectPool.Remove(id);
            }
        }
    }
}
