/*
 * Turns arrow keys, mapped keys, both gamepad sticks and the D-pad into one direction per frame,
 * and activates the UI object this component sits on when that direction is one of its enabled
 * dLeft/dRight/dUp/dDown flags. Update builds hAxis and yAxis, then calls ExecuteThisObject, which
 * submits a Button or Toggle or sends a pointer-down. For a pointer-down, the next Update sends
 * the matching pointer-up through the prepareForUpClick flag. The usedWASD latch makes a held key
 * count once until every direction key is released.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class DPadController : MonoBehaviour
{
    /// <summary>
    /// Directions that may trigger this object; each defaults to false, so nothing fires until one
    /// is set.
    /// </summary>
    public bool dRight;
    public bool dLeft;
    public bool dUp;
    public bool dDown;
    /// <summary>
    /// Gates only the right-stick vertical reading; keys and the left stick are unaffected.
    /// </summary>
    public bool allowY = true;

    /// <summary>
    /// Direction for this frame, always -1, 0 or 1; reset to zero on every Update that gets past
    /// the two early returns.
    /// </summary>
    public float hAxis;
    public float yAxis;
    /// <summary>
    /// Latch: while true no key direction is read, so holding a key triggers at most once until all
    /// eight direction keys are up.
    /// </summary>
    public bool usedWASD;
    public bool allowRJoy;
    public bool allowX;

    /// <summary>
    /// Ignores only the D-pad axes; keys and sticks still produce hAxis and yAxis.
    /// </summary>
    public bool doNotAllowDPAD;

    public bool allowJoystick;
    /// <summary>
    /// Set on the pointer-down path of ExecuteThisObject; the next Update sends the pointer-up and
    /// clears it.
    /// </summary>
    public bool prepareForUpClick;

    public bool notIfSelected;

    /// <summary>
    /// Checked with activeSelf, whereas blockedBySelected needs activeInHierarchy and also being
    /// the highlighter's current target.
    /// </summary>
    public List<GameObject> blockedByActive = new List<GameObject>();
    public List<GameObject> blockedBySelected = new List<GameObject>();

    // Update is called once per frame
    void Update()
    {
        // Returning here skips the whole frame, including the pending pointer-up and the usedWASD
        // release check.
        for (int i = 0; i < blockedBySelected.Count; i++)
        {
            if (blockedBySelected[i].activeInHierarchy && Tracker.ST.buttonHighlighter.myTarget == blockedBySelected[i])
            {
                return;
            }
        }

        // Stick navigation in progress on the UI joystick suppresses all input for this frame.
        if (!Tracker.ST.uiJoystickController.atRestLastFrame)
        {
            return;
        }

        hAxis = 0;
        yAxis = 0;
        // One key direction is taken, in the order left, up, down, right; opposing keys cancel
        // each other, so holding left and right falls through to the up and down checks.
        if (!usedWASD)
        { 
            //If using WASD BLOCK DPAD
            if ((Input.GetKey(Tracker.ST.keyMapperController.leftKey) || Input.GetKey("left")) && !(Input.GetKey(Tracker.ST.keyMapperController.rightKey) || Input.GetKey("right")))
            { 
                usedWASD = true;
                hAxis = -1;
            }
            else if ((Input.GetKey(Tracker.ST.keyMapperController.upKey) || Input.GetKey("up")) && !(Input.GetKey(Tracker.ST.keyMapperController.downKey) || Input.GetKey("down")))
            { 
                usedWASD = true;
                yAxis = 1;
            }
            else if ((Input.GetKey(Tracker.ST.keyMapperController.downKey) || Input.GetKey("down")) && !(Input.GetKey(Tracker.ST.keyMapperController.upKey) || Input.GetKey("up")))
            { 
                usedWASD = true;
                yAxis = -1;
            }
            else if ((Input.GetKey(Tracker.ST.keyMapperController.rightKey) || Input.GetKey("right")) && !(Input.GetKey(Tracker.ST.keyMapperController.leftKey) || Input.GetKey("left")))
            {
                usedWASD = true;
                hAxis = 1;
            }
        }

        //See if Joystick
        if (allowJoystick)
        {
            // Left stick vertical overrides any key yAxis at the 0.5 threshold, e.g. -0.7 gives
            // yAxis -1.
            if (Tracker.ST.keyMapperController.gpadVertical <= -0.5f)
            {
                yAxis = -1;
            }
            else if (Tracker.ST.keyMapperController.gpadVertical >= 0.5f)
            {
                yAxis = 1;
            }
        }

        if (allowRJoy)
        {
            if (allowY)
            {
                // Right stick is inverted on both axes: vertical -0.7 gives yAxis 1 and horizontal
                // -0.7 gives hAxis 1.
                if (Tracker.ST.keyMapperController.gpadRJoyVertical <= -0.5f)
                {
                    yAxis = 1;
                }
                else if (Tracker.ST.keyMapperController.gpadRJoyVertical >= 0.5f)
                {
                    yAxis = -1;
                }
            }
        

            if (allowX)
            {
                if (Tracker.ST.keyMapperController.gpadRJoyHorizontal <= -0.5f)
                {
                    hAxis = 1;
                }
                else if (Tracker.ST.keyMapperController.gpadRJoyHorizontal >= 0.5f)
                {
                    hAxis = -1;
                }
            }

        }

        // Completes a pointer click begun last frame; running before the direction checks keeps
        // press and release one frame apart.
        if (prepareForUpClick)
        {
            prepareForUpClick = true;
            PointerEventData click = new PointerEventData(EventSystem.current);
            EventTrigger eventTrigger = GetComponent<EventTrigger>();
            click.position = this.gameObject.transform.position;
            click.button = PointerEventData.InputButton.Left;
            ExecuteEvents.Execute(this.gameObject, click, ExecuteEvents.pointerUpHandler);
            prepareForUpClick = false;
        }

        //Check for inputs
        if (((Tracker.ST.keyMapperController.gpadDPadHorizontal < -0.5f && !doNotAllowDPAD)  || hAxis == -1) && dLeft)
        {
            for (int i = 0; i < blockedByActive.Count; i++)
            {
                if (blockedByActive[i].activeSelf)
                {
                    return;
                }
            }
            ExecuteThisObject();
        }
        else if (((Tracker.ST.keyMapperController.gpadDPadHorizontal > 0.5f && !doNotAllowDPAD ) || hAxis == 1) && dRight)
        {
            for (int i = 0; i < blockedByActive.Count; i++)
            {
                if (blockedByActive[i].activeSelf)
                {
                    return;
                }
            }
            ExecuteThisObject();
        }
        else if (((Tracker.ST.keyMapperController.gpadDPadVertical > 0.5f && !doNotAllowDPAD) || yAxis == 1) && dUp)
        {
            for (int i = 0; i < blockedByActive.Count; i++)
            {
                if (blockedByActive[i].activeSelf)
                {
                    return;
                }
            }
            ExecuteThisObject();
        }
        else if (((Tracker.ST.keyMapperController.gpadDPadVertical < -0.5f && !doNotAllowDPAD) || yAxis == -1) && dDown)
        {
            for (int i = 0; i < blockedByActive.Count; i++)
            {
                if (blockedByActive[i].activeSelf)
                {
                    return;
                }
            }
            ExecuteThisObject();
        }

        //See if all dpad inputs are up
        if (!Input.GetKey(Tracker.ST.keyMapperController.leftKey) && !
            Input.GetKey(Tracker.ST.keyMapperController.upKey) && !
            Input.GetKey(Tracker.ST.keyMapperController.downKey) && !
            Input.GetKey(Tracker.ST.keyMapperController.rightKey) && !
            Input.GetKey("left") && !
            Input.GetKey("up") && !
            Input.GetKey("down") && !
            Input.GetKey("right"))
        {
            usedWASD = false;
        }
    }

    /// <summary>
    /// Chooses one activation: a Button counts only if enabled with at least one persistent onClick
    /// listener, so listeners added at runtime are not counted. Otherwise a Toggle is submitted.
    /// Failing both, a pointer-down is sent and its pointer-up follows on the next Update. The
    /// highlighter is then resized around its current target.
    /// </summary>
    public void ExecuteThisObject()
    {
        Button myButton = GetComponent<Button>();
        Toggle myToggle = GetComponent<Toggle>();

        if (myButton && myButton.enabled && myButton.onClick.GetPersistentEventCount() > 0)
        {
            print("Button");
            ExecuteEvents.Execute(myButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
        else if (myToggle)
        {
            print("Toggle");
            ExecuteEvents.Execute(myToggle.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
        else            
        {
            print("Event");
            prepareForUpClick = true;
            PointerEventData click = new PointerEventData(EventSystem.current);
            EventTrigger eventTrigger = GetComponent<EventTrigger>();
            click.position = this.gameObject.transform.position;
            ExecuteEvents.Execute(this.gameObject, click, ExecuteEvents.pointerDownHandler);
        }

        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }
}
