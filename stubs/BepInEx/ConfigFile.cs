// Stand-in for the BepInEx loader's config file: a real file of [Section] headers, "Key = value"
// lines and "#" comment lines, read when it is made and written whenever a setting is bound or set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        // Everything the file held when it was read; values nobody binds are written back as read.
        private readonly Dictionary<(string Section, string Key), string> _read =
            new Dictionary<(string Section, string Key), string>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
            {
                return;
            }

            var section = string.Empty;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                var equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _read[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        /// <summary>
        /// A key bound before returns its entry, which is how another plug-in reaches a setting.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            var bound = Find(section, key);
            if (bound != null)
            {
                return (ConfigEntry<T>)bound;
            }

            var value = defaultValue;
            string text;
            if (_read.TryGetValue((section, key), out text))
            {
                try
                {
                    value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    // A value of the wrong type leaves the default, which the next save writes.
                }
            }

            var entry = new ConfigEntry<T>(this, section, key, description, value);
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            var settings = _entries
                .Select(entry => new { entry.Section, entry.Key, entry.Description, entry.Text })
                .Concat(_read
                    .Where(pair => Find(pair.Key.Section, pair.Key.Key) == null)
                    .Select(pair => new { pair.Key.Section, pair.Key.Key, Description = (string)null, Text = pair.Value }));

            var lines = new List<string>();
            foreach (var section in settings.GroupBy(setting => setting.Section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (var setting in section)
                {
                    lines.Add(string.Empty);
                    if (setting.Description != null)
                    {
                        lines.AddRange(setting.Description.Split('\n').Select(line => "# " + line));
                    }

                    lines.Add(setting.Key + " = " + setting.Text);
                }

                lines.Add(string.Empty);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
        }

        private ConfigEntryBase Find(string section, string key)
        {
            return _entries.FirstOrDefault(entry => entry.Section == section && entry.Key == key);
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        internal string Section { get; }
        internal string Key { get; }
        internal string Description { get; }
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
            : base(section, key, description)
        {
            _file = file;
            _value = value;
        }

        public event EventHandler SettingChanged;

        /// <summary>
        /// Setting the value, as a config manager does, saves the file and raises SettingChanged.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text
        {
            get
            {
                // Booleans are written as true and false, the way a hand edit spells them.
                var text = Convert.ToString(_value, CultureInfo.InvariantCulture);
                return _value is bool ? text.ToLowerInvariant() : text;
            }
        }
    }
}
