/*
 * Keeps a vertical stack of notification tips, with at most one opened in the shared popup. Init
 * must be called first: it loads the notice prefab, measures stack and popup sizes, and subscribes
 * UpdateInput to InControl's update. addTip filters repeats, then a coroutine parents the tip
 * after its delay and either opens it or parks it at the top. view, minimize and close change the
 * active tip, and positionTips re-lays the list after each change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using InControl;

public class NotificationGroup : MonoBehaviour {
    GameObject note_prefab;
    List<Notification> tips = new List<Notification>();
    Notification active_tip = null;
    /// <summary>
    /// Keys are text hash codes, and values are the realtimeSinceStartup at which the cooldown
    /// ends. Kept for the session only.
    /// </summary>
    Dictionary<int, float> tip_to_cooldown_secs = new Dictionary<int, float>();
    PlayerAction show_hide_button;
    ButtonHelp button_help;
    public Text popup_text;
    public GameObject popup;
    public Image portrait;
    public Image background;
    float stack_item_height;
    float stack_item_width;
    float opened_item_height;
    public System.Action<string> play_sound_fn;

    public System.Action OnNoteClosed = () => { };

    public void Init(System.Action<string> play_sound_fn) {
        this.play_sound_fn = play_sound_fn;
        note_prefab = Resources.Load<GameObject>("notifications/notice");
        stack_item_height = note_prefab.GetComponent<Notification>().ViewButtonDims.height;
        stack_item_width = note_prefab.GetComponent<Notification>().ViewButtonDims.width;

        var popup_rect = popup.transform as RectTransform;
        opened_item_height = popup_rect.rect.height;

        show_hide_button = EventSystem.current.GetComponent<InputModuleActionAdapter>().actions.NotificationToggle;
        button_help = transform.FindChild("buttonhelp").gameObject.GetComponent<ButtonHelp>();
        InputManager.OnUpdate += UpdateInput;
    }

    public void Clear() {
        close();
        foreach(var tip in tips) {
            tip.destroy();
        }
        tips.Clear();
    }

    void OnDestroy() {
        InputManager.OnUpdate -= UpdateInput;
    }

    public void addTip(string text, NotificationStyle style, Sprite portrait_override, Vector3? cam_focus, float delay, bool auto_show) {
        // The only_once mark is stored and saved before the duplicate and cooldown checks, so a
        // tip rejected by those still counts as shown.
        if(style.only_once) {
            if(PermaState.tips_shown.ContainsKey(text)) {
                return;
            }
            PermaState.tips_shown[text] = true;
            PermaState.save(false);
        }
        // A tip already waiting with the same text and camera focus is not added again.
        foreach(var tip in tips) {
            if(tip.text == text && tip.cam_focus == cam_focus) {
                return;
            }
        }

        // Example: a 30-second cooldown added at time 100 stores 130. The same text at 120 is
        // dropped, and at 131 it is accepted and stores 161.
        if(style.session_cooldown_seconds > 0) {
            var hash = text.GetHashCode();
            if( tip_to_cooldown_secs.ContainsKey(hash) && Time.realtimeSinceStartup < tip_to_cooldown_secs[hash]) {
                return;
            }
            tip_to_cooldown_secs[hash] = style.session_cooldown_seconds + Time.realtimeSinceStartup;
        }

        Debug.Log("Added tip: " + text);
        var new_tip = GameObject.Instantiate(note_prefab).GetComponent<Notification>();
        new_tip.Style = style;
        new_tip.text = text;
        new_tip.cam_focus = cam_focus;
        new_tip.portrait_override = portrait_override;

        StartCoroutine(addTip(new_tip, delay, auto_show || style.auto_show));
    }

    void UpdateInput(ulong unused1, float unused2) {
        // The button hint shows only while tips wait and none is open. The toggle opens the front
        // tip or closes the open one.
        button_help.gameObject.SetActive(tips.Count>0 && active_tip==null);
        if(show_hide_button.WasPressed) {
            if(active_tip==null && tips.Count>0) {
                view(tips[0]);
            } else {
                close();
            }
        }
    }

    IEnumerator addTip(Notification tip, float delay_secs, bool auto_show) {
        if(delay_secs>0f) {
            yield return new WaitForSeconds(delay_secs);
        }

        tip.transform.SetParent(transform, false);
        tips.Add(tip);
        play_sound_fn(tip.Style.appear_sound);
        tip.show();

        if(auto_show && active_tip==null) {
            view(tip);
        } else {
            // A tip that is not opened starts at the top of the group's rect and is then tweened
            // into place by positionTips.
            tip.moveTo(0, (transform as RectTransform).rect.yMax);
        }
        positionTips();
    }

    /// <summary>
    /// Example with stack height 40 and popup height 120: with no open tip, index 2 is at 80. With
    /// one open, index 0 and index 1 both get 120 and index 2 gets 160. The open tip at index 0 is
    /// set apart by its x offset in positionTips.
    /// </summary>
    public float yAtIndex(float index) {
        var top = index * stack_item_height;
        if(active_tip != null) {
            top += opened_item_height;
            if(index != 0) {
                top -= stack_item_height;
            }
        }
        return top;
    }

    public void positionTips() {
        var left = -stack_item_width;
        for(int idx=0; idx<tips.Count; ++idx) {
            tips[idx].tweenTo(
                tips[idx] == active_tip ? left:0,
                yAtIndex(idx)
            );
        }
    }

    public void close() {
        if(active_tip != null) {
            popup.GetComponent<Animator>().Play("notification_close");
            // The closed tip leaves the list, unlike minimize, which keeps it in the stack with
            // its view button shown again.
            tips.Remove(active_tip);
            active_tip = null;
            play_sound_fn("ui_close");
            positionTips();
            OnNoteClosed();
        }
    }

    public void minimize() {
        if(active_tip != null) {
            popup.GetComponent<Animator>().Play("notification_close");
            active_tip.view_button.SetActive(true);
            // Parks the former active tip left of the stack at half the popup height, before
            // positionTips tweens it back into line.
            active_tip.moveTo(-stack_item_width, opened_item_height/2f);
            active_tip = null;
            play_sound_fn("ui_close");
            positionTips();
        }
    }

    public void view(Notification tip) {
        if(active_tip != null) {
            active_tip.view_button.SetActive(true);
        }
        var anim = active_tip == null ? "notification_open": "notification_closeopen";
        play_sound_fn("ui_click");
        active_tip = tip;
        tip.view_button.SetActive(false);
        tip.flash_timeout = 1; 
        // Moving the tip to index 0 keeps the open tip first, which yAtIndex assumes.
        tips.Remove(tip);
        tips.Insert(0, tip);
        positionTips();

        popup_text.text = tip.text;
        popup_text.color = tip.Style.popup_text_color;
        background.color = tip.Style.popup_bg_color;
        portrait.sprite = tip.portrait_override ?? tip.Style.portrait;
        popup.SetActive(true);
        popup.GetComponent<Animator>().Play(anim);

        var cam_focus = tip.cam_focus;
        if(Camera.main != null) {
            var camera = Camera.main.GetComponent<LANDAREL.GoToCamera>();
            // The camera moves only when the tip has a focus point and the main camera has a
            // GoToCamera, using the DraggableCamera default zoom.
            if(camera != null && cam_focus != null) {
                var zoom = camera.GetComponent<LANDAREL.DraggableCamera>().zoom_default;
                camera.GoTo(cam_focus.Value, zoom, 1f);
            }
        }
    }
}
