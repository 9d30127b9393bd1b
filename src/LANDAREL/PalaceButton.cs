/*
 * A toolbar button that either builds the human player's palace or jumps to it. HasPalace counts
 * the player's palace.prefab instances and decides the label refreshed every frame, the click
 * action and the sidebar text. Keyboard submit reuses the click path, and hover and cancel are
 * passed to UIEventManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LANDAREL {
	[RequireComponent(typeof(Button))]
	public class PalaceButton : MonoBehaviour, SidebarInspectable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler, ICancelHandler {
		public ResourceCostTrack cost_track;
		GameObject prefab;
		Text button_label;

		bool HasPalace {
			get {
				return InGame.Instance.human_player.GetInstanceCountFor("palace.prefab") > 0;
			}
		}

		void Start() {
			prefab = PrefabRegistry.Instance.Get<GameObject>("palace.prefab");
			button_label = transform.FindChild("txt").GetComponent<Text>();
		}

		public string PanelName {
			get {
				return "pnl_toolbar_detail";
			}
		}

		public void OnPointerClick(PointerEventData eventData) {
			// With a palace, the details sidebar selects and tracks it; otherwise the UI enters
			// the toolbar_palace state to place one.
			if( HasPalace ) {
				UIEventManager.instance.GetComponent<UIPopups>().details_sidebar.SelectAndTrack(InGame.Instance.human_player.Palace);
			} else {
				UIEventManager.instance.GetComponent<UIStateMachine>().SetState("toolbar_palace");
			}
		}

		public void OnPointerEnter(PointerEventData eventData) {
			UIEventManager.instance.OnHover(gameObject);
		}

		public void OnPointerExit(PointerEventData eventData) {
			UIEventManager.instance.OnHover(null);
		}

		public void OnSubmit(BaseEventData eventData) {
			// OnPointerClick does not read eventData, so null is passed.
			OnPointerClick(null);
		}

		public void OnCancel(BaseEventData eventData) {
			UIEventManager.instance.OnCancel(eventData);
		}

		void Update() {
			if( HasPalace ) {
				button_label.text = "Go to Palace";
			} else {
				button_label.text = "Build Palace";
			}
		}

		public void UpdateSidebar(DetailsSidebar sidebar) {
			if( HasPalace ) {
				sidebar.txts["txt_toolbar_name"].text = "Go to Palace";
				sidebar.txts["txt_toolbar_desc"].text = string.Empty;
				sidebar.txts["txt_toolbar_cost"].text = string.Empty;
			} else {
				sidebar.txts["txt_toolbar_name"].text = "Build Palace";
				sidebar.txts["txt_toolbar_desc"].text = "A lavish palace lets you attract more faeries.";

				// Reads the palace prefab's own Building cost track, not this component's
				// cost_track field, and shows its first entry highlighted against the player's
				// resources.
				ResourceCostTrack cost_track = this.prefab.GetComponent<Building>().cost_track;
				sidebar.txts["txt_toolbar_cost"].text = cost_track.Get(0).FormatCostWithHighlight(InGame.Instance.human_player);
			}
		}
	}
}
