// Stand-in for BepInEx's config file: entries bound by section and key, read from and saved to a .cfg file.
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
        public string ConfigFilePath { get; }
        readonly Dictionary<(string, string), string> m_read = new Dictionary<(string, string), string>();
        readonly Dictionary<(string, string), ConfigEntryBase> m_entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                    else if (!line.StartsWith("#") && eq > 0) m_read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (m_entries.TryGetValue((section, key), out ConfigEntryBase found)) return (ConfigEntry<T>)found;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            // A stored value that fails to convert silently keeps the default here, while BepInEx
            // also keeps it but logs a warning.
            if (m_read.TryGetValue((section, key), out string text))
                try { entry.m_value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); } catch (Exception) { }
            m_entries[(section, key)] = entry;
            Save();
            return entry;
        }

        /// <summary>
        /// BepInEx also writes back settings read from the file but not yet bound. This stub writes
        /// bound entries only, so unbound keys vanish from the file on the next save.
        /// </summary>
        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in m_entries.Values.GroupBy(e => e.Section))
            {
                sb.Append('[').Append(section.Key).Append("]\n\n");
                foreach (ConfigEntryBase e in section)
                    sb.Append("## ").Append(e.Description?.Replace("\n", "\n## ")).Append('\n').Append(e.Key).Append(" = ").Append(e.Text()).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        internal readonly string Section, Key, Description;
        internal ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            ConfigFile = file; Section = section; Key = key; Description = description;
        }
        internal abstract string Text();
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal T m_value;
        public T DefaultValue { get; }

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, description) { DefaultValue = m_value = defaultValue; }

        public T Value
        {
            get => m_value;
            set { m_value = value; ConfigFile.Save(); }
        }

        internal override string Text() => m_value is bool b ? (b ? "true" : "false") : Convert.ToString(m_value, CultureInfo.InvariantCulture);
    }
}
