// Stand-in for UnityEngine.AudioSource: it keeps its clip and settings, and while it plays, time and timeSamples
// advance with the frames (there is no sound card). A clip that is not looped stops at its end.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> sources = new List<AudioSource>();
        static AudioSource() { Engine.audio_frame += Advance; }

        bool playing, paused;
        float position; // in samples
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get { return playing && !paused; } }
        public int timeSamples { get { return (int)position; } set { position = value; } }
        public float time
        {
            get { return clip == null || clip.frequency == 0 ? 0 : position / clip.frequency; }
            set { position = clip == null ? 0 : value * clip.frequency; }
        }

        public AudioSource() { sources.Add(this); }

        public void Play() { playing = true; paused = false; if (clip == null || position >= clip.samples) position = 0; }
        public void Stop() { playing = false; paused = false; position = 0; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
        // A one-shot plays over whatever the source plays; with no sound card it leaves no trace but the call.
        public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1); }
        public void PlayOneShot(AudioClip c, float volumeScale) { }

        // Each frame: the playing sources move on by the frame's time.
        static void Advance()
        {
            sources.RemoveAll(s => s.destroyed);
            foreach (var s in sources.ToArray())
            {
                if (!s.isPlaying || !s.isActiveAndEnabled || s.clip == null) continue;
                s.position += s.clip.frequency * Time.deltaTime * s.pitch;
                if (s.position < s.clip.samples) continue;
                if (s.loop && s.clip.samples > 0) s.position %= s.clip.samples;
                else s.Stop();
            }
        }
    }
}
