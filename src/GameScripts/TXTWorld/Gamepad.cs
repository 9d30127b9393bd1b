/*
 * An edible pickup that, when a Player touches it, is flagged for removal, plays the sword sound
 * (its IRL variant after the second door) and shows a gamepad-unlocked message.
 */
using UnityEngine;
using LANDAREL;

namespace TXTWorld
{
  public class Gamepad:TXTEntity
  {
    public Gamepad (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      is_edible = true;
    }

    public override void touchedBy (TXTEntity e) {
      if (e is Player) {
        remove = true;
        if(PermaState.used_second_door){
          room.txt.sounds.play ("sword IRL");
        } else {
          room.txt.sounds.play ("sword");
        }
        room.txt.setMessage ("Gamepad support unlocked!", true);
      }
    }
  }
}
