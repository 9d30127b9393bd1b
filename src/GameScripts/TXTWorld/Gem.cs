/*
 * An edible gem that breaks once layer 4 of the room definition at its cell exceeds 50, unless
 * fireproof is set.
 */
using UnityEngine;
using LANDAREL;

namespace TXTWorld
{
  public class Gem:TXTEntity
  {
    public bool fireproof = false;

    public Gem (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      is_edible = true;
    }

    public override void tick () {
      base.tick ();
      // On breaking it adds one to the room Player's score and leaves a tile with foreground fgc
      // minus 8; fgc 12 leaves foreground 4.
      if (!fireproof && room.definition [location.x,location.y,4] > 50) {
        remove = true;
        (room.findEntity<Player> () as Player).score += 1;
        if(PermaState.used_second_door){
          room.txt.sounds.play ("gembreak IRL " + InputHandler.rand (1, 7));
        } else {
          room.txt.sounds.play ("gembreak");
        }
        room.definition [location.x, location.y, 0] = 177;
        room.definition [location.x, location.y, 1] = (byte)(fgc - 8);
        room.definition [location.x, location.y, 2] = 0;
      }
    }
  }
}
