/*
 * Lets an on-screen thumbstick be dragged. MouseDown starts following the pointer, Update moves it
 * each frame, and MouseUp stops and saves the new position.
 */
using UnityEngine;

public class DragThumbstick : MonoBehaviour
{
    public bool dragging;
    public Vector3 offset;
    public bool isLeft;

    void Update()
    {
        if (dragging)
        {
            // The left stick stays still while thumbstickOpacitySlider is set.
            if (isLeft && Tracker.ST.buttonLocManager.thumbstickOpacitySlider)
            {
                return;
            }
            transform.position = Input.mousePosition;
        }
    }

    public void MouseDown()
    {
        offset = transform.position - GF.SafeScreenToWorldPoint(Tracker.ST.cameraController.thisCamera, new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f));
        dragging = true;
    }

    public void MouseUp()
    {
        dragging = false;
        Tracker.ST.buttonLocManager.SetNewThumbstickPos();
    }
}
