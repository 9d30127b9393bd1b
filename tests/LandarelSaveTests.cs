using System.IO;
using System.Linq;
using LANDAREL;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// LANDAREL's save files: save a village and load it back, the save list, delete, the autosave at a door.
[Collection("engine")]
public class LandarelSaveTests
{
    static void StartFresh()
    {
        Engine.Reset();
        Engine.Init();
        Debug.echo = false;
        Debug.lines.Clear();
        typeof(PrefabRegistry).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "landarel-save-tests");
        if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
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
}
