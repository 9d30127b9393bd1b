/*
 * Scene-level helpers. Transition fades to a colour, loads a scene and fades back in unscaled
 * time; SceneDependency finds a loaded scene by name prefix; LANDARELSceneManager toggles the
 * level's root. PersistentAudioSettings keeps volumes in a text file, read on first use and
 * rewritten whole on each change.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LANDAREL {
	// A fade to a colour, the scene load, and the fade back, in real time. `extra` goes to the next scene.
	public class Transition : MonoBehaviour {
		public static Color LANDARELFadeColor = new Color(0.12f, 0.06f, 0.18f);
		/// <summary>
		/// Static, so the next scene can read it after the load; each LoadLevel overwrites it, the
		/// short overload with an empty string.
		/// </summary>
		public static string extra = string.Empty;

		public Color color;
		public float alpha;

		public static void LoadLevel(string scene, float fade) {
			LoadLevel(scene, fade, Color.black, string.Empty);
		}

		public static void LoadLevel(string scene, float fade, Color color, string extra_arg = "") {
			extra = extra_arg;
			var obj = new GameObject("transition");
			// The object must outlive the scene load it starts, or the coroutine would end with
			// the old scene; Run destroys it when done.
			DontDestroyOnLoad(obj);
			var t = obj.AddComponent<Transition>();
			t.color = color;
			t.StartCoroutine(t.Run(scene, fade));
		}

		IEnumerator Run(string scene, float fade) {
			// Unscaled time lets the fade run while timeScale is 0; a fade of 0.5 s at 60 fps
			// takes about 30 frames, and a fade of 0 skips straight to alpha 1.
			for (float t = 0; t < fade; t += Time.unscaledDeltaTime) {
				alpha = t / fade;
				yield return null;
			}
			alpha = 1;
			SceneManager.LoadScene(scene);
			// One frame passes after the load before the fade back begins.
			yield return null;
			for (float t = 0; t < fade; t += Time.unscaledDeltaTime) {
				alpha = 1 - t / fade;
				yield return null;
			}
			Destroy(gameObject);
		}
	}

	public static class SceneDependency {
		public static Scene GetLoadedSceneObjWithPrefix(string prefix) {
			for (int i = 0; i < SceneManager.sceneCount; i++) {
				var scene = SceneManager.GetSceneAt(i);
				// The first match in load order wins.
				if (scene.name != null && scene.name.StartsWith(prefix)) {
					return scene;
				}
			}
			// A default Scene stands for no match; its IsValid() is false.
			return new Scene();
		}

		public static string GetLoadedSceneWithPrefix(string prefix) {
			return GetLoadedSceneObjWithPrefix(prefix).name;
		}
	}

	public static class LANDARELSceneManager {
		// Shows or hides the level's world (everything under SaveRoot).
		public static void SetLevelActive(bool active) {
			var root = SaveRoot.Instance;
			if (root != null) {
				root.gameObject.SetActive(active);
			}
		}
	}

	// Volumes by bus name and the music volume, kept in persistentDataPath/audio_settings.txt ("name value" lines).
	public static class PersistentAudioSettings {
		static Dictionary<string, float> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "audio_settings.txt"); } }

		static Dictionary<string, float> Values {
			get {
				// Read once per run; with no file the dictionary stays empty and the getters
				// return null.
				if (values == null) {
					values = new Dictionary<string, float>();
					if (File.Exists(FilePath)) {
						foreach (var line in File.ReadAllLines(FilePath)) {
							var parts = line.Split(' ');
							float v;
							// Lines without exactly two space-separated parts or with a bad number
							// are skipped; invariant culture keeps "0.5" readable everywhere, and
							// a repeated key keeps its last value.
							if (parts.Length == 2 && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v)) {
								values[parts[0]] = v;
							}
						}
					}
				}
				return values;
			}
		}

		static void Store(string key, float value) {
			// SetBusVolume("sfx", 0.8f) stores the line "bus.sfx 0.8"; a bus name containing a
			// space gives three parts and is skipped on the next read.
			Values[key] = value;
			var lines = new List<string>();
			foreach (var pair in Values) {
				lines.Add(pair.Key + " " + pair.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			File.WriteAllLines(FilePath, lines.ToArray());
		}

		public static float? GetBusVolume(string bus) {
			float v;
			return Values.TryGetValue("bus." + bus, out v) ? v : (float?)null;
		}

		public static void SetBusVolume(string bus, float volume) {
			Store("bus." + bus, volume);
		}

		public static float? MusicVolume {
			get {
				float v;
				return Values.TryGetValue("music", out v) ? v : (float?)null;
			}
			set {
				// Setting null leaves the stored value as it was.
				if (value.HasValue) {
					Store("music", value.Value);
				}
			}
		}
	}
}
