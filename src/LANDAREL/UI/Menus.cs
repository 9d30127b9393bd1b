/*
 * Runs the title screen's buttons through a ModalPopupStack: the base "none" state goes on at
 * start, New Game opens a popup with a generated village name, and Start checks the typed name
 * before starting a game with a random seed. LoadLastSave opens a named save and shows the
 * "loading" popup, turning a missing name and open or read failures into flashed errors.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace LANDAREL {
	// The title screen: new game (with a village name), load, quit.
	[AddComponentMenu("LandaRel/UI/Main Menu")]
	public class MainMenu : MonoBehaviour {
		public const string SCENE_NAME = "landarel_main_menu";
		public ModalPopupStack popup_stack;
		public InputField village_name_box;

		void Start() {
			// "none" goes first so popping a popup returns to the bare menu instead of an empty
			// stack.
			popup_stack.Push("none");
		}

		public void NewGameClicked() {
			village_name_box.text = FaerieNames.MakeTownName();
			popup_stack.Push("new_game");
		}

		public void StartClicked() {
			// The name is checked as typed but trimmed only when passed on; a non-null result is
			// the error text.
			string err = SaveHeader.ValidateVillageName(village_name_box.text);
			if (err != null) {
				popup_stack.FlashError(err);
				return;
			}
			// The int Range excludes its max, so the seed is 0 to int.MaxValue - 1 and the cast to
			// uint never wraps.
			uint seed = (uint)Random.Range(0, int.MaxValue);
			Debug.Log(string.Format("New game: {0}, seed {1}", village_name_box.text, seed));
			SaveManager.Instance.StartNewGame(village_name_box.text.Trim(), seed);
		}

		public void LoadClicked() {
			popup_stack.Push("load");
		}

		public void QuitClicked() {
			Application.Quit();
		}

		public static void LoadLastSave(ModalPopupStack popups, string save_name) {
			if (save_name == null) {
				popups.FlashError("No saved game");
				return;
			}
			try {
				// "loading" is pushed only after StartLoad returns, so a throw leaves the stack as
				// it was.
				SaveManager.Instance.StartLoad(SaveManager.Instance.OpenForLoad(save_name));
				popups.Push("loading");
			}
			catch (IOException) {
				popups.FlashError("Couldn't open file");
			}
			catch (SerialException ex) {
				popups.FlashError(ex.Message);
			}
		}
	}
}
