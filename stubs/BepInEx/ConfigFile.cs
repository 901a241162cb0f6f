// Stand-in for BepInEx's configuration (the mod loader's .cfg files): Bind reads a saved value or writes the default, with its description, in the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        // Keys in file order, then in binding order; values read from the file that no Bind has claimed yet are kept and written back.
        private readonly List<(string section, string key)> order = new List<(string, string)>();
        private readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly BepInPlugin owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (!line.StartsWith("#") && eq > 0)
                    {
                        var id = (section, line.Substring(0, eq).Trim());
                        if (!saved.ContainsKey(id))
                        {
                            order.Add(id);
                        }
                        saved[id] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var id = (section, key);
            if (entries.TryGetValue(id, out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (saved.TryGetValue(id, out string text))
            {
                try
                {
                    entry.value = (T)ConfigEntryBase.Parse(text, typeof(T));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
                {
                    // In this stub the warning is written straight to the console. BepInEx reports
                    // an unparsable saved value through its own logger instead.
                    Console.WriteLine($"[Warning:BepInEx] Config value of [{section}] {key} = {text} is not a valid {typeof(T).Name}, using the default");
                }
                saved.Remove(id);
            }
            else
            {
                order.Add(id);
            }
            entries[id] = entry;
            Save();
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            if (owner != null)
            {
                sb.AppendLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}").AppendLine($"## Plugin GUID: {owner.GUID}");
            }
            // Sections are written in the order they were first read or bound. BepInEx sorts
            // sections by name when it saves.
            foreach (string section in order.Select(id => id.section).Distinct())
            {
                sb.AppendLine().AppendLine($"[{section}]");
                foreach ((string, string) id in order.Where(id => id.section == section))
                {
                    sb.AppendLine();
                    if (entries.TryGetValue(id, out ConfigEntryBase entry))
                    {
                        entry.Write(sb);
                    }
                    else
                    {
                        sb.AppendLine($"{id.Item2} = {saved[id]}");
                    }
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        internal abstract void Write(StringBuilder sb);

        internal static object Parse(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            // In this stub any other type goes through Convert.ChangeType, so Bind accepts it.
            // BepInEx's Bind throws for types its TOML converter does not support.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        internal static string Format(object value) => value is bool b ? (b ? "true" : "false") : value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private readonly string key, description;
        internal T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
        {
            this.file = file;
            this.key = key;
            this.description = description;
            DefaultValue = value = defaultValue;
        }

        public T DefaultValue { get; }

        public T Value
        {
            get => value;
            // This stub stores the value and rewrites the file on every set. BepInEx first clamps
            // the value to the entry's acceptable values, returns without saving when the value is
            // unchanged, and raises SettingChanged.
            set
            {
                this.value = value;
                file.Save();
            }
        }

        internal override void Write(StringBuilder sb)
        {
            foreach (string line in (description ?? "").Split('\n'))
            {
                sb.AppendLine("## " + line.TrimEnd('\r'));
            }
            sb.AppendLine("# Setting type: " + typeof(T).Name).AppendLine("# Default value: " + Format(DefaultValue));
            if (typeof(T).IsEnum)
            {
                sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(typeof(T))));
            }
            sb.AppendLine($"{key} = {Format(value)}");
        }
    }
}
