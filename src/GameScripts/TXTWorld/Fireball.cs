/*
 * A light source that moves along a float direction. Its position starts at the centre of its cell
 * and gains direction each tick, and flooring gives the cell under it. It calls moveBy only when
 * that cell changes, and flags itself for removal if the move does not land exactly on the target.
 * A Player it touches makes it flag itself and has resetLocation called.
 */
using UnityEngine;

namespace TXTWorld
{
  // The dragon's shot: drifts along its direction, lights its way and kills the player it meets.
  public class Fireball:LightSource
  {
    public Vect2f position;
    public Vect2f direction;

    public Fireball (Vect2i location, Room room, Vect2f direction) : base(location, room, 15, 12, 0) {
      // Starts at the cell's centre: cell (3,5) gives (3.5,5.5), so a direction of 0.25 per tick
      // crosses into the next cell after 2 ticks.
      this.position = new Vect2f (location.x + 0.5f, location.y + 0.5f);
      this.direction = direction;
      light_radius = 1.5f;
      frames_per_tick = 3;
    }

    public override bool blocks (TXTEntity e) {
      return false;
    }

    public override bool blockedBy (TXTEntity e) {
      return !(e is Dragon);
    }

    public override void touched (TXTEntity e) {
      if (e is Player && !remove) {
        remove = true;
        (e as Player).resetLocation ();
      }
    }

    public override void touchedBy (TXTEntity e) {
      touched (e);
    }

    public override void tick () {
      position += direction;
      // Flooring, unlike an int cast, handles negatives: x = -0.2 maps to cell -1, not 0.
      Vect2i target = new Vect2i (Mathf.FloorToInt (position.x), Mathf.FloorToInt (position.y));
      if (target == location) {
        return;
      }
      moveBy (target - location);
      // A move cut short by blocking leaves location short of target, which ends the fireball.
      if (location != target) {
        remove = true;
      }
    }
  }
}
