// Stand-in for BepInEx, the plugin loader: the plugin attributes, BaseUnityPlugin with its Logger
// and Config, a config file read from BepInEx/config/<GUID>.cfg under the working folder, and a
// log source that prints to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped in this stub, while BepInEx keeps it as the plugin's
        /// Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// Both arguments are ignored here, so no dependency is checked; BepInEx records them and
        /// orders or skips plugins by them.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> values = new();

        // Reads "[Section]" headers and "Key = Value" lines; "#" starts a comment line.
        public ConfigFile(string configPath)
        {
            if (!File.Exists(configPath))
                return;
            string section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                if (line.StartsWith('['))
                    section = line.Trim('[', ']');
                else if (line.Contains('=') && !line.StartsWith('#'))
                {
                    var pair = line.Split('=', 2);
                    values[section + "." + pair[0].Trim()] = pair[1].Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription) =>
            new(configDescription.AcceptableValues)
            {
                Value = values.TryGetValue(section + "." + key, out var text)
                    ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                    : defaultValue,
            };
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { AcceptableValues = acceptableValues; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min, max;
        public AcceptableValueRange(T minValue, T maxValue) { min = minValue; max = maxValue; }
        public override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }

    public class ConfigEntry<T>
    {
        private readonly AcceptableValueBase range;
        private T current;
        internal ConfigEntry(AcceptableValueBase range) { this.range = range; }

        public T Value
        {
            get => current;
            // Setting a value only stores it, clamped when a range is given; BepInEx also raises
            // SettingChanged and can save the file.
            set => current = range == null ? value : (T)range.Clamp(value);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string sourceName) { source = sourceName; }
        public void LogInfo(object data) => Console.WriteLine($"[Info:{source}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{source}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error:{source}] {data}");
    }
}
