// Stand-in for the Unity player itself: the host-side frame loop (Awake, Start, Update, coroutines,
// Invoke, OnGUI), object cloning for Instantiate, Destroy and a reset between runs. Not Unity API:
// only a host (the example) or a test calls EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal class PendingInvoke { public MonoBehaviour owner; public string method; public float at; }

        internal static readonly List<Object> objects = new List<Object>();
        internal static readonly List<MonoBehaviour> monos = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Game time each frame advances.</summary>
        public static float DeltaTime = 1f / 60f;
        /// <summary>The active scene's name, as SceneManager.GetActiveScene reports it.</summary>
        public static string SceneName = "Main";
        /// <summary>Set by Application.Quit; the host ends when it sees it.</summary>
        public static bool QuitRequested;
        public static int FrameCount { get; private set; }
        /// <summary>Every error and exception logged since the last Reset.</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>Fires on Reset, so stand-ins can drop their own state.</summary>
        public static event Action OnReset;

        /// <summary>Destroys every object and starts the clock, input and saved prefs cache anew.</summary>
        public static void Reset()
        {
            foreach (var o in objects) o.destroyed = true;
            objects.Clear();
            monos.Clear();
            coroutines.Clear();
            invokes.Clear();
            awoken.Clear();
            started.Clear();
            Errors.Clear();
            QuitRequested = false;
            FrameCount = 0;
            Time.time = 0f;
            Input.Clear();
            PlayerPrefs.Unload();
            OnReset?.Invoke();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / DeltaTime);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>
        /// Unlike Unity, a frame here only calls Start, Update, coroutine steps, due Invokes and
        /// OnGUI. FixedUpdate, LateUpdate and OnEnable are never called, and OnGUI runs once per
        /// frame rather than once per GUI event.
        /// </summary>
        public static void Frame()
        {
            FrameCount++;
            Time.deltaTime = DeltaTime;
            Time.time += DeltaTime;
            var behaviours = monos.ToArray();
            foreach (var m in behaviours)
                if (awoken.Contains(m) && !started.Contains(m) && m.isActiveAndEnabled)
                {
                    started.Add(m);
                    Call(m, "Start");
                }
            foreach (var m in behaviours)
                if (started.Contains(m) && m.isActiveAndEnabled) Call(m, "Update");
            foreach (var co in coroutines.ToArray()) Step(co);
            coroutines.RemoveAll(c => c.done);
            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.time + 1e-4f || !invokes.Remove(inv) || inv.owner.destroyed) continue;
                Call(inv.owner, inv.method);
            }
            foreach (var m in behaviours)
                if (started.Contains(m) && m.isActiveAndEnabled) Call(m, "OnGUI");
            Input.Clear();
        }

        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = found;
        }

        static void Call(Component c, string name)
        {
            var method = Find(c.GetType(), name);
            if (method == null || c.destroyed) return;
            try { method.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void AwakeComponent(Component c)
        {
            if (c is MonoBehaviour && awoken.Add(c)) Call(c, "Awake");
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) AwakeComponent(c);
            foreach (var child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        /// <summary>Runs a coroutine on until its next wait. It stops once its object is inactive.</summary>
        internal static void Step(Coroutine co)
        {
            if (co.done || co.stepped_frame == FrameCount) return;
            if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; return; }
            if (co.wait_for != null && !co.wait_for.done) return;
            if (co.wait_until > Time.time + 1e-4f) return;
            co.stepped_frame = FrameCount;
            co.wait_for = null;
            while (co.stack.Count > 0)
            {
                var routine = co.stack.Peek();
                bool more;
                try { more = routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                switch (routine.Current)
                {
                    case WaitForSeconds w: co.wait_until = Time.time + w.seconds; return;
                    case Coroutine c: co.wait_for = c; return;
                    case IEnumerator inner: co.stack.Push(inner); continue;
                    // Any other yielded value, null included, resumes on the next frame, whereas
                    // Unity gives yield instructions such as WaitForEndOfFrame their own timing.
                    default: return;
                }
            }
            co.done = true;
        }

        /// <summary>
        /// Destruction takes effect at once, whereas Unity's Object.Destroy waits until the end of
        /// the current frame, so code here sees the object as destroyed on the very next line.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                go.transform.m_Parent?.children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Destroy(c.gameObject); return; }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
            objects.RemoveAll(o => o.destroyed);
            monos.RemoveAll(o => o.destroyed);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            foreach (var child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        /// <summary>
        /// Instantiate: clones the whole tree with its components; public and [SerializeField] fields are
        /// copied, references into the original tree point into the clone, and events are made anew.
        /// </summary>
        internal static Object Clone(Object original, Transform parent)
        {
            var root = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(root, map);
            copy.name = root.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            copy.transform.SetParent(parent, false);
            AwakeTree(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, m_Active = source.m_Active };
            if (source.transform.GetType() != typeof(Transform)) go.AddComponent(source.transform.GetType());
            var t = go.transform;
            t.localPosition = source.transform.localPosition;
            t.localEulerAngles = source.transform.localEulerAngles;
            t.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = t;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in source.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map));
                }
        }

        static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                // A UnityEvent comes out empty in the clone, whereas Unity's Instantiate copies
                // its persistent listeners.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CloneValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CloneValue(item, map));
                    return copy;
                // Other class instances, such as plain serializable objects, are shared by
                // reference with the original, whereas Unity copies such fields into the clone.
                default: return value;
            }
        }
    }
}
