/*
 * Loads a saved game into the running scene, opens and validates character creation, starts a new
 * game, and gathers the live game state back into the save fields. LoadData reads a save slot file
 * into transferData, copies it into the underscore fields and the shared game variables, hands it
 * on through DistributeTransferData, then rebuilds the HUD and re-links saved spells and quests to
 * their defaults. ShowCharacterCreationUI clears the creation choices. NewGame refuses to continue
 * until two abilities and a trait are chosen, then either skips the intro or starts
 * SetInitialData. GatherTransferData runs the other way, copying the party, inventory, time of day
 * and scene data into the fields a save is built from.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class Database : MonoBehaviour
{
    #region LOADING/SAVING

    /// <summary>
    /// Rebuilds the whole game from a save slot. The nowLoading flag is raised at the start and
    /// lowered near the end, so code that reads it sees a load in progress across every step in
    /// between.
    /// </summary>
    public void LoadData()
    {
        Tracker.ST.uiJoystickController.ResetHJoystickHighlights();
        
        nowLoading = true;
        Tracker.ST.gameVariables.UndoDeath();
        Tracker.ST.uiController.RemoveDuplicateSlots();

        //remove button lineup
        Tracker.ST.uiController.mapController.waypointIndicator.SetActive(false);

        // Every HUD button is hidden first; the upper-left buttons are shown again further down
        // once the saved lore setting is known.
        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            Tracker.ST.uiController.buttonLineUp[i].SetActive(false);
        }
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }
        Tracker.ST.uiController.saveLoadButtons[9].transform.parent.transform.parent.gameObject.SetActive(true);
        autoSave = false;


        // The title music coroutine is stopped so it cannot keep driving the music after the load.
        StopCoroutine(musicIntro);
        Tracker.ST.gameVariables.musicOverride = false;

        Tracker.ST.uiController.tooltipButton.SetActive(true);



        introImage.gameObject.SetActive(false);
        introImagePullback.gameObject.SetActive(false);

        // Saving may have been blocked by the previous game state, so it is opened again together
        // with the save button.
        Tracker.ST.gameVariables.savingDisabled = false;
        uiController.saveButton.GetComponent<Button>().interactable = true;
        // Each live follower is removed through its parent object. Unity treats a destroyed object
        // as false, so entries that are already gone are skipped.
        for (int i = 0; i < Tracker.ST.gameVariables.allFollowers.Count; i++)
        {
            if (Tracker.ST.gameVariables.allFollowers[i])
            {
                Destroy(Tracker.ST.gameVariables.allFollowers[i].transform.parent.gameObject);
            }
        }

        Tracker.ST.gameVariables.tutorialObject = null;
        // Tutorial slides from the previous session are destroyed so none of them carries into the
        // loaded game.
        for (int i = 0; i < Tracker.ST.tutorialManager.slideHolder.childCount; i++)
        {
            Destroy(Tracker.ST.tutorialManager.slideHolder.GetChild(i).gameObject);
        }

        // Chooses the slot file to read. If the requested slot has no file, the search starts at
        // 11 and counts down until a file exists or index 0 is reached. Example: _savedIndex 3 is
        // missing, 11 and 10 are missing, and 9 exists, so slot 9 is loaded. At 0 the loop stops
        // whether or not a file exists, and File.Open with FileMode.Open then throws
        // FileNotFoundException.
        if (!File.Exists(currentDataPath + SAVE_FILE + _savedIndex.ToString() + FILE_EXTENSION))
        {
            _savedIndex = 11;
        }
        while (!File.Exists(currentDataPath + SAVE_FILE + _savedIndex.ToString() + FILE_EXTENSION) && _savedIndex != 0)
        {
            _savedIndex--;
        }
        FileStream file = File.Open(currentDataPath + SAVE_FILE + _savedIndex.ToString() + FILE_EXTENSION, FileMode.Open);

        // The SaveFileBinder makes Deserialize throw a SerializationException on any type it
        // refuses, so the save is rejected before such an object is built.
        transferData = (TransferData)new BinaryFormatter { Binder = new SaveFileBinder() }.Deserialize(file);
        file.Close();


        // Fades the intro audio out over 0.15 seconds, which is much shorter than the 1 second
        // used when a new game starts.
        StartCoroutine(Tracker.ST.soundController.FadeOutSound(introAudioSource, 0, 0.15f, true));

        // Every party member object is dropped from partyMembers and destroyed. Destroy takes
        // effect at the end of the frame, so the transform's children stay enumerable for the rest
        // of the loop.
        foreach (Transform child in partyManager.transform)
        {

            partyController.partyMembers.Remove(child.gameObject);
            Destroy(child.gameObject);
        }

        // The saved values are copied field by field into the underscore fields that the rest of
        // the load reads from.
        _numberIterator = transferData.numberIterator;

        _sceneName = transferData.sceneName;
        _inventoryItems = transferData.inventoryItems;
        _inventoryItemsSB = transferData.inventoryItemsSB;

        _knownMonsterTypes = transferData.knownMonsterTypes;
        _knownMonsterBodies = transferData.knownMonsterBodies;
        _knownMonsters = transferData.knownMonsters;

        _heroBase = transferData.heroBase;
        _heroBaseCollection = transferData.heroBaseCollection;

        _playerLocationX = transferData.playerLocationX;
        _playerLocationY = transferData.playerLocationY;
        _playerLocationZ = transferData.playerLocationZ;
        _flipX = transferData.flipX;
        // The saved second-floor fade goes straight into the light material instead of being kept
        // in a field.
        Tracker.ST.cameraController.lightRenderMaterial.SetFloat(Tracker.ST.gameVariables.secondFloorFade, transferData.secondFloorFade);

        _lookup_secretNames = transferData.lookup_secretNames;
        _lookup_secretValues = transferData.lookup_secretValues;
        _lookupScene = transferData.lookupScene;

        _myQuests = transferData.myQuests;
        _myRecipes = transferData.myRecipes;
        _myVariables = transferData.myVariables;

        _questNum = transferData.questNum;
        _knownCharacters = transferData.knownCharacters;
        _knownTopicWords = transferData.knownTopicWords;

        // These three topic words are added to the known topics if the save lacks them, and each
        // one is added at most once.
        if(!_knownTopicWords.Contains("exit"))
        {
            _knownTopicWords.Add("exit");
        }
        if(!_knownTopicWords.Contains("treasure"))
        {
            _knownTopicWords.Add("treasure");
        }
        if(!_knownTopicWords.Contains("arcane"))
        {
            _knownTopicWords.Add("arcane");
        }

        Tracker.ST.gameVariables.myQuests = _myQuests;
        Tracker.ST.gameVariables.myRecipes = _myRecipes;
        // An older save can hold no recipe list, so an empty one is put in its place and later
        // code can iterate it without a null check.
        if(Tracker.ST.gameVariables.myRecipes == null)
        {
            Tracker.ST.gameVariables.myRecipes = new List<RecipeList>();
        }
        Tracker.ST.gameVariables.myVariables = _myVariables;

        // On every platform except Android the joystick flag is turned on, whatever the save
        // recorded.
        if (!onAndroid)
        {
            Tracker.ST.gameVariables.myVariables.joystickUse = true;
        }

        print("My version before load: " + _myVariables.versionNumber);
        if (!GF.CheckVersionMatch(_myVariables.versionNumber, "0.7.9.5"))
        {
            if (Tracker.ST.gameVariables.myVariables.allKiosks == null)
            {
                Tracker.ST.gameVariables.myVariables.allKiosks = new List<KioskBase>();

            }
        }


        // Every achievement has its completed flag and tally reset to zero before the saved data
        // is distributed. The achievements are moved in the same order into a new list, which then
        // replaces the cleared old one.
        List<AchievementBase> newAchive = new List<AchievementBase>();
        print("about to distribute data");
        for (int i = 0; i < Tracker.ST.achievementController.allAchievements.Count; i++)
        {
            Tracker.ST.achievementController.allAchievements[i].completed = false;
            Tracker.ST.achievementController.allAchievements[i].tallyRecieved = 0;
            newAchive.Add(Tracker.ST.achievementController.allAchievements[i]);

        }
        Tracker.ST.achievementController.allAchievements.Clear();
        Tracker.ST.achievementController.allAchievements = newAchive;

        print("AAAAAAAAA============================================================ " + Tracker.ST.uiController.shopTab.GetComponent<RectTransform>().anchoredPosition.ToString());

        DistributeTransferData();
        print("AAAAAAAAA============================================================ " + Tracker.ST.uiController.shopTab.GetComponent<RectTransform>().anchoredPosition.ToString());

        SetMenuButtonsAvailable();
        SetAfterMenuUI();

        Tracker.ST.achievementController.numberOfPopUps = 0;

        Tracker.ST.gameVariables.SetDropDownsInteractable(true);

        uiController.UpdateStatSlider();

        uiController.fogMaskRenderer.gameObject.SetActive(false);

        SceneController.sceneController.disableAllClicking = false;

        Tracker.ST.spellDetails.usingArcaneSight = false;

        // Time scale is set back to normal in case the game was paused when the load began.
        Time.timeScale = 1f;

        // The joystick first follows the saved preference. On Apple or Android it is forced on
        // instead, and the flag is written back. With a dynamic thumbstick its alpha drops to 0.
        uiController.ToggleJoystick(_myVariables.joystickUse);
        if (onApple || onAndroid)
        {
            _myVariables.joystickUse = true;
            uiController.ToggleJoystick(true);
            uiController.JoyStickButton(true);
            if (Tracker.ST.buttonLocManager.useDynamicThumbstick)
            {
                Tracker.ST.uiController.JoystickToggleAlpha(0);
            }
        }

        Tracker.ST.playerController.enabled = true;

        // Each saved spell is paired by skillName with its entry in defaultSkillsHolder through
        // the index Parser.GetSpellNum returns. Skills and abilities are re-linked through their
        // own Match methods.
        for (int i = 0; i < _heroBase.Count; i++)
        {
            for (int j = 0; j < _heroBase[i].mySpells.Count; j++)
            {

                MatchSpell(_heroBase[i].mySpells[j], defaultSkillsHolder.mySpells[Parser.GetSpellNum(defaultSkillsHolder.mySpells, _heroBase[i].mySpells[j].skillName)]);
            }
            for (int j = 0; j < _heroBase[i].mySkills.Count; j++)
            {
                MatchSkill(_heroBase[i].mySkills[j]);
            }
            for (int j = 0; j < _heroBase[i].myAbilities.Count; j++)
            {
                MatchAbility(_heroBase[i].myAbilities[j]);
            }
        }
        // Each saved quest is compared with every default quest by questName. If two defaults
        // share a name, MatchQuests runs once for each of them.
        for (int j = 0; j < _myQuests.Count; j++)
        {
            for (int i = 0; i < defaultQuestHolder.myQuests.Count; i++)
            {
                if (_myQuests[j].questName == defaultQuestHolder.myQuests[i].questName)
                {
                    MatchQuests(_myQuests[j], defaultQuestHolder.myQuests[i]);
                }
            }

        }

        // Button index 1 is shown only when lore is enabled; every other upper-left button is
        // always shown. NewGame uses the same rule.
        for (int i = 0; i < uiController.upperLeftButtons.Count; i++)
        {
            if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
            {
                uiController.upperLeftButtons[i].SetActive(true);
            }
            else if (i != 1)
            {
                uiController.upperLeftButtons[i].SetActive(true);
            }
        }

        // Lock states are reassessed by index, which requires allCharacterStats to hold at least
        // as many entries as partyMembers.
        for (int i = 0; i < partyController.partyMembers.Count; i++)
        {
            Tracker.ST.leveler.ReassessLocks(partyController.allCharacterStats[i], partyController.allCharacterStats[i].skillsHolder.mySpells);
        }

        Tracker.ST.uiController.saveLoadTab.transform.GetChild(Tracker.ST.uiController.saveLoadTab.transform.childCount - 1).gameObject.SetActive(true);
        dayNightController.waitingShops.Clear();

        _savingOrLoading = "";
        Tracker.ST.tutorialManager.gameObject.SetActive(false);
        Tracker.ST.tutorialManager.rememberStates.Clear();
        Tracker.ST.tutorialManager.displayText.text = "";
        Tracker.ST.tutorialManager.displayText.enabled = false;
        Tracker.ST.tutorialManager.speakerImage.enabled = false;
        Tracker.ST.tutorialManager.uiPointer.enabled = false;
        Tracker.ST.tutorialManager.uiCircle.enabled = false;
        // The buff holder objects are destroyed before SetCharacterBuffPositions runs, so the buff
        // layout is rebuilt for the loaded party.
        Destroy(Tracker.ST.playerController.buffHolder);
        Destroy(Tracker.ST.playerController.buffLocationHolder);
        Tracker.ST.partyController.SetCharacterBuffPositions();

        nowLoading = false;

        print("CoL Version: " + _myVariables.versionNumber);
        int talkCount = 0;
        for (int i = 0; i < _heroBaseCollection.Count; i++)
        {
            for (int j = 0; j < _heroBaseCollection[i].beenAskedTheseWords.Count; j++)
            {
                if (_heroBaseCollection[i].beenAskedTheseWords[j] != "")
                {
                    talkCount++;
                }
            }
        }

        // When the collection has at least two heroes, the first two are always marked as joined,
        // whatever the save recorded.
        if (_heroBaseCollection.Count > 1)
        {
            _heroBaseCollection[0].hasJoined = true;
            _heroBaseCollection[1].hasJoined = true;
        }

        int topicCount = 0;
        for (int i = 0; i < _knownTopicWords.Count; i++)
        {
            if (_knownTopicWords[i] != "")
            {
                topicCount++;
            }
        }
    }

    #endregion

    #region NEW GAME

    /// <summary>
    /// Resets the character creation screen for a fresh choice. The skip flag is stored in
    /// skipIntro and read later by NewGame to pick which start-up path it takes.
    /// </summary>
    public void ShowCharacterCreationUI(bool skip)
    {
        Tracker.ST.leaveReviewRequest.enabled = false;
        
        Tracker.ST.uiJoystickController.ResetHJoystickHighlights();
        
        Tracker.ST.uiController.newSkillsTabHolder.transform.position = Tracker.ST.uiController.menuPosition;
        // Both ability text labels and both slot images are cleared, so no earlier choice still
        // shows in the creation panels.
        selectAbilitiesButton.transform.GetChild(3).GetComponent<Text>().text = "<choose an ability>";
        selectAbilitiesButton.transform.GetChild(5).GetComponent<Text>().text = "<choose an ability>";

        selectAbilitiesButton.transform.GetChild(0).GetComponent<Image>().sprite = emptySlot;
        selectAbilitiesButton.transform.GetChild(1).GetComponent<Image>().sprite = emptySlot;
        selectAbilityButtons[0].gameObject.transform.GetChild(2).GetComponent<Image>().sprite = emptySlot;
        selectAbilityButtons[1].gameObject.transform.GetChild(2).GetComponent<Image>().sprite = emptySlot;
        for (int i = 0; i < Tracker.ST.tutorialManager.uiTutorials.Count; i++)
        {
            Tracker.ST.tutorialManager.uiTutorials[i].gameObject.SetActive(false);
        }

        AskAboutCharCreationTutorial();
        for (int i = 0; i < uiController.upperLeftButtons.Count; i++)
        {
            uiController.upperLeftButtons[i].gameObject.SetActive(false);
        }



        // The stats panel is pointed at the first entry of partyCollection, which is the character
        // being created.
        GameObject theFirstCharacter = partyController.partyCollection[0] as GameObject;
        uiController.characterStats = theFirstCharacter.GetComponent<EntityStats>();

        uiController.buyingTraits = true;

        // Clears every creation choice and grants one trait point. NewGame later checks the
        // startingAbilitiesSelected and startingTraitSelected lists before it lets the game begin.
        startingTrait = null;
        startingAbility = null;
        firstAbilityChosen = false;
        secondAbilityChosen = false;
        selectTraitButton.gameObject.transform.GetChild(2).GetComponent<Text>().text = "";
        selectTraitButton.gameObject.transform.GetChild(0).GetComponent<Image>().sprite = uiController.uncheckedMark;

        introTraitPoints = 1;

        uiController.saveLoadTab.SetActive(false);
        uiController.characterCreationUI.SetActive(true);

        skipIntro = skip;

        initiatingNewGame = true;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[25], 1 * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.gameVariables.traitMenuOpen = false;
        Tracker.ST.gameVariables.abilityMenuOpen = false;
        Tracker.ST.gameVariables.traitAbilitySelectionOpen = false;
        Tracker.ST.uiController.settingsUIElements[0].gameObject.SetActive(false);
        // The joystick navigation window is switched so controller input moves through the
        // character creation controls.
        Tracker.ST.uiJoystickController.SetWindowState("CharacterCreate");
        SetMenuButtons();

    }

    /// <summary>
    /// Starts a new game from the creation screen. It returns early and disables the accept button
    /// until the choices are complete.
    /// </summary>
    public void NewGame()
    {

        // The short-circuit order matters here. Count is checked before index 0 or 1 is read, and
        // each entry is checked for null before its skillName. Fewer than two abilities, or a
        // blank name in either one, stops the start.
        if (startingAbilitiesSelected.Count < 2 || startingAbilitiesSelected[0] == null || startingAbilitiesSelected[0].skillName == "" ||startingAbilitiesSelected[1] == null || startingAbilitiesSelected[1].skillName == "")
        {
            acceptButton.interactable = false;
            return;
        }
        // A missing trait, or a trait with an empty assignmentIdentifier, also disables the accept
        // button and stops here.
        if(startingTraitSelected == null || startingTraitSelected.assignmentIdentifier == "")
        {
            acceptButton.interactable = false;
            return;
        }
        Tracker.ST.cameraController.ResetCameraToOriginalSize();
        Tracker.ST.uiJoystickController.ResetHJoystickHighlights();
        
        Tracker.ST.tutorialManager.continueTutorialButton.gameObject.SetActive(false);
        Tracker.ST.tutorialManager.suspendMode = false;
        Tracker.ST.fullScreenBlocker.SetActive(true);
        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            Tracker.ST.uiController.buttonLineUp[i].SetActive(false);
        }
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }
        Tracker.ST.gameVariables.deathMode = false;
        Tracker.ST.abilityDetails.zoomLightRangeBonus = 2;
        Tracker.ST.uiController.mapController.waypointIndicator.SetActive(false);

        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[25], 1 * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.settingsCover.gameObject.SetActive(true);

        // The screen cover starts as fully opaque black, with currentAlpha 1, moveGoal 0 and
        // fadeSpeed 0.3, and the sprite colour is set to match so it is black on the first frame.
        Tracker.ST.screenFade.fadeColor = Color.black;
        Tracker.ST.screenFade.fadeColor.a = 1f;
        Tracker.ST.screenFade.gameObject.SetActive(true);
        Tracker.ST.screenFade.moveGoal = 0f;
        Tracker.ST.screenFade.fadeSpeed = .3f;
        Tracker.ST.screenFade.currentAlpha = 1f;
        Tracker.ST.screenFade.mySpriteRenderer.color = Tracker.ST.screenFade.fadeColor;

        uiController.settingsToggle = true;


        // The intro buttons are hidden and moved under introImage, so they go along with it when
        // introImage is switched off later.
        for (int i = 0; i < introButtons.Count; i++)
        {
            introButtons[i].SetActive(false);
            introButtons[i].transform.SetParent(introImage);
        }
        for(int i  = 0; i < uiController.levelUpTabs.Count; i ++)
        {
            uiController.levelUpTabs[i].gameObject.SetActive(false);
        }
        Tracker.ST.playerOverlay.gameObject.SetActive(false);
        if(Tracker.ST.gameVariables.myRecipes == null)
        {
            Tracker.ST.gameVariables.myRecipes = new List<RecipeList>();
        }
        // initiatingNewGame is set again here. Only the full-intro branch below clears it, so
        // after SkipIntro it stays true.
        initiatingNewGame = true;
        skipButton.gameObject.SetActive(true);
        uiController.actionDropdown.options[4].image = null;
        uiController.lastSpellImage = null;

        partyController.goldCoins = 0;
        introLogo.gameObject.SetActive(false);
        uiController.skillSelectionMenu.transform.GetChild(0).transform.GetChild(4).gameObject.transform.GetChild(7).gameObject.SetActive(false);
        Tracker.ST.gameVariables.globalStatChangesList.Clear();
        uiController.ToggleJoystick(false);
        // Applies the same lore rule for button index 1 as the load path.
        for (int i = 0; i < uiController.upperLeftButtons.Count; i++)
        {
            if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
            {
                uiController.upperLeftButtons[i].SetActive(true);
            }
            else if (i != 1)
            {
                uiController.upperLeftButtons[i].SetActive(true);
            }
        }

        // With skipIntro set, the start-up is handed to SkipIntro. Otherwise the game is set up
        // here from the intro.
        if (skipIntro)
        {
            uiController.characterCreationUI.SetActive(false);
            SkipIntro();

        }
        else
        {
            uiController.characterCreationUI.SetActive(false);
            StopCoroutine(musicIntro);
            // SetInitialData is a coroutine. It runs up to its first yield, and then the
            // statements below run before it finishes.
            StartCoroutine(SetInitialData());
            SetAfterMenuUI();
            // A direct difficulty scale of 3 marks the run as nightmareUninterrupted from its
            // first frame.
            if(Tracker.ST.settingsController.directDifficultyScale == 3)
            {
                Tracker.ST.gameVariables.myVariables.nightmareUninterrupted = true;
            }
            Tracker.ST.gameVariables.savingDisabled = false;
            uiController.saveButton.GetComponent<Button>().interactable = true;
            introImage.gameObject.SetActive(false);
            introImagePullback.gameObject.SetActive(false);
            StartCoroutine(Tracker.ST.soundController.FadeOutSound(introAudioSource, 0, 1f, true));
            // The music controller is enabled and its Start is called directly, so it starts again
            // without waiting for Unity's own Start call.
            SceneController.sceneController.musicController.enabled = true;
            Tracker.ST.gameVariables.musicOverride = false;
            SceneController.sceneController.musicController.Start();
            Tracker.ST.playerController.enabled = true;
            Tracker.ST.binaryChoiceController.gameObject.SetActive(false);
            Tracker.ST.uiController.SetTutorialState(false);
            Tracker.ST.tutorialManager.uiTutorials[3].gameObject.SetActive(false);
            Tracker.ST.tutorialManager.gameObject.SetActive(false);
            Tracker.ST.tutorialManager.speakerImage.sprite = null;
            SceneController.sceneController.inUITutorial = false;
            initiatingNewGame = false;
            if (!onAndroid)
            {
                Tracker.ST.gameVariables.myVariables.joystickUse = true;
            }
            // The fixed and interaction joystick images are hidden, even though the joystick flag
            // has just been set on platforms other than Android.
            Tracker.ST.uiController.fixedJoystick.GetComponent<Image>().enabled = false;
            Tracker.ST.uiController.fixedJoystick.transform.GetChild(0).GetComponent<Image>().enabled = false;
            Tracker.ST.uiController.interactionJoystick.transform.GetChild(2).GetComponent<Image>().enabled = false;
            Tracker.ST.uiController.interactionJoystick.buttonDiscImage.enabled = false;
            // Only the shop tab's y position changes, to shopTabStart[1]; x and z keep their
            // current values.
            Tracker.ST.uiController.shopTabMover.position = new Vector3(Tracker.ST.uiController.shopTabMover.position.x,
            Tracker.ST.uiController.shopTabStart[1],
            Tracker.ST.uiController.shopTabMover.position.z);
        }


    }

    #endregion



    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Restores the in-game HUD after a menu is left. Both LoadData and the full-intro path of
    /// NewGame call it.
    /// </summary>
    public void SetAfterMenuUI()
    {
        Tracker.ST.dayNightController.sunDialImage.enabled = true;
        // These three elements are switched on only when the simpler UI setting is off; otherwise
        // they are left as they were.
        if(!Tracker.ST.settingsController.simplerUI)
        {
            Tracker.ST.buttonLocManager.simplerUIDisbale[0].enabled = true;
            Tracker.ST.buttonLocManager.simplerUIDisbale[1].enabled = true;
            Tracker.ST.buttonLocManager.simplerUIDisbale[2].enabled = true;
        }

    #region UI RESET

        //make party status
        for (int i = 0; i < Tracker.ST.partyController.partyMembers.Count; i++)
        {
            // One HUD slot is shown per party member by index, which requires ui_playerSlots to
            // hold at least as many entries as partyMembers.
            Tracker.ST.uiController.ui_playerSlots[i].gameObject.SetActive(true);
        }

        //fix player UI after returning to out of menu
        if (SceneController.sceneController.inMenu)
        {
            // gatherLocsFromMenu and locsFromMenu are paired by index, so each element goes back
            // to the stored anchored position with the same index.
            for (int i = 0; i < Tracker.ST.buttonLocManager.gatherLocsFromMenu.Count; i++)
            {
                Tracker.ST.buttonLocManager.gatherLocsFromMenu[i].GetComponent<RectTransform>().anchoredPosition = Tracker.ST.buttonLocManager.locsFromMenu[i];
            }

            for (int i = 0; i < Tracker.ST.buttonLocManager.swapBG.Count; i++)
            {
                // Every swapped background goes back to the regular sprite.
                Tracker.ST.buttonLocManager.swapBG[i].sprite = Tracker.ST.buttonLocManager.regularBG;
            }
        }
    }


    /// <summary>
    /// Hides the two-choice dialog and also turns the UI tutorial state off.
    /// </summary>
    public void CloseBinaryChoice()
    {
        print("Close Binary Choice");
        Tracker.ST.binaryChoiceController.gameObject.SetActive(false);
        Tracker.ST.uiController.SetTutorialState(false);
    }

    /// <summary>
    /// Copies live game state into the underscore fields and _myVariables, the reverse of what
    /// LoadData reads back. Nothing is written to disk here.
    /// </summary>
    public void GatherTransferData()
    {
        // The invoker counts are cleared and then rebuilt with one entry per child of
        // universalInvoker, in child order. Restoring them only lines up if the children keep that
        // order.
        _myVariables.invokerActivationCounts.Clear();
        _myVariables.tooltipAlerts = Tracker.ST.messageQueuer.tooltipAlerts;
        _myVariables.tooltipPointers = Tracker.ST.messageQueuer.tooltipPointers;
        _myVariables.goldCoins = partyController.goldCoins;
        _myVariables.hidden = Tracker.ST.playerController.myEntityController.entityState.hidden;

        // A scene's day or night clip name is recorded only when that source has a clip and an
        // original clip is known; otherwise the earlier name is kept.
        if (SceneController.sceneController.musicController.dayMusicSource.clip != null)
        {
            if (SceneController.sceneController.musicController.dayMusicClipOriginal)
            {
                SceneController.sceneController.thisScene.dayClipName = SceneController.sceneController.musicController.dayMusicClipOriginal.name;
            }
        }
        if (SceneController.sceneController.musicController.nightMusicSource.clip != null)
        {
            if (SceneController.sceneController.musicController.nightMusicClipOriginal != null)
            {
                SceneController.sceneController.thisScene.nightClipName = SceneController.sceneController.musicController.nightMusicClipOriginal.name;
            }
        }

        int i = 0;
        foreach (Transform child in Tracker.ST.universalInvoker.transform)
        {
            _myVariables.invokerActivationCounts.Add(child.GetComponent<Invoker>().activationCount);
            i += 1;
        }
        #region CONTAINER DATA
        containerDataHandler = SceneController.sceneController.containerDataHandler;
        #endregion



        #region SceneData
        _sceneName = SceneController.sceneController.sceneName;
        #endregion

        #region PlayerData
        // The player position is stored through _myVariables, not the top-level _playerLocation
        // fields that LoadData reads.
        _myVariables._playerLocationX = thePlayer.transform.position.x;
        _myVariables._playerLocationY = thePlayer.transform.position.y;
        _myVariables._playerLocationZ = thePlayer.transform.position.z;
        #endregion

        // Start for ITEMS
        #region items
        _inventoryItems.Clear();
        // Both inventory lists are cleared and refilled from the party, so they are separate lists
        // holding the same items. Later changes to the party's lists do not change which items
        // they contain.
        _inventoryItemsSB.Clear();
        foreach (ItemBase itemBase in partyController.inventoryItems)
        {
            _inventoryItems.Add(itemBase);
        }
        foreach (StashBase itemBase in partyController.inventoryItemsSB)
        {
            _inventoryItemsSB.Add(itemBase);
        }
        #endregion

        #region Hero Units
        for (int j = 0; j < _heroBase.Count; j++)
        {
            // Each saved hero is paired with allCharacterStats by index, which requires the two
            // lists to follow the same order.
            RegisterHero(_heroBase[j], partyController.allCharacterStats[j]);
        }
        #endregion


        _myVariables._flipX = Tracker.ST.playerController.mySpriteRenderer.flipX;

        _myVariables._torchStatus = toggleLight.torchStatus;
        _myVariables._currentTimeOfDay = dayNightController.currentTimeOfDay;
        // Global time and play time are stored as float values in the variables record.
        _myVariables._globalTime = (float)dayNightController.globalTime;
        _myVariables._playTime = (float)dayNightController.playTime;
        _myVariables._daysPassed = dayNightController.daysPassed;
        _myVariables._dayTime = dayNightController.dayTime;
        _myVariables._nightTime = dayNightController.nightTime;
        // The location state is stored by its ToString name through SetSceneType.
        _myVariables.SetSceneType(dayNightController.m_locationState.ToString());
        _myVariables._dayNightLog = dayNightController.dayNightLog;
        _myVariables.tooltipNum = uiController.tooltipNum;
        _myVariables.infoTipNum = uiController.infoTipNum;
        _myVariables.detailedInfoTipNum = uiController.detailedInfoTipNum;
        _questNum = uiController.questNum;


        // The current scene's record is looked up by name. It then receives the entity locations
        // and the global time at the moment of gathering.
        SceneBase mySceneBase = Parser.GetScene(_lookupScene, SceneController.sceneController.sceneName);


        containerDataHandler.GetLocationsOfEntities(mySceneBase);



        mySceneBase.oldSceneGlobalTime = (float)dayNightController.globalTime;

        SceneController.sceneController.GrowPlants(0, false);
        SceneController.sceneController.ReconcileFogTiles(false);

        Tracker.ST.gameVariables.myVariables.infoBases = Tracker.ST.uiController.infoController.infoBase;

        // When the party is camping, one X and one Y position is recorded per party member. Each
        // list is created if it is null, or cleared otherwise, so both stay paired by index with
        // partyMembers.
        if(Tracker.ST.toggleLight.camping)
        {
            Tracker.ST.gameVariables.myVariables.savedInCamp = true;
            if(Tracker.ST.gameVariables.myVariables.sittingIndexX == null)
            {
                Tracker.ST.gameVariables.myVariables.sittingIndexX = new List<float>();
            }
            else
            {
                Tracker.ST.gameVariables.myVariables.sittingIndexX.Clear();
            }
            if(Tracker.ST.gameVariables.myVariables.sittingIndexY == null)
            {
                Tracker.ST.gameVariables.myVariables.sittingIndexY = new List<float>();
            }
            else
            {
                Tracker.ST.gameVariables.myVariables.sittingIndexY.Clear();
            }
            for(int k = 0; k < Tracker.ST.partyController.partyMembers.Count; k++)
            {
                Tracker.ST.gameVariables.myVariables.sittingIndexX.Add(Tracker.ST.partyController.partyMembers[k].transform.position.x);
                Tracker.ST.gameVariables.myVariables.sittingIndexY.Add(Tracker.ST.partyController.partyMembers[k].transform.position.y);
            }
        }
    }

    #endregion

    // A save holds only the game's own classes, their lists and arrays, and plain values; any other type is refused before it is made.
    class SaveFileBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// The type is resolved from its name plus assembly name through Type.GetType. If it cannot
        /// be resolved, or IsSaveType refuses it, a SerializationException is thrown and leaves
        /// Deserialize in LoadData.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsSaveType(type))
            {
                throw new System.Runtime.Serialization.SerializationException("Not a save file type: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Works through the type recursively. An array is checked by its element type, and a
        /// generic type passes only as List&lt;T&gt; with an allowed T. Example:
        /// List&lt;ItemBase[]&gt; is a List&lt;&gt;, then ItemBase[] reduces to ItemBase from the
        /// game's own assembly, so it passes.
        /// </summary>
        static bool IsSaveType(System.Type type)
        {
            if (type.IsArray)
            {
                return IsSaveType(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                return type.GetGenericTypeDefinition() == typeof(List<>) && IsSaveType(type.GetGenericArguments()[0]);
            }
            // Any other type must come from the assembly that defines TransferData, be a
            // primitive, or be string. Dictionary<string, int>, Nullable<T>, decimal and
            // UnityEngine structs are refused.
            return type.Assembly == typeof(TransferData).Assembly || type.IsPrimitive || type == typeof(string);
        }
    }
}
