/*
 * Keeps a volume per channel in static arrays and applies it, scaled by Conductor.music_volume, to
 * that channel's AudioSource; fade sets up a fade and tick advances it one step, so the
 * constructor must run before play and tick must be called for fades to move.
 */
using UnityEngine;

//music on a few looping channels, each with its own volume and fade; the Conductor makes it and ticks it
public class MusicHandler {
	public const int CHANNEL_COUNT = 4;

	public static GameObject[] audio_objects;
	public static AudioSource[] channels;
	static float[] volumes = new float[CHANNEL_COUNT];
	static float[] fade_from = new float[CHANNEL_COUNT];
	static float[] fade_to = new float[CHANNEL_COUNT];
	static int[] fade_ticks = new int[CHANNEL_COUNT];
	static int[] fade_length = new int[CHANNEL_COUNT];
	static bool[] stop_after = new bool[CHANNEL_COUNT];

	public MusicHandler(GameObject parent) {
		audio_objects = new GameObject[CHANNEL_COUNT];
		channels = new AudioSource[CHANNEL_COUNT];
		for (int i = 0; i < CHANNEL_COUNT; i++) {
			audio_objects[i] = new GameObject("Music channel " + i);
			audio_objects[i].transform.SetParent(parent.transform, false);
			channels[i] = audio_objects[i].AddComponent<AudioSource>();
			volumes[i] = 0;
			fade_length[i] = 0;
		}
	}

	//plays on the first quiet channel; returns the channel
	public static int play(string path, float volume = 1, bool loop = false, bool fade_in = false) {
		// If every channel is playing, channel 0 is taken over.
		int channel = 0;
		for (int i = 0; i < CHANNEL_COUNT; i++) {
			if (!channels[i].isPlaying) {
				channel = i;
				break;
			}
		}
		play(channel, path, volume, loop, fade_in);
		return channel;
	}

	public static void play(int channel, string path, float volume, bool loop, bool fade_in) {
		AudioSource source = channels[channel];
		source.clip = Assets.load<AudioClip>(path);
		source.loop = loop;
		source.Play();
		// Cancels any fade still running on this channel before the new volume is set.
		fade_length[channel] = 0;
		if (fade_in) {
			volumes[channel] = 0;
			// Fades in from 0 over one second, 60 ticks.
			fade(channel, volume, 1);
		} else {
			volumes[channel] = volume;
		}
		updateMusicVolumes();
	}

	public static void fade(int channel, float volume, float seconds, bool stop = false) {
		fade_from[channel] = volumes[channel];
		fade_to[channel] = volume;
		fade_length[channel] = Mathf.Max(1, Mathf.RoundToInt(seconds * 60));
		fade_ticks[channel] = 0;
		stop_after[channel] = stop;
	}

	public static void fadeAll(float volume, float seconds, bool stop = true) {
		for (int i = 0; i < CHANNEL_COUNT; i++) {
			fade(i, volume, seconds, stop);
		}
	}

	public static void stopAll(float seconds = 0) {
		if (seconds > 0) {
			fadeAll(0, seconds, true);
			return;
		}
		for (int i = 0; i < CHANNEL_COUNT; i++) {
			// Stopping at once also cancels fades but leaves the stored volumes, which the next
			// play overwrites.
			channels[i].Stop();
			fade_length[i] = 0;
		}
	}

	public static void tick() {
		// Returns until the constructor has made the channels.
		if (channels == null) return;
		for (int i = 0; i < CHANNEL_COUNT; i++) {
			if (fade_length[i] == 0) continue;
			fade_ticks[i]++;
			// From 0.8 to 0 over 0.5 seconds is 30 ticks, so after 15 ticks the volume is 0.4.
			volumes[i] = Mathf.Lerp(fade_from[i], fade_to[i], (float)fade_ticks[i] / fade_length[i]);
			if (fade_ticks[i] >= fade_length[i]) {
				fade_length[i] = 0;
				// A stopping fade stops the source only if it ended at 0 or below.
				if (stop_after[i] && volumes[i] <= 0) channels[i].Stop();
			}
		}
		updateMusicVolumes();
	}

	public static void updateMusicVolumes() {
		for (int i = 0; i < CHANNEL_COUNT; i++) {
			channels[i].volume = volumes[i] * Conductor.music_volume;
		}
	}
}
