using UnityEngine;
using UnityEngine.SceneManagement;

namespace TXTWorld {
	// The "TXT World" scene: a Conductor that starts TXTWorld.TXTWorld, with LANDAREL's popups as its pause menu
	// (handed to LANDAREL when the gauntlet's end goes back), and the file browser's controller that the barber
	// looks up by name (its window starts closed).
	public static class TXTWorldScene {
		[RuntimeInitializeOnLoadMethod]
		static void register() {
			SceneManager.RegisterScene("TXT World", () => {
				Conductor conductor = new GameObject("Conductor").AddComponent<Conductor>();
				conductor.start_state = "TXTWorld.TXTWorld";
				Conductor.pause_menu = new GameObject("Pause Menu").AddComponent<LANDAREL.ModalPopupStack>();

				AdvancedFileBrowser browser = new GameObject("FileBrowserSystemController").AddComponent<AdvancedFileBrowser>();
				browser.myWindow = new GameObject("File Browser Window");
				browser.myWindow.transform.SetParent(browser.transform, false);
				browser.myWindow.SetActive(false);
			});
		}
	}
}
