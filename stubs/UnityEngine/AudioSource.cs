// Stand-in for UnityEngine.AudioSource: it keeps its clip and settings, and while it plays, time and timeSamples
// advance with the frames: the stand-in's sound card (Speakers) plays it buffer by buffer and calls
// OnAudioFilterRead on the components beside it. A clip that is not looped stops at its end.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        bool playing, paused;
        float position; // in samples
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get { return playing && !paused; } }
        public int timeSamples { get { return (int)position; } set { position = value; } }
        public float time
        {
            get { return clip == null || clip.frequency == 0 ? 0 : position / clip.frequency; }
            set { position = clip == null ? 0 : value * clip.frequency; }
        }

        public void Play() { playing = true; paused = false; if (clip == null || position >= clip.samples) position = 0; }
        public void Stop() { playing = false; paused = false; position = 0; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
        // A one-shot plays over whatever the source plays; with no sound card it leaves no trace but the call.
        public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1); }
        public void PlayOneShot(AudioClip c, float volumeScale) { }

        // What it played last (interleaved stereo, after its filters), for GetOutputData and GetSpectrumData.
        const int HISTORY = 16384;
        readonly float[] played = new float[HISTORY * 2];
        int played_at;
        internal void Heard(float[] data)
        {
            for (int i = 0; i < data.Length; i++) played[(played_at * 2 + i) % played.Length] = data[i];
            played_at = (played_at + data.Length / 2) % HISTORY;
        }
        float[] last(int n, int channel)
        {
            var x = new float[n];
            for (int i = 0; i < n; i++) x[i] = played[((played_at - n + i + HISTORY) % HISTORY) * 2 + channel];
            return x;
        }
        public void GetOutputData(float[] samples, int channel) { Array.Copy(last(samples.Length, channel), samples, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Spectrum.Magnitudes(last(samples.Length * 2, channel), samples); }

        // The clip moves on by n frames of the sound card (44100 Hz); it wraps when looping, else it stops.
        internal void Advance(int n)
        {
            if (clip == null || clip.samples == 0) return;
            position += (float)n * clip.frequency / Speakers.rate * pitch;
            if (position < clip.samples) return;
            if (loop) position %= clip.samples;
            else Stop();
        }
    }
}
