/*
 * Destroys its GameObject after a set time, blinking the renderer on and off during the last
 * seconds_flashing seconds.
 */
using UnityEngine;
using System.Collections;
using ProtoBuf;

namespace LANDAREL
{
	[AddComponentMenu("LandaRel/Lifespan")]
	[ProtoContract(SkipConstructor = true)]
	public class Lifespan : MonoBehaviour, SaveableMonoBehaviour
	{
		const float flash_duty_cycle = 0.6f;
		const float flash_frequency  = 2f;
		const float on_time          = 0.3f;
		const float off_time         = 0.19999999f;

		public int component_key { get { return -1; } }

		public float seconds_till_death = -1;
		public float seconds_flashing = 5.0f;
		Renderer _renderer = null;

		void Die() {
			GameObject.Destroy(gameObject);		
		}

		public void DieAfter(float seconds) {
			seconds_till_death = seconds;
			// A time of zero or less starts nothing, so the object lives on.
			if (seconds_till_death > 0) {
				StartCoroutine(WaitForDeath());
				_renderer = GetComponent<Renderer>();
			}
		}
		
		IEnumerator WaitForDeath() {

			// Waits out the part before flashing: 5 of 10 seconds with the default
			// seconds_flashing.
			yield return new WaitForSeconds(seconds_till_death - seconds_flashing);

			bool shown = true;
			// The counter is reused as the flash time left, and the first toggle hides the
			// renderer.
			seconds_till_death = seconds_flashing;
			while (seconds_till_death > 0) 
			{
				shown = !shown;
				_renderer.enabled = shown;
				float tt = shown ? on_time : off_time;
				yield return new WaitForSeconds(tt);
				seconds_till_death -= tt;
			}

			Die();
			yield return null;
		}
	}
}
