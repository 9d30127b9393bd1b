/*
 * Age-gate state that runs on tick() in three phases held in the state field. Phase 0 waits for
 * the warning dialog to close and then builds a title entity and three reels. Phase 1 stops the
 * reels one press at a time, derives an age and branches on it after a one-second fuse. Phase 2
 * asks questions for that age until five are right or two are wrong. Whenever a UI dialog is open,
 * tick() still animates entities, fuses and sounds but makes no phase decision, so every step
 * waits for the previous dialog to be dismissed.
 */
using System.Collections;
using System.Collections.Generic;
using States;
using UnityEngine;

namespace GetAge {
  internal class Question {
    public string question;
    public string[] answers;
    public int correct_answer;
    public int decade;

    /// <summary>
    /// Expects the keys question, answerA to answerD, correctAnswer and decade; a missing key
    /// throws on ToString or the casts.
    /// </summary>
    public Question(Hashtable h) {
      this.question = h["question"].ToString();
      this.answers = new string[4] {
        h["answerA"].ToString(),
        h["answerB"].ToString(),
        h["answerC"].ToString(),
        h["answerD"].ToString()
      };
      // The first character minus 'A' (65) gives an answer index, e.g. "C" yields 2, which matches
      // the order of the answers array.
      this.correct_answer = ((string) h["correctAnswer"])[0] - 65;
      // The decoded number is unboxed as float before it is converted, so the decoded value must
      // be a boxed float.
      this.decade = (int) (float) h["decade"];
    }
  }

  public class GetAge : State {
    private Camera game_camera;
    private Camera hud_camera;
    private UIController ui;
    private EntityGroup eg;
    /// <summary>
    /// Index of the next reel to stop. It is -1 until phase 0 sets it to 0, and reaches 3 once all
    /// reels are stopped.
    /// </summary>
    private int digit = -1;
    private int age;
    private int right;
    private int wrong;
    private DigitSelector[] digit_selector;
    private List<Question> questions;
    private List<int> age_appropriate_questions;
    private const int NONE = 0;
    private const int AGE = 1;
    private const int QUIZ = 2;
    /// <summary>
    /// Holds 0, 1 or 2, matching NONE, AGE and QUIZ; tick() compares it with the literals.
    /// </summary>
    private int state;
    private Background background;
    public GameObject title;
    public GameObject push_button;
    public GameObject push_space;
    public GameObject frame;
    public Sprite[] digits;
    public TextAsset json_questions;
    public SoundSet sounds;
    private AudioSource drumroll;

    public GetAge() {
      this.title = Assets.load<GameObject>("AgeQuiz/Prefabs/title.prefab");
      this.push_button = Assets.load<GameObject>("AgeQuiz/Prefabs/push-a-button.prefab");
      this.push_space = Assets.load<GameObject>("AgeQuiz/Prefabs/push-space-bar.prefab");
      this.frame = Assets.load<GameObject>("AgeQuiz/Prefabs/frame.prefab");
      this.digits = Assets.loadSpriteSheet<Sprite>("AgeQuiz/digits.png");
      this.json_questions = Assets.load<TextAsset>("AgeQuiz/agequiz.json");
      this.sounds = new SoundSet("AgeQuiz/sounds");
      this.game_camera = Object.Instantiate<Camera>(Resources.Load<Camera>("Common/Game Ortho Camera"));
      this.game_camera.transform.parent = this.state_object.transform;
      this.game_camera.backgroundColor = Color.black;
      this.game_camera.clearFlags = CameraClearFlags.SolidColor;
      this.hud_camera = Object.Instantiate<Camera>(Resources.Load<Camera>("Common/HUD Camera"));
      this.hud_camera.transform.parent = this.state_object.transform;
      this.hud_camera.transform.localPosition = new Vector3(0.0f, 0.0f, 1f);
      this.hud_camera.clearFlags = CameraClearFlags.Nothing;
      this.ui = new UIController(Object.Instantiate<GridRenderer>(Resources.Load<GridRenderer>("Common/CGA Text Grid")));
      this.ui.ui_renderer.transform.parent = this.state_object.transform;
      Transform transform = this.ui.ui_renderer.transform;
      transform.position = Tools.addPixelCenterOffset(transform.position);
      this.ui.dialog_center = 40;
      this.ui.dialog_width = 41;
      // Phase 0 setup only runs after this warning is dismissed, because tick() returns early
      // while a dialog is active.
      this.ui.openDialog("Warning:\n\nSPAXRIS contains elements which may be unsuitable for children.", null);
      this.eg = new EntityGroup(this);
      this.fuses = new FuseGroup();
      this.state = 0;
      this.loadQuestions();
    }

