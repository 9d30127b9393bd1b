using UnityEngine;

namespace GetAge {
  // What the AgeQuiz/Prefabs folder holds (the title and the two blinking prompts, the reel frame), and the
  // digits sheet cut into its ten sprites, 0 to 9.
  internal static class Prefabs {
    [RuntimeInitializeOnLoadMethod]
    static void registerPrefabs() {
      foreach (string name in new string[] { "title", "push-a-button", "push-space-bar", "frame" }) {
        string sprite_name = name;
        Resources.Register("AgeQuiz/Prefabs/" + sprite_name, () => makeSprite(sprite_name));
      }
      for (int i = 0; i < 10; ++i) {
        string digit_name = "digits_" + i;
        Resources.Register("AgeQuiz/digits/" + digit_name, () => Resources.Placeholder(typeof(Sprite), digit_name));
      }
    }

    static GameObject makeSprite(string name) {
      GameObject go = new GameObject(name);
      go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("AgeQuiz/Images/" + name);
      return go;
    }
  }
}
