// Stand-in for the Unity engine: Rigidbody2D. Nothing moves by physics; a body on an object (or a parent)
// makes its colliders report collisions and triggers.
namespace UnityEngine
{
    public partial class Rigidbody2D : Component
    {
    }
}
