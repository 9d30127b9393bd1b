/*
 * Builds the main menu and level scenes in code, registering a builder for each with SceneManager
 * together with the prefab builders. The menu builder makes a camera, an event system and a canvas
 * whose MainMenu component is wired to the buttons, plus a popup stack holding hidden new game,
 * load and loading popups. The level builder sets the project constants and the cameras, puts the
 * player, ground and wagon under a SaveRoot, adds the game state and weather objects, and finally
 * hands the camera and InGame to LevelUI.Build.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;
using LANDAREL.UI;

namespace LANDAREL.Core {
	// The LANDAREL scenes, made in code as the scene files would hold them: the main menu, and the level
	// that a new game generates into (SaveManager sends the generation messages once it is loaded).
	public static class Scenes {
		/// <summary>
		/// Unity calls this once when the game starts, so no other code has to call it.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		static void Register() {
			SceneManager.RegisterScene(MainMenu.SCENE_NAME, BuildMainMenu);
			SceneManager.RegisterScene(SaveManager.LEVEL_SCENE, BuildLevel);
			Prefabs.Register();
		}

		////////////////////////////////////////////////////////////
		/// MAIN MENU
		////////////////////////////////////////////////////////////
		// Buttons in screen pixels: New Game (640, 400), Load (640, 340), Quit (640, 280); in the load popup:
		// Load (540, 110), Back (740, 110), Delete (340, 110), then Yes (540, 310) to confirm;
		// in the new game popup: the village name box, Start (640, 300), Back (640, 240).
		static void BuildMainMenu() {
			var cam = new GameObject("menu_camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.transform.position = new Vector3(0, 0, -10);
			UIBuild.MakeEventSystem();

			var canvas = UIBuild.ScreenCanvas("screen_ui");
			var menu = canvas.gameObject.AddComponent<MainMenu>();
			UIBuild.Label("title", canvas.transform, "LANDAREL", 640, 560, 400, 80);
			var buttons = UIBuild.Rect("main_buttons", canvas.transform, 0, 0, 0, 0);
			// These sit in canvas pixels from the bottom left, because ScreenCanvas sets the
			// canvas pivot to zero.
			UIBuild.Btn<AnimatedButton>("NewGameButton", buttons, "New Game", menu.NewGameClicked, 640, 400);
			UIBuild.Btn<AnimatedButton>("LoadButton", buttons, "Load", menu.LoadClicked, 640, 340);
			UIBuild.Btn<AnimatedButton>("QuitButton", buttons, "Quit", menu.QuitClicked, 640, 280);

			// Popups sit inside the stack, whose origin is the screen centre; on a 1280 by 720
			// screen that is (640, 360), so Start at (0, -60) lands at (640, 300) and Load at
			// (-100, -250) at (540, 110).
			var stack = UIBuild.PopupStack(canvas.transform);
			menu.popup_stack = stack;
			var new_game = UIBuild.Rect("new_game", stack.transform, 0, 0, 600, 400);
			new_game.gameObject.AddComponent<ModalPopup>();
			UIBuild.Label("prompt", new_game, "Name your village", 0, 120, 400, 40);
			var name_box = UIBuild.Rect("village_name", new_game, 0, 60, 400, 40).gameObject;
			name_box.AddComponent<Image>();
			menu.village_name_box = name_box.AddComponent<InputField>();
			// The empty label is the text the InputField draws into; name_box holds no Text of its
			// own, so GetComponentInChildren finds this child.
			UIBuild.Label("txt", name_box.transform, "", 0, 0, 400, 40);
			menu.village_name_box.textComponent = name_box.GetComponentInChildren<Text>();
			UIBuild.Btn<AnimatedButton>("StartButton", new_game, "Start", menu.StartClicked, 0, -60);
			UIBuild.Btn<AnimatedButton>("BackButton", new_game, "Back", stack.Pop, 0, -120);
			// Each popup starts hidden.
			new_game.gameObject.SetActive(false);

			var load = UIBuild.Rect("load", stack.transform, 0, 0, 800, 600);
			var load_menu = load.gameObject.AddComponent<SaveLoadMenu>();
			UIBuild.SaveGameList(load);
			UIBuild.Btn<AnimatedButton>("LoadButton", load, "Load", load_menu.Load, -100, -250);
			UIBuild.Btn<AnimatedButton>("BackButton", load, "Back", stack.Pop, 100, -250);
			UIBuild.Btn<AnimatedButton>("DeleteButton", load, "Delete", load_menu.ConfirmDelete, -300, -250);
			load.gameObject.SetActive(false);

			var loading = UIBuild.Rect("loading", stack.transform, 0, 0, 400, 100);
			UIBuild.Label("txt", loading, "Loading...", 0, 0, 400, 100);
			loading.gameObject.SetActive(false);
		}

		////////////////////////////////////////////////////////////
		/// LEVEL
		////////////////////////////////////////////////////////////
		static void BuildLevel() {
			var constants = new GameObject("project_constants").AddComponent<OverrideProjectConstants>();
			// The physics rate comes from InGame.FIXED_FRAME_RATE, and the layer collision matrix
			// is empty.
			constants.physics_framerate = InGame.FIXED_FRAME_RATE;
			constants.target_framerate = 60;
			constants.gravity = PhysicsConstants.gravity;
			constants.layer_collision_matrix = new LayerCollidesWith[0];
			var camera = IngameCamera();
			// The UI camera follows the in-game camera as its child; depth 1 renders it after
			// lower-depth cameras, but it starts disabled.
			var ui_cam = new GameObject("ui_camera").AddComponent<Camera>();
			ui_cam.transform.SetParent(camera.transform, false);
			ui_cam.depth = 1;
			ui_cam.enabled = false;

			UIBuild.MakeEventSystem();
			new GameObject("PlaylistController").AddComponent<PlaylistController>();

			// The player, ground and wagon are children of SaveRoot; cameras, UI and game states
			// are not.
			var root = new GameObject("SaveRoot");
			root.AddComponent<SaveRoot>();
			var player = new GameObject("player");
			player.transform.SetParent(root.transform, false);
			player.AddComponent<Player>().drag_region_padding = new AABB2(-4, -4, 4, 8);
			Ground(root.transform);
			Wagon(root.transform);

			var game_states = new GameObject("game_states");
			var game = game_states.AddComponent<InGame>();
			// Gets the builder function, so the widget prototype is made through
			// Engine.BuildAsset.
			game.work_order_widget_proto = Engine.BuildAsset(Prefabs.CommandWidgetPrefab);
			game_states.AddComponent<DaylightSim>();
			var weather = new GameObject("weather");
			weather.AddComponent<WeatherManager>();
			// Wind starts disabled.
			weather.AddComponent<Wind>().enabled = false;

			LevelUI.Build(camera, game);
		}

		static Camera IngameCamera() {
			var obj = new GameObject("ingame_camera");
			obj.tag = "MainCamera";
			obj.transform.position = new Vector3(0, 0, -10);
			var cam = obj.AddComponent<Camera>();
			cam.orthographicSize = 6;
			// The state machine switches among the three camera components named in state_names;
			// Tracking and GoTo start disabled, and DraggableCamera is the default.
			var sm = obj.AddComponent<StateMachine>();
			var drag = obj.AddComponent<DraggableCamera>();
			// Zoom is bounded by half-width, from 3 to 30 units.
			drag.zoom_min_halfwidth = 3;
			drag.zoom_max_halfwidth = 30;
			obj.AddComponent<TrackingCamera>().enabled = false;
			obj.AddComponent<GoToCamera>().enabled = false;
			sm.state_names = new string[] { "DraggableCamera", "TrackingCamera", "GoToCamera" };
			sm.default_state = "DraggableCamera";
			obj.AddComponent<LANDARELPhysics2DRaycaster>();
			obj.AddComponent<ImageEffects.ColorCorrectionLookup>();
			return cam;
		}

		static void Ground(Transform root) {
			var ground = new GameObject("ground");
			ground.transform.SetParent(root, false);
			ground.AddComponent<MeshFilter>();
			ground.AddComponent<MeshRenderer>();
			var tiles = ground.AddComponent<TileRenderer2D>();
			// The tile grid is laid out on the ground's own transform, with one tileset per
			// SoilGrid cell value.
			tiles.grid_tf = ground.transform;
			tiles.tilesets = Meteor.Voxel.SoilTiles.Make();
			var soil = ground.AddComponent<SoilGrid>();
			soil.ground_physics_mat = new PhysicsMaterial2D { bounciness = 0.1f, friction = 0.8f };
			var grass = ground.AddComponent<GrassSim>();
			grass.grass_proto = Prefabs.Sprite("grass", null, "grass");
			// The grass prototype is inactive, so only its copies show.
			grass.grass_proto.SetActive(false);
			grass.sprites = new Sprite[] { Prefabs.Blank("grass_0"), Prefabs.Blank("grass_1") };
		}

		// The wagon: the colony's stores (a PLAYER_STORE pile per resource), a building with room for two,
		// and its sight orb. It stands above the middle of the level and falls onto the ground made there: the
		// grid's top is at y 24 and the sky at least 6 cells deep, so ground ends at y 18 at the highest.
		static void Wagon(Transform root) {
			var wagon = Prefabs.Sprite("Wagon", root, "wagon");
			// At y 19 the wagon starts above the highest ground, which ends at y 18.
			wagon.transform.localPosition = new Vector3(0, 19, 0);
			wagon.AddComponent<Rigidbody2D>().mass = 5;
			var fall = wagon.AddComponent<FallingBody>();
			fall.dims = new Vector2(3, 2);
			fall.self_mask = PhysicsConstants.CollisionMask.BUILDING;
			fall.listen_mask = PhysicsConstants.CollisionMask.GROUND;
			// Both arrays are indexed by resource number and hold four entries, so the loop needs
			// NUM_RESOURCES to be no more than four.
			var capacities = new int[] { 10, 10, 10, 5 };
			var counts = new int[] { 4, 10, 5, 0 };	// sparkles enough for the 80th second's Sight Orb hint (Player: magic >= 5)
			for (int i = 0; i < (int)Stockpile.Resource.NUM_RESOURCES; i++) {
				var pile = wagon.AddComponent<Stockpile>();
				// Each pile records its index, so the wagon's four piles are told apart by
				// stockpile_no.
				pile.stockpile_no = i;
				pile.resource_type = (Stockpile.Resource)i;
				pile.pile_type = Stockpile.PileType.PLAYER_STORE;
				pile.capacity = capacities[i];
				pile.count = pile.uncommitted_count = counts[i];
			}
			var building = wagon.AddComponent<Building>();
			building.UIName = "Wagon";
			building.pop_cap_bonus = 2;
			wagon.AddComponent<BoxCollider2D>().size = new Vector2(3, 2);
			wagon.AddComponent<WorldSelectable>();
			wagon.GetComponent<SpriteRenderer>().sortingLayerID = 1; // buildings, behind creatures (2)
			// The orb sits 3 units above the wagon and is a building of its own with a sight
			// radius of 14.
			var orb = Prefabs.Sprite("orb", wagon.transform, "orb");
			orb.transform.localPosition = new Vector3(0, 3, 0);
			orb.AddComponent<Building>().UIName = "Sight Orb";
			orb.AddComponent<SightOrb>().radius = 14;
			var outline = new GameObject("outline");
			outline.tag = "landarel_radius";
			outline.transform.SetParent(orb.transform, false);
			// Its radius outline is a child tagged landarel_radius, and its LineRenderer starts
			// off.
			outline.AddComponent<LineRenderer>().enabled = false;
		}
	}
}
