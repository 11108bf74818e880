// Stand-in for the Unity engine: Collision2D and ContactPoint2D, passed to OnCollision*2D.
namespace UnityEngine
{
    public partial class Collision2D
    {
        // The other object's collider, and the receiver's own.
        public Collider2D collider { get; internal set; }

        public Collider2D otherCollider { get; internal set; }

        public GameObject gameObject
        {
            get { return collider != null ? collider.gameObject : null; }
        }

        public ContactPoint2D[] contacts { get; internal set; }
    }

    public partial struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }

        // Points from the other collider towards the receiver's.
        public Vector2 normal { get; internal set; }
    }
}
