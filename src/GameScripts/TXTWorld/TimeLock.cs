namespace TXTWorld
{
  // A door worked by the watch: it opens for the player whose clock shows the hour in its colour code.
  public class TimeLock:TXTEntity
  {
    public TimeLock (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p == null || remove) {
        return;
      }
      int hour = p.clock_time / 60 % 12;
      if (hour == 0) {
        hour = 12;
      }
      if (!PermaState.found_watch || hour != fgc) {
        return;
      }
      if (PermaState.used_second_door) {
        room.txt.sounds.play ("openlock IRL");
      } else {
        room.txt.sounds.play ("openlock");
      }
      remove = true;
    }
  }
}
