using UnityEngine;

namespace LANDAREL {
	// One stage of a firework: what it looks like in the picker and what it costs. "nop" is the empty stage.
	[CreateAssetMenu(menuName = "LandaRel/Firework Stage")]
	public class FireworkStageDef : ScriptableObject {
		public Sprite icon;
		public string ui_name;
		public int stage_available = 0;
		public int magic_cost = 1;
	}

	// A firework carried up and let off in stages; it costs magic per stage.
	[AddComponentMenu("LandaRel/Firework")]
	public class Firework : MonoBehaviour {
		public FireworkStageDef[] stage_defs = new FireworkStageDef[4];
		public float stage_seconds = 1f;

		public static ResourceCost GetCost(FireworkStageDef[] stages) {
			int magic = 0;
			foreach (var stage in stages) {
				if (stage != null) {
					magic += stage.magic_cost;
				}
			}
			return new ResourceCost(Stockpile.Resource.MAGIC, magic);
		}

		// Carried into place: launch, one stage after another, then it is spent.
		public void MoveFinished() {
			StartCoroutine(Launch());
		}

		System.Collections.IEnumerator Launch() {
			InGame.Instance.human_player.num_fireworks_fired += 1;
			foreach (var stage in stage_defs) {
				if (stage == null || stage.name == "nop") {
					continue;
				}
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("firework_" + stage.name, transform);
				yield return new WaitForSeconds(stage_seconds);
			}
			Destroy(gameObject);
		}
	}
}
