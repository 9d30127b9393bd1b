using System;
using System.Collections.Generic;
using UnityEngine;

namespace LANDAREL {
	public static class RandUtil {
		// Deals the next item from a deck named deck_name: the items shuffled by the seed, dealt in turn, reshuffled
		// (with the next seed) when used up. The number dealt so far is kept in deck_states, which is saved.
		public static T Deal<T>(List<T> items, uint rng_seed, Dictionary<string, int> deck_states, string deck_name) {
			int dealt;
			deck_states.TryGetValue(deck_name, out dealt);
			int round = dealt / items.Count;
			int pos = dealt % items.Count;
			var rng = new System.Random(unchecked((int)(rng_seed ^ Util.HashString(deck_name)) ^ (round * 7919)));
			var order = new int[items.Count];
			for (int i = 0; i < order.Length; i++) { order[i] = i; }
			for (int i = order.Length - 1; i > 0; i--) {
				int j = rng.Next(i + 1);
				int swap = order[i]; order[i] = order[j]; order[j] = swap;
			}
			deck_states[deck_name] = dealt + 1;
			return items[order[pos]];
		}
	}

	// What a treasure chest can hold: entries chosen by weight.
	[CreateAssetMenu(menuName = "LandaRel/Drop Table")]
	public class DropTable : ScriptableObject {
		[Serializable]
		public class Entry {
			public UnityEngine.Object obj;
			public string message;
			public float weight = 1f;
		}

		public List<Entry> entries = new List<Entry>();

		public Entry Choose() {
			float total = 0;
			foreach (var e in entries) { total += e.weight; }
			float pick = UnityEngine.Random.Range(0f, total);
			foreach (var e in entries) {
				pick -= e.weight;
				if (pick <= 0) { return e; }
			}
			return entries[entries.Count - 1];
		}
	}
}

namespace LANDAREL.ImageEffects {
	// The camera's colour-grading effect; lightmap_max scales the lookup's brightness (the credits fade it).
	[AddComponentMenu("Image Effects/Color Adjustments/Color Correction (3D Lookup Texture)")]
	public class ColorCorrectionLookup : MonoBehaviour {
		public float lightmap_max = 1f;
	}
}