    public override bool canLeave() {
      // Leaving is allowed only once PermaState.found_demons is set.
      return PermaState.found_demons;
    }

    public override void cleanup() {
      base.cleanup();
      this.eg.cleanup();
    }

    private void loadQuestions() {
      this.questions = new List<Question>();
      foreach (Hashtable h in (ArrayList) MiniJSON.jsonDecode(this.json_questions.text))
        this.questions.Add(new Question(h));
    }

    private void findAgeAppropriateQuestions() {
      // Picks two decades from the age. For age 30: 1871 gives decades 1870 and 1880. For age 75:
      // 1826 gives 1820 and 1830.
      int num1 = 1887 - this.age + 14;
      int num2 = Mathf.FloorToInt(num1 / 10f) * 10;
      int num3 = num2 + 10;
      // For ages 18 to 21 the second decade would be 1890, and it is swapped for 1870, so those
      // ages use 1880 and 1870.
      if (num3 == 1890)
        num3 = 1870;
      this.age_appropriate_questions = new List<int>();
      for (int index = 0; index < this.questions.Count; ++index) {
        Question question = this.questions[index];
        if (question.decade == num2 || question.decade == num3)
          this.age_appropriate_questions.Add(index);
      }
    }

    public override void setBackground() {
      base.setBackground();
      // Stops a drumroll still playing and fades all music when the state goes to the background.
      if (this.drumroll != null)
        this.drumroll.Stop();
      MusicHandler.stopAll(1f);
    }

