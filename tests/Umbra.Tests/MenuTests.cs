using System.IO;
using System.Linq;
using Umbra;
using UmbraPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Umbra.Tests
{
    public class MenuTests : System.IDisposable
    {
        internal const string Level01 = "Assets/Scenes/Levels/Level01.unity", Level02 = "Assets/Scenes/Levels/Level02.unity", Level03 = "Assets/Scenes/Levels/Level03.unity";
        /// <summary>
        /// Only one folder is tracked at a time, so tests that shared this class at the same moment
        /// would remove each other's prefs.
        /// </summary>
        static string folder;
        /// <summary>
        /// Only the path is built here; the returned prefs path lets a test read the saved file
        /// directly.
        /// </summary>
        internal static string Start()
        {
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string prefs = Path.Combine(folder, "prefs.json");
            Player.Start(prefs);
            return prefs;
        }
        // Removes the prefs folder of the test that has just ended.
        internal static void RemovePrefs() { if (folder != null && Directory.Exists(folder)) Directory.Delete(folder, true); folder = null; }
        public void Dispose() { RemovePrefs(); }
        /// <summary>
        /// The progress is stored as JSON under the menu's save key, then one frame is run.
        /// </summary>
        internal static void Save(UmbraJourneyProgress progress) { PlayerPrefs.SetString(UmbraMainMenu.SaveKey, JsonUtility.ToJson(progress)); Player.Frame(); }
        /// <summary>
        /// A finished result whose best equals its turn count.
        /// </summary>
        static UmbraJourneyProgress.Result Done(string level, int turns) { return new UmbraJourneyProgress.Result { level = level, turns = turns, bestTurns = turns, hasBest = true }; }
        /// <summary>
        /// The clip name is only read once isPlaying is true, and isPlaying already requires a
        /// clip.
        /// </summary>
        static AudioSource Music(string clip) { return Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).FirstOrDefault(s => s.isPlaying && s.clip.name == clip); }

        [Fact]
        public void NewJourneyPlaysTheIntroComicThenLoadsTheFirstLevel()
        {
            Start();
            // With a fresh save, Continue is disabled.
            Assert.False(Player.Label("Продолжить").enabled);
            Player.Press("Новая игра");
            UmbraIntroComic comic = Object.FindFirstObjectByType<UmbraIntroComic>();
            Assert.True(comic.IsPlaying);
            Assert.Equal(Level01, UmbraMainMenu.ReadProgress().resumeScene);
            Assert.Equal(new[] { "UI_click", "UI_accept", "shadow" }, Player.Cues);
            // After the first page's time the comic is on page 1 and still in the menu scene.
            // About 33 more seconds bring Level01, with five shadow cues in all and the two alarm
            // cues in order.
            Player.Wait(UmbraIntroComic.DurationForPage(0) + .1f);
            Assert.Equal(1, comic.CurrentPage);
            Assert.Equal(UmbraMainMenu.ScenePath, Player.Scene);
            Player.Wait(33);
            Assert.Equal(Level01, Player.Scene);
            Assert.Equal(5, Player.Cues.Count(c => c == "shadow"));
            Assert.Equal(new[] { "comic_alarm", "comic_alarm_end" }, Player.Cues.Where(c => c.StartsWith("comic")));
        }

        [Fact]
        public void NewJourneyOverASaveAsksFirst()
        {
            Start();
            Save(new UmbraJourneyProgress { resumeScene = Level02, results = { Done(Level01, 9) } });
            Player.Press("Новая игра");
            Assert.NotNull(Player.Label("Начать путешествие заново?"));
            // Cancel keeps the save, while confirming starts the comic and clears the results with
            // Level01 as the resume point.
            Player.Press("Отмена");
            Assert.Null(Player.Label("Начать путешествие заново?"));
            Assert.Equal(Level02, UmbraMainMenu.ReadProgress().resumeScene);
            Player.Press("Новая игра");
            Player.Press("Начать заново");
            Assert.True(Object.FindFirstObjectByType<UmbraIntroComic>().IsPlaying);
            Assert.Equal(Level01, UmbraMainMenu.ReadProgress().resumeScene);
            Assert.Empty(UmbraMainMenu.ReadProgress().results);
        }

        [Fact]
        public void SettingsChangeAndSaveTheVolumeAndFullscreenAndExitQuits()
        {
            string prefs = Start();
            Player.Press("Настройки");
            // The click lands a quarter of the way along 340 pixels starting at x 715, which gives
            // a volume of 0.25 to two decimals and a 25% label.
            Player.Click(715 + 340 * .25f, 370);
            Assert.Equal(.25f, AudioListener.volume, 2);
            Assert.NotNull(Player.Label("25%"));
            Player.Press("Включен");
            Assert.False(Screen.fullScreen);
            Player.Key(KeyCode.Escape);
            Assert.NotNull(Player.Label("Новая игра"));
            // The volume has been written to the prefs file on disk by the time the test leaves
            // the settings screen.
            Assert.Contains("Umbra.Volume", File.ReadAllText(prefs));
            Player.Press("Настройки");
            Player.Press("Готово");
            Assert.Null(Player.Label("Громкость"));
            // Exit only raises the player's quit flag.
            Player.Press("Выход");
            Assert.True(StandIn.QuitRequested);
        }

        [Fact]
        public void ContinueOpensTheRouteAtTheResumePointAndPlaysAnUnlockedLevel()
        {
            Start();
            Save(new UmbraJourneyProgress { resumeScene = Level02, results = { Done(Level01, 8) } });
            Player.Press("Продолжить");
            UmbraRouteScreen route = Object.FindFirstObjectByType<UmbraRouteScreen>();
            // A resume point of Level02 selects entry 1. Eight turns show as 1,0 lunar days and
            // about 30,0 Earth days, and level 02 shows as not passed.
            Assert.Equal(1, route.Selected);
            foreach (string text in new[] { "1 из 3", "1,0 лунных суток", "≈ 30,0 земных дней", "02 — Не пройдено" }) Assert.NotNull(Player.Label(text));
            Player.Key(KeyCode.RightArrow);
            Assert.NotNull(Player.Label("03 — Заблокировано"));
            Assert.False(Player.Label("Заблокировано").enabled);
            // Playing the locked level 03 leaves the route screen with a warning instead of
            // loading the scene.
            route.PlaySelected();
            Player.Frame();
            Assert.NotNull(Player.Label("Сначала пройдите предыдущие уровни"));
            Player.Key(KeyCode.Escape);
            Assert.NotNull(Player.Label("Новая игра"));
            Player.Press("Продолжить");
            Player.Press("01");
            Assert.NotNull(Player.Label("01 — Лучшее время"));
            // Replaying a finished level loads it and makes it the resume point.
            Player.Press("Пройти снова");
            Assert.Equal(Level01, Player.Scene);
            Assert.Equal(Level01, UmbraMainMenu.ReadProgress().resumeScene);
        }

        [Fact]
        public void TheMenuRobotWearsTheSavedStageAndWaves()
        {
            Start();
            UmbraMainMenu menu = Object.FindFirstObjectByType<UmbraMainMenu>();
            Assert.Equal("Robot", menu.robot.name);
            var sequence = Resources.Load<UmbraLevelSequence>("UmbraLevelSequence");
            // The sequence asset is extended to 32 entries, so the last played entry, Level32, is
            // entry 32 and maps to wear stage 7.
            for (int i = 4; i <= 32; i++) sequence.levels.Add(new UmbraLevelSequence.Entry { scenePath = "Level" + i });
            menu.ConfigureRobot(new UmbraJourneyProgress { lastPlayedScene = "Level32", resumeScene = Level01 });
            Player.Frame();
            Assert.Equal("RobotWear_07(Clone)", menu.robot.name);
            // Only one object whose name starts with Robot is left, so the new model has replaced
            // the old one.
            Assert.Single(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name.StartsWith("Robot"));
            Transform hand = menu.robot.GetComponentsInChildren<Transform>().First(t => t.name == "Hand_R");
            // The right hand is raised more than 0.6 above the robot and moves during 0.2 seconds,
            // which shows the wave.
            Assert.True(hand.position.y > menu.robot.position.y + .6f);
            Vector3 before = hand.position;
            Player.Wait(.2f);
            Assert.True((hand.position - before).magnitude > .01f);
        }

        [Fact]
        public void ScenesStartTheirMusicAndTheLevelStartCue()
        {
            Start();
            Assert.NotNull(Music("main_menu"));
            SceneManager.LoadScene(Level01);
            Player.Frame();
            // Loading a level plays the start cue. After two seconds the level theme is playing
            // and the menu music has stopped; going back to the menu brings the menu music back.
            Assert.Contains("level_start", Player.Cues);
            Player.Wait(2);
            Assert.NotNull(Music("main_theme"));
            Assert.Null(Music("main_menu"));
            UmbraMainMenu.Open(Level01, false);
            Player.Wait(2);
            Assert.NotNull(Music("main_menu"));
        }
    }
}
