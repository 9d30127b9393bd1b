namespace TXTWorld
{
  // A teleporter pad: touching it sends you to the pad of the same colours in another room, where you arrive paused.
  public class Portal:TXTEntity
  {
    public Portal (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p == null) {
        return;
      }
      p.eat_bump = true;
      for (int rm_x = 0; rm_x < room.txt.rooms_wide; rm_x++) {
        for (int rm_y = 0; rm_y < room.txt.rooms_high; rm_y++) {
          Room other = room.txt.rooms [rm_x, rm_y];
          if (other == room) {
            continue;
          }
          foreach (Portal twin in other.findEntities<Portal>()) {
            if (twin.fgc == fgc && twin.bgc == bgc) {
              if (PermaState.used_second_door) {
                room.txt.sounds.play ("stairs IRL");
              } else {
                room.txt.sounds.play ("stairs");
              }
              room.switchRooms (p, new Vect2i (rm_x, rm_y), twin.location, true);
              return;
            }
          }
        }
      }
    }
  }
}
