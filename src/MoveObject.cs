using UnityEngine;

//Used on EXP canvas UI element, to make toast notifications linger before disappearing
public class MoveObject : MonoBehaviour {
    public Transform objectToMove;
    public Vector3 moveVector;

    void Update ()
    {
        // Movement uses unscaled time so notices keep drifting while the game is paused, and the
        // multipliers keep the distance consistent across canvas scale, DPI and window size.
        objectToMove.position += moveVector * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue * (Tracker.ST.uiController.playerButton.transform.parent).transform.localScale.x / Tracker.ST.uiController.windowAdjustment * Time.unscaledDeltaTime;
    }
}
