// Stand-in for the Settings plugin (Plugin.Settings): the phone's key-value preferences, kept
// as a JSON file for each settings file name under PhoneHome.Folder, so they outlive a restart.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public class CrossSettings : ISettings
    {
        private static readonly object Gate = new object();

        public static ISettings Current { get; } = new CrossSettings();

        /// <summary>
        /// This stub keeps only string values; the plugin's ISettings also has overloads for bool,
        /// int, long, float, double, decimal, DateTime and Guid.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Load(fileName).TryGetValue(key, out string value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (Gate)
            {
                Dictionary<string, string> values = Load(fileName);
                values[key] = value;
                File.WriteAllText(PathOf(fileName), JsonConvert.SerializeObject(values));
                return true;
            }
        }

        public bool Contains(string key, string fileName = null)
        {
            return Load(fileName).ContainsKey(key);
        }

        public void Clear(string fileName = null)
        {
            lock (Gate)
            {
                File.Delete(PathOf(fileName));
            }
        }

        private static Dictionary<string, string> Load(string fileName)
        {
            lock (Gate)
            {
                string path = PathOf(fileName);
                return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
            }
        }

        private static string PathOf(string fileName)
        {
            return Path.Combine(PhoneHome.Folder, "settings" + (string.IsNullOrEmpty(fileName) ? "" : "." + fileName) + ".json");
        }
    }
}
