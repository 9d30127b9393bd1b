// Stand-in for Unity's 3-D physics queries: Physics.Raycast against the MeshColliders of the scene, a real
// ray–triangle test on the collider's mesh placed by its transform. The nearest front face is hit; RaycastHit
// carries the point, the face normal, the distance, the collider and textureCoord (the mesh uv at the hit).
namespace UnityEngine
{
    /// <summary>
    /// Bare here: unlike Unity's Collider it has no enabled flag, bounds, isTrigger or
    /// attachedRigidbody, so a collider can only be switched off through its GameObject.
    /// </summary>
    public class Collider : Component { }

    public class MeshCollider : Collider
    {
        internal static readonly System.Collections.Generic.List<MeshCollider> all = new System.Collections.Generic.List<MeshCollider>();
        public MeshCollider() { all.Add(this); }
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>
    /// Lacks Unity's triangleIndex, barycentricCoordinate, transform and rigidbody; only the five
    /// values that Raycast sets are carried.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Vector2 textureCoord { get; set; }
    }

    public static class Physics
    {
        // The world-space vertices of each collider, kept while its mesh and transform stay the same.
        class Placement { public Matrix4x4 matrix; public Vector3[] local; public int[] triangles; public float[] faces; public Vector3 centre; public float radius; }
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<MeshCollider, Placement> placed = new System.Runtime.CompilerServices.ConditionalWeakTable<MeshCollider, Placement>();

        // Per triangle: the first corner, the two edges from it and the (unnormalised) face normal, in world space.
        static Placement Placed(MeshCollider c, Vector3[] v, int[] t)
        {
            var m = c.transform.localToWorldMatrix;
            if (placed.TryGetValue(c, out var p) && p.local == v && p.triangles == t && Same(p.matrix, m)) return p;
            p = new Placement { matrix = m, local = v, triangles = t, faces = new float[t.Length / 3 * 12] };
            var w = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++) { w[i] = m.MultiplyPoint3x4(v[i]); p.centre += w[i] / v.Length; }
            foreach (var x in w) p.radius = Mathf.Max(p.radius, (x - p.centre).magnitude);
            for (int i = 0, f = 0; i + 2 < t.Length; i += 3, f += 12)
            {
                Vector3 a = w[t[i]], e1 = w[t[i + 1]] - a, e2 = w[t[i + 2]] - a, n = Vector3.Cross(e1, e2);
                p.faces[f] = a.x; p.faces[f + 1] = a.y; p.faces[f + 2] = a.z;
                p.faces[f + 3] = e1.x; p.faces[f + 4] = e1.y; p.faces[f + 5] = e1.z;
                p.faces[f + 6] = e2.x; p.faces[f + 7] = e2.y; p.faces[f + 8] = e2.z;
                p.faces[f + 9] = n.x; p.faces[f + 10] = n.y; p.faces[f + 11] = n.z;
            }
            placed.AddOrUpdate(c, p);
            return p;
        }
        static bool Same(Matrix4x4 a, Matrix4x4 b)
        {
            return a.m00 == b.m00 && a.m01 == b.m01 && a.m02 == b.m02 && a.m03 == b.m03 && a.m10 == b.m10 && a.m11 == b.m11 && a.m12 == b.m12 && a.m13 == b.m13
                && a.m20 == b.m20 && a.m21 == b.m21 && a.m22 == b.m22 && a.m23 == b.m23;
        }

        /// <summary>
        /// There is no distance or layer-mask argument: every active MeshCollider in the scene is
        /// tested at any range, including those on the Ignore Raycast layer, which Unity's default
        /// mask leaves out.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            bool found = false;
            float nearest = float.PositiveInfinity;
            MeshCollider.all.RemoveAll(c => c.destroyed || c.gameObject.destroyed);
            foreach (var c in MeshCollider.all)
            {
                if (c.gameObject.is_asset || !c.gameObject.activeInHierarchy) continue;
                var mesh = c.sharedMesh;
                if (mesh == null) continue;
                var v = mesh.vertices;
                var t = mesh.triangles;
                var uv = mesh.uv;
                var placement = Placed(c, v, t);
                var F = placement.faces;
                float ox = ray.origin.x, oy = ray.origin.y, oz = ray.origin.z;
                float rx = ray.direction.x, ry = ray.direction.y, rz = ray.direction.z;
                if (Vector3.Cross(ray.direction, placement.centre - ray.origin).magnitude > placement.radius) continue; // passes by the mesh
                for (int i = 0, f = 0; i + 2 < t.Length; i += 3, f += 12)
                {
                    // Moller-Trumbore, written out in floats
                    float nx = F[f + 9], ny = F[f + 10], nz = F[f + 11];
                    if (nx * rx + ny * ry + nz * rz >= 0) continue; // back face or edge-on
                    float e1x = F[f + 3], e1y = F[f + 4], e1z = F[f + 5], e2x = F[f + 6], e2y = F[f + 7], e2z = F[f + 8];
                    float px = ry * e2z - rz * e2y, py = rz * e2x - rx * e2z, pz = rx * e2y - ry * e2x;
                    float det = e1x * px + e1y * py + e1z * pz;
                    if (Mathf.Abs(det) < 1e-12f) continue;
                    float sx = ox - F[f], sy = oy - F[f + 1], sz = oz - F[f + 2];
                    float bu = (sx * px + sy * py + sz * pz) / det;
                    if (bu < 0 || bu > 1) continue;
                    float qx = sy * e1z - sz * e1y, qy = sz * e1x - sx * e1z, qz = sx * e1y - sy * e1x;
                    float bv = (rx * qx + ry * qy + rz * qz) / det;
                    if (bv < 0 || bu + bv > 1) continue;
                    float dist = (e2x * qx + e2y * qy + e2z * qz) / det;
                    if (dist < 0 || dist >= nearest) continue;
                    nearest = dist;
                    found = true;
                    Vector2 tc = uv.Length == v.Length ? uv[t[i]] * (1 - bu - bv) + uv[t[i + 1]] * bu + uv[t[i + 2]] * bv : Vector2.zero;
                    hit = new RaycastHit { point = ray.GetPoint(dist), normal = new Vector3(nx, ny, nz).normalized, distance = dist, collider = c, textureCoord = tc };
                }
            }
            return found;
        }
    }
}
