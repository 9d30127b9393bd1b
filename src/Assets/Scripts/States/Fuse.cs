namespace States {
	//calls back after a delay, counted in ticks of 1/60 s; the callback may set repeat to fire again after the same delay
	public class Fuse {
		public delegate void Callback(Fuse me);

		public float seconds;
		public int ticks_left;
		public Callback callback;
		public string name;
		public bool repeat;

		public Fuse(float seconds, Callback callback, string name = "") {
			this.seconds = seconds;
			this.callback = callback;
			this.name = name;
			arm();
		}

		public void arm() {
			ticks_left = UnityEngine.Mathf.RoundToInt(seconds * 60);
		}
	}
}
