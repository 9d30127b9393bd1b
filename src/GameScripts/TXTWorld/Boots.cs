/*
 * A pushable pickup that gives a Player the boots already worn, shows a message, plays the key
 * sound (the IRL variant after the second door) and flags itself for removal.
 */
namespace TXTWorld
{
  public class Boots:TXTEntity
  {
    public Boots (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      is_pushable = true;
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p != null) {
        p.has_boots = true;
        p.boots_on = true;
        room.txt.setMessage ("You put on the autocorrect skates!");
        if (PermaState.used_second_door) {
          room.txt.sounds.play ("getkey IRL");
        } else {
          room.txt.sounds.play ("getkey");
        }
        // PermaState is saved only on the first find, not on later pickups.
        if (!PermaState.found_boots) {
          PermaState.found_boots = true;
          PermaState.save ();
        }
        remove = true;
      }
    }
  }
}
