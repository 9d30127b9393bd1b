using UnityEngine;

namespace Fuses {
	//the Conductor's screen fade: after a delay, the cover's alpha goes from one value to another over some ticks
	public class Fade {
		public Color color = Color.black;
		public float from, to;
		public int delay, length, time;

		public Fade(Color color, float from, float to, float seconds, float delay_seconds) {
			this.color = color;
			this.from = from;
			this.to = to;
			length = Mathf.Max(1, Mathf.RoundToInt(seconds * 60));
			delay = Mathf.RoundToInt(delay_seconds * 60);
		}

		public void tick() {
			if (delay > 0) {
				delay--;
				return;
			}
			if (time < length) time++;
		}

		//how much the screen is covered, 0 to 1
		public float amount() {
			return Mathf.Lerp(from, to, (float)time / length);
		}
	}
}
