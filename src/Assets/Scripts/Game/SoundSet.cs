using UnityEngine;
using System.Collections.Generic;

//the sound effects in one Resources folder, played by name on sources that go away when they finish
public class SoundSet {
	public string folder;
	public Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	public List<AudioSource> sources = new List<AudioSource>();
	public GameObject holder;
	public int debounce_frames = 0; //a sound played again within this many ticks is left alone
	Dictionary<string, int> last_played = new Dictionary<string, int>();
	int frame;

	public SoundSet(string folder) {
		this.folder = folder;
		foreach (AudioClip clip in Resources.LoadAll<AudioClip>(folder)) {
			clips[clip.name] = clip;
		}
	}

	public AudioSource play(string name, float volume = 1, float pitch = 1, bool loop = false) {
		if (debounce_frames > 0 && last_played.ContainsKey(name) && frame - last_played[name] < debounce_frames) {
			return null;
		}
		last_played[name] = frame;

		if (!clips.ContainsKey(name)) {
			clips[name] = Resources.Load<AudioClip>(folder + "/" + name);
		}
		if (!holder) {
			holder = new GameObject("Sounds " + folder);
		}
		AudioSource source = holder.AddComponent<AudioSource>();
		source.clip = clips[name];
		source.volume = volume * Conductor.sfx_volume;
		source.pitch = pitch;
		source.loop = loop;
		source.Play();
		sources.Add(source);
		return source;
	}

	//drops the sources that have finished
	public void tick() {
		frame++;
		foreach (AudioSource source in sources.ToArray()) {
			if (!source || !source.isPlaying) {
				sources.Remove(source);
				if (source) Object.Destroy(source);
			}
		}
	}
}
