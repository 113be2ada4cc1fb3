// Stand-in for BepInEx (the Unity mod loader): config files. A .cfg file holds `key = value` lines
// under `[section]` headers, with `## description` comments; values are written and read back
// with the invariant culture. Setting an entry's Value saves the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    }

    public class ConfigDescription
    {
        public string Description { get; }

        public ConfigDescription(string description) { Description = description; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; internal set; }
        public ConfigDefinition Definition { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; }
        public object DefaultValue { get; internal set; }

        public string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);

        internal object Parse(string text)
        {
            var t = SettingType;
            return t.IsEnum ? Enum.Parse(t, text, true) : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        public event EventHandler SettingChanged;

        public override Type SettingType => typeof(T);

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue => Value;

        internal void Load(T v) { value = v; }
    }

    public class ConfigFile
    {
        public string ConfigFilePath { get; }

        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        /// <summary>The values found in the file, by (section, key).</summary>
        private readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                    else if (line.Length > 0 && !line.StartsWith("#") && line.IndexOf('=') > 0)
                    {
                        int eq = line.IndexOf('=');
                        stored[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            else if (saveOnInit) Save();
        }

        /// <summary>Reads the value back from the file if it holds one, else the default; then saves.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            var old = entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
            if (old != null) return (ConfigEntry<T>)old;
            var entry = new ConfigEntry<T>
            {
                ConfigFile = this,
                Definition = new ConfigDefinition(section, key),
                Description = new ConfigDescription(description),
                DefaultValue = defaultValue,
            };
            entry.Load(defaultValue);
            if (stored.TryGetValue((section, key), out string text))
            {
                try { entry.Load((T)entry.Parse(text)); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException) { }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using var w = new StreamWriter(ConfigFilePath);
            foreach (var group in entries.GroupBy(e => e.Definition.Section))
            {
                w.WriteLine($"[{group.Key}]");
                w.WriteLine();
                foreach (var e in group)
                {
                    if (!string.IsNullOrEmpty(e.Description.Description)) w.WriteLine("## " + e.Description.Description.Replace("\n", "\n## "));
                    w.WriteLine($"# Default value: {Convert.ToString(e.DefaultValue, CultureInfo.InvariantCulture)}");
                    w.WriteLine($"{e.Definition.Key} = {e.GetSerializedValue()}");
                    w.WriteLine();
                }
            }
        }
    }
}
