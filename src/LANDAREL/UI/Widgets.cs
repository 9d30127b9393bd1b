using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LANDAREL {
	// A button whose press also plays on an animator (its own or one it is given, like the time panel's background).
	[AddComponentMenu("LandaRel/UI/Animated Button")]
	public class AnimatedButton : Button {
		Animator external_animator;

		public void SetAnimatorExternal(Animator anim) {
			external_animator = anim;
		}

		Animator Anim {
			get { return external_animator != null ? external_animator : GetComponent<Animator>(); }
		}

		// Looks pressed without a click (keyboard shortcuts for the same action).
		public void VisualPress() {
			var anim = Anim;
			if (anim != null) {
				anim.SetTrigger("Pressed");
			}
		}

		public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
			if (IsInteractable()) {
				VisualPress();
			}
			base.OnPointerClick(eventData);
		}
	}

	// Messages shown one after another on a Text (the HUD's error line), each for display_secs of real time.
	[AddComponentMenu("LandaRel/UI/Message Animation Queue")]
	public class MessageAnimationQueue : MonoBehaviour {
		public float display_secs = 2f;
		readonly Queue<string> queue = new Queue<string>();
		string showing;
		float shown_for;

		public bool Empty { get { return queue.Count == 0 && showing == null; } }

		public void Enqueue(string text) {
			if (text == showing || queue.Contains(text)) {
				return;
			}
			queue.Enqueue(text);
		}

		public void Clear() {
			queue.Clear();
			showing = null;
			SetText(string.Empty);
		}

		void Update() {
			if (showing != null) {
				shown_for += Time.unscaledDeltaTime;
				if (shown_for < display_secs) {
					return;
				}
				showing = null;
				SetText(string.Empty);
			}
			if (queue.Count > 0) {
				showing = queue.Dequeue();
				shown_for = 0;
				SetText(showing);
			}
		}

		void SetText(string text) {
			var txt = GetComponent<Text>();
			if (txt != null) {
				txt.text = text;
			}
		}
	}
}
