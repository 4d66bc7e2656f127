// Stand-in for Plugin.Settings (Xam.Plugins.Settings): named settings files kept as JSON on disk
// and read again on every call.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only bool and string overloads are declared here; the real ISettings also has typed
    /// overloads such as int, double and DateTime, plus Remove and Contains.
    /// </summary>
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);

        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, bool value, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);

        /// <summary>
        /// Removes every value in the named file (the default file when fileName is null).
        /// </summary>
        void Clear(string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; set; } = new JsonFileSettings();
    }

    /// <summary>
    /// Keeps each settings file as LocalApplicationData/Settings/&lt;fileName&gt;.json, a JSON
    /// object of strings; a null fileName uses "Default".
    /// </summary>
    public class JsonFileSettings : ISettings
    {
        private static readonly object FileLock = new object();

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
        {
            string text = Read(key, fileName);
            return bool.TryParse(text, out bool value) ? value : defaultValue;
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            return Read(key, fileName) ?? defaultValue;
        }

        public bool AddOrUpdateValue(string key, bool value, string fileName = null)
        {
            return Write(key, value.ToString(), fileName);
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            return Write(key, value, fileName);
        }

        public void Clear(string fileName = null)
        {
            lock (FileLock)
            {
                string path = PathFor(fileName);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        private string Read(string key, string fileName)
        {
            lock (FileLock)
            {
                Load(fileName).TryGetValue(key, out string text);
                return text;
            }
        }

        private bool Write(string key, string value, string fileName)
        {
            lock (FileLock)
            {
                Dictionary<string, string> values = Load(fileName);
                values[key] = value;

                string path = PathFor(fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        private static Dictionary<string, string> Load(string fileName)
        {
            string path = PathFor(fileName);
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }

            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    ?? new Dictionary<string, string>();
            }
            catch (JsonException)
            {
                // A damaged file reads as empty; the next write replaces it.
                return new Dictionary<string, string>();
            }
        }

        private static string PathFor(string fileName)
        {
            // Create: without it GetFolderPath gives an empty string for a missing folder.
            string localData = Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            string folder = Path.Combine(localData, "Settings");
            return Path.Combine(folder, Uri.EscapeDataString(fileName ?? "Default") + ".json");
        }
    }
}
