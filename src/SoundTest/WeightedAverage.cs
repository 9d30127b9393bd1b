/*
 * Crossfades between two inputs by a per-sample weight: 0 gives the first input, 1 the second, and
 * values between blend linearly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class WeightedAverage : Module
    {
        public Module m_l;
        public Module m_r;
        public Module m_weight;
        
        public WeightedAverage(List<ModuleParam> parameters)
        {
            m_l = parameters[0].m_module;
            m_r = parameters[1].m_module;
            m_weight = parameters[2].m_module;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new WeightedAverage(parameters);
        }
        public override string moduleName()
        {
            return "WeightedAverage";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
			float[] a_l = m_l.output(last_fill, samples, m_sample_rate);
			float[] a_r = m_r.output(last_fill, samples, m_sample_rate);
			float[] a_weight = m_weight.output(last_fill, samples, m_sample_rate);
			
			int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
			for(int i = 0; i < buffamount; ++i)
			{
                // Example: l 2, r 4, weight 0.25 gives 2 × 0.75 + 4 × 0.25 = 2.5.
                buff[i] = (a_l[i] * (1f - a_weight[i])) + (a_r[i] * a_weight[i]);
			}

        }
        public override void getOutputRange(out float min, out float max)
        {
			float a,b,c,d;
			m_l.getOutputRange(out a, out b);
			m_r.getOutputRange(out c, out d);
			// The range is the union of the two inputs' ranges, which bounds the output while the
			// weight stays within 0 to 1.
			min = Mathf.Min(a, c);
			max = Mathf.Max(b, d);
        }
        public override void validateInputRange()
        {
        }

    }

}
