/*
 * Keeps per-tick input state: tick compares what is held now with what was held last tick, giving
 * held, pressed and released flags for keys, mouse buttons and four pads, and makes the last pad
 * touched active_pad. The flags hold until the next tick; reset clears them.
 */
using UnityEngine;
using System.Collections;

//one game pad: buttons as held/pressed this tick, sticks with y positive DOWN
public class Pad {
	public int number;
	public bool a, b, x, y, lb, rb, start;
	public bool a_down, b_down, x_down, y_down, lb_down, rb_down, start_down, any_down;
	public Vect2i four_way, eight_way, d_pad;
	public Vect2f left_stick;

	public Pad(int number) {
		this.number = number;
	}

	bool button(int i) {
		// Unity numbers joystick buttons in blocks of 20, so pad 2 button 0 is Joystick2Button0.
		return Input.GetKey((KeyCode)((int)KeyCode.Joystick1Button0 + (number - 1) * 20 + i));
	}

	public void tick() {
		bool[] now = { button(0), button(1), button(2), button(3), button(4), button(5), button(7) };
		// The _down flags read last tick's fields, so they must be set before those are
		// overwritten on the next line.
		a_down = now[0] && !a; b_down = now[1] && !b; x_down = now[2] && !x; y_down = now[3] && !y;
		lb_down = now[4] && !lb; rb_down = now[5] && !rb; start_down = now[6] && !start;
		a = now[0]; b = now[1]; x = now[2]; y = now[3]; lb = now[4]; rb = now[5]; start = now[6];
		any_down = a_down || b_down || x_down || y_down || lb_down || rb_down || start_down;

		left_stick = new Vect2f(Input.GetAxisRaw("Joy" + number + " X"), Input.GetAxisRaw("Joy" + number + " Y"));
		d_pad = new Vect2i(Mathf.RoundToInt(Input.GetAxisRaw("Joy" + number + " DPad X")), Mathf.RoundToInt(Input.GetAxisRaw("Joy" + number + " DPad Y")));

		eight_way = d_pad;
		if (eight_way == Vect2i.zero) {
			// With the d-pad at rest the stick counts once an axis passes 0.5: (0.3, -0.8) gives
			// (0, -1).
			eight_way = new Vect2i(Mathf.Abs(left_stick.x) > 0.5f ? (int)Mathf.Sign(left_stick.x) : 0, Mathf.Abs(left_stick.y) > 0.5f ? (int)Mathf.Sign(left_stick.y) : 0);
		}
		four_way = eight_way;
		if (four_way.x != 0 && four_way.y != 0) {
			// A diagonal keeps the stick's larger axis: stick (0.7, 0.9) gives (0, 1); a d-pad
			// diagonal with the stick at rest keeps x, since 0 >= 0.
			if (Mathf.Abs(left_stick.x) >= Mathf.Abs(left_stick.y)) four_way.y = 0;
			else four_way.x = 0;
		}
	}

	public bool touched() {
		return any_down || eight_way != Vect2i.zero;
	}
}

//keyboard, mouse and pads, read once per tick
public static class InputHandler {
	const int KEY_COUNT = 330;
	public static bool[] keys = new bool[KEY_COUNT];
	public static bool[] keys_down = new bool[KEY_COUNT];
	public static bool[] keys_up = new bool[KEY_COUNT];
	public static int last_key;
	public static Vect2f mouse;
	public static bool[] mouse_buttons = new bool[3];
	public static bool[] mouse_down = new bool[3];
	public static Pad[] pads = { new Pad(1), new Pad(2), new Pad(3), new Pad(4) };
	public static Pad active_pad = pads[0];

	public static void tick() {
		for (int i = 0; i < KEY_COUNT; i++) {
			bool held = Input.GetKey((KeyCode)i);
			keys_down[i] = held && !keys[i];
			keys_up[i] = !held && keys[i];
			keys[i] = held;
			// If several keys go down on one tick, the highest KeyCode wins; last_key returns to 0
			// once that key is released.
			if (keys_down[i]) last_key = i;
		}
		if (last_key != 0 && !keys[last_key]) last_key = 0;

		mouse = new Vect2f(Input.mousePosition.x, Input.mousePosition.y);
		for (int i = 0; i < 3; i++) {
			bool held = Input.GetMouseButton(i);
			mouse_down[i] = held && !mouse_buttons[i];
			mouse_buttons[i] = held;
		}

		foreach (Pad pad in pads) {
			pad.tick();
			// Among pads touched on the same tick, the highest-numbered one ends up active.
			if (pad.touched()) active_pad = pad;
		}
	}

	public static void reset() {
		// With fresh arrays, a key still held on the next tick reads as newly pressed.
		keys = new bool[KEY_COUNT];
		keys_down = new bool[KEY_COUNT];
		keys_up = new bool[KEY_COUNT];
		last_key = 0;
		mouse_buttons = new bool[3];
		mouse_down = new bool[3];
		pads = new Pad[] { new Pad(1), new Pad(2), new Pad(3), new Pad(4) };
		active_pad = pads[0];
	}

	public static int rand(int max) { return Random.Range(0, max); }
	public static int rand(int min, int max) { return Random.Range(min, max); }
	public static float rand(float max) { return Random.Range(0f, max); }
	public static float rand(float min, float max) { return Random.Range(min, max); }
}
