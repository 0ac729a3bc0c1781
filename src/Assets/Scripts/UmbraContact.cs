/*
 * Finds the turn at which a toppling column's shaft first overlaps another shape, treating every
 * BoxCollider as an oriented box. FirstAngle turns the shaft's boxes about the pivot edge from
 * Pivot a degree at a time, then halves the gap between the last clear angle and the first
 * overlapping one. Boxes expresses each collider in its prefab root's frame and then moves it to
 * the given position and rotation, so the shaft and an obstacle can be compared in one space.
 * Overlap is a separating-axis test, and Position uses the same pivot to place a fallen column's
 * root for a given rotation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Umbra {
    /// <summary>Where a toppling column's shaft, turned about the bottom edge on the side it falls to, first meets a shape.</summary>
    public static class UmbraContact {
        private struct Box { public Vector3 center, half; public Vector3[] axes; }
        /// <summary>
        /// A standing column stays at its grid cell; any other column has its root swung about the
        /// pivot by the rotation, using the colliders of the prefab that the kit picks for the
        /// column's length.
        /// </summary>
        public static Vector3 Position(UmbraToppleColumn column, Quaternion rotation) {
            Vector3 root = new Vector3(column.origin.x, 0, column.origin.y);
            if (column.Standing) return root;
            Vector3 pivot = Pivot(column, Resources.Load<UmbraKit>("UmbraKit").ColumnPrefab(column.length).GetComponentsInChildren<BoxCollider>());
            return pivot + rotation * (root - pivot);
        }
        public static float FirstAngle(UmbraToppleColumn column, BoxCollider[] shaft, BoxCollider[] obstacle, Vector3 position, Quaternion rotation, float limit, float startAngle) {
            // The turn axis is horizontal and at right angles to the fall direction, so turning
            // about it tips the shaft over toward that direction.
            Vector3 axis = Vector3.Cross(Vector3.up, new Vector3(column.direction.x, 0, column.direction.y));
            Vector3 root = new Vector3(column.origin.x, 0, column.origin.y), pivot = Pivot(column, shaft);
            List<Box> others = Boxes(obstacle, position, rotation);
            bool Touches(float angle) {
                Quaternion turn = Quaternion.AngleAxis(angle, axis);
                foreach (Box s in Boxes(shaft, pivot + turn * (root - pivot), turn)) foreach (Box o in others) if (Overlap(s, o)) return true;
                return false;
            }
            // Step a degree at a time, then close in on the first touch.
            float clear = startAngle;
            // The angle goes up by one degree per step and is clamped to limit, so the last step
            // lands exactly on limit.
            for (float angle = startAngle; ; angle = Mathf.Min(angle + 1, limit)) {
                if (Touches(angle)) {
                    // Overlapping already at the start angle returns at once, because there is no
                    // clear angle to search back from.
                    if (angle == startAngle) return angle;
                    // Twenty halvings keep clear free of overlap and angle overlapping, shrinking
                    // the one-degree gap to about a millionth of a degree; the overlapping end is
                    // returned.
                    for (int i = 0; i < 20; i++) { float mid = (clear + angle) / 2; if (Touches(mid)) angle = mid; else clear = mid; }
                    return angle;
                }
                // No overlap up to and including limit gives infinity, which callers can read as
                // never touching.
                if (angle >= limit) return float.PositiveInfinity;
                clear = angle;
            }
        }
        /// <summary>
        /// The pivot is the origin moved along the fall direction by the farthest reach of the
        /// shaft's boxes along it. For example, one box centred on the origin with a half size of
        /// 0.5 along that direction gives a reach of 0.5. Because reach starts at 0, the pivot
        /// never falls behind the origin.
        /// </summary>
        private static Vector3 Pivot(UmbraToppleColumn column, BoxCollider[] shaft) {
            Vector3 d = new Vector3(column.direction.x, 0, column.direction.y);
            float reach = 0;
            foreach (Box b in Boxes(shaft, Vector3.zero, Quaternion.identity)) reach = Mathf.Max(reach, Vector3.Dot(b.center, d) + Extent(b, d));
            return new Vector3(column.origin.x, 0, column.origin.y) + d * reach;
        }
        // Each collider's box under its prefab's root, placed at position with rotation.
        private static List<Box> Boxes(BoxCollider[] colliders, Vector3 position, Quaternion rotation) {
            List<Box> boxes = new List<Box>();
            foreach (BoxCollider c in colliders) {
                Transform t = c.transform, root = t.root;
                // The collider's rotation is taken relative to its root and then turned by the
                // requested rotation.
                Quaternion turn = rotation * Quaternion.Inverse(root.rotation) * t.rotation;
                Vector3 scale = t.lossyScale, rootScale = root.lossyScale;
                // The collider size is scaled by its lossy scale divided by the root's, so a
                // scaled root does not count twice once the box is placed in root space.
                Vector3 size = Vector3.Scale(c.size, new Vector3(scale.x / rootScale.x, scale.y / rootScale.y, scale.z / rootScale.z));
                // The collider's centre goes to world space, then into the root's local space, and
                // is then rotated and offset into the requested placement.
                boxes.Add(new Box { center = position + rotation * root.InverseTransformPoint(t.TransformPoint(c.center)), half = size / 2,
                    axes = new[] { turn * Vector3.right, turn * Vector3.up, turn * Vector3.forward } });
            }
            return boxes;
        }
        private static float Extent(Box b, Vector3 axis) {
            // This is the half length of the box's shadow on the axis: each half size is weighted
            // by how far its box axis leans toward the axis.
            return Mathf.Abs(Vector3.Dot(b.axes[0], axis) * b.half.x) + Mathf.Abs(Vector3.Dot(b.axes[1], axis) * b.half.y) + Mathf.Abs(Vector3.Dot(b.axes[2], axis) * b.half.z);
        }
        // Separating axes: two boxes overlap unless one of their 15 axes parts them; merely touching faces do not count.
        private static bool Overlap(Box a, Box b) {
            List<Vector3> axes = new List<Vector3>(a.axes); axes.AddRange(b.axes);
            // Cross products of nearly parallel edge axes have almost no length and are skipped,
            // since normalising them would give a meaningless direction.
            foreach (Vector3 u in a.axes) foreach (Vector3 v in b.axes) { Vector3 cross = Vector3.Cross(u, v); if (cross.sqrMagnitude > 1e-6f) axes.Add(cross.normalized); }
            // The 1e-4 margin treats boxes that meet or overlap by less than that as parted, which
            // is why faces that only touch do not count.
            foreach (Vector3 axis in axes) if (Mathf.Abs(Vector3.Dot(b.center - a.center, axis)) >= Extent(a, axis) + Extent(b, axis) - 1e-4f) return false;
            return true;
        }
    }
}
