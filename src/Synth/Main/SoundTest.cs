/*
 * Runs an interactive synth screen with a song list, gate list, two volume sliders and a rippling
 * pad area, all drawn in one text grid. The constructor loads songs and gates, builds the grid and
 * starts the first song's synth. tick turns mouse or gamepad input into synth inputs under
 * synth_mutex, follows section changes and handles menu picks. draw renders the ripple surface and
 * cursor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SoundTest {
	public class SoundTest : States.State {
		public GridRenderer text; //the text layer

		public static Song song;
		public List<Song> songs = new List<Song>();

		public Decor decor; //the decor to the right

		public Section current_section;
		public Synth synth;
		public GameObject audio_object;
		public AudioSource audio_src;
		public List<Pair<string, float[]>> gates;
		public static Vect2f pad_cursor;
		public static bool pad_touch;
		public static bool pad_active;
		public Slider[] mixer = new Slider[2];
		public Vect2i onscreen_cursor;
		public int pad_item;
		public int pad_selection;
		public float pad_flash;
		public bool waiting_for_center;
		/// <summary>
		/// Cycled by draw to flash the cursor; six entries, matching the modulo 6 there.
		/// </summary>
		public int[] flash_colors = new int[] {1, 15, 12, 11, 12, 15};
		public Vect2i old_cursor_at = Vect2i.zero;

		public SoundTest() {
			// Fixes output at 44100 Hz stereo, the rate Song.time assumes when converting samples.
			AudioSettings.Reset(new AudioConfiguration {
				speakerMode = AudioSpeakerMode.Stereo,
				sampleRate = 44100,
				dspBufferSize = 512,
				numVirtualVoices = 16,
				numRealVoices = 16
			});
			
			// Order matters: preload fills the shared sources that tick reads, and current_section
			// must be set before initSynth applies it.
			fillSongs();
			fillGates();
			song = songs[0];
			song.preload();
			
			current_section = song.sections[0];
			
			text = Object.Instantiate(Resources.Load<GridRenderer>("Common/C64 Text Grid"));
			text.clut = GridRenderer.c64;
			text.transform.parent = state_object.transform;
			text.transform.position = Tools.addPixelCenterOffset(text.transform.position);
			text.clear(0,16);
			
			text.printable_offset = 32;
			
			decor = new Decor(new Vect2i(44, 44));
			
			for (int x = 0; x < text.map_width; x++) {
				for (int y = 0; y < text.map_height; y++) {
					text.framebuffer[x,y,0] = 0;
					text.framebuffer[x,y,1] = 14;
					text.framebuffer[x,y,2] = 6;
				}
			}
			
			// Frames the pad area across columns 35 to 79 and rows 0 to 44, with a cross through
			// column 57 and row 22; decor cell (x, y) is shown at tile (x+36, y+1).
			text.framebuffer[35,0,0] = 119;
			text.framebuffer[79,0,0] = 120;
			text.framebuffer[35,44,0] = 121;
			text.framebuffer[79,44,0] = 122;
			for (int i = 1; i < 44; i++) {
				text.framebuffer[35+22,i,0] = 14;
				text.framebuffer[35+i,22,0] = 14;
				
				text.framebuffer[35+i,0,0] = 103;
				text.framebuffer[35+i,44,0] = 101;
				text.framebuffer[35,i,0] = 129;
				text.framebuffer[35+44,i,0] = 114;
			}
			
			Camera cam = Object.Instantiate(Resources.Load<Camera>("Common/HUD Camera"));
			cam.transform.parent = state_object.transform;

			
			initSynth(current_section.patch);
			// Built after the grid is filled, since each slider draws itself at once; both start
			// at 8 of 16 cells.
			mixer[0] = new Slider(text, new Vect2i(5,24), 16, 8);
			mixer[1] = new Slider(text, new Vect2i(11,24), 16, 8);
		}
		
		public override bool canLeave() {
			return true;
		}
		
		/// <summary>
		/// Destroys the previous synth object, builds a new one with the given patch, then applies
		/// current_section, so callers must set that first or reapply afterwards.
		/// </summary>
		public void initSynth(string patch) {
			if (audio_object) {
				Object.Destroy(audio_object);
			}
			
			audio_object = new GameObject("synth");
			audio_src = audio_object.AddComponent<AudioSource>();
			audio_src.loop = true;
			
			audio_object.transform.SetParent(state_object.transform);
			synth = audio_object.AddComponent<Synth>();
			synth.init(patch);
			current_section.apply();
			// A streaming clip of 44100 samples, 2 channels at 44100 Hz.
			audio_object.GetComponent<AudioSource>().clip = AudioClip.Create("tempClip", 44100, 2, 44100, true);
		}
		
		/// <summary>
		/// Each restart resets the gate to the first entry and rewrites the mixer label.
		/// </summary>
		public void playStuff() {
			song.play();
			song.current_gate = gates[0].second;
			audio_object.GetComponent<AudioSource>().Play();
			text.renderText(new Vect2i(4,43), "Main  " + song.overlay_name, 14, 6);
		}
		
		/// <summary>
		/// The arrays are compared by reference in tick, so song.current_gate only counts as
		/// selected when it holds one of these exact arrays.
		/// </summary>
		public void fillGates() {
			gates = new List<Pair<string, float[]>>();
			gates.Add(new Pair<string, float[]>("None", new float[1] {0}));
			gates.Add(new Pair<string, float[]>("Pulse", new float[1] {4f/64f}));
			gates.Add(new Pair<string, float[]>("Double", new float[1] {2f/64f}));
			gates.Add(new Pair<string, float[]>("Dotted", new float[6] {3f/32f, 3f/32f, 3f/32f, 3f/32f, 3f/32f, 1f/32f}));
			gates.Add(new Pair<string, float[]>("Gallop", new float[6] {2f/64f, 2f/64f, 2f/64f, 2f/64f, 1f/16f, 1f/16f}));
			gates.Add(new Pair<string, float[]>("Triplet", new float[1] {4f/48f}));
		}
		
		public void fillSongs() {
			// Numeric JSON fields are unboxed straight to float, so any other boxed numeric type
			// throws.
			ArrayList json_data = (ArrayList)MiniJSON.jsonDecode(Assets.load<TextAsset>("Synth/songs.json").text);
			
			foreach (Hashtable song in json_data) {
				Song s = new Song((string)song["name"], (float)song["tuning"], (string)song["primary"], (string)song["secondary"],(string)song["secondary_label"], null);
				s.author = (string)song["author"];
				s.tempo = (float)song["tempo"];
				s.beats_per_measure = Mathf.FloorToInt((float)song["beats_per_bar"]);
				
				ArrayList sections = (ArrayList)song["sections"];
				foreach (Hashtable section in sections) {
					string scalename = (string)section["scale"];
					int scale = 0;
					// Scale names are matched against the first column of Notes.scales; the last
					// match wins and an unknown name falls back to 0.
					for (int i = 0; i < Notes.scales.GetLength(0); i++) {
						if (Notes.scales[i,0] == scalename) {
							scale = i;
						}
					}
					// An unknown key name gives -1 from Array.IndexOf.
					s.addSection(new Section((float)section["start_time"], (float)section["end_time"], (string)section["patch"], System.Array.IndexOf(Notes.keys, (string)section["key"]), scale, Mathf.FloorToInt((float)section["octave"]), Mathf.FloorToInt((float)section["octave_range"])));
				}
				songs.Add(s);
				GameObject.Find("Music").transform.SetParent(state_object.transform);
			}
		}
		
		public void newGate(int n) {
			// The gate array is swapped while holding synth_mutex, the same lock tick takes when
			// writing synth inputs.
			synth.synth_mutex.WaitOne();
			song.current_gate = gates[n].second;
			synth.synth_mutex.ReleaseMutex();
			
			Conductor.tips.addTip("The \"gallop\" gate was invented by the Triple Crown winner Secretariat in 1978, for his dubstep cover of \"She'll be Comin' 'Round the Mountain.\" Said columnist Charles Hatton, of Secretariat's unparalleled performance, \"His only point of reference is himself.\"", 5f, false, "thinking");

		}
		
		public void newSong(Song s) {
			// Stops playback before swapping; tick then restarts it through playStuff once the
			// backing source reports not playing.
			song.stop();
			song = s;
			initSynth(song.sections[0].patch);
			song.preload();
			// Resumes at the section matching the current playback time, falling back to the
			// first; the final apply overrides what initSynth applied from the previous section.
			current_section = song.currentSection();
			if (current_section == null) current_section = song.sections[0];
			current_section.apply();
		}
		
		public override void setBackground() {
			base.setBackground();
			song.stop();
		}
		
		public override void tick() {
			if (!Song.backing_source.isPlaying) {
				playStuff();
			}
			
			Pad pad = InputHandler.active_pad;
			
			if (pad.left_stick.length() < 0.01f) {
				pad_cursor = Vect2f.zero;
			} else {
				// Projects the stick direction onto the unit square's edge, then blends from the
				// raw stick toward that point by the stick length; e.g. stick (0.5, 0.5) gives
				// in_rect (1, 1) and a cursor of about (0.854, 0.854).
				Vect2f outv = pad.left_stick.normalized();
				Vect2f in_rect = Vect2f.zero;
				
				if (outv.x < 0 && outv.y > 0) {
					if (Mathf.Abs(outv.y) > Mathf.Abs(outv.x)) {
						in_rect = new Vect2f(outv.x/outv.y, 1);
					} else {
						in_rect = new Vect2f(-1, -outv.y/outv.x);
					}
				}
				
				if (outv.x < 0 && outv.y < 0) {
					if (Mathf.Abs(outv.x) > Mathf.Abs(outv.y)) {
						in_rect = new Vect2f(-1, -outv.y/outv.x);
					} else {
						in_rect = new Vect2f(-outv.x/outv.y, -1);
					}
				}
				
				if (outv.x > 0 && outv.y < 0) {
					if (Mathf.Abs(outv.y) > Mathf.Abs(outv.x)) {
						in_rect = new Vect2f(-outv.x/outv.y, -1);
					} else {
						in_rect = new Vect2f(1, outv.y/outv.x);
					}
				}
				
				if (outv.x > 0 && outv.y > 0) {
					if (Mathf.Abs(outv.y) > Mathf.Abs(outv.x)) {
						in_rect = new Vect2f(outv.x/outv.y, 1);
					} else {
						in_rect = new Vect2f(1, outv.y/outv.x);
					}
				}
				
				float delta = pad.left_stick.length();
				pad_cursor = (pad.left_stick * (1 - delta)) + (in_rect * delta);
				if (pad_cursor.x < -1) pad_cursor.x = -1;
				if (pad_cursor.x >  1) pad_cursor.x =  1;
				if (pad_cursor.y < -1) pad_cursor.y = -1;
				if (pad_cursor.y >  1) pad_cursor.y =  1;
			}
			
			pad_touch = pad.a;
			
			// Gamepad use switches to pad mode and a held left mouse button switches back; each
			// mode stays until the other device is used.
			if (pad.a || pad.rb || pad.lb || pad_cursor != Vect2f.zero) {
				pad_active = true;
			}
			
			if (InputHandler.mouse_buttons[0]) {
				pad_active = false;
			}
			
			int old_item = pad_item;
			
			if (pad.rb_down) {
				pad_item+=1;
			}
			
			if (pad.lb_down) {
				pad_item-=1;
			}
			
			// pad_item cycles 0 to 4 with wraparound: 0 is the pad area, 1 songs, 2 and 3 the
			// sliders, 4 gates.
			if (pad_item < 0) {
				pad_item = 4;
			}
			
			if (pad_item > 4) {
				pad_item = 0;
			}
			
			// On entering a menu, the selection starts at the current song, slider value or gate.
			if (pad_item != old_item) {
				switch (pad_item) {
					case 1:
						int i = 0;
						foreach (Song s in songs) {
							if (s == song) {
								pad_selection = i;
								break;
							}
							i++;
						}
					break;
					case 2:
						pad_selection = mixer[0].value;
					break;
					case 3:
						pad_selection = mixer[1].value;
					break;
					case 4:
						i = 0;
						foreach (Pair<string, float[]> gate in gates) {
							if (gate.second == song.current_gate) {
								pad_selection = i;
								break;
							}
							i++;
						}
					break;
				}
			}
			
			if (pad_item != 0) {
				pad_touch = false;
				pad_cursor = Vect2f.zero;
				
				if (pad.a_down) {
					switch (pad_item) {
						case 1:
							newSong(songs[pad_selection]);
							newGate(0);
							mixer[0].value = 8;
							mixer[0].redraw();
							mixer[1].value = 8;
							mixer[1].redraw();
						break;
						case 4:
							newGate(pad_selection);
						break;
					}
				}
				
				// After a move, the stick and d-pad must return near center before the next step,
				// so one push moves the selection once.
				if (waiting_for_center) {
					if (pad.d_pad == Vect2i.zero && pad.left_stick.length() < 0.4f) {
						waiting_for_center = false;
					}
					
				} else {
					if (pad.d_pad.y == -1 || (pad.left_stick.y < -0.6f)) {
						pad_selection -= 1;
						waiting_for_center = true;
					}
						
					if (pad.d_pad.y == 1 || (pad.left_stick.y > 0.6f)) {
						pad_selection += 1;
						waiting_for_center = true;
					}
					
					if (pad_item == 1) {
						if (pad_selection < 0) {
							pad_selection = songs.Count - 1;
						}
						pad_selection = pad_selection % songs.Count;
					}
					
					if (pad_item == 2 || pad_item == 3) {
						if (pad_selection < 0) {
							pad_selection = 0;
						}
						if (pad_selection >= mixer[pad_item-2].height) {
							pad_selection = mixer[pad_item-2].height-1;
						}
						mixer[pad_item-2].value = pad_selection;
						mixer[pad_item-2].redraw();
					}
					
					if (pad_item == 4) {
						if (pad_selection < 0) {
							pad_selection = gates.Count - 1;
						}
						pad_selection = pad_selection % gates.Count;
					}
				}
			}
			
			synth.synth_mutex.WaitOne();
			// Rescales the mouse to a 1280x720 frame, where the pad spans x 544 to 1264; e.g. x
			// 904 gives x_input 0 and 1264 gives 1.
			Vect2f screenmouse = new Vect2f(InputHandler.mouse.x * (float)1280/Screen.width, InputHandler.mouse.y * (float)720/Screen.height);

			if (pad_active) {
				synth.x_input = pad_cursor.x;
			} else {
				synth.x_input = Tools.clamp((screenmouse.x - 904) / 360, -1, 1);
			}
			if (pad_active) {
				// Stick y 1 maps to 0 and -1 maps to 1.
				synth.y_input = 1-((pad_cursor.y + 1) / 2);
			} else {
				synth.y_input = Tools.clamp(screenmouse.y / 720, 0, 1);
			}
			// Touch is forced off while the mouse is left of the pad area, even in pad mode.
			if ((screenmouse.x - 904) / 360 < -1) {
				synth.touch_input = 0;
			} else {
				synth.touch_input = (InputHandler.mouse_buttons[0] || pad_touch) ? 1 : 0;
			}
			synth.synth_mutex.ReleaseMutex();
			
			// A section is applied only when playback crosses into a different one; a gap keeps
			// the last section.
			Section new_section = song.currentSection();
			if (new_section != current_section && new_section != null) {
				synth.synth_mutex.WaitOne();
				new_section.apply();
				synth.synth_mutex.ReleaseMutex();
				current_section = new_section;
			}
			
			
			for (int i = 2; i < 35; i++) {
				text.writeChar(new Vect2i(i,1), ' ', 14, 6);
				text.writeChar(new Vect2i(i,2), ' ', 14, 6);
			}
			int seconds = (int)song.time();
			string secstr = (seconds / 60).ToString() + ":";
			if (seconds % 60 < 10) {
				secstr += "0";
			}
			secstr += (seconds % 60).ToString();
			
			text.renderText(new Vect2i(1,1), song.name, 14, 6);
			text.renderText(new Vect2i(1,2), song.author, 14, 6);
			
			// Songs are listed from row 4 and gates from row 25, one per row with the current
			// entry in swapped colors; the mouse hit tests below rely on these rows.
			int y = 4;
			foreach (Song s in songs) {
				if (song == s) {
					text.renderText(new Vect2i(2,y), " " + s.name + " ", 6, 14);
				} else {
					text.renderText(new Vect2i(2,y), " " + s.name + " ", 14, 6);
				}
				y += 1;
			}
			
			y = 25;
			text.renderText(new Vect2i(20, 24), "Gates:", 14, 6);
			
			foreach (Pair<string, float[]> gate in gates) {
				if (song.current_gate == gate.second) {
					text.renderText(new Vect2i(20, y), " " + gate.first + " ", 6, 14);
				} else {
					text.renderText(new Vect2i(20, y), " " + gate.first + " ", 14, 6);
				}
				y += 1;
			}
			
			Vect2i mouse_at = text.tileAtScreenPosition(InputHandler.mouse);
			if (InputHandler.mouse_down[0]) {
				foreach (Slider sl in mixer) {
					sl.click(mouse_at);
				}
				
				if (mouse_at.x > 20 && mouse_at.x < 30 && mouse_at.y >= 25 && mouse_at.y < 25 + gates.Count) {
					newGate(mouse_at.y - 25);
				}
				
				// Any tile left of column 30 on a song row picks that song and resets the gate and
				// both sliders to their defaults.
				if (mouse_at.x < 30 && mouse_at.y >= 4 && mouse_at.y < 4+songs.Count) {
					int n = mouse_at.y - 4;
					newSong(songs[n]);
					newGate(0);
					mixer[0].value = 8;
					mixer[0].redraw();
					mixer[1].value = 8;
					mixer[1].redraw();
				}
			}

			if (InputHandler.mouse_buttons[0]) {
				foreach (Slider sl in mixer) {
					sl.drag(mouse_at);
				}
				
				if (mouse_at.x > 35) {
					Vect2i local = mouse_at - new Vect2i(36,1);
					if (local.x >= 0 && local.x < decor.size.x && local.y >= 0 && local.y < decor.size.y) {
						decor.pull(local);
					}
				}
				
			}
			
			if (pad_active) {
				// Maps the cursor from -1..1 to decor cells 0..42; e.g. x 0 gives 21, the center
				// line.
				onscreen_cursor = new Vect2i((int)(pad_cursor.x * 21), (int)(pad_cursor.y * 21)) + new Vect2i(21, 21);
			} else {
				onscreen_cursor = Vect2i.zero;
			}
			
			if (pad_active) {
				if (pad_touch) {
					decor.pull(onscreen_cursor);
				}
			}
			
			decor.tick();
			
			// Passes 0.5 at slider value 0 down to 0 at the top value.
			MusicHandler.fade(0, mixer[0].scaleTo(0.5f, 0), 0.2f, false);
			MusicHandler.fade(1, mixer[1].scaleTo(0.5f, 0), 0.2f, false);
			
		}
		
		public override void draw() {
			//draw decor
			
			for (int x = 0; x < decor.size.x-1; x++) {
				for (int y = 0; y < decor.size.y-1; y++) {
					float f = Mathf.Abs(decor.height[x,y]);
					char c = '\x00';
					if (f < 0.5f) {
						c = '\x00';
					} else if (f <= 0.75f) {
						c = (char)(32 + 107);
					} else if (f <= 1.25f) {
						c = (char)(32 + 106);
					} else if (f <= 1.5f) {
						c = (char)(32 + 105);
					} else {
						c = '@';
					}
					// Blank cells on the center row or column get a marker so the cross stays
					// visible.
					if (x == 21 || y == 21) {
						if (c == 0) c = '\x0E';
					}
					text.writeChar(new Vect2i(x+36, y+1), (char)(c + 32), 14, 6);
				}
			}
			
			text.writeChar(old_cursor_at, ' ', 14, 6);
			
			// At 0.2 per draw, each of the six colors shows for about five draws.
			pad_flash += 0.2f;
			pad_flash %= 6;
			int flash_col = flash_colors[(int)pad_flash];
			
			// The X marks the pad position only in pad mode, on the pad area, and while not
			// touching.
			if (pad_item == 0 && onscreen_cursor != Vect2i.zero && !pad_touch) {
				text.writeChar(onscreen_cursor + new Vect2i(36, 1), 'X', flash_col, 6);
			} else {
				// Menu cursors sit one column left of the song, slider and gate entries; zero
				// means no cursor.
				Vect2i pad_cursor = Vect2i.zero;
				if (pad_item == 1) {
					pad_cursor = new Vect2i(1, 4 + pad_selection);
				} else if (pad_item == 2) {
					pad_cursor = new Vect2i(4, 25 + pad_selection);
				} else if (pad_item == 3) {
					pad_cursor = new Vect2i(10, 25 + pad_selection);
				} else if (pad_item == 4) {
					pad_cursor = new Vect2i(19, 25 + pad_selection);
				}
				if (pad_cursor != Vect2i.zero) {
					text.writeChar(pad_cursor, '>', flash_col, 6);
				}
				old_cursor_at = pad_cursor;
			}
			
			text.rebuildFramebufferMesh();
		}
	}
}
