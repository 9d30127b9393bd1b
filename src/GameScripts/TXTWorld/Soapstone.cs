/*
 * On a player's touch, gives the player the soapstone, shows a message and plays a sound. It
 * records the find (and the super find) in PermaState, saves it at once, and flags itself for
 * removal.
 */
namespace TXTWorld
{
  // Orange soapstone: lets you write messages (Enter / B); the super one adds a phrase.
  public class Soapstone:TXTEntity
  {
    public bool super_soapstone;

    public Soapstone (Vect2i location, Room room, int chr, int fgc, int bgc, bool super_soapstone) : base(location, room, chr, fgc, bgc) {
      this.super_soapstone = super_soapstone;
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p != null) {
        p.has_soapstone = true;
        room.txt.setMessage ("You found some orange soapstone!");
        if (PermaState.used_second_door) {
          room.txt.sounds.play ("getkey IRL");
        } else {
          room.txt.sounds.play ("getkey");
        }
        PermaState.found_soapstone = true;
        if (super_soapstone) {
          // found_soapstone is set as well, so a super one counts as both.
          PermaState.found_super_soapstone = true;
        }
        PermaState.save ();
        remove = true;
      }
    }
  }
}
