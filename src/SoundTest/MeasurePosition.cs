/*
 * Produces a ramp from 0 toward 1 across each measure, driven by its own sample counter. The
 * counter starts at the song's start offset within the measure and advances one per output sample.
 * Each fill converts it to beats from the song tempo and wraps it by a beats-per-measure count
 * read once at construction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class MeasurePosition : Module
    {
        public int m_sample_pos;
        public int m_beats_per_measure;

        public MeasurePosition(List<ModuleParam> parameters)
        {
            m_sample_pos = 0;
            m_beats_per_measure = 4;

            float tempo = SoundTest.song.tempo;
            float tps = tempo / 60f;
            float time_per_beat = 1f / tps;

            // Offset in samples: start_within_measure beats × seconds per beat × samples per
            // second.
            m_sample_pos = Mathf.FloorToInt(SoundTest.song.start_within_measure * time_per_beat * m_sample_rate);
            // Read only once, so a later change to the song's beats per measure does not reach
            // this module, while tempo changes do because fill rereads the tempo.
            m_beats_per_measure = SoundTest.song.beats_per_measure;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new MeasurePosition(parameters);
        }
        public override string moduleName()
        {
            return "MeasurePosition";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;

            float tempo = SoundTest.song.tempo;
            float tps = tempo / 60f;
            float time_per_beat = 1f / tps;
            
            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                m_sample_pos++;
                float time = (float)m_sample_pos / (float)m_sample_rate;
                float beat = time / time_per_beat;

                // Example: tempo 120, 4 beats per measure, 44100 samples per second; sample 110250
                // is 2.5 s, beat 5, wrapped to 1, output 0.25.
                beat %= m_beats_per_measure;
               
                buff[i] = beat/m_beats_per_measure;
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
