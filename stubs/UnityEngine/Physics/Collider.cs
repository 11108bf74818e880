// Stand-in for the Unity engine: the 3D Collider, held only as a field type by the game.
namespace UnityEngine
{
    public partial class Collider : Component
    {
    }
}
