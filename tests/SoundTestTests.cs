using System;
using System.Linq;
using SoundTest;
using UnityEngine;
using Xunit;

// The modular synth's rules: each module type on known input, resampling between rates, the patch parser.
[Collection("engine")]
public class SynthModuleTests
{
	// A one-sample pulse at the given sample positions (an input the patch language cannot make).
	class Impulse : Module
	{
		/// <summary>
		/// pos counts samples across every fill, so the pulse positions are absolute sample
		/// numbers, not positions within a buffer.
		/// </summary>
		int pos; readonly int[] at;
		public Impulse(params int[] at) { this.at = at; }
		public override void fill(float last_fill, int samples) { for (int i = 0; i < samples; i++, pos++) m_output[i] = at.Contains(pos) ? 1 : 0; }
		public override void getOutputRange(out float min, out float max) { min = 0; max = 1; }
		public override string moduleName() { return "Impulse"; }
	}

	static Synth synth(float tempo = 120)
	{
		Engine.Reset();
		SoundTest.SoundTest.song = new Song("test", 1, null, null, null, null) { tempo = tempo, beats_per_measure = 4 };
		var s = new GameObject("synth").AddComponent<Synth>();
		s.init("lead");
		// The "lead" patch's own modules are removed, so only the modules a test adds are present.
		s.modules.Clear();
		return s;
	}

	// Reads a module for n samples (mono, or interleaved stereo) in 512-sample buffers, as the audio callback does.
	static float[] run(Synth s, string name, int n, int rate = 44100)
	{
		var m = s.modules[name];
		int per = m.stereo() ? 2 : 1, fill = 0;
		var outp = new float[n * per];
		for (int done = 0; done < n; done += 512)
		{
			// Each 512-sample buffer is asked for with a new fill number, the way successive audio
			// callbacks would ask.
			var b = m.output(++fill, 512, rate);
			// Only the remainder of the last buffer is copied. For n = 1000, the second buffer
			// gives 488 samples.
			Array.Copy(b, 0, outp, done * per, Math.Min(512, n - done) * per);
		}
		return outp;
	}

	[Fact]
	public void oscillators_repeat_at_their_frequency()
	{
		var s = synth();
		foreach (var type in new[] { "Saw", "Pulse", "Sine", "Triangle" }) s.addModule(type + " " + type + " 441");
		foreach (var type in new[] { "Saw", "Pulse", "Sine", "Triangle" })
		{
			var o = run(s, type, 44100);
			// Counts upward zero crossings. 441 Hz over 44100 samples is 441 cycles, and the start
			// phase allows one either way.
			int rises = Enumerable.Range(1, o.Length - 1).Count(i => o[i - 1] < 0 && o[i] >= 0);
			Assert.InRange(rises, 440, 442);
			Assert.True(o.Max() > 0.9f && o.Min() < -0.9f, type + " spans -1..1");
		}
	}

	[Fact]
	public void filter_passes_low_and_cuts_high_frequencies()
	{
		var s = synth();
		s.addModule("Sine low 100");
		s.addModule("Sine high 8000");
		s.addModule("Filter lowf low 500 0");
		s.addModule("Filter highf high 500 0");
		// The first 4096 samples are skipped so the filter has settled before the peak is
		// measured.
		Assert.InRange(run(s, "lowf", 8192).Skip(4096).Max(), 0.4f, 1.2f);
		Assert.InRange(run(s, "highf", 8192).Skip(4096).Max(), 0f, 0.05f);
	}

