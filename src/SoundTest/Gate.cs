/*
 * Turns the song's current gate pattern into a 0/1 signal at a given measure position. The pattern
 * array holds segment lengths that alternate on and off, starting with on. They are summed from
 * zero until the total reaches the position. A zero-length entry forces the output on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class Gate : Module
    {
        public Module m_measure_position;

        public Gate(List<ModuleParam> parameters)
        {
            m_measure_position = parameters[0].m_module;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new Gate(parameters);
        }
        public override string moduleName()
        {
            return "Gate";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;

            // The pattern is reread from the song on each fill, so a change to current_gate
            // applies from the next buffer.
            float[] gate = SoundTest.song.current_gate;
            float[] measure_position = m_measure_position.output(last_fill, samples, m_sample_rate);
            
            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                bool on = false;
                float pos = 0;
                int gate_index = 0;
                // Walks the pattern from its start on every sample and wraps the index so a short
                // pattern repeats; e.g. [0.25, 0.25] gives 1 at position 0.1, 0 at 0.3, and 0 at
                // exactly 0 because the loop never runs.
                while(pos < measure_position[i])
                {
                    // A zero-length entry ends the walk with the output on.
                    if (gate[gate_index] == 0)
                    {
                        on = true;
                        break;
                    }
                    pos += gate[gate_index];
                    gate_index++;
                    gate_index %= gate.Length;
                    on = !on;
                }
                buff[i] = on ? 1 : 0;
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
