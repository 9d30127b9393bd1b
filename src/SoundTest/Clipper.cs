/*
 * Clamps each input sample between per-sample bottom and top inputs, so both bounds can be driven
 * by other modules. The reported range is the union of the two bound modules' ranges.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    class Clipper : Module
    {
        public Module m_input;
        public Module m_bottom;
        public Module m_top;
        
        public Clipper(List<ModuleParam> parameters)
        {
            m_input = parameters[0].m_module;
            m_bottom = parameters[1].m_module;
            m_top = parameters[2].m_module;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new Clipper(parameters);
        }
        public override string moduleName()
        {
            return "Clipper";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] inputa = m_input.output(last_fill, samples, m_sample_rate);
            float[] bottoma = m_bottom.output(last_fill, samples, m_sample_rate);
            float[] topa = m_top.output(last_fill, samples, m_sample_rate);

            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                float f = inputa[i];
                // Top is applied first and bottom second, so when bottom exceeds top the result is
                // bottom; e.g. input 0.5, bottom 0.8, top 0.2 gives 0.2 and then 0.8.
                if( f > topa[i] )
                    f = topa[i];
                if (f < bottoma[i])
                    f = bottoma[i];

                buff[i] = f;
            }

        }
        public override void getOutputRange(out float min, out float max)
        {
            // The output can reach the lowest value either bound can take and the highest either
            // can take, so bottom [-1, 0] and top [0, 1] give [-1, 1].
            float a = 0, b = 0, c = 0, d = 0;
            m_bottom.getOutputRange(out a, out b);
            m_top.getOutputRange(out c, out d);
            min = Mathf.Min(a,c);
            max = Mathf.Max(b,d);
        }
        public override void validateInputRange()
        {
        }

    }

}
