// Stand-in for the Unity engine: ScreenCapture. Nothing is rendered, so no picture is written.
namespace UnityEngine
{
    public static partial class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
        }
    }
}
