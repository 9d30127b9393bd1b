/*
 * Holds a fixed value by filling its whole buffer once, so fill has nothing to do and any sample
 * count reads the same value.
 */
using UnityEngine;

namespace SoundTest {
	class Constant : Module {
		public Constant(float value) {
			setValue(value);
		}

		public override string moduleName() { return "Constant"; }

		public override void	fill (float last_fill, int samples) {
		}
		
		public	void	setValue (float value) {
			for (int i = 0; i < max_buffer_size; ++i) {
				m_output[i] = value;
			}
		}

		
		public override void	getOutputRange (out float min, out float max) {
			min = max = m_output[0];
		}
	}
}
