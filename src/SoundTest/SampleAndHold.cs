/*
 * Captures the source value on each rising edge of the trigger, where it moves from below 0.9 to
 * 0.9 or above, and outputs that held value until the next edge.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class SampleAndHold : Module
    {
        public Module m_source;
        public Module m_trigger;
        public float m_value;

        public float m_last_trigger;

        public SampleAndHold(List<ModuleParam> parameters)
        {
            m_source = parameters[0].m_module;
            m_trigger = parameters[1].m_module;
            // Output is 0 until the first edge.
            m_value = 0;
            // Starting at 0 lets a trigger already at 0.9 or higher on the first sample count as
            // an edge.
            m_last_trigger = 0;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new SampleAndHold(parameters);
        }
        public override string moduleName()
        {
            return "SampleAndHold";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] sourceinput = m_source.output(last_fill, samples, m_sample_rate);
            float[] triggerinput = m_trigger.output(last_fill, samples, m_sample_rate);

            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                // Example: triggers 0, 1, 1, 0, 1 capture the source on the second and fifth
                // samples only.
                if (m_last_trigger < 0.9f && triggerinput[i] >= 0.9f)
                {
                    m_value = sourceinput[i];
                }

                m_last_trigger = triggerinput[i];

                buff[i] = m_value;
            }

        }
        public override void getOutputRange(out float min, out float max)
        {
            // Held values come from the source, so the source's range applies.
            m_source.getOutputRange(out min, out max);
        }
        public override void validateInputRange()
        {
        }

    }

}
