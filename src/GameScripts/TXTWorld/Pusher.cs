namespace TXTWorld
{
  // Moves on its own in its direction (0 east, 1 south, 2 west, 3 north), pushing what is in front of it.
  public class Pusher:TXTEntity
  {
    public static Vect2i[] directions = { new Vect2i (1, 0), new Vect2i (0, 1), new Vect2i (-1, 0), new Vect2i (0, -1) };
    public int dir;

    public Pusher (Vect2i location, Room room, int chr, int fgc, int bgc, int dir) : base(location, room, chr, fgc, bgc) {
      this.dir = dir;
    }

    public override bool blockedBy (TXTEntity e) {
      return true;
    }

    public override void reset () {
      base.reset ();
      location = original_location;
    }

    public override void tick () {
      moveBy (directions [dir], true);
    }
  }
}
