/*
 * Entity for a test track. It loads a fixed sprite resource onto the first of two GameObjects,
 * scales it by 100 and builds Geometry from it with grid size 8. activate sets the two objects'
 * depths to 2 and 3 before setParents, and draw adds the geometry's debug lines.
 */
using States;
using Geometry;
using UnityEngine;

namespace SigilRenderer {
	public class Track : Entity {
	
		public Geometry.Geometry g;
	
		public Track(string track_name) {
			var path = "Sigil Renderer/moonunit";
			Sprite sprite = Resources.Load<Sprite>(path);
			game_objects = new GameObject[2];
			game_objects[0] = new GameObject();
			game_objects[1] = new GameObject();
			game_objects[0].transform.localScale = new Vector3(100,100,1);
			
			
			SpriteRenderer sr = game_objects[0].AddComponent<SpriteRenderer>();
			
			sr.sprite = sprite;
			
			g = new Geometry.Geometry(sprite,8);
			
		}
		
		public override void activate() {
			base.activate();
			
			game_objects[0].transform.localPosition = new Vector3(0,0,2);
			
			game_objects[1].transform.localPosition = new Vector3(0,0,3);
			
			setParents();
			
		}
		
		public override void draw() {
			base.draw();
			g.draw();
		}
	}
	
}
