/*
 * Builds the level's whole UI hierarchy in code. LevelUI.Build makes the canvases, panels, popups
 * and indicators, and stores the pieces the game reads in a UIPopups component on "ui_modes". It
 * then adds the plant modes before handing the same canvas and ui_modes to Commands.Toolbar and
 * LevelModes.Build. Those later steps find objects by the names made here (pnl_toolbar,
 * tabs/tab_rules, pnl_detail, pause/vertcontainer) and read components added here (DefaultUIMode,
 * DetailsSidebar), so names and order must stay in step with them. The modes added here start
 * disabled, and the popup and picker panels start inactive.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LANDAREL.UI {
	// The level's UI as its scene holds it: the screen canvas (HUD, time panel, toolbar, details sidebar,
	// popups, the playfield under everything), the world-space canvas with the cursor indicators, the
	// titlecard canvas, the placing ghost, and "ui_modes" with the UI state machine and the default mode.
	// The UIPopups references are the values its OnValidate writes into the scene in the editor.
	public static class LevelUI {
		/// <summary>
		/// Order matters here. UIPopups.details_sidebar is set before Commands.Toolbar writes its
		/// demolish and upgrade prefabs. The tab_rules children exist before
		/// LevelModes.GatherToggles turns child i into the toggle for setter i. DefaultUIMode is
		/// added before LevelModes reads it with GetComponent.
		/// </summary>
		public static void Build(Camera ingame_camera, InGame game) {
			var canvas = UIBuild.ScreenCanvas("screen_ui").transform;
			var ui_modes = new GameObject("ui_modes");
			var events = ui_modes.AddComponent<UIEventManager>();

			// The playfield is on a canvas of the world camera, behind the world's sprites: they take clicks first.
			var playfield_canvas = UIBuild.ScreenCanvas("playfield_ui");
			playfield_canvas.renderMode = RenderMode.ScreenSpaceCamera;
			playfield_canvas.worldCamera = ingame_camera;
			// Corner-to-corner anchors tie the rect's size to its canvas. The fully transparent
			// Image makes it a raycast target without being seen, so it catches clicks that no
			// other element takes.
			var playfield = UIBuild.Rect("playfield", playfield_canvas.transform, Screen.width / 2, Screen.height / 2, 0, 0);
			playfield.anchorMin = Vector2.zero;
			playfield.anchorMax = Vector2.one;
			playfield.gameObject.AddComponent<Image>().color = Color.clear;
			var input = playfield.gameObject.AddComponent<UIPlayfieldInput>();
			input.ui_modes = events;
			// GetComponent gives null if the camera has no DraggableCamera.
			input.draggable_cam = ingame_camera.GetComponent<DraggableCamera>();

			// UIPopups collects the references other code reads; each field is filled below as its
			// object is made.
			var popups = ui_modes.AddComponent<UIPopups>();
			popups.stats_panel = Stats(canvas).gameObject;
			popups.time_panel = TimePanel(canvas, game).gameObject;
			UIBuild.Label("hud_modelabel", canvas, "", Screen.width / 2, Screen.height - 20, 400, 30);
			UIBuild.Label("hud_error", canvas, "", Screen.width / 2, 120, 800, 30).gameObject.AddComponent<MessageAnimationQueue>();
			Toolbar(canvas, popups);
			popups.details_sidebar = Sidebar(canvas);
			// A shared OK/Cancel bar, bottom centre. Its buttons call the same UIEventManager OnOK
			// and OnCancel that the seed and firework pickers use. It starts hidden.
			var okcancel = UIBuild.Rect("pnl_okcancel_window", canvas, Screen.width / 2, 60, 340, 60);
			popups.ok_cancel_window = okcancel.gameObject;
			UIBuild.Btn<AnimatedButton>("btn_ok", okcancel, "OK", events.OnOK, -80, 0);
			popups.cancel_button = UIBuild.Btn<AnimatedButton>("btn_cancel", okcancel, "Cancel", events.OnCancel, 80, 0).gameObject;
			okcancel.gameObject.SetActive(false);
			// Must run before LevelModes.Options, which adds the Options button under
			// pause/vertcontainer.
			Popups(canvas);

			// A world-space canvas with no parent, for markers placed at world positions rather
			// than on screen.
			var world = UIBuild.Rect("world_ui", null, 0, 0, 10, 10);
			world.gameObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
			world.gameObject.AddComponent<GraphicRaycaster>();
			var non_clickable = UIBuild.Rect("non_clickable", world, 0, 0, 10, 10);
			popups.selection_indicator = UIBuild.Img("parent_indicator", non_clickable).gameObject;
			popups.bad_selection_indicator = UIBuild.Img("badplacement_indcator", non_clickable).gameObject;
			popups.mouseover_indicator = UIBuild.Img("mouseover_indicator", non_clickable).gameObject;
			var tooltip = UIBuild.Rect("pnl_node_tooltip", non_clickable, 0, 0, 3, 1);
			popups.cost_window = tooltip.gameObject;
			popups.cost_label = UIBuild.Label("txt_node_tooltip", tooltip);
			// Only direct children are switched off: the three indicators and the tooltip. The
			// tooltip's label stays active itself but is hidden with its parent.
			foreach (Transform t in non_clickable) {
				t.gameObject.SetActive(false);
			}

			// A separate screen canvas keeps the titlecard apart from screen_ui. The titlecard
			// starts inactive, with titlecard_root pointing at it.
			var titles = UIBuild.ScreenCanvas("screen_ui_popup").transform;
			var titlecard = UIBuild.Rect("hud_titlecard", titles, Screen.width / 2, Screen.height / 2, 600, 100);
			titlecard.gameObject.AddComponent<Animator>();
			UIBuild.Label("Text", titlecard, "", 0, 0, 600, 100);
			var butterflies = UIBuild.Rect("butterfly_group", titlecard, 0, 0, 600, 100);
			for (int i = 0; i < 2; i++) {
				UIBuild.Rect("butterflies_" + i, butterflies).gameObject.AddComponent<ParticleSystem>();
			}
			titlecard.gameObject.SetActive(false);
			popups.titlecard_root = titlecard.gameObject;

			// The placing ghost: a SpriteRenderer for the thing being placed, plus an outline
			// child whose LineRenderer (placing_ghost_radius) starts disabled.
			var ghost = new GameObject("placing_ghost");
			var outline = new GameObject("outline");
			outline.transform.SetParent(ghost.transform, false);
			popups.placing_ghost = ghost;
			popups.placing_ghost_radius = outline.AddComponent<LineRenderer>();
			popups.placing_ghost_radius.enabled = false;
			new GameObject("fertilise_particles").AddComponent<ParticleSystem>();

			ghost.AddComponent<SpriteRenderer>();
			// The state machine goes on before any mode. Every mode, this default one included, is
			// added disabled.
			ui_modes.AddComponent<UIStateMachine>();
			var default_mode = ui_modes.AddComponent<DefaultUIMode>();
			default_mode.mode_name = "default";
			default_mode.enabled = false;
			PlantModes(canvas, ui_modes, events);
			LANDAREL.Core.Commands.Toolbar(canvas, ui_modes, popups);
			LevelModes.Build(canvas, ui_modes, events);
		}

		// Planting: the toolbar's plant button opens the seed picker; its OK goes on to picking a dirt cell in
		// sight, where a click orders the planting. Screen pixels: plant button (200, 100), seed picker OK
		// (1000, 250).
		static void PlantModes(Transform canvas, GameObject ui_modes, UIEventManager events) {
			// The names are the only link between the button, the picker and the cell mode. The
			// ToolbarButton's "pick_seed" must equal the WaitForOKMode's mode_name, and that
			// mode's on_ok_mode "plant" must equal the PickGridCellMode's name.
			var toolbar = canvas.Find("pnl_toolbar");
			var plant_button = UIBuild.Btn<Button>("toolbar_plant", toolbar, "Plant", null, 0, 60, 100, 40);
			var tool = plant_button.gameObject.AddComponent<ToolbarButton>();
			tool.mode_name = "pick_seed";
			tool.hover_title = "Plant";
			tool.hover_text = "Plant a seed in the dirt.";

			var picker_panel = UIBuild.Rect("pnl_seed_picker", canvas, 1000, 400, 400, 400);
			var picker = picker_panel.gameObject.AddComponent<SeedPicker>();
			picker.list_view = UIBuild.Rect("ListView", picker_panel, 0, 80, 380, 200).gameObject.AddComponent<UIWidgets.ListView>();
			picker.seed_detail = UIBuild.Label("seed_detail", picker_panel, "", 0, -60, 380, 80);
			picker.ok_button = UIBuild.Btn<AnimatedButton>("btn_ok", picker_panel, "OK", events.OnOK, 0, -150);
			picker_panel.gameObject.SetActive(false);

			var pick_seed = ui_modes.AddComponent<WaitForOKMode>();
			pick_seed.mode_name = "pick_seed";
			pick_seed.objects_shown = new GameObject[] { picker_panel.gameObject };
			pick_seed.on_ok_mode = "plant";
			pick_seed.on_cancel_mode = "default";
			pick_seed.enabled = false;

			var registry = PrefabRegistry.Instance;
			var plant = ui_modes.AddComponent<PickGridCellMode>();
			plant.mode_name = "plant";
			// A seed needs a foreground (dirt) cell with empty or background space above it, and a
			// growable spot.
			plant.requires_growable = true;
			plant.snap_upward = true;
			plant.col_required = SoilGrid.CollisionTypeMask.FG;
			plant.col_above_required = SoilGrid.CollisionTypeMask.EMPTY_OR_BG;
			// The registry must already hold plant_command.prefab. The chain below follows the
			// command's prefab to its Plant and uses that plant's seed as the cursor; a missing
			// component anywhere in it throws a NullReferenceException.
			plant.worksite_prefab = registry.Get<GameObject>("plant_command.prefab");
			plant.selected_prefab = plant.worksite_prefab.GetComponent<PlantCommand>().prefab.GetComponent<Plant>().seed_prefab;
			plant.enabled = false;
		}

		static RectTransform Stats(Transform canvas) {
			var stats = UIBuild.Rect("pnl_stats", canvas, Screen.width - 200, Screen.height - 60, 400, 120);
			var container = UIBuild.Rect("pnl_stats_container", stats, 0, 0, 400, 120);
			var pop_house = UIBuild.Rect("PopHouseContainer", container, -150, 30, 100, 60);
			UIBuild.Label("hud_pop", pop_house, "", 0, 15, 100, 30);
			UIBuild.Label("hud_houses", pop_house, "", 0, -15, 100, 30);
			var tooltip = UIBuild.Rect("tooltip", pop_house, 0, -100, 300, 140);
			UIBuild.Label("village_tooltip", tooltip, "", 0, 0, 300, 140);
			// Slot i sits at x = -40 + 80·i, giving -40, 40, 120 and 200, right of the population
			// box at -150.
			string[] names = { "food", "wood", "magic", "crystal" };
			for (int i = 0; i < names.Length; i++) {
				var slot = UIBuild.Rect("res_" + names[i], container, -40 + i * 80, 30, 80, 60);
				UIBuild.Label("hud_" + names[i], slot, "", 0, 10, 80, 30);
				// The bar is pinned to the slot's left edge and stretched over its height,
				// starting zero wide. Turning raycastTarget off keeps it from swallowing clicks.
				var bar = UIBuild.Rect("bar_" + names[i], slot, 0, -20, 0, 8);
				bar.anchorMin = new Vector2(0, 0);
				bar.anchorMax = new Vector2(0, 1);
				bar.gameObject.AddComponent<Image>().raycastTarget = false;
			}
			return stats;
		}

		// Play, pause and fast forward, each with its selected and unselected labels.
		static RectTransform TimePanel(Transform canvas, InGame game) {
			var panel = UIBuild.Rect("pnl_time", canvas, Screen.width - 150, 50, 300, 60);
			UIBuild.Img("bg", panel, 0, 0, 300, 60).gameObject.AddComponent<Animator>();
			var pause = UIBuild.Btn<AnimatedButton>("btn_pause", panel, null, game.OnPauseClicked, -100, 0, 60, 60);
			UIBuild.Img("pause", pause.transform);
			UIBuild.Img("pause_off", pause.transform);
			var play = UIBuild.Btn<AnimatedButton>("btn_play", panel, null, game.OnPlayClicked, 0, 0, 60, 60);
			UIBuild.Img("play", play.transform);
			UIBuild.Img("play_off", play.transform);
			var ffwd = UIBuild.Btn<AnimatedButton>("btn_ffwd", panel, null, game.OnFastForwardClicked, 100, 0, 60, 60);
			var bg = UIBuild.Rect("bg", ffwd.transform, 0, 0, 60, 60);
			UIBuild.Img("ffwd_off", bg);
			var icons = UIBuild.Rect("ffwd_icons", bg, 0, 0, 60, 60);
			// Four icons 16 pixels apart: x = -24, -8, 8, 24.
			for (int i = 0; i < 4; i++) {
				UIBuild.Img("ffwd_" + i, icons, -24 + i * 16, 0, 14, 30);
			}
			return panel;
		}

		static void Toolbar(Transform canvas, UIPopups popups) {
			var toolbar = UIBuild.Rect("pnl_toolbar", canvas, 200, 40, 400, 80);
			var rules = UIBuild.Rect("tab_rules", UIBuild.Rect("tabs", toolbar, 0, 0, 400, 80), 0, 0, 400, 80);
			// This order must match LevelModes.GatherToggles' setters (food, wood, sparkle,
			// crystal), which pairs them with tab_rules' children by index. The buttons sit at x =
			// -150, -50, 50 and 150, and labels[i] feeds the matching UIPopups field.
			string[] gather = { "food", "wood", "sparkle", "crystal" };
			var labels = new Text[gather.Length];
			for (int i = 0; i < gather.Length; i++) {
				var button = UIBuild.Rect("toolbar_gather_" + gather[i], rules, -150 + i * 100, 0, 90, 60);
				labels[i] = UIBuild.Label("txt", button, "", 0, 0, 90, 60);
			}
			popups.lbl_food_gather = labels[0];
			popups.lbl_wood_gather = labels[1];
			popups.lbl_sparkles_gather = labels[2];
			popups.lbl_crystal_gather = labels[3];
		}

		// The details sidebar and its panes (each fades by a CanvasGroup), with the texts and meters they fill.
		static DetailsSidebar Sidebar(Transform canvas) {
			// All panes sit at the sidebar's centre and overlap exactly. The creature and plant
			// panes both hold a "health_meter", told apart only by their parent pane.
			var sidebar = UIBuild.Rect("pnl_detail", canvas, 160, Screen.height / 2, 300, 400);
			var creature = Pane("pnl_creature_detail", sidebar, "txt_creature_name", "txt_creature_details");
			Meter("health_meter", creature, -100);
			Meter("hunger_meter", creature, -130);
			Meter("sleep_meter", creature, -160);
			Meter("dig_meter", creature, -190);
			var plant = Pane("pnl_plant_detail", sidebar, "txt_plant_species", "txt_plant_status", "txt_plant_lit_counts");
			UIBuild.Img("img_plant_emoticon", UIBuild.Rect("status_container", plant, 0, -60, 280, 40), 0, 0, 40, 40);
			Meter("health_meter", plant, -100);
			Pane("pnl_worksite_detail", sidebar, "txt_worksite_name", "txt_worksite_details");
			Pane("pnl_toolbar_detail", sidebar, "txt_toolbar_name", "txt_toolbar_desc", "txt_toolbar_cost");
			return sidebar.gameObject.AddComponent<DetailsSidebar>();
		}

		/// <summary>
		/// Texts stack down from y = 160 in 40-pixel steps. Three texts land at 160, 120 and 80,
		/// clear of the meters from -100 down.
		/// </summary>
		static RectTransform Pane(string name, Transform sidebar, params string[] texts) {
			var pane = UIBuild.Rect(name, sidebar, 0, 0, 300, 400);
			pane.gameObject.AddComponent<CanvasGroup>();
			for (int i = 0; i < texts.Length; i++) {
				UIBuild.Label(texts[i], pane, "", 0, 160 - i * 40, 280, 40);
			}
			return pane;
		}

		/// <summary>
		/// A frame, a grey backing, and a bar pinned to the left edge that starts zero wide.
		/// </summary>
		static void Meter(string name, Transform pane, float y) {
			var meter = UIBuild.Rect(name, pane, 0, y, 280, 20);
			var grey = UIBuild.Rect("Grey", UIBuild.Rect("frame", meter, 0, 0, 280, 20), 0, 0, 280, 20);
			var bar = UIBuild.Img("bar", grey, 0, 0, 0, 20).rectTransform;
			bar.anchorMin = Vector2.zero;
			bar.anchorMax = new Vector2(0, 1);
		}

		// The popups of the stack: pause (resume, save, quit), save (the files, a new one first) and game over
		// (load last save, exit).
		static void Popups(Transform canvas) {
			// Each popup is a named child of the stack. Push is given the same string as the
			// object's name ("save"), so renaming one breaks the button that opens it.
			var stack = UIBuild.PopupStack(canvas);
			var pause = UIBuild.Rect("pause", stack.transform, 0, 0, 400, 300);
			var pause_menu = pause.gameObject.AddComponent<PauseMenu>();
			var buttons = UIBuild.Rect("vertcontainer", pause, 0, 0, 400, 300);
			UIBuild.Btn<AnimatedButton>("ResumeButton", buttons, "Resume", stack.Pop, 0, 60);
			UIBuild.Btn<AnimatedButton>("SaveButton", buttons, "Save", () => stack.Push("save"), 0, 0);
			UIBuild.Btn<AnimatedButton>("QuitButton", buttons, "Quit to menu", stack.ExitToMainMenu, 0, -60);
			pause.gameObject.SetActive(false);

			var save = UIBuild.Rect("save", stack.transform, 0, 0, 800, 600);
			var save_menu = save.gameObject.AddComponent<SaveLoadMenu>();
			// The save list offers a new-save entry as well as the existing files.
			save_menu.show_new_save_entry = true;
			UIBuild.SaveGameList(save);
			var name_box = UIBuild.Rect("input_filename", UIBuild.Rect("vertlayout", save, 0, -200, 700, 60), 0, 0, 400, 40);
			name_box.gameObject.AddComponent<Image>();
			name_box.gameObject.AddComponent<InputField>();
			UIBuild.Btn<AnimatedButton>("SaveButton", save, "Save", save_menu.Save, -100, -250);
			UIBuild.Btn<AnimatedButton>("BackButton", save, "Back", stack.Pop, 100, -250);
			save.gameObject.SetActive(false);

			// GameOver's panel_root is its own object, the popup it sits on.
			var gameover = UIBuild.Rect("gameover", stack.transform, 0, 0, 400, 300);
			var over = gameover.gameObject.AddComponent<GameOver>();
			over.panel_root = gameover.gameObject;
			var over_buttons = UIBuild.Rect("vertcontainer", gameover, 0, 0, 400, 300);
			UIBuild.Label("txt", over_buttons, "All your faeries are gone.", 0, 100, 400, 40);
			UIBuild.Btn<AnimatedButton>("LoadLastButton", over_buttons, "Load last save", over.LoadLastClicked, 0, 0);
			UIBuild.Btn<AnimatedButton>("ExitButton", over_buttons, "Exit", over.ExitClicked, 0, -60);
			gameover.gameObject.SetActive(false);
		}
	}
}
