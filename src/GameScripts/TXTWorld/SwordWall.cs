/*
 * When a player's sword hits it, flags itself for removal and plays a crash sound. Swords of other
 * entities, and hits after removal, do nothing.
 */
namespace TXTWorld
{
  // A cracked wall that the sword breaks.
  public class SwordWall:TXTEntity
  {
    public SwordWall (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public override void sword (TXTEntity e) {
      if (!(e is Player) || remove) {
        return;
      }
      remove = true;
      if (PermaState.used_second_door) {
        room.txt.sounds.play ("crash IRL");
      } else {
        room.txt.sounds.play ("crash");
      }
    }
  }
}
