using UnityEngine;
using UnityEngine.SceneManagement;

public class ResizeGUIButtons : MonoBehaviour
{
    private float originalWidth = 1920; // your original design width 
    private float originalHeight = 1280; // your original design height 
    private Vector3 scale;
    void OnGUI()
    {
        // Height alone sets the scale, and X reuses it so proportions stay uniform.
        scale.y = Screen.height / originalHeight;
        scale.x = scale.y;
        scale.z = 1;

        // Horizontal offset centres content when the width ratio differs from the height ratio.
        var ratio = Screen.width / originalWidth;
        var svMat = GUI.matrix; // save current matrix

        GUI.matrix = Matrix4x4.TRS(
            new Vector3((ratio - scale.y) / 2f * originalWidth, 0, 0), Quaternion.identity, scale);

        // substitute matrix - only scale is altered from standard
        GUI.matrix = svMat; // restore matrix
    }

    void Update()
    {
    }

}
