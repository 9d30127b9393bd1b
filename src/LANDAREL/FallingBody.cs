/*
 * Moves kinematic boxes through a shared Line2D collider world. Init registers the box collider
 * and the body with the scene's falling-body world. Each Move adds gravity and quadratic drag,
 * lets the collider world slide the box, and gives the resulting displacement to the Rigidbody2D
 * as a velocity. Hits damp or reflect velocity and send ContactStart once per newly touched
 * collider, and this component answers that message with a hit sound scaled by relative speed.
 * Init must run before Move or SetMask.
 */
using System.Collections.Generic;
using UnityEngine;
using LANDAREL;
using DarkTonic.MasterAudio;

namespace LANDAREL {
	public struct Contact {
		public Line2D.Collider self_col;
		public Line2D.Collider other_col;
		public Vector2 normal;
		public Vector2 before_velocity;
		public Vector2 self_pos { get { return (self_col.v1+self_col.v2)*0.5f; } }
	}
	
	[RequireComponent(typeof(Rigidbody2D))]
	public class FallingBody : MonoBehaviour, ContactListener
	{
		new public Vector2 velocity;

		[UnityEngine.Serialization.FormerlySerializedAs("mask")]
		public PhysicsConstants.CollisionMask self_mask;
		public PhysicsConstants.CollisionMask listen_mask;
		public Vector2 dims;
		public bool is_trigger;
		public string hit_sound;

		int col_handle;
		/// <summary>
		/// Physics frame of the last hit-sound check, so at most one sound plays per physics frame.
		/// </summary>
		int hit_trigger_frame = 0;
		FallingBodyWorld world;
		Line2D.ColliderWorld col_world;
		
		public Line2D.Collider? last_x_contact;
		public Line2D.Collider? last_y_contact;
		
		public PhysicsMaterial2D physics_mat;
		public float bounciness 
		{ 
			get {  return physics_mat == null ? 0 : physics_mat.bounciness; } 
		}
		public float friction
		{
			get { return physics_mat == null ? 0.8f : physics_mat.friction; }
		}

		[HideInInspector]
		public Rigidbody2D rbody;
		
		const float max_rel_vel_for_volume = 5.0f;

		void Awake() 
		{
		}
		
		// Start is called once, right before Update() for the first time
		void Start () {
			// Skipped when Init was already called, since a second Init would scale dims again and
			// add another collider.
			if (col_world == null) { Init(); }
		}
		
		public void Init() 
		{
			rbody = GetComponent<Rigidbody2D>();
			rbody.isKinematic = true;
			col_world = SoilGrid.Instance.col_world;

			dims.x *= transform.lossyScale.x;
			dims.y *= transform.lossyScale.y;
			var half = dims/2f;
			var ulc = (Vector2)transform.position;
			col_handle = col_world.GetHandle();
			// The position is the box's bottom center: at unit scale, position (2,1) with dims
			// (1,2) gives corners (1.5,1) and (2.5,3).
			col_world.Add(new Line2D.Collider {
				handle = col_handle,
				v1 = new Vector2(ulc.x - half.x, ulc.y),
				v2 = new Vector2(ulc.x + half.x, ulc.y + dims.y),
				ctype = Line2D.Collider.ColliderType.BOX,
				collision_mask = (int)self_mask,
				user_data = this,
				go_owner = gameObject,
			});
		    
			world = SoilGrid.Instance.falling_bodies;
			world.Register(this);
		}

		public bool IsSupported
		{
			get {
				if (!last_y_contact.HasValue) return false;
				var col_obj = last_y_contact.Value.user_data as FallingBody;
				// A y contact that is not a FallingBody, such as a grid cell, counts as solid
				// support.
				if ((object)col_obj == null) return true;
				if (!col_obj) return false; // don't use a null object as support evidence
				var other = col_obj.BoxCollider;
				var me = BoxCollider;
				// Otherwise support needs the other body's top below this body's bottom, and that
				// body must be supported in turn.
				return other.v2.y < me.v1.y && col_obj.IsSupported;
			}
		}

		private Line2D.Collider BoxCollider { get { return col_world.Get(col_handle); } }
		public Vector3 Center { get {
				return transform.position + new Vector3(0, dims.y / 2f);
			} 
		}
	
		public void Teleport(Vector2 pos) {
			if (col_world != null) { // set in Init, so we only know if it's initialized.
				var col = col_world.Get(col_handle);
				
				var half = dims/2f;
				col.v1 = new Vector2(pos.x - half.x, pos.y);
				col.v2 = new Vector2(pos.x + half.x, pos.y + dims.y);
				col_world.Modify(col);
				
				rbody.position = pos;
			} else {
				transform.position = pos;
			}
		}
		
