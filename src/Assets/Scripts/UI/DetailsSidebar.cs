/*
 * Drives the side panel that shows details of the selected object. Start caches named Text and
 * AnimatedButton widgets and collects the direct child panes whose names start with "pnl_". Each
 * frame, Update asks the selected object's SidebarInspectable which pane to show and lets it fill
 * the widgets through txts, btns and SetMeter. With nothing selected, every pane fades out and the
 * camera leaves tracking. SelectAndTrack also points the tracking camera at the new selection.
 */
using System;
using System.Collections.Generic;
using LANDAREL;
using meteorTools;
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

namespace LANDAREL {
	[AddComponentMenu("LandaRel/UI/Details Sidebar")]
	public class DetailsSidebar : MonoBehaviour {
		private class DetailPane {
			public GameObject obj;
			/// <summary>
			/// Seconds of fade-in so far; it grows toward fade_in_delay + fade_time while the pane
			/// is wanted and shrinks back toward zero otherwise.
			/// </summary>
			public float fade_in_timer;

			public DetailPane(GameObject obj) {
				this.obj = obj;
				fade_in_timer = 0.0f;
			}
		}
		StateMachine camstate;
		public Dictionary<string, Text> txts = new Dictionary<string, Text>();
		public Dictionary<string, AnimatedButton> btns = new Dictionary<string, AnimatedButton>();

		GameObject active_pane;
		List<DetailPane> panes = new List<DetailPane>();

		public GameObject demolish_prefab;
		public GameObject upgrade_prefab;
		public float fade_time = 0.3f;
		public float fade_in_delay = 0.1f;

		[HideInInspector]
		public GameObject _selected;
		public GameObject selected {
			get {return _selected;}
			set {
				// Assigning the current value does nothing. Null runs OnDeselect before the field
				// is cleared.
				if (value == _selected) {
					return;
				}
				if (value == null) {
					OnDeselect();
				}
				else {
					OnSelectionChange(value);
				}
				_selected = value;
			}
		}

		private void CacheWidgets(Transform tf) {
			for (int i = 0; i < tf.childCount; ++i) {
				var child = tf.GetChild(i);

				var btn = child.gameObject.GetComponent<AnimatedButton>();
				if (btn != null) {
					// Widgets are keyed by GameObject name, so a later widget with the same name
					// replaces an earlier one.
					btns[child.gameObject.name] = btn;
				}

				var txt = child.gameObject.GetComponent<Text>();
				if (txt != null) {
					txts[child.gameObject.name] = txt;
				}

				// depth-first scan subtree so we can find and cache nested widgets.
				CacheWidgets(child);
			}
		}

		void Start() {
			// find camstate
			camstate = Camera.main.GetComponent<StateMachine>();

			// find populate widgets dictionary with our named, cached elements
			CacheWidgets(transform);

			//Setup the panels
			for (int i = 0; i < transform.childCount; ++i) {
				var child = transform.GetChild(i);
				var child_go = child.gameObject;
				if (child_go.name.StartsWith("pnl_")) {
					panes.Add(new DetailPane(child_go));
				}
			}
			
			// With every timer at zero, this hides all panes at startup.
			SetPane(null);
		}

		private void OnDeselect() {
			bool not_active = !gameObject.activeInHierarchy;
			if (not_active)
				return;

			SetPane(null);

			// Leaving tracking hands the camera back to its default state and restores the default
			// zoom.
			if (camstate.GetCurrentState() is TrackingCamera) {
				camstate.SetDefaultState();
				(camstate.GetState(typeof(DraggableCamera)) as DraggableCamera).SetDefaultZoom();
			}
		}

		private void OnSelectionChange(GameObject new_selection) {
		}

		public bool IsTracking() {
			var trk = camstate.GetState(typeof(TrackingCamera)) as TrackingCamera;
			return trk.enabled;
		}


