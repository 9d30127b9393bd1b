using System.Collections.Generic;
using UnityEngine;

namespace LANDAREL {
	// The root of everything a save file holds; GameObjectPaths start at its name.
	[AddComponentMenu("LandaRel/Save Root")]
	public class SaveRoot : MonoBehaviour {
		static SaveRoot instance;
		public static SaveRoot Instance {
			get {
				if (instance == null) {
					instance = FindObjectOfType<SaveRoot>();
				}
				return instance;
			}
		}

		public Transform Tform { get { return transform; } }

		void Awake() {
			instance = this;
		}

		void OnDestroy() {
			if (instance == this) {
				instance = null;
			}
		}

		// Puts a spawned object in the saved world under parent (default: the root), named name_prefix plus a
		// number that makes it unique among its siblings, as GameObjectPath needs.
		public void AddSaveable(GameObject obj, string name_prefix, Transform parent = null) {
			obj.transform.SetParent(parent ?? Tform, true);
			obj.name = UniqueName(obj.transform.parent, name_prefix, obj);
		}

		// The same, keeping the object's own name unless a sibling has it already.
		public void AddUniqueNamedSaveable(GameObject obj) {
			obj.transform.SetParent(Tform, true);
			string name = obj.name.Replace("(Clone)", "");
			obj.name = SiblingHasName(Tform, name, obj) ? UniqueName(Tform, name, obj) : name;
		}

		static bool SiblingHasName(Transform parent, string name, GameObject self) {
			for (int i = 0; i < parent.childCount; i++) {
				var child = parent.GetChild(i).gameObject;
				if (child != self && child.name == name) {
					return true;
				}
			}
			return false;
		}

		static string UniqueName(Transform parent, string prefix, GameObject self) {
			var taken = new HashSet<string>();
			for (int i = 0; i < parent.childCount; i++) {
				var child = parent.GetChild(i).gameObject;
				if (child != self) {
					taken.Add(child.name);
				}
			}
			int n = 0;
			while (taken.Contains(prefix + "_" + n)) {
				n++;
			}
			return prefix + "_" + n;
		}
	}
}
