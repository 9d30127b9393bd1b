using UnityEngine;

//an item the player has won: it slides in from offscreen, stays a while, and slides back out.
//kind 0 is an item of Items, kind 1 a word (item is its glyph): the game that awards a word gives its second half,
//which TXT World's mind-stones look for when the game returns
public class AwardItem : States.Entity {
	public enum Items { Compass = 4, Demons = 5, Snake = 6, Watch = 7 }

	const int slide_time = 60;
	const int show_time = 240;

	public SpritePool sp;
	public int item;
	public int kind;
	public Sprite sprite;
	public float scale = 1;
	public Vect2f offscreen = new Vect2f(0, -1000);
	public Vect2f onscreen = Vect2f.zero;
	public int time;

	public AwardItem(SpritePool sp, int item, int kind = 0) {
		this.sp = sp;
		this.item = item;
		this.kind = kind;
		sprite = Assets.load<Sprite>((kind == 1 ? "Common/Awards/word " : "Common/Awards/item ") + item);
		if (kind == 1 && !PermaState.word_bs.Contains(item)) {
			PermaState.word_bs.Add(item);
			PermaState.save(true);
		}
	}

	public override void activate() {
		position = offscreen;
	}

	public override void tick() {
		time++;
		float t;
		if (time < slide_time) {
			t = (float)time / slide_time;
		} else if (time < slide_time + show_time) {
			t = 1;
		} else {
			t = 1 - (float)(time - slide_time - show_time) / slide_time;
		}
		position = offscreen + (onscreen - offscreen) * Tools.smoothstep(Tools.clamp(t, 0, 1), 0, 1);
		if (time >= slide_time * 2 + show_time) {
			remove();
		}
	}

	public override void draw() {
		sp.draw(position, 0.1f, sprite, scale, scale);
	}
}
