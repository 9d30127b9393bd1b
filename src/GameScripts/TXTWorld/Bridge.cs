/*
 * A movable bridge entity whose shape is read from a 5x3 area of the utility room, where each
 * marked cell becomes an offset around the bridge's location. While lying in a room it overwrites
 * the room definition under its shape and under a three-cell column at its centre, saving the
 * original bytes so erasePath can put them back. When a Player touches it from another column it
 * is picked up: the path is erased, the entity is flagged for removal and the player's bridge_held
 * points back to it. playerLinkedTick then keeps it at a clamped offset from the holder. renderTo
 * draws the shape and builds the path on the first render while it is not held.
 */
using UnityEngine;
using System.Collections.Generic;
using LANDAREL;

namespace TXTWorld
{
  public class Bridge:TXTEntity
  {
    /// <summary>
    /// Player carrying this bridge, or null while it lies in a room.
    /// </summary>
    public Player held_by = null;
    /// <summary>
    /// Bridge location minus the holder's location, kept current by playerLinkedTick.
    /// </summary>
    public Vect2i held_offset;
    /// <summary>
    /// Saved room bytes, three per solid offset followed by nine for the centre column, in the
    /// order createPath wrote them; null until the first createPath.
    /// </summary>
    private byte[] replaced_bytes = null;

    public Bridge (Vect2i location, Room room) : base(location, room, 219, 9, 0) {
      frames_per_tick = 1;
      layer = 0;
      // Left null; the first createPath, playerLinkedTick or renderTo fills it from the utility
      // room.
      solid_offsets = null;
    }

    public override bool blocks (TXTEntity e) {
      // Blocks only horizontal movement of an entity standing in the bridge's own column, so that
      // column can be walked along vertically but not left sideways.
      return e.location.x == location.x && e.test_velocity.x != 0;
    }

    public void erasePath () {
      int i = 0;
      if (replaced_bytes != null) {
        // Restores in exactly the order createPath saved, so the index i lines up; a change to one
        // loop order must be made in the other too.
        foreach (Vect2i v in solid_offsets) {
          room.definition [location.x + v.x, location.y + v.y, 0] = replaced_bytes [i++];
          room.definition [location.x + v.x, location.y + v.y, 1] = replaced_bytes [i++];
          room.definition [location.x + v.x, location.y + v.y, 2] = replaced_bytes [i++];
        }
        for (int vy = -1; vy < 2; vy++) {
          room.definition [location.x, location.y + vy, 0] = replaced_bytes [i++];
          room.definition [location.x, location.y + vy, 1] = replaced_bytes [i++];
          room.definition [location.x, location.y + vy, 2] = replaced_bytes [i++];
        }
      }
    }

    public void createPath () {
      if (solid_offsets == null) {
        fillOffsets ();
      }
      if (replaced_bytes == null) {
        // Seven solid offsets need 9 + 21 = 30 bytes; the array is allocated once, so the offset
        // count must stay the same between calls.
        replaced_bytes = new byte[9 + (3 * solid_offsets.Count)];
      }
      int i = 0;
      foreach (Vect2i v in solid_offsets) {
        replaced_bytes [i++] = room.definition [location.x + v.x, location.y + v.y, 0];
        replaced_bytes [i++] = room.definition [location.x + v.x, location.y + v.y, 1];
        replaced_bytes [i++] = room.definition [location.x + v.x, location.y + v.y, 2];
        // The tile byte written here is different in dungeon_se than in other rooms.
        room.definition [location.x + v.x, location.y + v.y, 0] = (room == room.txt.dungeon_se) ? (byte)32 : (byte)247;
        room.definition [location.x + v.x, location.y + v.y, 1] = 9;
        room.definition [location.x + v.x, location.y + v.y, 2] = 9;
      }
      // The centre column covers location.y - 1 to location.y + 1.
      for (int vy = -1; vy < 2; vy++) {
        replaced_bytes [i++] = room.definition [location.x, location.y + vy, 0];
        replaced_bytes [i++] = room.definition [location.x, location.y + vy, 1];
        replaced_bytes [i++] = room.definition [location.x, location.y + vy, 2];
        room.definition [location.x, location.y + vy, 0] = (room == room.txt.dungeon_se) ? (byte)176 : (byte)177;
        room.definition [location.x, location.y + vy, 1] = 8;
        room.definition [location.x, location.y + vy, 2] = 0;
      }
    }

