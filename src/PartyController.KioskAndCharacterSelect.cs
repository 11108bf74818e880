/*
 * Resolves what happens after the player picks an entry in the character-select or location-select
 * menus. Entries can place a hero at a training kiosk, swap a party member for an invited hero,
 * select or summon a monster, or dismiss the menus. Button names carry '/'-separated data that
 * each handler splits into segments. The scene keeps four parallel lists (_lookup_heroNames,
 * _lookup_heroes, _lookup_heroLocX, _lookup_heroLocY), which are appended together and removed at
 * one shared index, so they must stay the same length and order. Closing a menu here usually means
 * hiding charSelectMenu, restoring Time.timeScale and the click flags, destroying the menu
 * children after the first four, and calling ResetHighlightButtons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Color = UnityEngine.Color;
using Component = UnityEngine.Component;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;
using Toggle = UnityEngine.UI.Toggle;

public partial class PartyController : MonoBehaviour
{
    /// <summary>
    /// Called with the pressed menu button, whose name's first '/' segment is the hero name. When
    /// inviteReplace is set, the press is handed to ReplaceCharacter instead. Outside combat, the
    /// hero is moved to currentKiosk and any previous occupant goes to its wait position. In
    /// combat, the press summons a hero proxy instead.
    /// </summary>
    public void AssignCharacterToKiosk(GameObject thisButton)
    {
        if (inviteReplace)
        {
            ReplaceCharacter(thisButton);
        }
        else
        {
            Tracker.ST.playerController.upClickDamper = 2;

            if (!SceneController.sceneController.inCombat)
            {
                // A hero passes if it is not the last one alive, or if IsHeroInParty returns false
                // for it. Either test alone is enough to let it through.
                if (!AllButOneDead(Parser.GetHeroGameObject(partyMembers,
                        thisButton.gameObject.name)) ||
                    !Parser.IsHeroInParty(Tracker.ST.database._heroBaseCollection,
                        thisButton.gameObject
                            .name)) // Makes ure we don't leave a character at a task, if its the last one alive
                {
                    // Every kiosk is visited, so a hero already training elsewhere is found and
                    // released before being placed here.
                    for (var i = 0; i < SceneController.sceneController.allKiosks.Count; i++)
                    {
                        print("Checking: " + SceneController.sceneController.allKiosks[i].mySkillDisplayName);
                        if (SceneController.sceneController.allKiosks[i].kioskBase.characterAssigned !=
                            null && SceneController.sceneController.allKiosks[i].kioskBase.characterAssigned != "")
                        {
                            // Each kiosk with a hero is settled before any is freed, so a hero
                            // moved to another kiosk keeps the progress made at this one.
                            SceneController.sceneController.allKiosks[i].CheckForSkillAdvancement();
                        }

                        // This kiosk held the chosen hero. It is emptied, its portrait is cleared
                        // and its training image returns to the origin. The hero's scene copy and
                        // lookup entries are removed only when the hero is also found among
                        // partyMembers.
                        if (SceneController.sceneController.allKiosks[i].kioskBase.characterAssigned ==
                            thisButton.gameObject.name)
                        {
                            SceneController.sceneController.allKiosks[i].kioskBase.characterAssigned = "";
                            SceneController.sceneController.allKiosks[i].charImage.sprite = null;
                            SceneController.sceneController.allKiosks[i].trainingImage.gameObject.transform
                                .localPosition =
                                new Vector3(0, 0, 0);
                            if (Parser.GetHeroGameObject(partyMembers, thisButton.gameObject.name) != null)
                            {
                                RemoveCharacterFromScene(thisButton.gameObject.name);
                            }
                        }
                    }

                    // currentKiosk holds a different hero. That hero's object in the hero
                    // container is walked to its wait spot before characterAssigned is overwritten
                    // below.
                    if (currentKiosk.kioskBase.characterAssigned != "" && currentKiosk.kioskBase.characterAssigned !=
                        thisButton.gameObject.name)
                    {
                        for (int i = 0;
                             i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount;
                             i++)
                        {
                            if (SceneController.sceneController.containerDataHandler.heroContainerTransform
                                .GetChild(i).gameObject.name ==
                                currentKiosk.kioskBase.characterAssigned)
                            {
                                SendToWaitPos(SceneController.sceneController.containerDataHandler
                                    .heroContainerTransform
                                    .GetChild(i).gameObject);
                            }
                        }
                    }

                    // A spell kiosk needs a spell picked as well. A button name without "Spell"
                    // opens the spell list and returns before this kiosk records a hero.
                    if (currentKiosk.setSpell && !thisButton.gameObject.name.Contains("Spell"))
                    {
                        PopulateSpellChoices(thisButton);
                        return;
                    }

                    // Segment 0 is the hero name. When more segments exist, segment 2 names a
                    // spell. For example, "HeroA" yields one segment and takes the skill path in
                    // SetNeededForSkill, while "HeroA/x/Spark" yields three and trains the spell
                    // "Spark".
                    string[] nameBreakdown = thisButton.gameObject.name.Split('/');

                    currentKiosk.kioskBase.characterAssigned = nameBreakdown[0];

                    // isFound stays false when the hero is not a party member. In that case the
                    // hero container is searched next.
                    var isFound = false;
                    EntityStats thisES = null;

                    for (int i = 0; i < partyMembers.Count; i++)
                    {
                        if (partyMembers[i].gameObject.name == currentKiosk.kioskBase.characterAssigned)
                        {
                            uiController.currentTalker = partyMembers[i].gameObject;
                            uiController.currentCharacter = partyMembers[i].gameObject;
                            currentCharacter = partyMembers[i].gameObject;

                            // Registers the hero in the scene only once. All four lookup lists
                            // receive one entry each, so their shared index stays aligned. Kiosk
                            // coordinates are cast to int, which truncates toward zero (3.7
                            // becomes 3, -2.5 becomes -2).
                            if (!SceneController.sceneController.thisScene._lookup_heroNames.Contains(currentKiosk
                                    .kioskBase.characterAssigned))
                            {
                                var tempEC = currentCharacter.GetComponent<EntityController>();


                                SceneController.sceneController.thisScene._lookup_heroes.Add(tempEC.entityState);
                                // Count - 1 addresses the entityState just appended, so it
                                // receives the party member's object name.
                                SceneController.sceneController.thisScene._lookup_heroes[SceneController
                                        .sceneController
                                        .thisScene._lookup_heroes.Count - 1]._lookup_entityName =
                                    partyMembers[i].gameObject.name;
                                SceneController.sceneController.thisScene._lookup_heroNames.Add(
                                    currentKiosk.kioskBase.characterAssigned);
                                print("Added Chaarcter to Scene 3");

                                tempEC.entityState._lookup_entityLocX =
                                    (int)currentKiosk.transform.position.x;
                                tempEC.entityState._lookup_entityLocY =
                                    (int)currentKiosk.transform.position.y;

                                SceneController.sceneController.thisScene._lookup_heroLocX.Add((int)currentKiosk
                                    .transform.position.x);
                                SceneController.sceneController.thisScene._lookup_heroLocY.Add((int)currentKiosk
                                    .transform.position.y);
                            }

                            isFound = true;
                            thisES = currentCharacter.GetComponent<EntityStats>();
                            break;
                        }
                    }

                    // Baseline for measuring training time: global time minus accelerated time.
                    // For example, a global time of 500 with 120 accelerated gives 380.
                    currentKiosk.kioskBase.lastRecordedGlobalTime = (float)Tracker.ST.dayNightController.globalTime -
                                                                    Tracker.ST.gameVariables.myVariables
                                                                        ._acceleratedTime;
                    currentKiosk.kioskBase.growthTimerRealtime = 0;

                    // Fallback for heroes that live in the hero container rather than the party.
                    // It mirrors the party branch above.
                    if (!isFound)
                    {
                        for (int i = 0;
                             i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount;
                             i++)
                        {
                            if (SceneController.sceneController.containerDataHandler.heroContainerTransform
                                .GetChild(i).gameObject.name ==
                                currentKiosk.kioskBase.characterAssigned)
                            {
                                uiController.currentTalker = SceneController.sceneController.containerDataHandler
                                    .heroContainerTransform.GetChild(i).gameObject;
                                uiController.currentCharacter = SceneController.sceneController.containerDataHandler
                                    .heroContainerTransform.GetChild(i).gameObject;
                                currentCharacter = SceneController.sceneController.containerDataHandler
                                    .heroContainerTransform.GetChild(i).gameObject;
                                if (!SceneController.sceneController.thisScene._lookup_heroNames.Contains(currentKiosk
                                        .kioskBase.characterAssigned))
                                {
                                    var tempEC = currentCharacter.GetComponent<EntityController>();


                                    SceneController.sceneController.thisScene._lookup_heroes
                                        .Add(tempEC.entityState);
                                    SceneController.sceneController.thisScene._lookup_heroes[SceneController
                                            .sceneController
                                            .thisScene._lookup_heroes.Count - 1]._lookup_entityName =
                                        currentKiosk.kioskBase
                                            .characterAssigned;
                                    SceneController.sceneController.thisScene._lookup_heroNames.Add(
                                        currentKiosk.kioskBase.characterAssigned);
                                    print("Added Chaarcter to Scene 4");

                                    tempEC.entityState._lookup_entityLocX =
                                        (int)currentKiosk.transform.position.x;
                                    tempEC.entityState._lookup_entityLocY =
                                        (int)currentKiosk.transform.position.y;

                                    SceneController.sceneController.thisScene._lookup_heroLocX.Add(
                                        (int)currentKiosk.transform.position.x);
                                    SceneController.sceneController.thisScene._lookup_heroLocY.Add(
                                        (int)currentKiosk.transform.position.y);


                                    thisES = tempEC.entityStats;
                                }

                                isFound = true;
                                thisES = currentCharacter.GetComponent<EntityStats>();
                                break;
                            }
                        }
                    }

                    // The slider shows the fourth value of the array returned for this hero and
                    // the kiosk's skill.
                    if (currentKiosk.mySlider)
                    {
                        HeroBase curHB =
                            Parser.GetHeroBase(Tracker.ST.database._heroBaseCollection,
                                currentKiosk.kioskBase.characterAssigned);
                        float amountProgressed =
                            Tracker.ST.leveler.AmountToNexAbilitytLVL_HB(curHB, currentKiosk.skillToAdvance)[3];
                        currentKiosk.mySlider.value = amountProgressed;
                    }


                    // The hero must exist in the party or the hero container, otherwise thisES is
                    // still null here. The holder is pointed at the hero base's lists so
                    // SetNeededForSkill reads the hero's current skills and spells.
                    thisES.skillsHolder.mySkills = thisES.heroBase.mySkills;
                    thisES.skillsHolder.myAbilities = thisES.heroBase.myAbilities;
                    thisES.skillsHolder.mySpells = thisES.heroBase.mySpells;

                    print("Current Character Name: " + thisES.gameObject.name);
                    SetNeededForSkill(nameBreakdown, thisES);


                    Tracker.ST.uiController.charSelectMenu.SetActive(false);

                    Time.timeScale = 1f;
                    SceneController.sceneController.disableAllClicking = false;
                    SceneController.sceneController.clickingDeactivated = false;

                    // currentCharacter was set during the search above. A party member placed at a
                    // kiosk is dismissed from the party.
                    if (partyMembers.Contains(currentCharacter))
                    {
                        DismissCharacter();
                    }

                    // Loads every sprite in the hero's atlas and shows the first. An atlas with no
                    // sprites makes index [0] throw.
                    currentKiosk.charImage.sprite =
                        Resources.LoadAll<Sprite>("Characters/" + nameBreakdown[0] + "_atlas_1")[0];
                    // An occupied kiosk shows its training image one unit lower. Freeing a kiosk
                    // puts it back at the origin.
                    currentKiosk.trainingImage.gameObject.transform.localPosition =
                        new Vector3(0, -1, 0);

                    SceneController.sceneController.AssignToKiosk(currentKiosk);

                    // Set again after AssignToKiosk, so the timer is zero when this method
                    // finishes whatever that call did.
                    currentKiosk.kioskBase.growthTimerRealtime = 0;
                }
                else
                {
                    // Refusal path for the last living hero: the menu closes and time resumes, but
                    // no kiosk changes.
                    Tracker.ST.uiController.charSelectMenu.SetActive(false);

                    Time.timeScale = 1f;
                    StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Don't abandon your party!",
                        Tracker.ST.player.transform, Vector3.zero,
                        2, .5f, Color.yellow, Color.black, true, false, 0f, true, PopTextLocs.OABOVE, true));
                }
            }
            else
            {
                // In combat the chosen hero is summoned as a proxy rather than assigned.
                Tracker.ST.uiController.charSelectMenu.SetActive(false);

                Time.timeScale = 1f;
                SceneController.sceneController.disableAllClicking = false;
                SceneController.sceneController.clickingDeactivated = false;
                Tracker.ST.uiController.SummonHeroProxy(thisButton.gameObject.name);
            }

            Tracker.ST.playerController.upClickDamper = 2;


            Tracker.ST.uiController.ToggleJoystick(database._myVariables.joystickUse);

            // Destroys children from the last down to index 4, keeping the first four. Destroy is
            // deferred to the end of the frame, so childCount does not shrink while this loop
            // runs.
            for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
            {
                Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
            }

            print("Resetting Buttons from Kiosk");
            Tracker.ST.database.ResetHighlightButtons();

            // Runs only in combat when none of the inventory, monster statistics, recipes or
            // quests overlays is open. The button highlighter is then returned to the combat
            // controller's position.
            if (SceneController.sceneController.inCombat &&
                !Tracker.ST.uiController.inventoryToggle && !Tracker.ST.uiController.monsterStatisticsToggle &&
                !Tracker.ST.uiController.recipesToggle && !Tracker.ST.uiController.questsToggle)
            {
                Tracker.ST.buttonLists.combatState =
                    WindowStates.Narrative; /// sets us back to the state where there is no menu open, so its just footsteps
                Tracker.ST.uiController.ResetTurnOutliners();
                Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
                Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);
                Tracker.ST.buttonHighlighter.myTarget = null;

                // controllerPosXY is a world position and is converted to screen space for the
                // highlighter's transform.
                Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera
                    .WorldToScreenPoint((Vector3)uiController.combatCycler.controllerPosXY);
                Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
                // The highlighter is made visible only for gamepad or WASD input.
                if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Swaps the party member named by the button for tempInvited. The member is dismissed before
    /// the invited hero is added. The invited hero is then taken off any kiosk, its scene object is
    /// destroyed and its lookup entries are removed.
    /// </summary>
    public void ReplaceCharacter(GameObject thisButton)
    {
        currentCharacter = Parser.GetHeroGameObject(Tracker.ST.partyController.partyMembers,
            thisButton.gameObject.name);
        Tracker.ST.uiController.currentTalker = currentCharacter;
        print("Preparing to Dismiss: " + currentCharacter.gameObject.name);
        DismissCharacter();

        print("Preparing to Invite: " + tempInvited.gameObject.name);
        AddNewMemberToParty(tempInvited.gameObject.name, true, "", false);

        for (int i = 0; i < SceneController.sceneController.allKiosks.Count; i++)
        {
            if (SceneController.sceneController.allKiosks[i].kioskBase.characterAssigned ==
                tempInvited.gameObject.name)
            {
                // Progress is settled before the kiosk forgets its hero, so time already trained
                // is counted.
                SceneController.sceneController.allKiosks[i].CheckForSkillAdvancement();
                SceneController.sceneController.allKiosks[i].kioskBase.characterAssigned = "";
                SceneController.sceneController.allKiosks[i].charImage.sprite = null;
                SceneController.sceneController.allKiosks[i].trainingImage.gameObject.transform
                    .localPosition =
                    new Vector3(0, 0, 0);
            }
        }

        foreach (Transform t in SceneController.sceneController.containerDataHandler
                     .heroContainerTransform.gameObject.transform)
        {
            if (t.gameObject.name == tempInvited.gameObject.name)
            {
                Destroy(t.gameObject);
            }
        }

        print(thisButton.gameObject.name);

        // The invited hero must be in _lookup_heroNames. IndexOf returns -1 otherwise, and
        // RemoveAt(-1) throws. One index removes the entry from all four parallel lists.
        var index = SceneController.sceneController.thisScene._lookup_heroNames.IndexOf(tempInvited.gameObject.name);
        SceneController.sceneController.thisScene._lookup_heroNames.RemoveAt(index);
        SceneController.sceneController.thisScene._lookup_heroes.RemoveAt(index);
        SceneController.sceneController.thisScene._lookup_heroLocX.RemoveAt(index);
        SceneController.sceneController.thisScene._lookup_heroLocY.RemoveAt(index);

        Tracker.ST.uiController.charSelectMenu.SetActive(false);
        SceneController.sceneController.disableAllClicking = false;
        SceneController.sceneController.clickingDeactivated = false;
        Time.timeScale = 1f;
        // Both flags are cleared, so the next menu press goes down the kiosk path of
        // AssignCharacterToKiosk again.
        Tracker.ST.uiController.scrollController.pickingCharacterToSwap = false;
        inviteReplace = false;

        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }

        print("RESETTING BUTTONS FROM REPLACE CHAR");

        Tracker.ST.database.ResetHighlightButtons();
    }

    /// <summary>
    /// Sets how much progress the kiosk needs for the next level. A one-segment button name trains
    /// the kiosk's existing skillToAdvance, with the last flag false. Otherwise segment 2 becomes
    /// the trained spell, with the last flag true. Mathf.Ceil rounds the amount up, so 12.2 becomes
    /// 13.
    /// </summary>
    public void SetNeededForSkill(string[] nameBreakdown, EntityStats thisES)
    {
        if (nameBreakdown.Length == 1)
        {
            currentKiosk.kioskBase.neededForAdvancement =
                Mathf.Ceil(Tracker.ST.leveler.AmountToNextSkillLVL2(null, thisES,
                    currentKiosk.skillToAdvance,
                    false, false));
        }
        else
        {
            currentKiosk.skillToAdvance = nameBreakdown[2];
            currentKiosk.kioskBase.mySkillName = nameBreakdown[2];
            // The spell must be present in thisES.skillsHolder.mySpells, which was copied from the
            // hero base just before this call.
            currentKiosk.kioskBase.mySkillDisplayName =
                Parser.GetSpellBase(thisES.skillsHolder.mySpells, currentKiosk.skillToAdvance).skill_Text;
            currentKiosk.mySkillDisplayName = currentKiosk.kioskBase.mySkillDisplayName;

            currentKiosk.kioskBase.neededForAdvancement =
                Mathf.Ceil(Tracker.ST.leveler.AmountToNextSkillLVL2(null, thisES,
                        currentKiosk.skillToAdvance,
                        false,
                        true));
        }
    }

    /// <summary>
    /// Recomputes a kiosk's target from a HeroBase instead of EntityStats. Passing !isSkill matches
    /// SetNeededForSkill: false for skills, true for spells.
    /// </summary>
    public void AdvanceNeededForSkill(HeroBase thisHB, KioskBase myKiosk, bool isSkill)
    {
        myKiosk.neededForAdvancement = Mathf.Ceil(Tracker.ST.leveler.AmountToNextSkillLVL2(thisHB, null,
            myKiosk.mySkillName, false,
            !isSkill));
    }


    /// <summary>
    /// Walks a hero to the characterLocations entry with the same object name and marks it as no
    /// longer at a kiosk. With no direct route, it tries a route via waitMidPoint. That route's two
    /// legs are joined into one movement list starting at the player. If no route exists at all,
    /// the hero is placed on the spot. An empty characterLocations list does nothing.
    /// </summary>
    public void SendToWaitPos(GameObject charToSend)
    {
        // Cached as a Vector2 and cast back to Vector3 below, which sets z to 0.
        Vector2 waitPosCached = (Vector2)SceneController.sceneController.waitMidPoint;

        if (SceneController.sceneController.characterLocations.Count > 0)
        {
            for (int i = 0; i < SceneController.sceneController.characterLocations.Count; i++)
            {
                if (SceneController.sceneController.characterLocations[i].gameObject.name ==
                    charToSend.gameObject.name)
                {
                    charToSend.SetActive(true);
                    EntityController entityController = charToSend.GetComponent<EntityController>();
                    entityController.entityStats.heroBase.atKiosk = false;
                    print("Sending Chaarcter to: " +
                          SceneController.sceneController.characterLocations[i]
                              .transform
                              .position.ToString());
                    entityController.GoToLocation(SceneController.sceneController.characterLocations[i]
                        .transform
                        .position);
                    print("MOVE COUNT 1 FOR " + charToSend.gameObject.name + ": " +
                          entityController.movementList.Count);
                    // No steps were produced toward the location, so the wait midpoint is tried as
                    // an intermediate stop.
                    if (entityController.movementList.Count == 0)
                    {
                        entityController.GoToLocation((Vector3)waitPosCached);

                        print("MOVE COUNT 2 FOR " + charToSend.gameObject.name + ": " +
                              entityController.movementList.Count);
                        if (entityController.movementList.Count != 0)
                        {
                            // Snapshot of the steps toward the midpoint, taken before movementList
                            // is used by the next GoToLocation call.
                            List<Vector2> originalMove = new List<Vector2>();
                            originalMove.AddRange(entityController.movementList);
                            // Moving both pos and the transform to the midpoint makes the next
                            // route search start from there.
                            entityController.pos = (Vector3)waitPosCached;
                            entityController.transform.position = (Vector3)waitPosCached;

                            entityController.GoToLocation(SceneController.sceneController.characterLocations[i]
                                .transform.position);
                            print("MOVE COUNT 3 FOR " + charToSend.gameObject.name + ": " +
                                  entityController.movementList.Count);

                            if (entityController.movementList.Count != 0)
                            {
                                List<Vector2> newMove = new List<Vector2>();
                                newMove.AddRange(entityController.movementList);
                                newMove.AddRange(originalMove);
                                entityController.movementList.Clear();
                                entityController.movementList.AddRange(newMove);
                                // Distinct keeps the first occurrence of each point in order, so a
                                // point shared by both legs appears once.
                                entityController.movementList = entityController.movementList.Distinct().ToList();
                                entityController.walkCounter = entityController.movementList.Count - 1;
                                // The hero starts from the player's position and follows the
                                // joined list. The return skips any later matching locations.
                                entityController.transform.position = Tracker.ST.player.transform.position;
                                entityController.pos = Tracker.ST.player.transform.position;
                                return;
                            }
                        }

                        // Neither route worked, so the hero is placed directly at its location
                        // with no pending steps.
                        entityController.movementList.Clear();
                        charToSend.transform.position = SceneController.sceneController.characterLocations[i]
                            .transform
                            .position;
                        entityController.pos = SceneController.sceneController.characterLocations[i].transform
                            .position;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancels the character or location menu. In combat, the summon choice is also undone: ability
    /// mods and the button are reset, and quick-slot icons whose sprite is named "SummonMonster"
    /// turn white again.
    /// </summary>
    public void CloseCharacterSelect()
    {
        if (SceneController.sceneController.inCombat)
        {
            Tracker.ST.uiController.combatCycler.combatAbilities.ResetMods();

            Tracker.ST.uiController.combatCycler.combatAbilities.ResetButton(true);
            // Set true here and cleared by DisableActiveChoice at the end of this frame, so the
            // choice counts as active for the rest of the current frame.
            Tracker.ST.binaryChoiceController.choiceActive = true;
            for (int i = 0; i < Tracker.ST.uiController.combatCycler.quickSlots.transform.childCount; i++)
            {
                Image imageTally = Tracker.ST.uiController.combatCycler.quickSlots.transform.GetChild(i).GetComponent<Image>();
                if (imageTally.sprite.name == "SummonMonster")
                {
                    imageTally.color = Color.white;
                }
            }
            StartCoroutine(DisableActiveChoice());
        }
        
        // Time is restored only when one of the menus was open. Combat uses the speed slider's
        // value, and elsewhere time runs at 1.
        if (Tracker.ST.uiController.locationSelectMenu.activeSelf || Tracker.ST.uiController.charSelectMenu.activeSelf)
        {
            print("Timescale to 1 in close char select");
            if (SceneController.sceneController.inCombat)
            {
                Time.timeScale = Tracker.ST.settingsController.combatSpeedSlider.value;

            }
            else
            {
                Time.timeScale = 1f;

            }
        }


        // The location menu keeps its first three children; the character menu below keeps four.
        for (int i = Tracker.ST.uiController.locationSelectMenu.transform.childCount - 1; i > 2; i--)
        {
            Destroy(Tracker.ST.uiController.locationSelectMenu.transform.GetChild(i).gameObject);
        }

        // While camping, clicking stays disabled.
        if (!Tracker.ST.toggleLight.camping)
        {
            SceneController.sceneController.clickingDeactivated = false;
            SceneController.sceneController.disableAllClicking = false;
        }

        // Captured before both menus are hidden below, because activeSelf reads false afterwards.
        // The location children queued for destruction above still count here, since Destroy is
        // deferred.
        bool resetSelect = (Tracker.ST.uiController.charSelectMenu.activeSelf ||
                            Tracker.ST.uiController.locationSelectMenu.transform.childCount > 3);

        Tracker.ST.uiController.charSelectMenu.SetActive(false);
        Tracker.ST.uiController.locationSelectMenu.SetActive(false);
        Tracker.ST.playerController.upClickDamper = 2;

        if (!SceneController.sceneController.inCombat)
        {
            Tracker.ST.uiController.ToggleJoystick(database._myVariables.joystickUse);
        }

        Tracker.ST.uiController.scrollController.pickingCharacterToSwap = false;
        inviteReplace = false;

        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }


        if (resetSelect)
        {
            print("Resetting Buttons From Char Select");
            Tracker.ST.database.ResetHighlightButtons();
        }


        if (SceneController.sceneController.inCombat &&
            !Tracker.ST.uiController.inventoryToggle && !Tracker.ST.uiController.monsterStatisticsToggle &&
            !Tracker.ST.uiController.recipesToggle && !Tracker.ST.uiController.questsToggle)
        {
            Tracker.ST.buttonLists.combatState =
                WindowStates.Narrative; /// sets us back to the state where there is no menu open, so its just footsteps
            Tracker.ST.uiController.ResetTurnOutliners();
            Tracker.ST.buttonHighlighter.upperBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.lowerBarOutline.gameObject.SetActive(false);
            Tracker.ST.buttonHighlighter.myTarget = null;
            Tracker.ST.buttonHighlighter.transform.position = Tracker.ST.cameraController.thisCamera
                .WorldToScreenPoint((Vector3)uiController.combatCycler.controllerPosXY);
            Tracker.ST.uiJoystickController.SetHighlighterCombatSize();
            if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }

        Tracker.ST.uiJoystickController.lockoutXYAB = true;

        // If the monster statistics panel is open, it gets its first child back and the game
        // pauses. This overrides the time scale set above.
        if (Tracker.ST.uiController.monsterStatisticsUIElements[0].activeSelf)
        {
            Tracker.ST.uiController.monsterStatisticsUIElements[0].transform.GetChild(0).gameObject.SetActive(true);
            Time.timeScale = 0f;
            Tracker.ST.uiController.SetMonsterStatButtons();
        }
    }

    /// <summary>
    /// Waits until the end of the frame before clearing choiceActive, so input handled in the
    /// closing frame still sees it set.
    /// </summary>
    public IEnumerator DisableActiveChoice()
    {
        yield return new WaitForEndOfFrame();
        Tracker.ST.binaryChoiceController.choiceActive = false;
    }

    /// <summary>
    /// Handles a monster button named "cost/…/monsterName" with an optional fourth segment. With
    /// the statistics panel open, it selects that monster's lore entry. In combat, it readies a
    /// summon. Elsewhere, it spawns the monster beside the player for training.
    /// </summary>
    public void PreSpawnMonster(GameObject thisButton)
    {
        if (Tracker.ST.uiController.monsterStatisticsUIElements[0].activeSelf)
        {
            string[] nameBreakdown = thisButton.gameObject.name.Split('/');
            Tracker.ST.uiController.monsterStatisticsUIElements[0].transform.GetChild(0).gameObject.SetActive(true);
            for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
            {
                Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
            }

            Tracker.ST.uiController.charSelectMenu.SetActive(false);


            Tracker.ST.uiController.SetMonsterStatButtons();
            SceneController.sceneController.clickingDeactivated = false;
            SceneController.sceneController.disableAllClicking = false;
            // The first known monster whose name matches segment 2 becomes the lore index. With no
            // match, the previous index is kept.
            for (int i = 0; i < database._knownMonsters.Count; i++)
            {
                if (database._knownMonsters[i].monsterName == nameBreakdown[2])
                {
                    Tracker.ST.gameVariables.myVariables.monsterLoreIndex = i;
                    break;
                }
            }

            Tracker.ST.uiController.FillMonsterStatBoxes();

            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[37],
                .75f * Tracker.ST.settingsController.masterSoundVolume);
            // Returns early, skipping the stealth check and the highlight reset below.
            return;
        }
        else
        {
            if (SceneController.sceneController.inCombat)
            {
                string[] nameBreakdown = thisButton.gameObject.name.Split('/');
                print(nameBreakdown);

                // Segment 0 must be an integer, otherwise int.Parse throws. For example,
                // "12/x/rat" gives a mana cost of 12.
                summoningManaCost = int.Parse(nameBreakdown[0]);

                uiController.charSelectMenu.SetActive(false);
                SceneController.sceneController.clickingDeactivated = false;
                SceneController.sceneController.disableAllClicking = false;
                SceneController.sceneController.combatCycler.combatAbilities.summonName = nameBreakdown[2];
                EventSystem.current.SetSelectedGameObject(thisButton.gameObject);
                
                // The button is reused as the summon quick slot. A fourth segment of "Vermin", or
                // the one named drop, gets the vermin icon. Everything else gets the monster icon,
                // whose sprite name CloseCharacterSelect looks for.
                if (nameBreakdown.Length >= 4)
                {
                    if (nameBreakdown[3] == "Vermin")
                    {
                        thisButton.GetComponent<Image>().sprite =
                            Resources.Load<Sprite>("Abilities/SummonVermin");
                        thisButton.gameObject.name = "0/SummonVermin_9";
                    }
                    else if (nameBreakdown[2] == "slime_drop_1-1")
                    {
                        thisButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/SummonVermin");
                        thisButton.gameObject.name = "0/SummonVermin_9";
                    }
                    else
                    {
                        thisButton.GetComponent<Image>().sprite =
                            Resources.Load<Sprite>("Abilities/SummonMonster");
                        thisButton.gameObject.name = "0/SummonMonster_9";
                    }
                }
                else
                {
                    thisButton.GetComponent<Image>().sprite =
                        Resources.Load<Sprite>("Abilities/SummonMonster");
                    thisButton.gameObject.name = "0/SummonMonster_9";
                }

                
                // Clears the active ability before invoking the quick slot, so the summon is
                // chosen from the full list.
                SceneController.sceneController.combatCycler.activeAbilityName = "";
                Tracker.ST.quickSlotButton.invokeFromFullList();
            }
            else
            {
                string[] nameBreakdown = thisButton.gameObject.name.Split('/');

                uiController.charSelectMenu.SetActive(false);
                print("Timescale to 1 afte spre-spawn");
                Time.timeScale = 1f;
                SceneController.sceneController.clickingDeactivated = false;
                SceneController.sceneController.disableAllClicking = false;

                // The monster spawns on the player's position with unnoticed cleared, and
                // combatTraining is set before it wakes.
                var spotToSpawn = Tracker.ST.player.transform.position;
                var spawnedEnemy = SceneController.sceneController.spawnEntities.entityContainer
                    .GetComponent<SpawnController>().SpawnNewMonster(nameBreakdown[2], spotToSpawn);

                spawnedEnemy.entityState.unnoticed = false;

                Tracker.ST.gameVariables.combatTraining = true;
                spawnedEnemy.entityStats.AddSpot();
                spawnedEnemy.WakeUp();

                Tracker.ST.playerController.upClickDamper = 2;
                Tracker.ST.playerController.actionWalkLock = true;
            }
        }

        // Outside combat, a hidden player has ToggleStealth(true) called.
        if (Tracker.ST.playerController.myEntityController.entityState.hidden && !SceneController.sceneController.inCombat)
        {
            Tracker.ST.playerController.ToggleStealth(true);
        }


        print("Resetting buttons from monser summoner");
        Tracker.ST.database.ResetHighlightButtons();

        for (int i = Tracker.ST.uiController.charSelectMenu.transform.childCount - 1; i > 3; i--)
        {
            Destroy(Tracker.ST.uiController.charSelectMenu.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// SendMessage calls the method named invokeString on every MonoBehaviour on this GameObject.
    /// For example, "IsThereRoomInParty" sets conversationBool. By default Unity logs an error when
    /// no receiver exists.
    /// </summary>
    public void CheckBool(string invokeString)
    {
        SendMessage(invokeString);
    }

    /// <summary>
    /// The party holds at most six: a count of 5 sets true, and 6 sets false.
    /// </summary>
    public void IsThereRoomInParty()
    {
        if (Tracker.ST.partyController.partyMembers.Count < 6)
        {
            conversationBool = true;
        }
        else
        {
            conversationBool = false;
        }
    }

    /// <summary>
    /// Counts hero bases whose originalName appears in _knownCharacters. A name occurring twice in
    /// the collection counts twice.
    /// </summary>
    public int GetJoinableCharactersNUm()
    {
        int count = 0;

        for (int i = 0; i < Tracker.ST.database._heroBaseCollection.Count; i++)
        {
            if (database._knownCharacters.Contains(Tracker.ST.database._heroBaseCollection[i].originalName))
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Destroys every hero-container child with this name, then removes the hero's entry from the
    /// four parallel lookup lists. The name must be registered, or IndexOf returns -1 and RemoveAt
    /// throws.
    /// </summary>
    public void RemoveCharacterFromScene(string heroToRemove)
    {
        foreach (Transform t in SceneController.sceneController.containerDataHandler
                     .heroContainerTransform.gameObject.transform)
        {
            if (t.gameObject.name == heroToRemove)
            {
                Destroy(t.gameObject);
            }
        }

        var index = SceneController.sceneController.thisScene._lookup_heroNames.IndexOf(heroToRemove);
        SceneController.sceneController.thisScene._lookup_heroNames.RemoveAt(index);
        SceneController.sceneController.thisScene._lookup_heroes.RemoveAt(index);
        SceneController.sceneController.thisScene._lookup_heroLocX.RemoveAt(index);
        SceneController.sceneController.thisScene._lookup_heroLocY.RemoveAt(index);
    }

    /// <summary>
    /// Locks clicking and polls once per frame until the player stands at placeToRest, then spreads
    /// the party. Vector3 inequality uses Unity's approximate comparison, and if the spot is never
    /// reached the loop keeps waiting.
    /// </summary>
    public IEnumerator RestOnceInPlace(Vector3 placeToRest, int direction, string stance, int xToFace,
        bool leavePlayerActive)
    {
        SceneController.sceneController.clickingDeactivated = true;

        while (Tracker.ST.player.transform.position != placeToRest)
        {
            print("Mooo");
            yield return new WaitForEndOfFrame();
        }

        SpreadParty(direction, stance, xToFace, leavePlayerActive);
    }

    public void PreventUpClick()
    {
        Tracker.ST.playerController.upClickDamper = 2;
    }

    /// <summary>
    /// Looks in the party first, then in the hero container. The hero must exist in one of them, or
    /// GetComponent is called on null. The skills holder's skill list is refreshed from the hero
    /// base before it is returned.
    /// </summary>
    public EntityStats GetHeroFromPartyOrHeroContainer(string charName)
    {
        print("Char name: " + charName);
        GameObject hero = Parser.GetHeroGameObject(Tracker.ST.partyController.partyMembers, charName);
        if (hero == null)
        {
            List<GameObject> gameObjects = new List<GameObject>();

            for (int i = 0;
                 i < SceneController.sceneController.containerDataHandler.heroContainerTransform.childCount;
                 i++)
            {
                gameObjects.Add(SceneController.sceneController.containerDataHandler.heroContainerTransform.GetChild(i)
                    .gameObject);
            }

            print(charName);

            hero = Parser.GetHeroGameObject(gameObjects, charName);
        }

        EntityStats newStats = hero.GetComponent<EntityStats>();
        newStats.skillsHolder.mySkills = Parser
            .GetHeroBase(Tracker.ST.database._heroBaseCollection, charName).mySkills;
        print("Found: " + hero.gameObject.name);
        return newStats;
    }

    /// <summary>
    /// Deactivates each dead hero's party object unless camping, and enters death mode once nobody
    /// is alive. allCharacterCC and partyMembers are indexed by the same i as allCharacterStats, so
    /// the three lists must share order and length. An empty list leaves allChars true and triggers
    /// death mode. allDied makes repeat calls return immediately.
    /// </summary>
    public void CheckForPartyDeath()
    {
        if (Tracker.ST.gameVariables.allDied)
        {
            return;
        }

        var allChars = true;

        for (int i = 0; i < allCharacterStats.Count; i++)
        {
            if (allCharacterCC[i].isDead == false)
            {
                allChars = false;
            }
            else
            {
                if (!Tracker.ST.toggleLight.camping)
                {
                    partyMembers[i].SetActive(false);
                }
            }
        }

        if (allChars)
        {
            Tracker.ST.gameVariables.ActivateDeathMode();
        }
    }
}
