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
        for (int i = 0; i < 12 && c.top() is Shaving.Cutscene; i++) { Engine.Frames(150); Click(640, 360); }
        Engine.Frames(200);
        output.WriteLine("top " + c.top());
        Show();
        Host.Command("mouse 640 200"); Engine.Frames(5);
        Host.Command("button 0 down"); Engine.Frames(40); Host.Command("button 0 up"); Engine.Frames(5);
        Click(1200, 310); // razor
        Host.Command("mouse 640 200"); Engine.Frames(5);
        Host.Command("button 0 down"); Engine.Frames(30); Host.Command("button 0 up"); Engine.Frames(5);
        output.WriteLine("razor on long hair"); Show();
        Click(1200, 510); // scissors
        foreach (var x in new[] { 600, 620, 640, 660, 680 }) foreach (var y in new[] { 180, 200, 220 }) { Click(x, y); Engine.Frames(16); }
        Click(1200, 410); // brush
        Host.Command("mouse 640 200"); Engine.Frames(5);
        Host.Command("button 0 down"); Engine.Frames(60); Host.Command("button 0 up"); Engine.Frames(5);
        output.WriteLine("scissors + cream"); Show();
        Click(1200, 310); // razor
        Host.Command("mouse 640 200"); Engine.Frames(5);
        Host.Command("button 0 down"); Engine.Frames(30); Host.Command("button 0 up"); Engine.Frames(5);
        output.WriteLine("razor"); 
        Show();
    }
}
