/*
 * Holds one screen of a tile-based world: a 59×22 grid of character, foreground and background
 * bytes, plus two extra per-cell layers used for a purple reveal mask and explosion heat. The
 * constructor reads the static tiles from a flat byte buffer, and spawnObjects reads a second
 * buffer whose codes vivifyEntities turns into entities. Entities never enter or leave the live
 * list directly: addEntity queues them and flagged ones are dropped, both only inside
 * addRemoveEntities, which tick calls between phases so no loop over the list is disturbed. tick
 * runs timers, heat diffusion, entity updates and any player move queued by switchRooms, and
 * renderTo draws tiles, entities and overlay effects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TXTWorld;
using States;
using Pathfinding.Poly2Tri;

namespace TXTWorld {
    /// <summary>
    /// One room of the world grid; TXTWorld keeps rooms in a two-dimensional array indexed by room
    /// position, and entities hold a reference back to the room they are in.
    /// </summary>
    public class Room {
        /// <summary>
        /// Fixed grid size shared by every per-cell array here (definition, entity_placement,
        /// light_map) and by all the bounds checks.
        /// </summary>
        public const int width = 59;
        public const int height = 22;

        /// <summary>
        /// This room's cell in the world grid; vivifyEntities pairs it with a tile position for
        /// compass destinations, and tick adds it to rooms_seen when the player enters.
        /// </summary>
        public Vect2i position_in_world;
        public Vect2i jail_pos;
        public bool warren_robinett;

        /// <summary>
        /// entities is the live list that ticking, rendering and lookups read; to_add is the queue
        /// that addEntity fills and addRemoveEntities empties into entities.
        /// </summary>
        public List<TXTEntity> entities = new List<TXTEntity>(),
                               to_add = new List<TXTEntity>();
        /// <summary>
        /// Read by renderTo: a dark room, like global dark or stealth mode, hides every cell that
        /// no light reaches.
        /// </summary>
        public bool dark;
        public bool gravity;
        /// <summary>
        /// Turn-based rooms change the tile rules: isWater treats space as water and solidAt allows
        /// walking only on three specific tiles.
        /// </summary>
        public bool turn_based;
        public bool poop_bucket;
        /// <summary>
        /// When set, updateBlimp moves a block of tiles copied from the utility room sideways each
        /// tick.
        /// </summary>
        public bool blimp;

        /// <summary>
        /// Each flag pairs with a global mode in TXTWorld: tick switches the mode off when the
        /// player leaves a room with the flag and on when the player enters one, so the mode lasts
        /// only while the player is inside.
        /// </summary>
        public bool gauntlet_gravity, gauntlet_snake, gauntlet_bombs, gauntlet_stealth, gauntlet_inverse, gauntlet_icy, gauntlet_autosword;

        public bool turn_based_tick;

        /// <summary>
        /// Text scrolled through a 13-cell window on row 9 by renderTo while key_gen is set.
        /// </summary>
        const string keygen_text = "THE.WAYFARERS.INN..OVER.A.GIG.OF.SCENE.FILES..SYSOP.NOMADIX..REMOTE.SYSOP.QUILLON..MUSIC.BY.ZORB..RUNNING.UNDER.A.HEAVILY.MODIFIED.WWIV";
        /// <summary>
        /// keygen_offset is the text index shown in the window's leftmost cell. At -14 the window
        /// covers indices -14 to -2, so it shows only dots, and the first character appears in the
        /// rightmost cell when the offset reaches -12. tick advances it once every 5 ticks
        /// (keygen_timeout) and sends it back to -12 after it passes the end of the text.
        /// </summary>
        int keygen_offset = -14,
            keygen_timeout;

        /// <summary>
        /// The owning world; room lookups, global modes, the shared time counter and the special
        /// rooms used by tick and renderTo all come from it.
        /// </summary>
        public TXTWorld txt;

        /// <summary>
        /// Per-cell layers: 0 character code, 1 foreground colour, 2 background colour, 3 purple
        /// mask (1 means still covered), 4 explosion heat from 0 to 255.
        /// </summary>
        public byte[,,] definition;

        /// <summary>
        /// Raw char/fg/bg codes from the spawn buffer, kept after spawning so resetRoom can
        /// re-create shrubs from their original cells.
        /// </summary>
        public byte[,,] entity_placement;

        /// <summary>
        /// Written only by renderTo in dark rooms: true where the cell is lit. In rooms that are
        /// not dark it keeps whatever values it last had.
        /// </summary>
        public bool[,] light_map;

        /// <summary>
        /// Set only while a single entity's tick runs, and null otherwise; solidAt uses it to let
        /// just the player use the time machine corridor.
        /// </summary>
        public TXTEntity moving_entity;

        /// <summary>
        /// Room change queued by switchRooms and carried out near the end of tick. A null new
        /// location means the destination is worked out from the edge the player stepped past.
        /// </summary>
        public Player live_switcher;
        public Vect2i? live_switcher_new_room, live_switcher_new_location;

        /// <summary>
        /// Frames left of the purple reveal: resetRoom sets it to 30, tick clears random mask cells
        /// as it counts down, and renderTo paints the cells still masked.
        /// </summary>
        public int purple_amount = 0;
        /// <summary>
        /// One-shot flag set by an iris transition; the next resetRoom clears it instead of
        /// starting the purple reveal.
        /// </summary>
        public bool skip_purpler = false;

        public bool key_gen;

        /// <summary>
        /// current_time_in_room is reset to 0 when the player leaves this room; total_time_in_room
        /// keeps counting across visits; blimp_time is advanced only by updateBlimp.
        /// </summary>
        public int current_time_in_room,
                   total_time_in_room,
                   blimp_time;

        /// <summary>
        /// Reads height rows of width cells with 3 bytes per cell, moving offset forward by pitch
        /// after each row. For example, with offset 1000 and pitch 300, cell (2,1) is read from
        /// bytes 1306 to 1308.
        /// </summary>
        public Room(byte[] world, byte[] world_overlay, int offset, int pitch, TXTWorld txt, Vect2i position) {
            this.txt = txt;
            position_in_world = position;

            // Build up the static graphics
            definition = new byte[width,height,5];
            light_map = new bool[width,height];

            for (int y=0; y<height; y++) {
                for (int x=0; x<width; x++) {
                    // The check only traces the coordinates; the reads below run either way.
                    if (offset+x*3+2 >= world.Length) {
                        Tools.trace("Reading past end of world: ", x, y);
                    }
                    // An overlay cell replaces the base cell only when its character byte is
                    // nonzero, and all three bytes come from the same source so a character is
                    // never mixed with the other buffer's colours.
                    if (world_overlay == null || world_overlay[offset+x*3] == 0) {
                        definition[x,y,0] = world[offset+x*3];
                        definition[x,y,1] = world[offset+x*3+1];
                        definition[x,y,2] = world[offset+x*3+2];
                    }
                    else {
                        definition[x,y,0] = world_overlay[offset+x*3];
                        definition[x,y,1] = world_overlay[offset+x*3+1];
                        definition[x,y,2] = world_overlay[offset+x*3+2];
                    }
                    // Fix all the sketchy color codings
                    if (definition[x,y,0] == 0) {
                        definition[x,y,0] = 32;
                    }
                    if (definition[x,y,1] == 16) {
                        definition[x,y,1] = 0;
                    }
                    if (definition[x,y,2] == 16) {
                        definition[x,y,2] = 0;
                    }
                }
                // Rows are pitch bytes apart rather than width*3, so one buffer row can hold more
                // than this room's 59 cells.
                offset += pitch;
            }
        }

        /// <summary>
        /// Fills entity_placement from a buffer with the same layout and the same overlay rule as
        /// the constructor, but without normalising the codes, because vivifyEntities and resetRoom
        /// compare the raw values.
        /// </summary>
        public void spawnObjects(byte[] world, byte[] world_overlay, int offset, int pitch) {
            // spawn the entities
            entity_placement = new byte[width,height,3];
            for (int y=0; y<height; y++) {
                for (int x=0; x<width; x++) {
                    if (world_overlay == null || world_overlay[offset+x*3] == 0) {
                        entity_placement[x,y,0] = world[offset+x*3];
                        entity_placement[x,y,1] = world[offset+x*3+1];
                        entity_placement[x,y,2] = world[offset+x*3+2];
                    }
                    else {
                        entity_placement[x,y,0] = world_overlay[offset+x*3];
                        entity_placement[x,y,1] = world_overlay[offset+x*3+1];
                        entity_placement[x,y,2] = world_overlay[offset+x*3+2];
                    }
                }
                offset += pitch;
            }
            // vivifyEntities only queues entities, so the flush below must run before the loop;
            // otherwise entities would still be empty and nothing would be initialised.
            vivifyEntities();
            addRemoveEntities();

            // Every entity is initialised only after all of them are in the list, so an
            // initializer that looks up other entities in the room can find them.
            for (int i=0; i<entities.Count; i++) {
                entities[i].initialize();
            }
        }

        /// <summary>
        /// Zeroes the heat layer, which stops any explosion diffusion and drawing in this room.
        /// </summary>
        public void clearExplosion() {
            for (int x=0; x<width; x++) {
                for (int y=0; y<height; y++) {
                    definition[x,y,4] = 0;
                }
            }
        }

        /// <summary>
        /// Run when the player enters the room. It resets the ghost and every entity, advances the
        /// blimp one step, re-creates the shrubs, raises the purple mask over every cell and starts
        /// the 30-frame reveal.
        /// </summary>
        public void resetRoom() {
            if (txt.ghost != null) {
                txt.ghost.reset();
            }

            foreach (TXTEntity ent in entities) {
                ent.reset();
            }

            updateBlimp();

            // Shrubs whose foreground is not 7 are flagged for removal and then respawned from
            // entity_placement below, so they return to their original cells. Shrubs with
            // foreground 7 are neither removed nor re-created. In snake mode none of this happens.
            if (!txt.snake_mode) {
                foreach (Shrub shrub in this.findEntities<Shrub>()) {
                    if (shrub.fgc != 7) {
                        shrub.remove = true;
                    }
                }
            }

            for (int x=0; x<width; x++) {
                for (int y=0; y<height; y++) {
                    if (entity_placement[x,y,0] == 6 &&
                        entity_placement[x,y,1] != 7 &&
                        !txt.snake_mode) {
                        addEntity(new Shrub(new Vect2i(x,y), this, 6, entity_placement[x,y,1], entity_placement[x,y,2]));
                    }
                    // Sets the purple mask on every cell; tick then clears it bit by bit while
                    // purple_amount counts down.
                    definition[x,y,3] = 1;
                }
            }
            // Applies the removals flagged above and adds the new shrubs in one flush.
            addRemoveEntities();

            if (skip_purpler) {
                skip_purpler = false;
            }
            else {
                purple_amount = 30;
            }
        }

        /// <summary>
        /// Marks a cell solid by tile through solidAt (every cell passed is in range, so no_edges
        /// does not matter). When solid_objects is set, an open cell also becomes solid if any
        /// entity at it, including a bridge through its offsets, is neither ignore nor a
        /// SoapstoneMessage.
        /// </summary>
        public bool[,] buildSolidField(bool solid_objects, TXTEntity ignore=null) {
            bool[,] solids = new bool[width,height];
            for (int x=0; x<width; x++) {
                for (int y=0; y<height; y++) {
                    Vect2i pos = new Vect2i(x,y);
                    solids[x,y] = solidAt(pos, false);
                    if (!solids[x,y] && solid_objects) {
                        foreach (TXTEntity blocker in entitiesAt(pos)) {
                            if (!object.ReferenceEquals(blocker, ignore) &&
                                !(blocker is SoapstoneMessage)) {
                                solids[x,y] = true;
                                break;
                            }
                        }
                    }
                }
            }
            return solids;
        }
        /// <summary>
        /// Convenience overload for a single target; it wraps the target in a one-element list.
        /// </summary>
        public int[,] buildDistanceField(Vect2i target, bool[,] solids=null) {
            var targets = new List<Vect2i>();
            targets.Add(target);
            return buildDistanceField(targets, solids);
        }
        /// <summary>
        /// Returns a grid where -1 means unreached and other values count steps from the nearest
        /// target found by the sweep. Solid and unreachable cells stay -1. Without a solids grid,
        /// it uses tile solidity only, so entities do not block.
        /// </summary>
        public int[,] buildDistanceField(List<Vect2i> targets, bool[,] solids=null) {
            var distance = new int[width,height];

            if (solids == null) {
                solids = buildSolidField(false);
            }

            for (int x=0; x<width; x++) {
                for (int y=0; y<height; y++) {
                    distance[x,y] = -1;
                }
            }

            // Targets outside the grid are ignored. A target on a solid cell still gets 0 and
            // seeds its open neighbours, because only the cell being filled is checked for
            // solidity.
            foreach (Vect2i target in targets) {
                if (target.x >= 0 &&
                        target.x < width &&
                        target.y >= 0 &&
                        target.y < height) {
                    distance[target.x, target.y] = 0;
                }
            }
            bool updated;
            // Repeated full sweeps: an open cell still at -1 takes one more than the first reached
            // neighbour it finds in NSEW order, and the sweeps stop once a pass changes nothing.
            // For example, with a target at (5,5) in an open row, (6,5) becomes 1 and (7,5)
            // becomes 2. Each pass fills at least one cell or ends the loop, so it always
            // terminates.
            do {
                updated = false;
                for (int x=0; x<width; x++) {
                    for (int y=0; y<height; y++) {
                        Vect2i pos = new Vect2i(x,y);
                        if (solids[x,y]) {
                            continue;
                        }
                        for (int i=0; i<TXTEntity.NSEW.Length; i++) {
                            Vect2i neighbor = pos + TXTEntity.NSEW[i];
                            if (neighbor.x < 0 || neighbor.x >= width ||
                                neighbor.y < 0 || neighbor.y >= height) {
                                continue;
                            }
                            if (distance[neighbor.x, neighbor.y] == -1) {
                                continue;
                            }
                            // Only cells still at -1 are written, so once a cell has a value,
                            // later sweeps do not change it.
                            if (distance[pos.x, pos.y] == -1) {
                                distance[pos.x, pos.y] = distance[neighbor.x, neighbor.y] + 1;
                                updated = true;
                            }
                        }
                    }
                }
            } while (updated);
            return distance;
        }

        /// <summary>
        /// Water depends on the room mode: space in turn-based rooms, character 247 otherwise.
        /// Out-of-range positions are never water.
        /// </summary>
        public bool isWater(Vect2i where) {
            // Are we out of bounds, obviously it's not water!
            if (where.x < 0 || where.y < 0 || where.x >= width || where.y >= height) {
                return false;
            }

            if (turn_based) {
                return this.definition[where.x, where.y, 0] == 32; // Space
            }
            else {
                return this.definition[where.x, where.y, 0] == 247;  // ≈
            }
        }

        /// <summary>
        /// Maps a position just past an edge onto the opposite edge of the neighbouring room,
        /// wrapping around the world grid. The neighbour is taken from txt.current_room, not this
        /// room's position_in_world. Only one axis moves: the y tests run last, so they decide the
        /// direction when both axes are out of range. For example, (59,4) from room (3,3) in a
        /// world 4 rooms wide gives position (0,4) in room (0,3).
        /// </summary>
        public void findAdjustedPosition(Vect2i where, out Vect2i new_room, out Vect2i new_pos) {
            Vect2i direction = new Vect2i(0, 0);
            if (where.x < 0) { direction = new Vect2i(-1, 0); }
            if (where.x >= width) { direction = new Vect2i(1, 0); }
            if (where.y < 0) { direction = new Vect2i(0, -1); }
            if (where.y >= height) { direction = new Vect2i(0, 1); }

            new_pos = where;
            if (direction.x < 0) { new_pos.x = width-1; }
            if (direction.x > 0) { new_pos.x = 0; }
            if (direction.y < 0) { new_pos.y = height-1; }
            if (direction.y > 0) { new_pos.y = 0; }

            new_room = txt.current_room + direction;
            if (new_room.x < 0) { new_room.x = txt.rooms_wide-1; }
            if (new_room.y < 0) { new_room.y = txt.rooms_high-1; }
            if (new_room.x >= txt.rooms_wide) { new_room.x = 0; }
            if (new_room.y >= txt.rooms_high) { new_room.y = 0; }
        }

        /// <summary>
        /// Returns true for blocked cells. no_edges makes off-grid positions look into the
        /// neighbouring room instead of counting as walls, and is_offset then reports them as open.
        /// solid_water=false makes water passable.
        /// </summary>
        public bool solidAt(Vect2i where, bool no_edges, bool solid_water=true, bool is_offset=false) {
            // Time machine corridor, only while the player itself is moving: row 17 stays open out
            // to x 78, and from x 79 it continues into the room to the right. Rows 16 and 18 past
            // the grid are walls, except at x 59, which falls through to the normal edge handling.
            if (this.moving_entity is Player && txt.timeMachineActive() && where.x >= width) {
                if (where.y == 17) {
                    if (where.x < 79) {
                        return false;
                    }
                    Vect2i new_pos, new_room;
                    findAdjustedPosition(where, out new_room, out new_pos);
                    // The recursive call leaves is_offset at its default of false, and the other
                    // room's own moving_entity applies there.
                    return txt.rooms[new_room.x, new_room.y].solidAt(new_pos, no_edges, solid_water);
                }
                // For the blank spaces on the left and right of where the machine is.
                if (where.y == 16 || where.y == 18) {
                    if (where.x != width) {
                        return true;
                    }
                }
            }

            // Off-grid positions are walls unless no_edges is set.
            if (where.x < 0 || where.y < 0 || where.x >= width || where.y >= height) {
                if (no_edges) {
                    if (is_offset) {
                        return false;
                    }
                    Vect2i new_pos, new_room;
                    findAdjustedPosition(where, out new_room, out new_pos);
                    return txt.rooms[new_room.x, new_room.y].solidAt(new_pos, no_edges, solid_water);
                }
                return true;
            }

            if (!solid_water && isWater(where)) {
                return false;
            }
            // tileAt is only reached with in-range positions here, so its -1 never occurs below.
            int tile = this.tileAt(where);
            // Turn-based rooms use a whitelist of three walkable tiles. Other rooms use a
            // blacklist: only space, 177 and 0 are open, and everything else blocks.
            if (turn_based) {
                return tile != 176 && tile != 249 && tile != 254;   // ░, ∙, ■
            }
            return tile != 32 && tile != 177 && tile != 0;   // Space, ▒
        }

        /// <summary>
        /// Character code at a cell, or -1 outside the grid.
        /// </summary>
        public int tileAt(Vect2i where) {
            if (where.x < 0 || where.y < 0 || where.x >= width || where.y >= height) {
                return -1;
            }
            return this.definition[where.x,where.y,0];
        }

        /// <summary>
        /// Matches on original_location because renderTo leaves each message's location at (-1,-1)
        /// between draws.
        /// </summary>
        public SoapstoneMessage soapstoneAt(Vect2i where) {
            foreach (TXTEntity ent in entities) {
                var ss = ent as SoapstoneMessage;
                if (ss != null && ss.original_location == where) {
                    return ss;
                }
            }
            return null;
        }

        /// <summary>
        /// First entity of type T whose own location matches; unlike entitiesAt, it does not look
        /// at bridge offsets.
        /// </summary>
        public T entityAt<T>(Vect2i where) where T:TXTEntity {
            foreach (TXTEntity ent in entities) {
                if (ent is T && ent.location == where) {
                    return ent as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every entity at a cell. A bridge also matches cells covered by its
        /// solid_offsets, which is how buildSolidField treats bridge spans as blocking.
        /// </summary>
        public List<TXTEntity> entitiesAt(Vect2i where) {
            List<TXTEntity> ret = new List<TXTEntity>();
            foreach (TXTEntity ent in entities) {
                if (ent.location == where) {
                    ret.Add(ent);
                }
                else if (ent is Bridge && ent.solid_offsets != null) {
                    foreach (Vect2i offset in ent.solid_offsets) {
                        if (ent.location + offset == where) {
                            ret.Add(ent);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Character codes that become Word entities instead of their usual entity when the
        /// placement's foreground is 14, which the switch below marks as yellow.
        /// </summary>
        public static int[] words = {
            226, 251,
            21,
            4,
            236,
            232,
            127,
            247,
            24,
            231,
            230,
            13,
        };
        /// <summary>
        /// Turns every placement cell into at most one queued entity, chosen by character code and
        /// sometimes by colour. Nothing is live until the next addRemoveEntities call.
        /// </summary>
        public void vivifyEntities() {
            for (int x=0; x<width; x++) {
                for (int y=0; y<height; y++) {
                    Vect2i pos = new Vect2i(x,y);
                    int t = entity_placement[x,y,0],
                        fg = entity_placement[x,y,1],
                        bg = entity_placement[x,y,2];
                    
                    // This code marks the cell in TXTWorld's static sigil grid and spawns nothing.
                    if (t == 219) { // █
                        TXTWorld.sigil[x,y] = true;
                        continue;
                    }

                    if (t == 32 || t == 0) { // Empty space
                        continue;
                    }

                    TXTEntity ent = null;
                    // Yellow word codes are checked before the switch, so they override that
                    // code's normal entity. The loop keeps going after a match, but any later
                    // match builds the same Word.
                    foreach (int word in words) {
                        if (t == word && fg == 14) {
                            ent = new Word(pos, this, t, fg, bg, -1);
                        }
                    }
                    if (ent != null) {
                        // Word handled
                        addEntity(ent);
                        continue;
                    }

                    switch (t) {
                        // A code with no match for its colour, such as character 1 with foreground
                        // 5, leaves ent null and breaks without the unknown-code trace.
                        case 1: //☺
                            if (fg == 3) {
                                ent = new Clerk(pos, this, t, fg, bg);
                            }
                            if (fg == 14) { // Yellow
                                ent = new Dude(pos, this, t, fg, bg);
                            }
                            break;
                        case 2: //☻
                            // The player is recognised by its background matching txt.player_color
                            // and is always spawned with foreground 15 on background 1. Strangers
                            // keep their placement foreground as an extra argument, offset by 16
                            // when the background is 13.
                            if (bg == txt.player_color) {
                                ent = new Player(pos, this, t, 15, 1);
                            }
                            else if (bg == 12) {
                                ent = new Stranger(pos, this, t, 15, 12, fg);
                            }
                            else if (bg == 13) {
                                ent = new Stranger(pos, this, t, 15, 1, fg+16);
                            }
                            break;
                        case 3: //♥
                            ent = new Dev(pos, this, t, fg, bg);
                            break;
                        case 4: //♦
                            ent = new Gem(pos, this, t, fg, bg);
                            break;
                        case 5: //♣
                            // Brown (fg 6) gives the flagged gorilla variant, which is always
                            // drawn with foreground 5.
                            if (fg == 6) { // Brown, red apples giant gorilla
                                ent = new Gorilla(pos, this, t, 5, bg, true);
                            }
                            else {
                                ent = new Gorilla(pos, this, t, fg, bg, false);
                            }
                            break;
                        case 6: //♠
                            ent = new Shrub(pos, this, t, fg, bg);
                            break;
                        case 8: //◘
                            ent = new EnemyBlocker(pos, this, t, fg, bg);
                            break;
                        case 9: //○
                            ent = new LightSwitch(pos, this, t, fg, bg);
                            break;
                        case 10: //◙
                            ent = new Lock(pos, this, t, fg, bg);
                            break;
                        case 12: //♀
                            if (fg == 14) { // Yellow
                                ent = new Word(pos, this, t, fg, bg, 1);
                            }
                            else {
                                ent = new Key(pos, this, t, fg, bg);
                            }
                            break;
                        case 20: //¶
                            ent = new Altar(pos, this, t, fg, bg);
                            break;
                        case 22: //▬
                            ent = new Soapstone(pos, this, t, fg, bg, false);
                            break;
                        case 124: //|
                            ent = new Sword(pos, this, t, fg, bg);
                            break;
                        // '.' is a known code that deliberately spawns nothing, so it avoids the
                        // unknown-code trace.
                        case 46: // .
                            ent = null;
                            break;
                        case 56: //8
                            ent = new Dragon(pos, this, t, fg, bg);
                            break;
                        case 35: //#
                            ent = new CornerSpike(pos, this, t, fg, bg);
                            break;
                        case 37: //%
                            ent = new FoundSpawner(pos, this);
                            break;
                        case 91: //[
                            if (fg == 14) { // Yellow
                                ent = new Word(pos, this, t, fg, bg, -1);
                            } else {
                                ent = new Boots(pos, this, t, fg, bg);
                            }
                            break;
                        case 62: //>
                            ent = new Shooter(pos, this, t, fg, bg);
                            break;
                        case 66: //B
                            ent = new Bridge(pos, this);
                            break;
                        case 85: //U
                            ent = new Paint(pos, this, t, fg, bg);
                            break;
                        case 126: //~
                            ent = new Barber(pos, this, t, fg, bg);
                            break;
                        case 132: //ä
                            ent = new Cockroach(pos, this, t, fg, bg);
                            break;
                        case 137: //ë
                            ent = new Bowl(pos, this, t, fg, bg);
                            break;
                        case 141: //ì
                            if (fg == 14) { // Yellow
                                ent = new Word(pos, this, t, fg, bg, -1);
                            }
                            else {
                                ent = new Candle(pos, this, t, fg, bg);
                            }
                            break;
                        case 142: //Ä
                            ent = new Police(pos, this, t, fg, bg);
                            break;
                        case 146: //Æ
                            ent = new QueenRoach(pos, this, t, fg, bg);
                            break;
                        case 148: //ö
                            ent = new Frog(pos, this, t, fg, bg);
                            break;
                        case 152: //ÿ
                            ent = new Well(pos, this, t, fg, bg);
                            break;
                        case 157: //¥
                            if (fg == 6) {
                                ent = new Torch(pos, this, t, fg, bg);
                            }
                            else if (fg == 14) { // Yellow
                                ent = new Word(pos, this, t, fg, bg, -1);
                            }
                            else {
                                ent = new Plant(pos, this, t, fg, bg);
                            }
                            break;
                        case 165: //Ñ
                            ent = new PushBrick(pos, this, t, fg, bg);
                            break;
                        case 167: //º
                            ent = new Button(pos, this, t, fg, bg);
                            break;
                        case 173: //¡
                            ent = new Toggler(pos, this, t, fg, bg);
                            break;
                        case 174: //«
                        case 175: //»
                            ent = new TooShortSign(pos, this, t, fg, bg);
                            break;
                        case 206: //╬
                            ent = new Laser(pos, this, t, fg, bg);
                            break;
                        case 224: //α
                            // Sharks ignore the placement colours and always use 7 on 0.
                            ent = new Shark(pos, this, t, 7, 0);
                            break;
                        case 229: //σ
                            ent = new Autospin(pos, this, t, fg, bg);
                            break;
                        case 233: //Θ
                            ent = new Centipede(pos, this, t, fg, bg);
                            break;
                        case 234: //Ω
                            ent = new Lion(pos, this, t, fg, bg);
                            break;
                        case 235: //δ
                            if (fg == 14) { // Yellow
                                ent = new Word(pos, this, t, fg, bg, -1);
                            }
                            else {
                                ent = new Fruit(pos, this, t, fg, bg);
                            }
                            break;
                        case 237: //φ
                            ent = new KillLock(pos, this, t, fg, bg);
                            break;
                        case 239: //∩
                            ent = new LevelEntrance(pos, this, t, fg, bg);
                            break;
                        case 240: //≡
                            ent = new Portal(pos, this, t, fg, bg);
                            break;
                        case 241: //±
                            ent = new TimeLock(pos, this, t, fg, bg);
                            break;
                        case 245: //⌡
                            ent = new Jail(pos, this, t, fg, bg);
                            break;
                        case 246: //÷
                            ent = new Gamepad(pos, this, t, fg, bg);
                            break;
                        case 248: //°
                            ent = new Keygen(pos, this, t, fg, bg);
                            break;
                        case 250: //·
                            ent = new Generator(pos, this, t, fg, bg);
                            break;
                        case 252: //ⁿ
                            // Both this code and 156 record the room and cell as a compass
                            // destination before spawning their wall.
                            txt.compass_destinations.Add(new Pair<Vect2i,Vect2i>(this.position_in_world, pos));
                            ent = new FakeWall(pos, this, t, fg, bg);
                            break;
                        case 156:
                            txt.compass_destinations.Add(new Pair<Vect2i,Vect2i>(this.position_in_world, pos));
                            ent = new SwordWall(pos, this, t, fg, bg);
                            break;
                        case 253: //²
                            ent = new SwordWall(pos, this, t, fg, bg);
                            break;
                        case 168: //¿
                            ent = new RoomAttribute(pos, this, t, fg, bg);
                            break;
                        // The four pusher codes each pass a fixed index from 0 to 3 to the
                        // constructor; the two TwoWay codes below do the same with 0 and 1.
                        case 16:
                            ent = new Pusher(pos, this, t, fg, bg, 0);
                            break;
                        case 31:
                            ent = new Pusher(pos, this, t, fg, bg, 1);
                            break;
                        case 17:
                            ent = new Pusher(pos, this, t, fg, bg, 2);
                            break;
                        case 30:
                            ent = new Pusher(pos, this, t, fg, bg, 3);
                            break;
                        case 48: // 0
                            ent = new Crate(pos, this, t, fg, bg);
                            break;
                        case 254:
                            ent = new Crate(pos, this, t, fg, bg);
                            break;
                        case 18:
                            ent = new TwoWay(pos, this, t, fg, bg, 0);
                            break;
                        case 29:
                            ent = new TwoWay(pos, this, t, fg, bg, 1);
                            break;
                        default:
                            // ent is always null at this point, so every unrecognised code is
                            // traced with its room and cell.
                            if (ent == null) {
                                Tools.trace("Tried to spawn unknown TXTEntity: ", t, this.position_in_world, x, y);
                            }
                            break;
                    }
                    if (ent != null) {
                        bool kill = false;
                        // Strangers are dropped in stealth, bomb and snake modes, and torches are
                        // dropped unless decaying_torch is set; dropped entities are never queued.
                        if (ent is Stranger) {
                            if (txt.stealth_mode || txt.bomb_mode || txt.snake_mode) {
                                kill = true;
                            }
                        }
                        if (!txt.decaying_torch && (ent is Torch)) {
                            kill = true;
                        }
                        if (!kill) {
                            addEntity(ent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only records the move; tick carries it out after the current entity loop, so the player
        /// is not moved between rooms while entities are being iterated.
        /// </summary>
        public void switchRooms(Player switcher, Vect2i? new_room=null, Vect2i? new_location=null, bool iris_transition=false) {
            // Makes sure the gorilla grove has a message at (32,15). The message is queued there,
            // so repeated calls before that room flushes could queue more than one.
            if (txt.gorilla_grove.soapstoneAt(new Vect2i(32, 15)) == null) {
                txt.gorilla_grove.addEntity(new SoapstoneMessage(new Vect2i(32, 15), txt.gorilla_grove, "Be wary of liar", false));
            }

            var goer = findEntity<GoHere>();
            if (goer != null) {
                goer.remove = true;
            }

            this.live_switcher = switcher;
            this.live_switcher_new_room = new_room;
            this.live_switcher_new_location = new_location;

            // The iris transition runs as a repeating fuse, and skip_purpler stops the
            // destination's reset from also starting the purple reveal.
            if (iris_transition) {
                skip_purpler = true;
                int iris_pos = -24;
                // Each call moves iris_pos 2 steps from -24 toward 26. last is the value before
                // the step, so the box margin shrinks 24, 22 … 2; nothing is drawn on the call
                // that lands on 0; then it grows 0, 2 … 24. Over the 25 calls, the name becomes
                // "iris in" once the value is positive. Repeating stops after the value reaches
                // 26, and pause_state then becomes 1.
                txt.fuses.addFuse(0.05f, (me) => {
                    int last = Tools.abs(iris_pos);
                    iris_pos += 2;
                    Conductor.grid.clear(0, 0);
                    if (iris_pos != 0) {
                        Conductor.grid.clearRect(24-last, 24-last, 57+last, Room.height+last, 0, 16);
                    }
                    Conductor.grid.rebuildFramebufferMesh();
                    if (iris_pos > 0) {
                        me.name = "iris in";
                    }
                    me.repeat = iris_pos < 25;
                    if (!me.repeat) {
                        txt.pause_state = 1;
                    }
                }, "iris out");
            }
        }

        /// <summary>
        /// Runs one frame in this order: counters, tips, purple reveal, heat diffusion, flush,
        /// entity ticks, random GoHere, bombs, flush, the queued room switch, keygen scroll and
        /// blimp. A nonzero pause_state ends the frame early, before entity ticks or during them.
        /// </summary>
        public void tick() {
            current_time_in_room++;
            total_time_in_room++;

            // Each tip fires on the single frame when that room's total reaches the exact count,
            // so at most once per run of counting.
            if (txt.gem_factory.total_time_in_room == 900) {
                Conductor.tips.addTip("Hm, I see no gems being produced in this factory. Perhaps it's tea time!", 0, true, "thinking");
            }

            if (txt.warren_room.total_time_in_room == 480) {
                Conductor.tips.addTip("Warren Robinett won a random raffle in Faerie Power magazine to get his name in the game!", 0, true, "neutral");
            }

            if (txt.gift_shop.total_time_in_room == 900) {
                Conductor.tips.addTip("All of our tours of the Faerie Kingdom end here, at the gift shop. It's just smart business.", 0, true, "neutral");
            }

            if (txt.yellow_room.total_time_in_room == 480) {
                Conductor.tips.addTip("We've been trying to repaint this room since the Post-Partum Depression incident, but the Faerie Historic Preservation Society has never approved the permit.", 0, true, "neutral");
            }

            // Each frame clears 200 random mask cells, and some may repeat. The final frame
            // (amount 1) clears the whole mask, so none is left when renderTo stops drawing it.
            if (purple_amount > 0) {
                if (purple_amount == 1) {
                    for (int x = 0; x < width; x++) {
                        for (int y = 0; y < height; y++) {
                            definition[x, y, 3] = 0;
                        }
                    }
                }
                for (int i = 0; i < 200; i++) {
                    definition[InputHandler.rand(width), InputHandler.rand(height), 3] = 0;
                }
                purple_amount--;
            }

            // Diffuse the explosion
            if (txt.time%2 == 0) {
                for (int x = 0; x < width; x++) {
                    for (int y = 0; y < height; y++) {
                        int exp = definition[x,y,4];
                        if (x > 0) { exp += definition[x-1,y,4]; }
                        if (y > 0) { exp += definition[x,y-1,4]; }
                        if (x < width-1) { exp += definition[x+1,y,4]; }
                        if (y < height-1) { exp += definition[x,y+1,4]; }
                        definition[x,y,4] = (byte)Tools.clamp(exp/5, 0, 255);
                        // The test uses the unclamped average. Above 50, enemies at the cell are
                        // killed through sword(null) and leave a scorched 177 tile at full heat,
                        // which keeps the blast spreading; dragons get bombed() instead.
                        if (exp/5 > 50) {
                            Vect2i pos = new Vect2i(x,y);
                            foreach(TXTEntity ent in entitiesAt(pos)) {
                                if (ent is Enemy) {
                                    ent.sword(null);
                                    definition[pos.x, pos.y, 0] = 177; // ▒
                                    definition[pos.x, pos.y, 1] = 8;
                                    definition[pos.x, pos.y, 2] = 0;
                                    definition[pos.x, pos.y, 4] = 255;
                                }
                                if (ent is Dragon) {
                                    (ent as Dragon).bombed();
                                }
                            }
                        }
                    }
                }
            }

            // Adds entities queued since the last frame before the entity loop, so they tick this
            // frame.
            addRemoveEntities();

            if (txt.pause_state != 0) {
                return;
            }

            GoHere goer = null;
            Player player = null;
            // Each entity counts tick_timeout down and ticks when it reaches 0 or below, then
            // reloads from frames_per_tick. With frames_per_tick 3, it ticks every third frame.
            foreach (TXTEntity ent in entities) {
                if (ent is GoHere) {
                    goer = (GoHere)ent;
                }
                if (ent is Player) {
                    player = (Player)ent;
                }
                if (--ent.tick_timeout <= 0) {
                    moving_entity = ent;
                    // During the player's own tick, enemy blockers are moved off-grid so position
                    // checks do not see them, then put back at original_location.
                    if (ent is Player) {
                        foreach (EnemyBlocker eb in this.findEntities<EnemyBlocker>()) {
                            eb.location = new Vect2i(-1, -1);
                        }
                    }
                    ent.tick_timeout = ent.frames_per_tick;
                    ent.tick();
                    if (ent is Player) {
                        foreach (EnemyBlocker eb in this.findEntities<EnemyBlocker>()) {
                            eb.location = eb.original_location;
                        }
                    }
                    moving_entity = null;
                }
                // An entity that sets a pause stops the loop at once, and the entities after it do
                // not tick this frame.
                if (txt.pause_state != 0) {
                    return;
                }
            }
            // The random GoHere needs go_here_random set, no GoHere already here, a score above
            // 100, word 24 not yet in word_bs, and a 0.004% chance this frame. It then appears at
            // one of four fixed cells picked at random.
            if (txt.go_here_random && goer == null && player.score > 100 && !PermaState.word_bs.Contains(24) && InputHandler.rand(1.0f) < 0.00004f) {
                switch (InputHandler.rand(4)) {
                    case 0:
                        addEntity(new GoHere(new Vect2i(46, 9), this, 0));
                        break;
                    case 1:
                        addEntity(new GoHere(new Vect2i(26, 14), this, 1));
                        break;
                    case 2:
                        addEntity(new GoHere(new Vect2i(11, 9), this, 2));
                        break;
                    case 3:
                        addEntity(new GoHere(new Vect2i(26, 6), this, 3));
                        break;
                }
            }
            if (txt.bomb_mode) {
                addBombs();
            }
            // Adds GoHere and bomb entities queued just above, so the new bombs are live before
            // the room switch below.
            addRemoveEntities();

            // The player and any held bridge are flagged and flushed out of this room first.
            // addRemoveEntities clears the remove flag on the way out, which lets the same objects
            // be added to the new room below.
            if (live_switcher != null) {
                live_switcher.remove = true;
                if (live_switcher.bridge_held != null) {
                    live_switcher.bridge_held.remove = true;
                }
                addRemoveEntities();

                // Still the old room at this point, so these counters record which room the player
                // just left.
                if (object.ReferenceEquals(live_switcher.room, txt.inside_cathedral)) {
                    PermaState.since_cathedral = 1;
                }

                if (object.ReferenceEquals(live_switcher.room, txt.frog_room)) {
                    PermaState.since_frog = 1;
                }

                live_switcher.room.current_time_in_room = 0;

                // An explicit destination from switchRooms is used as given. Otherwise the edge
                // the player went past decides the direction, using the same single-axis rule as
                // findAdjustedPosition, and the world grid wraps.
                if (live_switcher_new_location != null) {
                    txt.current_room = live_switcher_new_room.Value;
                    live_switcher.location = live_switcher_new_location.Value;
                }
                else {
                    Vect2i direction = new Vect2i(0, 0);
                    if (live_switcher.location.x < 0) { direction = new Vect2i(-1, 0); }
                    if (live_switcher.location.x >= width) { direction = new Vect2i(1, 0); }
                    if (live_switcher.location.y < 0) { direction = new Vect2i(0, -1); }
                    if (live_switcher.location.y >= height) { direction = new Vect2i(0, 1); }

                    if (direction.x < 0) {
                        live_switcher.location.x = width-1;
                        // Entering across a left edge on row 17 while the time machine is active
                        // puts the player at x 79, inside the corridor that solidAt opens past the
                        // grid.
                        if (this.txt.timeMachineActive() && live_switcher.location.y == 17) {
                            live_switcher.location.x = 79;
                        }
                    }
                    if (direction.x > 0) { live_switcher.location.x = 0; }
                    if (direction.y < 0) { live_switcher.location.y = height-1; }
                    if (direction.y > 0) { live_switcher.location.y = 0; }

                    txt.current_room += direction;
                    if (txt.current_room.x < 0) { txt.current_room.x = txt.rooms_wide-1; }
                    if (txt.current_room.y < 0) { txt.current_room.y = txt.rooms_high-1; }
                    if (txt.current_room.x >= txt.rooms_wide) { txt.current_room.x = 0; }
                    if (txt.current_room.y >= txt.rooms_high) { txt.current_room.y = 0; }
                }

                // live_switcher.room is still the old room, so these lines turn off the modes of
                // the gauntlet being left. Leaving the autosword gauntlet also takes the sword
                // away and resets its direction and offsets.
                if (live_switcher.room.gauntlet_bombs) {
                    txt.bomb_mode = false;
                }
                if (live_switcher.room.gauntlet_stealth) {
                    txt.stealth_mode = false;
                }
                if (live_switcher.room.gauntlet_snake) {
                    txt.snake_mode = false;
                }
                if (live_switcher.room.gauntlet_icy) {
                    txt.icy_mode = false;
                    live_switcher.sliding = Vect2i.zero;
                }
                if (live_switcher.room.gauntlet_inverse) {
                    txt.inverse_darkness = false;
                }
                if (live_switcher.room.gauntlet_autosword) {
                    txt.autosword_mode = false;
                    live_switcher.has_sword = false;
                    live_switcher.sword_dir = -1;
                    live_switcher.sword_offset = Vect2i.zero;
                    live_switcher.solid_offsets = new List<Vect2i> { Vect2i.zero };
                }

                // Set modes according to new room
                live_switcher.room = txt.rooms[txt.current_room.x, txt.current_room.y];
                // Modes are switched on from the new room's flags after room has been reassigned;
                // the autosword gauntlet gives the player a sword placed in direction 6.
                if (live_switcher.room.gauntlet_bombs) {
                    txt.bomb_mode = true;
                }
                if (live_switcher.room.gauntlet_stealth) {
                    txt.stealth_mode = true;
                }
                if (live_switcher.room.gauntlet_snake) {
                    txt.snake_mode = true;
                }
                if (live_switcher.room.gauntlet_icy) {
                    txt.icy_mode = true;
                }
                if (live_switcher.room.gauntlet_inverse) {
                    txt.inverse_darkness = true;
                }
                if (live_switcher.room.gauntlet_autosword) {
                    txt.autosword_mode = true;
                    live_switcher.takeSword();
                    live_switcher.placeSword(6);
                }

                live_switcher.room.addEntity(live_switcher);
                if (live_switcher.bridge_held != null) {
                    live_switcher.room.addEntity(live_switcher.bridge_held);
                    // The held bridge moves with the player: it gets the new room and is re-linked
                    // to the player's position.
                    live_switcher.bridge_held.room = live_switcher.room;
                    live_switcher.bridge_held.playerLinkedTick();
                }

                // Note: This aprticular thing must happen after the bridge has been added so that
                // we can check whether live_switcher.location == bridge.location
                live_switcher.room.addRemoveEntities();

                // Snapshot of the state on entry. The x position is clamped to the grid because a
                // time-machine entry can be at x 79. The bridge position is stored as the held
                // offset when carrying one, otherwise as the room's bridge location, or zero when
                // the room has none.
                live_switcher.start_of_room = live_switcher.location;
                if (live_switcher.start_of_room.x >= width) {
                    live_switcher.start_of_room.x = width-1;
                }
                live_switcher.holding_bridge_at_start_of_room = live_switcher.bridge_held != null;
                if (live_switcher.holding_bridge_at_start_of_room) {
                    live_switcher.bridge_location_at_start_of_room = live_switcher.bridge_held.held_offset;
                }
                else {
                    var bridge = live_switcher.room.findEntity<Bridge>();
                    if (bridge == null) {
                        live_switcher.bridge_location_at_start_of_room = Vect2i.zero;
                    }
                    else {
                        live_switcher.bridge_location_at_start_of_room = bridge.location;
                    }
                }
                // Re-places the sword in the new room with its current direction and records that
                // direction for the snapshot.
                live_switcher.placeSword(live_switcher.sword_dir);
                live_switcher.sword_at_start_of_room = live_switcher.sword_dir;

                // Landing on a portal sets pause_state to 1 and landing on a level entrance sets
                // it to 3. The entrance loop runs second, so it wins if both share the cell.
                foreach(Portal portal in live_switcher.room.findEntities<Portal>()) {
                    if (portal.location == live_switcher.location) {
                        txt.pause_state = 1;
                    }
                }
                foreach (LevelEntrance le in live_switcher.room.findEntities<LevelEntrance>()) {
                    if (le.location == live_switcher.location) {
                        txt.pause_state = 3;
                    }
                }

                // Resets the new room only after the player is in its list, so the player's own
                // reset runs along with the others.
                live_switcher.room.resetRoom();

                Vect2i rp = live_switcher.room.position_in_world;
                if (!txt.rooms_seen.Contains(rp)) {
                    txt.rooms_seen.Add(rp);
                }

                if (live_switcher.room == txt.dungeon_sw) {
                    PermaState.tips_unlocked = true;
                    PermaState.save(true);
                    Conductor.tips.addTip("Sorry I was gone for a bit; I was making a sandwich.\n\nI see you've found the municipal sewers! I wouldn't poke around in there too much -- it's rather unsanitary.", 5, true, "sandwich");
                }

                // Story messages become active for the entered room only once both word lists hold
                // at least 18 entries.
                if (PermaState.word_as.Count >= 18 && PermaState.word_bs.Count >= 18) {
                    foreach (var state in txt.storymsgs) {
                        state.activate(live_switcher.room);
                    }
                }
                // A fake wall at the landing cell is touched in both directions, as a normal step
                // onto it would.
                foreach (TXTEntity ent in live_switcher.room.entitiesAt(live_switcher.location)) {
                    if (ent is FakeWall) {
                        ent.touchedBy(live_switcher);
                        live_switcher.touched(ent);
                    }
                }
                // Clears the request so the switch happens only once.
                live_switcher = null;
                live_switcher_new_location = null;
                live_switcher_new_room = null;
            }

            // Advances the scroller one character every 5 frames while key_gen is set.
            if (key_gen) {
                if (--keygen_timeout <= 0) {
                    if (++keygen_offset > keygen_text.Length) {
                        keygen_offset = -12;
                    }
                    keygen_timeout = 5;
                }
            }

            updateBlimp();
        }

        /// <summary>
        /// While blimp is set, advances blimp_time, shifts entities in the blimp's area by the
        /// blimp's horizontal movement, redraws the blimp from the utility room at its new x, and
        /// writes a sign chosen by how many of three items have been found.
        /// </summary>
        public void updateBlimp() {
            if (blimp) {
                blimp_time += 1;
                var player = this.findEntity<Player>();
                if (player != null && player.location.y <= 5) {
                    Conductor.tips.addTip("While you're in there could you change the sign back to \"sewer blimp\"? The neighbors threatened to call the cops.", 5, true, "neutral");
                }
                Conductor.tips.addTip("Oh wow, a blimp! I thought those only existed in Humantales!", 5, false, "worried");

                // bx stays between 16 and 18 because sin is in [-1,1]. The division is done in
                // integers before the cast, so bx can only change when blimp_time crosses a
                // multiple of 40. For example, at blimp_time 40 the previous value gives sin(0)
                // and x 17, the current value gives sin(1) and x 18, so diff is 1.
                int lastx = Mathf.FloorToInt(17.5f + Mathf.Sin((float)((blimp_time-1)/40))),
                    bx = Mathf.FloorToInt(17.5f + Mathf.Sin((float)(blimp_time/40))),
                    diff = bx - lastx;
                foreach (var ent in entities) {
                    // Entities in rows 0 to 8 with x from 19 to 49 ride along with the blimp.
                    if (ent.location.y < 9 && ent.location.x > 18 && ent.location.x < 50) {
                        ent.location.x += diff;
                    }
                }

                // Copies a 32×9 block from the utility room (columns 27 to 58, rows 11 to 19) to
                // columns bx to bx+31 in rows 0 to 8. Blank source cells become character 247 with
                // colours 3 on 3, which also paints over the strip the blimp has just left.
                for (int x = 0; x < 32; x++) {
                    for (int y = 0; y < 9; y++) {
                        var tile = txt.utility_room.definition[x+27,y+11,0];
                        if (tile == 32 || tile == 0) {
                            this.definition[x+bx,y,0] = (byte)247;
                            this.definition[x+bx,y,1] = (byte)3;
                            this.definition[x+bx,y,2] = (byte)3;
                            continue;
                        }
                        this.definition[x+bx,y,0] = (byte)tile;
                        this.definition[x+bx,y,1] = txt.utility_room.definition[x+27,y+11,1];
                        this.definition[x+bx,y,2] = txt.utility_room.definition[x+27,y+11,2];
                    }
                }

                Vect2i text_pos = new Vect2i(bx+4, 4);
                string text = null;
                int found = 0;
                if (PermaState.found_bridge) { found += 1; }
                if (PermaState.found_compass) { found += 1; }
                if (PermaState.found_watch) { found += 1; }
                switch (found) {
                    case 0:
                        text = " S E W E R   B L I M P ";
                        break;
                    case 1:
                        text = " R E B E L   W I M P S ";
                        break;
                    case 2:
                        text = " L I M B   S P E W E R ";
                        break;
                    case 3:
                        text = " W E B   P R E L I M S ";
                        break;
                }
                // The 23-character sign starts at bx+4 on row 4, so it ends by column 44. Its
                // foreground alternates between 15 and 8 every 30 frames of txt.time.
                foreach (char c in text) {
                    this.definition[text_pos.x, text_pos.y, 0] = (byte)c;
                    this.definition[text_pos.x, text_pos.y, 1] = (byte)(this.txt.time%60<30?15:8);
                    this.definition[text_pos.x, text_pos.y, 2] = (byte)9;
                    text_pos.x++;
                }
            }
        }

        /// <summary>
        /// Possibly drops one bomb per call. It does nothing when the player is off-grid, as during
        /// the time machine corridor.
        /// </summary>
        public void addBombs() {
            var ppos = this.findEntity<Player>().location;
            if (ppos.x < 0 || ppos.x >= width || ppos.y < 0 || ppos.y >= height) {
                return;
            }
            int bombs = this.findEntities<Bomb>().Count;
            // Spawn chance is 0.05^(bombs/8 + 1): 5% with no bombs present and 0.25% with 8, so
            // more bombs make new ones rarer.
            if (InputHandler.rand(1.0f) < Mathf.Pow(0.05f, ((float)bombs)/8.0f + 1)) {
                var distance = this.buildDistanceField(ppos);
                int attempts = 50;
                var candidate = ppos;
                // Tries at most 49 random cells and takes the first one the player can reach that
                // is more than 10 steps away. If every try fails, attempts reaches 0 and no bomb
                // is made.
                while (--attempts > 0) {
                    candidate = new Vect2i(InputHandler.rand(width), InputHandler.rand(height));
                    if (distance[candidate.x, candidate.y] != -1 && distance[candidate.x, candidate.y] > 10) {
                        break;
                    }
                }
                // A bomb is also not placed on a cell whose heat is above 50. Its countdown is
                // randomised, and it ticks once before being queued.
                if (attempts > 0 && definition[candidate.x, candidate.y, 4] <= 50) {
                    var bomb = new Bomb(candidate, this, 57, 4, 0);
                    bomb.countdown = InputHandler.rand(50, 89);
                    bomb.tick();
                    addEntity(bomb);
                }
            }
        }

        /// <summary>
        /// The only place the live list changes. It adds queued entities, clears every
        /// touch_debounce flag, and removes flagged entities while clearing their flag. The index
        /// steps back after each removal so the next entity is not skipped.
        /// </summary>
        public void addRemoveEntities() {
            foreach (TXTEntity ent in to_add) {
                entities.Add(ent);
            }
            to_add.Clear();
            bool some_removed = false,
                 any_gorillas = false,
                 any_centipedes = false,
                 any_lions = false;
            for (int i=0; i<entities.Count; i++) {
                entities[i].touch_debounce = false;
                if (entities[i].remove) {
                    entities[i].remove = false;
                    if (entities[i] is Gorilla || entities[i] is Centipede || entities[i] is Lion) {
                        some_removed = true;
                    }
                    entities.RemoveAt(i--);
                }
            }
            // The first time a gorilla, centipede or lion removal leaves none of the three in this
            // room, and word 24 is not in word_bs, a GoHere is placed at (45,12). go_here_random
            // is set before the recursive flush, so the flush cannot trigger a second one.
            if (some_removed && !txt.go_here_random) {
                for (int i=0; i<entities.Count; i++) {
                    if (entities[i] is Gorilla) {
                        any_gorillas = true;
                    }
                    if (entities[i] is Centipede) {
                        any_centipedes = true;
                    }
                    if (entities[i] is Lion) {
                        any_lions = true;
                    }
                }
                if (!any_centipedes && !any_gorillas && !any_lions && !PermaState.word_bs.Contains(24)) {
                    addEntity(new GoHere(new Vect2i(45, 12), this, 0));
                    txt.go_here_random = true;
                    addRemoveEntities();
                }
            }
        }

        /// <summary>
        /// Queues the entity and returns it unchanged; it is not visible to lookups until
        /// addRemoveEntities runs.
        /// </summary>
        public TXTEntity addEntity(TXTEntity e) {
            to_add.Add(e);
            return e;
        }

        /// <summary>
        /// Returns the first live entity of type T in list order, or null; queued entities are not
        /// searched.
        /// </summary>
        public T findEntity<T>() where T:TXTEntity {
            foreach (TXTEntity ent in entities) {
                if (ent is T) {
                    return (T)ent;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list, so callers can change entity positions or flags while looping over
        /// it.
        /// </summary>
        public List<T> findEntities<T>() where T:TXTEntity {
            var ret = new List<T>();
            foreach (TXTEntity ent in entities) {
                if (ent is T) {
                    ret.Add((T)ent);
                }
            }
            return ret;
        }

        /// <summary>
        /// Nearest entity of type T by squared distance. A tie keeps the earlier entity in list
        /// order; no match returns null.
        /// </summary>
        public T findClosest<T>(Vect2i to) where T:TXTEntity {
            T ret = null;
            foreach (TXTEntity ent in entities) {
                if (ent is T) {
                    if (ret == null || ent.location.distanceSquared(to) < ret.location.distanceSquared(to)) {
                        ret = (T)ent;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Draws in this order: tiles, then entities by layer, darkness, explosion glow, purple
        /// mask and keygen text. Each step overwrites the framebuffer cells written by the steps
        /// before it.
        /// </summary>
        public void renderTo(GridRenderer gr) {
            bool dark_here = (this.dark || txt.dark_mode || txt.stealth_mode);

            for (int y=0; y<height; y++) {
                for (int x=0; x<width; x++) {
                    for (int i=0; i<3; i++) {
                        gr.framebuffer[x,y,i] = this.definition[x,y,i];
                    }
                }
            }

            // Layers -1 to 3 are drawn in ascending order, and entities in list order within a
            // layer. A soapstone message is moved to its original_location only while it draws and
            // is then parked at (-1,-1), so position lookups never find it.
            for (int i=-1; i<4; i++) {
                foreach (TXTEntity ent in entities) {
                    if (i == (int)ent.layer) {
                        if (ent is SoapstoneMessage) {
                            ent.location = ((SoapstoneMessage)ent).original_location;
                        }
                        ent.renderTo(gr);
                        if (ent is SoapstoneMessage) {
                            ent.location = new Vect2i(-1, -1);
                        }
                    }
                }
            }

            // A cell is lit when it is within a light source's radius. Inverse darkness flips
            // that, but the player's cell, the sword cell and any cell within 3 in both x and y of
            // heat above 50 are always lit. Unlit cells are drawn as 177 in colour 8 on 0.
            if (dark_here) {
                var player = this.findEntity<Player>();
                var extra_sword_light = player.location + player.sword_offset;

                var sources = this.findEntities<LightSource>();
                for (int y=0; y<height; y++) {
                    for (int x=0; x<width; x++) {
                        var pos = new Vect2i(x, y);
                        var light = false;
                        foreach (var src in sources) {
                            if (src.location == new Vect2i(x,y) || new Vect2i(x,y).distance(src.location) <= src.light_radius) {
                                light = true;
                            }
                        }
                        if (txt.inverse_darkness) {
                            light = !light;
                        }
                        if (pos == player.location || pos == extra_sword_light) {
                            light = true;
                        }
                        for (int a=-3; a<=3; a++) {
                            for (int b=-3; b<=3; b++) {
                                // The limits 58 and 21 are width-1 and height-1, so the 7×7 check
                                // stays inside the grid.
                                if (x+a>=0 && x+a<=58 && y+b>=0 && y+b<=21 && this.definition[x+a, y+b, 4] > 50) {
                                    light = true;
                                }
                            }
                        }
                        this.light_map[x,y] = light;
                        if (!light) {
                            gr.framebuffer[x,y,0] = 177; // ▒
                            gr.framebuffer[x,y,1] = 8;
                            gr.framebuffer[x,y,2] = 0;
                        }
                    }
                }
            }

            // Cells with heat of 55 or more are replaced by a glow tile from row 13 of the utility
            // room. The column is 30 - heat*30/255, so 255 gives column 0 and 55 gives column 24.
            // The push brick's cell and the cell to its left are skipped.
            var pb = this.findEntity<PushBrick>();
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    if (pb != null && pb.location.y == y && (pb.location.x == x || pb.location.x == x+1)) {
                        continue;
                    }
                    int v = this.definition[x,y,4];
                    if (v < 55) { continue; }
                    v = 30-v*30/255;
                    if (v > 25) { continue; }
                    gr.framebuffer[x,y,0] = txt.utility_room.definition[v,13,0];
                    gr.framebuffer[x,y,1] = txt.utility_room.definition[v,13,1];
                    gr.framebuffer[x,y,2] = txt.utility_room.definition[v,13,2];
                }
            }
            // While the reveal runs, cells still under the mask are drawn as a space on background
            // 5.
            if (purple_amount > 0) {
                for (int x = 0; x < width; x++) {
                    for (int y = 0; y < height; y++) {
                        if (definition[x, y, 3] == 1) {
                            gr.framebuffer[x, y, 0] = 32;
                            gr.framebuffer[x, y, 1] = 0;
                            gr.framebuffer[x, y, 2] = 5;
                        }
                    }
                }
            }
            // Draws the 13-cell window from x 38 to 50 on row 9, showing text from index
            // keygen_offset onward. Positions outside the text show '.'.
            if (key_gen) {
                for (int x = 38; x < 51; x++) {
                    char c = '.';
                    int pos = keygen_offset + x - 38;
                    if (pos >= 0 && pos < keygen_text.Length) {
                        c = keygen_text[pos];
                    }
                    gr.framebuffer[x, 9, 0] = c;
                    gr.framebuffer[x, 9, 1] = 15;
                    gr.framebuffer[x, 9, 2] = 2;
                }
            }
        }

    }
}
