/*
 * Models a turn-based grid puzzle: the robot's cell and facing, pushable boxes, toppling columns,
 * sun-driven doors and a sun phase that advances every two turns. Move, Wait, box pushes and
 * topples each build candidate box and column lists and funnel through CommitTurn. CommitTurn
 * settles leaning columns, tests for crushing, snapshots the old state for Undo, then advances
 * turn and phase, refreshes doors and decides death, win or a plain move. Shadows are cast by
 * boxes, pillars and columns opposite the current sun direction. Column falls are resolved by
 * collider contact angles from UmbraKit prefabs, recursing into any standing column a falling
 * shaft strikes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Umbra {
    public sealed class UmbraBoard {
        /// <summary>
        /// Board size used only when no level is given; Columns, Rows and Inside otherwise read the
        /// level.
        /// </summary>
        public const int Width = 8, Depth = 5;
        public static readonly Vector2Int Start = new Vector2Int(1, 2), Exit = new Vector2Int(3, 2), InitialBox = new Vector2Int(2, 2), Pillar = new Vector2Int(3, 4);
        /// <summary>
        /// Indexed by Phase 0..3, and only x and z are used as a grid step, e.g. phase 0 gives sun
        /// (1,0); shadows extend from an obstacle against this step.
        /// </summary>
        public static readonly Vector3[] SunDirections = { new Vector3(1,1,0), new Vector3(0,1,1), new Vector3(-1,1,0), new Vector3(0,1,-1) };
        /// <summary>
        /// Filled once in the constructor and not rebuilt by Reset.
        /// </summary>
        public readonly List<Vector2Int> Pillars;
        private readonly UmbraLevel level;
        private readonly UmbraKit kit;
        public Vector2Int Player { get; private set; }
        public Vector2Int Facing { get; private set; }
        /// <summary>
        /// First box, or an off-board sentinel at (-100,-100) when there are no boxes.
        /// </summary>
        public Vector2Int Box { get { return Boxes.Count > 0 ? Boxes[0] : new Vector2Int(-100, -100); } }
        /// <summary>
        /// Order is level boxes, then short boxes, then tall boxes, because BoxHeight derives a
        /// height from the index.
        /// </summary>
        public List<Vector2Int> Boxes { get; private set; }
        public List<UmbraToppleColumn> ToppleColumns { get; private set; }
        public bool[] DoorsOpen { get; private set; }
        public bool PanelPowered { get; private set; }
        /// <summary>
        /// DoorCells lists sun-opening doors first, so any index below that count belongs to that
        /// group.
        /// </summary>
        public bool DoorOpensInSun(int index) { return index < level.sunOpensDoors.Count; }
        /// <summary>
        /// A cell that is not a door cell is never closed.
        /// </summary>
        public bool DoorClosed(Vector2Int cell) { int i = DoorCells.IndexOf(cell); return i >= 0 && !DoorsOpen[i]; }
        /// <summary>
        /// A door is open when the panel's powered state matches its group, so a sun-opening door
        /// opens while powered and a sun-closing door opens while unpowered; a box or column
        /// occupying the door cell holds it open either way.
        /// </summary>
        private void UpdateDoors() {
            PanelPowered = level != null && level.hasSolarPanel && !Shaded(level.solarPanel);
            for (int i = 0; i < DoorCells.Count; i++) {
                bool occupied = Boxes.Contains(DoorCells[i]) || ToppleColumns.Exists(c => c.Occupies(DoorCells[i]));
                DoorsOpen[i] = (PanelPowered == DoorOpensInSun(i)) || occupied;
            }
        }
        public int Columns { get { return level != null ? level.width : Width; } }
        public int Rows { get { return level != null ? level.depth : Depth; } }
        public int Phase { get; private set; }
        /// <summary>
        /// Turns 0-1 give phase 0, turns 2-3 give phase 1, and turn 8 wraps back to 0.
        /// </summary>
        public static int PhaseAtTurn(int turn) { return (turn / 2) % 4; }
        public int Turns { get; private set; }
        /// <summary>
        /// Counts down 2, 1: at Turns 3 the result is 2 - 1 = 1.
        /// </summary>
        public int TurnsUntilSunChange { get { return 2 - Turns % 2; } }
        public bool Won { get; private set; }
        public bool Dead { get; private set; }
        public int UndoCount { get { return history.Count; } }
        public bool HasWaited { get; private set; }
        public readonly List<Vector2Int> DoorCells = new List<Vector2Int>();
        private readonly Stack<State> history = new Stack<State>();
        
        public enum Result { Blocked, Moved, Won, Overheated, Crushed }
        /// <summary>
        /// The undo snapshot; boxes are copied on push, while the column list is stored by
        /// reference.
        /// </summary>
        private struct State { public Vector2Int player, facing; public List<Vector2Int> boxes; public List<UmbraToppleColumn> columns; public int phase, turns; public bool won, waited; }
        /// <summary>
        /// Both arguments are optional: without a level the constants define the board, and without
        /// a kit, column falls load UmbraKit from Resources.
        /// </summary>
        public UmbraBoard(UmbraLevel definition = null, UmbraKit prefabKit=null) {
            kit = prefabKit;
            // Ruin cells join Pillars, so they block movement and cast shadows as pillars do.
            level = definition; Pillars = level == null ? new List<Vector2Int> { Pillar } : new List<Vector2Int>(level.pillars);
            if (level != null) foreach (UmbraLevel.RuinPlacement ruins in level.ruins) if(ruins != null) Pillars.Add(ruins.cell);
            Reset();
        }
        /// <summary>
        /// Rebuilds the start state and clears undo history; Boxes, ToppleColumns and DoorCells
        /// must all exist before UpdateDoors reads them.
        /// </summary>
        public void Reset() {
            Player = level != null ? level.start : Start;
            Facing = level != null ? level.facing : Vector2Int.down;
            Boxes = level != null ? new List<Vector2Int>(level.boxes) : new List<Vector2Int> { InitialBox };
            Phase = level != null ? level.sunPhase : 0; Turns = 0;
            Won = false; Dead = false; history.Clear(); HasWaited = false;
            // Appended after the regular boxes so that BoxHeight's index ranges line up.
            if (level != null) { Boxes.AddRange(level.shortBoxes); Boxes.AddRange(level.tallBoxes); }
            ToppleColumns = new List<UmbraToppleColumn>();
            if (level != null) {
                foreach (Vector2Int origin in level.columns2) ToppleColumns.Add(new UmbraToppleColumn { origin = origin, length = 2 });
                foreach (Vector2Int origin in level.columns3) ToppleColumns.Add(new UmbraToppleColumn { origin = origin, length = 3 });
            }
            DoorCells.Clear();
            // Sun-opening doors must come first for DoorOpensInSun's index test.
            if (level != null) { DoorCells.AddRange(level.sunOpensDoors); DoorCells.AddRange(level.sunClosesDoors); }
            DoorsOpen = new bool[DoorCells.Count];
            UpdateDoors();
        }
        /// <summary>
        /// The variant of the ruin placed on the cell, clamped to 0..5; any other pillar reports 4.
        /// </summary>
        public int PillarVariant(Vector2Int cell) {
            if (level != null)
                foreach (UmbraLevel.RuinPlacement ruins in level.ruins)
                    if (ruins != null && ruins.cell == cell) return Mathf.Clamp(ruins.Variant, 0, 5);
            return 4;
        }
        /// <summary>
        /// Variants 0-1 give height 1, 2-3 give 2 and 4-5 give 3, so a plain pillar (variant 4) is
        /// 3 tall.
        /// </summary>
        public int PillarHeight(Vector2Int cell) { return PillarVariant(cell) / 2 + 1; }
        /// <summary>
        /// With 2 boxes, 1 short and 1 tall: indices 0 and 1 give 2, index 2 gives 1, and index 3
        /// gives 3.
        /// </summary>
        public int BoxHeight(int index) {
            if (level == null || index < level.boxes.Count) return 2;
            if (index >= level.boxes.Count + level.shortBoxes.Count) return 3;
            return 1;
        }
        /// <summary>
        /// With a level, the level's floor decides walkability; without one, the bounds and the
        /// pillar list decide it.
        /// </summary>
        public bool Inside(Vector2Int p) { return level != null ? level.HasFloor(p) : p.x >= 0 && p.x < Width && p.y >= 0 && p.y < Depth && !Pillars.Contains(p); }
        public bool Shaded(Vector2Int cell) { return Shaded(cell, Boxes, Phase); }
        public bool Shaded(Vector2Int cell, Vector2Int box, int phase) { return Shaded(cell, new List<Vector2Int> { box }, phase); }
        /// <summary>
        /// Box heights are looked up by position in the passed list, so it must follow Boxes order;
        /// the single-box overload uses the height at index 0.
        /// </summary>
        public bool Shaded(Vector2Int cell, IList<Vector2Int> boxes, int phase) {
            Vector2Int sun = new Vector2Int((int)SunDirections[phase].x, (int)SunDirections[phase].z);
            for (int i = 0; i < boxes.Count; i++) if (InShadow(cell, boxes[i], sun, BoxHeight(i))) return true;
            foreach (Vector2Int pillar in Pillars) if (InShadow(cell, pillar, sun, PillarHeight(pillar))) return true;
            foreach (UmbraToppleColumn column in ToppleColumns) if (column.Shades(cell, sun)) return true;
            return false;
        }
        /// <summary>
        /// The obstacle cell and up to length cells against the sun are shaded, e.g. a height-3
        /// pillar at (3,4) with sun (1,0) shades (3,4) through (0,4).
        /// </summary>
        private static bool InShadow(Vector2Int cell, Vector2Int obstacle, Vector2Int sun, int length) {
            for (int step = 0; step <= length; step++) if (cell == obstacle - sun * step) return true;
            return false;
        }
        /// <summary>
        /// The constructor Resets first, then the initializer overwrites the live state; the copy's
        /// history stays empty.
        /// </summary>
        internal UmbraBoard CopyForHint() {
            return new UmbraBoard(level, kit) { Player=Player, Facing=Facing, Phase = Phase, Turns = Turns, Won = Won, Dead = Dead, HasWaited = HasWaited, Boxes = new List<Vector2Int>(Boxes), ToppleColumns = new List<UmbraToppleColumn>(ToppleColumns), DoorsOpen = (bool[])DoorsOpen.Clone(), PanelPowered = PanelPowered };
        }
        /// <summary>
        /// Trials the move on a copy, so this board's state and history are untouched.
        /// </summary>
        public bool CanMove(Vector2Int direction) { return !Dead && !Won && CopyForHint().Move(direction) != Result.Blocked; }
        public Result Move(Vector2Int direction) {
            // Only single orthogonal steps are accepted.
            if (Dead || Won || Mathf.Abs(direction.x) + Mathf.Abs(direction.y) != 1) return Result.Blocked;
            Vector2Int target = Player + direction;
            if (!Inside(target) || Pillars.Contains(target) || DoorClosed(target)) return Result.Blocked;
            // Walking into a standing column's base topples it in the step direction while the
            // robot stays in place.
            int standing = ToppleColumns.FindIndex(column => column.Standing && column.origin == target);
            if (standing >= 0) return Topple(standing, direction);
            // Walking into a slightly tilted column's origin along its fall direction pushes the
            // boxes at its support cell instead.
            int pushed = ToppleColumns.FindIndex(c => c.SlightTilt && !c.fellIntoVoid && c.origin == target && c.direction == direction);
            if (pushed >= 0) return PushThroughLeaningColumn(pushed, direction);
            // Column cells block, except that the support cell of a leaning column may be entered
            // when a box sits there, so that box is pushed.
            if (ToppleColumns.Exists(c => c.BlocksRobot(target) && (!c.Leaning || c.SupportCell != target || !Boxes.Contains(target)))) return Result.Blocked;
            List<Vector2Int> nextBoxes = new List<Vector2Int>(Boxes);
            // Pushing a box carries its whole line;
            // only the cell just past the last one has to be open.
            List<int> moving = new List<int>();
            Vector2Int cell = target;
            // E.g. robot at (1,2) stepping right with boxes at (2,2) and (3,2): both move, and
            // cell ends at (4,2), the cell that must be free.
            while (nextBoxes.Contains(cell)) { moving.Add(nextBoxes.IndexOf(cell)); cell += direction; }
            // A standing column just past the line is toppled instead of moving the boxes.
            if (moving.Count > 0) { int standingColumn = ToppleColumns.FindIndex(c => c.Standing && c.origin == cell); if (standingColumn >= 0) return Topple(standingColumn, direction); }
            // Checked only when boxes move, since the robot's own target passed the earlier tests.
            if (moving.Count > 0 && (!Inside(cell) || Pillars.Contains(cell) || DoorClosed(cell) || ToppleColumns.Exists(c => c.Occupies(cell)))) return Result.Blocked;
            foreach (int i in moving) nextBoxes[i] += direction;
            return CommitTurn(target, nextBoxes);
        }
        /// <summary>
        /// Still advances the turn and the sun, so the robot must remain shaded after waiting.
        /// </summary>
        public Result Wait() {
            if (Dead || Won) return Result.Blocked;
            return CommitTurn(Player, new List<Vector2Int>(Boxes), null, null, true);
        }
        /// <summary>
        /// Shifts the box line starting at the support cell one step; the robot stays but turns to
        /// face the direction, and it is blocked when no box is there.
        /// </summary>
        private Result PushThroughLeaningColumn(int index, Vector2Int direction) {
            Vector2Int check = ToppleColumns[index].SupportCell;
            List<int> moving = new List<int>();
            while (Boxes.Contains(check)) { moving.Add(Boxes.IndexOf(check)); check += direction; }
            if (moving.Count == 0 || !Inside(check) || Pillars.Contains(check) || DoorClosed(check)) return Result.Blocked;
            int column = ToppleColumns.FindIndex(c => c.Standing && c.origin == check); if (column >= 0) return Topple(column, direction);
            if (ToppleColumns.Exists(c => c.Occupies(check))) return Result.Blocked;
            List<Vector2Int> nextBoxes = new List<Vector2Int>(Boxes); foreach (int i in moving) nextBoxes[i] += direction;
            return CommitTurn(Player, nextBoxes, null, direction, false);
        }
        /// <summary>
        /// Works on a copy so a refused topple leaves ToppleColumns unchanged.
        /// </summary>
        private Result Topple(int index, Vector2Int direction) {
            List<UmbraToppleColumn> next = new List<UmbraToppleColumn>(ToppleColumns);
            if (!TryTopple(next, index, direction, 0)) return Result.Blocked;
            return CommitTurn(Player, Boxes, next, direction);
        }
        /// <summary>
        /// Fails for a non-standing column, or when any column that was standing before and is not
        /// in next would pass over a closed door; for leaning shafts only steps up to the support
        /// count.
        /// </summary>
        private bool TryTopple(List<UmbraToppleColumn> next, int index, Vector2Int direction, int order) {
            UmbraToppleColumn column = next[index];
            if (!column.Standing) return false;
            column.direction = direction;
            column.chainOrder = order;
            ResolveFall(next, index, column, Boxes, 0);
            for (int i = 0; i < next.Count; i++) {
                if (!ToppleColumns[i].Standing || next[i].Standing) continue;
                UmbraToppleColumn fallen = next[i];
                int end = fallen.Leaning ? Mathf.Min(fallen.supportStep, fallen.length - 1) : fallen.length - 1;
                for (int step = 1; step <= end; step++) if (DoorClosed(fallen.origin + fallen.direction * step)) return false;
            }
            return true;
        }
        /// <summary>
        /// Best.earliest starts at 90 and is kept when nothing is hit.
        /// </summary>
        private struct Fall { public UmbraToppleColumn column; public BoxCollider[] shaft; public float startAngle; }
        private struct Best { public float earliest; public int support, height, hitColumn; }
        /// <summary>
        /// Finds the smallest angle from startAngle at which the falling shaft meets a box, pillar
        /// or column under it; a struck standing column is knocked over in the same direction with
        /// chainOrder + 1, then the search repeats against the new layout.
        /// </summary>
        private void ResolveFall(List<UmbraToppleColumn> next, int index, UmbraToppleColumn column, List<Vector2Int> boxes, float startAngle) {
            Fall fall = new Fall { column = column, startAngle = startAngle };
            Vector2Int d = fall.column.direction;
            // Cleared so a fall that meets nothing ends with supportStep 0.
            fall.column.supportStep = fall.column.supportHeight = 0; fall.column.contactAngle = 0; fall.column.restsOnFallenColumn = false;
            UmbraKit k = kit != null ? kit : Resources.Load<UmbraKit>("UmbraKit");
            fall.shaft = k.ColumnPrefab(fall.column.length).GetComponentsInChildren<BoxCollider>();
            Best best;
            while (true) {
                best = new Best { earliest = 90, support = 0, height = 0, hitColumn = -1 };
                // Step 0 is the base, so only cells 1..length-1 under the shaft are tested.
                for (int step = 1; step < fall.column.length; step++) {
                    Vector2Int obstacleCell = fall.column.origin + d * step;
                    Vector3 position = new Vector3(obstacleCell.x, 0, obstacleCell.y);
                    int box = boxes.IndexOf(obstacleCell);
                    if (box >= 0) Consider(k.BoxPrefab(BoxHeight(box)), position, Quaternion.identity, step, BoxHeight(box));
                    if (Pillars.Contains(obstacleCell)) Consider(k.RuinPrefab(PillarVariant(obstacleCell)), position, Quaternion.identity, step, PillarHeight(obstacleCell));
                }
                for (int other = 0; other < next.Count; other++) {
                    UmbraToppleColumn obstacle = next[other];
                    if (other == index || obstacle.fellIntoVoid) continue;
                    Vector2Int delta = obstacle.origin - fall.column.origin;
                    // Cull before the collider test: columns of lengths 2 and 3 further than 6
                    // cells apart are skipped.
                    if (delta.sqrMagnitude > (fall.column.length + obstacle.length + 1) * (fall.column.length + obstacle.length + 1)) continue;
                    // Distance of the other column's origin along the fall direction, negative if
                    // behind.
                    int along = (int)Vector2.Dot(delta, d);
                    // A standing neighbour only counts when it stands in line under this shaft, a fallen one always can
                    if (obstacle.Standing && (along <= 0 || along >= fall.column.length || delta != d * along)) continue;
                    Quaternion shaftRotation = obstacle.Rotation();
                    // Along is clamped to 1..length so fallen columns beside or behind still
                    // record a step.
                    Consider(k.ColumnPrefab(obstacle.length), UmbraContact.Position(obstacle, shaftRotation), shaftRotation, Mathf.Clamp(along, 1, fall.column.length), obstacle.length, other);
                }
                // Ends when nothing is hit, or when the first hit is a box, pillar or fallen
                // column.
                if (best.support == 0) break;
                if (best.hitColumn < 0 || !next[best.hitColumn].Standing) break;
                UmbraToppleColumn fallen = next[best.hitColumn]; fallen.direction = d; fallen.chainOrder = fall.column.chainOrder + 1;
                ResolveFall(next, best.hitColumn, fallen, boxes, 0); // the neighbour falls on, so look for the next obstacle
                
                // Keeps this obstacle only if its first contact angle beats the best so far,
                // passing best.earliest to FirstAngle as the limit.
                void Consider(GameObject prefab, Vector3 position, Quaternion rotation, int step, int height, int other = -1) {
                    float angle = UmbraContact.FirstAngle(fall.column, fall.shaft, prefab.GetComponentsInChildren<BoxCollider>(), position, rotation, best.earliest, fall.startAngle);
                    if (angle >= best.earliest) return;
                    best.earliest = angle; best.support = step; best.height = height; best.hitColumn = other;
                }
            }
            if (best.support != 0) {
                // restsOnFallenColumn is true only when the hit column is not standing.
                fall.column.contactAngle = best.earliest; fall.column.supportStep = best.support; fall.column.supportHeight = best.height; fall.column.restsOnFallenColumn = best.hitColumn >= 0 && !next[best.hitColumn].Standing;
            }
            fall.column.fellIntoVoid = false;
            next[index] = fall.column;
        }
        // A leaning column whose support cell has been vacated falls on from
        // its current angle, and anything it then leaves is vacated in turn.
        private List<UmbraToppleColumn> SettleSupports(List<Vector2Int> boxes, List<UmbraToppleColumn> next) {
            HashSet<Vector2Int> vacated = new HashSet<Vector2Int>();
            void MarkChange(UmbraToppleColumn p) { for (int s = 0; s < p.length; s++) vacated.Add(p.Segment(s)); }
            // Compared index by index, so the new box list must keep Boxes' order and length.
            for (int i = 0; i < Boxes.Count; i++) if (Boxes[i] != boxes[i]) vacated.Add(Boxes[i]);
            if (next != null) for (int i = 0; i < next.Count; i++) if (ToppleColumns[i].Standing && !next[i].Standing) MarkChange(ToppleColumns[i]);
            for (int pass = 0; pass < ToppleColumns.Count && vacated.Count > 0; pass++) {
                HashSet<Vector2Int> changed = vacated;
                vacated = new HashSet<Vector2Int>();
                for (int i = 0; i < ToppleColumns.Count; i++) {
                    // Supports last only as long as they themselves remain standing on
                    // something, so each pass resolves one more link of a chain.
                    UmbraToppleColumn column = (next ?? ToppleColumns)[i];
                    if (!column.Leaning || !changed.Contains(column.SupportCell)) continue;
                    // Copied only on demand, so an undisturbed turn keeps the existing list.
                    if (next == null) next = new List<UmbraToppleColumn>(ToppleColumns);
                    ResolveFall(next, i, column, boxes, column.contactAngle);
                    // The 0.001 tolerance ignores float noise when deciding whether the column
                    // moved on.
                    if (!next[i].Leaning || next[i].contactAngle > column.contactAngle + 0.001f) MarkChange(column);
                }
            }
            return next;
        }
        /// <summary>
        /// For each column that was leaning and now falls further, treating one no longer leaning
        /// as 90, sweeps the robot's colliders at target between the old and new angles; any finite
        /// contact means crushed.
        /// </summary>
        private bool HitsRobot(List<UmbraToppleColumn> next, Vector2Int target, Vector2Int facing) {
            if (next == null) return false;
            for (int i = 0; i < next.Count; i++) {
                UmbraToppleColumn before = ToppleColumns[i], after = next[i];
                if (!before.Leaning) continue;
                float forwards = after.Leaning ? after.contactAngle : 90;
                if (forwards <= before.contactAngle + 0.001f) continue;
                UmbraKit k = kit != null ? kit : Resources.Load<UmbraKit>("UmbraKit"); if (!float.IsPositiveInfinity(UmbraContact.FirstAngle(after, k.ColumnPrefab(after.length).GetComponentsInChildren<BoxCollider>(), k.robot.GetComponentsInChildren<BoxCollider>(), new Vector3(target.x, 0, target.y), Quaternion.LookRotation(new Vector3(-facing.x, 0, -facing.y)), forwards, before.contactAngle))) return true;
            }
            return false;
        }
        /// <summary>
        /// Every accepted action ends here; HitsRobot compares ToppleColumns with the new list, so
        /// it must run before the assignment below, and the snapshot is taken before any state
        /// changes.
        /// </summary>
        private Result CommitTurn(Vector2Int target, List<Vector2Int> nextBoxes, List<UmbraToppleColumn> nextColumns = null, Vector2Int? facing = null, bool waited = false) {
            nextColumns = SettleSupports(nextBoxes, nextColumns);
            // A move faces the step; otherwise the given facing is used, else the current one.
            Vector2Int resultFacing = target != Player ? target - Player : facing ?? Facing;
            bool crushed = HitsRobot(nextColumns, target, resultFacing);
            history.Push(new State { player = Player, boxes = new List<Vector2Int>(Boxes), columns = ToppleColumns, facing = Facing, phase = Phase, turns = Turns, won = Won, waited = HasWaited });
            HasWaited |= waited;
            if (nextColumns != null) ToppleColumns = nextColumns;
            if (facing.HasValue) Facing = facing.Value;
            if (target != Player) Facing = target - Player;
            // The level's start phase offsets the cycle: with sunPhase 3, turn 2 gives (1 + 3) % 4
            // = 0.
            Player = target; Boxes = nextBoxes; Turns++; Phase = (PhaseAtTurn(Turns) + (level != null ? level.sunPhase : 0)) % 4;
            UpdateDoors();
            // Crushing is tested before heat; a door closing on the robot's cell also kills it.
            if (crushed || DoorClosed(Player)) { Dead = true; return Result.Crushed; }
            if (!Shaded(Player)) { Dead = true; return Result.Overheated; }
            Won = Player == (level != null ? level.exit : Exit); return Won ? Result.Won : Result.Moved;
        }
        /// <summary>
        /// Refused while Dead, so a fatal turn cannot be undone; a winning one can. DoorsOpen is
        /// not stored, so it is recomputed.
        /// </summary>
        public bool Undo() {
            if (Dead || history.Count == 0) return false;
            State state = history.Pop();
            Player = state.player;
            Boxes = new List<Vector2Int>(state.boxes);
            ToppleColumns = state.columns;
            Facing = state.facing; Phase = state.phase; Turns = state.turns; Won = state.won; HasWaited = state.waited;
            UpdateDoors();
            return true;
        }
    }
}
