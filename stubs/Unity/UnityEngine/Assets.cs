// Stand-in for UnityEngine's asset types (ScriptableObject, TextAsset, Sprite, Texture2D, Shader, Material): plain data, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>
        /// Adds a new() constraint Unity's CreateInstance lacks, so a type without a public
        /// parameterless constructor cannot be created here.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Texture : Object
    {
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGBA32 = 4,
    }

    /// <summary>Pixels are accepted and dropped: nothing samples the texture.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void SetPixelData(byte[] data, int mipLevel)
        {
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
                ids[name] = id = ids.Count + 1;
            return id;
        }

        /// <summary>
        /// Global values are dropped here, unlike Unity, where Shader.GetGlobalFloat and
        /// GetGlobalTexture read them back.
        /// </summary>
        public static void SetGlobalFloat(int nameID, float value)
        {
        }

        public static void SetGlobalTexture(int nameID, Texture value)
        {
        }
    }

    /// <summary>Keeps the values set on it so later reads see them.</summary>
    public class Material : Object
    {
        Dictionary<int, object> values = new Dictionary<int, object>();

        internal override void AfterClone() => values = new Dictionary<int, object>(values);

        public void SetFloat(int nameID, float value) => values[nameID] = value;

        public void SetInt(int nameID, int value) => values[nameID] = value;

        public void SetColor(int nameID, Color value) => values[nameID] = value;

        public void SetTexture(int nameID, Texture value) => values[nameID] = value;

        public Texture GetTexture(int nameID) => values.TryGetValue(nameID, out var v) ? v as Texture : null;
    }
}
