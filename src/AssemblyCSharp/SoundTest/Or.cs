/*
 * Logical OR of two signals per sample. It outputs 1 where either input is exactly nonzero and 0
 * otherwise, so even 0.0001 counts as on. The range is therefore fixed at 0 to 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoundTest {
	class Or : Module {
		public Module m_input1, m_input2;

		public Or (List<ModuleParam> parameters) {
			m_input1 = parameters[0].m_module;
			m_input2 = parameters[1].m_module;
		}

		public static Module create(List<ModuleParam> parameters) {
			return new Or(parameters);
		}

		public override string moduleName() { return "Or"; }

		public override void	fill (float last_fill, int samples) {
			float[] output_buffer = m_output;

			// Both inputs are pulled at this module's rate, so index i refers to the same moment
			// in each buffer.
			float[] input1_buffer = m_input1.output(last_fill, samples, m_sample_rate);
			float[] input2_buffer = m_input2.output(last_fill, samples, m_sample_rate);

			int buf_samples = (int)Mathf.Max(1,(float)(samples*m_sample_rate / global_sample_rate));
			for (int i = 0; i < buf_samples; ++i) {
				output_buffer[i] = (input1_buffer[i] != 0 || input2_buffer[i] != 0) ? 1 : 0;
			}
		}
		
		public override void	validateInputRange () {}

		public override void	getOutputRange (out float min, out float max) {
			min = 0;
			max = 1;
		}
	}
}
