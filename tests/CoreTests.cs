/*
 * Unit checks for polygon and line maths, the Line2D collision grid, GridRect and Grid, and two
 * Util helpers. Each test builds its objects directly and asserts on the returned values, with no
 * engine frames or shared state.
 */
using System.Collections.Generic;
using Geometry;
using LANDAREL;
using UnityEngine;
using Xunit;
using Line = Geometry.Line;

public class GeometryTests
{
    static Polygon Triangle()
    {
        var t = new Polygon(new List<Vect2f> { new Vect2f(0, -1), new Vect2f(0, 1), new Vect2f(1, 0) });
        // The contains assertions below are for the triangle after its winding is reversed.
        t.flipChirality();
        return t;
    }

    [Fact]
    public void polygon_contains_inside_points_and_rejects_outside_ones()
    {
        var t = Triangle();
        Assert.True(t.contains(new Vect2f(0.2f, -0.5f)));
        Assert.True(t.contains(new Vect2f(0.5f, 0.1f)));
        Assert.False(t.contains(new Vect2f(0, -2)));
        // Outside across the slanted edge from (0,1) to (1,0): 0.9 + 0.5 > 1.
        Assert.False(t.contains(new Vect2f(0.9f, 0.5f)));
        Assert.False(t.contains(new Vect2f(-0.1f, 0)));
    }

    [Fact]
    public void a_motion_into_a_polygon_stops_on_its_edge()
    {
        var square = new Polygon(new List<Vect2f> { new Vect2f(0, 0), new Vect2f(1, 0), new Vect2f(1, 1), new Vect2f(0, 1) });
        // Motion (0,2) from (0.5,-1) would end at (0.5,1) inside the square; the hit is where it
        // crosses the bottom edge, (0.5,0). A path at x = 2 never meets the square, so second is
        // null.
        var hit = square.intersection(new Vect2f(0.5f, -1), new Vect2f(0, 2));
        Assert.Equal(0.5f, hit.second.Value.x, 3);
        Assert.Equal(0f, hit.second.Value.y, 3);
        Assert.Null(square.intersection(new Vect2f(2, -1), new Vect2f(0, 2)).second);
    }

    [Fact]
    public void line_distance_is_signed_by_side_and_intersection_finds_the_crossing()
    {
        var l = new Line(new Vect2f(-1, 0), new Vect2f(1, 0));
        // Above this x-axis line is negative and below positive, and x = 200 still gives 0.75, so
        // the distance is to the infinite line, not the segment.
        Assert.Equal(-1f, l.signedDistance(new Vect2f(0.5f, 1)), 4);
        Assert.Equal(0.75f, l.signedDistance(new Vect2f(200, -0.75f)), 4);
        Assert.Equal(0.5f, l.signedDistance(new Vect2f(0.5f, -1), new Vect2f(0.5f, 0.5f)), 4);
        var p = l.intersection(new Vect2f(-10, -10), new Vect2f(10, 10));
        Assert.Equal(0f, p.x, 4);
        Assert.Equal(0f, p.y, 4);
    }
}

public class CollisionWorldTests
{
    const int SOLID = 1, WATER = 2;

    static Line2D.ColliderWorld World()
    {
        // Ten by ten cells of size 1 at the origin: column x = 5 is a solid wall and cell (2,3) is
        // water; the masks are separate bits, so a ray can ask for either.
        var w = new Line2D.ColliderWorld(Vector2.zero, 10, 10, 1f);
        for (int y = 0; y < 10; y++) w.SetCellCollision(new GridCoord(5, y), SOLID);
        w.SetCellCollision(new GridCoord(2, 3), WATER);
        return w;
    }

    [Fact]
    public void a_ray_hits_the_first_cell_of_its_mask()
    {
        var w = World();
        Assert.True(w.Raycast(new Vector2(0.5f, 3.5f), Vector2.right, SOLID, 9, out var hit, out var col));
        Assert.Equal(5f, hit.x, 3);
        Assert.True(w.Raycast(new Vector2(0.5f, 3.5f), Vector2.right, WATER, 9, out hit, out col));
        Assert.Equal(2f, hit.x, 3);
        Assert.False(w.Raycast(new Vector2(0.5f, 3.5f), Vector2.left, SOLID, 9, out hit, out col));
        w.SetCellCollision(new GridCoord(5, 3), 0);
        // With the wall cell in row 3 cleared, no solid cell lies within 3.5 units of the start.
        Assert.False(w.Raycast(new Vector2(0.5f, 3.5f), Vector2.right, SOLID, 3.5f, out hit, out col));
    }