	[Fact]
	public void delays_repeat_an_impulse_after_their_length()
	{
		var s = synth();
		s.modules["imp"] = new Impulse(100);
		// dry 1 left, tap one 0.01 s right at 0.5, tap two 0.02 s left at 0.25, no filter, no feedback
		s.addModule("TwoTapDelay two imp 1 0 0.01 1 0.25 0.02 0 0.5 1 0");
		var o = run(s, "two", 2048);
		// Interleaved stereo: index 200 is the left channel of sample 100. 0.01 s at 44100 is 441
		// samples, and +1 is the right channel.
		Assert.Equal(1f, o[100 * 2]);
		Assert.Equal(0.5f, o[(100 + 441) * 2 + 1], 3);
		Assert.Equal(0.25f, o[(100 + 882) * 2], 3);
		Assert.Equal(3, o.Count(v => Math.Abs(v) > 0.01f));

		s.modules["imp2"] = new Impulse(100);
		s.addModule("PingPongDelay pp 0.01 1 imp2 1 0 0.5");
		var p = run(s, "pp", 4096);
		int first = Array.FindIndex(p, v => Math.Abs(v) > 0.01f);
		// The search restarts at the left channel of the frame after the first echo (first / 2 * 2
		// + 2), so the same echo is not found twice.
		int second = Array.FindIndex(p, first / 2 * 2 + 2, v => Math.Abs(v) > 0.01f);
		Assert.InRange(first / 2, 100 + 440, 100 + 442);
		Assert.InRange(second / 2 - first / 2, 440, 442);
		Assert.NotEqual(first % 2, second % 2); // the echo bounces to the other side
	}

	[Fact]
	public void envelope_goes_through_attack_decay_sustain_release()
	{
		var s = synth();
		s.addModule("Input touch 2");
		s.addModule("EnvelopeGenerator env touch 0.01 0.05 0.5 0.05");
		s.touch_input = 1;
		// 44100 / 5 = 8820 samples (0.2 s), well past the 0.01 s attack and 0.05 s decay.
		var held = run(s, "env", 44100 / 5);
		int peak = Array.IndexOf(held, held.Max());
		Assert.InRange(held.Max(), 0.95f, 1f);
		Assert.InRange(peak, 400, 480);                         // attack: 0.01 s
		Assert.Equal(0.5f, held[held.Length - 1], 2);             // decay to the sustain level, then hold
		s.touch_input = 0;
		var fill = 1000;
		var released = s.modules["env"].output(fill, 512, 44100).Take(512).ToArray();
		Assert.True(released[511] < released[0] && released[511] < 0.5f);
		// 20 more buffers of 512 samples is about 0.23 s, longer than the 0.05 s release.
		for (int i = 0; i < 20; i++) s.modules["env"].output(++fill, 512, 44100);
		Assert.InRange(s.modules["env"].m_output[511], 0f, 0.01f); // back to idle
	}

	[Fact]
	public void sample_and_hold_keeps_the_source_from_each_trigger()
	{
		var s = synth();
		s.addModule("Saw ramp 10");
		s.modules["trig"] = new Impulse(1000, 3000);
		s.addModule("SampleAndHold held ramp trig");
		var ramp = run(s, "ramp", 4096);
		// held is read from a fresh synth, so its ramp runs from the same sample 0 as the ramp
		// read above.
		s = synth();
		s.addModule("Saw ramp 10");
		s.modules["trig"] = new Impulse(1000, 3000);
		s.addModule("SampleAndHold held ramp trig");
		var held = run(s, "held", 4096);
		Assert.Equal(0f, held[999]);
		Assert.Equal(ramp[1000], held[1000]);
		Assert.Equal(ramp[1000], held[2999]);
		Assert.Equal(ramp[3000], held[4095]);
	}

	[Fact]
	public void quantize_rounds_to_whole_numbers()
	{
		var s = synth();
		s.addModule("Quantize a 2.6");
		s.addModule("Quantize b -1.4");
		s.addModule("Quantize c 0.5");
		Assert.Equal(3f, run(s, "a", 1)[0]);
		Assert.Equal(-1f, run(s, "b", 1)[0]);
		// A half rounds up: 0.5 gives 1.
		Assert.Equal(1f, run(s, "c", 1)[0]);
	}

