// Stand-in for Refractored.Xam.Settings: values kept in the JSON file named by ACTIONCENTER_SETTINGS_FILE.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Refractored.Xam.Settings.Abstractions;

namespace Refractored.Xam.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        private class FileSettings : ISettings
        {
            /// <summary>
            /// The plugin keeps values in the platform's preference store; here each read loads the
            /// whole JSON file, each write rewrites it, and a missing file reads as empty.
            /// </summary>
            private readonly string _path = Environment.GetEnvironmentVariable("ACTIONCENTER_SETTINGS_FILE") ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".actioncenter", "settings.json");

            public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
            {
                lock (this)
                {
                    var value = Load()[key];
                    return value == null ? defaultValue : value.ToObject<T>();
                }
            }

            public void AddOrUpdateValue<T>(string key, T value)
            {
                lock (this)
                {
                    var values = Load();
                    values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                    File.WriteAllText(_path, values.ToString(Formatting.Indented));
                }
            }

            private JObject Load()
            {
                if (!File.Exists(_path))
                    return new JObject();
                using (var reader = new JsonTextReader(File.OpenText(_path)) { DateParseHandling = DateParseHandling.None })
                {
                    return JObject.Load(reader);
                }
            }
        }
    }
}

namespace Refractored.Xam.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));

        void AddOrUpdateValue<T>(string key, T value);
    }
}
