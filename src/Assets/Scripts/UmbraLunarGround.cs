/*
 * Builds a ground mesh around a board and a per-cell texture marking which cells are inside the
 * board, then passes that texture to the renderer through a property block. OnEnable takes the
 * level from a parent UmbraPrototype or falls back to a Resources asset, then calls Build. Build
 * can run again: it reuses the mesh and replaces the texture. OnDisable destroys both objects it
 * created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Umbra
{
    [ExecuteAlways, RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public sealed class UmbraLunarGround : MonoBehaviour
    {
        Mesh mesh;
        Texture2D playableCells;
        void OnEnable()
        {
            var proto = GetComponentInParent<UmbraPrototype>();
            var level = proto != null && proto.level != null ? proto.level : Resources.Load<UmbraLevel>("UmbraDefault");
            Build(new UmbraBoard(level));
        }
        public void Build(UmbraBoard board)
        {
            if (playableCells != null)
            {
                // Destroy is deferred and works only in play mode, so in the editor
                // (ExecuteAlways) DestroyImmediate frees the old texture before the reference is
                // replaced.
                if (Application.isPlaying) Destroy(playableCells);
                else DestroyImmediate(playableCells);
            }
            // Linear and without mipmaps, with point filtering so each texel stays one cell: white
            // for inside, black otherwise.
            playableCells = new Texture2D(board.Columns, board.Rows, TextureFormat.RGBA32, false, true)
            { name = "Playable cell shadow mask", filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
            for (int z = 0; z < board.Rows; z++)
                for (int x = 0; x < board.Columns; x++)
                    playableCells.SetPixel(x, z, board.Inside(new Vector2Int(x, z)) ? Color.white : Color.black);
            playableCells.Apply();
            var block = new MaterialPropertyBlock();
            // Reading the current block first keeps any other properties already set on the
            // renderer.
            GetComponent<MeshRenderer>().GetPropertyBlock(block);
            block.SetTexture("_PlayableCells", playableCells);
            block.SetVector("_PlayableSize", new Vector4(board.Columns, board.Rows, 0, 0));
            GetComponent<MeshRenderer>().SetPropertyBlock(block);
            var vertices = new List<Vector3>(); var indices = new List<int>();
            const int Margin = 18;
            // Vertices per row: columns plus a margin on each side, plus one, because there is one
            // more vertex than quads; 10 columns give 10+36+1=47.
            int stride = board.Columns + 2 * Margin + 1;
            for (int z = -Margin; z <= board.Rows + Margin; z++)
                for (int x = -Margin; x <= board.Columns + Margin; x++)
                {
                    // This is the distance outside the board, which is zero or negative inside it.
                    // t clamps to 0 there and reaches 1 at 2.5 cells, so the board area stays flat
                    // at -0.1 and the noise fades in outward; a distance of 1.25 gives t=0.5.
                    float distance = Mathf.Max(Mathf.Max(-x, x - board.Columns), Mathf.Max(-z, z - board.Rows));
                    float t = Mathf.SmoothStep(0, 1, distance / 2.5f);
                    float a = Mathf.PerlinNoise(14.7f + x * .16f, 29.3f + z * .16f) - .5f;
                    float b = Mathf.PerlinNoise(41.1f + x * .31f, 8.7f + z * .31f) - .5f;
                    float height = Mathf.Clamp(.72f * a + .14f * b, -.24f, .24f);
                    // Shifted by half a cell so the vertex corners surround cells centred on
                    // integer coordinates.
                    vertices.Add(new Vector3(x - .5f, -.1f + height * t, z - .5f));
                    // The last vertex of each row and column has no quad beyond it; every other
                    // vertex starts two triangles that reach into the next row through stride.
                    if (x != board.Columns + Margin && z != board.Rows + Margin)
                    {
                        int i = vertices.Count - 1;
                        indices.AddRange(new[] { i, i + stride, i + stride + 1, i, i + stride + 1, i + 1 });
                    }
                }
            if (mesh == null) mesh = new Mesh { name = "Lunar ground", hideFlags = HideFlags.DontSave };
            else mesh.Clear();
            mesh.SetVertices(vertices); mesh.SetTriangles(indices, 0); mesh.RecalculateNormals();
            GetComponent<MeshFilter>().sharedMesh = mesh;
        }
        void OnDisable()
        {
            if (playableCells != null)
            {
                if (Application.isPlaying) Destroy(playableCells);
                else DestroyImmediate(playableCells);
                playableCells = null;
            }
            if (mesh == null) return;
            GetComponent<MeshFilter>().sharedMesh = null;
            if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh);
            mesh = null;
        }
    }
}
