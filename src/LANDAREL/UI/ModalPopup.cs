using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LANDAREL {
	// A popup shown by a ModalPopupStack (its parent). Cancel closes it.
	[AddComponentMenu("LandaRel/UI/Modal Popup")]
	public class ModalPopup : MonoBehaviour, ICancelHandler {
		[HideInInspector]
		public ModalPopupStack popup_stack;

		protected virtual void OnEnable() {
			popup_stack = GetComponentInParent<ModalPopupStack>();
		}

		public virtual void OnCancel(BaseEventData eventData) {
			popup_stack.Pop();
		}

		// Keyboard and pad focus go through the container's selectables in hierarchy order; the first gets it now.
		protected void SetHierarchyOrderToTabOrder(Transform container) {
			if (container == null || EventSystem.current == null) {
				return;
			}
			foreach (var sel in container.GetComponentsInChildren<Selectable>()) {
				if (sel.IsInteractable()) {
					EventSystem.current.SetSelectedGameObject(sel.gameObject);
					return;
				}
			}
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	// The stack of popups on screen. Each popup is a child object named as its state; only the top one is
	// active. "none" is the base state (no popup, the game runs).
	[AddComponentMenu("LandaRel/UI/Modal Popup Stack")]
	public class ModalPopupStack : MonoBehaviour {
		public string main_menu_scene = MainMenu.SCENE_NAME;
		public Action<string> on_popup_changed = delegate (string name) { };
		readonly List<string> stack = new List<string>();
		Action on_confirm;

		public string GetState() {
			return stack.Count > 0 ? stack[stack.Count - 1] : null;
		}

		public void Push(string name) {
			Show(GetState(), false);
			stack.Add(name);
			Show(name, true);
			on_popup_changed(name);
		}

		public void Pop() {
			if (stack.Count > 0) {
				Show(GetState(), false);
				stack.RemoveAt(stack.Count - 1);
			}
			Show(GetState(), true);
			on_popup_changed(GetState());
		}

		void Show(string name, bool show) {
			if (name == null) {
				return;
			}
			var popup = transform.Find(name);
			if (popup != null) {
				popup.gameObject.SetActive(show);
			}
		}

		public void FlashError(string text) {
			Flash(text);
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("faerie_err");
		}

		public void FlashInfo(string text) {
			Flash(text);
		}

		void Flash(string text) {
			Debug.Log("popup: " + text);
			var flash = transform.Find("flash");
			if (flash != null) {
				flash.GetComponent<MessageAnimationQueue>().Enqueue(text);
			}
		}

		// Shows the "confirm" popup with the question; its Yes button calls on_yes.
		public void PushConfirmDialog(string text, Action on_yes) {
			on_confirm = on_yes;
			var confirm = transform.Find("confirm");
			confirm.Find("text").GetComponent<Text>().text = text;
			Push("confirm");
		}

		public void ConfirmYes() {
			var action = on_confirm;
			on_confirm = null;
			Pop();
			if (action != null) {
				action();
			}
		}

		public void ConfirmNo() {
			on_confirm = null;
			Pop();
		}

		public void ExitToMainMenu() {
			Time.timeScale = 1f;
			Transition.LoadLevel(main_menu_scene, 0.5f);
		}

		public void SetButtonEnabled(string popup_name, string button_name, bool enabled) {
			var popup = transform.Find(popup_name);
			foreach (var button in popup.GetComponentsInChildren<Button>(true)) {
				if (button.name == button_name) {
					button.interactable = enabled;
				}
			}
		}
	}
}
