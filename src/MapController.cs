/*
 * Runs the map screen: while inMap is set, Update and OnGUI turn gamepad triggers, the scroll
 * wheel, stick, d-pad and keys into orthographic zoom and camera panning, and the pointer
 * callbacks handle mouse-drag panning, two-finger pinch zoom and waypoint placement.
 * PrepareToDropMarker arms placeMarker, and the next pointer release calls PlaceMarker, which
 * instantiates the marker and has FindPathToWaypoint fill movementList from the player's path
 * finder and snap the marker to the path's end. A double click or double tap chains these steps,
 * then closes the map and sends the player walking. The fields dragged, mousePressed, zooming and
 * lockOutDrag are shared between frame callbacks, event handlers and the FingerMonitor coroutine.
 * ShowSecretsFound separately fills the secret and ore counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The Image is required because OnBeginDrag copies its sprite onto the temporary drag icon.
/// </summary>
[RequireComponent(typeof(Image))]
public class MapController : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    [Header("Scripts")]
    public UIController uiController;

    [Header("Position Stuff")]
    public Vector3 dragOrigin;
    public Vector3 cameraOrigin;
    public Vector3 pos;
    /// <summary>
    /// Per-frame camera offset built from stick, d-pad and key input in Update.
    /// </summary>
    public Vector3 posJoy;
    public Vector3 movePos;
    /// <summary>
    /// Finger distance at the last pinch sample in FingerMonitor; each sample's zoom step is the
    /// change from this value.
    /// </summary>
    public float previousDistance;
    public Camera thisCamera;
    public Text mapName;
    /// <summary>
    /// Set by PointerDown when the left button is held and cleared in OnEndDrag; the pinch loop in
    /// FingerMonitor runs only while this stays true.
    /// </summary>
    public bool mousePressed;
    /// <summary>
    /// While zooming or lockOutDrag is set, OnDrag ignores movement. FingerMonitor clears zooming
    /// when its loop ends, but lockOutDrag stays set until OnGUI sees no touches.
    /// </summary>
    public bool zooming;

    public bool lockOutDrag;
    /// <summary>
    /// Update, OnGUI and FingerMonitor all do nothing while this is false.
    /// </summary>
    public bool inMap;

    public Button closeButton;
    public Button waypointButton;
    public Button walkerButton;

    [Header("Trial")]
    GameObject m_DraggingIcon;
    RectTransform m_DraggingPlane;

    /// <summary>
    /// Set by DoNotDrag and cleared by YouMayDrag; while set, PointerDown does nothing and
    /// PointerUp returns before any marker handling.
    /// </summary>
    public bool doNotDrag;
    /// <summary>
    /// Armed placement mode: when this is true, the next PointerUp places a waypoint at the release
    /// point.
    /// </summary>
    public bool placeMarker;
    public Sprite upMarker;
    public Sprite downMarker;
    public GameObject wayPointMarker;
    public GameObject wayPoint;
    public GameObject waypointIndicator;
    /// <summary>
    /// Filled by PlaceMarker in path order, with the marker's own WaypointChecker last at index 0.
    /// </summary>
    public List<WaypointChecker> wayPointList;
    public List<WaypointChecker> trackingList;
    public WaypointChecker dropTrail;
    public WaypointChecker dropTrack;
    public List<Vector2> movementList;

    public List<GameObject> cheatToggleGroup = new List<GameObject>();
    public List<Image> cheatToggleGroup2 = new List<Image>();

    public GameObject fakeWayPoint;

    public float dragSpeed = 1.0f;

    public float dragOrthMultiplier = 540.0f;

    /// <summary>
    /// Set by OnDrag so the PointerUp that ends a drag is consumed instead of placing or removing a
    /// marker.
    /// </summary>
    public bool dragged;
    public bool joystickAtRest;
    public List<GameObject> trails = new List<GameObject>();
    public List<GameObject> tracks = new List<GameObject>();

    private bool doubleclicking;

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        print("MOOOO");
        if (eventData.clickCount == 2)
        {
            // Only a second click in quick succession places a marker and walks; single clicks go
            // through PointerDown and PointerUp.
            PlacemMarkerAndGo();
        }
    }

    public void PlacemMarkerAndGo()
    {
        Debug.Log("double click");
        // Keeps PrepareToDropMarker from playing its arming sound during the double-click
        // sequence.
        doubleclicking = true;
        // If placeMarker was already armed, this call disarms it, but PlaceMarker below does not
        // check the flag and places the marker anyway.
        PrepareToDropMarker();
        PlaceMarker();
        if (wayPoint)
        {
            // Searches again, this time starting from the marker position that PlaceMarker snapped
            // to the end of the first path.
            FindPathToWaypoint();
        }

        if (wayPoint && movementList.Count > 0)
        {
            WalkToWaypoint();
        }

        doubleclicking = false;
    }

    public void Update()
    {
        if (inMap == false)
        {
            return;
        }

        float zoomFactor = 0.0f;

        // If both triggers are pressed, the right trigger wins because it is checked last.
        if (Tracker.ST.keyMapperController.gpadLTriggerValue > 0.0f)
        {
            zoomFactor = -1.0f;
        }

        if (Tracker.ST.keyMapperController.gpadRTriggerValue > 0.0f)
        {
            zoomFactor = 1.0f;
        }


        if (zoomFactor > 0.0f)
        {
            // The step is 5 divided by the current size, so it shrinks as the view zooms out: at
            // size 10 each frame zooms by 0.5, at size 40 by 0.125. The lower bound is the camera
            // controller's newOrthoSize and the upper bound is 40.
            thisCamera.orthographicSize =
                Mathf.Clamp(thisCamera.orthographicSize -
                            5.0f / thisCamera.orthographicSize, Tracker.ST.cameraController.newOrthoSize, 40.0f);
        }
        else if (zoomFactor < 0.0f)
        {
            thisCamera.orthographicSize =
                Mathf.Clamp(thisCamera.orthographicSize +
                            5.0f / thisCamera.orthographicSize, 4.25f, 40.0f);
        }

        if (fakeWayPoint.activeSelf)
        {
            // Index 1 of gpadWest centres the cursor marker on the screen, matching the
            // screen-centre point that PlaceMarker and PointerUp use when index 2 is set.
            // Otherwise the marker follows the mouse.
            if (Tracker.ST.keyMapperController.gpadWest[1])
            {
                fakeWayPoint.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0.0f);
                print("D");
            }
            else
            {
                print("S");
                fakeWayPoint.transform.position = Input.mousePosition;
            }
        }


        if (Tracker.ST.gameVariables.myVariables.cheatMode == true)
        {
            // Shift+C flips the fog blocker tilemap and every listed object and image, so pressing
            // it again restores the previous state.
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown("c"))
            {
                SceneController.sceneController.fogBlockerTilemap.gameObject.SetActive(
                    !SceneController.sceneController.fogBlockerTilemap.gameObject.activeSelf);
                for (int i = 0; i < cheatToggleGroup.Count; i++)
                {
                    cheatToggleGroup[i].SetActive(!cheatToggleGroup[i].activeSelf);
                }

                for (int i = 0; i < cheatToggleGroup2.Count; i++)
                {
                    cheatToggleGroup2[i].enabled = !cheatToggleGroup2[i].enabled;
                }
            }
        }

        if (Input.GetKeyUp(Tracker.ST.keyMapperController.skip) || Tracker.ST.keyMapperController.gpadSouth[0])
        {
            // Selects the walker button and sends it a submit event, which has the same effect as
            // pressing the button.
            EventSystem.current.SetSelectedGameObject(walkerButton.gameObject);

            ExecuteEvents.Execute(
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().gameObject,
                new BaseEventData(EventSystem.current),
                ExecuteEvents.submitHandler);
        }


        //Joystick Pannings
        bool mouseDragged = dragged;
        if (joystickAtRest)
        {
            float newX = 0.0f;
            float newY = 0.0f;

            if (Mathf.Abs(Tracker.ST.keyMapperController.gpadHorizontal) > 0.0f)
            {
                // Later assignments override earlier ones, so keys take priority over the d-pad,
                // and the d-pad over the stick. Unscaled delta time keeps panning going even when
                // Time.timeScale is 0.
                newX = Tracker.ST.keyMapperController.gpadHorizontal * 100.0f * Time.unscaledDeltaTime;
            }

            if (Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) > 0.0f)
            {
                newY = Tracker.ST.keyMapperController.gpadVertical * 100.0f * Time.unscaledDeltaTime;
            }

            if (Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadHorizontal) > 0.0f)
            {
                newX = Tracker.ST.keyMapperController.gpadDPadHorizontal * 100.0f * Time.unscaledDeltaTime;
            }

            if (Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadVertical) > 0.0f)
            {

                newY = Tracker.ST.keyMapperController.gpadDPadVertical * 100.0f * Time.unscaledDeltaTime;
            }

            if (Input.GetKey(Tracker.ST.keyMapperController.leftKey) || Input.GetKey("left"))
            {
                // Opposite keys cancel out: left moves the camera only when right is not held, and
                // the same holds for each of the other keys.
                if (Input.GetKey(Tracker.ST.keyMapperController.rightKey) == false && Input.GetKey("right") == false)
                {
                    newX = -85 * Time.unscaledDeltaTime;
                }
            }

            if (Input.GetKey(Tracker.ST.keyMapperController.upKey) || Input.GetKey("up"))
            {
                if (Input.GetKey(Tracker.ST.keyMapperController.downKey) == false && Input.GetKey("down") == false)
                {
                    newY = 85 * Time.unscaledDeltaTime;
                }
            }

            if (Input.GetKey(Tracker.ST.keyMapperController.downKey) || Input.GetKey("down"))
            {
                if (Input.GetKey(Tracker.ST.keyMapperController.upKey) == false && Input.GetKey("up") == false)
                {
                    newY = -85 * Time.unscaledDeltaTime;
                }
            }

            if (Input.GetKey(Tracker.ST.keyMapperController.rightKey) || Input.GetKey("right"))
            {
                if (Input.GetKey(Tracker.ST.keyMapperController.leftKey) == false && Input.GetKey("left") == false)
                {
                    newX = 85 * Time.unscaledDeltaTime;
                }
            }


            posJoy = new Vector2(newX, newY);
            // Dividing by (25 / s²) * s is the same as multiplying by s / 25. At size 10, one
            // second of key panning (85) moves the camera 85 * 0.4 = 34 world units, so panning
            // covers more ground when the view is zoomed out.
            posJoy = posJoy / ((25.0f / (thisCamera.orthographicSize * thisCamera.orthographicSize)) * thisCamera.orthographicSize);
            posJoy[2] = 0.0f;
            thisCamera.transform.position += posJoy;
            dragged = true;
        }


        // dragged is restored here to its value from before the pan block, so the value set in
        // the pan block above never reaches PointerUp. Only a mouse drag, which sets dragged
        // between frames, can make PointerUp ignore a release.
        dragged = mouseDragged;



        if (joystickAtRest == false)
        {
            // Checked only while false; it becomes true once all four axes are below 0.5 in
            // magnitude, and the pan block then runs on later frames.
            joystickAtRest = Mathf.Abs(Tracker.ST.keyMapperController.gpadHorizontal) < 0.5f &&
                Mathf.Abs(Tracker.ST.keyMapperController.gpadVertical) < 0.5f &&
                Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadHorizontal) < 0.5f &&
                Mathf.Abs(Tracker.ST.keyMapperController.gpadDPadVertical) < 0.5f;
        }


        // Gamepad index 0 acts as a pointer press and index 2 as a right-button release. The
        // cursor marker is not shown on Android.
        if (Tracker.ST.keyMapperController.gpadWest[0])
        {
            PointerDown();

            if (Tracker.ST.database.onAndroid == false)
            {
                fakeWayPoint.SetActive(true);
            }
        }


        if (Tracker.ST.keyMapperController.gpadWest[2])
        {
            PointerUp(true);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        PointerDown();
    }

    public void PointerDown()
    {
        if (doNotDrag)
        {
            return;
        }

        // The drag origin is recorded only for the left button, so a right-button press leaves the
        // previous drag origin in place.
        if (Input.GetMouseButton(0))
        {
            mousePressed = true;
            print("MousePressed: " + mousePressed);
            dragOrigin = Input.mousePosition;
            cameraOrigin = thisCamera.transform.position;
            GF.GetScreenPosMap(Input.mousePosition);
        }

        // Started on every press; the coroutine decides on its first frame whether this is a
        // double tap, a pinch or nothing.
        StartCoroutine(FingerMonitor());

        if (Input.GetMouseButton(1) && Tracker.ST.database.onAndroid == false)
        {
            fakeWayPoint.SetActive(true);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        bool isUsingRight = false;

        // A right-button release makes PointerUp toggle placement mode before it handles the
        // release point.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            isUsingRight = true;
        }

        PointerUp(isUsingRight);
    }

    public void PlaceMarker()
    {
        Vector3 Pos2 = Input.mousePosition;
        // With gamepad index 2 set, the screen centre is used instead of the mouse.
        if (Tracker.ST.keyMapperController.gpadWest[2])
        {
            Pos2 = Vector3Int.RoundToInt(new Vector3(Screen.width / 2, Screen.height / 2, 0.0f));
            Pos2 = GF.GetScreenPosMap(Pos2);
        }
        else
        {
            Pos2 = GF.GetScreenPosMap(Pos2);
        }

        // If the point lies on fog, the point is X-marked and the method stops before the existing
        // marker or its trails are touched.
        RaycastHit2D rayHit = Physics2D.Raycast(Pos2, Vector3.forward, 5.0f, Tracker.ST.gameVariables.fogMask);
        if (rayHit.collider)
        {
            print("Waypoint hit fog");
            GF.XMarkTarget(Pos2);
            return;
        }

        Destroy(wayPoint);

        for (int i = trails.Count - 1; i > -1; i--)
        {
            Destroy(trails[i]);
        }

        walkerButton.interactable = false;

        wayPoint = Instantiate(wayPointMarker, Pos2, Quaternion.identity);
        // The walker button is enabled only when the player is not camping.
        walkerButton.interactable = wayPoint ? Tracker.ST.toggleLight.camping == false : false;
        waypointIndicator.SetActive(true);
        wayPoint.SetActive(true);
        placeMarker = false;
        waypointButton.GetComponent<Image>().sprite = upMarker;
        // Fills movementList and moves the new marker to the last reachable cell of the path.
        FindPathToWaypoint();


        wayPointList.Clear();

        // Runs backwards over the path. On the first pass the marker's checker is inserted at the
        // front, and the Reverse below restores path order. For a three-point path: the loop
        // builds [marker, c3, c2, c1], and Reverse turns it into [c1, c2, c3, marker]. Each c has
        // myIndex i + 1 and the marker has myIndex 0. If the path is empty, the list stays empty.
        for (int i = movementList.Count - 1; i > -1; i--)
        {
            WaypointChecker newWaypoint = GF.DropTrail(movementList[i], Color.yellow, 999, 2.0f, true);
            wayPointList.Add(newWaypoint);
            newWaypoint.map = true;
            newWaypoint.myIndex = i + 1;

            if (i == movementList.Count - 1) //First waypoint before target
            {
                WaypointChecker targetWayPoint = wayPoint.GetComponent<WaypointChecker>();
                targetWayPoint.myIndex = 0;
                wayPointList.Insert(0, targetWayPoint);
            }
        }

        wayPointList.Reverse();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[49], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
    }

    public void PointerUp(bool isUsingRight)
    {
        // A release that ends a drag clears the flag and does nothing else.
        if (dragged)
        {
            dragged = false;
            return;
        }

        // The cursor marker is hidden unless the right button is still held.
        if(Input.GetMouseButton(1) == false)
        {
            if (fakeWayPoint)
            {
                fakeWayPoint.SetActive(false);
            }
        }

        

        if (doNotDrag)
        {
            return;
        }


        // A right-button or gamepad release toggles placement mode, so an armed right click places
        // a marker on the same release.
        if (isUsingRight)
        {
            PrepareToDropMarker();
        }

        Vector3 Pos2 = Input.mousePosition;
        if (Tracker.ST.keyMapperController.gpadWest[2])
        {
            Pos2 = Vector3Int.RoundToInt(new Vector3(Screen.width / 2, Screen.height / 2, 0.0f));
            Pos2 = GF.GetScreenPosMap(Pos2);
        }
        else
        {
            Pos2 = GF.GetScreenPosMap(Pos2);
        }

        if (wayPoint)
        {
            // Releasing on the marker's own position removes the marker, its trails and its
            // indicator. The sound plays only when placement mode is not armed.
            if (wayPoint.transform.position == Pos2)
            {
                if (placeMarker == false && wayPoint)
                {
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[50], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
                }
                
                Destroy(wayPoint);
                for (int i = trails.Count - 1; i > -1; i--)
                {
                    Destroy(trails[i]);
                }
                waypointIndicator.SetActive(false);
                walkerButton.interactable = false;
            }
        }

        // The marker is placed after the removal check, so if placement mode is armed, a release
        // on the old spot removes the old marker and then places a new one there.
        if (placeMarker)
        {
            PlaceMarker();
        }
    }




    public void OnBeginDrag(PointerEventData eventData)
    {
        // Drags that start over UI elements, or that use only the right button, create no drag
        // icon.
        if(Tracker.ST.uiController.IsPointerOverUIObject())
        {
            return;
        }
        
        if (Input.GetMouseButton(1) && Input.GetMouseButton(0) == false)
        {
            return;
        }

     

        m_DraggingIcon = new GameObject("icon");
        m_DraggingIcon.AddComponent<Image>().sprite = GetComponent<Image>().sprite;

        m_DraggingPlane = Tracker.ST.uiController.mainCanvas.transform as RectTransform;
    }

    public void OnDrag(PointerEventData data)
    {
        if (zooming || lockOutDrag)
        {
            return;
        }

        if (Input.GetMouseButton(1) && Input.GetMouseButton(0) == false)
        {
            return;
        }


        // The offset is multiplied by s / dragOrthMultiplier and then negated, so the map follows
        // the cursor. With the multiplier at 540 and size 10, a 54-pixel drag moves the camera 1
        // world unit the other way.
        pos = Input.mousePosition - dragOrigin;
        pos = pos / ((dragOrthMultiplier / (thisCamera.orthographicSize * thisCamera.orthographicSize)) * thisCamera.orthographicSize);
        pos *= -1;
        pos[2] = 0.0f;
        thisCamera.transform.position = cameraOrigin + pos;
        dragged = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Clearing this ends any running pinch loop in FingerMonitor.
        mousePressed = false;
        print("MousePressed: " + mousePressed);
        if (m_DraggingIcon != null)
        {
            Destroy(m_DraggingIcon);
        }
    }

    public IEnumerator FingerMonitor()
    {
        if (inMap == false)
        {
            yield break;
        }

        // On mobile, a second tap of the first touch takes the same route as a mouse double click.
        if (Tracker.ST.database.onAndroid || Tracker.ST.database.onApple)
        {
            if (Input.GetTouch(0).tapCount == 2)
            {
                PlacemMarkerAndGo();
                yield break;
            }
        }

        // With fewer than two fingers there is nothing to pinch, so the coroutine ends and the
        // gesture is left to drag handling.
        if (Input.touchCount < 2)
        {
            print("Hit the break");
            yield break;
        }

        lockOutDrag = true;
        zooming = true;

        // Two or more fingers start a pinch: drag is locked out and the starting distance becomes
        // the reference for the first sample.
        float startDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
        previousDistance = startDist;
        print("STARTING MAIN ZOOM CALCS");
        print("Starting Distance: " + startDist);

        float dist = 0;

        while (mousePressed)
        {
            if (Input.touchCount >= 2)
            {
                Vector2 finger1 = Input.GetTouch(0).position;
                Vector2 finger2 = Input.GetTouch(1).position;
                dist = Vector2.Distance(finger1, finger2);
                // Spreading the fingers makes this value negative and the view zooms in. For
                // example, going from 300 to 340 at size 10 gives -40 / 10 = -4, so the size drops
                // to 6, within the clamp from newOrthoSize to 40. On Android the step is halved to
                // -2.
                float distDiff = previousDistance - dist;

                //Tweeking for Android Zoom for better user control
                if (Tracker.ST.database.onAndroid)
                {
                    distDiff = distDiff / 2.0f;
                }   

                if (previousDistance != dist)
                {
                    thisCamera.orthographicSize =
                        Mathf.Clamp(thisCamera.orthographicSize +
                                    distDiff / thisCamera.orthographicSize, Tracker.ST.cameraController.newOrthoSize, 40.0f);
                }

                print(("Inout 0: " + Input.GetTouch(0).position.ToString()));
                print(("Inout 1: " + Input.GetTouch(1).position).ToString());
                print(("Distance Diff: " + distDiff.ToString()));
                print(("Previous Distance : " + previousDistance.ToString()));
                print(("Distance : " + dist.ToString()));

                // Each sample is measured against the previous sample, not against the start, so
                // the zoom builds up gradually while the fingers move.
                previousDistance = dist;
            }

            // The loop samples every 0.01 seconds of real time, independent of Time.timeScale,
            // until mousePressed is cleared.
            yield return new WaitForSecondsRealtime(.01f);

        }

        zooming = false;
        yield break;
    }

    public void OnGUI()
    {
        if (inMap == false)
        {
            return;
        }

        // Same zoom steps and bounds as the trigger zoom in Update: scrolling up zooms in and
        // scrolling down zooms out.
        float scrollDelta = Input.GetAxis("Mouse ScrollWheel");
        if (scrollDelta > 0.0f)
        {
            thisCamera.orthographicSize =
                Mathf.Clamp(thisCamera.orthographicSize -
                 5.0f / thisCamera.orthographicSize, Tracker.ST.cameraController.newOrthoSize, 40.0f);
        }
        else if (scrollDelta < 0.0f)
        {
            thisCamera.orthographicSize =
                Mathf.Clamp(thisCamera.orthographicSize +
                            5.0f / thisCamera.orthographicSize, 4.25f, 40.0f);
        }

        // Drag stays locked after a pinch until every finger has lifted.
        if (Input.touchCount == 0)
        {
            lockOutDrag = false;
        }
    }

    public void DoNotDrag()
    {
        doNotDrag = true;
    }

    public void YouMayDrag()
    {
        doNotDrag = false;
    }

    public void ShowSecretsFound()
    {
        int secretsFound = 0;
        int totalSecrets = 0;

        int totalOreFound = 0;
        int totalOre = 0;


        // Secrets of type Trap or Hazard are skipped. A secret counts only when the part of its
        // name before the first '/' matches the name of a child of secretContainer, so a name such
        // as "Cave/Chest" is checked as "Cave".
        if (SceneController.sceneController.thisScene.sceneSecrets.Count > 0)
        {
            for (int i = 0; i < SceneController.sceneController.thisScene.sceneSecrets.Count; i++)
            {
                if (SceneController.sceneController.thisScene.sceneSecrets[i].secretType.ToString() == "Trap" ||
                    SceneController.sceneController.thisScene.sceneSecrets[i].secretType.ToString() == "Hazard")
                {
                    continue;
                }

                string[] s =
                    SceneController.sceneController.thisScene.sceneSecrets[i].secretName.Split('/',
                        StringSplitOptions.None);

                bool myFind = false;

                for (int j = 0; j < SceneController.sceneController.secretContainer.transform.childCount; j++)
                {
                    if (s[0] == SceneController.sceneController.secretContainer.transform.GetChild(j).name)
                    {
                        myFind = true;
                    }
                }


                if (myFind)
                {
                    totalSecrets += 1;

                    if (SceneController.sceneController.thisScene.sceneSecrets[i].found == true)
                    {
                        secretsFound += 1;
                    }
                }

            }
        }

        if (SceneController.sceneController.thisScene.sceneDoors.Count > 0)
        {
            for (int i = 0; i < SceneController.sceneController.thisScene.sceneDoors.Count; i++)
            {
                DoorBase door = SceneController.sceneController.thisScene.sceneDoors[i];

                // Secret doors add to the same total and count as found once they are no longer
                // hidden.
                if (door.secret == true)
                {
                    totalSecrets += 1;

                    if (door.hidden == false)
                    {
                        secretsFound += 1;
                    }
                }
            }
        }

        foreach (StashController stash in SceneController.sceneController.allStashControllers)
        {

            if (stash.m_StashType.ToString() == "Ore")
            {
                totalOre += 1;
                if (stash.stashBase.found)
                {
                    totalOreFound += 1;
                }
            }
        }

        // Both labels show "found / total", for example "3 / 7".
        uiController.secretsFoundText.text = secretsFound.ToString() + " / " + totalSecrets.ToString();
        uiController.oreFoundText.text = totalOreFound.ToString() + " / " + totalOre.ToString();

    }

    public void PrepareToDropMarker()
    {
        // Nothing changes while the right button is held.
        if(Input.GetMouseButton(1))
        {
            return;
        }


        // Works as a toggle: a second call disarms placement mode, restores the up sprite and
        // plays the cancel sound.
        if (placeMarker)
        {
            placeMarker = false;
            waypointButton.GetComponent<Image>().sprite = upMarker;
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[29], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
            return;
        }

        if (doubleclicking == false)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[41], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        }
        placeMarker = true;
        waypointButton.GetComponent<Image>().sprite = downMarker;
        
    }

    /// <summary>
    /// Disarms placement mode and removes any marker, trails and indicator. The sound plays only if
    /// a marker existed.
    /// </summary>
    public void CancelMaker()
    {
        placeMarker = false;
        waypointButton.GetComponent<Image>().sprite = upMarker;
        if(wayPoint)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[50], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        }
        
        Destroy(wayPoint);
        for (int i = trails.Count - 1; i > -1; i--)
        {
            Destroy(trails[i]);
        }
        waypointIndicator.SetActive(false);
        walkerButton.interactable = false;
        Tracker.ST.playerController.upClickDamper = 2;
    }

    public void FindPathToWaypoint()
    {
        movementList.Clear();

        // Both the player position and the marker position are rounded to whole grid cells before
        // the search.
        int playerX = Mathf.RoundToInt(Tracker.ST.player.transform.position.x);
        int playerY = Mathf.RoundToInt(Tracker.ST.player.transform.position.y);

        Vector2Int newPos = new Vector2Int(Mathf.RoundToInt(wayPoint.transform.position.x), Mathf.RoundToInt(wayPoint.transform.position.y) );

        PlayerController controller = Tracker.ST.playerController;

        // The path finder's timeout is raised to 400 only for this search and is restored once the
        // results are copied.
        int holdTimeOut = controller.findPaths.timeOutLimit;
        controller.findPaths.timeOutLimit = 400;
        Vector3Int playerPOs = new Vector3Int(playerX, playerY, 0);

        int blockingMask = LayerMask.GetMask("Obstructions", "Ceiling", "Gates", "MinorObstructions", "HeroBlocker");

        RaycastHit2D rayHit = Physics2D.Raycast(newPos, Vector3.forward, 5.0f, blockingMask);

  

        // When the target cell is on a blocking layer, FindPath is called with an extra true
        // argument.
        if (rayHit.collider != null )
        {
            controller.findPaths.FindPath(false, controller.myEntityController.entityStats, playerPOs, newPos,
                null, null, true);
        }
        else
        {
            controller.findPaths.FindPath(false, controller.myEntityController.entityStats, playerPOs, newPos,
                null, null);
        }

        movementList.Clear();
        movementList.AddRange(controller.findPaths.closedList);
        controller.findPaths.timeOutLimit = holdTimeOut;

        // No path found: the marker and its trails are removed, the walker button is disabled, and
        // the target cell is X-marked.
        if (movementList.Count == 0)
        {
            Destroy(wayPoint);
            for (int i = trails.Count - 1; i > -1; i--)
            {
                Destroy(trails[i]);
            }

            walkerButton.interactable = false;
            GF.XMarkTarget(new Vector3(newPos.x, newPos.y, 0.0f));
            return;
        }

        // The marker snaps to the path's last cell. The list is then reversed and its new last
        // entry is dropped. For a closedList of [A, B, C, D], the marker moves to D and
        // movementList becomes [D, C, B].
        Vector2 wayPointPos = movementList[movementList.Count - 1];
        Vector3 wayPointVect = wayPointPos;
        wayPoint.transform.position = wayPointVect;
        movementList.Reverse();
        movementList.RemoveAt(movementList.Count - 1);
    }

    public void WalkToWaypoint()
    {
        if (!wayPoint)
        {
            return;
        }
        CloseDelayWalk();        
    }

    /// <summary>
    /// The map camera is first moved far away, and the map is toggled one frame later at end of
    /// frame.
    /// </summary>
    public void CloseDelay()
    {
        Tracker.ST.uiController.mapCamera.transform.position = new Vector3(10000.0f, 10000.0f, -23);
        StartCoroutine(CloseDelayIE());
    }

    public void CloseDelayWalk()
    {
        Tracker.ST.uiController.mapCamera.transform.position = new Vector3(10000.0f, 10000.0f, -23);
        StartCoroutine(CloseDelayWalkIE());
    }

    public IEnumerator CloseDelayIE()
    {
        yield return new WaitForEndOfFrame();
        Tracker.ST.uiController.ToggleMap();
        yield break;
    }

    public IEnumerator CloseDelayWalkIE()
    {
        yield return new WaitForEndOfFrame();
        Tracker.ST.uiController.ToggleMap();
        if (wayPoint)
        {
            // The marker position becomes the player's target only if the marker still exists;
            // otherwise GoToLocation uses whatever clickPointFloat already held.
            Tracker.ST.playerController.clickPointFloat = wayPoint.transform.position;
        }

        Tracker.ST.playerController.GoToLocation(true);

        yield break;
    }
}
