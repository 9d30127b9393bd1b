using UnityEngine;
using System;

//a text-mode screen: a framebuffer of character cells (glyph, foreground, background) drawn as one mesh.
//colour 16 is transparent. Cells are numbered from the top left.
public class GridRenderer : MonoBehaviour {
	//planes of a cell (also used by TXTWorld's room definitions)
	public const int CHARACTER = 0;
	public const int FGC = 1;
	public const int BGC = 2;
	public const int IS_ON_FIRE = 4;

	public int map_width = 80;
	public int map_height = 25;
	public int tile_width = 16;
	public int tile_height = 28;
	/// <summary>
	/// writeChar stores a character minus this offset; GridView adds it back before looking up the
	/// glyph.
	/// </summary>
	public int printable_offset = 0; //the framebuffer holds char - printable_offset
	public int default_tile = 0; //what clear() fills with
	public Texture texture; //the font
	/// <summary>
	/// The default shares the static ega array, so writing to this clut also changes ega;
	/// makePrefab gives each grid its own copy.
	/// </summary>
	public Color[] clut = ega;

	[NonSerialized] public int[,,] framebuffer;
	[NonSerialized] public int[,,] shown; //the framebuffer as of the last rebuildFramebufferMesh()

	public static Color[] ega = {
		new Color(0, 0, 0), new Color(0, 0, 0.667f), new Color(0, 0.667f, 0), new Color(0, 0.667f, 0.667f),
		new Color(0.667f, 0, 0), new Color(0.667f, 0, 0.667f), new Color(0.667f, 0.333f, 0), new Color(0.667f, 0.667f, 0.667f),
		new Color(0.333f, 0.333f, 0.333f), new Color(0.333f, 0.333f, 1), new Color(0.333f, 1, 0.333f), new Color(0.333f, 1, 1),
		new Color(1, 0.333f, 0.333f), new Color(1, 0.333f, 1), new Color(1, 1, 0.333f), new Color(1, 1, 1),
		new Color(0, 0, 0, 0), new Color(1, 0.8f, 0.6f)
	};
	public static Color[] c64 = {
		new Color(0, 0, 0), new Color(1, 1, 1), new Color(0.533f, 0, 0), new Color(0.667f, 1, 0.933f),
		new Color(0.8f, 0.267f, 0.8f), new Color(0, 0.8f, 0.333f), new Color(0, 0, 0.667f), new Color(0.933f, 0.933f, 0.467f),
		new Color(0.867f, 0.533f, 0.333f), new Color(0.4f, 0.267f, 0), new Color(1, 0.467f, 0.467f), new Color(0.2f, 0.2f, 0.2f),
		new Color(0.467f, 0.467f, 0.467f), new Color(0.667f, 1, 0.4f), new Color(0, 0.533f, 1), new Color(0.733f, 0.733f, 0.733f),
		new Color(0, 0, 0, 0), new Color(1, 0.8f, 0.6f)
	};

	void Awake() {
		// The buffers are sized from map_width and map_height, so changing the size afterwards
		// needs Awake to run again.
		framebuffer = new int[map_width, map_height, 3];
		shown = new int[map_width, map_height, 3];
		// Background 16 is the transparent colour, so a new grid shows nothing.
		clear(0, 16);
		rebuildFramebufferMesh();
	}

	public void clear(int fg, int bg) {
		clearRect(0, 0, map_width, map_height, fg, bg);
	}

	//right and bottom are exclusive
	public void clearRect(int left, int top, int right, int bottom, int fg, int bg) {
		// The rectangle is clipped to the grid; negative or oversized bounds are allowed.
		for (int x = Mathf.Max(left, 0); x < right && x < map_width; x++) {
			for (int y = Mathf.Max(top, 0); y < bottom && y < map_height; y++) {
				framebuffer[x, y, CHARACTER] = default_tile;
				framebuffer[x, y, FGC] = fg;
				framebuffer[x, y, BGC] = bg;
			}
		}
	}

