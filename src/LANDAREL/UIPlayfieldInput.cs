/*
 * A Selectable covering the playfield that turns pointer and navigation events into calls on
 * UIEventManager and DraggableCamera. Awake makes it the EventSystem's first and current selection
 * and stores it as the static Instance. Left clicks that are not drags become playfield clicks,
 * and clicks with other buttons become cancels. Drags both notify the mode and pan the camera,
 * while end-drag and scroll go to the camera only.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIWidgets;

namespace LANDAREL
{
	[AddComponentMenu("LandaRel/UI/UI Playfield Input")]
	public class UIPlayfieldInput : Selectable,
		IPointerClickHandler, IDragHandler, IEndDragHandler, IScrollHandler, ICancelHandler
	{
		public UIEventManager ui_modes;
		public DraggableCamera draggable_cam;

		static UIPlayfieldInput _instance = null;
		public static UIPlayfieldInput Instance
		{
			get
			{
				return _instance;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			// Instance and the initial selection are set only when an EventSystem exists at Awake.
			if(EventSystem.current != null)
			{
				_instance = this;
				EventSystem.current.firstSelectedGameObject = gameObject;
				EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
			}
		}

		#region IPointerClickHandler implementation
		public void OnPointerClick(PointerEventData event_data)
		{
			// A click that ends a drag is ignored, so panning does not also register as a click.
			if (event_data.dragging)
				return;

			if(event_data.button == PointerEventData.InputButton.Left)
			{
				ui_modes.OnPlayfieldClick();
			}
			else
			{
				ui_modes.OnCancel(event_data);
			}
		}
		#endregion

		#region IDragHandler implementation
		public void OnDrag(PointerEventData event_data)
		{
			ui_modes.OnDrag(event_data);
			draggable_cam.OnDrag(event_data);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			draggable_cam.OnEndDrag(eventData);
		}

		public void OnScroll(PointerEventData eventData)
		{
			draggable_cam.OnScroll(eventData);
		}
		#endregion


		#region ICancelHandler implementation

		public void OnCancel(BaseEventData dat)
		{
			ui_modes.OnCancel(dat);
		}

		#endregion

		public bool IsPointerOverPlayfield()
		{
			// Reports whether this Selectable is currently in its highlighted state.
			return base.IsHighlighted(null);
		}
	}
}
