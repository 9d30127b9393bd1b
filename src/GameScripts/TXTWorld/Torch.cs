/*
 * An edible light source of radius 1; a Player touching it gets their light radius restored to its
 * maximum, and the torch is flagged for removal.
 */
using UnityEngine;
using LANDAREL;

namespace TXTWorld
{
  public class Torch:LightSource
  {
    public Torch (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      light_radius = 1.0f;
      is_edible = true;
    }

    public override void touchedBy (TXTEntity e) {
      Player p_maybe = e as Player;
      if (p_maybe != null) {
        Player p = p_maybe as Player;
        p.light_radius = p.max_light_radius;
        room.txt.setMessage ("You found a new torch!");
        remove = true;
      }
    }
  }
}
