/*
 * Counts fire_timeout down each tick and fires on every sixth: it puts an east-moving Bullet in
 * the cell to its right, unless that cell is solid or has any entity.
 */
namespace TXTWorld
{
  // A turret pointing east that fires a Bullet now and then.
  public class Shooter:TXTEntity
  {
    public int fire_timeout = 6;

    public Shooter (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      is_edible = true;
    }

    public override void tick () {
      if (--fire_timeout > 0) {
        return;
      }
      // The timer resets before the blocked check, so a blocked shot waits another six ticks.
      fire_timeout = 6;
      Vect2i at = location + new Vect2i (1, 0);
      if (room.solidAt (at, false) || room.entitiesAt (at).Count > 0) {
        return;
      }
      room.addEntity (new Bullet (at, room, new Vect2i (1, 0)));
    }
  }
}
