// Stand-in for the Unity engine: GUI (immediate-mode GUI), as far as OnGUI code uses it.
namespace UnityEngine
{
    public partial class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
    }
}
