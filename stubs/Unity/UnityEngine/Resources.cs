// Stand-in for UnityEngine's Resources: loads plain files from a folder set by the start (JSON for ScriptableObjects, text for TextAsset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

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
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = AssetContractResolver.Instance,
                Converters = { new PrefabConverter() },
            });
            var references = new AssetReferences();
            serializer.ReferenceResolver = references;
            T asset;
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(json))))
                asset = serializer.Deserialize<T>(reader);
            if (references.Ahead.Count > 0)
                throw new JsonSerializationException($"No asset with \"$id\": \"{references.Ahead.First()}\"");
            asset.name = Path.GetFileName(path);
            AssetContractResolver.FillAbsentLists(asset, new HashSet<object>());
            return asset;
        }
    }

    /// <summary>
    /// Fields as the engine serialises them: on engine objects and on the game's [Serializable] classes, the
    /// fields that Instantiate copies (Cloning.IsSerialized); an asset's name as well.
    /// </summary>
    sealed class AssetContractResolver : DefaultContractResolver
    {
        public static readonly AssetContractResolver Instance = new AssetContractResolver();
        static readonly Assembly engine = typeof(Object).Assembly;

        static bool IsEngineSerialized(Type type) =>
            typeof(Object).IsAssignableFrom(type)
            || type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly.GetReferencedAssemblies().Any(a => a.Name == engine.GetName().Name);

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly == engine)
                    yield break;
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Cloning.IsSerialized(field))
                        yield return field;
                }
            }
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (!IsEngineSerialized(objectType))
                return base.GetSerializableMembers(objectType);
            var members = SerializedFields(objectType).Cast<MemberInfo>().ToList();
            if (typeof(Object).IsAssignableFrom(objectType))
                members.Add(typeof(Object).GetProperty(nameof(Object.name)));
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (member is FieldInfo && IsEngineSerialized(member.DeclaringType))
                property.Readable = property.Writable = true;
            return property;
        }

        /// <summary>A serialised list or array that the data leaves out loads empty, as in the engine.</summary>
        public static void FillAbsentLists(object value, HashSet<object> seen)
        {
            if (value == null || !seen.Add(value))
                return;
            if (value is IList list && !(value is Array array && array.Rank > 1))
            {
                foreach (var item in list)
                    FillAbsentLists(item, seen);
                return;
            }
            if (value is GameObject go)
            {
                foreach (var component in go.Components)
                    FillAbsentLists(component, seen);
                foreach (var child in go.transform.Children)
                    FillAbsentLists(child.gameObject, seen);
                return;
            }
            if (!IsEngineSerialized(value.GetType()))
                return;
            foreach (var field in SerializedFields(value.GetType()))
            {
                var fieldValue = field.GetValue(value);
                if (fieldValue == null && field.FieldType.IsArray)
                    field.SetValue(value, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                else if (fieldValue == null && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(value, Activator.CreateInstance(field.FieldType));
                else if (fieldValue is Component component)
                    FillAbsentLists(component.gameObject, seen);
                else
                    FillAbsentLists(fieldValue, seen);
            }
        }
    }

    /// <summary>References by "$id" and "$ref" across the whole asset, prefabs included.</summary>
    sealed class AssetReferences : IReferenceResolver
    {
        readonly Dictionary<string, object> byId = new Dictionary<string, object>();

        public object ResolveReference(object context, string reference) =>
            byId.TryGetValue(reference, out var value) ? value : throw new JsonSerializationException($"No asset with \"$id\": \"{reference}\"");

        public string GetReference(object context, object value) => byId.FirstOrDefault(p => ReferenceEquals(p.Value, value)).Key;

        public bool IsReferenced(object context, object value) => byId.Values.Contains(value);

        public void AddReference(object context, string reference, object value)
        {
            byId[reference] = value;
            Ahead.Remove(reference);
        }

        /// <summary>Assets named by a "$ref" whose "$id" hasn't come yet.</summary>
        public readonly HashSet<string> Ahead = new HashSet<string>();

        /// <summary>
        /// The object a "$ref" names. As in the engine, an asset may be named before it is written out: a
        /// concrete asset type gets its object now, and the "$id" that comes later fills it.
        /// </summary>
        public object Resolve(string reference, Type type)
        {
            if (!byId.ContainsKey(reference) && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                byId[reference] = Activator.CreateInstance(type);
                Ahead.Add(reference);
            }
            return ResolveReference(null, reference);
        }

        /// <summary>The object that an earlier "$ref" made for this "$id", if one did.</summary>
        public object MadeAhead(string id) => id != null && Ahead.Contains(id) ? byId[id] : null;
    }

    /// <summary>
    /// A field typed as a component or GameObject is a prefab reference: the component's class name, or an object
    /// naming it in "Class" with its serialised fields and the "Children" (further such objects) under it. At the
    /// top it loads as a prefab, an inactive root; inside a prefab it is a child object. An abstract
    /// ScriptableObject type takes its element's class from "Class" as well.
    /// </summary>
    sealed class PrefabConverter : JsonConverter
    {
        static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
        [ThreadStatic] static GameObject building;

        public override bool CanConvert(Type objectType) =>
            typeof(Component).IsAssignableFrom(objectType) || objectType == typeof(GameObject)
            || typeof(ScriptableObject).IsAssignableFrom(objectType);

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var token = JToken.Load(reader);
            var data = token as JObject ?? new JObject { ["Class"] = token };
            var references = (AssetReferences)serializer.ReferenceResolver;
            if (data["$ref"] is JValue reference)
                return references.Resolve((string)reference, objectType);
            var type = data["Class"] is JValue className ? FindType((string)className) : objectType;
            var id = (string)data["$id"];
            var children = data["Children"] as JArray;
            var inactive = data["activeSelf"] is JValue active && !(bool)active;
            foreach (var key in new[] { "Class", "$id", "Children", "activeSelf" })
                data.Remove(key);

            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var asset = (ScriptableObject)(references.MadeAhead(id) ?? Activator.CreateInstance(type));
                if (id != null)
                    references.AddReference(serializer, id, asset);
                serializer.Populate(data.CreateReader(), asset);
                return asset;
            }

            var parent = building;
            var go = new GameObject((string)data["name"] ?? type.Name);
            if (parent == null)
                PlayerLoop.MakePrefab(go);
            else
                go.transform.SetParent(parent.transform, false);
            if (inactive)
                go.SetActive(false);
            Object result = type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : go.AddComponent(type);
            if (id != null)
                references.AddReference(serializer, id, result);
            building = go;
            try
            {
                if (result is Component && !(result is Transform))
                    serializer.Populate(data.CreateReader(), result);
                foreach (var child in children ?? new JArray())
                    serializer.Deserialize(child.CreateReader(), typeof(Component));
            }
            finally
            {
                building = parent;
            }
            return result;
        }

        static Type FindType(string name)
        {
            if (typesByName.TryGetValue(name, out var type))
                return type;
            type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null);
                    }
                })
                .FirstOrDefault(t => t.FullName == name || t.Name == name && typeof(Object).IsAssignableFrom(t))
                ?? throw new JsonSerializationException($"No class named {name}");
            return typesByName[name] = type;
        }
    }
}
