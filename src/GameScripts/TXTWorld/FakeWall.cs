/*
 * Stands in for a wall cell: its constructor takes that cell's character and colours from the room
 * definition, then blanks the cell underneath. The first touch by a Player plays the secret sound
 * and flags it for removal.
 */
namespace TXTWorld
{
  // Looks like the wall it stands in, but lets you through; it crumbles once found.
  public class FakeWall:TXTEntity
  {
    public FakeWall (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      // These copies must come before the definition is overwritten below, or the entity would
      // copy the blank cell.
      this.chr = room.definition [location.x, location.y, GridRenderer.CHARACTER];
      this.fgc = room.definition [location.x, location.y, GridRenderer.FGC];
      this.bgc = room.definition [location.x, location.y, GridRenderer.BGC];
      // Overwrites the cell with a space in colours 7 and 0, so the room's grid no longer holds
      // the wall there.
      room.definition [location.x, location.y, GridRenderer.CHARACTER] = 32;
      room.definition [location.x, location.y, GridRenderer.FGC] = 7;
      room.definition [location.x, location.y, GridRenderer.BGC] = 0;
    }

    public override bool blocks (TXTEntity e) {
      return false;
    }

    public override void touchedBy (TXTEntity e) {
      // The remove check plays the secret sound only once.
      if (e is Player && !remove) {
        if (PermaState.used_second_door) {
          room.txt.sounds.play ("secret IRL");
        } else {
          room.txt.sounds.play ("secret");
        }
        remove = true;
      }
    }
  }
}
