namespace TXTWorld
{
  // A crate (■) or boulder (0): pushed along by whoever walks into it; it goes back when the room resets.
  public class Crate:TXTEntity
  {
    public Crate (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      is_pushable = true;
    }

    public override bool blockedBy (TXTEntity e) {
      return true;
    }

    public override void reset () {
      base.reset ();
      location = original_location;
    }
  }
}
