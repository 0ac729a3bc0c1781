/*
 * Holds one grid level as an asset: its size, start and exit cells, facing, tutorial flags, and
 * lists of cells for boxes, columns, ruins, holes, a solar panel and doors, plus optional
 * dialogue. ResolveRuinModels moves cells from the old pillar list into ruins and gives each ruin
 * a model variant. HasFloor treats a cell as floor when it is inside the grid, not a hole and not
 * a ruin. ValidateLevel applies its rules in a fixed order and returns the message of the first
 * rule that fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Umbra
{
    /// <summary>
    /// One grid level. Authored through the UMBRA/Level asset menu; stored as
    /// an asset so it serializes like any other Unity data.
    /// </summary>
    [CreateAssetMenu(menuName = "UMBRA/Level")]
    public sealed class UmbraLevel : ScriptableObject
    {
        /// <summary>
        /// Variant packs height and one of two models as (height − 1) × 2 + model, so valid values
        /// are 0–5.
        /// </summary>
        [Serializable]
        public class RuinPlacement
        {
            public Vector2Int cell;
            [Range(1, 3)] public int height;
            [HideInInspector] public int variant;
            [HideInInspector] public bool modelChosen;
            /// <summary>
            /// A nonzero height wins; otherwise height comes from variant. For example, height 0
            /// with variant 5 gives Height 3.
            /// </summary>
            public int Height => height != 0 ? height : variant / 2 + 1;
            /// <summary>
            /// Combines Height with the model bit of the stored variant. For example, Height 2 with
            /// variant 5 gives 2 + 1 = 3.
            /// </summary>
            public int Variant => (Height - 1) * 2 + (variant % 2);
        }

        [Serializable]
        public class DialogueLine
        {
            [TextArea] public string text;
            public bool unlimited;
            [Min(1)] public int shows = 1;
        }

        /// <summary>
        /// Range limits only the inspector, so ValidateLevel checks these bounds again.
        /// </summary>
        [Range(3, 24)] public int width = 8, depth = 5;
        public Vector2Int start = new Vector2Int(1, 2);
        public Vector2Int exit = new Vector2Int(3, 2);
        public Vector2Int facing = Vector2Int.down;
        [Tooltip("Visual arrow direction only; does not affect the exit cell or gameplay.")]
        public Vector2Int exitSignDirection = Vector2Int.right;
        public bool overrideExitSignDirection;
        [Tooltip("Disable waiting on this tutorial level.")]
        public bool disableWait;
        public bool showSunClockHint;
        public bool showNextActionHint;
        public bool teachWaiting;
        public bool teachCamera;
        public List<Vector2Int> tutorialPath = new List<Vector2Int>();
        [Tooltip("Keep the first instruction visible instead of cycling dialogue.")]
        public bool pinTutorialDialogue;
        [Range(0, 3)] public int sunPhase;

        public List<Vector2Int> boxes = new List<Vector2Int> { new Vector2Int(2, 2) };
        public List<Vector2Int> shortBoxes = new List<Vector2Int>();
        public List<Vector2Int> tallBoxes = new List<Vector2Int>();
        public List<Vector2Int> columns2 = new List<Vector2Int>();
        public List<Vector2Int> columns3 = new List<Vector2Int>();
        /// <summary>
        /// An old form of ruin; ResolveRuinModels converts each entry into a height-3 ruin.
        /// </summary>
        public List<Vector2Int> pillars = new List<Vector2Int> { new Vector2Int(3, 4) };
        public List<RuinPlacement> ruins = new List<RuinPlacement>();
        public List<Vector2Int> holes = new List<Vector2Int>();
        public bool hasSolarPanel;
        public Vector2Int solarPanel;
        public List<Vector2Int> sunOpensDoors = new List<Vector2Int>();
        public List<Vector2Int> sunClosesDoors = new List<Vector2Int>();

        [HideInInspector] public bool useCustomDialogue;
        [HideInInspector] public List<DialogueLine> dialogue = new List<DialogueLine>();

        /// <summary>Turns old pillars into ruins and picks a model for each ruin. A ruin whose size is unchanged keeps its current model; it is not rerolled on every call.</summary>
        public bool ResolveRuinModels()
        {
            bool changed = false;
            // The generator is unseeded, so model picks can differ from one run to the next.
            var random = new System.Random();
            // Clearing pillars afterwards keeps a later call from adding the same ruins twice.
            foreach (var cell in pillars) { ruins.Add(new RuinPlacement { cell = cell, height = 3 }); changed = true; }
            pillars.Clear();
            foreach (var placement in ruins)
            {
                if (placement == null) continue;
                int height = placement.Height;
                // A new model is picked only when none has been chosen yet or the stored variant's
                // height no longer matches Height. For example, after height is edited from 1 to 3
                // with variant 1, variant / 2 + 1 = 1 ≠ 3, so a variant of 4 or 5 is picked.
                if (!placement.modelChosen || placement.variant / 2 + 1 != height)
                {
                    placement.height = height;
                    placement.variant = (height - 1) * 2 + random.Next(2);
                    placement.modelChosen = true; changed = true;
                }
            }
            return changed;
        }

        public static DialogueLine[] DefaultDialogue() => new DialogueLine[0];

        public bool InBounds(Vector2Int p) => p.x >= 0 && p.x < width && p.y >= 0 && p.y < depth;
        /// <summary>
        /// Pillars count as ruins too, so cells not yet converted still block the floor.
        /// </summary>
        public bool HasRuin(Vector2Int p) => pillars.Contains(p) || ruins.Exists(r => r != null && r.cell == p);
        public bool HasFloor(Vector2Int p) => InBounds(p) && !holes.Contains(p) && !HasRuin(p);

        /// <summary>Null when valid; otherwise the reason shown in the editor.</summary>
        public string ValidateLevel()
        {
            // The first rule that fails decides the message.
            if (width < 3 || width > 24 || depth < 3 || depth > 24) return "Размер должен быть от 3 до 24.";
            if (sunPhase < 0 || sunPhase > 3) return "Начальная фаза Солнца должна быть от 0 до 3.";
            if (!HasFloor(start) || !HasFloor(exit)) return "Робот и выход должны стоять на клетках.";
            if (start == exit) return "Робот и выход должны быть на разных клетках.";
            if (Mathf.Abs(facing.x) + Mathf.Abs(facing.y) != 1)
                return "Выберите направление робота вдоль сетки.";
            // Add returns false for a cell that is already taken, so overlaps are caught across
            // every object type, including the start and exit cells.
            var occupied = new HashSet<Vector2Int> { start, exit };
            if ((sunOpensDoors.Count > 0 || sunClosesDoors.Count > 0) && !hasSolarPanel)
                return "Для дверей нужна одна солнечная батарея.";
            if (hasSolarPanel && (!HasFloor(solarPanel) || !occupied.Add(solarPanel)))
                return "Батарее нужна отдельная клетка пола.";
            foreach (var list in new[] { sunOpensDoors, sunClosesDoors })
                foreach (var door in list)
                    if (!HasFloor(door) || !occupied.Add(door))
                        return "Дверям нужны отдельные клетки пола.";
            foreach (var box in boxes) if (!HasFloor(box) || !occupied.Add(box)) return "Коробки пересекаются с другими объектами или стоят вне пола.";
            foreach (var list in new[] { shortBoxes, tallBoxes })
                foreach (var box in list) if (!HasFloor(box) || !occupied.Add(box)) return "Коробки пересекаются с другими объектами или стоят вне пола.";
            // Pillars and ruins need only bounds, not floor, because HasFloor is false on their
            // own cells.
            foreach (var p in pillars) if (!InBounds(p) || !occupied.Add(p)) return "Колонны пересекаются с другими объектами или стоят вне пола.";
            foreach (var placement in ruins)
            {
                // The ruin must have a variant from 0 to 5, a Height from 1 to 3, and a free cell
                // inside the grid.
                if (placement == null || placement.variant < 0 || placement.variant >= 6
                    || placement.Height < 1 || placement.Height > 3 || !InBounds(placement.cell) || !occupied.Add(placement.cell))
                    return "Руинам нужны отдельные клетки в границах уровня и высота от 1 до 3.";
            }
            foreach (var list in new[] { columns2, columns3 })
                foreach (var column in list) if (!HasFloor(column) || !occupied.Add(column)) return "Опрокидываемой колонне нужна свободная клетка.";
            return null;
        }
    }
}
