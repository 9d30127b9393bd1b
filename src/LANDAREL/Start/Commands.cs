using UnityEngine;
using UnityEngine.UI;
using LANDAREL.UI;

namespace LANDAREL.Core {
	// The work orders the player places (the worksite prefabs the UI modes and the details sidebar start), and
	// the house they build: only the components and values the commands read. The level's toolbar gets the
	// house and seed buttons with the modes that pick a cell for them.
	public static class Commands {
		public static void Register(PrefabRegistry reg) {
			reg.basename_to_asset["house.prefab"] = House();
			reg.basename_to_asset["palace.prefab"] = Palace();
			reg.basename_to_asset["firework.prefab"] = FireworkProto();
			reg.basename_to_asset["circle.asset"] = Stage("circle", "Circle", 0);
			reg.basename_to_asset["nop.asset"] = Stage("nop", "Nothing", 1);
			reg.basename_to_asset["light_spell.prefab"] = LightSpellProto();
			reg.basename_to_asset["build_command.prefab"] = Order<BuildCommand>("build_command", "BuildTask", 1, 3);
			reg.basename_to_asset["demolish_command.prefab"] = Order<DemolishCommand>("demolish_command", "DemolishTask", 4, 1);
			reg.basename_to_asset["upgrade_command.prefab"] = Order<UpgradeCommand>("upgrade_command", "UpgradeTask", 1, 2);
			reg.basename_to_asset["prune_command.prefab"] = Order<PruneCommand>("prune_command", "PruneTask", 1, 2);
			reg.basename_to_asset["prune_cursor.prefab"] = StemCursor("prune_cursor");
			reg.basename_to_asset["fertilise_command.prefab"] = Order<FertiliseCommand>("fertilise_command", "FertiliseTask", 0.5f, 1);
			reg.basename_to_asset["fertilise_cursor.prefab"] = StemCursor("fertilise_cursor");
		}

		// A work order: its task class (which faeries' CommandTask takes it), its time and seats, and a
		// Stockpile left disabled for each resource it may wait on (AddResourcePrerequisite enables one).
		static GameObject Order<T>(string name, string task_class, float seconds, int max_workers) where T : PlayerCommand {
			var obj = new GameObject(name);
			obj.AddComponent<SavePrefab>().prefab_key = name + ".prefab";
			var pile = obj.AddComponent<Stockpile>();
			pile.pile_type = Stockpile.PileType.WORK_SITE;
			pile.enabled = false;
			var cmd = obj.AddComponent<T>();
			cmd.task_class = task_class;
			cmd.duration_seconds = seconds;
			cmd.max_workers = max_workers;
			cmd.command_icon = Prefabs.Blank(name + "_icon");
			cmd.work_anim = Prefabs.Flipbook("faerie_" + task_class.ToLower(), 2);
			return obj;
		}

		// What the Prune and Fertilise modes show at the stem picked: a part whose parent is a stem.
		static GameObject StemCursor(string name) {
			var obj = Prefabs.Sprite(name, null, name);
			obj.AddComponent<PlantPart>().parent_tag = "landarel_stem";
			return obj;
		}

		// A house: two faeries sleep in it. Each one more costs more wood; one upgrade adds a bed.
		static GameObject House() {
			var obj = Prefabs.Sprite("house", null, "house");
			obj.AddComponent<SavePrefab>().prefab_key = "house.prefab";
			obj.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
			var building = obj.AddComponent<Building>();
			building.UIName = "House";
			building.build_seconds = 8;
			building.pop_cap_bonus = 2;
			building.cost_track.costs.Add(new ResourceCost(Stockpile.Resource.WOOD, 2));
			building.cost_track.costs.Add(new ResourceCost(Stockpile.Resource.WOOD, 5));
			building.upgrade_track.Add(new BuildingUpgrade { upgrade_id = 1, cost = new ResourceCost(Stockpile.Resource.WOOD, 1), pop_cap_bonus = 1 });
			obj.AddComponent<WorldSelectable>();
			obj.AddComponent<Stockpile>().enabled = false;	// Building.LocRef: the house as a place orders are worked at
			return obj;
		}

		// The palace: one a village, it draws more faeries (Player.MigrationBonus grows with its upgrades).
		static GameObject Palace() {
			var obj = Prefabs.Sprite("palace", null, "palace");
			obj.tag = "landarel_palace";
			obj.AddComponent<SavePrefab>().prefab_key = "palace.prefab";
			obj.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
			var building = obj.AddComponent<Building>();
			building.UIName = "Palace";
			building.build_seconds = 16;
			building.cost_track.costs.Add(new ResourceCost(Stockpile.Resource.WOOD, 10));
			obj.AddComponent<WorldSelectable>();
			return obj;
		}

		// The firework prototype (its stages are the picker's) and its stages: "circle" from the first stage on,
		// "nop" (no stage: a magic less) from the second.
		static GameObject FireworkProto() {
			var obj = Prefabs.Sprite("firework", null, "firework");
			obj.AddComponent<SavePrefab>().prefab_key = "firework.prefab";
			obj.AddComponent<Firework>();
			return obj;
		}

