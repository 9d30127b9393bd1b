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
		public int blast_radius = 2;	// cells

		public static ResourceCost GetCost(FireworkStageDef[] stages) {
			int magic = 0;
			foreach (var stage in stages) {
				if (stage != null) {
					magic += stage.magic_cost;
				}
			}
			return new ResourceCost(Stockpile.Resource.MAGIC, magic);
		}

		// Paid for as it is made (the cheat that lets one off at every faerie gives the cost back after).
		void Awake() {
			InGame.Instance.human_player.SpendGlobal(GetCost(stage_defs));
		}

		// The firework mode's click: one is set at the picked cell, if the stores can pay for its stages, and goes off.
		public static void Place(GameObject proto, Vector3 pos) {
			string err = InGame.Instance.human_player.CanAfford(GetCost(proto.GetComponent<Firework>().stage_defs));
			if (err != null) {
				InGame.Instance.FlashError(err);
				return;
			}
			(Instantiate(proto, pos, Quaternion.identity) as GameObject).GetComponent<Firework>().MoveFinished();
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
				Blast();
				yield return new WaitForSeconds(stage_seconds);
			}
			Destroy(gameObject);
		}

		// A stage goes off: each soil cell within the blast radius is damaged a step (crystal drops out of it).
		void Blast() {
			SoilGrid soil = SoilGrid.Instance;
			GridCoord center = soil.WorldToGrid(transform.position);
			for (int y = -blast_radius; y <= blast_radius; y++) {
				for (int x = -blast_radius; x <= blast_radius; x++) {
					GridCoord cell = center + new GridCoord(x, y);
					if (x * x + y * y <= blast_radius * blast_radius && soil.grid.Contains(cell)) {
						soil.Damage(cell);
					}
				}
			}
		}
	}
}
