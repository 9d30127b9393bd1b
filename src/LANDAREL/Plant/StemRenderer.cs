/*
 * Builds one dynamic mesh of tapered quads for a plant's stems: one quad per parent-to-child link,
 * plus a twig quad at bare stem tips. Update marks the mesh dirty every frame and fits its bounds
 * to the trunk's stem box. OnWillRenderObject, for the main camera only, calls Render, which
 * counts lines to size the arrays, walks the part tree to fill vertices, UVs, colours and a
 * lighting factor, and uploads them. CheckInit creates the mesh and finds the trunk through Plant,
 * and nothing is drawn until the plant has a trunk.
 */
using UnityEngine;

namespace LANDAREL
{
    [ExecuteInEditMode]
    [AddComponentMenu("LandaRel/Plant/StemRenderer")]
    public class StemRenderer : MonoBehaviour
    {
        private const int NUM_PREALLOC_LINES = 16;
        private const int VERTS_PER_LINE = 4;
        private const int INDICES_PER_LINE = 6;

        private Vector3[] verts;
        private int[] indices;
        private Vector2[] uvs;
        private Vector2[] invert_uvs;
        /// <summary>
        /// The x value is 0.5 + 0.5 * dot(quad side, light_direction), sent through the mesh's
        /// third UV channel.
        /// </summary>
        private Vector2[] invert_factors;
        private Color[] colors;
        private Vector2 uv0;
        private Vector2 uv1;
        private Vector2 uv2;
        private Vector2 uv3;
        private int line_count;
        /// <summary>
        /// This only grows, so the arrays are reused between rebuilds.
        /// </summary>
        private int line_capacity;
        private MeshFilter mesh_filter;
        private Plant plant;

        public PlantPart trunk;
        public Sprite stem_sprite;
        public LayerMask stems_to;

        private int min_stem_sort_order;

        private const float LIGHT_ANGLE = -1.3962634f;
        private Vector2 light_direction = new Vector2(Mathf.Sin(LIGHT_ANGLE), Mathf.Cos(LIGHT_ANGLE));

        /// <summary>
        /// Render does nothing while this is false.
        /// </summary>
        [HideInInspector]
        public bool dirty = true;

        private void SetLineCapacity(int new_num_lines)
        {
            if (new_num_lines > line_capacity)
                Allocate(new_num_lines);
        }

        private void Allocate(int new_num_lines)
        {
            // Takes the closest power of two and doubles it, so capacity always covers the
            // request. Example: 20 lines gives 16 * 2 = 32, and 25 lines gives 32 * 2 = 64.
            line_capacity = Mathf.ClosestPowerOfTwo(new_num_lines) * 2;
            verts = new Vector3[line_capacity * VERTS_PER_LINE];
            indices = new int[line_capacity * INDICES_PER_LINE];
            uvs = new Vector2[line_capacity * VERTS_PER_LINE];
            invert_uvs = new Vector2[line_capacity * VERTS_PER_LINE];
            invert_factors = new Vector2[line_capacity * VERTS_PER_LINE];
            colors = new Color[line_capacity * VERTS_PER_LINE];
        }

        private bool CheckInit()
        {
            // Runs on first use and again while the trunk is still missing, creating a new dynamic
            // mesh each time. It returns false until the plant has a trunk PlantPart.
            if (trunk == null || mesh_filter == null)
            {
                if (verts == null)
                    Allocate(NUM_PREALLOC_LINES);

                mesh_filter = GetComponent<MeshFilter>();
                Mesh mesh = new Mesh();
                mesh_filter.sharedMesh = mesh;
                mesh.MarkDynamic();

                plant = GetComponent<Plant>();
                if (plant.trunk)
                    trunk = plant.trunk.GetComponent<PlantPart>();
                else
                    trunk = null;
            }
            return trunk != null && mesh_filter != null;
        }

        private void SetVertex(int index, Vector2 uv, Vector2 invert_uv, Color color, Vector3 position, Vector2 invert_factor)
        {
            uvs[index] = uv;
            invert_uvs[index] = invert_uv;
            colors[index] = color;
            verts[index] = position;
            invert_factors[index] = invert_factor;
        }

