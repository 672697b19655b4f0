// Stand-in for the Unity player loop: Engine is this stand-in's own API (used by the player and the
// tests) that runs frames; the rest are the engine members of that name the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float step = 1f / 30f;
        public static Action<string> Output = Console.WriteLine;
        public static int frameCount { get; private set; }
        internal static double clock;
        internal static bool building;
        internal static Scene activeScene = new Scene("", -1), dontDestroyScene = new Scene("DontDestroyOnLoad", -1);
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<UnityWebRequest> requests = new List<UnityWebRequest>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int pendingScene = -1;

        // Leaves the engine as it is before the first scene: no objects, clock and input at zero.
        public static void Reset()
        {
            foreach (GameObject go in WorldObjects().ToList()) MarkDestroyed(go);
            activeScene = new Scene("", -1);
            dontDestroyScene = new Scene("DontDestroyOnLoad", -1);
            coroutines.Clear();
            requests.Clear();
            destroyQueue.Clear();
            pendingScene = -1;
            clock = 0;
            frameCount = 0;
            Input.Reset();
            // The generator restarts from seed 0, so every run draws the same sequence, whereas
            // Unity seeds its random state differently on each start.
            Random.state = new System.Random(0);
        }

        public static void LoadSceneNow(int index)
        {
            pendingScene = -1;
            foreach (GameObject go in activeScene.roots.ToList()) MarkDestroyed(go);
            var (name, build) = SceneManager.builds[index];
            activeScene = new Scene(name, index);
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (GameObject root in activeScene.roots.ToList()) AwakeTree(root);
            SceneManager.OnLoaded(activeScene);
        }

        // A prefab: a GameObject outside every scene, which gets no Awake, Start or Update.
        public static GameObject Prefab(string name) => new GameObject(name, null);

        internal static void RequestScene(int index) => pendingScene = index;

        public static void Step()
        {
            frameCount++;
            clock += step;
            char[] typed = Input.NextFrame();
            foreach (char c in typed) TMPro.TMP_InputField.Type(c);

            foreach (UnityWebRequest request in requests.ToList())
            {
                requests.Remove(request);
                Guard(request.Complete);
            }

            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.awoken) Awake(b);
                if (b.enabled && !b.started && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in Behaviours())
                if (Runs(b)) Send(b, "Update");

            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.finished) continue;
                bool ready = false;
                Guard(() => ready = c.wait());
                if (ready) Advance(c);
            }
            coroutines.RemoveAll(c => c.finished);

            List<Event> events = Input.keysDown.Select(k => new Event { type = EventType.KeyDown, keyCode = k }).ToList();
            if (events.Count == 0) events.Add(new Event { type = EventType.Repaint });
            foreach (Event e in events)
            {
                // OnGUI gets one call per key pressed, or a single Repaint, each frame; Unity also
                // sends Layout events and makes further calls per frame.
                Event.current = e;
                foreach (MonoBehaviour b in Behaviours())
                    if (Runs(b)) Send(b, "OnGUI");
            }

            foreach (Object o in destroyQueue.ToList()) Remove(o);
            destroyQueue.Clear();
            if (pendingScene >= 0) LoadSceneNow(pendingScene);
        }

        internal static IEnumerable<GameObject> WorldObjects()
        {
            var all = new List<GameObject>();
            foreach (GameObject root in activeScene.roots.Concat(dontDestroyScene.roots).ToList()) AddTree(root, all);
            return all;
        }

        static void AddTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.children) AddTree(child.gameObject, all);
        }

        // Update and OnGUI go only to started, enabled behaviours on objects active in the hierarchy.
        static bool Runs(MonoBehaviour b) => b.started && b.enabled && b.gameObject.activeInHierarchy && !b.destroyed;

        static List<MonoBehaviour> Behaviours() =>
            WorldObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();

        internal static void AwakeTree(GameObject go)
        {
            if (!go.inWorld || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.awoken) Awake(b);
            foreach (Transform child in go.transform.children.ToList()) AwakeTree(child.gameObject);
        }

        static void Awake(MonoBehaviour b)
        {
            b.awoken = true;
            Send(b, "Awake");
        }

        static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                method = null;
                for (Type t = b.GetType(); t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            // Only parameterless methods are found, and their return value is dropped, so an
            // IEnumerator Start runs no code here, where Unity would run it as a coroutine.
            if (method != null) Guard(() => method.Invoke(b, null));
        }

        // An exception in a script is logged and the frame goes on, as in the Unity player.
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                string where = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                Output(e.GetType().Name + ": " + e.Message + " " + where);
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            bool more = false;
            Guard(() => more = c.routine.MoveNext());
            if (!more)
            {
                c.done = true;
                return;
            }
            c.wait = WaitFor(c.owner, c.routine.Current);
        }

        static Func<bool> WaitFor(MonoBehaviour owner, object yielded)
        {
            int frame = frameCount;
            switch (yielded)
            {
                case WaitForSeconds w:
                    double until = clock + w.seconds - 1e-6;
                    return () => clock >= until;
                case WaitForSecondsRealtime w:
                    double untilReal = clock + w.waitTime - 1e-6;
                    // Realtime waits count the simulated clock. WaitForSecondsRealtime.keepWaiting
                    // is always false in this stub, so this case must stay ahead of the
                    // CustomYieldInstruction one.
                    return () => clock >= untilReal;
                case CustomYieldInstruction custom:
                    return () => !custom.keepWaiting;
                case Coroutine inner:
                    return () => inner.finished;
                case IEnumerator nested:
                    Coroutine child = StartRoutine(owner, nested);
                    return () => child.finished;
                case AsyncOperation op:
                    return () => op.isDone;
                default:
                    return () => frameCount > frame;
            }
        }

        static void Remove(Object o)
        {
            if (o is GameObject go)
            {
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                else go.scene?.roots.Remove(go);
                MarkDestroyed(go);
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Func<bool> wait;
        internal bool done, stopped;
        /// <summary>
        /// A coroutine ends here only when it finishes, is stopped or its owner is destroyed; Unity
        /// also stops it when the owner's GameObject is deactivated.
        /// </summary>
        internal bool finished => done || stopped || owner.destroyed;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class CustomYieldInstruction
    {
        public virtual bool keepWaiting => false;
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime;
        public WaitForSecondsRealtime(float time) => waitTime = time;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public static class Time
    {
        public static float time => (float)Engine.clock;
        public static float deltaTime => Engine.step;
        /// <summary>
        /// realtimeSinceStartup is the simulated frame clock, equal to Time.time, not wall-clock
        /// time as in Unity, and deltaTime is always one step of 1/30 s.
        /// </summary>
        public static float realtimeSinceStartup => (float)Engine.clock;
        public static double realtimeSinceStartupAsDouble => Engine.clock;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Output(message?.ToString());
    }

    public static class Application
    {
        static string dataPath = "persistentData";

        // The player sets the folder; like Unity's, it always exists.
        public static string persistentDataPath
        {
            get => System.IO.Directory.CreateDirectory(dataPath).FullName;
            set => dataPath = value;
        }
        public static bool runInBackground { get; set; }
        /// <summary>
        /// OpenURL and Quit only print a line here; Unity opens the address and ends the player.
        /// </summary>
        public static void OpenURL(string url) => Engine.Output("Application.OpenURL: " + url);
        public static void Quit() => Engine.Output("Application.Quit called");
    }

    public static class Random
    {
        internal static System.Random state = new System.Random(0);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)state.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : state.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }
}

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        internal readonly List<GameObject> roots = new List<GameObject>();
        public string name { get; }
        public int buildIndex { get; }
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }
        public GameObject[] GetRootGameObjects() => roots.ToArray();
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        internal static readonly List<(string name, Action build)> builds = new List<(string, Action)>();
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Stand-in's own call: the scene builders, in build order.
        public static void RegisterScenes(params (string name, Action build)[] scenes)
        {
            builds.Clear();
            builds.AddRange(scenes);
        }

        public static Scene GetActiveScene() => Engine.activeScene;
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
        /// <summary>
        /// An unknown name gives index -1, which RequestScene stores as no pending scene, so
        /// nothing loads and nothing is logged; Unity reports an error instead.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(builds.FindIndex(b => b.name == sceneName));
        internal static void OnLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}