    public override void touchedBy (TXTEntity e) {
      // Only a Player outside the bridge's own column can pick it up, and only while nobody holds
      // it.
      if ((e is Player) && held_by == null && e.location.x != location.x) {
        Player e_player = e as Player;
        held_by = e_player;
        held_offset = location - e_player.location;
        e_player.bridge_held = this;
        erasePath ();
        remove = true;
        if (PermaState.used_second_door) {
          room.txt.sounds.play ("pickup bridge IRL");
        } else {
          room.txt.sounds.play ("grenade");
        }
        // found_bridge is saved once, on the first pickup.
        if (!PermaState.found_bridge) {
          PermaState.found_bridge = true;
          PermaState.save ();
        }
      }
    }

    public void playerLinkedTick () {
      if (solid_offsets == null) {
        fillOffsets ();
      }
      if (held_by != null) {
        Player p = held_by;
        // The horizontal offset is never allowed below -3.
        if (held_offset.x < -3) {
          held_offset.x = -3;
        }
        location = p.location + held_offset;
        Vect2i redirect = Vect2i.zero;
        int horizontal_limit = 3;
        int vertical_limit = 1;
        // Near the left edge (x below 3) the offset's y is clamped to -1..1 and x is pinned to 3;
        // redirect records which way to push back if the bridge then covers the player.
        if (location.x < horizontal_limit) {
          if (held_offset.y > 1) {
            held_offset.y = 1;
          }
          if (held_offset.y < -1) {
            held_offset.y = -1;
          }
          location = p.location + held_offset;
          this.location.x = horizontal_limit;
          redirect.x = -1;
        }
        if (location.y < vertical_limit) {
          this.location.y = vertical_limit;
          redirect.y = -1;
        }
        // Mirror of the left edge: with 59 columns and a limit of 3, x is pinned to 59 - 3 - 1 =
        // 55.
        if (location.x >= 59 - horizontal_limit) {
          if (held_offset.y > 1) {
            held_offset.y = 1;
          }
          if (held_offset.y < -1) {
            held_offset.y = -1;
          }
          location = p.location + held_offset;
          location.x = 59 - horizontal_limit - 1;
          redirect.x = 1;
        }
        // Vertical bounds keep y in 1..20 for 22 rows (22 - 1 - 1 = 20).
        if (location.y >= 22 - vertical_limit) {
          this.location.y = 22 - vertical_limit - 1;
          redirect.y = 1;
        }
        bool do_redirect;
        // Shifts the bridge one step at a time until neither its centre column nor any solid
        // offset covers the player, stepping against the edge redirect if one was set, otherwise
        // against the player's last move.
        do {
          do_redirect = false;
          if (p.location.x == location.x && p.location.y >= location.y - 1 && p.location.y <= location.y + 1) {
            do_redirect = true;
          }
          foreach (Vect2i offset in solid_offsets) {
            if (p.location == location + offset) {
              do_redirect = true;
            }
          }
          if (do_redirect) {
            if (redirect != Vect2i.zero) {
              location -= redirect;
            } else {
              location -= p.last_actual_move;
            }
          }
        } while (do_redirect);
        // The offset is recomputed from the clamped and shifted location, so the next tick starts
        // from it.
        held_offset = location - p.location;
      }
    }

    public override void renderTo (GridRenderer gr) {
      if (solid_offsets == null) {
        fillOffsets ();
      }
      foreach (Vect2i offset in solid_offsets) {
        gr.framebuffer [location.x + offset.x, location.y + offset.y, 0] = 219;
        gr.framebuffer [location.x + offset.x, location.y + offset.y, 1] = 9;
        gr.framebuffer [location.x + offset.x, location.y + offset.y, 2] = 0;
      }
      // A held bridge is drawn but leaves the room definition alone.
      if (held_by != null) {
        return;
      }
      if (replaced_bytes == null) {
        createPath ();
      }
    }

    public void fillOffsets () {
      solid_offsets = new List<Vect2i> ();
      for (int vx = 1; vx < 6; vx++) {
        for (int vy = 0; vy < 3; vy++) {
          if (room.txt.utility_room.definition [vx, vy + 15, 0] == 219) {
            solid_offsets.Add (new Vect2i (-3 + vx, -1 + vy));
          }
        }
      }
    }
  }
}
