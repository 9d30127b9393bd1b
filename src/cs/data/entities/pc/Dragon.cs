/*
 * Two pieces of a cave scene. The Altar hides its own glyph and spawns an invisible AltarLight.
 * Each tick the altar moves that light around an ellipse driven by the player's clock time. The
 * altar counts as open while the light is within 1.5 of it. Touching it then plays a sound, starts
 * a transition and schedules a fuse that re-checks word_bs. Once word_bs holds 157, the altar
 * turns to brick for good and its light is removed. The Dragon is a light source with three heads
 * that wander near fixed origins and shoot fireballs. A sword touching any neck or head cell costs
 * it a head. After the last head is lost, it walks east, clearing certain wall glyphs, and dims
 * until it removes itself.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using UnityEngine;

namespace TXTWorld {
/// <summary>
/// Never blocks and draws nothing. Only its location matters, because Altar.isOpen measures it.
/// </summary>
public class AltarLight : LightSource {
	public AltarLight(Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
		light_radius = 1.5f;
	}

	public override bool blockedBy(TXTEntity e) {
		return false;
	}
	public override bool blocks(TXTEntity e) {
		return false;
	}
	public override void renderTo(GridRenderer gr) {
		
	}
}
public class Altar : TXTEntity {
	int original_char;
	bool bricked_off;
	/// <summary>
	/// The real glyph is kept for renderTo. The room is flushed after the light is added and before
	/// testBrick, which looks the light up with findEntity.
	/// </summary>
	public Altar(Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
		original_char = chr;
		this.chr = ' ';
		room.addEntity(new AltarLight(location, room, ' ', fgc, bgc));
		room.addRemoveEntities();
		testBrick();
	}

	public override void tick() {
		base.tick();
		Player player = room.findEntity<Player>();
		// The clock time is shifted by 522 and wrapped at 1440, then mapped onto 0..2π. When
		// clock_time is 918, theta is 0, so the offset is (-7+7, 0) and the light sits on the
		// altar. Elsewhere the x offset spans -14..0 and the y offset spans -3..3.
		float theta = ((player.clock_time + 480 + 42) % 1440) / 1440f * Mathf.PI * 2;
		if (!bricked_off) {
			room.findEntity<AltarLight>().location = location + new Vect2i(-7.0f + Mathf.Cos(theta) * 7f, Mathf.Sin(theta) * 3);
		}
	}

	/// <summary>
	/// This can run again from the fuse after a transition. Removing the light makes isOpen return
	/// false from then on.
	/// </summary>
	public void testBrick() {
		if (PermaState.word_bs.Contains(0x9D)) { //157
			bricked_off = true;
			chr = 0xB0;
			fgc = 7;
			bgc = 8;

			AltarLight light = room.findEntity<AltarLight>();
			if (light != null) {
				light.remove = true;
			}
		}
	}
	public bool isOpen() {
		AltarLight light = room.findEntity<AltarLight>();
		if (light == null) {
			return false;
		}
		return light.location.distance(location) <= 1.5f;
	}

	public override void touchedBy(TXTEntity e) {
		touched(e);
		Player player = e as Player;

		if (player == null) {
			return;
		}
		else if (bricked_off) {
			room.txt.setMessage("This mind-stone has gone cool to the touch.");
		}
		else if (!isOpen()) {
			room.txt.setMessage("Locked by some contraption.");
		}
		else {
			if (PermaState.used_second_door) {
				room.txt.sounds.play("stairs IRL", 1.0f, 1.0f, false);
			}
			else {
				room.txt.sounds.play("stairs", 1.0f, 1.0f, false);
			}
			SPAXRIS.SPAXRIS.dave_mode = true;
			PermaState.found_spaxris_2 = true;
			room.txt.conductor.pushTransition("SPAXRIS.SPAXRIS");
			const int word = 157;
			// This is captured before the transition so the fuse can tell whether word 157 was
			// newly gained while it ran. The story plays only in that case.
			bool korn_available = PermaState.word_as.Contains(word) && !PermaState.word_bs.Contains(word);

			room.txt.fuses.addFuse(new States.Fuse(1.5f, f => {
				testBrick();
				if (PermaState.word_bs.Contains(word)) {
					room.txt.setMessage("You wrench the " + (char)word + " from Dave's mind-stone!");
					if (PermaState.used_second_door) {
						room.txt.sounds.play("getword IRL", 1.0f, 1.0f, false);
					}
					else {
						room.txt.sounds.play("getword", 1.0f, 1.0f, false);
					}
					if (korn_available) {
						Player.playStory(word);
					}
				}
			}, "Brick off after SPAXRIS NG+"));
		}
	}

	public override bool blockedBy(TXTEntity e) {
		return true;
	}
	public override bool blocks(TXTEntity e) {
		return true;
	}
	/// <summary>
	/// The altar always draws at original_location. While it is open and not bricked, it shows an
	/// alternate glyph in colors 7 on 8.
	/// </summary>
	public override void renderTo(GridRenderer gr) {
		int c = chr;
		int f = fgc;
		int b = bgc;
		if (!bricked_off && isOpen()) {
			c = 0xE9;
			f = 7;
			b = 8;
		}

		gr.writeChar(original_location, (char)c, f, b);
	}
}

public class Dragon : LightSource {
	public Vect2i[] heads;
	public Vect2i[] head_origins;
	public int fire_phase;
	public int invincibility_timeout;
	public bool clearing_walls;
	/// <summary>
	/// Heads are processed by index below live_heads, so each lost head drops the highest index.
	/// </summary>
	public int live_heads = 3;

	public Dragon(Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
		light_radius = 3.5f;

		// The head origins are the body cell plus the cells up-right and down-right of it.
		head_origins = new Vect2i[] { location, location + new Vect2i(1, -1), location + new Vect2i(1, 1) };

		heads = new Vect2i[3];
		for (int i = 0; i < 3; i++) {
			heads[i] = head_origins[i];
		}
	}

	/// <summary>
	/// Clears a cell's bottom layer in room.definition to a space if it holds either listed code,
	/// and reports whether it did.
	/// </summary>
	public bool clearTest(Vect2i at) {
		int bottom = room.definition[at.x, at.y, 0];
		if (bottom == ((char)0x38) || bottom == ((char)0xB0)) { //8, light shade
			room.definition[at.x, at.y, 0] = (byte)' ';
			return true;
		}
		return false;
	}
	/// <summary>
	/// Runs each tick after death. If any of the three cells in the current column was cleared, the
	/// dragon moves one column east. Otherwise the light radius drops by 0.5 and is never restored.
	/// Starting from 3.5, the sixth tick without clearing leaves 0.5, which is at most 0.75, so the
	/// dragon is removed.
	/// </summary>
	public void clearTick() {
		bool cleared = clearTest(location);
		if (clearTest(location + new Vect2i(0, -1))) {
			cleared = true;
		}
		if (clearTest(location + new Vect2i(0, 1))) {
			cleared = true;
		}
		if (cleared) {
			 location.x += 1;
		}
		else {
			light_radius -= 0.5f;
			if (light_radius <= 0.75f) {
				remove = true;
			}
		}
	}

	/// <summary>
	/// Hits are ignored during the 10-tick invincibility window and once clearing has begun. Each
	/// hit that counts adds 3 to the score. The final hit also removes every Generator and Bomb,
	/// and sets since_dragon only if it is still 0.
	/// </summary>
	public void bombed() {
		if (invincibility_timeout == 0 && clearing_walls == false) {
			live_heads--;
			room.findEntity<Player>().score += 3;
			if (live_heads > 0) {
				if (PermaState.used_second_door) {
					room.txt.sounds.play("losehead IRL", 1.0f, 1.0f, false);
				}
				else {
					room.txt.sounds.play("losehead", 1.0f, 1.0f, false);
				}
				invincibility_timeout = 10;
			}
			else {
				Conductor.tips.addTip("I guess three heads really aren't better than one.", 3, true, "pout_l");
				Conductor.tips.addTip("You really got ahead of that challenge, though.\n\nI'm sorry.", 6, true, "thinking");
				Conductor.tips.addTip("Heads up: you're the bomb!\n\nOkay, I'll stop.", 10, true, "pout_l");

				if (PermaState.used_second_door) {
					room.txt.sounds.play("explode IRL", 1.0f, 1.0f, false);
				}
				else {
					room.txt.sounds.play("explode", 1.0f, 1.0f, false);
				}
				if (PermaState.since_dragon == 0) {
					PermaState.since_dragon = 1;
				}
				clearing_walls = true;
				location.x += 1;
				chr = ' ';
				
				foreach (Generator generator in room.findEntities<Generator>()) {
					generator.remove = true;
				}
				foreach (Bomb bomb in room.findEntities<Bomb>()) {
					bomb.remove = true;
				}
			}	
		}
	}

	public override void tick() {
		Conductor.tips.addTip("The faerie queene sent that big green thing down here to help with sanitation. Each of the heads served as a sort of multi-tool pipe cleaner.", 5, true, "thinking");
		Player player = room.findEntity<Player>();
		if (clearing_walls) {
			clearTick();
			return;
		}
		if (invincibility_timeout > 0) {
			invincibility_timeout--;
		}

		ThrownFruit apple = room.findEntity<ThrownFruit>();

		// Walks from each origin toward its head, moving one step per axis, and compares every
		// neck cell to the sword cell. The head cell itself is tested after the loop. Example:
		// origin (5,5) and head (3,6) check (5,5), then (4,6), then (3,6).
		for (int i = 0; i < live_heads; i++) {
			Vect2i search = head_origins[i];
			do {
				if (player.has_sword && player.location + player.sword_offset == search) {
					bombed();
					return;
				}
				if (search.x < heads[i].x) search.x += 1;
				if (search.x > heads[i].x) search.x -= 1;
				if (search.y < heads[i].y) search.y += 1;
				if (search.y > heads[i].y) search.y -= 1;
			} while (search != heads[i]);

			if (player.has_sword && player.location + player.sword_offset == search) {
				bombed();
				return;
			}
		}

		// fire_phase cycles through 15 ticks. On the wrap to 0, the roar plays and head 0 fires in
		// the same tick. Heads 1 and 2 fire at phases 3 and 6.
		if (++fire_phase == 15) {
			fire_phase = 0;
			if (PermaState.used_second_door) {
				room.txt.sounds.play("roar IRL", 1.0f, 1.0f, false);
			}
			else {
				room.txt.sounds.play("roar", 1.0f, 1.0f, false);
			}
		}

		for (int i = 0; i < live_heads; i++) {
			if (i * 3 == fire_phase) {
				// The unit vector toward the player gets up to 0.2 of random jitter on each axis.
				Vect2f dir = new Vect2f(player.location - heads[i]).normalized() + new Vect2f(InputHandler.rand(-.2f, .2f), InputHandler.rand(-.2f, .2f));
				room.addEntity(new Fireball(heads[i], room, dir));
			}
		}

		for (int i = 0; i < live_heads; i++) {
			heads[i] += new Vect2i(InputHandler.rand(-1, 2), InputHandler.rand(-1, 2));
			// Each head is clamped to x in [origin-2, origin] and y in [origin-1, origin+1], so it
			// never reaches right of its origin.
			if (heads[i].x < head_origins[i].x - 2) heads[i].x = head_origins[i].x - 2;
			if (heads[i].x > head_origins[i].x + 0) heads[i].x = head_origins[i].x + 0;
			if (heads[i].y < head_origins[i].y - 1) heads[i].y = head_origins[i].y - 1;
			if (heads[i].y > head_origins[i].y + 1) heads[i].y = head_origins[i].y + 1;
		}
	}
	/// <summary>
	/// Neck cells are drawn up to the head but not including it. The head then uses the dragon's
	/// chr, which becomes a space after death.
	/// </summary>
	public override void renderTo(GridRenderer gr) {
		for (int i = 0; i < live_heads; i++) {
			Vect2i search = head_origins[i];
			while (search != heads[i]) {
				gr.framebuffer[search.x, search.y, 0] = '\u003a';
				gr.framebuffer[search.x, search.y, 1] = 2;
				gr.framebuffer[search.x, search.y, 2] = 0;
				if (search.x < heads[i].x) search.x += 1;
				if (search.x > heads[i].x) search.x -= 1;
				if (search.y < heads[i].y) search.y += 1;
				if (search.y > heads[i].y) search.y -= 1;
			}

			gr.framebuffer[heads[i].x, heads[i].y, 0] = chr;
			gr.framebuffer[heads[i].x, heads[i].y, 1] = fgc;
			gr.framebuffer[heads[i].x, heads[i].y, 2] = 0;
		}
	}
}

} // end namespace TXTWorld 
