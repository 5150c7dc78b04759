// Stand-in for Unity's engine API: objects, GameObjects, components, transforms, the lifecycle (waking, Start,
// FixedUpdate/Update, coroutines, InvokeRepeating, deferred Destroy), Instantiate's deep clone, scenes, and the
// host frame loop EngineLoop (not Unity API) that the start program, the Bolt stand-in and tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed, doomed; // destroyed: really gone (== null); doomed: Destroy called, pending
        string objName;
        public virtual string name { get => objName; set => objName = value; }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) { bool an = !a, bn = !b; return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o is null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace = false) where T : Object =>
            Clone(original, parent, instantiateInWorldSpace, null, default);

        /// Destroyed at the end of the frame (step 7): a GameObject with its children, or one component.
        public static void Destroy(Object obj)
        {
            if (!obj || obj.doomed) return;
            obj.doomed = true;
            EngineLoop.doomed.Add(obj);
        }

        /// Marks the object's root as surviving scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            var g = Go(target);
            // Unity honours DontDestroyOnLoad only on a root GameObject or a component on one, and
            // warns otherwise. This stub marks the root of whatever hierarchy the target sits in,
            // so passing a child keeps its whole tree alive across scene loads.
            if (g) g.transform.root.gameObject.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        /// Live (non-prefab) objects and components on objects active in the hierarchy.
        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineLoop.live.Concat<Object>(EngineLoop.comps).OfType<T>().Where(o => o && Go(o).activeInHierarchy).ToArray();

        internal static GameObject Go(Object o) => o as GameObject ?? (o as Component)?.gameObject;

        static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? pos, Quaternion rot) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = Go(original);
            if (src is null) {
                // An object that is neither a GameObject nor a component is copied member by
                // member, so any list, array or class-typed field is shared with the original.
                // Unity instead copies the serialized fields into a fresh instance.
                var copy = (Object)((Object)original).MemberwiseClone();
                copy.name = original.name + "(Clone)";
                copy.doomed = false;
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            EngineLoop.suspend++;
            try {
                root = CloneTree(src, map);
                foreach (var pair in map) if (pair.Key is Component) Serial.CopyFields(pair.Key, pair.Value, map);
                root.name = src.name + "(Clone)";
                Transform t = root.transform, s = src.transform;
                if (pos == null && (parent is null || worldStays)) { t.localPosition = s.position; t.localRotation = s.rotation; }
                if (parent is not null) t.SetParent(parent, pos == null && worldStays);
                if (pos != null) { t.position = pos.Value; t.rotation = rot; }
            }
            finally { EngineLoop.suspend--; }
            EngineLoop.RefreshTree(root);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name, s.transform.GetType()) { layer = s.layer, active = s.active };
            map[s] = g;
            map[s.transform] = g.transform;
            foreach (var c in s.components) if (c is not Transform) map[c] = g.Add(c.GetType());
            foreach (var child in s.transform.children) CloneTree(child.gameObject, map).transform.SetParent(g.transform, false);
            return g;
        }
    }

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] flags are what Unity's serializer reads
    /// Unity's serialization rules for Instantiate: which fields are copied and how.
    static class Serial
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        /// Public or [SerializeField], not static/readonly/const/[NonSerialized], of a serializable type (base types too).
        static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out var list)) return list;
            var found = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                found.AddRange(t.GetFields(All).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    && !f.IsInitOnly && !f.IsNotSerialized && Serializable(f.FieldType)));
            return fields[type] = found.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && t.Namespace != "UnityEngine.Events";
        }

        /// Unity objects remapped into the clone (others kept), structs by value, arrays/lists/plain classes deep.
        static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v) {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Copy(e, map));
                    return list;
            }
            if (v.GetType().IsValueType) return v;
            var n = New(v.GetType());
            CopyFields(v, n, map);
            return n;
        }

        /// A plain class instance: a constructor whose parameters are all optional (field initializers run), else blank.
        static object New(Type t)
        {
            var ctor = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(c => c.GetParameters().All(p => p.IsOptional)).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            return ctor != null ? ctor.Invoke(ctor.GetParameters().Select(p => p.DefaultValue).ToArray()) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }

