/*
 * Three turn-based roach enemies that share one room. Every 30 turns the queen lays eggs in the
 * free cells around her. Each egg hatches after 8 turns into a cockroach built with original set
 * to false. Cockroaches chase the player and the queen retreats from the player, and neither steps
 * onto the cell the player's sword occupies. On reset, eggs and hatched roaches are removed, while
 * placed roaches and the queen go back to their origin.
 */
using System.Collections.Concurrent;
using UnityEngine;

namespace TXTWorld {
public class Cockroach : TurnBasedEnemy {
	Vect2i origin;
	/// <summary>
	/// Roaches made through the five-argument constructor keep this true and survive reset. The
	/// other constructor defaults it to false, so hatched roaches are removed instead.
	/// </summary>
	bool original = true;
	public Cockroach(Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
		origin = location;
	}
	public Cockroach(Vect2i location, Room room, bool original = false) : base(location, room, 132, 6, 0) {
		origin = location;
		this.original = original;
	}

	public override void reset() {
		if (original) {
			location = origin;
		}
		else {
			remove = true;
		}
	}
	public override void turnBasedTick() {
		Player player = room.findEntity<Player>();
		Vect2i sword_target = Vect2i.zero;
		sword_target = player.location + player.sword_offset;
		if (room.total_time_in_room >= 1800) {
			Conductor.tips.addTip("The cockroaches seem to stand very still most of the time. Maybe you can just run past them.", 0, false, "thinking");
		}

		int dx_abs = Tools.abs(player.location.x - location.x);
		int dy_abs = Tools.abs(player.location.y - location.y);
		// The axis with the larger gap becomes the major direction, and a tie stays on x. Example:
		// a gap of (3, -5) swaps them, giving major (0,-1) and minor (1,0).
		Vect2i major_dir = new Vect2i(Tools.sign(player.location.x - location.x), 0);
		Vect2i minor_dir = new Vect2i(0, Tools.sign(player.location.y - location.y));
		if (dx_abs < dy_abs) {
			Vect2i temp = major_dir;
			major_dir = minor_dir;
			minor_dir = temp;
		}

		Vect2i old_location = location;
		if (location + major_dir != sword_target && room.entityAt<EnemyBlocker>(location + major_dir) == null) {
			moveBy(major_dir);
		}

		// The minor axis is tried only if the major step was refused or produced no movement.
		if (old_location == location && location + minor_dir != sword_target && room.entityAt<EnemyBlocker>(location + minor_dir) == null) {
			moveBy(minor_dir);
		}
	}
}

public class RoachEgg : TurnBasedEnemy {
	int hatch_timer = 0;
	public RoachEgg(Vect2i location, Room room) : base(location, room, 111, 6, 0) { }

	public override void reset() {
		remove = true;
	}
	public override void turnBasedTick() {
		// The pre-increment means the egg hatches on its 8th tick.
		if (++hatch_timer == 8) {
			room.addEntity(new Cockroach(location, room));
			remove = true;
		}
	}
}
public class QueenRoach : TurnBasedEnemy {
	public Vect2i origin;
	public int egg_timer;
	public QueenRoach(Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
		origin = location;
	}

	public override void turnBasedTick() {
		// On every 30th turn the queen lays eggs instead of moving, and the timer restarts.
		if (++egg_timer == 30) {
			egg_timer = 0;
			for (int x = -1; x <= 1; x++) {
				for (int y = -1; y <= 1; y++) {
					if (available(location + new Vect2i(x, y))) {
						room.addEntity(new RoachEgg(location + new Vect2i(x, y), room));
					}
				}
			}
			return;
		}

		Player player = room.findEntity<Player>();
		Vect2i sword_target = Vect2i.zero;
		sword_target = player.location + player.sword_offset;
		// The sign vector toward the player is negated, so the queen backs away. For example, a
		// player below and to the right gives (-1,-1).
		Vect2i advance_dir = -new Vect2i(Tools.sign(player.location.x - location.x), Tools.sign(player.location.y - location.y));

		Vect2i old_location = location;
		if (location + advance_dir != sword_target) {
			moveBy(advance_dir);
		}
		// If the diagonal step fails, the queen tries its horizontal part and then its vertical
		// part, and each is skipped if it lands on the sword cell.
		if (old_location == location && location + new Vect2i(advance_dir.x, 0) != sword_target) {
			moveBy(new Vect2i(advance_dir.x, 0));
		}
		if (old_location == location && location + new Vect2i(0, advance_dir.y) != sword_target) {
			moveBy(new Vect2i(0, advance_dir.y));
		}
	}

	/// <summary>
	/// A cell is free only if it is not solid and holds no entities.
	/// </summary>
	public bool available(Vect2i v) {
		if (room.solidAt(v, false, true, false)) {
			return false;
		}
		if (room.entitiesAt(v).Count > 0) {
			return false;
		}
		return true;
	}
	public override void reset() {
		location = origin;
	}
}
}; // end namespace TXTWorld 
