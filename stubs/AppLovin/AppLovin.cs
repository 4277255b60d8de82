// Stand-in for the AppLovin SDK (global AppLovin class): no ad network here; initialising is logged.
using UnityEngine;

public static class AppLovin
{
    public static void InitializeSdk()
    {
        Debug.Log("[AppLovin stand-in] SDK initialized");
    }
}
