// Stand-in for UnityEngine.AudioSettings: the output configuration the audio callbacks are run with
// (44100 Hz stereo; dspBufferSize frames per OnAudioFilterRead call).
namespace UnityEngine
{
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2 }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize, sampleRate, numRealVoices, numVirtualVoices;
    }

    public static class AudioSettings
    {
        internal static AudioConfiguration config = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 44100, numRealVoices = 32, numVirtualVoices = 512 };

        // The sound card here always plays 44100 Hz stereo; the buffer size is kept (at most 1024 frames).
        public static bool Reset(AudioConfiguration c)
        {
            config.dspBufferSize = Mathf.Clamp(c.dspBufferSize, 64, 1024);
            config.numRealVoices = c.numRealVoices;
            config.numVirtualVoices = c.numVirtualVoices;
            return true;
        }
    }
}
