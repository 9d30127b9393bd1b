/*
 * Slot-machine reel entity with one sprite showing a digit. It counts down next_digit each tick
 * and advances current_digit modulo 10 when the count drops below zero. stop() freezes it, after
 * which GetAge reads current_digit as the chosen digit.
 */
using States;
using UnityEngine;

namespace GetAge {
  internal class DigitSelector : Entity {
    public Sprite[] sprites;
    public SpriteRenderer sr;
    public bool stopped;
    public int current_digit;
    public int next_digit;
    public int next_digit_timeout;

    public DigitSelector(Sprite[] sprites, GameObject frame, Vect2f position, int start, int next_digit_timeout) {
      this.next_digit = 0;
      this.next_digit_timeout = next_digit_timeout;
      this.sprites = sprites;
      this.position = position;
      // The sprite lives on a fresh GameObject placed on the "Game" layer.
      this.game_objects = new GameObject[1] { new GameObject() };
      this.sr = this.game_objects[0].AddComponent<SpriteRenderer>();
      this.game_objects[0].layer = LayerMask.NameToLayer("Game");
      this.current_digit = start;
    }

    public override void activate() {
      base.activate();
      this.sr.transform.localPosition = new Vector3(this.position.x, this.position.y, 1.9f);
      this.sr.transform.localScale = new Vector3(100f, 100f, 1f);
      // next_digit starts at 0, so this tick drops it to -1 and advances at once; with start 2 the
      // first digit shown is 3, and the sprite is assigned here.
      this.tick();
      this.setParents();
    }

    public void stop() {
      this.stopped = true;
    }

    public override void tick() {
      base.tick();
      if (this.stopped)
        return;
      int num1;
      // After a reset to next_digit_timeout the digit advances on every (timeout + 1)th tick, e.g.
      // every 11 ticks for a timeout of 10.
      this.next_digit = num1 = this.next_digit - 1;
      if (num1 >= 0)
        return;
      this.next_digit = this.next_digit_timeout;
      this.current_digit = (this.current_digit + 1) % 10;
      this.sr.sprite = this.sprites[this.current_digit];
    }
  }
}
