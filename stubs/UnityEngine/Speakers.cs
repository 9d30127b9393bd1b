// Stand-in for the sound card and Unity's audio thread. Once a frame (Engine.audio_frame, after LateUpdate),
// every playing AudioSource advances by the frame's time at 44100 Hz, in buffers of AudioSettings'
// dspBufferSize frames: the clip's samples (times the volume) go to OnAudioFilterRead(float[], 2) of the
// components on its GameObject, as Unity's audio thread calls it, and the sum of all sources is what is heard.
// The microphones record first. Here the audio runs on the main thread, between frames. While recording, what
// is heard is kept (the runner's --wav writes it to a file).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Speakers
    {
        public const int rate = 44100;
        static double pending;
        static bool recording;
        static float[] heard = new float[0];
        static int heard_count;
        static readonly Dictionary<Type, MethodInfo> filters = new Dictionary<Type, MethodInfo>();

        // Keeps what is heard from now on (interleaved stereo at 44100 Hz).
        public static void Record() { recording = true; heard_count = 0; }
        public static float[] Heard() { var a = new float[heard_count]; Array.Copy(heard, a, heard_count); return a; }
        public static void WriteWav(string path) { Wav.Write(path, heard, heard_count); }

        internal static void Reset() { pending = 0; recording = false; heard_count = 0; Microphone.Reset(); }

        internal static void Frame()
        {
            pending += Time.unscaledDeltaTime * rate;
            int frames = (int)pending;
            pending -= frames;
            if (frames <= 0) return;
            Microphone.Record(frames);
            var mix = new float[frames * 2];
            foreach (var go in Engine.SceneObjects().Where(o => o.activeInHierarchy).ToList())
                foreach (var source in go.GetComponents<AudioSource>())
                    if (source.enabled && source.isPlaying) Play(source, mix, frames);
            if (!recording) return;
            if (heard_count + mix.Length > heard.Length) Array.Resize(ref heard, Math.Max(heard.Length * 2, heard_count + mix.Length));
            Array.Copy(mix, 0, heard, heard_count, mix.Length);
            heard_count += mix.Length;
        }

        // One source for this frame: buffer by buffer, clip data, then the filters, then into the mix.
        static void Play(AudioSource source, float[] mix, int frames)
        {
            int size = AudioSettings.config.dspBufferSize;
            for (int done = 0; done < frames && source.isPlaying; done += size)
            {
                int n = Math.Min(size, frames - done);
                var data = new float[n * 2];
                var clip = source.clip;
                if (clip != null && clip.samples > 0)
                {
                    var from = new float[n * clip.channels];
                    clip.GetData(from, source.timeSamples % clip.samples);
                    // Only mute and volume are applied here; Unity's audio also applies the
                    // source's pitch.
                    float volume = source.mute ? 0 : source.volume;
                    for (int i = 0; i < n; i++)
                    {
                        data[i * 2] = from[i * clip.channels] * volume;
                        data[i * 2 + 1] = from[i * clip.channels + clip.channels - 1] * volume;
                    }
                }
                foreach (var mb in source.GetComponents<MonoBehaviour>())
                {
                    if (!mb.enabled) continue;
                    var filter = Filter(mb.GetType());
                    if (filter == null) continue;
                    try { filter.Invoke(mb, new object[] { data, 2 }); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
                source.Heard(data);
                for (int i = 0; i < data.Length; i++) mix[done * 2 + i] += data[i];
                source.Advance(n);
            }
        }

        static MethodInfo Filter(Type t)
        {
            if (filters.TryGetValue(t, out var m)) return m;
            for (var type = t; type != null && m == null; type = type.BaseType)
                m = type.GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(float[]), typeof(int) }, null);
            return filters[t] = m;
        }
    }
}
