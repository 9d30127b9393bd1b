using UnityEngine;
using UnityEngine.SceneManagement;

namespace SoundTest {
	//what the "Sound Test" scene holds: a Conductor that starts the music toy
	static class SoundTestScene {
		[RuntimeInitializeOnLoadMethod]
		static void register() {
			SceneManager.RegisterScene("Sound Test", () => {
				Conductor conductor = new GameObject("Conductor").AddComponent<Conductor>();
				conductor.start_state = "SoundTest.SoundTest";
			});
		}
	}
}
