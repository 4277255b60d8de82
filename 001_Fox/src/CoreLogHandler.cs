/*
 * Declares two flag enums, one for kinds of log message and one for build environments. Each
 * member is a single bit, so several can be combined with bitwise OR and tested with HasFlag.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Fox
{
    [Flags]
    public enum InternalLogType
    {
        Error = 1 << 0,
        Assert = 1 << 1,
        Warning = 1 << 2,
        /// <summary>
        /// Bit 3 is not assigned here, so Log is 16, Exception is 32 and Debug is 64.
        /// </summary>
        Log = 1 << 4,
        Exception = 1 << 5,
        Debug = 1 << 6,
    }

    [Flags]
    public enum LoggingEnvironment
    {
        Editor = 1 << 0,
        DebugPlayer = 1 << 1,
        ReleasePlayer = 1 << 2,
    }
}
