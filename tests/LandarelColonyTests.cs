using System.Linq;
using LANDAREL;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The LANDAREL colony: faeries' tasks, the player's work orders, migration and game over.
[Collection("engine")]
public class LandarelColonyTests
{
    readonly ITestOutputHelper output;
    public LandarelColonyTests(ITestOutputHelper output) { this.output = output; }

    static Player NewGame(uint seed)
    {
        Engine.Reset();
        Engine.Init();
        Debug.echo = false;
        Debug.lines.Clear();
        typeof(PrefabRegistry).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        SaveManager.Instance.StartNewGame("Testholm", seed);
        Engine.Frames(60);
        return InGame.Instance.human_player;
    }

    static GridLocationRef SurfaceCell(float x)
    {
        var grid = SoilGrid.Instance;
        return new GridLocationRef(grid, grid.SurfaceAt(grid.WorldToGrid(new Vector3(x, 0, 0)).x), SoilGrid.CollisionTypeMask.FG);
    }

    static GameObject Prefab(string key) { return PrefabRegistry.Instance.Get<GameObject>(key); }

    [Fact]
    public void BuildOrderStandsAHouse()
    {
        var player = NewGame(5);
        Assert.Equal(4, player.wood);
        Assert.Null(InGame.Instance.StartCommand(Prefab("build_command.prefab"), SurfaceCell(3), Prefab("house.prefab")));
        for (int i = 0; i < 40; i++) {
            Engine.Frames(60);
            var cmd = Object.FindObjectOfType<BuildCommand>();
            output.WriteLine("{0}: wood {1} cmd {2} {3} | {4}", i, player.wood, cmd ? cmd.completion : -1, cmd ? cmd.GetComponent<Stockpile>().Description : "",
                string.Join("; ", player.workers.Select(w => w.name + "@" + w.transform.position + ":" + (w.current != null ? w.current.description : "-"))));
        }
        foreach (var l in Debug.lines.Take(50)) output.WriteLine(l);
        Assert.Equal(2, player.houses.Count);
    }
}
