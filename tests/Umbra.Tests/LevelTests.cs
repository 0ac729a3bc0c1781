/*
 * Unit tests for level data and the progress helpers. They cover validation messages, turning
 * pillars into ruin models, best turns and day conversions, level ordering, the robot wear stage
 * along the journey, and the opening hint, which is followed until the level is won.
 */
using System;
using System.Collections.Generic;
using Umbra;
using UnityEngine;
using Xunit;

namespace Umbra.Tests
{
    public class LevelTests
    {
        static Vector2Int C(int x, int y) { return new Vector2Int(x, y); }

        [Fact]
        public void ValidateLevelRefusesBrokenLevels()
        {
            // A default level is valid.
            Assert.Null(new UmbraLevel().ValidateLevel());
            // Each change is made to a fresh default level and must give exactly the paired
            // message, compared as text. Width 2, sun phase 4 and ruin height 4 each lie just
            // outside the ranges those messages give.
            var refusals = new (Action<UmbraLevel> change, string reason)[]
            {
                (l => l.width = 2, "Размер должен быть от 3 до 24."),
                (l => l.sunPhase = 4, "Начальная фаза Солнца должна быть от 0 до 3."),
                (l => l.holes.Add(l.exit), "Робот и выход должны стоять на клетках."),
                (l => l.exit = l.start, "Робот и выход должны быть на разных клетках."),
                (l => l.facing = C(1, 1), "Выберите направление робота вдоль сетки."),
                (l => l.sunOpensDoors.Add(C(5, 0)), "Для дверей нужна одна солнечная батарея."),
                (l => { l.hasSolarPanel = true; l.solarPanel = l.exit; }, "Батарее нужна отдельная клетка пола."),
                (l => { l.hasSolarPanel = true; l.solarPanel = C(6, 0); l.sunClosesDoors.Add(l.start); }, "Дверям нужны отдельные клетки пола."),
                (l => l.tallBoxes.Add(C(2, 2)), "Коробки пересекаются с другими объектами или стоят вне пола."),
                (l => l.pillars.Add(C(8, 0)), "Колонны пересекаются с другими объектами или стоят вне пола."),
                (l => l.ruins.Add(new UmbraLevel.RuinPlacement { cell = C(5, 1), height = 4 }), "Руинам нужны отдельные клетки в границах уровня и высота от 1 до 3."),
                (l => l.columns2.Add(C(3, 4)), "Опрокидываемой колонне нужна свободная клетка."),
            };
            foreach (var (change, reason) in refusals)
            {
                var level = new UmbraLevel();
                change(level);
                Assert.Equal(reason, level.ValidateLevel());
            }
        }

        [Fact]
        public void ResolveRuinModelsTurnsPillarsIntoRuinsAndKeepsTheirModels()
        {
            var level = new UmbraLevel();
            level.ruins.Add(new UmbraLevel.RuinPlacement { cell = C(5, 1), height = 1 });
            // The default level's pillar at (3, 4) becomes a ruin of height 3 with variant 4 or 5,
            // and a height 1 ruin gets 0 or 1. So each height has its own pair of variants: 2 ×
            // (height − 1) plus 0 or 1.
            Assert.True(level.ResolveRuinModels());
            Assert.Empty(level.pillars);
            UmbraLevel.RuinPlacement pillar = level.ruins.Find(r => r.cell == C(3, 4));
            Assert.Equal(3, pillar.Height);
            Assert.InRange(pillar.variant, 4, 5);
            Assert.InRange(level.ruins[0].variant, 0, 1);
            int kept = pillar.variant;
            // A second call changes nothing, returns false and keeps the chosen variant. Changing
            // the height to 2 makes the call return true again and moves the variant into the 2–3
            // pair.
            Assert.False(level.ResolveRuinModels());
            Assert.Equal(kept, pillar.variant);
            pillar.height = 2;
            Assert.True(level.ResolveRuinModels());
            Assert.InRange(pillar.variant, 2, 3);
            // The board reports the same variant for that cell, and the resolved level still
            // passes validation.
            Assert.Equal(pillar.variant, new UmbraBoard(level).PillarVariant(C(3, 4)));
            Assert.Null(level.ValidateLevel());
        }