	public void writeChar(Vect2i at, char c, int fg, int bg = 16) {
		// Writes that fall off the grid are dropped.
		if (at.x < 0 || at.y < 0 || at.x >= map_width || at.y >= map_height) return;
		framebuffer[at.x, at.y, CHARACTER] = c - printable_offset;
		framebuffer[at.x, at.y, FGC] = fg;
		framebuffer[at.x, at.y, BGC] = bg;
	}

	public void renderText(Vect2i at, string s, int fg, int bg) {
		Vect2i p = at;
		foreach (char c in s) {
			if (c == '\n') {
				// A newline goes back to the starting column of the next row. Text never wraps,
				// and whatever runs past the right edge is lost.
				p = new Vect2i(at.x, p.y + 1);
				continue;
			}
			writeChar(p, c, fg, bg);
			p.x++;
		}
	}

	//in Unity this rebuilds the grid's mesh; what it shows is kept
	public void rebuildFramebufferMesh() {
		// A multidimensional Array.Copy copies the elements flat, which needs both arrays to have
		// the same shape; Awake allocates them together.
		Array.Copy(framebuffer, shown, framebuffer.Length);
	}

	//the top left corner of the grid in world space (the grid is centred on its transform)
	Vector3 topLeft() {
		// An 80x25 grid of 16x28 tiles puts the corner at (-640, 350) from the transform.
		return transform.position + new Vector3(-map_width * tile_width / 2f, map_height * tile_height / 2f, 0);
	}

	public Vect2f positionAtTile(Vect2f tile) {
		Vector3 tl = topLeft();
		// Tile y grows downward while world y grows upward.
		return new Vect2f(tl.x + tile.x * tile_width, tl.y - tile.y * tile_height);
	}

	public Vect2i tileAtPosition(Vect2f pos) {
		Vector3 tl = topLeft();
		// FloorToInt makes positions left of or above the grid give negative tiles.
		return new Vect2i(Mathf.FloorToInt((pos.x - tl.x) / tile_width), Mathf.FloorToInt((tl.y - pos.y) / tile_height));
	}

	//the mouse in window pixels
	public Vect2i tileAtScreenPosition(Vect2f screen) {
		// Subtracting half of the 1280x720 frame puts the frame's centre at world (0, 0).
		return tileAtPosition(screenPosToFramebufferPos(screen) - new Vect2f(640, 360));
	}

	//window pixels to the 1280x720 frame the cameras render (origin bottom left, y up)
	public static Vect2f screenPosToFramebufferPos(Vect2f screen) {
		// In a 1920x1080 window, the point (960, 540) becomes (640, 360).
		return new Vect2f(screen.x * 1280f / Screen.width, screen.y * 720f / Screen.height);
	}

	//the prefabs callers load: an 80x25 EGA grid, and 80x45 CGA and C64 grids
	[RuntimeInitializeOnLoadMethod]
	static void registerPrefabs() {
		// At 16x28 tiles, EGA fills 1280x700; at 16x16, CGA and C64 fill the full 1280x720.
		Resources.Register("Common/EGA Text Grid", () => makePrefab("EGA Text Grid", 80, 25, 16, 28, ega));
		Resources.Register("Common/CGA Text Grid", () => makePrefab("CGA Text Grid", 80, 45, 16, 16, ega));
		Resources.Register("Common/C64 Text Grid", () => makePrefab("C64 Text Grid", 80, 45, 16, 16, c64));
	}

	static GameObject makePrefab(string name, int width, int height, int tw, int th, Color[] clut) {
		GameObject go = new GameObject(name);
		go.layer = LayerMask.NameToLayer("HUD");
		GridRenderer gr = go.AddComponent<GridRenderer>();
		gr.map_width = width;
		gr.map_height = height;
		gr.tile_width = tw;
		gr.tile_height = th;
		// The clone keeps palette edits on one grid from reaching ega or c64.
		gr.clut = (Color[])clut.Clone();
		gr.texture = Resources.Load<Texture2D>("Common/Fonts/" + name);
		// AddComponent already ran Awake at the default 80x25. Running it again reallocates the
		// buffers at the size set above.
		gr.Awake();
		return go;
	}
}
