/*
 * Keeps an orthographic camera centred on a focus object each frame. It uses the centre of the
 * object's renderer bounds when there is a renderer, and clamps x and y to the DraggableCamera's
 * DragCenterBounds. OnEnable resets the orthographic size to half_width.
 */
using UnityEngine;
using LANDAREL;

namespace LANDAREL
{
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("LandaRel/UI/TrackingCamera")]
	public class TrackingCamera : MonoBehaviour {

		Camera cam;
		DraggableCamera drag_cam;
		public GameObject focus;
		public float
			half_width = 4,
			z_distance = -10;

		void Awake()
		{
			cam = GetComponent<Camera>();
			drag_cam = GetComponent<DraggableCamera>();
		}

		void OnEnable()
		{
			cam.orthographicSize = half_width;
		}

		void Update()
		{
			if(focus != null && focus)
			{
				var renderer = focus.GetComponent<Renderer>();
				var target = renderer == null ? focus.transform.position : renderer.bounds.center;

				var bounds = drag_cam.DragCenterBounds;

				target.x = Mathf.Clamp(target.x, bounds.min.x, bounds.max.x);
				target.y = Mathf.Clamp(target.y, bounds.min.y, bounds.max.y);
				// Depth is never tracked; z is always set to z_distance.
				target.z = z_distance;

				transform.position = target;
			}
		}
	}
}
