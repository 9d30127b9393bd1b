namespace TXTWorld
{
  // Marks where the police put the player they arrest.
  public class Jail:TXTEntity
  {
    public Jail (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      room.jail_pos = location;
      remove = true;
    }
  }
}
