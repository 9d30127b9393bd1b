/*
 * Builds the scrolling credits roll on its own UI canvas and moves it when the caller asks.
 * OnEnable loads the credits, backer list and sprites, then creates a TextRenderer canvas and a
 * hidden full-screen black fill. Each ScrollCredits call shifts every item in tr.items upward,
 * destroys items that have passed the top, then calls AddLine until the lowest line sits below the
 * bottom bound. AddLine emits credits lines first, then alternates a growing "Assistant to the…"
 * title with one backer name. Outside maximum fast forward, an idle countdown can raise a "still
 * watching" overlay that pauses scrolling until input arrives.
 */
using System;
using System.IO;

using UnityEngine;
using UnityEngine.UI;
using Smooth.Collections;

using SmoothKind = Smooth.Kind;
using Smooth.Pools;

namespace LANDAREL {
	public class CreditsScroller : MonoBehaviour {
		/// <summary>
		/// Counts ScrollCredits calls, not seconds: it drops by one per CheckStillWatching call and
		/// is reset to this value on input.
		/// </summary>
		public const int still_watching_interval = 108000; //30 minutes
		public int still_watching_timeout = still_watching_interval;
		public GameObject still_watching_go;
		
		/// <summary>
		/// In canvas units: items are destroyed once their y passes +380 plus half their height,
		/// and new lines are added while the previous bottom edge lies in [-380, 380).
		/// </summary>
		private const float OFFSCREEN = -380;
		private const float PADDING_WRITTEN = 10;
		
		public TextRenderer tr;
		public Sprite[] ad_text;
		public Sprite fog;
		public Sprite still_watching;
		public Font font;
		
		public string title = "Assistant Director";
		public string[] credits = new string[]{"Load me from file"};
		public string[] backers;
		public int backer_lines;
		public int line_to_add;
		public GameObject last_line;
		public int assd_progress = -1;
		public GameObject fog_go;
		public bool cut_entries;
		
		public GameObject bg;
		
		void OnEnable() {
			//some input handlers may still be leftover (FFwd button) and this will 
			//interfere with controls
			InputHandler.reset();
			backers = Assets.load<TextAsset>("Credits/backers.txt").ToString().Split('\n');
			// Credits drop blank entries, but backers keep them, so a blank line in backers.txt
			// still counts toward backers.Length and therefore toward IsFinished.
			credits = Assets.load<TextAsset>("credits.txt").ToString().Split(new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
			ad_text = Assets.loadSpriteSheet<Sprite>("Credits/ad_text.png");
			fog = Assets.load<Sprite>("Credits/fog.png");
			still_watching = Assets.load<Sprite>("Credits/still_watching.png");
			
			var ui_camera = Camera.main.transform.FindChild("ui_camera").GetComponent<Camera>();
			
			tr = new TextRenderer(gameObject, ui_camera);
			Canvas canvas = tr.canvas.GetComponent<Canvas>();
			canvas.sortingLayerName = "landarel_screenui_bg";
			
			// Stays hidden until the caller activates it and moves it with ScrollBG.
			bg = MakeFill(canvas);
			bg.transform.SetAsFirstSibling();
			bg.SetActive(false);
			
			CanvasScaler canvas_stats = tr.canvas.GetComponent<CanvasScaler>();
			//sometimes it's easier to just match the camera to the canvas
			canvas_stats.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			canvas_stats.referenceResolution = new Vector2(1280,720);
			// With a match value of 1, scaling follows height only, so the screen is always 720
			// units tall; half of that is 360, which puts ±380 just past the edges.
			canvas_stats.matchWidthOrHeight = 1;
			
			font = Resources.Load<Font>("Common/Fonts/Vera");
		}

		private GameObject MakeFill(Canvas canvas) {
			//create a texture of solid black
			Texture2D texture = new Texture2D(1,1);
			texture.SetPixel(0, 0, Color.black);
			texture.Apply();
			//create an object for the image to be in
			GameObject go = new GameObject();
			Image image = go.AddComponent<Image>();
			RectTransform rect_transf = go.GetComponent<RectTransform>();
			//create a sprite out of the texture, and then set the image to that sprite
			Rect rect = new Rect(0, 0, texture.width, texture.height);
			Sprite sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 1f);
			image.material.mainTexture = texture;
			image.sprite = sprite;
			Color color = image.color;
			image.color = color;
			go.transform.localScale = new Vector3(1,1,1);
			//actually set the rect transform, expand to the whole screen
			rect_transf.anchorMin = Vector2.zero;
			// Stretching the anchors to the whole parent with a zero sizeDelta makes the fill
			// cover the canvas; ScrollBG moves both offsets by the same amount, so the fill shifts
			// without changing size.
			rect_transf.anchorMax = Vector2.one;
			rect_transf.sizeDelta = Vector2.zero;
			go.transform.SetParent(canvas.transform, false);
			go.transform.SetAsFirstSibling();
			return go;
		}
		
