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
                    var m = c.transform.localToWorldMatrix;
                    var v = mesh.vertices;
                    var t = mesh.triangles;
                    var uv = mesh.uv;
                    var w = new Vector3[v.Length];
                    for (int i = 0; i < v.Length; i++) w[i] = m.MultiplyPoint3x4(v[i]);
                    for (int i = 0; i + 2 < t.Length; i += 3)
                    {
                        Vector3 a = w[t[i]], b = w[t[i + 1]], d = w[t[i + 2]];
                        Vector3 e1 = b - a, e2 = d - a;
                        Vector3 n = Vector3.Cross(e1, e2);
                        if (Vector3.Dot(n, ray.direction) >= 0) continue; // back face or edge-on
                        Vector3 p = Vector3.Cross(ray.direction, e2);
                        float det = Vector3.Dot(e1, p);
                        if (Mathf.Abs(det) < 1e-12f) continue;
                        Vector3 s = ray.origin - a;
                        float bu = Vector3.Dot(s, p) / det;
                        if (bu < 0 || bu > 1) continue;
                        Vector3 q = Vector3.Cross(s, e1);
                        float bv = Vector3.Dot(ray.direction, q) / det;
                        if (bv < 0 || bu + bv > 1) continue;
                        float dist = Vector3.Dot(e2, q) / det;
                        if (dist < 0 || dist >= nearest) continue;
                        nearest = dist;
                        found = true;
                        Vector2 tc = uv.Length == v.Length ? uv[t[i]] * (1 - bu - bv) + uv[t[i + 1]] * bu + uv[t[i + 2]] * bv : Vector2.zero;
                        hit = new RaycastHit { point = ray.GetPoint(dist), normal = n.normalized, distance = dist, collider = c, textureCoord = tc };
                    }
                }
            }
            return found;
        }
    }
}
