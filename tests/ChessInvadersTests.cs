/*
 * Checks ChessInvaders pieces against the game's static board: the pieces list, the danger_spaces
 * set and the art dictionary that a piece reads its sprite from when it is built. Each test calls
 * Engine.Reset, registers sprites with Art before constructing pieces, then lays out the board
 * with NewBoard so move lists depend only on the pieces given. Capture and PopMsg are stepped one
 * tick at a time and read back through a SpritePool, where the centre of a sprite's drawn vertices
 * shows where it was placed.
 */
using System.Collections.Generic;
using System.Linq;
using ChessInvaders;
using UnityEngine;
using Xunit;

// The ChessInvaders pieces (King, Secret, Capture, PopMsg) on the board statics; the game state itself is not written.
[Collection("engine")]
public class ChessInvadersTests
{
    // an unmoved piece standing in a corner, as the missing game's rook would
    class Rook : Piece
    {
        /// <summary>
        /// Bare piece used as the castling partner and as a blocker; setSprite does nothing, so no
        /// art key has to be registered for it, and canReinforce always refuses.
        /// </summary>
        public Rook(Vect2i loc, bool isComputer) : base("Rook", loc, isComputer, false) { }
        public override void setSprite() { }
        public override bool canReinforce(Vect2i dest) { return false; }
    }

    /// <summary>
    /// Stores the sprite in the shared art dictionary under key, so it must run before the piece
    /// that reads that key is built; returning it lets Assert.Same check which sprite the piece
    /// took.
    /// </summary>
    static Sprite Art(string key)
    {
        var s = (Sprite)Resources.Placeholder(typeof(Sprite), key);
        ChessInvaders.ChessInvaders.art[key] = s;
        return s;
    }

    /// <summary>
    /// The board lists are statics shared by every test, so they are replaced outright; a danger
    /// square left from an earlier test would otherwise strip moves.
    /// </summary>
    static void NewBoard(params Piece[] pieces)
    {
        ChessInvaders.ChessInvaders.pieces.Clear();
        ChessInvaders.ChessInvaders.pieces.AddRange(pieces);
        ChessInvaders.ChessInvaders.danger_spaces.Clear();
    }

    static HashSet<Vect2i> Squares(params int[] xy)
    {
        var set = new HashSet<Vect2i>();
        for (int i = 0; i < xy.Length; i += 2) set.Add(new Vect2i(xy[i], xy[i + 1]));
        return set;
    }

    /// <summary>
    /// Averages the vertices the pool holds for s, so one quad's four corners give its centre; with
    /// nothing drawn the list is empty and Average throws.
    /// </summary>
    static Vector3 Centre(SpritePool sp, Sprite s)
    {
        var v = sp.addTexture(s).vertices;
        return new Vector3(v.Average(p => p.x), v.Average(p => p.y));
    }

    [Fact]
    public void King_steps_one_square_castles_and_never_moves_into_danger()
    {
        Engine.Reset();
        Art("pieces/bk"); var spawn = Art("pieces/spawns/bk0");
        var king = new King(new Vect2i(3, 7), false);
        Assert.Same(spawn, king.sprite);
        var left = new Rook(new Vect2i(0, 7), false);
        var right = new Rook(new Vect2i(7, 7), false);
        var own = new Rook(new Vect2i(4, 6), false);
        var enemy = new Rook(new Vect2i(3, 6), true);
        NewBoard(king, left, right, own, enemy);
        ChessInvaders.ChessInvaders.danger_spaces.Add(new Vect2i(2, 6));

        // King on (3,7): (3,6) takes the enemy, (2,7) and (4,7) are single steps, (1,7) and (5,7)
        // castle; (4,6) holds its own piece and (2,6) is in danger. With true only the capture on
        // (3,6) remains.
        Assert.Equal(Squares(3, 6, 2, 7, 4, 7, 1, 7, 5, 7), king.findAvailableMoves().ToHashSet());
        Assert.Equal(new[] { new Vect2i(3, 6) }, king.findAvailableMoves(true));

        // a square the king must cross under attack, or a rook that moved, forbids castling on that side
        ChessInvaders.ChessInvaders.danger_spaces.Add(new Vect2i(4, 7));
        // With (4,7) in danger the king would cross an attacked square, so castling right is
        // refused.
        Assert.False(king.canMoveTo(new Vect2i(5, 7)));
        left.moved = true;
        Assert.False(king.canMoveTo(new Vect2i(1, 7)));
        left.moved = false;

        // castling: the rook jumps over to the king's other side, in the same time
        king.anim_time = 0.25f;
        king.moveTo(new Vect2i(1, 7));
        Assert.Equal(new Vect2i(1, 7), king.location);
        Assert.Equal(new Vect2i(2, 7), left.location);
        Assert.True(left.moved && left.castling_rook);
        Assert.Equal(new Vect2i(0, 7), left.anim_start);
        Assert.Equal(0.25f, left.anim_time);
        Assert.True(king.moved);
    }

