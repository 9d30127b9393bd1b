/*
 * Base for all signal modules. Each one owns a fixed-size output buffer filled at its own sample
 * rate, plus resampled copies for every other rate a consumer has asked for. output() is the entry
 * point: it refills at most once per fill index, so a module feeding several consumers computes
 * each block only once. It then refreshes every cached rate through convertToRate. StereoModule
 * replaces this with interleaved buffers and no resampling.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

namespace SoundTest {
	public abstract class Module {
		public const int max_buffer_size = 1024;
		public const int global_sample_rate = 44100;

		public int m_last_fill;
		public float[] m_output;
		public string m_name;

		public Module () {
			m_output = new float[max_buffer_size];
		}

		abstract public void fill (float last_fill, int samples);
		abstract public void getOutputRange (out float min, out float max);
		abstract public string moduleName ();

		public int m_sample_rate = global_sample_rate;
		/// <summary>
		/// Keyed by requested rate. Each entry holds the resampled buffer and the last source
		/// value, which carries over so that upsampling interpolates smoothly across blocks.
		/// </summary>
		public Dictionary<int, Pair<float[], float>> m_converted_outputs = new Dictionary<int, Pair<float[], float>>();

		public virtual void validateInputRange () {}

		public virtual bool stereo () { return false; }

		public virtual void convertToRate (int output_rate, int samples) {
			int cur_num_samples = (int)Mathf.Max(1, (float)samples*m_sample_rate / (float)global_sample_rate);
			int new_num_samples = (int)Mathf.Max(1, (float)samples*output_rate / (float)global_sample_rate);

			float[] outp = m_converted_outputs[output_rate].first;
			float last = m_converted_outputs[output_rate].second;

			if (m_last_fill == 0) { // start from scratch
				last = m_output[0];
			}

			if (cur_num_samples == 1) { // constant value
				for (int i = 0; i < new_num_samples; ++i) {
					outp[i] = m_output[0];
				}
			} else if (new_num_samples < cur_num_samples) {
				float ratio = (float)cur_num_samples/(float)new_num_samples;
				float pos = 0;
				for (int i = 0; i < new_num_samples; ++i) {
					outp[i] = m_output[(int)pos];
					pos += ratio;
				}
			} else {

				// Upsampling ramps linearly from the previous value to each source sample. With 3
				// source and 10 output samples, each source sample gets 3 slots and the last one
				// gets 3+10-9 = 4.
				int num_samples_to_fill = new_num_samples/cur_num_samples;
				int c = 0;
				for (int i = 0; i < cur_num_samples; ++i) {
					if (i+1 == cur_num_samples) { // if we're on the last sample, we probably need to fill more samples than expected because of float precision
						num_samples_to_fill += new_num_samples - num_samples_to_fill*cur_num_samples;
					}

					float diff = (m_output[i] - last)/num_samples_to_fill;

					for (int j = 0; j < num_samples_to_fill-1; j++) {
						outp[c++] = last;
						last += diff;
					}
					last = m_output[i];
					outp[c++] = last;
				}
				
			}

			Pair<float[], float> saved = m_converted_outputs[output_rate];
			saved.second = last;
			m_converted_outputs[output_rate] = saved; // update the saved values
		}

		public virtual float[] output (float last_fill, int samples, int output_rate) {
			if (m_last_fill < last_fill) {
				fill(last_fill, samples);

				// The keys are copied first because convertToRate writes back into the dictionary,
				// which would break a live enumeration of it.
				int[] at_rates = new int[m_converted_outputs.Keys.Count];
				m_converted_outputs.Keys.CopyTo(at_rates, 0);
				foreach(int i in at_rates) {
					convertToRate(i, samples);
				}
			}

			if (output_rate != m_sample_rate && !m_converted_outputs.ContainsKey(output_rate)) {
				m_converted_outputs[output_rate] = new Pair<float[], float>(new float[max_buffer_size], 0.0f);
				convertToRate(output_rate, samples);
			}

			m_last_fill = (int)last_fill;

			if (output_rate == m_sample_rate) {
				return m_output;
			} else {
				return m_converted_outputs[output_rate].first;
			}
		}
	}

	public abstract class StereoModule : Module {
		public StereoModule() {
			m_output = new float[max_buffer_size*2]; // stereo
		}

		public override	bool	stereo () { return true; }

		public override	float[]	output(float last_fill, int samples, int at_rate) {
			// Stereo modules never resample, so any rate other than the global one throws.
			if (at_rate != global_sample_rate) {
				throw new Exception("Ugh");
			}

			if (m_last_fill < last_fill) {
				fill(last_fill,samples);
				m_last_fill = (int)last_fill;
			}
			
			return m_output;
		}

	}
}
