namespace TXTWorld
{
  // A thrown candle flame: it flies until something stops it, then keeps burning there and lights the room.
  public class Flame:LightSource
  {
    public Vect2i direction;
    public bool flying = true;

    public Flame (Vect2i location, Room room, Vect2i direction) : base(location, room, 139, 12, 0) {
      this.direction = direction;
      light_radius = 3.5f;
      frames_per_tick = 2;
    }

    public override bool blocks (TXTEntity e) {
      return false;
    }

    public override bool blockedBy (TXTEntity e) {
      return !(e is Player);
    }

    public override void tick () {
      chr = 139 + room.txt.time / 10 % 3;
      if (!flying) {
        return;
      }
      Vect2i old_location = location;
      moveBy (direction);
      if (location == old_location) {
        flying = false;
      }
    }

    public override void renderTo (GridRenderer gr) {
      gr.writeChar (location, (char)chr, fgc, 16);
    }
  }
}
