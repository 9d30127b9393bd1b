using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using States;

//runs the States games: a stack of states, the top one ticked 60 times a second and drawn every frame,
//with the overlay every state shares (sprites, award items, texts, a text grid for irises, tips, fades)
public class Conductor : MonoBehaviour {
	public const float TICK = 1f / 60;
	public const int TRANSITION_TICKS = 30;

	public string start_state = ""; //the state the scene starts with (a type name)

	public static Conductor instance;
	public static SpritePool sp;
	public static EntityGroup eg;
	public static TextRenderer text;
	public static GridRenderer grid;
	public static Tips tips;
	public static int iris_type;
	public static float sfx_volume = 1;
	public static float music_volume = 1;
	public static Fuses.Fade screen_fade;

	//the screen effects the cameras' picture goes through
	public static Bloom bloom;
	public static TV tv;
	public static VideoGlitches.VideoGlitchDigitalNoise digitalnoise;
	public static VideoGlitches.VideoGlitchSpectrumOffset spectrumoffset;
	public static List<VideoGlitches.ImageEffectBase> glitches;
	public static LANDAREL.ModalPopupStack pause_menu; //LANDAREL's popups, handed on when a game goes back to LANDAREL

	//subtitles of the speech playing on subs_source
	public static ArrayList subs;
	public static AudioSource subs_source;
	static UnityEngine.UI.Text subs_text;

	public List<State> states = new List<State>();
	List<int> return_values = new List<int>();
	public Mode.Transition transition;
	public bool paused;
	public Camera hud_camera;
	float tick_time;

	public class Bloom {
		public float brightness = 1, amount = 0, falloff = 1;
	}
	public class TV {
		public float crtDistort;
	}

	//the faerie's tips; each one is shown once
	public class Tips {
		public List<string> shown = new List<string>();
		public NotificationGroup nf; //the notes the tips are shown in; OnNoteClosed fires when one is closed

		public bool addTip(string tip, float delay, bool auto_show, string portrait) {
			if (shown.Contains(tip)) return false;
			shown.Add(tip);
			Debug.Log("tip (" + portrait + "): " + tip);
			return true;
		}
	}

	void Awake() {
		instance = this;
		hud_camera = Instantiate(Resources.Load<Camera>("Common/HUD Camera"));
		hud_camera.transform.SetParent(transform, false);

		sp = new SpritePool(gameObject, LayerMask.NameToLayer("HUD"));
		eg = new EntityGroup(null);
		text = new TextRenderer(gameObject, hud_camera, "HUD");

		grid = Instantiate(Resources.Load<GridRenderer>("Common/CGA Text Grid"));
		grid.name = "UI Text Grid";
		grid.transform.SetParent(transform, false);
		grid.clear(0, 16);
		grid.rebuildFramebufferMesh();

		tips = new Tips();
		tips.nf = gameObject.AddComponent<NotificationGroup>();
		new MusicHandler(gameObject);
		screen_fade = new Fuses.Fade(Color.black, 0, 0, 0, 0);

		bloom = new Bloom();
		tv = new TV();
		digitalnoise = hud_camera.gameObject.AddComponent<VideoGlitches.VideoGlitchDigitalNoise>();
		digitalnoise.enabled = false;
		spectrumoffset = hud_camera.gameObject.AddComponent<VideoGlitches.VideoGlitchSpectrumOffset>();
		glitches = new List<VideoGlitches.ImageEffectBase>();
		glitches.Add(spectrumoffset);
		glitches.Add(digitalnoise);
		glitches.Add(hud_camera.gameObject.AddComponent<VideoGlitches.VideoGlitchBrokenScreen>());
		glitches.Add(hud_camera.gameObject.AddComponent<VideoGlitches.ImageEffectBase>());
		foreach (VideoGlitches.ImageEffectBase glitch in glitches) {
			glitch.enabled = false;
		}
		subs = null;

		InputHandler.reset();
	}

	void Start() {
		if (start_state != "") {
			State s = makeState(start_state);
			if (s != null) pushState(s);
		}
	}

	public State top() {
		return states.Count > 0 ? states[states.Count - 1] : null;
	}

	//a state by its type name, e.g. "Shaving.Shaving"
	public State makeState(string name) {
		Type type = Type.GetType(name);
		if (type == null || !typeof(State).IsAssignableFrom(type)) {
			Debug.LogError("Conductor: there is no state " + name);
			return null;
		}
		return (State)Activator.CreateInstance(type);
	}

	public void pushState(State s, string foreground_name = null) {
		if (top() != null) top().setBackground();
		states.Add(s);
		return_values.Add(-1);
		s.conductor = this;
		if (foreground_name != null) s.state_object.name = foreground_name;
		Debug.Log("Conductor: push " + s.GetType().FullName);
		s.setForeground();
	}

	//the top state leaves; the one under it gets its return value and comes back to the front
	public void popState() {
		State s = top();
		if (s == null) return;
		int return_value = return_values[return_values.Count - 1];
		states.RemoveAt(states.Count - 1);
		return_values.RemoveAt(return_values.Count - 1);
		Debug.Log("Conductor: pop " + s.GetType().FullName);
		s.setBackground();
		s.cleanup();
		if (top() != null) {
			top().child_return_value = return_value;
			top().setForeground();
		}
	}

