/*
 * Resonant ladder-style filter built from four cascaded one-pole stages, with the last stage fed
 * back into the input and scaled by a resonance input. Cutoff and resonance arrive per sample, and
 * the coefficients are recomputed only when either differs from the previous sample. Stage outputs
 * and their previous inputs persist across fill calls, so the filter runs on without a break from
 * one buffer to the next.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class Filter : Module
    {
        public Module m_input;
        public Module m_cutoff;
        public Module m_resonance;
        
        /// <summary>
        /// Cutoff and resonance behind the current coefficients; -1 from the constructor forces a
        /// recalculation on the first sample.
        /// </summary>
        public float m_oldcutoff;
        public float m_oldresonance;
        public float m_scale;
        public float m_f;
        public float m_k;
        public float m_p;
        public float m_r;
        /// <summary>
        /// Outputs of the four stages; m_y4 is both the feedback source and the module's output.
        /// </summary>
        public float m_y1;
        public float m_y2;
        public float m_y3;
        public float m_y4;
        /// <summary>
        /// Previous input to each stage, needed because each stage combines its current and
        /// previous input.
        /// </summary>
        public float m_oldx;
        public float m_oldy1;
        public float m_oldy2;
        public float m_oldy3;
        


        public Filter(List<ModuleParam> parameters)
        {
            m_input = parameters[0].m_module;
            m_cutoff = parameters[1].m_module;
            m_resonance = parameters[2].m_module;
            m_oldcutoff = -1;
            m_oldresonance = -1;
            m_scale = 0;
            m_f = 0;
            m_k = 0;
            m_p = 0;
            m_r = 0;
            m_y1 = 0;
            m_y2 = 0;
            m_y3 = 0;
            m_y4 = 0;
            m_oldx = 0;
            m_oldy1 = 0;
            m_oldy2 = 0;
            m_oldy3 = 0;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new Filter(parameters);
        }
        public override string moduleName()
        {
            return "Filter";
        }

        void recalculateFilter(float cutoff, float resonance)
        {
            // Normalises cutoff against the sample rate: cutoff 11025 at 44100 gives f = 0.5, so k
            // = 1.8 - 0.4 - 1 = 0.4 and p = 0.7.
            m_f = 2 * cutoff / (float)m_sample_rate; //[0 - 1]
            m_k = 3.6f * m_f - 1.6f * m_f * m_f - 1; //(Approximates the response of the Moog ladder filter as a function of f)
            m_p = (m_k + 1.0f) * 0.5f;
            m_scale = Mathf.Pow(Tools.e, ((1.0f - m_p) * 1.386249f));
            // Resonance is scaled by a factor that depends on p, so the same resonance input gives
            // a different feedback amount at different cutoffs.
            m_r = resonance * m_scale;
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] in_input = m_input.output(last_fill, samples, m_sample_rate);
            float[] in_cutoff = m_cutoff.output(last_fill, samples, m_sample_rate);
            float[] in_resonance = m_resonance.output(last_fill, samples, m_sample_rate);
			
			int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
			for(int i = 0; i < buffamount; ++i)
			{
                // Recomputes only on a change, so constant control inputs cost one recalculation
                // rather than one per sample.
                if (m_oldcutoff != in_cutoff[i] || m_oldresonance != in_resonance[i])
                    recalculateFilter(in_cutoff[i], in_resonance[i]);

                m_oldcutoff = in_cutoff[i];
                m_oldresonance = in_resonance[i];


                // Subtracts the scaled last-stage output from the input; this feedback produces
                // the resonance.
                float x = in_input[i] - m_r * m_y4;
                //Four cascaded onepole filters (bilinear transform)
                m_y1 = x * m_p + m_oldx * m_p - m_k * m_y1;
                m_y2 = m_y1 * m_p + m_oldy1 * m_p - m_k * m_y2;
                m_y3 = m_y2 * m_p + m_oldy2 * m_p - m_k * m_y3;
                m_y4 = m_y3 * m_p + m_oldy3 * m_p - m_k * m_y4;
                //Clipper band limited sigmoid
                m_y4 = m_y4 - (Mathf.Pow(m_y4, 3) / 6f);
                


                // Saved after all four stages run, so on the next sample each stage sees this
                // sample's inputs as its previous ones.
                m_oldx = x;
                m_oldy1 = m_y1;
                m_oldy2 = m_y2;
                m_oldy3 = m_y3;

                buff[i] = m_y4;
            }
        }
        public override void getOutputRange(out float min, out float max)
        {
            // Reports the input's range unchanged.
            m_input.getOutputRange(out min, out max);
        }
        public override void validateInputRange()
        {
        }

    }

}
