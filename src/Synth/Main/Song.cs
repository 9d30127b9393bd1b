/*
 * Holds one song's metadata and section list, and reads playback time from a backing audio source
 * that all songs share. preload must run before time, currentSection or stop, since it loads the
 * two music channels into the static sources and sets Notes.finetune.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SoundTest {
	public class Song {
		public string name;
		public string overlay_name;
		public string author;
		public string backing_track;
		public string overlay_track;
		public List<Section> sections;
		public float tuning;
		public float tempo;
		public float start_within_measure;
		public int beats_per_measure;
		public string postprocess_patch;
		public float[] current_gate = new float[] {1f/16f};
		public static GameObject audio_container;
		public static AudioSource backing_source;
		public static AudioSource overlay_source;
		
		public Song(string name, float tuning, string backing_track, string overlay_track, string overlay_name, string postprocess_patch) {
			this.name = name;
			this.overlay_name = overlay_name;
			this.tuning = tuning;
			this.backing_track = backing_track;
			this.overlay_track = overlay_track;
			this.postprocess_patch = postprocess_patch;
			sections = new List<Section>();
			// The container is static, so only the first song constructed creates it.
			if (audio_container == null) {
				audio_container = new GameObject("Music");
			}
		}
		
		public void preload() {
			Notes.finetune = tuning;
			backing_source = MusicHandler.channels[0];
			overlay_source = MusicHandler.channels[1];
		}
		
		public void addSection(Section s) {
			sections.Add(s);
		}
		
		public float time() {
			// Converts the sample position to seconds at an assumed 44100 Hz, wrapped to the clip
			// length.
			return ((float)backing_source.timeSamples / 44100f) % backing_source.clip.length;
		}
		
		public Section currentSection() {
			float t = time();
			// Returns the first section whose half-open range [start, end) holds the time, or null
			// when the time falls in a gap.
			foreach (Section s in sections) {
				if (t >= s.start && t < s.end) {
					return s;
				}
			}
			return null;
		}
		
		public void play() {
			MusicHandler.play(0, backing_track, 0.5f, true, true);
			MusicHandler.play(1, overlay_track, 0.5f, true, true);
		}
		
		public void stop() {
			backing_source.Stop();
			overlay_source.Stop();
		}
	}
}
