/*
 * Always reparents the object under the pool root and deactivates it when pooled, then reactivates
 * it at local position zero when resumed.
 */
using UnityEngine;

namespace Fox
{
    public class SimplePoolable : PoolableNorreVio
    {
        public override void PoolNow(Transform poolRoot)
        {
            base.PoolNow(poolRoot);
            transform.parent = poolRoot;
            gameObject.SetActive(false);
        }

        public override void ResumePooledObject()
        {
            base.ResumePooledObject();
            transform.localPosition = Vector3.zero;
            gameObject.SetActive(true);
        }
    }
}
