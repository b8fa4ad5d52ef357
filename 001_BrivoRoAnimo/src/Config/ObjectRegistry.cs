using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Config
{
    /// <summary>
    /// Holds one instance of every <see cref="ObjectInfo"/> marked with <see cref="RegisterAttribute"/>
    /// in this assembly, found by reflection on first use.
    /// </summary>
    public static class ObjectRegistry
    {
        private static readonly List<ObjectInfo> InfoList = new List<ObjectInfo>();
        private static readonly Dictionary<TypeIds, ObjectInfo> InfosById = new Dictionary<TypeIds, ObjectInfo>();
        private static readonly Dictionary<Type, ObjectInfo> InfosByType = new Dictionary<Type, ObjectInfo>();

        /// <summary>
        /// Every registered info, in the order the assembly declares them.
        /// </summary>
        public static IReadOnlyList<ObjectInfo> Infos => InfoList;

        static ObjectRegistry()
        {
            foreach (var type in typeof(ObjectInfo).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(ObjectInfo).IsAssignableFrom(type)) continue;
                if (!type.IsDefined(typeof(RegisterAttribute), false)) continue;

                // Two infos with the same TypeId or object type make Add throw.
                var info = (ObjectInfo)Activator.CreateInstance(type);
                InfoList.Add(info);
                InfosById.Add(info.TypeId, info);
                InfosByType.Add(info.Type, info);
            }
        }

        /// <summary>
        /// Returns null for a type id with no registered info.
        /// </summary>
        public static ObjectInfo GetInfo(TypeIds typeId) => InfosById.TryGetValue(typeId, out var info) ? info : null;

        /// <summary>
        /// Looks up by the object's runtime type. Returns null for a type with no registered info.
        /// </summary>
        public static ObjectInfo GetInfo(Type type) => InfosByType.TryGetValue(type, out var info) ? info : null;

        /// <summary>
        /// The object type created for a type id, or null when the id is not registered.
        /// </summary>
        public static Type ToType(TypeIds typeId) => GetInfo(typeId)?.Type;

        public static TypeIds ToTypeId(Type type) => GetInfo(type).TypeId;

        /// <summary>
        /// A missing type id counts as <see cref="TypeIds.None"/>.
        /// </summary>
        public static int ToInt(TypeIds? typeId) => (int)(typeId ?? TypeIds.None);
    }
}
