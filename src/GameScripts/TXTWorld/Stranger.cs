namespace TXTWorld
{
  // Another ☻, who is not you; who is the colour code it was placed with.
  public class Stranger:TXTEntity
  {
    public int who;

    public Stranger (Vect2i location, Room room, int chr, int fgc, int bgc, int who) : base(location, room, chr, fgc, bgc) {
      this.who = who;
    }

    public override void touchedBy (TXTEntity e) {
      if (e is Player) {
        (e as Player).eat_bump = true;
      }
    }
  }
}
