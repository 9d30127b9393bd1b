/*
 * Runs the default in-game interaction mode: pointer hover and selection decide which world object
 * the details sidebar shows, and a selected object can be tracked by the camera. Buttons toggle
 * resource gathering, start a tea party or cast a light orb. Enabling the mode shows the toolbar
 * and allows world clicks; disabling hides the toolbar and clears the selection. Every frame it
 * puts the hover marker on the sidebar's current object and opens the pause popup on cancel when
 * no popup is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using LANDAREL;
using UIWidgets;
using UnityEngine.EventSystems;
using meteorTools;
using DarkTonic.MasterAudio;

namespace LANDAREL {
	[AddComponentMenu("LandaRel/UI/Default UI Mode")]
	public class DefaultUIMode : UIMode {
		private GameObject toolbar;

		protected override void OnEnable() {
			base.OnEnable();
			CanClickWorldObjects = true;

			// The toolbar is cached because OnDisable deactivates it, and GameObject.Find does not
			// return inactive objects.
			if (!toolbar) {
				toolbar = GameObject.Find("pnl_toolbar");
			}
			toolbar.SetActive(true);

			GameObject.Find("hud_modelabel").GetComponent<Text>().text = string.Empty;

			popups.ok_cancel_window.SetActive(false);
		}

		protected override void OnDisable() {
			base.OnDisable();
			CanClickWorldObjects = false;

			if (toolbar) {
				toolbar.SetActive(false);
			}

			if (popups.details_sidebar) {
				popups.details_sidebar.selected = null;
			}
		}

		public override void OnSelect(GameObject obj) {
			// if this mode is being deactivated, bail.
			if (!enabled) {
				return;
			}

			// A null selection clears the sidebar. An object hidden from the human player, or one
			// with nothing to inspect, is ignored and the current selection stays.
			if (obj == null) {
				popups.details_sidebar.selected = null;
				return;
			}

			if (InGame.Instance.human_player.IsVisible(obj) && popups.details_sidebar.HasDetails(obj)) {
				popups.details_sidebar.SelectAndTrack(obj);
			}
		}

		public override void OnCancel() {
			popups.details_sidebar.selected = null;
		}

		private bool IsHoverable(GameObject obj) {
			if (obj == null) {
				return false;
			}
			if (!obj.activeInHierarchy) {
				return false;
			}

			// Water never highlights. UI-layer objects skip the visibility check, while other
			// objects must be visible to the human player.
			if (obj.layer == LayerMask.NameToLayer("Water")) {
				return false;
			}

			if (obj.layer != LayerMask.NameToLayer("UI") && !InGame.Instance.human_player.IsVisible(obj)) {
				return false;
			}
			return true;
		}

		public override void OnHover(GameObject obj) {
			if (!enabled) {
				return;
			}
			if (!IsHoverable(obj)) {
				obj = null;
			}

			// While the camera is tracking a selection, hovering changes nothing.
			if (!popups.details_sidebar.IsTracking()) {
				// set the new selection while keeping useful selectables for e.g. keyboard nav hovering over 3D object
				EventSystem.current.SetSelectedGameObject(obj ?? EventSystem.current.firstSelectedGameObject);

				// Objects without sidebar details show an empty sidebar rather than keeping the
				// previous object.
				if (obj == null || popups.details_sidebar.HasDetails(obj)) {
					popups.details_sidebar.selected = obj;
				}
				else {
					popups.details_sidebar.selected = null;
				}
			}
		}

		public override void OnPlayfieldClick() {
			popups.details_sidebar.selected = null;
		}

		public override void OnDrag(PointerEventData event_data) {
			// someone picked something up and started dragging it around. Treat this as an exit.
			OnPlayfieldClick();
		}

		public void SetFoodGatheringEnabled(bool enabled) {
			// The resource enum value indexes the player's gathering flags, and the label text
			// mirrors the new flag.
			InGame.Instance.human_player.can_gather_resource[(int)Stockpile.Resource.FOOD] = enabled;
			string text = enabled ? "Gathering Food" : "Ignoring Food";
			popups.lbl_food_gather.text = text;
		}

		public void SetWoodGatheringEnabled(bool enabled)
		{
			InGame.Instance.human_player.can_gather_resource[(int)Stockpile.Resource.WOOD] = enabled;
			string text = enabled ? "Gathering Wood" : "Ignoring Wood";
			popups.lbl_wood_gather.text = text;
		}

		public void SetSparkleGatheringEnabled(bool enabled)
		{
			InGame.Instance.human_player.can_gather_resource[(int)Stockpile.Resource.MAGIC] = enabled;
			string text = enabled ? "Gathering Sparkles" : "Ignoring Sparkles";
			popups.lbl_sparkles_gather.text = text;
		}

		public void SetCrystalGatheringEnabled(bool enabled)
		{
			InGame.Instance.human_player.can_gather_resource[(int)Stockpile.Resource.CRYSTAL] = enabled;
			string text = enabled ? "Gathering Crystal" : "Ignoring Crystal";
			popups.lbl_crystal_gather.text = text;

		}

		public void OnStartTeaParty() {
			string err = InGame.Instance.human_player.StartTeaParty();
			if (err != null) {
				InGame.Instance.FlashError(err);
				return;
			}
		}

		/// <summary>
		/// Returns an error message when any of the player's orbs already carries a LightSpell, or
		/// null when a cast is allowed.
		/// </summary>
		public string IsCastLightValid() {
			Player player = InGame.Instance.human_player;

			// check for existing light orbs
			for (int i = 0; i < player.orbs.Count; i++) {
				if (player.orbs[i].GetComponent<LightSpell>() != null) {
					return "Can't cast more than one light spell at a time";
				}
			}

			return null;
		}

		public void OnCastLight() {
			string err = IsCastLightValid();
			if (err != null) {
				InGame.Instance.FlashError(err);
				return;
			}

			// The prefab and position come from the current UI state, which must be a
			// PickGridCellMode when this runs.
			PickGridCellMode mode = GetComponent<UIStateMachine>().GetCurrentState() as PickGridCellMode;
			Player player = InGame.Instance.human_player;

			// Costs 5 food. Affordability is checked before spending, and either failure stops the
			// cast before any orb is spawned.
			ResourceCost req_resources = new ResourceCost(Stockpile.Resource.FOOD, 5);
			err = player.CanAfford(req_resources);
			if (err != null) {
				InGame.Instance.FlashError(err);
				return;
			}
			
			err = player.SpendGlobal(req_resources);
			if (err != null) {
				InGame.Instance.FlashError(err);
				return;
			}

			Instantiate(mode.selected_prefab, mode.cell_picked_pos, Quaternion.identity);
			MasterAudio.PlaySoundAndForget("orb_built");
		}

		private void Update() {
			var obj = popups.details_sidebar.selected;
			// The hover marker is hidden with no selection, for UI-layer objects and while the
			// camera tracks the selection; otherwise it sits on the selected object.
			if (obj == null || obj.layer == LayerMask.NameToLayer("UI") || popups.details_sidebar.IsTracking()) {
				popups.mouseover_indicator.SetActive(false);
			}
			else {
				popups.mouseover_indicator.transform.position = obj.transform.position;
				popups.mouseover_indicator.SetActive(true);
			}

			// handle pause
			if (EventSystem.current.GetComponent<InputModuleActionAdapter>().
					actions.Cancel.WasPressed &&
				InGame.Instance.popup_stack.GetState() == "none") {
				// Pause opens only when the popup stack reports no popup, so pressing cancel
				// inside another popup doesn't push pause on top of it.
				InGame.Instance.popup_stack.Push("pause");
			}
		}
	}
}
