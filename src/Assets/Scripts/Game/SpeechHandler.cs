using UnityEngine;

//spoken clips (the Korn stories): one voice at a time on its own source, which the Conductor's subtitles follow
public static class SpeechHandler {
	public static AudioSource speech_src;

	public static void play(string clip, float volume) {
		if (speech_src == null) {
			GameObject holder = new GameObject("Speech");
			if (Conductor.instance != null) {
				holder.transform.SetParent(Conductor.instance.transform, false);
			}
			speech_src = holder.AddComponent<AudioSource>();
		}
		speech_src.clip = Assets.load<AudioClip>(clip);
		speech_src.volume = volume * Conductor.sfx_volume;
		speech_src.loop = false;
		speech_src.Play();
	}
}
