// Stand-in for the BepInEx mod loader (not BepInEx's code): the plugin base class, its config file
// and log, the loader's paths, and HarmonyX's Harmony.UnpatchSelf() handed on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info != null ? info.Name : GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (info != null ? info.GUID : GetType().Name) + ".cfg"));
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; internal set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    /// <summary>Host-side control (not BepInEx's API): where the loader's folders are.</summary>
    public static class LoaderHost
    {
        public static void SetRoot(string dir)
        {
            Paths.ConfigPath = Path.Combine(dir, "BepInEx", "config");
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name)
        {
            _name = name;
        }

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }
        public void LogDebug(object data) { Log("Debug", data); }

        /// <summary>
        /// Writes the line to the console, unlike BepInEx, which passes log events to its
        /// registered log listeners.
        /// </summary>
        private void Log(string level, object data)
        {
            Console.WriteLine("[" + level.PadRight(7) + ":" + _name + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        private readonly T[] _values;

        public AcceptableValueList(params T[] acceptableValues)
        {
            _values = acceptableValues;
        }

        public override bool IsValid(object value) { return value is T v && _values.Any(x => x.Equals(v)); }
        public override string ToDescriptionString() { return "# Acceptable values: " + string.Join(", ", _values); }
    }

    public class ConfigDescription
    {
        /// <summary>
        /// The tags are dropped here, unlike BepInEx, which keeps them in ConfigDescription.Tags.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Value can only be read here. In BepInEx, ConfigEntry&lt;T&gt;.Value can also be set.
        /// </summary>
        public T Value { get; }
    }

    /// <summary>An ini-like file: "[Section]", "## description", "# Default value: …", "Key = value".</summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<string> _lines = new List<string>();

        public ConfigFile(string path)
        {
            _path = path;
            if (File.Exists(path)) _lines.AddRange(File.ReadAllLines(path));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            string text = Find(section, key);
            if (text == null)
            {
                Add(section, key, defaultValue, configDescription);
                return new ConfigEntry<T>(defaultValue);
            }
            T value;
            try
            {
                value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                return new ConfigEntry<T>(defaultValue);
            }
            var acceptable = configDescription.AcceptableValues;
            return new ConfigEntry<T>(acceptable == null || acceptable.IsValid(value) ? value : defaultValue);
        }

        private int SectionStart(string section)
        {
            return _lines.FindIndex(l => l.Trim() == "[" + section + "]");
        }

        private string Find(string section, string key)
        {
            int start = SectionStart(section);
            if (start < 0) return null;
            for (int i = start + 1; i < _lines.Count && !_lines[i].TrimStart().StartsWith("["); i++)
            {
                string line = _lines[i].Trim();
                int eq = line.IndexOf('=');
                if (!line.StartsWith("#") && eq > 0 && line.Substring(0, eq).Trim() == key) return line.Substring(eq + 1).Trim();
            }
            return null;
        }

        private void Add<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            if (SectionStart(section) < 0)
            {
                if (_lines.Count > 0) _lines.Add(string.Empty);
                _lines.Add("[" + section + "]");
            }
            int at = SectionStart(section) + 1;
            while (at < _lines.Count && !_lines[at].TrimStart().StartsWith("[")) at++;
            while (at > 0 && _lines[at - 1].Trim().Length == 0) at--;
            string value = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
            var entry = new List<string> { string.Empty, "## " + description.Description, "# Setting type: " + typeof(T).Name, "# Default value: " + value };
            if (description.AcceptableValues != null) entry.Add(description.AcceptableValues.ToDescriptionString());
            entry.Add(key + " = " + value);
            _lines.InsertRange(at, entry);
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _lines);
        }
    }
}

namespace HarmonyLib
{
    /// <summary>HarmonyX's UnpatchSelf, which Lib.Harmony lacks: unpatches what this instance patched.</summary>
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
