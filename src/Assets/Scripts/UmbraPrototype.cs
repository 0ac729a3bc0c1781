/*
 * Builds a level scene from its UmbraLevel and the kit, then turns each key press into one step of
 * the board and animates it. Start places the robot, boxes, pillars, columns, exit, an optional
 * solar panel and the doors as children, then adds the ground, shadows, camera rig and dust. The
 * boxes, columns and doors lists are filled in the same order as the board's own lists, which Pose
 * and Refresh rely on when they pair views with board entries by index. Each turn records the
 * pre-move positions with Begin, updates panel, doors and hint with Refresh, and runs Animate,
 * which calls Pose with t rising from 0 to 1 over TurnSeconds. A win is saved at once and, after
 * WinSeconds, the next level or the menu opens; a death shows a message until R restarts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Umbra
{
    /// <summary>The controller of a level scene: builds the board of its level from the kit, takes the player's keys,
    /// animates each turn and shows the level's state.</summary>
    public sealed class UmbraPrototype : MonoBehaviour
    {
        const float TurnSeconds = .25f, WinSeconds = 1.5f;
        /// <summary>
        /// Arrow keys and WASD give the same grid steps; a key found neither here nor among Key's
        /// other checks does nothing.
        /// </summary>
        static readonly Dictionary<KeyCode, Vector2Int> Moves = new Dictionary<KeyCode, Vector2Int>
        {
            { KeyCode.UpArrow, Vector2Int.up }, { KeyCode.W, Vector2Int.up }, { KeyCode.DownArrow, Vector2Int.down }, { KeyCode.S, Vector2Int.down },
            { KeyCode.LeftArrow, Vector2Int.left }, { KeyCode.A, Vector2Int.left }, { KeyCode.RightArrow, Vector2Int.right }, { KeyCode.D, Vector2Int.right }
        };
        public UmbraLevel level;
        UmbraBoard board;
        /// <summary>
        /// path is the active scene's path, used to pick the robot prefab, as the save key and to
        /// find the next level; hint and message are null whenever OnGUI should not show them.
        /// </summary>
        string path, hint, message;
        Transform robot;
        UmbraRobotWheels wheels;
        UmbraRobotPush push;
        /// <summary>
        /// Indexed like board.Boxes and board.ToppleColumns, so Pose can pair each view with its
        /// board entry.
        /// </summary>
        readonly List<Transform> boxes = new List<Transform>(), columns = new List<Transform>();
        readonly List<GameObject> doors = new List<GameObject>();
        UmbraSolarPanelView panel;
        UmbraMovingShadows shadows;
        /// <summary>
        /// The running turn and death coroutines, kept so that a new turn or a restart can stop
        /// them; null when none runs.
        /// </summary>
        IEnumerator animation, overheat;
        Vector3 robotFrom;
        List<Vector3> boxesFrom;
        List<UmbraToppleColumn> columnsFrom;
        /// <summary>
        /// Total distance the robot has slid, passed to the wheels so that the figure keeps growing
        /// across turns.
        /// </summary>
        float distance;
        Font font;

        /// <summary>
        /// Board cells lie on the XZ plane at height 0: cell (2, 3) becomes (2, 0, 3).
        /// </summary>
        static Vector3 Cell(Vector2Int cell) { return new Vector3(cell.x, 0, cell.y); }
        Transform Place(GameObject prefab, Vector2Int cell)
        {
            Transform placed = Instantiate(prefab, transform).transform;
            placed.localPosition = Cell(cell);
            return placed;
        }
        /// <summary>
        /// worldPositionStays false puts the new child in this object's local frame at its origin.
        /// </summary>
        T Child<T>(string label) where T : Component
        {
            var child = new GameObject(label);
            child.transform.SetParent(transform, false);
            return child.AddComponent<T>();
        }

        void Start()
        {
            path = SceneManager.GetActiveScene().path;
            font = Resources.Load<Font>("Fonts/ScienceGothic-SemiBold");
            var kit = Resources.Load<UmbraKit>("UmbraKit");
            board = new UmbraBoard(level, kit);
            robot = Place(kit.RobotForScene(path), board.Player);
            // The model's forward is the reverse of board.Facing: Facing (0, 1) gives forward (0,
            // 0, -1).
            robot.localRotation = Quaternion.LookRotation(new Vector3(-board.Facing.x, 0, -board.Facing.y));
            wheels = robot.gameObject.AddComponent<UmbraRobotWheels>();
            push = robot.gameObject.AddComponent<UmbraRobotPush>();
            for (int i = 0; i < board.Boxes.Count; i++) boxes.Add(Place(kit.BoxPrefab(board.BoxHeight(i)), board.Boxes[i]));
            // Pillars are not kept in a list, because no later code moves them.
            foreach (Vector2Int cell in board.Pillars) Place(kit.RuinPrefab(board.PillarVariant(cell)), cell);
            foreach (UmbraToppleColumn column in board.ToppleColumns) columns.Add(Place(kit.ColumnPrefab(column.length), column.origin));
            Place(kit.exit, level.exit);
            if (level.hasSolarPanel)
            {
                panel = Place(kit.solarPanel, level.solarPanel).gameObject.AddComponent<UmbraSolarPanelView>();
                // The renderer named Cells is the one recoloured; both materials copy its material
                // and change only the colour, warm for powered and dark for shaded.
                foreach (Renderer part in panel.GetComponentsInChildren<Renderer>()) if (part.name == "Cells") panel.cells = part;
                panel.poweredMaterial = new Material(panel.cells.sharedMaterial) { color = new Color(.98f, .8f, .32f) };
                panel.shadedMaterial = new Material(panel.cells.sharedMaterial) { color = new Color(.14f, .2f, .32f) };
            }
            // Each door's prefab follows whether it opens in sun; doors keeps the order of
            // board.DoorCells, matching board.DoorsOpen in Refresh.
            for (int i = 0; i < board.DoorCells.Count; i++) doors.Add(Place(board.DoorOpensInSun(i) ? kit.sunOpensDoor : kit.sunClosesDoor, board.DoorCells[i]).gameObject);
            Child<UmbraLunarGround>("Lunar ground");
            shadows = Child<UmbraMovingShadows>("Moving shadows");
            shadows.Initialize(new Material(Resources.Load<Shader>("UmbraShadow")));
            Transform rig = Instantiate(kit.cameraRig, transform).transform;
            rig.localRotation = Quaternion.Euler(55, 0, 0);
            // The rig looks 55 degrees down at the board's middle from 20 units back: on 8 columns
            // by 6 rows the middle is (3.5, 0, 2.5), and the rig sits at that point minus 20 times
            // its forward.
            rig.localPosition = new Vector3((board.Columns - 1) / 2f, 0, (board.Rows - 1) / 2f) - rig.forward * 20;
            Camera view = rig.GetComponentInChildren<Camera>();
            view.gameObject.AddComponent<UmbraRobotVisibility>().Initialize(robot);
            Child<UmbraSolarDust>("Solar dust").Initialize(board, view);
            // With the current columns as the start and t = 1, everything snaps to the board's
            // state with no animation.
            Begin(board.ToppleColumns); Pose(1); Refresh();
        }

        // Where everything stands as a turn begins; Pose moves it toward the board's new state.
        void Begin(List<UmbraToppleColumn> before)
        {
            robotFrom = robot.localPosition;
            boxesFrom = boxes.ConvertAll(b => b.localPosition);
            // A separate list, so that adding or replacing entries in the board's list leaves this
            // snapshot alone.
            columnsFrom = new List<UmbraToppleColumn>(before);
        }
        /// <summary>
        /// Tilt in degrees: 0 standing, the contact angle while leaning on something, 90 lying
        /// down.
        /// </summary>
        static float Angle(UmbraToppleColumn column) { return column.Standing ? 0 : column.Leaning ? column.contactAngle : 90; }
        void Pose(float t)
        {
            Vector3 was = robot.localPosition;
            robot.localPosition = Vector3.Lerp(robotFrom, Cell(board.Player), t);
            robot.localRotation = Quaternion.LookRotation(new Vector3(-board.Facing.x, 0, -board.Facing.y));
            // Each call adds the step since the last pose, so a one-cell move adds about 1 in
            // total over the turn.
            wheels.SetDistance(distance += (robot.localPosition - was).magnitude);
            bool pushing = false;
            for (int i = 0; i < boxes.Count; i++)
            {
                // Pushing holds only if some box has a different start and end this turn.
                pushing |= boxesFrom[i] != Cell(board.Boxes[i]);
                boxes[i].localPosition = Vector3.Lerp(boxesFrom[i], Cell(board.Boxes[i]), t);
            }
            push.Pose(pushing ? t : 0);
            var progress = new float[columns.Count];
            for (int c = 0; c < columns.Count; c++)
            {
                // A column turns about the bottom edge it falls over; at the end it stands at its Rotation().
                UmbraToppleColumn before = columnsFrom[c], now = board.ToppleColumns[c], turned = now.Standing ? before : now;
                // The axis is up crossed with the fall direction: direction (1, 0) gives (0, 0,
                // -1), so a positive angle tips the top toward +x; at t = .5 a fall from 0 to 90
                // stands at 45 degrees.
                Quaternion rotation = turned.Standing ? Quaternion.identity : Quaternion.AngleAxis(Mathf.Lerp(Angle(before), Angle(now), t),
                    Vector3.Cross(Vector3.up, new Vector3(turned.direction.x, 0, turned.direction.y)));
                columns[c].localPosition = UmbraContact.Position(turned, rotation);
                columns[c].localRotation = rotation;
                progress[c] = t;
            }
            // The shadows get the pre-turn columns and each column's progress, with the sun
            // direction taken from the board's current phase.
            shadows.Draw(board, boxes, UmbraBoard.SunDirections[board.Phase], columnsFrom, progress);
        }
        void Refresh()
        {
            if (panel != null) panel.SetPowered(board.PanelPowered);
            // A door object is shown while closed and hidden while open.
            for (int i = 0; i < doors.Count; i++) doors[i].SetActive(!board.DoorsOpen[i]);
            hint = level.showNextActionHint && !board.Dead ? UmbraOpeningHint.Text(UmbraOpeningHint.Next(level, board)) : null;
        }

        void Turn(UmbraBoard.Result result, List<UmbraToppleColumn> before)
        {
            // A blocked move changes nothing: no sound, no animation, no refresh.
            if (result == UmbraBoard.Result.Blocked) return;
            UmbraAudio.Play("move");
            // Begin reads the robot and boxes where they stand now, so a turn that cuts off an
            // unfinished slide continues from the mid-slide positions.
            if (animation != null) StopCoroutine(animation);
            Begin(before); Refresh();
            // The win is saved before the animation, so leaving during the win pause keeps it.
            if (result == UmbraBoard.Result.Won) Record();
            StartCoroutine(animation = Animate(result));
        }
        // A win is stored as soon as the board reports it, with the next level as the resume point.
        void Record()
        {
            UmbraJourneyProgress progress = UmbraMainMenu.ReadProgress();
            progress.Record(path, board.Turns);
            progress.lastPlayedScene = path;
            // After the last level the resume point stays on this level.
            progress.resumeScene = Resources.Load<UmbraLevelSequence>("UmbraLevelSequence").Next(path) ?? path;
            PlayerPrefs.SetString(UmbraMainMenu.SaveKey, JsonUtility.ToJson(progress));
            PlayerPrefs.Save();
        }
        IEnumerator Animate(UmbraBoard.Result result)
        {
            // The first frame poses at t = 0; at 60 frames a second a turn takes about 15 frames.
            for (float time = 0; time < TurnSeconds; time += Time.deltaTime)
            {
                Pose(time / TurnSeconds);
                yield return null;
            }
            // The loop stops short of t = 1, so this lands every piece exactly on its cell.
            Pose(1);
            animation = null;
            if (result == UmbraBoard.Result.Overheated || result == UmbraBoard.Result.Crushed)
            {
                message = result == UmbraBoard.Result.Crushed ? "Робота придавило колонной" : "Робот перегрелся на солнце";
                StartCoroutine(overheat = UmbraRobotOverheat.Play(robot));
            }
            // Only a win goes on to the pause and the scene change.
            if (result != UmbraBoard.Result.Won) yield break;
            UmbraAudio.Play("win");
            for (float time = 0; time < WinSeconds; time += Time.deltaTime) yield return null;
            string next = Resources.Load<UmbraLevelSequence>("UmbraLevelSequence").Next(path);
            // With no next level the menu opens with the won flag set.
            if (next != null) SceneManager.LoadScene(next);
            else UmbraMainMenu.Open(path, true);
        }
        void Restart()
        {
            if (animation != null) StopCoroutine(animation);
            if (overheat != null) { StopCoroutine(overheat); ((IDisposable)overheat).Dispose(); }
            animation = overheat = null; message = null;
            board.Reset();
            UmbraAudio.ResetLevel();
            // Same snap as at Start, after the board and the level's audio state are reset.
            Begin(board.ToppleColumns); Pose(1); Refresh();
        }

        void Key(KeyCode key)
        {
            // Escape works even after a win; every other key is ignored once the board is won.
            if (key == KeyCode.Escape) { UmbraMainMenu.Open(path, board.Won); return; }
            if (board.Won) return;
            if (key == KeyCode.R) { Restart(); return; }
            // Copied before the board changes, so the animation knows how each column stood.
            var before = new List<UmbraToppleColumn>(board.ToppleColumns);
            // An undo is animated and sounded like an ordinary move; a failed undo does nothing.
            if (key == KeyCode.Z) { if (board.Undo()) Turn(UmbraBoard.Result.Moved, before); }
            else if (key == KeyCode.Space && !level.disableWait) Turn(board.Wait(), before);
            else if (Moves.TryGetValue(key, out Vector2Int direction)) Turn(board.Move(direction), before);
        }

        /// <summary>
        /// Starts from the skin's label style, so unset settings follow the skin.
        /// </summary>
        GUIStyle Text(int size, Color color, TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            return new GUIStyle(GUI.skin.label) { font = font, fontSize = size, alignment = alignment, normal = { textColor = color } };
        }
        void OnGUI()
        {
            Event e = Event.current;
            // Keys arrive as KeyDown events in OnGUI; Use marks the event handled.
            if (e.type == EventType.KeyDown) { Key(e.keyCode); e.Use(); }
            var old = GUI.matrix; float scale = Mathf.Min(Screen.width / 1600f, Screen.height / 900f);
            // The HUD is laid out on a 1600 x 900 canvas scaled to fit and centred: a 1280 x 1024
            // screen gives scale .8 and a vertical offset of (1024 - 720) / 2 = 152.
            GUI.matrix = Matrix4x4.TRS(new Vector3((Screen.width - 1600 * scale) / 2f, (Screen.height - 900 * scale) / 2f, 0), Quaternion.identity, Vector3.one * scale);
            var cyan = new Color(.65f, .92f, .96f);
            GUI.Label(new Rect(60, 40, 800, 50), "Время: " + UmbraJourneyProgress.Lunar(board.Turns) + " лунных суток", Text(32, Color.white));
            if (level.showSunClockHint)
                GUI.Label(new Rect(60, 95, 800, 40), "Солнце сдвинется через " + board.TurnsUntilSunChange + (board.TurnsUntilSunChange == 1 ? " ход" : " хода"), Text(26, cyan));
            if (!string.IsNullOrEmpty(hint)) GUI.Label(new Rect(60, 140, 800, 40), "Дальше: " + hint, Text(26, cyan));
            if (board.Won) GUI.Label(new Rect(300, 380, 1000, 80), "Уровень пройден", Text(52, Color.white, TextAnchor.MiddleCenter));
            if (message != null)
            {
                GUI.Label(new Rect(300, 360, 1000, 80), message, Text(48, Color.white, TextAnchor.MiddleCenter));
                GUI.Label(new Rect(300, 450, 1000, 50), "Нажмите R, чтобы начать заново", Text(30, cyan, TextAnchor.MiddleCenter));
            }
            // Restoring the matrix keeps the scaling from affecting other OnGUI code that runs
            // later.
            GUI.matrix = old;
        }
    }
}
