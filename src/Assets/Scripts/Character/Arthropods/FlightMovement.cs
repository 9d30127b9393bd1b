/*
 * Flies a creature along a CreaturePath toward a LocationRef and, on arrival, can parent it to the
 * destination's transform so it rides along. Each FixedUpdate advances a speed-waver phase, times
 * the final leg, and sets the rigidbody velocity toward the current waypoint. Attachment is
 * expressed only through the transform parent, with the save root's transform meaning free flight.
 * The destination's destroy event routes back into Detach and Stop.
 */
using UnityEngine;

namespace LANDAREL {
[AddComponentMenu("LandaRel/Character/Flight Movement")]
public class FlightMovement : MonoBehaviour, CreatureMovement {
	public float damping_per_sec = 0.5f;
	public float attach_distance = 0.5f;
	public float max_speed = 2f;
	public float speed_waver_freq = 1f;
	public float speed_waver_amp = 0.5f;
	[HideInInspector]
	public float needs_speed_multiplier = 1f;
	LocationRef _dest;
	public Vector2 centering_offset = new Vector2(0f, -0.3f);
	public float accel;
	float speed_waver_phase;
	public bool should_attach = true;
	public float max_chase_time = 4f;
	float chase_time;

	private SpriteFlipbookAnimator animator;
	public SpriteFlipbook fly;
	public SpriteFlipbook idle;

	[HideInInspector]
	private SpriteFlipbook fly_override;

	Rigidbody2D rbody;

	[HideInInspector]
	public Seeker seeker;
	CreaturePath path;

	Transform detached {get{return SaveRoot.Instance.Tform;}}

	public bool attached {
		// Attached means parented to the current destination, so with no destination it is false.
		get { return transform.parent != detached && dest != null && transform.parent == dest.transform; }
		set {
			if (value && dest != null)
				transform.parent = dest.transform;
			else
				transform.parent = detached;
		}
	}

	/// <summary>
	/// The setter moves the destroy subscription from the old destination to the new one, so a
	/// destroyed target calls OnDestinationInvalid; OnDestroy assigns null to unsubscribe.
	/// </summary>
	LocationRef dest {
		get {return _dest;}
		set {
			if (_dest != null)
				_dest.OnLocationDestroy -= OnDestinationInvalid;
			if (value != null)
				value.OnLocationDestroy += OnDestinationInvalid;

			_dest = value;
		}
	}

	public float AverageSpeed { get { return max_speed * needs_speed_multiplier; } }
	float Speed {
		get {
			// Oscillates around AverageSpeed: with amp 0.5, the factor ranges from 0.5 to 1.5. The
			// phase already advances by freq per second, and it is scaled by freq again here.
			return AverageSpeed * (1f + Mathf.Sin(speed_waver_phase * speed_waver_freq) * speed_waver_amp);
		}
	}

	public SpriteFlipbook FlyAnim {
		get { return fly_override ?? fly; }
		set {
			fly_override = value;
			animator.anim = fly_override ?? fly;
		}
	}

	private void Start() {
		rbody = GetComponent<Rigidbody2D>();
		seeker = GetComponent<Seeker>();

		float min_area = 0.75f;
		path = new CreaturePath(gameObject, attach_distance, min_area);

		SeekDestination = true;
		speed_waver_phase = Random.Range(0f, Mathf.PI * 2f);
	}

	public void Init(Creature owner) {
		animator = owner.animator;
		animator.anim = idle;
	}

	private void OnEnable() {
		GetComponent<Creature>().mover = this;
	}

	private void OnDestroy() {
		dest = null;
	}

	void Steer(float local_rads) {
		transform.Rotate(0f, 0f, local_rads * Mathf.Rad2Deg, Space.Self);
	}

	void Flap(Vector2 dir) {
		GetComponent<Rigidbody2D>().AddForce(dir * accel, ForceMode2D.Impulse);
	}

	void DebugDrawHeading(float local_rads, Color col) {
		if ((bool)Util.channel_enabled["ai.nav"]) {
			Vector3 dir = Util.RadsToUnit(local_rads);
			dir = transform.TransformDirection(dir);
		}
	}

