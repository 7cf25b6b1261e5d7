// Stand-in for the maker's registry-backed settings store. Values persist in settings.txt in the
// folder named by OBVARO_SETTINGS (else ObvaRo in the user's application data), grouped by key. An
// int comes back as an int and every other value as its text, as the registry keeps them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObvaRo.Config
{
    public static class Configuration
    {
        public static readonly ConfigProvider Provider = new ConfigProvider();
    }

    public class ConfigProvider
    {
        private const char Separator = '\t';
        private readonly object fileLock = new object();

        private static string FileName
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("OBVARO_SETTINGS");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObvaRo");
                return Path.Combine(folder, "settings.txt");
            }
        }

        public ConfigValue GetOrCreateValue(string key, string name, object defaultValue)
        {
            return GetOrCreateValue(key, name, defaultValue, false);
        }

        /// <summary>
        /// A machine-wide value is kept apart from the user's values of the same key.
        /// </summary>
        public ConfigValue GetOrCreateValue(string key, string name, object defaultValue, bool machineWide)
        {
            var value = new ConfigValue(this, (machineWide ? @"HKLM\" : "") + key, name);
            if (!RegistryValueExists(value.Key, name))
                value.Value = defaultValue;
            return value;
        }

        public bool RegistryValueExists(string key, string name)
        {
            return Read().ContainsKey(Id(key, name));
        }

        internal object Get(string key, string name)
        {
            string[] stored;
            if (!Read().TryGetValue(Id(key, name), out stored))
                return null;
            return stored[2] == "int" ? (object)int.Parse(stored[3]) : stored[3];
        }

        internal void Set(string key, string name, object value)
        {
            lock (fileLock)
            {
                var values = Read();
                values[Id(key, name)] = new[] { key, name, value is int ? "int" : "text", Convert.ToString(value) ?? "" };
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                File.WriteAllLines(FileName, values.Values.Select(v => string.Join(Separator.ToString(), v)));
            }
        }

        private static string Id(string key, string name)
        {
            return key + Separator + name;
        }

        private Dictionary<string, string[]> Read()
        {
            lock (fileLock)
            {
                if (!File.Exists(FileName))
                    return new Dictionary<string, string[]>();
                return File.ReadAllLines(FileName).Select(l => l.Split(new[] { Separator }, 4)).Where(v => v.Length == 4)
                           .ToDictionary(v => Id(v[0], v[1]));
            }
        }
    }

    public class ConfigValue
    {
        private readonly ConfigProvider provider;

        internal ConfigValue(ConfigProvider provider, string key, string name)
        {
            this.provider = provider;
            Key = key;
            Name = name;
        }

        internal string Key { get; private set; }
        internal string Name { get; private set; }

        public object Value
        {
            get { return provider.Get(Key, Name); }
            set { provider.Set(Key, Name, value); }
        }

        public string StringValue
        {
            get { return Convert.ToString(Value); }
        }

        public int IntValue
        {
            get { return Convert.ToInt32(Value); }
        }

        public bool BooleanValue
        {
            get
            {
                var text = StringValue;
                int number;
                return int.TryParse(text, out number) ? number != 0 : bool.Parse(text);
            }
        }
    }
}
