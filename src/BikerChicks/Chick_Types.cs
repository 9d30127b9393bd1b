/*
 * Defines the game's character variants: each subclass of Chick changes a few base hooks to give
 * that rider its own rule. The hooks it overrides are the constructor defaults, resetTurn, move,
 * addMove, die, the collision handlers, draw, and the maxSpecials/special pair. Many variants read
 * or rewrite shared grid state directly: the four-entry grid.chicks array, the eggs cell array,
 * and explosions. The file ends with two crowd entities, Spectator and AnimatedSpectator, which
 * only draw and animate sprites and take no part in play.
 */
using UnityEngine;
using States;
using System.Collections.Generic;

namespace BikerChicks {
  public class Putter : Chick {
    /// <summary>
    /// Flips after every move, so the first move goes through base.move and the next only updates
    /// location and direction, alternating from then on.
    /// </summary>
    private bool leave_wall = true;
    
    public Putter():base() {
      max_moves = 8;
    }
    
    public override void move(Vect2i dir) {
      if (leave_wall) {
        base.move(dir);
      } else {
        location += dir;
        direction = dir;
      }
      leave_wall = !leave_wall;
    }
  }
  
  public class Eensy : Chick {
    bool first_move = true;
    
    /// <summary>
    /// With max_moves at 0 this chick takes no steps of its own; its only action is the one-time
    /// placement in resetTurn.
    /// </summary>
    public Eensy() {
      max_moves = 0;
    }
    
    /// <summary>
    /// Replaces base.resetTurn entirely. On the first call it jumps to an empty cell and never
    /// moves again after that.
    /// </summary>
    public override void resetTurn() {
      if (first_move) {
        location = grid.findCurrentlyEmpty();
      }
      first_move = false;
    }
    
    public override void draw() {}
    
    /// <summary>
    /// Any collision with another chick kills it, whoever the other chick is.
    /// </summary>
    public override void chickCollision(Chick with) {
      die();
    }
  }
  
  public class Incrementy : Chick {
    int turn;
    
    public Incrementy():base() {}
    
    /// <summary>
    /// The move budget grows by one each turn: 3 on the first call, then 4, 5, and so on, capped at
    /// 8 from the sixth call onward. base.resetTurn is not called here.
    /// </summary>
    public override void resetTurn() {
      max_moves = turn+3;
      turn++;
      if (max_moves > 8) {
        max_moves = 8;
      }
    }
  }
  
  public class Decrementy : Chick {
    public Decrementy():base() {}
    
    /// <summary>
    /// The budget is 1 plus 2 for each other living chick. With three rivals alive that gives 7;
    /// with one rival left it gives 3.
    /// </summary>
    public override void resetTurn() {
      base.resetTurn();
      int others = 0;
      // Assumes grid.chicks has exactly four entries.
      for ( int i = 0; i < 4; i++ ) {
        if ( !grid.chicks[i].dead && grid.chicks[i] != this ) {
          others++;
        }
      }
      
      max_moves = 1 + others * 2;
    }
  }
  
  public class Decimatey : Chick {
    public Decimatey() {}
    
    /// <summary>
    /// Clears every egg cell holding color + 1, the value this comparison expects for eggs of the
    /// dying chick's colour.
    /// </summary>
    public override void onDeath(int color) {
      for ( int xx = 0; xx < grid.map_size.x; xx++ ) {
        for ( int yy = 0; yy < grid.map_size.y; yy++ ) {
          if ( grid.eggs[xx,yy] == (color + 1) ) {
            grid.eggs[xx,yy] = 0;
          }
        }
      }
    }
  }

  public class Lasey : Chick {
    private int countdown_to_lase = 30;
    
    public Lasey():base() {}
    
    public override void move(Vect2i move) {
      base.move(move);
      // The countdown drops on every move. From the 30th move on it is at or below zero, so that
      // move and every later one kill all other living chicks.
      if ( 0 >= (countdown_to_lase -= 1) ) {
        for ( int i = 0; i < 4; i++ ) {
          Chick c = grid.chicks[i];
          if ( !c.dead && c != this ) {
            c.die();
          }
        }
      }
    }
  }
  
  public class Marty : Chick {
    public Marty():base() {}
    
