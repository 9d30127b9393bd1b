/*
 * A pushable key; when a Player touches it, that player's flag for the key's foreground colour is
 * set, the colour name is announced, a sound plays and the key is flagged for removal. Each colour
 * is added to PermaState.found_keys and saved only once.
 */
using UnityEngine;
using LANDAREL;

namespace TXTWorld
{
  public class Key:TXTEntity
  {
    public Key (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      is_pushable = true;
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p != null) {
        // Only the colour-4 key in wizards_hut also adds a tip.
        if (fgc == 4 && room == room.txt.wizards_hut) {
          Conductor.tips.addTip ("Those colored quartz deposits sometimes form natural internal gyroscopes, limiting their movement to one axis.", 1.0f, true, "neutral");
        }
        p.keys [fgc] = true;
        room.txt.setMessage ("You found the " + TXTWorld.colors [fgc] + " key!");
        if(PermaState.used_second_door){
          room.txt.sounds.play ("getkey IRL");
        } else {
          room.txt.sounds.play ("getkey");
        }
        if (!PermaState.found_keys.Contains (fgc)) {
          PermaState.found_keys.Add (fgc);
          PermaState.save();
        }
        remove = true;
      }
    }
  }
}
