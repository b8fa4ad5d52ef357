// Stand-in for Unity's player loop: a start program calls RunFrame() once a frame and Quit() at the end; messages are found by reflection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        static readonly List<GameObject> liveObjects = new List<GameObject>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Behaviour> enabledDelivered = new HashSet<Behaviour>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly HashSet<GameObject> keptOnLoad = new HashSet<GameObject>();
        static readonly HashSet<GameObject> prefabs = new HashSet<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly FrameContext context = new FrameContext();
        static bool initialized;

        /// <summary>Runs one frame: advances Time, then Start, Update, coroutines, queued continuations, LateUpdate, and the destroys of the frame.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            EnsureContext();
            if (!initialized)
            {
                initialized = true;
                RunInitializeOnLoadMethods();
            }
            Time.Advance(deltaTime);

            foreach (var b in ActiveBehaviours())
            {
                if (b.isActiveAndEnabled && started.Add(b))
                    Send(b, "Start");
            }
            // No FixedUpdate pass runs; Unity calls FixedUpdate at fixed time steps before Update.
            foreach (var b in ActiveBehaviours())
            {
                if (started.Contains(b) && b.isActiveAndEnabled)
                    Send(b, "Update");
            }
            foreach (var c in coroutines.ToArray())
                c.Step();
            coroutines.RemoveAll(c => c.IsDone);
            context.RunQueued();
            foreach (var b in ActiveBehaviours())
            {
                if (started.Contains(b) && b.isActiveAndEnabled)
                    Send(b, "LateUpdate");
            }
            foreach (var obj in destroyQueue.ToArray())
                DestroyNow(obj);
            destroyQueue.Clear();
            SceneManagement.SceneManager.CompletePendingLoad();
        }

        /// <summary>
        /// Makes a root object a prefab, as the start builds them: it is deactivated, no Find sees it, a scene
        /// change keeps it, and Instantiate of it gives an active copy.
        /// </summary>
        public static void MakePrefab(GameObject root)
        {
            prefabs.Add(root);
            root.SetActive(false);
        }

        /// <summary>Ends the run: OnApplicationQuit to every active behaviour, then every object is destroyed.</summary>
        public static void Quit()
        {
            foreach (var b in AllBehaviours(false))
                Send(b, "OnApplicationQuit");
            Application.isPlaying = false;
            foreach (var go in liveObjects.Where(g => g.transform.parent == null).ToArray())
                DestroyNow(go);
        }

        /// <summary>Static methods marked [RuntimeInitializeOnLoadMethod] run once, before the first Start.</summary>
        static void RunInitializeOnLoadMethods()
        {
            string engine = typeof(PlayerLoop).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == engine)))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    // The attribute's load type is not read, so every marked method runs here
                    // before the first Start; Unity runs each at the point its load type names,
                    // such as before or after the first scene loads.
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                        method.Invoke(null, null);
                }
            }
        }

        /// <summary>Makes async continuations resume inside RunFrame on the calling thread, as on Unity's main thread.</summary>
        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != context)
                SynchronizationContext.SetSynchronizationContext(context);
        }

        static IEnumerable<Behaviour> ActiveBehaviours() => AllBehaviours(false).Where(b => b.isActiveAndEnabled && !b.IsDestroyed).ToArray();

        static IEnumerable<Behaviour> AllBehaviours(bool includeInactive) =>
            liveObjects.ToArray().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Components.OfType<Behaviour>()).ToArray();

        internal static IEnumerable<T> FindObjects<T>(bool includeInactive) where T : Object
        {
            var found = liveObjects.Where(g => (includeInactive || g.activeInHierarchy) && !prefabs.Contains(g.transform.root.gameObject));
            if (typeof(T) == typeof(GameObject))
                return found.Cast<T>().ToList();
            return found.SelectMany(g => g.Components.OfType<T>()).ToList();
        }

        static MethodInfo FindMessage(Type type, string message)
        {
            if (messageCache.TryGetValue((type, message), out var method))
                return method;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (method != null)
                    break;
            }
            messageCache[(type, message)] = method;
            return method;
        }

        /// <summary>Calls a message method if the component declares it; an IEnumerator result runs as a coroutine; exceptions are logged like Unity does.</summary>
        static void Send(Component component, string message)
        {
            var method = FindMessage(component.GetType(), message);
            if (method == null)
                return;
            try
            {
                var result = method.Invoke(component, null);
                if (result is IEnumerator routine && component is MonoBehaviour mb)
                    StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Register(GameObject go)
        {
            EnsureContext();
            liveObjects.Add(go);
        }

        internal static void ComponentAdded(Component component)
        {
            foreach (RequireComponent require in component.GetType().GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (component.gameObject.GetComponent(require.Required) == null)
                    component.gameObject.AddComponent(require.Required);
            }
            if (component.gameObject.activeInHierarchy)
                Activate(component);
        }

        /// <summary>Awake on first activation, then OnEnable if the behaviour is enabled.</summary>
        static void Activate(Component component)
        {
            if (component.IsDestroyed)
                return;
            if (awoken.Add(component))
                Send(component, "Awake");
            if (component is Behaviour b && b.enabled && !b.IsDestroyed && b.gameObject.activeInHierarchy && enabledDelivered.Add(b))
                Send(b, "OnEnable");
        }

        static void Deactivate(Component component)
        {
            if (component is Behaviour b && enabledDelivered.Remove(b))
                Send(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (behaviour.Owner == null || !behaviour.gameObject.activeInHierarchy)
                return;
            if (behaviour.enabled)
                Activate(behaviour);
            else
                Deactivate(behaviour);
        }

        internal static void HierarchyActiveChanged(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (var component in go.Components.ToArray())
            {
                if (active)
                    Activate(component);
                else
                    Deactivate(component);
            }
            if (!active)
                coroutines.Where(c => c.Owner.gameObject == go).ToList().ForEach(StopCoroutine);
            foreach (var child in go.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    HierarchyActiveChanged(child.gameObject);
            }
        }

        internal static void KeepOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null)
                keptOnLoad.Add(go.transform.root.gameObject);
        }

        /// <summary>Scene change: every root object not kept by DontDestroyOnLoad is destroyed.</summary>
        internal static void DestroySceneObjects()
        {
            foreach (var go in liveObjects.Where(g => g.transform.parent == null && !keptOnLoad.Contains(g) && !prefabs.Contains(g)).ToArray())
                DestroyNow(go);
        }

        internal static void DestroyLater(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !destroyQueue.Contains(obj))
                destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.IsDestroyed)
                return;
            switch (obj)
            {
                case GameObject go:
                    foreach (var child in go.transform.Children.ToArray())
                        DestroyNow(child.gameObject);
                    foreach (var component in go.Components.ToArray())
                        DestroyComponent(component);
                    go.transform.Detach();
                    liveObjects.RemoveAll(g => ReferenceEquals(g, go));
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    return;
                case Component component:
                    DestroyComponent(component);
                    component.gameObject.Components.RemoveAll(c => ReferenceEquals(c, component));
                    break;
            }
            obj.IsDestroyed = true;
        }

        static void DestroyComponent(Component component)
        {
            Deactivate(component);
            if (awoken.Remove(component))
                Send(component, "OnDestroy");
            if (component is MonoBehaviour mb)
                StopAllCoroutines(mb);
            if (component is Behaviour b)
                started.Remove(b);
            component.IsDestroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // There is no active check here; Unity refuses to start a coroutine on an inactive
            // object and logs an error.
            var coroutine = new Coroutine(owner, routine);
            coroutine.Step();
            if (!coroutine.IsDone)
                coroutines.Add(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null)
                return;
            coroutine.IsDone = true;
            coroutines.Remove(coroutine);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.Owner == owner).ToArray())
                StopCoroutine(c);
        }

        /// <summary>Instantiate: GameObjects and components copy their whole hierarchy (see Cloning); other assets are copied member-wise.</summary>
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (source == null)
            {
                var copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var clone = CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            if (prefabs.Contains(source))
                clone.activeSelf = true;
            foreach (var component in map.Values.OfType<Component>())
                Cloning.Remap(component, map);

            // Without a parent, or placed in world space, the copy starts where the original is in the world;
            // otherwise it keeps the original's local values under the new parent.
            if (parent == null || worldPositionStays)
            {
                clone.transform.localPosition = source.transform.position;
                clone.transform.localRotation = source.transform.rotation;
            }
            if (parent != null)
                clone.transform.SetParent(parent, worldPositionStays);
            foreach (var go in map.Values.OfType<GameObject>())
                Register(go);
            if (clone.activeInHierarchy)
                HierarchyActiveChanged(clone);
            return map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            // Only the name, active flag and hide flags carry over, so a copy's layer starts at 0,
            // where Unity's copy keeps the original's layer.
            var clone = new GameObject(source.name, source.activeSelf) { hideFlags = source.hideFlags };
            map[source] = clone;
            foreach (var component in source.Components)
            {
                var copy = Cloning.NewComponent(component, clone);
                clone.Components.Add(copy);
                map[component] = copy;
                if (copy is Transform t)
                    clone.transform = t;
            }
            foreach (var child in source.transform.Children)
            {
                var childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParentSilently(clone.transform);
            }
            return clone;
        }

        /// <summary>Posts from async continuations are queued and run once a frame inside RunFrame.</summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            /// <summary>
            /// Runs the callback at once on whatever thread calls it; Unity's context does so only
            /// on the main thread and otherwise queues the callback and waits for it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            public void RunQueued()
            {
                int count = queue.Count;
                for (int i = 0; i < count && queue.TryDequeue(out var item); i++)
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
