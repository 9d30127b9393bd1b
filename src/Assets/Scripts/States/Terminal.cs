using UnityEngine;

namespace States {
	//A typewriter terminal on a text grid. Text given to queuePrint is word-wrapped to the scroll window and
	//typed out one char every queue_frames_per_char ticks; lines that run past the window's right edge wrap,
	//and a new line below the window scrolls it up.
	public class Terminal : State {
		public GridRenderer text;

		public int fgc;
		public int bgc;
		public int cursor_char;
		public int cursor_blink_length = 30; //frames shown, frames hidden; -1 = always shown
		public Vect2i cursor_at;

		public Vect2i scroll_tl;
		public Vect2i scroll_size;

		public int queue_frames_per_char = 1;
		public int queue_char_timeout;
		public string print_queue = string.Empty;

		public Terminal(string grid_prefab) {
			text = UnityEngine.Object.Instantiate(Resources.Load<GridRenderer>(grid_prefab));
			text.transform.parent = state_object.transform;
			text.transform.position = Tools.addPixelCenterOffset(text.transform.position);

			scroll_tl = Vect2i.zero;
			scroll_size = new Vect2i(text.map_width, text.map_height);
		}

		public void queuePrint(string s) {
			print_queue += Tools.wrapText(s, scroll_size.x);
		}

		public virtual void printChar(char c, int fgc = -1, int bgc = -1) {
			if (fgc == -1) {
				fgc = this.fgc;
			}
			if (bgc == -1) {
				bgc = this.bgc;
			}

			if (c == '\n' || cursor_at.x >= scroll_tl.x + scroll_size.x) {
				cursor_at.x = scroll_tl.x;
				if (cursor_at.y < scroll_tl.y + scroll_size.y - 1) {
					cursor_at.y++;
				} else {
					scrollBy(1);
				}
				if (c == '\n') {
					return;
				}
			}
			text.writeChar(cursor_at, c, fgc, bgc);
			cursor_at.x++;
		}

		//moves the window's text up, blanking the lines that come in at the bottom
		public void scrollBy(int lines) {
			int bottom = scroll_tl.y + scroll_size.y;
			for (int y = scroll_tl.y; y < bottom; y++) {
				for (int x = scroll_tl.x; x < scroll_tl.x + scroll_size.x; x++) {
					if (y + lines < bottom) {
						for (int i = 0; i < 3; i++) {
							text.framebuffer[x, y, i] = text.framebuffer[x, y + lines, i];
						}
					} else {
						text.writeChar(new Vect2i(x, y), ' ', fgc, bgc);
					}
				}
			}
		}

		public override void tick() {
			base.tick();
			if (print_queue.Length > 0) {
				if (queue_char_timeout > 0) {
					queue_char_timeout--;
				} else {
					queue_char_timeout = queue_frames_per_char - 1;
					char c = print_queue[0];
					print_queue = print_queue.Substring(1);
					printChar(c);
				}
			}
		}

		//the cursor goes into the grid only while the mesh is built
		public override void draw() {
			base.draw();
			bool cursor = cursor_at.x < scroll_tl.x + scroll_size.x &&
				(cursor_blink_length < 0 || (time / cursor_blink_length) % 2 == 0);
			if (!cursor) {
				text.rebuildFramebufferMesh();
				return;
			}
			int under = text.framebuffer[cursor_at.x, cursor_at.y, 0];
			text.framebuffer[cursor_at.x, cursor_at.y, 0] = cursor_char;
			text.rebuildFramebufferMesh();
			text.framebuffer[cursor_at.x, cursor_at.y, 0] = under;
		}
	}
}
