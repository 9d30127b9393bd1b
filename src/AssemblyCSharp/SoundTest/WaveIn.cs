/*
 * Loads a 16-bit PCM WAV resource into floats scaled to [-1,1). Callers read it by a normalized
 * position.
 */
using UnityEngine;
using System.IO;

namespace SoundTest {
	class WaveIn {
		public	float[]	buffer;
		public	int		length;
		public	int		native_sample_rate;
		public bool stereo;

		public	WaveIn (string resource) {
			var wav = Assets.load<TextAsset>("synth/samples/"+resource+".bytes");
			Stream stream = new MemoryStream(wav.bytes);
			BinaryReader reader = new BinaryReader(stream);

			byte[] header = reader.ReadBytes(Notes.wave_header.Length);
			// These are little-endian 32-bit WAV header fields: the rate at byte 24 and the data
			// size in bytes at byte 40. The size is then halved to count 16-bit samples.
			native_sample_rate = (header[27] << 24) | (header[26] << 16) | (header[25] << 8) | (header[24]);
			length = (header[43] << 24) | (header[42] << 16) | (header[41] << 8) | (header[40]);
			length /= 2;
			stereo = header[22]==2 ? true : false;

			buffer = new float[length];

			for (int pos = 0; pos < length; pos+=Module.max_buffer_size) {
				int amt = Tools.min(Module.max_buffer_size, length-pos);

				byte[] o = reader.ReadBytes(amt*2);
				for (int i = 0; i < amt; i++) {
					buffer[pos+i] = (float)System.BitConverter.ToInt16(o,i*2) / 32768f;
				}
			}
		}

		public	float	valueAt (float position) {
			// Position 0 maps to the first sample and 1 to the last. For example, with 1000
			// samples, 0.5 reads index 499.
			return buffer[(int)(position*(length-1))];
		}
	}
}
