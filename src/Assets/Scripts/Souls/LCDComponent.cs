/*
 * Wraps one hidden sprite loaded from "Souls/"+name, shifts its position by (-640,-360) at depth 4
 * and scales it by 100; setVisible toggles its renderer.
 */
using States;
using UnityEngine;

namespace Souls {
	public class LCDComponent : Entity {
		
		public LCDComponent(string name, Vect2f position) {
			initWithSprite("Souls/"+name,new Vector3(position.x-640,position.y-360,4),null);
			game_objects[0].transform.localScale = new Vector3(100,100,1);
			game_objects[0].layer = LayerMask.NameToLayer("Game");
			setVisible(false);
		}
		
		public void setVisible(bool visible = true) {
			game_objects[0].GetComponent<Renderer>().enabled = visible;
		}
		
		
	}

}
