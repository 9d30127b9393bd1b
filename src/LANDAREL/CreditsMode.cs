using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;
using Smooth.Collections;

using LANDAREL.ImageEffects;

namespace LANDAREL {
	/// <summary>
	/// Runs the credits. It locks input, dims the world, then scrolls the credits. If max
	/// fast-forward is reached, it counts years in sync with the ending theme and hands over to the
	/// ending UI. Otherwise it loads the sound test once the credits are done.
	/// </summary>
	public class CreditsMode : UIMode {
		[SerializeField]
		private AnimationCurve ending_year_curve;
		
		public float fade_time = 7f;
		private float fade_start_time = 30f;
		private float ffwd_appear_time = 90f;
		public GameObject[] objects_shown;
		public GameObject[] objects_hidden;
		
		private CreditsScroller credits;
		private float mode_time;
		private ColorCorrectionLookup colors;
		private int old_culling_mask;
		private Coroutine max_ffwd_co = null;
		private bool scrolling_off_bg = false;
		
		/// <summary>
		/// Indexed directly by InGame.timescale_idx, so that index must stay within 0..10 or Update
		/// throws.
		/// </summary>
		private static readonly float[] scroll_speeds = new float[]{
			0, //index 0 is pause. never seen
			1f/2f, //1 is slowest speed
			2, //subsequent are scaling with landarel
			4,
			8,
			12,
			16,
			20,
			24,
			28,
			32
		};
		
		protected override void OnEnable() {
			base.OnEnable();
			SceneManager.SetActiveScene(SceneManager.GetSceneByName("landarel_ingame_shared"));
			
			var credits_go = new GameObject("credits");
			credits = credits_go.AddComponent<CreditsScroller>();
			
			GameObject.Find("world_ui").GetComponent<GraphicRaycaster>().enabled = false;
			GameObject.Find("ingame_camera").GetComponent<LANDARELPhysics2DRaycaster>().enabled = false;
			
			InGame.Instance.input_enabled = false;
			InGame.Instance.NotificationsEnabled = false;
			{
				var game = InGame.Instance;
				game.ClearMessageQueue();
				game.ClearNotifications();
			}
			WeatherManager.Instance.announce_seasons = false;
			
			for (int ii = 0; ii < objects_shown.Length; ii++) {
				objects_shown[ii].SetActive(true);
			}
			for (int ii = 0; ii < objects_hidden.Length; ii++) {
				objects_hidden[ii].SetActive(false);
			}
			
			colors = Camera.main.GetComponent<ColorCorrectionLookup>();
			SetFade(0);
			
			new MusicHandler(credits_go);
			MasterAudio.MuteAllPlaylists();
			
			OptionsMenu.VolumeChange setMusic = () => {
				Conductor.music_volume = PersistentAudioSettings.MusicVolume ?? 0.7f;
				MusicHandler.updateMusicVolumes();
			};
			setMusic();
			OptionsMenu.OnVolumesChanged = setMusic;
			
			SetTempSFXVol(0);
			
			// This only slows the world simulation. Credit scrolling, fades and music timing all
			// use unscaled or realtime clocks.
			Time.timeScale = 0.25f;
			StartCoroutine(SwitchMusic());
		}
		
		private IEnumerator SwitchMusic() {
			// Each music.json entry must be an array of song name, volume and loop flag; the casts
			// below throw on any other shape.
			var tunes = (ArrayList)MiniJSON.jsonDecode(Assets.load<TextAsset>("Credits/music.json").text);
			//play tunes randomly, excluding previous played track, and looping if things get weird
			string song = "Credits/credits music";
			float vol = 1;
			bool loop = false;
			int channel = MusicHandler.play(song, vol, loop);
			float fade_wait = 0;
			while (!credits.IsFinished) {
				yield return new WaitForSecondsRealtime(0.1f);
				// Starts a fade within the last second of the clip, but only when no fade is
				// pending. fade_wait drops 0.1 per 0.1s realtime wait, so 20 means about 20 s of
				// silence after an 8 s fade on looping tracks.
				if (MusicHandler.channels[channel].time > (MusicHandler.channels[channel].clip.length - 1f) && fade_wait <= 0) {
					if (loop) {
						MusicHandler.fadeAll(0, 8f, true);
						fade_wait = 20;
					} else {
						MusicHandler.fadeAll(0, 1, false);
						fade_wait = 1;
					}
				}
				if (fade_wait > 0) {
					fade_wait -= 0.1f;
					if (fade_wait <= 0) {
						var left_keys = new List<int>();
						for (int ii = 0; ii < tunes.Count; ii++) {
							left_keys.Add(ii);
						}
						var tune = (ArrayList)tunes[Tools.randOfExhausted("credits music", 0.8f, left_keys)];
						song = (string)tune[0];
						vol = (float)tune[1];
						loop = (bool)tune[2];
						channel = MusicHandler.play(song, vol, loop);
					}
				}
			}
			if (InGame.Instance.AtMaxFFwd) {
				MusicHandler.stopAll(1f);
				MasterAudio.UnmuteAllPlaylists();
			} else {
				MusicHandler.fadeAll(0, 1, false);
			}
		}

