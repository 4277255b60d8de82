/*
 * Describes a reusable pooled object: InitPooledObject gives it an id, PoolNow parks it under a
 * root transform, and ResumePooledObject reactivates it, which HasBeenResumed reports.
 */
using UnityEngine;

namespace Fox
{
    public interface IPoolableObject
    {
        Transform CachedTransform { get; }

        GameObject Object { get; }

        int ObjectId { get; }

        bool HasBeenResumed { get; }

        void InitPooledObject(int objectId);

        void PoolNow(Transform poolRoot);

        void ResumePooledObject();
    }
}
