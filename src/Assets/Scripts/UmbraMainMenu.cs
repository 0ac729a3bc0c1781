/*
 * Runs the main menu scene: it draws an immediate-mode GUI scaled to a 1600×900 design and poses a
 * waving robot chosen by saved progress. Journey progress is a single JSON-serialized
 * UmbraJourneyProgress in PlayerPrefs under SaveKey. Awake swaps in the robot for the reached wear
 * stage and raises one or both arms; Update then swings the forearm every frame. OnGUI draws
 * either the button column or a settings or restart-confirmation modal. Continue hands off to an
 * UmbraRouteScreen, and NewJourney plays an intro comic before loading the first level. The static
 * Open lets other code return here, recording an unfinished level as the resume point.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Umbra
{
    /// <summary>3D main menu with the robot on the game field. Scene Assets/Scenes/UmbraMainMenu.unity.</summary>
    public sealed class UmbraMainMenu : MonoBehaviour
    {
        public const string ScenePath = "Assets/Scenes/UmbraMainMenu.unity";
        /// <summary>
        /// Key of the one progress blob; while it exists, "new game" asks for confirmation instead
        /// of starting directly.
        /// </summary>
        public const string SaveKey = "Umbra.Journey.Results.v1";

        /// <summary>Returns to the menu; an unfinished level is stored as the resume point.</summary>
        public static void Open(string current, bool completed)
        {
            // Read-modify-write so that results and other fields already saved survive; a
            // completed level writes nothing here.
            if (!completed)
            {
                var prior = ReadProgress();
                prior.resumeScene = current;
                PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(prior));
                PlayerPrefs.Save();
            }
            // The menu runs at normal speed whatever time scale the caller left behind.
            Time.timeScale = 1;
            SceneManager.LoadScene(ScenePath);
        }

        public static UmbraJourneyProgress ReadProgress()
        {
            // Both a null deserialization result and an exception from corrupt JSON fall back to a
            // fresh object, so callers never receive null.
            try { return JsonUtility.FromJson<UmbraJourneyProgress>(PlayerPrefs.GetString(SaveKey, "")) ?? new UmbraJourneyProgress(); }
            catch { return new UmbraJourneyProgress(); }
        }
        public static string ResumePath()
        {
            var seq = Resources.Load<UmbraLevelSequence>("UmbraLevelSequence");
            var stored = ReadProgress().resumeScene;
            // The stored resume scene counts only while it is still listed in the level sequence;
            // otherwise, or without a sequence, the result is null.
            return seq != null && seq.levels.Exists(e => e.scenePath == stored) ? stored : null;
        }

        /// <summary>
        /// Created lazily by NewJourney the first time it is needed.
        /// </summary>
        UmbraIntroComic introComic;
        public Transform robot;
        Transform arm, forearm, hand;
        /// <summary>
        /// Raised local pose captured after posing; Update rotates from this base each frame
        /// instead of accumulating rotation.
        /// </summary>
        Quaternion forearmRaised;
        Vector3 waveAxis;
        /// <summary>
        /// Wave swing in degrees to either side: 18 for one arm, 12 once both arms are raised.
        /// </summary>
        float waveAmplitude = 18f;
        /// <summary>
        /// Select which modal, if any, OnGUI draws instead of the button column.
        /// </summary>
        bool settings, confirmNew;
        UmbraRouteScreen route;
        /// <summary>
        /// Textures are generated on first use and destroyed in OnDestroy; error holds the last
        /// message shown under the menu.
        /// </summary>
        Font font; Texture2D panel, scrim, diamond; string error;

        void Awake()
        {
            // Added disabled; OnGUI draws nothing while the route screen is enabled.
            route = gameObject.AddComponent<UmbraRouteScreen>(); route.enabled = false;
            Time.timeScale = 1;
            // Same key the settings slider writes, defaulting to full volume.
            AudioListener.volume = PlayerPrefs.GetFloat("Umbra.Volume", 1);
            font = Resources.Load<Font>("Fonts/ScienceGothic-SemiBold");
            ConfigureRobot(ReadProgress());
        }
        /// <summary>
        /// Swaps in the robot that matches saved progress and raises its waving arm:
        /// the right one from wear stage 7 on, the left one before that.
        /// </summary>
        public void ConfigureRobot(UmbraJourneyProgress progress)
        {
            var seq = Resources.Load<UmbraLevelSequence>("UmbraLevelSequence");
            var stage = SavedRobotStage(progress, seq);
            ReplaceRobot(stage);
            // Clears bone references so none survive from the robot that ReplaceRobot may just
            // have destroyed.
            arm = forearm = hand = null;
            var suffix = stage >= 7 ? "_R" : "_L";
            if (robot == null) return;
            // Searches every descendant, so when names repeat the last match wins.
            foreach (var kid in robot.GetComponentsInChildren<Transform>())
            {
                if (kid.name == "UpperArm" + suffix) arm = kid;
                if (kid.name == "Forearm" + suffix) forearm = kid;
                if (kid.name == "Hand" + suffix) hand = kid;
            }

            var rightAxis = Camera.main != null ? Camera.main.transform.right : robot.right;
            // Flattened to the horizontal so a tilted camera does not tip the raised arm.
            rightAxis = Vector3.ProjectOnPlane(rightAxis, Vector3.up).normalized;
            bool dual = stage >= 7;
            // Horizontal direction from the robot toward the camera, or -robot.forward without a
            // main camera.
            var front = Camera.main != null ? Vector3.ProjectOnPlane(Camera.main.transform.position - robot.position, Vector3.up).normalized : -robot.forward;
            waveAmplitude = dual ? 12f : 18f;
            // Single arm: .819152 and .573576 are cos 35° and sin 35°, so the arm points 35° off
            // vertical toward the camera's right. Two arms: mostly up, slightly left, leaning
            // toward the viewer.
            var raisedDirection = dual
                ? (Vector3.up * .94f - rightAxis * .16f + front * .42f).normalized
                : (Vector3.up * .819152f + rightAxis * .573576f).normalized;
            if (arm != null && forearm != null)
                arm.rotation = Quaternion.FromToRotation(forearm.position - arm.position, raisedDirection) * arm.rotation;
            if (forearm != null && hand != null)
            {
                forearm.rotation = Quaternion.FromToRotation(hand.position - forearm.position,
                    dual ? (Vector3.up + rightAxis * .12f + front * .24f).normalized : Vector3.up) * forearm.rotation;
                forearmRaised = forearm.localRotation;
                // The wave turns the forearm around the camera's horizontal forward axis,
                // expressed in the forearm's parent space.
                var cameraForward = Camera.main != null ? Camera.main.transform.forward : robot.forward;
                cameraForward = Vector3.ProjectOnPlane(cameraForward, Vector3.up).normalized;
                // Converted into parent space because Update writes localRotation.
                waveAxis = forearm.parent.InverseTransformDirection(cameraForward);
            }
            if (hand != null)
            {
                foreach (Transform finger in hand)
                {
                    // Only direct children of the hand whose names start with Finger_ are bent.
                    if (!finger.name.StartsWith("Finger_")) continue;
                    var toward = new Vector3(-finger.localPosition.x, 0, -finger.localPosition.z).normalized;
                    var axis = Vector3.Cross(Vector3.up, toward);
                    // Tilts each finger 38° about a horizontal axis perpendicular to its offset
                    // from the hand's centre, so every finger bends relative to where it sits.
                    finger.localRotation = Quaternion.AngleAxis(-38f, axis) * finger.localRotation;
                }
            }
        }
        /// <summary>
        /// Robot wear stage for the furthest level known from the progress: the last
        /// played level, else the resume point, else the furthest level with a result;
        /// 1 when none is known.
        /// </summary>
        public static int SavedRobotStage(UmbraJourneyProgress progress, UmbraLevelSequence seq)
        {
            if (progress == null || seq == null) return 1;
            // A negative index is treated as unknown and the next source is tried. For example,
            // lastPlayedScene at index 4 gives level number 5 and RobotWearStage(5).
            var index = seq.IndexOf(progress.lastPlayedScene);
            if (index < 0) index = seq.IndexOf(progress.resumeScene);
            if (index < 0 && progress.results != null)
                foreach (var result in progress.results) index = Mathf.Max(index, seq.IndexOf(result.level));
            return index >= 0 ? UmbraKit.RobotWearStage(index + 1) : 1;
        }

        /// <summary>Swaps the first menu frame for the wearable frame matching progress,
        /// reusing the robot's existing material instances so body colours stay intact.</summary>
        void ReplaceRobot(int stage)
        {
            // Stage 1 keeps the robot already placed in the scene.
            if (robot == null || stage == 1) return;
            var kit = Resources.Load<UmbraKit>("UmbraKit");
            // Requires a non-null prefab at index stage-1; otherwise the current robot stays.
            if (kit == null || kit.robotWearStages == null || kit.robotWearStages.Length < stage
                || kit.robotWearStages[stage - 1] == null) return;
            var old = robot;
            var used = new System.Collections.Generic.Dictionary<string, Material>();
            foreach (var renderer in old.GetComponentsInChildren<Renderer>())
                foreach (var material in renderer.sharedMaterials)
                    if (material != null) used[material.name.Replace("Menu_", "")] = material;
            var parent = old.parent;
            // Created under the same parent with the old local transform copied, so it stands
            // exactly where the old one stood.
            var fresh = Object.Instantiate(kit.robotWearStages[stage - 1], parent);
            fresh.transform.localPosition = old.localPosition;
            fresh.transform.localRotation = old.localRotation;
            fresh.transform.localScale = old.localScale;
            foreach (var renderer in fresh.GetComponentsInChildren<Renderer>())
            {
                var shared = renderer.sharedMaterials;
                for (int slot = 0; slot < shared.Length; slot++)
                    if (shared[slot] != null && used.TryGetValue(shared[slot].name, out var material)) shared[slot] = material;
                // sharedMaterials returns a copy, so the edited array must be assigned back.
                renderer.sharedMaterials = shared;
            }
            // Destroy takes effect at the end of the frame; deactivating first hides the old robot
            // immediately.
            old.gameObject.SetActive(false);
            Object.Destroy(old.gameObject);
            robot = fresh.transform;
        }

        void Update()
        {
            if (forearm != null)
                forearm.localRotation = Quaternion.AngleAxis(Mathf.Sin(Time.unscaledTime * 3.6f) * waveAmplitude, waveAxis) * forearmRaised;
        }

        GUIStyle Text(int size, Color color)
        {
            // Builds a new style on every call, centred and word-wrapped in the menu font.
            return new GUIStyle(GUI.skin.label) { font = font, fontSize = size, alignment = TextAnchor.MiddleCenter, wordWrap = true,
                normal = { textColor = color } };
        }
        Texture2D Panel()
        {
            if (panel != null) return panel;
            panel = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            var cols = new Color[64 * 64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    // Rounded-rectangle alpha mask with corners of radius 8. Pixel (8,8) gets d=0
                    // and alpha 1; corner (0,0) gets d≈11.3 and alpha 0; edge pixel (0,32) gets
                    // d=8 and alpha 0, leaving a one-pixel clear rim.
                    float dx = Mathf.Max(8 - x, x - 55), dy = Mathf.Max(8 - y, y - 55);
                    float d = Mathf.Sqrt(Mathf.Max(0, dx) * Mathf.Max(0, dx) + Mathf.Max(0, dy) * Mathf.Max(0, dy));
                    cols[y * 64 + x] = new Color(1, 1, 1, Mathf.Clamp01(8 - d));
                }
            panel.SetPixels(cols); panel.Apply();
            return panel;
        }
        /// <summary>
        /// Tinted white texture with border width 0, so a filled rectangle, and corner radius 10.
        /// </summary>
        void Fill(Rect r, Color c) { GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, c, 0, 10); }
        /// <summary>Menu buttons from the design: a thin light outline frame, a light blue
        /// fill for the primary action and dark navy elsewhere, lighter navy on hover.
        /// Disabled buttons are drawn grey and never fire; the hit area itself is
        /// handled by UmbraAudio.Button.</summary>
        bool Button(Rect r, string label, bool primary = false, int size = 34)
        {
            // Disabled state: grey frame and text, and the click test is skipped entirely.
            if (!GUI.enabled)
            {
                Fill(r, new Color(0.32f, 0.36f, 0.41f));
                Fill(new Rect(r.x + 1.5f, r.y + 1.5f, r.width - 3, r.height - 3), new Color(0.19f, 0.22f, 0.27f));
                GUI.Label(r, label, Text(size, new Color(0.52f, 0.56f, 0.62f)));
                return false;
            }
            // The mouse position is in GUI.matrix space, matching the design-space rect.
            bool hot = r.Contains(Event.current.mousePosition);
            Fill(r, new Color(.65f, .88f, .94f, GUI.enabled ? 1f : .35f));
            // The 1.5-unit inset lets the light outer fill show as a thin frame.
            var inner = new Rect(r.x + 1.5f, r.y + 1.5f, r.width - 3f, r.height - 3f);
            Fill(inner, primary
                ? new Color(.64f, .91f, .94f)
                : hot ? new Color(.15f, .23f, .33f, .98f) : new Color(.07f, .105f, .17f, .96f));
            GUI.Label(r, label, Text(size, primary ? new Color(.08f, .13f, .2f) : Color.white));
            // Click detection is delegated to UmbraAudio.Button with an invisible style;
            // everything drawn above is appearance only.
            return UmbraAudio.Button(r, GUIContent.none, GUIStyle.none);
        }

        /// <summary>There is a journey worth continuing: a sequence exists and the
        /// player has already been somewhere on it (otherwise the button sits dimmed).</summary>
        public static bool CanContinue()
        {
            var seq = Resources.Load<UmbraLevelSequence>("UmbraLevelSequence");
            if (seq == null) return false;
            var progress = ReadProgress();
            // True if any sequence level is the resume scene or already has a result, so a
            // finished journey without a resume point still enables the button.
            return seq.levels.Exists(e => e.scenePath == progress.resumeScene
                || (progress.results != null && progress.results.Exists(r => r.level == e.scenePath)));
        }
        public void Continue()
        {
            if (!CanContinue()) return;
            // Can be null when only results exist; route.Show receives it as is.
            var path = ResumePath();
            route.Show(path);
        }
        public void NewJourney()
        {
            // Ignored while the comic plays, so double clicks cannot start it twice.
            if (introComic != null && introComic.IsPlaying) return;
            var seq = Resources.Load<UmbraLevelSequence>("UmbraLevelSequence");
            if (seq == null || seq.levels.Count == 0) { error = "Не задан порядок уровней"; return; }
            var first = seq.levels[0].scenePath;
            if (!Application.CanStreamedLevelBeLoaded(first)) { error = "Сцена уровня недоступна"; return; }
            if (introComic == null) introComic = gameObject.AddComponent<UmbraIntroComic>();
            // If the comic cannot start, nothing is saved and the old progress stays intact;
            // otherwise the first level loads from the comic's callback.
            if (!introComic.Play(() => Load(first))) { error = "Не удалось загрузить вступительный комикс"; return; }
            settings = confirmNew = false;
            // Replaces all saved progress, results included, with only the first level as resume
            // point.
            PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(new UmbraJourneyProgress { resumeScene = first }));
            PlayerPrefs.Save();
        }
        void Load(string p)
        {
            // Checked again because the scene may no longer be loadable by the time the comic
            // ends.
            if (Application.CanStreamedLevelBeLoaded(p)) SceneManager.LoadScene(p);
            else error = "Сцена уровня недоступна";
        }

        void OnGUI()
        {
            // The menu is hidden while the comic or the route screen owns the screen.
            if (introComic != null && introComic.IsPlaying) return;
            if (route != null && route.enabled) return;
            // Fits 1600×900 inside the screen and centres it. For example, 1920×1200 gives scale
            // min(1.2, 1.333)=1.2, with a vertical offset of (1200-1080)/2=60.
            var old = GUI.matrix; float scale = Mathf.Min(Screen.width / 1600f, Screen.height / 900f);
            GUI.matrix = Matrix4x4.TRS(new Vector3((Screen.width - 1600 * scale) / 2f, (Screen.height - 900 * scale) / 2f, 0), Quaternion.identity, Vector3.one * scale);
            if (scrim == null)
            {
                scrim = new Texture2D(256, 1, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
                // Horizontal gradient opaque from about pixel 150 onward; Clamp wrap keeps the
                // edges from bleeding.
                for (int x = 0; x < 256; x++) scrim.SetPixel(x, 0, new Color(.055f, .055f, .1f, Mathf.SmoothStep(0, .96f, Mathf.Clamp01(x / 150f))));
                scrim.Apply();
            }
            float left = (Screen.width - 1600 * scale) * .5f, top = (Screen.height - 900 * scale) * .5f,
                edge = 700, right = 1320;
            // Placed from x=700 to 1320 in design units; -top/scale and Screen.height/scale make
            // it span the whole screen height, letterbox included.
            GUI.DrawTexture(new Rect(edge, -top / scale, right - edge, Screen.height / scale), scrim);
            // Extend the solid dark to the screen's right edge where the scaled 16:9
            // design stops short of it.
            GUI.DrawTexture(new Rect(right, -top / scale, Mathf.Max(0, (Screen.width - left) / scale - right) + 2f, Screen.height / scale),
                Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(.055f, .055f, .1f, .96f), 0, 0);
            // The modal replaces the menu; the matrix is restored before the early return.
            if (settings || confirmNew) { DrawModal(left, top, scale); GUI.matrix = old; return; }
            GUI.Label(new Rect(1080, 108, 470, 135), "UMBRA", Text(83, Color.white));
            Fill(new Rect(1125, 240, 164, 2), new Color(.65f, .92f, .96f));
            Fill(new Rect(1341, 240, 164, 2), new Color(.65f, .92f, .96f));
            if (diamond == null)
            {
                diamond = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++)
                {
                    float d = Mathf.Abs(x - 31.5f) + Mathf.Abs(y - 31.5f);
                    // Ring between Manhattan distances 19 and 28 from the centre, with one-pixel
                    // soft edges, giving a diamond outline.
                    float alpha = Mathf.Clamp01(28 - d) * Mathf.Clamp01(d - 19);
                    diamond.SetPixel(x, y, new Color(.65f, .92f, .96f, alpha));
                }
                diamond.Apply();
            }
            GUI.DrawTexture(new Rect(1297, 223, 36, 36), diamond);
            if (!settings && !confirmNew)
            {
                // Continue is drawn dimmed and unclickable unless CanContinue holds; the flag is
                // reset before the other buttons.
                GUI.enabled = CanContinue();
                if (Button(new Rect(1120, 285, 390, 78), "Продолжить", true)) Continue();
                GUI.enabled = true;
                if (Button(new Rect(1120, 388, 390, 78), "Новая игра"))
                    if (PlayerPrefs.HasKey(SaveKey)) confirmNew = true; else NewJourney();
                if (Button(new Rect(1120, 491, 390, 78), "Настройки")) settings = true;
                if (Button(new Rect(1120, 594, 390, 78), "Выход")) Application.Quit();
            }
            if (!string.IsNullOrEmpty(error)) GUI.Label(new Rect(300, 700, 1000, 60), error, Text(24, Color.white));
            GUI.matrix = old;
        }
        void DrawModal(float left, float top, float scale)
        {
            // Dims the whole screen: design coordinates are offset by the letterbox margins.
            GUI.DrawTexture(new Rect(-left / scale, -top / scale, Screen.width / scale, Screen.height / scale),
                Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(.02f, .035f, .065f, .72f), 0, 0);
            Fill(new Rect(340, 180, 920, 540), new Color(.5f, .66f, .76f));
            Fill(new Rect(342, 182, 916, 536), new Color(.07f, .105f, .17f));
            // Escape closes either modal, flushes preferences and consumes the event so nothing
            // else reacts to it.
            if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape)
            { settings = confirmNew = false; PlayerPrefs.Save(); Event.current.Use(); }
            GUI.Label(new Rect(390, 210, 820, 70), confirmNew ? "Новое путешествие" : "Настройки", Text(40, Color.white));
            Fill(new Rect(400, 300, 800, 2), new Color(.35f, .48f, .59f));
            if (confirmNew)
            {
                GUI.Label(new Rect(405, 325, 790, 65), "Начать путешествие заново?", Text(30, Color.white));
                GUI.Label(new Rect(425, 400, 750, 105), "Сохраненный прогресс и результаты\nпрохождений будут сброшены.", Text(27, new Color(.72f, .8f, .87f)));
                if (Button(new Rect(400, 585, 380, 76), "Отмена", false, 28)) confirmNew = false;
                if (Button(new Rect(820, 585, 380, 76), "Начать заново", true, 28)) NewJourney();
            }
            else
            {
                var label = Text(28, Color.white); label.alignment = TextAnchor.MiddleLeft;
                GUI.Label(new Rect(410, 335, 260, 60), "Громкость", label);
                GUI.Label(new Rect(1080, 335, 110, 60), Mathf.RoundToInt(AudioListener.volume * 100) + "%", Text(26, new Color(.65f, .92f, .96f)));
                float volume = GUI.HorizontalSlider(new Rect(715, 355, 340, 30), AudioListener.volume, 0f, 1f);
                // The volume applies and is stored at once; PlayerPrefs.Save runs when the modal
                // is closed.
                if (!Mathf.Approximately(volume, AudioListener.volume)) { AudioListener.volume = volume; PlayerPrefs.SetFloat("Umbra.Volume", volume); }
                GUI.Label(new Rect(410, 440, 420, 65), "Полноэкранный режим", label);
                if (Button(new Rect(930, 440, 260, 65), Screen.fullScreen ? "Включен" : "Выключен", false, 26))
                    Screen.fullScreen = !Screen.fullScreen;
                if (Button(new Rect(610, 585, 380, 76), "Готово", true, 30)) { settings = false; PlayerPrefs.Save(); }
            }
        }
        void OnDestroy()
        {
            // Runtime-created textures are not freed with the component, so they are destroyed
            // explicitly.
            if (panel != null) Destroy(panel);
            if (scrim != null) Destroy(scrim);
            if (diamond != null) Destroy(diamond);
        }
    }
}
