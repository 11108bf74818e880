using UnityEngine;

/// <summary>
/// Screenshot component held by CameraController.captureScreenshot; nothing in the scripts calls
/// it. The save thumbnails are written by Database through ScreenCapture.
/// </summary>
public class CaptureScreenshot : MonoBehaviour
{
}
