using System.Linq;
using LANDAREL;
using UnityEngine;
using Xunit;

// The LANDAREL colony: the faeries' tasks, the player's work orders, migration and game over, in a game
// started as the main menu starts it, on fast forward (the time panel's speed-up).
[Collection("engine")]
public class LandarelColonyTests
{
    static Player NewGame(uint seed)
    {
        Engine.Reset();
        Engine.Init();
        Debug.echo = false;
        Debug.lines.Clear();
        typeof(PrefabRegistry).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        // the piles of earlier tests' levels (Engine.Reset sends no OnDestroy to take them out)
        ((System.Collections.IDictionary)typeof(StockpileDB).GetField("key_to_list", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
        SaveManager.Instance.StartNewGame("Testholm", seed);
        Engine.Frames(60);
        // Fast forward, so orders finish within the frame budgets given to RunUntil.
        InGame.Instance.SetTimescaleIdx(4);
        return InGame.Instance.human_player;
    }

    static GridLocationRef SurfaceCell(float x)
    {
        var grid = SoilGrid.Instance;
        return new GridLocationRef(grid, grid.SurfaceAt(grid.WorldToGrid(new Vector3(x, 0, 0)).x), SoilGrid.CollisionTypeMask.FG);
    }

    static GameObject Prefab(string key) { return PrefabRegistry.Instance.Get<GameObject>(key); }

    // A shrub seed planted left of the wagon, and the plant once a faerie has planted it.
    static Plant PlantShrub()
    {
        SeedPicker.current = PrefabRegistry.Instance.Get<PlantSpecies>("shrub.asset");
        // StartCommand returns null when the order is placed and an error message when it is
        // refused.
        Assert.Null(InGame.Instance.StartCommand(Prefab("plant_command.prefab"), SurfaceCell(-4), null));
        Assert.True(RunUntil(() => Object.FindObjectOfType<Plant>() != null, 1200));
        return Object.FindObjectOfType<Plant>();
    }

    static bool RunUntil(System.Func<bool> done, int max_frames)
    {
        // Checks every 10 frames, so a max_frames that is not a multiple of 10 is rounded up, and
        // there is one last check after the final step.
        for (int i = 0; i < max_frames; i += 10) {
            if (done()) return true;
            Engine.Frames(10);
        }
        return done();
    }

    static Stockpile DropWood(Vector3 at, int count)
    {
        var pile = Object.Instantiate(Prefab("dropped_inventory_item.prefab"), at, Quaternion.identity).GetComponent<Stockpile>();
        SaveRoot.Instance.AddSaveable(pile.gameObject, "dropinv");
        pile.resource_type = Stockpile.Resource.WOOD;
        // Capacity equals count, so the pile starts full.
        pile.capacity = pile.count = count;
        return pile;
    }

    static void AssertNoErrors()
    {
        Assert.DoesNotContain(Debug.lines, l => l.StartsWith("error") || l.StartsWith("exception"));
    }

    static void Press(KeyCode key)
    {
        // Held for one frame and released for one, so the press is seen going down and then up.
        Input.SetKey(key, true);
        Engine.Frames(1);
        Input.SetKey(key, false);
        Engine.Frames(1);
    }

    // The session's time: Space pauses and plays, F fast-forwards a step at a time up to the fourth; paused, the
    // physics clock stands still and the faeries' needs don't grow.
    [Fact]
    public void SessionTimeControls()
    {
        var player = NewGame(5);
        // Starting from normal speed means Space and F step from a known point.
        InGame.Instance.SetTimescaleIdx(1);
        Press(KeyCode.Space);
        Assert.Equal(0f, Time.timeScale);
        int frame = player.physics_frame_count;
        float hunger = player.workers[0].hunger_seconds;
        Engine.Frames(60);
        Assert.Equal(frame, player.physics_frame_count);
        Assert.Equal(hunger, player.workers[0].hunger_seconds);
        Press(KeyCode.Space);
        Assert.Equal(1f, Time.timeScale);
        Press(KeyCode.F);
        // One F press gives 1.8; three more reach 3.4, the last step.
        Assert.Equal(1.8f, Time.timeScale);
        Press(KeyCode.F);
        Press(KeyCode.F);
        Press(KeyCode.F);
        Assert.Equal(3.4f, Time.timeScale);
        frame = player.physics_frame_count;
        Engine.Frames(60);
        // At 3.4, 60 frames run 66 to 70 physics frames.
        Assert.InRange(player.physics_frame_count - frame, 66, 70);
    }

    // A hungry faerie flies to the wagon and eats a unit of its food; on a level whose ground is high where the wagon falls, too.
    [Fact]
    public void HungryFaerieEats()
    {
        // With this seed, the ground is high where the wagon falls.
        var player = NewGame(1419354884);
        var faerie = player.workers[0];
        // 80 hunger seconds send her to eat within 300 frames, and eating brings the value under
        // 60.
        faerie.hunger_seconds = 80;
        int food = player.food;
        Assert.True(RunUntil(() => faerie.current is EatTask, 300));
        Assert.True(RunUntil(() => faerie.hunger_seconds < 60, 1200));
        Assert.True(player.food < food);
        AssertNoErrors();
    }

    // A house ordered on a dirt cell: the wood is carried from the wagon to the site (the widget fills with it),
    // two faeries build, the house stands and counts as a house; a faerie then sleeps in one.
    [Fact]
    public void BuildOrderStandsAHouse()
    {
        var player = NewGame(5);
        // The colony starts with 4 wood, and the first house costs 2.
        Assert.Equal(4, player.wood);
        Assert.Null(InGame.Instance.StartCommand(Prefab("build_command.prefab"), SurfaceCell(3), Prefab("house.prefab")));
        Engine.Frames(1);
        var cmd = Object.FindObjectOfType<BuildCommand>();
        var site = cmd.GetComponent<Stockpile>();
        var widget = Object.FindObjectOfType<CommandWidget>();
        Assert.Same(cmd, widget.wo);
        Assert.True(cmd.Paused);
        // Both units come out of the wagon: 4 - 2 = 2.
        Assert.True(RunUntil(() => site.count == 2, 1500));
        Assert.Equal(2, player.wood);
        Assert.True(RunUntil(() => cmd.completion > 0.3f, 600));
        Assert.InRange(widget.fill.fillAmount, 0.3f, 1f);
        // The houses list starts with one entry, so a count of 2 means the new house stands.
        Assert.True(RunUntil(() => player.houses.Count == 2, 900));
        var house = player.houses[1];
        Assert.StartsWith("House", house.name);
        Assert.Equal(1, player.GetInstanceCountFor("house.prefab"));
        // Unity's bool test is false once the finished order is destroyed.
        Assert.False(cmd);
        Assert.False(widget.IsSet());
        Assert.EndsWith(">2</color>", GameObject.Find("hud_houses").GetComponent<UnityEngine.UI.Text>().text);
        var sleeper = player.workers[2];
        // 330 awake seconds make her sleepy; the sleepy worker in NeedsComeBeforeWork has 300.
        sleeper.wake_seconds = 330;
        Assert.True(RunUntil(() => sleeper.CurrentBuilding != null, 1200));
        AssertNoErrors();
    }

    // Wood lying on the ground is gathered into the wagon's store.
    [Fact]
    public void HaulGathersWoodIntoTheWagon()
    {
        var player = NewGame(5);
        var cell = SurfaceCell(-4);
        var pile = DropWood(cell.world_pos + Vector2.up, 2);
        // 4 in store plus the 2 dropped makes 6.
        Assert.True(RunUntil(() => player.wood == 6, 2400));
        Assert.Equal(0, pile.count);
        AssertNoErrors();
    }

    // Wood buried in the soil has no path: it is marked unreachable, and tried again each time 200 physics
    // frames have passed.
    [Fact]
    public void FailedPathIsRetried()
    {
        var player = NewGame(5);
        var grid = SoilGrid.Instance;
        var top = grid.SurfaceAt(grid.WorldToGrid(new Vector3(-5, 0, 0)).x);
        // Six cells under the surface, inside the soil, where no path reaches.
        var pile = DropWood(grid.GridCenterToWorld(new GridCoord(top.x, top.y - 6)), 1);
        Assert.True(RunUntil(() => pile.LastPathFailFrame > 0, 1200));
        int first = pile.LastPathFailFrame;
        Assert.True(RunUntil(() => pile.LastPathFailFrame > first, 1500));
        // The retry comes 200 physics frames after the failure; the extra 30 allow for RunUntil
        // looking only every 10 frames.
        Assert.InRange(pile.LastPathFailFrame, first + 200, first + 230);
        Assert.Equal(4, player.wood);
        AssertNoErrors();
    }

    // Costs: an order the stores can't pay is refused (the second house costs 5 wood); a cancelled build drops the wood carried to it, and the
    // faeries carry it back. The next house costs more.
    [Fact]
    public void CostsAreRefusedPaidAndRefunded()
    {
        var player = NewGame(5);
        Assert.Equal(2, Prefab("house.prefab").GetComponent<Building>().GetCost(player).count);
        // Counting one house as already built raises the price to 5, more than the 4 in store.
        player.ChangePrefabInstanceCount(Prefab("house.prefab"), 1);
        Assert.Equal("Not enough Wood", InGame.Instance.StartCommand(Prefab("build_command.prefab"), SurfaceCell(3), Prefab("house.prefab")));
        Assert.Null(Object.FindObjectOfType<BuildCommand>());
        // With no houses counted again, the next order costs 2.
        player.ChangePrefabInstanceCount(Prefab("house.prefab"), -1);

        Assert.Null(InGame.Instance.StartCommand(Prefab("build_command.prefab"), SurfaceCell(3), Prefab("house.prefab")));
        var cmd = Object.FindObjectOfType<BuildCommand>();
        Assert.True(RunUntil(() => cmd.GetComponent<Stockpile>().count == 2, 1500));
        Assert.Equal(2, player.wood);
        Host.Command("clickon cancel");   // the widget's cancel button, clicked where the main camera shows it
        Engine.Frames(10);
        Assert.False(cmd);
        Assert.Single(player.houses);
        // The 2 dropped at the site are carried back, bringing the store to 4 again.
        Assert.True(RunUntil(() => player.wood == 4, 2400));
        AssertNoErrors();
    }

    // The order's meter: from a tenth when nothing is carried to the site, full only when all is there.
    [Fact]
    public void OrderMeterFillsWithTheCarriedWood()
    {
        var player = NewGame(5);
        // 4 plus 6 makes 10 wood in store.
        player.AddWagonResource(Stockpile.Resource.WOOD, 6);
        Assert.Null(InGame.Instance.StartCommand(Prefab("build_command.prefab"), SurfaceCell(3), Prefab("palace.prefab")));
        var cmd = Object.FindObjectOfType<BuildCommand>();
        var site = cmd.GetComponent<Stockpile>();
        Assert.Equal(0.1f, cmd.ui_fill, 3);
        site.count = 9;
        Assert.Equal(0.91f, cmd.ui_fill, 3);
    }

    // Fertilising a planted shrub through the toolbar's Fertilise (640, 100) and a click by the junction a stump grows from:
    // refused without 10 sparkles; with them it is done at once, fills the plant's light, sprays sparkles over its
    // stems, and the stump falls off and a stem grows again in its place.
    [Fact]
    public void PlantThenFertilise()
    {
        var player = NewGame(5);
        var plant = PlantShrub();
        Assert.Equal(1, player.inventory_entries.Single().count);
        var trunk = plant.trunk.GetComponent<PlantPart>();
        Assert.True(RunUntil(() => trunk.children.Any(c => c.definition_name == "stem"), 2400));
        trunk.children.First(c => c.definition_name == "stem").ReplaceWithStump();   // as a pruned stem is
        void FertiliseTrunk() {
            // Clicks the toolbar's Fertilise button, then the trunk's mount point in screen
            // coordinates.
            Host.Command("click 640 100");
            Vector2 at = Camera.main.WorldToScreenPoint(trunk.GetMountPoint());
            Host.Command("click " + at.x + " " + at.y);
        }
        FertiliseTrunk();
        Assert.Contains("Not enough Sparkles", GameObject.Find("hud_error").GetComponent<UnityEngine.UI.Text>().text);
        player.AddWagonResource(Stockpile.Resource.MAGIC, 10);
        // Light is set low so that filling it to capacity shows.
        plant.light_units = 1;
        FertiliseTrunk();
        Assert.Equal(5, player.magic);   // the wagon's 5 and the 10 given, less the 10 spent
        Assert.Equal(plant.light_capacity, plant.light_units);
        Assert.True(GameObject.Find("fertilise_particles").GetComponent<ParticleSystem>().particleCount > 0);
        Assert.DoesNotContain(trunk.children, c => c.definition_name == "stump");
        Assert.True(RunUntil(() => trunk.children.Any(c => c.definition_name == "stem"), 600));
        // The order is done at once, so no fertilise order is left behind.
        Assert.Null(Object.FindObjectOfType<FertiliseCommand>());
        AssertNoErrors();
    }

    // Reservations: a pile hands out no more than it holds, and a destination takes no more than its room.
    [Fact]
    public void StockpileReservations()
    {
        var player = NewGame(5);
        var pile = DropWood(Vector3.zero, 1);
        Engine.Frames(1);
        // Negative amounts take from the pile: asking for 2 of its 1 grants 1 (-1), and a further
        // 1 then gets nothing.
        Assert.Equal(-1, pile.Reserve(-2, null));
        Assert.Equal(0, pile.Reserve(-1, null));
        // Freeing the granted unit leaves the whole pile uncommitted.
        pile.ClearReserve(-1, null);
        Assert.Equal(1, pile.uncommitted_count);
        var wood = player.Wagon.GetComponents<Stockpile>().First(s => s.resource_type == Stockpile.Resource.WOOD);
        // The wagon's wood store has room for 6, so asking for 8 grants 6 and leaves no room.
        Assert.Equal(6, wood.Reserve(8, null));
        Assert.Equal(0, wood.UnreservedSpace);
    }

    // Task choice: a hungry faerie eats before it carries wood to a site; a sleepy one goes to bed.
    [Fact]
    public void NeedsComeBeforeWork()
    {
        var player = NewGame(5);
        Assert.Null(InGame.Instance.StartCommand(Prefab("build_command.prefab"), SurfaceCell(3), Prefab("house.prefab")));
        // All needs are zeroed first, so only the two set below count.
        foreach (var w in player.workers) { w.hunger_seconds = 0; w.wake_seconds = 0; }
        player.workers[0].hunger_seconds = 70;
        player.workers[1].wake_seconds = 300;
        // The third faerie, with no needs, hauls wood to the site; by then the hungry one is
        // eating.
        Assert.True(RunUntil(() => player.workers[2].current is HaulTask, 300));
        Assert.IsType<EatTask>(player.workers[0].current);
        Assert.True(RunUntil(() => player.workers[1].current is SleepTask, 300));
    }

    // Migration: when the timer runs out in spring with food in store, new faeries arrive; when a population
    // goal is reached it is unlocked with an award note.
    [Fact]
    public void MigrationAndPopulationGoals()
    {
        var player = NewGame(5);
        // A 5 second timer lets migrants arrive within the frame budget.
        player.seconds_between_migration_slow = 5;
        // the first comes alone with crystal while the colony has neither crystal nor sparkles; then 2 or 3 at a time
        Assert.True(RunUntil(() => player.population > 3, 600));
        Assert.Equal(4, player.population);
        Assert.Equal(3, player.crystal);
        Assert.True(RunUntil(() => player.population > 4, 600));
        // After the first, they come 2 or 3 at once, making 6 or 7.
        Assert.InRange(player.population, 6, 7);
        Assert.False(player.IsUnlocked("popgoal.1"));
        // Brings the colony up to 10 faeries; the first goal unlocks within 10 frames, the second
        // does not.
        player.MakeWorkers(10 - player.population);
        Engine.Frames(10);
        Assert.True(player.IsUnlocked("popgoal.1"));
        Assert.False(player.IsUnlocked("popgoal.2"));
        AssertNoErrors();
    }

    // Game over: when the last faerie leaves, the game stops and shows the game over popup.
    [Fact]
    public void GameOverWhenNoneAreLeft()
    {
        var player = NewGame(5);
        // Hunger past its max makes every faerie leave.
        foreach (var w in player.workers) { w.hunger_seconds = w.hunger_max + 1; }
        Engine.Frames(10);
        Assert.Equal(0, player.population);
        Assert.Equal("gameover", InGame.Instance.popup_stack.GetState());
        Assert.Equal(0f, Time.timeScale);
    }

    // A house standing right of the wagon, as a finished build order leaves it.
    static Building StandHouse(Player player)
    {
        var prefab = Prefab("house.prefab");
        var house = Object.Instantiate(prefab, SurfaceCell(3).world_pos, Quaternion.identity);
        // Parented to the grid, so it goes with the level.
        house.transform.parent = SoilGrid.Instance.transform;
        // DontRequireReceiver skips objects that have no SetPlayer method instead of failing.
        house.SendMessage("SetPlayer", player, SendMessageOptions.DontRequireReceiver);
        house.GetComponent<Building>().OnFinishBuilding(prefab.GetComponent<Building>(), true);
        return house.GetComponent<Building>();
    }

    // A house demolished: a faerie flies to it and knocks it down; it no longer counts, so the next house costs
    // the first price again (the house has no wreckage: no wood comes back).
    [Fact]
    public void DemolishOrderTakesAHouseDown()
    {
        var player = NewGame(5);
        var house = StandHouse(player);
        Assert.Equal(2, player.houses.Count);
        // With one house standing, the next one costs 5.
        Assert.Equal(5, Prefab("house.prefab").GetComponent<Building>().GetCost(player).count);
        Assert.Null(InGame.Instance.StartCommand(Prefab("demolish_command.prefab"), house.LocRef, house.gameObject));
        Engine.Frames(1);
        Assert.NotNull(house.GetDemolishCommand());
        // Unity's bool test turns true once the house is destroyed.
        Assert.True(RunUntil(() => !house, 1500));
        Assert.Single(player.houses);
        Assert.Equal(0, player.GetInstanceCountFor("house.prefab"));
        // With no house counted, the price is 2 again.
        Assert.Equal(2, Prefab("house.prefab").GetComponent<Building>().GetCost(player).count);
        Engine.Frames(10);
        Assert.Null(Object.FindObjectOfType<DemolishCommand>());
        AssertNoErrors();
    }

    // A house upgraded: its wood (1) is carried from the wagon to the order, the faeries work it, the house gets a bed.
    [Fact]
    public void UpgradeOrderAddsABed()
    {
        var player = NewGame(5);
        var house = StandHouse(player);
        Assert.Null(InGame.Instance.StartCommand(Prefab("upgrade_command.prefab"), house.LocRef, house.gameObject));
        Engine.Frames(1);
        Assert.NotNull(house.GetUpgradeCommand());
        Assert.True(RunUntil(() => house.upgrades.Count == 1, 2400));
        Assert.Equal(3, house.pop_cap_bonus);
        // One wood is spent: 4 - 1 = 3.
        Assert.Equal(3, player.wood);
        Assert.Null(house.NextUpgrade);
        Engine.Frames(10);
        Assert.Null(Object.FindObjectOfType<UpgradeCommand>());
        AssertNoErrors();
        // Upgrade clicked again in the house's pane: the order is refused, as the house has no next upgrade.
        Object.FindObjectOfType<DetailsSidebar>().SelectAndTrack(house.gameObject);
        Engine.Frames(60);   // the pane fades in
        // Clicks the pane's Upgrade button.
        Host.Command("click 230 420");
        Assert.Contains("No more upgrades", GameObject.Find("hud_error").GetComponent<UnityEngine.UI.Text>().text);
        // A long wait shows that the refusal placed no order and changed nothing.
        Engine.Frames(1200);
        AssertNoErrors();
        Assert.Equal(3, house.pop_cap_bonus);
    }

    // A stem pruned: a faerie works at it, the stem falls off and a stump grows in its place.
    [Fact]
    public void PruneOrderLeavesAStump()
    {
        var player = NewGame(5);
        var trunk = PlantShrub().trunk.GetComponent<PlantPart>();
        Assert.True(RunUntil(() => trunk.children.Count > 0, 2400));
        var part = trunk.children[0];
        Assert.Null(InGame.Instance.StartCommand(Prefab("prune_command.prefab"), new PlantLocationRef(part, Vector2.zero), null));
        Assert.True(RunUntil(() => part.parent == null, 1500));
        Assert.DoesNotContain(part, trunk.children);
        Assert.Contains(trunk.children, c => c.definition_name == "stump");
        Engine.Frames(10);
        Assert.Null(Object.FindObjectOfType<PruneCommand>());
        AssertNoErrors();
    }

    // The toolbar's Prune (530, 100), then a click by a stem's junction (the runner's clicks): a prune order is placed on that stem.
    [Fact]
    public void ToolbarPruneThenClickedStemPlacesTheOrder()
    {
        NewGame(5);
        var trunk = PlantShrub().trunk.GetComponent<PlantPart>();
        Assert.True(RunUntil(() => trunk.children.Any(c => c.tag == "landarel_stem"), 2400));
        var stem = trunk.children.First(c => c.tag == "landarel_stem");
        Host.Command("click 530 100");
        Assert.Equal("toolbar_prune", GameObject.Find("ui_modes").GetComponent<UIStateMachine>().GetCurrentState().mode_name);
        // Gets the screen point of the stem's junction.
        Vector2 at = Camera.main.WorldToScreenPoint(stem.GetMountPoint());
        Host.Command("click " + at.x + " " + at.y);
        var order = Object.FindObjectOfType<PruneCommand>();
        Assert.NotNull(order);
        Assert.Same(stem.transform, order.location.transform);
        Assert.Equal(1, stem.CountCommands());
        AssertNoErrors();
    }

    // The closest free house within the distance asked for, and none beyond it.
    [Fact]
    public void ClosestHouseWithinDistance()
    {
        var player = NewGame(5);
        Engine.Frames(240);   // a building is taken as reachable 200 physics frames after the start
        var wagon = player.Wagon.transform.position;
        // With no occupants, the wagon counts as free.
        player.Wagon.GetComponent<Building>().occupants = 0;
        // A point 3 away is within 5 of the wagon, while one 20 away finds no house.
        Assert.Same(player.Wagon.GetComponent<Building>(), player.GetClosestHouse(wagon + new Vector3(3, 0), 5));
        Assert.Null(player.GetClosestHouse(wagon + new Vector3(20, 0), 5));
    }
}