    public override int maxSpecials() {
      return 1;
    }
    
    /// <summary>
    /// Kills itself first, then whichever chick findClosest returns.
    /// </summary>
    public override void special() {
      die();
      findClosest().die();
    }
  }
  
  public class Ty : Chick {
    public Ty():base() {
      wins_ties = true;
    }
  }
  
  public class Kamikazey : Chick {
    public Kamikazey():base() {}
    
    /// <summary>
    /// wins_ties doubles as a once-only guard. It is set before the explosions, so any die call
    /// they trigger, including on this chick, returns early, and so does every later call.
    /// </summary>
    public override void die() {
      if ( wins_ties ) {
        return;
      }
      wins_ties = true;
      // Covers a 7x7 square centred on the chick, offsets -3 to 3 on each axis, skipping wall
      // cells.
      for ( int xx = -3; xx < 4; xx++ ) {
        for ( int yy = -3; yy < 4; yy++ ) {
          Vect2i bang = location + new Vect2i(xx,yy);
          if ( !grid.wallAt(bang) ) {
            grid.explosionAt(bang, true);
          }
        }
      }
      base.die();
    }
  }
  
  public class Friendly : Chick {
    public Friendly():base() {}
    
    public override int maxSpecials() {
      return 1;
    }
    
    public override void special() {
      // For each of the four chicks, dir turns clockwise four times from (1,0). This clears eggs
      // on all four orthogonal neighbours and leaves dir back at its start.
      for ( int i = 0; i < 4; i++ ) {
        Vect2i dir = new Vect2i(1,0);
        for ( int j = 0; j < 4; j++ ) {
          Vect2i eggpos = grid.chicks[i].location + dir;
          if ( grid.eggAt(eggpos) ) {
            grid.eggs[eggpos.x,eggpos.y] = 0;
          }
          dir = dir.cw();
        }
      }
    }
  }
  
  public class Invisy : Chick {
    public override void draw() {}
    
    public override void move(Vect2i dir) {
      // Leaves an egg of value 4, not its own colour, and bypasses base.move.
      leaveEgg(location,4);
      location += dir;
      direction = dir;
    }
  }
  
  public class Lucky : Chick {
    public Lucky():base() {}
    
    public override void die() {
      if ( dead ) {
        return;
      }
      // A coin flip: half the time it really dies; otherwise it survives by teleporting.
      if ( InputHandler.rand(1f) < 0.5f ) {
        base.die();
      } else {
        // The old cell is saved before teleporting, so the explosion hits where the chick was, not
        // where it lands.
        Vect2i at = location;
        location = grid.findCurrentlyEmpty();
        grid.explosionAt(at, false);
      }
    }
  }
  
  public class Spy : Chick {
    public Spy():base() {}

    public override void draw() {
      if (dead) return;
      // Draws itself as an egg of its own colour at its location.
      grid.drawEgg(location, color);
    }
  }
  
  public class Choosvisy : Chick {
    bool invisible = false;
    
    public Choosvisy():base() {}
    
    public override void draw() {
      if (!invisible) {
        base.draw();
      }
    }

    public override int maxSpecials() {
      // The special can be used once; after that invisibility is permanent and no specials remain.
      return invisible ? 0 : 1;
    }

    public override void special() {
      invisible = true;
    }
    
    public override void move(Vect2i dir) {
      if ( !invisible ) {
        base.move(dir);
      } else {
        leaveEgg(location,4);
        location += dir;
        direction = dir;
      }
    }
  }
  
  public class Lefty : Chick {
    public Lefty():base() {}
    
    public override void move(Vect2i dir) {
      // Does not call base.move. Its only egg is placed beside the new location, at dir rotated by
      // cw.
      location += dir;
      direction = dir;
      Vect2i left = location + dir.cw();
      if ( grid.isSpace(left) ) {
        leaveEgg(left, color);
      }
    }
  }

  public class Spurs : Chick {
    public Spurs():base() {}
    
    public override void move(Vect2i dir) {
      // Only on a change of heading does it drop an egg one cell ahead along the old direction,
      // before turning.
      if ( dir != direction ) {
        Vect2i egg_at = location + direction;
        leaveEgg(egg_at, color);
      }
      base.move(dir);
    }
  }

