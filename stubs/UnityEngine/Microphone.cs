// Stand-in for UnityEngine.Microphone: the devices are WAV files the runner is given (--mic FILE, one device a file,
// named after it). A recording writes the file's samples into its looping clip as the sound card's time passes;
// after the file's end the device hears silence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Microphone
    {
        class Device { public string name; public AudioClip file, clip; public double at; public int written; public bool loop; }
        static readonly List<Device> plugged = new List<Device>();

        // The runner plugs in one device per WAV file.
        public static void Plug(string wav)
        {
            var name = Path.GetFileNameWithoutExtension(wav);
            plugged.Add(new Device { name = name, file = Wav.Read(File.ReadAllBytes(wav), name) });
        }
        internal static void Reset() { plugged.Clear(); }

        public static string[] devices { get { return plugged.Select(d => d.name).ToArray(); } }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            var d = plugged.FirstOrDefault(p => p.name == deviceName);
            if (d == null) throw new ArgumentException("no microphone " + deviceName);
            d.clip = AudioClip.Create(deviceName, lengthSec * frequency, 1, frequency, false);
            d.loop = loop;
            d.written = 0;
            return d.clip;
        }

        public static int GetPosition(string deviceName)
        {
            var d = plugged.FirstOrDefault(p => p.name == deviceName);
            return d == null || d.clip == null ? 0 : d.written % d.clip.samples;
        }

        // The sound card's n frames (44100 Hz) go by: each recording takes in the file's samples at its own rate.
        internal static void Record(int n)
        {
            foreach (var d in plugged)
            {
                if (d.clip == null || (!d.loop && d.written >= d.clip.samples)) continue;
                int count = (int)((long)n * d.clip.frequency / Speakers.rate);
                var into = new float[count];
                var from = new float[d.file.channels];
                for (int i = 0; i < count; i++)
                {
                    int frame = (int)(d.at * d.file.frequency);
                    if (frame < d.file.samples) { d.file.GetData(from, frame); into[i] = from[0]; }
                    d.at += 1.0 / d.clip.frequency;
                }
                d.clip.SetData(into, d.written % d.clip.samples);
                d.written += count;
            }
        }
    }
}
