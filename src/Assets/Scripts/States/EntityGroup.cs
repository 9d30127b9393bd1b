/*
 * Holds one state's entities. addEntity links and activates each one, tick runs the live entities
 * and then destroys and drops those flagged removed, and cleanup destroys them all. Each loop goes
 * over a copy, so entities can add or remove others mid-loop.
 */
using System.Collections.Generic;

namespace States {
	//the entities of a state (or of the Conductor's overlay, with no state)
	public class EntityGroup {
		public State state;
		public List<Entity> entities = new List<Entity>();

		public EntityGroup(State state) {
			this.state = state;
		}

		public Entity addEntity(Entity e) {
			e.entity_group = this;
			entities.Add(e);
			e.activate();
			return e;
		}

		public void tick() {
			foreach (Entity e in entities.ToArray()) {
				if (!e.removed) e.tick();
			}
			// Runs after every tick, so an entity flagged during this tick is gone before draw.
			foreach (Entity e in entities.ToArray()) {
				if (e.removed) {
					e.destroy();
					entities.Remove(e);
				}
			}
		}

		public void draw() {
			foreach (Entity e in entities.ToArray()) {
				if (!e.removed) e.draw();
			}
		}

		public void cleanup() {
			foreach (Entity e in entities) {
				e.destroy();
			}
			entities.Clear();
		}
	}
}
