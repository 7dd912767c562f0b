// Stand-in for UnityEngine.PlayerPrefs: a JSON file prefs.json in Application.persistentDataPath.
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static JObject data;
        static string loadedPath;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        static JObject Data
        {
            get {
                string path = FilePath;
                if (data == null || path != loadedPath) {
                    loadedPath = path;
                    bool exists = File.Exists(path);
                    data = exists ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                    if (!exists) Save();
                }
                return data;
            }
        }

        static JToken Get(string key, JTokenType type) { JToken t = Data[key]; return t != null && t.Type == type ? t : null; }
        /// <summary>
        /// Each Set writes the whole file at once; Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, JToken value) { Data[key] = value; Save(); }

        public static bool HasKey(string key) { return Data[key] != null; }
        public static int GetInt(string key, int defaultValue = 0) { JToken t = Get(key, JTokenType.Integer); return t != null ? (int)t : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { JToken t = Get(key, JTokenType.Float) ?? Get(key, JTokenType.Integer); return t != null ? (float)t : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { JToken t = Get(key, JTokenType.String); return t != null ? (string)t : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, (double)value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static void Save()
        {
            JObject d = Data;
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            File.WriteAllText(loadedPath, d.ToString());
        }
    }
}
