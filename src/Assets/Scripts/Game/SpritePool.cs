/*
 * Batches sprite quads into one dynamic mesh per texture, so each texture is submitted as a single
 * mesh. Callers clear the per-texture buffers, queue quads with draw, then call blit. blit copies
 * the buffers into each Mesh and submits it through Graphics.DrawMesh on the pool's layer and
 * camera. MeshInfo entries and their materials persist across frames, keyed by texture, and clear
 * resets only their vertex data. Order across textures follows texture_order when it has entries,
 * otherwise dictionary order.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpritePool
{
    /// <summary>
    /// Accumulation buffer for one texture. index counts the vertices added so far and is where the
    /// next quad's four vertices start.
    /// </summary>
    public class MeshInfo
    {
        public Material material;
        public int index;
        public List<Vector3> vertices = new List<Vector3>(); 
        public List<Color> colors = new List<Color>(); 
        public List<Vector2> uvs = new List<Vector2>(); 
        public List<int> indices = new List<int>();
        public Mesh mesh = new Mesh();
    }

    /// <summary>
    /// Keyed by the Texture object, so sprites cut from the same texture share one mesh and one
    /// material.
    /// </summary>
    private Dictionary<Texture, MeshInfo> meshinfos = new Dictionary<Texture, MeshInfo>();
    
    public List<Texture> texture_order = new List<Texture>();
    /// <summary>
    /// Pending order given as texture names. It is resolved against the known textures at the next
    /// blit and then discarded.
    /// </summary>
    public List<string> incipient_texture_order = null;

    public GameObject parent;
    public int layer;
    public Material base_mat;
    public Camera camera;

    public SpritePool(GameObject parent, int layer)
    {
        this.parent = parent;
        this.layer = layer;
        // Template material. Each texture gets its own copy with that texture assigned.
        base_mat = new Material(Resources.Load<Shader>("Common/Shaders/VertexColor"));
    }

    /// <summary>
    /// Creating an entry clones base_mat, so the first draw with a new texture allocates a material
    /// that stays for the pool's lifetime.
    /// </summary>
    public MeshInfo addTexture(Sprite sprite)
    {
        MeshInfo info;
        if(meshinfos.ContainsKey(sprite.texture))
        {
            info = meshinfos[sprite.texture];
        }
        else
        {
            info = new MeshInfo();
            info.material = new Material(this.base_mat);
            info.material.mainTexture = sprite.texture;
            meshinfos[sprite.texture] = info;
        }

        return info;
    }

    /// <summary>
    /// Appends one quad: four vertices, UVs and colors plus six indices. pos is where the sprite's
    /// pivot lands, rot is in degrees about Z, and color is 0xRRGGBB.
    /// </summary>
    public void draw(Vect2f pos, float z, Sprite sprite, float x_scale = 1f, float y_scale = 1f, float rot = 0f, int color = 0xFFFFFF, float alpha = 1f)
    {
        MeshInfo info = this.addTexture(sprite);

        float sprite_width = sprite.textureRect.width;
        float sprite_height = sprite.textureRect.height;
        
        // offset should remain unscaled, so we need to modify our verts positions by the x_scale and y_scale cumulatively
        Vector3 sprite_offset = new Vector3(sprite.textureRectOffset.x / sprite.textureRect.width, sprite.textureRectOffset.y / sprite.textureRect.height);
        // Offset and pivot are divided by the rect size so they can be combined with the
        // unit-square corners before scaling back to pixels.
        Vector3 sprite_pivot = new Vector3(sprite.pivot.x / sprite.textureRect.width, sprite.pivot.y / sprite.textureRect.height);

        // we need TL TR BR BL 

        // these as calculations are all in the 0-1 range. This is because of the way the UVs are calculated. 
        Vector3 tl = new Vector3(0, 0, z) + sprite_offset - sprite_pivot;
        Vector3 tr = new Vector3(1, 0, z) + sprite_offset - sprite_pivot;
        Vector3 bl = new Vector3(0, 1, z) + sprite_offset - sprite_pivot;
        Vector3 br = new Vector3(1, 1, z) + sprite_offset - sprite_pivot;

        // Example: a 32x16 rect with pivot (16,8) and zero offset gives sprite_pivot (0.5,0.5). tl
        // is then (-0.5,-0.5) times (32,16), which is (-16,-8) at scale 1. An x_scale of -1
        // mirrors it to (16,-8).
        tl.x *= x_scale * sprite.textureRect.width;
        tl.y *= y_scale * sprite.textureRect.height;
        tr.x *= x_scale * sprite.textureRect.width;
        tr.y *= y_scale * sprite.textureRect.height;
        bl.x *= x_scale * sprite.textureRect.width;
        bl.y *= y_scale * sprite.textureRect.height;
        br.x *= x_scale * sprite.textureRect.width;
        br.y *= y_scale * sprite.textureRect.height;

        // Corners are already relative to the pivot, so rotation turns the sprite about its pivot.
        // Translation by pos comes after the rotation, and z is unaffected.
        Quaternion quat = Quaternion.AngleAxis(rot, new Vector3(0, 0, 1));

        // Vertex order is tl, tr, br, bl, matching the order of the UVs and indices below.
        info.vertices.Add(quat* tl + new Vector3(pos.x, pos.y));
        info.vertices.Add(quat*tr + new Vector3(pos.x, pos.y));
        info.vertices.Add(quat*br + new Vector3(pos.x, pos.y));
        info.vertices.Add(quat*bl + new Vector3(pos.x, pos.y));
        
        // Each UV is a rect corner divided by the full texture size. yMin pairs with the corners
        // whose local y is smaller.
        info.uvs.Add(new Vector2((float)(sprite.textureRect.xMin) / (float)sprite.texture.width, (float)(sprite.textureRect.yMin) / (float)sprite.texture.height));
        info.uvs.Add(new Vector2((float)(sprite.textureRect.xMax) / (float)sprite.texture.width, (float)(sprite.textureRect.yMin) / (float)sprite.texture.height));
        info.uvs.Add(new Vector2((float)(sprite.textureRect.xMax) / (float)sprite.texture.width, (float)(sprite.textureRect.yMax) / (float)sprite.texture.height));
        info.uvs.Add(new Vector2((float)(sprite.textureRect.xMin) / (float)sprite.texture.width, (float)(sprite.textureRect.yMax) / (float)sprite.texture.height));

        // All four corners share one tint, with alpha passed through unchanged.
        Color color_v = Tools.colorFromTriplet(color, alpha);
        info.colors.Add(color_v);
        info.colors.Add(color_v);
        info.colors.Add(color_v);
        info.colors.Add(color_v);

        // Mirroring on exactly one axis reverses the quad's winding, so the index order is swapped
        // to keep triangles facing the same way. For example, x_scale -1 with y_scale 1 takes the
        // else branch. A zero scale on one axis also takes the else branch, since 0 never equals
        // ±1.
        if (Tools.sign(x_scale) == Tools.sign(y_scale))
        {
            info.indices.Add(info.index);
            info.indices.Add(info.index + 2);
            info.indices.Add(info.index + 1);

            info.indices.Add(info.index);
            info.indices.Add(info.index + 3);
            info.indices.Add(info.index + 2);
        }
        else
        {
            info.indices.Add(info.index);
            info.indices.Add(info.index + 1);
            info.indices.Add(info.index + 2);

            info.indices.Add(info.index);
            info.indices.Add(info.index + 2);
            info.indices.Add(info.index + 3);
        }

        // Advances the base past the four vertices just added, so the next quad's indices point at
        // its own vertices.
        info.index += 4;
    }

    /// <summary>
    /// Takes effect on the next blit. Names that match no texture drawn by then are skipped.
    /// </summary>
    public void setTextureOrder(List<string> textures)
    {
        this.incipient_texture_order = textures;
    }

    /// <summary>
    /// Empties the buffers but keeps the MeshInfo entries and materials. blit therefore still
    /// submits a mesh, with no triangles, for textures not drawn since the last clear.
    /// </summary>
    public void clear()
    {
        foreach(MeshInfo info in meshinfos.Values)
        {
            info.index = 0;
            info.vertices.Clear();
            info.uvs.Clear();
            info.colors.Clear();
            info.indices.Clear();
        }
        
    }

    /// <summary>
    /// Call after the frame's draw calls. Graphics.DrawMesh submits for the current frame only, so
    /// blit is needed every frame something should show.
    /// </summary>
    public void blit()
    {
        if(incipient_texture_order != null)
        {
            // Matching is by name: a name listed twice, or two textures sharing a name, produce
            // repeated entries. Textures first drawn after this point are absent from the order.
            texture_order.Clear();
            foreach(string texture_name in incipient_texture_order)
            {
                foreach(Texture texture in meshinfos.Keys)
                {
                    if(texture.name == texture_name)
                    {
                        texture_order.Add(texture);
                    }
                }
            }
            this.incipient_texture_order = null;
        }

        if(texture_order.Count == 0)
        {
            foreach(MeshInfo info in meshinfos.Values)
            {
                info.mesh.Clear();
                // Vertices are set before triangles so every index refers to an existing vertex
                // when the triangles are assigned.
                info.mesh.SetVertices(info.vertices);
                info.mesh.SetColors(info.colors);
                info.mesh.uv = info.uvs.ToArray();
                info.mesh.triangles = info.indices.ToArray();
                Graphics.DrawMesh(info.mesh, Matrix4x4.identity, info.material, layer, camera);
            }
        }
        else
        {
            // In this branch, textures missing from texture_order are not drawn at all.
            foreach(Texture texture in texture_order)
            {
                MeshInfo info = meshinfos[texture];
                info.mesh.Clear();
                info.mesh.SetVertices(info.vertices);
                info.mesh.SetColors(info.colors);
                info.mesh.uv = info.uvs.ToArray();
                info.mesh.triangles = info.indices.ToArray();
                Graphics.DrawMesh(info.mesh, Matrix4x4.identity, info.material, layer, camera);
            }
        }
    }
}
