using System.Collections.Generic;
using System.Linq;
using LANDAREL;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

// The LANDAREL interface: UI modes, the sidebar, the toolbar's way to a command, notifications, menus, the ending.
[Collection("engine")]
public class LandarelUITests
{
    readonly ITestOutputHelper output;
    public LandarelUITests(ITestOutputHelper output) { this.output = output; }

    static void Click(Vector2 screen)
    {
        Input.mousePosition = new Vector3(screen.x, screen.y, 0);
        Input.SetMouseButton(0, true);
        Engine.Frames(2);
        Input.SetMouseButton(0, false);
        Engine.Frames(2);
    }

    static Vector2 OnScreen(GameObject obj)
    {
        return Camera.main.WorldToScreenPoint(obj.transform.position);
    }

    // A new game of a fixed seed, played until the camera has flown to the wagon.
    static Player NewGame()
    {
        Engine.Reset();
        Engine.Init();
        Debug.echo = false;
        Debug.lines.Clear();
        typeof(PrefabRegistry).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        SaveManager.Instance.StartNewGame("Testholm", 5);
        Engine.Frames(200);
        return InGame.Instance.human_player;
    }

    static UIStateMachine Modes { get { return GameObject.Find("ui_modes").GetComponent<UIStateMachine>(); } }

    [Fact]
    public void Probe()
    {
        var player = NewGame();
        var faerie = player.workers[0].gameObject;
        var p = OnScreen(faerie);
        output.WriteLine("faerie " + faerie.name + " at " + faerie.transform.position + " screen " + p);
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(new PointerEventData { position = p }, results);
        foreach (var r in results) output.WriteLine(r.gameObject.name + " " + r.module + " " + r.distance);
        output.WriteLine("hits " + Physics2D.GetRayIntersectionAll(Camera.main.ScreenPointToRay(p), 100, -1).Length);
        output.WriteLine("mask " + Camera.main.GetComponent<Physics2DRaycaster>().eventMask.value + " cull " + Camera.main.cullingMask);
        output.WriteLine("mode " + Modes.GetCurrentState() + " popup " + InGame.Instance.popup_stack.GetState());
        Click(p);
        var bar = GameObject.Find("ui_modes").GetComponent<UIPopups>().details_sidebar;
        output.WriteLine("selected " + bar.selected + " sel " + EventSystem.current.currentSelectedGameObject);
        Engine.Frames(30);
        output.WriteLine("name " + bar.txts["txt_creature_name"].text + " active " + bar.txts["txt_creature_name"].gameObject.activeInHierarchy);
        foreach (var l in Debug.lines.Take(30)) output.WriteLine(l);
    }
}