        [Fact]
        public void JourneyProgressRecordsBestTurnsAndShowsThemAsLunarAndEarthDays()
        {
            var progress = new UmbraJourneyProgress();
            // Repeat results for one level keep the first turn count as turns and the smallest as
            // the best. A negative count gives a best of 0, and the total still comes to 12.
            progress.Record("a", 12);
            progress.Record("a", 9);
            progress.Record("a", 15);
            progress.Record("b", -3);
            Assert.Equal(2, progress.results.Count);
            Assert.Equal(12, progress.results[0].turns);
            Assert.Equal(9, progress.results[0].BestTurns);
            Assert.Equal(0, progress.results[1].BestTurns);
            Assert.Equal(12, progress.TotalTurns);
            // Eight turns make one lunar day and each turn is 3.75 Earth days, written with one
            // decimal and a comma. For example, 12 turns give 1,5 lunar days and 45,0 Earth days.
            Assert.Equal("1,5", UmbraJourneyProgress.Lunar(12));
            Assert.Equal("0,1", UmbraJourneyProgress.Lunar(1));
            Assert.Equal("45,0", UmbraJourneyProgress.Earth(12));
            Assert.Equal("3,8", UmbraJourneyProgress.Earth(1));
        }

        [Fact]
        public void LevelSequenceNextFollowsTheOrder()
        {
            var sequence = new UmbraLevelSequence();
            foreach (string path in new[] { "A.unity", "B.unity", "C.unity" }) sequence.levels.Add(new UmbraLevelSequence.Entry { scenePath = path });
            // Next returns the following entry, and null for the last entry or a path that is not
            // in the list.
            Assert.Equal("B.unity", sequence.Next("A.unity"));
            Assert.Null(sequence.Next("C.unity"));
            Assert.Null(sequence.Next("D.unity"));
        }

        [Fact]
        public void KitWearsTheRobotDownAlongTheJourney()
        {
            // Levels 1 to 6 give stage 1, 7 to 11 give stage 2 and 12 gives stage 3. Both 37 and
            // 90 give stage 8, so the stage stops growing there.
            Assert.Equal(new[] { 1, 1, 2, 2, 3, 8, 8 }, Array.ConvertAll(new[] { 1, 6, 7, 11, 12, 37, 90 }, UmbraKit.RobotWearStage));
            UmbraKit kit = Resources.Load<UmbraKit>("UmbraKit");
            // A scene that is not in the sequence gets the first wear model, and a kit with no
            // wear stages falls back to its plain robot.
            Assert.Equal("RobotWear_01", kit.RobotForScene("Assets/Scenes/Elsewhere.unity").name);
            var bare = new UmbraKit { robot = kit.robot, robotWearStages = new GameObject[0] };
            Assert.Same(kit.robot, bare.RobotForScene("Assets/Scenes/Elsewhere.unity"));
        }

        /// <summary>
        /// Follows hints for at most 40 turns. R or Z is returned as soon as it comes up, a space
        /// means wait, and every other hinted step must be allowed and must not kill the robot.
        /// Once the level is won, the next hint is returned.
        /// </summary>
        static char FollowHints(UmbraLevel level, UmbraBoard board)
        {
            var moves = new Dictionary<char, Vector2Int> { ['A'] = Vector2Int.left, ['D'] = Vector2Int.right, ['W'] = Vector2Int.up, ['S'] = Vector2Int.down };
            for (int turn = 0; turn < 40 && !board.Won; turn++)
            {
                char key = UmbraOpeningHint.Next(level, board);
                if (key == 'R' || key == 'Z') return key;
                Assert.NotEqual(UmbraBoard.Result.Blocked, key == ' ' ? board.Wait() : board.Move(moves[key]));
                Assert.False(board.Dead);
            }
            return UmbraOpeningHint.Next(level, board);
        }

        [Fact]
        public void OpeningHintLeadsThroughABoxLevelAndAColumnLevel()
        {
            var boxes = new UmbraLevel();
            var board = new UmbraBoard(boxes);
            // After a win the hint is '\0'.
            Assert.Equal('\0', FollowHints(boxes, board));
            Assert.True(board.Won);
            // Stepping down to the exit at (1, 1) would win at once, but only a toppled column counts.
            var columns = new UmbraLevel { boxes = new List<Vector2Int> { C(2, 1), C(1, 3) }, pillars = new List<Vector2Int>(), columns3 = new List<Vector2Int> { C(2, 2) }, exit = C(1, 1) };
            board = new UmbraBoard(columns);
            Assert.Equal('\0', FollowHints(columns, board));
            Assert.True(board.Won);
            Assert.False(board.ToppleColumns[0].Standing);
            // A level with no boxes gets R as its first hint.
            var bare = new UmbraLevel { boxes = new List<Vector2Int>(), pillars = new List<Vector2Int>() };
            Assert.Equal('R', UmbraOpeningHint.Next(bare, new UmbraBoard(bare)));
            Assert.Equal("Начни заново", UmbraOpeningHint.Text('R'));
        }
    }
}
