// Stand-in for BepInEx: the plug-in base class with its settings file and log, the plug-in
// attributes, and the settings file with its bound entries, only the members that are called.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;

        public string Name { get; } = Name;

        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// Both arguments are ignored in this stub. BepInEx records them and loads the named
        /// plug-in first, or skips this one when a hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }

        public enum DependencyFlags
        {
            HardDependency = 1,
        }
    }

    /// <summary>Its settings file is BepInEx/config/GUID.cfg under the program's own folder.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Config = new ConfigFile(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Bind takes the value written in the file, else the default, and writes the file again with
    /// every bound setting under its [section], its description above it.
    /// </summary>
    public sealed class ConfigFile(string configPath)
    {
        private readonly List<ConfigEntryBase> m_entries = new();
        private readonly Dictionary<(string, string), string> m_written = File.Exists(configPath) ? Read(File.ReadAllLines(configPath)) : new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (m_written.TryGetValue((section, key), out var text))
            {
                entry.SetSerializedValue(text);
            }

            m_entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
            // Only bound entries are written, each with just its description and value, so keys
            // read from the file but never bound are lost. BepInEx keeps such orphaned entries and
            // adds type and default comment lines.
            File.WriteAllLines(configPath, m_entries.GroupBy(entry => entry.Section).SelectMany(section =>
                section.SelectMany(entry => new[] { "", "## " + entry.Description, $"{entry.Key} = {entry.GetSerializedValue()}" })
                    .Prepend($"[{section.Key}]").Append("")));
        }

        /// <summary>Reads "Key = Value" lines under [Section] lines; # lines are comments.</summary>
        internal static Dictionary<(string, string), string> Read(IEnumerable<string> lines)
        {
            var values = new Dictionary<(string, string), string>();
            var section = "";
            foreach (var line in lines.Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith('#')))
            {
                int split = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1].Trim();
                }
                else if (split > 0)
                {
                    values[(section, line[..split].Trim())] = line[(split + 1)..].Trim();
                }
            }

            return values;
        }
    }

    public abstract class ConfigEntryBase(string section, string key, string description)
    {
        public string Section { get; } = section;

        public string Key { get; } = key;

        public string Description { get; } = description;

        public abstract string GetSerializedValue();

        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T>(string section, string key, T defaultValue, string description) : ConfigEntryBase(section, key, description)
    {
        public T Value { get; set; } = defaultValue;

        /// <summary>
        /// Booleans are written as True and False here, while BepInEx writes them in lower case.
        /// </summary>
        public override string GetSerializedValue() => Convert.ToString(Value, CultureInfo.InvariantCulture)!;

        public override void SetSerializedValue(string value) => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
