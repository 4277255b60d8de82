using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Fox.Data
{
    /// <summary>
    /// Flags; Debug takes bit 3, so Log is 16 and Exception is 32.
    /// </summary>
    [Flags]
    public enum InternalLogType
    {
        Error = 1 << 0,
        Assert = 1 << 1,
        Warning = 1 << 2,
        Debug = 1 << 3,
        Log = 1 << 4,
        Exception = 1 << 5
    }
}
