// Stand-in for the Unity engine: the 3D colliders, held as field types and read for their bounds.
namespace UnityEngine
{
    public partial class Collider : Component
    {
        // A unit cube at the object's position, scaled like the object (no physics runs in 3D).
        public Bounds bounds
        {
            get { return new Bounds(transform.position, transform.lossyScale); }
        }
    }

    public partial class MeshCollider : Collider
    {
    }
}
