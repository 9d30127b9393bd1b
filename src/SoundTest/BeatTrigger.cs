/*
 * Emits a one-sample pulse of 1 when a new whole beat begins and that beat's index, wrapped by a
 * beat-count input, equals a trigger-beat input; every other sample is 0. Its own sample counter
 * starts at the song's start point within the measure and advances once per output sample. Each
 * fill converts the counter to beats from the song tempo.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class BeatTrigger : Module
    {
        public Module m_beat_count;
        public Module m_trigger_beat;

        public int m_sample_pos;
        /// <summary>
        /// Beat position of the previous output sample. Starting at -1 makes the first computed
        /// beat differ in whole part, so a match on beat 0 can fire at once.
        /// </summary>
        public float m_last_beat = -1;

        public BeatTrigger(List<ModuleParam> parameters)
        {
            m_beat_count = parameters[0].m_module;
            m_trigger_beat = parameters[1].m_module;

            m_sample_pos = 0;
            m_last_beat = -1;

            float tempo = SoundTest.song.tempo;
            float tps = tempo / 60f;
            float time_per_beat = 1f / tps;

            // Start offset in samples. At tempo 120 a beat lasts 0.5 s, so start_within_measure 2
            // at 44100 samples per second gives 2 × 0.5 × 44100 = 44100.
            m_sample_pos = Mathf.FloorToInt(SoundTest.song.start_within_measure * time_per_beat * m_sample_rate);
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new BeatTrigger(parameters);
        }
        public override string moduleName()
        {
            return "BeatTrigger";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;

            float tempo = SoundTest.song.tempo;
            float tps = tempo / 60f;
            float time_per_beat = 1f / tps;

            float[] beat_count = m_beat_count.output(last_fill, samples, m_sample_rate);
            float[] trigger_beat = m_trigger_beat.output(last_fill, samples, m_sample_rate);

            // Count of samples at this module's rate for a buffer of samples at the global rate,
            // never below 1; e.g. 1024 global samples at a quarter of the global rate gives 256.
            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                // Incremented before use, so the first output sample sits one sample past the
                // start offset.
                m_sample_pos++;
                float time = (float)m_sample_pos / (float)m_sample_rate;
                float beat = time / time_per_beat;

                // Wraps the beat into [0, count) for a positive count; e.g. beat 5.3 with count 4
                // becomes 1.3.
                beat %= beat_count[i];

                buff[i] = 0;
                // Fires only on the sample where the whole-beat index changes, including the wrap
                // back to 0, and only if the new index equals the requested beat.
                if(Mathf.FloorToInt(m_last_beat) != Mathf.FloorToInt(beat))
                {
                    if (Mathf.FloorToInt(beat) == trigger_beat[i])
                    {
                        buff[i] = 1;
                    }
                }
                
                m_last_beat = beat;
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
