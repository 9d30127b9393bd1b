/*
 * A shot that calls moveBy with its direction on each of its ticks and flags itself for removal
 * when a move leaves it in place. Touching a Player from either side flags it and calls the
 * player's resetLocation, and a sword hit flags it too.
 */
namespace TXTWorld
{
  // A Shooter's shot: flies straight until something stops it, and kills the player it meets.
  public class Bullet:TXTEntity
  {
    public Vect2i direction;

    public Bullet (Vect2i location, Room room, Vect2i direction) : base(location, room, 249, 15, 0) {
      this.direction = direction;
      frames_per_tick = 2;
    }

    public override bool blockedBy (TXTEntity e) {
      return true;
    }

    public override void touched (TXTEntity e) {
      // The remove check means one bullet calls resetLocation at most once, even if touched and
      // touchedBy both fire.
      if (e is Player && !remove) {
        remove = true;
        (e as Player).resetLocation ();
      }
    }

    public override void touchedBy (TXTEntity e) {
      touched (e);
    }

    public override void sword (TXTEntity e) {
      remove = true;
    }

    public override void tick () {
      Vect2i old_location = location;
      moveBy (direction);
      if (location == old_location) {
        remove = true;
      }
    }
  }
}
