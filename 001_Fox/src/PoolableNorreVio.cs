/*
 * Pooling hooks for a NorreVio: the pool assigns an id through InitPooledObject, then calls
 * PoolNow on return and ResumePooledObject on reuse. The object is deactivated and reactivated
 * only when _disableWhenPooled is set.
 */
using UnityEngine;

namespace Fox
{
    public class PoolableNorreVio : NorreVio, IPoolableObject
    {
        [SerializeField] private bool _disableWhenPooled;

        public GameObject Object => gameObject;
        public int ObjectId { get; private set; }
        /// <summary>
        /// Set by the first resume and never cleared here.
        /// </summary>
        public bool HasBeenResumed { get; private set; }

        public virtual void InitPooledObject(int objectId)
        {
            ObjectId = objectId;
        }

        public virtual void PoolNow(Transform poolRoot)
        {
            if (_disableWhenPooled)
                gameObject.SetActive(false);
        }

        public virtual void ResumePooledObject()
        {
            HasBeenResumed = true;
            if (_disableWhenPooled)
                gameObject.SetActive(true);
        }
    }
}
