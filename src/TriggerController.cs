/*
 * Drives a configurable scene trigger whose behaviour is chosen by method names held in strings.
 * TriggerInitiate runs at once, or after initialDelay through TriggerInitiateIE. It first resolves
 * an optional target object by name or by reflection on the UI controller, then calls the method
 * named in invokeFunction on this GameObject through Invoke or SendMessage. Most remaining methods
 * take no parameters and read their inputs from the shared generic fields (inputName, inputName2,
 * inputInt, amount, amount2, genericBool to genericBool3, listOfStrings, locationPos), so they can
 * be named in those strings. onThisTrigger records that the trigger has fired; it blocks repeat
 * firing and gates Update, which repeats invokeFunctionOnConstant on a checkRate timer. Actions
 * chain by activating otherTriggers or by calling invokeSecondaryFunction through SendMessage, and
 * entity actions find objects by exact child name through GetEntity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode.Examples.DialogueGraph;
using UnityEngine.Playables;
using UnityEngine.UI;

public class TriggerController : MonoBehaviour
{
    /// <summary>
    /// Used in two ways: as the set of objects that SetObjectActive, SetObjectActive2 and
    /// SetControllerHelpers switch on or off, and with slot 0 as a result holder that SendAMessage
    /// returns and that the combat helpers near the end read or write.
    /// </summary>
    public List<GameObject> multipleObjects = new List<GameObject>();
    /// <summary>
    /// Assigned only in OnBecameVisible, so OnBecameInvisible and CheckForEntities depend on that
    /// callback having run first.
    /// </summary>
    SceneController sceneController;
    /// <summary>
    /// Method on this GameObject that TriggerInitiate calls by name; null or empty means the
    /// trigger fires its side effects (quest notice, tutorial object) without an action and without
    /// setting onThisTrigger.
    /// </summary>
    public string invokeFunction;
    /// <summary>
    /// Follow-up method name sent through SendMessage by the check methods (counters, quests,
    /// countdown) once their condition is met.
    /// </summary>
    public string invokeSecondaryFunction;
    /// <summary>
    /// Method that Update calls again every checkRate seconds once the trigger has fired.
    /// </summary>
    public string invokeFunctionOnConstant;
    /// <summary>
    /// Seconds between repeats in Update; 0 makes the repeat run on every enabled frame.
    /// </summary>
    public float checkRate;
    public float checkTimer;
    public string invokeFunctionOnLeave;
    public bool initiateOtherTriggers;
    /// <summary>
    /// A non-zero value sends TriggerInitiate down the coroutine path, which waits this many
    /// seconds and is the only path that disables the trigger itself.
    /// </summary>
    public float initialDelay;
    public float invokeDelay;
    public bool combatStart;
    public bool universal;
    /// <summary>
    /// Read with neverDisable: the delayed activation path and DisableTrigger deactivate this
    /// GameObject only when disableFirstTime is set and neverDisable is not.
    /// </summary>
    public bool disableFirstTime;
    public bool neverDisable;
    /// <summary>
    /// Checked by CheckCounter and CheckBool, which otherwise deactivate this GameObject once their
    /// condition is met.
    /// </summary>
    public bool neverDisableEvenOnCompletion;
    public bool disableOnLeave;
    /// <summary>
    /// Set when the invokeFunction has been dispatched; while true, a second TriggerInitiate skips
    /// the action unless triggerByUse is set, and Update only runs while it is true.
    /// </summary>
    public bool onThisTrigger;
    public bool hasUpdate;
    /// <summary>
    /// In TriggerInitiate and CheckForItem, true means activate otherTriggers;
    /// CheckQuestPhaseCompletion and CheckHasQuest activate them only when it is false;
    /// CheckCounter sets it to true when its counter is met.
    /// </summary>
    public bool activateOtherTrigger;
    /// <summary>
    /// When set, each activation replaces inputGameObject with the scene object found by this name.
    /// </summary>
    public string findName;

//b
    [TextArea(5, 25)]
    public string inputName;
    public List<string> listOfStrings;
    public string inputName2;
    /// <summary>
    /// 9999 means reflectionGameObject names a GameObject field; any other value is an index into a
    /// List&lt;GameObject&gt; field of that name.
    /// </summary>
    public int reflectionGameObjectIndex = 9999;


    //n
    public int inputInt;
    public List<int> listOfInts;
    public List<Sprite> sprites;
    public List<string> spritesPaths;
    public List<bool> bools;
    public List<string> strings;
    public float amount;
    public float amount2;
    public bool genericBool;
    public bool genericBool2;
    public bool genericBool3;
    /// <summary>
    /// Shared colour whose alpha Update and LeftTrigger overwrite; FadeToOrFromColor also uses it
    /// as the fade colour, so those uses affect each other.
    /// </summary>
    public Color alpahaValue = new Color(1, 1, 1, 0);

    //go
    public GameObject inputGameObject;
    /// <summary>
    /// Name of a public field on the UI controller, read by reflection when the trigger activates.
    /// </summary>
    public string reflectionGameObject;

    //other objects
    public Vector3 locationPos;
    public QuestTrigger questTrigger;
    public PlayableDirector director;
    public DialogueGraph dialogue;
    public BoxCollider2D colliderBounds;
    public SpriteRenderer revealObject;
    public IEnumerator currentCoroutine;
    public List<TriggerController> otherTriggers;
    public TriggerController otherTrigger;
    public List<AudioClip> audioClips = new List<AudioClip>();
    public SecretController secretLink;
    public TrapController trapLink;
    /// <summary>
    /// When true, the immediate activation path records this GameObject as the tutorial object; the
    /// delayed path records it regardless.
    /// </summary>
    public bool setTutorialObj = true;

    public Light lightLink;
    /// <summary>
    /// Lets TriggerInitiate dispatch invokeFunction again even after onThisTrigger is set.
    /// </summary>
    public bool triggerByUse;
    public bool tempTriggererd;
    /// <summary>
    /// When true, the trigger's name is stored in the scene's _lookup_triggersToEnable after it
    /// fires, once per name.
    /// </summary>
    public bool addToEnableList;
    /// <summary>
    /// Read by ActivateThisTrap, which clears onThisTrigger so the trigger can be fired again.
    /// </summary>
    public bool removeOnThisAfterTriggered;
    /// <summary>
    /// Chooses SendMessage, which runs the action within this call, over Invoke, which schedules it
    /// after invokeDelay.
    /// </summary>
    public bool makeInstant;

    public void Update()
    {
        // Nothing repeats until the trigger has fired; being enabled alone is not enough.
        if (!onThisTrigger) return;

        // The timer counts down only for a positive rate; e.g. checkRate 2 fires roughly every 2
        // seconds of scaled time, because deltaTime is subtracted each frame and the timer is
        // reset to 2 when it reaches 0.
        if (checkRate > 0)
        {
            checkTimer -= (1 * Time.deltaTime);
        }
        if (checkTimer <= 0 || checkRate == 0)
        {
            checkTimer = checkRate;
            if (invokeFunctionOnConstant != null && invokeFunctionOnConstant != "")
            {
                // Invoke schedules by name; if invokeDelay exceeds checkRate, several scheduled
                // calls can be pending at once.
                Invoke(invokeFunctionOnConstant, invokeDelay);
                onThisTrigger = true;
            }

            if(revealObject != null)
            {
                revealObject.enabled = true;
                // Alpha falls linearly with distance to the player, using inputInt as the radius:
                // with inputInt 5 and a distance of 2 the alpha is 1 - 2/5 = 0.6, and at 5 or more
                // it is 0 or below; inputInt must be non-zero for a finite value.
                alpahaValue.a = 1 - (Vector2.Distance(revealObject.gameObject.transform.position, Tracker.ST.player.transform.position) / inputInt);
                revealObject.color = alpahaValue;
            }
            
        }
    }

    public void PutEntityToSleep()
    {
        // Matching is by substring, so every entity whose name contains any listed string is put
        // to sleep and flagged as sleeping.
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            for (int e = 0; e < SceneController.sceneController.allEntities.Count; e++)
            {
                if (SceneController.sceneController.allEntities[e].name.Contains(listOfStrings[i]))
                {
                    SceneController.sceneController.allEntities[e].PutToSleep();
                    SceneController.sceneController.allEntities[e].entityState.sleeping = true;
                }
            }
        }
    }

    public void SetFollowRate()
    {
        Tracker.ST.playerController.distanceThreshold = amount;
    }

    public void TriggerInitiate()
    {
        // Any non-zero delay hands the whole activation to TriggerInitiateIE; that path always
        // uses Invoke, ignores makeInstant and addToEnableList, and always sets the tutorial
        // object.
        if(initialDelay != 0)
        {
            StartCoroutine(TriggerInitiateIE());
        }
        else
        {
            print(name + " was Activated");

            if (findName != "" && findName != null)
            {
                inputGameObject = GameObject.Find(findName);
            }
            // Reflection reads the named public field from the UI controller's runtime type; e.g.
            // with index 3 the field must be a List<GameObject> and element 3 becomes the target.
            if (reflectionGameObject != "" && reflectionGameObject != null && reflectionGameObjectIndex == 9999)
            {
                inputGameObject = ((GameObject)Tracker.ST.uiController.GetType().GetField(reflectionGameObject).GetValue(Tracker.ST.uiController)).gameObject;
            }
            else if (reflectionGameObject != "" && reflectionGameObject != null && reflectionGameObjectIndex != 9999)
            {
                inputGameObject = ((List<GameObject>)Tracker.ST.uiController.GetType().GetField(reflectionGameObject).GetValue(Tracker.ST.uiController))[reflectionGameObjectIndex].gameObject;
            }
            // Re-enables Update for triggers that use the repeating action.
            if (hasUpdate) enabled = true;
            // First activation fires; later ones only fire when triggerByUse is set.
            if (!onThisTrigger || triggerByUse)
            {
                print("Hit a Trigger:" + name);
                if (invokeFunction != "" && invokeFunction != null)
                {
                    if (!makeInstant) Invoke(invokeFunction, invokeDelay);
                    else SendMessage(invokeFunction);
                    if(addToEnableList)
                    {
                        // The name is added only if absent, so repeated firing leaves one entry.
                        if (!SceneController.sceneController.thisScene._lookup_triggersToEnable.Contains(name)) SceneController.sceneController.thisScene._lookup_triggersToEnable.Add(name);
                    }
                    // Set only after an action was dispatched, so a trigger without invokeFunction
                    // stays re-fireable.
                    onThisTrigger = true;
                    if (activateOtherTrigger)
                    {
                        for (int i = 0; i < otherTriggers.Count; i++)
                        {
                            // Unity's null check skips unassigned or destroyed entries.
                            if (otherTriggers[i])
                            {
                                otherTriggers[i].gameObject.SetActive(true);
                            }
                        }
                    }
                }
            }

            // The quest notice runs on every activation, whether or not the action fired.
            if (questTrigger)
            {
                questTrigger.LocationTrigger();
            }

            if(setTutorialObj)
            {
                Tracker.ST.gameVariables.tutorialObject = gameObject;
            }
        }
    }

    public IEnumerator TriggerInitiateIE()
    {
        // WaitForSeconds uses scaled time, so a timeScale of 0 holds the activation here.
        yield return new WaitForSeconds(initialDelay);
        print(name + " was Activated");
        if (findName != "" && findName != null)
        {
            inputGameObject = GameObject.Find(findName);
        }
        if (reflectionGameObject != "" && reflectionGameObject != null && reflectionGameObjectIndex == 9999)
        {
            inputGameObject = ((GameObject)Tracker.ST.uiController.GetType().GetField(reflectionGameObject).GetValue(Tracker.ST.uiController)).gameObject;
        }
        else if (reflectionGameObject != "" && reflectionGameObject != null && reflectionGameObjectIndex != 9999)
        {
            inputGameObject = ((List<GameObject>)Tracker.ST.uiController.GetType().GetField(reflectionGameObject).GetValue(Tracker.ST.uiController))[reflectionGameObjectIndex].gameObject;
        }
        if (hasUpdate) enabled = true;
        if (!onThisTrigger || triggerByUse)
        {
            print("Hit a Trigger");
            if (invokeFunction != "" && invokeFunction != null)
            {
                // Always scheduled with invokeDelay on this path, whatever makeInstant says.
                Invoke(invokeFunction, invokeDelay);
                onThisTrigger = true;
                if (activateOtherTrigger)
                {
                    for (int i = 0; i < otherTriggers.Count; i++)
                    {
                        otherTriggers[i].gameObject.SetActive(true);
                    }
                }
            }
        }

        if (questTrigger)
        {
            questTrigger.LocationTrigger();
        }

        // Only the delayed path deactivates itself here; the immediate path relies on
        // DisableTrigger for the same rule.
        if (disableFirstTime && !neverDisable)
        {
            gameObject.SetActive(false);
        }

        Tracker.ST.gameVariables.tutorialObject = gameObject;
    }

    void InitiateTriggerIfActive()
    {
        // Checks only this object's own active flag, not whether a parent is inactive.
        if (gameObject.activeSelf) TriggerInitiate();
    }

    void OnBecameVisible()
    {
        // Unity calls this when a renderer on this object becomes visible to any camera; the
        // controller is cached here for OnBecameInvisible and CheckForEntities.
        sceneController = SceneController.sceneController;
        sceneController.nearbyTriggers.Add(gameObject);
        sceneController.nearbyTriggerController.Add(this);

        // Enabling turns Update back on, though it still does nothing until onThisTrigger is set.
        enabled = true;
    }

    void OnBecameInvisible()
    {
        // Removes one matching entry from each list, pairing the Add calls made when the object
        // became visible.
        sceneController.nearbyTriggers.Remove(gameObject);
        sceneController.nearbyTriggerController.Remove(this);

        enabled = false;
    }

    public void SetScene()
    {
        SceneController.sceneController.sceneName = inputName;
    }

    public void MakeUnderground()
    {
        // Sets the scene type from inputName, then fades the sun towards opaque black, passing
        // amount to the transition coroutine.
        Tracker.ST.dayNightController.SetSceneType(inputName);
        StartCoroutine(Tracker.ST.dayNightController.TransitionSunColor(new Color(0, 0, 0, 1), amount));
    }

    public void EntityFaceEntity()
    {
        // "Player" overrides any lookup result; if either entity cannot be found the method
        // returns without flipping.
        inputGameObject = GetEntity(inputName);
        if(inputName == "Player")
        {
            inputGameObject = Tracker.ST.player;
        }
        if (inputGameObject == null) return;
        EntityController inputEntityController = inputGameObject.GetComponent<EntityController>();
        GameObject secondEntity = GetEntity(inputName2);
        if (inputName2 == "Player")
        {
            secondEntity = Tracker.ST.player;
        }
        if (secondEntity == null) return;
        // Passes the second entity's x and the first entity's own x so CheckFlip can turn it
        // towards the second.
        inputEntityController.CheckFlip(secondEntity.transform.position.x, inputEntityController.gameObject.transform.position.x);
    }

    public void ToggleAnimBool()
    {
        print("OTGGLING ANIUM BOOL!!!");
        // For the player, the movement floats are zeroed before the bool is set on the player's
        // Animator.
        if (inputName == "Player")
        {
            inputGameObject = Tracker.ST.player;
            Tracker.ST.playerController.anim.SetFloat("MoveX", 0);
            Tracker.ST.playerController.anim.SetFloat("MoveY", 0);
        }
        else inputGameObject = GetEntity(inputName);
        inputGameObject.GetComponent<Animator>().GetBool(listOfStrings[0]);
        // Sets the Animator bool named by listOfStrings[0] to genericBool; the target needs an
        // Animator component.
        inputGameObject.GetComponent<Animator>().SetBool(listOfStrings[0], genericBool);
    }

    public void TransitionAnimBool()
    {
        inputGameObject = GetEntity(inputName);
        if (inputName == "Player")
        {
            inputGameObject = Tracker.ST.player;
        }
        inputGameObject.GetComponent<Animator>().GetBool(listOfStrings[0]);
        inputGameObject.GetComponent<Animator>().GetBool(listOfStrings[1]);
        // Two Animator bools change in one call: listOfStrings[0] to genericBool and
        // listOfStrings[1] to genericBool2.
        inputGameObject.GetComponent<Animator>().SetBool(listOfStrings[0], genericBool);
        inputGameObject.GetComponent<Animator>().SetBool(listOfStrings[1], genericBool2);
    }

    public void RetargetCamera()
    {
        // Target order: inputGameObject, then a GetEntity lookup by inputName, then the player
        // only when inputName is "Player"; otherwise the camera is left alone.
        GameObject targetObject = inputGameObject;
        if (inputGameObject == null)
        {
            targetObject = GetEntity(inputName);
        }
        if (targetObject == null)
        {
            if(inputName == "Player")
            {
                targetObject = Tracker.ST.player;
            }
            else
            {
                return;
            }
        }
        print("Retargeting Camera");
        Tracker.ST.cameraController.followTarget = targetObject;
        // amount becomes the follow speed along with the new target.
        Tracker.ST.cameraController.cameraMoveSpeed = amount;
    }

    public void SetCameraMoveSpeed()
    {
        Tracker.ST.cameraController.cameraMoveSpeed = amount;
    }

    public void OpenDialogue()
    {
        // Clicks are blocked before the scroll opens; genericBool2 is passed as doNotShowScroll,
        // and genericBool true leaves player movement running.
        SceneController.sceneController.disableAllClicking = true;
        Tracker.ST.playerController.upClickDamper = 2;
        ScrollController sc = Tracker.ST.uiController.dialogueScroll.GetComponent<ScrollController>();
        sc.doNotShowScroll = genericBool2;
        sc.OpenScroll(dialogue);
        if (!genericBool) StopMovement();
    }

    void SetHeroName()
    {
    }

    public void AutoSave()
    {
        // Runs when the stored "AutoSave" preference equals 1, or always when genericBool forces
        // it.
        if(PlayerPrefs.GetFloat("AutoSave") == 1 || genericBool)
        {
            print("AUTOAVING!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            Tracker.ST.uiController.loadingScreen.SetActive(false);
            Tracker.ST.database.autoSaving = true;
            Tracker.ST.database._savingOrLoading = "Save";

            // The autosave flags are set before SetSaveIndex is called with 11.
            Tracker.ST.database.SetSaveIndex(11);
        }
    }

    public void DisableAllClicking()
    {
        // The player leaves stealth before clicking is blocked.
        if (Tracker.ST.playerController.myEntityController.entityState.hidden)
        {
            Tracker.ST.playerController.StealthBypass(false);
        }
        SceneController.sceneController.disableAllClicking = true;
        Tracker.ST.playerController.upClickDamper = 2;
        // Destroy is deferred to the end of the frame, so every child is still enumerated while
        // this loop runs.
        foreach (Transform child in Tracker.ST.uiController.questAlertHolder)
        {
            Destroy(child.gameObject);
        }
        Tracker.ST.gameVariables.SetDropDownsInteractable(false);
        Tracker.ST.mapController.CancelMaker();
    }

    void TriggerTimeline()
    {
        print("Playing Timeline");
        SceneController.sceneController.disableAllClicking = true;
        Tracker.ST.playerController.upClickDamper = 2;
        // inputGameObject must carry a PlayableDirector; clicks are blocked before playback
        // starts.
        inputGameObject.GetComponent<PlayableDirector>().Play();
    }

    public void PetrifyEntity()
    {
        GameObject targetObject = inputGameObject;
        // The explicit target wins; listOfStrings[0] is looked up only when no object is assigned.
        if (targetObject == null) targetObject = GetEntity(listOfStrings[0]);
        if (targetObject == null) return;
        EntityController targetController = targetObject.GetComponent<EntityController>();

        print("Petrifying: " + targetObject.name);
        // The state flag and the "Petrified" Animator bool are both set from genericBool.
        targetController.entityState.petrified = genericBool;
        targetController.anim.SetBool("Petrified", genericBool);
        print(genericBool);
        print(targetController.entityState.petrified);
        print(targetController.anim.GetBool("Petrified"));
    }

    public void ActivateAndPlace()
    {
        GameObject targetObject = inputGameObject;
        if (targetObject == null) targetObject = GetEntity(listOfStrings[0]);
        if (targetObject == null) return;

        // The position is set before SetActive, so the object is already placed when it becomes
        // active.
        targetObject.transform.position = locationPos;
        targetObject.gameObject.SetActive(genericBool);
    }

    public void ToggleObject()
    {
        print("Toggling Object");
        inputGameObject.SetActive(genericBool);
    }

    public void DisableTrigger()
    {
        // Covers the immediate activation path only; with a delay, TriggerInitiateIE applies the
        // same rule itself.
        if(initialDelay == 0 && disableFirstTime && !neverDisable)
        {
            gameObject.SetActive(false);
        }
    }

    public void LeftTrigger()
    {
        // Stops Update for triggers that use it, and hides the reveal sprite by setting its alpha
        // to 0.
        if (hasUpdate) enabled = false;

        if (revealObject != null)
        {
            alpahaValue.a = 0;
            revealObject.color = alpahaValue;
        }
    }

    public void ActivateTooltipButton()
    {
        Tracker.ST.uiController.ActivateTooltipButton();
    }

    public void AddTooltip()
    {
        Tracker.ST.uiController.ActivateTooltipButton();
        Tracker.ST.messageQueuer.tooltipAlerts.Add(inputName);
        // With more than one queued alert, the tooltip number moves to one past the furthest
        // tooltip already seen.
        if (Tracker.ST.messageQueuer.tooltipAlerts.Count > 1)
        {
            Tracker.ST.uiController.tooltipNum = Tracker.ST.gameVariables.myVariables.furthestSeenTooltipNum + 1;
        }
        if (inputGameObject != null)
        {
            // AddComponent adds a new ButtonBlinker on each call, and it is given inputName2.
            inputGameObject.AddComponent<ButtonBlinker>().activateTrigger = inputName2;
        }
    }

    public void BlinkMenuItem()
    {
        if(inputGameObject != null)
        {
            inputGameObject.AddComponent<ButtonBlinker>().activateTrigger = inputName2;
        }
    }

    public void ActivateStone()
    {
        SceneController.sceneController.ActivateStone(inputName);
    }

    public void ActivateKeyStone()
    {
        // Sets the player's combatSafety to 5 before activating the key stone on inputGameObject.
        Tracker.ST.playerController.combatSafety = 5f;
        SceneController.sceneController.ActivateKeyStone(inputGameObject);
    }

    public void CheckForEnemyPresence()
    {
        GameObject enemy = GetEntity(inputName);
        // Fires when presence differs from genericBool or the enemy is inactive. If the enemy is
        // missing and genericBool is false, nothing fires.
        if ((enemy == null) == genericBool || (enemy != null && !enemy.activeSelf))
        {
            if (otherTriggers.Count > 0)
            {
                for (int i = 0; i < otherTriggers.Count; i++)
                {
                    otherTriggers[i].gameObject.SetActive(true);
                }
            }
        }
    }

    public void CheckForEntityLocation()
    {
        GameObject entity = GetEntity(inputName);
        if (entity != null)
        {
            // Unity's Vector3 equality is approximate, so positions within a very small distance
            // of locationPos count as equal.
            if (entity.transform.position == locationPos)
            {
                if (otherTriggers.Count > 0)
                {
                    for (int i = 0; i < otherTriggers.Count; i++)
                    {
                        otherTriggers[i].gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    public void TitlePopUp()
    {
        // The scene name animates only during the scene controller's first-second window;
        // TitlePopUpAlways has no such check.
        if (SceneController.sceneController.withinFirstSecond)
        {
            StartCoroutine(SceneController.sceneController.AnimateSceneName(inputName));
        }
    }

    public void TitlePopUpAlways()
    {
        SceneController.sceneController.AnimateSceneFromHere(inputName);
    }

    public void ResetTimeline()
    {
        // Rewinding to 0, stopping, then evaluating shows the first frame's state without the
        // timeline playing.
        director.time = 0;
        director.Stop();
        director.Evaluate();
    }


    public void StopMovement()
    {
        // Clears queued moves, rounds both position components to whole numbers and zeroes MoveX;
        // MoveY is not reset here.
        Tracker.ST.playerController.movementList.Clear();
        Tracker.ST.playerController.pos[0] = Mathf.RoundToInt(Tracker.ST.playerController.pos[0]);
        Tracker.ST.playerController.pos[1] = Mathf.RoundToInt(Tracker.ST.playerController.pos[1]);
        Tracker.ST.playerController.anim.SetFloat("MoveX", 0);
    }

    public void DisableAllButtonVisibility()
    {
        for(int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            Tracker.ST.uiController.buttonLineUp[i].SetActive(false);
        }
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }
    }

    public void HighlightButton()
    {
        // inputInt indexes buttonLineUp and must be within that list.
        Tracker.ST.uiController.GenerateButtonFlasher(Tracker.ST.uiController.buttonLineUp[inputInt]);
    }

    public void OpenAlert()
    {
        print("Opening Alert from TriggerController");
        Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(inputName, amount, genericBool, inputName2, genericBool2, genericBool3);
    }

    public void PlaySound()
    {
        // Clip chosen by inputInt, played at full scale times the master volume.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(audioClips[inputInt], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
    }

    public void PlaySoundWVolume()
    {
        // Same as PlaySound but with amount as the volume scale before the master volume is
        // applied.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(audioClips[inputInt], amount * Tracker.ST.settingsController.masterSoundVolume);
    }

    public void PlaySoundFadeIn()
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(audioClips[inputInt], amount * Tracker.ST.settingsController.masterSoundVolume);
        // The one-shot plays through sfxPlayer, whose volume is then set to 0, so the clip's
        // loudness follows the source volume that FadeOutSound drives from silence.
        Tracker.ST.soundController.sfxPlayer.volume = 0;
        StartCoroutine(Tracker.ST.soundController.FadeOutSound(Tracker.ST.soundController.sfxPlayer, amount, 0.1f, false, false));
    }

    public void PlaySoundFadeOut()
    {
        StartCoroutine(Tracker.ST.soundController.FadeOutSound(Tracker.ST.soundController.sfxPlayer, 0, 0.5f, false, false));
    }

    public void PlayRandomSound()
    {
        // The integer Range excludes its upper bound, so any clip index from 0 to Count - 1 can be
        // chosen.
        int random = UnityEngine.Random.Range(0, audioClips.Count);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(audioClips[random], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
    }

    public void ChangeMusic()
    {
        // The day clip is audioClips[inputInt]; after the increment, the night clip is
        // audioClips[0] when there is one clip, otherwise the next clip, e.g. inputInt 0 with two
        // clips gives day clip 0 and night clip 1.
        SceneController.sceneController.musicController.SwapDayMusic(audioClips[inputInt]);
        inputInt++;
        if (SceneController.sceneController.musicController.nightMusicClip != null)
        {
            if (audioClips.Count == 1)
            {
                SceneController.sceneController.musicController.SwapNightMusic(audioClips[0]);
            }
            else
            {
                SceneController.sceneController.musicController.SwapNightMusic(audioClips[inputInt]);
            }
        }
        // inputInt returns to 0 after every call, so later calls start from clip 0.
        inputInt = 0;

        // source1's target volume changes only when genericBool3 is set, while source2's changes
        // whenever it is the current target.
        if (genericBool3 && SceneController.sceneController.musicController.targetSource == SceneController.sceneController.musicController.source1)
        {
            SceneController.sceneController.musicController.source1TargetV = amount;
        }
        if (SceneController.sceneController.musicController.targetSource == SceneController.sceneController.musicController.source2)
        {
            SceneController.sceneController.musicController.source2TargetV = amount;
        }

        SceneController.sceneController.musicController.ChooseDayOrNightTrack();
    }
    
    public void TempTransitionMusic()
    {
        string heroName = inputName;
        // The heroMusic list is read by reflection and indexed in step with partyCollection, so
        // the track for the party member named inputName is the one at that member's index; with
        // no match, null is passed on.
        List<AudioClip> heroMusic = (List<AudioClip>)Tracker.ST.soundController.GetType().GetField("heroMusic").GetValue(Tracker.ST.soundController);
        AudioClip thisMusic = null;
        for (int i = 0; i < Tracker.ST.partyController.partyCollection.Count; i++)
        {
            if (heroName == Tracker.ST.partyController.partyCollection[i].name)
            {
                thisMusic = heroMusic[i];
            }
        }
        // The transition volume target is set before the transition track starts.
        SceneController.sceneController.musicController.transitionMusicSourceTargetV = amount;
        SceneController.sceneController.musicController.PlayTransitionMusic(thisMusic, SceneController.sceneController.musicController.fadeSpeed);
        inputInt++;

        if (genericBool3)
        {
            if (SceneController.sceneController.musicController.targetSource == SceneController.sceneController.musicController.source1)
            {
                SceneController.sceneController.musicController.source1TargetV = amount;
            }
            if (SceneController.sceneController.musicController.targetSource == SceneController.sceneController.musicController.source2)
            {
                SceneController.sceneController.musicController.source2TargetV = amount;
            }
        }
    }

    public void EndTransitionMusic()
    {
        // Sets the speed, switches back to the day or night track with true, and drops the
        // transition volume target to 0.
        SceneController.sceneController.musicController.transitionSpeed = amount;
        SceneController.sceneController.musicController.ChooseDayOrNightTrack(true);
        SceneController.sceneController.musicController.transitionMusicSourceTargetV = 0;
    }

    void SetDayMusicVolume()
    {
        SceneController.sceneController.musicController.dayMusicSource.volume = amount;
    }

    void SetDayMusicFadeSpeed()
    {
        SceneController.sceneController.musicController.fadeSpeed = amount;
    }

    void SetDayMusicTargetVolume()
    {
        // amount sets the day source's target volume and amount2 the fade speed.
        SceneController.sceneController.musicController.dayMusicSourceTargetV = amount;
        SceneController.sceneController.musicController.fadeSpeed = amount2;
    }

    void SetSourceTargetVolume()
    {
        // Whichever source is not the current target is treated as source2.
        if (SceneController.sceneController.musicController.targetSource == SceneController.sceneController.musicController.source1)
        {
            SceneController.sceneController.musicController.source1TargetV = amount;
        }
        else
        {
            SceneController.sceneController.musicController.source2TargetV = amount;
        }
        SceneController.sceneController.musicController.fadeSpeed = amount2;
    }

    public void SetControllerHelpers()
    {
        // Without a controller, or on Android, a request to show the helpers returns early, while
        // a request to hide them still runs.
        if (!Tracker.ST.database.usingController || Tracker.ST.database.onAndroid)
        {
            if (genericBool) return;
        }
        for (int i = 0; i < multipleObjects.Count; i++)
        {
            multipleObjects[i].SetActive(genericBool);
        }
    }

    public void ToggleObjectActive()
    {
        // Flips the object's own active flag.
        inputGameObject.SetActive(!inputGameObject.activeSelf);
    }

    public void SetObjectActive()
    {
        // multipleObjects takes precedence; inputGameObject is used only when the list is empty.
        if (multipleObjects.Count == 0)
        {
            if (inputGameObject != null)
            {
                inputGameObject.SetActive(genericBool);
            }
        }
        else
        {
            for (int i = 0; i < multipleObjects.Count; i++)
            {
                multipleObjects[i].SetActive(genericBool);
            }
        }
    }

    public void SetObjectActive2()
    {
        if (multipleObjects.Count == 0)
        {
            // Same selection as SetObjectActive, driven by genericBool2.
            inputGameObject.SetActive(genericBool2);
        }
        else
        {
            for (int i = 0; i < multipleObjects.Count; i++)
            {
                multipleObjects[i].SetActive(genericBool2);
            }
        }
    }

    public void SetObjectActive3()
    {
        inputGameObject.SetActive(genericBool2);
    }

    public void RemoveEntitiesFromScene()
    {
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            // Walks backwards so RemoveAt does not shift entries still to be checked;
            // _lookup_entityNames and _lookup_entities lose the same index and stay aligned.
            for (int e = SceneController.sceneController.thisScene._lookup_entities.Count - 1; e > -1; e--)
            {
                if (listOfStrings[i] == SceneController.sceneController.thisScene._lookup_entities[e]._lookup_entityName)
                {
                    SceneController.sceneController.thisScene._lookup_entityNames.RemoveAt(e);
                    SceneController.sceneController.thisScene._lookup_entities.RemoveAt(e);
                    // The scene object with that exact name is destroyed through GetEntity.
                    DestroyGameObject(listOfStrings[i]);
                }
            }
        }
    }

    public void SetPartyHealthAndManaNoFlash()
    {
        // The two health setters differ only in the final flag passed to SetPartyHealth.
        Tracker.ST.partyController.SetPartyHealth(amount, genericBool, genericBool2,false);
    }

    public void SetPartyHealthAndMana()
    {
        Tracker.ST.partyController.SetPartyHealth(amount, genericBool, genericBool2,true);
    }

    public void SetMaxSpawnables()
    {
        GameObject toFind = GetEntity(inputName);
        if (toFind == null) return;
        EntityController thisEnt = toFind.GetComponent<EntityController>();
        // Keeps the first inputInt spawnables: with 5 entries and inputInt 2, the entries at
        // indices 4, 3 and 2 are removed in that order.
        while (thisEnt.entityState.mySpawnables.Count > inputInt)
        {
            thisEnt.entityState.mySpawnables.RemoveAt(thisEnt.entityState.mySpawnables.Count - 1);
        }
    }

    public void DestroyGameObject(string thisName)
    {
        GameObject objToDestroy = GetEntity(thisName);
        // Destroy takes effect at the end of the frame; a missing name does nothing.
        if (objToDestroy != null)
        Destroy(objToDestroy);
    }

    public void SetSceneOverride()
    {
        GameObject objToFind = GetEntity(inputName);
        // The entity must exist and carry an EntityController; inputName2 becomes its override
        // level.
        objToFind.GetComponent<EntityController>().entityState.overrideLevel = inputName2;
    }

    public void MoveSecondFloorShadowsTowards()
    {
        StartCoroutine(MoveSecondFloorShadowsTowardsIE());
    }

    public IEnumerator MoveSecondFloorShadowsTowardsIE()
    {
        // The start value is read from "_FadeSecondFloor", and the scene's stored target is set to
        // amount before stepping.
        float currentValue = Tracker.ST.cameraController.lightRenderMaterial.GetFloat("_FadeSecondFloor");
        SceneController.sceneController.thisScene.fadeSecondFloor = amount;
        while (currentValue != SceneController.sceneController.thisScene.fadeSecondFloor)
        {
            // MoveTowards moves at most deltaTime times amount2 per step and lands exactly on the
            // target, so the loop ends; e.g. going from 0 to 1 at amount2 2 takes about half a
            // second, and amount2 must be positive for it to finish.
            currentValue = Mathf.MoveTowards(currentValue, SceneController.sceneController.thisScene.fadeSecondFloor, (Time.deltaTime * amount2));
            Tracker.ST.cameraController.lightRenderMaterial.SetFloat(Tracker.ST.gameVariables.secondFloorFade, currentValue);
            yield return new WaitForSeconds(0.01f);
        }
    }

    public void MoveTriggerToPlayer()
    {
        print("Waking up Triggers");
        // Each trigger-container child whose name exactly matches a listed string is moved to the
        // player's x and y at z 0.
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            print(listOfStrings[i]);
            for (int e = 0; e < SceneController.sceneController.containerDataHandler.triggerContainerTransform.childCount; e++)
            {
                print(SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(e).gameObject.name);
                if (listOfStrings[i] == SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(e).gameObject.name)
                {
                    print("Wake up Triggers");
                    SceneController.sceneController.containerDataHandler.triggerContainerTransform.GetChild(e).transform.position = new Vector3(Tracker.ST.player.transform.position.x, Tracker.ST.player.transform.position.y, 0);
                }
            }
        }
    }

    public void SetTentCampingForScene()
    {
        // buttonLineUp[2] takes the camp sprite at inputInt, and the scene records the same camp
        // type.
        Tracker.ST.uiController.buttonLineUp[2].GetComponent<Image>().sprite = Tracker.ST.toggleLight.campSprites[inputInt];
        SceneController.sceneController.thisScene.SetCampType(inputInt);
    }

    public void CheckForBlueFairy()
    {
        // Acts only while camping; the hero is looked up by a fixed child name, and the last
        // matching child wins.
        if (Tracker.ST.toggleLight.camping)
        {
            GameObject dimasObj = null;
            if (SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount > 0)
            {
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; i++)
                {
                    if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).name == "Airendal")
                    {
                        dimasObj = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).gameObject;
                    }
                }
                if (dimasObj != null)
                {
                    dimasObj.transform.position = new Vector3(-45, -29, -1);
                    // Transform and controller position are both set so they stay in step.
                    dimasObj.GetComponent<EntityController>().pos = new Vector3(-45, -29, -1);
                    gameObject.SetActive(false);
                    Tracker.ST.gameVariables.myVariables.foundFairy = true;
                    // Needs at least two otherTriggers: the first is activated, the second
                    // deactivated.
                    otherTriggers[0].gameObject.SetActive(true);
                    otherTriggers[1].gameObject.SetActive(false);
                }
            }
        }
    }

    public void CheckForFairyMessageReEnable()
    {
        // The first other trigger is reactivated while the found flag is still false.
        if (!Tracker.ST.gameVariables.myVariables.foundFairy)
        {
            otherTriggers[0].gameObject.SetActive(true);
        }
    }

    //Release Dimas
    public void ReleaseDimas()
    {
        // inputInt 0 or 1 picks one of two fixed destinations and deactivates this trigger; other
        // values leave the hero where it is, but otherTriggers[0] is still activated whenever the
        // hero named by inputName is found.
        print("Releasing Dimas");
        GameObject dimasObj = null;
        if (SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount > 0)
        {
            for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).name == inputName)
                {
                    dimasObj = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i).gameObject;
                }
            }
            if (dimasObj != null)
            {
                if (inputInt == 0)
                {
                    dimasObj.transform.position = new Vector3(-13,  13, -1);
                    dimasObj.GetComponent<EntityController>().pos = new Vector3(-13, 13, -1);
                    gameObject.SetActive(false);
                }
                if (inputInt == 1)
                {
                    dimasObj.transform.position = new Vector3(-36, -13, -1);
                    dimasObj.GetComponent<EntityController>().pos = new Vector3(-36, -13, -1);
                    gameObject.SetActive(false);
                }
                otherTriggers[0].gameObject.SetActive(true);
            }
        }
    }

    public void DisableObject()
    {
        inputGameObject.SetActive(false);
    }

    public void ActivateThisTrap()
    {
        // The secret's highlighter is hidden unless neverDisable is set.
        if (!neverDisable)
        {
            secretLink.highlighter.SetActive(false);
        }
        trapLink.ActivateTrap(true);
        if (removeOnThisAfterTriggered)
        {
            // Clearing onThisTrigger lets the next TriggerInitiate dispatch again and stops
            // Update's repeats.
            onThisTrigger = false;
        }
    }

    public void ButtonPopIntoPlace()
    {
        // Passes inputGameObject, inputName2, genericBool and the action sub-sprite at inputInt.
        Tracker.ST.uiController.ButtonPopIntoPlace(inputGameObject, inputName2, genericBool, Tracker.ST.uiController.subSpritesAction[inputInt]);
    }

    public void OpenDoor()
    {
        print("Opening Door: " + inputGameObject.name);
        DoorController dc = inputGameObject.GetComponent<DoorController>();
        // OpenCloseDoor toggles, so an already open door is left alone rather than closed.
        if (dc.doorBase.open)
        {
            return;
        }
        // The door is unlocked and unhidden before it toggles open.
        dc.doorBase.locked = false;
        dc.doorBase.hidden = false;
        dc.OpenCloseDoor();
    }

    public void CloseDoor()
    {
        print("Opening Door: " + inputGameObject.name);
        DoorController dc = inputGameObject.GetComponent<DoorController>();
        // An already closed door is left as is; otherwise locked and hidden come from genericBool
        // and genericBool2 before it toggles shut.
        if (!dc.doorBase.open)
        {
            return;
        }
        dc.doorBase.locked = genericBool;
        dc.doorBase.hidden = genericBool2;
        dc.OpenCloseDoor();
    }

    public void OpenSecretDoor()
    {
        // The door comes from the secret's gate; if it is open nothing happens, otherwise this
        // trigger deactivates, the secret is marked found and the door opens.
        DoorController dc = secretLink.gateLink.GetComponent<DoorController>();
        if (dc.doorBase.open)
        {
            return;
        }
        gameObject.SetActive(false);
        dc.secretLink.SecretFound();
        dc.doorBase.hidden = false;
        dc.OpenCloseDoor();
        print("PASSWORD CORRECT!");
    }

    public void AddInterestMarker()
    {
        // The keyword listOfStrings[0] is added to every hero base whose original name equals
        // inputName, and every townsfolk with that name generates interest.
        for (int i = 0; i < Tracker.ST.database._heroBaseCollection.Count; i++)
        {
            if (Tracker.ST.database._heroBaseCollection[i].originalName == inputName)
            {
                Tracker.ST.database._heroBaseCollection[i].unmetKeywords.Add(listOfStrings[0]);
            }
        }
        for (int i = 0; i < SceneController.sceneController.allTownsfolk.Count; i++)
        {
            if (SceneController.sceneController.allTownsfolk[i] != null && SceneController.sceneController.allTownsfolk[i].name == inputName)
            {
                SceneController.sceneController.allTownsfolk[i].GenerateInterest();
            }
        }
    }

    public void LoadNewArea()
    {
        LoadNewArea loadNewArea = inputGameObject.GetComponent<LoadNewArea>();
        // usingProxy is true only around the simulated click; the component is checked again after
        // OnMouseDown so the flag is reset only if it still exists.
        loadNewArea.usingProxy = true;
        loadNewArea.OnMouseDown();
        if (loadNewArea)
        {
            loadNewArea.usingProxy = false;
        }
    }

    public void TeleportPlayer()
    {
        // The transform and the controller position are both set so they agree.
        Tracker.ST.player.transform.position = locationPos;
        Tracker.ST.playerController.pos = locationPos;
    }

    public void TeleportEntity()
    {
        print("Starting Teleport: " + inputName);
        GameObject entity = GetEntity(inputName);
        if (entity == null) return;
        EntityController ec = entity.GetComponent<EntityController>();
        if (ec)
        {
            print("Teleporting");
            // This is for Ava if you're kicking her out it's a resting place.
            if (genericBool3 && ec.entityStats.heroBase.waiting) return;

            // The controller position is set first, then copied to the transform, and the stored
            // location is taken from the new transform.
            ec.pos = locationPos;
            ec.transform.position = ec.pos;
            if (ec.combatController)
            {
                // Disables the entity's combat controller and stops it following the player.
                ec.combatController.enabled = false;
            }
            ec.followingPlayer = false;
            ec.entityState._lookup_entityLocX = ec.transform.position.x;
            ec.entityState._lookup_entityLocY = ec.transform.position.y;
            print("Teleporting: " + ec.name);
        }
        else
        {
            // Objects without an EntityController only have their transform moved.
            entity.transform.position = locationPos;
        }
    }

    public void TeleportEntityAndDisableBehaviors()
    {
        print("Teleporting");
        // The entity must exist with an EntityController; it is placed, its daily-behaviour
        // controller is disabled when dailyBehaviors is set, and movement and animation stop.
        EntityController ec = GetEntity(inputName).GetComponent<EntityController>();
        ec.pos = locationPos;
        ec.transform.position = ec.pos;
        if (ec.dailyBehaviors)
        {
            ec.dbController.enabled = false;
        }
        ec.StopMovement();
        ec.StopAnimation();
        ec.TurnOffAnimations();
        if (genericBool)
        {
            // With genericBool, CheckFlip runs with the player's x first; if the scale x is then
            // negative, it runs again with the two x values swapped, and MoveX is zeroed.
            ec.CheckFlip(Tracker.ST.player.transform.position.x, ec.gameObject.transform.position.x);
            if (ec.gameObject.transform.localScale.x < 0)
            {
                ec.CheckFlip(ec.gameObject.transform.position.x, Tracker.ST.player.transform.position.x);
            }
            ec.anim.SetFloat(Tracker.ST.gameVariables.moveX, 0);
        }
        if (genericBool2)
        {
            // With genericBool2, stealth is set to genericBool3.
            ec.ToggleStealth(genericBool3);
        }
        ec.mySpriteRenderer.enabled = true;
        print("Teleporting: " + ec.name);
    }

    public void TeleportCharacters()
    {
        print("Teleporting Party Members");
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            // Each entry has the form "Name/x/y", e.g. "Hero/4/-7" places that character at (4,
            // -7, -1); both numbers must parse as integers.
            string[] splitStrings = listOfStrings[i].Split('/');
            for (int e = 0; e < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; e++)
            {
                if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(e).name == splitStrings[0])
                {
                    EntityController ec = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(e).GetComponent<EntityController>();
                    // locationPos is overwritten with the parsed target, so later actions that
                    // read it see the last character's position.
                    locationPos = new Vector3(int.Parse(splitStrings[1]), int.Parse(splitStrings[2]), -1);

                    ec.pos = locationPos;
                    ec.transform.position = ec.pos;
                    ec.StopMovement();
                    if (genericBool)
                    {
                        ec.CheckFlip(Tracker.ST.player.transform.position.x, ec.gameObject.transform.position.x);
                        if(ec.gameObject.transform.localScale.x < 0)
                        {
                            ec.CheckFlip(ec.gameObject.transform.position.x, Tracker.ST.player.transform.position.x);
                        }
                    }
                    print("Teleporting: " + ec.name);
                }
            }
            // Party members are matched separately and moved again through the controller at the
            // same index in allCharacterControllers; that list must line up with partyMembers.
            for (int e = 0; e < Tracker.ST.partyController.partyMembers.Count; e++)
            {
                if (Tracker.ST.partyController.partyMembers[e].name == splitStrings[0])
                {
                    EntityController ec = Tracker.ST.partyController.allCharacterControllers[e];
                    locationPos = new Vector3(int.Parse(splitStrings[1]), int.Parse(splitStrings[2]), -1);

                    ec.pos = locationPos;
                    ec.transform.position = ec.pos;
                    ec.StopMovement();
                    if (genericBool)
                    {
                        ec.CheckFlip(Tracker.ST.player.transform.position.x, ec.gameObject.transform.position.x);
                        if (ec.gameObject.transform.localScale.x < 0)
                        {
                            ec.CheckFlip(ec.gameObject.transform.position.x, Tracker.ST.player.transform.position.x);
                        }
                    }
                    // The party member is activated and its MoveX is zeroed after placement.
                    Tracker.ST.partyController.partyMembers[e].SetActive(true);
                    ec.anim.SetFloat(Tracker.ST.gameVariables.moveX, 0);
                    print("Teleporting: " + ec.name);
                }
            }
        }
    }

    public void DropShopButton()
    {
        print("Calling Drop");
        Tracker.ST.uiController.shopTab.gameObject.SetActive(true);
        Tracker.ST.uiController.shopTabActive = true;
        // The tab's first child is renamed to inputName, and its sub-image becomes
        // shopSprites[inputInt].
        Tracker.ST.uiController.shopTab.GetChild(0).gameObject.name = inputName;
        Tracker.ST.uiController.shopTabSubImage.sprite = Tracker.ST.uiController.shopSprites[inputInt];
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[13], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
    }

    public void StopShopButton()
    {
        print("Going Up");
        // Clears the active flag and plays the menu sound at index 12 at half volume.
        Tracker.ST.uiController.shopTabActive = false;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[12], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
    }

    public void ResetInput()
    {
        Tracker.ST.uiController.inputController.inputEntry = "";
    }

    public void TestInputEntry()
    {
        // No learned words means no match is possible, even through inputName.
        if (Tracker.ST.gameVariables.myVariables.magicWords.Count == 0) return;
        if (inputInt != 9999 && Tracker.ST.gameVariables.myVariables.magicWords[inputInt].ToLower() == "unlearned") return;

        string thisWord = "";
        // inputInt 9999 means no magic word; "cannotUse" contains an uppercase letter, so it never
        // equals the lowercased entry.
        if (inputInt != 9999) thisWord = Tracker.ST.gameVariables.myVariables.magicWords[inputInt].ToLower();
        else thisWord = "cannotUse";
        // The word is compared both as stored and with apostrophes and hyphens removed: a stored
        // "ka'ra-tul" matches the entry "ka'ra-tul" or "karatul".
        string removeSemicolon = thisWord.Replace("'", "");
        removeSemicolon = removeSemicolon.Replace("-", "");
        string entry = Tracker.ST.uiController.inputController.inputEntry.ToLower();

        // inputName is compared without lowercasing, so it only matches when written in lowercase;
        // the entry also matches it after its apostrophes and hyphens are removed.
        if (entry == thisWord || entry == removeSemicolon || (inputName != null && inputName != "" && (entry == inputName || entry.Replace("'", "").Replace("-", "") == inputName)))
        {
            if (secretLink != null)
            {
                if (secretLink.gateLink != null)
                {
                    OpenSecretDoor();
                }
                // A stash secret is marked found only once.
                if (secretLink.stashLink != null && !secretLink.thisSecret.found)
                {
                    secretLink.SecretFound();
                }
            }
            if (otherTriggers.Count > 0)
            {
                for (int i = 0; i < otherTriggers.Count; i++)
                {
                    otherTriggers[i].gameObject.SetActive(true);
                }
            }
        }
    }

    public void ChangeInputNumber()
    {
        print("Got Here 1");
        // inputNum is written before SendMessage so the secondary action, such as
        // AddNonGoldCounter, reads this value.
        Tracker.ST.uiController.inputController.inputNum = inputInt;
        SendMessage(invokeSecondaryFunction);

        if (inputName != null && inputName == "SentinelWingsOpen")
        {
            Tracker.ST.achievementController.TestAchivement("ACH_ACTIVATE_ALL_ANGELS");
        }
    }

    public void AddNonGoldCounter()
    {
        print("Got Here 2");
        bool found = false;
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.numberCounters.Count; i++)
        {
            print("Testing: " + Tracker.ST.gameVariables.myVariables.numberCounters[i] + " for Contains: " + inputName);
            // Counters are "name/number" strings matched by substring, so the first entry that
            // contains inputName is updated.
            if (Tracker.ST.gameVariables.myVariables.numberCounters[i].Contains(inputName))
            {
                found = true;
                print("Found: " + Tracker.ST.gameVariables.myVariables.numberCounters[i]);
                string[] tempString = Tracker.ST.gameVariables.myVariables.numberCounters[i].Split('/');
                int number = int.Parse(tempString[1]);
                // The stored value is clamped to 0 through 999999 before the input is added; e.g.
                // "Gems/4" with inputNum 3 becomes "Gems/7".
                number = Mathf.Clamp(number, 0, 999999);
                print("Previous value: " + number.ToString());
                number = number + Mathf.RoundToInt(Tracker.ST.uiController.inputController.inputNum);
                print("New value: " + number.ToString());
                Tracker.ST.gameVariables.myVariables.numberCounters[i] = tempString[0] + "/" + number.ToString();

                if (Tracker.ST.uiController.inputController.inputNum == 0)
                {
                    break;
                }
                break;
            }
        }
        if (!found)
        {
            // A missing counter starts at the input value.
            Tracker.ST.gameVariables.myVariables.numberCounters.Add(inputName + "/" + Tracker.ST.uiController.inputController.inputNum.ToString());
        }
        // The threshold check runs after every change.
        CheckCounter();
    }

    public void AddCounterForLater()
    {
        bool found = false;
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.numberCounters.Count; i++)
        {
            // Only seeds a counter with inputInt when none contains inputName; an existing value
            // is kept.
            if (Tracker.ST.gameVariables.myVariables.numberCounters[i].Contains(inputName))
            {
                found = true;
            }
        }
        if (!found)
        {
            Tracker.ST.gameVariables.myVariables.numberCounters.Add(inputName + "/" + inputInt.ToString());
        }
    }

    public void ActivateTutorial()
    {
        print("Activating Tutorial");
        Transform containerToUse;
        // Outside combat the tutorial container comes from the data handler, in combat from the
        // scene controller.
        if (!SceneController.sceneController.inCombat)
        {
            containerToUse = SceneController.sceneController.containerDataHandler.tutorialContainer.transform;
        }
        else
        {
            containerToUse = SceneController.sceneController.tutorialContainer.transform;
        }
        
        if (!inputGameObject.activeSelf)
        {
            Tracker.ST.uiController.SetTutorialState(false);
        }

        for (int i = 0; i < containerToUse.childCount; i++)
        {
            // Every other child whose name ends with "Tutorial" is deactivated and marked as not
            // running.
            if (inputGameObject != containerToUse.GetChild(i).gameObject && containerToUse.GetChild(i).name.EndsWith("Tutorial"))
            {
                containerToUse.GetChild(i).gameObject.SetActive(false);
                containerToUse.GetChild(i).gameObject.GetComponent<TutorialController>().running = false;
            }
        }
        // Only an inactive target is started; an already active one keeps running.
        if (!inputGameObject.activeSelf)
        {
            Tracker.ST.gameVariables.StopChatter();
            inputGameObject.SetActive(true);
            inputGameObject.GetComponent<TutorialController>().Activate();
        }
    }

    public void SetTimeScale()
    {
        print("TimeScale set to 1 at SetTimeScale");
        // Time.timeScale becomes amount; 0 stalls the deltaTime countdowns and WaitForSeconds
        // waits in this class.
        Time.timeScale = amount;
    }

    //Only use this for 1- then use others
    public void CheckCounter()
    {
        // Only the first counter whose text contains inputName is tested; the method returns after
        // it whether or not the threshold listOfInts[0] is met.
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.numberCounters.Count; i++)
        {
            if (Tracker.ST.gameVariables.myVariables.numberCounters[i].Contains(inputName))
            {
                print("Checking Counter");
                print("Time: " + Time.timeScale.ToString());
                if (int.Parse(Tracker.ST.gameVariables.myVariables.numberCounters[i].Split('/')[1]) >= listOfInts[0])
                {
                    print("Counter Met!");
                    // AddNonGoldCounter calls CheckCounter, so sending it from here would call
                    // back into this method; that name is skipped.
                    if (invokeSecondaryFunction != "" && invokeSecondaryFunction != "AddNonGoldCounter")
                    {
                        SendMessage(invokeSecondaryFunction);
                    }
                    activateOtherTrigger = true;
                    if (otherTriggers.Count > 0)
                    {
                        for (int e = 0; e < otherTriggers.Count; e++)
                        {
                            otherTriggers[e].gameObject.SetActive(true);
                        }
                    }
                    // The trigger deactivates on completion unless neverDisableEvenOnCompletion is
                    // set.
                    if (!neverDisableEvenOnCompletion)
                    {
                        gameObject.SetActive(false);
                    }
                }
                return;
            }
        }
    }

    public void SetJoystick()
    {
        Tracker.ST.database._myVariables.joystickUse = genericBool;
        // While clicking is disabled the joystick objects are set directly; otherwise
        // ToggleJoystick handles them.
        if (SceneController.sceneController.disableAllClicking)
        {
            Tracker.ST.uiController.joyStick.SetActive(genericBool);
            Tracker.ST.uiController.iaJoyStick.SetActive(genericBool);
            Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(genericBool);
        }
        else
        {
            Tracker.ST.uiController.ToggleJoystick(genericBool);
        }
    }

    public void ChooseChatter()
    {
        GetComponent<CharacterChatChooser>().ChooseChatters(listOfStrings, inputInt);
    }
    
    public void DeactivateTriggers()
    {
        for (int i = 0; i < otherTriggers.Count; i++)
        {
            otherTriggers[i].gameObject.SetActive(false);
        }
    }

    public void SetToggleObjectOn()
    {
        if (!inputGameObject.activeSelf) return;
        ToggleController ec = inputGameObject.GetComponent<ToggleController>();
        // The mouse handler toggles, so it is called only when the state differs from the wanted
        // one; an inactive object is skipped.
        if (!ec.toggleBase.toggleState)
        {
            ec.OnMouseDown();
        }
    }

    public void SetToggleObjectOff()
    {
        if (!inputGameObject.activeSelf) return;
        ToggleController ec = inputGameObject.GetComponent<ToggleController>();
        if (ec.toggleBase.toggleState)
        {
            ec.OnMouseDown();
        }
    }

    public void ToggleTorch()
    {
        // avoidConditions is true only around the toggle, which runs only when the torch status
        // differs from genericBool.
        Tracker.ST.toggleLight.avoidConditions = true;
        if (genericBool != Tracker.ST.toggleLight.torchStatus)
        {
            Tracker.ST.toggleLight.ToggleTorch(genericBool2);
        }
        Tracker.ST.toggleLight.avoidConditions = false;
    }

    public void CheckForEntities()
    {
        int total = 0;
        // Counts nearby entities whose name contains a listed string and whose position lies
        // inside colliderBounds.
        for (int i = 0; i < sceneController.nearbyEntityController.Count; i++)
        {
            for (int e = 0; e < listOfStrings.Count; e++)
            {
                if (sceneController.nearbyEntityController[i].gameObject.name.Contains(listOfStrings[e]))
                {
                    if (colliderBounds.bounds.Contains((Vector2)sceneController.nearbyEntityController[i].transform.position))
                    {
                        total++;
                    }
                }
                // The quest update runs inside the counting loop, so it sees the running total and
                // can call TestOnCommand more than once in one call once total reaches inputInt.
                for (int a = 0; a < Tracker.ST.gameVariables.questListeners.Count; a++)
                {
                    QuestListener thisListener = Tracker.ST.gameVariables.questListeners[a];
                    if (thisListener.thisPhase.solveMethod == "Gather")
                    {
                        for (int h = 0; h < thisListener.thisPhase.entitiesToTarget.Count; h++)
                        {
                            if (thisListener.thisPhase.entitiesToTarget[h].Contains(listOfStrings[e]))
                            {
                                // Remaining number = numberNeeded - total, e.g. 5 needed and 3
                                // counted leaves 2.
                                thisListener.thisPhase.remainingNumber = thisListener.thisPhase.numberNeeded - total;
                                if (total >= inputInt)
                                {
                                    thisListener.TestOnCommand(Tracker.ST.playerController.myEntityController);
                                    print("found them all");
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void MoveEntityToLocation()
    {
        // The player moves through its own controller; other targets are looked up once and kept
        // in inputGameObject for later calls.
        if (inputName == "Player")
        {
            print("CLicking Deactivated: " + SceneController.sceneController.clickingDeactivated);
            Tracker.ST.playerController.TimelineMove(locationPos);
            return;
        }
        if(inputGameObject == null)
        {
            inputGameObject = GetEntity(inputName);
        }
        if (inputGameObject == null) return;

        inputGameObject.GetComponent<EntityController>().TimelineMove(locationPos);
    }

    public void HeroCanLeaveParty()
    {
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            // Every listed hero in the collection gets the flag; the second loop sets it in
            // _heroBase only where the hero exists there.
            Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, listOfStrings[i]).canBeDismissed = genericBool;
        }
        //This is just for the cases where the dismisspartymember function runs through the HeroList
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            HeroBase hb = Parser.GetHeroBase(Tracker.ST.database._heroBase, listOfStrings[i]);
            if (hb != null)
            {
                hb.canBeDismissed = genericBool;
            }
        }
    }

    public void HeroCanJoinParty()
    {
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            // Same two-list update as HeroCanLeaveParty, for canJoinParty.
            Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection, listOfStrings[i]).canJoinParty = genericBool;
        }
        //This is just for the cases where the dismisspartymember function runs through the HeroList
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            HeroBase hb = Parser.GetHeroBase(Tracker.ST.database._heroBase, listOfStrings[i]);
            if (hb != null)
            {
                hb.canJoinParty = genericBool;
            }
        }
    }

    public void ActivateSecret()
    {
        // The secret is marked found only once.
        if (!secretLink.thisSecret.found)
        {
            secretLink.SecretFound();
        }
    }

    public void SetTriggerActive()
    {

        for (int i = 0; i < otherTriggers.Count; i++)
        {
            otherTriggers[i].gameObject.SetActive(true);
        }
    }

    public void SpreadParty()
    {

        // Passes listOfInts[0], listOfStrings[0], listOfInts[1] and genericBool, then hides the
        // upper-left buttons.
        Tracker.ST.partyController.SpreadParty(listOfInts[0], listOfStrings[0], listOfInts[1], genericBool);
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }
    }

    public void RestoreSpreadSettings()
    {
        // Clears both spread flags.
        Tracker.ST.partyController.spreading = false;
        Tracker.ST.partyController.partySpread = false;
    }

    public void ChangeMusicVolume()
    {
        string[] splitString = inputName.Split('/');
        // inputName may be "Day", "Night", or both joined by "/", in either order; each named
        // source gets amount as both its target and maximum volume.
        if(splitString[0] == "Day" || (splitString.Length > 1 && splitString[1] == "Day"))
        {
            SceneController.sceneController.musicController.dayMusicSourceTargetV = amount;
            SceneController.sceneController.musicController.dayMusicSourceMaxV = amount;
        }
        if (splitString[0] == "Night" || (splitString.Length > 1 && splitString[1] == "Night"))
        {
            SceneController.sceneController.musicController.nightMusicSourceTargetV = amount;
            SceneController.sceneController.musicController.nightMusicSourceMaxV = amount;
        }
        print(splitString[0]);
        if (splitString.Length > 1) print(splitString[1]);
        print(SceneController.sceneController.musicController.dayMusicSourceTargetV);
        print(SceneController.sceneController.musicController.nightMusicSourceTargetV);
    }

    public void ChangeLightBasedOnY()
    {
        print(colliderBounds.bounds.max.y);
        print(colliderBounds.bounds.min.y);
        float totalY = colliderBounds.bounds.max.y - colliderBounds.bounds.min.y;
        float currentY = Tracker.ST.player.transform.position.y;
        // distFromTop reduces to currentY minus bounds.min.y, so percent runs from 0 at the bottom
        // edge to 1 at the top: with bounds 0 to 10 and the player at y 7.5, intensity is 0.75
        // times amount; outside the bounds it leaves that range.
        float distFromTop = totalY - (colliderBounds.bounds.max.y - currentY);
        float percent = distFromTop / totalY;
        lightLink.intensity = amount * percent;
    }

    public void SetLightIntensity()
    {
        lightLink.intensity = amount;
    }

    public void CreateInfoDisplay()
    {
        List<string> paths = new List<string>();
        // One path is copied per sprite, so spritesPaths needs at least as many entries as
        // sprites.
        for (int i = 0; i < sprites.Count; i++)
        {
            string path = spritesPaths[i];
            paths.Add(path);
        }

        Tracker.ST.uiController.infoController.CreateInfoBoxes(paths, sprites, bools, strings);
    }

    public void CreateInfoDisplayFromMemory()
    {
        Tracker.ST.uiController.infoController.OpenFromMemory(inputInt);
    }

    public void CheckForItem()
    {
        // Other triggers activate only when the item is found in group inventory and
        // activateOtherTrigger is set.
        GameObject itemFound = Parser.FindItemInGroupInv(inputName, 0);
        if (itemFound && activateOtherTrigger)
        {
            for (int i = 0; i < otherTriggers.Count; i++)
            {
                otherTriggers[i].gameObject.SetActive(true);
            }
        }
    }

    public void SetPlayerActive()
    {
        // Hides or shows the player's sprite and its children at indices 1, 2 and 9 together.
        Tracker.ST.playerController.mySpriteRenderer.enabled = genericBool;
        Tracker.ST.player.transform.GetChild(1).gameObject.SetActive(genericBool);
        Tracker.ST.player.transform.GetChild(2).gameObject.SetActive(genericBool);
        Tracker.ST.player.transform.GetChild(9).gameObject.SetActive(genericBool);
    }

    public void SetPlayerPos()
    {
        // Sets the player's position field and its base speed (amount).
        Tracker.ST.playerController.pos = locationPos;
        Tracker.ST.playerController.baseSpeed = amount;
    }

    public void ToggleOtherObjects()
    {
        // The entity must exist; it is set active or inactive by genericBool.
        GetEntity(inputName).SetActive(genericBool);
    }

    public void DisableEntityIdleWork()
    {
        // The entity must exist; idling, working and pursuing are all switched off.
        EntityController ec = GetEntity(inputName).GetComponent<EntityController>();
        ec.idles = false;
        ec.works = false;
        ec.entityState.pursuing = false;
    }

    public void StartCombatWithMonster()
    {
        // listOfStrings[0] names the hero and listOfStrings[1] the single enemy; both must exist
        // with EntityControllers.
        EntityController hero = GetEntity(listOfStrings[0]).GetComponent<EntityController>();
        List<EntityController> enemies = new List<EntityController>();
        enemies.Add(GetEntity(listOfStrings[1]).GetComponent<EntityController>());
        Tracker.ST.playerController.TriggerCombatFromOtherSource(hero, enemies);
    }

    public void ToggleMoves()
    {
        GetEntity(inputName).GetComponent<EntityController>().moves = genericBool;
    }

    public void FlipPlayer()
    {
        // Passes amount as the x to compare with the player's x, along with genericBool.
        Tracker.ST.playerController.CheckFlip(amount, Tracker.ST.player.transform.position.x, genericBool);
    }

    public void DisableKazimarFlicker()
    {
        // Runs only while the flicker variable is false, on a fixed entity name; the Flicker is
        // reset before it is destroyed.
        if (!Tracker.ST.gameVariables.myVariables.kazimarFlicker)
        {
            print("Destroying Kazimar Flicker");
            Flicker flickScript = GetEntity("enchanter_1-1").GetComponent<Flicker>();
            if (flickScript)
            {
                flickScript.ResetState();
                flickScript.DestroyMe();
            }
        }
    }

    public void ToggleObjectWithItems()
    {
        bool missingItems = false;
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            // Empty entries are ignored; one item missing from group inventory, chests and every
            // character inventory stops the loop.
            if (listOfStrings[i] != "" && Parser.FindItemInGroupInvAndChests(listOfStrings[i]) == null && Parser.FindItemInAllCharInv(listOfStrings[i]) == null)
            {
                missingItems = true;
                break;
            }
        }
        if (!missingItems)
        {
            // The object changes state only when every listed item was found.
            inputGameObject.SetActive(genericBool);
        }
    }

    public void SetBool()
    {
        // inputName must name a public bool field on myVariables; it is set to genericBool by
        // reflection.
        Tracker.ST.gameVariables.myVariables.GetType().GetField(inputName).SetValue(Tracker.ST.gameVariables.myVariables, genericBool);
    }

    public void CheckBool()
    {
        // The field is read by reflection and unboxed, so it must be a bool; on a match, other
        // triggers start and this one deactivates unless neverDisableEvenOnCompletion is set.
        bool toCheck = (bool)Tracker.ST.gameVariables.myVariables.GetType().GetField(inputName).GetValue(Tracker.ST.gameVariables.myVariables);
        if (toCheck == genericBool)
        {
            for (int i = 0; i < otherTriggers.Count; i++)
            {
                otherTriggers[i].gameObject.SetActive(true);
            }
            if (!neverDisableEvenOnCompletion)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void CheckQuestPhaseCompletion()
    {
        print("Check Phase Completion");
        print(inputName);
        QuestBase qb = Parser.GetQuest(Tracker.ST.gameVariables.myQuests, inputName);
        if (qb != null)
        {
            print(qb.questName);
        }
        if (qb == null) return;
        print("x1x");
        // Both the quest (inputName) and its phase (inputName2) must exist; otherwise nothing
        // happens.
        QuestPhaseBase qpb = Parser.GetQuestPhase(qb.phases, inputName2);
        if (qpb == null) return;
        print(qpb.phaseName);
        if (qpb.completed)
        {
            print(qpb.completed);
            if (invokeSecondaryFunction != "")
            {
                SendMessage(invokeSecondaryFunction);
            }
            // SetActive(false) does not stop this method, so the following loop still runs after
            // the trigger is deactivated.
            if (!neverDisable)
            {
                gameObject.SetActive(false);
            }
            // otherTriggers are activated here only when activateOtherTrigger is false.
            if(!activateOtherTrigger)
            {
                for (int i = 0; i < otherTriggers.Count; i++)
                {
                    otherTriggers[i].gameObject.SetActive(true);
                    print("activating: " + otherTriggers[i].name);
                }
            }
        }
    }

    public void CheckHasQuest()
    {
        // On a quest match the secondary action runs, otherTriggers start only when
        // activateOtherTrigger is false, and this trigger always deactivates.
        if (Parser.GetQuest(Tracker.ST.gameVariables.myQuests, inputName) != null)
        {
            if (invokeSecondaryFunction != null && invokeSecondaryFunction != "")
            {
                SendMessage(invokeSecondaryFunction);
            }
            if (!activateOtherTrigger)
            {
                for (int i = 0; i < otherTriggers.Count; i++)
                {
                    otherTriggers[i].gameObject.SetActive(true);
                }
            }
            gameObject.SetActive(false);
        }
    }

    public void ToggleDailyBehaviors()
    {
        // Uses the strings list, not listOfStrings; every townsfolk with an exactly matching name
        // gets dailyBehaviors set to genericBool.
        for (int i = 0; i < strings.Count; i++)
        {
            foreach (Transform thisEntity in SceneController.sceneController.containerDataHandler.townsfolkContainerTransform)
            {
                if (strings[i] == thisEntity.name)
                {
                    thisEntity.GetComponent<EntityController>().dailyBehaviors = genericBool;
                }
            }
        }
    }

    public void FadeToOrFromColor()
    {
        // With no target and an empty name, the shared screen fade is used; listOfStrings[0] to
        // [2] become moveGoal, fadeSpeed and currentAlpha through GF.FixParse.
        if (inputGameObject == null && inputName == "")
        {
            Tracker.ST.screenFade.fadeColor = alpahaValue;
            Tracker.ST.screenFade.gameObject.SetActive(true);
            Tracker.ST.screenFade.moveGoal = GF.FixParse(listOfStrings[0]);
            Tracker.ST.screenFade.fadeSpeed = GF.FixParse(listOfStrings[1]);
            Tracker.ST.screenFade.currentAlpha = GF.FixParse(listOfStrings[2]);
            if (Tracker.ST.screenFade.myImageRenderer)
            {
                Tracker.ST.screenFade.myImageRenderer.color = Tracker.ST.screenFade.fadeColor;
            }
            if (Tracker.ST.screenFade.mySpriteRenderer)
            {
                Tracker.ST.screenFade.mySpriteRenderer.color = Tracker.ST.screenFade.fadeColor;
            }
        }
        else
        {
            // inputName "act" picks Tracker.ST.acts[inputInt]; with no object the shared screen
            // fade is the fallback, and the chosen object needs a ScreenFade.
            if (inputName == "act") inputGameObject = Tracker.ST.acts[inputInt];
            if (inputGameObject == null)
            {
                inputGameObject = Tracker.ST.screenFade.gameObject;
            }
            ScreenFade thisFade = inputGameObject.GetComponent<ScreenFade>();
            // Each present renderer is coloured at once so the fade starts from alpahaValue.
            thisFade.fadeColor = alpahaValue;
            thisFade.gameObject.SetActive(true);
            thisFade.moveGoal = GF.FixParse(listOfStrings[0]);
            thisFade.fadeSpeed = GF.FixParse(listOfStrings[1]);
            thisFade.currentAlpha = GF.FixParse(listOfStrings[2]);
            if (thisFade.myImageRenderer)
            {
                thisFade.myImageRenderer.color = thisFade.fadeColor;
            }
            if (thisFade.mySpriteRenderer)
            {
                thisFade.mySpriteRenderer.color = thisFade.fadeColor;
            }
        }
    }

    public void AddWordToDictionary()
    {
        bool newWord = false;
        // Only a new word is added, plays its sound and is tested for the achievement.
        if (!Tracker.ST.database._knownTopicWords.Contains(inputName))
        {
            Tracker.ST.database._knownTopicWords.Add(inputName);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.paperSounds[5], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
            newWord = true;

            Tracker.ST.achievementController.TestAchivement("ACH_LEARN_ALL_TOPIC_WORDS");
        }
        for (int e = 0; e < Tracker.ST.database._heroBase.Count; e++)
        {
            for (int i = 0; i < Tracker.ST.database._heroBase[e].unmetKeywords.Count; i++)
            {
                // Each hero base at index e is paired with party member e, whose action alert is
                // destroyed when the word was one of that hero's unmet keywords.
                if (Tracker.ST.database._heroBase[e].unmetKeywords[i] == inputName)
                {
                    Tracker.ST.database._heroBase[e].unmetKeywords.RemoveAt(i);
                    Destroy(Tracker.ST.partyController.partyMembers[e].GetComponent<EntityController>().actionAlert);
                }
            }
        }

        // A new word clears wordsChecked on every entity and townsfolk that still exists.
        if (newWord)
        {
            for (int i = 0; i < SceneController.sceneController.allEntities.Count; i++)
            {
                if (SceneController.sceneController.allEntities[i] != null)
                {
                    SceneController.sceneController.allEntities[i].wordsChecked = false;
                }
            }
            for (int i = 0; i < SceneController.sceneController.allTownsfolk.Count; i++)
            {
                if (SceneController.sceneController.allTownsfolk[i] != null)
                {
                    SceneController.sceneController.allTownsfolk[i].wordsChecked = false;
                }
            }
        }
    }

    //This may get called a lot but is needed to get updates to quests when newly opened
    public void ForceQuestCheck()
    {
        for (int i = 0; i < Tracker.ST.gameVariables.questListeners.Count; i++)
        {
            Tracker.ST.gameVariables.questListeners[i].TestGoals();
        }
    }

    public void StopPlayerDisableClicking()
    {
        // Unlike StopPlayerMovement, this also hides the upper-left buttons and blocks clicking.
        print("Stopping All Movement");
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }

        if (Tracker.ST.playerController.myEntityController.entityState.hidden)
        {
            Tracker.ST.playerController.StealthBypass(false);
        }
        Tracker.ST.playerController.StopPlayerMovement(genericBool);
        SceneController.sceneController.disableAllClicking = true;
        Tracker.ST.playerController.upClickDamper = 2;
        foreach (Transform child in Tracker.ST.uiController.questAlertHolder)
        {
            Destroy(child.gameObject);
        }
        Tracker.ST.gameVariables.SetDropDownsInteractable(false);
        Tracker.ST.mapController.CancelMaker();
    }

    public void StopPlayerMovement()
    {
        if (Tracker.ST.playerController.myEntityController.entityState.hidden)
        {
            Tracker.ST.playerController.StealthBypass(false);
        }
        // Stops the player with genericBool but leaves clicking enabled.
        Tracker.ST.playerController.StopPlayerMovement(genericBool);
        foreach (Transform child in Tracker.ST.uiController.questAlertHolder)
        {
            Destroy(child.gameObject);
        }
        Tracker.ST.gameVariables.SetDropDownsInteractable(false);
        Tracker.ST.mapController.CancelMaker();
    }

    public void ChangeHumidty()
    {
        // The level is stored before humidity starts with amount and amount2.
        SceneController.sceneController.humidtyLevel = amount;
        SceneController.sceneController.InitiateHumidty(amount, amount2);
    }

    public void AddQuest()
    {
        // A quest already held is not added again; otherwise it is copied from the default holder
        // by index and announced.
        if (Parser.GetQuest(Tracker.ST.gameVariables.myQuests, listOfStrings[0]) == null)
        {
            int qbNum = Parser.GetQuestNum(Tracker.ST.database.defaultQuestHolder.myQuests, listOfStrings[0]);

            Tracker.ST.uiController.AddQuest(Tracker.ST.database.defaultQuestHolder.myQuests[qbNum], genericBool, genericBool2);
            print("Opening Alert from UIController Quest Add");
            Tracker.ST.uiController.alertController.OpenAlert("A new quest has been added!", 0, false, Tracker.ST.database.defaultQuestHolder.myQuests[qbNum].questName, true, true);
            Tracker.ST.uiJoystickController.ShakeGamePad(0.1f, 0.5f, 0.5f);
            // The first other trigger is fired directly, not activated, and only when it is set to
            // triggerByUse.
            if (activateOtherTrigger && otherTriggers.Count > 0 && otherTriggers[0].triggerByUse)
            {
                otherTriggers[0].TriggerInitiate();
            }
        }
    }

    public void ActivateCurseBurst()
    {
        // curseSounds[inputInt] is the sound; amount and genericBool go to the burst.
        StartCoroutine(SceneController.sceneController.ActivateCurseBurst(amount, genericBool, true, Tracker.ST.soundController.curseSounds[inputInt]));
    }

    public void UnlockNextQuestPhase()
    {
        QuestBase qb = Parser.GetQuest(Tracker.ST.database._myQuests, inputName);
        if (qb == null) return;
        // With inputInt 0, only the first phase that is unknown and hidden is revealed per call,
        // and the method returns after its alert.
        if (inputInt == 0)
        {
            for (int i = 0; i < qb.phases.Count; i++)
            {
                if (!qb.phases[i].known && qb.phases[i].hidden)
                {
                    qb.phases[i].known = true;
                    qb.phases[i].hidden = false;
                    print("Opening Alert from Invoker 2");
                    Sprite icon = null;
                    Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert("A quest has been updated.", 0, false, qb.questName, true, true, false, icon, true);
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[4], 0.3f * Tracker.ST.settingsController.masterSoundVolume);
                    return;
                }
            }
        }
    }

    public void SetFollowingPlayerForAll()
    {
        for (int i = 0; i < Tracker.ST.partyController.allCharacterControllers.Count; i++)
        {
            Tracker.ST.partyController.allCharacterControllers[i].followingPlayer = genericBool;
        }
    }

    public void CompleteQuest()
    {
        print(listOfStrings[0]);
        QuestBase qb = Parser.GetQuest(Tracker.ST.database._myQuests, listOfStrings[0]);
        if (qb == null) return;
        // Marks every phase complete, known and visible, then runs the quest completion check.
        for (int i = 0; i < qb.phases.Count; i++)
        {
            qb.phases[i].completed = true;
            qb.phases[i].known = true;
            qb.phases[i].hidden = false;
        }
        Parser.CheckQuestCompletion(qb);
    }

    //This one is needed for QuestTarget Complete, which triggers other quests that complete different phases at the same time.
    public void CompleteQuestPhaseAndUnlockNext()
    {
        print(listOfStrings[0]);
        QuestBase qb = Parser.GetQuest(Tracker.ST.database._myQuests, listOfStrings[0]);
        // Nothing changes for a missing or already completed quest.
        if (qb == null || qb.completed) return;
        print(listOfStrings[1]);

        for (int i = 0; i < qb.phases.Count; i++)
        {
            if (qb.phases[i].phaseName == listOfStrings[1])
            {
                // The phase before the named one is marked complete, known and hidden; Clamp makes
                // the first phase point to itself: with phases A, B, C and "B" named, A is closed.
                if (!qb.phases[Mathf.Clamp(i - 1, 0, 999)].completed)
                {
                    qb.phases[Mathf.Clamp(i - 1, 0, 999)].completed = true;
                    qb.phases[Mathf.Clamp(i - 1, 0, 999)].known = true;
                    qb.phases[Mathf.Clamp(i - 1, 0, 999)].hidden = true;
                }
            }
        }
        // The named phase must exist; it is marked complete and visible.
        QuestPhaseBase qbp = Parser.GetQuestPhase(qb.phases, listOfStrings[1]);
        qbp.completed = true;
        qbp.known = true;
        qbp.hidden = false;

        if (listOfStrings.Count > 2)
        {
            print(listOfStrings[2]);
            qbp = Parser.GetQuestPhase(qb.phases, listOfStrings[2]);
            // With a third name and inputInt 0, that phase is revealed only if it was unknown and
            // hidden.
            if (inputInt == 0 && !qbp.known && qbp.hidden)
            {
                qbp.known = true;
                qbp.hidden = false;
                print("Opening Alert from Invoker 2");
                Sprite icon = null;
                Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert("A quest has been updated.", 0, false, qb.questName, true, true, false, icon, true);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[4], 0.3f * Tracker.ST.settingsController.masterSoundVolume);
            }
            Tracker.ST.uiController.CheckForQuestCompletion();
        }
        else
        {
            Tracker.ST.uiController.CheckForQuestCompletion();
        }
        Parser.CheckQuestCompletion(qb);
    }

    public void CompleteQuestPhase()
    {
        print(listOfStrings[0]);
        QuestBase qb = Parser.GetQuest(Tracker.ST.database._myQuests, listOfStrings[0]);
        if (qb == null) return;
        print(listOfStrings[1]);
        QuestPhaseBase qpb = Parser.GetQuestPhase(qb.phases, listOfStrings[1]);
        // The alert and sound play only when the phase was not already complete.
        if (!qpb.completed)
        {
            qpb.completed = true;
            qpb.known = true;
            qpb.hidden = false;
            print("Opening Alert from Invoker 2");
            Sprite icon = null;
            Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert("A quest has been updated.", 0, false, qb.questName, true, true, false, icon, true);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[4], 0.3f * Tracker.ST.settingsController.masterSoundVolume);
        }
    }

    public void CheckIfQuestComplete()
    {
        QuestBase qb = Parser.GetQuest(Tracker.ST.database._myQuests, listOfStrings[0]);
        if (qb != null)
        {
            // Needs a completed quest; then the secondary action runs and every other trigger is
            // activated.
            if (qb.completed)
            {
                SendMessage(invokeSecondaryFunction);
                for (int i = 0; i < otherTriggers.Count; i++)
                {
                    otherTriggers[i].gameObject.SetActive(true);
                }
            }
        }
    }

    public void CannotFlee()
    {
        GameObject entity = GetEntity(inputName);
        if (entity != null)
        {
            // Only an existing entity is marked; it must carry an EntityController.
            entity.GetComponent<EntityController>().entityState.cannotFleeFrom = true;
        }
    }

    public GameObject GetEntity(string thisEntity)
    {
        GameObject objFound = null;
        string[] splitEntity = thisEntity.Split('/');
        // Names must match exactly; containers are searched in the order townsfolk, entities,
        // heroes, other objects, and later matches overwrite earlier ones, so the last container
        // holding the name wins; with no match the result is null.
        for (int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.childCount; i++)
        {
            if ((SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).name == thisEntity))
            {
                objFound = SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).gameObject;
            }
        }
        for (int i = 0; i < SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.childCount; i++)
        {
            if ((SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).name == thisEntity))
            {
                objFound = SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).gameObject;
            }
        }
        for (int i = 0; i < SceneController.sceneController.containerDataHandler.heroContainerTransform.transform.childCount; i++)
        {
            if ((SceneController.sceneController.containerDataHandler.heroContainerTransform.transform.GetChild(i).name == thisEntity))
            {
                objFound = SceneController.sceneController.containerDataHandler.heroContainerTransform.transform.GetChild(i).gameObject;
            }
        }
        if(SceneController.sceneController.containerDataHandler.otherObjectsTransform != null)
        {
            for (int i = 0; i < SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.childCount; i++)
            {
                if ((SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.GetChild(i).name == thisEntity))
                {
                    print("Found Entity in Other");
                    objFound = SceneController.sceneController.containerDataHandler.otherObjectsTransform.transform.GetChild(i).gameObject;
                }
            }
        }
        return objFound;
    }

    public void IdleEntities()
    {
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            for (int e = 0; e < SceneController.sceneController.nearbyEntities.Count; e++)
            {
                // nearbyEntities[e] is paired with nearbyEntityController[e], so both lists must
                // stay aligned; matching is by substring.
                if (SceneController.sceneController.nearbyEntities[e].name.Contains(listOfStrings[i]))
                {
                    SceneController.sceneController.nearbyEntityController[e].InitiateIdleAction(false);
                }
            }
            // Townsfolk are scanned as well, so a match in both lists is called twice.
            for (int e = 0; e < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.childCount; e++)
            {
                if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(e).name.Contains(listOfStrings[i]))
                {
                    SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(e).GetComponent<EntityController>().InitiateIdleAction(false);
                }
            }
        }
    }

    public void WorkEntities()
    {
        for (int i = 0; i < listOfStrings.Count; i++)
        {
            // Same two scans as IdleEntities, starting work actions.
            for (int e = 0; e < SceneController.sceneController.nearbyEntities.Count; e++)
            {
                if (SceneController.sceneController.nearbyEntities[e].name.Contains(listOfStrings[i]))
                {
                    SceneController.sceneController.nearbyEntityController[e].InitiateWorkAction(false);
                }
            }
            for (int e = 0; e < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.childCount; e++)
            {
                if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(e).name.Contains(listOfStrings[i]))
                {
                    SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.GetChild(e).GetComponent<EntityController>().InitiateWorkAction(false);
                }
            }
        }
    }

    public void ShiftCameraType()
    {
        // Flips lerpMove on each call and sets the move speed.
        Tracker.ST.cameraController.lerpMove = !Tracker.ST.cameraController.lerpMove;
        Tracker.ST.cameraController.cameraMoveSpeed = amount;
    }

    public void ShiftTimeOfDay()
    {
        // amount and amount2 are passed to the time shift coroutine.
        StartCoroutine(Tracker.ST.dayNightController.RapidTimeShift(amount, amount2));
    }

    public void ShakeCamera()
    {
        CameraShake.Shake(amount, amount2);
    }

    public void DetectFogAt()
    {
        // Each component is cast to int, which truncates toward zero: 2.7 becomes 2 and -2.7
        // becomes -2.
        Tracker.ST.gameVariables.StartFogDetectionFromSecure(inputInt, amount2, amount, new Vector3Int((int)locationPos[0], (int)locationPos[1], (int)locationPos[2]));
    }

    public void FadeFog()
    {
        // SendMessage targets this overload; it builds white with alpha amount and fades over
        // amount2 seconds.
        StartCoroutine(FadeFog(new Color(1, 1, 1, amount), amount2));
    }

    public IEnumerator FadeFog(Color toColor, float progressTime)
    {
        UIController uic = Tracker.ST.uiController;
        Color currentColor = Tracker.ST.uiController.fogMaskRenderer.color;
        float currentTime = 0;
        // The colour is set only while the fraction is below 1, so the last value is just short of
        // the target; a progressTime of 0 gives NaN and leaves the colour unchanged.
        while((currentTime/progressTime) < 1)
        {
            uic.fogMaskRenderer.color = Color.Lerp(currentColor, toColor, (currentTime / progressTime));
            currentTime += Time.deltaTime;
            yield return new WaitForSeconds(0.01f);
        }
        yield return null;
    }

    public void CheckForEntity()
    {
        // Other triggers activate when the entity's presence equals genericBool.
        if ((GetEntity(inputName) != null) == genericBool)
        {
            for (int i = 0; i < otherTriggers.Count; i++)
            {
                otherTriggers[i].gameObject.SetActive(true);
            }
        }
    }

    public void CheckForEntity2()
    {
        // Same test as CheckForEntity, but the other triggers are set to genericBool2.
        if ((GetEntity(inputName) != null) == genericBool)
        {
            for (int i = 0; i < otherTriggers.Count; i++)
            {
                otherTriggers[i].gameObject.SetActive(genericBool2);
            }
        }
    }
    
    public void CountdownToSecondaryEvent()
    {
        // amount counts calls: starting at 0 with amount2 3, the third call fires the secondary
        // action and deactivates this trigger.
        amount++;
        if(amount >= amount2)
        {
            SendMessage(invokeSecondaryFunction);
            gameObject.SetActive(false);
        }
    }

    public void SetGlobalTime()
    {
        Tracker.ST.dayNightController.globalTime = amount;
    }

    public void SetMoonObjectPerm()
    {
        // inputGameObject must carry a MoonCycleController; objectsNowPerm is set to genericBool.
        inputGameObject.GetComponent<MoonCycleController>().objectsNowPerm = genericBool;
        print("THIS TRIGGER IS ACITVE?: " + gameObject.activeSelf);
    }

    public void SetHaltTime()
    {
        SceneController.sceneController.haltTime = genericBool;
    }

    public void SetLevelElevation()
    {
        Tracker.ST.dayNightController.SetSceneType(inputName);
        Tracker.ST.dayNightController.SetSunColor();
    }

    public void ActivateBinaryChoice()
    {
        // All three click blocks are set before the choice opens; inputName is the trigger the
        // choice calls.
        Tracker.ST.binaryChoiceController.tutorialImage.enabled = true;
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.disableUIClicking = true;
        SceneController.sceneController.clickingDeactivated = true;
        Tracker.ST.binaryChoiceController.triggerToCall = inputName;
        Tracker.ST.binaryChoiceController.gameObject.SetActive(true);
    }

    public void OpenATutorialTutorial()
    {
        print("Open A Tutorial");
        // The active tutorial is saved as on hold before the child at inputInt starts.
        Tracker.ST.tutorialManager.onHoldTutorial = Tracker.ST.tutorialManager.activeTutorial;
        Tracker.ST.tutorialManager.speakerImage.sprite = null;
        Tracker.ST.uiController.SetTutorialState(false);
        SceneController.sceneController.disableAllClicking = true;
        SceneController.sceneController.disableUIClicking = true;
        SceneController.sceneController.clickingDeactivated = true;
        Tracker.ST.gameVariables.arrivedAtDestination = false;
        Tracker.ST.gameVariables.attacked = false;
        Tracker.ST.gameVariables.skipped = false;
        Tracker.ST.gameVariables.delayed = false;
        Tracker.ST.GMTutorialHolder.transform.GetChild(inputInt).gameObject.SetActive(true);
        // inputInt 2 sets the combat cycler's testing flag; every other index marks the scene as
        // in a UI tutorial.
        if (inputInt == 2)
        {
            Tracker.ST.uiController.combatCycler.testing = true;
        }
        else
        {
            SceneController.sceneController.inUITutorial = true;
        }
        TutorialController tc = Tracker.ST.GMTutorialHolder.transform.GetChild(inputInt).GetComponent<TutorialController>();
        print("TUTORIAL NAME: " + tc.name);
        // The tutorial's countdowns and both indices are reset before Activate so it starts from
        // its first step.
        tc.countDown = 1;
        tc.removeTextCountdown = tc.timeBeforeRemoveText;
        tc.tutorialBase.currentIndex = 0;
        tc.currentIndex = 0;
        print("TUTORIAL INDEX: " + tc.currentIndex.ToString());
        tc.myTrigger.gameObject.SetActive(true);
        Tracker.ST.tutorialManager.displayText.text = "";
        Tracker.ST.gameVariables.tutorialObject = null;
        tc.Activate();

        if (Tracker.ST.uiController.combatCycler)
        {
            // With a combat cycler present, the first UI tutorial becomes active and the combat
            // state switches to Narrative.
            Tracker.ST.tutorialManager.activeTutorial = Tracker.ST.tutorialManager.uiTutorials[0];
            if (Tracker.ST.uiController.combatCycler.infoButtonT)
            {
                Tracker.ST.uiController.combatTooltipButton.GetComponent<Image>().sprite = Tracker.ST.uiController.combatCycler.infoButtonT;
                if (Tracker.ST.database.usingController && !Tracker.ST.database.onAndroid)
                {
                    Tracker.ST.uiController.combatTooltipButton.GetComponent<ShowKeyController>().referenceImage.gameObject.SetActive(true);
                }
            }

            Tracker.ST.buttonLists.combatState = WindowStates.Narrative;
            Tracker.ST.uiController.ResetTurnOutliners();
            Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);

        }
    }

    public void AddAlwaysMakeToCharacter()
    {
        HeroBase thisHero = new HeroBase();
        for (int e = 0; e < Tracker.ST.database._heroBaseCollection.Count; e++)
        {
            // The last matching hero base is used; with no match the name goes into the new
            // HeroBase made here, which is not stored anywhere.
            if (Tracker.ST.database._heroBaseCollection[e].originalName == inputName)
            {
                thisHero = Tracker.ST.database._heroBaseCollection[e];
            }
        }
        if (!thisHero.shopBase.alwaysMakeOne.Contains(inputName2))
        {
            thisHero.shopBase.alwaysMakeOne.Add(inputName2);
        }
    }

    public void GatherAllHeroes()
    {
        //collect all destination tiles of this trigger
        List<Vector3> allDestinations = new List<Vector3>();
        // Each child of this trigger marks a destination.
        for(int e = 0; e < transform.childCount; e++)
        {
            allDestinations.Add(transform.GetChild(e).transform.position);
        }

        float secondsAdded = 0.01f;
        for (int e = 0; e < Tracker.ST.database._heroBaseCollection.Count; e++)
        {
            //check if can join party
            if (Tracker.ST.database._heroBaseCollection[e].canJoinParty)
            {
                print("Found Hero: " + Tracker.ST.database._heroBaseCollection[e].originalName);
                //grab their entity, see if they're the party
                GameObject foundChar = GetEntity(Tracker.ST.database._heroBaseCollection[e].originalName);
                // Only heroes who can join, exist in the scene and are not in the party move; each
                // takes the nearest remaining destination, which is then removed so no two share
                // one.
                if (foundChar && !Tracker.ST.partyController.partyMembers.Contains(foundChar))
                {
                    Vector3 nearestDestination = GF.GetNearestTileV2Distance(allDestinations, foundChar.transform.position);
                    print("Moving hero to: " + nearestDestination);
                    EntityController thisEC = foundChar.GetComponent<EntityController>();
                    thisEC.enabled = true;
                    thisEC.BeginMoveSpecialized(nearestDestination, secondsAdded, false);
                    // Each move adds another 0.01 to the value passed to BeginMoveSpecialized.
                    secondsAdded = secondsAdded + 0.01f;
                    allDestinations.Remove(nearestDestination);
                }
            }
        }
    }

    public void SetTutorialObject()
    {
        Tracker.ST.gameVariables.tutorialObject = gameObject;
    }

    public void UnloadCombat()
    {
        SceneController.sceneController.disableAllClicking = false;
        Tracker.ST.uiController.UnloadCombat(false);
    }

    void Blank()
    {
    }

    public GameObject SendAMessage(string messageToSend)
    {
        // The invoked method can write into multipleObjects[0]; an empty list gets a null slot so
        // the return never fails.
        SendMessage(messageToSend);
        if (multipleObjects.Count == 0)
        {
            multipleObjects.Add(null);
        }
        return multipleObjects[0];
    }

    public void SendUIMEssage(string sendThis)
    {
        print(gameObject.activeSelf);
        Tracker.ST.uiController.SendMessageMe(sendThis);
    }

    public void GetMovementHighlighterNearEnemy()
    {
        float desiredY = 0;
        float currentX = -10;
        // Adds a null slot each call but only writes slot 0: the highlighter with y exactly 0 and
        // the largest x above -10.
        multipleObjects.Add(null);
        for(int e = 0; e < Tracker.ST.uiController.combatCycler.highlighterHolder.transform.childCount; e++)
        {
            if(Tracker.ST.uiController.combatCycler.highlighterHolder.transform.GetChild(e).transform.position.x > currentX && Tracker.ST.uiController.combatCycler.highlighterHolder.transform.GetChild(e).transform.position.y == desiredY) {
                currentX = Tracker.ST.uiController.combatCycler.highlighterHolder.transform.GetChild(e).transform.position.x;
                multipleObjects[0] = Tracker.ST.uiController.combatCycler.highlighterHolder.transform.GetChild(e).gameObject;
            }
        }
    }

    public void SelectCurrentComabtTile()
    {
        // The override flag is restored afterwards; the click lands on multipleObjects[0], which
        // falls back to the first party member.
        bool currentOverrideState = Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse;
        Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse = true;
        if (multipleObjects.Count == 0)
        {
            multipleObjects.Add(Tracker.ST.partyController.partyMembers[0]);
        } else
        {
            if(multipleObjects[0] == null)
            {
                multipleObjects[0] = Tracker.ST.partyController.partyMembers[0];
            }
        }
        Tracker.ST.uiController.combatCycler.currentEntityController.clickPointFloat = multipleObjects[0].transform.position;
        Tracker.ST.uiController.combatCycler.currentEntityController.SubForMouseButtonDown();
        Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse = currentOverrideState;
    }

    public void ClearSecondaryHighlighters()
    {
        Tracker.ST.uiController.combatCycler.combatAbilities.EmptySecondaryHighlightHolder();
        Tracker.ST.gameVariables.rangeRing.gameObject.SetActive(false);
        Tracker.ST.gameVariables.rangeRingInner.gameObject.SetActive(false);
    }

    public void SelectTileNearEntity()
    {
        bool currentOverrideState = Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse;
        CombatCycler combatController = Tracker.ST.uiController.combatCycler;
        // Targets the first enemy and keeps free, unoccupied tiles in range 1.
        combatController.currentTarget = combatController.enemiesList[0];
        List<Vector3> desiredTiles = combatController.combatAbilities.GetFreeTilesInRange(combatController.currentTarget, combatController.currentEntityController, 1, 1, combatController.currentEC.attackMask);
        desiredTiles = combatController.combatAbilities.ReduceOccupiedPositions(desiredTiles);
        
        // The avoid and adhere filter applies only when there is more than one potential target.
        if(combatController.potentialTargets.Count > 1)
        {
            desiredTiles = combatController.combatAbilities.ReduceAvoidAndAdherePositions(combatController.currentEntityController, desiredTiles);
        }

        Vector3 lowestCostTile = combatController.combatAbilities.GetTileInRangeThatAllowsAttack(desiredTiles, combatController.currentTarget, combatController.currentEntityController, combatController.currentEC.attackMask, 1);
        Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse = true;
        if (multipleObjects.Count == 0)
        {
            multipleObjects.Add(Tracker.ST.partyController.partyMembers[0]);
        }
        else
        {
            if (multipleObjects[0] == null)
            {
                multipleObjects[0] = Tracker.ST.partyController.partyMembers[0];
            }
        }
        // The simulated click goes to the chosen tile while the override is on; the previous
        // override state is restored afterwards.
        Tracker.ST.uiController.combatCycler.currentEntityController.clickPointFloat = lowestCostTile;
        Tracker.ST.uiController.combatCycler.currentEntityController.SubForMouseButtonDown();
        Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse = currentOverrideState;
    }

    public void DisableOverride()
    {
        CombatCycler combatController = Tracker.ST.uiController.combatCycler;
        // Clears the override on every combat controller.
        for (int i = 0; i < combatController.allCombatController.Count; i++)
        {
            combatController.allCombatController[i].overrideMouse = false;
        }
    }

    public void AddDelyButtonClone()
    {
        // The clone is reparented, scaled to 0.8, made non-interactable and shown.
        GameObject dtClone = Instantiate(Tracker.ST.uiController.delayTurnButton, Tracker.ST.uiController.delayTurnButton.transform.position, Quaternion.identity);
        dtClone.transform.SetParent(Tracker.ST.uiController.skillAbilitySpellButtonHolder);
        dtClone.transform.localScale = (0.8f * new Vector3(1, 1, 1));
        dtClone.GetComponent<Button>().interactable = false;
        dtClone.SetActive(true);
}

    public void AddFleeButtonClone()
    {
        // Same steps as AddDelyButtonClone for the flee button.
        GameObject dtClone = Instantiate(Tracker.ST.uiController.fleeButton, Tracker.ST.uiController.fleeButton.transform.position, Quaternion.identity);
        dtClone.transform.SetParent(Tracker.ST.uiController.skillAbilitySpellButtonHolder);
        dtClone.transform.localScale = (0.8f * new Vector3(1, 1, 1));
        dtClone.GetComponent<Button>().interactable = false;
        dtClone.SetActive(true);
    }

    public void ClickOnCurrentEntity()
    {
        bool currentOverrideState = Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse;
        Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse = true;
        // multipleObjects must already have a slot; the current entity is clicked, then a click at
        // its position is simulated under the override.
        multipleObjects[0] = Tracker.ST.uiController.combatCycler.currentEntity;
        Tracker.ST.uiController.combatCycler.currentEntityController.OnMouseDown();
        Tracker.ST.uiController.combatCycler.currentEntityController.clickPointFloat = Tracker.ST.uiController.combatCycler.currentEntity.transform.position;
        Tracker.ST.uiController.combatCycler.currentEntityController.SubForMouseButtonDown();
        Tracker.ST.uiController.combatCycler.currentEntityController.overrideMouse = currentOverrideState;
    }

    public void EnableSearch()
    {
        // Each Enable method sets one unlock flag to true; none clears it.
        Tracker.ST.gameVariables.myVariables.searchEnabled = true;
    }

    public void EnableCamp()
    {
        Tracker.ST.gameVariables.myVariables.campEnabled = true;
    }

    public void EnableAction()
    {
        Tracker.ST.gameVariables.myVariables.handEnabled = true;
    }

    public void EnableTalent()
    {
        Tracker.ST.gameVariables.myVariables.talentEnabled = true;
    }

    public void EnableMap()
    {
        Tracker.ST.gameVariables.myVariables.mapEnabled = true;
    }

    public void EnableStealth()
    {
        Tracker.ST.gameVariables.myVariables.stealthEnabled = true;
    }

    public void EnableWhisper()
    {
        Tracker.ST.gameVariables.myVariables.whisperEnabled = true;
    }

    public void EnableLore()
    {
        Tracker.ST.gameVariables.myVariables.loreEnabled = true;
    }
}
