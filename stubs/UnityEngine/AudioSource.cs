// Stand-in for UnityEngine.AudioSource: plays its clip on the stand-in's sound card (Speakers), which advances
// time/timeSamples and calls OnAudioFilterRead on the components beside it. It keeps what it last played.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute;
        public float volume = 1;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }
        public int timeSamples { get; set; }
        public float time
        {
            get { return clip == null || clip.frequency == 0 ? 0 : (float)timeSamples / clip.frequency; }
            set { timeSamples = clip == null ? 0 : (int)(value * clip.frequency); }
        }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; timeSamples = 0; }

        // The clip moves on by n frames of the sound card (44100 Hz); it wraps when looping, else it stops.
        internal void Advance(int n)
        {
            if (clip == null || clip.samples == 0) return;
            timeSamples += (int)((long)n * clip.frequency / Speakers.rate);
            if (timeSamples < clip.samples) return;
            if (loop) timeSamples %= clip.samples;
            else Stop();
        }
    }
}
