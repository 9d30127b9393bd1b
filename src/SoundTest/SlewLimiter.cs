/*
 * Smooths an input with separate rising and falling rates. Each sample moves the output a fixed
 * fraction of the way toward the input: m_up when the input is above the current output, m_down
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class SlewLimiter : Module
    {
        public Module m_input;
        public float m_up;
        public float m_down;
        
        public float m_last;
        
        public SlewLimiter(List<ModuleParam> parameters)
        {
            m_input = parameters[0].m_module;
            m_up = parameters[1].m_float;
            m_down = parameters[2].m_float;
            m_last = 0;
            float dummy;
            // Starts from the input's reported minimum rather than 0, so the first samples move
            // from the bottom of the input's range; the input's range must be available at
            // construction.
            m_input.getOutputRange(out m_last, out dummy);
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new SlewLimiter(parameters);
        }
        public override string moduleName()
        {
            return "SlewLimiter";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] inputa = m_input.output(last_fill, samples, m_sample_rate);

            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                // Example: m_up 0.1, output 0, input 1 gives 0.1, then 0.19, then 0.271. A rate of
                // 1 follows the input at once, while 0 holds the output still.
                if (inputa[i] > m_last)
                    m_last = inputa[i] * m_up + m_last * (1f-m_up);
                else
                    m_last = inputa[i] * m_down + m_last * (1f - m_down);

                buff[i] = m_last;
            }

        }
        public override void getOutputRange(out float min, out float max)
        {
            m_input.getOutputRange(out min, out max);
        }
        public override void validateInputRange()
        {
        }

    }

}