    [Fact]
    public void a_box_slides_along_a_wall_it_runs_into()
    {
        var w = World();
        int handle = w.GetHandle();
        w.Add(new Line2D.Collider { handle = handle, ctype = Line2D.Collider.ColliderType.BOX, v1 = new Vector2(3.2f, 1.2f), v2 = new Vector2(3.8f, 1.8f), collision_mask = SOLID });
        // The box's right edge starts at 3.8 and stops at the wall face x = 5, so x moves 1.2 of
        // the 3 asked and cx reports the hit, while y moves the full 2.
        w.SlideMove(handle, new Vector2(3, 2), SOLID, out var moved, out var cx, out var cy);
        Assert.NotNull(cx);
        Assert.Null(cy);
        Assert.Equal(1.2f, moved.x, 1);
        Assert.Equal(2f, moved.y, 1);
        Assert.Equal(5f, w.Get(handle).v2.x, 1);
    }
}

public class GridTests
{
    [Fact]
    public void grid_rects_are_half_open_and_clamp_inclusively()
    {
        // Half-open: max (4,3) itself is outside, so the area is 3 × 2 = 6, yet Clamp returns max.
        // Rects sharing only the edge x = 4 have no intersection.
        var r = new GridRect(new GridCoord(1, 1), new GridCoord(4, 3));
        Assert.True(r.Contains(new GridCoord(1, 1)));
        Assert.False(r.Contains(new GridCoord(4, 2)));
        Assert.Equal(new GridCoord(4, 3), r.Clamp(new GridCoord(9, 9)));
        Assert.Equal(6, r.area);
        Assert.Null(r.Intersection(new GridRect(new GridCoord(4, 1), new GridCoord(6, 3))));
        Assert.Equal(new GridRect(new GridCoord(3, 2), new GridCoord(4, 3)).ToString(), r.Intersection(new GridRect(new GridCoord(3, 2), new GridCoord(8, 8))).Value.ToString());
        // Size (3,2) halves to (1,1) in integers, so min is (4,4) and max is min plus size.
        var c = GridRect.FromCenterAndSize(new GridCoord(5, 5), new GridCoord(3, 2));
        Assert.Equal(new GridCoord(4, 4), c.min);
        Assert.Equal(new GridCoord(7, 6), c.max);
    }

    [Fact]
    public void grid_fills_and_counts_within_its_bounds()
    {
        var g = new Grid<byte>(6, 4);
        // The rect is cut to (4,2)-(6,4), two columns by two rows, so 4 cells; a point, by
        // contrast, clamps to the last cell (5,3).
        g.Fill(g.ClampToBounds(new GridRect(new GridCoord(4, 2), new GridCoord(9, 9))), 7);
        Assert.Equal(4, g.CountCellsIf(g.rect, b => b == 7));
        Assert.Equal(GridRect.ZERO.ToString(), g.ClampToBounds(new GridRect(new GridCoord(7, 7), new GridCoord(9, 9))).ToString());
        Assert.Equal(new GridCoord(5, 3), g.ClampToBounds(new GridCoord(20, -1 + 10)));
        Assert.False(g.Contains(new GridCoord(6, 0)));
    }
}

public class UtilTests
{
    [Fact]
    public void string_hash_treats_null_as_empty_and_separates_words()
    {
        Assert.Equal(Util.HashString(""), Util.HashString(null));
        Assert.NotEqual(Util.HashString("sparkle"), Util.HashString("sparkles"));
        Assert.Equal(Util.HashString("sparkle"), Util.HashString("sparkle"));
    }

    [Fact]
    public void normalised_choose_maps_the_unit_range_onto_the_items_and_clamps()
    {
        var items = new[] { "a", "b", "c", "d" };
        // 0.3 × 4 = 1.2 picks index 1; values below 0 give the first item, and 1 gives the last
        // rather than one past it.
        Assert.Equal("a", Util.NormalisedChoose(items, -0.5f));
        Assert.Equal("b", Util.NormalisedChoose(items, 0.3f));
        Assert.Equal("d", Util.NormalisedChoose(items, 1f));
    }
}
