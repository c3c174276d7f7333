/*
 * Fans each message out to every registered BepInEx log source. OverviewPlugin registers its
 * logger in Awake, and after that Info, Warn and Error from any class map straight onto the
 * matching BepInEx LogLevel.
 */
using System.Collections.Generic;
using BepInEx.Logging;

namespace EveNavD.Core
{
    /// Logging to every registered BepInEx log source. A source that throws is skipped for that
    /// message, so logging never breaks the caller.
    public static class Log
    {
        private static readonly List<ManualLogSource> _sources = new List<ManualLogSource>();

        /// Remember an extra logger. Duplicates are ignored, so one message is never written
        /// twice into the same source.
        public static void Add(ManualLogSource source)
        {
            if (source == null) return;
            if (!_sources.Contains(source)) _sources.Add(source);
        }

        private static void Write(LogLevel level, string message)
        {
            // Sources are written in registration order, and with none registered a message is
            // silently dropped.
            for (int i = 0; i < _sources.Count; i++)
            {
                try { _sources[i].Log(level, message); }
                catch { /* dead logger - may still be alive next time, keep trying */ }
            }
        }

        public static void Info(string message) { Write(LogLevel.Info, message); }
        public static void Warn(string message) { Write(LogLevel.Warning, message); }
        public static void Error(string message) { Write(LogLevel.Error, message); }
    }
}
