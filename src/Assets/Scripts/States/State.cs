using UnityEngine;

namespace States {
	//one screen of the game: the Conductor ticks the top one 60 times a second and draws it every frame
	public abstract class State {
		public GameObject state_object; //everything the state makes hangs under this
		public Conductor conductor; //set when pushed
		public FuseGroup fuses;
		public int time;
		public int child_return_value; //what the last state pushed over this one handed back (-1 = nothing)

		public State() {
			state_object = new GameObject(GetType().Name);
			fuses = new FuseGroup();
			time = 0;
			child_return_value = -1;
		}

		public virtual void tick() {
			time++;
		}

		public virtual void draw() {
		}

		//on top of the stack again
		public virtual void setForeground() {
			state_object.SetActive(true);
		}

		//another state went on top, or this one is leaving
		public virtual void setBackground() {
			state_object.SetActive(false);
		}

		public virtual void cleanup() {
			Object.Destroy(state_object);
		}

		//may the pause menu offer to leave
		public virtual bool canLeave() {
			return true;
		}
	}
}
