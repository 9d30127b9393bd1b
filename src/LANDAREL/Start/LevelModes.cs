using UnityEngine;
using UnityEngine.UI;

namespace LANDAREL.UI {
	// More of the level's UI on "ui_modes", as the scene holds it: the gather rule toggles, the options popup
	// reached from the pause menu, the building pane of the details sidebar, and the credits and ending modes.
	// Screen pixels: gather toggles food, wood, sparkles, crystal at (50|150|250|350, 40); pause Options (640, 240);
	// options Back (640, 200).
	public static class LevelModes {
		// Script execution order (a project setting): the UI state machine gathers its modes before InGame starts
		// one of them (the credits, on a credits load).
		[RuntimeInitializeOnLoadMethod]
		static void Register() {
			Engine.SetExecutionOrder(typeof(UIStateMachine), -100);
		}

		public static void Build(Transform canvas, GameObject ui_modes, UIEventManager events) {
			GatherToggles(canvas.Find("pnl_toolbar"), ui_modes.GetComponent<DefaultUIMode>());

			var credits = ui_modes.AddComponent<CreditsMode>();
			credits.mode_name = "credits";
			credits.objects_shown = new GameObject[0];
			credits.objects_hidden = new GameObject[0];
			credits.enabled = false;
			var ending = ui_modes.AddComponent<EpilogueMode>();
			ending.mode_name = "ending_ui";
			ending.objects_hidden = new GameObject[0];
			ending.enabled = false;

			BuildingPane(canvas.Find("pnl_detail"));
			FireworkPicker(canvas, ui_modes, events);
			TeaPartyAndLight(canvas.Find("pnl_toolbar"), ui_modes);
			Options(canvas.Find("ModalPopupStack"));
		}

		// The gather rules: each toggle lets the faeries fetch one resource or leave it.
		static void GatherToggles(Transform toolbar, DefaultUIMode mode) {
			var rules = toolbar.Find("tabs/tab_rules");
			UnityEngine.Events.UnityAction<bool>[] setters = { mode.SetFoodGatheringEnabled, mode.SetWoodGatheringEnabled, mode.SetSparkleGatheringEnabled, mode.SetCrystalGatheringEnabled };
			for (int i = 0; i < setters.Length; i++) {
				var button = rules.GetChild(i).gameObject;
				button.AddComponent<Image>();
				var toggle = button.AddComponent<Toggle>();
				toggle.isOn = true;
				toggle.onValueChanged.AddListener(setters[i]);
			}
		}

		// The toolbar's Firework button (310, 100) opens the firework stage picker: three lists, one a stage, the
		// cost, and OK (1000, 150; only when the stores can pay) or Cancel (1000, 110).
		static void FireworkPicker(Transform canvas, GameObject ui_modes, UIEventManager events) {
			var button = UIBuild.Btn<Button>("toolbar_firework", canvas.Find("pnl_toolbar"), "Firework", null, 110, 60, 100, 40);
			var tool = button.gameObject.AddComponent<ToolbarButton>();
			tool.mode_name = "pick_firework";
			tool.hover_title = "Firework";
			tool.hover_text = "Choose the stages of a firework.";

			var panel = UIBuild.Rect("pnl_firework_picker", canvas, 1000, 350, 400, 500);
			var picker = panel.gameObject.AddComponent<FireworkStagePicker>();
			var reg = PrefabRegistry.Instance;
			picker.all_stages = new[] { reg.Get<FireworkStageDef>("circle.asset"), reg.Get<FireworkStageDef>("nop.asset") };
			picker.firework_proto = reg.Get<GameObject>("firework.prefab").GetComponent<Firework>();
			for (int i = 0; i < 3; i++) {
				picker.list_views[i] = UIBuild.Rect("ListView" + i, panel, -130 + i * 130, 100, 120, 200).gameObject.AddComponent<UIWidgets.ListViewIcons>();
				picker.stage_indicators[i] = UIBuild.Img("stage" + i, panel, -130 + i * 130, -50, 40, 40);
			}
			picker.label = UIBuild.Label("txt_cost", panel, "", 0, -120, 380, 40);
			picker.ok_button = UIBuild.Btn<AnimatedButton>("btn_ok", panel, "OK", events.OnOK, 0, -200);
			UIBuild.Btn<AnimatedButton>("btn_cancel", panel, "Cancel", events.OnCancel, 0, -240);
			panel.gameObject.SetActive(false);

			var mode = ui_modes.AddComponent<WaitForOKMode>();
			mode.mode_name = "pick_firework";
			mode.objects_shown = new GameObject[] { panel.gameObject };
			mode.on_ok_mode = "place_firework";
			mode.on_cancel_mode = "default";
			mode.enabled = false;

			// OK goes on to picking a soil cell in sight, where a click sets the firework off.
			var place = ui_modes.AddComponent<PickGridCellMode>();
			place.mode_name = "place_firework";
			place.col_required = SoilGrid.CollisionTypeMask.FG;
			place.selected_prefab = picker.firework_proto.gameObject;
			place.on_ok_func.AddListener(() => Firework.Place(place.selected_prefab, place.cell_picked_pos));
			place.enabled = false;
		}

