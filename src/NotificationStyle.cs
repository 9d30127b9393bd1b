/*
 * Asset settings for one notification channel. It holds the appear sound, icon, colours and
 * portrait used when showing a tip, plus the repeat-suppression and auto-open rules that
 * NotificationGroup.addTip applies.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "LandaRel/NotificationChannel")]
public class NotificationStyle : ScriptableObject {
    public string appear_sound = "ui_open";
    public Sprite note_icon;
    public Color note_icon_color;
    public Color popup_bg_color;
    public Color popup_text_color;
    public Sprite portrait;

    [Tooltip("Suppress identically worded repeats for ever and ever.")]
    public bool only_once;

    [Tooltip("Notification appears in opened state")]
    public bool auto_show;

    [Tooltip("Suppress identically worded repeats for the next N seconds. Not saved, assume newly loaded players will want reminder.")]
    public float session_cooldown_seconds;
}
