// Stand-in for UnityEngine.Analytics: custom events are written to the log and reported as sent.
namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0 }

    public static class AnalyticsSessionInfo
    {
        // An anonymous id for this run; nothing identifies the player.
        public static string userId { get; } = System.Guid.NewGuid().ToString("N");
    }

    public static class Analytics
    {
        // Logged only; nothing is sent.
        public static AnalyticsResult CustomEvent(string customEventName, System.Collections.Generic.IDictionary<string, object> eventData)
        {
            var parts = new System.Collections.Generic.List<string>();
            if (eventData != null) foreach (var kv in eventData) parts.Add(kv.Key + "=" + kv.Value);
            Debug.Log("Analytics event " + customEventName + " {" + string.Join(", ", parts) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
