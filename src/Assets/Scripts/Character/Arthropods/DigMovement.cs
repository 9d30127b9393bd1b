using UnityEngine;

namespace LANDAREL {
[AddComponentMenu("LandaRel/Character/Dig Movement")]
public class DigMovement : MonoBehaviour, CreatureMovement {
	float dig_stun_remaining;
	public int dig_cells_remaining;

	private SpriteFlipbookAnimator animator;
	public SpriteFlipbook dig_anim;

	private SoilGrid ground;
	private Vector3 dest;

	public float max_speed = 2f;
	public int tunnel_width_cells = 3;
	public float dig_cell_time = 0.1f;
	public int dig_cells_max = 60;

	private void Start() {
		ground = SoilGrid.Instance;
		dest = transform.position;
	}

	public void Init(Creature owner) {
		animator = owner.animator;
	}
	#region CreatureMovement Functions
	public bool SeekDestination { get; set; }
	public Vector3 Destination { get { return dest; } }
	public bool AtDestination { get { return true; } }
	public bool SetDestination(LocationRef loc) { return true; }
	public void Detach() {
	}
	#endregion

	private void OnEnable() {
		GetComponent<Creature>().mover = this;
		Rigidbody2D rbody = GetComponent<Rigidbody2D>();
		// Kinematic so physics does not fight the positions DigTo writes directly.
		rbody.isKinematic = true;
		rbody.velocity = Vector2.zero;

		GetComponent<Creature>().animator.looping = true;
		GetComponent<Creature>().animator.anim = dig_anim;
	}

	bool TryDigRect(GridRect rect) {
		bool only_recoverables = true;
		for (int y = rect.min.y; y < rect.max.y; y += 1) {
		for (int x = rect.min.x; x < rect.max.x; x += 1) {
			GridCoord cell = new GridCoord(x, y);
			// Cells outside the grid are skipped, so they count as already clear.
			if (!ground.grid.Contains(cell))
				continue;

			if (ground.IsDiggable(cell)) {
				// Each diggable cell adds stun time and uses up one cell of budget. A 3-cell span
				// with dig_cell_time 0.1 costs 0.3 s and 3 cells.
				dig_stun_remaining += dig_cell_time;
				dig_cells_remaining -= 1;
			}

			// Every in-grid cell is damaged, diggable or not.
			ground.Damage(cell);

			if (!ground.IsEmpty(cell, false))
				only_recoverables = false;
		}}

		// The span is only passable once nothing solid remains in it.
		return only_recoverables;
	}

	bool HasSupport(GridRect rect) {
		// A path has support if there is a cell under one of these.
		for (int y = rect.min.y; y < rect.max.y; y += 1) {
		for (int x = rect.min.x; x < rect.max.x; x += 1) {
			GridCoord cell = new GridCoord(x, y);
			if (!ground.grid.Contains(cell))
				continue;

			if (!ground.IsEmpty(cell, false))
				return true;
		}}

		return false;
	}

	bool DigSpan(Vector2 center, int dim) {
		// Dig out a path that spans a dimension.
		GridCoord center_cell = ground.grid.WorldToGridCoord(ground.transform, center);
		// A centre outside the grid is treated as passable.
		if (!ground.grid.Contains(center_cell))
			return true;

		// The span runs across the direction of travel. Half-width uses integer division, so
		// widths 4 and 5 both give 2.
		GridCoord d = dim == 1 ? new GridCoord(tunnel_width_cells / 2, 0) : new GridCoord(0, tunnel_width_cells / 2);
		GridRect rect = new GridRect(center_cell - d, center_cell + d).Inclusive();
		return TryDigRect(rect);
	}

