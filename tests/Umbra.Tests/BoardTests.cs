/*
 * xUnit tests for UmbraBoard rules on a small floor. Each test builds a level, sends moves or
 * waits, and checks the returned Result together with the board's state: positions, facing, sun
 * phase, death, undo history, doors and toppling columns. The assembly attribute makes every test
 * in this assembly run one at a time. MenuTests keeps its prefs folder in a static field, and the
 * scene tests drive a shared static Player.
 */
using System.Collections.Generic;
using System.Linq;
using Umbra;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Umbra.Tests
{
    public class BoardTests
    {
        /// <summary>
        /// Grid directions, where Up means +y on the board.
        /// </summary>
        static readonly Vector2Int Left = Vector2Int.left, Right = Vector2Int.right, Up = Vector2Int.up, Down = Vector2Int.down;
        static Vector2Int C(int x, int y) { return new Vector2Int(x, y); }
        /// <summary>
        /// Wraps cells in a List so Assert.Equal compares boxes by content and order.
        /// </summary>
        static List<Vector2Int> Cells(params Vector2Int[] cells) { return new List<Vector2Int>(cells); }
        // An open 8 x 5 floor, the robot at (1, 2) facing down, the sun from +x: an obstacle shades the cells on its -x side.
        static UmbraLevel Level(params Vector2Int[] boxes)
        { return new UmbraLevel { boxes = Cells(boxes), pillars = Cells(), exit = C(7, 4) }; }

        /// <summary>
        /// Moving right from (1, 2) pushes both boxes one cell each, and the robot ends up facing
        /// the direction it moved.
        /// </summary>
        [Fact]
        public void MovesPushesALineOfBoxesAndIsBlocked()
        {
            var board = new UmbraBoard(Level(C(2, 2), C(3, 2)));
            Assert.Equal(UmbraBoard.Result.Moved, board.Move(Right));
            Assert.Equal(C(2, 2), board.Player);
            Assert.Equal(Cells(C(3, 2), C(4, 2)), board.Boxes);
            Assert.Equal(Right, board.Facing);
            // Here a pillar at (4, 2) stops the line of boxes, a diagonal step is refused, and
            // neither refusal uses up a turn.
            var walled = new UmbraBoard(new UmbraLevel { boxes = Cells(C(2, 2), C(3, 2)), pillars = Cells(C(4, 2)) });
            Assert.Equal(UmbraBoard.Result.Blocked, walled.Move(Right));
            Assert.Equal(UmbraBoard.Result.Blocked, walled.Move(C(1, 1)));
            Assert.Equal(0, walled.Turns);
            Assert.Equal(C(1, 2), walled.Player);
            // Stepping left from x = 0 leaves the floor, so that move is blocked too.
            var edge = new UmbraBoard(new UmbraLevel { start = C(0, 2), boxes = Cells(C(1, 2)), pillars = Cells() });
            Assert.Equal(UmbraBoard.Result.Blocked, edge.Move(Left));
        }

        [Fact]
        public void WaitingTurnsTheSunEveryTwoTurnsAndTheSunOverheats()
        {
            // (1, 2) lies in the box's shadow while the sun stands at +x, not once it has turned to +y.
            var board = new UmbraBoard(Level(C(2, 2)));
            // The sun changes after two turns; one wait leaves the phase at 0 with a single turn
            // to go.
            Assert.Equal(2, board.TurnsUntilSunChange);
            Assert.Equal(UmbraBoard.Result.Moved, board.Wait());
            Assert.True(board.HasWaited);
            Assert.Equal(0, board.Phase);
            Assert.Equal(1, board.TurnsUntilSunChange);
            // The second wait moves the sun to phase 1, the box no longer shades the robot, and it
            // overheats. A dead robot cannot move any more.
            Assert.Equal(UmbraBoard.Result.Overheated, board.Wait());
            Assert.Equal(1, board.Phase);
            Assert.True(board.Dead);
            Assert.Equal(UmbraBoard.Result.Blocked, board.Move(Up));
            // Stepping down to (1, 1) leaves the box's shadow straight away.
            Assert.Equal(UmbraBoard.Result.Overheated, new UmbraBoard(Level(C(2, 2))).Move(Down));
            // The phase is half the turn count, wrapping after 4. For example, turn 5 gives 5 / 2
            // = 2, and turn 8 gives 4, which wraps to 0.
            Assert.Equal(new[] { 0, 0, 1, 1, 2, 2, 3, 3, 0 }, new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }.Select(UmbraBoard.PhaseAtTurn));
        }

        [Fact]
        public void UndoAndResetRestoreTheBoard()
        {
            var board = new UmbraBoard(Level(C(2, 2), C(3, 2)));
            board.Move(Right);
            // One undo takes back the push, and a second undo fails because nothing is left in the
            // history.
            Assert.True(board.Undo());
            Assert.Equal(C(1, 2), board.Player);
            Assert.Equal(Cells(C(2, 2), C(3, 2)), board.Boxes);
            Assert.Equal(0, board.Turns);
            Assert.False(board.Undo());
            // After the push, the step down to (2, 1) leaves the shade and kills the robot; undo
            // then refuses, and only Reset brings it back.
            board.Move(Right); board.Move(Down);
            Assert.True(board.Dead);
            Assert.False(board.Undo());
            board.Reset();
            Assert.False(board.Dead);
            Assert.Equal(C(1, 2), board.Player);
            Assert.Equal(Cells(C(2, 2), C(3, 2)), board.Boxes);
            // Reset also clears the undo count.
            Assert.Equal(0, board.UndoCount);
        }

        [Fact]
        public void WinsAtTheExitOnlyInShade()
        {
            // The box at (3, 2) shades the exit at (2, 2), so reaching it wins, and any action
            // after a win is blocked.
            var shaded = new UmbraBoard(new UmbraLevel { boxes = Cells(C(3, 2)), pillars = Cells(), exit = C(2, 2) });
            Assert.Equal(UmbraBoard.Result.Won, shaded.Move(Right));
            Assert.True(shaded.Won);
            Assert.Equal(UmbraBoard.Result.Blocked, shaded.Wait());
            // An exit in sunlight gives Overheated, not Won.
            var sunny = new UmbraBoard(new UmbraLevel { boxes = Cells(C(3, 2)), pillars = Cells(), exit = C(1, 1) });
            Assert.Equal(UmbraBoard.Result.Overheated, sunny.Move(Down));
            Assert.False(sunny.Won);
        }

        [Fact]
        public void TheSolarPanelOpensAndClosesItsDoors()
        {
            // The panel at (5, 1) lies in the shadow of the box at (6, 1) until the sun turns to +y.
            var level = new UmbraLevel { boxes = Cells(C(2, 2), C(1, 3), C(6, 1)), pillars = Cells(), hasSolarPanel = true, solarPanel = C(5, 1),
                sunOpensDoors = Cells(C(1, 1)), sunClosesDoors = Cells(C(5, 3)) };
            // The door at (1, 1) stays shut while the panel is unpowered, so it blocks the step
            // down from the start.
            var board = new UmbraBoard(level);
            Assert.False(board.PanelPowered);
            Assert.True(board.DoorClosed(C(1, 1)));
            Assert.False(board.DoorClosed(C(5, 3)));
            Assert.Equal(UmbraBoard.Result.Blocked, board.Move(Down));
            // After two waits the sun is at +y, and the box at (1, 3) shades the robot at (1, 2),
            // so it survives. The panel is now lit, the door at (1, 1) opens and the door at (5,
            // 3) closes.
            board.Wait();
            Assert.Equal(UmbraBoard.Result.Moved, board.Wait());
            Assert.True(board.PanelPowered);
            Assert.Equal(new[] { true, false }, board.DoorsOpen);
        }

        /// <summary>
        /// When no short columns are given, that list defaults to empty.
        /// </summary>
        static UmbraLevel Columns(List<Vector2Int> boxes, List<Vector2Int> columns3, List<Vector2Int> columns2 = null)
        { return new UmbraLevel { boxes = boxes, pillars = Cells(), columns3 = columns3, columns2 = columns2 ?? Cells() }; }

        [Fact]
        public void AColumnRestsOnAnAdjacentBoxAndCrushesTheRobotWhenTheBoxLeaves()
        {
            var level = Columns(Cells(C(3, 2), C(1, 3)), Cells(C(2, 2)));
            level.tallBoxes = Cells(C(0, 1));
            var board = new UmbraBoard(level);
            // Pushing the column topples it, and the robot stays on its own cell. The shaft rests
            // on the box next to it with only a few degrees of tilt.
            Assert.Equal(UmbraBoard.Result.Moved, board.Move(Right));
            UmbraToppleColumn column = board.ToppleColumns[0];
            Assert.Equal(C(1, 2), board.Player);
            Assert.True(column.SlightTilt);
            Assert.InRange(column.contactAngle, 3f, 12f);
            Assert.Equal(2, column.supportHeight);
            // The robot goes round to (3, 1) and pushes the supporting box up to (3, 3). The
            // column loses its support and falls onto the robot's new cell.
            Assert.Equal(UmbraBoard.Result.Moved, board.Move(Down));
            Assert.Equal(UmbraBoard.Result.Moved, board.Move(Right));
            Assert.Equal(UmbraBoard.Result.Moved, board.Move(Right));
            Assert.Equal(UmbraBoard.Result.Crushed, board.Move(Up));
            Assert.False(board.ToppleColumns[0].Leaning);
            Assert.Equal(C(3, 3), board.Boxes[0]);
        }

        [Fact]
        public void AColumnLeansOnABoxTwoCellsAwayLeavingAPassage()
        {
            // Tall boxes at (0, 1) and (1, 3) shade the way round to the exit, the passage cell (3, 2) under the leaning shaft.
            UmbraLevel level = Columns(Cells(C(4, 2)), Cells(C(2, 2)));
            level.tallBoxes = Cells(C(0, 1), C(1, 3));
            var board = new UmbraBoard(level);
            // The column leans on the box two cells away and leaves a passage under its shaft. The
            // column's base still blocks the way right.
            Assert.Equal(UmbraBoard.Result.Moved, board.Move(Right));
            UmbraToppleColumn column = board.ToppleColumns[0];
            Assert.Equal(2, column.supportStep);
            Assert.True(column.HasPassage);
            Assert.InRange(column.contactAngle, 25f, 40f);
            Assert.Equal(UmbraBoard.Result.Blocked, board.Move(Right));
            // The way round through (3, 1) and then up into the passage cell ends in a win.
            foreach (Vector2Int step in new[] { Down, Right, Right }) Assert.Equal(UmbraBoard.Result.Moved, board.Move(step));
            Assert.Equal(UmbraBoard.Result.Won, board.Move(Up));
        }

        [Fact]
        public void AColumnWithNothingInItsWayFallsFlat()
        {
            // With nothing in its way the column lies flat, reaching the cell two beyond its base
            // and lying along +x.
            var board = new UmbraBoard(Columns(Cells(), Cells(C(2, 2))));
            Assert.Equal(UmbraBoard.Result.Moved, board.Move(Right));
            UmbraToppleColumn column = board.ToppleColumns[0];
            Assert.False(column.Standing || column.Leaning);
            Assert.True(column.Occupies(C(4, 2)));
            Assert.True(column.Rotation() * Vector3.up == Vector3.right);
        }

        [Fact]
        public void AColumnKnocksDownAStandingColumnInLineAndRestsOnIt()
        {
            // The tall column knocks down the short column ahead of it. That one falls the same
            // way as the first in the chain and lies flat, while the tall one rests on it at a
            // steep angle.
            var board = new UmbraBoard(Columns(Cells(), Cells(C(2, 2)), Cells(C(3, 2))));
            Assert.Equal(UmbraBoard.Result.Moved, board.Move(Right));
            UmbraToppleColumn knocked = board.ToppleColumns[0], pushed = board.ToppleColumns[1];
            Assert.Equal(Right, knocked.direction);
            Assert.Equal(1, knocked.chainOrder);
            Assert.False(knocked.Leaning);
            Assert.True(pushed.restsOnFallenColumn);
            Assert.InRange(pushed.contactAngle, 45f, 75f);
        }
    }
}
