/*
 * Calls resetLocation on any Player that touches it; other entities are ignored.
 */
namespace TXTWorld
{
  // A spike: touching it kills.
  public class CornerSpike:TXTEntity
  {
    public CornerSpike (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public override void touchedBy (TXTEntity e) {
      if (e is Player) {
        (e as Player).resetLocation ();
      }
    }
  }
}
