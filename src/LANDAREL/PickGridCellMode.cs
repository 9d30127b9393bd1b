/*
 * A UI mode for choosing a soil-grid cell under the mouse. Each frame the mouse cell is snapped
 * upward if requested and checked against the collision, growth, visibility, building and worksite
 * rules. The result is shown with the ghost sprite, a selection marker or a bad-selection marker.
 * A valid click can start a worksite command for the cell, invokes on_ok_func, then switches to
 * on_ok_mode or forces the default state. OnEnable caches the grid and state machine that Update
 * and the click rely on.
 */
using UnityEngine;
using UnityEngine.Events;

using DarkTonic.MasterAudio;

namespace LANDAREL {
	[AddComponentMenu("LandaRel/UI/Pick Grid Cell Mode")]
	public class PickGridCellMode : UIMode {
		UIStateMachine state_machine;
		SoilGrid grid;

		// If true, also check to see if a parent cell can have an sprout, i.e. growth potential
		public bool requires_growable;

		// Some uses (e.g. seeds) only make sense grounded, so we provide an option to snap upwards when valid
		public bool snap_upward;

		public SoilGrid.CollisionTypeMask col_required = SoilGrid.CollisionTypeMask.ANY;
		public SoilGrid.CollisionTypeMask col_above_required = SoilGrid.CollisionTypeMask.ANY;
		public bool blocked_by_buildings = true;
		public bool blocked_by_work_orders = true;
		public bool show_ghost = true;

		public GridCoord cell_picked;
		public GameObject worksite_prefab;
		public GameObject selected_prefab;
		public string on_ok_mode;

		public Vector3 cell_picked_pos {
			get {
				return grid.GridCenterToWorld(cell_picked);
			}
		}

		/// <summary>
		/// A cell passes if it matches col_required and has clearance above: the cell directly
		/// above, or both the right neighbour and the cell above it, or both the left neighbour and
		/// the cell above that, must match col_above_required. For (5,3), a match at (5,4) alone
		/// suffices; failing that, (6,3) and (6,4) together, or (4,3) and (4,4) together.
		/// </summary>
		bool IsCollisionValid(GridCoord cell) {
			if(!grid.MatchCollision(cell, col_required))
				return false;
			if(grid.MatchCollision(cell + new GridCoord(0,1), col_above_required))
				return true;
			if(grid.MatchCollision(cell + new GridCoord(1,0), col_above_required) &&
					grid.MatchCollision(cell + new GridCoord(1,1), col_above_required))
				return true;
			if(grid.MatchCollision(cell + new GridCoord(-1,0), col_above_required) &&
					grid.MatchCollision(cell + new GridCoord(-1,1), col_above_required))
				return true;
			return false;
		}

		/// <summary>
		/// Recomputed on each read, so Update and a click both test the current cell_picked against
		/// all five rules.
		/// </summary>
		bool Valid {
			get {
				if( !IsCollisionValid(cell_picked) )
					return false;
				if( requires_growable && !grid.RootCanGrow(cell_picked) )
					return false;
				if( !InGame.Instance.human_player.IsVisible(grid.GridCenterToWorld(cell_picked)) )
					return false;
				if( blocked_by_buildings && grid.IsBuildingAt(cell_picked) )
					return false;
				if( blocked_by_work_orders && grid.IsWorksiteAt(cell_picked) )
					return false;
				return true;
			}
		}

		protected override void OnEnable() {
			base.OnEnable();
			popups.ok_cancel_window.SetActive(true);
			state_machine = GetComponent<UIStateMachine>();
			grid = SoilGrid.Instance;

			if(show_ghost) {
				popups.placing_ghost.GetComponent<SpriteRenderer>().sprite = selected_prefab.GetComponent<SpriteRenderer>().sprite;
				popups.placing_ghost.transform.rotation = selected_prefab.transform.rotation;
				popups.ShowVisOutlines(selected_prefab.GetComponent<SightOrb>());
			}
			UIPlayfieldInput.Instance.Select();
			GameObject.Find("hud_modelabel").GetComponent<UnityEngine.UI.Text>().text = string.Empty;
		}

		protected override void OnDisable() {
			base.OnDisable();
			popups.ok_cancel_window.SetActive(false);
			popups.placing_ghost.SetActive(false);
			popups.ShowVisOutlines(null);
			popups.bad_selection_indicator.SetActive(false);
			popups.selection_indicator.SetActive(false);
		}

		/// <summary>
		/// Tests the cell and up to ten cells above it, y through y+10, and takes the lowest one
		/// whose collision passes. If none passes, the unsnapped coordinate is returned.
		/// </summary>
		GridCoord ApplySnapping(GridCoord input_coord) {
			if(snap_upward) {
				var test_coord = input_coord;
				const int MAX_STEP = 10;
				for(int i=0; i<MAX_STEP; ++i) {
					if(IsCollisionValid(test_coord)) {
						break;
					}
					test_coord.y += 1;
				}
				if(IsCollisionValid(test_coord))
					input_coord = test_coord;
			}
			return input_coord;
		}

		void Update() {
			cell_picked = ApplySnapping(grid.WorldToGrid(UIEventManager.GetWorldMouse()));
			var in_playfield = UIPlayfieldInput.Instance.IsPointerOverPlayfield();

			// Everything is hidden first, so outside the playfield no marker stays visible.
			popups.placing_ghost.SetActive(false);
			popups.selection_indicator.SetActive(false);
			popups.bad_selection_indicator.SetActive(false);
			if(in_playfield) {
				if(Valid && show_ghost) {
					popups.placing_ghost.SetActive(true);
					popups.placing_ghost.transform.position = cell_picked_pos;
					popups.selection_indicator.SetActive(false);
					popups.bad_selection_indicator.SetActive(false);
				} else {
					// Reached when the cell is invalid or the ghost is disabled. Invalid cells get
					// the bad marker, and valid ones without a ghost get the plain selection
					// marker.
					Util.SetChildrenActive(popups.placing_ghost, true);
					if(!Valid) {
						popups.bad_selection_indicator.SetActive(true);
						popups.bad_selection_indicator.transform.position = cell_picked_pos;
						popups.selection_indicator.SetActive(false);
					} else {
						popups.selection_indicator.SetActive(true);
						popups.selection_indicator.transform.position = cell_picked_pos;
						popups.bad_selection_indicator.SetActive(false);
					}
				}
			}
		}

		public override void OnPlayfieldClick() {
			if(Valid) {
				if(worksite_prefab!=null) {
					var game_ui = InGame.Instance;
					// Wraps the picked cell together with col_required for the command.
					var loc = new GridLocationRef(grid, cell_picked, col_required);
					game_ui.StartCommand(worksite_prefab, loc, selected_prefab); //selected_prefab is additional data
				}
				on_ok_func.Invoke();


				// An empty on_ok_mode returns to default through ForceSetState rather than
				// SetState.
				if(on_ok_mode != null && on_ok_mode != string.Empty) {
					state_machine.SetState(on_ok_mode);
				} else {
					state_machine.ForceSetState("default");
				}
			}
		}

		public UnityEvent on_ok_func = new UnityEvent();

		public override string CanEnter() {
			// Entry is judged by the follow-up mode's own CanEnter; with no follow-up mode set,
			// this returns null.
			if(on_ok_mode != null && on_ok_mode != string.Empty) {
				return GetComponent<UIStateMachine>().GetState(on_ok_mode).CanEnter();
			}
			return null;
		}

		public override void OnCancel() {
			MasterAudio.PlaySoundAndForget("ui_close");
			GetComponent<UIStateMachine>().ForceSetState("default");
		}
	}
}
