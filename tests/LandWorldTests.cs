/*
 * Exercises a generated land level through the running engine. NewGame resets the static engine,
 * drops the cached PrefabRegistry and the piles in StockpileDB, starts a village from a fixed seed
 * and runs two frames, so each test begins from a known world. Helpers then drive that world a
 * frame at a time: Sow drops a shrub seed and waits for the plant it becomes, TimeUntil runs the
 * calendar fast until a condition holds, and PartsOf, Parts and Map read plant and soil state
 * back. Most world tests end with NoErrors, which fails on any error or exception line in the
 * debug log.
 */
using System.Linq;
using System.Text;
using LANDAREL;
using UnityEngine;
using Xunit;

/// <summary>
/// Being in the "engine" collection makes xUnit run these tests one at a time with the save tests,
/// since all of them share the one static engine and its singletons.
/// </summary>
[Collection("engine")]
public class LandWorldTests : System.IDisposable
{
    // StockpileDB is static: Engine.Reset drops the objects without their OnDestroy, so the piles of a game
    // (a flower's nectar among them) are forgotten here before and after each test.
    static void ForgetPiles()
    {
        // The dictionary is reached by reflection on a private static field and cast to the
        // non-generic IDictionary, so it can be cleared whatever its key and value types are.
        var piles = (System.Collections.IDictionary)typeof(StockpileDB).GetField("key_to_list", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        piles.Clear();
    }

    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so the piles are
    /// cleared after every test here, including one that fails.
    /// </summary>
    public void Dispose()
    {
        ForgetPiles();
    }

    static Player NewGame(uint seed)
    {
        Engine.Reset();
        Engine.Init();
        // Echo is turned off and the log emptied so that NoErrors sees only what this game writes.
        Debug.echo = false;
        Debug.lines.Clear();
        // Nulling the cached instance makes PrefabRegistry.Instance build again against the
        // freshly initialised engine.
        typeof(PrefabRegistry).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        // Cleared before StartNewGame, so the only piles registered are the new village's.
        ForgetPiles();
        SaveManager.Instance.StartNewGame("Testholm", seed);
        Engine.Frames(2);
        return InGame.Instance.human_player;
    }

    static string Map(SoilGrid g)
    {
        var sb = new StringBuilder();
        // A cell's byte indexes this string, so Map prints one character per cell for values 0 to
        // 13; a larger value would throw.
        string chars = ".123456TC*#RWs";
        // Rows are written from the highest y down, so the top row of the grid comes out as the
        // first line.
        for (int y = g.grid.height - 1; y >= 0; y--)
        {
            for (int x = 0; x < g.grid.width; x++) sb.Append(chars[g.grid[x, y]]);
            sb.AppendLine();
        }
        return sb.ToString();
    }

    // A seed falls from the top of the level at x (as a dying plant lets one go), lands and sprouts.
    static Plant Sow(float x)
    {
        // The shrub's seed prefab is reached through the planting command's plant prefab rather
        // than loaded by its own name.
        var plant_prefab = PrefabRegistry.Instance.Get<GameObject>("plant_command.prefab").GetComponent<PlantCommand>().prefab;
        var seed = Object.Instantiate(plant_prefab.GetComponent<Plant>().seed_prefab);
        SaveRoot.Instance.AddSaveable(seed, "seed_shrub");
        seed.GetComponent<Seed>().species = PrefabRegistry.Instance.Get<PlantSpecies>("shrub.asset");
        seed.GetComponent<Seed>().Launch();
        // The seed starts 0.2 below the top of the soil bounds, directly above x, and falls from
        // there.
        seed.GetComponent<FallingBody>().Teleport(new Vector2(x, SoilGrid.Instance.bounds.max.y - 0.2f));
        // The plants that exist before the drop are remembered, so the new one can be told apart
        // from them.
        var before = Object.FindObjectsOfType<Plant>();
        // The plant is looked for after every 20 frames, 600 frames at most; null means no plant
        // sprouted in that time.
        for (int i = 0; i < 30; i++)
        {
            Engine.Frames(20);
            var p = Object.FindObjectsOfType<Plant>().FirstOrDefault(q => !before.Contains(q));
            if (p != null) return p;
        }
        return null;
    }

    // Runs the calendar at the cheat's speed (turbo 30) until the condition holds, then stops it (turbo 0).
    static void TimeUntil(System.Func<GameCalendar, bool> cond)
    {
        WeatherManager.Instance.turbo_multiplier = 30;
        // 5000 frames is the limit; if the condition still fails then, the Assert after the loop
        // fails the test.
        for (int i = 0; i < 5000 && !cond(WeatherManager.Instance.Now); i++) Engine.Frame();
        // Turbo is set back to 0 before the check, so frames run afterwards do not carry the
        // calendar on at 30.
        WeatherManager.Instance.turbo_multiplier = 0;
        Assert.True(cond(WeatherManager.Instance.Now));
    }

    static PlantPart[] PartsOf(Plant plant, string tag)
    {
        // GetComponentsInChildren includes parts at any depth under the plant, not only its direct
        // children.
        return plant.GetComponentsInChildren<PlantPart>().Where(p => p.CompareTag(tag)).ToArray();
    }

    static string Parts(Plant plant)
    {
        if (plant == null) return "no plant";
        var parts = plant.GetComponentsInChildren<PlantPart>();
        // Builds a one-line summary of a plant for assertion messages; newlines in the
        // controller's status are replaced so it stays on one line.
        return "parts " + parts.Length + " leaves " + parts.Count(p => p.CompareTag("landarel_leaf")) + " flowers " + parts.Count(p => p.CompareTag("landarel_flower")) + " lit " + parts.Count(p => p.IsLit) + " light " + plant.light_units + "/" + plant.light_capacity + " dead " + plant.dead + " status " + plant.GetComponent<AutoGrowController>().last_status.Replace("\n", " ");
    }

    static void NoErrors()
    {
        Assert.DoesNotContain(Debug.lines, l => l.StartsWith("error") || l.StartsWith("exception"));
    }

    // Digging a surface cell frees it: the collision world and the path graph follow the new surface; the grass
    // there goes, and grows back only after its growing time.
    [Fact]
    public void DiggingFreesACell()
    {
        NewGame(5);
        var g = SoilGrid.Instance;
        int col = g.WorldToGrid(new Vector3(10, 0, 0)).x;
        var cell = g.SurfaceAt(col);
        var graph = (LANDARELGridGraph)AstarPath.active.astarData.graphs[0];
        // The graph's nodes are stored row by row with the top grid row first, so y is flipped:
        // with width 40 and height 30, cell (3, 29) is node 3 and cell (3, 0) is node 1163.
        System.Func<GridCoord, bool> walkable = c => graph.nodes[(g.grid.height - 1 - c.y) * g.grid.width + c.x].Walkable;
        var top = g.GridCenterToWorld(new GridCoord(col, g.grid.height - 1));
        // Casts down from the top cell of the column against the GROUND mask, up to 100 units, and
        // returns the height of the hit; the Assert fails the test if nothing is hit.
        System.Func<float> ground = () => { Vector2 hit; Line2D.Collider other; Assert.True(g.col_world.Raycast(top, Vector2.down, (int)PhysicsConstants.CollisionMask.GROUND, 100, out hit, out other)); return hit.y; };
        var grass = g.GetComponentsInChildren<SpriteRenderer>(true).Where(r => r.name.StartsWith("grass")).ToArray();
        // Finds the active grass sprites standing within 0.1 of the column's x and returns their
        // heights.
        System.Func<float[]> grass_at = () => grass.Where(r => r.gameObject.activeSelf && Mathf.Abs(r.transform.position.x - top.x) < 0.1f).Select(r => r.transform.position.y).ToArray();
        Engine.Frames(3);
        // While the cell is solid, the ground is one unit above the cell's GridToWorld y.
        Assert.Equal(g.GridToWorld(cell).y + 1, ground());
        Assert.False(walkable(cell));
        Assert.Equal(new[] { g.GridToWorld(cell).y + 1 }, grass_at());

        // Up to 8 hits are allowed to empty the cell, and each one must report that it did damage.
        for (int i = 0; i < 8 && !g.IsEmpty(cell); i++)
            Assert.True(g.Damage(cell));
        Assert.Equal((byte)SoilGrid.GridCell.DUG, g.grid[cell]);
        // Three frames give the collision world and the path graph time to follow the change;
        // after that the ground is found at the cell's own y.
        Engine.Frames(3);
        Assert.Equal(g.GridToWorld(cell).y, ground());
        Assert.True(walkable(cell));
        // Six more frames pass before the grass at the column is expected to be gone.
        Engine.Frames(6);
        Assert.Empty(grass_at());
        NoErrors();
    }

    // A falling body goes at its velocity: a seed flung sideways with no gravity is 5 units on after a second.
    [Fact]
    public void FallingBodyMovesAtItsVelocity()
    {
        NewGame(5);
        var seed = Object.Instantiate(PrefabRegistry.Instance.Get<GameObject>("shrub_seed.prefab"));
        seed.GetComponent<Seed>().Launch();
        Engine.Frames(1);
        var body = seed.GetComponent<FallingBody>();
        // With gravity off, the set velocity is the only motion, so the x distance depends only on
        // elapsed physics time.
        body.rbody.gravityScale = 0;
        body.velocity = new Vector2(5, 0);
        float x = seed.transform.position.x;
        int frame = InGame.Instance.PhysicsFrameCount;
        while (InGame.Instance.PhysicsFrameCount < frame + InGame.FIXED_FRAME_RATE) Engine.Frame();
        // The result is compared to one decimal place: after one second at 5 units per second, the
        // seed is 5 units further on.
        Assert.Equal(x + 5, seed.transform.position.x, 1);
    }

    // A seed falls, lands and sprouts; the plant grows parts in daylight (its lit leaves pay for them), none at
    // night, and its roots spread into the soil under it.
    [Fact]
    public void SownSeedGrowsInDaylightNotAtNight()
    {
        NewGame(5);
        var g = SoilGrid.Instance;
        var plant = Sow(8f);
        Assert.NotNull(plant);
        // The plant is expected to stand one unit above the surface height at x = 8, to one
        // decimal place.
        Assert.Equal(g.SurfaceAt(8f) + 1, plant.transform.position.y, 1);
        // Once the plant has sprouted, no Seed object should be left.
        Assert.Empty(Object.FindObjectsOfType<Seed>());
        Engine.Frames(300);
        int parts = plant.GetComponentsInChildren<PlantPart>().Length;
        Assert.True(parts > 1);
        Assert.Contains(PartsOf(plant, "landarel_leaf"), l => l.IsLit);

        TimeUntil(now => !now.IsDaylight);
        parts = plant.GetComponentsInChildren<PlantPart>().Length;
        int light = plant.light_units;
        // Over 300 night frames, both the part count and the stored light must stay the same.
        Engine.Frames(300);
        Assert.Equal(parts, plant.GetComponentsInChildren<PlantPart>().Length);
        Assert.Equal(light, plant.light_units);

        TimeUntil(now => now.IsDaylight);
        Engine.Frames(300);
        Assert.True(plant.GetComponentsInChildren<PlantPart>().Length > parts);
        // Root cells are counted across the whole soil grid with the save tests' Roots helper.
        int roots = LandarelSaveTests.Roots().cells;
        Assert.True(roots > 3, roots + " root cells, " + plant.num_stems + " stems");
        NoErrors();
    }

    // Winter, named on the titlecard, strips the leaves and flowers (they fall away) and the plant rests; spring
    // wakes it.
    [Fact]
    public void WinterStripsLeaves()
    {
        NewGame(5);
        var plant = Sow(8f);
        Engine.Frames(600);
        Assert.NotEmpty(PartsOf(plant, "landarel_leaf"));
        TimeUntil(now => now.IsWinter);
        Engine.Frames(30);
        var titlecard = GameObject.Find("hud_titlecard").transform;     // the season's name, butterflies flying round it
        Assert.Equal("Early Winter, Year 1", titlecard.FindChild("Text").GetComponent<UnityEngine.UI.Text>().text);
        // Every particle system under the titlecard must be playing while the season's name is
        // shown.
        Assert.All(titlecard.GetComponentsInChildren<ParticleSystem>(), p => Assert.True(p.isPlaying));
        Assert.Empty(PartsOf(plant, "landarel_leaf"));
        Assert.Empty(PartsOf(plant, "landarel_flower"));
        Assert.False(plant.GetComponent<AutoGrowController>().enabled);
        // The disabled controller's last status names the dormant state, while the Assert below
        // checks that the plant itself is still alive.
        Assert.Equal(AutoGrowController.STATUS_DORMANT, plant.GetComponent<AutoGrowController>().last_status);
        Assert.False(plant.dead);
        TimeUntil(now => !now.IsWinter && now.IsDaylight);
        Assert.True(plant.GetComponent<AutoGrowController>().enabled);
        NoErrors();
    }

    // A branch loaded past what it bears bends past break_degrees, breaks off, falls and lands as logs of wood.
    [Fact]
    public void HeavyBranchBreaksIntoFallingLogs()
    {
        NewGame(5);
        var plant = Sow(8f);
        // Waits up to 20 rounds of 120 frames for the plant to have at least two stems.
        for (int i = 0; i < 20 && plant.num_stems < 2; i++) Engine.Frames(120);
        // Chooses a stem that has a parent (so not the trunk) and that carries the most parts
        // beneath it.
        var stem = PartsOf(plant, "landarel_stem").Where(p => p.parent != null).OrderBy(p => -p.GetComponentsInChildren<PlantPart>().Length).First();
        Assert.True(stem.GetComponentsInChildren<PlantPart>().Length > 1);
        foreach (var part in stem.GetComponentsInChildren<PlantPart>())
            if (part != stem) part.GetComponent<Rigidbody2D>().mass *= 100;
        // The break is looked for one frame at a time, for 100 frames at most.
        for (int i = 0; i < 100 && stem.parent != null; i++) Engine.Frame();
        Assert.Null(stem.parent);
        Assert.NotNull(stem.GetComponent<FallingBody>());
        Assert.True(stem.IsDetached);
        // The ground height is taken now, while the stem still exists, and is used only in a
        // failure message below.
        float ground = SoilGrid.Instance.SurfaceAt(stem.transform.position.x) + 1;
        Engine.Frames(300);
        // Unity's == compares with null for a destroyed object, so this checks that the stem has
        // been destroyed.
        Assert.True(stem == null);
        var logs = Object.FindObjectsOfType<Stockpile>().Where(p => p.name.StartsWith("log")).ToArray();
        Assert.NotEmpty(logs);
        Assert.All(logs, l => Assert.Equal(Stockpile.Resource.WOOD, l.resource_type));
        Assert.True(logs.Sum(l => l.count) >= 1);
        Engine.Frames(120);
        // After another 120 frames, every log must be resting on something.
        Assert.All(logs, l => Assert.True(l.GetComponent<FallingBody>().IsSupported, l.name + " at " + l.transform.position + ", ground " + ground));
        NoErrors();
    }

    // A flower whose nectar has come back makes one food into its pile once its plant is full of light and profitable.
    [Fact]
    public void FlowerNectarReachesTheFoodPile()
    {
        NewGame(5);
        var plant = Sow(8f);
        Flower flower = null;
        // Waits up to 40 rounds of 60 frames for a flower to appear anywhere on the plant.
        for (int i = 0; i < 40 && flower == null; i++)
        {
            Engine.Frames(60);
            flower = plant.GetComponentInChildren<Flower>();
        }
        Assert.NotNull(flower);
        var pile = flower.GetComponent<Stockpile>();
        Assert.Equal(0, pile.count);
        var food_sources = new System.Collections.Generic.List<Stockpile>();
        // The flower's pile must be registered in StockpileDB as a food source; these static piles
        // are why ForgetPiles runs around every test.
        StockpileDB.CopyByTypeInto(food_sources, Stockpile.PileType.SOURCE, Stockpile.Resource.FOOD);
        Assert.Contains(pile, food_sources);
        // Setting nectar_time to nectar_recharge makes the nectar ready at once.
        flower.nectar_time = flower.nectar_recharge;
        for (int i = 0; i < 40 && pile.count == 0; i++) Engine.Frames(60);
        Assert.Equal(1, pile.count);
        // Once the food has been made, nectar_time is expected to be back between 0 and 3.
        Assert.InRange(flower.nectar_time, 0f, 3f);
        NoErrors();
    }

    // A plant with no light dies and lets a seed go, which falls from the sky, lands and sprouts.
    [Fact]
    public void ShadedPlantDiesAndDropsASeed()
    {
        var player = NewGame(5);
        Engine.Frames(60);
        // The seed is sown at the wagon's x, where this plant ends up dying for lack of light.
        var plant = Sow(player.Wagon.transform.position.x);
        Assert.NotNull(plant);
        // Waits up to 40 rounds of 60 frames, 2400 frames in all, for the plant to die.
        for (int i = 0; i < 40 && !plant.dead; i++) Engine.Frames(60);
        Assert.True(plant.dead);
        Assert.Equal(AutoGrowController.STATUS_DEAD, plant.GetComponent<AutoGrowController>().last_status);
        var seed = Object.FindObjectOfType<Seed>();
        Assert.NotNull(seed);
        Assert.Equal("shrub", seed.species.name);
        Engine.Frames(60);
        // Sixty frames are enough for the seed to land and be destroyed as it sprouts.
        Assert.True(seed == null);
        // Single requires exactly one plant other than the dead one.
        var sprout = Object.FindObjectsOfType<Plant>().Single(p => p != plant);
        Assert.False(sprout.dead);
        Assert.NotNull(sprout.trunk);
        NoErrors();
    }

    // A buried chest is uncovered by digging its cell: it falls, and a click (the orb sees it) opens it to its drop.
    [Fact]
    public void TreasureChestUncoversAndOpens()
    {
        NewGame(5);
        var g = SoilGrid.Instance;
        // Ordering by negative y makes this the highest chest in the level.
        var chest = Object.FindObjectsOfType<TreasureChest>().OrderBy(c => -c.transform.position.y).First();
        var cell = g.WorldToGrid(chest.transform.position);
        Assert.Equal((byte)SoilGrid.GridCell.TREASURE, g.grid[cell]);
        Engine.Frames(30);
        var buried_at = chest.transform.position;
        // A buried chest's falling body stays disabled until the cell around it is opened.
        Assert.False(chest.GetComponent<FallingBody>().enabled);
        // A single Damage on the treasure cell is enough to uncover the chest.
        Assert.True(g.Damage(cell));
        Engine.Frames(120);
        Assert.True(chest.GetComponent<FallingBody>().enabled);
        Assert.True(chest.transform.position.y < buried_at.y);
        // The cell just south of where the chest now lies must be solid, so the chest has come to
        // rest.
        Assert.False(g.IsEmpty(g.WorldToGrid(chest.transform.position) + GridCoord.S));
        Assert.True(InGame.Instance.human_player.IsVisible(chest.gameObject));
        chest.OnPointerClick(new UnityEngine.EventSystems.PointerEventData { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        Engine.Frames(2);
        Assert.True(chest == null);
        // Exactly one pile named "drop" must exist after the chest opens.
        var drop = Object.FindObjectsOfType<Stockpile>().Single(p => p.name.StartsWith("drop"));
        Assert.Equal(Stockpile.Resource.CRYSTAL, drop.resource_type);
        NoErrors();
    }

    // A generated level: the sky band is between its thinnest and thickest everywhere (no soil-less shafts under
    // it), the sky door's room is inside the level, and each treasure cell holds a chest.
    [Fact]
    public void GeneratedLevel()
    {
        NewGame(5);
        var g = SoilGrid.Instance;
        for (int x = 0; x < g.width; x++)
        {
            int sky = 0;
            while (sky < g.height && g.grid[x, g.height - 1 - sky] == (byte)SoilGrid.GridCell.SKY) sky++;
            Assert.InRange(sky, 6, 12);
            var below = g.grid[x, g.height - 1 - sky];
            // The cell directly under the sky band must not be a DUG cell.
            Assert.True(below != (byte)SoilGrid.GridCell.DUG, "dug cell under the sky at column " + x);
        }
        var door = Object.FindObjectsOfType<SceneDoor>().Single(d => d.door_type_idx == 1);
        Assert.True(g.bounds.Contains(door.transform.position));
        // The cell two steps north of the door must be a ROOM cell.
        Assert.Equal((byte)SoilGrid.GridCell.ROOM, g.grid[g.WorldToGrid(door.transform.position) + GridCoord.N + GridCoord.N]);
        int treasures = 0;
        for (int y = 0; y < g.height; y++)
            for (int x = 0; x < g.width; x++)
                if (g.grid[x, y] == (byte)SoilGrid.GridCell.TREASURE) treasures++;
        // The number of treasure cells must match the number of chests exactly.
        Assert.Equal(treasures, Object.FindObjectsOfType<TreasureChest>().Length);
        Assert.True(treasures > 0);
    }

    // Leaving the level tears down every falling body with the ground.
    [Fact]
    public void FallingBodiesGoWithTheGround()
    {
        NewGame(5);
        var g = SoilGrid.Instance;
        g.falling_bodies.Clonesplosion(new Vector2(0, 20), PrefabRegistry.Instance.Get<GameObject>("dropped_crystal.prefab"), "drop", 5, (n, o) => { }, Mathf.PI / 2, Mathf.PI / 2, 3f, 0f);
        Engine.Frames(2);
        Assert.Equal(6, Object.FindObjectsOfType<FallingBody>().Length);
        // Destroying the soil grid's object at once must also remove every falling body.
        Object.DestroyImmediate(g.gameObject);
        Assert.Empty(Object.FindObjectsOfType<FallingBody>());
    }

    [Fact]
    public void AABB2Maths()
    {
        // The corners are given max first; the box still sorts them, so min is (4, 0) and max is
        // (6, 4).
        var box = new AABB2(new Vector2(6, 4), new Vector2(4, 0));
        Assert.Equal(new Vector2(4, 0), box.min);
        Assert.Equal(new Vector2(6, 4), box.max);
        Assert.Equal(new Vector2(5, 2), box.center);
        Assert.Equal(new Vector3(2, 4, 0), box.size);
        // Contains counts the edge as inside, but a point 0.1 beyond it is outside.
        Assert.True(box.Contains(new Vector2(6, 4)));
        Assert.False(box.Contains(new Vector2(6.1f, 4)));
        Assert.Equal(new Vector2(6, 0), box.Clamp(new Vector2(9, -3)));
        // Only x and y are clamped; z keeps its value of 7.
        Assert.Equal(new Vector3(4, 4, 7), box.Clamp(new Vector3(0, 9, 7)));
        // Proportion gives the position within the box: (5 - 4) / 2 = 0.5 and (1 - 0) / 4 = 0.25.
        Assert.Equal(new Vector2(0.5f, 0.25f), box.Proportion(new Vector2(5, 1)));
        Assert.Equal(new AABB2(5, 2, 6, 4), box.Intersection(new AABB2(5, 2, 9, 9)));
        // Boxes that do not overlap give null rather than an empty box.
        Assert.Null(box.Intersection(new AABB2(7, 0, 9, 9)));
        Assert.Equal(new AABB2(0, 0, 6, 9), box.Union(new AABB2(0, 1, 2, 9)));
        // ExpandTo changes the box itself to the same result that Union returns.
        box.ExpandTo(new AABB2(0, 1, 2, 9));
        Assert.Equal(new AABB2(0, 0, 6, 9), box);
        Assert.Equal(new AABB2(-1, -2, 1, 2), AABB2.FromCenterAndSize(Vector2.zero, new Vector2(2, 4)));
        // Dividing by a vector scales each axis separately: 6 / 2 = 3 and 9 / 3 = 3.
        Assert.Equal(new AABB2(0, 0, 3, 3), new AABB2(0, 0, 6, 9) / new Vector2(2, 3));
        Vector2 a, b, c, d;
        new AABB2(0, 0, 2, 1).GetCornersCCW(out a, out b, out c, out d);
        Assert.Equal(new Vector2(0, 0), a);
        Assert.Equal(new Vector2(2, 1), d);
        // a is the min corner and d the max corner, so b and c are the other two corners, whose
        // sum is also (2, 1).
        Assert.Equal(a + d, b + c);
    }

    // Growth costs: a part costs its light, plus light_per_ancestor for it and each ancestor on the way to the trunk;
    // the plant's light capacity grows by the part's increase.
    [Fact]
    public void GrowthCosts()
    {
        NewGame(5);
        var plant = Sow(8f);
        var trunk = plant.trunk.GetComponent<PlantPart>();
        var species = plant.species;
        var stem_cost = species.node_by_name["stem"].prefab.GetComponent<PlantPart>().cost;
        // A stem grown on the trunk pays its own light_cost plus the trunk's light_per_ancestor.
        Assert.Equal(stem_cost.light_cost + trunk.cost.light_per_ancestor, stem_cost.GetLightCost(trunk));
        var stem = species.node_by_name["stem"].prefab.GetComponent<PlantPart>();
        Assert.Equal(stem_cost.light_cost + stem_cost.light_per_ancestor, stem_cost.GetLightCost(stem));
        var leaf_cost = species.node_by_name["leaf"].prefab.GetComponent<PlantPart>().cost;
        // A leaf grown on the trunk is expected to cost only its light_cost, with nothing added
        // per ancestor.
        Assert.Equal(leaf_cost.light_cost, leaf_cost.GetLightCost(trunk));

        // The controller is turned off so that nothing spends or grows between the checks below.
        plant.GetComponent<AutoGrowController>().enabled = false;
        // With one unit less than the leaf's cost, the plant cannot pay for a leaf.
        plant.light_units = leaf_cost.light_cost - 1;
        Assert.False(plant.CanSpendResources(leaf_cost, trunk.gameObject));
        plant.light_units = 10;
        int capacity = plant.light_capacity;
        plant.SpendResources(leaf_cost, trunk.gameObject);
        // The light left is 10 minus the leaf's cost on the trunk, and the capacity grows by the
        // leaf's light_capacity_increase.
        Assert.Equal(10 - leaf_cost.light_cost, plant.light_units);
        Assert.Equal(capacity + leaf_cost.light_capacity_increase, plant.light_capacity);
    }

}
