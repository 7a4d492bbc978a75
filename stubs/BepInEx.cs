// Stand-in for BepInEx 5: the loader's plugin base class, its paths and logging (plain), and a small working
// replacement of its config file, written from how ModBase calls it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    /// <summary>Set by the host (the loader) before it creates a plugin.</summary>
    public static class Paths
    {
        public static string PluginPath { get; set; }
        public static string ConfigPath { get; set; }
    }

    /// <summary>Makes the plugin's Logger and its Config, &lt;ConfigPath&gt;/&lt;GUID&gt;.cfg, from its [BepInPlugin] attribute.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each line to standard output with its level and source name.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A settings file of [Section] headers and "Key = Value" lines. Bind reads a setting's value from the file
    /// (invariant culture), then writes the file again with every setting bound so far and the entries nothing bound.
    /// </summary>
    public class ConfigFile
    {
        private sealed class Setting
        {
            public string Section, Key, Value, Default, Description;
        }

        private readonly string path;
        private readonly List<Setting> settings = new();

        public ConfigFile(string configPath)
        {
            path = configPath;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1].Trim();
                else if (!line.StartsWith('#') && line.Contains('='))
                {
                    string[] pair = line.Split('=', 2);
                    settings.Add(new Setting { Section = section, Key = pair[0].Trim(), Value = pair[1].Trim() });
                }
            }
        }

        /// <summary>The file's value, else the default (also for one that does not parse), clamped into the acceptable range.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            Setting setting = settings.Find(s => s.Section == section && s.Key == key);
            if (setting == null) settings.Add(setting = new Setting { Section = section, Key = key });
            T value = defaultValue;
            try
            {
                if (setting.Value != null) value = (T)Convert.ChangeType(setting.Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or OverflowException) { }
            if (configDescription?.AcceptableValues != null) value = (T)configDescription.AcceptableValues.Clamp(value);

            setting.Value = Format(value);
            setting.Default = Format(defaultValue);
            setting.Description = configDescription?.Description;
            Save();
            return new ConfigEntry<T>(value);
        }

        private static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private void Save()
        {
            var text = new StringBuilder();
            foreach (IGrouping<string, Setting> section in settings.GroupBy(s => s.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (Setting s in section)
                {
                    if (s.Description != null) text.AppendLine("## " + s.Description);
                    if (s.Default != null) text.AppendLine("# Default value: " + s.Default);
                    text.AppendLine($"{s.Key} = {s.Value}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value) => Value = value;
        public T Value { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}
