/*
 * A light source of radius 2.25 whose foreground becomes 14 once the megasword has been found.
 */
using UnityEngine;
using LANDAREL;

namespace TXTWorld
{
  public class Sword:LightSource
  {
    public Sword (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      light_radius = 2.25f;
      if (PermaState.found_megasword) {
        this.fgc = 14;
      }
    }
  }
}
