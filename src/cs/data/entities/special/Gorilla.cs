/*
 * Two grid enemies. Each tick, Lion steps one cell toward the player along a randomly chosen axis,
 * and it ticks faster as the player gets closer. Gorilla roams in its current direction and turns
 * whenever it is blocked. When it has a clear straight line to the player, it charges at double
 * speed. A trapped gorilla that can reach (0,17) escapes along a distance field, removing shrubs
 * as it passes, while the player is held arrested. Gorillas colored 14 or 13 are word pickups that
 * ignore the sword.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using UnityEngine;

namespace TXTWorld {
public class Lion : Enemy {
	public Lion(Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
		frames_per_tick = 60;
	}
	public override void tick() {
		base.tick();
		Player player = room.findEntity<Player>();
		float dist = player.location.distance(location);
		// The tick interval is min(dist + 15, 60) frames, floored. A player 5 cells away gives 20
		// frames, and anything 45 or more away gives 60.
		frames_per_tick = Mathf.FloorToInt(Mathf.Min(dist + 15, 60));
		if (generator == null) {
			generator = room.findClosest<Generator>(location);
		}

		Vect2i dir;

		Vect2i toPlayer = player.location - location;
		if (InputHandler.rand(1.0f) < 0.5f) {
			dir = new Vect2i((int)Mathf.Sign(toPlayer.x), 0);
		}
		else {
			dir = new Vect2i(0, (int)Mathf.Sign(toPlayer.y));
		}
		
		moveBy(dir);
	}
}
public class Gorilla : Enemy {
	public Vect2i dir;

	public bool trapped;
	public bool escaping;
	public int[,] path;

	public bool charging;
	public int charge_cooldown;

	public string name;
	public Gorilla(Vect2i location, Room room, int chr, int fgc, int bgc, bool trapped) : base(location, room, chr, fgc, bgc) {
		frames_per_tick = 12;
		dir = Vect2i.randNSEW();
		this.trapped = trapped;
	}

	public override void reset() {
		if (fgc != 14) {
			return;
		}
		// Only color-14 gorillas change. One of the two word sets is chosen by the room flag, and
		// a gorilla whose chr is already in that set becomes color 13.
		if (room.warren_robinett && PermaState.word_bs.Contains(chr) || !room.warren_robinett && PermaState.word_as.Contains(chr)) {
			fgc = 13;
		}
	}
	public override void sword(TXTEntity e) {
		if (fgc == 14 || fgc == 13) {
			room.txt.setMessage("Your sword doesn't seem to affect the " + (char)5 + ".");
		}
		else {
			base.sword(e);
		}
	}
	public void testTrap() {
		if (trapped == false) {
			return;
		}
		// The field counts distance from (0,17). Any value other than -1 under the gorilla means
		// it has a route, so it starts escaping and the player is arrested.
		path = room.buildDistanceField(new Vect2i(0, 17));
		if (path[location.x, location.y] != -1) {
			room.txt.setMessage("The gorilla gets excited. \"Thank you for freeing me!\"");
			room.findEntity<Player>().arrested = true;
			escaping = true;
		}
	}
	public override void touched(TXTEntity e) {
		if (e is Player) {
			if (fgc == 14 || fgc == 13) {
				Player player = e as Player;
				if (player != null) {
					player.addWord(5, room.warren_robinett ? 0 : 1);
					if (PermaState.used_second_door) {
						room.txt.sounds.play("getword IRL", 1.0f, 1.0f, false);
					}
					else {
						room.txt.sounds.play("getword", 1.0f, 1.0f, false);
					}
					room.txt.setMessage("You found a " + (char)5 + "!");
					remove = true;				
				}
			}
			else {
				base.touched(e);
			}
		}
	}
	/// <summary>
	/// Each tick, shrubs in all four neighbouring cells are removed until the first downhill one is
	/// taken. The gorilla then moves to the first neighbour whose field value is one less than its
	/// own. Reaching column 0 removes it and releases the player.
	/// </summary>
	public void escapeTick() {
		if (location.x == 0) {
			remove = true;
			room.findEntity<Player>().arrested = false;
			return;
		}
		for (int i = 0; i < 4; i++) {
			Vect2i p = location + NSEW[i];
			foreach (TXTEntity e in room.entitiesAt(p)) {
				if (e is Shrub) {
					e.remove = true;
					room.txt.setMessage("The gorilla unlocks the shrub. \"I'm late for work!\"");
				}
			}
			if (path[p.x, p.y] == path[location.x, location.y] - 1) {
				location = p;
				break;
			}
		}
	}

	/// <summary>
	/// Returns a unit step toward dest only if dest shares a row or column with the gorilla and
	/// every cell strictly between them is free of solids and entities. Otherwise it returns zero.
	/// Example: from (2,4) to (6,4), it checks (3,4), (4,4) and (5,4), then returns (1,0).
	/// </summary>
	public Vect2i straightShot(Vect2i dest) {
		Vect2i d = dest - location;
		if (d.x != 0 && d.y != 0) {
			return Vect2i.zero;
		}
		d.x = Tools.sign(d.x);
		d.y = Tools.sign(d.y);

		Vect2i p = location + d;
		do {
			if (room.solidAt(p, false, true, false)) {
				return Vect2i.zero;
			}
			if (room.entitiesAt(p).Count > 0) {
				return Vect2i.zero;
			}
			p += d;
		}
		while (p != dest);
		return d;
	}

	public override void tick() {
		base.tick();
		if (escaping) {
			escapeTick();
			return;
		}
		if (generator == null) {
			generator = room.findClosest<Generator>(location);
		}

		// The cooldown counts down only between charges. A new charge sets it to 10 and drops
		// frames_per_tick from 12 to 6.
		if (!charging && charge_cooldown > 0) {
			charge_cooldown--;
		}
		if (!charging && charge_cooldown == 0) {
			Player player = room.findEntity<Player>();
			Vect2i d = straightShot(player.location);
			if (d != Vect2i.zero) {
				dir = d;
				charging = true;
				charge_cooldown = 10;
		
				frames_per_tick = 6;
			}
		}

		Vect2i old_location = location;
		int tries_remaining = 5;
		// Makes up to 5 move attempts and stops at the first one that works. Each blocked attempt
		// ends any charge, restores 12 frames and rotates dir clockwise on 0 or counter-clockwise
		// on 1.
		do {
			moveBy(dir);
			if (old_location == location) {
				frames_per_tick = 12;
				charging = false;
				switch (InputHandler.rand(0, 2)) {
					case 0: dir = dir.cw(); break;
					case 1: dir = dir.ccw(); break;
				}
			}
			if (location != old_location) {
				break;
			}
		} while (--tries_remaining > 0);
	}
}
} // end namespace TXTWorld 
