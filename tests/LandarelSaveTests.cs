using System.IO;
using System.Linq;
using LANDAREL;
using ProtoBuf;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// LANDAREL's save files: save a village and load it back, the save list, delete, the autosave at a door.
[Collection("engine")]
public class LandarelSaveTests
{
    static void StartFresh()
    {
        Engine.Reset();
        // Reset sends no OnDestroy, so the piles of earlier tests' villages are still in the static StockpileDB
        ((System.Collections.IDictionary)typeof(StockpileDB).GetField("key_to_list", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
        Engine.Init();
        Debug.echo = false;
        Debug.lines.Clear();
        typeof(PrefabRegistry).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "landarel-save-tests");
        if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
    }

    static void Click(float x, float y) { Host.Command("click " + x + " " + y); }   // the runner's click: 2 frames down, 2 up

    static void Press(KeyCode key) { Host.Command("press " + key); }   // the runner's press: 2 frames down, 2 up

    static string[] Texts()
    {
        return Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.text).ToArray();
    }

    static Player NewGame(uint seed)
    {
        SaveManager.Instance.StartNewGame("Testholm", seed);
        Engine.Frames(2);
        return InGame.Instance.human_player;
    }

    // What a village is: its soil, its faeries and what they feel, its piles, its buildings and seeds.
    static string Village()
    {
        var player = SaveRoot.Instance.Tform.Find("player").GetComponent<Player>();
        var grid = SoilGrid.Instance.grid;
        var soil = new System.Text.StringBuilder();
        for (int y = 0; y < grid.height; y++)
            for (int x = 0; x < grid.width; x++)
                soil.Append((char)('a' + grid[x, y]));
        var lines = new System.Collections.Generic.List<string> { soil.ToString().GetHashCode().ToString(), "frame " + player.physics_frame_count };
        foreach (var w in Object.FindObjectsOfType<Worker>().OrderBy(w => w.name))
            lines.Add(w.name + " " + w.transform.position + " hunger " + w.hunger_seconds + " wake " + w.wake_seconds + " owner " + ((Player)w.owner == player));
        foreach (var pile in Object.FindObjectsOfType<Stockpile>().OrderBy(p => new GameObjectPath(p.gameObject).ToString()).ThenBy(p => p.stockpile_no))
            lines.Add(new GameObjectPath(pile.gameObject) + " " + pile.resource_type + " " + pile.count + "/" + pile.capacity);
        foreach (var b in Object.FindObjectsOfType<Building>().OrderBy(b => b.name))
            lines.Add(b.name + " occupants " + b.occupants);
        foreach (var e in player.inventory_entries)
            lines.Add("inventory " + e.definition.name + " " + e.count);
        return string.Join("\n", lines);
    }

    [Fact]
    public void SaveThenLoadGivesBackTheVillage()
    {
        StartFresh();
        NewGame(5);
        Engine.Frames(300);
        SaveManager.Instance.Save(SaveManager.Instance.OpenForSave("village"));
        string saved = Village();

        SceneManager.LoadScene(MainMenu.SCENE_NAME);
        Engine.Frames(2);
        SaveManager.Instance.StartLoad(SaveManager.Instance.OpenForLoad("village"));
        Assert.Equal(SaveManager.LEVEL_SCENE, SceneManager.GetActiveScene().name);
        Assert.Equal(saved, Village());
        Engine.Frames(120);
        Assert.Equal(3, InGame.Instance.human_player.workers.Count);
        Assert.DoesNotContain(Debug.lines, l => l.StartsWith("error") || l.StartsWith("exception"));
    }

    // From the pause menu's save popup (NEW FILE selected first) into a file; at the main menu the load popup
    // lists it with its header; Delete (confirmed) removes it.
    [Fact]
    public void SaveFromTheMenuListThenDelete()
    {
        StartFresh();
        NewGame(3);
        Engine.Frames(60);
        Press(KeyCode.Escape);          // pause
        Click(640, 360);                // Save...
        Engine.Frames(2);
        Click(540, 110);                // Save
        Assert.Contains("Saved", Texts());
        var saves = SaveManager.Instance.ListDirectory();
        Assert.Equal("Testholm", saves.Single().village_name);
        Assert.StartsWith("testholm-", saves.Single().save_name);

        SceneManager.LoadScene(MainMenu.SCENE_NAME);
        Engine.Frames(2);
        Click(640, 340);                // Load
        Engine.Frames(2);
        var texts = Texts();
        Assert.Contains("Testholm", texts);
        Assert.Contains("Early Spring, Year 1", texts);
        Assert.Contains(texts, t => t.StartsWith(System.DateTime.Now.ToString("yyyy-MM-dd")));

        Click(340, 110);                // Delete
        Click(540, 310);                // Yes
        Assert.Empty(SaveManager.Instance.ListDirectory());
        Assert.Null(SaveManager.Instance.FindMostRecentSave());
    }