  public class Nitro : Chick {
    public bool nitro = false;
    
    public Nitro():base() {}
    
    public override void resetTurn() {
      base.resetTurn();
      nitro = false;
    }
    
    public override void addMove(Vect2i m) {
      base.addMove(m);
      // A zero vector fills the rest of this turn's budget with (1,0) moves through base.addMove,
      // so the fill does not recurse into this override.
      if ( m == Vect2i.zero ) {
        while ( movesLeft() ) {
          base.addMove(new Vect2i(1,0));
        }
      }
    }
    
    public override int maxSpecials() {
      return 1;
    }

    public override void special() {
      nitro = true;
    }
    
    public override void move(Vect2i dir) {
      // In nitro mode the requested dir is ignored; the chick steps twice along its current
      // direction.
      if ( !nitro ) {
        base.move(dir);
      } else {
        base.move(direction);
        base.move(direction);
      }
    }
  }

  public class Inconsisty : Chick {
    public Inconsisty():base() {}

    public override void resetTurn() {
      base.resetTurn();
      // The budget is re-rolled each turn, after base.resetTurn, so it overrides whatever the base
      // set.
      max_moves = InputHandler.rand(3,8);
    }
  }
  
  public class Mimey : Chick {
    public Mimey():base() {}
    
    public override void resetTurn() {
      base.resetTurn();
      // Takes a random colour index from InputHandler.rand(4) each turn.
      color = InputHandler.rand(4);
    }
  }
  
  public class Diagy : Chick {
    public Diagy():base() {}
    
    public override void move(Vect2i dir) {
      // Each cardinal step is turned into a diagonal: (1,0)→(1,1), (0,1)→(-1,1), (-1,0)→(-1,-1),
      // (0,-1)→(1,-1). Any other dir, such as zero, produces no move at all.
      if ( dir == new Vect2i(1,0) ) {
        base.move(new Vect2i(1,1));
      }
      if ( dir == new Vect2i(0,1) ) {
        base.move(new Vect2i(-1,1));
      }
      if ( dir == new Vect2i(-1,0) ) {
        base.move(new Vect2i(-1,-1));
      }
      if ( dir == new Vect2i(0,-1) ) {
        base.move(new Vect2i(1,-1));
      }
    }
  }
  
  public class Selfy : Chick {
    public Selfy():base() {
      
    }

    public override void wallCollision(Vect2i at, bool egg) {
      // Passes through an egg cell whose value is the negation of color + 1; every other collision
      // is handled as usual.
      if ( egg && -grid.eggs[at.x,at.y] == (color + 1) ) {
        return;
      }
      base.wallCollision(at, egg);
    }
  }
  
  public class Boomer : Chick {
    public Boomer():base() {}

    public override void move(Vect2i dir) {
      base.move(dir);
      // Every move also sets off an explosion at a cell chosen by grid.findSpace.
      grid.explosionAt(grid.findSpace(), true);
    }
  }
  
  public class Pushy : Chick {
    public Pushy():base() {}

    public override int maxSpecials() {
      return 1;
    }
    
    public override void special() {
      // Searches outward on both sides perpendicular to the heading, alternating sides and
      // widening by one after each pair. Example: walls at ccw*2 and cw*3 are checked in the order
      // ccw*0, cw*1, ccw*1, cw*2, ccw*2, which hits a wall. It then moves one step away from the
      // first wall found.
      Vect2i dir = direction.cw();
      for ( int i = 0; ; ) {
        dir = -dir;
        if ( dir == direction.cw() ) {
          i++;
        }
        if ( grid.wallAt(location + dir * i) ) {
          break;
        }
      }
      move(-dir);
    }
  }

  public class Switchy : Chick {
    bool leave_walls = false;
    
    public Switchy():base() {}
    
    public override void resetTurn() {
      base.resetTurn();
      // Flips on every resetTurn, so consecutive turns alternate between base.move and a plain
      // position update.
      leave_walls = !leave_walls;
    }

    public override void move(Vect2i dir) {
      if ( leave_walls ) {
        base.move(dir);
      } else {
        location += dir;
        direction = dir;
      }
    }
  }
   
  public class Bulgy : Chick {
    public Bulgy():base() {}
    
