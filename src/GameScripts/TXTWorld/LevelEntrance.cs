/*
 * A mind-stone entity whose background colour decides what touching it does: move the player to
 * the matching stone in another room, push another game's transition, or end the gauntlet. A stone
 * is bricked off, drawn with a different character and refusing use, once the reward tied to its
 * colour is recorded in PermaState, but that check is skipped in stealth, bomb and snake modes.
 * Most branches arrest the player and add a Fuse that later releases them and chooses a restart
 * through restart_as and restart_color.
 */
using UnityEngine;
using LANDAREL;

namespace TXTWorld
{
  public class LevelEntrance:TXTEntity
  {
    /// <summary>
    /// True once the stone's reward is held; touchedBy then only shows a message.
    /// </summary>
    private bool bricked_off = false;

    public LevelEntrance (Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
      // In these modes every stone starts open, whatever the saved progress.
      if (!room.txt.stealth_mode && !room.txt.bomb_mode && !room.txt.snake_mode) {
        if (this.bgc == 2 && PermaState.found_snake) {
          bricked_off = true;
        }
        if (this.bgc == 3 && PermaState.found_bridge) {
          bricked_off = true;
        }
        if (this.bgc == 4 && PermaState.found_bombs) {
          bricked_off = true;
        }
        if (this.bgc == 6 && PermaState.found_demons) {
          bricked_off = true;
        }
        if (this.bgc == 7 && PermaState.found_sword) {
          bricked_off = true;
        }
        if (this.bgc == 9 && PermaState.word_bs.Contains (235)) {
          bricked_off = true;
        }
        if (this.bgc == 13 && PermaState.word_bs.Contains (157)) {
          bricked_off = true;
        }
      }
      if (bricked_off) {
        this.chr = 176;
      } else {
        this.chr = 233;
      }
    }

    public void checkExit(int word, string stone){
      // Taken at touch time, so the story plays only if the word was in word_as but not yet in
      // word_bs before the transition.
      bool korn_available = PermaState.word_as.Contains(word) && !PermaState.word_bs.Contains(word);
      // After 1.5 seconds the fuse bricks the stone off, but only if the word has since been added
      // to word_bs.
      room.txt.fuses.addFuse (new States.Fuse (1.5f, (States.Fuse f) => {
        if (PermaState.word_bs.Contains (word)) {
          bricked_off = true;
          chr = 176;
          room.txt.setMessage ("You wrench the " + ((char)word) + " from " + stone + "!");
          if(PermaState.used_second_door){
            room.txt.sounds.play ("getword IRL");
          } else {
            room.txt.sounds.play ("getword");
          }
          if(korn_available){
            Player.playStory(word);
          }
        }
      }, "Brick off after " + stone));
    }

