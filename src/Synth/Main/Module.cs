/*
 * Defines a synth module that fills its output buffer with a live input value read from
 * Synth.synth. Alongside it are plain data types that describe module parameters and build modules
 * from a parameter list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SoundTest {
	class Input : Module {
		public int axis;
		
		public Input(int axis) {
			this.axis = axis;
		}
		
		/// <summary>
		/// Reads the axis from the first parameter's integer slot.
		/// </summary>
		public static Module create(List<ModuleParam> parameters) {
			return new Input(parameters[0].m_int);
		}
		
		public override string moduleName() {
			return "Input";
		}

		/// <summary>
		/// Copies one input value into the first samples entries of the output buffer: axis 0 reads
		/// x_input, 1 reads y_input, and any other value reads touch_input.
		/// </summary>
		public override void fill(float last_fill, int samples) {
			float x;
			if (axis == 0) {
				x = Synth.synth.x_input;
			} else if (axis == 1) {
				x = Synth.synth.y_input;
			} else {
				x = Synth.synth.touch_input;
			}

			for (int i = 0; i < samples; i++) {
				m_output[i] = x;
			}
		}

		public override void getOutputRange(out float min, out float max) {
			// The y axis reports 0 to 1; the others report -1 to 1.
			min = axis == 1 ? 0 : -1;
			max = 1;
		}
	}
	
	public class ModuleParam {
		public Module m_module;
		public StereoModule m_stereomodule;
		public float m_float;
		public int m_int;
		public string m_string;
	}
	
	public class ModuleParamInfo {
		public string name;
		public string type;
		public float? default_value;
	}
	
	public class ModuleInfo {
		public delegate Module Instantiate(List<ModuleParam> parameters);
		public string name;
		public Instantiate instantiate;
		public List<ModuleParamInfo> parameters;
		
		public ModuleInfo(string name, Instantiate instantiate) {
			this.name = name;
			this.instantiate = instantiate;
			parameters = new List<ModuleParamInfo>();
		}
		
		public void addParameter(string name, string type, float? default_value = null) {
			ModuleParamInfo i = new ModuleParamInfo();
			i.name = name;
			i.type = type;
			i.default_value = default_value;
			parameters.Add(i);
		}
	}
}
