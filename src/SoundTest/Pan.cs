/*
 * Spreads a mono input into interleaved stereo by a per-sample position: 0 sends everything left,
 * 1 everything right, 0.5 half to each.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class Pan : StereoModule
    {
        public Module m_input;
        public Module m_position; 
        
        public Pan(List<ModuleParam> parameters)
        {
            m_input = parameters[0].m_module;
            m_position = parameters[1].m_module;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new Pan(parameters);
        }
        public override string moduleName()
        {
            return "Pan";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
			float[] inputa = m_input.output(last_fill, samples, m_sample_rate);
			float[] posa = m_position.output(last_fill, samples, m_sample_rate);

			int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
			for(int i = 0; i < buffamount; ++i)
			{
				// Two floats per frame, left at even and right at odd indices, so writes reach
				// index 2 × buffamount - 1.
				buff[i * 2 + 0] = inputa[i] * (1f - posa[i]);
				buff[i * 2 + 1] = inputa[i] * posa[i];
			}

        }
        public override void getOutputRange(out float min, out float max)
        {
            // Reports the input's range, which bounds each channel while the position stays within
            // 0 to 1.
            m_input.getOutputRange(out min, out max);
        }
        public override void validateInputRange()
        {
        }

    }

}
