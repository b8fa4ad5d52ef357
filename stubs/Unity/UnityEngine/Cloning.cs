// Stand-in for Unity's Instantiate copying: a copy starts fresh and gets the original's serialized fields, with references inside the copied hierarchy pointing at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>State that a copy must not share with its original (event listeners): the copy gets a fresh one.</summary>
    internal interface IFreshOnClone
    {
        object Fresh();
    }

    internal static class Cloning
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 10;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A new component of the same type (field initialisers run). The engine's own component types copy all
        /// their state; the game's types copy what Unity serialises: public or [SerializeField] fields that are
        /// not readonly or [NonSerialized].
        /// </summary>
        public static Component NewComponent(Component source, GameObject owner)
        {
            var copy = (Component)Activator.CreateInstance(source.GetType(), true);
            for (var t = source.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (var field in t.GetFields(InstanceFields))
                {
                    if (t.Assembly == engine || IsSerialized(field))
                        field.SetValue(copy, field.GetValue(source));
                }
            }
            copy.Owner = owner;
            copy.AfterClone();
            return copy;
        }

        internal static bool IsSerialized(FieldInfo field) =>
            !field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
            && IsSerializableType(field.FieldType);

        static bool IsSerializableType(Type type)
        {
            if (type.IsArray)
                return IsSerializableType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type.Assembly == engine || typeof(Object).IsAssignableFrom(type)
                || !IsFrameworkType(type) && type.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsFrameworkType(Type type) =>
            type.Assembly == typeof(object).Assembly || type.Assembly.GetName().Name.StartsWith("System") || type.Assembly.GetName().Name == "netstandard";

        /// <summary>Second pass, once the whole hierarchy is copied: references into it are redirected and copied state is no longer shared.</summary>
        public static void Remap(Component component, Dictionary<Object, Object> map)
        {
            if (component is Transform)
                return;
            for (var t = component.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (var field in t.GetFields(InstanceFields))
                {
                    if (!field.IsInitOnly && (t.Assembly == engine || IsSerialized(field)))
                        field.SetValue(component, CopyValue(field.GetValue(component), map, 0));
                }
            }
        }

        /// <summary>Object references are remapped; arrays, lists and [Serializable] class or struct values are copied.</summary>
        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case IFreshOnClone fresh:
                    return fresh.Fresh();
                case string _:
                    return value;
                case Array array when depth < MaxDepth:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                        arrayCopy.SetValue(CopyValue(arrayCopy.GetValue(i), map, depth + 1), i);
                    return arrayCopy;
                case IList list when depth < MaxDepth && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        listCopy.Add(CopyValue(item, map, depth + 1));
                    return listCopy;
            }
            var type = value.GetType();
            if (depth >= MaxDepth || type.IsPrimitive || type.IsEnum || type.Assembly == engine || IsFrameworkType(type)
                || !type.IsDefined(typeof(SerializableAttribute), false))
                return value;
            var copy = type.IsValueType ? value : memberwiseClone.Invoke(value, null);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(InstanceFields).Where(f => !f.IsInitOnly))
                    field.SetValue(copy, CopyValue(field.GetValue(copy), map, depth + 1));
            }
            return copy;
        }
    }
}
