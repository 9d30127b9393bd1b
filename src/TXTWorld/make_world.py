#!/usr/bin/env python3
# Writes Resources/TXTWorld/world.bytes, the TXT World map that TXTWorld.buildWorld reads:
#   byte 0 rooms_wide, byte 1 rooms_high, then 12 (x, y) pairs naming the special rooms (utility room,
#   gorilla grove, gem factory, warren room, gift shop, yellow room, inside cathedral, frog room, island,
#   dungeon SW, dungeon SE, wizard's hut), then three layers of the whole world as one image of
#   (rooms_wide*59) x (rooms_high*22) cells, 3 bytes a cell (CP437 char, fg, bg), row by row:
#   the background, the entities (glyph codes Room.vivifyEntities spawns) and the overlay (char 0 = none).
# A small world of 4x3 rooms: every room has doors in the middle of its sides (the world wraps around), and
# together they hold one of each kind of thing the rooms spawn. Run it from this folder after editing.
import os

W, H = 59, 22
RW, RH = 4, 3

SPECIAL = [(3, 2), (1, 0), (2, 0), (3, 0), (0, 0), (0, 1), (1, 1), (2, 1), (3, 1), (0, 2), (1, 2), (2, 2)]


class Room:
    def __init__(self, wall_fg, floor=32, doors="NSEW"):
        self.bg = [[(32, 7, 0) for _ in range(W)] for _ in range(H)]
        self.ent = [[(0, 0, 0) for _ in range(W)] for _ in range(H)]
        self.wall_fg = wall_fg
        for y in range(H):
            for x in range(W):
                edge = x in (0, W - 1) or y in (0, H - 1)
                self.bg[y][x] = (219, wall_fg, 0) if edge else (floor, 7, 0)
        door = (floor, 7, 0)
        if "N" in doors: self.bg[0][29] = door
        if "S" in doors: self.bg[H - 1][29] = door
        if "W" in doors: self.bg[11][0] = door
        if "E" in doors: self.bg[11][W - 1] = door

    def put(self, x, y, code, fg=15, bg=0):
        self.ent[y][x] = (code, fg, bg)

    def tile(self, x, y, code, fg=7, bg=0):
        self.bg[y][x] = (code, fg, bg)

    def wall(self, x0, y0, x1, y1, code=219, fg=None, bg=0):
        for y in range(y0, y1 + 1):
            for x in range(x0, x1 + 1):
                self.bg[y][x] = (code, self.wall_fg if fg is None else fg, bg)

    def text(self, x, y, s, fg=15, bg=0):
        for i, c in enumerate(s):
            self.bg[y][x + i] = (ord(c), fg, bg)


rooms = {}

# (0,0) gift shop: the start. A crate to push, a blue key for the blue lock on the north door, the sword,
# a grenade, shrubs, the clerk, a bowl, the dev, the gamepad and a portal.
r = Room(14)
r.put(10, 11, 2, 15, 1)            # ☻ the player (bg 1 = player_color 1)
r.put(16, 8, 254, 6)               # ■ crate
r.put(10, 5, 12, 9)                # ♀ blue key
r.put(29, 0, 10, 15, 9)            # ◙ blue lock in the north door
r.tile(29, 0, 32)
r.put(6, 11, 124, 12)              # | sword
r.put(20, 15, 235, 10)             # δ grenade
r.put(25, 15, 6, 2)                # ♠ shrub
r.put(25, 16, 6, 7)                # ♠ grey (VHS) shrub
r.wall(44, 1, 44, 6)
r.put(50, 3, 1, 3)                 # ☺ clerk (drawn a row up)
r.put(52, 5, 137, 14)              # ë bowl
r.put(54, 18, 3, 12)               # ♥ dev
r.put(45, 18, 246, 15)             # ÷ gamepad
r.put(5, 19, 240, 13, 5)           # ≡ portal (twin in the wizard's hut)
r.text(18, 2, "GIFT SHOP", 14, 1)
# the mind-stones along the bottom row, one for each game (the bg picks the game) and the gauntlet's end (bg 15)
for i, stone in enumerate((2, 3, 4, 6, 7, 8, 9, 12, 13, 15)):
    r.put(14 + 3 * i, 20, 239, 7, stone)  # ∩
r.tile(30, 21, 32)                 # the south door one wider: the stone at (29,20) stands in front of it
rooms[(0, 0)] = r

# (1,0) gorilla grove: a gorilla, the hint-fish well by its pond, a plant and shrubs.
r = Room(2)
r.put(40, 6, 5, 8)                 # ♣ gorilla
r.put(20, 15, 152, 11)             # ÿ well
r.wall(16, 17, 24, 19, 247, 9, 0)  # ≈ pond
r.put(10, 5, 157, 2)               # ¥ plant
r.put(48, 15, 6, 2)                # ♠ shrubs
r.put(49, 15, 6, 2)
rooms[(1, 0)] = r