        // Adds a quad from aa to bb, tapering from from_size to to_size.
        private void AddLine(Vector3 aa, Vector3 bb, Color col_start, Color col_end, float from_size, float to_size, Vector3 parent_dir)
        {
            Vector3 dir = (bb - aa).normalized;
            Vector3 side = new Vector3(-dir.y, dir.x, 0f);
            // The start edge is perpendicular to the parent's direction so it meets the parent's
            // quad. The end edge is perpendicular to this segment.
            Vector3 start_offset = new Vector3(-parent_dir.y, parent_dir.x, 0f) * from_size;
            Vector3 end_offset = side * to_size;
            // Extends the end 0.05 along the segment so joined quads overlap without gaps.
            Vector3 overlap = dir * 0.05f;
            float lighting = Vector3.Dot(side, light_direction);
            // Maps the lighting dot product from [-1, 1] to [0, 1].
            Vector2 invert_factor = new Vector2(0.5f + 0.5f * lighting, 0f);

            int first_vert = line_count * VERTS_PER_LINE;
            SetVertex(first_vert, uv0, uv1, col_start, aa + start_offset, invert_factor);
            SetVertex(first_vert + 1, uv1, uv0, col_start, aa - start_offset, invert_factor);
            SetVertex(first_vert + 2, uv2, uv3, col_end, bb + overlap + end_offset, invert_factor);
            SetVertex(first_vert + 3, uv3, uv2, col_end, bb + overlap - end_offset, invert_factor);

            int index = line_count * INDICES_PER_LINE;
            // The quad is covered by two triangles, (0,2,3) and (0,3,1).
            indices[index++] = first_vert;
            indices[index++] = first_vert + 2;
            indices[index++] = first_vert + 3;
            indices[index++] = first_vert;
            indices[index++] = first_vert + 3;
            indices[index++] = first_vert + 1;

            line_count++;
        }

        private bool CanDrawStemTo(PlantPart part)
        {
            // Example: layer 9 gives bit 512, which is tested against stems_to.
            int layer_bit = 1 << part.gameObject.layer;
            bool in_mask = (stems_to.value & layer_bit) != 0;
            return part.CompareTag("landarel_stem") || in_mask;
        }

        private void ConvertRecursive(PlantPart part)
        {
            Vector3 origin = transform.position;
            // The trunk joins along its owner's up axis, and every other part joins along its
            // parent's right axis.
            Vector3 parent_dir = part.parent == null ? part.owner.transform.up : part.parent.transform.right;
            int drawn = 0;
            for (int i = 0; i < part.children.Count; i++)
            {
                PlantPart child = part.children[i];
                if (CanDrawStemTo(child))
                {
                    // Positions are made relative to this object so the vertices are in its local
                    // space.
                    AddLine(part.transform.position - origin, child.transform.position - origin, Color.white, Color.white, part.Thickness, child.Thickness, parent_dir);
                    drawn++;
                    ConvertRecursive(child);
                }
            }
            // A stem with no drawable children gets a twig to its mount point, narrowing to the
            // species' twig_thickness.
            if (drawn == 0 && part.CompareTag("landarel_stem"))
            {
                AddLine(part.transform.position - origin, part.GetMountPoint() - origin, Color.white, Color.white, part.Thickness, part.owner.species.twig_thickness, parent_dir);
            }
        }

        private int CountLines(PlantPart search_root)
        {
            // Sizing pass for Render. A non-stem counts 0. A stem counts each drawable child plus
            // that child's own lines, plus one more for a possible twig.
            if (!search_root.CompareTag("landarel_stem"))
                return 0;

            int count = 0;
            for (int i = 0; i < search_root.children.Count; i++)
            {
                PlantPart child = search_root.children[i];
                if (CanDrawStemTo(child))
                {
                    count++;
                    count += CountLines(child);
                }
            }
            count++;
            return count;
        }

        private void Render()
        {
            if (!dirty)
                return;

            light_direction = new Vector2(Mathf.Cos(LIGHT_ANGLE), Mathf.Sin(LIGHT_ANGLE));
            Mesh mesh = mesh_filter.sharedMesh;
            mesh.Clear();
            line_count = 0;
            uv0 = new Vector2(1f, 0f);
            uv1 = new Vector2(0f, 0f);
            uv2 = new Vector2(1f, 1f);
            uv3 = new Vector2(0f, 1f);

            SetLineCapacity(CountLines(trunk));
            ConvertRecursive(trunk);

            mesh.vertices = verts;
            mesh.colors = colors;
            mesh.uv = uvs;
            mesh.uv2 = invert_uvs;
            mesh.uv3 = invert_factors;
            // Unused index slots are set to zero, so leftover triangles collapse onto vertex 0 and
            // draw nothing.
            for (int i = line_count * INDICES_PER_LINE; i < indices.Length; i++)
                indices[i] = 0;
            mesh.triangles = indices;
            dirty = false;
        }

        public void Update()
        {
            dirty = true;
            if (!CheckInit())
                return;

            trunk = plant.trunk.GetComponent<PlantPart>();
            // The world-space stem box is shifted by this object's position to match the local
            // vertex coordinates.
            Bounds bounds = trunk.WorldStemAABB.bounds;
            bounds.center -= transform.position;
            mesh_filter.sharedMesh.bounds = bounds;
        }

        public void OnWillRenderObject()
        {
            // Only the main camera triggers a rebuild.
            if (Camera.current == Camera.main)
            {
                if (!CheckInit())
                    return;
                Render();
            }
        }
    }
}
