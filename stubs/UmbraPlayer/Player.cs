// Stands in for the Unity player: runs the game's [RuntimeInitializeOnLoadMethod] methods in Unity's order, knows
// the scenes of the build, builds each scene as its scene file would hold it, and runs frames on a 1600 x 900 screen.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Umbra;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UmbraPlayer
{
    public static class Player
    {
        /// <summary>The sound cues UmbraAudio has reported since they were last cleared.</summary>
        public static readonly List<string> Cues = new List<string>();
        public static string Scene => SceneManager.GetActiveScene().path;

        public static void Start(string prefsFile = null)
        {
            StandIn.Reset();
            if (prefsFile != null) StandIn.PrefsFile = prefsFile;
            StandIn.BuildScenes.Add(UmbraMainMenu.ScenePath);
            foreach (UmbraLevelSequence.Entry entry in Resources.Load<UmbraLevelSequence>("UmbraLevelSequence").levels) StandIn.BuildScenes.Add(entry.scenePath);
            StandIn.SceneBuilder = Build;
            foreach (var type in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad }) Initialize(type);
            Cues.Clear();
            UmbraAudio.CuePlayed += Cues.Add;
            StandIn.LoadScene(UmbraMainMenu.ScenePath);
            Initialize(RuntimeInitializeLoadType.AfterSceneLoad);
            Frame();
        }
        static void Initialize(RuntimeInitializeLoadType when)
        {
            // Only the assembly holding UmbraMainMenu is searched, while Unity runs such methods
            // from every loaded assembly.
            foreach (Type type in typeof(UmbraMainMenu).Assembly.GetTypes())
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == when) method.Invoke(null, null);
        }

        // The objects each scene file holds, built inactive, given their fields, then activated.
        static void Build(string path)
        {
            if (path == UmbraMainMenu.ScenePath)
            {
                var camera = new GameObject("Main Camera").AddComponent<Camera>();
                camera.transform.position = new Vector3(1.3f, 1.1f, -3.2f);
                camera.transform.rotation = Quaternion.LookRotation(new Vector3(.3f, .45f, 0) - camera.transform.position);
                GameObject robot = UnityEngine.Object.Instantiate(Resources.Load<UmbraKit>("UmbraKit").robot, null);
                robot.name = "Robot";
                var menu = new GameObject("UmbraMainMenu");
                menu.SetActive(false);
                menu.AddComponent<UmbraMainMenu>().robot = robot.transform;
                menu.SetActive(true);
                return;
            }
            var level = new GameObject(Path(path));
            level.SetActive(false);
            level.AddComponent<UmbraPrototype>().level = Resources.Load<UmbraLevel>("Levels/" + Path(path));
            level.SetActive(true);
        }
        static string Path(string scene) { return System.IO.Path.GetFileNameWithoutExtension(scene); }

        /// <summary>One frame, and the next ones while a scene waits to load.</summary>
        public static void Frame() { StandIn.Frame(); for (int i = 0; i < 4 && StandIn.LoadPending; i++) StandIn.Frame(); }
        public static void Click(float x, float y)
        {
            StandIn.Post(EventType.MouseDown, new Vector2(x, y));
            StandIn.Post(EventType.MouseUp, new Vector2(x, y));
            Frame();
        }
        public static void Key(KeyCode key) { StandIn.Post(EventType.KeyDown, Vector2.zero, key); Frame(); }
        public static void Wait(float seconds) { for (float t = 0; t < seconds; t += StandIn.Step) Frame(); }

        /// <summary>The first label drawn with this text, or null.</summary>
        public static StandIn.Drawing Label(string text) { return StandIn.Drawn.Find(d => d.kind == "label" && d.text == text); }
        /// <summary>Clicks the middle of the first label drawn with this text.</summary>
        public static void Press(string text)
        {
            Rect r = Label(text)?.rect ?? throw new InvalidOperationException("nothing drawn reads " + text);
            Click(r.x + r.width / 2, r.y + r.height / 2);
        }

        public static string Screen()
        {
            var text = new StringBuilder("scene " + Scene + "\n");
            foreach (StandIn.Drawing d in StandIn.Drawn)
                text.Append("  " + d.kind + (d.text != "" ? " \"" + d.text + "\"" : "") + " " + d.rect + (d.enabled ? "" : " (disabled)") + "\n");
            return text.ToString();
        }
        public static string Objects()
        {
            var text = new StringBuilder();
            foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
            {
                string name = t.name;
                for (Transform p = t.parent; p != null; p = p.parent) name = p.name + "/" + name;
                text.Append("  " + name + " " + t.position + "\n");
            }
            return text.ToString();
        }
    }
}
