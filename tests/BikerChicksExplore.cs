using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("engine")]
public class BikerChicksExplore
{
    ITestOutputHelper o;
    public BikerChicksExplore(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void run()
    {
        Engine.Reset();
        Application.persistentDataPath = "/tmp/bc";
        Engine.Init();
        UnityEngine.Random.InitState(1);
        var c = new GameObject("Conductor").AddComponent<Conductor>();
        c.start_state = "BikerChicks.BikerChicks";
        Engine.Frames(3);
        var g = (BikerChicks.BikerChicks)c.top();
        Input.SetKey(KeyCode.Space, true); Engine.Frames(2); Input.SetKey(KeyCode.Space, false); Engine.Frames(2);
        Input.SetKey(KeyCode.Space, true); Engine.Frames(2); Input.SetKey(KeyCode.Space, false); Engine.Frames(2);
        o.WriteLine("state " + g.state + " input " + string.Join(",", g.chick_input) + " ready " + g.char_select[0].ready + " " + g.char_select[0].classname);
        Input.SetKey(KeyCode.Return, true); Engine.Frames(2); Input.SetKey(KeyCode.Return, false); Engine.Frames(2);
        o.WriteLine("state " + g.state);
        for (int t = 0; t < 40; t++) {
            foreach (var k in new[]{KeyCode.RightArrow, KeyCode.DownArrow}) { Input.SetKey(k, true); Engine.Frames(2); Input.SetKey(k, false); Engine.Frames(2); }
            Engine.Frames(100);
            string s = "t" + t + " state " + g.state + " ";
            foreach (var ch in g.chicks) s += ch.GetType().Name + (ch.dead ? " dead " : " ") + ch.location + " c" + ch.color + "; ";
            o.WriteLine(s);
            if (g.state == 3) break;
        }
    }
}
