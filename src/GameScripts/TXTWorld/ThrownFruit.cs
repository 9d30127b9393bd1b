/*
 * Moves by its direction every tick. When a move leaves it in place and it has not been caught, it
 * explodes: it flags itself for removal, plays a bomb sound and writes 255 into layer 4 of the
 * room definition over the 3×3 block around it.
 */
namespace TXTWorld
{
  // A thrown grenade (or pear): it flies until it hits something; the frog catches it, anything else sets it off.
  public class ThrownFruit:TXTEntity
  {
    public Vect2i direction;

    public ThrownFruit (Vect2i location, Room room, Vect2i direction) : base(location, room, 235, 10, 0) {
      this.direction = direction;
      frames_per_tick = 2;
    }

    public override bool blocks (TXTEntity e) {
      return false;
    }

    public override bool blockedBy (TXTEntity e) {
      return !(e is Player);
    }

    public override void touched (TXTEntity e) {
      Frog frog = e as Frog;
      if (frog != null && !remove) {
        remove = true;
        frog.fruited ();
      }
    }

    public override void tick () {
      Vect2i old_location = location;
      moveBy (direction);
      // A fruit already flagged for removal, such as one a frog caught, does not explode.
      if (remove || location != old_location) {
        return;
      }
      remove = true;
      if (PermaState.used_second_door) {
        room.txt.sounds.play ("bomb IRL");
      } else {
        room.txt.sounds.play ("bomb");
      }
      for (int x = location.x - 1; x <= location.x + 1; x++) {
        for (int y = location.y - 1; y <= location.y + 1; y++) {
          // Cells beyond the room's edges are skipped, so a blast at x = 0 covers only columns 0
          // and 1.
          if (x < 0 || x >= Room.width || y < 0 || y >= Room.height) continue;
          room.definition [x, y, 4] = 255;
        }
      }
    }
  }
}
