/*
 * Gives the word character 24 to the first player that touches it, with a message, 7 points and a
 * sound, then flags itself for removal. Until then it blinks: colour 14 while time % 30 is below
 * 15, else 6, so time 40 gives 10 and colour 14.
 */
namespace TXTWorld
{
  // A "go here" arrow: reaching it gives the second half of the GO word (↑).
  public class GoHere:TXTEntity
  {
    public const int word = 24;
    public int variant;

    /// <summary>
    /// The drawn character is 24 plus variant, but the word given is always 24.
    /// </summary>
    public GoHere (Vect2i location, Room room, int variant) : base(location, room, 24 + variant, 14, 0) {
      this.variant = variant;
    }

    public override void renderTo (GridRenderer gr) {
      fgc = room.txt.time % 30 < 15 ? 14 : 6;
      base.renderTo (gr);
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p != null && !remove) {
        room.txt.setMessage ("You found a " + (char)word + "!");
        p.score += 7;
        p.addWord (word, 1);
        if (PermaState.used_second_door) {
          room.txt.sounds.play ("getword IRL");
        } else {
          room.txt.sounds.play ("getword");
        }
        remove = true;
      }
    }
  }
}
