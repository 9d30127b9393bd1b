/*
 * Reads a loaded wave at positions supplied sample by sample by another module and keeps no
 * playback state of its own. The position input alone controls playback: a ramp plays the wave
 * through, and a constant holds one value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class WaveLookup : Module
    {
        public string m_sample_name;
        public Module m_position;

        public WaveIn m_sample = null;

        public WaveLookup(List<ModuleParam> parameters)
        {
            m_sample_name = parameters[0].m_string;
            m_position = parameters[1].m_module;
            m_sample = null;
            // The wave is loaded once here by name, and every fill reads from this instance.
            m_sample = new WaveIn(m_sample_name);
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new WaveLookup(parameters);
        }
        public override string moduleName()
        {
            return "WaveLookup";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] positiona = m_position.output(last_fill, samples, m_sample_rate);

            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                buff[i] = m_sample.valueAt(positiona[i]);
            }

        }
        public override void getOutputRange(out float min, out float max)
        {
            // Fixed range of -1 to 1, independent of the position input.
            min = -1;
            max = 1;
        }
        public override void validateInputRange()
        {
        }

    }

}
