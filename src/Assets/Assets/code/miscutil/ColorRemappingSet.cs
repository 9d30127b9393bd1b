using UnityEngine;
using ProtoBuf;

namespace LANDAREL {
/// You'll see this a few times in UI and FaerieFX: a collection of colors that make up a color scheme.
/// The color scheme can be changed by replacing a shader on a UI element or particle and making it use
/// the ColorRemappingSet
[System.Serializable]
[ProtoContract]
public class ColorRemappingSet
{
    /// <summary>
    /// A single shared instance whose fields are public, so changing a field on it changes the
    /// default for every user.
    /// </summary>
    public static readonly ColorRemappingSet FAERIE_DEFAULT =
        new ColorRemappingSet (new Color32(78, 46, 8, 255), // Brown
                               new Color32(169, 169, 169, 255), // Grey
                               new Color32(255, 99, 168, 255), // Pink
                               Color.black);
    
    /// <summary>
    /// The ProtoMember numbers identify each field in serialized data; renumbering or reusing them
    /// stops existing data loading into the right slots.
    /// </summary>
    [ProtoMember (1)]
	public Color red;
    [ProtoMember (2)]
	public Color green;
    [ProtoMember (3)]
	public Color blue;
    [ProtoMember (4)]
	public Color black;

    /// parameterless constructor for serialisation
    public ColorRemappingSet() {
        // These values remain for any member the serialized data does not set.
        this.red = Color.red;
        this.green = Color.green;
        this.blue = Color.blue;
        this.black = Color.black;
    }

    /// full constructor
    public ColorRemappingSet(Color red, Color green, Color blue, Color black) {
        this.red = red;
        this.green = green;
        this.blue = blue;
        this.black = black;
    }
    
    /// taking a reference to a sprite renderer, apply the colour remappings
    /// specified in the ColorRemappingSet
    public void Apply(SpriteRenderer ren) {
        // Renderer.material gives this renderer its own material instance, so the remap does not
        // touch other renderers sharing the asset. The property names must match the shader's.
        ren.material.SetColor("_RedColor", this.red);
        ren.material.SetColor("_GreenColor", this.green);
        ren.material.SetColor("_BlueColor", this.blue);
        ren.material.SetColor("_BlackColor", this.black);
    }
}
} // namespace LANDAREL
