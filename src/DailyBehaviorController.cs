/*
 * Drives a townsperson through a daily schedule of path points, picking the point whose index
 * matches the current time of day and moving, hiding or showing the character as the step changes.
 * Start collects the schedule, works out the current, previous and next step and places the
 * character through InitiateLocation. Update then watches for the step to change, settles where
 * the character should stand, starts the walk and sets visibility. The step counters and
 * waitOneCycle are shared by these methods, so the order of updates inside the step-change block
 * matters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DailyBehaviorController : MonoBehaviour
{
    public DayNightController dnController;
    /// <summary>
    /// Schedule points in child order; index i is the step for time-of-day fraction i/(Count-1).
    /// </summary>
    public List<TownsfolkPaths> myPaths = new List<TownsfolkPaths>();
    public EntityController entityController;
    /// <summary>
    /// Step before the current one, wrapping to the last index; set when the step changes.
    /// </summary>
    public int previousTimeStep;
    public int currentTimeStep;
    /// <summary>
    /// Step handled by the last step-change pass, used to detect a change; HaveIArrived reads it
    /// before it is overwritten.
    /// </summary>
    public int lastTimeStep;
    public int nextTimeStep;
    /// <summary>
    /// Set by InitiateLocation so that the next step change skips arrival snapping and visibility
    /// once.
    /// </summary>
    public bool waitOneCycle;
    public Vector2 nextTargetLocation = new Vector2(0, 0);
    public Vector3 bedLocation;
    public float sleepYOffset;
    public string bedColor;
    public bool bedFlipped;
    public bool isInBed;
    public bool completedAction;
    public GameObject pathTemplate;
    public GameObject myBed;

    void Awake()
    {
        if (!entityController.dailyBehaviors)
        {
            enabled = false;
        }
        dnController = Tracker.ST.dayNightController;
    }

    public void Start()
    {
        // Every path group whose name contains this object's name contributes its children, so two
        // matching groups are merged in holder order.
        for (int i = 0; i < SceneController.sceneController.townsfolkPathHolder.childCount; i++)
        {
            if (SceneController.sceneController.townsfolkPathHolder.GetChild(i).name.Contains(gameObject.name))
            {
                for (int ii = 0;
                    ii < SceneController.sceneController.townsfolkPathHolder.GetChild(i).transform.childCount;
                    ii++)
                {
                    myPaths.Add(SceneController.sceneController.townsfolkPathHolder.GetChild(i).transform.GetChild(ii).gameObject
                        .GetComponent<TownsfolkPaths>());
                }
            }
        }

        if (myPaths.Count == 0)
        {
            return;
        }

        // Example: 40 points at time 0.5 gives floor(0.5 * 39) = 19, with neighbours 18 and 20.
        currentTimeStep = (int) Mathf.Floor(dnController.currentTimeOfDay * (myPaths.Count - 1));
        // Starting lastTimeStep one behind the current step makes the first Update see a change
        // and run the full step-change pass.
        lastTimeStep = currentTimeStep - 1;
        nextTimeStep = currentTimeStep + 1;
        if (lastTimeStep == -1)
        {
            lastTimeStep = myPaths.Count - 1;
        }

        if (nextTimeStep == myPaths.Count)
        {
            nextTimeStep = 0;
        }

        previousTimeStep = lastTimeStep;
        entityController.pos = myPaths[currentTimeStep].thisLocation;
        nextTargetLocation = new Vector2(myPaths[currentTimeStep].thisLocation.x, myPaths[currentTimeStep].thisLocation.y);
        
        InitiateLocation();
    }

    void Update()
    {
        if (!entityController.dailyBehaviors) return;
        if (myPaths.Count == 0)
        {
            return;
        }

        currentTimeStep = (int) Mathf.Floor(dnController.currentTimeOfDay * (myPaths.Count - 1));
        // Clamp guards a time of day at or past 1, which would give an index of Count-1 or more.
        currentTimeStep = Mathf.Clamp(currentTimeStep, 0, myPaths.Count - 1);
        if (currentTimeStep != lastTimeStep)
        {
            completedAction = false;
            nextTargetLocation = new Vector2(myPaths[currentTimeStep].thisLocation.x, myPaths[currentTimeStep].thisLocation.y);
            if (!waitOneCycle)
            {
                // Runs while lastTimeStep still holds the old step, so it can snap the character
                // to where the previous step should have left them.
                HaveIArrived();
            }
            CheckInsideOutside();
            if (myPaths.Count == 0)
            {
                return;
            }

            currentTimeStep = Mathf.Clamp(currentTimeStep, 0, myPaths.Count - 1);
            // Location states are compared by enum name, so the walk only starts when the step's
            // area matches the loaded scene's area.
            if (entityController.pos != myPaths[currentTimeStep].thisLocation && myPaths[currentTimeStep].m_locationState.ToString() == SceneController.sceneController.m_locationState.ToString())
            {
                StartCoroutine(entityController.GoToDailyLocation());
            }

            if (!waitOneCycle)
            {
                if (myPaths[currentTimeStep].m_locationState.ToString() == SceneController.sceneController.m_locationState.ToString())
                {
                    EnableVisibility();
                }
                else if (!WasIAtADoor())
                {
                    DisableVisibility();
                }
            }

            previousTimeStep = currentTimeStep - 1;
            nextTimeStep = currentTimeStep + 1;
            if (previousTimeStep == -1)
            {
                previousTimeStep = myPaths.Count - 1;
            }

            if (nextTimeStep == myPaths.Count)
            {
                nextTimeStep = 0;
            }

            // Recorded last so the whole pass runs once per step change.
            lastTimeStep = currentTimeStep;
            waitOneCycle = false;
        }
    }

    public void DisableVisibility()
    {
        entityController.mySpriteRenderer.enabled = false;
        entityController.myShadowSpriteRenderer.enabled = false;
        entityController.myCollider.enabled = false;

        if (entityController.actionAlert != null) entityController.actionAlert.SetActive(false);
        if (entityController.chatBubble)
        {
            entityController.chatBubble.gameObject.SetActive(false);
        }
    }

    public void EnableVisibility()
    {
        // A character lying in bed keeps its sprite, shadow and collider hidden, while its chat
        // bubble is still turned back on.
        if (!isInBed)
        {
            entityController.mySpriteRenderer.enabled = true;
            entityController.myShadowSpriteRenderer.enabled = true;
            entityController.myCollider.enabled = true;
            if (entityController.actionAlert != null) entityController.actionAlert.SetActive(true);
        }

        //Only set Sprite Sort Order if the Sprite is actually visible
        if (entityController.mySpriteRenderer.isVisible)
        {
            entityController.SetCharacterLayer();
        }

        if (entityController.chatBubble)
        {
            entityController.chatBubble.gameObject.SetActive(true);
        }
    }

    public void HaveIArrived()
    {
        // If the previous walk did not end on its point and both steps share an area, the
        // character is snapped rather than left mid-route.
        if (gameObject.transform.position != myPaths[lastTimeStep].thisLocation &&
            myPaths[lastTimeStep].m_locationState.ToString() == myPaths[currentTimeStep].m_locationState.ToString())
        {
            if (WasIAtADoor())
            {
                // On a door step the character jumps ahead to the next point and is shown,
                // skipping the walk through the door.
                this.transform.position = myPaths[nextTimeStep].thisLocation;
                entityController.pos = myPaths[nextTimeStep].thisLocation;
                entityController.walkCounter = -1;
                EnableVisibility();
            }
            else
            {
                gameObject.transform.position = myPaths[lastTimeStep].thisLocation;
                entityController.pos = myPaths[lastTimeStep].thisLocation;
                entityController.walkCounter = -1;
            }
        }
        else if (gameObject.transform.position != myPaths[lastTimeStep].thisLocation &&
                 myPaths[lastTimeStep].m_locationState.ToString() != myPaths[currentTimeStep].m_locationState.ToString())
        {
            gameObject.transform.position = myPaths[currentTimeStep].thisLocation;
            entityController.pos = myPaths[currentTimeStep].thisLocation;
            entityController.walkCounter = -1;
        }

        // Leaving a step that does not enter a bed removes the bed object and clears the in-bed
        // state.
        if (!myPaths[lastTimeStep].enterBed)
        {
            Destroy(myBed);
            isInBed = false;
        }
    }

    public void InitiateLocation()
    {
        // Begins from the saved entity position, always at depth -1.
        entityController.gameObject.transform.position = new Vector3(entityController.entityState._lookup_entityLocX, entityController.entityState._lookup_entityLocY, -1);
        entityController.pos = entityController.gameObject.transform.position;
        if (gameObject.transform.position != myPaths[nextTimeStep].thisLocation)
        {
            gameObject.transform.position = myPaths[previousTimeStep].thisLocation;
            // If almost no global time has passed since the state was saved, the saved position is
            // kept instead of the previous step's point.
            if (Tracker.ST.dayNightController.globalTime - entityController.entityState.globalTimeRecorded < 0.01f)
            {
                this.transform.position = new Vector3(entityController.entityState._lookup_entityLocX, entityController.entityState._lookup_entityLocY, -1);
            }

            // Step index rounded on a fixed 40-step scale and wrapped at 39, so it can differ from
            // currentTimeStep, which is floored over Count-1.
            int centerTime = Mathf.RoundToInt(Tracker.ST.dayNightController.currentTimeOfDay * 40);
            Vector3 previousLocation = myPaths[previousTimeStep].thisLocation;
            Vector3 currentLocation = myPaths[currentTimeStep].thisLocation;
            // Example: at time 0 both indices are 0; centerTime wraps to 39 and both route ends
            // become point 39.
            if (centerTime == currentTimeStep && !WasIAtADoor())
            {
                centerTime--;
                if (centerTime == -1)
                {
                    centerTime = 39;
                }

                previousLocation = myPaths[centerTime].thisLocation;
                currentLocation = myPaths[centerTime].thisLocation;
            }

            if (myPaths[previousTimeStep].m_locationState == myPaths[currentTimeStep].m_locationState &&
                (int) Tracker.ST.dayNightController.m_locationState == (int) myPaths[previousTimeStep].m_locationState)
            {
                // A successful trial run fills the test pather's closed list with the route
                // between the two points, used to place the character partway along it.
                if (GF.TestRun(false, previousLocation, (Vector2)currentLocation, entityController, 99))
                {
                    if (Tracker.ST.testPather.closedList.Count > 0)
                    {
                        // The index grows with the time elapsed since the last increment, so a
                        // later load lands further along the route.
                        Vector3 testCoordinate = (Vector3)Tracker.ST.testPather.closedList[FindDifferenceBetweenPoints(Tracker.ST.testPather.closedList.Count)];
                        testCoordinate[2] = -1;
                        gameObject.transform.position = testCoordinate;
                        entityController.pos = testCoordinate;
                        entityController.TurnOffAnimations();
                        if (myPaths[currentTimeStep].m_locationState.ToString() == SceneController.sceneController.m_locationState.ToString())
                        {
                            StartCoroutine(entityController.GoToDailyLocation());
                        }
                    }
                    else
                    {
                        // A trial with an empty route, a failed trial, or a change of area all
                        // fall back to the current step's point.
                        gameObject.transform.position = myPaths[currentTimeStep].thisLocation;
                        entityController.pos = gameObject.transform.position;
                    }
                }
                else
                {
                    gameObject.transform.position = myPaths[currentTimeStep].thisLocation;
                    entityController.pos = gameObject.transform.position;
                }
            }
            else
            {
                gameObject.transform.position = myPaths[currentTimeStep].thisLocation;
                entityController.pos = gameObject.transform.position;
            }

            // Tells the next step change in Update to skip HaveIArrived and visibility once.
            waitOneCycle = true;
            if (myPaths[currentTimeStep].m_locationState.ToString() == SceneController.sceneController.m_locationState.ToString())
            {
                EnableVisibility();
            }
            else
            {
                DisableVisibility();
            }
        }

    }

    public void CheckInsideOutside()
    {
    }

    public int FindDifferenceBetweenPoints(int closeListCount)
    {
        // Example: a between-increments value of 0.5 gives floor(8) = 8, clamped to 4 when the
        // route has 5 points.
        return Mathf.RoundToInt(Mathf.Clamp(Mathf.Floor(Tracker.ST.dayNightController.GetTimeBetweenTimeIncrements() * 16), 0, closeListCount - 1));
    }

    public bool WasIAtADoor()
    {
        // Checks only the current step, whether it enters or exits a door.
        if (myPaths[currentTimeStep].enterDoor || myPaths[currentTimeStep].exitDoor)
        {
            return true;
        }

        return false;
    }
}
