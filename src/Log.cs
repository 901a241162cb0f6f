using BepInEx.Logging;

namespace LostInTransitLegacy
{
    // passes the plugin's log lines on to its BepInEx log source
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        internal static void Info(object data) => logSource.LogInfo(data);
        internal static void Warning(object data) => logSource.LogWarning(data);
        internal static void Error(object data) => logSource.LogError(data);
    }
}
