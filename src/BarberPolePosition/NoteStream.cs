using UnityEngine;
using System.Collections.Generic;

namespace BarberPolePosition {
	//one voice part of the song, played at a tempo: note is the part's note sounding now (semitones, A4 = 49,
	//as MicStream.freqToNote gives them). The song loops.
	public class NoteStream {
		//the parts of BarberPolePosition/song.txt, one line each: Lead, Tenor, Baritone, Bass
		public static List<string> tracks {
			get {
				List<string> parts = new List<string>();
				foreach (string line in Assets.load<TextAsset>("BarberPolePosition/song.txt").text.Split('\n')) {
					// anything after '#' is a comment; blank lines are dropped, so a part's index
					// counts only the non-empty lines
					string part = line.Split('#')[0].Trim();
					if (part != string.Empty) parts.Add(part);
				}
				return parts;
			}
		}

		public List<float> notes = new List<float>();
		public List<float> beats = new List<float>();
		public float bpm;
		public float time;
		public int index;
		public float note;

		public NoteStream(string track, int bpm) {
			this.bpm = bpm;
			// each token is "note:beats"; a token without ':' throws at parts[1], and an empty
			// track throws at notes[0]
			foreach (string n in track.Split(new char[] {' ', '\t'}, System.StringSplitOptions.RemoveEmptyEntries)) {
				string[] parts = n.Split(':');
				notes.Add(float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture));
				beats.Add(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
			}
			note = notes[0];
		}

		public void tick(float dt) {
			time += dt;
			// seconds for this note, e.g. 2 beats at 120 bpm = 2 * 60 / 120 = 1 s
			float length = beats[index] * 60f / bpm;
			// a long dt can pass several notes; every beat count must be positive, or this never
			// ends
			while (time >= length) {
				time -= length;
				index = (index + 1) % notes.Count;
				length = beats[index] * 60f / bpm;
			}
			note = notes[index];
		}
	}
}
