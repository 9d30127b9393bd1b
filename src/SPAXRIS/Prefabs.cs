using UnityEngine;

namespace SPAXRIS
{
	// What the SPAXRIS/Prefabs folder holds: the apartment's tile grids (19x14 tiles of 50 pixels; the tile codes
	// and the rooms are filled in by SPAXRIS itself), the roommates, you, the glow under the hovered tile and the arrows.
	public static class Prefabs
	{
		[RuntimeInitializeOnLoadMethod]
		static void registerPrefabs()
		{
			Resources.Register("SPAXRIS/Prefabs/HouseRenderer", () => makeHouse("HouseRenderer"));
			Resources.Register("SPAXRIS/Prefabs/DaveHouseRenderer", () => makeHouse("DaveHouseRenderer"));
			foreach(string name in new string[] { "todd", "dave", "you", "bluesquareglow", "bluearrow", "redarrow" }){
				string sprite_name = name;
				Resources.Register("SPAXRIS/Prefabs/"+name, () => makeSprite(sprite_name));
			}
		}
		
		static GameObject makeHouse(string name)
		{
			GameObject go = new GameObject(name);
			GridRenderer gr = go.AddComponent<GridRenderer>();
			gr.map_width = 19;
			gr.map_height = 14;
			gr.tile_width = 50;
			gr.tile_height = 50;
			gr.texture = Resources.Load<Texture2D>("SPAXRIS/Images/"+name);
			return go;
		}
		
		static GameObject makeSprite(string name)
		{
			GameObject go = new GameObject(name);
			SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
			sr.sprite = Resources.Load<Sprite>("SPAXRIS/Images/"+name);
			sr.material = new Material(Shader.Find("Sprites/Default"));
			return go;
		}
	}
}
