/*
 * Holds references to the screen, world and popup UI objects that other code drives, and offers
 * helpers to show sight-radius outlines and flash a title card. OnValidate fills every hidden
 * field by looking up fixed object names and paths in the scene. ShowVisOutlines switches all
 * tagged radius outlines together and sizes the placement ghost's outline. FlashTitlecard and
 * StopTitlecardParticles share the butterfly particle systems under the title card.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace LANDAREL
{
	[AddComponentMenu("LandaRel/UI/UI Popups")]
	public class UIPopups : MonoBehaviour
	{
		/// <summary>
		/// The OK/Cancel window.
		/// </summary>
		[HideInInspector]
		public GameObject
			cancel_button,
			ok_cancel_window,
            cost_window;

		[HideInInspector]
		public DetailsSidebar details_sidebar;

		// Top-Right window.
		[HideInInspector]
		public GameObject 
			stats_panel;
		// Bottom-right window.
		[HideInInspector]
		public GameObject
			time_panel;

		/// <summary>
		/// Restricted sale window.
		/// </summary>
		[HideInInspector]
		public Text
			cost_label;

		/// <summary>
		/// Indicator that ghost building (see below) is validly positioned
		/// </summary>
		[HideInInspector]
		public GameObject 
			selection_indicator, bad_selection_indicator;

		/// <summary>
		/// Object we move to order to be a ghost for building placement
		/// </summary>
		[HideInInspector]
		public GameObject placing_ghost;

		[HideInInspector]
		public LineRenderer placing_ghost_radius;

		/// <summary>
		/// Half-transparent indicator that shows whats under your cursor 
		/// </summary>
		[HideInInspector]
		public GameObject mouseover_indicator;

		/// <summary>
		/// This is the only field shown in the Inspector; OnValidate assigns all the hidden ones.
		/// </summary>
		public float popup_z = -4f;

		// Rules tab texts
		[HideInInspector]
		public Text
			lbl_food_gather,
			lbl_wood_gather,
			lbl_sparkles_gather,
			lbl_crystal_gather;

		[HideInInspector]
		public GameObject titlecard_root;

		/// <summary>
		/// Every lookup uses a fixed name or path, so renaming or moving any of these objects makes
		/// Find return null and the following .gameObject or GetComponent call throw.
		/// </summary>
		void OnValidate()
		{
			var canvas_buildmode = GameObject.Find("screen_ui").transform;

			ok_cancel_window = canvas_buildmode.Find("pnl_okcancel_window").gameObject;
			cancel_button = canvas_buildmode.Find("pnl_okcancel_window/btn_cancel").gameObject;
			details_sidebar = canvas_buildmode.Find("pnl_detail").GetComponent<DetailsSidebar>();

			stats_panel = canvas_buildmode.Find("pnl_stats").gameObject;
			time_panel = canvas_buildmode.Find("pnl_time").gameObject;

			lbl_food_gather = canvas_buildmode.Find("pnl_toolbar/tabs/tab_rules/toolbar_gather_food/txt").GetComponent<Text>();
			lbl_wood_gather = canvas_buildmode.Find("pnl_toolbar/tabs/tab_rules/toolbar_gather_wood/txt").GetComponent<Text>();
			lbl_sparkles_gather = canvas_buildmode.Find("pnl_toolbar/tabs/tab_rules/toolbar_gather_sparkle/txt").GetComponent<Text>();
			lbl_crystal_gather = canvas_buildmode.Find("pnl_toolbar/tabs/tab_rules/toolbar_gather_crystal/txt").GetComponent<Text>();

			var canvas_ingame = GameObject.Find("world_ui").transform;

			selection_indicator = canvas_ingame.Find("non_clickable/parent_indicator").gameObject;
			bad_selection_indicator = canvas_ingame.Find("non_clickable/badplacement_indcator").gameObject;
			// GameObject.Find only finds active objects, so the ghost and its outline must be
			// active when this runs.
			placing_ghost = GameObject.Find("placing_ghost").gameObject;
			placing_ghost_radius = GameObject.Find("placing_ghost/outline").GetComponent<LineRenderer>();
			mouseover_indicator = canvas_ingame.Find("non_clickable/mouseover_indicator").gameObject;
			cost_window = canvas_ingame.Find("non_clickable/pnl_node_tooltip").gameObject;
			cost_label = canvas_ingame.Find("non_clickable/pnl_node_tooltip/txt_node_tooltip").GetComponent<Text>();

			var canvas_popup = GameObject.Find("screen_ui_popup");

			// Transform lookup also finds inactive children, so the title card can stay hidden
			// until FlashTitlecard activates it.
			titlecard_root = canvas_popup.transform.FindChild("hud_titlecard").gameObject;
		}

		/// <summary>
		/// A null orb hides every outline; a non-null orb shows all objects tagged landarel_radius
		/// and sizes the ghost's outline to that orb's radius. Each tagged object needs a
		/// LineRenderer.
		/// </summary>
		public void ShowVisOutlines(SightOrb orb)
		{
			var existing = GameObject.FindGameObjectsWithTag("landarel_radius");

			foreach (var obj in existing)
			{
				obj.GetComponent<LineRenderer>().enabled = orb != null;
			}

			if (orb == null)
			{
				// Only the renderer is disabled; the outline object stays active.
				placing_ghost_radius.enabled = false;
			}
			else
			{
				placing_ghost_radius.gameObject.SetActive(true);

				float radius = 0;
				var active = orb;
				if (active != null)
				{
					radius = active.radius;
				}

				// The line is rebuilt for the new radius before being shown, e.g. an orb with
				// radius 5 gets a circle of radius 5.
				SightOrb.InitOutlineRadius(placing_ghost_radius, radius);

				placing_ghost_radius.enabled = true;
			}
		}

        public void FlashTitlecard(string title)
        {
			// The text is set before the card is shown and animated, so the old title never
			// appears.
			titlecard_root.transform.FindChild("Text").GetComponent<Text>().text = title;
            titlecard_root.SetActive(true);
			titlecard_root.GetComponent<Animator>().SetTrigger("ReopenAndClose");

			var group = titlecard_root.transform.FindChild("butterfly_group");
			for (int i=0; i<group.childCount; ++i)
			{
				// Each child of butterfly_group must carry a ParticleSystem, or this throws.
				var child_sys = group.GetChild(i).GetComponent<ParticleSystem>();
				child_sys.Stop();
				child_sys.Play();
				// Advances 0.05 seconds from the current state, including child systems, so
				// particles are visible at once.
				child_sys.Simulate(0.05f, true, false);
				child_sys.Play();	// Simulate leaves it paused
			}
        }
        
        /// <summary>
        /// Stops emission on every butterfly system but leaves the title card itself active.
        /// </summary>
        public void StopTitlecardParticles()
        {
			var group = titlecard_root.transform.FindChild("butterfly_group");
			for (var i = 0; i < group.childCount; ++i )
			{
				var child_sys = group.GetChild(i).GetComponent<ParticleSystem>();
				child_sys.Stop();
			}
        }
	}
}
