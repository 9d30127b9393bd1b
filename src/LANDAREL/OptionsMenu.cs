/*
 * Binds the options screen's three volume sliders and fullscreen checkbox to MasterAudio's
 * persistent settings. Awake records a windowed size. Start writes defaults on first run and loads
 * the stored volumes into the widgets. Each slider handler writes its bus and fires the static
 * OnVolumesChanged event, and PlayerPrefs are flushed when the menu is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

using DarkTonic.MasterAudio;

namespace LANDAREL {
	public class OptionsMenu : MonoBehaviour {
		int window_width;
		int window_height;
		public Slider sound_slider;
		public Slider music_slider;
		public Slider speech_slider;

		[SerializeField] float default_music_vol = 0.7f;
		[SerializeField] float default_sfx_vol = 0.7f;
		[SerializeField] float default_speech_vol = 1.0f;

		public delegate void VolumeChange();
		/// <summary>
		/// Starts as an empty lambda so it can be invoked with no subscribers.
		/// </summary>
		public static VolumeChange OnVolumesChanged = () => {};

		public bool IsFullscreen {
			get {
				return Screen.fullScreen;
			}
			set {
				if(value) {
					Resolution r = Screen.currentResolution;
					Debug.Log(string.Format("Setting fullscreen resolution to {0}x{1}", r.width, r.height));
					Screen.SetResolution(r.width, r.height, true);
				} else {
					// Leaving fullscreen restores the size recorded in Awake.
					Screen.SetResolution(this.window_width, this.window_height, false);
				}
			}
		}

		void Awake() {
			// Only the first Awake captures a size. A game launched fullscreen has no windowed
			// size to read, so 1280x720 is used.
			if(window_width == 0) {
				if( !Screen.fullScreen ) {
					window_width = Screen.width;
					window_height = Screen.height;
				} else {
					// Dumb guess
					window_width = 1280;
					window_height = 720;
				}
			}
		}

		void Start() {
			// A missing sfx volume is taken as the first run, and all three defaults are written
			// together.
			if(!PersistentAudioSettings.GetBusVolume("sfx").HasValue) {
				SetDefaults();
			}

			sound_slider.value = PersistentAudioSettings.GetBusVolume("sfx") ?? 1f;
			music_slider.value = PersistentAudioSettings.MusicVolume ?? 1f;
			speech_slider.value = PersistentAudioSettings.GetBusVolume("speech") ?? 1f;
			transform.Find("options_vertical/fullscreen_toggle/checkbox").GetComponent<Toggle>().isOn = IsFullscreen;
		}

		void SetDefaults() {
			PersistentAudioSettings.SetBusVolume("sfx", default_sfx_vol);
			PersistentAudioSettings.SetBusVolume("speech", default_speech_vol);
			PersistentAudioSettings.MusicVolume = default_music_vol;
			OnVolumesChanged();
		}

		public void OnMusicChanged(float val) {
			PersistentAudioSettings.MusicVolume = val;
			OnVolumesChanged();
		}

		public void OnSoundChanged(float val) {
			PersistentAudioSettings.SetBusVolume("sfx", val);
			OnVolumesChanged();
		}

		public void OnSpeechChanged(float val) {
			PersistentAudioSettings.SetBusVolume("speech", val);
			OnVolumesChanged();
		}

		void OnDisable() {
			PlayerPrefs.Save();
		}
	}
}
