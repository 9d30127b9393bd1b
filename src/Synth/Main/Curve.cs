/*
 * Exponential glide from a start value to an end value, advanced one sample per step call, with
 * position reading start at level 1 and end at level 0.
 */
using UnityEngine;

namespace SoundTest {
	class Curve {
		public float m_level, m_coefficient, m_start, m_end;

		public Curve() {
		}

		public void start(float start, float end, float time, int sample_rate) {
			m_start = start;
			m_end = end;
			m_level = 1;
			// ln(0.00001) - ln(1) / (time*sample_rate)
			m_coefficient = (Mathf.Log(0.00001f) - Mathf.Log(1)) / (time * sample_rate);
		}

		public void step() {
			m_level += m_coefficient * m_level;
			if (m_level < 0.00001f) {
				m_level = 0;
			}
		}

		public float position() {
			return (m_start - m_end)*m_level + m_end;
		}

		public bool finished() {
			return m_level < 0.00001f;
		}
	}
}