	void AdvanceWaypoint() {
		if (path.AdvanceWaypoint()) {
			// Detach from the destination and go after whatever came up.
			transform.parent = detached;
			animator.anim = FlyAnim;
		}
	}

	// Implementing of CreatureMovement
	public bool SeekDestination { get; set; }
	public bool SetDestination(LocationRef loc) {
		// Clearing dest first drops the old destroy subscription even if path finding then fails.
		dest = null;
		bool success = path.FindPath(loc.transform.gameObject, loc.world_pos);
		if (!success) {
			// Didn't find the path, so stop.
			Stop();
			return false;
		}

		AdvanceWaypoint();

		dest = loc;
		transform.parent = detached;
		animator.anim = FlyAnim;
		return true;
	}



	void OnDestinationInvalid(GameObject obj) {
		Detach();
		Stop();
	}

	public void Detach() {
		if (transform.parent != detached) {
			dest = null;
			transform.parent = detached;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
			animator.anim = idle;
		}
	}

	public Vector3 Destination {
		get {
			if (dest != null)
				return dest.world_pos + centering_offset;
			else
				return transform.position;
		}
	}
	public float DestinationDistance { get { return Vector2.Distance(Destination, transform.position); } }
	/// <summary>
	/// The chase-time limit ends a pursuit whose final leg has lasted too long, even if the target
	/// was never reached.
	/// </summary>
	public bool AtDestination { get { return DestinationDistance < attach_distance || chase_time > max_chase_time; } }

	public Vector3 Waypoint {
		get {
			if (path == null || !path.WaypointsRemain)
				return Destination;
			else
				return path.Waypoint;
		}
	}

	float heading { get { return transform.eulerAngles.z; } }
	#region IAction Interface
	public void Stop() {
		animator.anim = idle;
		dest = null;
		path.Clear();
	}
	#endregion

	/// <summary>
	/// Velocity is zeroed before the attached check, so an attached creature does not keep
	/// drifting.
	/// </summary>
	void WaypointMove() {
		// Assumes it's somewhat near the target
		rbody.velocity = Vector3.zero;

		if (attached)
			return;

		Vector2 to_target = Waypoint - transform.position;
		float speed_mag = Time.fixedDeltaTime * Speed;

		// If this step would pass the waypoint, the creature moves on to the next one. For
		// example, at 0.02 s steps and speed 2, speed_mag is 0.04, so a waypoint 0.01 away is
		// skipped.
		if (to_target.magnitude < speed_mag) {
			AdvanceWaypoint();
			to_target = Waypoint - transform.position;
		}

		float mag = Mathf.Min(speed_mag, to_target.magnitude);
		// Dividing by the step time makes one physics step cover exactly mag, so a close target is
		// reached without passing it.
		rbody.velocity = to_target.normalized * (mag / Time.fixedDeltaTime);

		AnimateMove(to_target);
	}

	void AnimateMove(Vector2 to_target) {
		// Facing flips only when horizontal motion exceeds 0.05, so near-vertical moves keep the
		// current facing.
		if (animator != null && Mathf.Abs(to_target.x) > .05f) {
			animator.transform.localScale = new Vector3(Mathf.Sign(to_target.x), 1f, 1f);
		}
	}

	public void DirectMove(Vector2 to_target) {
		// Uses max_speed directly, without the waver or the needs multiplier.
		float speed_mag = Time.fixedDeltaTime * max_speed;
		float mag = Mathf.Min(speed_mag, to_target.magnitude);
		rbody.velocity = to_target.normalized * (mag / Time.fixedDeltaTime);

		AnimateMove(to_target);
	}

	private void FixedUpdate() {
		speed_waver_phase += speed_waver_freq * Time.fixedDeltaTime;

		if (SeekDestination) {
			// Chase time accumulates only on the final leg, when a destination is set but no
			// waypoints remain; otherwise it resets.
			if (dest != null && (path == null || !path.WaypointsRemain)) {
				chase_time += Time.fixedDeltaTime;
				// Have a max length chase. Otherwise pathfinding to a block
				// monsters managed to get inside would keep them chasing forever.
			} else {
				chase_time = 0f;
			}

			WaypointMove();

			if (dest != null && !attached && AtDestination) {
				if (should_attach)
					transform.parent = dest.transform;
				Stop();
			}
		}
	}
}
}
