using UnityEngine;

namespace LANDAREL {
	// Lets the player see (and pick things) within its radius. The wagon's orb, built orbs and cast light spells carry one.
	[AddComponentMenu("LandaRel/Sight Orb")]
	public class SightOrb : MonoBehaviour {
		public float radius = 10f;
		public Vector2 light_offset = Vector2.zero;
		Player player;

		public Vector2 LightCenter {
			get { return (Vector2)transform.position + light_offset; }
		}

		public AABB2 Bounds {
			get { return AABB2.FromCenterAndSize(LightCenter, new Vector2(radius * 2, radius * 2)); }
		}

		public bool InRadius(Vector3 pt) {
			return ((Vector2)pt - LightCenter).sqrMagnitude <= radius * radius;
		}

		public void SetRadius(float new_radius) {
			radius = new_radius;
			foreach (var outline in GetComponentsInChildren<LineRenderer>(true)) {
				InitOutlineRadius(outline, radius);
			}
		}

		// A circle of the radius, in the outline's local space.
		public static void InitOutlineRadius(LineRenderer lr, float radius) {
			const int SEGMENTS = 64;
			lr.useWorldSpace = false;
			lr.SetVertexCount(SEGMENTS + 1);
			for (int i = 0; i <= SEGMENTS; i++) {
				float angle = i * Mathf.PI * 2 / SEGMENTS;
				lr.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0));
			}
		}

		public void SetPlayer(Player owner) {
			if (player == owner) {
				return;
			}
			player = owner;
			player.RegisterOrb(this);
		}

		void Start() {
			SetRadius(radius);
			if (player == null) {
				SetPlayer(SaveRoot.Instance.Tform.Find("player").GetComponent<Player>());
			}
		}

		void OnDestroy() {
			if (player != null) {
				player.DeregisterOrb(this);
			}
		}
	}
}