# (2,0) gem factory: gems, a lion generator and a lion, autosword fuel, a kill-lock on the east door.
r = Room(11)
for x in range(20, 26):
    r.put(x, 5, 4, 11)             # ♦ gems
r.put(45, 10, 250, 10)             # · generator of lions (fg 10)
r.put(40, 15, 234, 12)             # Ω lion
r.put(10, 18, 229, 11)             # σ autosword fuel
r.put(58, 11, 237, 12)             # φ kill-lock
rooms[(2, 0)] = r

# (3,0) warren room: the colour-cycling room, sliders, a pusher and a word.
r = Room(5)
r.put(2, 2, 168, 1)                # ¿ warren robinett
r.put(20, 8, 18, 15)               # ↕ vertical slider
r.put(30, 8, 29, 15)               # ↔ horizontal slider
r.put(10, 15, 16, 15)              # ► pusher
r.put(45, 5, 226, 14)              # Γ word
rooms[(3, 0)] = r

# (0,1) yellow room: the yellow dude blocking the way south, a stranger, a candle, skates, soapstone, a word.
r = Room(14)
r.tile(30, 0, 32)                  # its north door as wide as the gift shop's south door
r.wall(1, 18, 27, 18)
r.wall(31, 18, 57, 18)
r.put(29, 18, 1, 14)               # ☺ dude in the gap
r.tile(28, 18, 219, 14); r.tile(30, 18, 219, 14)
r.put(10, 5, 2, 4, 12)             # ☻ stranger
r.put(15, 12, 141, 12)             # ì candle
r.put(20, 12, 91, 11)              # [ skates
r.put(25, 12, 22, 12)              # ▬ soapstone
r.put(40, 12, 21, 14)              # § word
rooms[(0, 1)] = r

# (1,1) inside cathedral: dark, with a light switch, an altar, and police fenced in with their jail.
r = Room(8)
r.put(1, 1, 168, 8)                # ¿ dark
r.put(5, 5, 9, 1)                  # ○ light switch
r.put(25, 15, 20, 7)               # ¶ altar
r.wall(40, 1, 40, 9)
r.wall(40, 9, 57, 9)
r.put(48, 5, 142, 9)               # Ä police
r.put(54, 3, 245, 7)               # ⌡ jail
rooms[(1, 1)] = r

# (2,1) frog room: the frog and its console triggers, the red crate, the green key, the blue lock.
r = Room(2)
r.put(3, 11, 173, 8)               # ¡ console off
r.put(5, 11, 173, 15)              # ¡ console on
r.put(11, 12, 148, 10)             # ö frog
r.wall(6, 1, 18, 4, 247, 9, 0)     # ≈ its pond to the north (told GO WATER, it walks up and dives in)
r.put(7, 15, 24, 14)               # ↑ GO and ≈ WATER words
r.put(9, 15, 247, 14)
r.put(20, 8, 254, 12)              # ■ red crate
r.put(25, 12, 12, 2)               # ♀ green key
r.wall(40, 1, 40, 20)
r.tile(40, 11, 32)
r.put(40, 11, 10, 15, 9)           # ◙ blue lock
rooms[(2, 1)] = r

# (3,1) island: a blimp overhead, a river crossed by the bridge, a shark, a laser on the island.
r = Room(3)
r.put(1, 1, 168, 5)                # ¿ blimp
r.wall(1, 12, 57, 14, 247, 9, 0)   # ≈ river
r.put(20, 13, 66, 9)               # B bridge
r.put(35, 13, 224, 7)              # α shark
r.put(50, 19, 206, 4)              # ╬ laser
r.put(10, 18, 2, 15, 2)            # ☻ where you start after Efti's mind-stone (player_color 2)
rooms[(3, 1)] = r

# (0,2) dungeon SW: turn-based (floor ░), cockroaches, their queen and an enemy-only wall.
r = Room(6, floor=176)
r.put(1, 1, 168, 3)                # ¿ turn based
r.tile(1, 1, 219, 6)
r.put(30, 5, 132, 6)               # ä cockroach
r.put(45, 15, 146, 6)              # Æ queen
r.put(29, 3, 8, 0)                 # ◘ enemy blocker
rooms[(0, 2)] = r

# (1,2) dungeon SE: the dragon behind its wall, a shooter and corner spikes.
r = Room(6)
r.wall(44, 6, 57, 16, 176, 8)
r.put(43, 11, 56, 2)               # 8 dragon
r.tile(43, 11, 32)
r.put(5, 5, 62, 7)                 # > shooter
r.put(1, 20, 35, 15)               # # corner spikes
r.put(57, 1, 35, 15)
rooms[(1, 2)] = r

