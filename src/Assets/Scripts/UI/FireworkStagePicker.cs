/*
 * Lets the player build a firework from three stages, one picked in each of three icon lists. Each
 * pick writes the chosen stage definitions into the shared firework prototype and recomputes the
 * cost label and stage icons. Update enables the OK button only while the player can afford that
 * cost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using LANDAREL;
using UnityEngine.UI;
using UIWidgets;

namespace LANDAREL {
	[AddComponentMenu("LandaRel/UI/Firework Stage Picker")]
	public class FireworkStagePicker : MonoBehaviour {

		public FireworkStageDef[] all_stages;
		public Firework firework_proto;
		public AnimatedButton ok_button;
		public UnityEngine.UI.Text label;

		private ResourceCost current_cost;

		public ListViewIcons[] list_views = new ListViewIcons[3];
		private List<FireworkStageDef> list_idx_to_stage = new List<FireworkStageDef>();
		public Image[] stage_indicators = new Image[3];

		void Start() {
			for (int i = 0; i < list_views.Length; ++i) {
				FillList(i, list_views[i]);
			}
			OnStageChange();
		}

		private void OnEnable() {
			// The lists are filled in Start, which runs after the first OnEnable, so an empty
			// first list means there is nothing to read yet.
			if (list_views[0].DataSource.Count > 0) {
				OnStageChange();
			}
		}

		private void FillList(int list_no, ListViewIcons list_view) {
			list_view.Clear();
			for (int i = 0; i < all_stages.Length; ++i) {
				// A stage appears in list n only when n is at least its stage_available, so a
				// value of 1 puts it in lists 1 and 2.
				if (list_no >= all_stages[i].stage_available) {
					ListViewIconsItemDescription new_lvi_desc = new ListViewIconsItemDescription();
					new_lvi_desc.Icon = all_stages[i].icon;
					new_lvi_desc.Name = all_stages[i].ui_name;
					new_lvi_desc.LocalizedName = all_stages[i].ui_name;
					new_lvi_desc.Value = i;
					list_view.Add(new_lvi_desc);
					// Items from all lists share one flat list in fill order, which
					// GetByListViewIndex relies on.
					list_idx_to_stage.Add(all_stages[i]);
				}
			}
			list_view.Select(0);
			list_view.OnSelect.AddListener(OnSelect);
		}

		private FireworkStageDef GetByListViewIndex(int view_idx, int item_idx) {
			// Adds the sizes of the earlier lists: with 3 items in list 0, item 2 of list 1 maps
			// to flat index 5.
			for (int i = 0; i < view_idx; ++i) {
				item_idx += list_views[i].DataSource.Count;
			}
			return list_idx_to_stage[item_idx];
		}

		private void OnSelect(int idx, ListViewItem item) {
			OnStageChange();
		}

		private void OnStageChange() {
			firework_proto.stage_defs[0] = GetByListViewIndex(0, list_views[0].SelectedIndex);
			firework_proto.stage_defs[1] = GetByListViewIndex(1, list_views[1].SelectedIndex);
			firework_proto.stage_defs[2] = GetByListViewIndex(2, list_views[2].SelectedIndex);

			current_cost = Firework.GetCost(firework_proto.stage_defs);
			label.text = string.Format("Cost: {0}", current_cost.FormatCostWithHighlight(InGame.Instance.human_player));

			for (int i = 0; i < stage_indicators.Length; ++i) {
				stage_indicators[i].sprite = firework_proto.stage_defs[i].icon;
				// Stages named "nop" hide their indicator.
				bool active = firework_proto.stage_defs[i].name != "nop";
				stage_indicators[i].gameObject.SetActive(active);
			}
		}

		void Update() {
			ok_button.interactable = (InGame.Instance.human_player.CanAfford(current_cost) == null);
		}
	}
}
