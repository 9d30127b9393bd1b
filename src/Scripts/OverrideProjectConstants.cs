using UnityEngine;

// Force Unity to use some project-specific constants and other configuration
public class OverrideProjectConstants : MonoBehaviour {

	/// <summary>
	/// fixedDeltaTime is 1/physics_framerate; the default 10 gives a 0.1 s physics step. A value of
	/// 0 would make the step infinite.
	/// </summary>
	public float physics_framerate = 10;
	public int target_framerate = -1;
	public int capture_framerate;
	public Vector2 gravity;
	public LayerCollidesWith[] layer_collision_matrix;
	// Use this for initialization
	void Awake () {
        // Override Unity's constants
        Time.fixedDeltaTime = 1.0f / physics_framerate;
        // Unity's capture setting is left alone unless a positive rate is given.
        if(capture_framerate > 0) {
		    Time.captureFramerate = capture_framerate;
        }
        Application.targetFrameRate = target_framerate;
        Physics2D.gravity = gravity;
        // Associate layer slots with their names
        int ii = 8;
        // Counts contiguous named layers from 8 upward; ii ends one past the last one. An unnamed
        // slot stops the scan.
        while(LayerMask.LayerToName(ii) != string.Empty) {
			++ii;
		}
        // Set the collision matrix
        foreach(var collision_def in layer_collision_matrix) {
			int first = 31;
			// Uses the highest set bit as the layer index, so layer is expected to hold a single
			// bit.
			while(((1 << first) & (int)collision_def.layer) == 0 && first >= 0) {
				--first;
			}
			// Only layers 8..ii-1 are configured; lower layers keep their current settings.
			for(int layer = 8; layer < ii; ++layer) {
				bool layer_collides = ((int)collision_def.collides_with & (1 << layer)) != 0;
				int second = layer;
				Physics2D.IgnoreLayerCollision(first, second, !layer_collides);
			}
		}
	}
}
