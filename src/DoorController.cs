/*
 * Drives one scene door: restores or registers its saved DoorBase, handles click-to-open, walks
 * the player over when the door is out of reach, and switches between open and closed states.
 * Awake matches the door to the scene's saved list by object name, so every later call works on
 * the shared saved record and changes persist. A click in range looks up the key in the group
 * inventory and either opens the disarm panel with time paused, for locked or pickaxe-blocked
 * doors, or toggles the door directly. Open doors use the Holding layer and open sprites, closed
 * ones Gates; linked secret and stash objects are updated as it opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DoorController : MonoBehaviour
{
    public SceneController sceneController;
    public List<Sprite> openSprites = new List<Sprite>();
    public List<Sprite> closedSprites = new List<Sprite>();

    public GameObject thePlayer;
    public GameObject myDoor;
    public string doorName;
    public string keyName;
    public GameObject entrance;
    public GameObject exitPoint;
    /// <summary>
    /// Base reach in world units; telekinesisRange is added at each check.
    /// </summary>
    public float clickdistance = 1.65f;
    public List<Sprite> proxySprites;
    /// <summary>
    /// Renderers whose sprites are swapped; a non-empty openSprites or closedSprites is indexed in
    /// step with this list and needs at least as many entries.
    /// </summary>
    public List<SpriteRenderer> thisDoor;
    public List<GameObject> disableTheseOnOpen = new List<GameObject>();
    /// <summary>
    /// Replaced in Awake by the scene's saved entry of the same name if one exists.
    /// </summary>
    public DoorBase doorBase = new DoorBase();
    public LoadNewArea loadNewArea;
    /// <summary>
    /// Mask for Gates and Holding, the layers of a closed and an open door, built in Start.
    /// </summary>
    public int checkMask;
    public StashController stashLink;
    public SecretController secretLink;
    public GameObject disableOnOpen;
    public MaterialType m_MaterialType;
    public AudioClip openSound;
    public AudioClip closeSound;
    public AudioClip destroySound;
    /// <summary>
    /// When set before OnMouseDown runs, skips the UI-pointer check and the walk lock; cleared
    /// after each handled click.
    /// </summary>
    public bool usingProxy;
    public bool allowPicking = true;
    public bool staysOpen;
    public bool startsOpen;
    public int lockDifficulty;

    public enum MaterialType
    {
        Cloth = 0,
        Paper = 1,
        Flesh = 2,
        Wood = 3,
        Iron = 4,
        Silver = 5,
        Coins = 6,
        Stone = 7,
        Bone = 8,
    }

    private void Awake()
    {
        // The object name is the save key, so two doors with one name in a scene share one record.
        doorName = this.name;
        sceneController = SceneController.sceneController;

        doorBase.doorName = doorName;
        //Init Doors from our SceneController. Make sure to keep it unique, we don't want every instance saved cross scenes, just because of similar door names.
        for (int i = 0; i < SceneController.sceneController.thisScene.sceneDoors.Count; i++)
        {
            if (SceneController.sceneController.thisScene.sceneDoors[i].doorName == doorName)
            {
                // Takes the saved object itself, so later changes to doorBase update the scene's
                // list.
                doorBase = SceneController.sceneController.thisScene.sceneDoors[i];
                // Int casts truncate toward zero: 3.7 gives 3 and -2.5 gives -2.
                doorBase.positionX = (int)gameObject.transform.position.x;
                doorBase.positionY = (int)gameObject.transform.position.y;
                // The inspector key name overrides the saved one.
                doorBase.keyName = keyName;
                if (doorBase.destroyed)
                {
                    // Start has not run yet, so myDoor is set here for StartDoorDestroyed's layer
                    // change.
                    myDoor = this.gameObject;
                    StartDoorDestroyed();
                }
                if (doorBase.open)
                {
                    if(entrance != null)
                        entrance.SetActive(true);
                }
                // Saved doors stop here, so startsOpen only applies to a door seen for the first
                // time.
                return;
            }
        }
        doorBase.keyName = keyName;
        doorBase.positionX = (int)gameObject.transform.position.x;
        doorBase.positionY = (int)gameObject.transform.position.y;
        // Added before startsOpen is applied, but the list holds this same object, so the open
        // flag is still saved.
        sceneController.thisScene.sceneDoors.Add(doorBase);

        if (startsOpen)
        {
            doorBase.open = true;
        }
        if (doorBase.destroyed)
        {
            StartDoorDestroyed();
        }
        // A new door that starts open reveals its linked secret at once.
        if(doorBase.open && !doorBase.destroyed && secretLink != null)
        {
            if (!secretLink.thisSecret.found)
            {
                SecretFound();
            }
        }
        


    }

    void Start()
    {
        thePlayer = Tracker.ST.player;
        myDoor = this.gameObject;
        checkMask = LayerMask.GetMask(new string[] { "Gates", "Holding" });
        // Applies open visuals to a door restored or started open; closed doors keep their
        // authored sprites and layer.
        CheckDoorStatus();
    }

    void OnBecameVisible()
    {
        // The nearby lists hold only visible doors; enabling here also re-enables a component that
        // StartDoorDestroyed switched off.
        sceneController.nearbyDoors.Add(this.gameObject);
        sceneController.nearbyDoorsController.Add(this);
        this.enabled = true;
    }

    void OnBecameInvisible()
    {
        sceneController.nearbyDoors.Remove(this.gameObject);
        sceneController.nearbyDoorsController.Remove(this);
        this.enabled = false;
    }

    public void OnWillRenderObject()
    {
        if (!doorBase.hidden)
        {
            // Runs on each camera render, so any frame the door is drawn marks it discovered
            // unless it is hidden.
            doorBase.discovered = true;
        }
    }

    public void OnMouseDown()
    {
        if (Tracker.ST.toggleLight.camping || Tracker.ST.partyController.spreading)
        {
            return;
        }
        if (!doorBase.destroyed && !Tracker.ST.uiController.aMenuIsOpen && !Tracker.ST.uiController.stashIsOpen)
        {
           // Proxy clicks skip the UI check; other clicks are ignored while the pointer is over
           // UI.
           if(usingProxy || !IsPointerOverUIObject())
            {
                Tracker.ST.gameVariables.tutorialObject = this.gameObject;
                Tracker.ST.uiController.doorController = this;
                // A zero direction makes this a point query at the player's position on Gates and
                // Holding; if the player stands on this door's collider the click is ignored.
                RaycastHit2D hitPlayer = Physics2D.Raycast(thePlayer.transform.position, Vector2.zero, 1f, checkMask);
                if (hitPlayer.collider != null && hitPlayer.collider.name.Contains(this.name))
                {
                    return;
                }
                Tracker.ST.playerController.CheckFlip(transform.position.x, Tracker.ST.player.transform.position.x);

                // With a telekinesis range of 2 the reach is 3.65 units; farther clicks are
                // handled in OnMouseUp.
                if (Vector2.Distance(thePlayer.transform.position, this.gameObject.transform.position) <= clickdistance + Tracker.ST.spellDetails.telekinesisRange)
                {
                    if (!usingProxy)
                        Tracker.ST.playerController.actionWalkLock = true;
                    //See if we have a key
                    bool keyFound = false;
                    ItemBase tempItem = null;
                    // A key found by name supplies the item and the sprite for the disarm panel's
                    // main button.
                    GameObject theKey = Parser.ReturnItemInGroupInv(doorBase.keyName);
                    Sprite mainButtonSprite = null;
                    if (theKey != null)
                    {
                        tempItem = theKey.GetComponent<ItemHolder>().itemBase;
                        keyFound = true;
                        mainButtonSprite = theKey.GetComponent<SpriteRenderer>().sprite;
                    }

                    //Locked?
                    Tracker.ST.uiController.disarmController.ResetControllers();
                    Tracker.ST.uiController.disarmController.doorController = this;
                    // Locked doors open the disarm panel in Locked mode and pause the game with
                    // timeScale 0 instead of opening here.
                    if (doorBase.locked)
                    {
                        Tracker.ST.partyController.SetDisarmButtons();
                        Tracker.ST.uiController.disarmController.gameObject.SetActive(true);
                        Tracker.ST.uiController.disarmController.SetButtonStates("Locked", doorBase.locked, keyFound, false, doorBase.requiresPickAxe, mainButtonSprite, tempItem);

                        //Stop Time
                        Time.timeScale = 0f;
                    }

                    Tracker.ST.playerController.StopPlayerMovement(false, false);
                    //Requires a pick axe?
                    if (doorBase.requiresPickAxe && !doorBase.hidden)
                    {
                        // A door both locked and pickaxe-blocked ends with the panel in Blocked
                        // mode, replacing the Locked setup above.
                        Tracker.ST.uiController.disarmController.gameObject.SetActive(true);
                        Tracker.ST.uiController.ToggleJoystick(false);
                        Tracker.ST.uiController.aFloatingMenuIsOpen = true;
                        Tracker.ST.uiController.ToggleButtonLineup();
                        Tracker.ST.uiController.aMenuIsOpen = true;
                        Tracker.ST.partyController.SetDisarmButtons();
                        Tracker.ST.uiController.disarmController.SetButtonStates("Blocked", doorBase.locked, keyFound, false, doorBase.requiresPickAxe, mainButtonSprite, tempItem);

                        //Stop Time
                        Time.timeScale = 0f;

                        // The pickaxe button shows at half alpha when no pickaxe is found and
                        // fully opaque when one is.
                        if (!Tracker.ST.gameVariables.CheckForPickAxe())
                        {
                            Tracker.ST.uiController.pickAxeButton.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, .5f);
                        }
                        else
                        {
                            Tracker.ST.uiController.pickAxeButton.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                        }
                    }

                    //No Locks
                    if (!doorBase.requiresPickAxe && !doorBase.locked && !doorBase.hidden)
                    {
                        // Only a door with no lock, no pickaxe need and not hidden toggles
                        // straight away; hidden doors do nothing on click.
                        OpenCloseDoor();
                    }
                }
                // Cleared even when out of range, so each proxy flag covers one click.
                usingProxy = false;
            }
        }
    }

    void OnMouseUp()
    {
        if (Tracker.ST.toggleLight.camping || Tracker.ST.partyController.spreading)
        {
            return;
        }
        if (SceneController.sceneController.disableAllClicking || SceneController.sceneController.clickingDeactivated)
        {
            return;
        }
        // Releases the walk lock taken in OnMouseDown; clicking is re-enabled only while the
        // disarm panel is closed.
        Tracker.ST.playerController.actionWalkLock = false;
        if (!Tracker.ST.uiController.disarmController.gameObject.activeSelf)
        {
            sceneController.disableAllClicking = false;
        }

        Tracker.ST.playerController.upClickDamper = 2;


        // A closed door clicked from beyond reach sends the player to it, provided
        // GF.GetSurroundingValidity accepts its position; moveToOpenDoor and moveToThisDoor record
        // the target.
        if (!doorBase.open && Vector2.Distance(thePlayer.transform.position, this.gameObject.transform.position) > clickdistance + Tracker.ST.spellDetails.telekinesisRange)
        {
            
            Tracker.ST.playerController.upClickDamper = 2;
            if (GF.GetSurroundingValidity(this.transform.position))
            {           
                Tracker.ST.playerController.clickPointFloat = this.transform.position;
                Tracker.ST.playerController.moveToOpenDoor = true;
                Tracker.ST.playerController.moveToThisDoor = this;
                Tracker.ST.playerController.movementList.Clear();
                Tracker.ST.playerController.GoToLocation();
            }
        }
        usingProxy = false;
    }

    /// <summary>
    /// Raycasts the current EventSystem at the mouse position and reports any UI hit; when the
    /// mouse button is not held and a gamepad south or west flag at index 1 or 2 is set, it returns
    /// false without the raycast.
    /// </summary>
    private bool IsPointerOverUIObject()
    {
        if (!Input.GetMouseButton(0))
        {
            if(Tracker.ST.keyMapperController.gpadSouth[1] || Tracker.ST.keyMapperController.gpadSouth[2] || Tracker.ST.keyMapperController.gpadWest[1] || Tracker.ST.keyMapperController.gpadWest[2])
            {
                return false;
            }
        }
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    

    /// <summary>
    /// Waits in scaled time, so the deactivation is held back while timeScale is 0.
    /// </summary>
    IEnumerator DisableDoor()
    {
        yield return new WaitForSeconds(.25f);
        this.gameObject.SetActive(false);

    }

    /// <summary>
    /// Puts the door in its open, destroyed look without sound: open sprites or none, Holding
    /// layer, linked objects hidden, entrance shown. A linked secret whose Awake has not run is
    /// initialised first so thisSecret can be marked destroyed and found. The component is then
    /// disabled.
    /// </summary>
    public void StartDoorDestroyed()
    {
        doorBase.open = true;
        for (int i = 0; i < thisDoor.Count; i++)
        {
            if (openSprites.Count > 0)
            {
                thisDoor[i].sprite = openSprites[i];
            }
            else
            {
                thisDoor[i].sprite = null;
            }
        }
        myDoor.layer = LayerMask.NameToLayer("Holding");
        if (disableOnOpen != null)
            disableOnOpen.SetActive(false);
        for (int i = 0; i < disableTheseOnOpen.Count; i++)
        {
            disableTheseOnOpen[i].SetActive(false);
        }
        if (entrance != null)
            entrance.SetActive(true);
        if (secretLink != null)
        {
            if (!secretLink.hasRun)
            {
                secretLink.Awake();
            }
            secretLink.thisSecret.destroyed = true;
            if (!secretLink.thisSecret.found)
            {
                SecretFound();
            }
        }
        this.enabled = false;
    }

    public void OpenCloseDoor()
    {
        Tracker.ST.uiController.pickAxeButton.gameObject.SetActive(false);
        // Opening needs a closed, intact, visible door; any other state falls to the closing
        // branch.
        if (!doorBase.open && !doorBase.destroyed && !doorBase.hidden)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(openSound, 1f * Tracker.ST.settingsController.masterSoundVolume);
            doorBase.open = true;
            // Opening a locked door clears the lock and shows an Unlocked popup.
            if (doorBase.locked)
            {
                doorBase.locked = false;
                StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Unlocked", this.transform, Vector3.zero, 1, 1f, Color.yellow, Color.black, true, false, .375f));
            }
            if (disableOnOpen != null)
                disableOnOpen.SetActive(false);
            for (int i = 0; i < disableTheseOnOpen.Count; i++)
            {
                disableTheseOnOpen[i].SetActive(false);
            }
            for (int i = 0; i < thisDoor.Count; i++)
            {
                if (openSprites.Count > 0)
                {
                    thisDoor[i].sprite = openSprites[i];
                }
                else
                {
                    thisDoor[i].sprite = null;
                }
            }
            myDoor.layer = LayerMask.NameToLayer("Holding");
            if (entrance != null)
                entrance.SetActive(true);
            if (secretLink != null)
            {
                // The secret's object is deactivated on every opening, before it is marked below.
                secretLink.gameObject.SetActive(false);
            }
            // Doors that break on opening are marked destroyed, reveal a linked stash, mark a
            // linked secret destroyed and found, play the destroy sound and stop being hidden.
            if (doorBase.destroyOnOpen || doorBase.pickAxeDestructible)
            {
                doorBase.destroyed = true;
                if (stashLink != null)
                {
                    stashLink.stashBase.hidden = false;
                    stashLink.SetVisiblity();
                }
                if(secretLink != null)
                {
                    secretLink.thisSecret.destroyed = true;
                    if (!secretLink.thisSecret.found)
                    {
                        SecretFound();
                    }
                }
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(destroySound, 1f * Tracker.ST.settingsController.masterSoundVolume);
                doorBase.hidden = false;
            }

            // Covers the intact open door; a destroyed one already reported its secret above.
            if (doorBase.open && !doorBase.destroyed && secretLink != null)
            {
                if (!secretLink.thisSecret.found)
                {
                    SecretFound();
                }
            }
            StartCoroutine(Tracker.ST.playerController.DetectFog(3f));
        }
        else if (doorBase.open && !staysOpen)
        {

            // Closing needs staysOpen false; it restores hidden objects, closed sprites (left
            // unchanged when closedSprites is empty), the entrance and the Gates layer, but leaves
            // the lock, stash and secret as they are.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(closeSound, 1f * Tracker.ST.settingsController.masterSoundVolume);
            doorBase.open = false;
            if (disableOnOpen != null)
                disableOnOpen.SetActive(true);
            for (int i = 0; i < disableTheseOnOpen.Count; i++)
            {
                disableTheseOnOpen[i].SetActive(true);
            }
            for (int i = 0; i < thisDoor.Count; i++)
            {
                if (closedSprites.Count > 0)
                {
                    thisDoor[i].sprite = closedSprites[i];
                }
            }
            if (entrance != null)
                entrance.SetActive(false);
            myDoor.layer = LayerMask.NameToLayer("Gates");
        }
    }

    public void CheckDoorStatus()
    {
        // Unlike OpenCloseDoor, this leaves the entrance and disableTheseOnOpen untouched.
        if (doorBase.open)
        {
            if (disableOnOpen != null)
                disableOnOpen.SetActive(false);

            for (int i = 0; i < thisDoor.Count; i++)
            {
                if (openSprites.Count > 0)
                {
                    thisDoor[i].sprite = openSprites[i];
                }
                else
                {
                    thisDoor[i].sprite = null;
                }
            }
            myDoor.layer = LayerMask.NameToLayer("Holding");
        }
    }

    public void UsePickAxeOnDoor()
    {
    }

    public void SecretFound()
    {
        // Needs secretLink set; every caller in this class checks it first.
        secretLink.SecretFound();
    }
}
