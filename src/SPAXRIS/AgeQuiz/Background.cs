/*
 * Title-screen entity for the age quiz that instantiates the title prefab and two prompt prefabs.
 * On each tick it advances a counter that wraps after 120. The two prompts are shown in separate
 * windows of that cycle, so they blink alternately with blank gaps. Setting stopped hides both
 * prompts.
 */
using States;
using UnityEngine;

namespace GetAge {
  internal class Background : Entity {
    public int time;
    public bool stopped;
    public Background(GameObject title, GameObject push_button, GameObject push_space) {
      this.game_objects = new GameObject[3] {
        Object.Instantiate<GameObject>(title),
        Object.Instantiate<GameObject>(push_button),
        Object.Instantiate<GameObject>(push_space)
      };
    }

    public override void activate() {
      base.activate();
      this.game_objects[0].transform.localPosition = new Vector3(0.0f, 0.0f, 2f);
      this.game_objects[1].transform.localPosition = new Vector3(0.0f, -210f, 2f);
      this.game_objects[2].transform.localPosition = new Vector3(0.0f, -210f, 2f);
      this.setParents();
    }

    public override void tick() {
      base.tick();
      // time is compared before it is incremented, so at 121 the test passes, time becomes 122,
      // and it drops to 2; after the first cycle it runs from 2 to 121.
      if (this.time++ > 120)
        this.time -= 120;
      // The button prompt shows while time is below 30, and the space prompt only for 61 to 89, so
      // the two are never visible together.
      this.game_objects[1].SetActive(!this.stopped && this.time < 30);
      this.game_objects[2].SetActive(!this.stopped && this.time > 60 && this.time < 90);
    }
  }
}
