namespace Mode {
	//a change of the Conductor's state stack waiting for the screen to fade out
	public class Transition {
		public const int PUSH = 0;
		public const int POP = 1;
		public const int REPLACE = 2;

		public int kind;
		public string state_name; //for PUSH and REPLACE: the type of the state to make
		public int ticks_left;

		public Transition(int kind, string state_name, int ticks) {
			this.kind = kind;
			this.state_name = state_name;
			ticks_left = ticks;
		}
	}
}
