/*
 * Tweens the camera's position and zoom to a target over a set time. It takes over the camera's
 * StateMachine while running and hands control back to DraggableCamera when done.
 */
using UnityEngine;
using LANDAREL;

namespace LANDAREL {
	public class GoToCamera : MonoBehaviour {
		Camera cam;
		DraggableCamera drag_cam;
		Vector2 start_pos;
		float start_zoom;
		float z_pos;
		float current_time = 0.0f;
		float duration = 0.0f;

		public Vector2 target_pos;
		public float target_zoom;
		public bool clamp = true;

		void Awake() {
			cam = GetComponent<Camera>();
			drag_cam = GetComponent<DraggableCamera>();
		}

		// Moves the camera to the given position and zoom over the given time in seconds
		public void GoTo(Vector2 pos, float zoom, float time = 1.0f) {
			start_pos = transform.position;
			z_pos = transform.position.z;
			start_zoom = cam.orthographicSize;
			target_pos = pos;
			target_zoom = zoom;
			current_time = 0.0f;
			duration = time;
			GetComponent<StateMachine>().SetState(this);
		}

		private void Finish() {
			GetComponent<StateMachine>().SetState(drag_cam);
			// Resyncs the depth to the final zoom, since the tween leaves z at its starting value.
			drag_cam.ZoomImmediate(cam.orthographicSize);
		}

		void Update() {
			current_time += Util.unscaledDeltaTime;
			var percent = current_time / duration;
			//lerp to the target over the duration time.
			cam.orthographicSize = Mathf.SmoothStep(start_zoom, target_zoom, percent);
			var pos = new Vector3(
				Mathf.SmoothStep(start_pos.x, target_pos.x, percent),
				Mathf.SmoothStep(start_pos.y, target_pos.y, percent),
				z_pos
			);
			// A target outside the draggable range ends at the nearest allowed point.
			if (clamp) {
				var bounds = drag_cam.DragCenterBounds;
				pos.x = Mathf.Clamp(pos.x, bounds.min.x, bounds.max.x);
				pos.y = Mathf.Clamp(pos.y, bounds.min.y, bounds.max.y);
			}
			transform.position = pos;
			//end our action?
			if (current_time > duration) Finish();
		}
	}
}
