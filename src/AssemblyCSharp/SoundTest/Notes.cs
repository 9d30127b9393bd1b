/*
 * Maps a control value to a pitch in the current key and scale, using static settings shared
 * across the program. freqFromX turns x in [-1,1] into a count of scale steps. It walks that many
 * intervals up from the key's root, then converts the semitone count to a frequency.
 */
using UnityEngine;

namespace SoundTest {
	struct Notes {
		public static void	setRange (int mid_octave, int octave_range) {
			Notes.octave_range = octave_range;
			Notes.mid_octave = mid_octave;
		}

		public static void	setKey (int key) {
			Notes.key = key;
		}
		
		public static void	setScale (int scale) {
			Notes.scale = scale;
		}
		public static float		freqFromX (float x) {
			int arrayPos = Mathf.FloorToInt((x+1)/2*octave_range * notes_per_octave);
			int notePos = mid_octave*12 + key+1;
			for (int i = 0; i < arrayPos; ++i) {
				// Each interval letter encodes semitones as letter - 'a' + 1, so 'a' is 1, 'b' is
				// 2 and 'l' is 12. With x=0, range 2 and 7 notes per octave, arrayPos is 7. In
				// major those steps sum to 12, so notePos goes from 37 to 49.
				notePos += scales[scale,1][i%scales[scale,1].Length] - 'a' + 1;
			}
			return (float)(System.Math.Pow(2,notePos/12.0f)*note_0 * finetune);
		}

		public static string[] keys = new string[] {
			"C",
			"C#/Db",
			"D",
			"D#/Eb",
			"E",
			"F",
			"F#/Gb",
			"G",
			"G#/Ab",
			"A",
			"A#/Bb",
			"B",
		};
		
		public static string[,] scales = new string[,] {
			{"major"		,"bbabbba"},
			{"minor"		,"babbabb"},
			{"dorian"		,"babbbab"},
			{"phrygian"		,"abbbabb"},
			{"lydian"		,"bbbabba"},
			{"mixolydian"	,"bbabbab"},
			{"locrian"		,"abbabbb"},
			{"pentatonic"	,"bbcbc"},
			{"pentminor"	,"cbbcb"},
			{"chromatic"	,"a"},
			{"whole"		,"b"},
			{"minor3rd"		,"c"},
			{"3rd"			,"d"},
			{"4th"			,"e"},
			{"tritone"		,"f"},
			{"5th"			,"g"},
			{"octave"		,"l"},
		};
		
		public static int key = 0;
		public static int scale = 0;
		public static int notes_per_octave = 7;
		
		public static int octave_range = 2;
		public static int mid_octave = 3;
		
		public static float note_0 = 8.1757989156f;
		public static float middle_c = 261.625565301f;
		public static float finetune = 1.0f;
	
		public static byte[] wave_header = new byte[] {
			0x52, 0x49, 0x46, 0x46, 0x00, 0x00, 0x00, 0x00, 0x57, 0x41, 0x56, 0x45, 0x66, 0x6D, 0x74, 0x20, 0x10, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x44, 0xAC, 0x00, 0x00, 0x10, 0xB1, 0x02, 0x00, 0x02, 0x00, 0x10, 0x00, 0x64, 0x61, 0x74, 0x61, 0x00, 0x00, 0x00, 0x00
		};
	}
}
