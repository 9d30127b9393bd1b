/*
 * Mixes two stereo modules by adding their interleaved left and right samples; the reported range
 * is the sum of both ranges.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class StereoAdd : StereoModule
    {
        public StereoModule m_a;
		public StereoModule m_b;

        public StereoAdd(List<ModuleParam> parameters)
        {
			// Both inputs are read as interleaved buffers, left at even and right at odd indices.
			m_a = parameters[0].m_stereomodule;
			m_b = parameters[1].m_stereomodule;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new StereoAdd(parameters);
        }
        public override string moduleName()
        {
            return "StereoAdd";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
			float[] a = m_a.output(last_fill, samples, m_sample_rate);
			float[] b = m_b.output(last_fill, samples, m_sample_rate);
			
			int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
			for(int i = 0; i < buffamount; ++i)
			{
				buff[i * 2 + 0] = a[i * 2 + 0] + b[i * 2 + 0];
				buff[i * 2 + 1] = a[i * 2 + 1] + b[i * 2 + 1];
			}

        }
        public override void getOutputRange(out float min, out float max)
        {
			float a, b, c, d;
			m_a.getOutputRange(out a, out b);
			m_b.getOutputRange(out c, out d);
			// Bounds add; e.g. [-1, 1] plus [-0.5, 0.5] gives [-1.5, 1.5].
			min = a + c;
			max = b + d;
        }
        public override void validateInputRange()
        {
        }

    }

}
