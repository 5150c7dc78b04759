// Stand-in for Unity's engine API: Time, Input, Debug, Application, attributes and enums, and the plain assets and
// components that only hold values (renderers, materials, meshes, audio, particles, projector, NavMeshAgent).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// Fixed 50 frames per second; time and frameCount are advanced by EngineLoop.
    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Both values are fixed at 0.02 and cannot be set. In Unity, deltaTime is the measured
        /// length of the last frame, and fixedDeltaTime can be changed.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    /// Held states fed by SetKey/SetButton/SetAxis; Down/Up are true in the one frame the held state changed
    /// (EngineLoop calls Advance at the end of each frame).
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), prevKeys = new HashSet<KeyCode>();
        static readonly HashSet<string> buttons = new HashSet<string>(), prevButtons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !prevKeys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && prevKeys.Contains(key);
        /// <summary>
        /// An unknown button name just counts as not held here. Unity throws an ArgumentException
        /// for a button not defined in the input settings.
        /// </summary>
        public static bool GetButton(string name) => buttons.Contains(name);
        public static bool GetButtonDown(string name) => buttons.Contains(name) && !prevButtons.Contains(name);
        public static bool GetButtonUp(string name) => !buttons.Contains(name) && prevButtons.Contains(name);
        /// <summary>
        /// An axis that was never set reads 0 here. Unity throws an ArgumentException for an axis
        /// name not defined in the input settings.
        /// </summary>
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;

        public static void SetKey(KeyCode key, bool held) { if (held) keys.Add(key); else keys.Remove(key); }
        public static void SetButton(string name, bool held) { if (held) buttons.Add(name); else buttons.Remove(name); }
        public static void SetAxis(string name, float value) => axes[name] = value;

        internal static void Advance()
        {
            prevKeys.Clear(); prevKeys.UnionWith(keys);
            prevButtons.Clear(); prevButtons.UnionWith(buttons);
        }

        internal static void Clear() { keys.Clear(); prevKeys.Clear(); buttons.Clear(); prevButtons.Clear(); axes.Clear(); }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// Prints `[Log] msg`, `[Warning] msg`, `[Error] msg`, `[Exception] msg` and raises Application.logMessageReceived.
    public static class Debug
    {
        /// <summary>
        /// Always true here. Unity gives false in non-development player builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Emit(LogType.Log, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message) => Emit(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogError(object message) => Emit(LogType.Error, message?.ToString() ?? "Null", "");
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogException(Exception e) => Emit(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");
        /// <summary>
        /// Draws nothing here, unlike Unity.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        static void Emit(LogType type, string message, string stackTrace)
        {
            Console.Out.WriteLine("[" + type + "] " + message);
            Application.RaiseLog(message, stackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        public static void Quit() => EngineLoop.QuitRequested = true;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        JoystickButton0 = 330, Joystick1Button0 = 350, Joystick1Button4 = 354, Joystick1Button5 = 355,
    }

    public enum Space { World, Self }

    // Inspector attributes: markers only, except SerializeField which Instantiate honours.
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class SpaceAttribute : Attribute { }
    public class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public readonly Type m_Type0; public RequireComponent(Type type) { m_Type0 = type; } }
    public class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }

    // ---- assets (not on GameObjects; Instantiate keeps references to them)

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Creates the object without calling Awake or OnEnable, which Unity's CreateInstance
        /// calls.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector3> vectors = new Dictionary<string, Vector3>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name; color = source.color;
            vectors = new Dictionary<string, Vector3>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
        }
        public Color color { get; set; } = Color.white;
        public void SetVector(string name, Vector3 value) => vectors[name] = value;
        public Vector3 GetVector(string name) => vectors.TryGetValue(name, out var v) ? v : Vector3.zero;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        /// Sets this material's color between a's and b's.
        public void Lerp(Material a, Material b, float t) => color = Color.Lerp(a.color, b.color, t);
    }

    /// Keeps the geometry it is given; nothing is computed or drawn.
    public class Mesh : Object
    {
        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public int[] triangles { get; private set; } = new int[0];
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// Unlike Unity, this stub drops the UVs and never computes normals or bounds.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { }
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
        public void MarkDynamic() { }
    }

    // ---- components that only hold values

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        Material instance;
        public Material sharedMaterial { get => m_Material; set => m_Material = value; }
        /// This renderer's own copy of its material, made on the first get (later gets return the same copy).
        public Material material
        {
            get {
                if (m_Material is object && !ReferenceEquals(m_Material, instance))
                    m_Material = instance = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                return m_Material;
            }
            set => m_Material = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Projector : Behaviour
    {
        [SerializeField] Material m_Material;
        public Material material { get => m_Material; set => m_Material = value; }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] bool m_EmissionEnabled = true;
        public EmissionModule emission => new EmissionModule(this);

        /// A view on its particle system: setting enabled on a copy writes through.
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.m_EmissionEnabled; set => system.m_EmissionEnabled = value; }
        }
    }

    public class AudioClip : Object { }

    /// Plays nothing; counts Play calls so tests can see them.
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public int playCount { get; private set; }
        public void Play() => playCount++;
    }
}

namespace UnityEngine.Audio
{
    /// Remembers exposed parameter values.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Always returns true and stores any name. Unity returns false when no exposed parameter
        /// has that name.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.AI
{
    /// No navmesh: each Update moves straight toward the destination at speed and faces the direction of travel.
    public class NavMeshAgent : Behaviour
    {
        /// <summary>
        /// acceleration and angularSpeed do nothing here: the agent moves at full speed at once and
        /// turns instantly. In Unity, the agent speeds up by acceleration and turns at most
        /// angularSpeed degrees per second.
        /// </summary>
        [SerializeField] float m_Speed = 3.5f, m_Acceleration = 8f, m_AngularSpeed = 120f;
        bool hasDestination;
        Vector3 target;
        public float speed { get => m_Speed; set => m_Speed = value; }
        public float acceleration { get => m_Acceleration; set => m_Acceleration = value; }
        public float angularSpeed { get => m_AngularSpeed; set => m_AngularSpeed = value; }
        public Vector3 destination { get => hasDestination ? target : transform.position; set { target = value; hasDestination = true; } }
        public bool SetDestination(Vector3 target) { destination = target; return true; }

        void Update()
        {
            if (!hasDestination) return;
            var to = target - transform.position;
            float distance = to.magnitude;
            if (distance < 1e-4f) return;
            var direction = to / distance;
            transform.position += direction * Mathf.Min(speed * Time.deltaTime, distance);
            transform.forward = direction;
        }
    }
}
