/*
 * Tests TXT World's movement, rooms, keys and locks, deaths, blocking, pushing and map queries by
 * adding a Conductor to a new GameObject with TXTWorld as its start state, without loading a
 * scene. start() resets the engine, deletes the PermaState save file, clears the key and word
 * collections, and returns the top state after one frame. Every run shares one temporary folder,
 * so deleting the save file is what keeps earlier progress out. Tests either press keys and let
 * frames pass, or call canMove, moveBy and pushable directly on entities added to a room.
 */
using System;
using System.IO;
using System.Linq;
using TXTWorld;
using UnityEngine;
using Xunit;

// TXT World run by its Conductor on the shipped map (src/TXTWorld/Resources/TXTWorld/world.bytes): the player
// starts at (10,11) in the gift shop (room 0,0), with the blue key at (10,5), the blue lock in the north door
// (29,0) and a crate at (16,8).
[Collection("engine")]
public class TXTWorldTests
{
    static Conductor conductor;
    static TXTWorld.TXTWorld start()
    {
        Engine.Reset();
        // The folder name is fixed, so the save file in it is deleted on the next line instead of
        // getting a fresh folder.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "txtworld-tests");
        Directory.CreateDirectory(Application.persistentDataPath);
        File.Delete(PermaState.path());
        PermaState.found_keys.Clear();
        PermaState.word_as.Clear();
        PermaState.word_bs.Clear();
        PermaState.words_owned.Clear();
        PermaState.found_time_mushyn = false;
        AppDomain.CurrentDomain.Load(typeof(Conductor).Assembly.GetName());
        Engine.Init();
        UnityEngine.Random.InitState(1);
        conductor = new GameObject("Conductor").AddComponent<Conductor>();
        conductor.start_state = "TXTWorld.TXTWorld";
        // One frame is enough for the conductor to push its start state.
        Engine.Frame();
        return (TXTWorld.TXTWorld)conductor.top();
    }

    static Player player(TXTWorld.TXTWorld txt)
    {
        // The player is looked up in the room at the current room coordinates in the rooms grid.
        return txt.rooms[txt.current_room.x, txt.current_room.y].findEntity<Player>();
    }

