/*
 * Routes pointer events on a world object to UI handlers. Clicks, hovers and cancels go to the
 * UIEventManager on the root object ui_modes, which is looked up on every event and skipped when
 * absent. Drags and scrolls go straight to UIPlayfieldInput.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

namespace LANDAREL {

/// A knockoff of UnityEngine.UI.Selectable that uses the LandaRel UIEventManager
public class WorldSelectable : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ICancelHandler, IDragHandler, IEndDragHandler, IScrollHandler {

	private UIEventManager EventManager {
		get {
			 // The leading slash makes Find search from the scene root, not this object's
			 // children.
			 Transform event_system_tf = this.transform.Find("/ui_modes");
			if (event_system_tf != null) return event_system_tf.GetComponent<UIEventManager>();
			else return null;
		}
	}

	public void OnPointerClick (PointerEventData event_data) {
		// Only left clicks select, and a release that ends a drag is not a click.
		if (event_data.button != PointerEventData.InputButton.Left) return;
		if (event_data.dragging == true) return;
		var event_manager = this.EventManager;
		if (event_manager != null) event_manager.OnSelect(this.gameObject);
	}

	public void OnPointerEnter (PointerEventData eventData) {
		var event_manager = this.EventManager;
		if (event_manager != null && !eventData.used) {
			if (Util.channel_enabled["ui.hoverspam"]) {
				string path = string.Empty;
				for (int ii = 0; ii < eventData.hovered.Count; ii++) {
					path += string.Format("{0}\t", eventData.hovered[ii].gameObject.name);
				}
			}
			event_manager.OnHover(this.gameObject);
			// Marking the event used makes any other enter handler that checks it skip the same
			// event.
			eventData.Use();
		}
	}

	public void OnPointerExit (PointerEventData eventData) {
		var event_manager = this.EventManager;
		if (event_manager != null) {
			GameObject next = null;
			// Hover passes to the first other hovered object, e.g. hovered [this, ground] gives
			// ground; null if nothing else is hovered.
			for (int ii = 0; ii < eventData.hovered.Count; ii++) {
				if (eventData.hovered[ii] != this.gameObject) {
					next = eventData.hovered[ii];
					break;
				}
			}
			event_manager.OnHover(next);
		}
		
	}

	public void OnCancel (BaseEventData dat) {
		var event_manager = this.EventManager;
		if (event_manager != null) event_manager.OnSelect(null);
	}

	public void OnDrag (PointerEventData event_data) {
		UIPlayfieldInput.Instance.OnDrag(event_data);
	}

	public void OnEndDrag (PointerEventData eventData) {
		UIPlayfieldInput.Instance.OnEndDrag(eventData);
	}

	public void OnScroll (PointerEventData eventData) {
		UIPlayfieldInput.Instance.OnScroll(eventData);
	}

	
} // class WorldSelectable

} // namespace LANDAREL
