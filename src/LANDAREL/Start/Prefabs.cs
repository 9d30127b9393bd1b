/*
 * Builds in code the prefabs and assets that are looked up by Resources path or by PrefabRegistry
 * key. Register gives Resources one builder function per path. MakeRegistry fills the registry's
 * key-to-object dictionary with the faerie, the dropped piles, the buried chest, the door and the
 * shrub family, then hands the filled registry to Commands.Register. Blank, Sprite, Flipbook,
 * Keyed and Falling are shared helpers: art is a blank placeholder sprite, a prefab's SavePrefab
 * key matches the key it is stored under, and falling bodies listen for GROUND.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LANDAREL.UI;

namespace LANDAREL.Core {
	// The prefabs and assets the code loads by name (PrefabRegistry entries and Resources paths), made as the
	// asset files would hold them: only the components and values the code reads. Art is blank.
	public static class Prefabs {
		/// <summary>
		/// Scenes.Register calls this alongside the scene registrations; it only maps paths to
		/// builder functions.
		/// </summary>
		public static void Register() {
			Resources.Register("prefab_registry", MakeRegistry);
			Resources.Register("autosave_indicator", AutosaveIndicator);
			Resources.Register("notifications/group", NotificationGroupPrefab);
			Resources.Register("notifications/notice", NoticePrefab);
			foreach (var style in new string[] { "general", "general_once", "migration", "tree_warning", "award" }) {
				// Each lambda captures its own copy, so each of the five paths builds the style
				// with its own name, which Style then reads to set its flags.
				string name = style;
				Resources.Register("notifications/styles/" + name, () => Style(name));
			}
		}

		public static Sprite Blank(string name) {
			// Asks Resources for a placeholder object of type Sprite; the cast relies on that
			// request returning a Sprite.
			return (Sprite)Resources.Placeholder(typeof(Sprite), name);
		}

		// An object with a blank sprite.
		public static GameObject Sprite(string name, Transform parent, string sprite_name) {
			var obj = new GameObject(name);
			if (parent != null) {
				// Passing false keeps the new object's local position at zero under the parent
				// instead of keeping its world position.
				obj.transform.SetParent(parent, false);
			}
			obj.AddComponent<SpriteRenderer>().sprite = Blank(sprite_name);
			return obj;
		}

		/// <summary>
		/// The key is the same string MakeRegistry stores the object under, so an object carrying
		/// it can be matched back to its registry entry.
		/// </summary>
		static void Keyed(GameObject obj, string key) {
			obj.AddComponent<SavePrefab>().prefab_key = key;
		}

		static PrefabRegistry MakeRegistry() {
			var reg = ScriptableObject.CreateInstance<PrefabRegistry>();
			reg.name = "prefab_registry";
			reg.basename_to_asset = new PrefabRegistry.StringToObjDict();
			// Built once and used twice: as the registry entry and as the buried chest's drop, so
			// both refer to the same object.
			var dropped_crystal = DroppedPile("dropped_crystal", Stockpile.Resource.CRYSTAL, 1);
			reg.basename_to_asset["faerie.prefab"] = Faerie();
			reg.basename_to_asset["dropped_crystal.prefab"] = dropped_crystal;
			reg.basename_to_asset["dropped_inventory_item.prefab"] = DroppedPile("dropped_inventory_item", Stockpile.Resource.WOOD, 1);
			reg.basename_to_asset["buried_treasure.prefab"] = BuriedTreasure(dropped_crystal);
			reg.basename_to_asset["zdoor.prefab"] = Door();
			var shrub = Plants.Shrub();
			reg.basename_to_asset["shrub.asset"] = shrub;
			// Each part prefab goes in under the key Plants.Shrub put on it, e.g.
			// "shrub_leaf.prefab"; the log node keeps "log.prefab" because Log adds its own
			// SavePrefab and Shrub skips prefabs that already have one.
			foreach (var node in shrub.nodes) {
				reg.basename_to_asset[node.prefab.GetComponent<SavePrefab>().prefab_key] = node.prefab;
			}
			var plant = Plants.Plant(shrub);
			reg.basename_to_asset["shrub_plant.prefab"] = plant;
			// The seed is built inside Plants.Plant and read back here through the Plant
			// component's seed_prefab field.
			reg.basename_to_asset["shrub_seed.prefab"] = plant.GetComponent<Plant>().seed_prefab;
			reg.basename_to_asset["plant_command.prefab"] = Plants.PlantCommandPrefab(plant);
			// Called last, so every entry above is already in the dictionary.
			Commands.Register(reg);
			return reg;
		}

		// A faerie: it flies (FlightMovement before Worker, so the worker finds its mover on waking), carries one
		// pile of inventory, and shows a sprite, an inventory sprite and a speech bubble.
		static GameObject Faerie() {
			var obj = new GameObject("faerie");
			Keyed(obj, "faerie.prefab");
			var body = obj.AddComponent<Rigidbody2D>();
			// Kinematic with zero gravity, so physics forces neither drop nor push the faerie.
			body.isKinematic = true;
			body.gravityScale = 0;
			obj.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
			obj.AddComponent<WorldSelectable>();
			obj.AddComponent<Seeker>();
			obj.AddComponent<Pathfinding.RaycastModifier>();
			var flight = obj.AddComponent<FlightMovement>();
			flight.accel = 0.5f;
			flight.fly = Flipbook("faerie_fly", 4);
			flight.idle = Flipbook("faerie_idle", 2);
			var worker = obj.AddComponent<Worker>();
			worker.hp_max = 10;
			worker.idle_anim = flight.idle;
			// One carry flipbook per resource, in the order wood, food, magic, crystal.
			worker.carry_by_resource = new SpriteFlipbook[] { Flipbook("faerie_carry_wood", 4), Flipbook("faerie_carry_food", 4), Flipbook("faerie_carry_magic", 4), Flipbook("faerie_carry_crystal", 4) };
			// With first 0 the hues are 0, 1/6 and 2/6; with first 3 they are 3/6, 4/6 and 5/6, so
			// the two lists never share a hue.
			worker.first_colors = ColorSets("first_faerie_colors", 0);
			worker.all_colors = ColorSets("faerie_colors", 3);
			var inventory = obj.AddComponent<Stockpile>();
			inventory.pile_type = Stockpile.PileType.INVENTORY;
			inventory.capacity = 0;
			var charsprite = Sprite("charsprite", obj.transform, "faerie");
			charsprite.GetComponent<SpriteRenderer>().material = (Material)Resources.Placeholder(typeof(Material), "palette_swap");
			charsprite.GetComponent<SpriteRenderer>().sortingLayerID = 2; // creatures, in front of buildings (1) and plants (0)
			charsprite.AddComponent<SpriteFlipbookAnimator>().target_renderer = charsprite.GetComponent<SpriteRenderer>();
			Sprite("inventory_sprite", charsprite.transform, "inventory");
			var bubble = Sprite("speechbubble", obj.transform, "speechbubble");
			// The speech bubble starts hidden; the Worker holds its renderer.
			bubble.GetComponent<SpriteRenderer>().enabled = false;
			worker.speech_bubble = bubble.GetComponent<SpriteRenderer>();
			return obj;
		}

		// Faerie palettes (wing, body, hair, outline), three a set; the first three faeries get the first set's in turn.
		static ColorRemappingSets ColorSets(string name, int first) {
			var sets = ScriptableObject.CreateInstance<ColorRemappingSets>();
			sets.name = name;
			sets.sets = new List<ColorRemappingSet>();
			// Each set uses one hue: a dark, saturated color, a pale one, a bright one at the
			// opposite hue, and black. For first 3 and i 2 the hue is 5/6 and the opposite hue
			// (5/6 + 0.5) % 1 = 1/3.
			for (int i = 0; i < 3; i++) {
				float hue = (first + i) / 6f;
				sets.sets.Add(new ColorRemappingSet(Color.HSVToRGB(hue, 0.6f, 0.5f), Color.HSVToRGB(hue, 0.2f, 0.8f), Color.HSVToRGB((hue + 0.5f) % 1f, 0.6f, 1f), Color.black));
			}
			return sets;
		}

		public static SpriteFlipbook Flipbook(string name, int frames) {
			var book = ScriptableObject.CreateInstance<SpriteFlipbook>();
			book.name = name;
			book.frames = new Sprite[frames];
			// Frames are named name_0, name_1 and so on; every book gets the same loop_time of
			// 0.5.
			for (int i = 0; i < frames; i++) {
				book.frames[i] = Blank(name + "_" + i);
			}
			book.loop_time = 0.5f;
			return book;
		}

		// A pile of something lying on the ground, that falls until it lands: faeries haul it to the stores.
		static GameObject DroppedPile(string name, Stockpile.Resource res, int count) {
			var obj = Sprite(name, null, name);
			Keyed(obj, name + ".prefab");
			var pile = obj.AddComponent<Stockpile>();
			pile.resource_type = res;
			pile.pile_type = Stockpile.PileType.SOURCE;
			// The pile starts full: capacity, count and uncommitted_count all equal count, which
			// is 1 for both dropped piles.
			pile.capacity = pile.count = pile.uncommitted_count = count;
			Falling(obj, new Vector2(0.5f, 0.5f), PhysicsConstants.CollisionMask.FALLING);
			return obj;
		}

		static FallingBody Falling(GameObject obj, Vector2 dims, PhysicsConstants.CollisionMask self) {
			obj.AddComponent<Rigidbody2D>();
			var fb = obj.AddComponent<FallingBody>();
			fb.dims = dims;
			fb.self_mask = self;
			fb.listen_mask = PhysicsConstants.CollisionMask.GROUND;
			return fb;
		}

		// A chest buried in the soil; uncovered, it falls, and a click opens it.
		static GameObject BuriedTreasure(GameObject crystals) {
			var obj = Sprite("buried_treasure", null, "chest");
			Keyed(obj, "buried_treasure.prefab");
			obj.AddComponent<ParticleSystem>();
			// The collider, the falling body and gravity all start switched off, so a buried chest
			// neither takes clicks nor falls until they are turned back on.
			obj.AddComponent<BoxCollider2D>().enabled = false;
			var chest = obj.AddComponent<TreasureChest>();
			chest.drop_table = ScriptableObject.CreateInstance<DropTable>();
			chest.drop_table.name = "treasure";
			chest.drop_table.entries.Add(new DropTable.Entry { obj = crystals, message = "The chest held crystals!" });
			var fb = Falling(obj, new Vector2(1, 1), PhysicsConstants.CollisionMask.FALLING);
			fb.enabled = false;
			obj.GetComponent<Rigidbody2D>().gravityScale = 0;
			return obj;
		}

		static GameObject Door() {
			var obj = Sprite("zdoor", null, "door");
			Keyed(obj, "zdoor.prefab");
			obj.AddComponent<BoxCollider2D>().size = new Vector2(2, 3);
			obj.AddComponent<SceneDoor>();
			return obj;
		}

		// The progress meter over a work order, with its cancel button.
		public static GameObject CommandWidgetPrefab() {
			// The widget is a 1 by 1 rect; its instances are made from this through
			// Engine.BuildAsset in Scenes.BuildLevel.
			var rt = UIBuild.Rect("command_widget", null, 0, 0, 1, 1);
			var widget = rt.gameObject.AddComponent<CommandWidget>();
			widget.offset = new Vector3(0, 1, 0);
			widget.fill = UIBuild.Img("fill", rt, 0, 0, 1, 1);
			// A Filled image draws only part of itself, which lets the fill show progress.
			widget.fill.type = Image.Type.Filled;
			widget.command_image = UIBuild.Img("icon", rt, 0, 0, 1, 1);
			// No label and no listener: the button gets neither a text child nor an onClick
			// handler here.
			widget.button = UIBuild.Btn<Button>("cancel", rt, null, null, 0.5f, 0.5f, 0.3f, 0.3f);
			widget.labour_progress_color = Color.white;
			// Stored inactive, so copies made from it start hidden.
			rt.gameObject.SetActive(false);
			return rt.gameObject;
		}

		// The autosave indicator: a corner image whose animation plays once.
		static GameObject AutosaveIndicator() {
			var rt = UIBuild.Rect("autosave_indicator", null, 0, 0, 64, 64);
			// Not a raycast target, so the indicator does not catch clicks.
			rt.gameObject.AddComponent<Image>().raycastTarget = false;
			rt.gameObject.AddComponent<Animator>();
			rt.gameObject.AddComponent<AutoSaveIndicator>();
			return rt.gameObject;
		}

		// The notification stack, with the opened popup (text, portrait, background) and the button help.
		static GameObject NotificationGroupPrefab() {
			// With no parent, the position is in screen pixels: on a 1920 by 1080 screen the stack
			// sits at (1920, 1000), and the popup at (-300, -150) lies to its lower left.
			var rt = UIBuild.Rect("notifications", null, Screen.width, Screen.height - 80, 80, 600);
			var group = rt.gameObject.AddComponent<NotificationGroup>();
			var popup = UIBuild.Rect("popup", rt, -300, -150, 420, 220);
			popup.gameObject.AddComponent<Animator>();
			group.background = popup.gameObject.AddComponent<Image>();
			group.portrait = UIBuild.Img("portrait", popup, -150, 0, 100, 100);
			group.popup_text = UIBuild.Label("text", popup, "", 50, 0, 300, 200);
			group.popup = popup.gameObject;
			popup.gameObject.SetActive(false);
			var help = UIBuild.Img("buttonhelp", rt, 0, 40, 40, 40);
			help.gameObject.AddComponent<ButtonHelp>();
			return rt.gameObject;
		}

		static GameObject NoticePrefab() {
			var rt = UIBuild.Rect("notice", null, 0, 0, 64, 64);
			var note = rt.gameObject.AddComponent<Notification>();
			var view = UIBuild.Btn<Button>("view_button", rt, null, null, 0, 0, 64, 64);
			note.view_button = view.gameObject;
			note.icon = view.GetComponent<Image>();
			return rt.gameObject;
		}

		static NotificationStyle Style(string name) {
			var style = ScriptableObject.CreateInstance<NotificationStyle>();
			style.name = name;
			style.note_icon = Blank("note_" + name);
			style.note_icon_color = Color.white;
			style.popup_bg_color = new Color(0.1f, 0.1f, 0.2f);
			style.popup_text_color = Color.white;
			style.portrait = Blank("portrait_" + name);
			// The flags come from the name: only "general_once" shows once, only "tree_warning"
			// shows itself, and only "general" gets a 60 second cooldown.
			style.only_once = name.EndsWith("_once");
			style.auto_show = name == "tree_warning";
			style.session_cooldown_seconds = name == "general" ? 60 : 0;
			return style;
		}
	}
}
