/*
 * Marks an object that reports whether its values have been overridden.
 */
using Fox;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Fox
{
    public interface IOverridable
    {
        bool HasBeenOverridden { get; }
    }
}
