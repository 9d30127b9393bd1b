/*
 * Lets a player drive a box collider through the SoilGrid collision world for hand testing. Start
 * points the tracking camera at this object, turns off the sidebar and registers a BOX collider
 * under a col_world handle. Each physics step, FixedUpdate slide-moves that handle by the movement
 * axes, and C fires a debris burst.
 */
using UnityEngine;
using Line2D;

namespace LANDAREL {
	public class ManualBoxTester : MonoBehaviour {
		public Vector2 size = new Vector2(0.4f, 0.4f);
		public float speed = 2.0f;
		public PhysicsConstants.CollisionMask mask;
		public PhysicsConstants.CollisionMask listen_mask;
		public GameObject asplode_prefab;
		private int handle;
		void Start() {
			// Focus on this gameobject
			var sm = Camera.main.GetComponent<StateMachine>();
			var tcam = sm.GetState(typeof(TrackingCamera)) as TrackingCamera;
			tcam.focus = this.gameObject;
			sm.SetState(tcam);

			// Turn off the left/right panning and clicking
			GameObject.FindObjectOfType<DetailsSidebar>().enabled = false;

			var col_world = SoilGrid.Instance.col_world;
			// FixedUpdate passes this handle to SlideMove and Get, so those calls depend on Start
			// having run.
			handle = col_world.GetHandle();
			Line2D.Collider c = new Line2D.Collider {
				handle = this.handle,
				collision_mask = (int)mask,
				ctype = Line2D.Collider.ColliderType.BOX,
				v1 = Util.ToVec2(transform.position) + (-size/2),
				v2 = Util.ToVec2(transform.position) + size/2,
				go_owner = this.gameObject,
				user_data = this
			};
			SoilGrid.Instance.col_world.Add(c);
		}
		void DrawContact(Line2D.Collider col, Color cc) {
		}
		void FixedUpdate() {
			var col_world = SoilGrid.Instance.col_world;
			Vector2 move_dir = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
			if(move_dir.magnitude > 0) {
				Line2D.Collider? _hit, _miss;
				Vector2 ppos;
				col_world.SlideMove(handle, move_dir * speed * Time.fixedDeltaTime, (int)listen_mask, out ppos, out _hit, out _miss);
				// Dividing ppos by the step time turns it into the velocity handed to the
				// Rigidbody2D.
				GetComponent<Rigidbody2D>().velocity = ppos / Time.fixedDeltaTime;
				if(_hit.HasValue) {
					DrawContact(_hit.Value, Color.cyan);
				}
				if(_miss.HasValue) {
					DrawContact(_miss.Value, Color.cyan);
				}
			} else {
				GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			}
			DrawContact(col_world.Get(handle), Color.grey);

			if(Input.GetKeyDown(KeyCode.C)) {
				Asplode();
			}
		}
		System.Action<int, GameObject> empty_fn = (nth, obj) => { return; };
		void Asplode() {
			// Twenty pieces share a quarter turn centered on PI/2, PI/40 apart, from -9.5 to +9.5
			// steps, at base speed 5, starting 0.1 of their velocity out.
			SoilGrid.Instance.falling_bodies.Clonesplosion(transform.position, asplode_prefab, "junk", 20, empty_fn, Mathf.PI/2, Mathf.PI/2, 5.0f, 0.1f);
		}
	}
}
