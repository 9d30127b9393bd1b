// Stand-in for Unity's 3-D physics queries: Physics.Raycast against the MeshColliders of the scene, a real
// ray–triangle test on the collider's mesh placed by its transform. The nearest front face is hit; RaycastHit
// carries the point, the face normal, the distance, the collider and textureCoord (the mesh uv at the hit).
namespace UnityEngine
{
    public class Collider : Component { }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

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
        class Placement { public Matrix4x4 matrix; public Vector3[] local, world; }
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<MeshCollider, Placement> placed = new System.Runtime.CompilerServices.ConditionalWeakTable<MeshCollider, Placement>();

        static Vector3[] Placed(MeshCollider c, Vector3[] v)
        {
            var m = c.transform.localToWorldMatrix;
            if (placed.TryGetValue(c, out var p) && p.local == v && Same(p.matrix, m)) return p.world;
            var w = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++) w[i] = m.MultiplyPoint3x4(v[i]);
            placed.AddOrUpdate(c, new Placement { matrix = m, local = v, world = w });
            return w;
        }
        static bool Same(Matrix4x4 a, Matrix4x4 b)
        {
            return a.m00 == b.m00 && a.m01 == b.m01 && a.m02 == b.m02 && a.m03 == b.m03 && a.m10 == b.m10 && a.m11 == b.m11 && a.m12 == b.m12 && a.m13 == b.m13
                && a.m20 == b.m20 && a.m21 == b.m21 && a.m22 == b.m22 && a.m23 == b.m23;
        }

        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            bool found = false;
            float nearest = float.PositiveInfinity;
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.GetComponents<MeshCollider>())
                {
                    var mesh = c.sharedMesh;
                    if (mesh == null) continue;
                    var v = mesh.vertices;
                    var t = mesh.triangles;
                    var uv = mesh.uv;
                    var w = Placed(c, v);
                    Vector3 o = ray.origin, r = ray.direction;
                    for (int i = 0; i + 2 < t.Length; i += 3)
                    {
                        // Moller-Trumbore, written out in floats
                        Vector3 a = w[t[i]], b = w[t[i + 1]], d = w[t[i + 2]];
                        float e1x = b.x - a.x, e1y = b.y - a.y, e1z = b.z - a.z;
                        float e2x = d.x - a.x, e2y = d.y - a.y, e2z = d.z - a.z;
                        float nx = e1y * e2z - e1z * e2y, ny = e1z * e2x - e1x * e2z, nz = e1x * e2y - e1y * e2x;
                        if (nx * r.x + ny * r.y + nz * r.z >= 0) continue; // back face or edge-on
                        float px = r.y * e2z - r.z * e2y, py = r.z * e2x - r.x * e2z, pz = r.x * e2y - r.y * e2x;
                        float det = e1x * px + e1y * py + e1z * pz;
                        if (Mathf.Abs(det) < 1e-12f) continue;
                        float sx = o.x - a.x, sy = o.y - a.y, sz = o.z - a.z;
                        float bu = (sx * px + sy * py + sz * pz) / det;
                        if (bu < 0 || bu > 1) continue;
                        float qx = sy * e1z - sz * e1y, qy = sz * e1x - sx * e1z, qz = sx * e1y - sy * e1x;
                        float bv = (r.x * qx + r.y * qy + r.z * qz) / det;
                        if (bv < 0 || bu + bv > 1) continue;
                        float dist = (e2x * qx + e2y * qy + e2z * qz) / det;
                        if (dist < 0 || dist >= nearest) continue;
                        nearest = dist;
                        found = true;
                        Vector2 tc = uv.Length == v.Length ? uv[t[i]] * (1 - bu - bv) + uv[t[i + 1]] * bu + uv[t[i + 2]] * bv : Vector2.zero;
                        hit = new RaycastHit { point = ray.GetPoint(dist), normal = new Vector3(nx, ny, nz).normalized, distance = dist, collider = c, textureCoord = tc };
                    }
                }
            }
            return found;
        }
    }
}
