/*
 * Multiplies two input signals sample by sample and estimates the product's range from the two
 * inputs' ranges.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class Multiply : Module
    {
        public Module m_a;
		public Module m_b;

        public Multiply(List<ModuleParam> parameters)
        {
            m_a = parameters[0].m_module;
			m_b = parameters[1].m_module;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new Multiply(parameters);
        }
        public override string moduleName()
        {
            return "Multiply";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
			float[] a = m_a.output(last_fill, samples, m_sample_rate);
			float[] b = m_b.output(last_fill, samples, m_sample_rate);
			
			int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
			for(int i = 0; i < buffamount; ++i)
			{
				buff[i] = a[i] * b[i];
			}

        }
        public override void getOutputRange(out float min, out float max)
        {
			float a, b, c, d;
			m_a.getOutputRange(out a, out b);
			m_b.getOutputRange(out c, out d);
			// Minimum is the least of three corner products and maximum is the product of the two
			// upper bounds; e.g. ranges [-1, 1] and [0, 2] give min(-2, 0, 0) = -2 and max 2.
			min = Mathf.Min(Mathf.Min(a * d, c * b), a * c);
			max = b * d;
        }
        public override void validateInputRange()
        {
        }

    }

}
