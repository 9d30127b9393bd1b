/*
 * Vertical slider drawn into a text grid: a top cap at position, height value cells below it, then
 * a bottom cap. Clicks on the caps step the value, drags along the cells set it, and every change
 * redraws.
 */
using UnityEngine;

namespace SoundTest {
	public class Slider {
		public Vect2i position;
		public int height;
		public int value;
		
		public GridRenderer gr;
		
		public Slider(GridRenderer gr, Vect2i position, int height, int value) {
			this.gr = gr;
			this.position = position;
			this.height = height;
			this.value = value;
			redraw();
		}
		
		public float scaleTo(float min, float max) {
			// Maps value 0 to min and height-1 to max; with height 16, value 8 in scaleTo(0.5f, 0)
			// gives about 0.233.
			return min + ((float)value / (float)(height-1)) * (max-min);
		}
		
		public void drag(Vect2i at) {
			if (at.x != position.x || at.y < position.y+1 || at.y > position.y + height) {
				return;
			}
			
			value = at.y - (position.y+1);
			redraw();
		}
		
		public void click(Vect2i at) {
			if (at.x != position.x) {
				return;
			}

			if (at.y == position.y) {
				value--;
			} else if (at.y == position.y + height + 1) {
				value++;
			}
			
			// Clamps the stepped value back into 0..height-1.
			if (value < 0) {
				value = 0;
			}
			if (value >= height) {
				value = height - 1;
			}
			redraw();
		}
		
		public void redraw() {
			gr.framebuffer[position.x, position.y, 0] = 148;
			gr.framebuffer[position.x, position.y, 1] = 6;
			gr.framebuffer[position.x, position.y, 2] = 14;
			gr.framebuffer[position.x, position.y+height+1, 0] = 155;
			gr.framebuffer[position.x, position.y+height+1, 1] = 6;
			gr.framebuffer[position.x, position.y+height+1, 2] = 14;
			
			for (int i = 0; i < height; i++) {
				gr.framebuffer[position.x, position.y+1+i, 0] = (i==value)?64:132;
			}
		}
	}
}
