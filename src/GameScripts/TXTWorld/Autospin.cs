/*
 * A pickup: when a Player touches it, it sets the player's autospin to 120, shows a message, and
 * plays the sword sound, or its IRL variant once PermaState.used_second_door is set. Then it flags
 * itself for removal.
 */
namespace TXTWorld
{
  public class Autospin:TXTEntity
  {
    public Autospin (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    // Fuel for the autosword: the HUD shows it as 6 cells of 20.
    public override void touchedBy (TXTEntity e) {
      // Any other entity touching it has no effect.
      Player p = e as Player;
      if (p != null) {
        p.autospin = 120;
        room.txt.setMessage ("You found autosword fuel!");
        if (PermaState.used_second_door) {
          room.txt.sounds.play ("sword IRL");
        } else {
          room.txt.sounds.play ("sword");
        }
        remove = true;
      }
    }
  }
}
