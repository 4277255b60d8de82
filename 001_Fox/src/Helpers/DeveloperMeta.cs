/*
 * MonoBehaviour that only stores a multi-line developer note edited in the inspector.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Fox.Helpers
{
    public class DeveloperMeta : MonoBehaviour
    {
        [UsedImplicitly, SerializeField, TextArea]
        private string _developerNote;
    }
}
