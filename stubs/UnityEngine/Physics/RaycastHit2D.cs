// Stand-in for the Unity engine: the result of a Physics2D cast; false when nothing was hit.
namespace UnityEngine
{
    public partial struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }

        public Vector2 point { get; internal set; }

        public Vector2 normal { get; internal set; }

        public float distance { get; internal set; }

        public float fraction { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public Rigidbody2D rigidbody
        {
            get { return collider != null ? collider.body : null; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }
}
