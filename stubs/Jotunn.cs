// Stand-in for Jotunn: its mod GUID, the BindConfig extension that marks a setting as synced, and
// the SynchronizationManager that carries the server's values of those settings to the client.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Managers;
using Jotunn.Utils;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Extensions
{
    public static class ConfigFileExtensions
    {
        /// <summary>Binds through the ConfigFile; the entry is one that the server syncs.</summary>
        public static ConfigEntry<T> BindConfig<T>(this ConfigFile config, string section, string key, T defaultValue, string description)
        {
            var entry = config.Bind(section, key, defaultValue, description);
            SynchronizationManager.SyncedEntries.Add(entry);
            return entry;
        }
    }
}

namespace Jotunn.Utils
{
    public sealed class ConfigurationSynchronizationEventArgs : EventArgs
    {
    }
}

namespace Jotunn.Managers
{
    public static class SynchronizationManager
    {
        internal static readonly List<ConfigEntryBase> SyncedEntries = new();

        public static event EventHandler<ConfigurationSynchronizationEventArgs>? OnConfigurationSynchronized;

        /// <summary>
        /// Plays the server's push: its values, in the settings file's own form, replace those of
        /// the matching synced entries, then OnConfigurationSynchronized is raised.
        /// </summary>
        public static void ApplyServerConfig(IEnumerable<string> serverLines)
        {
            var serverValues = ConfigFile.Read(serverLines);
            foreach (var entry in SyncedEntries)
            {
                if (serverValues.TryGetValue((entry.Section, entry.Key), out var value))
                {
                    entry.SetSerializedValue(value);
                }
            }

            OnConfigurationSynchronized?.Invoke(null, new ConfigurationSynchronizationEventArgs());
        }
    }
}
