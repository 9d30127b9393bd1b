namespace TXTWorld
{
  // A message written on the floor. It stays off the grid (-1,-1) so it blocks nothing; the room draws it
  // at original_location, and Enter / B reads it there.
  public class SoapstoneMessage:TXTEntity
  {
    public string text;
    public bool written_by_player;

    public SoapstoneMessage (Vect2i location, Room room, string text, bool written_by_player) : base(location, room, 22, 12, 0) {
      this.text = text;
      this.written_by_player = written_by_player;
      this.location = new Vect2i (-1, -1);
      layer = -1;
    }
  }
}
