/*
 * Runs a dialogue scroll that unrolls, shows a dialogue graph one line at a time, and rolls back
 * up. OpenScroll resets the state flags, hides the rest of the HUD and points the graph at its
 * starting node; Update then grows both parchment fills until full and calls
 * InitiateDialogueProgression. DisplayText resolves the current node (bool branches, invoker
 * nodes, skips), and SetUpSpeaker starts the AnimateText coroutine, which types the line and then
 * builds answer buttons in CheckForOptions. Player input either finishes the typing or calls
 * ClickCycle, which advances through CycleText and shows the next node. CloseScroll sets
 * closeScroll, and Update shrinks the parchment back to zero before deactivating the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using XNode.Examples.DialogueGraph;
using UnityEngine.Playables;

public class ScrollController : MonoBehaviour
{
    /// <summary>
    /// Image whose fillAmount (0 to 1) is how far the scroll is open. Only this left fill is tested
    /// to decide whether the scroll is fully open or fully closed.
    /// </summary>
    public Image leftParchment;
    public Image rightParchment;
    /// <summary>
    /// The Text that typing writes into. CheckSpeakerBoxSize points it at displayTextSpeaker or
    /// displayTextNoSpeaker.
    /// </summary>
    public Text displayText;
    public Text displayTextSpeaker;
    public Text displayTextNoSpeaker;
    public DialogueGraph currentDialogue;
    public GameObject leftScroll;
    public GameObject rightScroll;
    public GameObject speakerBackground;
    public RectTransform speakerBgPos;
    public Image speakerImage;
    public string displaySpeaker;
    public string trueSpeaker;
    public RectTransform speakerPos;
    /// <summary>
    /// Width of the left parchment, read in Start. A tube's x offset is this width times the fill.
    /// For example, a width of 400 at fill 0.5 moves the left tube 200 right of its start and the
    /// right tube 200 left of its start.
    /// </summary>
    public float lengthMultiplier;
    public Vector3 leftScrollPos;
    public Vector3 rightScrollPos;
    public float leftScrollStartX;
    public float rightScrollStartX;
    public RectTransform rightTube;
    public RectTransform leftTube;
    /// <summary>
    /// Fill changes by 1.25 / fillTime per second, so a full open or close takes 0.8 * fillTime
    /// seconds. A fillTime of 2 gives 0.625 per second, about 1.6 s.
    /// </summary>
    public float fillTime;
    /// <summary>
    /// Countdown in seconds, lowered every frame in Update. Click input is ignored while it is
    /// above 0. OnOption sets it to 10000, OffOption to 1, and ProgressDownOptionPath to 0.1.
    /// </summary>
    public float clickWaitTime;
    /// <summary>
    /// True while the opening animation runs. OpenScroll sets it; it is cleared when the fill
    /// reaches 1 or by InstantClose.
    /// </summary>
    public bool unfurling;
    /// <summary>
    /// Set by CloseScroll. Update then shrinks the parchment every frame until the fill is 0 and
    /// disables the object. AnimateText, IncrementTime and the display paths also check it so they
    /// stop early.
    /// </summary>
    public bool closeScroll;
    /// <summary>
    /// Set by a click during typing or by instantTyping. AnimateText then leaves its loop and
    /// writes the whole line at once.
    /// </summary>
    public bool interruptTyping;
    public bool animatingText;
    public bool selectingOptions;
    public bool pickingCharacterToSwap;
    public bool incrementingTime;
    /// <summary>
    /// Speaker code copied from the node. Values below 99 index database._heroBaseCollection, 99
    /// means the node's trueSpeaker name, 100 means no speaker, and 999 loads a sprite by raw name.
    /// 9999 is set by DisplayText to mark a node that is not shown.
    /// </summary>
    public int charInt;
    public int dialogueCharInt;
    public EntityStats theSpeakerStats;
    public Database database;
    /// <summary>
    /// When true the scroll graphics stay hidden while the dialogue still runs. It is reset to
    /// false after a full close.
    /// </summary>
    public bool doNotShowScroll;
    /// <summary>
    /// Index into the current node's whatIHaveToSay list. It is reset to 0 whenever the node
    /// changes.
    /// </summary>
    public int currentDialogueNum;
    public PlayableDirector director;
    public GameObject answerButton;
    public Transform tempButtonHolder;
    /// <summary>
    /// Count of answer buttons actually made. Each button is named with its index, which
    /// ProgressDownOptionPath parses and passes to MoveNext.
    /// </summary>
    public int optionNum;
    public GameObject speakerObj;
    public EntityController thisEC;
    public GameObject speakerPointer;
    /// <summary>
    /// Set when an invoker node has a pauseDelay. It sends the 9999 path into a temporary close,
    /// and DisplayText's else branch handles the return from DelayAndReturn.
    /// </summary>
    public bool delaySkip;
    public Vector3 originalLoc;
    /// <summary>
    /// Temporary close during an invoker pause. Update shrinks the parchment but keeps the object
    /// active, because deactivating it would stop the DelayAndReturn coroutine.
    /// </summary>
    public bool tempCloseScroll;
    public bool allowSettings;

    /// <summary>
    /// Guard so that only one AnimateText coroutine types at a time.
    /// </summary>
    public bool alreadyRunning;
    /// <summary>
    /// Set false by OpenScroll and true only by InstantClose. When true, the close paths in Update
    /// restore the joysticks.
    /// </summary>
    public bool finished;
    /// <summary>
    /// Handle to the running DelayAndReturn, kept so it can be stopped before a new one starts.
    /// </summary>
    public IEnumerator delayReturnIE;
    void OnEnable()
    {
       clickWaitTime = 0.0f;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Records the closed layout: both fills at 0, the parchment width and the tubes' starting
        // x positions. The animation code in Update depends on these values.
        if (leftParchment != null)
        {
            leftParchment.fillAmount = 0;
            rightParchment.fillAmount = 0;
            lengthMultiplier = leftParchment.gameObject.GetComponent<RectTransform>().sizeDelta.x;
            leftScrollPos = leftScroll.gameObject.GetComponent<RectTransform>().anchoredPosition;
            rightScrollPos = rightScroll.gameObject.GetComponent<RectTransform>().anchoredPosition;
            leftScrollStartX = leftScrollPos[0];
            rightScrollStartX = rightScrollPos[0];
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Entering combat forces an immediate close. InstantClose leaves closeScroll true, so this
        // does not fire again while the close finishes.
        if (SceneController.sceneController.inCombat && !closeScroll)
        {
            InstantClose();
        }
        // Visibility is reapplied every frame while opening, and closeScroll is cleared so a
        // pending close cannot fight the opening.
        if (unfurling)
        {
            leftScroll.SetActive(!doNotShowScroll);
            rightScroll.SetActive(!doNotShowScroll);
            leftParchment.gameObject.SetActive(!doNotShowScroll);
            rightParchment.gameObject.SetActive(!doNotShowScroll);
            closeScroll = false;
            // Image.fillAmount is clamped to 0..1, so the exact compare is met once an increment
            // overshoots. The check comes before the increment, so dialogue starts one frame after
            // the fill reaches 1.
            if (leftParchment.fillAmount == 1)
            {
                print("Opening Scroll");
                unfurling = false;
                displayText.gameObject.SetActive(!doNotShowScroll);
                speakerBackground.SetActive(!doNotShowScroll);
                speakerImage.gameObject.SetActive(!doNotShowScroll);
                InitiateDialogueProgression();
            }
            // The rate is independent of frame rate. With fillTime 2, each second adds 0.625.
            leftParchment.fillAmount += 1.25f / fillTime * Time.deltaTime;
            rightParchment.fillAmount += 1.25f / fillTime * Time.deltaTime;
            // The left tube slides right and the right tube slides left by the parchment width
            // times the fill, so the tubes ride the edges of the paper.
            leftScrollPos[0] = lengthMultiplier * leftParchment.fillAmount + leftScrollStartX;
            rightScrollPos[0] = -lengthMultiplier * rightParchment.fillAmount + rightScrollStartX;
            leftTube.anchoredPosition = leftScrollPos;
            rightTube.anchoredPosition = rightScrollPos;
        }
        clickWaitTime -= 1.0f * Time.deltaTime;
        // Full close. Once the fill is 0 the object is deactivated, which stops Update, so the
        // extra decrement in that same frame stays clamped at 0.
        if (closeScroll)
        {
            if (leftParchment.fillAmount == 0)
            {
                if (finished)
                {
                    Tracker.ST.uiController.joyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
                    Tracker.ST.uiController.iaJoyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
                    Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
                }
                gameObject.SetActive(false);
                // The achievement is tested on every full close.
                Tracker.ST.achievementController.TestAchivement("ACH_FIND_ALL_OBELISKS");
                leftScroll.SetActive(false);
                rightScroll.SetActive(false);
                closeScroll = false;
                doNotShowScroll = false;
            }
            leftParchment.fillAmount -= 1.25f / fillTime * Time.deltaTime;
            rightParchment.fillAmount -= 1.25f / fillTime * Time.deltaTime;
            leftScrollPos[0] = lengthMultiplier * leftParchment.fillAmount + leftScrollStartX;
            rightScrollPos[0] = -lengthMultiplier * rightParchment.fillAmount + rightScrollStartX;
            leftTube.anchoredPosition = leftScrollPos;
            rightTube.anchoredPosition = rightScrollPos;
        }
        // Same shrink as a full close, but the object stays active and doNotShowScroll is left
        // alone. tempCloseScroll itself is cleared later by DisplayText or InstantClose.
        if (tempCloseScroll)
        {
            if (leftParchment.fillAmount == 0)
            {
                if (finished)
                {
                    Tracker.ST.uiController.joyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
                    Tracker.ST.uiController.iaJoyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
                    Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
                }
                leftScroll.SetActive(false);
                rightScroll.SetActive(false);
                closeScroll = false;
            }
            leftParchment.fillAmount -= 1.25f / fillTime * Time.deltaTime;
            rightParchment.fillAmount -= 1.25f / fillTime * Time.deltaTime;
            leftScrollPos[0] = lengthMultiplier * leftParchment.fillAmount + leftScrollStartX;
            rightScrollPos[0] = -lengthMultiplier * rightParchment.fillAmount + rightScrollStartX;
            leftTube.anchoredPosition = leftScrollPos;
            rightTube.anchoredPosition = rightScrollPos;
        }

        // Space, Return, a left mouse release, or one of three gamepad face buttons counts as a
        // click.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonUp(0) || Tracker.ST.keyMapperController.gpadSouth[0] || Tracker.ST.keyMapperController.gpadEast[0] || Tracker.ST.keyMapperController.gpadWest[0])
        { 
            // Clicks are ignored while opening or closing, choosing options, swapping characters,
            // advancing the timeline, during clickWaitTime, or when the object is inactive.
            if (!closeScroll && !unfurling && !pickingCharacterToSwap && !selectingOptions && !incrementingTime && clickWaitTime <= 0 && gameObject.activeSelf)
            {
                // The first click during typing only completes the line. Because animatingText is
                // still true this frame, the check below does not also advance.
                if (animatingText)
                {
                    interruptTyping = true;
                    print("TYPING INTERRUPTED!!!!!!!!!!");
                }
                // Nodes without clickableProgression advance only through AutoCycle or option
                // buttons. Clicks are also blocked while the input scroll is open.
                if (currentDialogue.current.clickableProgression && !animatingText && !Tracker.ST.uiController.inputScroll.activeSelf)
                {
                    print("ClickCycle");
                    ClickCycle();
                }
            }
        }

    }

    /// <summary>
    /// Skips the close animation. It zeroes the fills, resets the tubes, restores the joysticks and
    /// hides the tubes. CloseScroll then sets closeScroll, so Update disables the object on its
    /// next run, since the fill is already 0.
    /// </summary>
    public void InstantClose()
    {
        print("Instant Close Scroll");
        unfurling = false;
        closeScroll = true;
        leftParchment.fillAmount = 0;
        rightParchment.fillAmount = 0;
        leftScrollPos[0] = leftScrollStartX;
        rightScrollPos[0] = rightScrollStartX;
        leftTube.anchoredPosition = leftScrollPos;
        rightTube.anchoredPosition = rightScrollPos;
        Tracker.ST.uiController.joyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
        Tracker.ST.uiController.iaJoyStick.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
        Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(Tracker.ST.gameVariables.myVariables.joystickUse);
        leftScroll.SetActive(false);
        rightScroll.SetActive(false);
        // CloseScroll below sets closeScroll back to true, so the net state is closing.
        closeScroll = false;
        finished = true;
        CloseScroll();
        // Cleared so a later AnimateText is not refused. Any typing still running stops at its
        // next closeScroll check.
        alreadyRunning = false;
        Tracker.ST.uiController.scrollController.tempCloseScroll = false;
    }

    /// <summary>
    /// Starts a conversation. It resets the input-blocking flags, marks a dialogue chain as
    /// running, hides quest alerts, tutorials, chatter and joysticks, and rewinds the graph to its
    /// starting node. The unroll animation in Update then takes over. doNotShowScroll must be set
    /// before this call for it to apply.
    /// </summary>
    public void OpenScroll(DialogueGraph dialogue, PlayableDirector currentDirector = null)
    {
        finished = false;
        selectingOptions = false;
        pickingCharacterToSwap = false;
        incrementingTime = false;
        SceneController.sceneController.runningDialogueChain = true;
        originalLoc = transform.position;
        //deselect selected
        Tracker.ST.uiController.fixedJoystick.SimulatePointerUp();
        Tracker.ST.tutorialManager.gameObject.SetActive(false);
        Tracker.ST.uiController.DisableButtons();
        foreach (Transform q in Tracker.ST.uiController.questAlertHolder)
        {
            Destroy(q.gameObject);
        }
        for (int cint = 0; cint < SceneController.sceneController.tutorialControllers.Count; cint++)
        {
            SceneController.sceneController.tutorialControllers[cint].enabled = false;
        }
        for (int c = 0; c < Tracker.ST.uiController.chatterList.Count; c++)
        {
            Tracker.ST.uiController.chatterList[c].myImage.enabled = false;
            Tracker.ST.uiController.chatterList[c].myText.enabled = false;
        }

        Tracker.ST.uiController.joyStick.SetActive(false);
        Tracker.ST.uiController.iaJoyStick.SetActive(false);
        Tracker.ST.uiController.interactionJoystick.buttonDisc.gameObject.SetActive(false);
        Tracker.ST.uiController.aMenuIsOpen = true;
        database = Tracker.ST.database;
        gameObject.SetActive(true);
        unfurling = true;
        leftScroll.SetActive(true);
        rightScroll.SetActive(true);
        currentDialogue = dialogue;
        // The current node must be set before CheckSpeakerBoxSize, which reads its characterInt.
        currentDialogue.current = currentDialogue.startingNode;
        CheckSpeakerBoxSize();
        displayText.text = "";
        // The timeline is paused and moved forward by inchTimeForward only when the starting node
        // asks for it and a director was passed. The director is kept so CloseScroll can resume
        // it.
        if (currentDialogue.current.pauseTimeline && currentDirector != null)
        {
            director = currentDirector;
            director.Pause();
            director.time += currentDialogue.current.inchTimeForward;
        }
        SceneController.sceneController.dialogueOpen = true;
        SceneController.sceneController.clickingDeactivated = true;
        leftScroll.SetActive(!doNotShowScroll);
        rightScroll.SetActive(!doNotShowScroll);
        leftParchment.gameObject.SetActive(!doNotShowScroll);
        rightParchment.gameObject.SetActive(!doNotShowScroll);
    }

    /// <summary>
    /// Called from Update once the scroll is fully open. It starts at the first line of the current
    /// node.
    /// </summary>
    public void InitiateDialogueProgression()
    {
        print("Initiating Dialogue Progression");
        currentDialogueNum = 0;
        DisplayText();
    }

    #region Dialogue Stuff
    /// <summary>
    /// Shows the current node or moves past it. The else branch runs on the return from
    /// DelayAndReturn: it clears the delay flags and advances. Otherwise the method resolves bool
    /// and invoker nodes, decides whether the node is skipped, and then either sets up the speaker
    /// or advances at once.
    /// </summary>
    public void DisplayText()
    {
        print("Displaying Text");
        float delayTime = 0;
        if (!delaySkip) {
            BoolNode boolNode;
            // CheckBool stores its result in partyController.conversationBool. False follows port
            // 0 and true follows port 1, and the recursion passes through chained bool nodes
            // without showing any text.
            boolNode = currentDialogue.current as BoolNode;
            if (boolNode != null)
            {
                print("Encountered BOOL node");
                Tracker.ST.partyController.CheckBool(boolNode.invokeFunction);
                if(!Tracker.ST.partyController.conversationBool)
                {
                    print("BOOL false");
                    currentDialogue.current.MoveNext(0);
                }
                else
                {
                    print("BOOL true");
                    currentDialogue.current.MoveNext(1);
                }
                DisplayText();
                return;
            }
            InvokerNode invokeNode;
            invokeNode = currentDialogue.current as InvokerNode;
            // Clones the invoker template and copies the node's parameters onto it. The clone is
            // destroyed invokeDelay + 1 s later if the dialogue scroll is active, or at once
            // otherwise.
            if (invokeNode != null && invokeNode.invokeFunction != null && invokeNode.invokeFunction != "")
            {
                GameObject myInvoker = Instantiate(Tracker.ST.invoker.gameObject, Vector3.zero, Quaternion.identity);
                Invoker script = myInvoker.GetComponent<Invoker>();
                script.functionToInvoke = invokeNode.invokeFunction;
                print("INVOKE FUNCTION: " + script.functionToInvoke);
                script.otherName = invokeNode.invokeString;
                script.substituteName = invokeNode.substituteName;
                script.amount = invokeNode.amount;
                script.indexNum = invokeNode.indexNum;
                script.genericBool = invokeNode.invokeBool;
                script.genericBool2 = invokeNode.invokeBool2;
                script.genericBool3 = invokeNode.invokeBool3;
                script.listOfThings = invokeNode.listOfThings;
                script.invokeDelay = invokeNode.invokeDelay;
                myInvoker.SetActive(true);
                print("GOT HERE WITH INVOKER!");

                if (Tracker.ST.uiController.dialogueScroll.gameObject.activeSelf)
                {
                    StartCoroutine(script.DestroyMe(invokeNode.invokeDelay + 1.0f));
                }
                else
                {
                    script.DestroyMeNow();
                }
                // A positive pauseDelay arms delaySkip and delayTime for the 9999 branch below,
                // which hides the scroll and resumes after the delay.
                if (invokeNode.pauseDelay > 0.0f)
                {
                    delaySkip = true;
                    delayTime = invokeNode.pauseDelay;
                }
            }
            // semiPauseTime nodes keep world clicking disabled; other nodes turn it back on.
            if (currentDialogue.current.semiPauseTime)
            {
                SceneController.sceneController.clickingDeactivated = true;
            }
            else
            {
                SceneController.sceneController.clickingDeactivated = false;
            }
            charInt = currentDialogue.current.characterInt;
            dialogueCharInt = currentDialogue.current.dialogueCharInt;
            print("Displayed Text beofre checking on missing characters");
            // A node is skipped if skipIfCharMissing is set and trueSpeaker is not in _heroBase,
            // or if a referenced character is not found there. showCharacterIfJoined undoes the
            // skip when a hero-container child has the trueSpeaker name.
            bool skip = false;
            if (currentDialogue.current.skipIfCharMissing)
            {
                if (!Parser.GetHero(database._heroBase, currentDialogue.current.trueSpeaker))
                {
                    skip = true;
                }
            }
            if (currentDialogue.current.referencedCharacterName!=null && currentDialogue.current.referencedCharacterName != "")
            {
                if (!Parser.GetHero(database._heroBase, currentDialogue.current.referencedCharacterName))
                {
                    skip = true;
                }
            }
            if (currentDialogue.current.showCharacterIfJoined)
            {
                for (int h = 0; h < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; h++)
                {
                    if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(h).name == currentDialogue.current.trueSpeaker)
                    {
                        skip = false;
                    }
                }
            }
            if (skip)
            {
                print("Skipping: " + currentDialogue.current.trueSpeaker);
                // A skip while already closing leaves charInt unchanged, so nothing is shown and
                // no further advance is forced.
                if (!closeScroll)
                {
                    charInt = 9999;
                }
            }
            else
            {
                SetUpSpeaker();
            }
            // A 9999 node is never displayed. With delaySkip it starts a temporary close,
            // otherwise ClickCycle moves on. ClickCycle calls back into DisplayText, so a run of
            // skipped nodes is passed in one call chain.
            if (charInt == 9999)
            {
                if (delaySkip)
                {
                    if (delayReturnIE != null)
                    {
                        StopCoroutine(delayReturnIE);
                    }
                    // CloseScroll clears the text, resumes the director and re-enables tutorials.
                    // Swapping closeScroll for tempCloseScroll then makes Update shrink the scroll
                    // without deactivating it.
                    delayReturnIE = DelayAndReturn(delayTime);
                    StartCoroutine(delayReturnIE);
                    CloseScroll();
                    closeScroll = false;
                    tempCloseScroll = true;
                    return;
                }
                ClickCycle();
            }
            // Timed advance for nodes that close on their own.
            if (currentDialogue.current.autoClose)
            {
                AutoCycle();
            }
        }
        else
        {
            delaySkip = false;
            tempCloseScroll = false;
            ClickCycle();
        }
    }

    /// <summary>
    /// Moves to the next line of the node, or to the next node after the last line. With three
    /// lines, the index goes 0 to 1 to 2, and the next call from 2 runs SwitchSpeaker. With a
    /// director, the timeline then plays for the inchTimeForward of the node now current.
    /// </summary>
    public void CycleText()
    {
        print("Cycle Text");
        if (currentDialogueNum < currentDialogue.current.whatIHaveToSay.Count - 1)
        {
            print("There was another statement");
            print(currentDialogue.current.nodeName);
            print(currentDialogueNum);
            currentDialogueNum += 1;
        }
        else
        {
            SwitchSpeaker();
        }
        if (director != null)
        {
            // incrementingTime blocks click input until IncrementTime finishes.
            incrementingTime = true;
            if (!closeScroll)
            {
                StartCoroutine(IncrementTime());
            }
        }
    }

    /// <summary>
    /// Starts the animated close. The global dialogue and menu flags are released only when
    /// runningDialogueChain is false, and OpenScroll sets it true. Camping keeps clicking disabled.
    /// A paused timeline resumes and the director reference is dropped.
    /// </summary>
    public void CloseScroll()
    {
        closeScroll = true;
        if (displayText)
        {
            displayText.text = "";
        }
        if (!SceneController.sceneController.runningDialogueChain)
        {
            SceneController.sceneController.dialogueOpen = false;
            if (!Tracker.ST.toggleLight.camping)
            {
                SceneController.sceneController.clickingDeactivated = false;
            }
            Tracker.ST.uiController.aMenuIsOpen = false;
        }
        speakerBackground.SetActive(false);
        speakerImage.gameObject.SetActive(false);
        if (director != null)
        {
            director.Play();
        }
        director = null;
        for (int c = 0; c < SceneController.sceneController.tutorialControllers.Count; c++)
        {
            SceneController.sceneController.tutorialControllers[c].enabled = true;
        }
    }

    /// <summary>
    /// Starts the timed advance only while the scroll is not closing.
    /// </summary>
    public void AutoCycle()
    {
        if (!closeScroll)
        {
            StartCoroutine(AutoClose());
        }
    }

    /// <summary>
    /// Manual advance. It removes the speaker pointer, clears selectingOptions, moves the text on,
    /// and shows the result unless the move closed the scroll.
    /// </summary>
    public void ClickCycle()
    {
        print("Click Cycle");
        Destroy(speakerPointer);
        selectingOptions = false;
        CycleText();
        if (!closeScroll)
        {
            DisplayText();
        }
    }

    /// <summary>
    /// Leaves the node through MoveNext with 99, which is separate from the 0/1 used by bool nodes
    /// and the indices used by option buttons, then restarts at the first line.
    /// </summary>
    public void SwitchSpeaker()
    {
        print("No more statements");
        print(currentDialogue.current.nodeName);
        print(currentDialogueNum);
        print("Move Next SwitchSpeaker");
        currentDialogue.current.MoveNext(99);
        currentDialogueNum = 0;
    }

    /// <summary>
    /// Typewriter coroutine. It replaces "@" with a character's renamed name, works out the speaker
    /// label, and reveals the line one character at a time, coloring the typed part and the speaker
    /// name. It ends by calling CheckForOptions. Only one instance runs at a time, and it exits
    /// early if the scroll closes.
    /// </summary>
    IEnumerator AnimateText(string strComplete)
    {
        if (alreadyRunning)
        {
            print("Already Running!!!!!!!!!!!!!!!!!@@@@@@@@@@@@@@@@@");
            yield break;
        }
        alreadyRunning = true;
        print("Animating Text:");
        print(strComplete);
        animatingText = true;
        // The node's delay applies only before its first line.
        if (currentDialogue.current.delay != 0 && currentDialogueNum == 0)
        {
            yield return new WaitForSeconds(currentDialogue.current.delay);
        }
        if (currentDialogue.current.playDialogueSound) 
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.dialogueSounds[currentDialogue.current.soundIndexToPlay], 0.25f * Tracker.ST.settingsController.masterSoundVolume);
        }
        // soundSkip alternates 1, 0, 1, 0, so the typing blip plays on every other character.
        int soundSkip = 0;
        // "@" in the line becomes the renamed name of referencedCharacterName if it is set, else
        // of NIPreferencedName.
        if (currentDialogue.current.referencedCharacterName != "")
        {
            string nameString = "";
            nameString = database._heroBaseCollection[Parser.GetHeroNum(database._heroBaseCollection, currentDialogue.current.referencedCharacterName)].renamedName;
            strComplete = strComplete.Replace("@", nameString);
            
        }
        else if (currentDialogue.current.NIPreferencedName != "" && currentDialogue.current.NIPreferencedName != null)
        {
            string savedName = "";
            savedName = database._heroBaseCollection[Parser.GetHeroNum(database._heroBaseCollection, currentDialogue.current.NIPreferencedName)].renamedName;
            strComplete = strComplete.Replace("@", savedName);
        }
        // displaySpeaker overrides the label. Otherwise a party member's renamed name is used, or
        // the collection entry, retrying with "-1" appended when the plain name is not found: "X"
        // becomes "X-1".
        string speakerName = currentDialogue.current.displaySpeaker;
        if (speakerName == "" || speakerName == null)
        {
            if (charInt != 100)
            {
                print("X 1: " + currentDialogue.current.trueSpeaker);
                if (Parser.IsHeroInParty(database._heroBase, currentDialogue.current.trueSpeaker))
                {
                    speakerName = database._heroBase[Parser.GetHeroNum(database._heroBase, currentDialogue.current.trueSpeaker)].renamedName;
                }
                else
                {
                    print("Looking for: " + currentDialogue.current.trueSpeaker + "-1");
                    string tempHeroName = currentDialogue.current.trueSpeaker;
                    if (Parser.GetHeroNum(database._heroBaseCollection, tempHeroName) == -1)
                    {
                        tempHeroName += "-1";
                    }
                    speakerName = database._heroBaseCollection[Parser.GetHeroNum(database._heroBaseCollection, tempHeroName)].renamedName;

                }
                print("X 2");
            }
        }
        // An index speaker always takes its label from the collection entry, even over
        // displaySpeaker.
        if (charInt < 99)
        {
            speakerName = database._heroBaseCollection[charInt].renamedName;
        }


        // tempString is the typed prefix including the "/Name: " header, and tempCompleteString is
        // the full text. Each step wraps the matching prefix in a color tag.
        string tempString = "/" + speakerName + ": ";
        string tempCompleteString = "/" + speakerName + ": " + strComplete;
        int i = 0;
        print("Initiating type progression loop SC");
        // Instant nodes skip the loop, so the whole line appears at once through the interrupt
        // path below.
        if (currentDialogue.current.instantTyping)
        {
            interruptTyping = true;
        }

        while (i < strComplete.Length && !interruptTyping)
        {
            // On close, the flags are reset so the next conversation is not blocked by
            // alreadyRunning.
            if (closeScroll)
            {
                displayText.text = "";
                interruptTyping = false;
                animatingText = false;
                alreadyRunning = false;
                yield break;
            }
            soundSkip += 1;
            if (soundSkip == 2)
            {
                soundSkip = 0;
            }
            tempString += strComplete[i];
            // 0.0125 s of real time per character, about 80 characters a second, unaffected by
            // timeScale.
            yield return new WaitForSecondsRealtime(0.0125f);
            string tempFinalString = tempCompleteString.Replace(tempString, "<color=#323232>" + tempString + "</color>");

            // "<color=#323232>" is 15 characters long, so index 15 is the leading "/" placed after
            // the tag, and this removes it.
            displayText.text = tempFinalString.Remove(15, 1);
            displayText.text = displayText.text.Replace(speakerName + ":","<color=#003954>" + speakerName + ":</color>");

            // Pauses of 0.25 s after "." or "!" and 0.45 s after ",". The blip counter restarts
            // after each.
            if (tempString.Substring(tempString.Length - 1) == "." || tempString.Substring(tempString.Length - 1) == "!")
            {
                yield return new WaitForSecondsRealtime(0.25f);
                soundSkip = 0;
            }
            else if (tempString.Substring(tempString.Length - 1) == ",")
            {
                yield return new WaitForSecondsRealtime(0.45f);
                soundSkip = 0;
            }
            else if (soundSkip == 1 && !currentDialogue.current.playDialogueSound)
            {
                if (thisEC != null)
                {
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.dialogueSounds[thisEC.dialogueSoundIndex], 0.15f * Tracker.ST.settingsController.masterSoundVolume);
                }
                else
                {
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.dialogueSounds[currentDialogue.current.soundIndexToPlay], 0.15f * Tracker.ST.settingsController.masterSoundVolume);
                }
            }
            i += 1;
        }
        // Writes the whole line. A speaker of 100 gets no name prefix and a different color.
        if (interruptTyping)
        {
            if (charInt != 100)
            {
                displayText.text = "<color=#003954>" + speakerName + ": </color><color=#323232>" + strComplete + "</color>";
            }
            else
            {
                displayText.text = "<color=#002972>" + strComplete + "</color>";
            }
            interruptTyping = false;
        }
        animatingText = false;
        alreadyRunning = false;
        CheckForOptions();
    }

    /// <summary>
    /// Waits length / 12.5 + 0.65 s of real time, so a 50-character line waits 4.65 s, then
    /// advances like a click.
    /// </summary>
    IEnumerator AutoClose()
    {
        print("AutoClose");
        float timeToWait = currentDialogue.current.whatIHaveToSay[currentDialogueNum].Length/12.5f+0.65f;
        yield return new WaitForSecondsRealtime(timeToWait);
        CycleText();
        if (!closeScroll)
        {
            DisplayText();
        }
    }

    /// <summary>
    /// Plays the timeline for inchTimeForward real seconds, then pauses it and releases input. A
    /// close stops it early with the director paused.
    /// </summary>
    IEnumerator IncrementTime()
    {
        print("IncrementTime");
        float countDown = currentDialogue.current.inchTimeForward;
        director.Play();
        while (countDown > 0)
        {
            if (closeScroll)
            {
                displayText.text = "";
                director.Pause();
                yield break;
            }
            countDown -= 1.0f * Time.unscaledDeltaTime;
            print("IncrementingTime");
            // Waits about one frame per loop step.
            yield return new WaitForSecondsRealtime(Time.unscaledDeltaTime);
        }
        incrementingTime = false;
        director.Pause();
    }

    /// <summary>
    /// Makes one button per visible option whose condition is met, stacked downward from the
    /// template, then hands them to joystick navigation. selectingOptions becomes true as soon as
    /// the node has any option, whether or not a button is made.
    /// </summary>
    public void CheckForOptions()
    {
        Vector3 newPos = answerButton.transform.position;
        optionNum = 0;
        foreach (DialogueNode.Options op in currentDialogue.current.options)
        {
            selectingOptions = true;
            if (!op.hidden)
            {
                // The option shows if its quest phase condition is met or its item is in the group
                // inventory or in any character's inventory.
                if (Parser.MetPhaseCondition(op.questPhaseCondition) || Parser.FindItemInGroupInv(op.itemCondition,0) != null || Parser.FindItemInAllCharInv(op.itemCondition) != null)
                {
                    //Generate the button
                    GameObject newButton = Instantiate(answerButton, answerButton.transform.position, Quaternion.identity);
                    Text myText = newButton.transform.GetChild(0).GetComponent<Text>();
                    newButton.transform.SetParent(tempButtonHolder,true);
                    newButton.transform.position = newPos;
                    newButton.SetActive(true);
                    newButton.transform.GetChild(0).gameObject.GetComponent<Text>().text = op.text;
                    // The name is the index among the buttons made, not the position in the
                    // options list, and it is what MoveNext later receives.
                    newButton.name = optionNum.ToString();
                    Vector3 sizeAdjust = answerButton.transform.localScale;
                    if (op.extendButton)
                    {
                        RectTransform rt = newButton.GetComponent<RectTransform>();
                        // Integer division: a 25-character text doubles the width, and a
                        // 34-character text triples it.
                        rt.sizeDelta = new Vector2(rt.sizeDelta.x * (op.text.Length / 10), rt.sizeDelta.y);
                    }
                    newButton.transform.localScale = sizeAdjust;
                    // Each following button sits 40 units lower, scaled by canvas scale and DPI.
                    newPos.y -= 40.0f*Tracker.ST.uiController.canvasScale*Tracker.ST.settingsController.dpiValue;
                    if (op.affirmative)
                    {
                        myText.color = Tracker.ST.gameVariables.affirmative;
                    }
                    else if (op.negative)
                    {
                        myText.color = Tracker.ST.gameVariables.negative;
                    }
                    else if (op.neutral)
                    {
                        myText.color = Tracker.ST.gameVariables.neutral;
                    }
                    optionNum += 1;
                }
            }
        }

        // The buttons become the joystick target list, with the first one highlighted, and
        // navigation is locked for 0.75 s.
        if (selectingOptions && tempButtonHolder.childCount > 0)
        {
            Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.GetListFromGeneratedList(tempButtonHolder,false,0, 0);
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget,true);
            Tracker.ST.uiJoystickController.fullLockout = 0.75f;
        }
    }

    /// <summary>
    /// While an option is held, clickWaitTime is so large that Update ignores clicks.
    /// </summary>
    public void OnOption()
    {
        print("Button Down");
        clickWaitTime = 10000;
    }

    /// <summary>
    /// After release, clicks stay blocked for 1 s, so the release is not also taken as a dialogue
    /// click.
    /// </summary>
    public void OffOption()
    {
        print("Button Up");
        clickWaitTime = 1;
    }

    /// <summary>
    /// Handles an option button. It clears the buttons, follows the port named by the selected
    /// button, and shows the new node. Like CycleText, it advances the timeline if a director is
    /// held.
    /// </summary>
    public void ProgressDownOptionPath()
    {
        print("Resetting highlight buttons from Option Path");
        Tracker.ST.database.ResetHighlightButtons();
        print(currentDialogue.current.name);
        clickWaitTime = 0.1f;
        displayText.text = "";
        selectingOptions = false;
        // Children are removed from the last to the first.
        for (int i = tempButtonHolder.childCount; i > 0; --i) Destroy(tempButtonHolder.GetChild(i - 1).gameObject);
        var button = EventSystem.current.currentSelectedGameObject;
        print("Move Next OptionPath");
        // The selected object's name must be the numeric index set in CheckForOptions.
        currentDialogue.current.MoveNext(int.Parse(button.name));
        currentDialogueNum = 0;
        DisplayText();
        if (director != null)
        {
            incrementingTime = true;
            if(!closeScroll)
            {
                print("Trying to Increment Time Coroutine");
                StartCoroutine(IncrementTime());
            }
        }
    }
    #endregion

    /// <summary>
    /// Picks the speaker sprite and text box for the current charInt and starts typing. It does
    /// nothing until the scroll is fully open, which is why InitiateDialogueProgression calls
    /// DisplayText again afterward. A charInt not handled below neither sets a sprite nor starts
    /// typing.
    /// </summary>
    public void SetUpSpeaker()
    {
        if(leftParchment.fillAmount < 1)
        {
            return;
        }
        print("Setting Up Speaker");
        string characterName = "";
        speakerBackground.SetActive(true);
        speakerImage.gameObject.SetActive(true);
        CheckSpeakerBoxSize();
        Destroy(speakerPointer);
        speakerObj = GetSpeaker();
        // The sprite is looked up in order: party stats by original name, then hero-container
        // children by name, then the resource "Characters/<name>_atlas_1", then the same resource
        // by trueSpeaker.
        if (charInt < 99)
        {
            bool match = false;
            for (int p = 0; p < Tracker.ST.partyController.allCharacterStats.Count; p++)
            {
                if (Tracker.ST.partyController.allCharacterStats[p].heroBase.originalName == database._heroBaseCollection[charInt].originalName)
                {
                    match = true;
                    speakerImage.sprite = Tracker.ST.partyController.allCharacterStats[p].entityController.mySprites[0];
                    break;
                }
            }
            if (!match)
            {
                for (int c = 0; c < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; c++)
                {
                    if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(c).name == database._heroBaseCollection[charInt].originalName)
                    {
                        match = true;
                        speakerImage.sprite = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(c).GetComponent<EntityController>().mySprites[0];
                        break;
                    }
                }
            }
            if (!match)
            {
                speakerImage.sprite = Resources.Load<Sprite>("Characters/" + database._heroBaseCollection[charInt].originalName + "_atlas_1");
            }
            if(speakerImage.sprite == null)
            {
                speakerImage.sprite = Resources.Load<Sprite>("Characters/" + currentDialogue.current.trueSpeaker + "_atlas_1");
            }
            if (!closeScroll)
            {
                print("Trying to Animate Text from SetUpSpeaker 1");
                StartCoroutine(AnimateText(currentDialogue.current.whatIHaveToSay[currentDialogueNum]));
            }
            print("Speaker: " + database._heroBaseCollection[charInt].originalName);
            characterName = database._heroBaseCollection[charInt].originalName;
        }
        else if (charInt == 99)
        {
            bool match = false;

            //if anything is set as the preferenced character and they're joined, switch sprite to that character
            for (int p = 0; p < Tracker.ST.partyController.allCharacterStats.Count; p++)
            {
                if (Tracker.ST.partyController.allCharacterStats[p].heroBase.originalName == currentDialogue.current.trueSpeaker)
                {
                    match = true;
                    speakerImage.sprite = Tracker.ST.partyController.allCharacterStats[p].entityController.mySprites[0];
                    break;
                }
            }
            if (!match)
            {
                for (int c = 0; c < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount; c++)
                {
                    if (SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(c).name == currentDialogue.current.trueSpeaker)
                    {
                        match = true;
                        speakerImage.sprite = SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(c).GetComponent<EntityController>().mySprites[0];
                        break;
                    }
                }
            }
            if (!match)
            {
                speakerImage.sprite = Resources.Load<Sprite>("Characters/" + currentDialogue.current.trueSpeaker + "_atlas_1");
            }
            if (!closeScroll)
            {
                print("Trying to Animate Text from SetUpSpeaker 2");
                StartCoroutine(AnimateText(currentDialogue.current.whatIHaveToSay[currentDialogueNum]));
            }
            print("Speaker: " + currentDialogue.current.trueSpeaker);
            characterName = currentDialogue.current.trueSpeaker;

        }
        else if (charInt == 100)
        {
            speakerBackground.SetActive(false);
            speakerImage.gameObject.SetActive(false);
            if (!closeScroll)
            {
                StartCoroutine(AnimateText(currentDialogue.current.whatIHaveToSay[currentDialogueNum]));
            }
        }
        else if (charInt == 999)
        {
            //grab sprite from raw living being name
            speakerImage.sprite = Resources.Load<Sprite>("Characters/" + currentDialogue.current.trueSpeaker + "_atlas_1");
            if (!closeScroll)
            {
                print("Trying to Animate Text from SetUpSpeaker 1");
                StartCoroutine(AnimateText(currentDialogue.current.whatIHaveToSay[currentDialogueNum]));
            }
            characterName = currentDialogue.current.trueSpeaker;
        }

        // Names containing "_1", "_2" or "_3" get "-1/1" appended before the entity lookup.
        if (characterName.Contains("_1") || characterName.Contains("_2") || characterName.Contains("_3"))
        {
            characterName += "-1/1";
        }
        GameObject foundSpeaker = GF.GetEntity(characterName);
        // A found entity sets the icon scale from its iconSize and mirrors it when its sprite is
        // flipped. Otherwise the node's speakerSize is used.
        if(foundSpeaker != null)
        {
            //get sprite renderer, adapt speaker icon size
            EntityController myEC = foundSpeaker.GetComponent<EntityController>();
            SpriteRenderer sp = myEC.mySpriteRenderer;
            speakerImage.transform.localScale = new Vector3(myEC.entityStats.iconSize,myEC.entityStats.iconSize,1);
            if (sp.flipX)
            {
                speakerImage.transform.localScale = new Vector3(-1*speakerImage.transform.localScale.x, speakerImage.transform.localScale.y, 1);
            }
        }
        else
        {
            speakerImage.transform.localScale = currentDialogue.current.speakerSize;
        }
    }

    /// <summary>
    /// Picks the text box from the node's characterInt, read directly rather than from charInt: 100
    /// uses the box without a speaker, and every other value uses the speaker box.
    /// </summary>
    public void CheckSpeakerBoxSize()
    {
        if(currentDialogue.current.characterInt != 100)
        {
            displayText = displayTextSpeaker;
            displayTextSpeaker.gameObject.SetActive(true);
            displayTextNoSpeaker.gameObject.SetActive(false);
        }
        else
        {
            displayText = displayTextNoSpeaker;
            displayTextNoSpeaker.gameObject.SetActive(true);
            displayTextSpeaker.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Searches the party by exact name, then townsfolk by exact name, then entities whose name
    /// contains trueSpeaker. A later match overrides an earlier one, so "Guard" could end on an
    /// entity named "Guard_2". It also caches the EntityController used for the typing blip.
    /// </summary>
    public GameObject GetSpeaker()
    {
        thisEC = null;
        speakerObj = null;
        for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
        {
            if (Tracker.ST.partyController.partyMembers[i].name == currentDialogue.current.trueSpeaker)
            {
                speakerObj = Tracker.ST.partyController.partyMembers[i].gameObject;                
            }
        }   
        if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform != null)
        {
            for (int i = 0; i < SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).name == currentDialogue.current.trueSpeaker)
                {
                    speakerObj = SceneController.sceneController.containerDataHandler.townsfolkContainerTransform.transform.GetChild(i).gameObject;
                }
            }
        }
        if (SceneController.sceneController.containerDataHandler.entityContainerTransform != null)
        {
            for (int i = 0; i < SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.childCount; i++)
            {
                if (SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).name.Contains(currentDialogue.current.trueSpeaker))
                {
                    speakerObj = SceneController.sceneController.containerDataHandler.entityContainerTransform.transform.GetChild(i).gameObject;
                }
            }
        }       
        if (speakerObj != null)
        {
            thisEC = speakerObj.GetComponent<EntityController>();
        }
        return speakerObj;
    }

    /// <summary>
    /// Waits while an alert is showing, then for the pause delay in real time. It then sets
    /// delaySkip so DisplayText takes its advancing branch.
    /// </summary>
    public IEnumerator DelayAndReturn(float amountToDelay)
    {
        while (Tracker.ST.uiController.alertController.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSecondsRealtime(amountToDelay);
        delaySkip = true;
        DisplayText();
    }

    /// <summary>
    /// selectingOptions is cleared at end of frame, after this frame's Update has already seen it
    /// as true, so the click that triggered this is not also taken as a dialogue click.
    /// </summary>
    public void ClickDelay()
    {
        StartCoroutine(ClickDelayIE());
    }

    public IEnumerator ClickDelayIE()
    {
        yield return new WaitForEndOfFrame();
        selectingOptions = false;
    }

    /// <summary>
    /// Stops a pending invoker pause so it cannot re-enter DisplayText.
    /// </summary>
    public void StopDelayRoutine()
    {
        if (delayReturnIE != null)
        {
            StopCoroutine(delayReturnIE);
        }
    }
}