		void OnDestroy()
		{ 
			if (col_world != null) {
				col_world.Remove(col_handle);
				world.Deregister(this);
				col_world = null;
				world = null;
			}
		}

		public void SetMask(PhysicsConstants.CollisionMask val)
		{
			self_mask = val;
			// Collider is a struct, so the changed copy has to go back through Modify.
			var col = col_world.Get(col_handle);
			col.collision_mask = (int)self_mask;
			col_world.Modify(col);
		}
		
		void SendContacts(Line2D.Collider self_col, Line2D.Collider? other, Vector2 old_vel, Vector2 normal, ref Line2D.Collider? existing_contact)
		{
			if (other == null) {
				existing_contact = null;
			} else {
				var contact = new Contact() {
					self_col = self_col, other_col = other.Value,
					before_velocity = old_vel, normal = normal,
				};
				// Only a change of contacting handle sends ContactStart, and a null on the axis
				// resets it, so the same collider counts as new again later.
				if (existing_contact == null || existing_contact.Value.handle != other.Value.handle) {
					// only send message for NEW contacts
					SendMessage("ContactStart", contact, SendMessageOptions.DontRequireReceiver);
					existing_contact = other;
				}
			}
		}
		
		Vector2 DragForce {
			get {
				// This is used as an acceleration with no mass: drag times speed squared, pointing
				// against the velocity.
				return -rbody.drag * velocity * velocity.magnitude; // quadratic
			}
		}

		Vector2 NetAcceleration {
			get {
				return PhysicsConstants.gravity * rbody.gravityScale + DragForce;
			}
		}

		public void Move(float delta_t) 
		{
			if (!enabled) return;
			//apply gravity, do physics

			var v1 = velocity + 0.5f * NetAcceleration * delta_t;
			var desired_move = v1 * delta_t;

			Vector2 moved;
			Line2D.Collider? col_x, col_y;
			col_world.SlideMove(col_handle, desired_move, (int)listen_mask, out moved, out col_x, out col_y);
			var actually_used = col_world.Get(col_handle);
			var old_v = velocity;
			velocity = v1; // start from our ideal velocity
			ApplyMove(moved);

			// after applying the move, reduce velocity for collision; since it's a full step, we know that
			// the contact was at the END of the interval, so don't bother playing games with it 
			if (col_x != null && !is_trigger) { 
				// With bounciness 0.5, velocity.x 4 becomes -2; with no physics material it
				// becomes 0.
				velocity.x *= -bounciness;
			} 
			// IsSupported still sees the previous Move's y contact, because SendContacts updates
			// it only below.
			if (col_y != null && IsSupported && !is_trigger) { 
				velocity.y *= -bounciness;
				velocity.x = velocity.x * friction;
			}

			// The normal opposes the pre-move motion: moving right gives a left normal.
			SendContacts(actually_used, col_x, old_v, old_v.x > 0? Vector2.left : Vector2.right, ref last_x_contact);
			SendContacts(actually_used, col_y, old_v, old_v.y > 0? Vector2.down : Vector2.up, ref last_y_contact);
		}

		void ApplyMove(Vector2 delta)
		{
			// Spreads the displacement over one fixed step so the kinematic body travels it by the
			// next physics update.
			rbody.velocity = delta / Time.fixedDeltaTime;
		}

		public void ContactStart(Contact contact) 
		{
			var frame = InGame.Instance.PhysicsFrameCount;
			if (frame != hit_trigger_frame && !string.IsNullOrEmpty(hit_sound)) 
			{
				Vector2 other_vel = Vector2.zero;
				var other_fb = contact.other_col.user_data as FallingBody;
				if (other_fb != null) {
					other_vel = other_fb.velocity;
				}
				var rel_vel = velocity - other_vel;

				// A relative speed of 2.5 gives volume 0.5, and speeds at or below 0.25 play
				// nothing.
				var norm_vol = Mathf.Clamp01(rel_vel.magnitude / max_rel_vel_for_volume);
				if (norm_vol > 0.05f) {
					MasterAudio.PlaySound3DAtTransformAndForget(hit_sound, transform, norm_vol);
				}
				hit_trigger_frame = frame;
			}
		}
		
		void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireCube(transform.position + new Vector3(0,dims.y/2,0), dims);
		}
	}
}
