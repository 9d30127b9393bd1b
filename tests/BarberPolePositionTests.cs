using System;
using System.Collections.Generic;
using System.IO;
using BarberPolePosition;
using UnityEngine;
using Xunit;

// Barber Pole Position: microphones are WAV files (the stand-in's Microphone), the race runs under a Conductor.
[Collection("engine")]
public class BarberPolePositionTests
{
	// A microphone that hears, for each second given, a sine of that frequency (0 = quiet) plus a constant hum.
	static string mic(string name, float amp, float[] seconds, float hum = 0, float hum_amp = 0)
	{
		// Interleaved stereo, 44100 frames a second and two floats each; 16 seconds gives
		// 1,411,200 floats.
		var s = new float[seconds.Length * 44100 * 2];
		double phase = 0;
		for (int i = 0; i < s.Length / 2; i++)
		{
			float f = seconds[i / 44100];
			// The phase is summed sample by sample, so a change of pitch at a second's boundary
			// keeps the wave continuous.
			phase += f / 44100.0;
			float v = (f > 0 ? amp * (float)Math.Sin(2 * Math.PI * phase) : 0) + hum_amp * (float)Math.Sin(2 * Math.PI * hum * i / 44100.0);
			s[i * 2] = s[i * 2 + 1] = v;
		}
		var path = Path.Combine(Path.GetTempPath(), "bpp-" + name + ".wav");
		Wav.Write(path, s, s.Length);
		return path;
	}
	/// <summary>
	/// Entries before from stay 0, which mic() plays as quiet; hold(f, 23, 10) is 10 quiet seconds,
	/// then 13 of f.
	/// </summary>
	static float[] hold(float f, int n, int from = 0) { var a = new float[n]; for (int i = from; i < n; i++) a[i] = f; return a; }
	/// <summary>
	/// Piano key numbers: key 49 is A4 at 440 Hz, so note(40) = 440 * 2^(-9/12), about 261.6 Hz
	/// (C4).
	/// </summary>
	static float note(int semitone) { return 440f * Mathf.Pow(2, (semitone - 49) / 12f); }

	static void click(int col, int row)
	{
		// The screen is 720 pixels high with y going up, so this is the middle of the 16-pixel
		// cell at (col, row), counted from the top left.
		Input.mousePosition = new Vector3(col * 16 + 8, 720 - row * 16 - 8, 0);
		Input.SetMouseButton(0, true); Engine.Frames(2); Input.SetMouseButton(0, false); Engine.Frames(2);
	}
	static void start(params string[] wavs)
	{
		Engine.Reset();
		Engine.Init();
		foreach (var w in wavs) Microphone.Plug(w);
		new GameObject("Conductor").AddComponent<Conductor>().start_state = "BarberPolePosition.BarberPolePosition";
		Engine.Frames(70);
	}

	[Fact]
	public void the_singer_on_the_target_note_races_ahead_of_the_one_off_it()
	{
		// the Lead part starts on C4 (40) for two chords; the Tenor on E4 and F4, and A#3 is far from both
		start(mic("on", 0.5f, hold(note(40), 16)), mic("off", 0.5f, hold(note(38), 16)));
		click(48, 3);  // mic "on": Lead
		click(53, 4);  // mic "off": Tenor
		click(48, 6);  // [BEGIN]
		float start_x = GameObject.Find("van").transform.localPosition.x;
		Engine.Frames(300 + 240);
		float lead = GameObject.Find("van").transform.localPosition.x - start_x;
		float tenor = GameObject.Find("ambulance").transform.localPosition.x - start_x;
		Assert.True(lead > 0.6f, "the lead moved " + lead);
		Assert.True(tenor < 0.1f, "the tenor moved " + tenor);
	}

	[Fact]
	public void calibration_keeps_each_mics_own_silence_and_loudness()
	{
		// quiet but for a hum (1 kHz on "a", 2 kHz on "b") until 10 s, then singing
		start(mic("a", 0.5f, hold(note(40), 23, 10), 1000, 0.05f), mic("b", 0.5f, hold(note(44), 23, 10), 2000, 0.05f));
		click(48, 5);  // [CALIBRATE]: quiet sampled from 3 s to 8 s, singing from 11 s to 16 s
		Engine.Frames(20 * 60 + 10);
		var mics = (List<MicStream>)typeof(BarberPolePosition.BarberPolePosition).GetField("mics", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.GetValue(UnityEngine.Object.FindObjectOfType<Conductor>().top());
		// The 8192 bins span 0 to 22050 Hz, half of 44100, so 1 kHz is bin 372 (371.5 rounded) and
		// 2 kHz is bin 743.
		int bin1k = Mathf.RoundToInt(1000 / 22050f * 8192), bin2k = Mathf.RoundToInt(2000 / 22050f * 8192);
		Assert.InRange(mics[0].noise_spectrum[bin1k], 0.02f, 0.08f);
		Assert.InRange(mics[0].noise_spectrum[bin2k], 0f, 0.005f);
		Assert.InRange(mics[1].noise_spectrum[bin2k], 0.02f, 0.08f);
		Assert.InRange(mics[1].noise_spectrum[bin1k], 0f, 0.005f);
		foreach (var m in mics) Assert.InRange(m.calibration_threshold, 0.1f, 0.13f); // 1/4 singing (0.36) + 3/4 quiet (0.035)
	}

	[Fact]
	public void a_mic_reports_the_pitch_class_and_loudness_of_what_it_hears()
	{
		Engine.Reset();
		Engine.Init();
		var tones = new[] { (49, 0.5f), (40, 0.2f), (34, 0.8f), (0, 0f) }; // A4, C4, A#3 (A4 = 49), quiet
		foreach (var (n, amp) in tones) Microphone.Plug(mic("tone" + n, amp, hold(n == 0 ? 0 : note(n), 2)));
		var parent = new GameObject("mics");
		var streams = new List<MicStream>();
		foreach (var d in Microphone.devices) streams.Add(new MicStream(parent, d));
		Engine.Frames(5);
		// Each mic must have recorded at least 2205 samples (50 ms at 44100 Hz) before its source
		// plays.
		foreach (var s in streams) { Assert.True(Microphone.GetPosition(s.device) >= 2205); s.src.Play(); }
		Engine.Frames(30);
		foreach (var s in streams) s.tick();
		for (int i = 0; i < 3; i++)
		{
			// The pitch class is the key number mod 12: 49 gives 1, 40 gives 4 and 34 gives 10.
			Assert.Equal(tones[i].Item1 % 12, streams[i].best_note);
			// A sine of amplitude A has an RMS of A/√2, about 0.707 A, which is the middle of this
			// range.
			Assert.InRange(streams[i].rms, tones[i].Item2 * 0.69f, tones[i].Item2 * 0.73f);
		}
		// The fourth mic is the quiet one (key 0, amplitude 0).
		Assert.Equal(0f, streams[3].rms);
	}
}
