/*
 * Screen entities whose activate calls setParents; Title loads its sprite there, and the others
 * copy a prefab in their constructor and draw once. Roommate and Hicks map grid positions from
 * SPAXRIS to local coordinates at 50 units per cell. Arrow and GlowSquare show or hide themselves
 * through material alpha, based on the shared move state.
 */
using UnityEngine;
using States;

namespace SPAXRIS
{
	// Eyecatch screen.
	public class Title : Entity
	{
		public int velocity = 0;
	
		public override void activate ()
		{
			initWithSprite("SPAXRIS/Images/title.jpg", new Vector3(0, 0, 1.4f));
			setParents();
		}
		
		/// <summary>
		/// Title slides by velocity units each tick and removes itself once x drops below -2000.
		/// </summary>
		public override void tick()
		{
			position.x += velocity;
			if(position.x < -2000)
			{
				remove();
			}
		}
		
		public override void draw()
		{
			game_objects[0].transform.localPosition = new Vector3(position.x, position.y, 1.4f);
			game_objects[0].layer = LayerMask.NameToLayer("HUD");
		}
	}

	public class Roommate : Entity
	{
		public Roommate(GameObject go)
		{
			game_objects = new GameObject[] { GameObject.Instantiate(go) };
		}
		public override void activate()
		{
			setParents();
			draw();
		}
		
		public override void draw()
		{
			SPAXRIS instance = entity_group.state as SPAXRIS;
			Vector2 pos = instance.roommate_position;
			// For pos (2, 3), x = -590 + 100 - 75 = -565, y = 360 - 150 + 15 = 225 and z = 1.8 -
			// 0.015 = 1.785, so lower rows get a smaller z. dave_mode lifts the roommate a further
			// 15 units.
			game_objects[0].transform.localPosition = new Vector3(-590 + pos.x * 50 - 75, 360 - pos.y * 50 + 15 + (SPAXRIS.dave_mode ? 15 : 0), 1.8f - pos.y / 200.0f);
		}
	}

	public class Hicks : Entity
	{
		public Hicks(GameObject go)
		{
			game_objects = new GameObject[] { GameObject.Instantiate(go) };
		}
		public override void activate()
		{
			setParents();
			draw();
		}
		
		public override void draw()
		{
			SPAXRIS instance = entity_group.state as SPAXRIS;
			Vector2 pos = instance.you_position;
			game_objects[0].transform.localPosition = new Vector3(-590 + pos.x * 50 - 75, 360 - pos.y * 50 + 15, 1.8f - pos.y / 200.0f);
		}
	}
	
	public class Arrow : Entity
	{
		public int appear_state;
		public Entity following;
		
		public Arrow(GameObject go, Entity following, int appear_state)
		{
			game_objects = new GameObject[] { GameObject.Instantiate(go) };
			this.appear_state = appear_state;
			this.following = following;
		}
		public override void activate()
		{
			setParents();
			draw();
		}
		
		public override void draw()
		{
			// The arrow is opaque only while move_state equals appear_state, and it bobs 85 to 100
			// units above the followed object through |sin(time/10)| * 15.
			game_objects[0].transform.GetComponent<Renderer>().material.color = new Color(1, 1, 1, SPAXRIS.instance.move_state == appear_state ? 1 : 0);
			game_objects[0].transform.localPosition = following.game_objects[0].transform.localPosition + new Vector3( 0.0f, (float)(85.0f + Mathf.Abs(Mathf.Sin(SPAXRIS.instance.time / 10f))*15), -0.1f);
		}
	}
	
	public class GlowSquare : Entity
	{
		public GlowSquare(GameObject prefab)
		{
			game_objects = new GameObject[] { GameObject.Instantiate(prefab) };
		}
		
		public override void activate()
		{
			setParents();
			draw();
		}
		
		public override void draw()
		{
			SPAXRIS instance = SPAXRIS.instance;
			// The square is lit only in move state 2 with the UI inactive, when the selected
			// tile's entry at index 2 is zero and its entry at index 1 is nonzero. It sits 50
			// units below the Hicks/Roommate offset for the same cell.
			game_objects[0].transform.GetComponent<Renderer>().material.color = new Color(1, 1, 1,
				(instance.move_state == 2
				&& instance.rooms[instance.selected_tile.x, instance.selected_tile.y, 2] == 0
				&& instance.rooms[instance.selected_tile.x, instance.selected_tile.y, 1] != 0
				&& !instance.ui_controller.active) ? 1 : 0);
			game_objects[0].transform.localPosition = new Vector3(-590 + instance.selected_tile.x * 50 - 75, 360 - instance.selected_tile.y * 50 - 35, 1.5f);
		}
	}
}
