/*
 * Builds a graph of signal modules from a text patch and streams its stereo output to Unity's
 * audio callback. fillModuleList registers module types with their factories and ordered parameter
 * types. addModule parses one patch line against that registry and stores the new module by name,
 * and loadPatch feeds it each line and demands a stereo module named output. init must run first:
 * it registers types and loads the patch, and only then sets futz_with_audio. After that the
 * callback pulls blocks, and each pass bumps a shared fill index so every module computes once per
 * block.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Threading;
using System;

namespace SoundTest
{
	public class Synth : MonoBehaviour
	{
		public float pos;
		
		/// <summary>
		/// Registry from type name to its factory and parameter list. addModule looks up types and
		/// parameter positions here.
		/// </summary>
		public Dictionary<string, ModuleInfo> module_infos = new Dictionary<string, ModuleInfo>();
		/// <summary>
		/// Modules built from the current patch, keyed by their patch name. The whole dictionary is
		/// replaced on every loadPatch.
		/// </summary>
		public Dictionary<string, Module> modules;
		/// <summary>
		/// Counter passed as last_fill to the graph. Each audio callback increments it so modules
		/// see a newer block and refill. loadPatch resets it to 0 along with the fresh modules.
		/// </summary>
		private int fill_index = 0;
		
		/// <summary>
		/// The order of parameters here is both their positional order in patch lines and the index
		/// order each constructor reads; for example, Or takes input1 from parameters[0]. A third
		/// argument is a default used when a line stops early.
		/// </summary>
		private void	fillModuleList () {
			module_infos["Saw"]			= new ModuleInfo("Saw", Saw.create);
			module_infos["Saw"].addParameter("frequency", "Module");
			// Defaults become Constant modules in addModule, so a Saw line may leave out
			// retrigger.
			module_infos["Saw"].addParameter("retrigger", "Module", 0);
			
			module_infos["Pulse"]		= new ModuleInfo("Pulse", Pulse.create);
			module_infos["Pulse"].addParameter("frequency", "Module");
			module_infos["Pulse"].addParameter("pulsewidth", "Module", 0.5f);
			module_infos["Pulse"].addParameter("retrigger", "Module", 0);
			
			module_infos["Sine"]		= new ModuleInfo("Sine", Sine.create);
			module_infos["Sine"].addParameter("frequency", "Module");
			module_infos["Sine"].addParameter("retrigger", "Module", 0);
			module_infos["Sine"].addParameter("phase_offset", "Module", 0);
			
			module_infos["Triangle"]	= new ModuleInfo("Triangle", Triangle.create);
			module_infos["Triangle"].addParameter("frequency", "Module");
			module_infos["Triangle"].addParameter("retrigger", "Module", 0);
			
			module_infos["Noise"]		= new ModuleInfo("Noise", Noise.create);
			
			module_infos["Rescaler"]	= new ModuleInfo("Rescaler", Rescaler.create);
			module_infos["Rescaler"].addParameter("input", "Module");
			module_infos["Rescaler"].addParameter("to_min", "float");
			module_infos["Rescaler"].addParameter("to_max", "float");
			
			module_infos["Add"]			= new ModuleInfo("Add", Add.create);
			module_infos["Add"].addParameter("a", "Module");
			module_infos["Add"].addParameter("b", "Module");
			
			module_infos["Quantize"]	= new ModuleInfo("Quantize", Quantize.create);
			module_infos["Quantize"].addParameter("input", "Module");
			
			module_infos["Limiter"]		= new ModuleInfo("Limiter", Limiter.create);
			module_infos["Limiter"].addParameter("input", "Module");
			module_infos["Limiter"].addParameter("preamp", "Module");
			
			module_infos["XToFrequency"] = new ModuleInfo("XToFrequency", XToFrequency.create);
			module_infos["XToFrequency"].addParameter("input", "Module");
			
			module_infos["Multiply"] = new ModuleInfo("Multiply", Multiply.create);
			module_infos["Multiply"].addParameter("a", "Module");
			module_infos["Multiply"].addParameter("b", "Module");
			
			module_infos["Pan"] = new ModuleInfo("Pan", Pan.create);
			module_infos["Pan"].addParameter("input", "Module");
			module_infos["Pan"].addParameter("position", "Module");
			
			module_infos["Filter"] = new ModuleInfo("Filter", Filter.create);
			module_infos["Filter"].addParameter("input", "Module");
			module_infos["Filter"].addParameter("cutoff", "Module");
			module_infos["Filter"].addParameter("resonance", "Module");
			
			module_infos["EnvelopeGenerator"] = new ModuleInfo("EnvelopeGenerator", EnvelopeGenerator.create);
			module_infos["EnvelopeGenerator"].addParameter("gate", "Module");
			module_infos["EnvelopeGenerator"].addParameter("att", "float");
			module_infos["EnvelopeGenerator"].addParameter("dec", "float");
			module_infos["EnvelopeGenerator"].addParameter("sus", "float");
			module_infos["EnvelopeGenerator"].addParameter("rel", "float");
			
			module_infos["TwoTapDelay"] = new ModuleInfo("TwoTapDelay", TwoTapDelay.create);
			module_infos["TwoTapDelay"].addParameter("input", "Module");
			module_infos["TwoTapDelay"].addParameter("dry", "float");
			module_infos["TwoTapDelay"].addParameter("dry_pan", "float");
			module_infos["TwoTapDelay"].addParameter("len", "float");
			module_infos["TwoTapDelay"].addParameter("pan", "float");
			module_infos["TwoTapDelay"].addParameter("vol2", "float");
			module_infos["TwoTapDelay"].addParameter("len2", "float");
			module_infos["TwoTapDelay"].addParameter("pan2", "float");
			module_infos["TwoTapDelay"].addParameter("vol", "float");
			module_infos["TwoTapDelay"].addParameter("filter", "float");
			module_infos["TwoTapDelay"].addParameter("feedback", "float");
			
			// Here the float settings come before the input, so patch lines must list len and
			// filter first.
			module_infos["PingPongDelay"] = new ModuleInfo("PingPongDelay", PingPongDelay.create);
			module_infos["PingPongDelay"].addParameter("len", "float");
			module_infos["PingPongDelay"].addParameter("filter", "float");
			module_infos["PingPongDelay"].addParameter("input", "Module");
			module_infos["PingPongDelay"].addParameter("wet", "Module");
			module_infos["PingPongDelay"].addParameter("dry", "Module");
			module_infos["PingPongDelay"].addParameter("feedback", "Module");
			
			// StereoModule parameters are only looked up by name and cast, so a literal number is
			// not accepted here.
			module_infos["StereoAdd"] = new ModuleInfo("StereoAdd", StereoAdd.create);
			module_infos["StereoAdd"].addParameter("a", "StereoModule");
			module_infos["StereoAdd"].addParameter("b", "StereoModule");

			module_infos["Clipper"]	= new ModuleInfo("Clipper", Clipper.create);
			module_infos["Clipper"].addParameter("input", "Module");
            module_infos["Clipper"].addParameter("bottom", "Module");
            module_infos["Clipper"].addParameter("top", "Module");
			
			module_infos["SlewLimiter"]	= new ModuleInfo("SlewLimiter", SlewLimiter.create);
			module_infos["SlewLimiter"].addParameter("input", "Module");
			module_infos["SlewLimiter"].addParameter("up", "float");
			module_infos["SlewLimiter"].addParameter("down", "float");

			module_infos["SampleAndHold"]	= new ModuleInfo("SampleAndHold", SampleAndHold.create);
			module_infos["SampleAndHold"].addParameter("source", "Module");
			module_infos["SampleAndHold"].addParameter("trigger", "Module");

			module_infos["ChangeDetect"] = new ModuleInfo("ChangeDetect", ChangeDetect.create);
			module_infos["ChangeDetect"].addParameter("input", "Module");

			module_infos["Rectifier"] = new ModuleInfo("Rectifier", Rectifier.create);
			module_infos["Rectifier"].addParameter("input", "Module");

			module_infos["WeightedAverage"]	= new ModuleInfo("WeightedAverage", WeightedAverage.create);
			module_infos["WeightedAverage"].addParameter("l", "Module");
			module_infos["WeightedAverage"].addParameter("r", "Module");
			module_infos["WeightedAverage"].addParameter("weight", "Module");

			module_infos["WaveLookup"] = new ModuleInfo("WaveLookup", WaveLookup.create);
			// String parameters are written with one enclosing character on each side, which
			// addModule strips off.
			module_infos["WaveLookup"].addParameter("sample_name", "string");
			module_infos["WaveLookup"].addParameter("position", "Module");

			module_infos["Sample"] = new ModuleInfo("Sample", Sample.create);
			module_infos["Sample"].addParameter("sample_name", "string");
			module_infos["Sample"].addParameter("frequency", "Module");
			module_infos["Sample"].addParameter("trigger", "Module", 0);
			module_infos["Sample"].addParameter("loop_start", "Module", 0);
			module_infos["Sample"].addParameter("loop_end", "Module", 1);

			module_infos["BeatTrigger"]	= new ModuleInfo("BeatTrigger", BeatTrigger.create);
			module_infos["BeatTrigger"].addParameter("beat_count", "Module");
			module_infos["BeatTrigger"].addParameter("trigger_beat", "Module");

			module_infos["MeasurePosition"]	= new ModuleInfo("MeasurePosition", MeasurePosition.create);

			module_infos["Gate"]	= new ModuleInfo("Gate", Gate.create);
			module_infos["Gate"].addParameter("measure_position", "Module");

			module_infos["Within"]	= new ModuleInfo("Within", Within.create);
			module_infos["Within"].addParameter("input", "Module");
			module_infos["Within"].addParameter("min", "float");
			module_infos["Within"].addParameter("max", "float");

			module_infos["Or"]	= new ModuleInfo("Or", Or.create);
			module_infos["Or"].addParameter("input1", "Module");
			module_infos["Or"].addParameter("input2", "Module");

			module_infos["MixDown"]	= new ModuleInfo("MixDown", MixDown.create);
			module_infos["MixDown"].addParameter("input", "StereoModule");

			module_infos["Rotate"]	= new ModuleInfo("Rotate", Rotate.create);
			module_infos["Rotate"].addParameter("input", "StereoModule");
			module_infos["Rotate"].addParameter("angle", "Module");

			module_infos["BitCrusher"]	= new ModuleInfo("BitCrusher", BitCrusher.create);
			module_infos["BitCrusher"].addParameter("input", "Module");
			module_infos["BitCrusher"].addParameter("range", "Module");
		}

		/// <summary>
		/// The audio callback only tries this without waiting. While anything else holds it, that
		/// block is skipped and data is left as Unity passed it.
		/// </summary>
		public Mutex						synth_mutex	= new Mutex();

		public static	Synth		synth = null;
		
		public void		init (string patch) {
			synth = this;
			// Resets the shared scale to row 0 of Notes.scales, the major entry.
			Notes.setScale(0);

			fillModuleList();

			// Input is registered before the patch loads, so patch lines can use it.
			module_infos["Input"]		= new ModuleInfo("Input", Input.create);
			module_infos["Input"].addParameter("axis", "int");

			loadPatch(patch);

			// Audio stays off until the patch is loaded, because the callback reads
			// modules["output"].
			futz_with_audio = true;
		}
		
		/// <summary>
		/// Each non-empty line defines one module. A module must be defined before any later line
		/// refers to it, since references are resolved immediately. Throws if there is no output
		/// module or if it is mono.
		/// </summary>
		public Module	loadPatch (string resource) {
			modules = new Dictionary<string, Module>();
			fill_index = 0;
			var text_asset = Assets.load<TextAsset>("synth/patches/"+resource+".txt");
			string file = text_asset.text;
			foreach (string s in file.Split('\n')) {
				addModule(s);
			}

			Module output = modules["output"];
			if (!output.stereo()) {
				throw new Exception("Output not stereo");
			}

			return output;
		}

		public void	addModule (string definition) {
			definition = definition.Split('#')[0]; // remove comments starting with #

			// Commas, parentheses and whitespace all separate tokens, so 'Sine lfo(0.5)' and 'Sine
			// lfo 0.5' parse the same way.
			string[] tokens = definition.Split(new char[]{',','(',')',' ','\r','\n','\t'});
			string name = null;
			string type = null;
			// A line may start with a number to set the module's rate; otherwise the module runs
			// at 44100.
			int sample_rate = 44100;

			List<ModuleParam> parameters = new List<ModuleParam>();

			Tools.trace(tokens);
			// Worked line: '22050 Sine lfo(0.5)' sets rate 22050, type Sine, name lfo, and
			// frequency Constant(0.5). retrigger and phase_offset are then filled from their
			// defaults of 0.
			foreach (string token in tokens) {
				// Separators next to each other leave empty tokens, which are skipped.
				if (token == string.Empty) {
					continue;
				}
				
				if (type == null) {
					if (char.IsDigit(token[0])) {
						sample_rate = Convert.ToInt32(token);
					} else {
						type = token;
						if (!module_infos.ContainsKey(token)) {
							throw new Exception("Unknown type "+token);
						}
					}
				} else if (name == null) {
					name = token;
				} else {
					// Parameters are matched by position. One token more than the type declares
					// makes this index out of range, which throws.
					string needed_param_type = module_infos[type].parameters[parameters.Count].type;
					ModuleParam param = new ModuleParam();
					switch (needed_param_type) {
					case "float":
						param.m_float = (float)Convert.ToDouble(token);
						break;
					case "int":
						param.m_int = Convert.ToInt32(token);
						break;
					case "Module":
						// A token starting with a digit, '-' or '.' is a literal and becomes a
						// Constant. Anything else must name a module already built from an earlier
						// line, or the lookup throws.
						if (char.IsDigit(token[0]) || token[0] == '-' || token[0] == '.') {
							param.m_module = new Constant((float)Convert.ToDouble(token));
						} else {
							param.m_module = modules[token];
						}
						break;
					case "StereoModule":
						param.m_stereomodule = (StereoModule)modules[token];
						break;
					case "string":
						param.m_string = token.Substring(1,token.Length-2);
						break;
					default:
						throw new Exception("Unknown type: "+token);
					}
					parameters.Add(param);
				}
			}

			// Blank and comment-only lines carry no type and add nothing.
			if (type == null) return;

			// Missing trailing parameters take their registered defaults. The first missing one
			// without a default throws.
			while (parameters.Count < module_infos[type].parameters.Count) {
				if (!module_infos[type].parameters[parameters.Count].default_value.HasValue) {
					throw new Exception("Too few parameters"+definition);
				}

				ModuleParam param = new ModuleParam();
				param.m_module = new Constant(module_infos[type].parameters[parameters.Count].default_value.Value);
				parameters.Add(param);
			}

			if (modules.ContainsKey(name)) {
				throw new Exception("Module "+name+" already exists.");
			}

			// The rate is assigned after construction, so constructors cannot rely on
			// m_sample_rate; it is read later, when blocks are filled.
			modules[name] = module_infos[type].instantiate(parameters);
			modules[name].m_name = name;
			modules[name].m_sample_rate = sample_rate;
		}
		
		/// <summary>
		/// Runs on Unity's audio thread once per block. data.Length/2 frames are requested at 44100
		/// from the stereo output, whose interleaved buffer matches data index for index.
		/// </summary>
		void OnAudioFilterRead ( float[] data, int channels ) {
			if (!futz_with_audio)
				return;
			if (!synth_mutex.WaitOne(0)) {
				return;
			}
				// Incrementing before output makes every module see an index newer than its
				// m_last_fill, so each one refills exactly once this block.
				fill_index++;
				float[] buffer = modules["output"].output(fill_index, data.Length/2,44100);
				for (int i = 0; i < data.Length; ++i) {
					data[i] = buffer[i]*Conductor.music_volume;
				}
			synth_mutex.ReleaseMutex();
		}

		/// <summary>
		/// Stays false until init finishes, which keeps the callback from touching an unloaded
		/// graph.
		/// </summary>
		public bool		futz_with_audio;

		public float	x_input = 0, y_input = 0;
		public float	touch_input;

	}
}
