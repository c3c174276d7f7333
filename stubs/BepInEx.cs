/*
 * Stand-in for the BepInEx plugin loader, written from what src/ calls: the plugin attribute, the
 * plugin base class with its logger and config file, and the config file itself, which is read at
 * construction and written whenever an entry is bound or set, so settings survive a restart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        /// Reads the plugin's own BepInPlugin attribute: the logger takes its name, the config
        /// file is BepInEx/config/GUID.cfg under the working directory.
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, T value) { _file = file; _value = value; }

        /// Setting the value writes the config file.
        public T Value
        {
            get { return _value; }
            set { _value = value; _file.Save(); }
        }

        internal override string Text
        {
            get
            {
                string s = Convert.ToString(_value, CultureInfo.InvariantCulture);
                return _value is bool ? s.ToLowerInvariant() : s;
            }
        }
    }

    /// An ini-style file: [Section] lines, "## description" comments and "Key = value" lines.
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    _saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        /// The value saved in the file, else the default. Binding the same key again returns the
        /// entry already bound.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            foreach (var e in _entries)
                if (e.Section == section && e.Key == key) return (ConfigEntry<T>)e;
            T value = defaultValue;
            if (_saved.TryGetValue(section + "\n" + key, out string text))
            {
                try { value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            var entry = new ConfigEntry<T>(this, value) { Section = section, Key = key, Description = description };
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            var sections = new List<string>();
            foreach (var e in _entries)
                if (!sections.Contains(e.Section)) sections.Add(e.Section);
            var sb = new StringBuilder();
            foreach (string section in sections)
            {
                sb.Append('[').Append(section).Append("]\n");
                foreach (var e in _entries)
                {
                    if (e.Section != section) continue;
                    sb.Append("\n## ").Append(e.Description).Append('\n');
                    sb.Append(e.Key).Append(" = ").Append(e.Text).Append('\n');
                }
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Error, Warning, Info }

    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        /// Writes "[Level: Source] message" to standard output.
        public void Log(LogLevel level, object data)
        {
            Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
        }

        public void LogInfo(object data) { Log(LogLevel.Info, data); }
    }
}
