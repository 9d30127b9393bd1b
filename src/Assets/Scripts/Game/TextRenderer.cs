using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//UI texts on a canvas of 1280x720 seen by a camera; positions are pixels from the centre of the screen, y up
public class TextRenderer {
	public GameObject canvas;
	public List<GameObject> items = new List<GameObject>();

	public TextRenderer(GameObject parent, Camera camera, string layer = "HUD") {
		canvas = new GameObject("Canvas", typeof(RectTransform));
		canvas.transform.SetParent(parent.transform, false);
		canvas.layer = LayerMask.NameToLayer(layer);

		Canvas c = canvas.AddComponent<Canvas>();
		c.renderMode = RenderMode.ScreenSpaceCamera;
		c.worldCamera = camera;

		CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
		scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		scaler.referenceResolution = new Vector2(1280, 720);
	}

	public Text createText(float x, float y, string s, int size, int width, int rgb, TextAnchor anchor, FontStyle style, Font font = null, bool overflow = false, bool best_fit = false) {
		GameObject go = new GameObject("Text", typeof(RectTransform));
		go.layer = canvas.layer;
		go.transform.SetParent(canvas.transform, false);

		Text text = go.AddComponent<Text>();
		text.text = s;
		text.fontSize = size;
		text.color = Tools.colorFromTriplet(rgb);
		text.alignment = anchor;
		text.fontStyle = style;
		text.font = font != null ? font : Resources.Load<Font>("Common/Fonts/Vera");
		text.horizontalOverflow = overflow ? HorizontalWrapMode.Overflow : HorizontalWrapMode.Wrap;
		text.verticalOverflow = VerticalWrapMode.Overflow;
		text.resizeTextForBestFit = best_fit;
		text.rectTransform.sizeDelta = new Vector2(width, size * 1.5f);
		go.AddComponent<ContentSizeFitter>(); // the credits fit lines to their text

		setPosition(text, new Vect2f(x, y), anchor);
		items.Add(go);
		return text;
	}

	//puts the text's anchor point at p
	public void setPosition(Text text, Vect2f p, TextAnchor anchor) {
		RectTransform rt = text.rectTransform;
		int column = (int)anchor % 3;
		int row = (int)anchor / 3;
		rt.pivot = new Vector2(column * 0.5f, 1 - row * 0.5f);
		rt.anchoredPosition = new Vector2(p.x, p.y);
	}

	//a Text or its GameObject, from this renderer or another
	public void deleteText(Object o) {
		GameObject go = o is Component ? ((Component)o).gameObject : o as GameObject;
		if (go == null) return;
		items.Remove(go);
		Object.Destroy(go);
	}
}
