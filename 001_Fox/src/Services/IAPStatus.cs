/*
 * Tracks the state of in-app purchase setup. InitializationFailed is set to -1 explicitly, so
 * Initializing stays 1 and Initialized stays 2.
 */
using UnityEngine;

namespace Fox.Services
{
    public enum IAPStatus
    {
        InActive = 0,
        Initializing,
        Initialized,
        InitializationFailed = -1
    }
}
