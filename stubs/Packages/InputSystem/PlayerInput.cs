// Stand-in for the Unity Input System package: the component that routes a device's actions to
// a scene's handlers. src/ only holds a reference to it.
namespace UnityEngine.InputSystem
{
    public partial class PlayerInput : MonoBehaviour
    {
    }
}