    // A door autosaves the village (its indicator shows for the animation), names the door's scene in the
    // header, and LoadToPreviousSceneDoor brings the village back in its level scene, for the credits.
    [Fact]
    public void DoorAutosavesAndTheWayBackLoadsTheVillage()
    {
        StartFresh();
        var player = NewGame(4);
        Engine.Frames(30);
        string before = Village();
        var door = Object.FindObjectsOfType<SceneDoor>().First();
        door.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
        var indicator = InGame.Instance.autosave_indicator;
        Assert.True(indicator.gameObject.activeSelf);
        var auto = SaveManager.Instance.ListDirectory().Single();
        Assert.True(auto.is_autosave);
        Assert.Equal("TXT World", auto.level_scene_name);
        Assert.Equal("Testholm?", auto.VillageName);
        Engine.Frames(30);
        Assert.True(indicator.gameObject.activeSelf);
        Engine.Frames(60);
        Assert.False(indicator.gameObject.activeSelf);
        Engine.Frames(120);
        Assert.Equal("TXT World", SceneManager.GetActiveScene().name);

        SaveManager.Instance.LoadToPreviousSceneDoor(Conductor.pause_menu);
        Assert.Equal(SaveManager.LEVEL_SCENE, SceneManager.GetActiveScene().name);
        Assert.True(SaveManager.Instance.was_credits_load);
        Assert.Equal(before.Split('\n').Skip(2), Village().Split('\n').Skip(2));
    }

    // Game over offers the most recent save, and loads it.
    [Fact]
    public void GameOverOffersTheLastSave()
    {
        StartFresh();
        NewGame(6);
        Engine.Frames(10);
        var popups = InGame.Instance.popup_stack;
        popups.Push("gameover");
        Engine.Frames(2);
        var load_last = popups.transform.Find("gameover/vertcontainer/LoadLastButton").gameObject;
        Assert.False(load_last.activeSelf);
        popups.Pop();
        SaveManager.Instance.Save(SaveManager.Instance.OpenForSave("before"));
        string saved = Village();
        Engine.Frames(60);
        popups.Push("gameover");
        Engine.Frames(2);
        Assert.True(load_last.activeSelf);
        load_last.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(saved, Village());
        Assert.Equal("before", SaveManager.Instance.FindMostRecentSave());
    }

