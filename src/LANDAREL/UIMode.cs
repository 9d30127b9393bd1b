using UnityEngine;
using UnityEngine.EventSystems;

namespace LANDAREL
{
	/// <summary>
	/// Abstract class for mupltiple 'mode's for tools
	/// </summary>
	public abstract class UIMode : MonoBehaviour
	{
		protected UIPopups popups;

		/// <summary>
		/// Key under which UIStateMachine registers this mode; a duplicate name on the same object
		/// replaces the earlier mode.
		/// </summary>
		public string _mode_name;
		public virtual string mode_name {
			get { return _mode_name; }
			set { _mode_name = value; }
		}

		private LayerMask raycaster_ui_only_layermask;
		private LayerMask raycaster_world_layermask;
		private Physics2DRaycaster world_raycaster;

		public bool CanClickWorldObjects
		{
			get
			{
				// True only while the mask equals the one captured in Awake exactly.
				return world_raycaster.eventMask == raycaster_world_layermask;
			}
			set
			{
				world_raycaster.eventMask = value ? raycaster_world_layermask : raycaster_ui_only_layermask;
			}
		}

		protected virtual void Awake()
		{
			popups = GetComponent<UIPopups>();

			world_raycaster = Camera.main.GetComponent<Physics2DRaycaster>();
			// The world mask is whatever the main camera's raycaster has at Awake.
			raycaster_world_layermask = world_raycaster.eventMask;

			int ui_layer = LayerMask.NameToLayer("UI");
			int water_layer = LayerMask.NameToLayer("Water");
			// Only the UI and Water bits, e.g. Unity's built-in layers 5 and 4 give 32 | 16 = 48.
			raycaster_ui_only_layermask = (1 << ui_layer) | (1 << water_layer);
		}

		protected virtual void OnEnable()
		{
			// Enabling any mode shows both panels; OnDisable hides them, checking first because it
			// also runs while objects are being destroyed.
			popups.stats_panel.SetActive(true);
			popups.time_panel.SetActive(true);
		}

		protected virtual void OnDisable()
		{
			if(popups.stats_panel)
				popups.stats_panel.SetActive(false);
			if (popups.time_panel)
				popups.time_panel.SetActive(false);
		}

		/// <summary>
		/// Check requirements (levels purchased, helper conditions, focus on a Selectable UI thing etc) for entering this mode.
		/// This is to prevent mode changes by hotkeys though, the toolbar buttons SHOULD disable.
		/// </summary>
		public virtual string CanEnter() { return null; }

		/// <summary>
		/// Called if EventSystem receives a Submit event (Space, Enter)
		/// </summary>
		public virtual void OnOK()
		{
		}

		/// <summary>
		/// Called if EventSystem receives a cancel event (Esc)
		/// </summary>
		public virtual void OnCancel()
		{
		}

		/// <summary>
		/// Called from IPointerClick handler in UIPlayfieldInput if it was a left click.
		/// </summary>
		public virtual void OnPlayfieldClick()
		{
		}

		/// <summary>
		/// Called from UIEventManager.OnSelect with a null or non-identical UI object.
		/// </summary>
		/// <param name="obj"></param>
		public virtual void OnSelect(GameObject obj)
		{
			// Base behaviour treats any non-null selection as a playfield click.
			if(obj != null)
			{
				OnPlayfieldClick();
			}
		}

		/// <summary>
		/// Called from UIEventManager.OnHover, which is either a change in hover_component (which was parsed out by looking up a tag by the UIPlayfieldMover, and attaching it to the UI element manually. Icky.)
		/// or an onhover event in a shop's contents.
		/// </summary>
		/// <param name="obj"></param>
		public virtual void OnHover(GameObject obj)
		{
		}


		/// <summary>
		/// Called from both the Selectable shim and from UIPlayfieldInput
		/// </summary>
		/// <param name="event_data"></param>
		public virtual void OnDrag(PointerEventData event_data)
		{
			// Dragging clears selection through OnSelect(null), which does nothing in the base.
			OnSelect(null);
		}
	}
}
