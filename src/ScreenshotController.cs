using UnityEngine;
using System.IO;

public class ScreenshotController : MonoBehaviour
{
    //screenshot logic found at: https://unity3d.com/learn/tutorials/temas/cameras-and-rendering/render-from-a-camera-mirrors-cameras-and-shaders?playlist=17165

    public static ScreenshotController instance; //to make this accessible to the controller, we will make it self (it should be a singleton and only have one instances at any point in the game)

    public Camera thisCamera; //referencing the camera that we want to screenshot from (it helps us control the screenshot)
    public bool takeScrenshotNextFrame;

    /// <summary>
    /// Each Awake overwrites instance, so the last component to wake is the one that is used.
    /// </summary>
    private void Awake()
    {
        //this is a singleton
        instance = this;
    }
    /// <summary>
    /// OnPostRender is a preset unity function that gets called after the camera finishes rendering
    /// </summary>
    public void OnPostRender()
    {
        //we need to see if we actually want to do that
        if (takeScrenshotNextFrame)
        {
            takeScrenshotNextFrame = false;

            // TakeScreenshot set this target. During OnPostRender it is the active render target,
            // so ReadPixels reads from it.
            RenderTexture renderTexture = thisCamera.targetTexture;
            // The texture has the same size as the render target, so the rect below covers the
            // whole image.
            Texture2D renderResult = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
            Rect rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
            renderResult.ReadPixels(rect, 0, 0);

            byte[] byteArray = renderResult.EncodeToPNG();
            // The fixed name under Application.dataPath means each capture overwrites the last.
            File.WriteAllBytes(Application.dataPath + "/MapScreenshot.png", byteArray);
            print("Saved Map Screenshot");
            //clean up the render (we dont need it anymore since we saved it to our computer)
            RenderTexture.ReleaseTemporary(renderTexture);
            // Clearing the target makes the camera draw to the screen again.
            thisCamera.targetTexture = null;
        }
    }

    public void TakeScreenshot(int width, int height)
    {
        // A temporary target with a 16-bit depth buffer. It is captured and released on the next
        // OnPostRender of this camera.
        thisCamera.targetTexture = RenderTexture.GetTemporary(width, height, 16);
        takeScrenshotNextFrame = true;
    }
    /// <summary>
    /// We want to preserve the singluar instance so we make a function that uses the singleton version to make a static version that we can call
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    public static void TakeScreenshot_Static(int width, int height)
    {
        // instance must already be set by Awake, or this call throws.
        instance.TakeScreenshot(width, height);
    }
}
