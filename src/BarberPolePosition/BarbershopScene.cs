using UnityEngine;
using UnityEngine.Audio;

namespace BarberPolePosition {
	//what the Barbershop Scene prefab holds that the race looks up: the camera, four barber poles (a pole of
	//three materials: the pole, the sung stripe, the song's stripe), four cars at the start line and the traffic
	//light; the named sprites of the sprite sheet (blank); and the mixer the microphones play into unheard
	static class BarbershopScene {
		/// <summary>
		/// the order matches the four NoteStream.tracks lines (Lead, Tenor, Baritone, Bass), so
		/// index i pairs a pole with a part
		/// </summary>
		static string[] pole_names = { "Lead Pole", "Tenor Pole", "Baritone Pole", "Bass Pole" };
		static string[] car_names = { "van", "ambulance", "cop", "truck" };
		static string[] light_names = { "red on", "yellow on", "green on" };
		static string[] sprite_names = { "van-speedometer", "ambulance-speedometer", "police-speedometer", "truck-speedometer", "needle" };

		[RuntimeInitializeOnLoadMethod]
		static void register() {
			Resources.Register("BarberPolePosition/Barbershop Scene", makeScene);
			foreach (string name in sprite_names) {
				// copied so each registered lambda keeps the name of its own pass through the loop
				string sprite = name;
				Resources.Register("BarberPolePosition/sprites/" + sprite, () => Resources.Placeholder(typeof(Sprite), sprite));
			}
			Resources.Register("BarberPolePosition/complete silence", () => new AudioMixer { name = "complete silence" });
		}

		static GameObject makeScene() {
			GameObject scene = new GameObject("Barbershop Scene");

			GameObject camera = child(scene, "Camera", new Vector3(0, 2, -6));
			camera.AddComponent<Camera>();
			camera.AddComponent<Animator>();

			for (int i = 0; i < 4; i++) {
				// the named parent sets the place (x = -3, -1, 1, 3); the renderer goes on its
				// "Pole" child
				GameObject pole = child(child(scene, pole_names[i], new Vector3(-3 + i * 2, 0, 4)), "Pole", Vector3.zero);
				// three slots, in the order the class comment gives
				pole.AddComponent<MeshRenderer>().materials = new Material[] { new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) };
				child(scene, car_names[i], new Vector3(5.6f - 8.169f, 0, i * 1.5f));
			}

			GameObject traffic_light = child(scene, "Traffic Light", new Vector3(0, 3, 2));
			foreach (string name in light_names) {
				child(traffic_light, name, Vector3.zero);
			}
			return scene;
		}

		static GameObject child(GameObject parent, string name, Vector3 position) {
			GameObject go = new GameObject(name);
			// false keeps local coordinates, so the localPosition set next is measured from the
			// parent
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = position;
			return go;
		}
	}
}
