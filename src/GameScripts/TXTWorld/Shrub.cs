namespace TXTWorld
{
  // A shrub: the sword cuts it down, and it grows back when the room resets; a grey (7) one never goes.
  public class Shrub:TXTEntity
  {
    public Shrub (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      is_edible = true;
    }

    public override void sword (TXTEntity e) {
      if (fgc == 7 || remove) {
        return;
      }
      remove = true;
      if (PermaState.used_second_door) {
        room.txt.sounds.play ("shrubdie IRL");
      } else {
        room.txt.sounds.play ("shrubdie");
      }
    }
  }
}