    [Fact]
    public void Secret_jumps_exactly_two_squares_onto_empty_ones()
    {
        Engine.Reset();
        var frog = Art("pieces/bfrogHD");
        var secret = new Secret(new Vect2i(0, 0), false);
        Assert.Same(frog, secret.sprite);
        NewBoard(secret, new Rook(new Vect2i(2, 2), true), new Rook(new Vect2i(1, 1), true));

        // From (0,0) only squares exactly two away count: (2,0), (0,2), (2,1), (1,2); (2,2) is
        // occupied, and the piece on (1,1) does not block the jump.
        Assert.Equal(Squares(2, 0, 2, 1, 0, 2, 1, 2), secret.findAvailableMoves().ToHashSet());
        Assert.Empty(secret.findAvailableMoves(true));
        Assert.False(secret.canReinforce(new Vect2i(2, 2)));
    }

    [Fact]
    public void Capture_plays_its_seven_frames_and_the_frog_hops_off()
    {
        Engine.Reset();
        var frames = Enumerable.Range(0, 7).Select(i => Art("pieces/deaths/wq" + i)).ToArray();
        var sp = new SpritePool(new GameObject(), 0);
        var capture = new Capture(new Vect2i(2, 3), "wq", true, 2);
        var shown = new List<int>();
        int ticks = 0;
        while (!capture.remove)
        {
            sp.clear();
            capture.draw(sp);
            // FindIndex gives the frame drawn as exactly one quad; the Distinct check against 0..6
            // means some frame shows on every tick, the waiting ones included.
            shown.Add(System.Array.FindIndex(frames, f => sp.addTexture(f).vertices.Count == 4));
            capture.tick();
            ticks++;
        }
        Assert.Equal(2 + 1 + 6 * 4, ticks);                     // 2 ticks' wait, then a frame every 4 ticks
        Assert.Equal(Enumerable.Range(0, 7), shown.Distinct());
        var at = ChessInvaders.ChessInvaders.toGridPos(2, 3);
        Assert.Equal(at.x, Centre(sp, frames[6]).x, 3);

        var frog = Art("pieces/wfrogHD"); var flipped = Art("pieces/wfrogHDinv");
        // Upright frog on the first draw, then the inverted sprite, rising 28 units above the
        // square by the eighth tick and back to zero at the sixteenth.
        var hop = new Capture(new Vect2i(2, 3), "wfrogHD", true, 1);
        sp.clear(); hop.draw(sp);
        Assert.Equal(at.y, Centre(sp, frog).y, 3);
        var heights = new List<float>();
        for (int i = 0; i < 16; i++)
        {
            hop.tick();
            sp.clear(); hop.draw(sp);
            heights.Add(Centre(sp, flipped).y - at.y);
        }
        Assert.Equal(0, heights[0], 3);
        Assert.Equal(28, heights[7], 3);                        // the top of the hop
        Assert.Equal(0, heights[15], 3);
    }

    [Fact]
    public void PopMsg_waits_then_floats_up_twenty_pixels_in_its_lifespan()
    {
        Engine.Reset();
        var s = Art("pop");
        var sp = new SpritePool(new GameObject(), 0);
        // For ten ticks nothing is drawn and pos stays at 50; the next sixty ticks raise it by 20
        // to 70 with how_far at 1.
        var msg = new PopMsg(new Vect2f(10, 50), s, 10);
        for (int i = 0; i < 10; i++) { msg.draw(sp); msg.tick(); }
        Assert.Empty(sp.addTexture(s).vertices);
        Assert.Equal(50, msg.pos.y, 3);
        for (int i = 0; i < 60; i++) msg.tick();
        Assert.Equal(70, msg.pos.y, 3);
        Assert.Equal(1, msg.how_far, 3);
        msg.draw(sp);
        Assert.Equal(70, Centre(sp, s).y, 3);
    }
}