    static void press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Frames(2);
        Input.SetKey(key, false);
        Engine.Frames(8);
    }

    static string row(TXTWorld.TXTWorld txt, int y, int x0 = 0, int x1 = 80)
    {
        var s = "";
        // Reads layer 0 from x0 up to but not including x1; for example, row(txt, 7, 59) reads
        // columns 59 to 79.
        for (int x = x0; x < x1; x++) s += (char)txt.text.shown[x, y, 0];
        return s;
    }

    [Fact]
    public void a_step_moves_the_player_and_a_wall_stops_it()
    {
        var txt = start();
        // TXT World starts paused.
        Assert.Equal(1, txt.pause_state);
        press(KeyCode.RightArrow); // the first key ends the pause and steps
        Assert.Equal(0, txt.pause_state);
        Assert.Equal(new Vect2i(11, 11), player(txt).location);
        // Glyph 2, the player, is drawn at the cell it has stepped into.
        Assert.Equal('\u0002', (char)txt.text.shown[11, 11, 0]);

        // At (1, 1), both the left and upper neighbours are walls.
        player(txt).location = new Vect2i(1, 1);
        press(KeyCode.LeftArrow);
        press(KeyCode.UpArrow);
        Assert.Equal(new Vect2i(1, 1), player(txt).location);
    }

    [Fact]
    public void walking_off_the_edge_enters_the_next_room()
    {
        var txt = start();
        player(txt).location = new Vect2i(57, 11);
        // start_of_room is moved along with the location, since a death puts the player back at
        // start_of_room.
        player(txt).start_of_room = player(txt).location;
        // From x 57, the first step reaches 58 and the second leaves the east side, entering the
        // next room at x 0.
        press(KeyCode.RightArrow);
        press(KeyCode.RightArrow);
        Assert.Equal(new Vect2i(1, 0), txt.current_room);
        Assert.Same(txt.gorilla_grove, player(txt).room);
        Assert.Equal(new Vect2i(0, 11), player(txt).location);
        Assert.Contains(new Vect2i(1, 0), txt.rooms_seen);
    }

    [Fact]
    public void a_key_opens_its_lock_and_the_hud_and_status_line_show_it()
    {
        var txt = start();
        // Seven Ups walk the player up from row 11 through the blue key's cell at (10, 5).
        for (int i = 0; i < 7; i++) press(KeyCode.UpArrow);
        Assert.True(player(txt).keys[9]);
        Assert.Equal("You found the blue key!", txt.message);
        Assert.Contains("You found the blue key!", row(txt, 23));
        Assert.Contains("Keys: \u000C", row(txt, 7, 59));
        // Layer 1 of the HUD key cell holds 9, the same index as the blue key in keys.
        Assert.Equal(9, txt.text.shown[71, 7, 1]);

        var room = player(txt).room;
        Assert.NotNull(room.entityAt<Lock>(new Vect2i(29, 0)));
        player(txt).location = new Vect2i(29, 1);
        // With the key held, stepping into the lock removes it and moves the player into the
        // doorway.
        press(KeyCode.UpArrow);
        Assert.Null(room.entityAt<Lock>(new Vect2i(29, 0)));
        Assert.Equal(new Vect2i(29, 0), player(txt).location);
    }

    [Fact]
    public void an_enemys_touch_kills_and_the_room_resets()
    {
        var txt = start();
        var room = player(txt).room;
        var crate = room.entityAt<Crate>(new Vect2i(16, 8));
        crate.location = new Vect2i(20, 8); // as if pushed
        press(KeyCode.RightArrow);
        // The gorilla is placed on the player's row at x 15, so it reaches the player within the
        // sixty frames.
        room.addEntity(new Gorilla(new Vect2i(15, 11), room, 5, 8, 0, false)); // it charges along the row
        Engine.Frames(60);
        Assert.Equal(new Vect2i(10, 11), player(txt).location); // back where it came in
        Assert.Equal(1, txt.pause_state);
        // The reset after the death puts the crate back where the map placed it.
        Assert.Equal(new Vect2i(16, 8), crate.location);
    }

    [Fact]
    public void blocking_follows_blocks_and_blocked_by()
    {
        var txt = start();
        var room = player(txt).room;
        var p = player(txt);
        p.location = new Vect2i(30, 15);
        var gem = new Gem(new Vect2i(31, 15), room, 4, 11, 0);
        var toggler = new Toggler(new Vect2i(29, 15), room, 173, 1, 0);
        var blocker = new EnemyBlocker(new Vect2i(30, 16), room, 8, 0, 0);
        var crate = new Crate(new Vect2i(32, 15), room, 254, 6, 0);
        foreach (var e in new TXTEntity[] { gem, toggler, blocker, crate }) room.addEntity(e);
        // The added entities only take part in the queries below once addRemoveEntities has
        // applied them.
        room.addRemoveEntities();

        Assert.False(p.canMove(new Vect2i(1, 0), false));  // the gem blocks, and the player is blocked by all
        Assert.True(p.canMove(new Vect2i(-1, 0), false));  // the toggler does not block
        Assert.True(p.canMove(new Vect2i(0, 1), false));   // the enemy-only wall lets the player by
        Assert.True(crate.canMove(new Vect2i(-1, 0), false) == false); // a crate is blocked by the gem
        var lion = new Lion(new Vect2i(30, 17), room, 234, 12, 0);
        // The lion's move up would enter the enemy-only wall at (30, 16).
        Assert.False(lion.canMove(new Vect2i(0, -1), false));
        gem.remove = true;
        Assert.True(p.canMove(new Vect2i(1, 0), false));   // a thing on its way out blocks nothing
    }

    [Fact]
    public void touching_calls_both_sides_once_and_pushing_moves_a_chain()
    {
        var txt = start();
        var room = player(txt).room;
        var p = player(txt);
        p.location = new Vect2i(30, 15);
        var a = new Crate(new Vect2i(31, 15), room, 254, 6, 0);
        var b = new Crate(new Vect2i(32, 15), room, 48, 7, 0);
        room.addEntity(a);
        room.addEntity(b);
        room.addRemoveEntities();

        // With pushing on, the player's step moves both crates one cell each.
        p.moveBy(new Vect2i(1, 0), true);
        Assert.Equal(new Vect2i(31, 15), p.location);
        Assert.Equal(new Vect2i(32, 15), a.location);
        Assert.Equal(new Vect2i(33, 15), b.location);

        b.location = new Vect2i(57, 15); // against the east wall: the chain cannot give way
        a.location = new Vect2i(56, 15);
        p.location = new Vect2i(55, 15);
        // Crate b is at x 57 against the wall, so crate a cannot be pushed and the player stays
        // put.
        Assert.False(a.pushable(new Vect2i(1, 0)));
        p.moveBy(new Vect2i(1, 0), true);
        Assert.Equal(new Vect2i(55, 15), p.location);

        var slider = new TwoWay(new Vect2i(40, 4), room, 18, 15, 0, 0);
        room.addEntity(slider);
        room.addRemoveEntities();
        // This TwoWay can be pushed along the vertical axis but not the horizontal one.
        Assert.False(slider.pushable(new Vect2i(1, 0)));
        Assert.True(slider.pushable(new Vect2i(0, 1)));

        var key = new Key(new Vect2i(10, 4), room, 12, 4, 0);
        room.addEntity(key);
        room.addRemoveEntities();
        p.location = new Vect2i(10, 3);
        // Stepping onto the key collects key 4, marks the key for removal and sets its debounce so
        // the touch is not repeated.
        p.moveBy(new Vect2i(0, 1));
        Assert.True(p.keys[4]);
        Assert.True(key.remove);
        Assert.True(key.touch_debounce);
    }

    [Fact]
    public void room_solid_and_water_queries()
    {
        var txt = start();
        var shop = txt.gift_shop;
        Assert.True(shop.solidAt(new Vect2i(0, 0), false));          // wall
        Assert.False(shop.solidAt(new Vect2i(5, 5), false));         // floor
        Assert.True(shop.solidAt(new Vect2i(-1, 11), false));        // off the room
        Assert.False(shop.solidAt(new Vect2i(-1, 11), true));        // ... unless the neighbour's cell is open
        Assert.True(shop.solidAt(new Vect2i(-1, 5), true));
        shop.definition[5, 5, 0] = 177;
        Assert.False(shop.solidAt(new Vect2i(5, 5), false));         // ▒ is floor

        var grove = txt.gorilla_grove;
        Assert.True(grove.isWater(new Vect2i(20, 18)));
        Assert.True(grove.solidAt(new Vect2i(20, 18), false));
        // With the third argument false, water no longer counts as solid.
        Assert.False(grove.solidAt(new Vect2i(20, 18), false, false));
        // A cell off the room is not water.
        Assert.False(grove.isWater(new Vect2i(-1, 18)));

        var dungeon = txt.dungeon_sw;                                  // turn-based: ░ is floor, space is water
        Assert.True(dungeon.turn_based);
        Assert.False(dungeon.solidAt(new Vect2i(5, 5), false));
        dungeon.definition[5, 5, 0] = 32;
        Assert.True(dungeon.isWater(new Vect2i(5, 5)));
        Assert.True(dungeon.solidAt(new Vect2i(5, 5), false));

        // From (1, 1), the diagonal cell (2, 2) is 2 steps away, so moves are four-directional;
        // the water cell gets -1 because it cannot be reached.
        var dist = grove.buildDistanceField(new Vect2i(1, 1));
        Assert.Equal(0, dist[1, 1]);
        Assert.Equal(2, dist[2, 2]);
        Assert.Equal(-1, dist[20, 18]);
    }
}
