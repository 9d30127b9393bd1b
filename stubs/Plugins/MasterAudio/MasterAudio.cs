// Stand-in for DarkTonic's MasterAudio (the parts src/ calls; UtilStrings is in src/): sound groups, buses and
// playlists by name. Nothing is played: each sound asked for is logged on the "sfx" line and counted in `played`,
// and group and bus volumes are kept.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public static readonly List<string> played = new List<string>();
        static readonly Dictionary<string, float> group_volumes = new Dictionary<string, float>();
        static readonly Dictionary<string, float> bus_volumes = new Dictionary<string, float>();
        public static bool playlists_muted;
        public static bool log_sounds;

        static void Play(string name, float volume)
        {
            played.Add(name);
            if (log_sounds) Debug.Log("sfx " + name + " vol " + volume.ToString("0.00"));
        }
        public static void PlaySoundAndForget(string sType, float volume = 1f) { Play(sType, volume); }
        public static void PlaySound(string sType, float volume = 1f, float? pitch = null) { Play(sType, volume); }
        public static void PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volume = 1f) { Play(sType, volume); }
        public static void PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volume = 1f) { Play(sType, volume); }
        public static void SetGroupVolume(string sType, float volumeLevel) { group_volumes[sType] = volumeLevel; }
        public static float GetGroupVolume(string sType) { return group_volumes.TryGetValue(sType, out var v) ? v : 1f; }
        public static void SetBusVolumeByName(string busName, float newVolume) { bus_volumes[busName] = newVolume; }
        public static void MuteAllPlaylists() { playlists_muted = true; }
        public static void UnmuteAllPlaylists() { playlists_muted = false; }
        public static void TriggerPlaylistClip(string clipName)
        {
            var pl = FindObjectOfType<PlaylistController>();
            if (pl != null) pl.Trigger(clipName);
        }
    }

    // A playlist player: the clip last triggered plays on its AudioSource.
    public class PlaylistController : MonoBehaviour
    {
        public bool isAutoAdvance = true;
        public bool loopPlaylist = true;
        public AudioClip CurrentPlaylistClip { get; private set; }
        public AudioSource CurrentPlaylistSource { get { return GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>(); } }
        internal void Trigger(string clip_name)
        {
            CurrentPlaylistClip = Resources.Load<AudioClip>(clip_name);
            var src = CurrentPlaylistSource;
            src.clip = CurrentPlaylistClip;
            src.loop = loopPlaylist;
            src.Play();
        }
    }
}
