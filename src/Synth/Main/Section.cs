/*
 * Describes a time span of a song with its patch and musical settings; apply pushes the key,
 * octave range and scale into the shared Notes settings.
 */
using UnityEngine;

namespace SoundTest {
	public class Section {
		public float start;
		public float end;
		public string patch;
		public int key;
		public int scale;
		public int octave_center;
		public int octave_range;
		
		public Section(float start, float end, string patch, int key ,int scale, int octave_center, int octave_range) {
			this.start = start;
			this.end = end;
			this.patch = patch;
			this.key = key;
			this.scale = scale;
			this.octave_center = octave_center;
			this.octave_range = octave_range;
		}
		
		public void apply() {
			Notes.setKey(key);
			Notes.setRange(octave_center, octave_range);
			Notes.setScale(scale);
		}
		
		/// <summary>
		/// Joins all seven fields with slashes in constructor order.
		/// </summary>
		public override string ToString() {
			return start + "/" + end + "/" + patch + "/" + key + "/" + scale + "/" + octave_center + "/" + octave_range;
		}
	}
}
