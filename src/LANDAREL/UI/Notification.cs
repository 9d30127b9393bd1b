/*
 * A notification icon that slides between stack slots and pulses until viewed. show activates it
 * and wires its button to ask the parent NotificationGroup to view it. moveTo jumps at once, while
 * tweenTo starts an eased slide that Update advances in unscaled time, so it still moves while the
 * game is paused. Setting Style copies the style's sprite and colour onto the icon.
 */
using UnityEngine;
using UnityEngine.UI;

// One tip in the NotificationGroup's stack: an icon button that opens it, flashing until it has been viewed.
public class Notification : MonoBehaviour {
    public GameObject view_button;
    public Image icon;
    public string text;
    public Vector3? cam_focus;
    public Sprite portrait_override;
    /// <summary>
    /// While this is zero or less, Update pulses the icon's alpha; a positive value stops the
    /// pulse.
    /// </summary>
    public float flash_timeout = 0;
    public float tween_secs = 0.25f;
    NotificationStyle style;
    Vector2 tween_from, tween_to;
    /// <summary>
    /// 1 means no slide is running; tweenTo sets it to 0.
    /// </summary>
    float tween_time = 1;

    public NotificationStyle Style {
        get { return style; }
        set {
            style = value;
            if(icon != null) {
                icon.sprite = style.note_icon;
                icon.color = style.note_icon_color;
            }
        }
    }

    // The size of the view button: the stack's spacing.
    public Rect ViewButtonDims {
        get { return (view_button.transform as RectTransform).rect; }
    }

    RectTransform Rect { get { return transform as RectTransform; } }

    public void show() {
        gameObject.SetActive(true);
        view_button.SetActive(true);
        // The group is looked up at click time, so the notification must still sit under a
        // NotificationGroup when clicked.
        view_button.GetComponent<Button>().onClick.AddListener(delegate { GetComponentInParent<NotificationGroup>().view(this); });
    }

    public void destroy() {
        Destroy(gameObject);
    }

    public void moveTo(float x, float y) {
        // Ending any slide in progress here stops Update from pulling it back toward an old
        // target.
        tween_time = 1;
        Rect.anchoredPosition = tween_to = new Vector2(x, y);
    }

    public void tweenTo(float x, float y) {
        tween_from = Rect.anchoredPosition;
        tween_to = new Vector2(x, y);
        tween_time = 0;
    }

    void Update() {
        if(tween_time < 1) {
            // With tween_secs 0.25 at 60 fps each frame adds about 0.067, so the slide takes about
            // 15 frames; SmoothStep eases both ends.
            tween_time = Mathf.Min(1, tween_time + Time.unscaledDeltaTime / tween_secs);
            Rect.anchoredPosition = Vector2.Lerp(tween_from, tween_to, Mathf.SmoothStep(0, 1, tween_time));
        }
        if(flash_timeout <= 0 && icon != null) {
            var c = icon.color;
            // Alpha swings between 0.5 and 1; |sin(4t)| repeats every pi/4, about 0.79 s.
            c.a = 0.5f + 0.5f * Mathf.Abs(Mathf.Sin(Time.unscaledTime * 4));
            icon.color = c;
        }
    }
}
