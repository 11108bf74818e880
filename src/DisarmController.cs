/*
 * Drives the lock-and-trap panel that opens for a door, stash or trap. Callers assign the relevant
 * controller field, then call SetButtonStates, which chooses the hero from the saved skillNames
 * list, reads that target's difficulty and sets which actions are offered. The handlers PickLock,
 * UseKey, DisarmTrap and PickAxe run skill checks through the shared Tracker singleton, change the
 * locked, trapped and unlock-counter data on the door or stash, and show popups. A failed lock
 * pick sets the unlock counter to 30, which raises later attempts while it stays set. Most paths
 * end in CloseDisarmController, which restores clicking, menus, joystick and time scale.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;



public class DisarmController : MonoBehaviour
{
    /// <summary>
    /// Only the controller fields that are non-null are used. ResetControllers clears all four, so
    /// a target left from an earlier opening is not read by the next SetButtonStates call.
    /// </summary>
    public DoorController doorController;
    public StashController stashController;
    public SecretController secretController;
    public TrapController trapController;

    public Text titleText;
    public Button pickLockButton;
    public Button unlockButton;
    public GameObject unlockBackground;
    public Button disarmButton;
    public Button pickAxeButton;

    public Button closeButton;

    public Sprite keyImage;
    public Sprite keyDefaultSprite;

    public Image lockDifficultyIndicator;

    public Image pickerImageSlot;
    public Image pickerImage;
    public ButtonTimer unlockTimer;

    /// <summary>
    /// Working difficulty shared between methods. SetButtonStates sets it from the target, and
    /// PickLockInstant and DisarmTrap rewrite it before their own checks.
    /// </summary>
    public float difficulty;

    public Button uiPickLockButton;
    public Button uiDisarmButton;

    /// <summary>
    /// Key item passed to SetButtonStates. When it is non-null, CloseDisarmController sets its
    /// canBeDiscarded flag to true.
    /// </summary>
    public ItemBase currentKey = null;

    /// <summary>
    /// Hero whose Disarm skill feeds the indicator check in SetButtonStates and the roll in
    /// PickLockIE. PickLockInstant and DisarmTrap take their character from the UI instead.
    /// </summary>
    public EntityStats disarmingCharacter;

    /// <summary>
    /// Call this before assigning the one target for a new opening. keyImage is cleared too, and
    /// SetButtonStates reassigns it.
    /// </summary>
    public void ResetControllers()
    {
        doorController = null;
        stashController = null;
        secretController = null;
        trapController = null;
        keyImage = null;
    }


    public void SetButtonStates(string titleTextTX, bool picklock, bool unlock, bool disarm, bool pickaxe, Sprite keyImg = null, ItemBase keyUsed = null)
    {
        // When no names are saved yet, the list gets one fixed name for each default skill. The
        // read at index 10 below then has an entry only if there are at least eleven default
        // skills.
        if (Tracker.ST.gameVariables.myVariables.skillNames == null || Tracker.ST.gameVariables.myVariables.skillNames.Count == 0)
        {
            Tracker.ST.gameVariables.myVariables.skillNames = new List<string>();
            for (int i = 0; i < Tracker.ST.database.defaultSkillsHolder.mySkills.Count; i++)
            {
                Tracker.ST.gameVariables.myVariables.skillNames.Add("Lannon");
            }
        }

        // Marks a menu as open and disables scene clicking, the joystick and the destination
        // marker. CloseDisarmController reverses these flags.
        currentKey = keyUsed;
        Tracker.ST.uiController.aMenuIsOpen = true;
        Tracker.ST.uiController.itemStatsDisplay.SetActive(false);
        Tracker.ST.uiController.markedForSaleButton.SetActive(false);
        Tracker.ST.uiController.aFloatingMenuIsOpen = true;
        lockDifficultyIndicator.gameObject.SetActive(false);


        Tracker.ST.uiController.ToggleJoystick(false);
        SceneController.sceneController.disableAllClicking = true;
        Tracker.ST.uiController.interactionJoystick.destinationVisible = false;

        closeButton.gameObject.SetActive(true);

        pickLockButton.interactable = picklock;


        // The hero portrait is shown whenever picking or disarming is offered; for example,
        // picklock false with disarm true still shows it.
        pickerImageSlot.gameObject.SetActive(picklock|disarm);

        // Entry 10 of skillNames is used as the name of the hero who does the work. If no party
        // member matches it, the first entry of allCharacterStats is used and its sprite replaces
        // the portrait.
        pickerImage.sprite = Parser.GetHeroSprite(Tracker.ST.gameVariables.myVariables.skillNames[10]);

        print(Tracker.ST.gameVariables.myVariables.skillNames[10]);

        disarmingCharacter = null;
        disarmingCharacter = Parser.GetHeroStatsByOrigName(Tracker.ST.partyController.allCharacterStats, Tracker.ST.gameVariables.myVariables.skillNames[10]);

        if (disarmingCharacter == null)
        {
            disarmingCharacter = Tracker.ST.partyController.allCharacterStats[0];
            pickerImage.sprite = Parser.GetHeroSprite(disarmingCharacter.name);
        }

        print(disarmingCharacter.name);

        // The portrait is scaled on x and y by the chosen hero's iconSize.
        pickerImage.transform.localScale = new Vector3(disarmingCharacter.iconSize, disarmingCharacter.iconSize, 1);
        // These checks run in the order door, stash, trap, so when more than one controller is
        // set, the trap's difficulty wins. The unlock timer is linked to the door or stash data.
        if (doorController != null)
        {
            difficulty = doorController.lockDifficulty;
            unlockTimer.doorBase = (doorController.doorBase);

            // A door that forbids picking keeps this button disabled even when picklock is true.
            // The timer slider below follows this final state.
            if (!doorController.allowPicking)
            {
                pickLockButton.interactable = false;
            }
        }

        if (stashController != null)
        {
            difficulty = stashController.lockDifficulty;
            unlockTimer.stashBase = stashController.stashBase;
        }

        if (trapController != null)
        {
            difficulty = trapController.difficulty;
        }



        unlockButton.interactable = unlock;
        disarmButton.interactable = disarm;
        pickAxeButton.interactable = pickaxe;

        // The pickaxe button stays disabled unless CheckForPickAxe succeeds, whatever the caller
        // passed.
        if (!Tracker.ST.gameVariables.CheckForPickAxe())
        {
            pickAxeButton.interactable = (false);
        }

        keyImage = keyImg;

        // Without a key sprite, the default one is shown and the unlock background is hidden. With
        // one, the highlighter moves to the second disarm button and matches its size.
        if (keyImage == (null))
        {
            keyImage = keyDefaultSprite;
            unlockBackground.SetActive(false);
        }
        else
        {
            unlockBackground.SetActive(true);
            Tracker.ST.buttonHighlighter.myTarget = (Tracker.ST.buttonLists.disarmButtons[1]);
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonLists.disarmButtons[1], true);
        }
        titleText.text = (titleTextTX);
        unlockButton.GetComponent<Image>().sprite = keyImage;

        unlockTimer.sliderObject.SetActive(pickLockButton.interactable);
        // Tells the timer whether it is working on a stash or a door.
        unlockTimer.pickLockStash = (stashController != null);
        unlockTimer.pickLockDoor = (doorController != null);

        // Worked example: a Disarm skill of 5 makes the threshold 24, so difficulty 25 shows the
        // warning indicator and 24 does not. PickLockIE uses the same test to choose its failure
        // message.
        if (picklock)
        {


            float mySkill = Parser.GetSkillLvl(disarmingCharacter, disarmingCharacter.skillsHolder.mySkills, "Disarm");

            if(difficulty > 19+mySkill)
            {
                lockDifficultyIndicator.gameObject.SetActive(true);
            }
        }

    }

    /// <summary>
    /// Refreshes difficulty and the timer's stash link from the stash and trap controllers, and the
    /// trap's difficulty wins when both are set. The door controller and the other UI state are not
    /// touched here.
    /// </summary>
    public void SetButtonStatesUI(string titleTextTX, bool picklock, bool unlock, bool disarm, bool pickaxe, Sprite keyImg)
    {
        if (stashController != null)
        {
            difficulty = stashController.lockDifficulty;
            unlockTimer.stashBase = stashController.stashBase;
        }

        if (trapController != null)
        {
            difficulty = trapController.difficulty;
        }

    }

    /// <summary>
    /// Needs a door target whose keyName matches an item in the group inventory. The door opens,
    /// the key is replaced by a blank at its slot index, and the panel closes.
    /// </summary>
    public void UseKey()
    {
        print("Opening Alert from DoorController");
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.exitSounds[4], 1f * Tracker.ST.settingsController.masterSoundVolume);
        doorController.OpenCloseDoor();
        GameObject key = Parser.ReturnItemInGroupInv(doorController.doorBase.keyName);

        Tracker.ST.uiController.ReplaceItemWithBlank(key, Tracker.ST.partyController.inventoryHolder, key.transform.GetSiblingIndex(),true);

        CloseDisarmController();

    }


    public void CloseDisarmController()
    {
        // Hides the panel first, then undoes the state that SetButtonStates set.
        gameObject.SetActive(false);

        // Scene clicking stays disabled while camping.
        if(!Tracker.ST.toggleLight.camping)
        SceneController.sceneController.disableAllClicking = false;

        Tracker.ST.uiController.aMenuIsOpen = false;
        Tracker.ST.uiController.interactionJoystick.destinationVisible = true;
        // Joystick visibility goes back to the saved joystickUse setting rather than simply being
        // switched on.
        Tracker.ST.uiController.ToggleJoystick(Tracker.ST.database._myVariables.joystickUse);
        Tracker.ST.uiController.aFloatingMenuIsOpen = false;
        Tracker.ST.uiController.ToggleButtonLineup();

        if(currentKey!=null)
        currentKey.canBeDiscarded = true;
        print("Timescale to 1 afte clsoe disarm");
        Time.timeScale = 1;


        Tracker.ST.playerController.upClickDamper = 2;
        Tracker.ST.playerController.actionWalkLock = false;

        print("Reset Highlight buttons from Disarm controller");
        Tracker.ST.database.ResetHighlightButtons();

        // Inventory buttons are rebuilt only when the inventory is toggled on.
        if(Tracker.ST.uiController.inventoryToggle)
        {
            print("Setup Inventory Buttons from Disarm controller");
            Tracker.ST.uiController.SetUpInventoryButtons();
        }
    }

    /// <summary>
    /// Disables the pick and unlock buttons and hides close, so the attempt can't be repeated or
    /// cancelled while it runs.
    /// </summary>
    public void PickLock()
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.abilitySounds[1], 1f * Tracker.ST.settingsController.masterSoundVolume);

        pickLockButton.interactable = (false);
        unlockButton.interactable = (false);
        closeButton.gameObject.SetActive(false);



        // A stash shown in the open inventory, or a call while this panel is inactive, is resolved
        // at once. The timed coroutine starts only on an active panel, because Unity cannot start
        // a coroutine on an inactive GameObject.
        if ((stashController != null) && ((stashController == Tracker.ST.uiController.currentStashC)) && Tracker.ST.uiController.displayInventory == true)
        {
            PickLockInstant();
           
        }
        else if(!gameObject.activeSelf)
        {
            PickLockInstant();
        }
        else
        {
            StartCoroutine(PickLockIE());
        }

    }

    /// <summary>
    /// Stash-only path that uses the character selected in the inventory UI. Difficulty is the
    /// stash's base lock difficulty plus its unlock counter; for example, 15 plus a counter of 30
    /// left by an earlier failure gives 45.
    /// </summary>
    public void PickLockInstant()
    {
        difficulty = (stashController.stashBase.lockDifficulty + stashController.stashBase.unlockCounter);

        print("Difficulty: " + difficulty);


        print("Picking Lock");

        // Nothing further is done when no character is selected in the UI.
        if ((!Tracker.ST.uiController.currentCharacter))
        {
            return;
        }

        // The fourth argument is the difficulty divided by five and rounded; for example, 45 gives
        // 9.
        if (Tracker.ST.leveler.SkillCheck(Tracker.ST.uiController.currentCharacter, difficulty, "Disarm", Mathf.RoundToInt(difficulty / 5), false))
        {
            print("Picked Lock");
            Tracker.ST.gameVariables.TriggerPopUp("Success", SceneController.sceneController.thePlayer.transform, new Vector3(0f, 1f, 0f), 2, 1f, Color.green, Color.black, true);
            stashController.stashBase.locked = false;


            SceneController.sceneController.disableAllClicking = false;
            if (!Tracker.ST.uiController.displayInventory)
                Tracker.ST.uiController.aMenuIsOpen = false;

            Tracker.ST.uiController.ToggleJoystick(Tracker.ST.database._myVariables.joystickUse);
            Tracker.ST.uiController.aFloatingMenuIsOpen = false;

            stashController.stashBase.found = true;
            stashController.CheckChestInventory(stashController.stashBase);

            if (stashController.openSound.Count > 0)
            {

                int index = UnityEngine.Random.Range(0, stashController.openSound.Count);
                AudioClip sound = stashController.openSound[index];

                float volume = 0.5f;
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(sound, volume * Tracker.ST.settingsController.masterSoundVolume);
            }

            gameObject.SetActive(false);

            // From here on, difficulty holds the stash's trap difficulty, and later calls on this
            // controller see that value.
            difficulty = (stashController.stashBase.trapDifficulty);

            // An unseen trap on the stash gets an Awareness check against the current stash's trap
            // difficulty, with the fourth argument kept between 1 and 99. Passing reveals the trap
            // and shows the inventory disarm button.
            if (stashController.stashBase.trapped && !stashController.stashBase.trapSeen)
            {
                if (Tracker.ST.leveler.SkillCheck(Tracker.ST.uiController.currentCharacter, Tracker.ST.uiController.currentStashC.trapController.difficulty, "Awareness", Mathf.Clamp(Tracker.ST.uiController.currentStashC.trapController.difficulty / 5, 1, 99), false))
                {
                    stashController.stashBase.trapSeen = true;
                    uiDisarmButton.gameObject.SetActive(true);
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[10], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
                }

            }


            // The stash opens unless a trap is both present and seen. In that case it stays
            // closed, and the disarm button has to be used first.
            if ((!stashController.stashBase.trapSeen || !stashController.stashBase.trapped))
            {
                Tracker.ST.uiController.OpenDropStash();

                // Reads the stash's own trapController, so a stash without a trap is simply
                // cleared on this path.
                if (stashController.trapController == null || !stashController.trapController.triggerController.neverDisable)
                {
                    stashController.stashBase.trapped = false;
                }

            }
            // On success, the inventory pick-lock button is hidden.
            uiPickLockButton.gameObject.SetActive(false);
        }
        else
        {
            // The Disarm skill is updated only on the first failure, while the counter is still
            // zero. Later failures just set the counter to 30 again and refresh its time stamp.
            if (stashController.stashBase.unlockCounter == 0)
            {
                int id = Parser.GetSkillNum(Tracker.ST.uiController.characterStats.skillsHolder.mySkills, "Disarm");
                Tracker.ST.leveler.UpdateSkillLVL(Tracker.ST.uiController.currentCharacter, "Disarm", true, 1, id);
            }


            stashController.stashBase.unlockCounter = 30f;
            stashController.stashBase.unlockTimeLog = (float)Tracker.ST.dayNightController.playTime;

            // A live trap fires on failure: its trigger object and the inventory disarm button are
            // hidden, and the stash is marked untrapped unless the trigger never disables. A
            // disabled trap, or no trap, only shows the failed popup.
            if (stashController.trapController != null && stashController.stashBase.trapped == true)
            {
                if (!stashController.trapController.disabled)
                {
                    print("A");

                    stashController.trapController.triggerController.ActivateThisTrap();
                    stashController.trapController.triggerController.gameObject.SetActive(false);
                    uiDisarmButton.gameObject.SetActive(false);

                    if (!stashController.trapController.triggerController.neverDisable && stashController != null)
                    {
                        stashController.stashBase.trapped = false;
                    }
                }
                else
                {
                    Tracker.ST.gameVariables.TriggerPopUp("Failed", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.red, Color.black, true);
                }
            }
            else
            {
                Tracker.ST.gameVariables.TriggerPopUp("Failed", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.red, Color.black, true);
            }
        }

    }



    /// <summary>
    /// Timed lock pick by disarmingCharacter after a one-second real-time wait, which passes even
    /// when Time.timeScale is 0. The roll uses the base difficulty plus the target's unlock
    /// counter, and adds 9999 for a door that forbids picking; for example, 10 + 0 + 9999 = 10009.
    /// The fourth argument still comes from the base difficulty alone.
    /// </summary>
    public IEnumerator PickLockIE()
    {
        // The character highlighter is destroyed before the wait.
        Destroy(Tracker.ST.uiController.characterHighlighter);
        float newDifficulty = difficulty;

        // The stash is checked before the door, so when both are set only the stash's counter is
        // added.
        if(stashController!=null)
        {
            newDifficulty = difficulty + stashController.stashBase.unlockCounter;
        }
        else if(doorController!=null)
        {
            newDifficulty = difficulty + doorController.doorBase.unlockCounter;

            if(!doorController.allowPicking)
            {
                newDifficulty += 9999;
            }
        }


        print("Difficulty: " + newDifficulty);

        yield return new WaitForSecondsRealtime(1);

        print("Picking Lock");
        
        if (Tracker.ST.leveler.SkillCheck(disarmingCharacter.gameObject, newDifficulty, "Disarm", Mathf.RoundToInt(difficulty / 5), false))
        {
            print("Picked Lock");

            // For a stash, the success popup is skipped while a live trap is attached.
            if (stashController)
            {
                if (stashController.trapController == null || stashController.trapController.disabled)
                {
                    Tracker.ST.gameVariables.TriggerPopUp("Success", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.green, Color.black, true);
                }

            }
         
            // After a success, a set door takes this branch ahead of the stash: it unlocks, opens,
            // closes the panel and shows success.
            if(doorController!=null)
            {
                doorController.doorBase.locked = false;
                doorController.OpenCloseDoor();
                CloseDisarmController();

                Tracker.ST.gameVariables.TriggerPopUp("Success", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.green, Color.black, true);
            }
            else if(stashController!=null)
            {
                // The stash branch resets the clicking, menu and joystick flags itself and hides
                // the panel rather than calling CloseDisarmController, then opens the stash view.
                stashController.stashBase.locked = false;


                SceneController.sceneController.disableAllClicking = false;
                Tracker.ST.uiController.aMenuIsOpen = false;

                Tracker.ST.uiController.ToggleJoystick(Tracker.ST.database._myVariables.joystickUse);
                Tracker.ST.uiController.aFloatingMenuIsOpen = false;
                Tracker.ST.uiController.OpenStash(stashController.stashBase, stashController.gameObject, stashController.itemsInContainer);



                stashController.stashBase.found = true;
                stashController.CheckChestInventory(stashController.stashBase);

                if (stashController.openSound.Count > 0)
                {

                    int index = UnityEngine.Random.Range(0, stashController.openSound.Count);
                    AudioClip sound = stashController.openSound[index];

                    float volume = 0.5f;
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(sound, volume * Tracker.ST.settingsController.masterSoundVolume);
                }

                gameObject.SetActive(false);
            }



        }
        else
        {
            // Set once a specific reason has been shown, so the generic Failed popup is not shown
            // on top of it.
            bool failAlredyActive = false;
            float mySkill = Parser.GetSkillLvl(disarmingCharacter, disarmingCharacter.skillsHolder.mySkills, "Disarm");

            // Same 19-plus-skill threshold as the indicator in SetButtonStates. A door that
            // forbids picking gets the key message instead.
            if (difficulty > 19 + mySkill)
            {
                if (doorController && !doorController.allowPicking)
                {
                    Tracker.ST.gameVariables.TriggerPopUp("This door requires a key", SceneController.sceneController.thePlayer.transform, Vector3.zero, 1, 1f, Color.red, Color.black, true);

                }
                else
                {
                    Tracker.ST.gameVariables.TriggerPopUp("This lock is beyond my skill", SceneController.sceneController.thePlayer.transform, Vector3.zero, 1, 1f, Color.red, Color.black, true);

                }
                failAlredyActive = true;
            }

            // As in PickLockInstant, the Disarm skill is updated only on the first failure. Then
            // the counter becomes 30 and the current play time is logged.
            if (stashController != null)
            {
                if (stashController.stashBase.unlockCounter == 0)
                {
                    int id = Parser.GetSkillNum(disarmingCharacter.skillsHolder.mySkills, "Disarm");
                    Tracker.ST.leveler.UpdateSkillLVL(disarmingCharacter.gameObject, "Disarm", true, 1, id);
                }


                stashController.stashBase.unlockCounter = 30f;
                stashController.stashBase.unlockTimeLog = (float)Tracker.ST.dayNightController.playTime;

                // This path fires the trap but, unlike the instant path, leaves the stash's
                // trapped flag and the inventory disarm button as they are.
                if (stashController.trapController != null && stashController.stashBase.trapped == true)
                {
                    if (!stashController.trapController.disabled)
                    {
                        print("B");

                        stashController.trapController.triggerController.ActivateThisTrap();
                        stashController.trapController.triggerController.gameObject.SetActive(false);
                    }
                    else if (!failAlredyActive)
                    {
                        Tracker.ST.gameVariables.TriggerPopUp("Failed", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.red, Color.black, true);
                    }
                }
                else if (!failAlredyActive)
                {
                    Tracker.ST.gameVariables.TriggerPopUp("Failed", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.red, Color.black, true);
                }
            }
            else if (doorController != null)
            {
                if (doorController.doorBase.unlockCounter == 0)
                {
                    int id = Parser.GetSkillNum(disarmingCharacter.skillsHolder.mySkills, "Disarm");
                    Tracker.ST.leveler.UpdateSkillLVL(disarmingCharacter.gameObject, "Disarm", true, 1, id);
                }


                doorController.doorBase.unlockCounter = 30f;
                doorController.doorBase.unlockTimeLog = (float)Tracker.ST.dayNightController.playTime;
                if (!failAlredyActive)
                {
                    Tracker.ST.gameVariables.TriggerPopUp("Failed", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.red, Color.black, true);
                }
            }


            // Every failure ends by closing the panel.
            CloseDisarmController();
        }

    }

    /// <summary>
    /// Disarms the trap held in trapController, which must be set. It uses party member 0, or the
    /// character selected in the UI when the first inventory UI element is active. Difficulty is
    /// the current stash's trap difficulty when that stash is shown in the UI, and otherwise the
    /// value left by earlier calls.
    /// </summary>
    public void DisarmTrap()
    {
        print("Disarming Trap");
        // The character highlighter is destroyed only when the inventory isn't toggled on.
        if(!Tracker.ST.uiController.inventoryToggle)
        {
            Destroy(Tracker.ST.uiController.characterHighlighter);
        }

        if (stashController != null && ((stashController == Tracker.ST.uiController.currentStashC)))
        {
            difficulty = stashController.stashBase.trapDifficulty;
        }

        print("Difficulty: " + difficulty);
        GameObject charToUse;
        EntityStats statToUse;

        charToUse = Tracker.ST.partyController.partyMembers[0];
        statToUse = Tracker.ST.partyController.allCharacterStats[0];

        if (Tracker.ST.uiController.inventoryUIElements[0].activeSelf)
        {
            charToUse = Tracker.ST.uiController.currentCharacter;
            statToUse = Tracker.ST.uiController.characterStats;
        }

        print("Using: " + charToUse.name);
        if (Tracker.ST.leveler.SkillCheck(charToUse, difficulty, "Disarm", Mathf.RoundToInt(difficulty / 5), false))
        {
            Tracker.ST.gameVariables.TriggerPopUp("Success", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.green, Color.black, true);
            trapController.DisableTrap();
        }
        else
        {
            // Unlike lock picking, every failed disarm updates the Disarm skill.
            int id = Parser.GetSkillNum(statToUse.skillsHolder.mySkills, "Disarm");
            Tracker.ST.leveler.UpdateSkillLVL(charToUse, "Disarm", true, 1, id);



            // On failure the trap is activated. Unless its trigger never disables, the secret
            // highlighter and the trigger object are hidden and a linked stash is cleared of its
            // trap.
            if (!trapController.triggerController.neverDisable)
            {
                trapController.triggerController.secretLink.highlighter.SetActive(false);
            }

            trapController.triggerController.trapLink.ActivateTrap(false);

            if (!trapController.triggerController.neverDisable && stashController != null)
            {
                stashController.stashBase.trapped = false;
            }

            if (!trapController.triggerController.neverDisable)
            {
                trapController.triggerController.gameObject.SetActive(false);
            }


            Tracker.ST.gameVariables.TriggerPopUp("Failed", SceneController.sceneController.thePlayer.transform, Vector3.zero, 2, 1f, Color.red, Color.black, true);
        }


        // When this stash is open in the inventory, it is marked untrapped whatever the result and
        // its drop view opens. Otherwise the panel closes.
        if (stashController != null && ((stashController == Tracker.ST.uiController.currentStashC)) && Tracker.ST.uiController.displayInventory == true)
        {
            stashController.stashBase.trapped = false;
            uiDisarmButton.gameObject.SetActive(false);
            Tracker.ST.uiController.OpenDropStash();
        }
        else
        {
            CloseDisarmController();
        }

    }

    /// <summary>
    /// Opens the door when a pickaxe is present. The panel closes either way.
    /// </summary>
    public void PickAxe()
    {
        if (Tracker.ST.gameVariables.CheckForPickAxe())
        {
            doorController.OpenCloseDoor();
        }
        else
        {
            pickAxeButton.interactable = (false);
        }

        CloseDisarmController();

    }
}
