// Stand-in for Unity Analytics (UnityEngine.Analytics): no analytics service here; events are logged.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// This returns nothing and sends nothing, whereas Unity's CustomEvent returns an
        /// AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName)
        {
            Debug.Log("[Analytics stand-in] " + customEventName);
        }
    }

    public static class AnalyticsEvent
    {
        public static void Custom(string customEventName, IDictionary<string, object> eventData)
        {
            var data = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            Debug.Log($"[Analytics stand-in] {customEventName} {{{data}}}");
        }
    }
}
