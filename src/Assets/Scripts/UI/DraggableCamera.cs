/*
 * Moves an orthographic camera by pointer drag, stick panning and scroll zoom, with momentum after
 * release. The position is clamped so the view stays inside the human player's visible bounds.
 * Input handlers only set the velocity, zoom target and centering offset, and Update eases the
 * zoom, decays the velocity and applies the movement each frame. OnDrag moves the camera directly.
 * Zoom also moves the camera's depth between z_nearest and z_distant.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using LANDAREL;

namespace LANDAREL {
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("LandaRel/UI/DraggableCamera")]
	public class DraggableCamera : MonoBehaviour, IDragHandler, IEndDragHandler {
		private Camera draggable_cam;
		private AABB2 drag_bounds;
		public float drag_cam_deccel = 40;
		public float stick_cam_deccel = 20;

		private InGame game;
		private bool drag_active = false;
		/// <summary>
		/// True when the current velocity came from a drag; it selects drag_cam_deccel rather than
		/// stick_cam_deccel while the camera coasts.
		/// </summary>
		private bool have_drag_velocity = false;
		private Vector3 cam_velocity = Vector3.zero;
		private Vector3 zoom_centering_delta = Vector3.zero;
		public int last_drag_frame = 0;
		public float cam_stiction = 1.0f;
		public float max_velocity = 20.0f;

		public float zoom_default = 6.0f;
		public float zoom_sensitivity = 1.0f;
		public float zoom_min_halfwidth;
		public float zoom_max_halfwidth;
		private float zoom_target = 6.0f;
		
		public float z_nearest = -10.0f;
		public float z_distant = -40.0f;

		public float cursor_scroll_velocity = 10;

		public float blend_to_target_factor = 0.1f;

		public float sensitivity = 1.0f;

		private void Awake() {
			draggable_cam = GetComponent<Camera>();
		}

		private void OnDestroy() {
			if (game != null && game && game.human_player != null) {
				game.human_player.OnVisibleBoundsChanged -= OnBoundsChanged;
			}
		}

		private void OnBoundsChanged(AABB2 bounds) {
			drag_bounds = bounds;
		}

		public void ZoomImmediate(float width) {
			draggable_cam.orthographicSize = width;

			// update camera z-pos
			float z_attr = Mathf.InverseLerp(zoom_min_halfwidth, zoom_max_halfwidth, width);
			var z_pos = Mathf.Lerp(z_nearest, z_distant, z_attr);
			var cur_pos = transform.position;
			cur_pos.z = z_pos;
			transform.position = cur_pos;
		}

		public void ZoomTo(float zoom) {
			zoom_target = zoom;
		}

		public void SetDefaultZoom() {
			ZoomTo(zoom_default);
		}

		void OnEnable() {
			cam_velocity = Vector2.zero;
			drag_active = false;
			zoom_target = draggable_cam.orthographicSize;
		}

		void Update() {
			float dt = Util.unscaledDeltaTime;

			// repeated so we can capture human_player when it becomes available.
			if (game == null) {
				game = InGame.Instance;
				game.human_player.OnVisibleBoundsChanged += OnBoundsChanged;
				drag_bounds = game.human_player.VisibleBounds;
			}

			var halfwidth = draggable_cam.orthographicSize;

			if (drag_active) {
				// OnDrag stamps last_drag_frame, so this check stops a release after a pause from
				// flinging the camera.
				if (Time.renderedFrameCount > last_drag_frame + 2) {
					// mouse stopped moving. end drag.
					cam_velocity = Vector3.zero;
					have_drag_velocity = false;
				}
			}
			else {
				float deccel = have_drag_velocity ? drag_cam_deccel : stick_cam_deccel;
				// Deceleration scales with zoom. With speed 10, deccel 40, dt 0.02, halfwidth 6
				// and sensitivity 1, 10 - 4.8 = 5.2 remains, clamped into 0..max_velocity.
				cam_velocity = cam_velocity.normalized * Mathf.Clamp(cam_velocity.magnitude - deccel * dt * halfwidth * sensitivity * sensitivity, 0, max_velocity);
			}
			// At sensitivity 1 the offset halves before each use, so successive moves of d/2 + d/4
			// + ... add up to about the full offset d.
			zoom_centering_delta *= 0.5f * sensitivity;

			// At sensitivity 1 this closes half the remaining gap each frame, so a zoom from 6
			// toward 4 gives 5, then 4.5.
			ZoomImmediate(Mathf.Lerp(halfwidth, zoom_target, 0.5f * sensitivity));
			if (cam_velocity.magnitude < cam_stiction) {
				cam_velocity = Vector3.zero;
			}
			if (!drag_active) {
				ClampedMove(cam_velocity * dt + zoom_centering_delta);
			}
		}

		public void PanInput(Vector2 dir) {
			if (dir.magnitude > 0.05f) {
				// Inputs of magnitude 0.05 or less are ignored. Speed scales with halfwidth, so a
				// pan covers the same share of the screen at any zoom.
				cam_velocity = dir * cursor_scroll_velocity * sensitivity * draggable_cam.orthographicSize;
				have_drag_velocity = false;
			}
		}

		public void ZoomInput(float delta) {
			ZoomInput(delta * 0.3f, transform.position);
		}

		public void ZoomInput(float delta, Vector3 zoom_center) {
			if (Mathf.Abs(delta) < 0.05f) {
				return;
			}
			float halfwidth = draggable_cam.orthographicSize;

			// line up position for zoom in
			if (delta > 0) {
				Vector3 cam_center = transform.position;
				halfwidth = halfwidth * (1.0f - delta * zoom_sensitivity * sensitivity);
				halfwidth = Mathf.Clamp(halfwidth, zoom_min_halfwidth, zoom_max_halfwidth);
				float zoomscale = halfwidth / draggable_cam.orthographicSize;

				// put effects of off-center zoom into movement
				Vector3 center_to_zoompoint = zoom_center - cam_center;
				center_to_zoompoint = center_to_zoompoint * (1.0f - zoomscale);
				zoom_centering_delta = center_to_zoompoint;
				zoom_centering_delta.z = 0;
			}
			else {
				halfwidth = halfwidth * (1.0f - delta * zoom_sensitivity * sensitivity);
				halfwidth = Mathf.Clamp(halfwidth, zoom_min_halfwidth, zoom_max_halfwidth);
			}
			ZoomTo(halfwidth);
		}

		public Bounds DragCenterBounds {
			get {
				Vector3 cam_vec = new Vector3(draggable_cam.orthographicSize * draggable_cam.aspect, draggable_cam.orthographicSize, 0);
				// Shrinks the bounds by the view's half extents on each side, so any clamped
				// center keeps the whole view inside. Bounds of 40 by 30 with halfwidth 6 and
				// aspect 1.5 leave 22 by 18.
				return new Bounds(drag_bounds.center, drag_bounds.size - 2 * cam_vec);
			}
		}

		public void ClampedSet(Vector3 pos) {
			cam_velocity = Vector3.zero;
			pos.z = draggable_cam.transform.position.z;
			ClampedMove(pos - draggable_cam.transform.position);
		}

		private void ClampedMove(Vector3 delta) {
			var pos = draggable_cam.transform.position;
			pos += delta;
			var bounds = DragCenterBounds;
			pos.x = Mathf.Clamp(pos.x, bounds.min.x, bounds.max.x);
			pos.y = Mathf.Clamp(pos.y, bounds.min.y, bounds.max.y);
			draggable_cam.transform.position = pos;
		}

		public void OnDrag(PointerEventData event_data) {
			// Projecting both the pixel delta and the screen origin, then subtracting, turns
			// pointer motion into a world offset. Negating it makes the scene follow the pointer.
			Vector3 drag_dist = draggable_cam.ScreenToWorldPoint(event_data.delta);
			Vector3 drag_origin = draggable_cam.ScreenToWorldPoint(Vector3.zero);
			Vector3 drag_move = -(drag_dist - drag_origin);
			drag_move *= sensitivity;

			ClampedMove(drag_move);

			// The per-second velocity is kept so the camera coasts after release.
			cam_velocity = drag_move / Util.unscaledDeltaTime;

			last_drag_frame = Time.renderedFrameCount;
			drag_active = true;
			have_drag_velocity = true;
		}

		public void OnEndDrag(PointerEventData eventData) {
			drag_active = false;
		}

		public void OnScroll(PointerEventData eventData) {
			Vector3 zoom_center = draggable_cam.ScreenToWorldPoint(Input.mousePosition);
			ZoomInput(eventData.scrollDelta.y, zoom_center);
		}
	}
}
