// Stand-in for the Unity Input System package: a control of a device (a button, a stick...).
namespace UnityEngine.InputSystem
{
    public partial class InputControl
    {
    }
}
