/*
 * Implements two drag-and-drop swaps on the UI controller, both driven by the itemToSwap1 and
 * itemToSwap2 fields, which must hold the two slot objects before either method runs.
 * PerformCharacterSwap exchanges two party members across five parallel lists kept by the party
 * controller and the database. It then carries slot-based indices, positions, stealth, talents,
 * open menus and comments over to the new order. PerformFormationSwap exchanges two formation-grid
 * icons, restyles them from each hero's state, and writes the resulting layout into formationNames
 * and each hero's formationIndex.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
    public void PerformCharacterSwap()
    {
        // Swapping is blocked while a combat round is still running; it is allowed outside combat
        // or between rounds.
        if (SceneController.sceneController.inCombat && !SceneController.sceneController.combatCycler.roundOver)
        { return; }
        if (!ui_playerSlots.Contains(itemToSwap2))
        { return; }

        // battleResting becomes true when either swapped member is dead, and that only suppresses
        // the leader/rear comment at the end.
        bool battleResting = false;
        // The index of the character currently shown in the menu is recorded before the lists
        // change; 99 means it was not found.
        int statsInt = 99;
        if (Tracker.ST.partyController.allCharacterStats.Contains(characterStats))
        {
            statsInt = Tracker.ST.partyController.allCharacterStats.IndexOf(characterStats);
        }

        // The ticker and camera changes below happen before the slot range checks, so they take
        // effect even when the swap is abandoned by those checks.
        if (Tracker.ST.playerController.abilityTicker < 6)
        {
            Tracker.ST.uiController.abilityButtonImage.sprite = Tracker.ST.uiController.specialWaiting;
            Tracker.ST.playerController.abilityTicker = 6;
        }

        if (Tracker.ST.cameraController.zoomCoroutine != null)
        {
            Tracker.ST.cameraController.cameraIsZoomed = true;
            Tracker.ST.abilityDetails.TalentLannon();
        }

        int firstSlotIndex = ui_playerSlots.IndexOf(itemToSwap1);
        print(firstSlotIndex);
        int secondSlotIndex = ui_playerSlots.IndexOf(itemToSwap2);
        print(secondSlotIndex);

        // A slot beyond the current party size has no member, so swapping into an empty slot does
        // nothing further.
        if (firstSlotIndex > partyController.partyMembers.Count - 1) { return; }
        if (secondSlotIndex > partyController.partyMembers.Count - 1) { return; }
        if (partyController.allCharacterCC[firstSlotIndex].isDead) { battleResting = true; }
        if (partyController.allCharacterCC[secondSlotIndex].isDead) { battleResting = true; }

        // These slot-based indices follow the member, not the slot. Swapping slots 0 and 2 with
        // firstAidIndex 0 sets it to 2; an index matching neither slot is unchanged.
        if (Tracker.ST.gameVariables.myVariables.firstAidIndex == firstSlotIndex) { Tracker.ST.gameVariables.myVariables.firstAidIndex = secondSlotIndex; } else if (Tracker.ST.gameVariables.myVariables.firstAidIndex == secondSlotIndex) { Tracker.ST.gameVariables.myVariables.firstAidIndex = firstSlotIndex; }
        if (Tracker.ST.gameVariables.myVariables.musicIndex == firstSlotIndex) { Tracker.ST.gameVariables.myVariables.musicIndex = secondSlotIndex; } else if (Tracker.ST.gameVariables.myVariables.musicIndex == secondSlotIndex) { Tracker.ST.gameVariables.myVariables.musicIndex = firstSlotIndex; }
        if (Tracker.ST.gameVariables.myVariables.watchIndex == firstSlotIndex) { Tracker.ST.gameVariables.myVariables.watchIndex = secondSlotIndex; } else if (Tracker.ST.gameVariables.myVariables.watchIndex == secondSlotIndex) { Tracker.ST.gameVariables.myVariables.watchIndex = firstSlotIndex; }

        // The first slot's entries are saved so that all five parallel lists can be swapped in
        // step; letting them differ would pair one member with another member's stats or
        // controllers.
        GameObject originalMember = partyController.partyMembers[firstSlotIndex];
        EntityStats originalStats = partyController.allCharacterStats[firstSlotIndex];
        CombatController originalCombatController = partyController.allCharacterCC[firstSlotIndex];
        EntityController originalEntityController = partyController.allCharacterControllers[firstSlotIndex];
        HeroBase originalBase = database._heroBase[firstSlotIndex];

        if (Tracker.ST.toggleLight.camping == false)
        {
            // Runs before the swap, so the object moved is the one that is leader before the
            // change.
            partyController.partyMembers[0].transform.position = Tracker.ST.player.transform.position;
        }

        partyController.partyMembers[firstSlotIndex] = partyController.partyMembers[secondSlotIndex];
        partyController.allCharacterStats[firstSlotIndex] = partyController.allCharacterStats[secondSlotIndex];
        partyController.allCharacterCC[firstSlotIndex] = partyController.allCharacterCC[secondSlotIndex];
        partyController.allCharacterControllers[firstSlotIndex] = partyController.allCharacterControllers[secondSlotIndex];
        database._heroBase[firstSlotIndex] = database._heroBase[secondSlotIndex];

        partyController.partyMembers[secondSlotIndex] = originalMember;
        partyController.allCharacterStats[secondSlotIndex] = originalStats;
        partyController.allCharacterCC[secondSlotIndex] = originalCombatController;
        partyController.allCharacterControllers[secondSlotIndex] = originalEntityController;
        database._heroBase[secondSlotIndex] = originalBase;

        Image slot1 = itemToSwap1.GetComponent<Image>();
        Image slot2 = itemToSwap2.GetComponent<Image>();
        Sprite placeholderImage = slot1.sprite;
        slot1.sprite = slot2.sprite;
        slot2.sprite = placeholderImage;

        swappingCharacters = true;
        // The member now in the second slot is the one dragged from the first slot.
        currentCharacter = partyController.partyMembers[secondSlotIndex];

        ToggleAllTabs();

        partyController.SwapPlayerSprites();

        // If the new leader's entity is hidden, it is unhidden and stealth toggled; otherwise only
        // its hide value is recalculated.
        if (Tracker.ST.playerController.myEntityController.entityState.hidden)
        {
            Tracker.ST.playerController.myEntityController.entityState.hidden = false;
            Tracker.ST.playerController.ToggleStealth(playSound: true);
        }
        else
        {
            Tracker.ST.playerController.myEntityController.CalulateHideValue(true);
        }

        Tracker.ST.playerController.ActivateConstantIdling();

        UpdateSliders();
        UpdateIconColors();

        // Talents are reset only when the leader slot (index 0) takes part in the swap.
        if (secondSlotIndex == 0 || firstSlotIndex == 0) { Tracker.ST.abilityDetails.ResetTalents(); }

        currentCharacterName = currentCharacter.name;
        previousCharacterName = currentCharacterName;

        // A second stealth check runs after the sprite swap and UI refresh.
        if (Tracker.ST.playerController.myEntityController.entityState.hidden)
        {
            Tracker.ST.playerController.ToggleStealth(playSound: true);
        }

        partyController.PromoteLeader();

        if (Tracker.ST.toggleLight.camping == false)
        {
            // Outside camping, slot 0 is deactivated and all other members are activated to
            // follow, except dead members, which are turned off again.
            partyController.partyMembers[0].SetActive(false);
            partyController.allCharacterControllers[0].followingPlayer = true;

            print("FP: 6: 0");

            for (int i = 1; i < partyController.partyMembers.Count; i++)
            {
                partyController.partyMembers[i].SetActive(true);
                partyController.allCharacterControllers[i].enabled = true;
                partyController.allCharacterControllers[i].followingPlayer = true;

                print("FP: 7: " + i);

                if (partyController.allCharacterCC[i].isDead) { partyController.partyMembers[i].SetActive(false); }
            }
        }

        // Runs after the list swap, so each controller takes the pos of the member it replaced.
        // With A at slot 0 and B at slot 2, B ends with A's old pos and A with B's, keeping
        // positions bound to slots.
        Vector3 placeholderPosition = Tracker.ST.partyController.allCharacterControllers[firstSlotIndex].pos;
        Tracker.ST.partyController.allCharacterControllers[firstSlotIndex].pos = Tracker.ST.partyController.allCharacterControllers[secondSlotIndex].pos;
        Tracker.ST.partyController.allCharacterControllers[secondSlotIndex].pos = placeholderPosition;

        /*******************************  
           Menu Open Correction  
        ********************************/

        if (statsInt != 99 && aMenuIsOpen)
        {
            // The menu stays on the same slot index, now showing whichever member moved into it.
            currentCharacter = Tracker.ST.partyController.partyMembers[statsInt];
            currentTalker = currentCharacter;
            characterStats = Tracker.ST.partyController.allCharacterStats[statsInt];
            partyController.ShowDismissButtons(displayInventory);
            PlaceCharacterHighlighter();

            if (displaySpells)
            {
                ToggleSpells();
                PopulateSpells();
            }

            if (displayAbilities)
            {
                ToggleAbilities();
                PopulateAbilities();
            }

            if (displaySkills)
            {
                ToggleSkills();
                PopulateSkills();
            }

            if (lookingAtTraits)
            {
                ToggleTraitsMenu(false);
            }

            if (displayInventory)
            {
                PopulatePersonalInventory();

                // The renamed name is looked up by the character's new list index, since the
                // database list was reordered alongside the party.
                int heroIndex = partyController.partyMembers.IndexOf(currentCharacter);
                characterNameBoxText.text = database._heroBase[heroIndex].renamedName;
                ToggleShowStats();
                FillStatBoxes();
            }

            statsLineUp[6].transform.GetChild(0).gameObject.SetActive(characterStats.traitPoints > 0);
            statsLineUp[3].transform.GetChild(0).gameObject.SetActive(characterStats.abilityPoints > 0);

            // Count >= i + 1 is checked first so the short-circuit stops allCharacterStats being
            // indexed beyond the party for empty slots.
            for (int i = 0; i < 6; i++)
            {
                ui_skillIndicators[i].SetActive((Tracker.ST.partyController.partyMembers.Count >= i + 1) && (partyController.allCharacterStats[i].skillPoints > 0 && partyController.allCharacterStats[i].heroBase.sawSkillPoints == false));
                ui_abilityIndicators[i].SetActive((Tracker.ST.partyController.partyMembers.Count >= i + 1) && (partyController.allCharacterStats[i].abilityPoints > 0 && partyController.allCharacterStats[i].heroBase.sawAbilityPoints == false));
                ui_traitIndicators[i].SetActive((Tracker.ST.partyController.partyMembers.Count >= i + 1) && (partyController.allCharacterStats[i].traitPoints > 0 && partyController.allCharacterStats[i].heroBase.sawTraitPoints == false));
            }
        }
        /*******************************  
           Comments  
        ********************************/

        if (firstSlotIndex != 0 || secondSlotIndex != partyController.partyMembers.Count - 1)
        {
            // These two tests skip an exact swap between the first and last slots. With four
            // members, 0↔3 gives no comment, 0↔2 a Leader comment, 1↔3 a Rear comment, and 1↔2
            // none.
            if (secondSlotIndex != 0 || firstSlotIndex != (partyController.partyMembers.Count - 1))
            {
                if (firstSlotIndex == 0 || secondSlotIndex == 0)
                {
                    if (!battleResting && !aMenuIsOpen)
                    {
                        // The name passed is that of the member now in front.
                        Tracker.ST.partyController.ProduceComment("Leader", partyController.partyMembers[0].name);
                    }
                }
                else if (firstSlotIndex == partyController.partyMembers.Count - 1 || secondSlotIndex == partyController.partyMembers.Count - 1)
                {
                    if (!battleResting && !aMenuIsOpen)
                    {
                        Tracker.ST.partyController.ProduceComment("Rear", partyController.partyMembers[partyController.partyMembers.Count - 1].name);
                    }
                }
            }
        }

        Tracker.ST.partyController.SetCharacterBuffPositions(true);

        // Plays menu sound 28 at 35% of the master sound volume.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[28], 0.35f * Tracker.ST.settingsController.masterSoundVolume);
    }

    public void SwapToBrewStation()
    {
        // Only writes a log message; no state changes.
        print("Swapping with brew station");
    }

    public void PerformFormationSwap()
    {
        if (itemToSwap1 == null || itemToSwap2 == null) { return; }

        Image slot1 = itemToSwap1.GetComponent<Image>();
        Image slot2 = itemToSwap2.GetComponent<Image>();
        // The first sprite is held so the two can be exchanged.
        Sprite placeholderImage = slot1.sprite;

        // Scales go back to 1 first, so an empty or UI slot does not keep the size of the icon
        // that left it.
        slot1.transform.localScale = Vector3.one;
        slot2.transform.localScale = Vector3.one;

        slot1.sprite = slot2.sprite;
        slot2.sprite = placeholderImage;

        // The hero key is the sprite name up to the first underscore, e.g. Abc_01 gives Abc. An
        // empty key or "UI" marks a slot with no hero, which is left white at scale 1.
        string resourceName = slot1.sprite.name.Split('_')[0];
        float desiredScale = 1f;
        slot1.color = Color.white;
        if (resourceName != "" && resourceName != "UI")
        {
            // Red for zero or negative hit points takes priority over petrified, which takes
            // priority over poisoned green.
            desiredScale = partyController.allCharacterStats[Parser.GetHeroIndex(resourceName)].iconSize;
            slot1.transform.localScale = new Vector3(desiredScale, desiredScale, 1);
            if (partyController.allCharacterStats[Parser.GetHeroIndex(resourceName)].totalHitPoints <= 0)
            {
                slot1.color = Color.red;
            }
            else if (partyController.allCharacterControllers[Parser.GetHeroIndex(resourceName)].entityState.petrified)
            {
                // formationNames below is read from this sprite, so a replaced sprite's name
                // prefix is what gets stored.
                slot1.sprite = partyController.allCharacterControllers[Parser.GetHeroIndex(resourceName)].mySprites[239];
            }
            else if (partyController.allCharacterCC[Parser.GetHeroIndex(resourceName)].poisoned)
            {
                slot1.color = Color.green;
            }
        }

        resourceName = slot2.sprite.name.Split('_')[0];
        slot2.color = Color.white;
        if (resourceName != "" && resourceName != "UI")
        {
            desiredScale = partyController.allCharacterStats[Parser.GetHeroIndex(resourceName)].iconSize;
            slot2.transform.localScale = new Vector3(desiredScale, desiredScale, 1);
            if (partyController.allCharacterStats[Parser.GetHeroIndex(resourceName)].totalHitPoints <= 0)
            {
                slot2.color = Color.red;
            }
            else if (partyController.allCharacterControllers[Parser.GetHeroIndex(resourceName)].entityState.petrified)
            {
                slot2.sprite = partyController.allCharacterControllers[Parser.GetHeroIndex(resourceName)].mySprites[239];
            }
            else if (partyController.allCharacterCC[Parser.GetHeroIndex(resourceName)].poisoned)
            {
                slot2.color = Color.green;
            }
        }

        // The formation index comes from the part of the slot object's name after the first
        // hyphen, minus one, e.g. X-3 gives 2. int.Parse throws if that part is missing or not
        // numeric.
        int formation1 = int.Parse(itemToSwap1.name.Split('-')[1]) - 1;
        int formation2 = int.Parse(itemToSwap2.name.Split('-')[1]) - 1;

        Tracker.ST.gameVariables.myVariables.formationNames[formation1] = slot1.sprite.name.Split('_')[0];
        Tracker.ST.gameVariables.myVariables.formationNames[formation2] = slot2.sprite.name.Split('_')[0];

        // Every entry is rescanned: "UI" entries are stored as empty, and each named hero gets
        // formationIndex set to its current position.
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.formationNames.Count; i++)
        {
            if (Tracker.ST.gameVariables.myVariables.formationNames[i] == "UI")
            {
                Tracker.ST.gameVariables.myVariables.formationNames[i] = "";
            }
            else if (Tracker.ST.gameVariables.myVariables.formationNames[i] != "")
            {
                database._heroBase[Parser.GetHeroIndex(Tracker.ST.gameVariables.myVariables.formationNames[i])].formationIndex = i;
            }
        }
    }
}
