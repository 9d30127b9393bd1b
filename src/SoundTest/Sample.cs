/*
 * Plays a loaded wave at a pitch set by a frequency input, restarting from the beginning on each
 * rising edge of a trigger input and looping between loop-start and loop-end inputs. The playback
 * position advances each sample by frequency times a rate coefficient that is set on each trigger.
 * Position, coefficient and last trigger value persist across fill calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class Sample : Module
    {
        public string m_sample_name;
        public Module m_frequency;
        public Module m_trigger;
        public Module m_loop_start;
        public Module m_loop_end;

        public float m_position;
        public WaveIn m_sample = null;
        public float m_rate_coefficient;
        public float m_last_trigger;

        public Sample(List<ModuleParam> parameters)
        {
            m_sample_name = parameters[0].m_string;
            m_frequency = parameters[1].m_module;
            m_trigger = parameters[2].m_module;
            m_loop_start = parameters[3].m_module;
            m_loop_end = parameters[4].m_module;

            m_position = 0;

            m_sample = null;
            m_rate_coefficient = 0;
            // Starting below the 0.9 threshold means a trigger already high on the first sample
            // counts as a rising edge.
            m_last_trigger = -1;

            m_sample = new WaveIn(m_sample_name);
            // The coefficient stays 0 until the first trigger, so the position does not move
            // before then.
            m_rate_coefficient = 0;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new Sample(parameters);
        }
        public override string moduleName()
        {
            return "Sample";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] frequency = m_frequency.output(last_fill, samples, m_sample_rate);
            float[] trigger = m_trigger.output(last_fill, samples, m_sample_rate);
            float[] loop_start = m_loop_start.output(last_fill, samples, m_sample_rate);
            float[] loop_end = m_loop_end.output(last_fill, samples, m_sample_rate);

            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                // The value is read before the trigger and advance are applied, so a restart is
                // heard from the next sample.
                buff[i] = m_sample.valueAt(m_position);

                // Rising edge: previous value below 0.9 and current value at or above it, so a
                // trigger held high restarts only once.
                if(m_last_trigger < 0.9f && trigger[i] >= 0.9f)
                {
                    m_position = 0;
                    // With frequency equal to Notes.middle_c the position advances by
                    // native_sample_rate / (length × m_sample_rate) per output sample.
                    m_rate_coefficient = m_sample.native_sample_rate/Notes.middle_c/m_sample.length/m_sample_rate;
                }

                m_last_trigger = trigger[i];

                m_position += frequency[i] * m_rate_coefficient;
                // Past the loop end the position moves back by the loop length, and is pinned to
                // loop_end if it is still past; e.g. loop 0.2 to 0.8 turns position 0.85 into
                // 0.25.
                if( m_position > loop_end[i] )
                {
                    m_position -= ( loop_end[i] - loop_start[i] );
                    if (m_position > loop_end[i])
                        m_position = loop_end[i];
                }
            }

        }
        public override void getOutputRange(out float min, out float max)
        {
            min = -1;
            max = 1;
        }
        public override void validateInputRange()
        {
        }

    }

}
