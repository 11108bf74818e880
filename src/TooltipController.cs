/*
 * Shows a tooltip for a UI element, either after the pointer has been held down on it for
 * pressTime seconds or after it has hovered for a shortened hoverTime, and hides it again on
 * release or exit. Awake copies the shared tooltip objects from Tracker.ST and, when no
 * EventTrigger exists, wires pointer events to DisplayNote, CancelPress, DisplayNoteFromOver and
 * CancelPressHover. Both start paths first call GetTextFromIcon, which builds tooltipNote and
 * titleText from the ability, spell, inventory item or talent the element represents. They then
 * start a coroutine that counts unscaled time in holding or holding2, and the cancel methods write
 * 99 into those counters, which the coroutines read as an abort. Lineup entries skip the text and
 * instead get a sprite outline on the matching combatant.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TooltipController : MonoBehaviour, IInitializePotentialDragHandler
{

    /// <summary>
    /// Body text of the tooltip. GetTextFromIcon rewrites it for items, abilities, spells and
    /// talents, so a value typed in the Inspector is shown unchanged on elements with none of those
    /// flags.
    /// </summary>
    [TextArea(5, 20)]
    public string tooltipNote;
    /// <summary>
    /// Heading passed to OpenAlert for item, ability/spell and talent presses; GetTextFromIcon sets
    /// it only when called from a press.
    /// </summary>
    public string titleText;

    /// <summary>
    /// Press timer in unscaled seconds. 0 means a press has just started, -1 means the hover path
    /// is active instead, and 99 means the press was cancelled; DisplayNoteIE counts it up toward
    /// pressTime.
    /// </summary>
    public float holding;
    /// <summary>
    /// Hover timer with the same sentinels as holding: 0 at hover start, -1 while a press is
    /// active, 99 after CancelPressHover.
    /// </summary>
    public float holding2;

    /// <summary>
    /// Time.timeScale captured by DisplayNote and written back by CancelPress.
    /// </summary>
    public float timeScaleBefore = 1f;
    /// <summary>
    /// Base hover delay; the effective wait is hoverTime minus gameVariables.masterTooltipCounter,
    /// as computed in DisplayNoteIEHover.
    /// </summary>
    public float hoverTime = 0.85f;
    /// <summary>
    /// Seconds the pointer must stay down before the press tooltip opens.
    /// </summary>
    public float pressTime = 0.25f;

    /// <summary>
    /// The two floating text/tooltip pairs: the first is used for the lower half of the screen, the
    /// second for the upper half or when alwaysOnBot is set. In the map, Awake points both pairs at
    /// the map tooltip.
    /// </summary>
    public Text floatingText;
    public Text floatingText2;

    public Text leftToolText;
    public Text mapToolText;

    public GameObject floatingToolTip;
    public GameObject floatingToolTip2;
    public GameObject leftTooltip;
    public GameObject mapTooltip;

    public bool autoMade;

    /// <summary>
    /// Kind flags read by GetTextFromIcon. More than one can be set, and each matching block runs
    /// in turn, a later block overwriting the text; they also decide whether OpenAlert receives
    /// titleText.
    /// </summary>
    public bool isItem;
    public bool isAbilityOrSpell;
    /// <summary>
    /// When set, the icon sprite is read from the first child's Image rather than this object's own
    /// Image.
    /// </summary>
    public bool oneLevelDown;
    public bool isTalent;
    /// <summary>
    /// Lineup entries show no text; hovering instead outlines the combatant whose index is this
    /// object's name.
    /// </summary>
    public bool entityInLineup;
    /// <summary>
    /// Redirects all floating tooltips to the map tooltip in Awake, and the press path then writes
    /// straight into it instead of opening the alert scroll.
    /// </summary>
    public bool inMap;
    /// <summary>
    /// Moves the lower-half hover tooltip onto the second floating pair.
    /// </summary>
    public bool alwaysOnBot;
    /// <summary>
    /// Sends hover text to the left tooltip regardless of pointer position.
    /// </summary>
    public bool useLeftTooltip;
    /// <summary>
    /// After the tooltip opens, places a highlighter on each object in highlighterReference.
    /// </summary>
    public bool showReferenceSlot;
    /// <summary>
    /// The first entry becomes the parent of the first highlighter copy, which in turn parents all
    /// later copies; see CreateItemHighlighter.
    /// </summary>
    public List<GameObject> highlighterReference = new List<GameObject>();

    /// <summary>
    /// Runs before any pointer event, so the shared references are in place before the tooltip
    /// methods use them. The inMap override is applied after the shared assignments, so it wins.
    /// </summary>
    public void Awake()
    {
        floatingText = Tracker.ST.floatingText;
        floatingToolTip = Tracker.ST.floatingToolTip;
        floatingText2 = Tracker.ST.floatingText2;
        floatingToolTip2 = Tracker.ST.floatingToolTip2;

        leftTooltip = Tracker.ST.leftTooltip;
        leftToolText = Tracker.ST.leftTooltipText;

        mapTooltip = Tracker.ST.mapTooltip;
        mapToolText = Tracker.ST.mapTooltipText;

        // An existing EventTrigger is taken as already wired; otherwise AutoSetup adds one with
        // the four pointer entries.
        if (GetComponent<EventTrigger>() == null)
            AutoSetup();

        if (inMap)
        {
            floatingText = mapToolText;
            floatingToolTip = mapTooltip;
            floatingText2 = mapToolText;
            floatingToolTip2 = mapTooltip;
        }
    }

    /// <summary>
    /// Opens the tooltip at once through the alert scroll, with no hold timer, then copies the
    /// alert's title and text into the long parchment and clears the short title, the alternate
    /// text and the first child of the yes button's parent. Uses the same entityInLineup, input and
    /// dialogue guards as DisplayNote.
    /// </summary>
    public void DisplayNoteFromButtonHighlighter()
    {
        if (entityInLineup)
            return;

        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
            return;

        if (SceneController.sceneController.dialogueOpen)
            return;

        GetTextFromIcon(true);

        // holding stays 0 and no coroutine is started, so a later CancelPress returns at its
        // holding == 0 check.
        holding = 0;
        holding2 = -1f;

        Tracker.ST.gameVariables.autoTooltip = true;

        if (isItem || isAbilityOrSpell || isTalent)
        {
            Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(tooltipNote, 0, false, titleText, false, false, false, null, false);
        }
        else
        {
            Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(tooltipNote, 0, false, "", false, false, false, null, false);
        }

        Tracker.ST.gameVariables.haltCountdown = false;

        // Default parchment height is Screen.height / 2 / 2.9, rounded; Screen.height is an int,
        // so the halving is integer division first. Example: 1080 gives 540 / 2.9 = 186.2, rounded
        // to 186.
        Tracker.ST.uiController.alertController.longParchment.transform.position = new Vector3(Tracker.ST.uiController.alertController.longStartPos.x, Mathf.RoundToInt((Screen.height/ 2) / 2.9f), Tracker.ST.uiController.alertController.longStartPos.z);
        Tracker.ST.uiController.alertController.longParchment.SetActive(true);
                     
        Tracker.ST.uiController.alertController.displayLongTitleText1.text = Tracker.ST.uiController.alertController.displayTitleText.text;
        Tracker.ST.uiController.alertController.displayLongText1.text = Tracker.ST.uiController.alertController.displayText.text;

        // Three bands by the highlighter's height: above the middle, the default position stands;
        // below a quarter of the screen (under 270 for a 1080 screen) the parchment moves to
        // upperPos's x and z at the height of ui_SlotPlace_1; in between, the default also stands.
        if (Tracker.ST.buttonHighlighter.transform.position.y > Screen.height / 2)
        {

        }
        else if (Tracker.ST.buttonHighlighter.transform.position.y < (Screen.height / 2) / 2f)
        {
            Vector3 storedXZ = Tracker.ST.uiController.alertController.upperPos.transform.position;
            Tracker.ST.uiController.alertController.longParchment.transform.position = new Vector3(storedXZ[0], Tracker.ST.uiController.ui_SlotPlace_1.transform.position.y, storedXZ[2]);
        }

        Tracker.ST.uiController.alertController.displayTitleText.text = "";
        Tracker.ST.uiController.alertController.titleDarkeningPanel.gameObject.SetActive(false);

        Tracker.ST.uiController.alertController.displayTextAlternate.text = "";
        Tracker.ST.uiController.alertController.yesButton.transform.parent.GetChild(0).gameObject.SetActive(false);

        Tracker.ST.gameVariables.haltCountdown = false;
    }

    /// <summary>
    /// Press entry point. After the guards it builds the text with fromPress true, resets holding
    /// to 0, stores the current time scale for CancelPress to restore and starts DisplayNoteIE,
    /// which opens the tooltip only if the press lasts pressTime.
    /// </summary>
    public void DisplayNote()
    {
        if (entityInLineup)
            return;

        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
            return;

        // clickingDeactivated is ignored while camping; disableUIClicking blocks in every case.
        if ((SceneController.sceneController.clickingDeactivated && !Tracker.ST.toggleLight.camping) || SceneController.sceneController.disableUIClicking)
            return;

        if (SceneController.sceneController.dialogueOpen)
            return;

        GetTextFromIcon(true);

        holding = 0;
        holding2 = -1f;

        timeScaleBefore = Time.timeScale;

        Tracker.ST.playerController.upClickDamper = 2;

        StartCoroutine(DisplayNoteIE());
    }

    /// <summary>
    /// Hover entry point. Touch platforms, a hidden cursor and open confirmation or input windows
    /// all return early. Lineup entries get an outline and stop; other elements build the hover
    /// text (fromPress false, so one combined string) and start DisplayNoteIEHover.
    /// </summary>
    public void DisplayNoteFromOver()
    {
        if (Application.platform == RuntimePlatform.Android)
            return;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return;

        if (Tracker.ST.confirmationController.gameObject.activeSelf)
            return;

        if (Cursor.visible == false)
            return;

        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
            return;

        if (Tracker.ST.database.onAndroid)
            return;

        if ((SceneController.sceneController.clickingDeactivated && !Tracker.ST.toggleLight.camping) || SceneController.sceneController.disableUIClicking)
            return;

        if (SceneController.sceneController.dialogueOpen)
            return;

        if (entityInLineup)
        {
            Tracker.ST.uiController.ResetTurnOutliners();

            int lineUpPosition = -1;

            // The object's name must be a plain integer used as an index into allCombatController;
            // a name like "2" outlines the third combatant in white. A non-numeric name prints and
            // returns without an outline.
            if (int.TryParse(name, out lineUpPosition))
                lineUpPosition = int.Parse(name);
            else
            {
                print("Invalid Parse 2");
                return;
            }

            Tracker.ST.uiController.combatCycler.turnOrderOutliners.Add(CreateAnOutliner(Tracker.ST.uiController.combatCycler.allCombatController[lineUpPosition], new Color(1, 1, 1, 1)));

            return;
        }

        GetTextFromIcon(false);

        holding2 = 0;
        holding = -1f;

        Tracker.ST.playerController.upClickDamper = 2;

        StartCoroutine(DisplayNoteIEHover());
    }

    /// <summary>
    /// Release handler for the press path. It returns when no press is being timed (holding 0 or
    /// already 99); otherwise it marks holding 99 so DisplayNoteIE aborts, advances an open alert
    /// with ClickCycle, hides the floating and left tooltips, destroys the item highlighter and
    /// restores the saved time scale.
    /// </summary>
    public void CancelPress()
    {
        if (entityInLineup)
            return;

        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
            return;

        // 0 is the value holding has before DisplayNoteIE's first increment and also the value
        // left by DisplayNoteFromButtonHighlighter; 99 means this method already ran.
        if (holding == 0 || holding == 99)
            return;

        holding = 99;

        if (Tracker.ST.uiController.alertController.gameObject.activeSelf)
            Tracker.ST.uiController.alertController.ClickCycle();

        print("Restoring time from CancelPress");

        floatingToolTip.SetActive(false);
        floatingToolTip2.SetActive(false);
        Destroy(Tracker.ST.toolTipItemHighlighter);
        Destroy(Tracker.ST.toolTipItemHighlighter);
        leftTooltip.SetActive(false);

        Time.timeScale = timeScaleBefore;
    }

    /// <summary>
    /// Exit handler for the hover path. The turn outliners are reset before any guard, so lineup
    /// highlights are cleared even when the method returns early.
    /// </summary>
    public void CancelPressHover()
    {
        Tracker.ST.uiController.ResetTurnOutliners();

        if (Tracker.ST.uiController.inputController.gameObject.activeSelf)
            return;

        if (Tracker.ST.database.onAndroid)
            return;

        // -1 means a press rather than a hover is active; 99 means the hover was already
        // cancelled.
        if (holding2 == -1 || holding2 == 99)
            return;

        holding2 = 99;

        print("Restoring time from CancelPress");

        floatingToolTip.SetActive(false);
        floatingToolTip2.SetActive(false);
        Destroy(Tracker.ST.toolTipItemHighlighter);
        leftTooltip.SetActive(false);

        // Shortens the next hover wait: with hoverTime 0.85 and the counter at .65,
        // DisplayNoteIEHover needs only 0.2 s.
        Tracker.ST.gameVariables.masterTooltipCounter = .65f;
    }

    /// <summary>
    /// Counts unscaled time, so the wait still advances when Time.timeScale is 0. haltCountdown is
    /// held true during the wait and set back to false on each exit, except when a floating tooltip
    /// is already showing at the end.
    /// </summary>
    public IEnumerator DisplayNoteIE()
    {
        // CancelPress sets holding to 99, which ends this loop on its next check and is caught by
        // the test below it.
        while (holding < pressTime)
        {
            Tracker.ST.gameVariables.haltCountdown = true;
            holding += 1 * Time.unscaledDeltaTime;

            // Presses during the scene's first half second are dropped.
            if (SceneController.sceneController.withinFirstHalfSecond)
            {
                Tracker.ST.gameVariables.haltCountdown = false;
                yield break;
            }    


            yield return new WaitForEndOfFrame();
        }

        if (holding >= 99)
        {
            Tracker.ST.gameVariables.haltCountdown = false;
            yield break;
        }

        // Map tooltips skip the alert scroll and the reference highlighter.
        if (inMap)
        {
            print("MAP");
            floatingText.text = tooltipNote;
            floatingToolTip.SetActive(true);
            Tracker.ST.gameVariables.haltCountdown = false;
            yield break;
        }

        // The alert opens only when neither floating tooltip is visible, so it never opens over a
        // hover tooltip that is showing.
        if (!floatingToolTip.activeSelf && !floatingToolTip2.activeSelf)
        {
            if (isItem || isAbilityOrSpell || isTalent)
            {
                Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(tooltipNote, 0, false, titleText, false, false, false, null, false);
            }
            else
            {
                Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(tooltipNote, 0, false, "", false, false, false, null, false);
            }            

            Tracker.ST.gameVariables.haltCountdown = false;
        }

        if (showReferenceSlot)
            CreateItemHighlighter();

    }

    /// <summary>
    /// Hover counterpart of DisplayNoteIE. The loop waits hoverTime minus masterTooltipCounter
    /// unscaled seconds (0.85 s when the counter is 0). It gives up if the alert scroll opens,
    /// during the scene's first half second, or when the cursor is hidden.
    /// </summary>
    public IEnumerator DisplayNoteIEHover()
    {
        while (holding2 < hoverTime - Tracker.ST.gameVariables.masterTooltipCounter)
        {
            Tracker.ST.gameVariables.haltCountdown = true;

            if (Tracker.ST.uiController.alertScroll.activeSelf)
            {
                Tracker.ST.gameVariables.haltCountdown = false;
                yield break;
            }

            if (SceneController.sceneController.withinFirstHalfSecond)
            {
                Tracker.ST.gameVariables.haltCountdown = false;
                yield break;
            }
            if (Cursor.visible == false)
            {
                yield break;
            }

            holding2 += 1 * Time.unscaledDeltaTime;

            yield return new WaitForEndOfFrame();
        }

        if (holding2 >= 99)
        {
            Tracker.ST.gameVariables.haltCountdown = false;
            yield break;
        }

        // The tooltip is placed by the pointer's height relative to the screen middle: the upper
        // half uses the second floating pair unless the tutorial is open; the lower half uses the
        // first pair, or the second with alwaysOnBot, unless a joystick drop-down is open.
        // useLeftTooltip overrides both, and a pointer exactly on the middle line shows nothing.
        Vector3 mousePos = Input.mousePosition;
        Vector2 cornerCenter = new Vector2(Screen.width / 2, Screen.height / 2);

        // No tooltip and no highlighter are shown while the alert scroll is open.
        if (!Tracker.ST.uiController.alertScroll.gameObject.activeSelf)
        {
            if (useLeftTooltip)
            {
                leftToolText.text = tooltipNote;
                leftTooltip.SetActive(true);
            }

            else if (mousePos.y > cornerCenter.y && !Tracker.ST.tutorialManager.gameObject.activeSelf)
            {
                floatingText2.text = tooltipNote;
                floatingToolTip2.SetActive(true);
            }
            else if (mousePos.y < cornerCenter.y && !Tracker.ST.uiJoystickController.dropDownOpen)
            {
                if (!alwaysOnBot)
                {
                    floatingText.text = tooltipNote;
                    floatingToolTip.SetActive(true);
                }
                else
                {
                    floatingText2.text = tooltipNote;
                    floatingToolTip2.SetActive(true);                            
                }
                    
            }

            if (showReferenceSlot) CreateItemHighlighter();

            Tracker.ST.gameVariables.haltCountdown = false;
        }
    }

    /// <summary>
    /// Builds the EventTrigger used when none is present: PointerUp goes to CancelPress,
    /// InitializePotentialDrag (raised on pointer down) to DisplayNote, PointerEnter to
    /// DisplayNoteFromOver and PointerExit to CancelPressHover.
    /// </summary>
    public void AutoSetup()
    {
        EventTrigger trigger = transform.gameObject.AddComponent<EventTrigger>();
        var releaseEntry = new EventTrigger.Entry();
        releaseEntry.eventID = EventTriggerType.PointerUp;
        releaseEntry.callback.AddListener((eventData) => { CancelPress(); });
        trigger.triggers.Add(releaseEntry);

        var dragEntry = new EventTrigger.Entry();
        dragEntry.eventID = EventTriggerType.InitializePotentialDrag;
        dragEntry.callback.AddListener((eventData) => { DisplayNote(); });
        trigger.triggers.Add(dragEntry);

        var mouseOverEntry = new EventTrigger.Entry();
        mouseOverEntry.eventID = EventTriggerType.PointerEnter;
        mouseOverEntry.callback.AddListener((eventData) => { DisplayNoteFromOver(); });
        trigger.triggers.Add(mouseOverEntry);

        var mouseExitEntry = new EventTrigger.Entry();
        mouseExitEntry.eventID = EventTriggerType.PointerExit;
        mouseExitEntry.callback.AddListener((eventData) => { CancelPressHover(); });
        trigger.triggers.Add(mouseExitEntry);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        CancelPress();
    }

    /// <summary>
    /// Handler for the one event interface the class declares; it starts the press path just as the
    /// InitializePotentialDrag trigger entry does.
    /// </summary>
    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        DisplayNote();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Application.platform == RuntimePlatform.Android)
            return;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return;

        DisplayNoteFromOver();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CancelPressHover();
    }

    /// <summary>
    /// Fills tooltipNote, and titleText when fromPress is true, from what the element stands for.
    /// On a press, the name and cost go to titleText and the description alone to tooltipNote,
    /// matching the alert scroll's separate title; on a hover, everything is joined into
    /// tooltipNote for the single-text floating tooltips.
    /// </summary>
    public void GetTextFromIcon(bool fromPress)
    {
        if (isAbilityOrSpell)
        {
            Image referenceImg;
            if (!oneLevelDown)
                referenceImg = GetComponent<Image>();
            else
                referenceImg = transform.GetChild(0).GetComponent<Image>();

            // The skill is looked up by the last '/' segment of the icon's sprite name.
            string spriteName = referenceImg.sprite.name;

            int characterIndex = -1;

            string[] imgName = spriteName.Split('/');

            AbilityBase tempAb;
            SpellBase tempSpell;
            // The character index comes from the object's name: "3/x" yields 3 from the part
            // before the slash, and "slot_2" yields 2 from the part after the first underscore. A
            // non-numeric part cancels the hover and returns.
            if (gameObject.name.Contains("/"))
            {
                string[] objectName = gameObject.name.Split('/');

                if (int.TryParse(objectName[0], out characterIndex))
                    characterIndex = int.Parse(objectName[0]);
                else
                {
                    print("Invalid Parse");
                    CancelPressHover();
                    return;
                }
            }
            else if (gameObject.name.Contains("_"))
            {
                string[] objectName = gameObject.name.Split('_');

                if (int.TryParse(objectName[1], out characterIndex))
                    characterIndex = int.Parse(objectName[1]);
                else
                {
                    print("Invalid Parse");
                    CancelPressHover();
                    return;
                }
            }

            // A name with neither separator leaves characterIndex at -1. In that case no text is built and
            // the previous tooltipNote is kept.
            if (characterIndex == -1)
                return;

            

            // Both lookups use the default skills holder. The spell branch is taken when a spell
            // matches or when no ability matches; if neither matches, the slot shows a placeholder
            // prompt.
            tempAb = Parser.GetAbilityBase(Tracker.ST.database.defaultSkillsHolder.myAbilities, imgName[imgName.Length - 1]);
            tempSpell = Parser.GetSpellBase(Tracker.ST.database.defaultSkillsHolder.mySpells, imgName[imgName.Length - 1]);

            if (tempAb == null || tempSpell != null)
            {
                if(tempSpell == null)
                {
                    tooltipNote = "Use a Spell or Ability in this slot.";
                }
                else if (fromPress)
                {
                    // Outside combat the cost is computed for the party member at characterIndex;
                    // in combat it uses combatCycler.currentEntityStats and ignores
                    // characterIndex. The ability branch below follows the same rule.
                    if (!SceneController.sceneController.inCombat)
                        titleText = "<color=#FFE017>" + tempSpell.skill_Text + ": </color><color=#00BFFF>   Cost:  " + Parser.GetSpellCost(Tracker.ST.partyController.allCharacterStats[characterIndex], Tracker.ST.partyController.allCharacterStats[characterIndex].skillsHolder.mySpells, tempSpell.skillName, false).ToString() + "</color>";
                    else
                        titleText = "<color=#FFE017>" + tempSpell.skill_Text + ": </color><color=#00BFFF>   Cost:  " + Parser.GetSpellCost(Tracker.ST.uiController.combatCycler.currentEntityStats, Tracker.ST.uiController.combatCycler.currentEntityStats.skillsHolder.mySpells, tempSpell.skillName, false).ToString() + "</color>";

                   

                    tooltipNote = tempSpell.skill_Description;
                }
                        
                else
                {
                    if (!SceneController.sceneController.inCombat)
                        tooltipNote = "<color=#FFE017>" + tempSpell.skill_Text + ": </color><color=#00BFFF>   Cost:  " + Parser.GetSpellCost(Tracker.ST.partyController.allCharacterStats[characterIndex], Tracker.ST.partyController.allCharacterStats[characterIndex].skillsHolder.mySpells, tempSpell.skillName, false).ToString() + "</color>";
                    else
                        tooltipNote = "<color=#FFE017>" + tempSpell.skill_Text + ": </color><color=#00BFFF>   Cost:  " + Parser.GetSpellCost(Tracker.ST.uiController.combatCycler.currentEntityStats, Tracker.ST.uiController.combatCycler.currentEntityStats.skillsHolder.mySpells, tempSpell.skillName, false).ToString() + "</color>";

                    // Hover form: one line with the coloured name and cost, then the description
                    // on the next line.
                    tooltipNote += "\n";
                    tooltipNote += tempSpell.skill_Description;
                }
                     
            }
            else
            {
                if (fromPress)
                {
                    if (!SceneController.sceneController.inCombat)
                        titleText = "<color=#FFE017>" + tempAb.skill_Text + ": </color><color=#00BFFF>   Cost:  " + Parser.GetAbilityCost(Tracker.ST.partyController.allCharacterStats[characterIndex], Tracker.ST.partyController.allCharacterStats[characterIndex].skillsHolder.myAbilities, tempAb.skillName, false).ToString() + "</color>";
                    else
                        titleText = "<color=#FFE017>" + tempAb.skill_Text + ": </color><color=#00BFFF>   Cost:  " + Parser.GetAbilityCost(Tracker.ST.uiController.combatCycler.currentEntityStats, Tracker.ST.uiController.combatCycler.currentEntityStats.skillsHolder.myAbilities, tempAb.skillName, false).ToString() + "</color>";

                    tooltipNote = tempAb.skill_Description;
                }
                        
                else
                {
                    if (!SceneController.sceneController.inCombat)
                        tooltipNote = "<color=#FFE017>" + tempAb.skill_Text + ": </color><color=#00BFFF>   Cost:  " + Parser.GetAbilityCost(Tracker.ST.partyController.allCharacterStats[characterIndex], Tracker.ST.partyController.allCharacterStats[characterIndex].skillsHolder.myAbilities, tempAb.skillName, false).ToString() + "</color>";
                    else
                        tooltipNote = "<color=#FFE017>" + tempAb.skill_Text + ": </color><color=#00BFFF>   Cost:  " + Parser.GetAbilityCost(Tracker.ST.uiController.combatCycler.currentEntityStats, Tracker.ST.uiController.combatCycler.currentEntityStats.skillsHolder.myAbilities, tempAb.skillName, false).ToString() + "</color>";

                    tooltipNote += "\n";
                    tooltipNote += tempAb.skill_Description;
                }                    
            }
        }

        // Items use the object's name before the first '/' as an index into
        // partyController.inventoryItems.
        if (isItem)
        {
            string[] indexName = name.Split('/');
            print(indexName);

            int itemIndex = -1;

            if (int.TryParse(indexName[0], out itemIndex))
                itemIndex = int.Parse(indexName[0]);
            else
            {
                print("Invalid Parse 2");
                return;
            }

            // A press puts the name in titleText and starts tooltipNote empty; a hover starts
            // tooltipNote with "name: ".
            if (fromPress)
            {
                titleText = "<color=#FFE017>" + Tracker.ST.partyController.inventoryItems[itemIndex].unidentifiedName + "</color>";
                tooltipNote = "";
            }
            else
                tooltipNote = "<color=#FFE017>" + Tracker.ST.partyController.inventoryItems[itemIndex].unidentifiedName + ": </color>";

            // Each modifier's CheckForBonuses text is split on newlines and appended piece by
            // piece. The very first piece gets no separator, and the next piece only clears
            // firstCheck, so it is also joined directly; every later piece is preceded by ", ".
            bool firstCheck = true;

            for (int i = 0; i < Tracker.ST.partyController.inventoryItems[itemIndex].itemAttributeModifiers.Count; i++)
            {
                Tracker.ST.partyController.inventoryItems[itemIndex].itemAttributeModifiers[i].CheckForBonuses(Tracker.ST.partyController.inventoryItems[itemIndex]);

                string[] modArray = Tracker.ST.partyController.inventoryItems[itemIndex].itemAttributeModifiers[i].CheckForBonuses(Tracker.ST.partyController.inventoryItems[itemIndex]).Split('\n');

                for (int j = 0; j < modArray.Length; j++)
                {
                    if (i == 0 && j == 0)
                    {

                    }
                    else
                    {
                        if (firstCheck)
                        {
                            firstCheck = false;
                        }
                        else
                        {
                            tooltipNote += ", ";
                        }
                    }
                    tooltipNote += modArray[j];                   
                }
            }           

            // Runs of four spaces become one, and the ", , " left by empty pieces collapses to a
            // single separator.
            tooltipNote = tooltipNote.Replace("    ", " ");
            tooltipNote = tooltipNote.Replace(", , ", ", ");

            // An empty result can only come from the press path, where the note started empty, and
            // falls back to the item's itemNotes.
            if (tooltipNote == "")
                tooltipNote = Tracker.ST.partyController.inventoryItems[itemIndex].itemNotes;
        }

        // Talent text always comes from the first character's special ability, whichever element
        // is pressed or hovered.
        if (isTalent)
        {
            Image referenceImg;
            if (!oneLevelDown)
                referenceImg = GetComponent<Image>();
            else
                referenceImg = transform.GetChild(0).GetComponent<Image>();

            string spriteName = referenceImg.sprite.name;

            string[] imgName = spriteName.Split('/');

            if (fromPress)
            {
                titleText = "<color=#FFE017>" + Tracker.ST.partyController.allCharacterStats[0].specialAbilityName + "</color>";
                tooltipNote = Tracker.ST.partyController.allCharacterStats[0].specialAbilityText;
            }
            else
                tooltipNote = "<color=#FFE017>" + Tracker.ST.partyController.allCharacterStats[0].specialAbilityName + ": </color>" + Tracker.ST.partyController.allCharacterStats[0].specialAbilityText;



        }
    }

    /// <summary>
    /// Makes a coloured outline copy of a combatant's sprite. It prunes destroyed entries from
    /// extraOutliners, clones the entity's outliner object under the combatant at local origin,
    /// gives it the combatant's current sprite and attaches an ImageMatcher pointing at the
    /// original outliner. It returns the clone for the caller to track; the material settings
    /// follow in CreateOutlinerIE.
    /// </summary>
    public GameObject CreateAnOutliner(CombatController cC, Color newColor)
    {
        // Iterates backwards so RemoveAt does not shift entries that are still to be checked.
        for (int i = cC.entityController.extraOutliners.Count - 1; i > -1; i--)
        {
            if (cC.entityController.extraOutliners[i] == null)
            {
                cC.entityController.extraOutliners.RemoveAt(i);
            }
        }

        print("Adding outliner");
        GameObject tempOutliner = Instantiate(cC.entityController.outlinerSpriteRenderer.gameObject, Vector3.zero, Quaternion.identity);

        tempOutliner.transform.SetParent(cC.gameObject.transform);
        tempOutliner.transform.localPosition = Vector3.zero;

        tempOutliner.SetActive(true);

        tempOutliner.name = "lineupHighlighter";

        SpriteRenderer outlinerSprite = tempOutliner.GetComponent<SpriteRenderer>();
        outlinerSprite.sprite = cC.mySpriteRenderer.sprite;

        StartCoroutine(CreateOutlinerIE(cC, outlinerSprite, newColor));

        tempOutliner.transform.localScale = new Vector3(1, 1, 1);
        ImageMatcher newMatcher = tempOutliner.AddComponent<ImageMatcher>();

        newMatcher.mySpriteRenderer = tempOutliner.GetComponent<SpriteRenderer>();
        newMatcher.copiedSpriteRenderer = cC.entityController.outlinerSpriteRenderer;
        newMatcher.entityController = cC.entityController;

        if (cC.mySlider && cC.mySlider.gameObject.activeSelf)
        {
            cC.mySlider.GetComponent<RectTransform>().transform.localScale = new Vector3(.9f, .3f, 1);
            Tracker.ST.uiController.combatCycler.UpdateMonsterSlider(cC.entityStats);
            cC.mySlider.GetComponent<RectTransform>().transform.localScale = new Vector3(.9f, .3f, 1);
            cC.mySlider.transform.GetChild(3).gameObject.SetActive(true);
        }

        return tempOutliner;
    }

    /// <summary>
    /// Waits to the end of the frame, then sets the outline colour, a size of 2 and an alpha of .75
    /// on the clone's material and matches its horizontal flip to the entity. The null test uses
    /// Unity's overloaded equality, so it also stops if either object was destroyed in the
    /// meantime.
    /// </summary>
    public IEnumerator CreateOutlinerIE(CombatController cC, SpriteRenderer sR, Color newColor)
    {
        yield return new WaitForEndOfFrame();

        if (cC == null || sR == null)
            yield break;

        sR.material.SetColor(Tracker.ST.gameVariables.outlineFade_OutlineColor, newColor);
        sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineSize, 2f);
        sR.material.SetFloat(Tracker.ST.gameVariables.outlineFade_OutlineAlpha, .75f);
        sR.flipX = cC.entityController.mySpriteRenderer.flipX;

        yield return null;
    }

    /// <summary>
    /// Replaces the previous highlighter set with one prefab copy per entry in
    /// highlighterReference. The first copy is stored in Tracker.ST.toolTipItemHighlighter and
    /// parented to its reference at anchored position zero. Later copies are parented to that first
    /// copy, so the single Destroy in the cancel methods removes them all.
    /// </summary>
    public void CreateItemHighlighter()
    {
        Destroy(Tracker.ST.toolTipItemHighlighter);

        GameObject placeHolderObj = Resources.Load("Prefabs/Highlighters/item_ref_highlighter") as GameObject;

        for (int i = 0; i < highlighterReference.Count; i++)
        {
            GameObject newSelector;

            newSelector = Instantiate(placeHolderObj, Vector3.zero, Quaternion.identity);

            if (i == 0)
            {
                Tracker.ST.toolTipItemHighlighter = newSelector;
            }

            newSelector.name = placeHolderObj.gameObject.name;

            if (i > 0)
            {
                newSelector.transform.SetParent(Tracker.ST.toolTipItemHighlighter.transform);
            }

            // Every copy is placed at its reference's world position; only the first is then
            // re-anchored under that reference.
            newSelector.transform.position = highlighterReference[i].transform.position;
            newSelector.SetActive(true);
            newSelector.GetComponent<Image>().enabled = true;

            if (i == 0)
            {
                newSelector.transform.SetParent(highlighterReference[i].transform);
                newSelector.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            }

            newSelector.GetComponent<RectTransform>().transform.localScale = new Vector3(1, 1, 1);

            // Counteracts the reference's scale: a reference scaled 2 by 4 gives the copy 0.5 by
            // 0.25.
            if (highlighterReference[i] != null)
                newSelector.transform.localScale = new Vector3(1 / highlighterReference[i].transform.localScale.x, 1 / highlighterReference[i].transform.localScale.y, 1);
        }
    }

}
