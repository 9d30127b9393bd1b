/*
 * Stereo delay with two independently panned taps reading one shared mono circular buffer as long
 * as the longer tap. Each sample both taps are read behind the write position and mixed with a
 * panned dry signal into left and right. The left-plus-right sum is then fed back into the buffer
 * through one-pole smoothing. All settings are fixed numbers from the parameters, not per-sample
 * inputs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class TwoTapDelay : StereoModule
    {
        public Module m_input;
        public float m_dry; //0-1
        public float m_dry_pan; //0-1
        public float m_len;
        public float m_pan; //0-1
        public float m_vol2; //0-1
        public float m_len2;
        public float m_pan2; //0-1
        public float m_vol; //0-1
        public float m_filter; //0-1
        public float m_feedback;
        
        public int m_length1;
        public int m_length2;
        public int m_length;
        public float[] m_buffer;
        public int m_write_pos;
        public float m_last_write;

        public TwoTapDelay(List<ModuleParam> parameters)
        {
            // Parameter order puts the second tap's volume before its length, and the first tap's
            // volume after the second tap's pan.
            m_input = parameters[0].m_module;
            m_dry = parameters[1].m_float;
            m_dry_pan = parameters[2].m_float;
            m_len = parameters[3].m_float;
            m_pan = parameters[4].m_float;
            m_vol2 = parameters[5].m_float;
            m_len2 = parameters[6].m_float;
            m_pan2 = parameters[7].m_float;
            m_vol = parameters[8].m_float;
            m_filter = parameters[9].m_float;
            m_feedback = parameters[10].m_float;

            m_length1 = (int)( m_len * m_sample_rate);
            m_length2 = (int)(m_len2 * m_sample_rate);
            // Buffer length is the longer tap; e.g. taps of 0.3 s and 0.5 s at 44100 give 13230
            // and 22050 samples and a 22050-slot buffer.
            m_length = m_length1 > m_length2 ? m_length1 : m_length2;
            m_buffer = new float[m_length];
            m_write_pos = 0;

            m_last_write = 0;

        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new TwoTapDelay(parameters);
        }
        public override string moduleName()
        {
            return "TwoTapDelay";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] in_input = m_input.output(last_fill, samples, m_sample_rate);
            
			
			int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
			for(int i = 0; i < buffamount; ++i)
			{
                // Reads m_length1 samples behind the write position, wrapping by adding the buffer
                // length once. A tap equal to m_length lands on the write slot itself, which still
                // holds the value written one full buffer ago.
                int read_pos = m_write_pos - m_length1;
                if (read_pos < 0)
                    read_pos += m_length;
                float out1 = m_buffer[read_pos] * m_vol;

                read_pos = m_write_pos - m_length2;
                if (read_pos < 0)
                    read_pos += m_length;
                float out2 = m_buffer[read_pos] * m_vol2;

                float dry = in_input[i] * m_dry;

                // Each source is split by its own pan value: 0 sends it all left, 1 all right.
                buff[i * 2 + 0] = dry * (1f - m_dry_pan) + out1 * (1f - m_pan) + out2 * (1f - m_pan2);
                buff[i * 2 + 1] = dry * m_dry_pan + out1 * m_pan + out2 * m_pan2;

                // The fed-back signal is the sum of both channels, not their mean, and it includes
                // the dry part.
                float outavg = buff[i * 2 + 0] + buff[i * 2 + 1];
                float input = in_input[i] + outavg * m_feedback;
                // One-pole smoothing on the written value: m_filter 1 writes the input unchanged,
                // while lower values blend in the last write; e.g. 0.25 with input 1 after 0
                // writes 0.25.
                m_buffer[m_write_pos] = input * m_filter + m_last_write * (1f - m_filter);
                m_last_write = m_buffer[m_write_pos];

                m_write_pos++;
                // Modulo wrap keeps the write position within the buffer.
                m_write_pos %= m_length;
			}

        }
        public override void getOutputRange(out float min, out float max)
        {
            float a, b;
            m_input.getOutputRange(out a, out b);
            min = a * 2;
            max = b * 2;
        }
        public override void validateInputRange()
        {
        }

    }

}
