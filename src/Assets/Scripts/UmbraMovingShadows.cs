/*
 * Builds one dynamic ground mesh of the shadows cast by boxes, pillars and toppling columns, and
 * rebuilds it from scratch on every Draw. Initialize must run first, since it creates the mesh and
 * its renderer. Draw clears the three shared lists and passes every caster to Project. Project
 * extrudes a square footprint away from the sun, takes its convex hull and cuts it into per-cell
 * triangle fans; Draw then uploads the lists. Column shadows blend between an old and a new state
 * by a per-column progress value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Umbra
{
    public sealed class UmbraMovingShadows : MonoBehaviour
    {
        private readonly List<Vector3> vertices = new();
        private readonly List<Vector3> normals = new();
        private readonly List<int> triangles = new();
        private Mesh mesh;

        public void Initialize(Material material)
        {
            mesh = new Mesh { name = "Moving grid shadows" };
            mesh.MarkDynamic();
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = true;
        }

        /// <summary>
        /// previous[c] pairs with board.ToppleColumns[c] and columnProgress[c] by index, so both
        /// need at least previous.Count entries. Progress 0 draws the old state and 1 draws the new
        /// one.
        /// </summary>
        public void Draw(UmbraBoard board, IList<Transform> boxes, Vector3 sun, IList<UmbraToppleColumn> previous, float[] columnProgress)
        {
            vertices.Clear(); normals.Clear(); triangles.Clear();
            for (int i = 0; i < boxes.Count; i++)
            {
                Vector3 p = boxes[i].position;
                Project(board, new Vector2(p.x, p.z), board.BoxHeight(i), sun);
            }
            foreach (Vector2Int pillar in board.Pillars)
                Project(board, pillar, board.PillarHeight(pillar), sun);
            Vector2 direction = new(sun.x, sun.z);
            for (int c = 0; c < previous.Count; c++)
            {
                UmbraToppleColumn old = previous[c], now = board.ToppleColumns[c];
                float progress = columnProgress[c];
                // A column falling into the void fades out: old visible, new fallen and progress
                // 0.25 give 0.75, which shrinks the footprint to half-width 0.375.
                float visibility = Mathf.Lerp(old.fellIntoVoid ? 0 : 1, now.fellIntoVoid ? 0 : 1, progress);
                if (visibility <= 0.001f) continue;
                if (old.UprightShadow && now.UprightShadow)
                {
                    Project(board, now.origin, now.length, sun, 0.5f, 0.5f);
                    continue;
                }
                for (int s = 0; s < now.length; s++)
                {
                    Vector2 segment = Vector2.Lerp(old.Segment(s), now.Segment(s), progress);
                    float offset = Mathf.Lerp(old.ShadowOffset(s), now.ShadowOffset(s), progress);
                    float start = Mathf.Lerp(old.ShadowStart(s, direction), now.ShadowStart(s, direction), progress);
                    // Moving the footprint back by start / sun.y makes the prism begin where
                    // height start lands. With height offset − start, the shadow then covers the
                    // span from start to offset rather than from the ground.
                    segment -= direction * (start / Mathf.Max(0.1f, sun.y));
                    Project(board, segment, offset - start, sun, 0.5f * visibility, 0.5f * visibility);
                }
            }
            // Clearing first stops the old triangle indices from pointing past a shorter new
            // vertex list.
            mesh.Clear();
            mesh.SetVertices(vertices); mesh.SetNormals(normals); mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
        }
        private static float Cross(Vector2 a, Vector2 b, Vector2 c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

        private void Project(UmbraBoard board, Vector2 center, float height, Vector3 sun,
            float halfX = 0.5f, float halfZ = 0.5f)
        {
            // The top face lands height / sun.y away, opposite the sun's horizontal direction, and
            // the 0.1 floor keeps a low sun finite. Example: sun (1, 1, 0), height 1 and a caster
            // at (2, 3) give offset (−1, 0) and a hull over x 0.5–2.5, z 2.5–3.5.
            Vector2 offset = -new Vector2(sun.x, sun.z) * (height / Mathf.Max(0.1f, sun.y));
            var points = new List<Vector2>();
            for (int x = -1; x <= 1; x += 2)
            {
                for (int z = -1; z <= 1; z += 2)
                {
                    Vector2 corner = center + new Vector2(x * halfX, z * halfZ);
                    points.Add(corner); points.Add(corner + offset);
                }
            }
            // Monotone-chain hull: the forward pass builds the lower chain and the backward pass
            // the upper one, popping every non-left turn. Collinear points drop out, the hull runs
            // counter-clockwise, and its last point repeats the first.
            points.Sort((a, b) => a.x == b.x ? a.y.CompareTo(b.y) : a.x.CompareTo(b.x));
            var hull = new List<Vector2>();
            foreach (Vector2 p in points)
            {
                while (hull.Count >= 2 && Cross(hull[^2], hull[^1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                hull.Add(p);
            }
            int lower = hull.Count;
            for (int i = points.Count - 2; i >= 0; i--)
            {
                Vector2 p = points[i];
                while (hull.Count > lower && Cross(hull[^2], hull[^1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                hull.Add(p);
            }
            hull.RemoveAt(hull.Count - 1);
            float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
            foreach (Vector2 p in hull) { minX=Mathf.Min(minX,p.x); maxX=Mathf.Max(maxX,p.x); minZ=Mathf.Min(minZ,p.y); maxZ=Mathf.Max(maxZ,p.y); }
            for (int x = Mathf.Max(0, Mathf.FloorToInt(minX)); x <= Mathf.Min(board.Columns-1, Mathf.CeilToInt(maxX)); x++)
                for (int z = Mathf.Max(0, Mathf.FloorToInt(minZ)); z <= Mathf.Min(board.Rows-1, Mathf.CeilToInt(maxZ)); z++)
                {
                    if (!board.Inside(new Vector2Int(x,z))) continue;
                    // Clipping to ±0.48 leaves a 0.04 gap between the pieces of neighbouring
                    // cells. A cell the hull misses yields no points and so no triangles.
                    List<Vector2> cell = Clip(hull,0,x-.48f,true); cell=Clip(cell,0,x+.48f,false);
                    cell=Clip(cell,1,z-.48f,true); cell=Clip(cell,1,z+.48f,false);
                    int first=vertices.Count;
                    foreach(Vector2 point in cell){vertices.Add(new Vector3(point.x,-.082f,point.y));normals.Add(Vector3.up);}
                    // Reversing the fan order turns the counter-clockwise hull into Unity's
                    // clockwise front faces, so the triangles face upward.
                    for(int t=1;t<cell.Count-1;t++){triangles.Add(first);triangles.Add(first+t+1);triangles.Add(first+t);}
                }
        }
        /// <summary>
        /// Runs one Sutherland–Hodgman pass, keeping the side of the line axis = edge that greater
        /// selects (axis 1 is world z). Starting from the last point closes the loop. The lerp
        /// never divides by zero, because a crossing needs points on both sides.
        /// </summary>
        private static List<Vector2> Clip(List<Vector2> input, int axis, float edge, bool greater)
        {
            var output=new List<Vector2>(); if(input.Count==0)return output;
            Vector2 prev=input[^1]; bool previousInside=greater?prev[axis]>=edge:prev[axis]<=edge;
            foreach(Vector2 point in input)
            {
                bool inside=greater?point[axis]>=edge:point[axis]<=edge;
                if(previousInside!=inside)output.Add(Vector2.Lerp(prev,point,(edge-prev[axis])/(point[axis]-prev[axis])));
                if(inside)output.Add(point);
                prev=point;previousInside=inside;
            }
            return output;
        }
        private void OnDestroy() { if (mesh != null) Destroy(mesh); }
    }
}
