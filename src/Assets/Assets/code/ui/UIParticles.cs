using UnityEngine;

namespace LANDAREL {
// A hack because Unity's particle system doesn't deal with pausing or timescaling (at all).
public class UIParticles : MonoBehaviour {

	private ParticleSystem particles;

	public float orig_cam_size;

	private Vector3 orig_scale;
	
	// Use this for initialization
	void Awake () {
		particles = GetComponent<ParticleSystem>();
		orig_scale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		// Scale follows camera zoom: doubling orthographicSize doubles localScale. orig_cam_size
		// must be non-zero.
		transform.localScale = (orig_scale) * (Camera.main.orthographicSize / orig_cam_size);
		// Advancing by unscaled time keeps the particles moving while the game is paused or
		// slowed.
		particles.Simulate(Util.unscaledDeltaTime, true, false);
	}
}

} // namespace LANDAREL
