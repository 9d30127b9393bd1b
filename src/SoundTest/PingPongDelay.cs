/*
 * Stereo delay whose echoes alternate between channels, with one circular buffer per channel
 * holding m_len seconds. The left buffer takes the input plus feedback from the right tap, and the
 * right buffer takes only feedback from the left tap. Each tap passes through one-pole smoothing
 * before being mixed with the dry input by per-sample wet and dry inputs. Read and write positions
 * move together through both buffers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class PingPongDelay : StereoModule
    {
        public float m_len;
        public float m_filter;
        public Module m_input;
        public Module m_wet;
        public Module m_dry;
        public Module m_feedback;
        public int m_length;
        public float[] m_buffer_left;
        public float[] m_buffer_right;
        /// <summary>
        /// Read starts one slot ahead of write, so with m_length L a slot is read L - 1 samples
        /// after it was written.
        /// </summary>
        public int m_read_pos;
        public int m_write_pos;
        public float m_last_sample_left;
        public float m_last_sample_right;
        
        public PingPongDelay(List<ModuleParam> parameters)
        {
            m_len = parameters[0].m_float;
            m_filter = parameters[1].m_float;
            m_input = parameters[2].m_module;
            m_wet = parameters[3].m_module;
            m_dry = parameters[4].m_module;
            m_feedback = parameters[5].m_module;
            // Length in samples: 0.25 s at 44100 gives 11025.
            m_length = (int)( m_len * m_sample_rate);
            m_buffer_left = new float[m_length];
            m_buffer_right = new float[m_length];
            m_read_pos = 1;
            m_write_pos = 0;
            m_last_sample_left = 0;
            m_last_sample_right = 0;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new PingPongDelay(parameters);
        }
        public override string moduleName()
        {
            return "PingPongDelay";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] in_input = m_input.output(last_fill, samples, m_sample_rate);
            float[] in_wet = m_wet.output(last_fill, samples, m_sample_rate);
            float[] in_dry = m_dry.output(last_fill, samples, m_sample_rate);
            float[] in_feedback = m_feedback.output(last_fill, samples, m_sample_rate);
			
			int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
			for(int i = 0; i < buffamount; ++i)
			{
                // One-pole smoothing: m_filter 1 passes the tap unchanged, while smaller values
                // blend in the previous output and soften the echoes; e.g. 0.5 with tap 1 and
                // previous 0 gives 0.5.
                float output_sample_left = m_buffer_left[m_read_pos] * m_filter + m_last_sample_left * (1f - m_filter);
                m_last_sample_left = output_sample_left;
                // Left line takes fresh input plus the right tap scaled by feedback, so sound
                // crosses to the other channel on each pass.
                m_buffer_left[m_write_pos] = in_input[i] + m_buffer_right[m_read_pos] * in_feedback[i];
                buff[i * 2 + 0] = in_input[i] * in_dry[i] + output_sample_left * in_wet[i];

                float output_sample_right = m_buffer_right[m_read_pos] * m_filter + m_last_sample_right * (1f - m_filter);
                m_last_sample_right = output_sample_right;
                // Right line takes the unfiltered left tap scaled by feedback, not
                // output_sample_left, so a left echo reaches the right channel one further pass
                // later.
                m_buffer_right[m_write_pos] = m_buffer_left[m_read_pos] * in_feedback[i];
                buff[i * 2 + 1] = in_input[i] * in_dry[i] + output_sample_right * in_wet[i];

                // Both positions wrap at the same length and so stay one slot apart.
                if (++m_write_pos >= m_length)
                    m_write_pos -= m_length;
                if (++m_read_pos >= m_length)
                    m_read_pos -= m_length;

			}

        }
        public override void getOutputRange(out float min, out float max)
        {
            float a, b;
            m_input.getOutputRange(out a, out b);
            // Doubles the input range to allow for dry plus wet on each channel.
            min = a*2;
            max = b*2;
        }
        public override void validateInputRange()
        {
        }

    }

}
