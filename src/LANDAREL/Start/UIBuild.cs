/*
 * Builds UI objects in code for the scenes and the prefabs. Rect is the base of every other
 * builder: it makes a RectTransform object on the UI layer, parents it without keeping its world
 * position, and sets its local position and size. Since Rect's default pivot is the centre, x and
 * y place a child's centre relative to its parent's pivot; ScreenCanvas moves the canvas pivot to
 * the bottom left, so a canvas child's numbers are screen pixels from that corner. Labels and
 * plain images are not raycast targets, so clicks reach the button images.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LANDAREL.UI {
	// Makes the UI objects the scenes hold: canvases laid out in screen pixels (origin bottom left), texts,
	// images and buttons. Art is blank.
	public static class UIBuild {
		public static RectTransform Rect(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 30) {
			var obj = new GameObject(name, typeof(RectTransform));
			var rt = (RectTransform)obj.transform;
			if (parent != null) {
				// Passing false keeps the local values set next instead of keeping world position.
				rt.SetParent(parent, false);
			}
			rt.localPosition = new Vector3(x, y, 0);
			rt.sizeDelta = new Vector2(w, h);
			obj.layer = LayerMask.NameToLayer("UI");
			return rt;
		}

		// A screen-space canvas covering the screen; its children are placed in screen pixels.
		public static Canvas ScreenCanvas(string name) {
			var rt = Rect(name, null, 0, 0, Screen.width, Screen.height);
			// With the pivot at zero, the canvas origin is the bottom left corner; on a 1280 by
			// 720 screen a child at (640, 400) sits 640 pixels right and 400 up.
			rt.pivot = Vector2.zero;
			var canvas = rt.gameObject.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			rt.gameObject.AddComponent<CanvasScaler>();
			rt.gameObject.AddComponent<GraphicRaycaster>();
			return canvas;
		}

		public static Text Label(string name, Transform parent, string text = "", float x = 0, float y = 0, float w = 200, float h = 30) {
			var txt = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Text>();
			txt.text = text;
			// A label inside a button would otherwise catch the click meant for the button's
			// image.
			txt.raycastTarget = false;
			return txt;
		}

		public static Image Img(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 30) {
			var img = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
			img.raycastTarget = false;
			return img;
		}

		public static T Btn<T>(string name, Transform parent, string label, UnityEngine.Events.UnityAction on_click, float x = 0, float y = 0, float w = 160, float h = 40) where T : Button {
			var rt = Rect(name, parent, x, y, w, h);
			// The Image is added before the button and stays a raycast target, so the button has a
			// graphic to click; a null label adds no text and a null on_click adds no listener.
			rt.gameObject.AddComponent<Image>();
			var button = rt.gameObject.AddComponent<T>();
			if (on_click != null) {
				button.onClick.AddListener(on_click);
			}
			if (label != null) {
				Label("Text", rt, label, 0, 0, w, h);
			}
			return button;
		}

		// The save file list of a load or save popup: a SaveGameListView whose items show a SaveHeader.
		public static SaveGameListView SaveGameList(Transform popup) {
			var list = Rect("ListView", popup, 0, 40, 700, 400).gameObject.AddComponent<SaveGameListView>();
			var item = Rect("item", list.transform, 0, 0, 700, SaveGameListItem.ITEM_HEIGHT);
			Label("village_name", item, "", -200, 40, 300, 40);
			Label("indicator", item, "", 100, 40, 100, 40);
			Label("game_date", item, "", -200, -20, 300, 40);
			Label("real_date", item, "", 150, -20, 300, 40);
			// The item is an inactive template set as DefaultItem, with ITEM_HEIGHT as its height.
			item.gameObject.SetActive(false);
			list.DefaultItem = item.gameObject.AddComponent<SaveGameListItem>();
			return list;
		}

		/// <summary>
		/// Both scenes call this, adding InControl and the input adapter alongside the EventSystem.
		/// </summary>
		public static GameObject MakeEventSystem() {
			var obj = new GameObject("EventSystem");
			obj.AddComponent<EventSystem>();
			obj.AddComponent<InControl.InControlManager>();
			obj.AddComponent<InputModuleActionAdapter>();
			return obj;
		}

		// The popup stack with its "none" base and the confirm dialog; a flash line for its messages.
		public static ModalPopupStack PopupStack(Transform canvas) {
			// Centred on the screen; integer halves give (640, 360) for 1280 by 720, and the flash
			// line at -360 + 60 sits 60 pixels above the bottom edge.
			var rt = Rect("ModalPopupStack", canvas, Screen.width / 2, Screen.height / 2, Screen.width, Screen.height);
			var stack = rt.gameObject.AddComponent<ModalPopupStack>();
			Rect("none", rt).gameObject.SetActive(false);
			var flash = Label("flash", rt, "", 0, -Screen.height / 2 + 60, 800, 30);
			flash.gameObject.AddComponent<MessageAnimationQueue>();
			var confirm = Rect("confirm", rt, 0, 0, 500, 200);
			confirm.gameObject.AddComponent<ModalPopup>();
			Label("text", confirm, "", 0, 40, 480, 60);
			// Yes and No report back to the stack through ConfirmYes and ConfirmNo; the dialog
			// starts hidden.
			Btn<Button>("YesButton", confirm, "Yes", stack.ConfirmYes, -100, -50);
			Btn<Button>("NoButton", confirm, "No", stack.ConfirmNo, 100, -50);
			confirm.gameObject.SetActive(false);
			return stack;
		}
	}
}
