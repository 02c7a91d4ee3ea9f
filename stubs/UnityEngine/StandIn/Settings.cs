// Stand-in for the Unity engine: the host's settings, read from environment variables at start.
using System;

namespace UnityStandIn
{
    public static class StandInSettings
    {
        public static string PlayerPrefsPath { get; set; } = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "playerprefs.json";
        public static bool IsDebugBuild { get; set; } = Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD") == "1";
        public static bool Handheld { get; set; } = string.Equals(Environment.GetEnvironmentVariable("UNITY_DEVICE_TYPE"), "Handheld", StringComparison.OrdinalIgnoreCase);
    }
}
