// Stand-in for the Unity engine: analytics events written to the log, remote settings answering their defaults.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }
    public enum AuthorizationNetwork { None, Internal }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null) { return Log(eventName, eventData); }

        public static AnalyticsResult UserSignup(AuthorizationNetwork authorizationNetwork, IDictionary<string, object> eventData = null)
        {
            return Log("user_signup " + authorizationNetwork, eventData);
        }

        public static AnalyticsResult AchievementStep(int stepIndex, string achievementId, IDictionary<string, object> eventData = null)
        {
            return Log("achievement_step " + achievementId + " " + stepIndex, eventData);
        }

        public static AnalyticsResult AchievementUnlocked(string achievementId, IDictionary<string, object> eventData = null)
        {
            return Log("achievement_unlocked " + achievementId, eventData);
        }

        /// <summary>
        /// Events are only written to the log and every call gives Ok, whereas Unity Analytics
        /// sends them to its service and can return other results such as NotInitialized.
        /// </summary>
        static AnalyticsResult Log(string what, IDictionary<string, object> eventData)
        {
            var data = eventData == null ? "" : " {" + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)) + "}";
            Debug.Log("Analytics: " + what + data);
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine
{
    // No remote configuration here: each setting answers the default the game gives.
    public static class RemoteSettings
    {
        public static int GetInt(string key, int defaultValue = 0) { return defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return defaultValue; }
    }
}
