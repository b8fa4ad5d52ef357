// Stand-in for UnityEngine's Resources: loads plain files from a folder set by the start (JSON for ScriptableObjects, text for TextAsset).
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Folder that plays the part of the project's Resources folders; set by the start.</summary>
        public static string Folder { get; set; }

        /// <summary>A TextAsset is the file named <paramref name="path"/> (any extension); other assets are <c>path.json</c> deserialised into T.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (Folder == null)
                return null;
            if (typeof(T) == typeof(TextAsset))
            {
                var file = Path.Combine(Folder, path);
                if (!File.Exists(file))
                {
                    var dir = Path.GetDirectoryName(file);
                    file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(file) + ".*").FirstOrDefault() : null;
                }
                return file == null ? null : (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }

            var json = Path.Combine(Folder, path + ".json");
            if (!File.Exists(json))
                return null;
            var asset = (T)JsonConvert.DeserializeObject(File.ReadAllText(json), typeof(T));
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }
}
