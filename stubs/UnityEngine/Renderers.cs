// Stand-in for Unity's renderer components, Mesh and Camera (data only: no drawing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool receiveShadows { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        /// <summary>
        /// This only checks enabled and activeInHierarchy, whereas Unity's isVisible is true only
        /// while some camera actually sees the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        /// <summary>
        /// Unity's material getter clones the shared material on first access; this stub returns
        /// the same object as sharedMaterial.
        /// </summary>
        public Material material { get { return mats.Length > 0 ? mats[0] : null; } set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        /// <summary>
        /// The internal array itself is returned, so edits to it change the renderer, whereas Unity
        /// returns a copy.
        /// </summary>
        public Material[] materials { get { return mats; } set { mats = value ?? new Material[0]; } }
        public Material[] sharedMaterials { get { return mats; } set { materials = value; } }
        public MaterialPropertyBlock property_block;
        public void SetPropertyBlock(MaterialPropertyBlock b) { property_block = b; }
        public void GetPropertyBlock(MaterialPropertyBlock b) { if (property_block != null) b.CopyFrom(property_block); }
    }
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal void CopyFrom(MaterialPropertyBlock o) { foreach (var v in o.values) values[v.Key] = v.Value; }
        public void SetColor(string n, Color c) { values[n] = c; }
        public void SetFloat(string n, float f) { values[n] = f; }
        public void SetTexture(string n, Texture t) { values[n] = t; }
        public void SetVector(string n, Vector4 v) { values[n] = v; }
        public void Clear() { values.Clear(); }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                var b = sprite.bounds;
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(b.center), new Vector3(b.size.x * Math.Abs(s.x), b.size.y * Math.Abs(s.y), 0));
            }
        }
    }
    /// <summary>
    /// With no override, bounds here is a zero-size box at the transform position instead of the
    /// mesh's world bounds as in Unity.
    /// </summary>
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } public bool updateWhenOffscreen { get; set; } }

    public class MeshFilter : Component
    {
        Mesh m;
        /// <summary>
        /// Unity's mesh getter duplicates the shared mesh on first access; this stub returns the
        /// same object, creating an empty Mesh only when none is set.
        /// </summary>
        public Mesh mesh { get { return m ?? (m = new Mesh()); } set { m = value; } }
        public Mesh sharedMesh { get { return m; } set { m = value; } }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector2[] uv4 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get { return colors.Select(c => (Color32)c).ToArray(); } set { colors = value.Select(c => (Color)c).ToArray(); } }
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public int vertexCount { get { return vertices.Length; } }
        public int subMeshCount { get; set; } = 1;
        public void Clear() { Clear(true); }
        /// <summary>
        /// The keepVertexLayout argument is ignored, and tangents and uv4 are left as they were,
        /// while Unity's Clear drops all vertex data.
        /// </summary>
        public void Clear(bool keepVertexLayout) { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; uv3 = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
        public void SetNormals(List<Vector3> v) { normals = v.ToArray(); }
        public void SetColors(List<Color> c) { colors = c.ToArray(); }
        public void SetColors(List<Color32> c) { colors32 = c.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { var a = uvs.ToArray(); if (channel == 0) uv = a; else if (channel == 1) uv2 = a; else if (channel == 2) uv3 = a; else uv4 = a; }
        /// <summary>
        /// The submesh argument is ignored: one index array serves every submesh, unlike Unity,
        /// which keeps separate indices per submesh.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }
        public void SetTriangles(int[] t, int submesh) { triangles = t; }
        /// <summary>
        /// Topology is ignored here, and indices simply replace the triangle array.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { triangles = indices; }
        public int[] GetTriangles(int submesh) { return triangles; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                var f = Vector3.Cross(vertices[triangles[i + 1]] - vertices[triangles[i]], vertices[triangles[i + 2]] - vertices[triangles[i]]);
                n[triangles[i]] += f; n[triangles[i + 1]] += f; n[triangles[i + 2]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
        /// <summary>
        /// These do nothing, so tangents keep their old values, whereas Unity's RecalculateTangents
        /// computes them.
        /// </summary>
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        /// <summary>
        /// Unity gives null when no enabled camera is tagged MainCamera; this stub falls back to
        /// the first active, enabled camera.
        /// </summary>
        public static Camera main { get { return cameras.FirstOrDefault(c => c && c.isActiveAndEnabled && c.tag == "MainCamera") ?? cameras.FirstOrDefault(c => c && c.isActiveAndEnabled); } }
        /// <summary>
        /// Unity's Camera.current is the camera rendering at that moment and is null outside
        /// rendering; here it is always main.
        /// </summary>
        public static Camera current { get { return main; } }
        public static Camera[] allCameras { get { return cameras.Where(c => c && c.isActiveAndEnabled).ToArray(); } }
        public static int allCamerasCount { get { return allCameras.Length; } }
        public Camera() { cameras.Add(this); }
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = Color.black;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public TransparencySortMode transparencySortMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height); } }
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); } }
        /// <summary>
        /// The setter drops its value, while Unity overrides the aspect ratio until ResetAspect.
        /// </summary>
        public float aspect { get { return pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight; } set { } }
        public void Render() { }
        public void ResetAspect() { }
        public Matrix4x4 worldToCameraMatrix { get { return transform.worldToLocalMatrix; } }

        // Screen pixels (origin bottom left) <-> world, for orthographic and perspective cameras.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = transform.InverseTransformPoint(p);
            Vector2 half = new Vector2(pixelWidth / 2f, pixelHeight / 2f);
            float scale = orthographic ? half.y / orthographicSize : half.y / (Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2) * Math.Max(local.z, 1e-5f));
            return new Vector3(pixelRect.x + half.x + local.x * scale, pixelRect.y + half.y + local.y * scale, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector2 half = new Vector2(pixelWidth / 2f, pixelHeight / 2f);
            float scale = orthographic ? orthographicSize / half.y : Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2) * s.z / half.y;
            return transform.TransformPoint(new Vector3((s.x - pixelRect.x - half.x) * scale, (s.y - pixelRect.y - half.y) * scale, s.z));
        }
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3((s.x - pixelRect.x) / pixelWidth, (s.y - pixelRect.y) / pixelHeight, s.z); }
        public Vector3 ViewportToWorldPoint(Vector3 v) { return ScreenToWorldPoint(new Vector3(pixelRect.x + v.x * pixelWidth, pixelRect.y + v.y * pixelHeight, v.z)); }
        public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3((s.x - pixelRect.x) / pixelWidth, (s.y - pixelRect.y) / pixelHeight, s.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(pixelRect.x + v.x * pixelWidth, pixelRect.y + v.y * pixelHeight, v.z); }
        public Ray ScreenPointToRay(Vector3 s)
        {
            if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), transform.forward);
            var far = ScreenToWorldPoint(new Vector3(s.x, s.y, 1));
            return new Ray(transform.position, far - transform.position);
        }
        public Ray ViewportPointToRay(Vector3 v) { return ScreenPointToRay(ViewportToScreenPoint(v)); }
    }

    public static class Graphics
    {
        // Each DrawMesh call of the current frame is kept for readers (the runner) until the next frame, as there is no renderer.
        public struct Drawn { public Mesh mesh; public Matrix4x4 matrix; public Material material; public int layer; }
        public static readonly List<Drawn> drawn = new List<Drawn>();
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { drawn.Add(new Drawn { mesh = mesh, matrix = matrix, material = material, layer = layer }); }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { DrawMesh(mesh, matrix, material, layer); }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { DrawMesh(mesh, Matrix4x4.TRS(position, rotation, Vector3.one), material, layer); }
        /// <summary>
        /// These Blit overloads leave dest untouched, whereas Unity copies source into it.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
        public static int NameToLayer(string name)
        {
            int i = names.IndexOf(name);
            if (i >= 0) return i;
            // Unknown names are added as new layers here, while Unity returns -1 for a layer that
            // is not defined.
            if (names.Count >= 32) return -1;
            names.Add(name);
            return names.Count - 1;
        }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Count ? names[layer] : ""; }
        public static int GetMask(params string[] layers) { int m = 0; foreach (var l in layers) { int i = NameToLayer(l); if (i >= 0) m |= 1 << i; } return m; }
    }
}
