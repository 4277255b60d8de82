// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GameAnalytics): no analytics service here; the
// events are logged. The settings exist once Initialize has run. The SDK's enums GAProgressionStatus and
// GAResourceFlowType are kept in the project itself (001_Fox/src/GameAnalyticsSDK), which this assembly
// cannot see, so those parameters take them as System.Enum.
namespace GameAnalyticsSDK.Setup
{
    public class Settings
    {
    }
}

namespace GameAnalyticsSDK
{
    using System;
    using GameAnalyticsSDK.Setup;
    using UnityEngine;

    public static class GameAnalytics
    {
        public static Settings SettingsGA { get; private set; }

        public static void Initialize()
        {
            if (SettingsGA == null)
            {
                SettingsGA = new Settings();
            }

            Debug.Log("[GameAnalytics stand-in] Initialized");
        }

        public static void NewDesignEvent(string eventName)
        {
            Debug.Log($"[GameAnalytics stand-in] Design {eventName}");
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log($"[GameAnalytics stand-in] Design {eventName} = {eventValue}");
        }

        public static void NewResourceEvent(Enum flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log($"[GameAnalytics stand-in] Resource {flowType} {amount} {currency} {itemType}:{itemId}");
        }

        public static void NewProgressionEvent(Enum progressionStatus, string progression01, string progression02)
        {
            Debug.Log($"[GameAnalytics stand-in] Progression {progressionStatus} {progression01}:{progression02}");
        }
    }
}
