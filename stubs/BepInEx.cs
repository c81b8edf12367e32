// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Configuration, BepInEx.Bootstrap,
// BepInEx.Logging): plugin metadata, the logger, config files and the loader's plugin list.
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
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>The config folder; the host points it where it wants.</summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            // A class without BepInPlugin fails here with a null reference, whereas BepInEx throws
            // InvalidOperationException.
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            // BepInEx opens the plugin's config without saving on init. This stub passes true, so
            // the file is rewritten as soon as the plugin is constructed.
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public class PluginInfo { }

    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// The stand-in's own: what BepInEx and the game do at start. The plugin is added to an active
        /// object (Awake runs), listed by its GUID, and one frame runs (Start).
        /// </summary>
        public static T LoadPlugin<T>() where T : BaseUnityPlugin
        {
            var plugin = new GameObject("BepInEx_Manager").AddComponent<T>();
            PluginInfos[typeof(T).GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo();
            EngineStandIn.RunFrame();
            return plugin;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        void Log(string level, object data) => Console.WriteLine("[" + level + ":" + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Entries saved as "[Section]" lines followed by "Key = Value" lines.</summary>
    public class ConfigFile
    {
        readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            var section = "";
            foreach (var line in File.Exists(configPath) ? File.ReadAllLines(configPath) : Array.Empty<string>())
            {
                if (line.StartsWith("["))
                {
                    section = line.Trim().Trim('[', ']');
                }
                else if (line.Contains("="))
                {
                    Set(section, line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim());
                }
            }
            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>The entry holds the saved value when the file has one, else defaultValue.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // The description is dropped, and binding the same key twice gives a second entry.
            // BepInEx writes description and default comments to the file and returns the entry
            // already bound.
            var value = sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var saved)
                ? (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, value);
            Set(section, key, value);
            Save();
            return entry;
        }

        internal void Set(string section, string key, object value)
        {
            if (!sections.TryGetValue(section, out var keys))
            {
                sections[section] = keys = new Dictionary<string, string>();
            }
            keys[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllLines(ConfigFilePath, sections.SelectMany(s => new[] { "[" + s.Key + "]" }.Concat(s.Value.Select(k => k.Key + " = " + k.Value))));
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile configFile;
        readonly string section, key;
        T value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, T value)
        {
            this.configFile = configFile;
            this.section = section;
            this.key = key;
            DefaultValue = defaultValue;
            this.value = value;
        }

        public T DefaultValue { get; }

        public event EventHandler SettingChanged;

        /// <summary>Setting it saves the file and raises SettingChanged.</summary>
        public T Value
        {
            get => value;
            set
            {
                // SettingChanged is raised and the file saved even when the new value equals the
                // old one, unlike BepInEx, which returns early on an equal value.
                this.value = value;
                configFile.Set(section, key, value);
                configFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
