/*
 * Destroys its GameObject once duration seconds of frame time have passed; only the remaining time
 * is a saved proto member.
 */
using UnityEngine;
using ProtoBuf;

namespace LANDAREL
{
	[ProtoContract(SkipConstructor = true)]
	public class LightSpell : MonoBehaviour, SaveableMonoBehaviour
	{
		public int component_key { get { return -1; } }

		[ProtoMember(1)]
		[HideInInspector]
		public float time_to_live;
		public float duration = 30.0f;


		void Awake() {
			time_to_live = duration;
		}

		void Update() {
			time_to_live -= Time.deltaTime;
			if (time_to_live < 0) {
				Destroy(this.gameObject);
			}
		}
	}
}
