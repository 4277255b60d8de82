// Stand-in for the AppLovin SDK (global AppLovin class): no ad network here; initialising is logged.
using UnityEngine;

public static class AppLovin
{
    public static bool IsInitialized { get; private set; }

    public static void InitializeSdk()
    {
        IsInitialized = true;
        Debug.Log("[AppLovin stand-in] SDK initialized");
    }
}
