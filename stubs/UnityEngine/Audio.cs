// Stand-in for UnityEngine.AudioClip (samples kept in memory; there is no sound card).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0 : (float)samples / frequency; } }
        public bool loadInBackground { get { return false; } }
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);
        internal PCMReaderCallback reader;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return Create(name, lengthSamples, channels, frequency, stream, null, null); }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) { return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null); }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            // The set-position callback and stream are not kept, where Unity calls that callback
            // when a streamed clip's position is set.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, reader = pcmreadercallback };
        }
        public bool GetData(float[] into, int offset)
        {
            for (int i = 0; i < into.Length; i++) into[i] = data == null || data.Length == 0 ? 0 : data[(offset * channels + i) % data.Length];
            return true;
        }
        public bool SetData(float[] from, int offset)
        {
            if (data == null) data = new float[samples * channels];
            for (int i = 0; i < from.Length && data.Length > 0; i++) data[(offset * channels + i) % data.Length] = from[i];
            return true;
        }
    }
}