    // A file of another version or game is refused; a broken or cut file raises SerialException; neither is listed.
    [Fact]
    public void BadFilesAreRefused()
    {
        StartFresh();
        void Write(string name, SaveHeader header, byte[] tail)
        {
            using (var f = SaveManager.Instance.OpenForSave(name))
            {
                Serializer.SerializeWithLengthPrefix(f, header, PrefixStyle.Base128, SaveHeader.HEADER_TAG);
                f.Write(tail, 0, tail.Length);
            }
        }
        Write("old", new SaveHeader { major_ver = 2, level_scene_name = SaveManager.LEVEL_SCENE, village_name = "Old" }, new byte[0]);
        Write("other", new SaveHeader { game = "other", major_ver = 3, level_scene_name = SaveManager.LEVEL_SCENE }, new byte[0]);
        Write("cut", new SaveHeader { major_ver = 3, level_scene_name = SaveManager.LEVEL_SCENE }, new byte[] { 50, 1, 2 });
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "saves", "noise.sav"), new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0x0f, 7 });

        var ex = Assert.Throws<SerialException>(() => SaveManager.Instance.StartLoad(SaveManager.Instance.OpenForLoad("old")));
        Assert.Contains("not compatible", ex.Message);
        Assert.Throws<SerialException>(() => SaveManager.Instance.StartLoad(SaveManager.Instance.OpenForLoad("other")));
        Assert.Throws<SerialException>(() => SaveManager.Instance.StartLoad(SaveManager.Instance.OpenForLoad("cut")));
        Assert.Throws<SerialException>(() => SaveManager.Instance.StartLoad(SaveManager.Instance.OpenForLoad("noise")));
        Assert.DoesNotContain(SaveManager.Instance.ListDirectory(), h => h.save_name != "cut");
        Assert.Throws<FileNotFoundException>(() => SaveManager.Instance.OpenForLoad("missing"));
    }

    // Every object under SaveRoot is named by a path that leads back to it; a missing one is not found.
    [Fact]
    public void GameObjectPathsRoundTrip()
    {
        StartFresh();
        NewGame(8);
        Engine.Frames(10);
        var faerie = Object.FindObjectsOfType<Worker>().First().gameObject;
        Assert.True(GameObjectPath.UnitTest(faerie.transform));
        Assert.True(GameObjectPath.UnitTest(InGame.Instance.human_player.Wagon.transform));
        string text = new GameObjectPath(faerie).ToString();
        Assert.Equal("/SaveRoot/" + faerie.name, text);
        Assert.Same(faerie, GameObjectPath.Parse(text).Get());
        Assert.Null(GameObjectPath.Parse("/SaveRoot/nobody"));
        Assert.Null(new GameObjectPath().Get());
        Assert.Equal("", GameObjectPath.Parse("").ToString());
    }

    // The soil's root cells: how many, and the lowest row they reach.
    internal static (int cells, int lowest) Roots()
    {
        var grid = SoilGrid.Instance.grid;
        (int cells, int lowest) roots = (0, grid.height);
        for (int y = 0; y < grid.height; y++)
            for (int x = 0; x < grid.width; x++)
                if (grid[x, y] == (byte)SoilGrid.GridCell.ROOT) roots = (roots.cells + 1, Mathf.Min(roots.lowest, y));
        return roots;
    }

    // A plant's parts come back as its tree, its root growing on from its tips; a planting order (a command
    // subtype) with its species, progress, owner and place.
    [Fact]
    public void PlantsAndCommandsComeBack()
    {
        StartFresh();
        var player = NewGame(9);
        Engine.Frames(10);
        var shrub = PrefabRegistry.Instance.Get<PlantSpecies>("shrub.asset");
        var command_proto = PrefabRegistry.Instance.Get<GameObject>("plant_command.prefab");
        var plant_proto = command_proto.GetComponent<PlantCommand>().prefab;
        // a plant as a seed germinates one, grown by two parts
        var plant_obj = Object.Instantiate(plant_proto, new Vector3(6, SoilGrid.Instance.SurfaceAt(6f)), Quaternion.identity);
        SaveRoot.Instance.AddSaveable(plant_obj, shrub.name, SaveRoot.Instance.transform);
        plant_obj.BroadcastMessage("SetSpecies", shrub);
        var plant = plant_obj.GetComponent<Plant>();
        var stem = plant.Grow(plant.trunk, shrub.node_by_name["stem"], shrub.node_by_name["trunk"].children[2]);
        plant.Grow(stem, shrub.node_by_name["leaf"], shrub.node_by_name["stem"].children[0]);
        plant_obj.BroadcastMessage("SetGround", SoilGrid.Instance);     // as a landed seed roots it
        plant.GetComponent<AutoGrowController>().enabled = false;
        plant.num_stems = 6;            // the root grows a cell a stem
        Engine.Frames(60);              // a root update
        var roots = Roots();
        // a planting order, placed as InGame.StartCommand places one
        SeedPicker.current = shrub;
        var coord = SoilGrid.Instance.WorldToGrid(new Vector2(-6, SoilGrid.Instance.SurfaceAt(-6f) - 0.5f));
        var loc = new GridLocationRef(SoilGrid.Instance, coord, SoilGrid.CollisionTypeMask.FG);
        Assert.Null(InGame.Instance.StartCommand(command_proto, loc, null));
        var command = Object.FindObjectOfType<PlantCommand>();
        command.Work(0.25f);
        float completion = command.completion;
        SaveManager.Instance.Save(SaveManager.Instance.OpenForSave("planted"));

        SaveManager.Instance.StartLoad(SaveManager.Instance.OpenForLoad("planted"));
        var loaded = Object.FindObjectOfType<Plant>();
        Assert.NotSame(plant, loaded);
        var parts = loaded.GetComponentsInChildren<PlantPart>();
        Assert.Equal(new[] { "trunk", "stem", "leaf" }, parts.Select(p => p.definition.name));
        Assert.Equal(parts[1], parts[2].parent);
        Assert.Equal(parts[0], parts[1].parent);
        Assert.Equal(new[] { parts[1] }, parts[0].children);
        Assert.All(parts, p => Assert.Same(loaded, p.owner));
        loaded.num_stems = 12;          // its root tips grow on where they stood
        Engine.Frames(60);
        Assert.Equal((roots.cells + 6, roots.lowest - 6), Roots());
        Object.DestroyImmediate(loaded.gameObject);     // each part leaves the collision world it was put back in
        var loaded_command = Object.FindObjectOfType<PlantCommand>();
        Assert.Same(shrub, loaded_command.species);
        Assert.Equal(completion, loaded_command.completion);
        Assert.Equal(coord, ((GridLocationRef)loaded_command.location).coord);
        Assert.Same(SoilGrid.Instance, ((GridLocationRef)loaded_command.location).soil_grid);
        Assert.Equal(1, SaveRoot.Instance.Tform.Find("player").GetComponent<Player>().inventory_entries.Single().count);
    }

    // A light spell goes on with the time it had left; a keepsake from a chest (not a seed) stays in the inventory.
    [Fact]
    public void SpellTimeAndKeepsakesComeBack()
    {
        StartFresh();
        var player = NewGame(10);
        var spell = new GameObject("spell");
        SaveRoot.Instance.AddSaveable(spell, "light_spell");
        spell.AddComponent<LightSpell>();
        var keepsake = ScriptableObject.CreateInstance<ScriptableObject>();
        keepsake.name = "lucky_charm";
        PrefabRegistry.Instance.Set("lucky_charm.asset", keepsake);
        player.AddInventory(keepsake);
        Engine.Frames(600);
        float left = spell.GetComponent<LightSpell>().time_to_live;
        Assert.InRange(left, 19f, 21f);
        SaveManager.Instance.Save(SaveManager.Instance.OpenForSave("spell"));

        SaveManager.Instance.StartLoad(SaveManager.Instance.OpenForLoad("spell"));
        Engine.Frame();
        Assert.InRange(Object.FindObjectOfType<LightSpell>().time_to_live, left - 0.1f, left);
        Assert.Contains(InGame.Instance.human_player.inventory_entries, e => e.definition == keepsake && e.count == 1);
    }
}