		/// <summary>
		/// Clears the static MusicHandler state and swaps the volume callback for a no-op, so the
		/// options menu never calls into this destroyed mode.
		/// </summary>
		void OnDestroy() {
			MusicHandler.audio_objects = null;
			MusicHandler.channels = null;
			OptionsMenu.OnVolumesChanged = delegate(){};
			DestroyImmediate(credits);
		}
		
		private void SetTempSFXVol(float vol) {
			DarkTonic.MasterAudio.MasterAudio.SetBusVolumeByName("sfx", vol);
		}

		private void UnsetTempSFXVol() {
			MasterAudio.SetBusVolumeByName("sfx", PersistentAudioSettings.GetBusVolume("sfx") ?? 0.7f);
		}
		
		private void SetFade(float fade_completion) {
			colors.lightmap_max = Mathf.Lerp(0.8f, 0, fade_completion);
		}
		
		private void FadeOff() {
			colors.lightmap_max = 1;
		}
		
		private void FixedUpdate() {
			MusicHandler.tick();
		}
		
		/// <summary>
		/// Calls must alternate, starting with false. A second false in a row saves the already
		/// zeroed mask, and the next true restores nothing.
		/// </summary>
		private void SetWorldCamEnabled(bool enabled) {
			var cam = Camera.main;
			if (!enabled) {
				old_culling_mask = cam.cullingMask;
				cam.cullingMask = 0;
				cam.clearFlags = CameraClearFlags.Nothing;
				cam.GetComponent<ColorCorrectionLookup>().enabled = false;
			} else {
				cam.cullingMask = old_culling_mask;
				cam.clearFlags = CameraClearFlags.Depth;
				cam.GetComponent<ColorCorrectionLookup>().enabled = true;
			}
		}
		
		private void Update() {
			mode_time += Util.unscaledDeltaTime;

			float percent_per_tick = scroll_speeds[InGame.Instance.timescale_idx];
			
			//compensate for tiny framerates to optimize effects
			const float dt_threshold = 0.1f; //make it so the game slows down rather than skippin ffwds
			// At 60 fps with speed index 3 (4): 4 * (1/60) * 60 = 4 per frame. A 0.5 s hitch is
			// clamped to 0.1, giving 24 instead of 120.
			float delta_scroll = percent_per_tick * Mathf.Clamp(Time.unscaledDeltaTime, 0, dt_threshold) * 60;
			if (!credits.IsFinished) {
				//change the fade.
				float fade_completion = (mode_time - fade_start_time) / fade_time;
				SetFade(Mathf.Clamp01(fade_completion));
				// The background's active state makes this one-shot. The world is hidden only once
				// fully dark, so the switch is not visible.
				if (!credits.bg.activeInHierarchy && fade_completion > 0.99f) {
					credits.bg.SetActive(true);
					
					var old_cam = GameObject.Find("ingame_camera").GetComponent<Camera>();
					//credit bar doesn't match screen aspect, turn off all camera stuff in this case
					SetWorldCamEnabled(false);
					LANDARELSceneManager.SetLevelActive(false); //everything *must* be offscreen when doing this, otherwise
					//colorgrading camera will kick in. The map does take a little while to get set
					//up so I suggest putting the map really far away from the camera.
				}
				if (mode_time > ffwd_appear_time) {
					GameObject.Find("screen_ui").transform.FindChild("pnl_time").gameObject.SetActive(true);
				}
			} else if (InGame.Instance.AtMaxFFwd) {
				// The flag makes the world restore run once, while the background keeps scrolling
				// every frame.
				if (!scrolling_off_bg) {
					scrolling_off_bg = true;
					
					FadeOff();
					SetWorldCamEnabled(true);
					LANDARELSceneManager.SetLevelActive(true);
					
					UnsetTempSFXVol();
				}
				credits.ScrollBG(delta_scroll);
			} else if (max_ffwd_co == null) {
				//to go to Sound Test when we've scrolled past the credits but are not yet ready
				max_ffwd_co = StartCoroutine(GoToSoundTest());
			}
			credits.ScrollCredits(delta_scroll);
			if (InGame.Instance.AtMaxFFwd && max_ffwd_co == null) {
				max_ffwd_co = StartCoroutine(MaximumFastForward());
			}
		}
		
