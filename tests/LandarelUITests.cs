using System.Linq;
using LANDAREL;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// A UI mode for the state machine's rules: it can be entered only when `reason` is null.
public class LockedTestMode : UIMode
{
    public string reason;
    public override string CanEnter() { return reason; }
}

// The LANDAREL interface in a game started as the main menu starts one: UI modes, the sidebar, the toolbar's way to a
// command, notifications, the pause menu and options, the credits and the ending.
[Collection("engine")]
public class LandarelUITests : System.IDisposable
{
    // The level is left as the game leaves it (its objects destroyed, so they let go of what they registered).
    public void Dispose() { LeaveLevel(); }

    static void LeaveLevel()
    {
        if (SceneManager.GetActiveScene().name != SaveManager.LEVEL_SCENE) return;
        SceneManager.LoadScene(MainMenu.SCENE_NAME);
        Engine.Frames(1);
    }

    static void Click(Vector2 screen) { Host.Command("click " + screen.x + " " + screen.y); }   // the runner's click

    static void Press(KeyCode key) { Host.Command("press " + key); }   // the runner's press: 2 frames down, 2 up

    static void Drag(Vector2 from, Vector2 to)
    {
        Input.mousePosition = from;
        Input.SetMouseButton(0, true);
        for (int i = 1; i <= 4; i++)
        {
            Engine.Frames(2);
            Input.mousePosition = Vector2.Lerp(from, to, i / 4f);
        }
        Engine.Frames(2);
        Input.SetMouseButton(0, false);
        Engine.Frames(60);
    }

