namespace TXTWorld
{
  // A door that opens once the room's enemies are dead.
  public class KillLock:TXTEntity
  {
    public KillLock (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public override void tick () {
      if (room.findEntity<Enemy> () == null) {
        if (PermaState.used_second_door) {
          room.txt.sounds.play ("openlock IRL");
        } else {
          room.txt.sounds.play ("openlock");
        }
        remove = true;
      }
    }
  }
}