	// axis is 0 (X axis) or 1 (Y axis)
	Vector3 DigAlongAxis(Vector2 from, Vector2 delta, int axis) {
		int other_axis = axis == 0 ? 1 : 0;
		// Vector2 is a copy here, so zeroing the other axis does not affect the caller.
		delta[other_axis] = 0f;

		Vector2 start = from, end = from + delta;
		float tile_len = ground.transform.lossyScale[axis];
		float sgn = Mathf.Sign(delta[axis]);
		float len = Mathf.Abs(delta[axis]);
		bool succesful;
		// Digs one tile per step and stops at the first blocked span. With len 0.25 and tile_len
		// 0.1 it checks offsets 0, 0.1 and 0.2, then end below.
		for (float walked = 0f; walked < len; walked += tile_len) {
			succesful = DigSpan(from, axis);
			if (!succesful)
				return from;

			// Set position so the next checked point is the center of the next tile
			from[axis] += tile_len * sgn;
		}

		succesful = DigSpan(end, axis);
		// If the end is blocked, the whole move is discarded and start is returned, not the last
		// cleared tile.
		if (!succesful)
			return start;
		return end;
	}

	// to_target is an unnormalized, unscaled vector
	// Only move an amount proportional to the speed and time elapsed
	// Returns the movement made
	Vector2 DigTo(Vector2 local_to_target) {
		// Each step is capped at max_speed times the step time. DirectMove passes a unit vector,
		// so the cap usually applies.
		float mag = Mathf.Min(Time.fixedDeltaTime * max_speed, local_to_target.magnitude);
		Vector3 vel = local_to_target.normalized * mag;
		// Mathf.Sign returns 1 for zero, so purely vertical digging faces right.
		animator.transform.localScale = new Vector3(Mathf.Sign(local_to_target.x), 1f, 1f);

		// X is resolved first, and the Y pass starts from the position the X pass set.
		for (int axis = 0; axis <= 1; axis += 1) {
			// Get displacement to our corners in a direction parallel to the axis
			float crnr_displ = transform.lossyScale[axis] / 2f;
			Vector3 crnr = local_to_target.normalized * crnr_displ;

			if (Mathf.Abs(vel[axis]) > 0f) {
				Vector2 crnr_start = transform.position + crnr;

				// Clear the position we're coming from
				DigAlongAxis(crnr_start, -1.5f * vel, axis);
				// Reposition, piercing any holes in front of us
				transform.position = DigAlongAxis(crnr_start, vel, axis) - crnr;
			}
		}

		return vel;
	}

	// Check for a lack of ground beneath this level bound.
	bool ShouldFall() {
		// Fall if there is no support.
		float cell_height = ground.transform.lossyScale[1];
		// Points at the centre of the cell just below the feet. Height 1 and cell height 0.5 put
		// it 0.75 below centre.
		Vector3 foot_displ = new Vector3(0f, (-transform.lossyScale[1] - cell_height) / 2f);
		Vector3 foot = transform.position + foot_displ;

		GridCoord foot_cell = ground.grid.WorldToGridCoord(ground.transform, foot);

		// Feet outside the grid always count as unsupported.
		if (!ground.grid.Contains(foot_cell))
			return true;

		GridCoord d = new GridCoord(tunnel_width_cells / 2, 0);
		GridRect range = new GridRect(foot_cell - d, foot_cell + d).Inclusive();

		return !HasSupport(range);
	}

	// Move towards a target, digging along the way
	// to_target is a displacement from my feet to target
	public void DirectMove(Vector2 local_to_target)
	{
		// Check if we're digging, then dig.
		if (dig_stun_remaining > 0f) {
			// While stunned nothing else happens this call. Leftover negative time is dropped, not
			// carried over.
			dig_stun_remaining -= Time.deltaTime;
			if (dig_stun_remaining < 0f)
				dig_stun_remaining = 0f;
			return;
		}

		// Budget exhaustion and falling both return to the default state; both can fire in one
		// call.
		if (dig_cells_remaining <= 0) {
			dig_cells_remaining = 0;
			GetComponent<StateMachine>().SetDefaultState();
		} else {
			DigTo(local_to_target.normalized);
		}

		if (ShouldFall())
			GetComponent<StateMachine>().SetDefaultState();

		ground.ClampToLevelBounds(gameObject);
	}
}
}
