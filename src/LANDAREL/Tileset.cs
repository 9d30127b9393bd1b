using LANDAREL;

using UnityEngine;

namespace LANDAREL
{
  [CreateAssetMenu(menuName = "LandaRel/Tileset")]
  public class Tileset : ScriptableObject
  {
    public float z_depth = 0;
    public Sprite[] tile_variants;
    AABB2[] tile_variant_uvs;
    [Tooltip("Straight tile borders, named after compass directions. Two variants each.")]
    public Sprite n1, n2, e1, e2, s1, s2, w1, w2;
    [Tooltip("Convex tile corners, named after compass directions")]
    public Sprite cv_nw, cv_ne, cv_sw, cv_se;
    [Tooltip("Concave tile corners, named after compass directions")]
    public Sprite cc_nw, cc_ne, cc_sw, cc_se;
    
    public void Init()
    {
      // Must run before GetTileUVRect. TileRenderer2D.Awake calls it.
      tile_variant_uvs = new AABB2[tile_variants.Length];
      for (int ii = 0; ii < tile_variants.Length; ii++)
      {
        tile_variant_uvs[ii] = GetUVs(tile_variants[ii]);
      }
    }
    private AABB2 GetUVs(Sprite spr)
    {
      var tex = spr.texture;
      if (tex != null)
      {
        AABB2 uvs = AABB2.FromRect(spr.textureRect);
        // note that the bottom-left of the texture is (0,0) not the top-left
        // So **DON'T CHANGE THE LOCATIONS OF THE UV COORDS**
        Vector2 half_texel = new Vector2(0.5f / tex.width, 0.5f / tex.height);
        // Converts the pixel rect to 0..1 texture space.
        uvs /= new Vector3(tex.width, tex.height);
        // don't sample half-in the next texel over along the edges
        uvs.min += half_texel;
        uvs.max -= half_texel;
        return uvs;
      }
      else
      {
        // With no texture, the sprite maps to the full 0..1 range.
        return new AABB2(new Vector3(0, 0), new Vector3(1, 1));
      }
    }

    public AABB2 GetTileUVRect(int xpos, int ypos, int stride)
    {
      if (tile_variants.Length == 0) return AABB2.ZERO;
      // Choose the variant number based on the ingredients
      int variant = Util.ShittyHash(xpos + ypos * stride);
      variant %= tile_variants.Length;

      // Get the quad
      return tile_variant_uvs[variant];      
    }
  }
}
