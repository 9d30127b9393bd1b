/*
 * A pushable block that refuses pushes across its axis, and goes back to its start cell on reset.
 */
namespace TXTWorld
{
  // A slider that moves only along its axis (direction 0 vertical ↕, 1 horizontal ↔).
  public class TwoWay:TXTEntity
  {
    public int direction;

    public TwoWay (Vect2i location, Room room, int chr, int fgc, int bgc, int direction) : base(location, room, chr, fgc, bgc) {
      this.direction = direction;
      is_pushable = true;
    }

    public override bool blockedBy (TXTEntity e) {
      return true;
    }

    public override bool pushable (Vect2i v) {
      // && binds tighter than ||. A vertical one (0) refuses v = (1,0), a horizontal one (1)
      // refuses v = (0,-1), and any other push goes on to the base check.
      if (direction == 0 && v.x != 0 || direction == 1 && v.y != 0) {
        return false;
      }
      return base.pushable (v);
    }

    public override void reset () {
      base.reset ();
      location = original_location;
    }
  }
}
