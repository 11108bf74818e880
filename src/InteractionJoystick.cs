/*
 * Runs a radial picker for nearby things the player can use. It collects usable objects into
 * parallel lists, places one proxy icon per object on an arc around the joystick handle, and lets
 * mouse, keyboard or gamepad move a selection and activate it. Opening the disc
 * (SimulatePointerDown) sets Time.timeScale to 0 and starts coroutines that grow the disc and its
 * nodes on unscaled time. Closing it (SimulatePointerUp, CloseDisc) restores the saved time scale,
 * then shrinks and destroys the nodes. Update drives it each frame: trigger holds, quick presses
 * that pick the nearest object in the stick's direction, and stick flicks that step selectedIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Builds on Joystick and uses its inputVector and handle; both are put back to zero whenever the
/// disc closes or the joystick is reset.
/// </summary>
public class InteractionJoystick : Joystick
{
    /// <summary>
    /// Its position is where every distance check in GatherInteractions is measured from. Update
    /// measures from Tracker.ST.player instead.
    /// </summary>
    public PlayerController playerController;
    /// <summary>
    /// Holds the time scale captured just before SimulatePointerDown sets it to 0. CloseDisc writes
    /// it back.
    /// </summary>
    public float currentTimeScale;
    public Image buttonDiscImage;

    /// <summary>
    /// Holds the most recent ExpandButton coroutine. Each new one stops the previous one, so two
    /// never change buttonDisc's scale at the same time.
    /// </summary>
    public IEnumerator scaleButton;
    public IEnumerator scaleProxyNodeX;

    /// <summary>
    /// Counts the ScaleProxyNode coroutines that have started but not finished. SimulatePointerDown
    /// sets it to zero because coroutines stopped with StopCoroutine never reach their final
    /// decrement.
    /// </summary>
    public int nodeCount;
    public RectTransform buttonDisc;
    private Vector2 direction;
    public GameObject currentObject;
    private Vector2 joystickPosition = Vector2.zero;
    public int numberOfInteractions;
    /// <summary>
    /// Sets the reach for traps, where the telekinesis range is added, and for entities, where it
    /// is not.
    /// </summary>
    public float rangeToReach = 1.65f;
    /// <summary>
    /// Keeps a handle to every ScaleProxyNode coroutine for the current nodes, so they can be
    /// stopped before the nodes are rebuilt or collapsed.
    /// </summary>
    public List<IEnumerator> scaleProxyNodeList = new List<IEnumerator>();
    /// <summary>
    /// interactives, interactivesType and interactionAngles are filled together, so entry i of each
    /// describes the same object; PrimaryCircle names proxy i after that index.
    /// </summary>
    public List<GameObject> interactives = new List<GameObject>();
    public List<GameObject> characterMenus = new List<GameObject>();
    public List<GameObject> doorMenus = new List<GameObject>();
    public List<GameObject> tempCharacterMenus = new List<GameObject>();
    public List<float> interactionAngles;
    public List<string> interactivesType = new List<string>();
    public GameObject proxyTest;
    public GameObject newProxy;
    /// <summary>
    /// testFloat2 divides the full turn, so 4 spreads the nodes over a quarter circle. testFloat4
    /// adds that many units of radius per interaction.
    /// </summary>
    public float testFloat2 = 4.0f;
    public float testFloat3 = 4.0f;
    public float testFloat4 = 33f;
    public float tVar;
    public Transform proxyHolder;
    public GameObject spawnLocObj;
    public Image proxyImage;
    public InteractionProxy interactionProxy;
    public bool destinationVisible = true;
    public GameObject selectionHighlighter, selectionHighlighter2;
    public RectTransform selectionHighlighterRect, selectionHighlighterRect2;
    /// <summary>
    /// Angle offset in radians that PrimaryCircle adds to every node.
    /// </summary>
    public float testFloat;
    public EntityController placeHolderEntity;
    public DoorController placeHolderEntrance;
    public GameObject outOfRangeMarker;
    public Transform rangeMarkerHolder;
    public bool interactionJoystickInUse;

    /// <summary>
    /// The value 99 means no node is expanded. Otherwise it is the sibling index of the node
    /// expanded last, which gets collapsed when the selection moves.
    /// </summary>
    public int lastSelectIndex = 99;
    /// <summary>
    /// True from the moment a trigger, skip-key or retried mouse hold opens the disc until Update
    /// sees all three released.
    /// </summary>
    public bool usingController;

    public int selectedIndex;
    /// <summary>
    /// Set at the end of each Update when both sticks are inside the 0.1 dead zone, so holding a
    /// stick steps the selection only once per flick.
    /// </summary>
    public bool atRestLastFrame;
    public float lastAngle;
    /// <summary>
    /// At the end of each stick update this holds the raw left-stick vector, not a world point. The
    /// quick-press search uses it as the aiming direction.
    /// </summary>
    public Vector3 farPoint;

    public float mouseTimer = 0.0f;
    /// <summary>
    /// Layer mask used by the exit raycasts in GatherInteractions.
    /// </summary>
    private int exitMask;

    /// <summary>
    /// Set when a press found nothing in reach. While the left mouse button stays down it lets
    /// Update try again on later frames. It is cleared once a try succeeds or the disc closes.
    /// </summary>
    public bool failedAndStillPressed;

    public void Awake()
    {
        exitMask = LayerMask.GetMask("TransparentFX");
    }

    /// <summary>
    /// Makes the joystick visible again by enabling its own Image and its first child's Image, then
    /// centres the stick.
    /// </summary>
    public void ResetJoystick()
    {
        print("Resetting Joystick");
        this.gameObject.GetComponent<Image>().enabled = true;
        this.gameObject.transform.GetChild(0).GetComponent<Image>().enabled = true;
        inputVector = Vector2.zero;
        handle.anchoredPosition = Vector2.zero;
    }

    public void Update()
    {
        // Each guard returns before any input is read. While keys are being bound, combat, the
        // map, menus, dialogue, an alert, an empty party, pending skill buttons, the input box or
        // a walk lock is active, the picker ignores input and atRestLastFrame keeps its old value.
        if (Tracker.ST.keyMapperController.assigningJoyKey || Tracker.ST.keyMapperController.assigningKeyboardKey)
        {
            return;
        }

        if(SceneController.sceneController.inCombat || Tracker.ST.mapController.inMap || Tracker.ST.uiController.aMenuIsOpen
        || Tracker.ST.uiController.aFloatingMenuIsOpen)
        {
            return;
        }

        if(Tracker.ST.uiJoystickController.radialOpen || Tracker.ST.uiJoystickController.dropDownOpen)
        {
            return;
        }

        if(Tracker.ST.uiController.stashIsOpen || Tracker.ST.uiController.talking || Tracker.ST.uiController.alertController.gameObject.activeSelf
        || Tracker.ST.partyController.partyMembers.Count == 0)
        {
            return;
        }

        if(Tracker.ST.uiController.skillAbilitySpellButtonHolder.childCount > 0)
        {
            return;
        }

        if(Tracker.ST.uiController.inputController.gameObject.activeSelf)
        {
            return;
        }

        if(Tracker.ST.playerController.actionWalkLock == true)
        {
            return;
        }


        float gpadHorizontal = Tracker.ST.keyMapperController.gpadHorizontal;
        float gpadVertical = Tracker.ST.keyMapperController.gpadVertical;

        // Only a left-stick push past the 0.1 dead zone updates the aim; otherwise farPoint keeps
        // the last direction.
        if(Mathf.Abs(gpadHorizontal) > 0.1f || Mathf.Abs(gpadVertical) > 0.1f)
        {
            farPoint = new Vector3(gpadHorizontal, gpadVertical, 0);
            farPoint = Tracker.ST.player.transform.position + farPoint;
            // lastAngle is in degrees and measured from the pushed point back to the player. For
            // example, pushing right (1,0) gives atan2(0,-1) = 180, and pushing up (0,1) gives
            // -90.
            lastAngle = Mathf.Atan2(Tracker.ST.player.transform.position.y - farPoint.y, Tracker.ST.player.transform.position.x - farPoint.x) * 180 / Mathf.PI;
            farPoint = new Vector3(gpadHorizontal, gpadVertical, 0);
            Debug.DrawLine(Tracker.ST.player.transform.position, farPoint, Color.white, 1); 
        }

        // Starts a hold session on the left trigger, a held skip key, or a left mouse button still
        // down after a press that found nothing.
        if(Tracker.ST.keyMapperController.gpadLTriggerValue > 0.0f || Input.GetKey(Tracker.ST.keyMapperController.skip) || 
        (Input.GetMouseButton(0) && failedAndStillPressed))
        {   
            // Input during the scene's first half second is ignored.
            if(SceneController.sceneController.withinFirstHalfSecond == false)
            {
                if(Tracker.ST.uiController.interactionJoystick.interactionJoystickInUse == false || failedAndStillPressed == true)
                {
                    if(usingController == false || failedAndStillPressed == true)
                    {
                        print("Initiaitng");
                        // Resets to the no-node marker before rebuilding, because the old nodes
                        // are about to be destroyed.
                        lastSelectIndex = 99;
                        usingController = true;
                        
                        // Rebuilds the nodes with the disc shown. If nothing is in reach, this
                        // sets failedAndStillPressed and leaves proxyHolder without new children.
                        Tracker.ST.uiController.interactionJoystick.SimulatePointerDown(true);

                    
                        if(proxyHolder.childCount > 0)
                        {
                            // Starts on the middle node. childCount/2 is integer division, so 5
                            // nodes give index 2, 4 nodes also give 2, and 1 node gives 0.
                            selectedIndex = Mathf.Clamp(Mathf.RoundToInt(proxyHolder.childCount/2), 0, proxyHolder.childCount - 1);
                            lastSelectIndex = selectedIndex;
                            proxyHolder.GetChild(selectedIndex).GetComponent<InteractionProxy>().ExpandProxy2();
                            currentObject = proxyHolder.GetChild(selectedIndex).gameObject;
                        
                            Tracker.ST.uiController.interactionJoystick.selectionHighlighter2.SetActive(true);
                            Tracker.ST.uiController.interactionJoystick.selectionHighlighter2.transform.position = proxyHolder.GetChild(selectedIndex).transform.position;
                        }

                        
                    }
                }
            }
                
        }

        // Ends a hold session once the trigger, the mouse button and the skip key are all up. It
        // collapses the node expanded last and closes the disc.
        if(usingController && Tracker.ST.keyMapperController.gpadLTriggerValue == 0.0f && !Input.GetMouseButton(0) && !Input.GetKey(Tracker.ST.keyMapperController.skip) && SceneController.sceneController.withinFirstHalfSecond == false)
        {
            print("Space: " + Input.GetKey(Tracker.ST.keyMapperController.skip).ToString());
            print("Trigger: " + (Tracker.ST.keyMapperController.gpadLTriggerValue == 0.0f).ToString());
            print("Mouse: " + Input.GetMouseButton(0).ToString());

            // With no nodes, Clamp's upper bound is -1 and wins, so selectedIndex becomes -1. The
            // childCount test below keeps that value away from GetChild.
            selectedIndex = Mathf.Clamp(selectedIndex, 0, proxyHolder.childCount - 1);
            lastSelectIndex = selectedIndex;
            
            if(proxyHolder.childCount > 0)
            {
                InteractionProxy interactionProxyToCollapse = proxyHolder.GetChild(lastSelectIndex).GetComponent<InteractionProxy>();
                
                if(interactionProxyToCollapse)
                {
                    interactionProxyToCollapse.ReduceProxy2();
                }
            }
            print ("From Let GO of COntrols");
            Tracker.ST.uiController.interactionJoystick.SimulatePointerUp();
            usingController = false;
        }

        // Activation on the west or south pad button, the interact key, or a mouse release while
        // nodes exist.
        if(Tracker.ST.keyMapperController.gpadWest[0] == true || 
            Input.GetKeyDown(Tracker.ST.keyMapperController.interact)
            || Tracker.ST.keyMapperController.gpadSouth[0] == true ||
            (Input.GetMouseButtonUp(0) && proxyHolder.childCount > 0))
        {
            mouseTimer = 0.25f;
            print("Pressing Button 2");

            // Marks the quick-press path. There the chosen node is flagged singleX and the
            // controller session is cleared at the end.
            bool simulateDoNotFire = false;

            List<GameObject> tempInteractives = new List<GameObject>();

            // No disc is open. This builds the nodes without showing the disc and picks the
            // nearest interactive the stick points at.
            if(proxyHolder.childCount == 0)
            {
                // If nothing is in reach, this sets failedAndStillPressed. The empty loop below
                // then finds nothing, and the SimulatePointerUp in the else branch clears it
                // again.
                SimulatePointerDown(false);
                int selectedIndexX = 99;
                // distanceX starts at 100, so only candidates closer than 100 units can win. 99 is
                // the marker for none found.
                float distanceX = 100.0f;
                selectedIndex = 99;

                if(Tracker.ST.keyMapperController.gpadSouth[0] == true ||
                Tracker.ST.keyMapperController.gpadEast[0] == true ||
                Tracker.ST.keyMapperController.gpadWest[0] == true ||
                Input.GetKeyDown(Tracker.ST.keyMapperController.interact) ||
                Tracker.ST.keyMapperController.gpadNorth[0] == true ||
                Tracker.ST.keyMapperController.gpadLShoulder[0] == true ||
                Tracker.ST.keyMapperController.gpadRShoulder[0] == true ||
                Tracker.ST.keyMapperController.gpadSelect[0] == true ||
                Tracker.ST.keyMapperController.gpadStart[0] == true)
                {
                    // Records controller use only when a pad button or the interact key caused
                    // this press, not a mouse release.
                    Tracker.ST.database.usingController = true;
                }

                for(int i = 0; i < interactives.Count; i++)
                {
                    print ("I: " + i);
                    if(interactives[i])
                    {
                        // Distance is measured to a point 0.25 units below the object's position.
                        float distance = Vector2.Distance(Tracker.ST.player.transform.position, interactives[i].transform.position - new Vector3(0.0f, 0.25f, 0.0f));

                        if(distance < distanceX)
                        {
                            // Angle between the player-to-object vector and the stick direction.
                            // Unity returns 0 when either vector has zero length, so before the
                            // stick has ever moved, every candidate passes the 60 degree cone.
                            // With the stick pushed right, an object up-right at 45 degrees passes
                            // and one straight up at 90 is skipped.
                            float angleX = Vector2.Angle(interactives[i].transform.position - Tracker.ST.player.transform.position, farPoint);
                            print("********* " + angleX + " ******************");
                            if(angleX <= 60.0f)
                            {
                                print("In Angle");
                                distanceX = distance;
                                selectedIndexX = i;
                            }
                        }
                    }
                }

                if(selectedIndexX != 99)
                {
                    selectedIndex = selectedIndexX;
                    simulateDoNotFire = true;
                }
                else
                {
                    // Nothing lies in the cone, so the built nodes are closed and this Update ends
                    // early, skipping stick stepping and the atRestLastFrame refresh.
                    SimulatePointerUp();
                    return;
                }
            }


        print ("From Button 2");

            
            if(interactionProxy)
            {
                print("interactionProxy: " + interactionProxy.name);
            }
            // Copy taken before SimulatePointerUp starts tearing the nodes down.
            tempInteractives.AddRange(interactives); 
            Tracker.ST.uiController.interactionJoystick.SimulatePointerUp();
            
            // A proxy's sibling index is used as the index into the interactives copy. The two
            // line up when every entry produced a node.
            selectedIndex = Mathf.Clamp(selectedIndex, 0, proxyHolder.childCount - 1);

            // Only when the trigger is up: if the chosen entry is a door and a neighbouring entry
            // carries LoadNewArea, the selection moves to that neighbour. GatherInteractions adds
            // an open door's entrance right after the door. For [stash, door, entrance] with
            // selectedIndex 1, the previous entry fails the test and the next one moves the
            // selection to 2.
            if(Tracker.ST.keyMapperController.gpadLTriggerValue == 0.0f)
            {
                // Index 0 is never adjusted.
                if(selectedIndex > 0)
                {
                    print(tempInteractives.Count);
                    print(selectedIndex);
                    if(tempInteractives.Count > 0 && tempInteractives[selectedIndex].GetComponent<DoorController>())
                    {
                        if(tempInteractives[Mathf.Clamp(selectedIndex - 1, 0, tempInteractives.Count -1)].GetComponent<LoadNewArea>())
                        {
                            selectedIndex =  Mathf.Clamp(selectedIndex - 1, 0, tempInteractives.Count -1);
                        }
                    }


                    if(tempInteractives.Count > 0 && tempInteractives[selectedIndex].GetComponent<DoorController>())
                    {
                        if(tempInteractives[Mathf.Clamp(selectedIndex + 1, 0, tempInteractives.Count -1)].GetComponent<LoadNewArea>())
                        {
                            selectedIndex =  Mathf.Clamp(selectedIndex + 1, 0, tempInteractives.Count -1);
                        }
                    }
                }
                
            }

        // Notes which node was acted on; the stepping code below compares against it.
        lastSelectIndex = selectedIndex;

                            for(int i = 0; i < proxyHolder.childCount; i++)
                {
                   print(proxyHolder.GetChild(i).name);
                }

            // SimulatePointerUp has queued the nodes for destruction, but Unity destroys objects
            // only at the end of the frame. They can still be fetched and activated here, provided
            // interactionProxy is set.
            if(proxyHolder.childCount > 0 && interactionProxy != null)
            {
                if(simulateDoNotFire == true)
                {
                    // On the quick-press path the node is marked singleX before ActivateProxy
                    // runs.
                    proxyHolder.GetChild(selectedIndex).GetComponent<InteractionProxy>().singleX = true;
                }
                
                print("HEre");
                proxyHolder.GetChild(selectedIndex).GetComponent<InteractionProxy>().ActivateProxy();
                
            }
        
            // After a quick press the hold session state is reset so the next trigger or skip
            // press starts fresh.
            if(simulateDoNotFire)
            {
                print ("******************************* CLEARING *******************************");
                Tracker.ST.uiController.interactionJoystick.SimulatePointerUp();
                usingController = false;
                lastSelectIndex = 99;
            }

            print ("ZOOOOM");
        }
        
            // Stepping works only while the disc is open and both sticks were centred last frame,
            // giving one step per flick.
            if(atRestLastFrame == true && interactionJoystickInUse == true)
        {

            // Right stick up, left stick down, or either stick left steps backward through the
            // nodes.
            if(Tracker.ST.keyMapperController.gpadRJoyVertical > 0.1f || gpadVertical < -0.1f || Tracker.ST.keyMapperController.gpadRJoyHorizontal < -0.1f
            || gpadHorizontal < -0.1f)
            {
                print ("select up");
                selectedIndex--;
                
                // Wraps from the first node to the last. With 4 nodes, index 0 becomes -1, then 3.
                if(selectedIndex < 0)
                {
                    selectedIndex = proxyHolder.childCount - 1;
                }

                // When there are no nodes this yields -1, and the block below is skipped.
                selectedIndex = Mathf.Clamp(selectedIndex, 0, proxyHolder.childCount - 1);

                if(proxyHolder.childCount > 0)
                {
                    selectedIndex = Mathf.Clamp(selectedIndex, 0, proxyHolder.childCount - 1);

                    // Work happens only when the index actually changed. A single node wraps onto
                    // itself and nothing is redrawn.
                    if(lastSelectIndex != selectedIndex)
                    {
                        InteractionProxy newInteractionProxy = proxyHolder.GetChild(selectedIndex).GetComponent<InteractionProxy>();
                        currentObject = proxyHolder.GetChild(selectedIndex).gameObject;
                        // 99 means nothing was expanded, so there is nothing to collapse.
                        if(lastSelectIndex != 99)
                        {
                            InteractionProxy interactionProxyToCollapse = proxyHolder.GetChild(lastSelectIndex).GetComponent<InteractionProxy>();

                            if(interactionProxyToCollapse)
                            {
                                interactionProxyToCollapse.ReduceProxy2();
                            }
                        }
                        
                        // A node without an InteractionProxy is marked by moving
                        // selectionHighlighter2 onto it instead of expanding it.
                        if(newInteractionProxy)
                        {
                            newInteractionProxy.ExpandProxy2();
                        }
                        else
                        {
                            Tracker.ST.uiController.interactionJoystick.selectionHighlighter2.SetActive(true);
                            Tracker.ST.uiController.interactionJoystick.selectionHighlighter2.transform.position = proxyHolder.GetChild(selectedIndex).transform.position;
                        }
                        
                        print ("ZOOOOM 1");
                    }
                    
                    lastSelectIndex = selectedIndex;
                }
            }
            else if(Tracker.ST.keyMapperController.gpadRJoyVertical < -0.1f || gpadVertical > 0.1f || Tracker.ST.keyMapperController.gpadRJoyHorizontal > 0.1f
            || gpadHorizontal > 0.1f)
            {
                // Mirror of the branch above: right stick down, left stick up, or either stick
                // right steps forward, wrapping from the last node back to 0.
                print ("select down");
                selectedIndex++;
                
                // With 4 nodes, index 3 becomes 4, which is past the end, so it wraps to 0.
                if(selectedIndex > proxyHolder.childCount - 1)
                {
                    selectedIndex = 0;
                }

                selectedIndex = Mathf.Clamp(selectedIndex, 0, proxyHolder.childCount - 1);

                if(proxyHolder.childCount > 0)
                {
                    selectedIndex = Mathf.Clamp(selectedIndex, 0, proxyHolder.childCount - 1);

                    if(lastSelectIndex != selectedIndex)
                    {
                        InteractionProxy newInteractionProxy = proxyHolder.GetChild(selectedIndex).GetComponent<InteractionProxy>();
                        currentObject = proxyHolder.GetChild(selectedIndex).gameObject;

                        if(lastSelectIndex != 99)
                        {
                            InteractionProxy interactionProxyToCollapse = proxyHolder.GetChild(lastSelectIndex).GetComponent<InteractionProxy>();

                            if(interactionProxyToCollapse)
                            {
                                interactionProxyToCollapse.ReduceProxy2();
                            }
                        }

                        if(newInteractionProxy)
                        {
                            newInteractionProxy.ExpandProxy2();
                        }
                        else
                        {
                            Tracker.ST.uiController.interactionJoystick.selectionHighlighter2.SetActive(true);
                            Tracker.ST.uiController.interactionJoystick.selectionHighlighter2.transform.position = proxyHolder.GetChild(selectedIndex).transform.position;
                        }

                        print ("ZOOOOM 2");
                    }

                    lastSelectIndex = selectedIndex;
                }
            }
        }

        // Refreshed after stepping, so the next frame can tell whether the sticks have returned to
        // centre.
        atRestLastFrame = (Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyVertical) < 0.1f) && (Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyHorizontal) < 0.1f)
        && (Mathf.Abs(gpadHorizontal) < 0.1f) && (Mathf.Abs(gpadVertical) < 0.1f);
    }

    /// <summary>
    /// A touch or click on the joystick opens the disc with its options shown, unless clicking is
    /// disabled across the scene.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
         if(SceneController.sceneController.disableAllClicking == true)
        {
            return;
        }

        SimulatePointerDown(true);
    }

    /// <summary>
    /// Rebuilds the picker from scratch each call: it stops old node coroutines, destroys old
    /// nodes, clears the lists, gathers interactives, lays out new nodes and, when anything was
    /// found, pauses time and grows the disc.
    /// </summary>
    public void SimulatePointerDown(bool showDiscOptions)
    {
        print("============================== DOWN =============================");
        if(SceneController.sceneController.disableAllClicking == true)
        {
            return;
        }
        
        // The disc image and the in-use flag are turned on before gathering, even if nothing turns
        // out to be in reach.
        buttonDiscImage.enabled = true;

        interactionJoystickInUse = true;

        destinationVisible = true;

        nodeCount = 0;

        // Saved before time is set to 0 below, so CloseDisc can restore it.
        currentTimeScale = Time.timeScale; //***added this for now

        print("Number of Interactions: " + numberOfInteractions);

        // Stops the previous build's scaling coroutines before their nodes are destroyed.
        for(int i = 0; i < scaleProxyNodeList.Count; i++)
        {
            StopCoroutine(scaleProxyNodeList[i]);
            print("Stopping Coroutines: " + i);
        }

        // Old nodes are only queued for destruction and stay under proxyHolder until the frame
        // ends.
        foreach(Transform child in proxyHolder)
        {
            GameObject.Destroy(child.gameObject);
        }

        // The three parallel lists must be empty before GatherInteractions appends to them, or
        // indices would drift apart.
        interactives.Clear();
        interactivesType.Clear();
        interactionAngles.Clear();

        numberOfInteractions = GatherInteractions();

        // Cleared so it holds only the coroutines PrimaryCircle is about to start.
        scaleProxyNodeList.Clear();

        // PrimaryCircle reads numberOfInteractions and the lists, so it must run after
        // GatherInteractions.
        PrimaryCircle();

        print("Nearby Interactions: " + numberOfInteractions);

        // A grow already in progress is stopped only when there is something to show.
        if(scaleButton != null && numberOfInteractions > 0){StopCoroutine(scaleButton); print("Stopped buttonScale 1");}

        // With no interactives, time keeps running, the disc is not grown, and
        // failedAndStillPressed lets a held mouse button retry next frame.
        if(numberOfInteractions == 0)
        {
            failedAndStillPressed = true;
            return;
        }

        // Pauses the game while choosing. The disc and node coroutines use unscaled time and
        // realtime waits so they still animate.
        Time.timeScale = 0; //***added this for testing;

        failedAndStillPressed = false;
        
        if(showDiscOptions == true)
        {
            // The disc target matches PrimaryCircle's radius formula but is divided by 128. 100/n
            // is integer division: with 3 interactions and testFloat4 33, that is 33 + 99 = 132.
            // With canvasScale 1 and dpiValue 128 the target is 132, grown at speed 23.
            scaleButton = ExpandButton(((100 / numberOfInteractions) + (testFloat4 * numberOfInteractions)) * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue/128, 20 + numberOfInteractions);
            StartCoroutine(scaleButton);
        }
    }

    /// <summary>
    /// Releasing the pointer closes the disc unless clicking is disabled across the scene.
    /// </summary>
    public override void OnPointerUp(PointerEventData eventData)
    {
        if(SceneController.sceneController.disableAllClicking == true)
        {
            return;
        }

        print ("From Pointer Up");
        SimulatePointerUp();
    }


    public void SimulatePointerUp()
    {
        if(SceneController.sceneController.disableAllClicking == true)
        {
            return;
        }

        print("============================== UP =============================");

        // upClickDamper is set to 2 on every release.
        Tracker.ST.playerController.upClickDamper = 2;

        CloseDisc();

    }

    /// <summary>
    /// Shuts the picker: restores time, hides the highlighters, centres the stick, starts the disc
    /// collapse, removes range markers and shrinks then destroys every node.
    /// </summary>
    public void CloseDisc()
    {
        selectionHighlighter2.SetActive(false); 
        Tracker.ST.playerController.upClickDamper = 2;

        print("Timescale to 1 in CloseDisc");
        // Time is restored to the saved scale only when no stash, disarm, dialogue or exchange
        // screen is open; those keep it as it is.
        if(Tracker.ST.uiController.stashIsOpen == false && Tracker.ST.uiController.disarmController.gameObject.activeSelf == false
        && Tracker.ST.uiController.talking == false && Tracker.ST.uiController.exchangeController.gameObject.activeSelf == false)
        {
             Time.timeScale = currentTimeScale;
        }
       

        // The main highlighter stays visible while a stash or an alert is open.
        if(Tracker.ST.uiController.stashIsOpen == false && Tracker.ST.uiController.alertController.gameObject.activeSelf == false)
        {
            selectionHighlighter.SetActive(false); 
        }
        inputVector = Vector2.zero;
        handle.anchoredPosition = Vector2.zero;
        if(scaleButton != null){StopCoroutine(scaleButton);}
        // A collapse target of exactly 0.3 tells ExpandButton to finish the close: it sets time
        // scale to 1, clears interactionJoystickInUse and hides the disc image.
        scaleButton = ExpandButton(0.3f, 20.0f); //Collapse Button Large
        print("Stopped buttonScale 2");

        // Unity cannot start coroutines on an inactive GameObject, so the collapse starts only
        // while this object is active.
        if(this.gameObject.activeSelf == true)
        {
            StartCoroutine(scaleButton); //Collapse Button Large
        }
        
        //********** ADDED THIS LINE TO REMOVE RANGEMARKERS

        foreach(Transform child in rangeMarkerHolder)
        {
            GameObject.Destroy(child.gameObject);
        }

        print("Preparing to scale and DESTROY nodes");

        for(int i = 0; i < scaleProxyNodeList.Count; i++)
        {
            StopCoroutine(scaleProxyNodeList[i]);
            print("Stopping Coroutine: " + i);
        }

        // The count is taken before any node is removed, so the loop visits every current node.
        int tempChildCount = proxyHolder.childCount;
        
        scaleProxyNodeList.Clear();


        {
            // Each current node gets a shrink-to-0 coroutine with destroyNode set. Each handle is
            // stored so a later open can stop it.
            for(int i = 0; i < tempChildCount; i++)
            {
                print ("Before Child Count: " + proxyHolder.childCount);
                scaleProxyNodeX = ScaleProxyNode(proxyHolder.GetChild(i).GetComponent<RectTransform>(), 0, 15, true);
                scaleProxyNodeList.Add(scaleProxyNodeX);

                if(this.gameObject.activeSelf == true)
                {
                    StartCoroutine(scaleProxyNodeX);
                }
                
                print ("After Child Count: " + proxyHolder.childCount);
            }
        }

        // Secondary menus are removed after a short delay when this object is active, or at once
        // otherwise.
        EmptyCharacterOptions();
        interactivesType.Clear();

        // Every node is also queued for Destroy here. The shrink coroutines test for a null
        // RectTransform, so they end once the object is gone at the end of the frame.
        foreach(Transform child in proxyHolder)
        {
            GameObject.Destroy(child.gameObject);
        }

        failedAndStillPressed = false;
    }

    /// <summary>
    /// Tears the picker down at once without animation: it removes range markers, snaps the disc to
    /// its 0.3 collapsed scale, and destroys the secondary menus and the nodes. Time.timeScale and
    /// interactionJoystickInUse are not touched.
    /// </summary>
    public void CleanseInteraction()
    {
        foreach(Transform child in rangeMarkerHolder)
        {
            GameObject.Destroy(child.gameObject);
        }
        
        buttonDisc.localScale = new Vector3(0.3f,0.3f,0.3f);

       for(int i = 0; i < tempCharacterMenus.Count; i++)
                {
                    GameObject.Destroy(tempCharacterMenus[i]);
                }

        foreach(Transform child in proxyHolder)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// True while an ExpandButton coroutine is running.
    /// </summary>
    public bool discInMotion;

    /// <summary>
    /// Animates buttonDisc's x and y scale toward destinationSize at speed units per real second.
    /// Real time is used because the game may be paused.
    /// </summary>
    IEnumerator ExpandButton(float destinationSize, float speed)
    {
        discInMotion = true;
        print("xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx");
        float currentSizeX = buttonDisc.localScale.x;

        // MoveTowards returns the target exactly once it is within one step, so this exact
        // comparison ends the loop. Collapsing from 20 to 0.3 at speed 20 takes about one real
        // second.
        while(buttonDisc.localScale.x != destinationSize)
        {
            currentSizeX = Mathf.MoveTowards(currentSizeX, destinationSize, speed * Time.unscaledDeltaTime);
            // Scale is clamped to 0.3–20 on x and y; z stays 1.
            buttonDisc.localScale = new Vector3(Mathf.Clamp(currentSizeX, 0.3f, 20.0f), Mathf.Clamp(currentSizeX, 0.3f, 20.0f), 1);
            yield return new WaitForSecondsRealtime(0.01f);
        }

        print("Finished Coroutine");

        // Only a collapse to exactly 0.3 ends the interaction; growing leaves the flags as they
        // are.
        if(destinationSize == 0.3f)
        {
            // Time goes back to 1 here unless a stash, dialogue, disarm or exchange screen is
            // open.
            if(Tracker.ST.uiController.stashIsOpen == false && Tracker.ST.uiController.talking == false
            && Tracker.ST.uiController.disarmController.gameObject.activeSelf == false && Tracker.ST.uiController.exchangeController.gameObject.activeSelf == false)
            {
                 print("TimeScale to 1 at end of interaction joystick collapse");
                Time.timeScale = 1.0f;
            }
            interactionJoystickInUse = false;
            buttonDiscImage.enabled = false;
        }

        discInMotion = false;
    }

    /// <summary>
    /// Appends every usable object in reach to interactives and interactivesType, category by
    /// category: stashes, brewery, respec, kiosks, doors with their entrances, traps, toggles,
    /// exits, entities, plaques, flee objects and use-triggers. It returns how many were added. The
    /// order fixes each object's index, and therefore its position on the arc. Several categories
    /// add the telekinesis range to their reach.
    /// </summary>
    public int GatherInteractions()
    {
        int numberFound = 0;

        for(int i = 0; i < SceneController.sceneController.nearbyStashes.Count; i++)
        {
            // && binds tighter than ||, so a stash qualifies if its renderer has a sprite or if it
            // has a proxySprite.
            if(SceneController.sceneController.nearbyStashController[i].mySpriteRenderer != null && SceneController.sceneController.nearbyStashController[i].mySpriteRenderer.sprite != null 
            || SceneController.sceneController.nearbyStashController[i].proxySprite != null)
            {
                if(SceneController.sceneController.nearbyStashController[i].stashBase.empty != true)
                {
                    // Reach is the stash's own range plus the telekinesis range.
                    if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbyStashes[i].transform.position) <=
                    SceneController.sceneController.nearbyStashController[i].rangeToReach + Tracker.ST.spellDetails.telekinesisRange)
                    {
                        if(SceneController.sceneController.nearbyStashController[i].stashBase.hidden != true)
                        {
                            if(SceneController.sceneController.nearbyStashController[i].showInteraction == true)
                            {
                                numberFound += 1;
                                interactives.Add(SceneController.sceneController.nearbyStashes[i]);
                                interactivesType.Add("stash");
                                print("added stash: " + SceneController.sceneController.nearbyStashes[i].name);
                            }
                           
                        } 
                    }
                }

            }
        }

        // At most one brewery and one respec object are considered, each only when the scene holds
        // one, it is active and it is within its own reach.
        if(SceneController.sceneController.brewController != null)
        {
            if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.brewController.transform.position) <= SceneController.sceneController.brewController.rangeToReach)
            {
                if(SceneController.sceneController.brewController.gameObject.activeSelf == true)
                {
                     numberFound += 1;
                    interactives.Add(SceneController.sceneController.brewController.gameObject);
                    interactivesType.Add("brew");
                    print("added brewery");
                }
            }    
        }

        if(SceneController.sceneController.respecController != null)
        {
            if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.respecController.transform.position) <= SceneController.sceneController.respecController.clickdistance)
            {
                if(SceneController.sceneController.respecController.gameObject.activeSelf == true)
                {
                     numberFound += 1;
                    interactives.Add(SceneController.sceneController.respecController.gameObject);
                    interactivesType.Add("respec");
                    print("added respec");
                }
            }    
        }
        
        // Kiosks use their own reach without the telekinesis range.
        for(int i = 0; i < SceneController.sceneController.allKiosks.Count; i++)
        {
            if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.allKiosks[i].transform.position) <= SceneController.sceneController.allKiosks[i].rangeToReach)
            {
                if(SceneController.sceneController.allKiosks[i].gameObject.activeSelf == true)
                {
                     numberFound += 1;
                    interactives.Add(SceneController.sceneController.allKiosks[i].gameObject);
                    interactivesType.Add("kiosk");
                    print("added kiosk");
                }
            }
        }

        // A door is considered if it is intact or leads to a new area. It must also be in reach,
        // not hidden, and either have no linked secret or a linked secret that is not hidden.
        for(int i = 0; i < SceneController.sceneController.nearbyDoors.Count; i++)
        {
            if(SceneController.sceneController.nearbyDoorsController[i].doorBase.destroyed != true || SceneController.sceneController.nearbyDoorsController[i].loadNewArea != null)
            {
                if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbyDoors[i].transform.position) <= SceneController.sceneController.nearbyDoorsController[i].clickdistance + Tracker.ST.spellDetails.telekinesisRange)
                {
                    if(SceneController.sceneController.nearbyDoorsController[i].doorBase.hidden != true && (SceneController.sceneController.nearbyDoorsController[i].secretLink == null
                    || !SceneController.sceneController.nearbyDoorsController[i].secretLink.thisSecret.hidden))
                    {
                        // Door with a visible linked secret: the door itself is added only if
                        // intact. Its entrance is added as an exit right after it when present and
                        // the door is open.
                        if(SceneController.sceneController.nearbyDoorsController[i].secretLink != null && SceneController.sceneController.nearbyDoorsController[i].secretLink.thisSecret.hidden != true)
                        {
                            if(SceneController.sceneController.nearbyDoorsController[i].doorBase.destroyed != true)
                            {
                                numberFound += 1;
                                interactives.Add(SceneController.sceneController.nearbyDoors[i]);
                                interactivesType.Add("door");
                                print("added door");
                            }

                            if(SceneController.sceneController.nearbyDoorsController[i].entrance != null && SceneController.sceneController.nearbyDoorsController[i].doorBase.open)
                            {
                                print("HAD DOOR");
                                numberFound += 1;
                                interactives.Add(SceneController.sceneController.nearbyDoorsController[i].entrance);
                                interactivesType.Add("exit");
                                print("added door exit");
                            }
                        }
                        else
                        {
                            // Door without a linked secret: the door is added even when destroyed
                            // (it passed the check above by leading to a new area). An open door's
                            // entrance follows it in the list.
                            numberFound += 1;
                            interactives.Add(SceneController.sceneController.nearbyDoors[i]);
                            interactivesType.Add("door");
                            print("added door");

                            if(SceneController.sceneController.nearbyDoorsController[i].entrance != null && SceneController.sceneController.nearbyDoorsController[i].doorBase.open)
                            {
                                print("HAD DOOR");
                                numberFound += 1;
                                interactives.Add(SceneController.sceneController.nearbyDoorsController[i].entrance);
                                interactivesType.Add("exit");
                                print("added door exit");
                            }

                        }
                    }
                }                
                else
                {
                    // Doors out of reach are passed to CreateOutOfRangeMarker at their position.
                    CreateOutOfRangeMarker(SceneController.sceneController.nearbyDoors[i].transform.position);
                }
            }
        }

        // Traps count only when the secret is enabled, has a trigger with a linked trap, that trap
        // is within rangeToReach plus telekinesis, and the secret has been found.
        for(int i = 0; i < SceneController.sceneController.nearbySecretController.Count; i++)
        {
            if(SceneController.sceneController.nearbySecretController[i].thisSecret.disabled != true)
            {
                if(SceneController.sceneController.nearbySecretController[i].triggerController != null)
                {
                    if(SceneController.sceneController.nearbySecretController[i].triggerController.trapLink != null)
                    {
                        // Reach is measured to the linked trap's position, but the list entry is
                        // the secret object and the out-of-range marker uses the secret's
                        // position.
                        if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbySecretController[i].triggerController.trapLink.transform.position) <= rangeToReach + Tracker.ST.spellDetails.telekinesisRange)
                        {
                            if(SceneController.sceneController.nearbySecretController[i].thisSecret.found == true)
                            {
                                numberFound += 1;
                                interactives.Add(SceneController.sceneController.nearbySecrets[i]);
                                interactivesType.Add("trap");
                                print("added trap");
                            }
                        }
                        else
                        {
                            CreateOutOfRangeMarker(SceneController.sceneController.nearbySecretController[i].transform.position);
                        }
                    }
                }
                
            }
        }

        // Toggles that are used or not clickable are skipped entirely, with no marker.
        for(int i = 0; i < SceneController.sceneController.nearbyToggles.Count; i++)
        {
            if(SceneController.sceneController.nearbyToggleController[i].toggleBase.used != true && SceneController.sceneController.nearbyToggleController[i].cannotBeClicked != true)
            {
                if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbyToggles[i].transform.position) <= SceneController.sceneController.nearbyToggleController[i].rangeToReach + Tracker.ST.spellDetails.telekinesisRange)
                {
                    numberFound += 1;
                    interactives.Add(SceneController.sceneController.nearbyToggles[i]);
                    interactivesType.Add("toggle");
                    print("added toggle");
                }  
                else
                {
                    CreateOutOfRangeMarker(SceneController.sceneController.nearbyToggles[i].transform.position);
                }             
            }
        }

        
        // Exits use LoadNewArea.rangeToClick with no telekinesis bonus.
        for(int i = 0; i < SceneController.sceneController.exitList.Count; i++)
        {

            
            if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.exitList[i].transform.position) <= SceneController.sceneController.exitList[i].GetComponent<LoadNewArea>().rangeToClick)
            {
                // An exit is dropped when a 5-unit raycast from its position along +z hits
                // anything on the TransparentFX layer.
                RaycastHit2D rayXX = Physics2D.Raycast(SceneController.sceneController.exitList[i].transform.position, Vector3.forward, 5.0f, exitMask);
                print("added exit " + i);

            if(rayXX.collider == null)
            {
                // An exit under an inactive parent is left out; one with no parent is allowed.
                if(SceneController.sceneController.exitList[i].transform.parent == null || SceneController.sceneController.exitList[i].transform.parent.gameObject.activeSelf == true)
                {
                    // Exits flagged partOfDoor are left out here; the door loop adds open doors'
                    // entrances itself.
                    if(SceneController.sceneController.exitList[i].GetComponent<LoadNewArea>().partOfDoor != true)
                    {
                        numberFound += 1;
                        interactives.Add(SceneController.sceneController.exitList[i]);
                        interactivesType.Add("exit");
                        print("added exit " + i);
                    }
                }
            } 
            }
            else
            {
                CreateOutOfRangeMarker(SceneController.sceneController.exitList[i].transform.position);
            }
        }

        // Petrified entities are skipped. Entities use rangeToReach without the telekinesis bonus.
        for(int i = 0; i < SceneController.sceneController.nearbyEntities.Count; i++)
        {
            if(SceneController.sceneController.nearbyEntityController[i].entityState.petrified != true)
            {
                if(SceneController.sceneController.nearbyEntityController[i].interactable == true)
                {
                    // An interactable entity with give reactions, or harvested by "Bucket",
                    // becomes an exchange. continue then stops it from also being listed as
                    // townsfolk.
                    if(SceneController.sceneController.nearbyEntityController[i].giveReactions.Count > 0 ||
                    SceneController.sceneController.nearbyEntityController[i].harvestMethod == "Bucket")
                    {
                        if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbyEntities[i].transform.position) <= rangeToReach)
                        {
                            numberFound += 1;
                            interactives.Add(SceneController.sceneController.nearbyEntities[i]);
                            interactivesType.Add("exchange");
                            print("Adding " + SceneController.sceneController.nearbyEntities[i].name + " as Exchanger");
                        }
                        else
                        {
                            CreateOutOfRangeMarker(SceneController.sceneController.nearbyEntityController[i].transform.position);
                        }

                        continue;
                    }
                }
                // Other interactable townsfolk, and heroes whether or not they are interactable,
                // are both typed "townsfolk".
                if(SceneController.sceneController.nearbyEntityController[i].isTownsfolk == true && SceneController.sceneController.nearbyEntityController[i].interactable == true)
                {
                    if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbyEntities[i].transform.position) <= rangeToReach)
                    {
                        numberFound += 1;
                        interactives.Add(SceneController.sceneController.nearbyEntities[i]);
                        interactivesType.Add("townsfolk");
                        print("Adding " + SceneController.sceneController.nearbyEntities[i].name + " as Townsfolk");
                    }
                    else
                    {
                        CreateOutOfRangeMarker(SceneController.sceneController.nearbyEntityController[i].transform.position);
                    }
                }
                else if(SceneController.sceneController.nearbyEntityController[i].isHero == true)
                {
                    if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbyEntities[i].transform.position) <= rangeToReach)
                    {
                        numberFound += 1;
                        interactives.Add(SceneController.sceneController.nearbyEntities[i]);
                        interactivesType.Add("townsfolk");
                        print("Adding " + SceneController.sceneController.nearbyEntities[i].name + " as Townsfolk");
                    }
                    else
                    {
                        CreateOutOfRangeMarker(SceneController.sceneController.nearbyEntityController[i].transform.position);
                    }
                }
                
            }
        }
        
        // Plaques use their view range plus telekinesis.
        for(int i = 0; i < SceneController.sceneController.nearbyPlaqueController.Count; i++)
        {
            if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbyPlaqueController[i].transform.position) <= SceneController.sceneController.nearbyPlaqueController[i].viewRange + Tracker.ST.spellDetails.telekinesisRange)
            {
                print("Stage1");
                numberFound += 1;
                interactives.Add(SceneController.sceneController.nearbyPlaqueController[i].gameObject);
                interactivesType.Add("plaque");
                print("added plaque");
            }
            else
            {
                CreateOutOfRangeMarker(SceneController.sceneController.nearbyPlaqueController[i].transform.position);
            }
        }
        
        // Flee objects use touch range plus telekinesis and get no out-of-range marker.
        for(int i = 0; i < SceneController.sceneController.nearbyFleeController.Count; i++)
        {
            if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbyFleeController[i].transform.position) <= SceneController.sceneController.nearbyFleeController[i].touchRange + Tracker.ST.spellDetails.telekinesisRange)
            {
                numberFound += 1;
                interactives.Add(SceneController.sceneController.nearbyFleeController[i].gameObject);
                interactivesType.Add("flee");
                print("added flee object");
            }
        }

        // Use-triggers use their own range with no telekinesis bonus.
        for(int i = 0; i < SceneController.sceneController.nearbyTriggerUseController.Count; i++)
        {
            if(Vector2.Distance(playerController.transform.position, SceneController.sceneController.nearbyTriggerUseController[i].transform.position) <= SceneController.sceneController.nearbyTriggerUseController[i].useRange)
            {
                print("Stage1");
                numberFound += 1;
                interactives.Add(SceneController.sceneController.nearbyTriggerUseController[i].gameObject);
                interactivesType.Add("triggerUse");
                print("added useTrigger");
            }
            else
            {
                CreateOutOfRangeMarker(SceneController.sceneController.nearbyTriggerUseController[i].transform.position);
            }

        }

        return numberFound;
    }

    /// <summary>
    /// Lays the nodes on an arc around the joystick handle, one per interactive. It records each
    /// angle and starts a grow coroutine for every node whose sprite loaded.
    /// </summary>
    private void PrimaryCircle()
    {
        print("Setting Positions");

        if(numberOfInteractions == 0)
        {
            return;
        }
        
        // 100/n is integer division. With 2 interactions and testFloat4 33, size is 50 + 66 = 116,
        // then multiplied by canvasScale and dpiValue.
        float size = (100 / numberOfInteractions) + (testFloat4 * numberOfInteractions);
        size = size * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue;

        print("Number of Interactions: " + numberOfInteractions);
        print("Number of Interaction Types: " + interactivesType.Count);

        

        for(int i = 0; i < numberOfInteractions; i++)
        {
            Vector3 spawnLoc = handle.position;
            // Node i sits at the centre of its slice. With n = 2, testFloat2 4 and testFloat 0,
            // the angles are 0.25·2π/4 ≈ 0.39 and 0.75·2π/4 ≈ 1.18 radians.
            float radians = (((float)i + 0.5f) / numberOfInteractions) * 2 * Mathf.PI / testFloat2 + testFloat; //Test Circle with One Off
            
            // An angle is recorded for every index, even when that node's sprite fails below, so
            // interactionAngles stays aligned with interactives.
            interactionAngles.Add(radians);

            // The cosine term is negated, so angles from 0 to π/2 open up and to the left of the
            // handle.
            spawnLoc = new Vector3(spawnLoc[0] + (Mathf.Cos(radians) * -size), spawnLoc[1] + (Mathf.Sin(radians) * size), 0);

            newProxy = Instantiate(proxyTest, spawnLoc, Quaternion.identity);

            // Named by its index in interactives.
            newProxy.name = "" + i;

            // interactionProxy and proxyImage must point at this node before FetchProxySprite
            // runs, because that method writes through both.
            interactionProxy = newProxy.GetComponent<InteractionProxy>();
            proxyImage = interactionProxy.myChildsImage;

            bool successfulImageLoad = FetchProxySprite(i);

            // Only nodes with a loaded sprite are parented under proxyHolder, start at scale 0.1
            // and grow to 1 at speed 15. Failed nodes are never added to proxyHolder.
            if(successfulImageLoad == true)
            {
                 RectTransform newProxyRectTransform = newProxy.GetComponent<RectTransform>();
                newProxyRectTransform.localScale = new Vector3(0.1f,0.1f,1);
                newProxy.transform.SetParent(proxyHolder, true);
                newProxy.SetActive(true);
                scaleProxyNodeX = ScaleProxyNode(newProxyRectTransform, 1, 15, false);
                scaleProxyNodeList.Add(scaleProxyNodeX);
                StartCoroutine(scaleProxyNodeList[scaleProxyNodeList.Count - 1]);
            }
        }


        // interactionProxy keeps the last built node only when west, south or the interact key was
        // pressed this frame. Update's activation step needs it to be non-null.
        if(!Tracker.ST.keyMapperController.gpadWest[0] && !Input.GetKeyDown(Tracker.ST.keyMapperController.interact) && !Tracker.ST.keyMapperController.gpadSouth[0])
        {
            interactionProxy = null;
        }
    }

    /// <summary>
    /// Replaces any previous secondary menus with copies of interactionMenus. The copies are fanned
    /// around the angle of the entity or entrance that owns them, on a ring 50 units wider, and
    /// inserted into proxyHolder at insertIndex.
    /// </summary>
    public void SecondaryRing(int insertIndex, List<GameObject> interactionMenus, string interactionType)
    {
        for(int i = 0; i < tempCharacterMenus.Count; i++)
        {
            GameObject.Destroy(tempCharacterMenus[i]);
        }

        tempCharacterMenus.Clear();

        print("Creating Secondary Nodes");


        // Same integer-division radius as PrimaryCircle plus 50. With 2 interactions, 50 + 50 + 66
        // = 166 before scaling.
        float characterSize = (100 / numberOfInteractions) + 50 + (testFloat4 * numberOfInteractions); //Added 50 Distance from Center
        characterSize = characterSize * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue;

        print("Number of Character Interactions: " + interactionMenus.Count);

        for(int i = 0; i < interactionMenus.Count; i++)
        {
            Vector3 spawnLoc = handle.position;

            // Any interactionType other than "entity" or "entrance" uses the angle of entry 0.
            int indexOfSearch = 0;

            if(interactionType == "entity")
            {
                indexOfSearch = interactives.IndexOf(placeHolderEntity.gameObject);
            }
            else if(interactionType == "entrance")
            {
                indexOfSearch = interactives.IndexOf(placeHolderEntrance.gameObject);
            }
            // Menus are spaced 0.4 radians apart and centred on the owner's angle. With 3 menus
            // and base angle a, they sit at a−0.4, a and a+0.4. With 2 menus they sit at a−0.2 and
            // a+0.2.
            float radians = interactionAngles[indexOfSearch] - ((float)interactionMenus.Count/2 * 0.4f) + 0.2f + (0.4f * i);
            if(interactionMenus.Count == 1){radians = interactionAngles[indexOfSearch];}
            spawnLoc = new Vector3(spawnLoc[0] + (Mathf.Cos(radians) * -characterSize), spawnLoc[1] + (Mathf.Sin(radians) * characterSize), 0);
            GameObject newCharacterProxy = Instantiate(interactionMenus[i], spawnLoc, Quaternion.identity);
            tempCharacterMenus.Add(newCharacterProxy);
            RectTransform newProxyRectTransform = newCharacterProxy.GetComponent<RectTransform>();
            newCharacterProxy.transform.SetParent(proxyHolder, true);
            // The name is the child count before reordering. Each later copy is inserted at the
            // same insertIndex, which pushes earlier copies one slot further.
            newCharacterProxy.name = "" + (proxyHolder.childCount - 1);
            newCharacterProxy.transform.SetSiblingIndex(insertIndex);

            newProxyRectTransform.localScale = new Vector3(1,1,1);

            // Copies named WatchToggle or AidToggle stay hidden unless the party is camping.
            if(Tracker.ST.toggleLight.camping == false)
            {
                if(interactionMenus[i].name != "WatchToggle" && interactionMenus[i].name != "AidToggle")
                {
                    newCharacterProxy.SetActive(true);

                }
                else
                {
                    newCharacterProxy.SetActive(false);
                }
            }
            else
            {
                newCharacterProxy.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Scales a node's x and y toward destinationSize on real time, optionally destroys it, and
    /// counts itself in nodeCount while running.
    /// </summary>
    public IEnumerator ScaleProxyNode(RectTransform proxyNode, float destinationSize, float speed, bool destroyNode)
    {
        nodeCount += 1;
        print("Beginning to Scale Proxy Node");
        float currentSize = proxyNode.localScale.x;
        print("Current Size: " + currentSize);
        print("Destination Size: " + destinationSize);
        // The loop also ends if the node is destroyed mid-animation; Unity's null check is true
        // for destroyed objects.
        while(proxyNode != null && proxyNode.localScale.x != destinationSize)
        {
            currentSize = Mathf.MoveTowards(currentSize, destinationSize, speed * Time.unscaledDeltaTime);
            proxyNode.localScale = new Vector3(currentSize, currentSize, 1);
            yield return new WaitForSecondsRealtime(0.01f);
        }

        print("Finished Scaling Node");
        
        if(proxyNode != null)
        {
            if(destroyNode == true)
            {
                GameObject.Destroy(proxyNode.gameObject);
            }
        }

        // When destinationVisible is false and this is the last running node coroutine, the
        // joystick and the disc are deactivated.
        if(destinationVisible == false && nodeCount <= 1)
        {
            this.gameObject.SetActive(false);
            buttonDisc.gameObject.SetActive(false);
        }

        nodeCount -= 1;
    }

    /// <summary>
    /// Fills the current node (newProxy, interactionProxy, proxyImage) for interactives[indexNum]
    /// according to its type. It links the controller, sets the sprite, scales the icon by sprite
    /// size over 32, shows the icon child and stores interactionIndex. It returns false when the
    /// object should not get a node.
    /// </summary>
    public bool FetchProxySprite(int indexNum)
    {

        
        print ("IndexNum: " + indexNum);
        proxyImage.enabled = true;
        // The icon child starts hidden, and any previous grandchild under it is destroyed; each
        // successful branch shows the child again.
        newProxy.transform.GetChild(0).gameObject.SetActive(false);

        if(newProxy.transform.GetChild(0).transform.childCount > 0)
        {
            GameObject.Destroy(newProxy.transform.GetChild(0).transform.GetChild(0).gameObject);
        }
        
        // For a character, the sprite is the frame matching its current shadow animation number.
        if(interactivesType[indexNum] == "townsfolk")
        {
            print(indexNum + " Townsfolk");
            interactionProxy.entityController = interactives[indexNum].GetComponent<EntityController>();
            print("interactives name: " + interactives[indexNum].name);
            proxyImage.sprite = interactionProxy.entityController.mySprites[interactionProxy.entityController.entityShadows.animationNumber];

           float direction = 1;

            if(interactionProxy.entityController.mySpriteRenderer.flipX)
            {
                direction = -1;
            }

            // Icon size is sprite pixels over 32, mirrored when the character is flipped. A 32×48
            // sprite facing left gives (-1, 1.5, 1).
            proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f * direction,
                                                          proxyImage.sprite.rect.height/32.0f,1);
            newProxy.transform.GetChild(0).gameObject.SetActive(true);
            interactionProxy.interactionIndex = indexNum;
        }
        else if(interactivesType[indexNum] == "exchange")
        {
            // An exchange entity is drawn the same way as townsfolk.
            print(indexNum + " Exchange");
            interactionProxy.entityController = interactives[indexNum].GetComponent<EntityController>();
            print("interactives name: " + interactives[indexNum].name);
            proxyImage.sprite = interactionProxy.entityController.mySprites[interactionProxy.entityController.entityShadows.animationNumber];

           float direction = 1;

            if(interactionProxy.entityController.mySpriteRenderer.flipX)
            {
                direction = -1;
            }

            proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f * direction,
                                                          proxyImage.sprite.rect.height/32.0f,1);
            newProxy.transform.GetChild(0).gameObject.SetActive(true);
            interactionProxy.interactionIndex = indexNum;
        }
        else if(interactivesType[indexNum] == "stash")
        {
            // A stash uses its proxySprite when set, otherwise its renderer's sprite, and gets no
            // node if neither exists.
            interactionProxy.stashController = interactives[indexNum].GetComponent<StashController>();
            proxyImage.sprite = interactionProxy.stashController.mySpriteRenderer.sprite;

            if(interactionProxy.stashController.proxySprite != null)
            {
                proxyImage.sprite = interactionProxy.stashController.proxySprite;
            }

            if(proxyImage.sprite == null)
            {
                return false;
            }
 
            
            proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                          proxyImage.sprite.rect.height/32.0f,1);

            // An enabled, active trap on the stash turns on the icon parent's second child.
            if(interactionProxy.stashController.trapController != null)
            {
                if(interactionProxy.stashController.trapController.disabled != true && interactionProxy.stashController.trapController.gameObject.activeSelf == true)
                {
                    print ("Has trap");
                    proxyImage.transform.parent.transform.GetChild(1).gameObject.SetActive(true);
                }
            }


            newProxy.transform.GetChild(0).gameObject.SetActive(true);
            interactionProxy.interactionIndex = indexNum;
        }
        else if(interactivesType[indexNum] == "brew")
        {
            // The brewery and respec nodes are shown and indexed only when the object is active,
            // yet still return true.
            interactionProxy.brewController = interactives[indexNum].GetComponent<BrewController>();
            proxyImage.sprite = interactionProxy.brewController.mySprite;
             proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                          proxyImage.sprite.rect.height/32.0f,1);
             if(interactionProxy.brewController.gameObject.activeSelf == true)
             {
                newProxy.transform.GetChild(0).gameObject.SetActive(true);
                interactionProxy.interactionIndex = indexNum;
             }
        }
        else if(interactivesType[indexNum] == "kiosk")
        {
            // A kiosk uses its training image's sprite and gets no node without one.
            interactionProxy.kioskController = interactives[indexNum].GetComponent<KioskController>();
            proxyImage.sprite = interactionProxy.kioskController.trainingImage.sprite;
 
            if(proxyImage.sprite == null)
            {
                return false;
            }

            proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                          proxyImage.sprite.rect.height/32.0f,1);
            if(interactionProxy.kioskController.gameObject.activeSelf == true)
            {
                newProxy.transform.GetChild(0).gameObject.SetActive(true);
                interactionProxy.interactionIndex = indexNum;
            }
        }
        else if(interactivesType[indexNum] == "respec")
        {
            interactionProxy.respecController = interactives[indexNum].GetComponent<RespecController>();
            proxyImage.sprite = interactionProxy.respecController.gameObject.GetComponent<SpriteRenderer>().sprite;
            if(proxyImage.sprite == null)
            {
                return false;
            }
            proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                          proxyImage.sprite.rect.height/32.0f,1);
            if(interactionProxy.respecController.gameObject.activeSelf == true)
            {
                newProxy.transform.GetChild(0).gameObject.SetActive(true);
                interactionProxy.interactionIndex = indexNum;
            }
        }
        else if(interactivesType[indexNum] == "door")
        {
            // A destroyed door that leads nowhere, or a door whose linked secret is not yet found,
            // gets no node.
            interactionProxy.doorController = interactives[indexNum].GetComponent<DoorController>();

            if(interactionProxy.doorController.doorBase.destroyed == true && interactionProxy.doorController.loadNewArea == null)
            {
                return false;
            }

            if(interactionProxy.doorController.secretLink != null && interactionProxy.doorController.secretLink.thisSecret.found == false)
            {
                return false;
            }
            
            
            // With no proxy sprites and one door part, that part's sprite is used. Otherwise
            // proxySprites[0] is used when the door is open and [1] when it is closed. In other
            // cases the image keeps its current sprite.
            if(interactionProxy.doorController.proxySprites.Count == 0 && interactionProxy.doorController.thisDoor.Count == 1)
            {
                proxyImage.sprite = interactionProxy.doorController.thisDoor[0].sprite;
                if(proxyImage.sprite == null)
                {
                    return false;
                }
                proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                            proxyImage.sprite.rect.height/32.0f,1);
            }
            else if(interactionProxy.doorController.proxySprites.Count > 0)
            {
                if(interactionProxy.doorController.doorBase.open == true)
                {
                    proxyImage.sprite = interactionProxy.doorController.proxySprites[0];
                }
                else
                {
                    proxyImage.sprite = interactionProxy.doorController.proxySprites[1];
                }
                 proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                            proxyImage.sprite.rect.height/32.0f,1);
            }

            newProxy.transform.GetChild(0).gameObject.SetActive(true);
            interactionProxy.interactionIndex = indexNum;
        }

        else if(interactivesType[indexNum] == "trap")
        {
            // A trap needs an enabled, found secret. Its icon is the linked trap's sprite.
            interactionProxy.trapController = interactives[indexNum].GetComponent<SecretController>();

            if(interactionProxy.trapController.thisSecret.disabled == true)
            {
                return false;
            }
            
            if(interactionProxy.trapController != null)
            {
                if(interactionProxy.trapController.thisSecret.found != true)
                {
                    return false;
                }
            }
 
            proxyImage.sprite = interactionProxy.trapController.triggerController.trapLink.GetComponent<SpriteRenderer>().sprite;

            if(proxyImage.sprite == null)
            {
                return false;
            }

            proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                          proxyImage.sprite.rect.height/32.0f,1);
            newProxy.transform.GetChild(0).gameObject.SetActive(true);
            interactionProxy.interactionIndex = indexNum;
        }
        else if(interactivesType[indexNum] == "toggle")
        {
            // Toggles that are used, not clickable or buried get no node.
            interactionProxy.toggleController = interactives[indexNum].GetComponent<ToggleController>();

            if(interactionProxy.toggleController.toggleBase.used == true || interactionProxy.toggleController.cannotBeClicked == true || 
            interactionProxy.toggleController.toggleBase.buried == true)
            {
                return false;
            }
 
            proxyImage.sprite = interactionProxy.toggleController.mySpriteRenderer.sprite;

            // With no sprite on the toggle's renderer, the first SpriteRenderer found going down
            // the first-child chain, up to four levels deep, is used.
            if(proxyImage.sprite == null)
            {
                if(interactionProxy.toggleController.transform.GetChild(0).transform.GetChild(0).GetComponent<SpriteRenderer>() != null)
                {
                    proxyImage.sprite = interactionProxy.toggleController.transform.GetChild(0).transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
                }
                else if(interactionProxy.toggleController.transform.GetChild(0).transform.GetChild(0).transform.GetChild(0).GetComponent<SpriteRenderer>() != null)
                {
                    proxyImage.sprite = interactionProxy.toggleController.transform.GetChild(0).transform.GetChild(0).transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
                }
                else
                {
                   proxyImage.sprite = interactionProxy.toggleController.transform.GetChild(0).transform.GetChild(0).transform.GetChild(0).transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
                }

                
            }
            

            proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                          proxyImage.sprite.rect.height/32.0f,1);
            newProxy.transform.GetChild(0).gameObject.SetActive(true);
            interactionProxy.interactionIndex = indexNum;
        }
        else if(interactivesType[indexNum] == "exit")
        {
            print(indexNum + " Exit");
            // An exit is shown only when active. Its loadNewArea.mySpriteRenderer value becomes
            // the sprite when set; otherwise the image keeps its current sprite.
            interactionProxy.loadNewArea = interactives[indexNum].GetComponent<LoadNewArea>();
            print("interactives name: " + interactives[indexNum].name);

            if(interactionProxy.loadNewArea.gameObject.activeSelf == true)
            {
                if(interactionProxy.loadNewArea.mySpriteRenderer != null)
                {
                    proxyImage.sprite = interactionProxy.loadNewArea.mySpriteRenderer;

                    proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                            proxyImage.sprite.rect.height/32.0f,1);

                    
                }
                newProxy.transform.GetChild(0).gameObject.SetActive(true);
                interactionProxy.interactionIndex = indexNum;
            }
        }
        else if(interactivesType[indexNum] == "plaque")
        {
            print("Stage2");
            // A plaque uses mySprite when set. Trigger-use and flee objects always use their
            // useSprite.
            interactionProxy.plaqueController = interactives[indexNum].GetComponent<PlaqueController>();
                if(interactionProxy.plaqueController.mySprite != null)
                {
                    proxyImage.sprite = interactionProxy.plaqueController.mySprite;
                    proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                            proxyImage.sprite.rect.height/32.0f,1);
                }
                newProxy.transform.GetChild(0).gameObject.SetActive(true);
                interactionProxy.interactionIndex = indexNum;
        }
        else if(interactivesType[indexNum] == "triggerUse")
        {
            print("Stage2");
            interactionProxy.triggerUseController = interactives[indexNum].GetComponent<TriggerUseController>();
                proxyImage.sprite = interactionProxy.triggerUseController.useSprite;
                proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                          proxyImage.sprite.rect.height/32.0f,1);
                newProxy.transform.GetChild(0).gameObject.SetActive(true);
                interactionProxy.interactionIndex = indexNum;
        }
        else if(interactivesType[indexNum] == "flee")
        {
            print("Stage2");
            interactionProxy.fleeController = interactives[indexNum].GetComponent<FleeController>();
                proxyImage.sprite = interactionProxy.fleeController.useSprite;
                proxyImage.transform.localScale = new Vector3(proxyImage.sprite.rect.width/32.0f,
                                                          proxyImage.sprite.rect.height/32.0f,1);
                newProxy.transform.GetChild(0).gameObject.SetActive(true);
                interactionProxy.interactionIndex = indexNum;
        }

        // True is also returned for types matching no branch and for inactive brewery, kiosk,
        // respec or exit objects.
        return true;
    }

    /// <summary>
    /// Destroys the secondary menus, after a short delay when this object is active so the delay
    /// can run as a coroutine, or at once when it is inactive.
    /// </summary>
    public void EmptyCharacterOptions()
    {
        if(this.gameObject.activeSelf == true)
        {
            StartCoroutine(EmptyCharacterOptionsIE());
        }
        else
        {
            for(int i = 0; i < tempCharacterMenus.Count; i++)
                {
                    GameObject.Destroy(tempCharacterMenus[i]);
                }
            
            tempCharacterMenus.Clear();
        }
    }

    public IEnumerator EmptyCharacterOptionsIE()
    {
        // WaitForSeconds runs on scaled time, so this resumes only while the time scale is above
        // zero.
        yield return new WaitForSeconds(0.01f);

         for(int i = 0; i < tempCharacterMenus.Count; i++)
                {
                    GameObject.Destroy(tempCharacterMenus[i]);
                }
            
            tempCharacterMenus.Clear();
    }

    public void CreateOutOfRangeMarker(Vector3 targetPosition)
    {
    }

    /// <summary>
    /// Forwards the chosen action to whatever node interactionProxy currently references.
    /// </summary>
    public void LinkItem(string actionType)
    {
        interactionProxy.ActivatEntityOption(actionType);
    }
}
