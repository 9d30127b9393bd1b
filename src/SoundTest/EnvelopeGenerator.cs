using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoundTest
{
    /// <summary>
    /// An ADSR-style envelope driven by a gate. Output follows a Curve whose segments are restarted
    /// as the stage changes.
    /// </summary>
    class EnvelopeGenerator : Module
    {
        public enum Stage
        {
            IDLE,
            ATTACK,
            DECAY,
            SUSTAIN,
            RELEASE
        };

        public Module m_gate;
        public float m_att;
        public float m_dec;
        public float m_sus;
        public float m_rel;
        public bool m_held;
        public Stage m_stage;
        public Curve m_curve = new Curve();

        public EnvelopeGenerator(List<ModuleParam> parameters)
        {
            m_gate = parameters[0].m_module;
            m_att = parameters[1].m_float;
            m_dec = parameters[2].m_float;
            m_sus = parameters[3].m_float;
            m_rel = parameters[4].m_float;
            m_held = false;
            m_stage = Stage.IDLE;
        }
        public static Module create(List<ModuleParam> parameters)
        {
            return new EnvelopeGenerator(parameters);
        }
        public override string moduleName()
        {
            return "EnvelopeGenerator";
        }
        public override void fill(float last_fill, int samples)
        {
            float[] buff = m_output;
            float[] in_gate = m_gate.output(last_fill, samples, m_sample_rate);

            int buffamount = (int)Mathf.Max(1, (float)(samples * m_sample_rate / global_sample_rate));
            for (int i = 0; i < buffamount; ++i)
            {
                if (!m_held)
                {
                    // The gate turns on above 0.9 and off below 0.1. Values in between keep the
                    // current state, so a noisy gate does not retrigger.
                    if (in_gate[i] > 0.9f) //On
                    {
                        m_stage = Stage.ATTACK;
                        // Every segment starts from the curve's current position, so retriggering
                        // during release rises from where it is without jumping.
                        m_curve.start(m_curve.position(), 1f, m_att, m_sample_rate);
                        m_held = true;
                    }
                }
                else
                {
                    if (in_gate[i] < 0.1f) //Off
                    {
                        m_stage = Stage.RELEASE;
                        m_curve.start(m_curve.position(), 0.001f, m_rel, m_sample_rate);
                        m_held = false;
                    }
                }
                // The curve steps before the stage checks, so finished() already reflects this
                // sample's progress.
                m_curve.step();

                switch (m_stage)
                {
                    case Stage.ATTACK:
                        if (m_curve.finished())
                        {
                            m_stage = Stage.DECAY;
                            // After the attack ends, the curve moves toward m_sus over the m_dec
                            // time.
                            m_curve.start(m_curve.position(), m_sus, m_dec, m_sample_rate);
                        }
                        break;
                    case Stage.RELEASE:
                        if (m_curve.finished())
                        {
                            m_stage = Stage.IDLE;
                            // A zero-to-zero segment holds the output at 0 while idle.
                            m_curve.start(0,0,1,m_sample_rate);
                        }
                        break;
                }

                buff[i] = m_curve.position();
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
