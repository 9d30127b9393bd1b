/*
 * Outputs 1 on each sample whose input differs from the previous sample's value and 0 otherwise,
 * carrying the previous value across fill calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class ChangeDetect : Module
    {
        public Module m_input;
        public float m_last_value;

        public ChangeDetect(List<ModuleParam> parameters)
        {
            m_input = parameters[0].m_module;
            // Starting at 0 means a nonzero first input sample reports a change.
            m_last_value = 0;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new ChangeDetect(parameters);
        }
        public override string moduleName()
        {
            return "ChangeDetect";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] a = m_input.output(last_fill, samples, m_sample_rate);

            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                // Exact float comparison: any difference, however small, counts as a change.
                buff[i] = a[i] == m_last_value ? 0 : 1;
                m_last_value = a[i];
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
