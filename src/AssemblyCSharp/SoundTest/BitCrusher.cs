/*
 * Quantizes a signal to steps of 1/range, sample by sample. Both inputs are pulled at this
 * module's own rate so their indices line up. The reported output range is the input's range.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoundTest {
	class BitCrusher : Module {
		public Module m_input, m_range;

		public BitCrusher (List<ModuleParam> parameters) {
			m_input = parameters[0].m_module;
			m_range = parameters[1].m_module;
		}

		public static Module create(List<ModuleParam> parameters) {
			return new BitCrusher(parameters);
		}

		public override string moduleName() { return "BitCrusher"; }

		public override void	fill (float last_fill, int samples) {
			float[] output_buffer = m_output;

			float[] input_buffer = m_input.output(last_fill, samples, m_sample_rate);
			float[] range_buffer = m_range.output(last_fill, samples, m_sample_rate);

			int buf_samples = (int)Mathf.Max(1,(float)(samples*m_sample_rate / global_sample_rate));
			for (int i = 0; i < buf_samples; ++i) {
				// The value is floored, then divided. For example, input 0.37 with range 4 gives
				// floor(1.48)/4 = 0.25. A range of 0 gives NaN.
				output_buffer[i] = (float)Mathf.FloorToInt(input_buffer[i]*range_buffer[i])/range_buffer[i];
			}
		}
		
		public override void	validateInputRange () {}

		public override void	getOutputRange (out float min, out float max) {
			m_input.getOutputRange(out min, out max);
		}
	}
}
