// Stand-in for UnityEngine.Audio's mixer asset and its groups (names only; nothing is mixed).
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        public AudioMixerGroup[] FindMatchingGroups(string subPath) { return new[] { new AudioMixerGroup { name = subPath } }; }
    }
}