		private IEnumerator GoToSoundTest() {
			yield return new WaitForSecondsRealtime(4f);
			Transition.LoadLevel("sound test", 0f);
		}
		
		/// <summary>
		/// Ticks the fast-forward button, ramps world speed through 9 in-game years, then plays the
		/// ending theme with a year counter tied to its playback before starting the ending.
		/// </summary>
		private IEnumerator MaximumFastForward() {
			var ingame = InGame.Instance;
			var soil = SoilGrid.Instance;
			var cam = Camera.main;
			var weather = WeatherManager.Instance;
			
			float initial_sfx_vol = PersistentAudioSettings.GetBusVolume("sfx") ?? 0.7f;
			int initial_target_frame_rate = Application.targetFrameRate;
			float tick_vol = Mathf.Max(initial_sfx_vol, PersistentAudioSettings.MusicVolume ?? 0);
			
			//block the ffwd button from doing anything
			GameObject.Find("screen_ui").GetComponent<GraphicRaycaster>().enabled = false;
			GameObject.Find("ingame_camera").GetComponent<LANDARELPhysics2DRaycaster>().enabled = false;
			
			// 15 ticks, 0.3 s apart, about 4.5 s realtime before the speed-up.
			for (int ii = 0; ii < 15; ii++) {
				ingame.FFwdVisualPress();
				MasterAudio.PlaySoundAndForget("ui_ffwd_ending", volume:tick_vol);
				yield return new WaitForSecondsRealtime(0.3f);
			}
			
			credits.cut_entries = true;
			WeatherManager.Instance.announce_seasons = true;
			// With captureFramerate set, each frame advances game time by a fixed 1/rate before
			// timeScale. Stepping 20, 10, 5 gives 0.05, 0.1 and 0.2 s per frame.
			Time.captureFramerate = 20;
			Application.targetFrameRate = 20;
			
			yield return new WaitForSecondsRealtime(0.3f);
			
			Time.captureFramerate = 10;
			Application.targetFrameRate = 10;
			
			yield return new WaitForSecondsRealtime(0.3f);
			
			Time.captureFramerate = 5;
			Application.targetFrameRate = 5;
			
			yield return null;
			
			var start_year = (ulong)weather.Now.YearNo;
			ulong year = start_year;
			int frame = 0;
			// norm_year runs from 0 to 1 across the 9 years and fades SFX volume down with it.
			while (year < start_year + 9) {
				float norm_year = (year - start_year)/9f;
				
				//meanwhile move all civarians far offscreen
				if (weather.turbo_multiplier > 10) {
					for (int ii = 0; ii < ingame.human_player.workers.Count; ii++) {
						if (!ingame.human_player.workers[ii]) continue;
						var pos = Camera.main.ViewportToWorldPoint(new Vector3(UnityEngine.Random.Range(0f, 2f), UnityEngine.Random.Range(0f, 2f)));
						bool inside = soil.MatchCollision(soil.WorldToGrid(pos), SoilGrid.CollisionTypeMask.EMPTY_OR_BG);
						//done just in case there's bg remaining around the map
						pos.z = inside ? 0 : -15;
						var worker = ingame.human_player.workers[ii];
						worker.transform.position = pos;
						worker.SetSpeech(null);
						worker.inventory_sprite.enabled = false;
					}
					//and after we've ensured this, don't step the ffwd time down unless
					//its unity'ing badly
					if (Time.unscaledDeltaTime > 0.33f) {
						Time.timeScale *= 0.95f;
					}
				}
				
				//speed up as still possible
				if (weather.turbo_multiplier < 600) {
					weather.turbo_multiplier += 1;
					//dumb extra speed up for extra guarantee
					weather.turbo_multiplier += frame / 100;
				}
				
				// Title cards start from the sixth year and show the year after the current one.
				if (year > start_year + 4) {
					ingame.FlashTitlecard(String.Format("Year {0:#,#}", year+1));
				}
				
				ingame.FFwdVisualPress();
				MasterAudio.PlaySoundAndForget("ui_ffwd_ending", volume:tick_vol);
				SetTempSFXVol((1f-norm_year)*initial_sfx_vol);
				year = (ulong)weather.Now.YearNo;
				frame += 1;
				yield return null;
			}
			
			SetWorldCamEnabled(false);
			
			cam.transform.FindChild("color_grading_cam").GetComponent<Camera>().enabled = false;
			SetTempSFXVol(0);
			weather.turbo_multiplier = 2;
			Time.timeScale = 0;
			
			MasterAudio.TriggerPlaylistClip("EndingTheme");
			//this allows us to speed up and slow down the music track however we want
			var pl = GameObject.Find("PlaylistController").GetComponent<PlaylistController>();
			pl.isAutoAdvance = false;
			pl.loopPlaylist = false;
			
			// The last 5.5 s of the clip are excluded; the count ends there and the ending starts.
			float theme_length = pl.CurrentPlaylistClip.length - 5.5f;
			float actual_bad_frametime = Time.unscaledDeltaTime;
			
			float playback_time = 0;
			start_year = year + 1UL;
			do {
				playback_time = pl.CurrentPlaylistSource.time;
				float norm_time = playback_time / theme_length;
				
				//all these numbers are overestimates b/c we pretend we can clock at 60 FPS and the game will adjust accordingly
				//dirtily tie an animation
				year = (uint)Mathf.Pow(2f, ending_year_curve.Evaluate(norm_time));
				if (year < 5000) {
					year += start_year;
				}
				if (year > start_year) {
					ingame.FlashTitlecard(String.Format("Year {0:#,#}", year));
				} else {
					ingame.FlashTitlecard("Year 0000000000");
				}
				
				ingame.FFwdVisualPress();
				MasterAudio.PlaySoundAndForget("ui_ffwd_ending", volume:tick_vol);
				
				//speed it up the closer we get to sync
				float target_delta = Mathf.Lerp(actual_bad_frametime, 0, norm_time * norm_time);
				//this needs to run exactly one (and we get an extra debt b/c we're not updating the physics internally)
				BusyWait(target_delta - Time.unscaledDeltaTime);
				
				yield return null;
			} while (playback_time < theme_length);
			
			ingame.FlashTitlecard("Year 0000000000");
			GetComponent<UIPopups>().StopTitlecardParticles();
			
			Time.captureFramerate = 0;
			Application.targetFrameRate = initial_target_frame_rate;
			UnsetTempSFXVol();
			Time.timeScale = 1;
			WeatherManager.Instance.turbo_multiplier = 0;
			StartEnding();
			max_ffwd_co = null;
		}
		
