// Stand-in for Plugin.Settings (Xam.Plugins.Settings, not served here): the app's settings kept in a JSON file,
// by default in the local application-data folder; the environment variable PLUGIN_SETTINGS_FILE chooses another path.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only string, bool and int overloads without a fileName argument here; Plugin.Settings also
    /// has long, double, DateTime and other overloads, plus Remove, Clear and Contains.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        static ISettings _current;

        public static ISettings Current => _current ?? (_current = new FileSettings());

        class FileSettings : ISettings
        {
            readonly object _lock = new object();

            string Path => Environment.GetEnvironmentVariable("PLUGIN_SETTINGS_FILE") is string p && p.Length > 0
                ? p
                : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelleZo", "settings.json");

            /// <summary>
            /// Reads the whole JSON file on every call, where Plugin.Settings uses platform
            /// preferences; a missing file or a JSON null gives an empty dictionary.
            /// </summary>
            Dictionary<string, string> Load()
            {
                var path = Path;
                return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>() : new Dictionary<string, string>();
            }

            string Get(string key)
            {
                lock (_lock)
                    return Load().TryGetValue(key, out var value) ? value : null;
            }

            bool Set(string key, string value)
            {
                lock (_lock)
                {
                    var values = Load();
                    values[key] = value;
                    var path = Path;
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
                    File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
                    return true;
                }
            }

            public string GetValueOrDefault(string key, string defaultValue) => Get(key) ?? defaultValue;
            public bool GetValueOrDefault(string key, bool defaultValue) => bool.TryParse(Get(key), out var v) ? v : defaultValue;
            public int GetValueOrDefault(string key, int defaultValue) => int.TryParse(Get(key), out var v) ? v : defaultValue;
            public bool AddOrUpdateValue(string key, string value) => Set(key, value);
            public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString());
            public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString());
        }
    }
}
