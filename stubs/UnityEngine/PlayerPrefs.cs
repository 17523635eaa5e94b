// Stands in for Unity's PlayerPrefs: the settings are kept in a JSON file, whose path the host sets
// (Host.PlayerPrefsPath).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(Host.PlayerPrefsPath)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Host.PlayerPrefsPath))
                    : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        internal static void Reload() => values = null;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;

        public static void SetString(string key, string value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void DeleteAll()
        {
            values = new Dictionary<string, JsonElement>();
            if (File.Exists(Host.PlayerPrefsPath)) File.Delete(Host.PlayerPrefsPath);
        }

        public static void Save() => File.WriteAllText(Host.PlayerPrefsPath, JsonSerializer.Serialize(Values));
    }
}
