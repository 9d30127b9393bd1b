using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LANDAREL {
	// A door in the soil (underground) or the sky that leads to another scene. The village is autosaved first,
	// with the door's scene as the one to come back through.
	[AddComponentMenu("LandaRel/Scene Door")]
	public class SceneDoor : MonoBehaviour, IPointerClickHandler {
		public int door_type_idx = 0; // 0 underground, 1 sky
		public string[] scene_by_door_type = new string[] { "TXT World", "TXT World" };
		bool entering;

		public string NextScene {
			get { return scene_by_door_type[door_type_idx]; }
		}

		public void OnPointerClick(PointerEventData event_data) {
			if (event_data.button == PointerEventData.InputButton.Left && !entering) {
				StartCoroutine(SceneTransition());
			}
		}

		public IEnumerator SceneTransition() {
			entering = true;
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("door_open");
			InGame.Instance.autosave_indicator.AutosaveSecret(NextScene);
			yield return new WaitForSeconds(0.5f);
			Transition.LoadLevel(NextScene, 1f);
		}
	}
}
