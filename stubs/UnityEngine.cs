// Unity engine stand-in, not Unity: a plain host with only the members that the scripts and the start
// call. Frames of 1/60 s simulated time, Unity's lifecycle methods found by name, coroutines, Invoke,
// a transform hierarchy, Resources prefabs and scenes that example/Program.cs registers in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>Runs the frames and holds what the start registers and what is alive.</summary>
    public static class Engine
    {
        public static readonly Dictionary<string, Action> scenes = new();
        public static readonly Dictionary<string, Func<GameObject>> prefabs = new();
        public static readonly List<GameObject> objects = new();
        internal static readonly List<GameObject> created = new();
        internal static bool building;
        static readonly List<Routine> routines = new();
        static double now;

        class Routine { public MonoBehaviour owner; public string name; public IEnumerator it; public Action act; public double due; }

        /// <summary>
        /// Each frame calls FixedUpdate exactly once and never calls LateUpdate; Unity runs
        /// FixedUpdate on its own fixed step, zero or more times a frame, and calls LateUpdate
        /// after Update.
        /// </summary>
        public static void Frame()
        {
            now += Time.deltaTime;
            foreach (var b in Behaviours().Where(b => b.awake && !b.started)) { b.started = true; Call(b, "Start"); }
            foreach (var b in Behaviours()) Call(b, "FixedUpdate");
            foreach (var b in Behaviours()) Call(b, "Update");
            foreach (var r in routines.ToList())
                if (routines.Contains(r) && r.due <= now)
                {
                    if (r.it != null) { Step(r); continue; }
                    routines.Remove(r);
                    r.act();
                }
        }

        /// <summary>Runs an action on the next frame.</summary>
        public static void Later(Action act) => routines.Add(new Routine { act = act, due = now });

        /// <summary>Drops every object, kept ones too, and every pending routine, as at a fresh start.</summary>
        public static void Reset()
        {
            foreach (var o in objects) o.Kill();
            objects.Clear();
            routines.Clear();
        }

        public static void LoadScene(string scene)
        {
            // The scene is loaded at once, inside the call; Unity's SceneManager.LoadScene
            // completes on the next frame.
            foreach (var o in objects.Where(o => o.transform.parent == null && !o.kept).ToList()) Destroy(o);
            building = true;
            scenes[scene]();
            building = false;
            WakeCreated();
        }

        internal static Object Instantiate(Object original)
        {
            var go = Build(Object.Go(original).prefab);
            if (!building) WakeCreated();
            // The copy is rebuilt from the prefab's factory, so it keeps the prefab's name and
            // none of the original's later changes; Unity clones the object's current state and
            // appends (Clone) to the name.
            return original is GameObject ? go : go.components.First(c => c.GetType() == original.GetType());
        }

        internal static GameObject Template(string name)
        {
            int n = created.Count;
            var go = Build(prefabs[name]);
            created.RemoveRange(n, created.Count - n);
            go.prefab = prefabs[name];
            return go;
        }

        /// <summary>Makes a prefab's objects without waking them.</summary>
        static GameObject Build(Func<GameObject> make)
        {
            bool was = building;
            building = true;
            var go = make();
            building = was;
            return go;
        }

        static void WakeCreated()
        {
            var list = created.ToList();
            created.Clear();
            foreach (var o in list) o.Live();
            foreach (var o in list.Where(o => o.activeInHierarchy))
                foreach (var b in o.components.OfType<MonoBehaviour>().ToList()) Wake(b);
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awake) { b.awake = true; Call(b, "Awake"); }
            Call(b, "OnEnable");
        }

        internal static void Destroy(Object o)
        {
            // Destruction takes effect at once, and a removed component gets no OnDestroy; Unity
            // destroys at the end of the frame and calls OnDestroy on a destroyed script.
            if (o is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); return; }
            var go = (GameObject)o;
            foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
            foreach (var b in go.components.OfType<MonoBehaviour>().Where(b => b.awake)) Call(b, "OnDestroy");
            go.Kill();
            objects.Remove(go);
            routines.RemoveAll(r => r.owner?.gameObject == go);
        }

        static List<MonoBehaviour> Behaviours() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

        static object Call(MonoBehaviour b, string method, object arg = null)
        {
            if (!b) return null;
            var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m?.Invoke(b, arg == null ? null : new[] { arg });
        }

        internal static void StartCoroutine(MonoBehaviour owner, string name, object arg)
        {
            var r = new Routine { owner = owner, name = name, it = (IEnumerator)Call(owner, name, arg) };
            routines.Add(r);
            Step(r);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string name) =>
            routines.RemoveAll(r => r.owner == owner && r.name == name && r.it != null);

        internal static void Invoke(MonoBehaviour owner, string name, float delay) =>
            routines.Add(new Routine { owner = owner, act = () => Call(owner, name), due = now + delay });

        /// <summary>
        /// Only WaitForSeconds delays by time; any other yielded value, a nested coroutine
        /// included, resumes on the next frame, where Unity would wait for that coroutine to
        /// finish.
        /// </summary>
        static void Step(Routine r)
        {
            if (!r.it.MoveNext()) routines.Remove(r);
            else r.due = now + (r.it.Current is WaitForSeconds w ? w.seconds : 1e-6);
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;
        public static implicit operator bool(Object o) => o != null && !o.destroyed;
        public static Object Instantiate(Object original) => Engine.Instantiate(original);
        public static void Destroy(Object o) => Engine.Destroy(o);
        public static void DontDestroyOnLoad(Object o) => Go(o).kept = true;
        internal static GameObject Go(Object o) => o as GameObject ?? ((Component)o).gameObject;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool kept, live, active = true;
        internal Func<GameObject> prefab;
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            if (Engine.building) Engine.created.Add(this);
            else Live();
        }

        internal void Live() { live = true; Engine.objects.Add(this); }

        internal void Kill()
        {
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = active;
            active = value;
            // Deactivating calls no OnDisable, and activating wakes only this object's behaviours,
            // not its children's; Unity calls OnDisable and OnEnable down the hierarchy.
            if (value && !was && live)
                foreach (var b in components.OfType<MonoBehaviour>().ToList()) Engine.Wake(b);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            // While a scene or prefab is being built, Awake and OnEnable wait until the build
            // ends; Unity's AddComponent calls Awake at once on an active object.
            if (live && activeInHierarchy && c is MonoBehaviour b) Engine.Wake(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        /// <summary>
        /// Inactive children are included here; Unity's GetComponentsInChildren skips them unless
        /// asked to include them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, started;
        public void StartCoroutine(string methodName, object value = null) => Engine.StartCoroutine(this, methodName, value);
        public void StopCoroutine(string methodName) => Engine.StopCoroutine(this, methodName);
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
    }

    /// <summary>Position, rotation (kept as Euler angles) and scale, through the parents.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        Transform parentTransform;
        Vector3 localEuler;
        public Vector3 localPosition, localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                if (value == this) return;
                var world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        N.Matrix4x4 World => N.Matrix4x4.CreateScale(localScale) * N.Matrix4x4.CreateFromQuaternion(Quat(localEuler))
            * N.Matrix4x4.CreateTranslation(localPosition) * (parent?.World ?? N.Matrix4x4.Identity);
        N.Quaternion Rotation => N.Quaternion.Concatenate(Quat(localEuler), parent?.Rotation ?? N.Quaternion.Identity);

        public Vector3 position
        {
            get => World.Translation;
            set
            {
                N.Matrix4x4.Invert(parent?.World ?? N.Matrix4x4.Identity, out var inverse);
                localPosition = N.Vector3.Transform(value, inverse);
            }
        }

        public Vector3 eulerAngles
        {
            get => parent == null ? new Vector3(Deg(localEuler.x), Deg(localEuler.y), Deg(localEuler.z)) : Euler(Rotation);
            set => localEuler = parent == null ? value : Euler(N.Quaternion.Concatenate(Quat(value), N.Quaternion.Inverse(parent.Rotation)));
        }

        public void Rotate(Vector3 eulers) => localEuler = Euler(N.Quaternion.Concatenate(Quat(eulers), Quat(localEuler)));

        static N.Quaternion Quat(Vector3 e) =>
            N.Quaternion.CreateFromYawPitchRoll(e.y * Mathf.PI / 180, e.x * Mathf.PI / 180, e.z * Mathf.PI / 180);

        static Vector3 Euler(N.Quaternion q) => new Vector3(
            Deg(MathF.Asin(Math.Clamp(2 * (q.W * q.X - q.Y * q.Z), -1f, 1f)) * 180 / Mathf.PI),
            Deg(MathF.Atan2(2 * (q.W * q.Y + q.X * q.Z), 1 - 2 * (q.X * q.X + q.Y * q.Y)) * 180 / Mathf.PI),
            Deg(MathF.Atan2(2 * (q.W * q.Z + q.X * q.Y), 1 - 2 * (q.X * q.X + q.Z * q.Z)) * 180 / Mathf.PI));

        static float Deg(float degrees) => (degrees % 360 + 360) % 360;
    }

    public class RectTransform : Component { public Vector2 anchoredPosition; }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 down => new(0, -1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static implicit operator N.Vector3(Vector3 v) => new(v.x, v.y, v.z);
        public static implicit operator Vector3(N.Vector3 v) => new(v.X, v.Y, v.Z);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 left => new(-1, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public override string ToString() => $"({x:0.####}, {y:0.####})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
        public override string ToString() => $"({r:0.##}, {g:0.##}, {b:0.##})";
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
    }

    public static class Random
    {
        static readonly System.Random random = new();
        /// <summary>
        /// max is never returned, while Unity's float Range can return it.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime stays 1/60 whatever timeScale is; in Unity it is scaled by timeScale, and so
        /// is WaitForSeconds.
        /// </summary>
        public static float timeScale = 1, deltaTime = 1 / 60f;
    }

    /// <summary>Holds what the start or a test sets for the frame.</summary>
    public static class Input
    {
        public static readonly List<Touch> touches = new();
        public static bool mouseDown, mouseHeld;
        public static Vector3 mousePosition;
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        /// <summary>
        /// The button number is ignored, so every button index gives the same answer, unlike Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => mouseDown;
        public static bool GetMouseButton(int button) => mouseHeld;
    }

    public struct Touch { public TouchPhase phase; public Vector2 deltaPosition; }
    public enum TouchPhase { Began, Moved, Ended }
    public enum TransparencySortMode { Default, Perspective, Orthographic }

    public class Camera : Component
    {
        public TransparencySortMode transparencySortMode;
        /// <summary>
        /// Any camera on an active object counts here; Unity's Camera.main needs the MainCamera
        /// tag.
        /// </summary>
        public static Camera main => Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Canvas : Component { }

    public class Animator : Component
    {
        public float speed = 1;
        public string state, trigger;
        public readonly Dictionary<string, bool> bools = new();
        public void Play(string stateName) => state = stateName;
        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetTrigger(string name) => trigger = name;
    }

    public class AudioClip : Object { }

    /// <summary>No sound device: playing prints the clip's name.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public void Play() => Console.WriteLine("play " + clip?.name);
    }

    public class Material
    {
        readonly Dictionary<string, Vector2> offsets = new();
        public Vector2 GetTextureOffset(string name) => offsets.GetValueOrDefault(name);
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    public class MeshRenderer : Component { public Material material = new(); }
    public class SpriteRenderer : Component { public Color color = new(1, 1, 1); }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> templates = new();
        /// <summary>
        /// A path that is not registered throws KeyNotFoundException; Unity's Resources.Load
        /// returns null.
        /// </summary>
        public static Object Load(string path) => templates.TryGetValue(path, out var go) ? go : templates[path] = Engine.Template(path);
        public static Object Load(string path, Type systemTypeInstance) =>
            ((GameObject)Load(path)).components.First(systemTypeInstance.IsInstanceOfType);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application { public static int targetFrameRate; }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>No sign-in service: authentication always answers false.</summary>
    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser = new SocialPlatforms.LocalUser();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser { void Authenticate(Action<bool> callback); }
    class LocalUser : ILocalUser { public void Authenticate(Action<bool> callback) => callback(false); }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName); }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action calls;
        public void AddListener(Action call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    /// <summary>The pointer-down and pointer-up callbacks of a button.</summary>
    public class EventTrigger : Component { public Action<BaseEventData> pointerDown, pointerUp; }
}

namespace UnityEngine.UI
{
    public class Text : Component { public string text = ""; }
    public class Shadow : Component { }

    public class Button : Component
    {
        public Events.UnityEvent onClick = new();
        public bool interactable = true;
    }
}
