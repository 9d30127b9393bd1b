using UnityEngine;

namespace LANDAREL {
	// Which PrefabRegistry entry an object was made from ("crystal.prefab"), to remake it on load and to count instances.
	[AddComponentMenu("LandaRel/Save Prefab")]
	public class SavePrefab : MonoBehaviour {
		public string prefab_key;
	}
}
