// Small working replacement for the mod loader's config system (BepInEx.Configuration), written
// from how the plug-in uses it. A ConfigFile reads its file when created; what it has not bound
// waits in OrphanedEntries. Bind makes a typed entry per section and key, takes its value from the
// file where there is one and saves the file; Save writes every entry under its current
// definition, with its description as a comment, then what is still orphaned.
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
        readonly string _path;
        // Private and named as they are, since the plug-in's language switch rewrites both.
        Dictionary<ConfigDefinition, ConfigEntryBase> Entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        Dictionary<ConfigDefinition, string> OrphanedEntries = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath)
        {
            _path = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath, Encoding.UTF8))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && !line.StartsWith("#"))
                    OrphanedEntries[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            ConfigEntryBase bound;
            if (Entries.TryGetValue(definition, out bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(definition, configDescription, defaultValue);
            string text;
            if (OrphanedEntries.TryGetValue(definition, out text))
            {
                entry.Text = text;
                OrphanedEntries.Remove(definition);
            }
            Entries[definition] = entry;
            Save();
            return entry;
        }

        public void Save()
        {
            var lines = Entries.Values.Select(e => new KeyValuePair<ConfigDefinition, string>(e.Definition,
                    (e.Description == null ? "" : "## " + e.Description.Description + "\n") + e.Definition.Key + " = " + e.Text))
                .Concat(OrphanedEntries.Select(o => new KeyValuePair<ConfigDefinition, string>(o.Key, o.Key.Key + " = " + o.Value)));
            var sb = new StringBuilder();
            foreach (var section in lines.GroupBy(l => l.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(section.Key).Append("]\n");
                foreach (var l in section) sb.Append('\n').Append(l.Value).Append('\n');
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString(), new UTF8Encoding(false));
        }
    }

    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition other) { return other != null && other.Section == Section && other.Key == Key; }
        public override bool Equals(object obj) { return Equals(obj as ConfigDefinition); }
        public override int GetHashCode() { return (Section + "\n" + Key).GetHashCode(); }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description; AcceptableValues = acceptableValues; Tags = tags;
        }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    // The values a setting takes, as the config menu shows them: a list, or a range as a slider.
    public abstract class AcceptableValueBase { }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues) { }
    }

    public class AcceptableValueRange<T> : AcceptableValueBase
    {
        public AcceptableValueRange(T minValue, T maxValue) { }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDefinition definition, ConfigDescription description)
        {
            Definition = definition; Description = description;
        }
        // Get-only: the plug-in renames an entry by writing their backing fields.
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        internal abstract string Text { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;

        internal ConfigEntry(ConfigDefinition definition, ConfigDescription description, T value)
            : base(definition, description) { _value = value; }

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // bool as true / false, numbers in the invariant culture, enums by name. Text that does not
        // parse leaves the value as it was.
        internal override string Text
        {
            get { return _value is bool ? _value.ToString().ToLowerInvariant() : Convert.ToString(_value, CultureInfo.InvariantCulture); }
            set
            {
                try { _value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), value, true) : Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)); }
                catch (Exception) { }
            }
        }
    }
}
