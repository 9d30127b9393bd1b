/*
 * Folds an interleaved stereo signal into mono by summing each left/right pair. Its reported range
 * is therefore the input's range doubled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoundTest {
	class MixDown : Module {
		public StereoModule m_input;

		public MixDown (List<ModuleParam> parameters) {
			m_input = parameters[0].m_stereomodule;
		}

		public static Module create(List<ModuleParam> parameters) {
			return new MixDown(parameters);
		}

		public override string moduleName() { return "MixDown"; }

		public override void	fill (float last_fill, int samples) {
			float[] output_buffer = m_output;

			// The stereo input only serves the global rate and throws for any other, so this
			// module must itself run at 44100.
			float[] input_buffer = m_input.output(last_fill, samples, m_sample_rate);

			int buf_samples = (int)Mathf.Max(1,(float)(samples*m_sample_rate / global_sample_rate));
			for (int i = 0; i < buf_samples; ++i) {
				output_buffer[i] = input_buffer[i*2] + input_buffer[i*2+1];
			}
		}
		
		public override void	validateInputRange () {}

		public override void	getOutputRange (out float min, out float max) {
			m_input.getOutputRange(out min, out max);
			min *= 2;
			max *= 2;
		}
	}
}
