/*
 * Routes UI input to whichever UIMode is currently enabled on the same object's UIStateMachine. It
 * registers itself as the static instance when enabled and clears it on destroy. Each handler
 * looks up the current mode and does nothing when none is enabled. The modes reference is set only
 * in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LANDAREL
{
	[AddComponentMenu("LandaRel/UI/UIEventManager")]
	public class UIEventManager : MonoBehaviour
	{
		public static UIEventManager instance = null;

		UIStateMachine modes;

		void OnEnable()
		{
			instance = this;
		}

		void OnDestroy()
		{
			instance = null;
		}

		void Start()
		{
			modes = GetComponent<UIStateMachine>();
		}

		public static Vector3 GetWorldMouse()
		{
			Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			// Flattens the point onto the z = 0 plane.
			p.z = 0;
			return p;
		}

		public void OnOK()
		{
			var current_state = modes.GetCurrentState();
			if (current_state != null)
			{
				current_state.OnOK();
			}
		}

		public void OnCancel()
		{
			OnCancel(null);
		}

		public void OnCancel(BaseEventData dat)
		{
			// An event already marked as used by another handler is ignored, so one cancel is not
			// handled twice.
			if(dat != null && dat.used)
			{
				return;
			}

			var current_state = modes.GetCurrentState();
			if (current_state != null)
			{
				current_state.OnCancel();
			}
		}

		public void OnPlayfieldClick()
		{
			var current_state = modes.GetCurrentState();
			if (current_state != null)
			{
				current_state.OnPlayfieldClick();
			}
		}

		public void OnSelect(GameObject obj)
		{
			var current_state = modes.GetCurrentState();
			if (current_state != null)
			{
				current_state.OnSelect(obj);
			}
		}

		public void OnHover(GameObject obj)
		{
			var current_state = modes.GetCurrentState();
			if (current_state != null)
			{
				current_state.OnHover(obj);
			}
		}


		public virtual void OnDrag(PointerEventData event_data)
		{
			var current_state = modes.GetCurrentState();
			if (current_state != null)
			{
				current_state.OnDrag(event_data);
			}
		}

	}
}
