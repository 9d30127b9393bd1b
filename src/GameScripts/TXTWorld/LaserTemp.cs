/*
 * A plain entity that marks a laser beam cell over water, which unblast later removes.
 */
using UnityEngine;
using LANDAREL;

namespace TXTWorld
{
  public class LaserTemp:TXTEntity
  {
    public LaserTemp (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }
  }
}
