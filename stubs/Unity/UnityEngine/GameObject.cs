// Stand-in for UnityEngine's GameObject: plain object state (components, active flag, hierarchy through Transform), no rendering.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        bool isActive = true;
        Transform ownTransform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform { Owner = this };
            Components.Add(ownTransform);
            PlayerLoop.Register(this);
        }

        /// <summary>Used by cloning: the transform is supplied by the caller.</summary>
        internal GameObject(string name, bool active)
        {
            this.name = name;
            isActive = active;
        }

        public GameObject gameObject => this;

        public Transform transform
        {
            get => ownTransform;
            internal set => ownTransform = value;
        }

        public bool activeSelf
        {
            get => isActive;
            internal set => isActive = value;
        }

        /// <summary>The object's physics layer (0–31), which raycast masks select.</summary>
        public int layer { get; set; }

        public bool activeInHierarchy => isActive && (ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (isActive == value)
                return;
            bool wasActive = activeInHierarchy;
            isActive = value;
            if (wasActive != activeInHierarchy)
                PlayerLoop.HierarchyActiveChanged(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // Any Transform type, a plain Transform included, replaces the current transform here.
            // Unity allows that swap only for a RectTransform and refuses to add a second plain
            // Transform.
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                // A RectTransform takes the place of the plain Transform.
                var rect = (Transform)Activator.CreateInstance(componentType);
                rect.Owner = this;
                rect.TakeHierarchyFrom(ownTransform);
                Components[Components.IndexOf(ownTransform)] = rect;
                ownTransform = rect;
                return rect;
            }

            var component = (Component)Activator.CreateInstance(componentType);
            component.Owner = this;
            Components.Add(component);
            PlayerLoop.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in Components)
                if (c is T t && !c.IsDestroyed)
                    return t;
            return default;
        }

        internal Component GetComponent(Type type) => Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.IsDestroyed);

        internal T[] GetComponents<T>() => Components.Where(c => !c.IsDestroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children)
                CollectInChildren(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }
    }
}