		/// <summary>
		/// Returns 0 for objects without a RectTransform; those items are then removed as soon as
		/// their centre passes +380.
		/// </summary>
		public float height(GameObject go) {
			//ignore camera settings and get the height of the object
			RectTransform rect_transform = go.GetComponent<RectTransform>();
			if (rect_transform != null) {
				return rect_transform.rect.height;
			}
			return 0;
		}
		
		public void showStillWatching() {
			fog_go = new GameObject();
			Image fog_image = fog_go.AddComponent<Image>();
			fog_image.transform.SetParent(tr.canvas.transform);
			fog_image.transform.localPosition = new Vector3(0, 0, 0);
			// The fog is enlarged to 50 times its sprite size so it covers the roll behind the
			// prompt.
			fog_image.transform.localScale = fog.bounds.size * 50;
			fog_image.sprite = fog;
			still_watching_go = new GameObject();
			fog_image = still_watching_go.AddComponent<Image>();
			fog_image.transform.SetParent(tr.canvas.transform);
			fog_image.transform.localPosition = new Vector3(0, 0, 0);
			fog_image.transform.localScale = still_watching.bounds.size;
			fog_image.sprite = still_watching;
		}
		
		public void hideStillWatching() {
			Destroy(still_watching_go);
			still_watching_go = null;
			Destroy(fog_go);
			fog_go = null;
		}
		
		public void OnDisable() {

		}
		
		/// <summary>
		/// InputHandler.tick runs first so the down-flags are current. Once the counter reaches 0,
		/// the overlay stays up and ScrollCredits stops moving until a pad button, left click,
		/// Return or Space resets the counter.
		/// </summary>
		private void CheckStillWatching() {
			InputHandler.tick();
			if ((still_watching_timeout -= 1) <= 0) {
				if (!still_watching_go) {
					showStillWatching();
				}
				if (InputHandler.active_pad.any_down ||
						InputHandler.mouse_down[0] ||
						InputHandler.keys_down[(int)KeyCode.Return] ||
						InputHandler.keys_down[(int)KeyCode.Space]) {
					hideStillWatching();
					still_watching_timeout = still_watching_interval;
				}
			}
			
		}
		
		public bool IsListingBackers {
			get {
				return line_to_add >= credits.Length;
			}
		}
		
		public bool IsFinished {
			get {
				// Each backer uses two slots: a title on even values and the name on odd values.
				// With 10 backers, the roll finishes when backer_lines reaches 20.
				return cut_entries || backer_lines >= backers.Length * 2;
			}
		}
		
		public void ScrollBG(float displacement) {
			bg.GetComponent<RectTransform>().offsetMin += new Vector2(0, displacement);
			bg.GetComponent<RectTransform>().offsetMax += new Vector2(0, displacement);
		}
		
		/// <summary>
		/// Items are appended in top-to-bottom order, so the last item is the lowest line on
		/// screen.
		/// </summary>
		private GameObject PrevLine {
			get {
				if (tr.items.Count > 0) {
					return tr.items[tr.items.Count - 1];
				}
				return null;
			}
		}
		
		private float TopEdge(RectTransform line) {
			return line.offsetMax.y;
		}
		
		private float BottomEdge(RectTransform line) {
			return line.offsetMin.y;
		}
		
