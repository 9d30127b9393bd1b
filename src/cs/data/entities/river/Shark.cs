/*
 * A river enemy that acts every 30 frames, with a random first delay. Each tick it picks a random
 * compass step and takes it only if the target is water holding no entities. A sword hit sends it
 * to (-1,-1), plays a death sound and reports a name drawn from the list through
 * Tools.randOfExhausted. Reset restores original_location.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;

namespace TXTWorld {
public class Shark : Enemy {
	public static List<string> names = new List<string> {
		"Patj",
		"Wennie",
		"Slimele",
		"Kathine",
		"Masdadina",
		"Haustina",
		"Nokminia",
		"RoWindon",
		"Stephepoa",
		"Dovanice",
		"Esty",
		"Elurica",
		"Frencasfiot",
		"Ufferdina",
		"Florich",
		"Charmaline",
		"Algarica",
		"Geordiece",
		"Joth",
		"Elispor",
		"Bath Cheese"
	};

	public Shark(Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
		frames_per_tick = 30;
		tick_timeout = InputHandler.rand(30);
	}
	public override void sword(TXTEntity e) {
		// (-1,-1) is a cell outside any grid index, and reset brings the shark back.
		location = new Vect2i(-1, -1);
		if (PermaState.used_second_door) {
			room.txt.sounds.play("die IRL " + InputHandler.rand(1, 5), 1.0f, 1.0f, false);
		}
		else {
			room.txt.sounds.play("smiledie", 1.0f, 1.0f, false);
		}
		room.txt.setMessage("You killed " + Tools.randOfExhausted("fish names", 0.8f, names) + ".");
	}
	public override void reset() {
		base.reset();
		location = original_location;
	}
	public override void tick() {
		Vect2i freshPos;
		Vect2i toPlayer = room.findEntity<Player>().location - location;
		freshPos = Vect2i.randNSEW();

		if (room.isWater(location + freshPos) && room.entitiesAt(location + freshPos).Count == 0) {
			location += freshPos;
		}
	}
}
} // end namespace TXTWorld 