		// A cast light: for its half minute the player sees (and picks things) around it.
		static GameObject LightSpellProto() {
			var obj = Prefabs.Sprite("light_spell", null, "light_spell");
			obj.AddComponent<SavePrefab>().prefab_key = "light_spell.prefab";
			obj.AddComponent<SightOrb>().radius = 6;
			obj.AddComponent<LightSpell>();
			return obj;
		}

		static FireworkStageDef Stage(string name, string ui_name, int stage_available) {
			var stage = ScriptableObject.CreateInstance<FireworkStageDef>();
			stage.name = name;
			stage.ui_name = ui_name;
			stage.icon = Prefabs.Blank("firework_" + name);
			stage.stage_available = stage_available;
			stage.magic_cost = name == "nop" ? 0 : 1;
			return stage;
		}

		// The toolbar's House button (screen pixels (460, 40)) picks a dirt cell for a house.
		public static void Toolbar(Transform canvas, GameObject ui_modes, UIPopups popups) {
			var reg = PrefabRegistry.Instance;
			ui_modes.SetActive(false);	// the mode wakes disabled, as in the scene
			var house = PickCell(ui_modes, "toolbar_house", reg.Get<GameObject>("build_command.prefab"), reg.Get<GameObject>("house.prefab"));
			house.col_required = SoilGrid.CollisionTypeMask.FG;
			house.col_above_required = SoilGrid.CollisionTypeMask.EMPTY;
			ui_modes.SetActive(true);
			Button(canvas.Find("pnl_toolbar"), "toolbar_house", "House", "Build a house: two faeries sleep in it.", 260, house.selected_prefab);
			// The Palace button (560, 40): "Build Palace" picks a dirt cell for it; once built, "Go to Palace".
			ui_modes.SetActive(false);
			var palace = PickCell(ui_modes, "toolbar_palace", reg.Get<GameObject>("build_command.prefab"), reg.Get<GameObject>("palace.prefab"));
			palace.col_required = SoilGrid.CollisionTypeMask.FG;
			palace.col_above_required = SoilGrid.CollisionTypeMask.EMPTY;
			ui_modes.SetActive(true);
			var palace_button = UIBuild.Btn<Button>("toolbar_palace", canvas.Find("pnl_toolbar"), null, null, 360, 0, 90, 60);
			UIBuild.Label("txt", palace_button.transform, "", 0, 0, 90, 60);
			palace_button.gameObject.AddComponent<PalaceButton>();
			popups.details_sidebar.demolish_prefab = reg.Get<GameObject>("demolish_command.prefab");	// the building pane's Demolish and Upgrade
			popups.details_sidebar.upgrade_prefab = reg.Get<GameObject>("upgrade_command.prefab");
			// The Prune button (530, 100), right of the Light one, picks a stem (the junction nearest the mouse) for a prune order;
			// the Fertilise one (640, 100) a stem to spend sparkles on (a stump on it grows again).
			PickStem(ui_modes, canvas, "toolbar_prune", "Prune", "Cut a stem off for its wood.", 330, "prune_command.prefab", "prune_cursor.prefab");
			PickStem(ui_modes, canvas, "toolbar_fertilise", "Fertilise", "Spend 10 sparkles on a plant: it grows, and a stump grows again.", 440, "fertilise_command.prefab", "fertilise_cursor.prefab").check_can_fertilise = true;
		}

		static PickParentMode PickStem(GameObject ui_modes, Transform canvas, string mode_name, string title, string text, float x, string command, string cursor) {
			ui_modes.SetActive(false);
			var mode = ui_modes.AddComponent<PickParentMode>();
			mode.mode_name = mode_name;
			mode.worksite_prefab = PrefabRegistry.Instance.Get<GameObject>(command);
			mode.selected_prefab = PrefabRegistry.Instance.Get<GameObject>(cursor);
			mode.enabled = false;
			ui_modes.SetActive(true);
			var tool = UIBuild.Btn<Button>(mode_name, canvas.Find("pnl_toolbar"), title, null, x, 60, 100, 40).gameObject.AddComponent<ToolbarButton>();
			tool.mode_name = mode_name;
			tool.hover_title = title;
			tool.hover_text = text;
			return mode;
		}

		static PickGridCellMode PickCell(GameObject ui_modes, string mode_name, GameObject worksite, GameObject selected) {
			var mode = ui_modes.AddComponent<PickGridCellMode>();
			mode.mode_name = mode_name;
			mode.worksite_prefab = worksite;
			mode.selected_prefab = selected;
			mode.enabled = false;
			return mode;
		}

		static void Button(Transform bar, string mode_name, string title, string text, float x, GameObject prefab) {
			var button = UIBuild.Btn<Button>(mode_name, bar, title, null, x, 0, 90, 60);
			var tool = button.gameObject.AddComponent<ToolbarButton>();
			tool.mode_name = mode_name;
			tool.hover_title = title;
			tool.hover_text = text;
			tool.prefab = prefab;
		}
	}
}
