using System;
using System.Collections.Generic;
using UnityEngine;

namespace LANDAREL {
	// A Dictionary the inspector can keep (as key and value lists).
	[Serializable]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue> {
	}

	// A PrefabRegistry entry to use in place of the scanned one.
	[Serializable]
	public class RegisterPrefabOverride {
		public string filename;
		public UnityEngine.Object obj;
	}
}
