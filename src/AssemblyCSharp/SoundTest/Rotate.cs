/*
 * Rotates each interleaved stereo frame by a per-sample angle in radians, treating left and right
 * as the x and y of a vector. As a stereo module it only runs at the global rate.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SoundTest {
	class Rotate : StereoModule {
		public StereoModule m_input;
		public Module m_angle;

		public Rotate (List<ModuleParam> parameters) {
			m_input = parameters[0].m_stereomodule;
			m_angle = parameters[1].m_module;
		}

		public static Module create(List<ModuleParam> parameters) {
			return new Rotate(parameters);
		}

		public override string moduleName() { return "Rotate"; }

		public override void	fill (float last_fill, int samples) {
			float[] output_buffer = m_output;

			float[] input_buffer = m_input.output(last_fill, samples, m_sample_rate);
			// The angle input is mono, with one value per frame.
			float[] input_angle_buffer = m_angle.output(last_fill, samples, m_sample_rate);

			int buf_samples = (int)Mathf.Max(1,(float)(samples*m_sample_rate / global_sample_rate));
			for (int i = 0; i < buf_samples; ++i) {
                float left = input_buffer[i * 2];
                float right = input_buffer[i * 2 + 1];

				float cos = Mathf.Cos(input_angle_buffer[i]);
				float sin = Mathf.Sin(input_angle_buffer[i]);

                // An angle of π/2 maps (left, right) to (-right, left). An angle of 0 leaves the
                // frame unchanged.
                output_buffer[i * 2] = left * cos - right * sin;
                output_buffer[i * 2 + 1] = left * sin + right * cos;
			}
		}
		
		public override void	validateInputRange () {}

		public override void	getOutputRange (out float min, out float max) {
			// Reports the input's range as it is.
			m_input.getOutputRange(out min, out max);
		}
	}
}
