// Stands in for Unity's runtime: Time, Application, Debug, PlayerPrefs (kept in a file), scenes, and the frame
// loop that calls the game's messages. StandIn holds the hooks that the stand-in player and the tests drive;
// it is not part of Unity's API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public readonly RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// captureDeltaTime has no setter in this stub and stays 0, whereas in Unity it can be set
        /// to fix the time step between frames.
        /// </summary>
        public static float captureDeltaTime { get; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// This stub always reports true, unlike Unity, which gives false in the editor outside
        /// Play Mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// This stub saves the prefs and sets QuitRequested but does not end the process, as a
        /// Unity player does.
        /// </summary>
        public static void Quit() { PlayerPrefs.Save(); StandIn.QuitRequested = true; }
        public static bool CanStreamedLevelBeLoaded(string scenePath) { return StandIn.BuildScenes.Contains(scenePath); }
    }

    public static class Debug
    {
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                // This stub keeps the prefs in a JSON file at PrefsFile and reads every non-string
                // value back as a float, whereas Unity keeps them in a store that depends on the
                // platform.
                if (File.Exists(StandIn.PrefsFile))
                    foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(StandIn.PrefsFile)))
                        values[pair.Key] = pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString() : (object)pair.Value.GetSingle();
                return values;
            }
        }
        internal static void Forget() { values = null; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(StandIn.PrefsFile)));
            File.WriteAllText(StandIn.PrefsFile, JsonSerializer.Serialize(Values));
        }
    }

    public static class StandIn
    {
        public sealed class Drawing { public string kind, text; public Rect rect; public bool enabled; }
        public const float Step = 1 / 60f;
        /// <summary>What the last repaint drew.</summary>
        public static readonly List<Drawing> Drawn = new List<Drawing>();
        /// <summary>The scenes in the build, and who builds a scene's objects as its scene file would hold them.</summary>
        public static readonly List<string> BuildScenes = new List<string>();
        public static Action<string> SceneBuilder;
        public static string PrefsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "UMBRA", "prefs.json");
        public static bool QuitRequested;
        public static bool LoadPending => pendingScene != null;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Event> input = new List<Event>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        internal static string pendingScene;
        internal static Scene activeScene;
        static Vector2 mouse;

        /// <summary>Clears every object, scene, asset and setting read, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray()) DestroyNow(root);
            roots.Clear(); destroyQueue.Clear(); coroutines.Clear(); input.Clear(); Drawn.Clear(); BuildScenes.Clear();
            Resources.Forget(); PlayerPrefs.Forget(); SceneManager.Forget();
            pendingScene = null; activeScene = default; QuitRequested = false; mouse = Vector2.zero;
            Time.timeScale = 1; Time.unscaledTime = 0; Time.frameCount = 0; Screen.fullScreen = true;
            AudioListener.volume = 1; AudioListener.pause = false;
        }

        public static void Post(EventType type, Vector2 position, KeyCode key = KeyCode.None)
        {
            if (type != EventType.KeyDown) mouse = position;
            input.Add(new Event { type = type, mousePosition = position, keyCode = key });
        }

        /// <summary>Unloads the scene and builds the one at path, then reports it loaded.</summary>
        public static void LoadScene(string path)
        {
            pendingScene = null;
            foreach (GameObject root in roots.ToArray()) if (!root.persistent) DestroyNow(root);
            activeScene = new Scene(path);
            SceneBuilder?.Invoke(path);
            SceneManager.Loaded(activeScene);
        }

        public static void Frame()
        {
            if (pendingScene != null) LoadScene(pendingScene);
            // Each frame here advances by a fixed 1/60 second, scaled only by timeScale, whereas
            // Unity measures the real time that has passed.
            Time.unscaledDeltaTime = Step; Time.deltaTime = Step * Time.timeScale;
            Time.unscaledTime += Step; Time.frameCount++;
            foreach (MonoBehaviour b in Running()) if (!b.started && Alive(b)) { b.started = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in Running()) if (Alive(b)) Send(b, "Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy || !c.Step()) coroutines.Remove(c);
            foreach (MonoBehaviour b in Running()) if (Alive(b)) Send(b, "LateUpdate");
            foreach (Event e in input.ToArray()) Gui(e);
            input.Clear();
            Drawn.Clear();
            // OnGUI gets only the posted input events and one Repaint in this stub, whereas Unity
            // also sends a Layout event before each of them.
            Gui(new Event { type = EventType.Repaint, mousePosition = mouse });
            foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
        }
        static void Gui(Event e)
        {
            Event.current = e;
            foreach (MonoBehaviour b in Running()) if (Alive(b)) { GUI.Begin(); Send(b, "OnGUI"); }
        }
        static bool Alive(Behaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }
        // The behaviours on active objects in their execution order; Alive says which of them still run.
        static List<MonoBehaviour> Running()
        {
            int Order(MonoBehaviour b)
            {
                Type type = b.GetType();
                if (!orders.TryGetValue(type, out int order)) orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
                return order;
            }
            return new List<MonoBehaviour>(System.Linq.Enumerable.OrderBy(Find<MonoBehaviour>(), Order));
        }

        internal static IEnumerable<T> Find<T>()
        {
            var stack = new Stack<Transform>();
            for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i].transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (t.destroyed || !t.gameObject.activeSelf) continue;
                foreach (Component c in t.gameObject.components.ToArray()) if (c is T found && !c.destroyed) yield return found;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        internal static void Send(Component target, string message)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            // An exception thrown by a message escapes here and ends the frame, whereas Unity logs
            // it and goes on calling the other behaviours.
            method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void DestroyNow(Object target)
        {
            if (target is null || target.destroyed) return;
            if (target is GameObject go)
            {
                if (go.activeInHierarchy) GameObject.Broadcast(go.transform, false);
                Transform parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform); else roots.Remove(go);
                Remove(go.transform);
            }
            else if (target is Component c && !(target is Transform))
            {
                if (c is Behaviour b) { b.Activate(false); if (b.awoken) Send(b, "OnDestroy"); }
                c.destroyed = true; c.gameObject.components.Remove(c);
            }
            else target.destroyed = true;
        }
        static void Remove(Transform node)
        {
            foreach (Component c in node.gameObject.components.ToArray())
            {
                if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
                c.destroyed = true;
            }
            node.gameObject.destroyed = true;
            foreach (Transform child in node.children.ToArray()) Remove(child);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public readonly struct Scene
    {
        public readonly string path;
        public Scene(string path) { this.path = path; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void Loaded(Scene scene) { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); }
        internal static void Forget() { sceneLoaded = null; }
        public static Scene GetActiveScene() { return StandIn.activeScene; }
        /// <summary>As in Unity, the scene loads at the start of the next frame.</summary>
        public static void LoadScene(string scenePath) { StandIn.pendingScene = scenePath; }
    }
}