		/// <summary>
		/// Leaves the credits level: loads the ending scene additively, points the camera at its
		/// layers and forces the ending_ui state.
		/// </summary>
		private void StartEnding() {
			var cam = Camera.main;
			
			InGame.Instance.human_player = null;
			
			LANDARELSceneManager.SetLevelActive(false);
			SceneManager.LoadScene("landarel_ending", LoadSceneMode.Additive);
			//redundant but safe
			SetWorldCamEnabled(true);
			//set cam to correct seetings and go to Ending mode
			cam.transform.position = new Vector3(0, 0, -10);
			cam.orthographicSize = 1;
			cam.cullingMask = (1 << LayerMask.NameToLayer("landarel_buildings") |
				1 << LayerMask.NameToLayer("Default"));
			cam.clearFlags = CameraClearFlags.Depth;
			cam.backgroundColor = Color.black;
			
			GetComponent<UIStateMachine>().ForceSetState("ending_ui");
			GameObject.Find("screen_ui").GetComponent<GraphicRaycaster>().enabled = true;
			GameObject.Find("ingame_camera").GetComponent<LANDARELPhysics2DRaycaster>().enabled = true;
			
			InGame.Instance.AddNotification("tree_warning", "I have some bad news about your trees...");
		}
		
		//unlike Thread.Sleep this hotloops the cpu so it can wait very little time
		private static void BusyWait(float delta) {
			float begin = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup < begin + delta);
		}
		
		public override void OnOK() {
			
		}
		
		public override void OnCancel() {
			
		}
	}
}
