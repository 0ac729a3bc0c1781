// Stands in for Unity's rendering types. Mesh data, bounds and camera projections are real;
// materials, textures, shaders and renderers only keep the state the game gives them.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, ShadowsOnly }
}

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Clamp }

    public sealed class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0], normalArray = new Vector3[0];
        int[] triangleArray = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color32[] colors32 = new Color32[0];
        public Bounds bounds { get; private set; }
        public Vector3[] vertices { get { return (Vector3[])vertexArray.Clone(); } set { vertexArray = (Vector3[])value.Clone(); } }
        public int[] triangles { set { triangleArray = (int[])value.Clone(); RecalculateBounds(); } }
        public void MarkDynamic() { }
        public void Clear() { vertexArray = normalArray = new Vector3[0]; triangleArray = new int[0]; uv = new Vector2[0]; colors32 = new Color32[0]; }
        public void SetVertices(List<Vector3> list) { vertexArray = list.ToArray(); }
        public void SetNormals(List<Vector3> list) { normalArray = list.ToArray(); }
        /// <summary>
        /// The submesh argument is ignored, so the list replaces every triangle, whereas Unity sets
        /// only the triangles of the given submesh.
        /// </summary>
        public void SetTriangles(List<int> list, int submesh) { triangleArray = list.ToArray(); RecalculateBounds(); }
        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (Vector3 v in vertexArray) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var sum = new Vector3[vertexArray.Length];
            for (int t = 0; t + 2 < triangleArray.Length; t += 3)
            {
                int a = triangleArray[t], b = triangleArray[t + 1], c = triangleArray[t + 2];
                Vector3 n = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
                sum[a] += n; sum[b] += n; sum[c] += n;
            }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            normalArray = sum;
        }
        // The blank cube of a placeholder block, centred on its node.
        internal static Mesh Cube(Vector3 size)
        {
            var mesh = new Mesh { name = "Cube" };
            var corners = new List<Vector3>();
            for (int i = 0; i < 8; i++) corners.Add(Vector3.Scale(size, new Vector3((i & 1) - .5f, (i >> 1 & 1) - .5f, (i >> 2 & 1) - .5f)));
            mesh.SetVertices(corners);
            mesh.SetTriangles(new List<int> { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 }, 0);
            mesh.RecalculateNormals();
            return mesh;
        }
    }

    public sealed class MeshFilter : Component { public Mesh sharedMesh; }

    public sealed class BoxCollider : Component { public Vector3 center = Vector3.zero, size = Vector3.one; }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        public bool enabled = true, receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public Material sharedMaterial { get { return materials.Length > 0 ? materials[0] : null; } set { materials = new[] { value }; } }
        public Material[] sharedMaterials { get { return (Material[])materials.Clone(); } set { materials = (Material[])value.Clone(); } }
        public void GetPropertyBlock(MaterialPropertyBlock into) { into.values = new Dictionary<string, object>(block.values); }
        public void SetPropertyBlock(MaterialPropertyBlock from) { block = new MaterialPropertyBlock { values = new Dictionary<string, object>(from.values) }; }
        // The world box around the mesh's corners.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, (i >> 1 & 1) * 2 - 1, (i >> 2 & 1) * 2 - 1))));
                return world;
            }
        }
    }
    public sealed class MeshRenderer : Renderer { }
    public sealed class SkinnedMeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer { }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
    }

    public sealed class Shader : Object { }
    public sealed class Font : Object { }

    public sealed class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader { get; private set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; values = new Dictionary<string, object>(source.values); }
        public Color color { get { return GetColor("_Color"); } set { values["_Color"] = value; } }
        /// <summary>
        /// This is true here only for names already set on this material, whereas Unity answers
        /// from the properties its shader declares.
        /// </summary>
        public bool HasProperty(string name) { return values.ContainsKey(name); }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public Texture GetTexture(string name) { return values.TryGetValue(name, out object v) ? v as Texture : null; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public Color GetColor(string name) { return values.TryGetValue(name, out object v) && v is Color c ? c : Color.white; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false)
        { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public static Texture2D whiteTexture { get; } = White();
        static Texture2D White() { var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" }; t.SetPixels(Array.ConvertAll(new Color[16], c => Color.white)); return t; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        public void Apply() { }
        // A PNG's size is read from its header; its pixels are not decoded.
        internal static Texture2D FromPng(byte[] png)
        {
            int Read(int at) { return png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3]; }
            return new Texture2D(Read(16), Read(20), TextureFormat.RGBA32, false);
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public void Release() { }
    }

    /// <summary>
    /// The body is empty, so nothing is drawn into dest, whereas Unity renders source into it
    /// through the material.
    /// </summary>
    public static class Graphics { public static void Blit(Texture source, RenderTexture dest, Material material) { } }

    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5, fieldOfView = 60, nearClipPlane = .3f;
        public int cullingMask = -1;
        /// <summary>
        /// Any enabled camera found is returned, without the MainCamera tag that Unity's
        /// Camera.main requires.
        /// </summary>
        public static Camera main { get { foreach (Camera c in StandIn.Find<Camera>()) if (c.enabled) return c; return null; } }
        public float aspect => Screen.width / (float)Screen.height;

        float HalfHeight(float depth) { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * depth; }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(local.z);
            return new Vector3(.5f + local.x / (2 * h * aspect), .5f + local.y / (2 * h), local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z);
            return transform.position + transform.rotation * new Vector3((v.x - .5f) * 2 * h * aspect, (v.y - .5f) * 2 * h, v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        public Ray ScreenPointToRay(Vector3 s)
        {
            float x = s.x / Screen.width, y = s.y / Screen.height;
            Vector3 near = ViewportToWorldPoint(new Vector3(x, y, nearClipPlane));
            return new Ray(near, orthographic ? transform.forward : near - transform.position);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay }
    public sealed class Canvas : Behaviour { public RenderMode renderMode; public int sortingOrder; }
}
