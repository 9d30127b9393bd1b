/*
 * Wraps one NotificationGroup made from a prefab under the given canvas, shifted left by
 * right_offset and given the sound callback. add looks up a style asset by name on every call and
 * hands the tip to the group. While enabled is false, add drops tips, but clear and OnNoteClosed
 * still reach the group.
 */
using System;
using UnityEngine;

namespace LANDAREL {
	// The game's notifications: a NotificationGroup (Resources "notifications/group") on the screen canvas,
	// offset from the right edge, with the styles by name from Resources "notifications/styles/".
	public class Notifications {
		NotificationGroup group;
		public bool enabled = true;

		public Notifications(Canvas ui_root, Action<string> play_sound, float right_offset) {
			var obj = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("notifications/group"), ui_root.transform, false);
			var rect = obj.transform as RectTransform;
			// Only x changes: right_offset 200 puts the group at x -200, keeping the prefab's y.
			rect.anchoredPosition = new Vector2(-right_offset, rect.anchoredPosition.y);
			group = obj.GetComponent<NotificationGroup>();
			group.Init(play_sound);
		}

		public Action OnNoteClosed {
			get { return group.OnNoteClosed; }
			set { group.OnNoteClosed = value; }
		}

		public void clear() {
			group.Clear();
		}

		public void add(string text, string style_name, float delay, Vector3? cam_focus = null, Sprite portrait = null, bool auto_show = false) {
			if (!enabled) {
				return;
			}
			var style = Resources.Load<NotificationStyle>("notifications/styles/" + style_name);
			// An unknown style logs an error and the tip is dropped, not shown unstyled.
			if (style == null) {
				Debug.LogError("No notification style " + style_name);
				return;
			}
			group.addTip(text, style, portrait, cam_focus, delay, auto_show);
		}
	}
}