    public override void tick() {
      base.tick();
      this.ui.update();
      this.eg.tick();
      this.fuses.tick();
      this.sounds.tick();
      if (this.ui.active)
        return;
      // The reels start on 2, 9 and 8, but the first tick advances each one, so they first show 3,
      // 0 and 9.
      if (this.state == 0) {
        MusicHandler.play("AgeQuiz/suspense.mp3", 0.5f, false, true);
        this.eg.addEntity(this.background = new Background(this.title, this.push_button, this.push_space));
        this.digit_selector = new DigitSelector[3] {
          new DigitSelector(this.digits, this.frame, new Vect2f(-145f, -40f), 2, 10),
          new DigitSelector(this.digits, this.frame, new Vect2f(-10f, -40f), 9, 10),
          new DigitSelector(this.digits, this.frame, new Vect2f(125f, -40f), 8, 10)
        };
        foreach (Entity entity in this.digit_selector)
          this.eg.addEntity(entity);
        this.digit = 0;
        // Resetting time makes phase 1 ignore input until time exceeds 60.
        this.time = 0;
        this.state = 1;
      } else if (this.state == 1 && this.time > 60) {
        Conductor.tips.addTip("This is a slot machine, a.k.a. a \"one-armed bandit.\" Ancient museum operators used this to guard the entrance to their exhibits.", 5f, false, "thinking");
        // Each press stops the next reel from left to right; the digit < 3 check ignores presses
        // after the third.
        if (this.digit < 3 && (InputHandler.active_pad.any_down || InputHandler.mouse_down[0])) {
          this.sounds.play("bell", 0.7f, 1f, false);
          this.digit_selector[this.digit].stop();
          int num1;
          this.digit = num1 = this.digit + 1;
          if (num1 == 3) {
            // drumroll is non-null only if it was started after the second stop, so the oneshot
            // plays only in that case.
            if (this.drumroll != null) {
              this.drumroll.Stop();
              this.drumroll = null;
              this.sounds.play("oneshot", 1f, 1f, false);
            }
            this.fuses.addFuse(new Fuse(1f, me => {
              this.background.stopped = true;
              // Reels 0, 3 and 4 give age 34.
              this.age = this.digit_selector[0].current_digit * 100 + this.digit_selector[1].current_digit * 10 + this.digit_selector[2].current_digit;
              // The triple match is tested first, so 000, 555 or 999 all hit the jackpot whatever
              // the age.
              if (this.digit_selector[0].current_digit == this.digit_selector[1].current_digit && this.digit_selector[0].current_digit == this.digit_selector[2].current_digit) {
                MusicHandler.play("AgeQuiz/success.mp3", 0.5f, false, true);
                this.ui.openDialog("Jackpot! Maximum gems increased to 50!", new Pair<string, UIController.UICallback>("Okay", x => this.conductor.popTransition()));
                PermaState.max_gems = 50;
                PermaState.save(true);
              } else if (this.age < 18) {
                this.ui.openDialog("Sorry!\n\nSPAXRIS can only be played by adults or with an adult.\n\nPlease find an adult, come back, and try again.", new Pair<string, UIController.UICallback>("Okay", x => this.conductor.popTransition()));
                MusicHandler.play("AgeQuiz/failure.mp3", 0.5f, false, true);
              } else if (this.age > 75) {
                this.ui.openDialog("You're not " + this.age + "! Nobody that old plays video games.", new Pair<string, UIController.UICallback>("Okay", x => this.conductor.popTransition()));
                MusicHandler.play("AgeQuiz/failure.mp3", 0.5f, false, true);
              } else {
                MusicHandler.play("AgeQuiz/success.mp3", 0.5f, false, true);
                // Only ages 18 to 75 reach this branch. Pressing Okay enters phase 2 and builds
                // the question list before the next tick reads it.
                this.ui.openDialog("To prove that you're really " + this.age + ", please answer these five simple questions.", new Pair<string, UIController.UICallback>("Okay", x => {
                  this.state = 2;
                  this.findAgeAppropriateQuestions();
                  MusicHandler.play("AgeQuiz/aisle of man.mp3", 0.6f, true, true);
                }));
              }
            }, string.Empty));
          }
          // Runs after the second stop when the hundreds digit is 0 and the tens digit is 1 to 7,
          // so the final age will fall between 10 and 79.
          if (this.digit == 2 && this.digit_selector[0].current_digit == 0 && (this.digit_selector[1].current_digit >= 1 && this.digit_selector[1].current_digit <= 7))
            this.drumroll = this.sounds.play("drumroll", 0.7f, 1f, true);
        }
      } else if (this.state == 2 && this.right < 5 && this.wrong < 2) {
        // Picks an index into questions from the age-filtered list, not a position in that list.
        int index = Tools.randOfExhausted<int>("age quiz questions", 0.9f, this.age_appropriate_questions);
        Question q = this.questions[index];
        Pair<string, UIController.UICallback>[] options = new Pair<string, UIController.UICallback>[4];
        for (int i = 0; i < 4; ++i)
          options[i] = new Pair<string, UIController.UICallback>(q.answers[i], x => {
            if (x == q.correct_answer) {
              ++this.right;
              this.ui.openDialog("Correct.", null);
            } else if (++this.wrong == 1)
              this.ui.openDialog("Oops! You blew that one.\n\nIf you miss another, you can't possibly be " + this.age + ".", null);
            else
              this.ui.openDialog("You're a kid!\n\nShame on you for trying to deceive a friendly game like this.\n\nPlease play again when you're older.", new Pair<string, UIController.UICallback>("Okay", y => this.conductor.popTransition()));
          });
        this.ui.openDialog(q.question, options);
      } else if (this.state == 2 && this.right == 5) {
        // Reached once five answers are right; confirming replaces this state with the SPAXRIS
        // state.
        this.ui.openDialog("Thank you.\n\nAnd now, prepare to enter the world of SPAXRIS!", new Pair<string, UIController.UICallback>("I've never been more ready!", y => this.conductor.replaceTransition("SPAXRIS.SPAXRIS")));
      }
      if (this.state == 1)
        return;
      // Outside phase 1 the counter is forced to 45 every tick, so the next Background tick makes
      // it 46, inside neither prompt window, and both prompts stay hidden.
      this.background.time = 45;
    }
  }
}
