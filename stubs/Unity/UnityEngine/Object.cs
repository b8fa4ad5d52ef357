// Stand-in for UnityEngine's Object: plain managed objects; a destroyed object compares equal to null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include,
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID,
    }

    public class Object
    {
        static int nextInstanceId = 1;
        int instanceId = nextInstanceId++;
        string objectName;

        /// <summary>Set once the object is destroyed; from then on it compares equal to null.</summary>
        internal bool IsDestroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// Uses the short type name; Unity shows the full one, as in (UnityEngine.GameObject).
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;

        public override int GetHashCode() => instanceId;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>Copy used by Instantiate for non-GameObject assets (ScriptableObject, Material…).</summary>
        internal Object CloneShallow()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = nextInstanceId++;
            copy.AfterClone();
            return copy;
        }

        /// <summary>Lets a copy stop sharing state with its original.</summary>
        internal virtual void AfterClone()
        {
        }

        public static T Instantiate<T>(T original) where T : Object => (T)PlayerLoop.Clone(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)PlayerLoop.Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)PlayerLoop.Clone(original, parent, instantiateInWorldSpace);

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj) => PlayerLoop.DestroyLater(obj);

        public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyNow(obj);

        /// <summary>
        /// Marks the root even when given a child; Unity applies this only to root objects or their
        /// components and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => PlayerLoop.KeepOnLoad(target);

        public static T FindObjectOfType<T>() where T : Object => PlayerLoop.FindObjects<T>(false).FirstOrDefault();

        /// <summary>
        /// sortMode is ignored; Unity sorts by instance ID when asked to.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            PlayerLoop.FindObjects<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();
    }
}
