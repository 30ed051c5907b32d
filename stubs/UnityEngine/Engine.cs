// Stand-in for the Unity player loop (not a Unity type: the host steps it) and for the engine
// services around it: Time, Input, Screen, Debug, Application, coroutines, WaitForSeconds and the
// script attributes. Each Step is one frame: scene loads, Start, Update, coroutines, tweens,
// OnRenderImage of the main camera, end-of-frame destroys and scene unloads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's player loop, a step here calls no FixedUpdate or LateUpdate. Game time also
    /// moves by a fixed 1/60 s per step rather than by the clock.
    /// </summary>
    public static class Engine
    {
        internal static int frameCount;
        internal static bool building;
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<(Object target, float time)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Set by Application.Quit; the host stops when it is.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Exceptions thrown by scripts, logged and survived as Unity does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>Registers the builder that stands in for a scene file.</summary>
        public static void RegisterScene(string name, Action build) => SceneManager.builders[name] = build;

        /// <summary>Drops every scene, routine and tween, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (SceneData scene in SceneManager.loaded.ToArray()) SceneManager.Unload(scene);
            SceneManager.Clear();
            components.Clear();
            routines.Clear();
            destroys.Clear();
            Errors.Clear();
            DG.Tweening.Tweener.all.Clear();
            Input.SetMouse(Vector3.zero, false);
            QuitRequested = false;
        }

        /// <summary>Runs one frame of 1/60 s.</summary>
        public static void Step()
        {
            frameCount++;
            Input.BeginFrame();
            SceneManager.ProcessLoads();
            foreach (Behaviour b in Live<Behaviour>())
            {
                if (b.awoken && !b.started && b.enabled && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    // The return value is dropped, so the body of a Start written as an
                    // IEnumerator never runs here, whereas Unity runs such a Start as a coroutine.
                    Call(b, "Start");
                }
            }
            foreach (Behaviour b in Live<Behaviour>())
            {
                if (b.started && b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
            }
            foreach (Coroutine routine in routines.ToArray())
            {
                if (routine.Ready) routine.Run();
            }
            routines.RemoveAll(r => r.done);
            DG.Tweening.Tweener.UpdateAll(Time.deltaTime);
            Camera main = Camera.main;
            if (main != null)
            {
                foreach (MonoBehaviour effect in main.gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    // Each call gets two new empty textures, and only the main camera's scripts
                    // receive it. Unity calls OnRenderImage on the scripts of every rendering
                    // camera, with real images.
                    if (effect.enabled && effect.started) Call(effect, "OnRenderImage", new RenderTexture(), new RenderTexture());
                }
            }
            foreach (var entry in destroys.ToArray())
            {
                if (entry.time <= Time.time + 1e-4f)
                {
                    destroys.Remove(entry);
                    DestroyNow(entry.target);
                }
            }
            SceneManager.ProcessUnloads();
            components.RemoveAll(c => c.destroyed);
        }

        internal static IEnumerable<T> Live<T>() where T : Component =>
            components.OfType<T>().Where(c => !c.destroyed).ToArray();

        internal static void Register(Component component) => components.Add(component);

        internal static void Awaken(GameObject go)
        {
            if (building || !go.activeInHierarchy) return;
            foreach (GameObject each in go.SelfAndDescendants())
            {
                if (!each.activeInHierarchy) continue;
                foreach (Behaviour b in each.components.OfType<Behaviour>().ToArray())
                {
                    if (b.awoken || b.destroyed) continue;
                    b.awoken = true;
                    Call(b, "Awake");
                }
            }
        }

        internal static void ActiveChanged(GameObject go, bool before)
        {
            if (go.activeInHierarchy == before) return;
            // Becoming active runs only Awake, once per behaviour. OnEnable is never called here,
            // whereas Unity calls it after Awake and again each time the object turns active.
            if (!before) Awaken(go);
            else Disable(go);
        }

        static void Disable(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray())
            {
                if (b.awoken && b.enabled) Call(b, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Disable(child.gameObject);
            }
        }

        internal static void Call(Behaviour b, string name, params object[] args)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = b.GetType(); method == null && t != typeof(Behaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                }
                methods[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            routines.Add(coroutine);
            coroutine.Run();
            return coroutine;
        }

        internal static void ScheduleDestroy(Object target, float delay) => destroys.Add((target, Time.time + delay));

        internal static void DestroyNow(Object target)
        {
            if (!target) return;
            if (target is GameObject go)
            {
                // Only OnDisable runs on destroy. OnDestroy is never called here, whereas Unity
                // calls it on each destroyed behaviour that was awoken.
                if (go.activeInHierarchy) Disable(go);
                foreach (GameObject each in go.SelfAndDescendants().ToArray())
                {
                    each.destroyed = true;
                    foreach (Component c in each.components) c.destroyed = true;
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                else go.scene?.roots.Remove(go);
            }
            else
            {
                target.destroyed = true;
                if (target is Component c) c.gameObject.components.Remove(c);
            }
        }
    }

    /// <summary>A running routine: nested IEnumerators run on its stack; it waits on null (a frame),
    /// WaitForSeconds (game time) and Coroutine (that routine's end).</summary>
    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float wakeTime;
        Coroutine waitFor;
        int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready
        {
            get
            {
                if (done) return false;
                if (!owner || !owner.gameObject.activeInHierarchy)
                {
                    done = true;
                    return false;
                }
                return lastFrame != Engine.frameCount && Time.time + 1e-4f >= wakeTime && (waitFor == null || waitFor.done);
            }
        }

        internal void Run()
        {
            lastFrame = Engine.frameCount;
            waitFor = null;
            wakeTime = 0;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case Coroutine other:
                        waitFor = other;
                        return;
                    case WaitForSeconds wait:
                        wakeTime = Time.time + wait.seconds;
                        return;
                    default:
                        return;
                }
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        /// <summary>
        /// This is fixed, whereas Unity measures each frame, so time is frameCount / 60 here (frame
        /// 90 gives 1.5 s).
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time => Engine.frameCount / 60f;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is a fixed 1280 by 720, whereas Unity reports the real window or display size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Input
    {
        static Vector3 nextPosition;
        static bool nextHeld, held, wasHeld;

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only the left button (0) is ever reported here; buttons 1 and 2, which Unity reports,
        /// always read as not held.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && held && !wasHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && !held && wasHeld;
        public static bool GetMouseButton(int button) => button == 0 && held;

        /// <summary>The host's mouse: where the pointer is and whether the left button is held from the next frame on.</summary>
        public static void SetMouse(Vector3 position, bool leftHeld)
        {
            nextPosition = position;
            nextHeld = leftHeld;
        }

        internal static void BeginFrame()
        {
            wasHeld = held;
            held = nextHeld;
            mousePosition = nextPosition;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        /// <summary>No renderer here, so a debug line is not drawn.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        internal static void LogException(Exception e)
        {
            Engine.Errors.Add(e);
            Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
        }
    }

    public static class Application
    {
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class SystemInfo
    {
        /// <summary>The stand-in renders nothing but runs image effects' code; set false to act as a device without them.</summary>
        public static bool supportsImageEffects { get; set; } = true;
    }

    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored, so nothing adds the required component, whereas Unity adds it along
        /// with the script that carries this attribute.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