    public override void move(Vect2i dir) {
      // Clears eggs on both sides of the current cell before stepping.
      Vect2i left = location + dir.cw(), right = location + dir.ccw();
      if ( grid.eggAt(left) ) {
        grid.eggs[left.x,left.y] = 0;
      }
      if ( grid.eggAt(right) ) {
        grid.eggs[right.x,right.y] = 0;
      }
      base.move(dir);
    }
  }
  
  public class Crashy : Chick {
    public Crashy():base() {}
    
    public override int maxSpecials() {
      return 1;
    }
    
    public override void special() {
      // Clears eggs on the three cells straight ahead. Walls do not stop the scan.
      for ( int i = 1; i < 4; i++ ) {
        Vect2i next = location + direction * i;
        if ( grid.eggAt(next) ) {
          grid.eggs[next.x,next.y] = 0;
        }
      }
    }
  }
  
  public class Widey : Chick {
    public Widey():base() {}
    
    public override void move(Vect2i dir) {
      Vect2i left = location + dir.cw(), right = location + dir.ccw();
      // Drops eggs on both sides of the current cell, then takes a normal step.
      leaveEgg(left, color);
      leaveEgg(right, color);
      base.move(dir);
    }
  }
  
  public class Eggy : Chick {
    public Eggy():base() {}

    public override int maxSpecials() {
      return 1;
    }
    
    public override void special() {
      // On each side it lays up to two eggs, stopping at the first wall on that side.
      for ( int i = 1; i < 3; i++ ) {
        Vect2i dir = location + direction.cw() * i;
        if ( grid.wallAt(dir) ) {
          break;
        }
        leaveEgg(dir, color);
      }
      for ( int i = 1; i < 3; i++ ) {
        Vect2i dir = location + direction.ccw() * i;
        if ( grid.wallAt(dir) ) {
          break;
        }
        leaveEgg(dir, color);
      }
    }
  }
  
  public class Choosy : Chick {
    bool leave_walls = false;
    
    public Choosy():base() {}
    
    public override int maxSpecials() {
      return 1;
    }

    public override void resetTurn() {
      base.resetTurn();
      // Each turn starts with base.move enabled; the special turns it off for the rest of that
      // turn only.
      leave_walls = true;
    }
    
    public override void special() {
      leave_walls = false;
    }

    public override void move(Vect2i dir) {
      if ( leave_walls ) {
        base.move(dir);
      } else {
        location += dir;
        direction = dir;
      }
    }
  }

  public class Skully : Chick {
    public Skully():base() {}
    
    /// <summary>
    /// Empty on purpose so it overrides the base handler: collisions with other chicks have no
    /// effect on this chick.
    /// </summary>
    public override void chickCollision(Chick with) {
    }
  }

  public class Preempty : Chick {
    public Preempty():base() {
      // Priority is taken from color at construction time.
      move_priority = color + 1;
    }
  }

  public class Speedy : Chick {
    public Speedy():base() {
      max_moves = 6;
    }
  }

  public class Murdery : Chick {
    public Murdery():base() {}
    
    public override void move(Vect2i dir) {
      // Kills any other living chick whose Vect2i.distance is under 2, once before stepping and
      // once after, so a rival is caught at both the old position and the new one.
      for ( int i = 0; i < 4; i++ ) {
        Chick c = grid.chicks[i];
        if ( c != this && !c.dead && c.location.distance(location) < 2 ) {
          c.die();
        }
      }
      base.move(dir);
      for ( int i = 0; i < 4; i++ ) {
        Chick c = grid.chicks[i];
        if ( c != this && !c.dead && c.location.distance(location) < 2 ) {
          c.die();
        }
      }
    }
  }

  public class Medusy : Chick {
    public Medusy():base() {
      move_priority = 1;
    }

    public override void setStart(Vect2i where, Vect2i dir, int color) {
      // Starts facing the opposite of the given direction.
      base.setStart(where, -dir, color);
    }

    public void murder() {
      // Scans from the cell ahead to the first wall and kills any chick there facing back toward
      // this one, meaning its direction equals -direction.
      Vect2i murder = location + direction;
      while ( !grid.wallAt(murder) ) {
        for ( int i = 0; i < 4; i++ ) {
          Chick c = grid.chicks[i];
          if ( c.location == murder && c.direction == -direction ) {
            c.die();
          }
        }
        murder += direction;
      }
    }
    
