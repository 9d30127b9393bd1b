/*
 * A pickup that gives a Player the candle, shows a message, plays the key sound (the IRL variant
 * after the second door) and flags itself for removal. PermaState.found_candle is set and saved
 * only on the first find.
 */
namespace TXTWorld
{
  public class Candle:TXTEntity
  {
    public Candle (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p != null) {
        p.has_candle = true;
        room.txt.setMessage ("You found a candle!");
        if (PermaState.used_second_door) {
          room.txt.sounds.play ("getkey IRL");
        } else {
          room.txt.sounds.play ("getkey");
        }
        if (!PermaState.found_candle) {
          PermaState.found_candle = true;
          PermaState.save ();
        }
        remove = true;
      }
    }
  }
}
