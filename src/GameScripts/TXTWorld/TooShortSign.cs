namespace TXTWorld
{
  // A sign the snake is too short to pass: bumping it flashes the Length counter.
  public class TooShortSign:TXTEntity
  {
    public TooShortSign (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p != null) {
        p.flash_turbo = 60;
      }
    }
  }
}
