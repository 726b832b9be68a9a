// Stand-in for BepInEx's config file: a real text file of "[Section]", "## description" and
// "Key = Value" lines. Values the file holds for keys nobody has bound (yet) are kept and written
// back until bound or removed.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        // Every key in file order, then in bind order: bound entries and unbound file values.
        private readonly List<ConfigDefinition> order = new List<ConfigDefinition>();
        private readonly Dictionary<ConfigDefinition, IConfigEntry> entries = new Dictionary<ConfigDefinition, IConfigEntry>();
        private readonly Dictionary<ConfigDefinition, string> unbound = new Dictionary<ConfigDefinition, string>();

        // BaseUnityPlugin makes the plug-in's; a new file is written at once.
        internal ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (File.Exists(ConfigFilePath))
            {
                Load();
            }
            else
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        // Answers the file's value for the key if it has one, else the default.
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T>(this, defaultValue, configDescription);
            if (unbound.TryGetValue(configDefinition, out string text))
            {
                entry.Read(text);
                unbound.Remove(configDefinition);
            }
            else
            {
                order.Add(configDefinition);
            }
            entries.Add(configDefinition, entry);
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        // Drops the entry (or the file's unbound value), so the next Save leaves it out.
        public void Remove(ConfigDefinition key)
        {
            entries.Remove(key);
            unbound.Remove(key);
            order.Remove(key);
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (string section in order.Select(d => d.Section).Distinct().ToList())
            {
                text.Append('[').Append(section).AppendLine("]").AppendLine();
                foreach (ConfigDefinition definition in order.Where(d => d.Section == section))
                {
                    string value;
                    if (entries.TryGetValue(definition, out IConfigEntry entry))
                    {
                        text.Append("## ").AppendLine(entry.Description);
                        value = entry.Text;
                    }
                    else
                    {
                        value = unbound[definition];
                    }
                    text.Append(definition.Key).Append(" = ").AppendLine(value).AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void EntryChanged()
        {
            if (SaveOnConfigSet)
            {
                Save();
            }
        }

        private void Load()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (line.StartsWith("#") || equals < 0)
                {
                    continue;
                }
                var definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                order.Add(definition);
                unbound[definition] = line.Substring(equals + 1).Trim();
            }
        }
    }
}
