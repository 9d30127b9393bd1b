/*
 * Copies the mesh from another MeshFilter into this object's own MeshFilter once, at Start.
 */
using UnityEngine;

namespace LANDAREL {
	[AddComponentMenu("LandaRel/MeshFilterReference")]
	public class MeshFilterReference : MonoBehaviour {
		public MeshFilter mesh_source;
		private MeshFilter ours;
		void Start() {
			ours = GetComponent<MeshFilter>();
			ours.mesh = mesh_source.mesh;
		}
	}
}
