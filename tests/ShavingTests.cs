using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("engine")]
public class ShavingTests
{
    readonly ITestOutputHelper output;
    public ShavingTests(ITestOutputHelper o) { output = o; }

    static Conductor Start(string state)
    {
        Engine.Reset();
        Engine.Init();
        var go = new GameObject("Conductor");
        var c = go.AddComponent<Conductor>();
        c.start_state = state;
        Engine.Frame();
        return c;
    }
    static void Click(float x, float y) { Host.Command("click " + x + " " + y); }

    void Show() { var w = new System.IO.StringWriter(); var o = System.Console.Out; System.Console.SetOut(w); Host.Show(); System.Console.SetOut(o); output.WriteLine(w.ToString()); }

    [Fact]
    public void scratch()
    {
        var c = Start("Shaving.Shaving");
        var f = typeof(Shaving.Shaving).GetField("current_tool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var cf = typeof(Shaving.Shaving).GetField("cream", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        foreach (var line in System.IO.File.ReadAllLines("/tmp/s2.txt"))
        {
            if (line.StartsWith("screen")) continue;
            Host.Command(line);
            var g = Shaving.Shaving.instance;
            if (c.top() == g) { var field = ((Shaving.Heightfield)cf.GetValue(g)).field; float m = 0; foreach (var v in field) m = System.Math.Max(m, v);
              output.WriteLine(line + " | tool " + f.GetValue(g) + " cursor " + g.cursor + " cream max " + m + " mouse " + InputHandler.mouse + " btn " + InputHandler.mouse_buttons[0]); }
        }
    }
}
