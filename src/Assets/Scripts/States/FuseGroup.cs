using System.Collections.Generic;

namespace States {
	//the running fuses of a state; whoever owns it ticks it
	public class FuseGroup {
		public List<Fuse> fuses = new List<Fuse>();

		public FuseGroup() {
		}

		public void addFuse(Fuse f) {
			fuses.Add(f);
		}

		public Fuse addFuse(float seconds, Fuse.Callback callback, string name = "") {
			Fuse f = new Fuse(seconds, callback, name);
			addFuse(f);
			return f;
		}

		public void tick() {
			//callbacks push and pop states and add fuses, so go over a copy
			foreach (Fuse f in fuses.ToArray()) {
				if (!fuses.Contains(f)) continue;
				f.ticks_left--;
				if (f.ticks_left > 0) continue;
				f.callback(f);
				if (f.repeat) {
					f.arm();
				} else {
					fuses.Remove(f);
				}
			}
		}

		public bool exists(string name) {
			foreach (Fuse f in fuses) {
				if (f.name == name) return true;
			}
			return false;
		}
	}
}