#pragma warning restore SYSLIB0050

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keep; // keep: DontDestroyOnLoad (on a root)
        internal readonly bool isPrefab;
        public int layer;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        /// With typeof(RectTransform) among the components the transform is a RectTransform.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isPrefab = EngineLoop.prefabMode;
            if (!isPrefab) EngineLoop.live.Add(this);
            components = components ?? Type.EmptyTypes;
            transform = (Transform)Add(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// Activating wakes never-woken components (Awake+OnEnable) at once; later toggles give OnEnable/OnDisable.
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineLoop.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// On an active live object the component wakes at once (not inside a scene builder or Instantiate).
        public Component AddComponent(Type componentType)
        {
            var c = Add(componentType);
            EngineLoop.Refresh(c);
            return c;
        }

        internal Component Add(Type t)
        {
            Component.adding = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            finally { Component.adding = null; }
            c.gameObject = this;
            components.Add(c);
            if (!isPrefab) EngineLoop.comps.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        /// Self and descendants, depth first; objects inactive in the hierarchy are skipped unless includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            EngineLoop.Tree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// First live object active in the hierarchy with this name.
        public static GameObject Find(string name) => EngineLoop.live.FirstOrDefault(g => g && g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        internal static GameObject adding; // lets constructors see their GameObject
        internal bool awoken, on, started; // on: OnEnable called and no OnDisable since
        public GameObject gameObject { get; internal set; }
        public Component() { gameObject = adding; }

        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; EngineLoop.Refresh(this); }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame; // resumes in step 5 of frames after this one
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        /// Runs to the first yield now; any yielded value (e.g. null) resumes it in the next frame's step 5.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unity refuses, with an error, to start a coroutine on an inactive GameObject. This
            // stub runs it to its first yield whatever the object's activity.
            var co = new Coroutine { owner = this, routine = routine, frame = Time.frameCount - (EngineLoop.inFrame ? 0 : 1) };
            if (EngineLoop.Step(co)) EngineLoop.coroutines.Add(co);
            return co;
        }

        /// Calls the named method first after `time` seconds, then every `repeatRate` seconds, until destroyed.
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineLoop.invokes.Add(new EngineLoop.Repeat { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });

        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root => parentT is null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        /// Reparents; worldPositionStays keeps world position, rotation and scale. Activity changes wake/disable.
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; localScale = p is null ? scale : Div(scale, p.lossyScale); }
            EngineLoop.RefreshTree(gameObject);
        }

        public Vector3 position
        {
            get => parentT is null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT is null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT is null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 lossyScale => parentT is null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentT is null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT is not null) p = parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);
        void Turn(Quaternion q, Space s) { if (s == Space.Self) localRotation = localRotation * q; else rotation = q * rotation; }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    /// Host API (not Unity's): scenes, prefabs and the frame loop.
    public static class EngineLoop
    {
        internal class Repeat { internal MonoBehaviour owner; internal string method; internal float next, rate; }

        internal static readonly List<GameObject> live = new List<GameObject>();    // non-prefab objects, creation order
        internal static readonly List<Component> comps = new List<Component>();    // their components, creation order
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Repeat> invokes = new List<Repeat>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int suspend;         // > 0: inside a scene builder or Instantiate, nothing wakes yet
        internal static bool prefabMode, inFrame, loading;
        internal static string activeScene, pendingScene;

        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// Objects created inside are assets: never woken or updated, in no scene, not found by Find*.
        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            bool was = prefabMode;
            prefabMode = true;
            try { return build(); }
            finally { prefabMode = was; }
        }

        public static void RunFrame()
        {
            inFrame = true;
            try {
                foreach (var c in comps.ToArray()) if (c.on && !c.started) { c.started = true; Send(c, "Start"); }
                // FixedUpdate runs exactly once per RunFrame, followed by one physics step. Unity
                // calls it once per fixed timestep, which can be zero or several times in one
                // rendered frame.
                foreach (var c in comps.ToArray()) if (c.on && c.started) Send(c, "FixedUpdate");
                Physics.Step();
                foreach (var c in comps.ToArray()) if (c.on && c.started) Send(c, "Update");
                // Each live coroutine advances once per frame whatever it yielded, so a
                // WaitForSeconds or a nested coroutine is not waited out as Unity would. A
                // coroutine whose owner is destroyed is dropped without another step.
                foreach (var co in coroutines.ToArray())
                    if (!co.done && co.frame < Time.frameCount && (!co.owner || !Step(co))) { co.done = true; coroutines.Remove(co); }
                foreach (var r in invokes.ToArray()) {
                    while (r.owner && r.next <= Time.time + 1e-4f) {
                        r.next += r.rate;
                        Send(r.owner, r.method);
                        if (r.rate <= 0) r.owner = null;
                    }
                    if (!r.owner) invokes.Remove(r);
                }
                while (doomed.Count > 0) {
                    var batch = doomed.ToArray();
                    doomed.Clear();
                    foreach (var o in batch) DestroyNow(o);
                }
                Sweep();
                if (pendingScene != null) { var s = pendingScene; pendingScene = null; Load(s); }
            }
            finally { inFrame = false; }
            Input.Advance();
            Time.time += Time.deltaTime;
            Time.frameCount++;
        }

        /// Destroys every live object (OnDisable/OnDestroy run); keeps prefabs, scene registrations and sceneLoaded handlers.
        public static void Reset()
        {
            suspend = 0;
            prefabMode = inFrame = loading = false;
            foreach (var g in live.ToArray()) if (g.transform.parentT is null) DestroyNow(g);
            live.Clear(); comps.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear();
            Physics.contacts.Clear();
            activeScene = pendingScene = null;
            Time.time = 0;
            Time.frameCount = 0;
            Input.Clear();
            Random.InitState(0);
            QuitRequested = false;
        }

        internal static void Load(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' is not registered"); return; }
            loading = true;
            try {
                foreach (var g in live.ToArray()) if (g.transform.parentT is null && !g.keep) DestroyNow(g);
                Sweep();
                suspend++;
                try { build(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { suspend--; }
                foreach (var c in comps.ToArray()) Refresh(c);
                activeScene = name;
            }
            finally { loading = false; }
            SceneManager.Loaded(name);
        }

        /// Brings a component's Awake/OnEnable/OnDisable up to date with its object's activity and enabled flag.
        internal static void Refresh(Component c)
        {
            var g = c.gameObject;
            if (suspend > 0 || g.isPrefab || c.destroyed) return;
            bool act = g.activeInHierarchy;
            if (act && !c.awoken) { c.awoken = true; Send(c, "Awake"); act = g.activeInHierarchy; }
            bool want = act && !c.destroyed && (c is not Behaviour b || b.enabled);
            if (want == c.on) return;
            c.on = want;
            if (!act) StopCoroutines(c);
            Send(c, want ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(GameObject g)
        {
            if (suspend > 0 || g.isPrefab) return;
            foreach (var o in Tree(g)) foreach (var c in o.components.ToArray()) Refresh(c);
        }

        /// The object and its descendants, depth first.
        internal static List<GameObject> Tree(GameObject g, List<GameObject> acc = null)
        {
            acc ??= new List<GameObject>();
            acc.Add(g);
            foreach (var t in g.transform.children.ToArray()) Tree(t.gameObject, acc);
            return acc;
        }

        static void StopCoroutines(Component c)
        {
            foreach (var co in coroutines) if (ReferenceEquals(co.owner, c)) co.done = true;
            coroutines.RemoveAll(co => co.done);
        }

        internal static bool Step(Coroutine co)
        {
            try { if (co.routine.MoveNext()) return true; }
            catch (Exception e) { Debug.LogException(e); }
            co.done = true;
            return false;
        }

        /// OnDisable for enabled components, then OnDestroy for woken ones; a GameObject takes its children along.
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g) {
                var tree = Tree(g);
                foreach (var x in tree) foreach (var c in x.components.ToArray()) if (c.on) { c.on = false; StopCoroutines(c); Send(c, "OnDisable"); }
                foreach (var x in tree) foreach (var c in x.components.ToArray()) if (c.awoken) Send(c, "OnDestroy");
                g.transform.parentT?.children.Remove(g.transform);
                foreach (var x in tree) { x.destroyed = true; foreach (var c in x.components) c.destroyed = true; }
            }
            else if (o is Component c) {
                // Destroying a Transform is silently ignored here, whereas Unity logs an error
                // saying the Transform component cannot be destroyed.
                if (c is Transform) return;
                if (c.on) { c.on = false; StopCoroutines(c); Send(c, "OnDisable"); }
                if (c.awoken) Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void Sweep()
        {
            live.RemoveAll(g => g.destroyed);
            comps.RemoveAll(c => c.destroyed);
        }

        /// Calls a message on a component: found by name whatever its access, most derived declaration only.
        /// Exceptions are logged and the caller goes on.
        internal static void Send(Component c, string message, object arg = null)
        {
            if (c.destroyed) return;
            var type = c.GetType();
            if (!methods.TryGetValue((type, message), out var m)) {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && !x.IsGenericMethodDefinition
                            && x.GetParameters().Length <= (arg != null ? 1 : 0));
                methods[(type, message)] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// A message to every component of an object active in the hierarchy (physics messages).
        internal static void SendAll(GameObject g, string message, object arg)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray()) Send(c, message, arg);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = EngineLoop.activeScene };

        /// At once outside a frame; during a frame (or a load) at step 8 of the frame.
        public static void LoadScene(string sceneName)
        {
            if (EngineLoop.inFrame || EngineLoop.loading) EngineLoop.pendingScene = sceneName;
            else EngineLoop.Load(sceneName);
        }

        internal static void Loaded(string name)
        {
            foreach (var d in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
                try { ((Action<Scene, LoadSceneMode>)d)(new Scene { name = name }, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
        }
    }
}
