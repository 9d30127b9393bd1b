/*
 * An edible emitter that, on a 105-tick cycle, shoots beams from its location in the open
 * directions and later clears them. The start and clear times shift by five ticks per foreground
 * colour, so emitters of different colours fire at different ticks. Beams over plain tiles are
 * written into the room definition, while beams over water become LaserTemp entities, and unblast
 * clears both kinds. A Player found on a beam cell is sent back with resetLocation.
 */
using UnityEngine;
using System.Collections.Generic;
using LANDAREL;

namespace TXTWorld
{
  public class Laser:TXTEntity
  {
    private const int cycle_length = 105;
    private const int bp_src = 20;
    private const int ubp_src = 60;
    private const int color_offset = 5;

    private int cycle_pos = 0;

    // the time in the cycle when the laser begins to extend outwards
    private int blast_point;
    // the time in the cycle when the laser begins to retract
    private int unblast_point;

    public Laser (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      // For fgc 12 the beam starts at (20 + 60) % 105 = 80 and clears at (60 + 60) % 105 = 15.
      blast_point = (bp_src + (fgc * color_offset)) % cycle_length;
      unblast_point = (ubp_src + (fgc * color_offset)) % cycle_length;
      frames_per_tick = 1;
      is_edible = true;
    }

    public override void eaten () {
      base.eaten ();
      // Eating the emitter clears both beam tile kinds it may have drawn.
      unblast (205);
      unblast (186);
    }

    public void unblast (byte dest) {
      // Clears every beam of this colour, including beams from other emitters that share it.
      foreach (LaserTemp lt in room.findEntities<LaserTemp>()) {
        if (lt.fgc == fgc) {
          lt.remove = true;
        }
      }
      for (int x = 0; x < 59; x++) {
        for (int y = 0; y < 22; y++) {
          if (room.definition [x, y, 0] == dest && room.definition [x, y, 1] == fgc) {
            room.definition [x, y, 0] = 32;
            room.definition [x, y, 1] = 0;
          }
        }
      }
    }

    public override void tick () {
      base.tick ();
      cycle_pos = (cycle_pos + 1) % cycle_length;
      if (cycle_pos == blast_point || cycle_pos == unblast_point) {
        Vect2i direction = new Vect2i (0, -1);
        // Turns clockwise from up, visiting each of the four directions once; colour-9 emitters
        // skip the horizontal ones.
        for (int i = 0; i < 4; i++) {
          direction = direction.cw ();
          if (fgc == 9 && direction.x != 0) {
            continue;
          }
          byte separator = 32;
          byte new_chr = 186;
          if (Mathf.Abs (direction.x) > Mathf.Abs (direction.y)) {
            new_chr = 205;
          }
          if (cycle_pos == unblast_point) {
            unblast (new_chr);
          } else {
            Player p = room.findEntity<Player> ();
            Vect2i test = location + direction;
            // The beam advances while the cell is a separator tile or water and stops at the first
            // entity other than a LaserTemp.
            while ((room.tileAt (test) == separator) || room.isWater (test)) {
              if (new_chr != 32 && p.location == test) {
                p.resetLocation ();
              }
              List<TXTEntity> es_at_t = room.entitiesAt (test);
              if (es_at_t.Count > 0 && !(es_at_t [0] is LaserTemp)) {
                break;
              }
              if (room.isWater (test)) {
                if (new_chr != 32) {
                  room.addEntity (new LaserTemp (test, room, new_chr, this.fgc, 0));
                }
              } else {
                room.definition [test.x, test.y, 0] = new_chr;
                room.definition [test.x, test.y, 1] = (byte)fgc;
              }
              test += direction;
            }
          }
        }
      }
    }
  }
}
