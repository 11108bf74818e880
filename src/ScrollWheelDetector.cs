/*
 * Records the mouse wheel direction as mouseWheelTicks (1 forward, -1 back, 0 at rest) in shared
 * game variables.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollWheelDetector : MonoBehaviour {

    // Use this for initialization
    void Start(){}

    // Update is called once per frame
    void Update()
    {
        // Updates only while player control is off or the player is inactive; otherwise the last
        // value stays set.
        if(!Tracker.ST.playerController.enabled || !(Tracker.ST.player.activeSelf))
        {
            SetScrollWheelNumbers();
        }
    }

    public void SetScrollWheelNumbers()
    {
        var scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll > 0f) // forward
        {
            Tracker.ST.gameVariables.mouseWheelTicks = 1;
            return;
        }
        else if (scroll < 0f) // backwards
        {
            Tracker.ST.gameVariables.mouseWheelTicks = -1;
            return;
        }
        else if (scroll == 0)
        {
            if (Tracker.ST.gameVariables.mouseWheelTicks != 0)
            {
                Tracker.ST.gameVariables.mouseWheelTicks = 0;
                return;
            }
        }
    }
}
