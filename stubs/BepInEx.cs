// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Logging, BepInEx.Configuration): the plugin
// attribute, the plugin base class with its logger and config file, and config entries that are
// read from and written to BepInEx/config/<GUID>.cfg under the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name, Version;

        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public readonly string SourceName;

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);

        void Log(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string _path;
        // What the file held when it was opened, by section and key.
        readonly Dictionary<(string, string), string> _read = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    _read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same section and key twice adds a second entry here, while BepInEx
            // returns the first one.
            var entry = new ConfigEntry<T>(section, key, configDescription);
            // A value that does not parse throws here, while BepInEx logs a warning and keeps the
            // default.
            entry.Value = _read.TryGetValue((section, key), out string text) ? Parse<T>(text) : defaultValue;
            _entries.Add(entry);
            Save();
            return entry;
        }

        static T Parse<T>(string text) => typeof(T).IsEnum
            ? (T)Enum.Parse(typeof(T), text, true)
            : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);

        /// <summary>
        /// Keys read from the file that nothing has bound are left out when it is rewritten, while
        /// BepInEx writes them back.
        /// </summary>
        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var lines = new List<string>();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (ConfigEntryBase e in section)
                    lines.AddRange(new[] { "", "## " + e.Description.Description, e.Key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture) });
                lines.Add("");
            }
            File.WriteAllLines(_path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        public readonly string Section, Key;
        public readonly ConfigDescription Description;

        protected ConfigEntryBase(string section, string key, ConfigDescription description) { Section = section; Key = key; Description = description; }

        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;

        public ConfigEntry(string section, string key, ConfigDescription description) : base(section, key, description) { }

        // A value outside the acceptable range is clamped into it.
        public T Value
        {
            get => _value;
            set => _value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        }

        public override object BoxedValue => _value;
    }

    public class ConfigDescription
    {
        public readonly string Description;
        public readonly AcceptableValueBase AcceptableValues;

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public readonly T MinValue, MaxValue;

        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public override object Clamp(object value)
            => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}
