using System.Linq;
using Umbra;
using UmbraPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Umbra.Tests.MenuTests;

namespace Umbra.Tests
{
    public class LevelSceneTests : System.IDisposable
    {
        public void Dispose() { RemovePrefs(); }
        /// <summary>
        /// Open starts the player with fresh prefs, loads the level and runs one frame so the
        /// scene's objects exist before the test searches for them.
        /// </summary>
        static void Open(string level) { Start(); SceneManager.LoadScene(level); Player.Frame(); }
        /// <summary>
        /// Each key press is followed by 0.3 seconds of play before the next one is sent.
        /// </summary>
        static void Keys(params KeyCode[] keys) { foreach (KeyCode key in keys) { Player.Key(key); Player.Wait(.3f); } }
        static Vector3 Robot() { return Object.FindFirstObjectByType<UmbraRobotWheels>().transform.position; }
        static Mesh Mesh<T>() where T : Component { return Object.FindFirstObjectByType<T>().GetComponent<MeshFilter>().sharedMesh; }

        [Fact]
        public void WinningRecordsTheResultAndLoadsTheNextLevelThenTheMenuAfterTheLast()
        {
            // Two moves win Level01. The win records 2 turns, sets Level02 as the resume point,
            // and keeps the finished level on screen until about 1.6 seconds have passed.
            Open(Level01);
            Keys(KeyCode.D, KeyCode.RightArrow);
            Assert.NotNull(Player.Label("Уровень пройден"));
            Assert.Contains("win", Player.Cues);
            UmbraJourneyProgress progress = UmbraMainMenu.ReadProgress();
            Assert.Equal(Level01, progress.lastPlayedScene);
            Assert.Equal(Level02, progress.resumeScene);
            Assert.Equal(2, progress.results.Find(r => r.level == Level01).turns);
            Assert.Equal(Level01, Player.Scene);
            Player.Wait(1.6f);
            Assert.Equal(Level02, Player.Scene);
            // Level03 is loaded directly, so the same prefs are kept. Winning the last level leads
            // back to the menu rather than to another level.
            SceneManager.LoadScene(Level03);
            Player.Frame();
            Keys(KeyCode.W, KeyCode.S, KeyCode.S, KeyCode.S, KeyCode.A, KeyCode.UpArrow);
            Player.Wait(1.6f);
            Assert.Equal(UmbraMainMenu.ScenePath, Player.Scene);
            Assert.Equal(6, UmbraMainMenu.ReadProgress().results.Find(r => r.level == Level03).turns);
        }

        [Fact]
        public void OverheatingShowsOnScreenRRestartsAndZUndoesAMove()
        {
            Open(Level01);
            // Moving down into the sun overheats the robot, and the breakdown cue only plays after
            // a second has passed.
            Keys(KeyCode.DownArrow);
            Assert.NotNull(Player.Label("Робот перегрелся на солнце"));
            Player.Wait(1);
            Assert.Contains("first_polomka", Player.Cues);
            // Z after dying does not take the move back: the time still shows one turn, just as
            // Undo refuses on a dead board.
            Keys(KeyCode.Z);
            Assert.NotNull(Player.Label("Время: 0,1 лунных суток"));
            Keys(KeyCode.R);
            Assert.Null(Player.Label("Робот перегрелся на солнце"));
            // Cell (x, y) shows up at world position (x, 0, y), so R has put the robot back at its
            // start cell (1, 2).
            Assert.True(Robot() == new Vector3(1, 0, 2));
            Assert.NotNull(Player.Label("Дальше: Вправо"));
            Keys(KeyCode.D);
            Assert.True(Robot() == new Vector3(2, 0, 2));
            // Undoing a live move returns the robot to its start and the turn count to zero.
            Keys(KeyCode.Z);
            Assert.True(Robot() == new Vector3(1, 0, 2));
            Assert.NotNull(Player.Label("Время: 0,0 лунных суток"));
        }

        [Fact]
        public void TheLevelShowsItsGroundShadowsDustPushAndSolarPanel()
        {
            Open(Level03);
            var scene = Object.FindFirstObjectByType<UmbraPrototype>();
            var board = new UmbraBoard(scene.level);
            var panel = Object.FindFirstObjectByType<UmbraSolarPanelView>();
            // The panel's material must match the board's power state. Each of the two doors,
            // whose rounded local x and z give its cell, must be active exactly when the board
            // says that door is closed.
            void ShowsThePanelAndDoors()
            {
                Assert.Same(board.PanelPowered ? panel.poweredMaterial : panel.shadedMaterial, panel.cells.sharedMaterial);
                var doors = scene.transform.Cast<Transform>().Where(part => part.name.Contains("Door")).ToList();
                Assert.Equal(2, doors.Count);
                foreach (Transform door in doors)
                    Assert.Equal(board.DoorClosed(new Vector2Int(Mathf.RoundToInt(door.localPosition.x), Mathf.RoundToInt(door.localPosition.z))), door.gameObject.activeSelf);
            }
            Assert.NotEmpty(Mesh<UmbraLunarGround>().vertices);
            Vector3[] grains = Mesh<UmbraSolarDust>().vertices;
            Assert.NotEmpty(grains);
            // No dust grain may sit at the origin.
            Assert.DoesNotContain(grains, v => v == Vector3.zero);
            Assert.True(board.PanelPowered);
            ShowsThePanelAndDoors();
            Keys(KeyCode.W, KeyCode.S);
            // The test board mirrors each key so that it stays in step with the scene.
            board.Move(Vector2Int.up); board.Move(Vector2Int.down);
            // The robot, facing -z, pushes the box at (2, 2) down to (2, 1).
            Transform robot = Object.FindFirstObjectByType<UmbraRobotPush>().transform;
            Transform chassis = robot.GetComponentsInChildren<Transform>().First(t => t.name == "Chassis");
            Vector3 rest = chassis.localPosition;
            Mesh shadows = Mesh<UmbraMovingShadows>();
            Vector3[] still = shadows.vertices;
            Player.Key(KeyCode.S);
            board.Move(Vector2Int.down);
            Player.Wait(.1f);
            Vector3[] sliding = shadows.vertices;
            // Partway through the push the shadow mesh has changed, and the chassis is pushed more
            // than 0.05 toward -z. By 0.4 seconds the shadows have moved again and the chassis is
            // back at rest.
            Assert.NotEqual(still, sliding);
            Assert.True((robot.rotation * (chassis.localPosition - rest)).z < -.05f);
            Player.Wait(.3f);
            Assert.NotEqual(sliding, shadows.vertices);
            Assert.True(chassis.localPosition == rest);
            // Pushed on to (2, 0), the box shades the panel at (1, 0).
            Keys(KeyCode.S);
            board.Move(Vector2Int.down);
            Assert.False(board.PanelPowered);
            ShowsThePanelAndDoors();
        }

        [Fact]
        public void EscapeLeavesForTheMenuWithTheLevelAsTheResumePoint()
        {
            // Escape in a level opens the menu, keeps that level as the resume point and enables
            // Continue.
            Open(Level02);
            Keys(KeyCode.W);
            Player.Key(KeyCode.Escape);
            Assert.Equal(UmbraMainMenu.ScenePath, Player.Scene);
            Assert.Equal(Level02, UmbraMainMenu.ReadProgress().resumeScene);
            Assert.True(Player.Label("Продолжить").enabled);
        }
    }
}
