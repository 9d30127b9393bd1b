using UnityEngine;

namespace LANDAREL {
[AddComponentMenu("LandaRel/Character/Hop Movement")]
public class HopMovement : MonoBehaviour, CreatureMovement {
	public bool hitting_wall = false;
	public bool hitting_ceiling = false;

	private SpriteFlipbookAnimator animator;
	public SpriteFlipbook hop_anim;
	public SpriteFlipbook idle_anim;

	// Hopping
	float dig_init_timer;
	public float up_velocity = 20f;
	public Vector2 side_velocity = new Vector2(10f, 10f);
	public float air_control = 4f;
	public float dig_init_time = .25f;

	Vector3 dest;
	Vector2 last_control;

	SoilGrid ground;
	Rigidbody2D body;
	private void Start() {
		ground = SoilGrid.Instance;
		dest = transform.position;
	}

	public void Init(Creature owner) {
		animator = owner.animator;
		animator.anim = idle_anim;
	}
	private void OnEnable() {
		body = GetComponent<Rigidbody2D>();
		// Non-kinematic so gravity and collisions apply again after DigMovement made the body
		// kinematic.
		body.isKinematic = false;

		GetComponent<Creature>().mover = this;
	}
	#region CreatureMovement Functions
	public bool SeekDestination { get; set; }
	public Vector3 Destination { get { return dest; } }
	/// <summary>
	/// Inert like DigMovement's: this mover only follows DirectMove input.
	/// </summary>
	public bool AtDestination { get { return true; } }
	public bool SetDestination(LocationRef loc) { return true; }
	public void Detach() {
	}
	#endregion 

	public void DirectMove(Vector2 local_to_target)
	{
		// Only stores input; it is applied in the collision callbacks and FixedUpdate.
		last_control = local_to_target;
	}

	bool IsMovingIntoWall(Collision2D collision) {
		// last_control is not normalized, so a longer control vector passes these thresholds more
		// easily, and zero input never does.
		if (collision.contacts.Length == 1) {
			// Used for collisions between a single pointed collider and wall corners.
			// Microscopic details from the type of collider on the player will make
			// contacts.Length vary.
			return Vector2.Dot(last_control, collision.contacts[0].normal) <= -.95f;
		} else {
			// Take an average of all the normals, effectively merging each object into a
			// convex hull. This is what allows movement around corners instead of getting
			// stuck.
			Vector2 normal = Vector2.zero;
			for(int n = 0; n < collision.contacts.Length; n += 1)
				normal += collision.contacts[n].normal;
			// Every contact weighs the same, whatever its size.
			normal /= collision.contacts.Length;

			// Need to be more extreme to be considered for wall-dig since floor and ceilings 
			// all have small perpendicular collisions.
			return Vector2.Dot(last_control, normal) <= -.8f;
		}
	}

	bool IsHittingCeiling(Collision2D collision)
	{
		// If we're hitting something pointing down, it's probably a ceiling.
		for(int n = 0; n < collision.contacts.Length; n += 1)
			if (collision.contacts[n].normal.y < -.9f)
				return true;
		return false;
	}

	void Hop(Collision2D collision)
	{
		// If you're not controlling and standing at the edge of something you shouldn't
		// be able to suddenly hop off and move horizontally
		bool idl_standing = last_control.y > 0f && Mathf.Approximately(last_control.x, 0f);
		hitting_ceiling = IsHittingCeiling(collision);
		if (idl_standing && hitting_ceiling)
			return;

		// If there's no last control, it's always hitting the wall.
		hitting_wall = IsMovingIntoWall(collision);

		// If you're digging and not controlling towards a hop and hitting a reasonable wall
		// you should dig for a time.
		if (last_control.y < 0f || hitting_wall) {
			// Accumulates once per collision callback while pushing down or into a wall; any other
			// callback resets it.
			dig_init_timer += Time.deltaTime;
			if (dig_init_timer > dig_init_time) {
				dig_init_timer = 0f;
				// Returns so no hop velocity is applied on the switch.
				GetComponent<StateMachine>().SetState(typeof(DigMovement));
				return;
			}
		} else {
			dig_init_timer = 0f;
		}

		if (last_control.magnitude > .1f && !hitting_ceiling) {
			Vector2 vel = body.velocity;
			// Keeps a quarter of current velocity. Only side_velocity.x is scaled by input, so
			// sideways hops always gain its full y. Control (1,0) at velocity (4,0) gives (11,10).
			vel /= 4f;

			if (Mathf.Abs(last_control.x) > 0f) {
				Vector2 at_side = side_velocity;
				at_side.x *= last_control.x;
				vel += at_side;
			}

			if (last_control.y > 0f) {
				// Hop up from zero vertical speed.
				vel.y = 0f;
				// y was zeroed first, so hop height ignores fall speed and drops any side lift.
				vel += new Vector2(0f, up_velocity);
			}

			body.velocity = vel;

			animator.looping = false;
			animator.anim = hop_anim;
			// Restarts a finished hop animation so repeated hops replay it.
			if (animator.AtEnd)
				animator.Reset();
		} else if (animator.AtEnd) {
			animator.looping = true;
			animator.anim = idle_anim;
		}
	}

	public void OnCollisionEnter2D(Collision2D collision) {
		// Get the wall norm and opposite bool, we need to know 
		// they're trying to stick agnst a wall
		if (!enabled) return;

		// Unity still sends collision messages to disabled behaviours, hence the enabled check
		// above.
		Hop(collision);
	}

	public void OnCollisionStay2D(Collision2D collision) {
		// Get the wall norm and opposite bool, we need to know 
		// they're trying to stick agnst a wall
		if (!enabled) return;

		Hop(collision);
	}

	public void OnCollisionExit2D(Collision2D collision) {
	}

	private void FixedUpdate() {
		// Air control applies every physics step, grounded or not.
		body.velocity += new Vector2(last_control.x * air_control * Time.fixedDeltaTime, 0f);
		if (!Mathf.Approximately(last_control.x, 0f))
			animator.transform.localScale = new Vector3(Mathf.Sign(last_control.x), 1f, 1f);
		ground.ClampToLevelBounds(gameObject);
	}
}
}
