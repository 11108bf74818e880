using UnityEngine;
using UnityEngine.UI;

public class JoystickSlider : MonoBehaviour
{
    public Slider mySlider;

    void Update()
    {
        // Stick deflection under half in either direction is ignored, acting as a dead zone.
        if (Mathf.Abs(Tracker.ST.keyMapperController.gpadHorizontal) >= 0.5f)
        {
            // Only adjusts when the highlighted target's name matches this object's name.
            if (Tracker.ST.buttonHighlighter.myTarget.name == name)
            {
                // Applied every frame, so full right deflection (1.0) adds 0.01 per frame.
                mySlider.value += (Tracker.ST.keyMapperController.gpadHorizontal) * 0.01f;
            }
        }
    }
}