	[Fact]
	public void modules_at_other_rates_are_resampled_to_the_reader()
	{
		var s = synth();
		s.addModule("11025 Saw slow 100");          // a quarter of the samples, read at 44100
		s.addModule("Saw fast 100");
		var slow = run(s, "slow", 4096);
		var fast = run(s, "fast", 4096);
		for (int i = 8; i < 4000; i++)
			if (Math.Abs(fast[i] - fast[i - 8]) < 0.5f) Assert.InRange(slow[i] - fast[i], -0.1f, 0.1f);

		// At 50 samples a second, one 512-sample buffer at 44100 spans about 0.58 of a source
		// sample.
		s.addModule("50 Saw crawl 1");             // below one sample a buffer: a constant value
		var crawl = run(s, "crawl", 2048);
		for (int b = 0; b < 4; b++)
			Assert.All(crawl.Skip(b * 512).Take(512), v => Assert.Equal(crawl[b * 512], v));
		Assert.True(crawl[1536] > crawl[0]);
	}

	[Fact]
	public void stereo_rotation_keeps_the_signal_level()
	{
		var s = synth();
		s.addModule("Pan left 1 0");
		s.addModule("Rotate turned left 1.5707963");  // a quarter turn moves the left channel to the right
		var o = run(s, "turned", 4);
		Assert.Equal(0f, o[0], 3);
		Assert.Equal(1f, Math.Abs(o[1]), 3);
		s.addModule("Pan both 1 0.5");
		s.addModule("Rotate half both 0.7853982");
		var h = run(s, "half", 4);
		// Rotation keeps left² + right². The level-1 signal panned to 0.5 sums to 0.5 before and
		// after.
		Assert.Equal(0.5f, h[0] * h[0] + h[1] * h[1], 3);
	}

	[Fact]
	public void beat_trigger_fires_once_a_bar_at_any_tempo()
	{
		foreach (var tempo in new[] { 120f, 130f, 110f })
		{
			var s = synth(tempo);
			s.addModule("BeatTrigger beat 4 1");
			var o = run(s, "beat", 44100 * 10);
			// 120 BPM for 10 s is 20 beats, or 5 bars of 4. At 130 BPM it is 5.4 bars, so 5 or 6
			// triggers.
			float bars = 10 * tempo / 60 / 4;
			Assert.InRange(o.Count(v => v > 0), (int)bars, (int)bars + 1);
		}
	}

	[Fact]
	public void patch_lines_parse_comments_numbers_and_rates()
	{
		var s = synth();
		s.addModule("# only a comment");
		s.addModule("   ");
		s.addModule("Multiply m 0.5 -2   # two numbers become constants");
		s.addModule("22050 Sine slow 5");
		Assert.Equal(2, s.modules.Count);
		Assert.Equal(-1f, run(s, "m", 1)[0]);
		Assert.Equal(22050, s.modules["slow"].m_sample_rate);
		var e = Assert.Throws<Exception>(() => s.addModule("Kazoo k 1"));
		Assert.Equal("Unknown type Kazoo", e.Message);
		Assert.Throws<Exception>(() => s.addModule("Multiply m 1 1"));    // the name is taken
		Assert.Throws<Exception>(() => s.addModule("Filter f 1"));        // too few parameters
	}
}

// The "Sound Test" scene: a Conductor running SoundTest.SoundTest, driven by mouse input, heard on the stand-in's sound card.
[Collection("engine")]
public class SoundTestSceneTests
{
	static SoundTest.SoundTest start()
	{
		Engine.Reset();
		Engine.Init();
		Speakers.Record();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Sound Test");
		Engine.Frame();
		return (SoundTest.SoundTest)UnityEngine.Object.FindObjectOfType<Conductor>().top();
	}

	// The window point over a cell of the 80x45 text grid (16-pixel cells, y up).
	static void at(int col, int row) { Input.mousePosition = new Vector3(col * 16 + 8, 720 - row * 16 - 8, 0); }
	static void click(int col, int row) { at(col, row); Input.SetMouseButton(0, true); Engine.Frames(2); Input.SetMouseButton(0, false); Engine.Frames(2); }

