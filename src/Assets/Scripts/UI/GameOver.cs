/*
 * Game-over popup that offers to load the most recent save, shown only when one exists, or to exit
 * to the main menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LANDAREL {
	[AddComponentMenu("LandaRel/UI/Game Over")]
	public class GameOver : ModalPopup {
		public GameObject panel_root;

		protected InGame dead_game;

		private string most_recent_save;

		protected override void OnEnable() {
			base.OnEnable();
			dead_game = FindObjectOfType(typeof(InGame)) as InGame;
			UpdateGUI();
		}

		private void UpdateGUI() {
			var load_last_button = transform.Find("vertcontainer").Find("LoadLastButton");
			most_recent_save = SaveManager.Instance.FindMostRecentSave();
			load_last_button.gameObject.SetActive(most_recent_save != null);
		}

		private void OnDisable() {
		}

		public void LoadLastClicked() {
			MainMenu.LoadLastSave(popup_stack, most_recent_save);
		}

		public void ExitClicked() {
			popup_stack.ExitToMainMenu();
		}

		/// <summary>
		/// Only refreshes whether the load button is shown.
		/// </summary>
		public void ResetHighScoreClicked() {
			UpdateGUI();
		}

		/// <summary>
		/// Left empty so cancel input does nothing on this popup.
		/// </summary>
		public override void OnCancel(BaseEventData eventData) { }
	}
}
