/*
 * When a Player touches it, it sets the player's eat_bump flag and plays the speak sound, or its
 * IRL variant once PermaState.used_second_door is set. It does not remove itself.
 */
namespace TXTWorld
{
  public class Dev:TXTEntity
  {
    public Dev (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p != null) {
        p.eat_bump = true;
        if (PermaState.used_second_door) {
          room.txt.sounds.play ("speak IRL");
        } else {
          room.txt.sounds.play ("speak");
        }
      }
    }
  }
}