		// The toolbar's Tea party (90, 100; 10 food brings three faeries or more) and Light (420, 100), which
		// picks a cell in sight to cast a light spell on (5 food).
		static void TeaPartyAndLight(Transform toolbar, GameObject ui_modes) {
			var default_mode = ui_modes.GetComponent<DefaultUIMode>();
			UIBuild.Btn<Button>("toolbar_tea_party", toolbar, "Tea party", default_mode.OnStartTeaParty, -110, 60, 100, 40);
			var button = UIBuild.Btn<Button>("toolbar_light", toolbar, "Light", null, 220, 60, 100, 40);
			var tool = button.gameObject.AddComponent<ToolbarButton>();
			tool.mode_name = "cast_light";
			tool.hover_title = "Light";
			tool.hover_text = "Cast a light spell: see around it for half a minute.";
			var cast = ui_modes.AddComponent<PickGridCellMode>();
			cast.mode_name = "cast_light";
			cast.blocked_by_buildings = false;
			cast.selected_prefab = PrefabRegistry.Instance.Get<GameObject>("light_spell.prefab");
			cast.on_ok_func.AddListener(default_mode.OnCastLight);
			cast.enabled = false;
		}

		static void BuildingPane(Transform sidebar) {
			var pane = UIBuild.Rect("pnl_building_detail", sidebar, 0, 0, 300, 400);
			pane.gameObject.AddComponent<CanvasGroup>();
			UIBuild.Label("txt_building_name", pane, "", 0, 160, 280, 40);
			UIBuild.Label("txt_building_details", pane, "", 0, 120, 280, 40);
			var bar = sidebar.GetComponent<DetailsSidebar>();	// the selected building's orders (Commands.Toolbar sets their prefabs)
			UIBuild.Btn<AnimatedButton>("btn_demolish", pane, "Demolish", bar.ToggleDemolish, -70, 60, 120, 40);
			UIBuild.Btn<AnimatedButton>("btn_upgrade", pane, "Upgrade", bar.OnNextUpgradeClicked, 70, 60, 120, 40);
		}

		// The options popup (volumes and full screen), opened from the pause menu.
		static void Options(Transform stack) {
			var popups = stack.GetComponent<ModalPopupStack>();
			UIBuild.Btn<AnimatedButton>("OptionsButton", stack.Find("pause/vertcontainer"), "Options", () => popups.Push("options"), 0, -120);
			var options = UIBuild.Rect("options", stack, 0, 0, 500, 400);
			options.gameObject.AddComponent<ModalPopup>();
			var menu = options.gameObject.AddComponent<OptionsMenu>();
			var vertical = UIBuild.Rect("options_vertical", options, 0, 0, 500, 400);
			menu.sound_slider = VolumeSlider("sound", vertical, 120, menu.OnSoundChanged);
			menu.music_slider = VolumeSlider("music", vertical, 60, menu.OnMusicChanged);
			menu.speech_slider = VolumeSlider("speech", vertical, 0, menu.OnSpeechChanged);
			var fullscreen = UIBuild.Rect("fullscreen_toggle", vertical, 0, -60, 300, 40);
			UIBuild.Label("txt", fullscreen, "Full screen", -50, 0, 200, 40);
			var checkbox = UIBuild.Rect("checkbox", fullscreen, 100, 0, 40, 40);
			checkbox.gameObject.AddComponent<Image>();
			checkbox.gameObject.AddComponent<Toggle>().onValueChanged.AddListener(on => menu.IsFullscreen = on);
			UIBuild.Btn<AnimatedButton>("BackButton", options, "Back", popups.Pop, 0, -160);
			options.gameObject.SetActive(false);
		}

		static Slider VolumeSlider(string name, Transform parent, float y, UnityEngine.Events.UnityAction<float> on_change) {
			var row = UIBuild.Rect(name + "_volume", parent, 0, y, 400, 40);
			UIBuild.Label("txt", row, name, -140, 0, 120, 40);
			var handle = UIBuild.Rect("slider", row, 60, 0, 260, 30);
			handle.gameObject.AddComponent<Image>();
			var slider = handle.gameObject.AddComponent<Slider>();
			slider.onValueChanged.AddListener(on_change);
			return slider;
		}
	}
}
