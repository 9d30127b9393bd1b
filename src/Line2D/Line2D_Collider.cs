using UnityEngine;
using LANDAREL;

namespace Line2D
{
	// A purely data structure representing a collidable object in a collision world
	//	(it has no behaviors)
	public struct Collider
	{
		public enum ColliderType
		{
			LINE=0,
			BOX,
			NUM_TYPES,
		}
		
		public int handle;  // opaque key returned from Line2D.ColliderWorld.GetHandle()

		/// <summary>
		/// For BOX, v1 is the min corner and v2 the max corner; the gizmo draws centre (v1+v2)/2
		/// and size v2-v1.
		/// </summary>
		public Vector2 v1;   // LINE muse be sorted s.t. v1 < v2
		public Vector2 v2;   
		public ColliderType ctype;
		public int     collision_mask;
		
		// FallingBody that this collider is attached to
		public Object user_data;
		public GameObject go_owner;

		public void OnDrawGizmosSelected(Color col)
		{
			Gizmos.color = col;
			if (ctype == ColliderType.BOX) {
				Gizmos.DrawWireCube((v1+v2)/2f, (v2-v1));
			}
			else if (ctype == ColliderType.LINE)
			{
				Gizmos.DrawLine(v1,v2);
			}
		}
	}
}
