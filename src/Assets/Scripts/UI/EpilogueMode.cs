/*
 * Runs the end-of-game mode. It hides the listed objects, disables saving from the pause popup and
 * turns notifications on. When a notification is closed, it waits half a second of real time and
 * loads the "sound test" level.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace LANDAREL {
	public class EpilogueMode : UIMode {
		public GameObject[] objects_hidden;
		bool going_to_credits;

		protected override void OnEnable() {
			base.OnEnable();

			for (int i = 0; i < objects_hidden.Length; ++i) {
				objects_hidden[i].SetActive(false);
			}

			InGame.Instance.popup_stack.SetButtonEnabled("pause", "SaveButton", false);
			InGame.Instance.NotificationsEnabled = true;
			InGame.Instance.OnNotificationCloseEvent += OnNoteClosed;
		}

		protected override void OnDisable() {
			InGame.Instance.OnNotificationCloseEvent -= OnNoteClosed;
			base.OnDisable();
		}

		public override void OnOK() {
		}
		public override void OnCancel() {
		}

		private void OnNoteClosed() {
			// The flag stops later closes from starting a second load.
			if (!going_to_credits) {
				going_to_credits = true;
				StartCoroutine(EnterCredits());
			}
		}

		IEnumerator EnterCredits() {
			yield return new WaitForSecondsRealtime(0.5f);
			Transition.LoadLevel("sound test", 0f, Color.black, string.Empty);
		}
	}
}
