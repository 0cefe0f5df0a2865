// Stand-in for BepInEx's settings: a plug-in's .cfg file, read at the start and written back with
// every entry, its section, description and default, so a player edits it there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class SettingChangedEventArgs(ConfigEntryBase changedSetting) : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; } = changedSetting;
    }

    public sealed class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<(string, string), string> m_read = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string path)
        {
            m_path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is int eq && eq > 0)
                    m_read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// This stub adds a new entry on each call, even for a section and key bound before, and
        /// Save then writes that key twice. BepInEx instead returns the entry already bound for
        /// that key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            T value = defaultValue;
            if (m_read.TryGetValue((section, key), out string text))
            {
                try { value = (T)ConfigEntryBase.Parse(text, typeof(T)); }
                catch (Exception) { Logging.Logger.CreateLogSource("BepInEx").LogWarning($"{key}: can't read \"{text}\"; the default is kept"); }
            }
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, value, description);
            m_entries.Add(entry);
            Save();
            return entry;
        }

        internal void OnChanged(ConfigEntryBase entry)
        {
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        /// <summary>
        /// Only bound entries are written, so a key read from the file but never bound is lost on
        /// save. BepInEx keeps such orphaned entries and writes them back.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            foreach (var group in m_entries.GroupBy(e => e.Section))
            {
                text.Append('[').Append(group.Key).Append("]\n\n");
                foreach (ConfigEntryBase e in group)
                {
                    text.Append("## ").Append(e.Description.Description).Append('\n');
                    text.Append("# Default value: ").Append(ConfigEntryBase.Serialize(e.DefaultValue)).Append('\n');
                    if (e.Description.AcceptableValues != null) text.Append("# ").Append(e.Description.AcceptableValues).Append('\n');
                    text.Append(e.Key).Append(" = ").Append(ConfigEntryBase.Serialize(e.BoxedValue)).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllText(m_path, text.ToString());
        }
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    /// <summary>
    /// This stub does not check that minValue is below maxValue. BepInEx's AcceptableValueRange
    /// throws an ArgumentException when it isn't.
    /// </summary>
    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;

        public override string ToString() => $"Acceptable value range: From {ConfigEntryBase.Serialize(minValue)} to {ConfigEntryBase.Serialize(maxValue)}";
    }

    public abstract class ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
    {
        public ConfigFile ConfigFile { get; } = file;
        public string Section { get; } = section;
        public string Key { get; } = key;
        public object DefaultValue { get; } = defaultValue;
        public ConfigDescription Description { get; } = description;
        public abstract object BoxedValue { get; }

        internal static string Serialize(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        internal static object Parse(string text, Type type) =>
            type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text)
            : type == typeof(bool) ? bool.Parse(text)
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        public event EventHandler SettingChanged;

        // Starts with the file's value, or the default; only a later change raises the events.
        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, T value, ConfigDescription description)
            : base(file, section, key, defaultValue, description) => m_value = Clamped(value);

        public T Value
        {
            get => m_value;
            set
            {
                value = Clamped(value);
                if (Equals(value, m_value)) return;
                m_value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnChanged(this);
            }
        }

        public override object BoxedValue => Value;

        private T Clamped(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }

    /// <summary>A main key with the modifiers held with it; written as "LeftControl + K".</summary>
    public struct KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        private readonly KeyCode[] m_modifiers = modifiers ?? [];

        public KeyCode MainKey { get; } = mainKey;
        public IEnumerable<KeyCode> Modifiers => m_modifiers ?? [];

        public override string ToString() =>
            MainKey == KeyCode.None ? "Not set" : string.Join(" + ", Modifiers.Append(MainKey));

        public override bool Equals(object obj) => obj is KeyboardShortcut other && ToString() == other.ToString();
        public override int GetHashCode() => ToString().GetHashCode();

        internal static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] keys = text == "Not set" ? [] : text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return keys.Length == 0 ? new KeyboardShortcut(KeyCode.None) : new KeyboardShortcut(keys.Last(), keys.Take(keys.Length - 1).ToArray());
        }
    }
}
