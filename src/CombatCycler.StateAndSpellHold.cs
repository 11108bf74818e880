/*
 * Runs the combat screen's pointer and gamepad helpers and holds shared turn, input and selection
 * fields. SpellAbilityHoldPattern is the main flow. It shows an area-of-effect marker that follows
 * the mouse or the gamepad highlighter until mouseGoingUp is set or the hold is cancelled. It then
 * passes the drop position to the current entity or to the entity found there, with
 * waitingToReleasePhase2, activatingReleasePhase2 and releasedPos tracking each phase. Other
 * helpers draw a path preview, grow or shrink "brute" combatants in matched pairs guarded by
 * wasOffsetThisFrame, fill the gamepad navigation list, and work out a level-difference modifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Random = UnityEngine.Random;
using UnityEngine.UI;

using System.Linq;

public partial class CombatCycler : MonoBehaviour
{
    public enum InteractionMode
    {
        Use,
        Attack,
        Magic
    }

    public StashBase combatStash = new StashBase();
    public StashController combatStashC = new StashController();
    
    public List<Slider> activeSliders = new List<Slider>();
    [Header("ENTITY LISTS")] public List<SpriteRenderer> hiddenOutliners = new List<SpriteRenderer>();
    public List<CombatPropController> allProps = new List<CombatPropController>();
    public List<GameObject> turnOrderOutliners = new List<GameObject>();
    
    public List<string> playedTaunt = new List<string>();
    public List<string> analyzedMonsters = new List<string>();
    public List<string> actionList = new List<string>();
    public bool actionInProgress = true;
    public bool useAttackTypeAnim = true;
    public string eachTurnEffectHappened = "";
    public string activeAbilityName = "";
    public string accurateAbilityName = "";
    public string abilityActionText = "";
    public float buttonDelayer = 1f;
    public List<Vector3> lastResortPositions = new List<Vector3>();
    public List<Vector3> tileMapPositions = new List<Vector3>();
    public Vector3 chosenTile = new Vector3(-100f, -100f, -100f);
    public bool myFirstTurn = true;
    public int roundCounter = 1;
    public Vector2 oldMousePosXY = Vector2.zero;
    public Vector2 mousePosXY = Vector2.zero;
    public Vector2 oldControllerPosXY = Vector2.zero;
    public Vector2 controllerPosXY = Vector2.zero;
    public int roundsPassed = 1;
    
    /// <summary>
    /// Waits delayTime seconds before shaking the camera, so a shake can be queued to line up with
    /// a later moment.
    /// </summary>
    public IEnumerator DelayedShakeIE(float duration, float amount, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        CameraShake.Shake(duration, amount);
    }
    
    /// <summary>
    /// Does nothing while the current entity is moving or a selection is active. Otherwise it finds
    /// a path from the current entity's position to the drop point rounded to a whole tile, then
    /// draws it as yellow line segments under secondaryHighlighterHolder.
    /// </summary>
    public void MakeHighlightPath(Vector2 positionToDrop)
    {
        if (currentEntityController.isMoving || selectionActive)
        { return; }
        Tracker.ST.playerController.movementList.Clear();
        // Entity buffers are switched on only around the FindPath call and the drawing, and are
        // switched off again at the end of the method.
        combatAbilities.EnableEntityBuffers(true, true, false);
        Tracker.ST.playerController.findPaths.FindPath(false, 
            Tracker.ST.playerController.myEntityController.entityStats, (Vector2) currentEntity.transform.position, 
            Vector2Int.RoundToInt(positionToDrop));
        Tracker.ST.playerController.movementList.Clear();
        // movementList is cleared before and after FindPath, so afterwards it holds exactly the
        // points left in findPaths.closedList.
        Tracker.ST.playerController.movementList.AddRange(Tracker.ST.playerController.findPaths.closedList);
        for (int i = 0; i < Tracker.ST.playerController.movementList.Count; i++)
        {
            // Stopping one short of the last point keeps i + 1 in range: four points give three
            // segments, and zero or one point draws nothing.
            if (i < Tracker.ST.playerController.movementList.Count - 1)
            {
                var myLine = GF.DrawLine(Tracker.ST.playerController.movementList[i], 
                    Tracker.ST.playerController.movementList[i + 1], Color.yellow, 
                    0.1f, false, 9999f);
                myLine.transform.SetParent(secondaryHighlighterHolder.transform);
            }
        }
        combatAbilities.DisableAllEntityBuffers(false);
    }

    /// <summary>
    /// Coroutine for holding a spell or ability before release. It looks up activeAbilityName among
    /// the current entity's spells and abilities, builds the marker, follows the pointer frame by
    /// frame, and then resolves the release. A spell with an AOE highlight takes priority over an
    /// ability with the same name.
    /// </summary>
    public IEnumerator SpellAbilityHoldPattern(string messageToSend)
    {
        if (currentEntityController.isMoving)
        { yield break; }
        var spellBase = Parser.GetSpellBase(currentEntityStats.skillsHolder.mySpells, activeAbilityName);
        var abilityBase = Parser.GetAbilityBase(currentEntityStats.skillsHolder.myAbilities, activeAbilityName);
        Random.Range(0, 1000);
        waitingToReleasePhase2 = true;
        print("Started Enumerator");
        GameObject newHighlighter = null;
        if (spellBase != null && spellBase.hasAOEHighlight)
        {
            if (areaOfEffectHighlighter)
            { Destroy(areaOfEffectHighlighter.gameObject); }
            if (areaOfEffectHighlighter != areaOfEffectHighlighter1)
            {
                // An AOEspread of 1.5 or less uses the areaOfEffectHighlighter2 prefab, and
                // anything larger uses areaOfEffectHighlighter1.
                if (spellBase.AOEspread <= 1.5f)
                {
                    newHighlighter = Instantiate(areaOfEffectHighlighter2.gameObject,
                        new Vector3(mousePosXY.x, mousePosXY.y, 0f), Quaternion.identity);
                }
                else
                {
                    newHighlighter = Instantiate(areaOfEffectHighlighter1.gameObject,
                        new Vector3(mousePosXY.x, mousePosXY.y, 0f), Quaternion.identity);
                }
            }
            areaOfEffectHighlighter = newHighlighter.GetComponent<FadeToNothing>();
            // An AOEspread of exactly 999999 switches to separate width and height. For example,
            // AOEspread 3 gives a scale of (0.6, 0.6), while AOEx 5 and AOEy 2 give (1.0, 0.4).
            if (spellBase.AOEspread != 999999f)
            {
                areaOfEffectHighlighter.transform.localScale =
                    new Vector3(0.2f * spellBase.AOEspread, 0.2f * spellBase.AOEspread, 1f);
            }
            else
            {
                areaOfEffectHighlighter.transform.localScale =
                    new Vector3(0.2f * spellBase.AOEx, 0.2f * spellBase.AOEy, 1f);
            }
            // AOEColor is read as slash-separated red/green/blue parts, so "1/0.5/0" gives red 1,
            // green 0.5 and blue 0. The three-argument Color constructor leaves alpha at 1.
            var colorParts = spellBase.AOEColor.Split('/');
            areaOfEffectHighlighter.GetComponent<SpriteRenderer>().color = new Color(GF.FixParse(colorParts[0]),
                GF.FixParse(colorParts[1]), GF.FixParse(colorParts[2]));
        }
        else if (abilityBase != null && abilityBase.hasAOEHighlight)
        {
            print("AAABILITT");
            if (areaOfEffectHighlighter)
            { Destroy(areaOfEffectHighlighter.gameObject); }
            if (areaOfEffectHighlighter != areaOfEffectHighlighter1)
            {
                if (abilityBase.AOEspread <= 1.5f)
                {
                    newHighlighter = Instantiate(areaOfEffectHighlighter2.gameObject,
                        new Vector3(mousePosXY.x, mousePosXY.y, 0f), Quaternion.identity);
                }
                else
                {
                    newHighlighter = Instantiate(areaOfEffectHighlighter1.gameObject,
                        new Vector3(mousePosXY.x, mousePosXY.y, 0f), Quaternion.identity);
                }
            }
            areaOfEffectHighlighter = newHighlighter.GetComponent<FadeToNothing>();
            if (abilityBase.AOEspread != 999999f)
            {
                areaOfEffectHighlighter.transform.localScale =
                    new Vector3(0.2f * abilityBase.AOEspread, 0.2f * abilityBase.AOEspread, 1f);
            }
            else
            {
                areaOfEffectHighlighter.transform.localScale =
                    new Vector3(0.2f * abilityBase.AOEx, 0.2f * abilityBase.AOEy, 1f);
            }
            var colorParts = abilityBase.AOEColor.Split('/');
            areaOfEffectHighlighter.GetComponent<SpriteRenderer>().color = new Color(GF.FixParse(colorParts[0]),
                GF.FixParse(colorParts[1]), GF.FixParse(colorParts[2]));
        }
        else
        {
            // Fallback when neither the spell nor the ability has an AOE highlight: a small fixed
            // marker at scale 0.3, half-transparent blue.
            if (areaOfEffectHighlighter)
            { Destroy(areaOfEffectHighlighter.gameObject); }
            if (areaOfEffectHighlighter != areaOfEffectHighlighter2)
            {
                newHighlighter = Instantiate(areaOfEffectHighlighter2.gameObject,
                    new Vector3(mousePosXY.x, mousePosXY.y, 0f), Quaternion.identity);
            }
            areaOfEffectHighlighter = newHighlighter.GetComponent<FadeToNothing>();
            areaOfEffectHighlighter.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
            areaOfEffectHighlighter.GetComponent<SpriteRenderer>().color = new Color(0f, 0.5f, 1f, 0.5f);
        }

        // Loops once per frame until mouseGoingUp becomes true. Each pass moves this object and
        // the marker to the hover position.
        while (!mouseGoingUp)
        {
            var hoverPos = GF.GetScreenPos(Input.mousePosition);
            // While the gamepad's south button is held, the hover position comes from the
            // on-screen joystick highlighter instead of the mouse.
            if (Tracker.ST.keyMapperController.gpadSouth[1])
            {
                hoverPos = GF.GetScreenPos(Tracker.ST.uiJoystickController.buttonHighlighter.transform.position);
            }
            transform.position = hoverPos;
            if (areaOfEffectHighlighter)
            { areaOfEffectHighlighter.transform.position = hoverPos; }
            // Cancels on the right mouse button or the gamepad's east or west button. It clears
            // both phase flags, fades the marker, clears every combatant's downTarget and exits
            // without resolving any target.
            if (Input.GetMouseButton(1) || Tracker.ST.keyMapperController.gpadEast[1] 
                                        || Tracker.ST.keyMapperController.gpadWest[1])
            {
                waitingToReleasePhase2 = false;
                activatingReleasePhase2 = false;
                print("Cancelled click");
                if (areaOfEffectHighlighter != null)
                { areaOfEffectHighlighter.fadeSpeed = 2f; }
                releasedWithController = false;
                for (int i = 0; i < allCombatController.Count; i++)
                {
                    allCombatController[i].downTarget = null;
                }
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }

        // Resets the release and selection flags so the next hold starts from a clean state.
        mouseGoingUp = false;
        selectionActive = false;
        var dropPos = GF.GetScreenPos(Input.mousePosition);
        if (releasedWithController)
        {
            dropPos = GF.GetScreenPos(Tracker.ST.uiJoystickController.buttonHighlighter.transform.position);
        }
        var foundTarget = combatAbilities.GetEntityAtLocation(dropPos);
        // Moves from the waiting phase to the activating phase before the outcome is decided. A
        // miss clears the activating flag again below.
        waitingToReleasePhase2 = false;
        activatingReleasePhase2 = true;
        // The "SubForMouseButtonDown" message skips the entity lookup entirely. releasedPos is
        // stored first because the current entity handles the drop using it.
        if (messageToSend == "SubForMouseButtonDown")
        {
            print("Dropping position: " + dropPos);
            uiController.fleeButton.SetActive(false);
            releasedPos = dropPos;
            currentEntityController.SubForMouseButtonDown();
        }
        else if (foundTarget == null)
        {
            print("Did not find target at: " + dropPos);
            activatingReleasePhase2 = false;
        }
        else
        {
            print("Found target: " + foundTarget.name);
            print("Dropping position: " + dropPos);
            uiController.fleeButton.SetActive(false);
            releasedPos = dropPos;
            // releasedPos is set before OnMouseDown runs, so the target can read where the release
            // happened.
            foundTarget.OnMouseDown();
        }
        // Every non-cancelled path ends by fading the marker.
        if (areaOfEffectHighlighter != null)
        { areaOfEffectHighlighter.fadeSpeed = 2f; }
    }

    /// <summary>
    /// Reverses MakeBrutesBig for each combatant with a brute value above 1 that is still flagged
    /// as enlarged. It restores unit scale, lowers the combatant by (brute − 1) / 2 and clears the
    /// flag. With brute 1.6, the combatant was raised by 0.3 and is lowered by 0.3.
    /// </summary>
    public void MakeBrutesSmall()
    {
        var brutificationPotentialRatio = 1f;
        for (int i = 0; i < SceneController.sceneController.combatCycler.allCombatController.Count; i++)
        {
            brutificationPotentialRatio = SceneController.sceneController.combatCycler.allCombatController[i].brute;
            if (brutificationPotentialRatio > 1f &&
                SceneController.sceneController.combatCycler.allCombatController[i].wasOffsetThisFrame)
            {
                SceneController.sceneController.combatCycler.allCombatController[i].transform.localScale = Vector3.one;
                SceneController.sceneController.combatCycler.allCombatController[i].transform.position +=
                    new Vector3(0f, -((brutificationPotentialRatio-1f) / 2f), 0f);
                SceneController.sceneController.combatCycler.allCombatController[i].entityController.waterOverlay
                    .transform.localScale = Vector3.one; 
                SceneController.sceneController.combatCycler.allCombatController[i].wasOffsetThisFrame = false;
            }
        }
    }

    /// <summary>
    /// Enlarges each combatant with a brute value above 1 that is not yet flagged. The flag makes
    /// repeated calls harmless: a second call before MakeBrutesSmall neither scales nor offsets
    /// again.
    /// </summary>
    public void MakeBrutesBig()
    {
        var brutificationPotentialRatio = 1f;
        for (int i = 0; i < SceneController.sceneController.combatCycler.allCombatController.Count; i++)
        {
            brutificationPotentialRatio = SceneController.sceneController.combatCycler.allCombatController[i].brute;
            if (brutificationPotentialRatio > 1f
                && SceneController.sceneController.combatCycler.allCombatController[i].wasOffsetThisFrame == false)
            {
                SceneController.sceneController.combatCycler.allCombatController[i].transform.localScale =
                    new Vector3(brutificationPotentialRatio, brutificationPotentialRatio ,1f);
                // Raises the combatant by half of the extra scale. For example, brute 2 gives a
                // scale of 2 and a lift of 0.5, which MakeBrutesSmall subtracts exactly.
                SceneController.sceneController.combatCycler.allCombatController[i].transform.position +=
                    new Vector3(0f, (brutificationPotentialRatio - 1f) / 2f, 0f);
                // The water overlay is stretched only vertically, and its width stays at 1.
                SceneController.sceneController.combatCycler.allCombatController[i].entityController.waterOverlay
                    .transform.localScale = 
                    new Vector3(1f, brutificationPotentialRatio, 1f); 
                SceneController.sceneController.combatCycler.allCombatController[i].wasOffsetThisFrame = true;
                // Calls the rim-lighting LateUpdate directly so the lighting follows the new scale
                // straight away instead of on its next scheduled update.
                SceneController.sceneController.combatCycler.allCombatController[i].entityShadows.fakeRimLighting.LateUpdate();
            }
        } 
    }

    /// <summary>
    /// Returns true if any combatant is moving. An empty list returns false.
    /// </summary>
    public bool CheckMovements()
    {
        var checkVar = false;
        for (int i = 0; i < allCombatController.Count; i++)
        {
            if (allCombatController[i].isMoving)
            { checkVar = true; }
        }
        return checkVar;
    }
    
    /// <summary>
    /// Returns true if any combatant is attacking. An empty list returns false.
    /// </summary>
    public bool CheckAttacking()
    {
        var checkVar = false;
        for (int i = 0; i < allCombatController.Count; i++)
        {
            if (allCombatController[i].isAttacking)
            { checkVar = true; }
        }
        return checkVar;
    }

    /// <summary>
    /// quickPressDelay is cleared at the end of the current frame rather than immediately, so input
    /// handled later in the same frame still sees it set.
    /// </summary>
    public void RemoveQuickPressDelay()
    { StartCoroutine(RemoveQuickPressDelayIE()); }
    public IEnumerator RemoveQuickPressDelayIE()
    { yield return new WaitForEndOfFrame(); quickPressDelay = false; }

    /// <summary>
    /// Replaces the joystick navigation list with every combatant that still exists and is not
    /// dead. It then targets the nearest one in the given direction and resizes the highlighter to
    /// fit it.
    /// </summary>
    public void CycleEntities(Vector3 direction)
    {
        print("CYCLING ENTITIES");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        for (int i = 0; i < allCombatController.Count; i++)
        {
            if (!allCombatController[i] || allCombatController[i].isDead)
            {  continue;  }
            Tracker.ST.uiJoystickController.objectsList.Add(allCombatController[i].gameObject);
        }
        var goodCandidate = Tracker.ST.uiJoystickController.FindNearestDirectional(direction);

        Tracker.ST.buttonHighlighter.myTarget = goodCandidate;
        
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(goodCandidate, true);
    }
    
    /// <summary>
    /// Puts the highlighter on the first entry in lastAttackedByHero that still exists and is
    /// alive. The world position is rounded to a whole tile, so (2.4, 3.6) becomes (2, 4), before
    /// conversion to a screen point. If no entry qualifies, nothing changes.
    /// </summary>
    public void PlaceHighlighterOntoLastAttacked()
    {
        if (lastAttackedByHero.Count > 0)
        {
            for (int i = 0; i < lastAttackedByHero.Count; i++)
            {   
                if (lastAttackedByHero[i] 
                    && lastAttackedByHero[i].gameObject && !lastAttackedByHero[i].isDead) 
                {
                    controllerPosXY = Vector2Int.RoundToInt(lastAttackedByHero[i].gameObject.transform.position);
                    Tracker.ST.buttonHighlighter.transform.position = 
                        Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(controllerPosXY);
                    return;
                }
            }
        }
    }

    public void SetCombatButtons()
    {
        print("Setting Combat Buttons");
        // The list is a new copy, so adding turn-order entries below does not change
        // buttonLists.combatButtons.
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>(Tracker.ST.buttonLists.combatButtons);
        // Picks the default target in this order: the flee button at index 14 if it is visible,
        // then button 0 if it is interactable, otherwise button 1.
        if (Tracker.ST.uiController.fleeButton.gameObject.activeSelf)
        {   
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.combatButtons[14];
        }
        else if (Tracker.ST.buttonLists.combatButtons[0].GetComponent<Button>().interactable)
        { 
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.combatButtons[0];
        }
        else
        { 
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.combatButtons[1];   
        }
        for (int i = 0; i < uiController.turnOrderHolder.childCount; i++)
        {
            Tracker.ST.uiJoystickController.objectsList.Add(uiController.turnOrderHolder.GetChild(i).gameObject);
        }
        // The highlighter is shown only for controller or WASD users, and only when a target
        // exists. Its sprite and size are reset in every case.
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    public void RunTutorialChecks()
    {
        // preventionTimer counts down in unscaled time, so pausing or slowing the game does not
        // stop it. It counts only while the acting entity is a party character.
        if ( currentEntityController && Tracker.ST.partyController.allCharacterCC.Contains(currentEntityController))
        {
            Tracker.ST.gameVariables.preventionTimer -= Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Sets lvlDifference to the total monster level (each monster's LVL rounded) minus the party
    /// combat level. It then adds 0.005 to lvlDiffMod for each step from −10 up to lvlDifference.
    /// </summary>
    public void SetTirednessValues()
    {
        var totalHeroLevel = Tracker.ST.partyController.AssessPartyCombatLevel(false);
        var totalMonsterLevel = 0;
        for (int i = 0; i < allEnemiesCC.Count; i++)
        {   
            totalMonsterLevel += Mathf.RoundToInt(allEnemiesCC[i].entityStats.LVL);
        } 
        
        lvlDifference = totalMonsterLevel - totalHeroLevel;
        
        // Runs lvlDifference + 10 times when lvlDifference is above −10, and not at all otherwise.
        // For example, monsters totalling 12 against heroes totalling 8 give a difference of 4 and
        // add 0.07. The amount is added onto the existing lvlDiffMod.
        for (int i = -10; i < lvlDifference; i++)
        {
            lvlDiffMod += 0.005f;
        }
    }
}
