using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fox
{
    /// <summary>
    /// Transform look-ups of components below an object and of scripts by an interface they
    /// implement. In namespace Fox, beside NorreVio, where the files that call them look.
    /// </summary>
    public static class HierarchyExtensions
    {
        /// <summary>
        /// The first T below the transform (inactive children too), never one on the transform
        /// itself; null when none.
        /// </summary>
        public static T GetComponentInChildrenOnly<T>(this Transform tr) where T : Component
        {
            return tr.GetComponentsInChildren<T>(true).FirstOrDefault(c => c.transform != tr);
        }

        /// <summary>
        /// The first script on the transform's own object that implements T, or null.
        /// </summary>
        public static T GetInterface<T>(this Transform tr) where T : class
        {
            return tr.GetComponents<MonoBehaviour>().OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Every script implementing T on the transform and below it, inactive ones too.
        /// </summary>
        public static IEnumerable<T> GetAllInterfaces<T>(this Transform tr) where T : class
        {
            return tr.GetComponentsInChildren<MonoBehaviour>(true).OfType<T>();
        }
    }
}
