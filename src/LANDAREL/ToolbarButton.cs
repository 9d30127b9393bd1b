/*
 * A toolbar button that switches the UI mode and feeds hover details into the sidebar. A click or
 * submit asks the UIStateMachine on UIEventManager.instance to enter mode_name. Pointer enter and
 * exit report this object, or null, as the hover target, and cancel is forwarded. As a
 * SidebarInspectable it names its panel and writes its title, description and cost into it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace LANDAREL
{
	[RequireComponent(typeof(Button))]
	public class ToolbarButton : MonoBehaviour, SidebarInspectable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler, ICancelHandler
	{
		public string
			mode_name,
			hover_title,
			hover_text;

		public Sprite
			hover_pic;

		public ResourceCostTrack cost_track;
		public GameObject prefab;

		public void OnPointerClick(PointerEventData eventData)
		{
			// Goes through SetState, so the mode's CanEnter can refuse the switch and flash an
			// error instead.
			UIEventManager.instance.GetComponent<UIStateMachine>().SetState(mode_name);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			UIEventManager.instance.OnHover(gameObject);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			UIEventManager.instance.OnHover(null);
		}

		public void OnSubmit(BaseEventData eventData)
		{
			// Submit is handled exactly like a click; the pointer data is not used.
			OnPointerClick(null);
		}

		public void OnCancel(BaseEventData eventData)
		{
			UIEventManager.instance.OnCancel(eventData);
		}

		public string PanelName
		{
			get
			{
				return "pnl_toolbar_detail";
			}
		}

		public void UpdateSidebar(DetailsSidebar sidebar)
		{
			sidebar.txts["txt_toolbar_name"].text = hover_title;
			sidebar.txts["txt_toolbar_desc"].text = hover_text;

			// A Building on the prefab supplies the cost, overriding the button's own cost_track.
			var tmp_cost = cost_track;
			if (prefab != null && prefab.GetComponent<Building>())
			{
				tmp_cost = prefab.GetComponent<Building>().cost_track;
			}

			if (tmp_cost != null)
			{
				if (prefab == null)
				{
					// Just display first cost
					sidebar.txts["txt_toolbar_cost"].text = tmp_cost.Get(0).FormatCostWithHighlight(InGame.Instance.human_player);
				}
				else
				{
					// If the prefab has an instancecc, check for a limit to display
					int current_instance_count = InGame.Instance.human_player.GetInstanceCountFor(prefab);

					// The cost is looked up by how many instances the player already has. For
					// example, with two already placed, Get(2) is formatted and shown.
					sidebar.txts["txt_toolbar_cost"].text = tmp_cost.Get(current_instance_count).FormatCostWithHighlight(InGame.Instance.human_player);
				}
			}
			else
			{
				sidebar.txts["txt_toolbar_cost"].text = string.Empty;
			}
		}
	}
}