	//the top state leaves and s takes its place; the one under it stays behind
	public void replaceTopState(State s) {
		State old = top();
		if (old != null) {
			states.RemoveAt(states.Count - 1);
			return_values.RemoveAt(return_values.Count - 1);
			Debug.Log("Conductor: replace " + old.GetType().FullName);
			old.setBackground();
			old.cleanup();
		}
		states.Add(s);
		return_values.Add(-1);
		s.conductor = this;
		Debug.Log("Conductor: push " + s.GetType().FullName);
		s.setForeground();
	}

	//what the top state hands back to the one under it when it pops
	public void setReturnValue(int value) {
		if (return_values.Count > 0) return_values[return_values.Count - 1] = value;
	}

	//the same changes behind a fade; no state is ticked until it is done, and a change asked for while
	//one is under way is ignored. fade_music: the music fades out with the screen
	public void pushTransition(string name, bool fade_music = true) {
		startTransition(Mode.Transition.PUSH, name, fade_music);
	}

	public void replaceTransition(string name) {
		startTransition(Mode.Transition.REPLACE, name, true);
	}

	public void popTransition() {
		startTransition(Mode.Transition.POP, null, false);
	}

	void startTransition(int kind, string name, bool fade_music) {
		if (transition != null) return;
		transition = new Mode.Transition(kind, name, TRANSITION_TICKS);
		fade(Color.black, TRANSITION_TICKS * TICK, 0, true);
		if (fade_music) MusicHandler.fadeAll(0, TRANSITION_TICKS * TICK, true);
	}

	void finishTransition() {
		Mode.Transition t = transition;
		transition = null;
		if (t.kind == Mode.Transition.POP) {
			popState();
		} else {
			State s = makeState(t.state_name);
			if (s != null && t.kind == Mode.Transition.PUSH) pushState(s);
			if (s != null && t.kind == Mode.Transition.REPLACE) replaceTopState(s);
		}
		fadeIn();
	}

	public static void fade(Color color, float seconds, float delay, bool fade_out) {
		screen_fade = new Fuses.Fade(color, screen_fade.amount(), fade_out ? 1 : 0, seconds, delay);
	}

	public static void fadeIn() {
		fade(Color.black, 0.5f, 0, false);
	}

	public static void fadeOut() {
		fade(Color.black, 0.5f, 0, true);
	}

	public static void setSubs(ArrayList new_subs, AudioSource source) {
		subs = new_subs;
		subs_source = source;
	}

	//an iris (iris_type 0) or a wipe from one side (9 right, 10 left, 11 bottom, 12 top) over the whole screen:
	//radius 0..24; closing shrinks the open part as the radius grows, opening grows it
	public void drawIris(int radius, bool closing) {
		float open = (closing ? 24 - radius : radius) / 24f;
		for (int x = 0; x < grid.map_width; x++) {
			for (int y = 0; y < grid.map_height; y++) {
				float fx = (x + 0.5f) / grid.map_width;
				float fy = (y + 0.5f) / grid.map_height;
				bool visible;
				if (iris_type == 9) visible = fx < open;
				else if (iris_type == 10) visible = 1 - fx < open;
				else if (iris_type == 11) visible = fy < open;
				else if (iris_type == 12) visible = 1 - fy < open;
				else visible = Mathf.Sqrt((fx - 0.5f) * (fx - 0.5f) + (fy - 0.5f) * (fy - 0.5f)) < open * 0.71f;
				grid.framebuffer[x, y, GridRenderer.CHARACTER] = grid.default_tile;
				grid.framebuffer[x, y, GridRenderer.FGC] = 0;
				grid.framebuffer[x, y, GridRenderer.BGC] = visible ? 16 : 0;
			}
		}
	}

	void tick() {
		InputHandler.tick();
		MusicHandler.tick();
		screen_fade.tick();
		if (transition != null) {
			if (--transition.ticks_left <= 0) finishTransition();
		} else if (!paused && top() != null) {
			top().tick();
		}
		eg.tick();
		tickSubs();
	}

	void tickSubs() {
		string line = "";
		if (subs != null && subs_source && subs_source.isPlaying) {
			foreach (ArrayList sub in subs) {
				if ((float)sub[0] <= subs_source.time) line = (string)sub[1];
			}
		}
		if (line == "" && subs_text != null) {
			text.deleteText(subs_text);
			subs_text = null;
		} else if (line != "" && subs_text == null) {
			subs_text = text.createText(0, -300, line, 30, 1000, 0xFFFFFF, TextAnchor.MiddleCenter, FontStyle.Normal);
		} else if (line != "") {
			subs_text.text = line;
		}
	}

	void Update() {
		tick_time += Time.deltaTime;
		while (tick_time >= TICK - 0.0001f) {
			tick_time -= TICK;
			tick();
		}
		sp.clear();
		if (top() != null) top().draw();
		eg.draw();
		sp.blit();
	}

	//the camera prefabs the states load: 1280x720 orthographic, 1 unit a pixel, origin at the centre of the screen
	[RuntimeInitializeOnLoadMethod]
	static void registerPrefabs() {
		Resources.Register("Common/HUD Camera", () => makeCamera("HUD Camera", "HUD", 3));
		Resources.Register("Common/Game Ortho Camera", () => makeCamera("Game Ortho Camera", "Game", 1));
	}

	static GameObject makeCamera(string name, string layer, float depth) {
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(0, 0, -10);
		Camera camera = go.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 360;
		camera.cullingMask = 1 << LayerMask.NameToLayer(layer);
		camera.clearFlags = CameraClearFlags.Depth;
		camera.depth = depth;
		camera.transparencySortMode = TransparencySortMode.Orthographic;
		camera.targetTexture = new RenderTexture(1280, 720, 24);
		return go;
	}
}