		public void SelectAndTrack(GameObject new_selection) {
			selected = new_selection;

			// Only creatures and buildings can be tracked; other selections just show their
			// details.
			bool tracking_valid = (_selected != null && (_selected.GetComponent<Creature>() != null || _selected.GetComponent<Building>() != null));
			var trk = camstate.GetState(typeof(TrackingCamera)) as TrackingCamera;
			if (tracking_valid && this.enabled) {
				trk.focus = _selected;
				camstate.SetState(trk);
			}
		}

		private float AlphaFromFadeTimer(float timer) {
			// Alpha stays 0 for fade_in_delay seconds, then rises linearly to 1 over fade_time.
			// With the defaults, a timer of 0.25 gives (0.25 - 0.1) / 0.3 = 0.5.
			return Mathf.Clamp01((timer - fade_in_delay) / fade_time);
		}

		private void SetPane(GameObject new_active_pane) {
			// Each call moves every pane's timer by one frame of unscaled time, so a full fade
			// needs calls over about fade_in_delay + fade_time seconds. A timer can overshoot by
			// one frame, which the alpha clamp absorbs.
			float fade_max = fade_in_delay + fade_time;

			foreach (var pane in panes) {
				var cg = pane.obj.GetComponent<CanvasGroup>();

				// determine fade direction
				bool should_fade_in = pane.obj == new_active_pane;
				if (should_fade_in && pane.fade_in_timer < fade_max) {
					pane.fade_in_timer += Util.unscaledDeltaTime;
				}
				else if (!should_fade_in && pane.fade_in_timer > 0) {
					pane.fade_in_timer -= Util.unscaledDeltaTime;
				}

				// update GUI based on fade timer
				float alpha = AlphaFromFadeTimer(pane.fade_in_timer);
				cg.alpha = alpha;
				pane.obj.SetActive(alpha > 0);
			}

			active_pane = new_active_pane;
		}

		public bool HasDetails(GameObject obj) {
			return obj.GetComponent<SidebarInspectable>() != null;
		}

		void UpdateFields() {
			// The implicit bool check also catches a selected object that has been destroyed.
			if (selected != null && selected) {
				var insp = selected.GetComponent<SidebarInspectable>();
				SetPane(transform.Find(insp.PanelName).gameObject);
				insp.UpdateSidebar(this);
			}
			else {
				OnDeselect();
			}
		}

		public void SetMeter(string id, float val, float val_max) {
			var meterTransform = transform.Find(id);
			meterTransform.gameObject.SetActive(true);
			// The meter must contain frame/Grey/bar. The bar gets the ratio val / val_max, so 30
			// of 120 gives 0.25.
			var bar = meterTransform.Find("frame").Find("Grey").Find("bar") as RectTransform;
			InGame.UpdateMeter(bar, val / val_max);
		}

		public void UnsetMeter(string id) {
			var meterTransform = transform.Find(id);
			meterTransform.gameObject.SetActive(false);
		}

		public void ToggleDemolish() {
			var existing_demo = selected.GetComponent<Building>().GetDemolishCommand();
			// A pending demolish command makes the button cancel it instead, so the button
			// toggles.
			if (existing_demo != null) {
				existing_demo.cancelled = true;
				return;
			}

			InGame.Instance.StartCommand(demolish_prefab, selected.GetComponent<Building>().LocRef, selected.gameObject);
		}

		public void OnNextUpgradeClicked() {
			var existing_upgrade = selected.GetComponent<Building>().GetUpgradeCommand();
			if (existing_upgrade != null) {
				return;
			}
			InGame.Instance.StartCommand(upgrade_prefab, selected.GetComponent<Building>().LocRef, selected.gameObject);
		}

		void OnEnable() {
		}

		void OnDisable() {
			// Refreshes once more only when the component is disabled while its object stays
			// active.
			bool not_active = !gameObject.activeInHierarchy;
			if (not_active)
				return;

			UpdateFields();
		}

		void Update() {
			UpdateFields();
		}
	}
}
