/*
 * Lets a player tap a world object to fire its linked trigger when standing close enough. The
 * object sits in the scene's nearby list only while a camera renders it. A release is ignored
 * while camping, during dialogue, when clicking is disabled, or over UI unless usingProxy is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerUseController : MonoBehaviour
{ 
    public TriggerController linkedTrigger;

    public float useRange = 1.89f;

    public bool usingProxy;

    public Sprite useSprite;

    public bool isObelisk;

    /// <summary>
    /// Unity.OnBecameVisible
    /// </summary>
    public void OnBecameVisible()
    {
        SceneController.sceneController.nearbyTriggerUseController.Add(this);
    }

    /// <summary>
    /// Unity.OnBecameInvisible
    /// </summary>
    public void OnBecameInvisible()
    {
        SceneController.sceneController.nearbyTriggerUseController.Remove(this);
    }

    /// <summary>
    /// Unity.OnMouseDown
    /// </summary>
    public void OnMouseDown()
    {
        Tracker.ST.playerController.upClickDamper = 2;
    }

    /// <summary>
    /// Unity.OnMouseUp
    /// </summary>
    public void OnMouseUp()
    {
        print("Touching Obelisk");
        if (Tracker.ST.toggleLight.camping)
            return;

        if (SceneController.sceneController.dialogueOpen || SceneController.sceneController.disableAllClicking || SceneController.sceneController.disableUIClicking)
            return;

        if (!usingProxy)
        {
            if (Tracker.ST.uiController.IsPointerOverUIObject())
                return;
        }

        if (Tracker.ST.uiController.interactionJoystick.interactionJoystickInUse)
        {
            Tracker.ST.uiController.interactionJoystick.CleanseInteraction();
            Tracker.ST.uiController.interactionJoystick.CloseDisc();
        }

        // With the default useRange of 1.89, a player 1.5 units away fires the trigger, which is
        // then disabled; at 2 units nothing fires, but the damper is still set.
        if (Vector2.Distance(Tracker.ST.player.transform.position, transform.position) <= useRange)
        {
            print("Within range");
            Tracker.ST.playerController.StopPlayerMovement(false, false);
            linkedTrigger.TriggerInitiate();
            linkedTrigger.DisableTrigger();
        }

        Tracker.ST.playerController.upClickDamper = 2;
        // Cleared at the end of any release that gets past the early checks, so the proxy bypass
        // covers that one click only.
        usingProxy = false;
    }
}