    static Vector2 OnScreen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    // A new game of a fixed seed, played until the camera has flown to the wagon.
    static Player NewGame(bool credits_load = false, int frames = 200)
    {
        LeaveLevel();
        Engine.Reset();
        Engine.Init();
        Debug.echo = false;
        Debug.lines.Clear();
        Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "landarel-ui-tests");
        typeof(PrefabRegistry).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        SaveManager.Instance.StartNewGame("Testholm", 11);
        SaveManager.Instance.was_credits_load = credits_load;
        Engine.Frames(frames);
        return InGame.Instance.human_player;
    }

    static UIStateMachine Modes { get { return GameObject.Find("ui_modes").GetComponent<UIStateMachine>(); } }
    static DetailsSidebar Sidebar { get { return GameObject.Find("ui_modes").GetComponent<UIPopups>().details_sidebar; } }
    static string Text(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    static void NoErrors()
    {
        Assert.DoesNotContain(Debug.lines, l => l.StartsWith("error") || l.StartsWith("exception"));
    }

    // Clicking a faerie shows its pane and the camera tracks it; clicking the wagon shows the building pane.
    [Fact]
    public void ClickOnFaerieFillsTheSidebar()
    {
        var player = NewGame();
        var faerie = player.workers[0];
        Click(OnScreen(faerie.transform.position));
        Engine.Frames(30);
        Assert.Same(faerie.gameObject, Sidebar.selected);
        Assert.Equal(faerie.name, Text("txt_creature_name"));
        Assert.True(GameObject.Find("pnl_creature_detail").GetComponent<CanvasGroup>().alpha > 0.9f);
        Assert.IsType<TrackingCamera>(Camera.main.GetComponent<StateMachine>().GetCurrentState());

        Click(new Vector2(640, 650));   // the empty sky: nothing selected, the camera is dragged again
        Assert.Null(Sidebar.selected);
        Assert.IsType<DraggableCamera>(Camera.main.GetComponent<StateMachine>().GetCurrentState());

        Click(OnScreen(player.Wagon.transform.position + new Vector3(1, 0, 0)));
        Engine.Frames(30);
        Assert.Equal("Wagon", Text("txt_building_name"));
        Assert.StartsWith("Beds: ", Text("txt_building_details"));
        Assert.Null(GameObject.Find("pnl_creature_detail"));
        NoErrors();
    }

    // Toolbar Plant, the seed picker's Plant, then a click on a soil cell: a plant order is placed there.
    [Fact]
    public void ToolbarPlantThenPickedCellPlacesTheOrder()
    {
        var player = NewGame();
        Click(new Vector2(200, 100));
        Engine.Frames(2);
        Assert.Equal("pick_seed", Modes.GetCurrentState().mode_name);
        Assert.StartsWith("<size=60>Shrub</size>", Text("seed_detail"));
        Click(new Vector2(1000, 250));
        Assert.Equal("plant", Modes.GetCurrentState().mode_name);

        float cam_y = Camera.main.transform.position.y;
        Drag(new Vector2(640, 300), new Vector2(640, 500));     // the camera goes down, to the soil
        Assert.True(Camera.main.transform.position.y < cam_y - 2);
        var grid = SoilGrid.Instance;
        var cell = grid.SurfaceAt(grid.WorldToGrid(new Vector3(3, 0, 0)).x);
        var at = (Vector2)grid.GridCenterToWorld(cell);
        Input.mousePosition = OnScreen(at);
        Engine.Frames(3);
        Assert.Equal(at, (Vector2)GameObject.Find("placing_ghost").transform.position);
        Click(Input.mousePosition);
        var order = Object.FindObjectOfType<PlantCommand>();
        Assert.NotNull(order);
        Assert.Equal(at, (Vector2)order.transform.position);
        Assert.Equal("default", Modes.GetCurrentState().mode_name);
        Assert.Equal(1, player.inventory_entries.Single().count);
        NoErrors();
    }

    // Notifications stack one under another and flash until viewed; viewing one flies the camera to its spot.
    [Fact]
    public void SecondNotificationStacksUnderTheFirst()
    {
        NewGame();
        InGame.Instance.AddNotification("general", "First news");
        InGame.Instance.AddNotification("general", "Second news", new Vector3(10, 8, 0));
        Engine.Frames(30);
        var group = Object.FindObjectOfType<NotificationGroup>();
        var notes = group.GetComponentsInChildren<Notification>();
        Assert.Equal(new[] { "First news", "Second news" }, notes.Select(n => n.text));
        float step = notes[0].ViewButtonDims.height;
        var first = ((RectTransform)notes[0].transform).anchoredPosition;
        var second = ((RectTransform)notes[1].transform).anchoredPosition;
        Assert.Equal(first.x, second.x);
        Assert.Equal(first.y + step, second.y);
        float alpha = notes[1].icon.color.a;
        Engine.Frames(7);
        Assert.NotEqual(alpha, notes[1].icon.color.a);   // flashing

        var target = new Vector2(10, 8);
        float far = Vector2.Distance(target, Camera.main.transform.position);
        group.view(notes[1]);
        Assert.Equal("Second news", group.popup_text.text);
        Assert.IsType<GoToCamera>(Camera.main.GetComponent<StateMachine>().GetCurrentState());
        Engine.Frames(120);
        Assert.IsType<DraggableCamera>(Camera.main.GetComponent<StateMachine>().GetCurrentState());
        Assert.True(Vector2.Distance(target, Camera.main.transform.position) < far / 2);
        InGame.Instance.AddNotification("general", "Second news", new Vector3(10, 8, 0));   // the same one again: not added
        Engine.Frames(2);
        Assert.Equal(2, group.GetComponentsInChildren<Notification>().Length);
        NoErrors();
    }

    // The UI state machine: modes by name, one on at a time; a mode that can't be entered is refused with its reason.
    [Fact]
    public void ModeThatCannotBeEnteredIsRefused()
    {
        NewGame();
        var obj = new GameObject("test_modes");
        var level_popups = GameObject.Find("ui_modes").GetComponent<UIPopups>();
        var popups = obj.AddComponent<UIPopups>();
        popups.stats_panel = level_popups.stats_panel;
        popups.time_panel = level_popups.time_panel;
        var machine = obj.AddComponent<UIStateMachine>();
        foreach (var name in new[] { "default", "open", "locked" })
        {
            var mode = obj.AddComponent<LockedTestMode>();
            mode.mode_name = name;
            mode.reason = name == "locked" ? "Build a palace first" : null;
            mode.enabled = false;
        }
        Engine.Frames(2);
        Assert.Equal("default", machine.GetCurrentState().mode_name);
        machine.SetState("open");
        Assert.Equal("open", machine.GetCurrentState().mode_name);
        Assert.Single(obj.GetComponents<LockedTestMode>(), m => m.enabled);
        machine.SetState("locked");
        Assert.Equal("open", machine.GetCurrentState().mode_name);
        Engine.Frames(2);
        Assert.Equal("Build a palace first", Text("hud_error"));
        Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => machine.SetState("nowhere"));

        // The level's own modes: the plant cell picker passes on what its next mode says.
        Assert.Null(Modes.GetState("plant").CanEnter());
    }

    // Escape pauses (the pause popup, time stopped); the options' music slider is stored and read back by the next
    // game; Resume goes on.
    [Fact]
    public void PauseMenuAndOptionsKeepTheVolumes()
    {
        NewGame();
        Press(KeyCode.Escape);
        var stack = InGame.Instance.popup_stack;
        Assert.Equal("pause", stack.GetState());
        Assert.Equal(0f, Time.timeScale);
        Assert.False(GameObject.Find("ui_modes") != null);
        Click(new Vector2(640, 240));                   // Options
        Assert.Equal("options", stack.GetState());
        Click(new Vector2(640 + 60 + 130 * 0.5f, 360 + 60));    // music slider at three quarters
        Assert.Equal(0.75f, PersistentAudioSettings.MusicVolume.Value, 2);
        Click(new Vector2(640, 200));                   // Back
        Assert.Equal("pause", stack.GetState());
        Click(new Vector2(640, 420));                   // Resume
        Assert.Equal("none", stack.GetState());
        Assert.Equal(1f, Time.timeScale);

        NewGame();
        Press(KeyCode.Escape);
        Click(new Vector2(640, 240));
        var music = GameObject.Find("music_volume/slider").GetComponent<Slider>();
        Assert.Equal(0.75f, music.value, 2);
        Click(new Vector2(640, 200));
        Click(new Vector2(640, 420));
        Assert.Equal(1f, Time.timeScale);
        NoErrors();
    }

    // The ending mode: when its note is closed, the "Sound Test" scene is loaded.
    [Fact]
    public void EndingLoadsSoundTest()
    {
        NewGame();
        Modes.ForceSetState("ending_ui");
        InGame.Instance.AddNotification("tree_warning", "I have some bad news about your trees...");
        Engine.Frames(2);
        Assert.Equal("I have some bad news about your trees...", Object.FindObjectOfType<NotificationGroup>().popup_text.text);
        Press(KeyCode.Tab);                             // close the note
        Engine.Frames(60);
        Assert.Equal("Sound Test", SceneManager.GetActiveScene().name);
        Assert.NotNull(Object.FindObjectOfType<Conductor>());
    }

    // A credits load starts in the credits mode; the credits scroll by, then "Sound Test" is loaded.
    [Fact]
    public void CreditsScrollIntoSoundTest()
    {
        NewGame(credits_load: true);
        Assert.Equal("credits", Modes.GetCurrentState().mode_name);
        Assert.Contains(GameObject.Find("credits").GetComponentsInChildren<Text>(), t => t.text == "LANDAREL");
        for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != "Sound Test"; i++)
            Engine.Frames(60);
        Assert.Equal("Sound Test", SceneManager.GetActiveScene().name);
    }

    // Fast-forwarding to the end in the credits of a village past its first year: the sound effects fade with the
    // years from the start year, never below silence.
    [Fact]
    public void MaximumFastForwardFadesTheSoundFromTheStartYear()
    {
        NewGame(credits_load: true, frames: 2);
        WeatherManager.Instance.DebugTimeOffset = 2 * 8 * GameCalendar.day_length_secs * InGame.FIXED_FRAME_RATE;
        for (int i = 0; i < 8; i++)
            InGame.Instance.OnFastForwardClicked();     // the fast forward button, pressed to the maximum at once
        Assert.True(InGame.Instance.AtMaxFFwd);
        var buses = (System.Collections.Generic.Dictionary<string, float>)typeof(DarkTonic.MasterAudio.MasterAudio)
            .GetField("bus_volumes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        int ticks = DarkTonic.MasterAudio.MasterAudio.played.Count(n => n == "ui_ffwd_ending");
        for (int i = 0; i < 600 && DarkTonic.MasterAudio.MasterAudio.played.Count(n => n == "ui_ffwd_ending") < ticks + 18; i++)
        {
            Engine.Frame();
            Assert.InRange(buses["sfx"], 0f, 1f);
        }
        Assert.Equal(ticks + 18, DarkTonic.MasterAudio.MasterAudio.played.Count(n => n == "ui_ffwd_ending"));
    }
    // When the last faerie dies (its cause flashed on the HUD) the game is over: the game-over popup offers the most
    // recent save, and its Load last save button loads it back into the level.
    [Fact]
    public void GameOverOffersTheMostRecentSave()
    {
        var player = NewGame();
        SaveManager.Instance.Save(SaveManager.Instance.OpenForSave("ui-test-gameover"));
        foreach (var worker in player.workers) worker.hp = -1;
        Engine.Frames(10);
        Assert.Contains(GameObject.Find("hud_error").GetComponentsInChildren<Text>(), t => t.text == "Injured");
        var over = GameObject.Find("gameover");
        Assert.True(over.activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(over.transform.Find("vertcontainer/LoadLastButton").gameObject.activeSelf);
        Click(new Vector2(640, 360));   // Load last save
        Engine.Frames(30);
        Assert.Equal(SaveManager.LEVEL_SCENE, SceneManager.GetActiveScene().name);
        Assert.Equal(3, InGame.Instance.human_player.population);
        Assert.Null(GameObject.Find("gameover"));   // a new level, its popup hidden
        NoErrors();
    }
    // The palace button: its tooltip pane names it with its cost; with no palace it enters the palace build mode,
    // once one stands it reads "Go to Palace" and selects and tracks it.
    [Fact]
    public void PalaceButtonBuildsOrGoesToThePalace()
    {
        var player = NewGame();
        Input.mousePosition = new Vector3(560, 40, 0);     // hover
        Engine.Frames(30);
        Assert.Equal("Build Palace", Text("txt_toolbar_name"));
        Assert.Equal("A lavish palace lets you attract more faeries.", Text("txt_toolbar_desc"));
        Assert.Contains("10 ", Text("txt_toolbar_cost"));
        Click(new Vector2(560, 40));
        Assert.Equal("toolbar_palace", Modes.GetCurrentState().mode_name);
        Press(KeyCode.Escape);
        Assert.Equal("default", Modes.GetCurrentState().mode_name);

        var prefab = PrefabRegistry.Instance.Get<GameObject>("palace.prefab");
        var palace = (GameObject)Object.Instantiate(prefab, player.Wagon.transform.position + new Vector3(4, 0, 0), Quaternion.identity);
        palace.GetComponent<Building>().OnFinishBuilding(prefab.GetComponent<Building>(), false);    // as its build order finishes it
        Engine.Frames(2);
        Assert.Equal("Go to Palace", GameObject.Find("toolbar_palace/txt").GetComponent<Text>().text);
        Click(new Vector2(560, 40));
        Engine.Frames(30);
        Assert.Same(palace, Sidebar.selected);
        Assert.IsType<TrackingCamera>(Camera.main.GetComponent<StateMachine>().GetCurrentState());
        NoErrors();
    }

    // The firework stage picker: a stage from each of three lists, the cost of the three shown, OK only when the stores
    // can pay; the picked stages go to the firework prototype.
    [Fact]
    public void FireworkStagePickerCostsThePickedStages()
    {
        var player = NewGame();
        Click(new Vector2(310, 100));
        Assert.Equal("pick_firework", Modes.GetCurrentState().mode_name);
        var picker = Object.FindObjectOfType<FireworkStagePicker>();
        Assert.Equal(new[] { 1, 2, 2 }, picker.list_views.Select(l => l.DataSource.Count));
        Assert.StartsWith("Cost: ", Text("txt_cost"));
        Assert.Contains("3 ", Text("txt_cost"));
        picker.list_views[2].Select(1);     // no third stage
        Engine.Frames(2);
        Assert.Contains("2 ", Text("txt_cost"));
        var proto = PrefabRegistry.Instance.Get<GameObject>("firework.prefab").GetComponent<Firework>();
        Assert.Equal(new[] { "circle", "circle", "nop" }, proto.stage_defs.Take(3).Select(d => d.name));
        Assert.Null(GameObject.Find("stage2"));    // its indicator hidden
        bool can_pay = player.CanAfford(Firework.GetCost(proto.stage_defs)) == null;
        Assert.Equal(can_pay, GameObject.Find("pnl_firework_picker/btn_ok").GetComponent<Button>().interactable);
        player.AddWagonResource(Stockpile.Resource.MAGIC, 10);
        Engine.Frames(2);
        Assert.True(GameObject.Find("pnl_firework_picker/btn_ok").GetComponent<Button>().interactable);
        Click(new Vector2(1000, 150));      // OK: then a soil cell in sight, where the firework goes off
        Assert.Equal("place_firework", Modes.GetCurrentState().mode_name);
        var soil = SoilGrid.Instance;
        var cell = soil.WorldToGrid(GameObject.Find("Wagon").transform.position) + new GridCoord(-5, -3);
        int before = soil.grid[cell];
        Assert.InRange(before, 1, 4);       // soil, hard or soft
        Click(OnScreen(soil.GridCenterToWorld(cell)));
        Assert.Equal(5 + 10 - 2, player.magic);
        Engine.Frames(200);                 // two stages, a second each: the blast damages the soil twice
        Assert.Equal(System.Math.Max(0, before - 2), (int)soil.grid[cell]);
        Assert.Equal(1, player.num_fireworks_fired);
        Assert.Null(Object.FindObjectOfType<Firework>());
        NoErrors();
    }

    // The toolbar's Tea party (10 food) brings three faeries or more; its Light casts a light spell (5 food) on a
    // cell in sight, which the player sees around; only one at a time.
    [Fact]
    public void TeaPartyAndLightSpell()
    {
        var player = NewGame();
        player.SpendGlobal(new ResourceCost(Stockpile.Resource.FOOD, player.food));
        Click(new Vector2(90, 100));        // Tea party
        Assert.Equal("Not enough Food", Text("hud_error"));
        player.AddWagonResource(Stockpile.Resource.FOOD, 10);
        Click(new Vector2(90, 100));
        Assert.InRange(player.population, 6, 8);
        Assert.Equal(0, player.food);
        player.AddWagonResource(Stockpile.Resource.FOOD, 5);
        Vector2 spot = OnScreen(GameObject.Find("Wagon").transform.position + new Vector3(4, 2, 0));
        Click(new Vector2(420, 100));       // Light
        Assert.Equal("cast_light", Modes.GetCurrentState().mode_name);
        Click(spot);
        var spell = Object.FindObjectOfType<LightSpell>();
        Assert.Contains(spell.GetComponent<SightOrb>(), player.orbs);
        Assert.Equal(0, player.food);
        player.AddWagonResource(Stockpile.Resource.FOOD, 5);
        Click(new Vector2(420, 100));
        Click(spot);                        // "Can't cast more than one light spell at a time"
        Assert.Single(Object.FindObjectsOfType<LightSpell>());
        Assert.Equal(5, player.food);
    }

    // A notification from the game itself: a village of six faeries with only the wagon to sleep in is told it
    // needs more houses when the migration clock passes its 20th second.
    [Fact]
    public void TooFewHousesIsNotified()
    {
        var player = NewGame();
        player.MakeWorkers(3);
        InGame.Instance.OnFastForwardClicked();
        InGame.Instance.OnFastForwardClicked();
        var group = Object.FindObjectOfType<NotificationGroup>();
        for (int i = 0; i < 40 && group.GetComponentsInChildren<Notification>().Length == 0; i++)
            Engine.Frames(50);
        Assert.Equal("You need more houses.", group.GetComponentsInChildren<Notification>().Single().text);
        NoErrors();
    }

    // Typed cheat words: InGame matches the last letters typed by their hash. "turbo" runs the calendar 30 times
    // faster, typed again back; "decay" gives the wagon 10000 sparkles.
    [Fact]
    public void TypedCheatWords()
    {
        var player = NewGame();
        Host.Command("type hello turb");
        Assert.Equal(1, WeatherManager.Instance.turbo_multiplier);
        Host.Command("type o");
        Assert.Equal(30, WeatherManager.Instance.turbo_multiplier);
        Host.Command("type turbo");
        Assert.Equal(1, WeatherManager.Instance.turbo_multiplier);
        Host.Command("type decay");
        Engine.Frames(5);
        Assert.Equal(5 + 10000, player.magic);
    }
}
