using UnityEngine;

namespace LANDAREL {
	// The date at a physics frame: a day lasts day_length_secs of game time (at InGame.FIXED_FRAME_RATE),
	// two days ("Early" and "Late") a season, four seasons a year. The last quarter of each day is night.
	public struct GameCalendar {
		public enum Season { Spring, Summer, Autumn, Winter }

		public static int day_length_secs = 120;
		public static int days_per_season = 2;
		const int NUM_SEASONS = 4;

		int frames;

		public GameCalendar(int physics_frame_count) {
			frames = Mathf.Max(0, physics_frame_count);
		}

		static int FramesPerDay { get { return day_length_secs * InGame.FIXED_FRAME_RATE; } }
		int DayNo { get { return frames / FramesPerDay; } }

		public float TimeOfDay { get { return (frames % FramesPerDay) / (float)FramesPerDay; } }
		public int QuarterOfDay { get { return (int)(TimeOfDay * 4); } }
		public int DayOfYear { get { return DayNo % (days_per_season * NUM_SEASONS); } }
		public Season CurrentSeason { get { return (Season)(DayOfYear / days_per_season); } }
		public int YearNo { get { return DayNo / (days_per_season * NUM_SEASONS); } }
		public bool IsWinter { get { return CurrentSeason == Season.Winter; } }
		public bool IsDaylight { get { return QuarterOfDay < 3; } }

		public string DateText {
			get {
				return string.Format("{0} {1}, Year {2}", DayOfYear % 2 == 0 ? "Early" : "Late", CurrentSeason, YearNo + 1);
			}
		}
	}

	// Keeps the calendar (the player's physics frames, sped up by turbo_multiplier or stopped at 0), tells the
	// plants when winter starts and ends, and announces each season.
	[AddComponentMenu("LandaRel/Weather Manager")]
	public class WeatherManager : MonoBehaviour {
		static WeatherManager instance;
		public static WeatherManager Instance { get { return instance; } }

		public int turbo_multiplier = 1;
		public int DebugTimeOffset = 0;
		public bool announce_seasons = true;

		int calendar_frames = -1;
		GameCalendar.Season? last_season;
		bool? last_winter;

		public GameCalendar Now {
			get { return new GameCalendar(CalendarFrames + DebugTimeOffset); }
		}

		int CalendarFrames {
			get {
				if (calendar_frames < 0 && InGame.Instance != null && InGame.Instance.human_player != null) {
					calendar_frames = InGame.Instance.PhysicsFrameCount;
				}
				return Mathf.Max(calendar_frames, 0);
			}
		}

		void Awake() {
			instance = this;
		}

		void OnDestroy() {
			if (instance == this) {
				instance = null;
			}
		}

		void FixedUpdate() {
			if (InGame.Instance == null || InGame.Instance.human_player == null) {
				return;
			}
			calendar_frames = CalendarFrames + turbo_multiplier;
			var now = Now;
			if (last_winter.HasValue && last_winter.Value != now.IsWinter) {
				string message = now.IsWinter ? "OnWinterStart" : "OnWinterEnd";
				foreach (var plant in FindObjectsOfType<Plant>()) {
					plant.SendMessage(message, SendMessageOptions.DontRequireReceiver);
				}
			}
			if (last_season.HasValue && last_season.Value != now.CurrentSeason) {
				if (announce_seasons) {
					InGame.Instance.FlashTitlecard(now.DateText);
				}
			}
			last_winter = now.IsWinter;
			last_season = now.CurrentSeason;
		}
	}

	// Sunlight: every UPDATE_PERIOD_FRAMES in daylight, a ray straight down from the top of the level toward each
	// leaf; a leaf that the ray reaches before anything else (leaves, ground, buildings) is lit, and its plant gets
	// light_per_leaf points.
	[AddComponentMenu("LandaRel/Daylight Sim")]
	public class DaylightSim : MonoBehaviour {
		public const int UPDATE_PERIOD_FRAMES = 20;
		public int light_per_leaf = 120;

		void FixedUpdate() {
			var game = InGame.Instance;
			if (game == null || game.human_player == null || WeatherManager.Instance == null || SoilGrid.Instance == null) {
				return;
			}
			if (game.PhysicsFrameCount % UPDATE_PERIOD_FRAMES != 0 || !WeatherManager.Instance.Now.IsDaylight) {
				return;
			}
			Shine(game.PhysicsFrameCount);
		}

		void Shine(int frame) {
			SoilGrid grid = SoilGrid.Instance;
			float sky_top = grid.bounds.max.y - 0.01f;
			int mask = (int)(PhysicsConstants.CollisionMask.FOLIAGE | PhysicsConstants.CollisionMask.GROUND | PhysicsConstants.CollisionMask.BUILDING);
			foreach (var leaf_obj in GameObject.FindGameObjectsWithTag("landarel_leaf")) {
				var leaf = leaf_obj.GetComponent<PlantPart>();
				if (leaf == null || leaf.owner == null) {
					continue;
				}
				Vector2 target = leaf.GetCenterOfGravity();
				float dist = sky_top - target.y;
				if (dist < 0) {
					continue;
				}
				Vector2 origin = new Vector2(target.x, sky_top);
				Vector2 hit_pt;
				Line2D.Collider hit;
				bool blocked = grid.col_world.Raycast(origin, Vector2.down, mask, dist + 1f, out hit_pt, out hit)
					&& (object)hit.user_data != leaf
					&& (hit_pt - origin).magnitude < dist;
				if (!blocked) {
					leaf.last_lit_frame = frame;
					leaf.owner.AddLight(light_per_leaf, leaf_obj);
				}
			}
		}
	}

	// Gusts on the plants (through PhysicsConstants.plant_gravity.x) while enabled.
	[AddComponentMenu("LandaRel/Wind")]
	public class Wind : MonoBehaviour {
		public float strength = 0.5f;
		public float gust_period_secs = 6f;

		void Update() {
			PhysicsConstants.plant_gravity.x = strength * (1f + Mathf.Sin(Time.time * Mathf.PI * 2 / gust_period_secs)) * 0.5f;
		}

		void OnDisable() {
			PhysicsConstants.plant_gravity.x = 0f;
		}
	}
}