    public override void move(Vect2i dir) {
      // The gaze check runs both before and after the step, so a chick is caught along both lines
      // of sight.
      murder();
      base.move(dir);
      murder();
    }
  }
  
  public class Penulty : Chick {
    public Penulty():base() {}

    public override void move(Vect2i dir) {
      int alive = 0;
      for ( int i = 0; i < 4; i++ ) {
        if (!grid.chicks[i].dead) {
          alive++;
        }
      }
      // When exactly two chicks are alive, every other living chick is killed before this one
      // moves.
      if ( alive == 2 ) {
        for ( int i = 0; i < 4; i++ ) {
          if (!grid.chicks[i].dead && grid.chicks[i] != this) {
            grid.chicks[i].die();
          }
        }
      }
      base.move(dir);
    }
  }
  

  public class Nukey : Chick {
    public Nukey():base() {}

    public override int maxSpecials() {
      return 1;
    }

    public override void special() {
      for ( int i = 0; i < 4; i++ ) {
        if (!grid.chicks[i].dead && grid.chicks[i] != this) {
          grid.chicks[i].die();
        }
      }
    }
  }
  
  public class Scooter : Chick {
    public Scooter():base() {}
    
    public override void move(Vect2i dir) {
      // Only when a wall is directly ahead does it turn 90 degrees, to a random side, before
      // moving.
      if ( grid.wallAt(location + dir) ) {
        if ( InputHandler.rand(1f) < 0.5f ) {
          dir = dir.cw();
        } else {
          dir = dir.ccw();
        }
      }
      base.move(dir);
    }
  }
  
  public class Bumper : Chick {
    bool collided = false;
    
    public Bumper():base() {}

    public override void wallCollision(Vect2i at, bool egg) {
      // The first egg collision is ignored. collided is set after any collision, so a plain wall
      // hit also uses up that one pass.
      if ( !egg || collided ) {
        base.wallCollision(at, egg);
      }
      collided = true;
    }
  }
  
  public class Skipper : Chick {
    public Skipper():base() {}

    public override void move(Vect2i dir) {
      // Every step is doubled in length, for example (0,1) becomes (0,2).
      base.move(dir * 2);
    }
  }
  
  public class Jumper : Chick {
    public Jumper():base() {}

    public override int maxSpecials() {
      return 1;
    }

    public override void special() {
      Vect2i to = grid.findSpace();
      // Moves by the offset to the cell grid.findSpace returns, going through base.move.
      base.move(to - location);
    }
  }
  
  public class Twitchy : Chick {
    int warp_timeout = 0;

    public Twitchy() {}
    
    public override int maxSpecials() {
      return 1;
    }

    public override void move(Vect2i dir) {
      // Draws a new countdown whenever it is exhausted. Example: a draw of 10 gives nine normal
      // moves (10→9…→1); on the tenth the counter reaches 0 and the chick teleports to an empty
      // cell, and the next move draws again.
      if ( warp_timeout <= 0 ) {
        warp_timeout = InputHandler.rand(9, 20);
      }
      if ( 0 < (warp_timeout -= 1) ) {
        base.move(dir);
      } else {
        Vect2i to = grid.findCurrentlyEmpty();
        base.move(to - location);
      }
    }
  }
  
  public class Leaper : Chick {
    public Leaper():base() {}
    
    public override int maxSpecials() {
      return 1;
    }
    
    public override void special() {
      // Moves two cells along the current heading through base.move.
      base.move(direction * 2);
    }
  }
  
  public class Density : Chick {
    public bool used_up = false;

    public Density():base() {}

    public override int maxSpecials() {
      return used_up ? 0 : 1;
    }
    
