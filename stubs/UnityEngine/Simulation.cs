// Stand-in for Unity (UnityEngine): the player loop. Not a Unity API: Simulation is the stand-in's
// own entry, through which the host and the tests start play, step frames and give mouse input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Simulation
    {
        /// <summary>Every frame advances simulated time by this many unscaled seconds.</summary>
        public const float FrameTime = 0.02f;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly HashSet<Component> s_Awoken = new HashSet<Component>();
        static readonly HashSet<Behaviour> s_Enabled = new HashSet<Behaviour>();
        static readonly HashSet<MonoBehaviour> s_Started = new HashSet<MonoBehaviour>();
        static readonly List<(Object target, float time)> s_PendingDestroys = new List<(Object, float)>();

        /// <summary>Raised once a frame inside the Update phase, after the scripts' Update.</summary>
        public static event Action Updating;
        /// <summary>Raised when play starts again, before the statics are reset.</summary>
        public static event Action Resetting;

        /// <summary>Tears down the last play, runs the load-time initialisers and loads a scene file.</summary>
        public static void Start(string scenePath)
        {
            Resetting?.Invoke();
            foreach (GameObject go in s_Objects.Where(go => go.transform.parent == null).ToArray())
                DestroyNow(go);
            s_Objects.Clear();
            s_Awoken.Clear();
            s_Enabled.Clear();
            s_Started.Clear();
            s_PendingDestroys.Clear();
            Coroutine.StopAll();
            Time.Reset();
            Input.Reset();
            AudioListener.volume = 1f;
            AudioListener.pause = false;
            // Every play starts from the same seed here, so random sequences repeat between runs;
            // Unity seeds its generator differently on each run.
            Random.Reset(12345);
            Resources.ClearCache();
            PlayerPrefs.Reload();

            // A Unity player loads the game's script assembly itself, before anything names it.
            try { Assembly.Load("Assembly-CSharp"); } catch (FileNotFoundException) { }

            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            List<GameObject> roots = JsonAssets.LoadScene(scenePath);
            foreach (GameObject go in roots)
                Activate(go.transform, sortByOrder: true);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInitializers(RuntimeInitializeLoadType loadType)
        {
            // Only script assemblies, built against the engine, carry these initialisers.
            var methods = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType)
                .ToList();
            foreach (MethodInfo method in methods)
                Invoke(() => method.Invoke(null, null));
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames; i++)
                Step();
        }

        public static void SetMousePosition(Vector3 screenPosition) => Input.mousePosition = screenPosition;

        /// <summary>The button reads as pressed down during the next frame only.</summary>
        public static void PressMouseButton(int button) => Input.Press(button);

        public static void Step()
        {
            // Each frame is exactly FrameTime long whatever real time passes, whereas Unity
            // measures deltaTime from the clock.
            Time.Advance(FrameTime);

            // Start runs before a script's first Update, also for scripts that other Starts create.
            List<MonoBehaviour> starting;
            while ((starting = Live<MonoBehaviour>().Where(b => !s_Started.Contains(b) && s_Awoken.Contains(b) && b.isActiveAndEnabled).ToList()).Count > 0)
            {
                foreach (MonoBehaviour b in starting)
                {
                    if (s_Started.Add(b) && b.isActiveAndEnabled)
                        Call(b, "Start");
                }
            }

            // No FixedUpdate or physics step runs in this loop, unlike Unity's player loop.
            foreach (MonoBehaviour b in Live<MonoBehaviour>().ToList())
            {
                if (s_Started.Contains(b) && b.isActiveAndEnabled)
                    Call(b, "Update");
            }
            Invoke(() => Updating?.Invoke());
            Coroutine.StepAll();
            AI.NavMeshAgent.StepAll(Time.deltaTime);
            Animator.StepAll(Time.deltaTime);
            AudioSource.StepAll(Time.unscaledDeltaTime);
            foreach (MonoBehaviour b in Live<MonoBehaviour>().ToList())
            {
                if (s_Started.Contains(b) && b.isActiveAndEnabled)
                    Call(b, "LateUpdate");
            }

            foreach (var pending in s_PendingDestroys.Where(p => p.time <= Time.time).ToList())
            {
                s_PendingDestroys.Remove(pending);
                DestroyNow(pending.target);
            }
            Input.EndFrame();
        }

        // ------------------------------------------------------------ objects and life cycle

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects() => s_Objects.Where(go => !go.m_Destroyed).ToArray();

        /// <summary>Components on live scene objects, in the order scripts run: execution order, then creation.</summary>
        internal static IEnumerable<T> Live<T>() where T : Component =>
            SceneObjects().SelectMany(go => go.m_Components.OfType<T>()).OrderBy(ExecutionOrder);

        static readonly Dictionary<Type, int> s_Orders = new Dictionary<Type, int>();

        static int ExecutionOrder(Component c)
        {
            Type type = c.GetType();
            if (!s_Orders.TryGetValue(type, out int order))
                s_Orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        static IEnumerable<GameObject> Hierarchy(Transform root) =>
            new[] { root.gameObject }.Concat(root.m_Children.ToArray().SelectMany(Hierarchy));

        /// <summary>Wakes and enables what has come alive under a root that is now active in the hierarchy.</summary>
        internal static void Activate(Transform root, bool sortByOrder)
        {
            if (!root.gameObject.activeInHierarchy)
                return;
            var components = new List<Component>();
            Gather(root, components);
            IEnumerable<Component> ordered = sortByOrder ? components.OrderBy(ExecutionOrder) : components;
            foreach (Component c in ordered.ToList())
                Wake(c);
        }

        static void Gather(Transform t, List<Component> into)
        {
            if (!t.gameObject.m_ActiveSelf)
                return;
            into.AddRange(t.gameObject.m_Components);
            foreach (Transform child in t.m_Children.ToArray())
                Gather(child, into);
        }

        /// <summary>Awake once, then OnEnable if the component is enabled.</summary>
        internal static void Wake(Component c)
        {
            if (c.m_Destroyed || c.gameObject.m_IsAsset || !c.gameObject.activeInHierarchy)
                return;
            if (s_Awoken.Add(c))
                Call(c, "Awake");
            if (c is Behaviour b && b.m_Enabled && !c.m_Destroyed && c.gameObject.activeInHierarchy && s_Enabled.Add(b))
                Call(b, "OnEnable");
        }

        internal static void Deactivate(Transform root)
        {
            var components = new List<Component>();
            Gather(root, components);
            foreach (Component c in components)
            {
                if (c is MonoBehaviour mb)
                    Coroutine.StopAllOf(mb);
                if (c is Behaviour b && s_Enabled.Remove(b))
                    Call(b, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject.m_IsAsset || !s_Awoken.Contains(b))
                return;
            if (b.m_Enabled)
                Wake(b);
            else if (s_Enabled.Remove(b))
                Call(b, "OnDisable");
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target is GameObject go && go.m_IsAsset || target is Component c && c.gameObject.m_IsAsset)
                return;
            s_PendingDestroys.Add((target, Time.time + Math.Max(0f, delay)));
        }

        static void DestroyNow(Object target)
        {
            if (target.m_Destroyed)
                return;
            if (target is GameObject go)
            {
                go.transform.SetParent(null, true);
                foreach (GameObject member in Hierarchy(go.transform).ToList())
                {
                    foreach (Component component in member.m_Components.ToList())
                        DestroyComponent(component);
                    member.m_Destroyed = true;
                }
                s_Objects.RemoveAll(o => o.m_Destroyed);
            }
            else if (target is Component component)
            {
                DestroyComponent(component);
                component.gameObject.m_Components.Remove(component);
            }
            else
            {
                target.m_Destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
                Coroutine.StopAllOf(mb);
            if (c is Behaviour b && s_Enabled.Remove(b))
                Call(b, "OnDisable");
            if (s_Awoken.Remove(c))
                Call(c, "OnDestroy");
            c.m_Destroyed = true;
            if (c is MonoBehaviour started)
                s_Started.Remove(started);
        }

        /// <summary>Calls a message method by name, as Unity does, logging what it throws.</summary>
        static void Call(Component c, string message)
        {
            MethodInfo method = FindMessage(c.GetType(), message);
            if (method != null)
                Invoke(() => method.Invoke(c, null));
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMessage(Type type, string message)
        {
            if (s_Messages.TryGetValue((type, message), out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_Messages[(type, message)] = found;
        }

        internal static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = 0f;
            timeScale = 1f;
            frameCount = 0;
        }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always true here; Unity gives false for code run in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// The context object is ignored here; Unity uses it to point at the object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }
}
