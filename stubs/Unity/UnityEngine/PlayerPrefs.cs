// Stand-in for UnityEngine's PlayerPrefs: values are kept in PlayerPrefs.json in the data folder, written on each change, so
// they outlast the run as the engine's do.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, float> Read() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, float>>(File.ReadAllText(FilePath)) : new Dictionary<string, float>();

        public static void SetFloat(string key, float value)
        {
            var values = Read();
            values[key] = value;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        public static float GetFloat(string key, float defaultValue = 0f) => Read().TryGetValue(key, out var value) ? value : defaultValue;
    }
}