# (2,2) wizard's hut: the red key, the keygen, the barber, the clock and time-machine buttons, a time lock,
# a fake wall, sword walls, a sign, the portal's twin, a mind-stone, a push-brick, paint, the found-items
# spawner, a centipede and a torch.
r = Room(9)
r.put(10, 5, 12, 4)                # ♀ red key
r.put(10, 12, 2, 15, 4)            # ☻ where you start after WIHICS (player_color 4)
r.put(30, 3, 248, 2)               # ° keygen
r.put(45, 3, 126, 14)              # ~ barber
for i, fg in enumerate((13, 4, 3, 2)):
    r.put(20 + i, 14, 167, fg)      # º clock buttons side by side: mode, +, -, alarm (Button.redraw writes the
                                    # time and alarm below them from x 18, at offsets 0, -1, -2, -3)
r.put(50, 14, 167, 12)             # º time-machine button
r.put(29, 21, 241, 3)              # ± time lock in the south door
r.tile(29, 21, 32)
r.put(58, 11, 252, 9)              # ⁿ fake wall in the east door
r.tile(58, 11, 219, 9)
r.put(58, 5, 253, 9)               # ² sword wall
r.tile(58, 5, 32)
r.put(0, 5, 156, 9)                # £ sword wall, a compass mark
r.tile(0, 5, 32)
r.put(5, 9, 174, 15)               # « too-short sign
r.put(54, 19, 240, 13, 5)          # ≡ portal
r.put(40, 18, 239, 7, 4)           # ∩ mind-stone
r.wall(52, 6, 52, 10)
r.put(52, 8, 165, 9)               # Ñ push-brick (in a wall)
r.put(15, 18, 85, 12)              # U paint
r.put(5, 17, 37, 7)                # % found-items spawner
r.put(35, 10, 233, 10)             # Θ centipede
r.put(3, 3, 157, 6)                # ¥ torch (only with a decaying torch)
rooms[(2, 2)] = r

# (3,2) utility room: no doors; its cells are templates.
r = Room(7, doors="")
blimp = [
    "       ___________________      ",
    "    __/                   \\__   ",
    "   /                         \\  ",
    "  |                           | ",
    "  |                           | ",
    "   \\__                     __/  ",
    "      \\___________________/     ",
    "            |_____|             ",
    "                                ",
]
for y, line in enumerate(blimp):
    for x, c in enumerate((line + " " * 32)[:32]):
        r.tile(27 + x, 11 + y, 32 if c == " " else ord(c), 7, 0 if c == " " else 9)
palette = [(219, 15, 14), (219, 15, 14), (219, 14, 12), (178, 14, 12), (178, 14, 12), (178, 12, 4),
           (177, 14, 12), (177, 12, 4), (177, 12, 4), (176, 14, 12), (176, 12, 4), (176, 12, 4),
           (178, 4, 0), (178, 4, 0), (177, 4, 0), (177, 4, 0), (177, 6, 0), (176, 4, 0),
           (176, 6, 0), (176, 6, 0), (176, 8, 0), (176, 8, 0), (250, 8, 0), (250, 8, 0), (249, 8, 0), (249, 8, 0)]
for x, cell in enumerate(palette):
    r.tile(x, 13, *cell)
for y in range(15, 18):
    for x in range(1, 6):
        r.tile(x, y, 219 if x in (2, 4) else 32, 9)
rows = [
    "\u2554═══════════════════\u2557",
    "\u2551 \u001b \u0019 \u0018 \u001a ≡ º ^ + - ",
    "                     ",
    "╚═══════════════════╝",
]
for y, line in enumerate(rows):
    line = (line + " " * 21)[:21]
    for x, c in enumerate(line):
        r.tile(x, 18 + y, c.encode("cp437")[0], 7, 0)
# the sigil the Sigil Maze draws (entity █, which spawns nothing)
sigil = [
    "    ###    ",
    "  ##   ##  ",
    " #   #   # ",
    "#   ###   #",
    " #   #   # ",
    "  ##   ##  ",
    "    ###    ",
]
for y, line in enumerate(sigil):
    for x, c in enumerate(line):
        if c == "#":
            r.put(24 + x, 7 + y, 219, 15)
rooms[(3, 2)] = r


def layer(get):
    out = bytearray()
    for ry in range(RH):
        for y in range(H):
            for rx in range(RW):
                room = rooms[(rx, ry)]
                for x in range(W):
                    out += bytes(get(room, x, y))
    return out


data = bytearray([RW, RH])
for x, y in SPECIAL:
    data += bytes([x, y])
data += layer(lambda room, x, y: room.bg[y][x])
data += layer(lambda room, x, y: room.ent[y][x])
data += layer(lambda room, x, y: (0, 0, 0))
path = os.path.join(os.path.dirname(os.path.abspath(__file__)), "Resources", "TXTWorld", "world.bytes")
os.makedirs(os.path.dirname(path), exist_ok=True)
with open(path, "wb") as f:
    f.write(data)
print(path, len(data), "bytes")
