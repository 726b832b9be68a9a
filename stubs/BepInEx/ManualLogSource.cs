// Stand-in for BepInEx's log source: writes each message with its level and source to Console.Out.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        internal ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogError(object data)
        {
            Console.Out.WriteLine($"[{"Error",-7}: {sourceName}] {data}");
        }
    }
}
