/*
 * Widens a secondary camera only for culling. Before culling, its orthographic size is the main
 * camera's size times the scene's cameraExpansion, and before rendering it goes back to the main
 * size. Both steps are skipped while the pixel-perfect camera is enabled, and the matrices are
 * reset after each change.
 */
using UnityEngine;

public class ExpandCameraField : MonoBehaviour
{

    //This expands the field of a camera, for blurring backgrounds
    public Camera thisCamera;
    public UnityEngine.U2D.PixelPerfectCamera thisPixelCamera;

    private void OnPreCull()
    {
        if (!thisPixelCamera.enabled)
        {
            thisCamera.orthographicSize = Tracker.ST.cameraController.thisCamera.orthographicSize * SceneController.sceneController.cameraExpansion;
        }
        
        thisCamera.ResetWorldToCameraMatrix();
        thisCamera.ResetProjectionMatrix();
    }

    private void OnPreRender()
    {
        if (!thisPixelCamera.enabled)
        {
            thisCamera.orthographicSize = Tracker.ST.cameraController.thisCamera.orthographicSize;
        }
        
        thisCamera.ResetWorldToCameraMatrix();
        thisCamera.ResetProjectionMatrix();
    }
}
