using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InteractionProxy : MonoBehaviour
{
    /// <summary>
    /// Handle to the running grow or shrink coroutine. Both kinds write the same scale, so the old
    /// one is stopped before a new one starts.
    /// </summary>
    public IEnumerator expandProxy;
    public RectTransform thisRect;
    public Image mySprite;
    public Image myChildsImage;

    public DoorController doorController;
    public ToggleController toggleController;
    public StashController stashController;
    public KioskController kioskController;
    public RespecController respecController;
    public BrewController brewController;
    public EntityController entityController;
    public LoadNewArea loadNewArea;
    public PlaqueController plaqueController;
    public SecretController trapController;
    public TriggerUseController triggerUseController;
    public FleeController fleeController;

    /// <summary>
    /// Position of this button's target in interactionJoystick.interactives. Update and
    /// ExpandProxy2 index that list only when this value is within its count.
    /// </summary>
    public int interactionIndex;

    /// <summary>
    /// Set by ExpandProxy2 and cleared by ReduceProxy2. While it is true, Update moves the shared
    /// highlighter each frame.
    /// </summary>
    public bool highlighterOnMe;
    public bool singleX;


    public void Update()
    {
        if (highlighterOnMe)
        {
            // Checking against Count - 1 before indexing means a list that has shrunk skips the
            // update instead of throwing.
            if (interactionIndex <= Tracker.ST.uiController.interactionJoystick.interactives.Count - 1)
            {
                // Unity's object truth test skips entries that are null or destroyed.
                if(Tracker.ST.uiController.interactionJoystick.interactives[interactionIndex])
                {
                    // The target's world position is projected through the game camera every
                    // frame, so the highlighter follows it as the camera or the target moves.
                    Tracker.ST.uiController.interactionJoystick.selectionHighlighterRect.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(Tracker.ST.uiController.interactionJoystick.interactives[interactionIndex].transform.position);

                }

            }
        }
    }


    public void ExpandProxy()
    {
        print("EXPAND PROXY 1");
        // Outside Android the call does nothing while the cursor is hidden; on Android it always
        // proceeds. ExpandProxy2 is the entry point without this check.
        if (Tracker.ST.database.onAndroid == false)
        {
            if (Cursor.visible == false)
            {
                return;
            }
        }

        print("EXPAND PROXY 2");
        ExpandProxy2();
    }

    public void ExpandProxy2()
    {
        // Captured before any branch below overwrites interactionProxy, so the later check can
        // tell whether the selection actually changed.
        InteractionProxy prevProxy = Tracker.ST.uiController.interactionJoystick.interactionProxy;
        print("EXPAND BUTTON 2");
        Tracker.ST.uiController.interactionJoystick.EmptyCharacterOptions();

        // This is an else-if chain, so only the first match in this order claims the selection:
        // entity, open door, toggle, stash, brew, respec, kiosk, use-trigger, trap, flee. A door
        // that is closed, has no entrance or is out of reach falls through to the later checks.
        if (entityController != null)
        {
            // Stored so that ActivatEntityOption can later open talk or shop on this entity.
            Tracker.ST.uiController.interactionJoystick.placeHolderEntity = entityController;

            // Every option button in the interaction menu is reset to white before this entity's
            // menus are chosen.
            for (int i = 0; i < Tracker.ST.uiController.interactionMenu.transform.childCount; i++)
            {
                Tracker.ST.uiController.interactionMenu.transform.GetChild(i).GetComponent<Image>().color = Color.white;
            }

            List<GameObject> newMenus = new List<GameObject>();

            // Menu 0 goes with dialogue and menu 1 with a shop, so an entity with both gets both,
            // in that order.
            if (entityController.myDialogue != null)
            {
                newMenus.Add(Tracker.ST.uiController.interactionJoystick.characterMenus[0]);
            }

            if (entityController.shopController != null)
            {
                newMenus.Add(Tracker.ST.uiController.interactionJoystick.characterMenus[1]);
            }

                

            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }

        else if (doorController != null && doorController.entrance != null && doorController.doorBase.open == true)
        {
            // Converting to Vector2 drops z, so reach is measured in the 2D plane. For example, a
            // player at (0,0) and a door at (3,4) are 5 apart, which needs a clickdistance of at
            // least 5.
            if (Vector2.Distance(Tracker.ST.player.transform.position, doorController.gameObject.transform.position) <= doorController.clickdistance)
            {
                Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
                Tracker.ST.uiController.interactionJoystick.placeHolderEntrance = doorController;
            }
        }

        else if (toggleController != null)
        {
            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }

        else if (stashController != null)
        {
            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }

        else if (brewController != null)
        {
            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }

        else if (respecController != null)
        {
            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }

        else if (kioskController != null)
        {
            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }

        else if (triggerUseController != null)
        {
            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }

        else if (trapController != null)
        {
            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }

        else if (fleeController != null)
        {
            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }



        // The grow restarts only when the selection moved to this button, so repeated calls while
        // it is already selected leave a running animation alone.
        if (prevProxy != this)
        {
            if (expandProxy != null)
            {
                StopCoroutine(expandProxy);
            }

            // 1.75 is the selected scale, and ExpandButton treats exactly 1.75 as the signal to
            // claim the selection.
            expandProxy = ExpandButton(1.75f, 10);
            StartCoroutine(expandProxy);
        }
            
            

        // This runs even when no branch above claimed the selection, so the highlighter still
        // moves to this target.
        if (interactionIndex <= Tracker.ST.uiController.interactionJoystick.interactives.Count - 1)
        {
            Tracker.ST.uiController.interactionJoystick.selectionHighlighter.SetActive(true);
            highlighterOnMe = true;
            Tracker.ST.uiController.interactionJoystick.selectionHighlighterRect.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(Tracker.ST.uiController.interactionJoystick.interactives[interactionIndex].transform.position);

            if (entityController != null)
            {
                // Shows an orange outline of size 10 at half alpha while the entity is selected.
                // ReduceProxy2 replaces it with a hidden blue one.
                ToggleOutine(entityController, new Color(255f / 255f, 0.66f, 0f / 255f, 255f / 255f),10,0.5f,true);
            }
        }
    }


    public void ReduceProxy()
    {
        print("REDUCE PROXY 1");
        // Same cursor gate as ExpandProxy; ReduceProxy2 skips it.
        if (Tracker.ST.database.onAndroid == false)
        {
            if (Cursor.visible == false)
            {
                return;
            }
        }

        print("REDUCE PROXY 2");
        ReduceProxy2();
    }

    public void ReduceProxy2()
    {
        print("REDUCE PROXY 2b");

        Tracker.ST.uiController.interactionJoystick.selectionHighlighter2.SetActive(false);

        print("THIS!");

        // Any grow still running is stopped so it does not compete with the shrink to scale 1.
        if (expandProxy != null)
        {
            StopCoroutine(expandProxy);
        }

        expandProxy = ExpandButton(1, 10);
        StartCoroutine(expandProxy);


        // While the stash is open the main highlighter stays on; otherwise it is hidden.
        if (Tracker.ST.uiController.stashIsOpen == false)
        {
            Tracker.ST.uiController.interactionJoystick.selectionHighlighter.SetActive(false);
        }

        if (entityController != null)
        {
            ToggleOutine(entityController, new Color(0f / 255f, 0f / 255f, 255f / 255f, 255f / 255f), 5, 1f, false);
        }


        // Stops Update from repositioning the highlighter for this button.
        highlighterOnMe = false;
    }


    public void ActivateProxy()
    {
        print("ACTIVATING PROXY");
        // Unlike ExpandProxy2, these are independent ifs, so every attached controller receives
        // the use, in this order. usingProxy is set before each handler call so the handler sees
        // it during that call.
        if (doorController != null)
        {
            doorController.usingProxy = true;
            doorController.OnMouseDown();
        }

        if (trapController != null)
        {
            trapController.triggerController.trapLink.usingProxy = true;
            trapController.triggerController.trapLink.OnMouseDown();
        }

        if (toggleController != null)
        {
            toggleController.OnMouseDown();

            // Once the toggle has run, the player's action walk lock is released.
            Tracker.ST.playerController.actionWalkLock = false;
        }

        if (loadNewArea != null)
        {
            loadNewArea.usingProxy = true;
            loadNewArea.OnMouseDown();
        }

        if (entityController != null)
        {
            print("||||||||||||||||||||||||||||||||||||||||||");
            entityController.usingProxy = true;
            entityController.OnMouseDown();

            // Hides the outline after the entity's handler runs, unless the handler has cleared
            // entityController.
            if (entityController != null)
            {
                ToggleOutine(entityController, new Color(0f / 255f, 0f / 255f, 255f / 255f, 255f / 255f), 5, 1f, false);
            }
        }

        if (brewController != null)
        {
            brewController.OnMouseDown();
        }

        if (respecController != null)
        {
            // Respec, use-trigger and message-board plaques are driven through OnMouseUp; the
            // others go through OnMouseDown.
            respecController.OnMouseUp();
        }

        if (kioskController != null)
        {
            kioskController.usingProxy = true;
            kioskController.OnMouseDown();
        }

        if (triggerUseController != null)
        {
            triggerUseController.usingProxy = true;
            triggerUseController.OnMouseUp();
        }

        if (fleeController != null)
        {
            fleeController.usingProxy = true;
            fleeController.OnMouseDown();
        }

        if (plaqueController != null)
        {
            if (plaqueController.isMessageBoard == true)
            {
                plaqueController.OnMouseUp();
            }

            // A plaque's OnMouseDown fires when singleX is set or when gamepad west or south entry
            // 0 is true.
            if (singleX == true || Tracker.ST.keyMapperController.gpadWest[0] || Tracker.ST.keyMapperController.gpadSouth[0])
            {
                plaqueController.OnMouseDown();
            }
        }

        if (stashController != null)
        {
            stashController.usingProxy = true;
            // The stash opens directly when it has no trap, the trap is disabled or the trap's
            // object is inactive, and usingProxy is then cleared. Otherwise the use goes to the
            // trap and usingProxy stays set.
            if (stashController.trapController == null || stashController.trapController.disabled == true || stashController.trapController.gameObject.activeSelf == false)
            {
                stashController.OnMouseDown();
                stashController.usingProxy = false;
            }
            else
            {
                stashController.trapController.OnMouseDown();
            }
        }

        // The map button is recognised by its GameObject name, so renaming it in the scene stops
        // the map from toggling.
        if (gameObject.name == "MapObject")
        {
            Tracker.ST.uiController.ToggleMap();
        }
    }



    private IEnumerator ExpandButton(float destinationSize, float speed)
    {
        print ("EXPAND BUTTON");
        // A size of exactly 1.75 means grow: the button's sibling index becomes selectedIndex and
        // the button claims the selection. Any other size shrinks, and releases the selection only
        // if this button still holds it and the disc is not in motion.
        if (destinationSize == 1.75f)
        {
            Tracker.ST.uiController.interactionJoystick.selectedIndex = gameObject.transform.GetSiblingIndex();
            Tracker.ST.uiController.interactionJoystick.interactionProxy = this;
        }
        else if (Tracker.ST.uiController.interactionJoystick.interactionProxy == this)
        {
            if (Tracker.ST.uiController.interactionJoystick.discInMotion == false)
            {
                Tracker.ST.uiController.interactionJoystick.interactionProxy = null;

                print("Made null 1");
            }
        }

        // currentSizeX is tracked apart from the clamped scale, so MoveTowards steps from the
        // unclamped value.
        float currentSizeX = thisRect.localScale.x;

        // Steps use speed times unscaled delta, so the animation runs while the game is paused or
        // slowed. For example, going from 1 to 1.75 at speed 10 covers 0.75 in roughly 0.075 s.
        // The loop ends when the target is reached or the scale is 0.
        while (thisRect.localScale.x != destinationSize && thisRect.localScale.x != 0)
        {
            currentSizeX = Mathf.MoveTowards(currentSizeX, destinationSize, speed * Time.unscaledDeltaTime);
            // x and y are clamped to the range 0.5–2, and z stays at 1.
            thisRect.localScale = new Vector3(Mathf.Clamp(currentSizeX, 0.5f, 2), Mathf.Clamp(currentSizeX, 0.5f, 2), 1); 
            yield return new WaitForSecondsRealtime(0.01f);
        }

        // The second highlighter is placed on this button only after a grow finishes.
        if (destinationSize == 1.75f)
        {
            Tracker.ST.uiController.interactionJoystick.selectionHighlighter2.SetActive(true);
            Tracker.ST.uiController.interactionJoystick.selectionHighlighter2.transform.position = transform.position;
        }

            

        // Growing a plaque button on Android opens its text in the alert scroll, raised by 50 ×
        // canvasScale × dpiValue, unless the plaque is a message board. Shrinking any plaque
        // button cycles the alert and returns it to alertStartPos.
        if (plaqueController != null)
        {
            if (destinationSize > 1)
            {
                if (plaqueController.isMessageBoard == false && Tracker.ST.database.onAndroid == true)
                {
                    Tracker.ST.uiController.alertScroll.GetComponent<RectTransform>().localPosition = new Vector3(Tracker.ST.uiController.alertStartPos[0], 50 * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue, 0);
                    print("Opening Alert from InteractionProxy");
                    if (plaqueController.multipleMessages == false)
                    {
                        Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(plaqueController.plaqueMessage, 0, false, "", false, false, false, null, true);
                    }

                    else
                    {
                        Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(plaqueController.plaqueMessages[plaqueController.readIndex], 0, false, "", false, false, false, null, true);
                    }
                        


                    plaqueController.CheckAchievements();
                    // readIndex advances and wraps after each showing. For example, with 3
                    // messages it goes from 2 to 3, and 3 is reset to 0.
                    plaqueController.readIndex = plaqueController.readIndex + 1;
                    if (plaqueController.readIndex >= plaqueController.plaqueMessages.Count)
                    {
                        plaqueController.readIndex = 0;
                    }
                }

            }
            else
            {
                Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().ClickCycle();
                Tracker.ST.uiController.alertScroll.GetComponent<RectTransform>().localPosition = new Vector3(Tracker.ST.uiController.alertStartPos[0], Tracker.ST.uiController.alertStartPos[1], 0);
            }
        }

        print("Finished expanding icon");
    }


    public void ToggleOutine(EntityController eC, Color outlineColor, float outlineSize, float alphaValue, bool enableThis)
    {
        // The sprite comes from this proxy's entityController at frame
        // entityShadows.animationNumber, so the outline matches the current frame. Every call in
        // this class passes that same controller as eC.
        eC.outlinerSpriteRenderer.sprite = entityController.mySprites[entityController.entityShadows.animationNumber];

        if (enableThis == true)
        {
            eC.outlinerSpriteRenderer.gameObject.SetActive(true);
        }
        else
        {
            eC.outlinerSpriteRenderer.gameObject.SetActive(false);
        }

        // Outline colour, size and alpha reach the material through property identifiers held in
        // gameVariables.
        eC.outlinerSpriteRenderer.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, outlineColor);
        eC.outlinerSpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, outlineSize);
        eC.outlinerSpriteRenderer.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, alphaValue);

        // The body sprite's flip is mirrored so the outline faces the same way.
        if (eC.mySpriteRenderer.flipX == true)
        {
            eC.outlinerSpriteRenderer.flipX = true;
        }
        else
        {
            eC.outlinerSpriteRenderer.flipX = false;
        }
    }


    public void ActivatEntityOption(string actionType)
    {
        // Menu choices are matched by exact string: TalkToggle, EnterToggle or ShopToggle. Any
        // other string does nothing.
        if (actionType == "TalkToggle")
        {
            // placeHolderEntity was set by ExpandProxy2 when this entity was selected.
            Tracker.ST.uiController.currentTalker = Tracker.ST.uiController.interactionJoystick.placeHolderEntity.gameObject;
            Tracker.ST.uiController.TalkToggle();

            if (entityController != null)
            {
                ToggleOutine(entityController, new Color(0f / 255f, 0f / 255f, 255f / 255f, 255f / 255f), 5, 1f, false);
            }
        }

        else if (actionType == "EnterToggle")
        {
            // The door's entrance is enabled before loading. The door's loadNewArea is also stored
            // in this proxy's field, so later ActivateProxy calls trigger it as well.
            doorController.entrance.SetActive(true);
            loadNewArea = doorController.loadNewArea;
            loadNewArea.usingProxy = true;
            loadNewArea.OnMouseDown();
        }

        else if (actionType == "ShopToggle")
        {
            Tracker.ST.uiController.currentTalker = Tracker.ST.uiController.interactionJoystick.placeHolderEntity.gameObject;
            Tracker.ST.uiController.TalkToggle();
            // Talk opens first, then the shop for the entity held by the book controller.
            Tracker.ST.uiController.ToggleShop(Tracker.ST.uiController.bookController.entityController);

            if (entityController != null)
            {
                ToggleOutine(entityController, new Color(0f / 255f, 0f / 255f, 255f / 255f, 255f / 255f), 5, 1f, false);
            }
        }
    }


}
