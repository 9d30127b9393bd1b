/*
 * Full-wave rectifier: outputs the absolute value of each input sample.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class Rectifier : Module
    {
        public Module m_input;

        public Rectifier(List<ModuleParam> parameters)
        {
            m_input = parameters[0].m_module;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new Rectifier(parameters);
        }
        public override string moduleName()
        {
            return "Rectifier";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] a = m_input.output(last_fill, samples, m_sample_rate);

            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                // Negative samples are mirrored; e.g. -0.4 becomes 0.4.
                buff[i] = Mathf.Abs(a[i]);
            }

        }
        public override void getOutputRange(out float min, out float max)
        {
            float a, b;
            m_input.getOutputRange(out a, out b);
            // Range starts at 0 and reaches the larger magnitude of the input bounds; e.g. input
            // [-3, 2] gives [0, 3].
            min = 0;
            max = Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));
        }
        public override void validateInputRange()
        {
        }

    }

}
