/*
 * A can that a sword hit tips over: sword picks the spill direction away from the hitter and sets
 * spillage to 1, and each tick then paints one more cell to that side until four cells are
 * covered. fgc 6 marks the poop variant, which only changes the messages.
 */
using UnityEngine;
using LANDAREL;

namespace TXTWorld
{
  public class Paint:TXTEntity
  {
    public int spillage = 0;
    public bool poop;
    public int dir = 1;

    public Paint (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      poop = fgc == 6;
    }

    public override void tick () {
      // spillage 0 means untouched and 5 means finished; ticks at 1 to 4 paint the cells at
      // offsets 1 to 4 in dir.
      if (spillage == 0 || spillage > 4) {
        return;
      }
      room.definition [location.x + spillage * dir, location.y, 0] = 177;
      room.definition [location.x + spillage * dir, location.y, 1] = (byte)fgc;
      room.definition [location.x + spillage * dir, location.y, 2] = 0;
      spillage += 1;
    }

    public override void touchedBy (TXTEntity e) {
      if (e is Player) {
        // Messages appear only before or after the spill, not while it is running.
        if (spillage == 0 || spillage > 4) {
          if (spillage > 0) {
            room.txt.setMessage ("What a mess!");
          } else if (poop) {
            room.txt.setMessage ("It's a bucket of poop.");
          } else {
            room.txt.setMessage ("It's a can of orange paint.");
          }
        }
      }
    }

    public override void sword (TXTEntity player) {
      if (spillage == 0) {
        if (player.location.x > location.x) {
          dir = -1;
        }
        if (poop) {
          room.txt.setMessage ("You spill the bucket of poop!");
        } else {
          room.txt.setMessage ("You spill the can of paint!");
        }
        spillage = 1;
        if (dir == 1) {
          chr = 67;
        } else {
          chr = 68;
        }
        if(PermaState.used_second_door){
          room.txt.sounds.play ("paintspill IRL");
        } else {
          room.txt.sounds.play ("paintspill");
        }
      }
    }
  }
}
