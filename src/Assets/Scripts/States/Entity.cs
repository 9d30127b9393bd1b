/*
 * Base for things owned by an EntityGroup, each drawn by an array of GameObjects. The group sets
 * entity_group and then calls activate, which parents the objects under the state's object, or
 * under the Conductor's transform when there is no group or state. Subclasses override tick and
 * draw. remove only sets a flag; the group later calls destroy, which destroys the objects.
 */
using UnityEngine;

namespace States {
	//a thing in an EntityGroup, shown by its game objects
	public class Entity {
		public GameObject[] game_objects;
		public Vect2f position;
		public EntityGroup entity_group;
		public bool removed;

		public Entity() {
		}

		public virtual void activate() {
			setParents();
		}

		public virtual void tick() {
		}

		public virtual void draw() {
		}

		//the group drops it on its next tick
		public void remove() {
			removed = true;
		}

		public void setParents() {
			// Does nothing until an init method has made the objects.
			if (game_objects == null) return;
			Transform parent = entity_group != null && entity_group.state != null ? entity_group.state.state_object.transform : Conductor.instance.transform;
			foreach (GameObject go in game_objects) {
				// With false, each object keeps its local position, so a localPosition set by
				// initWithSprite or setSprite stays relative to the new parent.
				if (go != null) go.transform.SetParent(parent, false);
			}
		}

		/// <summary>
		/// Replaces game_objects with one sprite object named after its asset path; it is parented
		/// only by activate or setParents, so call it before the entity is added or call setParents
		/// afterwards.
		/// </summary>
		public void initWithSprite(string path, Vector3 local_pos, string layer = null) {
			game_objects = new GameObject[1];
			game_objects[0] = new GameObject(path);
			SpriteRenderer sr = game_objects[0].AddComponent<SpriteRenderer>();
			sr.sprite = Assets.load<Sprite>(path);
			game_objects[0].transform.localPosition = local_pos;
			if (layer != null) game_objects[0].layer = LayerMask.NameToLayer(layer);
		}

		public void initSprites(int count, string layer) {
			// Makes count empty sprite renderers for setSprite to fill, by index from 0 to
			// count-1.
			game_objects = new GameObject[count];
			for (int i = 0; i < count; i++) {
				game_objects[i] = new GameObject("sprite " + i);
				game_objects[i].AddComponent<SpriteRenderer>();
				game_objects[i].layer = LayerMask.NameToLayer(layer);
			}
		}

		//a null sprite hides it
		public void setSprite(int i, Sprite sprite, Vector3 local_pos) {
			// i must be below the count given to initSprites, or 0 after initWithSprite.
			game_objects[i].GetComponent<SpriteRenderer>().sprite = sprite;
			game_objects[i].transform.localPosition = local_pos;
		}

		public void destroy() {
			if (game_objects == null) return;
			foreach (GameObject go in game_objects) {
				if (go != null) Object.Destroy(go);
			}
		}
	}
}
