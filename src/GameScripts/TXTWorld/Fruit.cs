/*
 * An edible entity that, on reset, also returns to its original location.
 */
using UnityEngine;
using LANDAREL;

namespace TXTWorld
{
  public class Fruit:TXTEntity
  {
    public Fruit (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      is_edible = true;
    }

    public override void reset () {
      base.reset ();
      location = original_location;
    }
  }
}
