/*
 * Runs the in-game screen. Start wires up HUD text, meters, time-control buttons, the modal popup
 * stack and notifications. After that, each frame reads camera and keyboard input, refreshes the
 * HUD, fades the faerie ambience and checks whether the player has died. Game speed is held in
 * timescale_idx and Time.timeScale; Play, Pause, FastForwardIncr and SetTimescaleIdx change it,
 * and each then refreshes the time-button labels. Popup stack changes drive pausing and the hiding
 * of ui_modes through OnPopupChanged, and typed text is kept in a short buffer and hashed to
 * trigger debug actions. Player commands are instantiated, started and paired with reusable
 * world-space widgets.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

namespace LANDAREL
{
    [AddComponentMenu("LandaRel/UI/In Game")]
    public class InGame : MonoBehaviour
    {
        public const int FIXED_FRAME_RATE = 20;

        #region Instance
        private static InGame instance = null;

        /// <summary>
        /// Falls back to searching the scene for the game_states object when read before Awake has
        /// run or after OnDestroy cleared the field; Awake then overwrites it with the live
        /// component.
        /// </summary>
        public static InGame Instance {
            get {
                if (instance == null) {
                    instance = GameObject.Find("game_states").GetComponent<InGame>();
                }
                return instance;
            }
        }

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            // Cleared so the static field does not keep pointing at a destroyed component once the
            // scene unloads; the next read of Instance searches the scene again.
            instance = null;
        }
        #endregion

        #region Member Variables

        /// <summary>
        /// Looked up in Start under the save root's player child; FixedUpdate, the HUD and most
        /// debug actions read it, and Update assumes it is set.
        /// </summary>
        [HideInInspector]
        public Player human_player;
        /// <summary>
        /// Toggled active by OnPopupChanged, OnEnable, OnDisable and on death, so gameplay UI is
        /// hidden while a pause or game-over popup shows.
        /// </summary>
        private GameObject ui_modes;

        public GameObject work_order_widget_proto;

        // HUD
        protected Text hudpop;
        protected Text hudhouses;
        protected Text hudfood;
        protected Text hudwood;
        protected Text hudmagic;
        protected Text hudcrystal;
        protected Text hud_error;
        protected Text hudvillagetxt;
        protected RectTransform bar_food;
        protected RectTransform bar_wood;
        protected RectTransform bar_magic;
        protected RectTransform bar_crystal;
        protected AnimatedButton ffwd_button; // Just for visual play

        [HideInInspector]
        public ModalPopupStack popup_stack;

        /// <summary>
        /// Filled in Start in a fixed order that UpdateTimeLabels indexes into: selected holds
        /// pause, play, then every ffwd icon child; deselected holds pause_off, play_off and the
        /// ffwd_off object twice.
        /// </summary>
        protected List<GameObject> time_labels_selected = new List<GameObject>();
        protected List<GameObject> time_labels_deselected = new List<GameObject>();

        private RectTransform worldspace_ui;
        private RectTransform WorldspaceUI {
            get {
                if (worldspace_ui == null) {
                    worldspace_ui = GameObject.Find("world_ui").GetComponent<RectTransform>();
                }
                return worldspace_ui;
            }
        }
        
        /// <summary>
        /// Widget pool grown by GetFreeCommandWidget; entries are reused once IsSet reports false
        /// and are not removed here.
        /// </summary>
        protected List<CommandWidget> current_work_orders = new List<CommandWidget>();

        protected MessageAnimationQueue message_queue;
        private Notifications notifications;
        [HideInInspector]
        public AutoSaveIndicator autosave_indicator;
        private InputModuleActionAdapter input_action_adapter;

        /// <summary>
        /// Speed used by Play; F10 in screenshot mode swaps it between 1 and 0.25, which also moves
        /// the threshold the Space toggle compares against.
        /// </summary>
        public float default_timescale = 1f;
        /// <summary>
        /// Indexed by timescale_idx: 0 is paused, 1 normal, 2 to 4 step up to 3.4, and the tail
        /// stays at 4. With max_ffwd_allowed at 4 the fastest reachable speed is 3.4.
        /// </summary>
        private static readonly float[] timescales = new float[]{0, 1, 1.8f, 2.6f, 3.4f, 4, 4, 4, 4};
        public int timescale_idx = 1;
        /// <summary>
        /// Upper clamp for timescale_idx in FastForwardIncr; raised to 9999 for credits loads so
        /// the index can reach timescales.Length.
        /// </summary>
        private int max_ffwd_allowed = 4;

        /// <summary>
        /// True once the index reaches timescales.Length (9), which FastForwardIncr allows only
        /// when the clamp is raised for credits; Update and OnPopupChanged then do nothing.
        /// </summary>
        public bool AtMaxFFwd { get { return timescale_idx >= timescales.Length; } }

        public int PhysicsFrameCount { get { return human_player.physics_frame_count; } }

        /// <summary>
        /// Gates Update, UpdateInput and OnPopupChanged, and while false stops OnDisable from
        /// hiding ui_modes.
        /// </summary>
        public bool input_enabled = true;

        /// <summary>
        /// Rolling buffer of the last 15 typed characters, scanned by CheckInputWords.
        /// </summary>
        private string text_input = string.Empty;

        /// <summary>
        /// Enables the function-key tools in UpdateInput; flipped only by a typed code.
        /// </summary>
        private bool screenshot_mode = false;

        #endregion

        #region Per frame
        /// <summary>
        /// Every UI reference is found by scene object name or child path, so each named object
        /// must exist when the scene starts or the lookup throws. The popup handler is attached
        /// before "none" is pushed, so any change event raised by that push reaches OnPopupChanged.
        /// </summary>
        void Start() {
            human_player = SaveRoot.Instance.Tform.FindChild("player").GetComponent<Player>();
            input_action_adapter = UnityEngine.EventSystems.EventSystem.current.GetComponent<InputModuleActionAdapter>();
            Canvas ui_root = GameObject.Find("screen_ui").GetComponent<Canvas>();

            // Notification sounds are played by name through MasterAudio; 235 is passed straight
            // to the Notifications constructor.
            notifications = new Notifications(ui_root, delegate(string name) {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(name);
            }, 235f);
            autosave_indicator = AutoSaveIndicator.Init(ui_root, new Vector2(1f, 0f));
            
            hudpop = GameObject.Find ("hud_pop").GetComponent<Text>();
            hudhouses = GameObject.Find ("hud_houses").GetComponent<Text>();
            hudfood = GameObject.Find ("hud_food").GetComponent<Text>();
            hudwood = GameObject.Find ("hud_wood").GetComponent<Text>();
            hudmagic = GameObject.Find ("hud_magic").GetComponent<Text>();
            hudcrystal = GameObject.Find("hud_crystal").GetComponent<Text>();
            // Reached by a fixed child path under screen_ui, so renaming any panel on that path
            // breaks the lookup.
            hudvillagetxt = ui_root.transform.FindChild("pnl_stats").FindChild("pnl_stats_container").FindChild("PopHouseContainer").FindChild("tooltip").FindChild("village_tooltip").GetComponent<Text>();
            bar_food = GameObject.Find ("bar_food").GetComponent<RectTransform>();
            bar_wood = GameObject.Find ("bar_wood").GetComponent<RectTransform>();
            bar_magic = GameObject.Find ("bar_magic").GetComponent<RectTransform>();
            bar_crystal = GameObject.Find ("bar_crystal").GetComponent<RectTransform>();
            hud_error = GameObject.Find ("hud_error").GetComponent<Text>();
            ui_modes = GameObject.Find ("ui_modes");
            message_queue = GameObject.Find("hud_error").GetComponent<MessageAnimationQueue>();
            popup_stack = GameObject.Find("screen_ui").transform.FindChild("ModalPopupStack").GetComponent<ModalPopupStack>();
            GameObject btn_play = GameObject.Find("pnl_time/btn_play");
            GameObject btn_pause = GameObject.Find("pnl_time/btn_pause");
            GameObject btn_ffwd_bg = GameObject.Find("pnl_time/btn_ffwd/bg");
            Animator bg_anim = GameObject.Find("pnl_time/bg").GetComponent<Animator>();
            btn_play.GetComponent<AnimatedButton>().SetAnimatorExternal(bg_anim);
            btn_pause.GetComponent<AnimatedButton>().SetAnimatorExternal(bg_anim);
            ffwd_button = GameObject.Find("pnl_time/btn_ffwd").GetComponent<AnimatedButton>();
            time_labels_selected.Add(btn_pause.transform.FindChild("pause").gameObject);
            time_labels_deselected.Add(btn_pause.transform.FindChild("pause_off").gameObject);
            time_labels_selected.Add(btn_play.transform.FindChild("play").gameObject);
            time_labels_deselected.Add(btn_play.transform.FindChild("play_off").gameObject);
            // Added twice so deselected entries 2 and 3 both exist for UpdateTimeLabels, which
            // toggles them together.
            time_labels_deselected.Add(btn_ffwd_bg.transform.FindChild("ffwd_off").gameObject);
            time_labels_deselected.Add(btn_ffwd_bg.transform.FindChild("ffwd_off").gameObject);
            Transform ffwd_icons = btn_ffwd_bg.transform.FindChild("ffwd_icons");
            for (int i=0; i<ffwd_icons.childCount; i++) {
                time_labels_selected.Add(ffwd_icons.GetChild(i).gameObject);
            }

            popup_stack.on_popup_changed += OnPopupChanged;
            popup_stack.Push("none");
            // The ambience loop starts at zero volume; UpdateAmbience fades it toward its target
            // each frame.
            DarkTonic.MasterAudio.MasterAudio.PlaySound("faerie_ambience");
            DarkTonic.MasterAudio.MasterAudio.SetGroupVolume("faerie_ambience", 0f);
            UpdateHUD();

            // A credits load forces the credits UI state, lifts the fast-forward clamp and snaps
            // the camera; any other load plays the intro pan to the wagon.
            if (SaveManager.Instance.was_credits_load) {
                ui_modes.GetComponent<UIStateMachine>().ForceSetState("credits");
                max_ffwd_allowed = 9999;
                StartCoroutine(CreditsAnim());
            } else {
                StartCoroutine(IntroAnim());
            }
        }

        private IEnumerator IntroAnim() {
            // Starts zoomed out, then defers the camera moves to the end of the first frame: the
            // camera is placed at x 0 on the soil surface and sent to 2 units above the wagon at
            // the default zoom.
            Camera.main.orthographicSize = 12f;
            yield return new WaitForEndOfFrame();
            GoToCamera cam = Camera.main.GetComponent<GoToCamera>();
            cam.transform.SetXY(new Vector3(0, SoilGrid.Instance.SurfaceAt(0f)));
            DraggableCamera dcam = Camera.main.GetComponent<DraggableCamera>();
            cam.GoTo(human_player.Wagon.transform.position + new Vector3(0f, 2f), dcam.zoom_default, 2.5f);
        }
        
        private IEnumerator CreditsAnim() {
            // Waits one frame before placing the camera at x 0 on the soil surface.
            yield return null;
            Camera.main.transform.SetXY(new Vector3(0, SoilGrid.Instance.SurfaceAt(0f)));
        }

        void OnEnable() {
            // Re-enabling resets game speed to normal and shows the gameplay UI again; ui_modes is
            // still null on the first enable, before Start, so the check skips it then.
            Time.timeScale = 1.0f;
            if (ui_modes) {
                ui_modes.SetActive(true);
            }
        }

        void OnDisable() {
            // Hides ui_modes only while input is enabled, so disabling the component with input
            // off leaves the UI as it was.
            if (ui_modes && input_enabled) {
                ui_modes.SetActive(false);
            }
        }

        /// <summary>
        /// Ignores all changes at max fast-forward or with input off. "none" means no popup
        /// remains, so gameplay UI returns and time resumes; "pause" resets the UI state machine to
        /// default before hiding it; a null name means the stack was over-popped, so "none" is
        /// pushed back to restore the base entry. Other names change nothing here.
        /// </summary>
        void OnPopupChanged(string name) {
            if (AtMaxFFwd || !input_enabled) {
                return;
            }
            if (name == "none") {
                ui_modes.SetActive(true);
                Play();
            } else if (name == "pause") {
                ui_modes.GetComponent<UIStateMachine>().ForceSetState("default");
                ui_modes.SetActive(false);
                Pause();
            } else if (name == null) {
                Debug.LogError("Popped too many Popup stack entries");
                popup_stack.Push("none");
                Play();
            }
        }

        void FixedUpdate() {
            // Steps the player's simulation at the fixed physics rate, passing this component in.
            if (human_player != null) {
                human_player.MyFixedUpdate(this);
            }
        }

        /// <summary>
        /// Called from Update only while the popup stack is at "none". Camera pan and zoom come
        /// from the input adapter's actions; debug keys use GetKeyUp, so each fires once on
        /// release.
        /// </summary>
        void UpdateInput()
        {
            if (!input_enabled) {
                return;
            }
            DraggableCamera cam = Camera.main.GetComponent<DraggableCamera>();
            cam.PanInput(input_action_adapter.actions.Move.Value);
            cam.ZoomInput(input_action_adapter.actions.Zoom.Value);

            //Debug to Play and Pause with SPACE
            if (Input.GetKeyUp(KeyCode.Space)) {
                // Compares the real time scale with default_timescale: paused or slowed goes to
                // Play, while normal or fast-forward goes to Pause.
                if (Time.timeScale < default_timescale) {
                    Play();
                } else {
                    Pause();
                }
            }

            if (Input.GetKeyUp(KeyCode.F)) {
                FastForwardIncr();
            }

            if (screenshot_mode) {
                // Set again every frame while screenshot mode is on.
                Camera.main.GetComponent<DraggableCamera>().zoom_min_halfwidth = 0.5f;
                //Debug to hide mouse cursor with F1
                if (Input.GetKeyUp(KeyCode.F1)) {
                    Cursor.visible = !Cursor.visible;
                }
                //Debug to hide UI camera with F2
                if (Input.GetKeyUp(KeyCode.F2)) {
                    Camera ui_cam = GameObject.Find("ui_camera").GetComponent<Camera>();
                    ui_cam.enabled = !ui_cam.enabled;
                }
                //Debug to hide backgrounds with F3
                if (Input.GetKeyUp(KeyCode.F3)) {
                    GameObject weather = GameObject.Find("weather");
                    for (int i=0; i<weather.transform.childCount; i++) {
                        GameObject child = weather.transform.GetChild(i).gameObject;
                        if (child.name.StartsWith("bg")) {
                            child.SetActive(!child.activeSelf);
                        }
                    }
                }
                //Change colour lut with F4
                if (Input.GetKeyUp(KeyCode.F4)) {
                    LANDAREL.ImageEffects.ColorCorrectionLookup component = Camera.main.GetComponent<LANDAREL.ImageEffects.ColorCorrectionLookup>();
                    component.enabled = !component.enabled;
                }

                //Debug to advance time with F5
                if (Input.GetKeyUp(KeyCode.F5)) {
                    // Adds 2400 to the weather manager's debug time offset per press.
                    WeatherManager.Instance.DebugTimeOffset += 2400;
                }

                //Debug to scramble workers with F6
                if (Input.GetKeyUp(KeyCode.F6)) {
                    SoilGrid grid = SoilGrid.Instance;
                    for (int i=0; i<human_player.workers.Count; i++) {
                        if (!human_player.workers[i]) {
                            continue;
                        }
                        // Viewport coordinates 0 to 2 pick a point anywhere from the view's
                        // lower-left corner to one view-width and view-height beyond it, so
                        // workers may land off screen.
                        Vector3 pos = Camera.main.ViewportToWorldPoint(
                            new Vector3(UnityEngine.Random.Range(0f, 2f), 
                            UnityEngine.Random.Range(0f, 2f), 0f));
                        // Workers placed in an empty or background cell get z 0 and others z -15;
                        // speech and carried-item sprites are cleared so earlier visuals do not
                        // follow them.
                        bool on_platform = grid.MatchCollision(grid.WorldToGrid(pos), SoilGrid.CollisionTypeMask.EMPTY_OR_BG);
                        pos.z = (on_platform ? 0f : -15f);
                        Worker worker = human_player.workers[i];
                        worker.transform.position = pos;
                        worker.SetSpeech(null);
                        worker.inventory_sprite.enabled = false;
                    }
                }

                //Toggle pan sensitivity
                if (Input.GetKeyUp(KeyCode.F9)) {
                    DraggableCamera dc = Object.FindObjectOfType<DraggableCamera>();
                    // Switches between full sensitivity with stiction 1 and a fine mode of 0.25
                    // sensitivity with stiction 0.1.
                    if (dc.sensitivity < 1f) {
                        dc.sensitivity = 1f;
                        dc.cam_stiction = 1f;
                    } else {
                        dc.sensitivity = 0.25f;
                        dc.cam_stiction = 0.1f;
                    }
                }

                //Toggle slo mo
                if (Input.GetKeyUp(KeyCode.F10)) {
                    // The new default is applied to Time.timeScale at once, even when paused.
                    default_timescale = (default_timescale < 1f ? 1f : 0.25f);
                    Time.timeScale = default_timescale;
                }
                
                if (Input.GetKeyUp(KeyCode.F11)) {
                    int framerate = 60;
                    // Toggles Unity's capture frame rate between 60 and -1.
                    Time.captureFramerate = (Time.captureFramerate == framerate ? -1 : framerate);
                }

                //Screenshot utility
                if (Input.GetKeyUp(KeyCode.F12)) {
                    // Saves under persistentDataPath/screenshots, named from the village name and
                    // the current time, at a supersize factor of 2.
                    System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/screenshots");
                    Application.CaptureScreenshot(string.Format("{0}/screenshots/{1}.png", Application.persistentDataPath, SaveHeader.MakeBaseFileName(SaveManager.Instance.village_name, System.DateTime.Now)), 2);
                }
            }

            //Debug cheat codes
            CheckInputWords(Input.inputString);
        }

        /// <summary>
        /// Appends this frame's typed characters, trims to the last 15, then hashes each lowercased
        /// suffix of length 5 to 14, so a code matches as soon as its final character is typed,
        /// whatever came before. With 20 characters typed, only the last 15 remain and ten suffixes
        /// are tested. A hit clears the buffer so the same code cannot fire again on later frames,
        /// and plays a confirmation sound.
        /// </summary>
        void CheckInputWords(string frame_input) {
            // Only store the last 15 characters of input
            text_input += frame_input;
            if (text_input.Length > 15) {
                text_input = text_input.Substring(text_input.Length - 15);
            }
            // Check every substring from length 5 to length 14
            for (int i=5; i<15; i++) {
                if (text_input.Length - i >= 0) {
                    string substr = text_input.Substring(text_input.Length - i).ToLower();
                    if (CheckInputWord(Util.HashString(substr))) {
                        text_input = string.Empty;
                        DarkTonic.MasterAudio.MasterAudio.PlaySound("orb_built", 1f, 2f);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a hash from Util.HashString to a debug action and returns true when one ran;
        /// unknown hashes return false and leave the buffer intact. Some actions are reached by
        /// more than one hash through shared case labels.
        /// </summary>
        bool CheckInputWord(uint hash) {

            switch (hash) {
            case 138530254:
                GameObject.Find("weather").GetComponent<Wind>().enabled = true;
                break;
            case 565608528:
                // Toggles the weather turbo multiplier: zero becomes 1 and any non-zero value
                // becomes 0.
                WeatherManager.Instance.turbo_multiplier = (WeatherManager.Instance.turbo_multiplier == 0 ? 1 : 0);
                break;
            case 726496956:
                // For every Building carrying a Stockpile, adds 10 capacity and 10 stock, and
                // multiplies its Rigidbody2D mass by 10 when it has one.
                foreach (Building build in Object.FindObjectsOfType<Building>()) {
                    Stockpile stockpile = build.GetComponent<Stockpile>();
                    if (stockpile != null) {
                        stockpile.AddCapacity(10);
                        stockpile.Add(10);
                        Rigidbody2D body = build.GetComponent<Rigidbody2D>();
                        if (body != null) {
                            body.mass *= 10;
                        }
                    }
                }
                break;
            case 983466614:
            case 3560971706:
                // Places an underground door at grid cell 120,50 and starts its scene transition.
                SceneDoor door = SoilGrid.Instance.PlaceUndergroundDoor(new GridCoord(120, 50));
                StartCoroutine(door.SceneTransition());
                break;
            case 1019258250:
                human_player.AddWagonResource(Stockpile.Resource.MAGIC, 10 * 1000);
                break;
            case 1161734130:
                SceneManager.LoadScene("Sound Test");
                break;
            case 1289441746:
                // Calls MakeWorkers with the current population as its argument.
                human_player.MakeWorkers(human_player.population);
                break;
            case 1304768710:
                SoilGrid grid = SoilGrid.Instance;
                // Sets every diggable cell of the soil grid to the value 5.
                for (int y = 0; y < grid.height; y++) {
                    for (int x = 0; x < grid.width; x++) {
                        GridCoord coord = new GridCoord(x, y);
                        if (grid.IsDiggable(coord)) {
                            grid.grid[coord] = 5;
                        }
                    }
                }
                break;
            case 1327576172:
                // Replaces the firework prefab's stage list with three circle stages and a nop
                // stage. It then spawns one hidden firework at each worker from index 1 onward,
                // sets that worker's hunger_seconds to 9999, adds back the firework's magic cost
                // and calls MoveFinished on it.
                GameObject firework_proto = PrefabRegistry.Instance.Get<GameObject>("firework.prefab");
                FireworkStageDef def = PrefabRegistry.Instance.Get<FireworkStageDef>("circle.asset");
                FireworkStageDef empty_def = PrefabRegistry.Instance.Get<FireworkStageDef>("nop.asset");
                Firework firework_def = firework_proto.GetComponent<Firework>();
                firework_def.stage_defs = new FireworkStageDef[] { def, def, def, empty_def };
                for (int i = 1; i < human_player.workers.Count; i++) {
                    Vector3 pos = human_player.workers[i].transform.position;
                    human_player.workers[i].hunger_seconds = 9999f;
                    GameObject firework_obj = Instantiate<GameObject>(firework_proto, pos, Quaternion.identity);
                    Firework firework = firework_obj.GetComponent<Firework>();
                    // Give back the resources the firework costs
                    ResourceCost cost = Firework.GetCost(firework.stage_defs);
                    human_player.AddWagonResource(Stockpile.Resource.MAGIC, cost.count);
                    firework.GetComponent<SpriteRenderer>().enabled = false;
                    firework.MoveFinished();
                }
                break;
            case 1362685088:
                // Loads back to the previous scene door through the save manager, passing the
                // popup stack.
                SaveManager.Instance.LoadToPreviousSceneDoor(popup_stack);
                break;
            case 1582034172:
                SightOrb orb = human_player.Wagon.GetComponentInChildren<SightOrb>();
                // Widens the wagon's sight orb to radius 50000 and tells the player the visible
                // bounds changed.
                orb.SetRadius(50000f);
                human_player.SendVisibleBoundsChanged(orb);
                break;
            case 1695045320:
            case 2757218320:
            case 4278674624:
                // Detaches every Plant from its parent and gives it a FallingBody component.
                Plant[] plants = Object.FindObjectsOfType<Plant>();
                foreach (Plant plant in plants) {
                    plant.gameObject.AddComponent<FallingBody>();
                    plant.transform.parent = null;
                }
                break;
            case 1948272256:
                SoilGrid sg = SoilGrid.Instance;
                for (int y = 0; y < sg.height; y++) {
                    for (int x = 0; x < sg.width; x++) {
                        // Damages every cell whose type has no spawn_on_dmg entry.
                        if (sg.grid_cell_type[sg.grid[x, y]].spawn_on_dmg == null) {
                            sg.Damage(new GridCoord(x, y));
                        }
                    }
                }
                break;
            case 1959284350:
                human_player.AddWagonResource(Stockpile.Resource.CRYSTAL, 100);
                break;
            case 2739791710:
                // Toggles screenshot_mode, turning the function-key tools in UpdateInput on or
                // off.
                screenshot_mode = !screenshot_mode;
                break;
            case 3242508542:
                // Walks every object under the loaded scene whose name starts with landarel_lev
                // and attaches a bdroplets instance to each PlantPart defined as stump, keeping
                // the instance's local placement.
                GameObject bdroplets = PrefabRegistry.Instance.Get<GameObject>("bdroplets.prefab");
                Scene lvl = SceneDependency.GetLoadedSceneObjWithPrefix("landarel_lev");
                foreach (GameObject obj in lvl.GetRootGameObjects()) {
                    Util.Recursively(obj, delegate(GameObject obj2) {
                        PlantPart prt = obj2.GetComponent<PlantPart>();
                        if (prt != null && prt.definition_name == "stump") {
                            GameObject bd = Instantiate(bdroplets) as GameObject;
                            bd.transform.SetParent(obj2.transform, false);
                        }
                    });
                }
                break;
            case 3617934654:
                // Adds twice the current food amount to the wagon.
                human_player.AddWagonResource(Stockpile.Resource.FOOD, human_player.food * 2);
                break;
            case 3647330310:
                human_player.AddWagonResource(Stockpile.Resource.WOOD, 69 * 1000);
                break;
            case 3697862996:
                foreach (Worker w in human_player.workers) {
                    FlightMovement mvmt = w.GetComponent<FlightMovement>();
                    // Doubles each worker's flight max speed; each further use doubles it again.
                    mvmt.max_speed *= 2f;
                }
                break;
            case 3733810882:
                // Switches the turbo multiplier to 30, or back to 1 when it is already above 1.
                WeatherManager.Instance.turbo_multiplier = (WeatherManager.Instance.turbo_multiplier > 1 ? 1 : 30);
                break;
            case 4034231940:
                human_player.AllSeeds();
                break;
            default:
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets a target faerie ambience volume from how many workers are on screen: each visible
        /// worker adds 1/6, clamped to 1, so six or more give full volume. With none visible it
        /// falls off as 0.5 / d² / 6, where d is the nearest worker's viewport distance from the
        /// screen centre; for d = 1 that is about 0.083. The result is divided by the square of
        /// camera z over -10, so at z = -20 it is quartered. The group volume then moves 5% toward
        /// it per frame.
        /// </summary>
        void UpdateAmbience() {
            int num_visible = 0;
            // Stays at float.MaxValue when there are no live workers, which drives the off-screen
            // volume to zero.
            float closest_norm_center = float.MaxValue;
            for (int i = 0; i < human_player.workers.Count; i++) {
                Worker worker = human_player.workers[i];
                if (!worker) {
                    continue;
                }
                Vector2 pos_norm = Camera.main.WorldToViewportPoint(worker.transform.position);
                if (pos_norm.x >= 0f &&
                    pos_norm.x <= 1f &&
                    pos_norm.y >= 0f &&
                    pos_norm.y < 1f) {
                    num_visible++;
                }
                // Distance is measured from the viewport centre for every worker, visible or not,
                // though only the off-screen branch uses it.
                pos_norm -= new Vector2(0.5f, 0.5f);
                float dist = pos_norm.magnitude;
                if (dist < closest_norm_center) {
                    closest_norm_center = dist;
                }
            }
            // if no faeries are on screen use 1 / distance^2 for the volume
            float target_vol;
            if (num_visible == 0) {
                target_vol = 0.5f / closest_norm_center / closest_norm_center / 6f;
            } else {
                target_vol = Mathf.Clamp01((float)num_visible / 6f);
            }
            // account for zoom level, brighter at higher zoom and vice-versa.
            float dist_ratio = Camera.main.transform.position.z / -10f;
            target_vol /= dist_ratio;
            target_vol /= dist_ratio;
            
            float cur_vol = DarkTonic.MasterAudio.MasterAudio.GetGroupVolume("faerie_ambience");
            DarkTonic.MasterAudio.MasterAudio.SetGroupVolume("faerie_ambience", Mathf.Lerp(cur_vol, target_vol, 0.05f));
         }

        /// <summary>
        /// Skipped entirely at max fast-forward or with input off. Input is read only while no
        /// popup is open, and AtMaxFFwd is checked again because the F key can push the index
        /// there. Death is checked each frame; otherwise the HUD and ambience are refreshed.
        /// </summary>
        void Update()
        {
            if (AtMaxFFwd || !input_enabled)
                return;
            if (popup_stack.GetState() == "none") {
                UpdateInput();
                if (AtMaxFFwd)
                    return;
            }
            // On death the HUD is refreshed one last time, the gameplay UI is hidden and a
            // game-over popup is pushed. This component is then disabled so Update stops, and time
            // is frozen.
            if (!human_player.IsAlive()) {
                UpdateHUD();
                ui_modes.SetActive(false);
                popup_stack.Push("gameover");
                enabled = false;
                Time.timeScale = 0f;
                return;
            }
            UpdateHUD();
            UpdateAmbience();
        }

        /// <summary>
        /// Per-resource timers indexed by the Stockpile.Resource value; they hold unscaled seconds
        /// spent at cap, not frames.
        /// </summary>
        float[] resource_full_frames = new float[4];
        /// <summary>
        /// Returns true while a resource sits exactly at its cap and the blink is in its on phase.
        /// Each 0.8 s cycle shows FULL for its first 0.5 s, for three cycles (2.4 s). After that
        /// the numbers return until the resource drops below cap and the timer resets. At 1.0 s the
        /// offset is 0.2, so FULL shows; at 0.6 s it does not. Unscaled time keeps the blink
        /// running while paused.
        /// </summary>
        bool CheckFullResourceFlash(Stockpile.Resource res)
        {
            int res_idx = (int)res;
            if (human_player.resource_counts[res_idx] == human_player.resource_caps[res_idx]) {
                resource_full_frames[res_idx] += Util.unscaledDeltaTime;
                float freq = 0.8f;
                float offset = Mathf.Repeat(resource_full_frames[res_idx], freq);
                return resource_full_frames[res_idx] < freq*3f && offset < 0.5f;
            } else {
                resource_full_frames[res_idx] = 0;
                return false;
            }
        }

        /// <summary>
        /// Rebuilds every HUD string each call. Each ALERT_COLORS entry opens a span that the
        /// literal &lt;/color&gt; closes: food colours its count and cap separately, and wood and
        /// magic colour the whole pair. Crystal reads the raw resource arrays with no colour. Each
        /// bar eases toward its fill ratio through UpdateMeter.
        /// </summary>
        void UpdateHUD()
        {
            hudpop.text = "" + human_player.population;
            hudhouses.text = string.Format("{0}{1}</color>",
                Player.ALERT_COLORS[(int)human_player.HousingAlertLevel],
                human_player.PopulationCap);
            if (CheckFullResourceFlash(Stockpile.Resource.FOOD)) {
                hudfood.text = "FULL";
            } else {
                hudfood.text = string.Format("{0}{1}</color> / {2}{3}</color>",
                    Player.ALERT_COLORS[(int)human_player.FoodAlertLevel],
                    human_player.food,
                    Player.ALERT_COLORS[(int)human_player.FoodCapAlertLevel],
                    human_player.food_cap);
            }
            UpdateMeter(bar_food, human_player.food, human_player.food_cap);
            if (CheckFullResourceFlash(Stockpile.Resource.WOOD)) {
                hudwood.text = "FULL";
            } else {
                hudwood.text = string.Format("{0}{1} / {2}</color>",
                    Player.ALERT_COLORS[(int)human_player.WoodAlertLevel],
                    human_player.wood,
                    human_player.wood_cap);
            }
            UpdateMeter(bar_wood, human_player.wood, human_player.wood_cap);
            if (CheckFullResourceFlash(Stockpile.Resource.MAGIC)) {
                hudmagic.text = "FULL";
            } else {
                hudmagic.text = string.Format("{0}{1} / {2}</color>",
                    Player.ALERT_COLORS[(int)human_player.MagicAlertLevel],
                    human_player.magic, 
                    human_player.magic_cap);
            }
            UpdateMeter(bar_magic, human_player.magic, human_player.magic_cap);
            if (CheckFullResourceFlash(Stockpile.Resource.CRYSTAL)) {
                hudcrystal.text = "FULL";
            } else {
                hudcrystal.text = string.Format("{0} / {1}", human_player.resource_counts[(int)Stockpile.Resource.CRYSTAL], human_player.resource_caps[(int)Stockpile.Resource.CRYSTAL]);
            }
            UpdateMeter(bar_crystal, human_player.crystal, human_player.crystal_cap);
            hudvillagetxt.text = human_player.VillageTooltipText;
        }

        /// <summary>
        /// Info and error messages go to the same animated queue and are shown the same way.
        /// </summary>
        public void FlashInfo(string err_msg) {
            message_queue.Enqueue(err_msg);
        }

        public void FlashTitlecard(string title) {
            // Delegates to the UIPopups component on ui_modes.
            ui_modes.GetComponent<UIPopups>().FlashTitlecard(title);
        }

        public void FlashError(string err_msg) {
            message_queue.Enqueue(err_msg);
        }

        public bool IsMessageQueueEmpty()
        {
            return message_queue.Empty;
        }

        public void ClearMessageQueue() {
            message_queue.Clear();
        }

        public void ClearNotifications()
        {
            notifications.clear();
        }

        /// <summary>
        /// Forwards to Notifications, reordering text and style to match its parameters; cam_focus
        /// is optional.
        /// </summary>
        public void AddNotification(string style_name, string text, Vector3? cam_focus=null, float delay=0f)
        {
            notifications.add(text, style_name, delay, cam_focus: cam_focus);
        }
        public System.Action OnNotificationCloseEvent { get { return notifications.OnNoteClosed; } set { notifications.OnNoteClosed = value; } }
        public bool NotificationsEnabled { get { return notifications.enabled; } set { notifications.enabled = value; } }

        #endregion
        #region Commands
        
        /// <summary>
        /// Returns the first pooled widget with no command set; otherwise instantiates one from
        /// work_order_widget_proto, parents it to the world-space UI and adds it to the pool.
        /// </summary>
        CommandWidget GetFreeCommandWidget() {
            for (int i=0; i<current_work_orders.Count; i++) {
                if (!current_work_orders[i].IsSet()) {
                    return current_work_orders[i];
                }
            }
            GameObject new_work_order = GameObject.Instantiate<GameObject>(work_order_widget_proto, this.transform.position, Quaternion.identity);
            new_work_order.transform.SetParent(WorldspaceUI);
            CommandWidget new_command_widget = new_work_order.GetComponent<CommandWidget>();
            current_work_orders.Add(new_command_widget);
            return new_command_widget;
        }

        /// <summary>
        /// Spawns the worksite prefab at the target location and registers it with the save root
        /// under loc's transform before starting it. PlayerCommand.StartCommand returns null on
        /// success or an error message. On error the command cleans itself up, the message is
        /// flashed and an error sound plays. The message, or null, is returned to the caller.
        /// </summary>
        public string StartCommand(GameObject worksite_prefab, LocationRef loc, GameObject arg1) {
            GameObject obj = GameObject.Instantiate<GameObject>(worksite_prefab, loc.world_pos, Quaternion.identity);
            SaveRoot.Instance.AddSaveable(obj, worksite_prefab.name, loc.transform);
            PlayerCommand cmd = obj.GetComponent<PlayerCommand>();
            string err_msg = cmd.StartCommand(human_player, loc, arg1);
            if (err_msg != null) {
                cmd.CleanUp();
                FlashError(err_msg);
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("faerie_err");
            } else {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("faerie_ack");
            }
            return err_msg;
        }

        /// <summary>
        /// Pairs the command with a free world-space widget, then registers it with the player
        /// returned by Player.FindHumanPlayer.
        /// </summary>
        public void RegisterCommand(PlayerCommand cmd) {
            CommandWidget cw = GetFreeCommandWidget();
            cw.Set(cmd);
            Player.FindHumanPlayer().RegisterCommand(cmd);
        }

        #endregion

        #region UI Event Handling
        public void OnFastForwardClicked()
        {
            FastForwardIncr();
        }

        public void OnPlayClicked()
        {
            // Index 1 means normal play, so pressing Play again pauses; from pause or any
            // fast-forward speed it returns to normal.
            if (timescale_idx == 1) {
                Pause();
            } else {
                Play();
            }
        }

        public void OnPauseClicked()
        {
            // Pressing Pause while paused resumes normal play.
            if (timescale_idx == 0) {
                Play();
            } else {
                Pause();
            }
        }

        public void FFwdVisualPress() {
            ffwd_button.VisualPress();
        }

        public void Pause() {
            Time.timeScale = 0.0f;
            timescale_idx = 0;
            UpdateTimeLabels();
        }

        public void Play()
        {
            // Uses default_timescale rather than timescales[1], so slow motion set by F10 carries
            // across pause and resume.
            Time.timeScale = default_timescale;
            timescale_idx = 1;
            UpdateTimeLabels();
        }

        /// <summary>
        /// From pause it jumps straight to index 2. With the default clamp of 4: 1 goes to 2
        /// (1.8x), then 3 (2.6x), then 4 (3.4x), and further presses stay at 4. With the credits
        /// clamp the index can reach 9; Time.timeScale then keeps its last value and AtMaxFFwd
        /// stops Update.
        /// </summary>
        void FastForwardIncr()
        {
            if (AtMaxFFwd) {
                return;
            }
            if (timescale_idx == 0) {
                timescale_idx = 1;
            }
            ++timescale_idx;
            timescale_idx = Mathf.Clamp(timescale_idx, 0, max_ffwd_allowed);
            if (!AtMaxFFwd) {
                Time.timeScale = timescales[timescale_idx];
            }
            UpdateTimeLabels();
        }

        /// <summary>
        /// Reads the speed from the table, so index 1 gives 1 even when default_timescale differs;
        /// the index is not clamped and must be 0 to 8.
        /// </summary>
        public void SetTimescaleIdx(int timescale_idx) {
            this.timescale_idx = timescale_idx;
            Time.timeScale = timescales[timescale_idx];
            UpdateTimeLabels();
        }

        /// <summary>
        /// Lights the pause label at index 0 and play at 1; at 2 and above, the ffwd_off object is
        /// hidden and the first two ffwd icons shown. Each further icon i from 4 shows when i &lt;=
        /// index + 1, so index 3 lights icon 4 and index 4 lights icons 4 and 5.
        /// </summary>
        void UpdateTimeLabels() {
            time_labels_deselected[0].SetActive(timescale_idx != 0);
            time_labels_deselected[1].SetActive(timescale_idx != 1);
            time_labels_deselected[2].SetActive(timescale_idx < 2);
            time_labels_deselected[3].SetActive(timescale_idx < 2);
            time_labels_selected[0].SetActive(timescale_idx == 0);
            time_labels_selected[1].SetActive(timescale_idx == 1);
            time_labels_selected[2].SetActive(timescale_idx >= 2);
            time_labels_selected[3].SetActive(timescale_idx >= 2);
            for (int i=4; i<time_labels_selected.Count; i++) {
                time_labels_selected[i].SetActive(i <= timescale_idx+1);
            }
        }

        /// <summary>
        /// Converts a count to a fill fraction, treating a zero max as empty to avoid dividing by
        /// zero; 30 of 120 gives 0.25.
        /// </summary>
        public static void UpdateMeter(RectTransform inner, int val, int max) {
            UpdateMeter(inner, max == 0 ? 0f : (float)val / (float)max);
        }

        /// <summary>
        /// Moves the bar's right anchor 15% of the way toward the target each call, so a bar going
        /// from 0 to 0.25 first reaches 0.0375; the top anchor is pinned to 1.
        /// </summary>
        public static void UpdateMeter(RectTransform inner, float norm) {
            float start = inner.anchorMax.x;
            float target = Mathf.Lerp(start, norm, 0.15f);
            inner.anchorMax = new Vector2(target, 1f);
        }
        #endregion
    }
}
