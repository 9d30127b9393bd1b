/*
 * Outputs 1 while the input lies within a fixed inclusive range given by two number parameters,
 * and 0 otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class Within : Module
    {
        public Module m_input;
        public float m_min;
        public float m_max;

        public Within(List<ModuleParam> parameters)
        {
            m_input = parameters[0].m_module;
            m_min = parameters[1].m_float;
            m_max = parameters[2].m_float;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new Within(parameters);
        }
        public override string moduleName()
        {
            return "Within";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] a = m_input.output(last_fill, samples, m_sample_rate);

            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                // Both ends are inclusive: with bounds 0.25 and 0.5, inputs 0.25 and 0.5 give 1
                // and 0.51 gives 0. If m_min exceeds m_max, the output is 0 on every sample.
                buff[i] = (a[i] >= m_min && a[i] <= m_max) ? 1 : 0;
            }

        }
        public override void getOutputRange(out float min, out float max)
        {
            min = 0;
            max = 1;
        }
        public override void validateInputRange()
        {
        }
    }
}
