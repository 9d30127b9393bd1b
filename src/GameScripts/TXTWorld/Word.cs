/*
 * A collectible letter entity with an a copy and a b copy; the copy, together with PermaState's
 * word_as and word_bs lists, picks its colour, and touching it gives it to the player.
 * existing_words records every character already placed, so the second Word with the same
 * character becomes its b copy unless the constructor is told which.
 */
using UnityEngine;
using System.Collections.Generic;
using LANDAREL;

namespace TXTWorld
{
  public class Word:TXTEntity
  {
    public static int words = 0;
    /// <summary>
    /// Clear it with resetExistingWords before building a fresh set of words, or each new word
    /// whose character is already listed is taken as a b copy.
    /// </summary>
    public static List<int> existing_words = new List<int> ();
    public Player p;
    public int a_or_b = 0;

    public Word (Vect2i location, Room room, int chr, int fgc, int bgc, int which = -1) : base(location, room, chr, fgc, bgc) {
      is_pushable = (chr == 247);
      is_edible = true;
      if (which == -1) {
        a_or_b = existing_words.Contains (chr) ? 1 : 0;
      } else {
        a_or_b = which;
      }
      existing_words.Add (chr);
      reset ();
    }

    public static void resetExistingWords () {
      existing_words.Clear ();
    }

    public override void reset () {
      // fgc records what is held: 5 when both copies are held, 13 when only the other copy is, 6
      // when only this copy is, and 14 when neither is.
      if (a_or_b == 0) {
        if (PermaState.word_bs.Contains (chr)) {
          if (PermaState.word_as.Contains (chr)) {
            fgc = 5;
          } else {
            fgc = 13;
          }
        } else {
          if (PermaState.word_as.Contains (chr)) {
            fgc = 6;
          } else {
            fgc = 14;
          }
        }
      } else {
        if (PermaState.word_as.Contains (chr)) {
          if (PermaState.word_bs.Contains (chr)) {
            fgc = 5;
          } else {
            fgc = 13;
          }
        } else {
          if (PermaState.word_bs.Contains (chr)) {
            fgc = 6;
          } else {
            fgc = 14;
          }
        }
      }
    }

    public override void touchedBy (TXTEntity e) {
      Player p = e as Player;
      if (p != null) {
        string article = "a";
        if (InputHandler.rand (1.0f) < 0.3f) {
          article = "an";
        }
        if (fgc == 5) {
          room.txt.setMessage ("You found another purple " + (char)chr + "!");
        } else if (fgc == 13) {
          room.txt.setMessage ("You found a purple " + (char)chr + "!");
        } else if (fgc == 6) {
          room.txt.setMessage ("You found another " + (char)chr + "!");
        } else if (fgc == 14) {
          room.txt.setMessage ("You found " + article + " " + (char)chr + "!");
        }
        // Every pickup scores 7 except the a copy of character 12.
        if (chr != 12 || a_or_b == 1) {
          p.score += 7;
        }
        p.addWord (chr, a_or_b);
        if(PermaState.used_second_door){
          room.txt.sounds.play ("getword IRL");
        } else {
          room.txt.sounds.play ("getword");
        }
        Conductor.tips.addTip ("You got a thing! It looks shiny!", 5.0f, false, "neutral");
        remove = true;
        // Character 231 leaves a copy of itself as a tile in the room definition.
        if (chr == 231) {
          room.definition [location.x, location.y, 0] = 231;
          room.definition [location.x, location.y, 1] = 10;
          p.eat_bump = true;
        }
        // Picking up the b copy of character 247 sets restart_as to 5.
        if (chr == 247 && a_or_b == 1) {
          room.txt.restart_as = 5;
        }
      }
    }
  }
}
