using System.Collections.Generic;

namespace TXTWorld {
	// One thing on a room's grid: a glyph that can tick, be touched, block, be pushed and be hit by a sword.
	public class TXTEntity {
		public static Vect2i[] NSEW = { new Vect2i(0, -1), new Vect2i(0, 1), new Vect2i(1, 0), new Vect2i(-1, 0) };

		public Vect2i location, original_location, test_velocity;
		public Room room;
		public int chr, fgc, bgc;
		public int layer = 0;
		public int frames_per_tick = 5, tick_timeout;
		public bool remove, touch_debounce, is_pushable, is_edible;
		public List<Vect2i> solid_offsets = new List<Vect2i> { Vect2i.zero };

		public TXTEntity() {
		}

		public TXTEntity(Vect2i location, Room room, int chr, int fgc, int bgc) {
			this.location = location;
			this.original_location = location;
			this.room = room;
			this.chr = chr;
			this.fgc = fgc;
			this.bgc = bgc;
		}

		public virtual void initialize() {
		}

		public virtual void reset() {
		}

		public virtual void tick() {
		}

		public virtual void renderTo(GridRenderer gr) {
			if (location.x < 0 || location.y < 0 || location.x >= gr.framebuffer.GetLength(0) || location.y >= gr.framebuffer.GetLength(1)) {
				return;
			}
			gr.writeChar(location, (char)chr, fgc, bgc);
		}

		// e moved into me
		public virtual void touchedBy(TXTEntity e) {
		}

		// I moved into e
		public virtual void touched(TXTEntity e) {
		}

		// e is a sword's holder, or null for an explosion
		public virtual void sword(TXTEntity e) {
		}

		public virtual void eaten() {
			remove = true;
		}

		public virtual bool blocks(TXTEntity e) {
			return true;
		}

		public virtual bool blockedBy(TXTEntity e) {
			return false;
		}

		// Touch what is there, push what gives way when pushing, then step if nothing stops us.
		public virtual void moveBy(Vect2i v, bool push = false) {
			test_velocity = v;
			foreach (TXTEntity e in room.entitiesAt(location + v)) {
				if (object.ReferenceEquals(e, this) || e.remove || e.touch_debounce) {
					continue;
				}
				touched(e);
				e.touchedBy(this);
				e.touch_debounce = true;
			}
			if (push) {
				foreach (TXTEntity e in room.entitiesAt(location + v)) {
					if (!object.ReferenceEquals(e, this) && !e.remove && e.pushable(v)) {
						e.push(v);
					}
				}
			}
			if (canMove(v, push)) {
				location += v;
			}
		}

		public bool canMove(Vect2i v, bool push) {
			test_velocity = v;
			List<Vect2i> offsets = solid_offsets ?? new List<Vect2i> { Vect2i.zero };
			foreach (Vect2i o in offsets) {
				if (room.solidAt(location + o + v, this is Player, o == Vect2i.zero, o != Vect2i.zero)) {
					return false;
				}
			}
			foreach (TXTEntity e in room.entitiesAt(location + v)) {
				if (object.ReferenceEquals(e, this) || e.remove) {
					continue;
				}
				if (e.blocks(this) && blockedBy(e) && !(push && e.pushable(v))) {
					return false;
				}
			}
			return true;
		}

		public virtual bool pushable(Vect2i v) {
			return is_pushable && canMove(v, true);
		}

		// Move by v, pushing the chain of pushable things ahead first.
		public void push(Vect2i v) {
			moveBy(v, true);
		}
	}
}
