/*
 * Checks how a new LANDAREL game starts: the main menu path into a level, soil that depends only
 * on the seed, where the wagon and faeries land, a planted shrub growing, and the calendar
 * arithmetic. NewGame calls StartFresh itself, so tests that use it need no separate reset. Soil()
 * flattens the grid into bytes so two generated levels can be compared with Assert.Equal.
 */
using System.Linq;
using LANDAREL;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The LANDAREL start: the main menu, a new game, the level it generates.
[Collection("engine")]
public class LandarelTests
{
    static void Click(float x, float y) { Host.Command("click " + x + " " + y); }   // the runner's click: 2 frames down, 2 up

    static void StartFresh()
    {
        Engine.Reset();
        Engine.Init();
        Debug.echo = false;
        Debug.lines.Clear();
        typeof(PrefabRegistry).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
    }

    /// <summary>
    /// Cells are stored row by row at index y * width + x; on a grid 4 wide, cell (1, 2) goes to
    /// byte 9.
    /// </summary>
    static byte[] Soil()
    {
        var grid = SoilGrid.Instance.grid;
        var bytes = new byte[grid.width * grid.height];
        for (int y = 0; y < grid.height; y++)
            for (int x = 0; x < grid.width; x++)
                bytes[y * grid.width + x] = grid[x, y];
        return bytes;
    }

    static Player NewGame(uint seed)
    {
        StartFresh();
        SaveManager.Instance.StartNewGame("Testholm", seed);
        Engine.Frames(2);
        // The player is read under SaveRoot rather than through InGame.
        return SaveRoot.Instance.Tform.Find("player").GetComponent<Player>();
    }

    [Fact]
    public void MainMenuNewGameMakesTheLevel()
    {
        StartFresh();
        SceneManager.LoadScene(MainMenu.SCENE_NAME);
        Engine.Frames(2);
        Click(640, 400);            // New Game
        var name_box = Object.FindObjectOfType<MainMenu>().village_name_box;
        // The name box offers a name before anything is typed.
        Assert.False(string.IsNullOrEmpty(name_box.text));
        Click(640, 420);            // the name box: what is typed replaces the name offered
        Host.Command("type Testholm");
        Assert.Equal("Testholm", name_box.textComponent.text);
        Click(640, 300);            // Start
        // 60 frames give the level time to generate and spawn before it is checked.
        Engine.Frames(60);

        Assert.Equal(SaveManager.LEVEL_SCENE, SceneManager.GetActiveScene().name);
        Assert.Equal("Testholm", SaveManager.Instance.village_name);
        var player = InGame.Instance.human_player;
        // A new village starts with three faeries, a population of 3 that the HUD also shows, and
        // one inventory entry of two shrub seeds.
        Assert.Equal(3, player.workers.Count);
        Assert.Equal(3, player.population);
        var seeds = player.inventory_entries.Single();
        Assert.Equal("shrub", seeds.definition.name);
        Assert.Equal(2, seeds.count);
        Assert.NotNull(AstarPath.active);
        Assert.Equal("3", GameObject.Find("hud_pop").GetComponent<UnityEngine.UI.Text>().text);
        Assert.DoesNotContain(Debug.lines, l => l.StartsWith("error") || l.StartsWith("exception"));
    }

    [Fact]
    public void SameSeedSameSoil()
    {
        // The same seed twice gives byte-identical soil, a different seed gives different soil,
        // and the player keeps the seed it was started with.
        NewGame(1234);
        var first = Soil();
        NewGame(1234);
        Assert.Equal(first, Soil());
        NewGame(99);
        Assert.NotEqual(first, Soil());
        Assert.Equal(99u, SaveRoot.Instance.Tform.Find("player").GetComponent<Player>().rng_seed);
    }

    // The wagon falls onto the ground generated under it; the faeries start above the surface.
    [Fact]
    public void WagonLandsOnTheSurface()
    {
        var player = NewGame(7);
        // The surface is read before the 120 frames of falling, and the wagon must settle no more
        // than 1.5 units above it.
        float surface = SoilGrid.Instance.SurfaceAt(0f);
        Engine.Frames(120);
        var wagon = player.Wagon.transform.position;
        Assert.InRange(wagon.y, surface, surface + 1.5f);
        Assert.All(player.workers, w => Assert.True(w.transform.position.y > surface));
    }

    // A plant order: a faerie flies to the dirt cell and plants the shrub; in daylight its leaves are lit and it grows.
    [Fact]
    public void PlantedShrubGrows()
    {
        var player = NewGame(5);
        Engine.Frames(60);
        var grid = SoilGrid.Instance;
        var cell = grid.SurfaceAt(grid.WorldToGrid(new Vector3(3, 0, 0)).x);
        SeedPicker.current = PrefabRegistry.Instance.Get<PlantSpecies>("shrub.asset");
        var order = PrefabRegistry.Instance.Get<GameObject>("plant_command.prefab");
        Assert.Null(InGame.Instance.StartCommand(order, new GridLocationRef(grid, cell, SoilGrid.CollisionTypeMask.FG), null));
        // Placing the order spends one of the two starting seeds at once.
        Assert.Equal(1, player.inventory_entries.Single().count);
        // 1200 frames let a faerie reach the cell and plant; once planted, the order object is
        // gone.
        Engine.Frames(1200);
        var plant = Object.FindObjectOfType<Plant>();
        Assert.NotNull(plant.trunk);
        Assert.Null(Object.FindObjectOfType<PlantCommand>());
        int parts = plant.GetComponentsInChildren<PlantPart>().Length;
        // Another 1200 frames must add parts, and at least one part tagged landarel_leaf must be
        // lit.
        Engine.Frames(1200);
        var leaves = plant.GetComponentsInChildren<PlantPart>().Where(p => p.CompareTag("landarel_leaf")).ToList();
        Assert.True(plant.GetComponentsInChildren<PlantPart>().Length > parts);
        Assert.Contains(leaves, l => l.IsLit);
        Assert.False(plant.dead);
        Assert.DoesNotContain(Debug.lines, l => l.StartsWith("error") || l.StartsWith("exception"));
    }

    // The calendar the plants and the tutorials read: 2400 physics frames a day, two days a season, night in the
    // last quarter of a day.
    [Fact]
    public void CalendarDaysSeasonsAndNights()
    {
        // With 2400 frames a day, frame 2400 is the second day (Late Spring), day 2 is Summer and
        // day 6 is winter. Day 8 is past winter with YearNo 1, while day 0's text reads Year 1.
        const int DAY = 2400;
        Assert.Equal("Early Spring, Year 1", new GameCalendar(0).DateText);
        Assert.Equal("Late Spring, Year 1", new GameCalendar(DAY).DateText);
        Assert.Equal(GameCalendar.Season.Summer, new GameCalendar(2 * DAY).CurrentSeason);
        Assert.True(new GameCalendar(6 * DAY).IsWinter);
        Assert.False(new GameCalendar(8 * DAY).IsWinter);
        Assert.Equal(1, new GameCalendar(8 * DAY).YearNo);
        // Daylight ends at 3/4 of a day: frame 1799 is daylight and frame 1800 is not; frame 2399
        // falls in quarter 3, counting from 0.
        Assert.True(new GameCalendar(DAY * 3 / 4 - 1).IsDaylight);
        Assert.False(new GameCalendar(DAY * 3 / 4).IsDaylight);
        Assert.Equal(3, new GameCalendar(DAY - 1).QuarterOfDay);
    }
}