	// Loudness of each 10 ms of interleaved stereo.
	static float[] windows(float[] s)
	{
		// 882 values = 10 ms at 44100 Hz times two interleaved channels.
		var w = new float[s.Length / 882];
		for (int i = 0; i < w.Length; i++) w[i] = (float)Math.Sqrt(s.Skip(i * 882).Take(882).Sum(v => v * v) / 882);
		return w;
	}

	[Fact]
	public void touching_the_pad_plays_the_patch_and_a_gate_chops_it()
	{
		var st = start();
		at(68, 20);
		Input.SetMouseButton(0, true);
		Engine.Frames(60);
		// The first 44100 values, half a second of stereo, are skipped.
		var held = Speakers.Heard().Skip(44100).ToArray();
		Assert.All(held, v => Assert.InRange(v, -1f, 1f));
		Assert.True(held.Max() > 0.1f);
		Assert.Equal(held.Where((v, i) => i % 2 == 0), held.Where((v, i) => i % 2 == 1)); // panned to the middle
		Assert.All(windows(held), w => Assert.True(w > 0.05f));
		Input.SetMouseButton(0, false);
		Engine.Frame();
		click(22, 26); // "Pulse": on and off each 1/16 of a bar (0.125 s at 120 BPM)
		Assert.Equal(4f / 64f, SoundTest.SoundTest.song.current_gate[0]);
		int from = Speakers.Heard().Length;
		at(68, 20);
		Input.SetMouseButton(0, true);
		Engine.Frames(60);
		var w2 = windows(Speakers.Heard().Skip(from).ToArray());
		Assert.InRange(w2.Count(w => w < 0.02f), 30, 70);
		// Counts the drops from sound to silence, one for each time the gate closes.
		int cuts = Enumerable.Range(1, w2.Length - 1).Count(i => w2[i - 1] >= 0.02f && w2[i] < 0.02f);
		Assert.InRange(cuts, 3, 5);
	}

	[Fact]
	public void clicking_a_song_switches_to_it()
	{
		var st = start();
		Assert.Equal("Song One", SoundTest.SoundTest.song.name);
		click(5, 5);
		Assert.Equal("Song Two", SoundTest.SoundTest.song.name);
		Assert.Equal("TwoTapDelay", st.synth.modules["output"].moduleName());
		Assert.Equal(6, st.text.framebuffer[4, 5, 1]);   // drawn inverted
		Assert.Equal(14, st.text.framebuffer[4, 4, 1]);
		at(78, 20); // the top of its pentatonic scale
		Input.SetMouseButton(0, true);
		Engine.Frames(30);
		Assert.True(Speakers.Heard().Skip(44100 / 4).Max() > 0.1f);
	}

	[Fact]
	public void sections_follow_the_backing_track_time()
	{
		var st = start();
		Assert.Equal(0f, st.current_section.start);
		at(68, 20);
		Engine.Frames(60);
		float before = st.synth.modules["freq"].m_output[0];
		Engine.Frames(70); // past 2 s of the backing track
		Assert.Equal(2f, st.current_section.start);
		Assert.NotEqual(before, st.synth.modules["freq"].m_output[0]);
		Engine.Frames(130); // the 4 s track loops back to the first section
		Assert.Equal(0f, st.current_section.start);
	}

	[Fact]
	public void the_mouse_left_of_the_pad_does_not_touch_at_any_window_size()
	{
		var st = start();
		// With a doubled window the mouse is scaled back to the 1280x720 layout. The finally block
		// restores the size for the other tests in the collection.
		UnityEngine.Screen.width = 2560; UnityEngine.Screen.height = 1440;
		try
		{
			Input.mousePosition = new Vector3(800, 800, 0); // x 400 of 1280: left of the pad, which starts at 544
			Input.SetMouseButton(0, true);
			Engine.Frames(2);
			Assert.Equal(0f, st.synth.touch_input);
		}
		finally { UnityEngine.Screen.width = 1280; UnityEngine.Screen.height = 720; }
	}
}
