/*
 * Puts the permanently found items back into the room, then removes itself. The sword, candle,
 * boots, soapstone and bridge go in a row two cells below the location, two cells apart, with the
 * bridge one cell further along. Found keys go one per cell along the location's own row, and key
 * offset 11 is skipped. Pending room additions are flushed before the spawner flags itself for
 * removal.
 */
using System.Collections.Concurrent;
using UnityEngine;

namespace TXTWorld {
public class FoundSpawner : TXTEntity {

	public FoundSpawner(Vect2i location, Room room) {
		Vect2i at = location + new Vect2i(0, 2);
		if (PermaState.found_sword) {
			room.addEntity(new Sword(at, room, 124, 12, 0));
			at.x += 2;
		}
		if (PermaState.found_candle) {
			room.addEntity(new Candle(at, room, 141, 12, 0));
			at.x += 2;
		}
		if (PermaState.found_boots) {
			room.addEntity(new Boots(at, room, 91, 12, 0));
			at.x += 2;
		}
		if (PermaState.found_soapstone) {
			room.addEntity(new Soapstone(at, room, 22, 14, 0, false));
			at.x += 2;
		}
		// The bridge is left out when the room's player_color is 2.
		if (PermaState.found_bridge && room.txt.player_color != 2) {
			at.x += 1;
			room.addEntity(new Bridge(at, room));
			at.x += 2;
		}

		at = location;
		foreach (int allowed_key_offset in PermaState.found_keys) {
			if (allowed_key_offset == 11) {
				continue;
			}
			room.addEntity(new Key(at, room, 12, allowed_key_offset, 0));
			at.x += 1;
		}

		room.addRemoveEntities();
		remove = true;
	}
}
} // end namespace TXTWorld 
