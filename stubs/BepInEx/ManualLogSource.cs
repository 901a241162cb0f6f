// Stand-in for BepInEx's ManualLogSource (the mod loader's logging): each line goes to the console with its level and source.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}