		/// <summary>
		/// Returns null once finished; otherwise it returns the newest item in tr.items.
		/// </summary>
		private GameObject AddLine(float cursor_y) {
			if (IsFinished) {
				return null;
			}
			const int size_text = 15;
			if (line_to_add < credits.Length) {
				string line = credits[line_to_add++];
				int font_size = size_text;
				// Each leading underscore adds 5 to the size: "__Music" is drawn as "Music" at
				// size 25.
				while (line[0] == '_') {
					font_size += 5;
					line = line.Substring(1);
				}
				FixText(
					tr.createText(
						0, 
						cursor_y - PADDING_WRITTEN, 
						line, 
						font_size, 
						1000, 
						0xFFFFFF, 
						TextAnchor.MiddleCenter, 
						FontStyle.Normal, 
						font, 
						false
					)
				);
			} else if (backer_lines % 2 == 0) {
				// From slot 24 on, titles are sprites. At 24, assd_progress becomes 12 and 16−12
				// gives ad_text[4]. At 26, 16−13 gives 3, which is drawn as ad_text[2] with
				// ad_text[3] placed 11 units below. When assd_progress is above 13, ad_text[0] is
				// shown and backer_lines is not advanced, so the next call for the same slot uses
				// assd_progress minus 13.
				if (this.backer_lines >= 24) {
					
					if (assd_progress == -1) {
						assd_progress = this.backer_lines / 2;
					}
					int num_assds_to_show = 2;
					
					if (assd_progress > 13) {
						num_assds_to_show = 0;
						assd_progress = assd_progress - 13;
					} else {
						num_assds_to_show = (16 - assd_progress);
						assd_progress = -1;
						this.backer_lines++;
					}
					if (num_assds_to_show == 3) {
						num_assds_to_show = 2;
					}
					
					GameObject temp_text = new GameObject();
					Image temp_image = temp_text.AddComponent<Image>();
					temp_image.transform.SetParent(tr.canvas.transform);
					temp_image.transform.localPosition = new Vector2(0, cursor_y - 11);
					temp_image.rectTransform.sizeDelta = ad_text[0].bounds.size;
					temp_image.sprite = ad_text[num_assds_to_show];
					tr.items.Add(temp_text);
					if (num_assds_to_show == 2) {
						temp_text = new GameObject();
						temp_image = temp_text.AddComponent<Image>();
						temp_image.transform.SetParent(tr.canvas.transform);
						temp_image.transform.localPosition = new Vector2(0, cursor_y - 11 - 11);
						temp_image.rectTransform.sizeDelta = ad_text[0].bounds.size;
						temp_image.sprite = ad_text[3];
						tr.items.Add(temp_text);
					}
				} else {
					string asst_to = "Assistant Director";
					// Adds one "Assistant to the " per backer: slot 4 gives two prefixes, at size
					// (int)(21 − 4/24·11) = 19.
					for(int ii = 0; ii < (this.backer_lines / 2); ii++) {
						asst_to = "Assistant to the " + asst_to;
					}
					string to_use = "\n" + asst_to;
					float per_done = Mathf.Min(this.backer_lines / 24.0f, 1.0f); 
					int size = (int)(21f - per_done * 11f);
					FixText(
						tr.createText(
							0, 
							cursor_y, 
							to_use, 
							size,
							1100, 
							0xFFFFFF, 
							TextAnchor.MiddleCenter, 
							FontStyle.Normal, 
							font, 
							false
						)
					);
					this.backer_lines++;
				}
			} else {
				// Odd slot n shows backers[n/2]. The size shrinks from 15 toward 10: slot 5 gives
				// (int)(15 − 0.208·5) = 13.
				string backer_line = backers[this.backer_lines / 2];
				float per_done = Mathf.Min(this.backer_lines / 24.0f, 1.0f);
				int size = (int)(size_text - per_done * 5f);
				// Past slot 24, names get the full 10-unit gap; earlier ones use 5, because the
				// text title above already starts with a newline.
				if (this.backer_lines > 24) {
					FixText(
						tr.createText(
							0, 
							cursor_y - PADDING_WRITTEN, 
							backer_line, 
							size,
							1000, 
							0xFFFFFF, 
							TextAnchor.MiddleCenter, 
							FontStyle.Normal, 
							font, 
							false
						)
					);
				} else {
					FixText(
						tr.createText(
							0, 
							cursor_y - 5, 
							backer_line, 
							size, 
							1000, 
							0xFFFFFF, 
							TextAnchor.MiddleCenter, 
							FontStyle.Normal, 
							font, 
							false
						)
					);
				}
				this.backer_lines++;
			}
			
			return tr.items[tr.items.Count - 1];
		}
		
		private void Update () {
		}
		
		public void ScrollCredits(float displacement) {
			if (!InGame.Instance.AtMaxFFwd) {
				CheckStillWatching();
				if (still_watching_timeout <= 0) {
					return;
				}
			}
			//bad fix for ultrafast scrolling, discretize offset
			displacement *= 2;
			displacement = Mathf.Round(displacement);
			if (displacement < 1) {
				displacement = 1;
			}
			displacement /= 2;
			for (int ii = 0; ii < tr.items.Count; ii++) {
				float ii_loc = tr.items[ii].transform.localPosition.y;
				ii_loc += displacement;
				tr.items[ii].transform.localPosition =
					new Vector3(tr.items[ii].transform.localPosition.x,
									ii_loc,
									tr.items[ii].transform.localPosition.z);
			}
			// Removes items only from the front and stops at the first one still on screen, which
			// relies on the top-to-bottom order.
			while (tr.items.Count > 0) {
				if (tr.items[0].transform.localPosition.y > -OFFSCREEN + height(tr.items[0]) / 2) {
					Destroy(tr.items[0]);
					tr.items.RemoveAt(0);
				} else {
					break;
				}
			}
			if (!cut_entries) {
				float prev_line_pos;
				// Keeps filling below the last line until its bottom edge drops under −380, the
				// list finishes, or the edge is already above +380. With an empty list, the first
				// line starts at −380.
				do {
					last_line = PrevLine;
					if (last_line != null) {
						prev_line_pos = BottomEdge(last_line.GetComponent<RectTransform>());
						
					} else {
						prev_line_pos = OFFSCREEN;
					}
					if (prev_line_pos >= OFFSCREEN) {
						AddLine(prev_line_pos);
					}				
				} while (prev_line_pos >= OFFSCREEN && prev_line_pos < -OFFSCREEN && !IsFinished);
			}
		}

		/// <summary>
		/// Preferred-size fitting makes each text rect as tall as its text, which height and
		/// BottomEdge rely on for spacing and removal.
		/// </summary>
		private void FixText(Text txt) {
			txt.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			txt.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		}
	}
}
