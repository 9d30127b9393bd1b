// Stand-in for Unity's 2-D physics messages: the contact data a collision message carries.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float separation { get; set; }
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
    }

    public class Collision2D
    {
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public Rigidbody2D rigidbody { get; set; }
        public Vector2 relativeVelocity { get; set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
        internal virtual Rect WorldRect() { var p = transform.position; return new Rect(p.x, p.y, 0, 0); }
        public Bounds bounds { get { var r = WorldRect(); return new Bounds(r.center, r.size); } }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public float gravityScale { get; set; } = 1;
        public bool isKinematic { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        /// <summary>
        /// Sets the transform at once, while Unity's MovePosition moves the body during the next
        /// physics update.
        /// </summary>
        public void MovePosition(Vector2 p) { position = p; }
        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode) { if (mass > 0) velocity += force / mass * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime); }
    }
}
