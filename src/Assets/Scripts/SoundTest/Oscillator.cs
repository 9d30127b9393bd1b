/*
 * Signal modules for a modular synth: oscillators (saw, pulse, sine, triangle, noise) and
 * processors (rescale, add, round, tanh limiter). Each module is built from a ModuleParam list by
 * its static create. In fill, it pulls its inputs through output(last_fill, samples,
 * m_sample_rate) and writes into m_output. getOutputRange reports the span of its values, which
 * Rescaler and Add use to work out their own ranges. The periodic oscillators keep a phase
 * m_position in cycles, advance it by frequency / m_sample_rate per sample, and reset it to 0 on a
 * rising retrigger edge through 0.9.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using States;
using Fuses;
	
namespace SoundTest {
	
	class Saw : Module {
		public Module m_frequency;
		public Module m_retrigger;

		public float m_position;
		/// <summary>
		/// Kept between fill calls, so a retrigger edge is still caught when it falls on a buffer
		/// boundary.
		/// </summary>
		public float m_last_trigger;

		/// <summary>
		/// Parameter order is frequency module, then retrigger module.
		/// </summary>
		public Saw(List<ModuleParam> parameters) {
			m_frequency = parameters[0].m_module;
			m_retrigger = parameters[1].m_module;

			m_position = 0;
			m_last_trigger = 0;
		}
		public static Module create(List<ModuleParam> parameters) {
			return new Saw(parameters);
		}
		public override String moduleName() {
			return "Saw";
		}
		override public void fill(float last_fill, int samples) {
			float[] output = m_output;
			float[] frequency = m_frequency.output(last_fill, samples, m_sample_rate);
			float[] retrigger = m_retrigger.output(last_fill, samples, m_sample_rate);

			// The sample count is scaled to this module's own rate, with at least 1. For example,
			// 512 samples at a module rate of 22050 against a global rate of 44100 gives 256.
			int length = (int) Mathf.Max(1f, samples * m_sample_rate / global_sample_rate);
			for (int i = 0; i < length; i ++) {
				// Maps phase 0 to 1 onto -1 to 1; phase 0.25 gives -0.5.
				output[i] = (m_position - 0.5f) * 2;

				m_position += frequency[i] / m_sample_rate;
				// Drops the whole cycles, so phase 1.2 becomes 0.2.
				m_position -= (int) m_position;

				// Resets only on the sample where the trigger crosses 0.9 upward; holding it high
				// doesn't keep resetting. The reset follows this sample's output, so it shows on
				// the next sample.
				if (m_last_trigger < 0.9 && retrigger[i] >= 0.9) {
					m_position = 0;
				}
				m_last_trigger = retrigger[i];
			}
		}

		/*****necessary for Modules*****/
		public override void getOutputRange(out float min, out float max) {
			min = -1;
			max = 1;
		}
		public override void validateInputRange() {
		}
	}
	class Pulse : Module {
		public Module m_frequency;
		public Module m_pulsewidth;
		public Module m_retrigger;

		public float m_position;
		public float m_last_trigger;

		/// <summary>
		/// Parameter order is frequency, pulse width, retrigger.
		/// </summary>
		public Pulse(List<ModuleParam> parameters) {
			m_frequency = parameters[0].m_module;
			m_pulsewidth = parameters[1].m_module;
			m_retrigger = parameters[2].m_module;

			m_position = 0;
			m_last_trigger = 0;
		}
		public static Module create(List<ModuleParam> parameters) {
			return new Pulse(parameters);
		}
		public override String moduleName() {
			return "Pulse";
		}
		override public void fill(float last_fill, int samples) {
			float[] output = m_output;
			float[] frequency = m_frequency.output(last_fill, samples, m_sample_rate);
			float[] pulsewidth = m_pulsewidth.output(last_fill, samples, m_sample_rate);
			float[] retrigger = m_retrigger.output(last_fill, samples, m_sample_rate);

			int length = (int) Mathf.Max(1f, samples * m_sample_rate / global_sample_rate);
			for (int i = 0; i < length; i ++) {
				// Outputs +1 while the phase is at or below the width and -1 after, so a width of
				// 0.25 is high for a quarter of each cycle and 0.5 gives a square wave.
				output[i] = m_position > pulsewidth[i] ? -1 : 1;

				m_position += frequency[i] / m_sample_rate;
				m_position -= (int) m_position;

				if (m_last_trigger < 0.9 && retrigger[i] >= 0.9) {
					m_position = 0;
				}
				m_last_trigger = retrigger[i];
			}
		}

		/*****necessary for Modules*****/
		public override void getOutputRange(out float min, out float max) {
			min = -1;
			max = 1;
		}
		public override void validateInputRange() {
		}


	}
	class Sine : Module {
		public Module m_frequency;
		public Module m_retrigger;
		public Module m_phase_offset;
		
		public float m_position;
		public float m_last_trigger;
		
		/// <summary>
		/// Parameter order is frequency, retrigger, phase offset, unlike Pulse.
		/// </summary>
		public Sine(List<ModuleParam> parameters) {
			m_frequency = parameters[0].m_module;
			m_retrigger = parameters[1].m_module;
			m_phase_offset = parameters[2].m_module;
			
			m_position = 0;
			m_last_trigger = 0;
		}
		public static Module create(List<ModuleParam> parameters) {
			return new Sine(parameters);
		}
		public override String moduleName() {
			return "Sine";
		}
		override public void fill(float last_fill, int samples) {
			float[] output = m_output;
			float[] frequency = m_frequency.output(last_fill, samples, m_sample_rate);
			float[] retrigger = m_retrigger.output(last_fill, samples, m_sample_rate);
			float[] phase_offset = m_phase_offset.output(last_fill, samples, m_sample_rate);

			int length = (int) Mathf.Max(1f, samples * m_sample_rate / global_sample_rate);
			for (int i = 0; i < length; i ++) {
				// The offset, in cycles, is added only at output and never stored in m_position.
				// An offset of 0.25 makes phase 0 give sin(π/2) = 1.
				output[i] = Mathf.Sin((m_position + phase_offset[i]) * Mathf.PI * 2);
				
				m_position += frequency[i] / m_sample_rate;
				m_position -= (int) m_position;
				
				if (m_last_trigger < 0.9 && retrigger[i] >= 0.9) {
					m_position = 0;
				}
				m_last_trigger = retrigger[i];
			}
		}
		
		/*****necessary for Modules*****/
		public override void getOutputRange(out float min, out float max) {
			min = -1;
			max = 1;
		}
		public override void validateInputRange() {
		}
	}
	class Triangle : Module {
		public Module m_frequency;
		public Module m_retrigger;

		public float m_position;
		public float m_last_trigger;

		/// <summary>
		/// Parameter order is frequency, then retrigger.
		/// </summary>
		public Triangle(List<ModuleParam> parameters) {
			m_frequency = parameters[0].m_module;
			m_retrigger = parameters[1].m_module;

			m_position = 0;
			m_last_trigger = 0;
		}
		public static Module create(List<ModuleParam> parameters) {
			return new Triangle(parameters);
		}
		public override String moduleName() {
			return "Triangle";
		}
		override public void fill(float last_fill, int samples) {
			float[] output = m_output;
			float[] frequency = m_frequency.output(last_fill, samples, m_sample_rate);
			float[] retrigger = m_retrigger.output(last_fill, samples, m_sample_rate);

			int length = (int) Mathf.Max(1f, samples * m_sample_rate / global_sample_rate);
			for (int i = 0; i < length; i ++) {
				// Phase 0 gives -1, 0.25 gives 0, 0.5 gives +1, 0.75 gives 0, and the wave heads
				// back to -1 at the end of the cycle.
				if (m_position < 0.5f) {
					output[i] = (m_position - 0.25f) * 4;
				} else {
					output[i] = (m_position - 0.75f) * -4;
				}

				m_position += frequency[i] / m_sample_rate;
				m_position -= (int) m_position;

				if (m_last_trigger < 0.9 && retrigger[i] >= 0.9) {
					m_position = 0;
				}
				m_last_trigger = retrigger[i];
			}
		}

		/*****necessary for Modules*****/
		public override void getOutputRange(out float min, out float max) {
			min = -1;
			max = 1;
		}
		public override void validateInputRange() {
		}


	}
	class Noise : Module {
		/// <summary>
		/// Takes no inputs and ignores its parameters.
		/// </summary>
		public Noise(List<ModuleParam> parameters) {
		}
		public static Module create(List<ModuleParam> parameters) {
			return new Noise(parameters);
		}
		public override String moduleName() {
			return "Noise";
		}
		override public void fill(float last_fill, int samples) {
			float[] output = m_output;

			int length = (int) Mathf.Max(1f, samples * m_sample_rate / global_sample_rate);
			for (int i = 0; i < length; i ++) {
				// Draws a fresh InputHandler.rand(-1f, 1f) value for each sample.
				output[i] = InputHandler.rand(-1f, 1f);
			}
		}
		public override void getOutputRange(out float min, out float max) {
			min = -1;
			max = 1;
		}
		public override void validateInputRange() {
		}
	}
	class Rescaler : Module {
		public Module m_input;
		public float m_to_min;
		public float m_to_max;

		public float m_from_min;
		public float m_from_range;
		public float m_to_range;

		/// <summary>
		/// Parameters are the input module and the float target bounds.
		/// </summary>
		public Rescaler(List<ModuleParam> parameters) {
			m_input = parameters[0].m_module;
			m_to_min = parameters[1].m_float;
			m_to_max = parameters[2].m_float;

			m_from_min = 0;
			m_from_range = 0;
			m_to_range = 0;

			// The input range is read once here, so fill maps with the span the input reported at
			// construction.
			float junk;
			m_input.getOutputRange(out m_from_min, out junk);
			m_to_range = m_to_max - m_to_min;
			m_from_range = junk - m_from_min;
		}
		public static Module create(List<ModuleParam> parameters) {
			return new Rescaler(parameters);
		}
		public override String moduleName() {
			return "Rescaler";
		}
		override public void fill(float last_fill, int samples) {
			float[] output = m_output;
			float[] input = m_input.output(last_fill, samples, m_sample_rate);

			int length = (int) Mathf.Max(1f, samples * m_sample_rate / global_sample_rate);
			for (int i = 0; i < length; i ++) {
				// With a Sine input (-1 to 1) mapped to 100 to 300, from_range is 2 and to_range
				// is 200, so an input of 0 gives 1 / 2 × 200 + 100 = 200.
				output[i] = (input[i] - m_from_min) / m_from_range * m_to_range + m_to_min;
			}
		}
		public override void getOutputRange(out float min, out float max) {
			min = m_to_min;
			max = m_to_min + m_to_range;
			// A target max below the target min inverts the mapping; the bounds are swapped so the
			// smaller one is reported as min.
			if (max < min) {
				float junk = max;
				max = min;
				min = junk;
			}
		}
		public override void validateInputRange() {
		}
	}
	class Add : Module {
		public Module m_a;
		public Module m_b;
		public Add(List<ModuleParam> parameters) {
			m_a = parameters[0].m_module;
			m_b = parameters[1].m_module;
		}
		public static Module create(List<ModuleParam> parameters) {
			return new Add(parameters);
		}
		public override String moduleName() {
			return "Add";
		}
		override public void fill(float last_fill, int samples) {
			float[] output = m_output;
			float[] input_a = m_a.output(last_fill, samples, m_sample_rate);
			float[] input_b = m_b.output(last_fill, samples, m_sample_rate);

			int length = (int) Mathf.Max(1f, samples * m_sample_rate / global_sample_rate);
			for (int i = 0; i < length; i ++) {
				output[i] = input_a[i] + input_b[i];
			}
		}
		public override void getOutputRange(out float min, out float max) {
			float a_min, a_max;
			m_a.getOutputRange(out a_min, out a_max);

			float b_min, b_max;
			m_b.getOutputRange(out b_min, out b_max);

			// Adds the input bounds, so two -1 to 1 inputs give -2 to 2.
			min = a_min + b_min;
			max = a_max + b_max;
		}
		public override void validateInputRange() {
		}
	}
	class Quantize : Module {
		public Module m_input;
		public Quantize(List<ModuleParam> parameters) {
			m_input = parameters[0].m_module;
		}
		public static Module create(List<ModuleParam> parameters) {
			return new Quantize(parameters);
		}
		public override String moduleName() {
			return "Quantize";
		}
		override public void fill(float last_fill, int samples) {
			float[] output = m_output;
			float[] input = m_input.output(last_fill, samples, m_sample_rate);

			int length = (int) Mathf.Max(1f, samples * m_sample_rate / global_sample_rate);
			for (int i = 0; i < length; i ++) {
				// Rounds half up: 2.5 becomes 3 and -2.5 becomes -2.
				output[i] = Mathf.Floor(input[i] + 0.5f);
			}
		}
		public override void getOutputRange(out float min, out float max) {
			m_input.getOutputRange(out min, out max);
			// Rounds the input bounds the same way the samples are rounded.
			min = Mathf.Floor(min + 0.5f);
			max = Mathf.Floor(max + 0.5f);
		}
		public override void validateInputRange() {
		}
	}
	class Limiter : Module {
		public Module m_input;
		public Module m_preamp;
		/// <summary>
		/// Parameters are the signal module, then the preamp module that scales it per sample.
		/// </summary>
		public Limiter(List<ModuleParam> parameters) {
			m_input = parameters[0].m_module;
			m_preamp = parameters[1].m_module;
		}
		public static Module create(List<ModuleParam> parameters) {
			return new Limiter(parameters);
		}
		public override String moduleName() {
			return "Limiter";
		}
		override public void fill(float last_fill, int samples) {
			float[] output = m_output;
			float[] input = m_input.output(last_fill, samples, m_sample_rate);
			float[] preamp = m_preamp.output(last_fill, samples, m_sample_rate);

			int length = (int) Mathf.Max(1f, samples * m_sample_rate / global_sample_rate);
			for (int i = 0; i < length; i ++) {
				// tanh keeps the output between -1 and 1. For example, input 0.5 with preamp 3
				// gives tanh(1.5) ≈ 0.905.
				output[i] = output[i] = (float) Math.Tanh(input[i] * preamp[i]);
			}
		}
		public override void getOutputRange(out float min, out float max) {
			min = -1;
			max = 1;
		}
		public override void validateInputRange() {
		}
	}
}
