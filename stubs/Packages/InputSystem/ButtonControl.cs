// Stand-in for the Unity Input System package: a button control.
namespace UnityEngine.InputSystem.Controls
{
    public partial class ButtonControl : InputControl
    {
        /// <summary>
        /// Whether the button went up this frame. The setter is stand-in only: no device presses
        /// anything by itself.
        /// </summary>
        public bool wasReleasedThisFrame { get; set; }
    }
}