    public override void special() {
      used_up = true;
      for ( int i = 0; i < grid.map_size.x; i++ ) {
        // Each column is scanned from its largest y downward, and each egg slides toward larger y
        // until the next cell is a wall.
        for ( int j = grid.map_size.y - 1; j >= 0; j-- ) {
          int egg = grid.eggs[i,j];
          if ( egg == 0 ) {
            continue;
          }
          int new_egg = j;
          for ( ; ! grid.wallAt(new Vect2i(i, new_egg+1)); new_egg++ );
          // The cell is cleared before the write, so an egg that cannot move (new_egg == j) is
          // written back and kept.
          grid.eggs[i,j] = 0;
          grid.eggs[i,new_egg] = egg;
        }
      }
      foreach (Chick c in grid.chicks) {
        int prev_y = c.location.y;
        // A chick now inside a wall is pushed toward smaller y. If it reaches y 0 or below, it
        // goes back to its old y and dies.
        while (grid.wallAt(c.location)) {
          c.location.y--;
          if (c.location.y <= 0) {
            c.location.y = prev_y;
            c.die();
            break;
          }
        }
      }
    }
  }
  
  public class Arresty : Chick {
    public bool used_up = false;

    public Arresty():base() {}

    public override int maxSpecials() {
      return used_up ? 0 : 1;
    }
    
    public override void special() {
      used_up = true;
      foreach (Chick other in grid.chicks) {
        if (other != this) {
          // Empties the queued moves of every other chick, dead or alive.
          other.moves.Clear();
        }
      }
    }
  }
  
  public class Potato : Chick {
    public static Sprite potato = null;
    
    public Potato():base() {
      // The sprite is shared by all instances and loaded on the first construction only.
      if ( potato == null ) {
        potato = BikerChicks.art["potato"];
      }
    }

    public override int maxSpecials() {
      return 1;
    }

    public override void special() {
      // The y velocity is the negation of the grid direction's y.
      grid.eg.addEntity(new Particle(grid.sp, potato, gridToPixelPos(location), 
        0.5f, new Vect2f(direction.x, -direction.y) * 20, Vect2f.zero, null, 
        InputHandler.rand(-5,5), InputHandler.rand(360), 1f, -0.01f, 
        0.4f, 0f, 0xffffff, 15, false
      ));
      // The seven cells ahead are checked; any chick there loses its next queued move.
      for (int i = 1; i < 8; i++) {
        Vect2i target = location + direction * i;
        Chick at = grid.chickAt(target);
        if (at != null && at.moves.Count > 0) {
          at.moves.RemoveAt(0);
        }
      }
    }
  }
  
  public class Reversi : Chick {
    public Reversi():base() {}

    public override int maxSpecials() {
      return 1;
    }
    
    public override void special() {
      foreach (Chick c in grid.chicks) {
        if (!c.dead) {
          // Every living chick, this one included, steps back one cell against its heading, and
          // the egg in that cell is cleared.
          c.location -= c.direction;
          grid.eggs[c.location.x, c.location.y] = 0;
        }
      }
    }
  }
  
  public class Wizball : Chick {
    public Wizball():base() {}

    public override int maxSpecials() {
      return 1;
    }

    public override void special() {
      // Explosions on up to four cells ahead, stopping at the first wall.
      for ( int i = 1; i < 5; i++ ) {
        Vect2i dest = location + direction * i;
        if ( grid.wallAt(dest) ) {
          break;
        }
        grid.explosionAt(dest, true);
      }
    }
  }
  
  public class Sideball : Chick {
    public Sideball():base() {}

    public override int maxSpecials() {
      return 1;
    }
    
    public override void special() {
      // Explosions on up to two cells on each side, each side stopping at its own first wall.
      for ( int i = 1; i < 3; i++ ) {
        Vect2i dir = location + direction.cw() * i;
        if ( grid.wallAt(dir) ) {
          break;
        }
        grid.explosionAt(dir, true);
      }
      for ( int i = 1; i < 3; i++ ) {
        Vect2i dir = location + direction.ccw() * i;
        if ( grid.wallAt(dir) ) {
          break;
        }
        grid.explosionAt(dir, true);
      }
    }
  }
  
  public class Swappy : Chick {
    public Swappy():base() {
      move_priority = 1;
    }

    public override int maxSpecials() {
      return 1;
    }

    public override void special() {
      Chick f = findClosest();
      Vect2i old = location;
      // Swaps positions with the closest chick. Headings are left unchanged.
      location = f.location;
      f.location = old;
    }
  }
  
