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
    /// <summary>What the file writes of an entry, whatever its type.</summary>
    public abstract class ConfigEntryBase
    {
        internal ConfigFile Owner;
        internal string Section, Key, Description;
        internal object DefaultValue;
        internal abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                Owner.Save();
            }
        }

        internal override object BoxedValue => value;

        internal void Load(T v) { value = v; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        /// <summary>The values found in the file, by (section, key).</summary>
        private readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = Path.GetFullPath(configPath);
            if (File.Exists(path))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(path))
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
            var old = entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (old != null) return (ConfigEntry<T>)old;
            var entry = new ConfigEntry<T> { Owner = this, Section = section, Key = key, Description = description, DefaultValue = defaultValue };
            entry.Load(defaultValue);
            if (stored.TryGetValue((section, key), out string text))
            {
                var t = typeof(T);
                try { entry.Load((T)(t.IsEnum ? Enum.Parse(t, text, true) : Convert.ChangeType(text, t, CultureInfo.InvariantCulture))); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException) { }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string Text(object v) => Convert.ToString(v, CultureInfo.InvariantCulture);
            using var w = new StreamWriter(path);
            // Only bound entries are written, in binding order, so a key in the file that no Bind
            // has asked for is lost on save. BepInEx writes such orphaned entries back, sorts
            // sections and keys, and adds a file header and a setting-type line for each entry.
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                w.WriteLine($"[{group.Key}]");
                w.WriteLine();
                foreach (var e in group)
                {
                    if (!string.IsNullOrEmpty(e.Description)) w.WriteLine("## " + e.Description.Replace("\n", "\n## "));
                    w.WriteLine($"# Default value: {Text(e.DefaultValue)}");
                    w.WriteLine($"{e.Key} = {Text(e.BoxedValue)}");
                    w.WriteLine();
                }
            }
        }
    }
}
