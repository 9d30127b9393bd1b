using UnityEngine;

// One row of the layer collision matrix that OverrideProjectConstants applies: the layer (as a mask) and the
// layers it collides with.
[System.Serializable]
public class LayerCollidesWith {
	public LayerMask layer;
	public LayerMask collides_with;
}
