// What LANDAREL's soil grid shows in the main camera's view, as characters, top row first: ' ' sky or open air,
// '.' dug, '#' soil (its harder layers 2, 3, 4), 'R' rock, 'T' buried treasure, '*' crystal, 'r' roots, 'o' a room,
// 'W' a wall.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using LANDAREL;

static class SoilView
{
    [RuntimeInitializeOnLoadMethod]
    static void Register() { Host.views.Add(Show); }

    static IEnumerable<string> Show(GameObject go)
    {
        var soil = go.GetComponent<SoilGrid>();
        if (soil == null || Camera.main == null) yield break;
        GridCoord lo = soil.WorldToGrid(Camera.main.ViewportToWorldPoint(Vector3.zero));
        GridCoord hi = soil.WorldToGrid(Camera.main.ViewportToWorldPoint(Vector3.one));
        const string cells = ".#234RT*rroW ";
        yield return "soil x " + lo.x + ".." + hi.x + ":";
        for (int y = hi.y; y >= lo.y; y--)
        {
            var line = new StringBuilder("soil y " + y.ToString().PadLeft(3) + " |");
            for (int x = lo.x; x <= hi.x; x++) line.Append(cells[Mathf.Min(soil.grid[x, y], cells.Length - 1)]);
            yield return line.Append('|').ToString();
        }
    }
}