    public override void touchedBy (TXTEntity e) {
		Player p = e as Player;
		if (p == null) {
			return;
		}

      if (bricked_off) {
        room.txt.setMessage ("This mind-stone has gone cool to the touch.");
        return;
      }
      p.eat_bump = true;
      if(PermaState.used_second_door){
        room.txt.sounds.play ("stairs IRL");
      } else {
        room.txt.sounds.play ("stairs");
      }
      // Colour 1 pushes no transition; it moves the player to the colour-1 stone in another room.
      if (bgc == 1) {
        portalTransition (p, bgc);
        room.txt.setMessage ("The world shifts as you touch Gleeok's mind-stone.");
      } else if (bgc == 2 && !PermaState.found_snake) {
        room.txt.conductor.pushTransition ("BikerChicks.BikerChicks");
        room.txt.restart_as = 0;
      } else if (bgc == 3) {
        p.arrested = true;
        ChessInvaders.Options.ai_quant = 1;
        room.txt.conductor.pushTransition ("ChessInvaders.ChessInvaders");
        room.txt.fuses.addFuse (new States.Fuse (0.1f, (States.Fuse f) => {
          p.arrested = false;
          // A found bridge restarts with restart_as 0 and restart_color 2.
          if (PermaState.found_bridge) {
            room.txt.restart_as = 0;
            room.txt.restart_color = 2;
            PermaState.save ();
          } else {
            room.txt.setMessage ("You emerge from Efti's mind-stone empty-handed.");
          }
        }, "Get bridge"));
      } else if (bgc == 4 && !PermaState.found_bombs) {
        p.arrested = true;
        room.txt.conductor.pushTransition ("LOMA.LOMA");
        room.txt.fuses.addFuse (new States.Fuse (0.1f, (States.Fuse f) => {
          p.arrested = false;
          if (PermaState.found_bombs) {
            room.txt.restart_as = 0;
          }
        }, "Restart if found bombs"));
      } else if (bgc == 6 && !PermaState.found_demons) {
        p.arrested = true;
        SPAXRIS.SPAXRIS.dave_mode = false;
        room.txt.conductor.pushTransition ("GetAge.GetAge");
        room.txt.fuses.addFuse (new States.Fuse (0.1f, (States.Fuse f) => {
          p.arrested = false;
          if (PermaState.found_demons) {
            room.txt.restart_as = 0;
            PermaState.save ();
          } else {
            room.txt.setMessage ("You fail to merge with Dwayne's mind-stone.");
          }
        }, "Restart if found demons"));
      } else if (bgc == 7 && !PermaState.found_sword) {
        // The sword branch checks has_sword itself and bricks the stone off inside its fuse rather
        // than through a PermaState flag.
        room.txt.conductor.pushTransition ("FlappyClicker.FlappyClicker");
        p.arrested = true;
        room.txt.fuses.addFuse (new States.Fuse (1.5f, (States.Fuse f) => {
          p.arrested = false;
          p.compass_timeout = p.compass_max_timeout;
          if (!p.has_sword) {
            p.takeSword ();
            room.txt.setMessage ("You wrench the sword out of Zanthar's mind-stone!");
            if(PermaState.used_second_door){
              room.txt.sounds.play ("sword IRL");
            } else {
              room.txt.sounds.play ("sword");
            }
            bricked_off = true;
            this.chr = 176;
          }
        }, "Get sword"));
      } else if (bgc == 8) {
        p.arrested = true;
        room.txt.conductor.pushTransition ("WIHICS.WIHICS");
        room.txt.fuses.addFuse (new States.Fuse (0.1f, (States.Fuse f) => {
          p.arrested = false;
          room.txt.restart_as = 0;
          room.txt.restart_color = 4;
        }, "Restart after WIHICS"));
      } else if (bgc == 9) {
        room.txt.conductor.pushTransition ("BarberPolePosition.BarberPolePosition");
        checkExit (235, "Sacred Ralph's mind-stone");
      } else if (bgc == 13) {
        SPAXRIS.SPAXRIS.dave_mode = true;
        PermaState.found_spaxris_2 = true;
        room.txt.conductor.pushTransition ("SPAXRIS.SPAXRIS");
        checkExit (157, "Dave's mind-stone");
      } else if (bgc == 12) {
        p.arrested = true;
        room.txt.conductor.pushTransition ("Shaving.Shaving");
        room.txt.fuses.addFuse (new States.Fuse (0.1f, (States.Fuse f) => {
          p.arrested = false;
          room.txt.restart_as = 1;
          Conductor.tips.addTip ("Once, I dreamt I was President Obama. I was conscious only of my happiness as President Obama, unaware that I was myself.  Now I do not know whether I was then a faerie dreaming I was President Obama, or whether I am now President Obama, dreaming I am a faerie.", 10.0f, true, "thinking");
          // Key 11 is granted once, and granting it also sets alarm_off to false.
          if (!PermaState.found_keys.Contains (11)) {
            PermaState.alarm_off = false;
            PermaState.found_keys.Add (11);
            PermaState.save ();
          }
        }, "Restart after shaving"));
      } else if (bgc == 15) {
        p.arrested = true;
        // won_gauntlet is saved before the fade, and after three seconds the previous scene door
        // is loaded.
        PermaState.won_gauntlet = true;
        PermaState.save ();
        Conductor.fade (Transition.LANDARELFadeColor, 1f, 0.0f, true);
        room.txt.fuses.addFuse (new States.Fuse (3.0f, (States.Fuse me) => {
          SaveManager.Instance.LoadToPreviousSceneDoor (Conductor.pause_menu);
        }, ""));
      } else {
        room.txt.setMessage ("This entrance doesn't seem to go anywhere.");
      }
    }
    /// <summary>
    /// Scans every other room for a LevelEntrance with this stone's bgc and switches the player to
    /// the first one found, going column of rooms by column; if none exists the player stays put.
    /// </summary>
    public void portalTransition (Player p, int color) {
      room.txt.draw ();
      for (int rm_x = 0; rm_x < room.txt.rooms_wide; rm_x++) {
        for (int rm_y = 0; rm_y < room.txt.rooms_high; rm_y++) {
          p.eat_bump = true;
          Room new_room_maybe = room.txt.rooms [rm_x, rm_y];
          if (new_room_maybe == room) {
            continue;
          }
          foreach (LevelEntrance tsm in new_room_maybe.findEntities<LevelEntrance>()) {
            if (tsm.bgc == bgc) {
              p.snakeClearWalls ();
              room.switchRooms (p, new Vect2i (rm_x, rm_y), tsm.location, true);
              return;
            }
          }
        }
      }
    }
  }
}