  public class Gregario : Chick {
    public Gregario():base() {}

    public override int maxSpecials() {
      return 1;
    }
    
    public override void special() {
      Chick closest = findClosest();
      Vect2i closer = closest.location - location;
      // Steps one cell toward the closest chick along the axis with the larger gap; ties go to y.
      // Example: an offset of (3,-5) moves (0,-1). With Unity's Mathf.Sign(0) returning 1, an
      // offset of (0,0) moves (0,1).
      if (Mathf.Abs(closer.x) > Mathf.Abs(closer.y)) {
        move(new Vect2i((int) Mathf.Sign(closer.x), 0));
      } else {
        move(new Vect2i(0, (int) Mathf.Sign(closer.y)));
      }
    }
  }
  
  public class Degregario : Chick {
    public Degregario():base() {}

    public override int maxSpecials() {
      return 1;
    }

    public override void special() {
      Chick closest = findClosest();
      Vect2i closer = closest.location - location;
      // Mirror of the approach rule: one step away along the axis with the larger gap. An offset
      // of (3,-5) moves (0,1).
      if (Mathf.Abs(closer.x) > Mathf.Abs(closer.y)) {
        move(new Vect2i(-(int) Mathf.Sign(closer.x), 0));
      } else {
        move(new Vect2i(0, -(int) Mathf.Sign(closer.y)));
      }
    }
  }

  public class Spectator : Entity {
    public Sprite sprite;
    public Vect2f scale;
    public float cycle;
    public float z;
    public SpritePool sp;
    
    public Spectator(SpritePool sp, string sprite, Vect2f position, Vect2f scale, float z = 1) {
      this.sprite = BikerChicks.art[sprite];
      this.position = position;
      this.scale = scale;
      this.sp = sp;
      this.z = z;
      // A random phase in [0,5) so spectators don't hop in unison.
      cycle = InputHandler.rand(5f);
    }
    
    public override void draw() {
      // Time is cut into cycles of 5 units. In the last 2 units the offset follows half a sine
      // wave, 0 up to 20 and back. For example t=4 gives sin(π/2)*20 = 20.
      float t = (entity_group.state.time / 20f + cycle) % 5;
      float blah = 0;
      if (t > 3) {
        blah = Mathf.Sin((t-3)/2 * Mathf.PI) * 20;
      }
      sp.draw(position + new Vect2f(0, blah), z, sprite, scale.x, scale.y, 0, 0xffffff, 1f);
    }
  }
  
  public class AnimatedSpectator : Entity {
    public Dictionary<string, Sprite> anim;
    public float frame;
    public SpritePool sp;
    public Vect2f scale;
    public float z;
    public float frames;
    public bool ping_pong;
    public float frame_vel = 0.2f;
    
    public AnimatedSpectator(SpritePool sp, Dictionary<string, Sprite> anim, Vect2f position, Vect2f scale, float speed, float z = 1, bool ping_pong = true) {
      this.sp = sp;
      this.anim = anim;
      this.position = position;
      this.scale = scale;
      this.z = z;
      this.ping_pong = ping_pong;
      // Each animation sprite is registered with the pool up front so draw can use it.
      foreach (Sprite s in anim.Values) {
        sp.addTexture(s);
      }
      frame_vel = speed;
      // The dictionary keys are expected to be "0", "1", and so on, since draw looks frames up by
      // their index as text.
      frames = anim.Count;
    }
    
    public override void tick() {
      frame += frame_vel;
      // With ping-pong, passing the end reverses at the last frame. Example: frames=4 and speed
      // 0.2 take 3.8 to 4.0, which becomes frame 3 with speed -0.2. Without ping-pong it wraps to
      // 0.
      if (frame >= frames) {
        if (ping_pong) {
          frame_vel = -frame_vel;
          frame = frames-1;
        } else {
          frame = 0;
        }
      } else if (frame < 0) {
        // Dropping below zero reverses direction and restarts from frame 1, not 0.
        frame_vel = -frame_vel;
        frame = 1;
      }
    }
    
    public override void draw() {
      sp.draw(position, z, anim[Mathf.FloorToInt(frame).ToString()], scale.x, scale.y, 0, 0xffffff, 1f);
    }
  }
}
