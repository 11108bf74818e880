/*
 * Runs the new-game character creation screen and a group of menu, save-slot, hero-record and
 * spell-cleanup helpers on the shared Database component. Trait and ability picks are stored in
 * startingTraitSelected and startingAbilitiesSelected, each pick updates button sprites and texts,
 * and CheckAcceptConditions then decides whether the accept button can be pressed.
 * CloseCharacterCreationUI clears the picks and hands control back to the main menu and any held
 * tutorial. RegisterHero and CopyHeroValues move stats and skills between a live EntityStats and
 * the serializable HeroBase record, in opposite directions. Other systems are reached through
 * Tracker.ST and SceneController.sceneController rather than through direct references.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System;
using System.Linq;
using UnityEngine.EventSystems;

public partial class Database : MonoBehaviour
{
    #region PUBLIC_VARIABLES
    public string _savingOrLoading = "Load";

    /// <summary>
    /// Resets the creation screen so the next opening starts with an empty trait and empty ability
    /// slots. It lowers the trait and ability menu flags, hides the creation UI and the binary
    /// choice dialog, restores the menu buttons and brings back whichever tutorial was put on hold.
    /// </summary>
    public void CloseCharacterCreationUI()
    {
        Tracker.ST.database.startingTrait = null;
        // Indexing slots 0 and 1 needs startingAbilitiesSelected to hold at least two entries;
        // with fewer, this line throws.
        Tracker.ST.database.startingAbilitiesSelected[0] = null;
        Tracker.ST.database.startingAbilitiesSelected[1] = null;
        Tracker.ST.tutorialManager.continueTutorialButton.gameObject.SetActive(false);
        Tracker.ST.gameVariables.traitMenuOpen = false;
        Tracker.ST.gameVariables.abilityMenuOpen = false;
        Tracker.ST.gameVariables.traitAbilitySelectionOpen = false;
        Tracker.ST.tutorialManager.suspendMode = false;
        uiController.characterCreationUI.SetActive(false);
        initiatingNewGame = false;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[9], 1 * Tracker.ST.settingsController.masterSoundVolume);
        Tracker.ST.binaryChoiceController.gameObject.SetActive(false);

        // Upper-left buttons come back only once a party exists. Index 1 also needs loreEnabled,
        // and every other index is shown without a check. Example: with four buttons and
        // loreEnabled false, indices 0, 2 and 3 are activated and index 1 keeps whatever state it
        // already had.
        if (partyController.partyMembers.Count > 0)
        {
            for (int i = 0; i < uiController.upperLeftButtons.Count; i++)
            {
                if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled == true)
                {
                    uiController.upperLeftButtons[i].SetActive(true);
                }
                else if (i != 1)
                {
                    uiController.upperLeftButtons[i].SetActive(true);
                }
            }
        }

        // uiTutorials[3] is the tutorial that AskAboutCharCreationTutorial makes active, so it is
        // hidden here and activeTutorial falls back to onHoldTutorial.
        Tracker.ST.tutorialManager.uiTutorials[3].gameObject.SetActive(false);
        Tracker.ST.tutorialManager.gameObject.SetActive(false);
        Tracker.ST.tutorialManager.activeTutorial = Tracker.ST.tutorialManager.onHoldTutorial;
        // The held tutorial is re-shown only when it is not one of the UI tutorials; a held UI
        // tutorial becomes active again but stays hidden.
        if (Tracker.ST.tutorialManager.onHoldTutorial != null && !Tracker.ST.tutorialManager.uiTutorials.Contains(Tracker.ST.tutorialManager.onHoldTutorial))
        {
            Tracker.ST.tutorialManager.onHoldTutorial.gameObject.SetActive(true);
        }
        // Every click lock is released here, so the main menu responds to input again as soon as
        // the creation screen closes.
        SceneController.sceneController.inUITutorial = false;
        SceneController.sceneController.disableAllClicking = false;
        SceneController.sceneController.disableUIClicking = false;
        SceneController.sceneController.clickingDeactivated = false;
        Tracker.ST.uiController.settingsUIElements[0].gameObject.SetActive(true);
        Tracker.ST.uiJoystickController.SetWindowState("MainMenu");
        Tracker.ST.database.acceptButton.interactable = false;
        SetMenuButtons();

    }

    /// <summary>
    /// Commits the trait being previewed in startingTrait. An animal-only trait returns at once,
    /// before any flags or focus change. A null or empty actualName skips the commit, but the menu
    /// flags are still lowered, the highlighter is still refocused and the accept check still runs.
    /// </summary>
    public void SelectTrait()
    {
        if (startingTrait.usableOnlyByAnimals == true)
        {
            return;
        }
        Tracker.ST.uiJoystickController.ResetHJoystickHighlights(null);
        if (startingTrait.actualName != null && startingTrait.actualName != "")
        {
            fistTraitChosen = true;
            startingTraitSelected = startingTrait;
            if (startingTraitSelected.actualName != "")
            {
                // The icon comes from Resources/Abilities/<actualName>. If no sprite has that
                // path, Resources.Load returns null and the image is left blank.
                selectTraitButton.gameObject.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + startingTraitSelected.actualName);
            }
            selectTraitButton.gameObject.transform.GetChild(2).GetComponent<Text>().text = startingTraitSelected.displayName;
            // Child 4 of the panel's first child turns on only when every stat point is spent and
            // both ability slots are marked chosen. Example: with both abilities picked but
            // statPoints at 1, it stays off.
            uiController.characterCreationUI.transform.GetChild(0).transform.GetChild(4).gameObject.GetComponent<Button>().interactable = uiController.statPoints == 0 && firstAbilityChosen && secondAbilityChosen;
            uiController.skillSelectionMenu.SetActive(false);
        }

        Tracker.ST.gameVariables.traitMenuOpen = false;
        Tracker.ST.gameVariables.traitAbilitySelectionOpen = false;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[15], 1 * Tracker.ST.settingsController.masterSoundVolume);

        // If the binary choice dialog is still open, focus moves to its button list. Otherwise the
        // window state becomes "CharacterCreate" with the new-game list. In both cases the
        // highlighter target is selectTraitButton.
        if (Tracker.ST.binaryChoiceController.gameObject.activeSelf == true)
        {
            print("Setting Binary Choice Buttons 2");
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.binaryChoiceButtons;
            Tracker.ST.buttonHighlighter.myTarget = selectTraitButton.gameObject;
            // The highlight frame is shown only for controller or WASD navigation; mouse users get
            // the target set but no visible frame.
            if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
            {
                if (Tracker.ST.buttonHighlighter.myTarget)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
        else
        {
            print("Setting New Character Buttons");
            Tracker.ST.uiJoystickController.SetWindowState("CharacterCreate");
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.newGameButtons;
            Tracker.ST.buttonHighlighter.myTarget = selectTraitButton.gameObject;
            if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
            {
                if (Tracker.ST.buttonHighlighter.myTarget)
                {
                    Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                }
            }
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
        Tracker.ST.uiController.buyingTraits = false;
        Tracker.ST.uiController.lookingAtTraits = false;
        Tracker.ST.uiController.lookingAtNewAbilities = false;
        Tracker.ST.uiController.lastSetSkillScroll = 1;
        // Runs last, after startingTraitSelected has been updated, so the accept button reflects
        // the new trait.
        CheckAcceptConditions();
    }

    /// <summary>
    /// Only changes acceptButton. The first two checks can only switch it off, and the third can
    /// only switch it on. Because the third runs last, it decides the result whenever it applies.
    /// When none of the checks match, the button keeps its previous state.
    /// </summary>
    public void CheckAcceptConditions()
    {
        if (startingAbilitiesSelected.Count < 2 || startingAbilitiesSelected[0] == null
            || startingAbilitiesSelected[0].skillName != null || startingAbilitiesSelected[1] == null
            || startingAbilitiesSelected[1].skillName != null)
        {
            acceptButton.interactable = false;
        }
        if (startingTraitSelected == null || startingTraitSelected.assignmentIdentifier == "")
        {
            acceptButton.interactable = false;
        }
        // Enabling needs two non-empty skill names, a startingTrait with a non-empty actualName
        // and zero statPoints. Example: slots "A" and "B", trait "X" and statPoints 0 give an
        // enabled button; the same picks with statPoints 2 leave the button as the earlier checks
        // set it.
        if (startingAbilitiesSelected != null && startingAbilitiesSelected.Count == 2 && startingAbilitiesSelected[0] != null
            && startingAbilitiesSelected[0].skillName != "" && startingAbilitiesSelected[1] != null && startingAbilitiesSelected[1].skillName != "")
        {
            print("llll " + startingAbilitiesSelected[0].skillName);
            print("llll " + startingAbilitiesSelected[1].skillName);
            if (startingTrait != null && startingTrait.actualName != "" && Tracker.ST.uiController.statPoints == 0)
            {
                Tracker.ST.database.acceptButton.interactable = true;
            }
        }

    }

    /// <summary>
    /// whichOne must be 0 or 1. otherIndex = |whichOne − 1| maps 0 to 1 and 1 to 0. On
    /// selectAbilitiesButton, children 0 and 1 are the slot icons and children 3 and 5 are the slot
    /// names.
    /// </summary>
    public void SelectAbility(int whichOne)
    {
        int otherIndex = Mathf.Abs(whichOne - 1);
        // A preview with an empty or null skillName leaves the slot and its flags untouched. The
        // slot icon on the next branch-free line is still reloaded from that name.
        if (startingAbility.skillName != null && startingAbility.skillName != "")
        {
            if (whichOne == 0)
            {
                firstAbilityChosen = true;
                selectAbilitiesButton.transform.GetChild(3).GetComponent<Text>().text = startingAbility.skill_Text;

            }
            else
            {
                secondAbilityChosen = true;
                selectAbilitiesButton.transform.GetChild(5).GetComponent<Text>().text = startingAbility.skill_Text;
            }
            startingAbilitiesSelected[whichOne] = startingAbility;
            selectAbilityButtons[whichOne].gameObject.transform.GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + startingAbility.skillName);
        }
        selectAbilitiesButton.transform.GetChild(whichOne).GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/" + startingAbility.skillName);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[15], 1 * Tracker.ST.settingsController.masterSoundVolume);
        // Runs before the duplicate check, so the skill list greys out whatever the slots hold at
        // this moment.
        DisableSelectedAbilities();
        // The same skill cannot sit in both slots. Example: slot 0 holds "Fire" and "Fire" is
        // picked for slot 1, so slot 0 is cleared. Its text child is 3 + 0 × 2 = 3 and its icons
        // go back to emptySlot; for otherIndex 1 the text child would be 3 + 1 × 2 = 5.
        if (startingAbilitiesSelected[otherIndex] != null && startingAbilitiesSelected[whichOne] != null && startingAbilitiesSelected[otherIndex].skillName == startingAbilitiesSelected[whichOne].skillName)
        {
            startingAbilitiesSelected[otherIndex] = null;
            selectAbilitiesButton.transform.GetChild(3 + (otherIndex * 2)).GetComponent<Text>().text = "<choose an ability>";
            selectAbilitiesButton.transform.GetChild(otherIndex).GetComponent<Image>().sprite = emptySlot;
            selectAbilityButtons[otherIndex].gameObject.transform.GetChild(2).GetComponent<Image>().sprite = emptySlot;
        }
        // While either slot is unchosen, the controller highlighter returns to the parent of
        // itemHighlighter so picking can continue without a mouse.
        if (firstAbilityChosen == false || secondAbilityChosen == false)
        {
            if (Tracker.ST.uiController.itemHighlighter)
            {
                Tracker.ST.uiJoystickController.buttonHighlighter.myTarget = Tracker.ST.uiController.itemHighlighter.transform.parent.gameObject;
                Tracker.ST.uiJoystickController.buttonHighlighter.AdaptToObjectSize(Tracker.ST.uiJoystickController.buttonHighlighter.myTarget, true);
            }
        }
    }
    /// <summary>
    /// Greys out every skill button in newSkillsTabHolder whose object name, after the first '_',
    /// matches a selected skill. Example: a button named "Skill_Fire" gives "Fire". A name with no
    /// '_' splits into one element, and skillIndex[1] then throws.
    /// </summary>
    public void DisableSelectedAbilities()
    {
        List<int> elementDisableTracker = new List<int>();
        // Buttons are re-enabled inside the collection pass and disabled only after all slots are
        // scanned. Disabling inside the pass would let the second slot's re-enable undo the first
        // slot's disable. If both slots are null, nothing is re-enabled.
        for (int j = 0; j < startingAbilitiesSelected.Count; j++)
        {
            if (startingAbilitiesSelected[j] != null)
            {
                for (int i = 0; i < Tracker.ST.uiController.newSkillsTabHolder.childCount; i++)
                {
                    Tracker.ST.uiController.newSkillsTabHolder.GetChild(i).GetChild(0).GetComponent<Button>().interactable = true;
                    string[] skillIndex = Tracker.ST.uiController.newSkillsTabHolder.GetChild(i).GetChild(0).gameObject.name.Split('_');
                    print(skillIndex[1]);
                    if (startingAbilitiesSelected[j].skillName == skillIndex[1])
                    {
                        elementDisableTracker.Add(i);
                    }
                }
            }
        }
        for (int k = 0; k < elementDisableTracker.Count; k++)
        {
            Tracker.ST.uiController.newSkillsTabHolder.GetChild(elementDisableTracker[k]).GetChild(0).GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Writes the live EntityStats into the HeroBase and stores it in _heroBaseCollection at the
    /// index Parser.GetHeroNum returns for originalName. The int casts truncate, so a stat of 12.9
    /// is stored as 12.
    /// </summary>
    public void RegisterHero(HeroBase hereToRegister, EntityStats characterStats)
    {
        print("Registering: " + characterStats.gameObject.name);
        hereToRegister.LVL = (int)characterStats.LVL;
        hereToRegister.STR = (int)characterStats.STR;
        hereToRegister.AGI = (int)characterStats.AGI;
        hereToRegister.SPI = (int)characterStats.SPI;
        hereToRegister.MND = (int)characterStats.MND;
        hereToRegister.RES = (int)characterStats.RES;
        hereToRegister.SPD = (int)characterStats.SPD;
        hereToRegister.enhancedSTR = (int)characterStats.enhancedSTR;
        hereToRegister.enhancedAGI = (int)characterStats.enhancedAGI;
        hereToRegister.enhancedSPI = (int)characterStats.enhancedSPI;
        hereToRegister.enhancedMND = (int)characterStats.enhancedMND;
        hereToRegister.enhancedRES = (int)characterStats.enhancedRES;
        hereToRegister.enhancedSPD = (int)characterStats.enhancedSPD;
        hereToRegister.maxHP = (int)characterStats.maxHP;
        hereToRegister.hitPoints = (int)characterStats.hitPoints;
        hereToRegister.maxMP = (int)characterStats.maxMP;
        hereToRegister.manaPoints = (int)characterStats.manaPoints;
        hereToRegister.experiencePoints = (int)characterStats.experiencePoints;
        hereToRegister.skillPoints = characterStats.skillPoints;
        hereToRegister.abilityPoints = characterStats.abilityPoints;
        hereToRegister.traitPoints = characterStats.traitPoints;
        hereToRegister.myQuickChoices = characterStats.myQuickChoices;
        hereToRegister.mySkills = characterStats.skillsHolder.mySkills;
        hereToRegister.myAbilities = characterStats.skillsHolder.myAbilities;
        hereToRegister.mySpells = characterStats.skillsHolder.mySpells;
        hereToRegister.myTraits = characterStats.skillsHolder.myTraits;
        // Both item lists are emptied first. Only the standard list is refilled, from equipment
        // slots, so carried items stay empty after registering.
        hereToRegister.myStandardItems.Clear();
        hereToRegister.myCarriedItems.Clear();
        hereToRegister.statChangeBase = characterStats.statChangeBase;

        hereToRegister.entityState = characterStats.entityController.entityState;

        // The loop reads exactly 12 equipment children. With fewer present, RegenerateEquipSetup
        // is called first so GetChild(i) has slots to read.
        if (characterStats.equipmentHolder.transform.childCount < 12)
        {
            partyController.RegenerateEquipSetup(characterStats);
        }
        for (int i = 0; i < 12; i++)
        {
            hereToRegister.myStandardItems.Add(characterStats.equipmentHolder.transform.GetChild(i).GetComponent<ItemHolder>().itemBase);
        }

        _heroBaseCollection[Parser.GetHeroNum(_heroBaseCollection, hereToRegister.originalName)] = hereToRegister;
    }

    /// <summary>
    /// Loads a HeroBase record into a live EntityStats, the reverse of RegisterHero. Enhanced
    /// stats, items, statChangeBase and entityState are not copied in this direction.
    /// </summary>
    public void CopyHeroValues(HeroBase heroToCopy, EntityStats characterStats)
    {
        //VARIABLES
        if (heroToCopy.myRevisedStartingAbilities == null)
        {
            // Guarantees characterStats receives a list instead of null, and the new list is also
            // kept on the hero record.
            heroToCopy.myRevisedStartingAbilities = new List<string>();
        }
        characterStats.myRevisedStartingAbilities = heroToCopy.myRevisedStartingAbilities;
        characterStats.LVL = heroToCopy.LVL;
        characterStats.STR = heroToCopy.STR;
        characterStats.AGI = heroToCopy.AGI;
        characterStats.SPI = heroToCopy.SPI;
        characterStats.MND = heroToCopy.MND;
        characterStats.RES = heroToCopy.RES;
        characterStats.SPD = heroToCopy.SPD;
        characterStats.maxHP = heroToCopy.maxHP;
        characterStats.hitPoints = heroToCopy.hitPoints;
        characterStats.maxMP = heroToCopy.maxMP;
        characterStats.manaPoints = heroToCopy.manaPoints;
        characterStats.experiencePoints = heroToCopy.experiencePoints;
        characterStats.skillPoints = heroToCopy.skillPoints;
        characterStats.abilityPoints = heroToCopy.abilityPoints;
        characterStats.traitPoints = heroToCopy.traitPoints;
        characterStats.myQuickChoices = heroToCopy.myQuickChoices;
        characterStats.skillsHolder.mySkills = heroToCopy.mySkills;
        characterStats.skillsHolder.myAbilities = heroToCopy.myAbilities;
        characterStats.skillsHolder.mySpells = heroToCopy.mySpells;
        characterStats.skillsHolder.myTraits = heroToCopy.myTraits;
    }

    public void ClearSpellData()
    {
        Tracker.ST.spellDetails.StopAllSpellRoutines();
        if (Tracker.ST.spellDetails.lightIE != null)
        {
            StopCoroutine(Tracker.ST.spellDetails.lightIE);
            // Removes every child named "LightSpell". Destroy takes effect at the end of the
            // frame, so childCount and the child indexes stay stable while this loop runs.
            for (int i = 0; i < Tracker.ST.player.transform.childCount; i++)
            {
                if (Tracker.ST.player.transform.GetChild(i).name == "LightSpell")
                {
                    Destroy(Tracker.ST.player.transform.GetChild(i).gameObject);
                }
            }
        }
        // Null entries are skipped because StopCoroutine is given each stored routine directly.
        for (int i = 0; i < Tracker.ST.spellDetails.environmentConditionSpells.Count; i++)
        {
            if (Tracker.ST.spellDetails.environmentConditionSpells[i] != null)
            {
                StopCoroutine(Tracker.ST.spellDetails.environmentConditionSpells[i]);
            }
        }

        Tracker.ST.spellDetails.humidityRunning = false;

        Tracker.ST.toggleLight.alternateLightStatus = false;
        Tracker.ST.spellDetails.humidityTimer = 1;
        Tracker.ST.spellDetails.lightTimer = 1;
        Tracker.ST.spellDetails.telekinesisRange = 0;
        // Destroys spell objects back to front and skips entries Unity already reports as
        // destroyed. The list is cleared afterwards so no stale references remain.
        for (int i = Tracker.ST.spellDetails.objectSpells.Count - 1; i > -1; i--)
        {
            if (Tracker.ST.spellDetails.objectSpells[i] != null)
            {
                Destroy(Tracker.ST.spellDetails.objectSpells[i]);
            }
        }
        Tracker.ST.spellDetails.objectSpells.Clear();
    }

    /// <summary>
    /// Reads the PlayerPrefs string under "Save" + saveIndex + appender; for example, index 3 with
    /// appender "Time" reads "Save3Time". Returns an empty string when the key is absent.
    /// </summary>
    public string GetPrefSaveTime(GameObject buttonToCheck, string appender, int childIndex, int saveIndex)
    {
        string timeSaved = "";
        print("Save Index: " + saveIndex + appender);
        if (PlayerPrefs.HasKey("Save" + saveIndex + appender))
        {
            timeSaved = PlayerPrefs.GetString("Save" + saveIndex + appender);
            print(timeSaved);
            string[] timeSaveTemp = timeSaved.Split(' ');
            print(timeSaved);
        }
        return timeSaved;
    }

    /// <summary>
    /// Toggles restore mode and always cancels delete mode, so the two modes are never on together.
    /// Entering restore mode tints the first child of saveLoadRect cyan and opens the "Restore"
    /// popup. Leaving it resets the tint to white.
    /// </summary>
    public void PrepToRestor()
    {
        deleting = false;
        if (restoring == false)
        {
            restoring = true;
            Tracker.ST.uiController.saveLoadRect.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(0, 1, 1, 1);
            EnablePopUp("Restore");
        }
        else
        {
            restoring = false;
            Tracker.ST.uiController.saveLoadRect.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }
    }

    /// <summary>
    /// Toggles delete mode and always cancels restore mode. Entering it saves _savedIndex into
    /// _saveIndexHolder, changes the label and tints the frame red. Leaving only resets the tint,
    /// so the label keeps "Delete Game".
    /// </summary>
    public void PrepToDelete()
    {
        restoring = false;
        if (deleting == false)
        {
            deleting = true;
            _saveIndexHolder = _savedIndex;
            uiController.saveLoadText.text = "Delete Game";
            Tracker.ST.uiController.saveLoadRect.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1, 0, 0, 1);
        }
        else
        {
            deleting = false;
            Tracker.ST.uiController.saveLoadRect.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }
    }

    /// <summary>
    /// Maps buttonLineUp slots to feature flags: 1 search, 2 camp, 3 hand, 4 talent, 5 map, 6
    /// stealth. Slot 0 is not touched.
    /// </summary>
    public void SetMenuButtonsAvailable()
    {
        Tracker.ST.uiController.buttonLineUp[5].SetActive(Tracker.ST.gameVariables.myVariables.mapEnabled);
        Tracker.ST.uiController.buttonLineUp[6].SetActive(Tracker.ST.gameVariables.myVariables.stealthEnabled);
        Tracker.ST.uiController.buttonLineUp[1].SetActive(Tracker.ST.gameVariables.myVariables.searchEnabled);
        Tracker.ST.uiController.buttonLineUp[3].SetActive(Tracker.ST.gameVariables.myVariables.handEnabled);
        Tracker.ST.uiController.buttonLineUp[2].SetActive(Tracker.ST.gameVariables.myVariables.campEnabled);
        Tracker.ST.uiController.buttonLineUp[4].SetActive(Tracker.ST.gameVariables.myVariables.talentEnabled);
    }

    #endregion PUBLIC_VARIABLES
    #region PRIVATE_VARIABLES

    public TransferData saveAnyalyzer = new TransferData();
    public Vector3 startPos = new Vector3(9, -1, -1);

    public List<int> usableList = new List<int>();
    public int _numberIterator = 20;

    /// <summary>
    /// The leading slash lets these strings follow a directory path directly. Example:
    /// currentDataPath + "/SAVEGAME" + 3 + ".xml".
    /// </summary>
    public string SAVE_FILE = "/SAVEGAME";
    public string FILE_EXTENSION = ".xml";

    public string originalDataPath = "";
    public string currentDataPath = "";

    public List<ItemBase> _inventoryItems = new List<ItemBase>();
    public List<StashBase> _inventoryItemsSB = new List<StashBase>();

    public List<TraitBase> _knownMonsterTypes = new List<TraitBase>();
    public List<TraitBase> _knownMonsterBodies = new List<TraitBase>();
    public List<MonsterBase> _knownMonsters = new List<MonsterBase>();

    public List<HeroBase> _heroBase = new List<HeroBase>();
    /// <summary>
    /// RegisterHero overwrites entries in place using the index Parser.GetHeroNum finds by
    /// originalName.
    /// </summary>
    public List<HeroBase> _heroBaseCollection = new List<HeroBase>();

    public List<string> _joinedHeroes = new List<string>();
    public List<SceneBase> _lookupScene = new List<SceneBase>();


    public int charSexIndex = 1;

    public List<string> availableSkills = new List<string>();

    public List<QuestBase> _myQuests = new List<QuestBase>();

    public List<RecipeList> _myRecipes = new List<RecipeList>();

    public VariableBase _myVariables = new VariableBase();

    #endregion PRIVATE_VARIABLES

    public int introTraitPoints = 1;
    public int introAbilityPoints = 2;
    #region PUBLIC_AGENTS
    /// <summary>
    /// Static, so one instance is shared by every Database instance.
    /// </summary>
    public static TransferData transferData = new TransferData();
    #endregion PUBLIC_AGENTS
    public int lastSaveChanged = 99;
    public string deletedPath = "";

    public void ResolveNewHighlightTarget()
    {
        StartCoroutine(ResolveNewHighlightTargetIE());
    }

    /// <summary>
    /// Waits until the end of the frame so UI changes made this frame have taken effect. Then, only
    /// if the highlighter has no target, it picks the first entry in objectsList that is not null
    /// or destroyed and stops there.
    /// </summary>
    public IEnumerator ResolveNewHighlightTargetIE()
    {
        yield return new WaitForEndOfFrame();
        if (!Tracker.ST.buttonHighlighter.myTarget)
        {
            for (int i = 0; i < Tracker.ST.uiJoystickController.objectsList.Count; i++)
            {
                if (Tracker.ST.uiJoystickController.objectsList[i])
                {
                    Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[i];
                    Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.uiJoystickController.objectsList[i], true);
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// For save slots 0 through 11, copies each save XML and its screenshot PNG from two older
    /// config folders into currentDataPath, overwriting existing files. The folders are under
    /// HOME/.config/unity3d and under XDG_CONFIG_HOME. The XDG copies run after the HOME copies, so
    /// when a slot exists in both places, the XDG file is the one kept. An unset variable is null
    /// and joins the path as an empty string.
    /// </summary>
    public void RestoreSteamDeckOld()
    {
        string homePath = Environment.GetEnvironmentVariable("HOME");
        string xdgPath = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        for (int i = 0; i < 12; i++)
        {
            if (File.Exists(homePath + "/.config/unity3d" +
  SAVE_FILE + i.ToString() + FILE_EXTENSION))
            {
                File.Copy(homePath + "/.config/unity3d" + SAVE_FILE + i.ToString() + FILE_EXTENSION,
                currentDataPath + SAVE_FILE + i.ToString() + FILE_EXTENSION, true);
            }
            if (File.Exists(homePath + "/.config/unity3d" +
SAVE_FILE + "saveScreenshot" + i.ToString() + ".PNG"))
            {
                File.Copy(homePath + "/.config/unity3d" + SAVE_FILE + "saveScreenshot" + i.ToString() + ".PNG",
                currentDataPath + SAVE_FILE + "saveScreenshot" + i.ToString() + ".PNG", true);
            }

            if (File.Exists(xdgPath + "/unity3d/Example Studio/Caves of Lore" +
            SAVE_FILE + i.ToString() + FILE_EXTENSION))
            {
                File.Copy(xdgPath + "/unity3d/Example Studio/Caves of Lore" + SAVE_FILE + i.ToString() + FILE_EXTENSION,
                currentDataPath + SAVE_FILE + i.ToString() + FILE_EXTENSION, true);
            }
            if (File.Exists(xdgPath + "/unity3d/Example Studio/Caves of Lore" +
SAVE_FILE + "saveScreenshot" + i.ToString() + ".PNG"))
            {
                File.Copy(xdgPath + "/unity3d/Example Studio/Caves of Lore" + SAVE_FILE + "saveScreenshot" + i.ToString() + ".PNG",
                currentDataPath + SAVE_FILE + "saveScreenshot" + i.ToString() + ".PNG", true);
            }
        }
        // Hides the allSteamDeck object once the copy loop has finished.
        allSteamDeck.gameObject.SetActive(false);
    }

    /// <summary>
    /// Offers the tutorial only when no tutorial container child other than index 0 is active, so
    /// this prompt never opens over a running tutorial. Otherwise it makes uiTutorials[3] the
    /// active tutorial, sets up floatingTrigger, opens the binary choice, then clears inputName.
    /// </summary>
    public void AskAboutCharCreationTutorial()
    {
        if (SceneController.sceneController.containerDataHandler != null)
        {
            if (SceneController.sceneController.containerDataHandler.tutorialContainer != null)
            {
                for (int i = 0; i < SceneController.sceneController.containerDataHandler.tutorialContainer.childCount; i++)
                {
                    if (i != 0)
                    {
                        if (SceneController.sceneController.containerDataHandler.tutorialContainer.GetChild(i).gameObject.activeSelf == true)
                        {
                            return;
                        }
                    }
                }
            }
        }

        Tracker.ST.tutorialManager.activeTutorial = Tracker.ST.tutorialManager.uiTutorials[3];

        Tracker.ST.floatingTrigger.inputInt = 5;
        Tracker.ST.floatingTrigger.inputName = "OpenATutorialTutorial";

        Tracker.ST.binaryChoiceController.questionText.text = "Would you like to complete the Tutorial?";

        Tracker.ST.floatingTrigger.ActivateBinaryChoice();
        Tracker.ST.floatingTrigger.inputName = "";
        SetCharCreationButtons();
    }

    /// <summary>
    /// Mailto links are ignored on the Linux player. Other links are opened through
    /// Application.OpenURL.
    /// </summary>
    public void OpenURL(string thisURL)
    {
        if (Application.platform == RuntimePlatform.LinuxPlayer && thisURL.Contains("mailto"))
        {
            return;
        }

        // When errors have been logged, a mailto link gets a body made of each logged error,
        // followed by the version text and the platform enum name, for example "LinuxPlayer".
        if (Tracker.ST.gameVariables.errorsLogged.Count > 0 && thisURL.Contains("mailto"))
        {
            thisURL += "&body=ENTER YOUR MESSAGE HERE     ";
            for (int i = 0; i < Tracker.ST.gameVariables.errorsLogged.Count; i++)
            {
                thisURL = thisURL + 20.ToString() + Tracker.ST.gameVariables.errorsLogged[i];
            }
            thisURL = thisURL + 20.ToString();
            thisURL = thisURL + "    Version: " + versionNumber.text + " " + Application.platform;
        }
        print("Opening URL: " + thisURL);
        Application.OpenURL(thisURL);
    }

}

/// <summary>
/// Serializable record of a named exit and its x/y position.
/// </summary>
[System.Serializable]
public class ExitBase
{
    public string exitName;
    public float exitX;
    public float exitY;
}

/// <summary>
/// Serializable hero record. RegisterHero fills it from EntityStats and CopyHeroValues reads it
/// back. Stats are ints here, while EntityStats values are cast into them.
/// </summary>
[System.Serializable]
public class HeroBase
{
    /// <summary>
    /// This is the lookup key RegisterHero passes to Parser.GetHeroNum, so renaming goes through
    /// renamedName and leaves this field as it is.
    /// </summary>
    public string originalName;
    public string renamedName;
    public int LVL;
    public int STR;
    public int enhancedSTR;
    public int AGI;
    public int enhancedAGI;
    public int SPI;
    public int enhancedSPI;
    public int MND;
    public int enhancedMND;
    public float totalMND;
    public int RES;
    public int enhancedRES;
    public int SPD;
    public int enhancedSPD;
    public float modMaxAbilityLvl;
    public float modMaxSpellLvl;
    public int maxHP;
    public int hitPoints;
    public int maxMP;
    public int manaPoints;
    public int experiencePoints;
    public int skillPoints;
    public int abilityPoints;
    public int traitPoints;
    public bool sawSkillPoints;
    public bool sawAbilityPoints;
    public bool sawTraitPoints;
    public bool canJoinParty;
    public bool canBeDismissed;
    public bool waiting;
    public bool atKiosk;
    public bool flipX;
    public bool hasJoined;
    /// <summary>
    /// Unlike most lists here, this one has no initializer and stays null until something assigns
    /// it.
    /// </summary>
    public List<CommentBase> myComments;
    public int formationIndex;
    public int myTextureIndex = 1;
    public List<string> personalItemNames = new List<string>();
    public List<ItemBase> myStandardItems = new List<ItemBase>();
    public List<string> itemsMadeSoFar = new List<string>();
    public List<string> myOnceCarriedItems = new List<string>();
    public List<ItemBase> myCarriedItems = new List<ItemBase>();
    public List<string> myRevisedStartingAbilities = new List<string>();
    public float iconSize = 1;
    public List<string> arcaneLeaksFound = new List<string>();
    public ShopBase shopBase = new ShopBase();
    public List<SkillBase> mySkills = new List<SkillBase>();
    public List<AbilityBase> myAbilities = new List<AbilityBase>();
    public List<SpellBase> mySpells = new List<SpellBase>();
    /// <summary>
    /// Also has no initializer. RegisterHero and CopyHeroValues pass this reference along, so a
    /// null here stays null.
    /// </summary>
    public List<string> myQuickChoices;
    public List<string> unmetKeywords = new List<string>();
    public List<string> iKnowTheseWords = new List<string>();
    public List<string> beenAskedTheseWords = new List<string>();
    public List<string> whoHasBeenGreeted = new List<string>();
    public List<string> additionalQuestWords = new List<string>();
    public List<StatChangeBase> statChangeBase = new List<StatChangeBase>();
    public EntityState entityState;
    public List<TraitBase> myTraits = new List<TraitBase>();
}

/// <summary>
/// Pushes the stored settings into the settings sliders once, when this object first starts.
/// </summary>
public class ImplimentSettings : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Tracker.ST.settingsController.SetSliders();
    }

}
