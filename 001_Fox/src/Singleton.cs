/*
 * Instance looks up the TManager object through GetObject on first access and caches it in a
 * static that is separate for each closed TManager type. OnDestroy clears the cache, so the next
 * access searches again.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Fox
{
    public class Singleton<TManager> : NorreVio where TManager : MonoBehaviour, new()
    {
        protected static TManager _instance;

        public static TManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GetObject<TManager>();

                    if (_instance == null && !InstanceNotFound)
                    {
                        // Records that a lookup failed; it is never reset here, and lookups keep
                        // repeating while _instance is null.
                        InstanceNotFound = true;
                    }
                }

                return _instance;
            }
        }

        protected static bool InstanceNotFound { get; private set; }

        [UsedImplicitly]
        protected virtual void OnDestroy()
        {
            _instance = null;
        }
    }
}
