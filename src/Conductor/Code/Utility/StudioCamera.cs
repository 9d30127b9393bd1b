/*
 * Each gizmo pass forces the attached camera to orthographic mode and marks its position with a
 * green sphere.
 */
using UnityEngine;


public class StudioCamera : MonoBehaviour {
    #region Members
    #endregion
    void OnDrawGizmos () {
		Camera c = gameObject.GetComponent<Camera>();
		c.orthographic = true;
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(this.transform.position, 0.5f);
	}
}
