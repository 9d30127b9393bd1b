using UnityEngine;

namespace Meteor.Voxel {
	// The soil's tilesets, one per SoilGrid.GridCell value (DUG .. SKY), each with a blank tile variant.
	public static class SoilTiles {
		public static LANDAREL.Tileset[] Make() {
			var names = System.Enum.GetNames(typeof(LANDAREL.SoilGrid.GridCell));
			var sets = new LANDAREL.Tileset[names.Length];
			for (int i = 0; i < names.Length; i++) {
				sets[i] = ScriptableObject.CreateInstance<LANDAREL.Tileset>();
				sets[i].name = names[i].ToLowerInvariant();
				sets[i].tile_variants = new Sprite[] { LANDAREL.Core.Prefabs.Blank("tile_" + sets[i].name) };
			}
			return sets;
		}
	}
}
