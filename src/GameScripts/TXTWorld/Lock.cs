namespace TXTWorld
{
  // A door of the colour in bgc: the key of that colour opens it (an orange key is used up).
  public class Lock:TXTEntity
  {
    public Lock (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p == null || remove) {
        return;
      }
      if (!p.keys [bgc]) {
        if (bgc != 12 || p.orange_keys == 0) {
          return;
        }
        p.orange_keys--;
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
