/*
 * Picks the key for the next move toward the exit by breadth-first search, so the hint begins a
 * shortest path. Boards without topple columns or doors use a light search over player cell, turn
 * modulo 8, a waited flag and box positions, and model pushing and shade here. Other boards are
 * searched by simulating full board copies through Move and Wait. When no winning path is found,
 * the hint is undo if a move can be undone, otherwise restart. Text turns the key into a Russian
 * label.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Umbra
{
    public static class UmbraOpeningHint
    {
        private static readonly Vector2Int[] Directions = { Vector2Int.left, Vector2Int.right, Vector2Int.up, Vector2Int.down, Vector2Int.zero };
        private static readonly char[] Actions = { 'A', 'D', 'W', 'S', ' ' };

        /// <summary>
        /// Boxes are appended in list order. Pushing keeps indices, so states reached by different
        /// paths list their boxes in the same order.
        /// </summary>
        private static string Key(Vector2Int cell, int turn, bool waited, List<Vector2Int> boxes)
        {
            string key = cell.x + "," + cell.y + ":" + turn + ":" + waited;
            foreach (Vector2Int b in boxes) key += ";" + b.x + "," + b.y;
            return key;
        }

        public static char Next(UmbraLevel level, UmbraBoard board)
        {
            if (board.Won) return '\0';
            if (board.ToppleColumns.Count > 0 || board.DoorCells.Count > 0) return NextDynamic(level, board);
            var queue = new Queue<Node>();
            var seen = new HashSet<string>();
            // On levels that don't teach waiting, or on boards that have already waited, the wait
            // requirement counts as met from the start.
            bool initialWait = !level.teachWaiting || board.HasWaited;
            queue.Enqueue(new Node { cell = board.Player, turn = board.Turns % 8, waited = initialWait,
                boxes = new List<Vector2Int>(board.Boxes) });
            seen.Add(Key(board.Player, board.Turns % 8, initialWait, board.Boxes));
            while (queue.Count > 0)
            {
                Node node = queue.Dequeue();
                for (int i = 0; i < Directions.Length; i++)
                {
                    // Before any wait, the order is remapped so that wait (action 4) is tried
                    // first. Among equally short paths, one that waits early is therefore found
                    // first.
                    int action = node.waited ? i : (i + 4) % 5;
                    if (action == 4 && level.disableWait) continue;
                    Vector2Int step = Directions[action], next = node.cell + step;
                    int nextTurn = (node.turn + 1) % 8;
                    if (!level.HasFloor(next)) continue;
                    var boxes = new List<Vector2Int>(node.boxes);
                    // Moving into a box pushes the whole row in front of it. From (0,0) moving
                    // right with boxes at (1,0) and (2,0), the end cell is (3,0): if it has floor,
                    // the boxes shift to (2,0) and (3,0); otherwise the move is dropped.
                    if (action != 4 && boxes.Contains(next))
                    {
                        Vector2Int end = next; var hit = new List<int>();
                        while (boxes.Contains(end)) { hit.Add(boxes.IndexOf(end)); end += step; }
                        if (!level.HasFloor(end)) continue;
                        foreach (int h in hit) boxes[h] += step;
                    }
                    // The sun phase advances every two turns through four phases: nextTurn 5 with
                    // sunPhase 1 gives (2 + 1) % 4 = 3. A move whose destination is unshaded under
                    // the new boxes is dropped.
                    if (!board.Shaded(next, boxes, (nextTurn / 2 + level.sunPhase) % 4)) continue;
                    // first carries the root's first action down the path; 0 marks the root.
                    char first = node.first == 0 ? Actions[action] : node.first;
                    bool waited = node.waited || action == 4;
                    // Reaching the exit counts only once waiting is satisfied, and exit states are
                    // never queued.
                    if (next == level.exit)
                    {
                        if (waited) return first;
                        continue;
                    }
                    if (!seen.Add(Key(next, nextTurn, waited, boxes))) continue;
                    queue.Enqueue(new Node { cell = next, turn = nextTurn, first = first, waited = waited, boxes = boxes });
                }
            }
            return board.UndoCount > 0 ? 'Z' : 'R';
        }

        /// <summary>
        /// Extends Key with facing, each column serialized as JSON and one 0/1 per door, so states
        /// that differ in any of these stay distinct.
        /// </summary>
        public static string ColumnKey(UmbraBoard b)
        {
            string key = Key(b.Player, b.Turns % 8, b.HasWaited, b.Boxes) + ":" + b.Facing;
            foreach (UmbraToppleColumn c in b.ToppleColumns) key += "|" + JsonUtility.ToJson(c);
            foreach (bool open in b.DoorsOpen) key += open ? "1" : "0";
            return key;
        }

        struct ColumnNode { public UmbraBoard state; public char first; }

        private static char NextDynamic(UmbraLevel level, UmbraBoard board)
        {
            var queue = new Queue<ColumnNode>();
            var seen = new HashSet<string>();
            queue.Enqueue(new ColumnNode { state = board.CopyForHint() });
            seen.Add(ColumnKey(board));
            // The cap of 10000 seen states bounds the search; hitting it falls through to the
            // undo/restart answer.
            while (queue.Count > 0 && seen.Count < 10000)
            {
                ColumnNode node = queue.Dequeue();
                for (int i = 0; i < Directions.Length; i++)
                {
                    if (i == 4 && level.disableWait) continue;
                    UmbraBoard copy = node.state.CopyForHint();
                    var result = i == 4 ? copy.Wait() : copy.Move(Directions[i]);
                    if (result == UmbraBoard.Result.Blocked || copy.Dead) continue;
                    char first = node.first == 0 ? Actions[i] : node.first;
                    if (copy.Won)
                    {
                        // A win is skipped while columns exist and all still stand, so a hinted
                        // path must topple at least one column.
                        if (copy.ToppleColumns.Count > 0 && !copy.ToppleColumns.Exists(c => !c.Standing)) continue;
                        if (!level.teachWaiting || copy.HasWaited) return first;
                        continue;
                    }
                    if (seen.Add(ColumnKey(copy))) queue.Enqueue(new ColumnNode { state = copy, first = first });
                }
            }
            return board.UndoCount > 0 ? 'Z' : 'R';
        }

        public static string Text(char key)
        {
            switch (key)
            {
                case 'A': return "Влево";
                case 'D': return "Вправо";
                case 'W': return "Вверх";
                case 'S': return "Вниз";
                case ' ': return "Подожди";
                case 'Z': return "Отмени ход";
                case 'R': return "Начни заново";
                // Any other key, including '\0' from a won board, gives an empty label.
                default: return "";
            }
        }

        struct Node
        {
            public Vector2Int cell;
            public int turn;
            public char first;
            public bool waited;
            public List<Vector2Int> boxes;
        }
    }
}
