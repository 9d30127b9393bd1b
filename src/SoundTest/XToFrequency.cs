/*
 * Converts each input sample to a frequency through Notes.freqFromX and casts the result to float.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class XToFrequency : Module
    {
        public Module m_input;
        
        public XToFrequency(List<ModuleParam> parameters)
        {
            m_input = parameters[0].m_module;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new XToFrequency(parameters);
        }
        public override string moduleName()
        {
            return "XToFrequency";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
			float[] inputa = m_input.output(last_fill, samples, m_sample_rate);
			
			int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
			for(int i = 0; i < buffamount; ++i)
			{
				buff[i] = (float)Notes.freqFromX(inputa[i]);
			}

        }
        public override void getOutputRange(out float min, out float max)
        {
            min = 0;
            // Reports a fixed range of 0 to 4200, whatever the input's range.
            max = 4200;
        }
        public override void validateInputRange()
        {
        }

    }

}
