/*
 * Drives the skill and trait pages of the character screen. The Fetch methods read the focused
 * button from the event system and, if it is a "Dark"-prefixed overlay, swap in its first sibling.
 * They then take the key after the first underscore in its name, look up the ability or trait, and
 * set the detail texts and the buy button's visibility and interactability. They leave
 * abilitySelected or traitSelected set, and BuySkill later spends a point on that selection and
 * refreshes the point counters. Window, detail and sound helpers share the Tracker.ST singletons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class UIController : MonoBehaviour
{
    public void FetchAbilityInfo()
    {
        // With nothing focused, the method returns before any state changes, so the previous
        // selection and button states stay as they were.
        if (!EventSystem.current.currentSelectedGameObject)
        {
            return;
        }


        currentlySelectedItem = EventSystem.current.currentSelectedGameObject;
        // A "Dark"-prefixed object sits over the real button, so the first child of their shared
        // parent is used in its place.
        if (currentlySelectedItem.name.StartsWith("Dark"))
        {
            currentlySelectedItem = currentlySelectedItem.transform.parent.GetChild(0).gameObject;
        }
        PlaceItemHighlighter(currentlySelectedItem);
        // The name must contain an underscore followed by the key. For example, a name
        // "X_Fireball" yields parseInfo[1] = "Fireball"; with no underscore, parseInfo[1] is out
        // of range and throws.
        string[] parseInfo = currentlySelectedItem.name.Split('_');
        abilitySelected = Parser.GetAbilityBase(database.defaultSkillsHolder.myAbilities, parseInfo[1]);
        // The ability-selection buttons are enabled only when the looked-up ability has a
        // non-empty givesAbility.
        for (int i = 0; i < Tracker.ST.database.selectAbilityButtons.Count; i++)
        {
            Tracker.ST.database.selectAbilityButtons[i].GetComponent<Button>().interactable = abilitySelected.givesAbility != "";
        }

        // The buy button is shown only for abilities the character lacks. It is interactable when
        // a point is left and the animal/humanoid restriction either matches the character or is
        // not set.
        if (!Parser.FindAbility(characterStats.skillsHolder.myAbilities, parseInfo[1]))
        {
            if (characterStats.abilityPoints > 0)
            {
                if ((abilitySelected.usableOnlyByAnimals && characterStats.isAnimal) || (abilitySelected.usableOnlyByHumanoids && characterStats.isHumanoid) || (!abilitySelected.usableOnlyByAnimals && !abilitySelected.usableOnlyByHumanoids))
                {
                    buySkillButton.interactable = true;
                }
                else
                {
                    buySkillButton.interactable = false;
                }
            }
            else
            {
                buySkillButton.interactable = false;
            }
            buySkillButton.gameObject.SetActive(true);
        }
        else
        {
            buySkillButton.gameObject.SetActive(false);
        }

        skillDetailButton.gameObject.SetActive(true);
        traitDetailButton.gameObject.SetActive(false);
        primaryDetailText.text = abilitySelected.skill_Detail;
        skillDetailText.text = abilitySelected.skill_Detail;
        skillDescriptionBoxText.text = abilitySelected.skill_Description;
        
        // This second check runs after the one above and overrides it. Pickable-only restrictions
        // or ownership disable the button. Otherwise any remaining point enables it, even if the
        // usableOnly check disabled it. With zero points and no restriction, the earlier value is
        // kept.
        if ((abilitySelected.pickableOnlyByHumanoids && characterStats.isAnimal) || (abilitySelected.pickableOnlyByAnimals && !characterStats.isAnimal) || Parser.FindAbility(characterStats.skillsHolder.myAbilities, abilitySelected.skillName))
        {
            buySkillButton.interactable = false;
        }
        else if (characterStats.abilityPoints > 0)
        {
            buySkillButton.interactable = true;
        }



        if (itemHighlighter)
        {
            itemHighlighter.transform.localScale = Vector3.one;
        }

        // In the menu scene, selecting an ability makes it the starting ability, and the buy
        // button is hidden whatever was decided above.
        if (SceneController.sceneController.inMenu)
        {
            database.startingAbility = abilitySelected;
            Tracker.ST.database.selectTraitButton2.gameObject.SetActive(false);
            buySkillButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike FetchAbilityInfo, this does not check for a focused object first, so it must only run
    /// while a button has focus.
    /// </summary>
    public void FetchTraitInfo()
    {
        currentlySelectedItem = EventSystem.current.currentSelectedGameObject;
        if (currentlySelectedItem.name.StartsWith("Dark"))
        {
            currentlySelectedItem = currentlySelectedItem.transform.parent.GetChild(0).gameObject;
        }
        string[] parseInfo = currentlySelectedItem.name.Split('_');
        traitDetailButton.gameObject.SetActive(true);
        traitSelected = Parser.GetTraitBase(traitList, parseInfo[1]);

        PlaceItemHighlighter(currentlySelectedItem);
        TraitBase thisTrait = Parser.GetTraitBase(traitList, parseInfo[1]);

        // Every trait selected here becomes the starting trait, not only those selected in the
        // menu.
        database.startingTrait = thisTrait;
        skillDescriptionBoxText.text = thisTrait.traitInfo;
        primaryDetailText.text = thisTrait.traitDetail;
        buySkillButton.interactable = true;
        // The buy button is visible only when buyingTraits is set and the scene name does not
        // start with "menu". The checks below can only disable or hide it from here on.
        buySkillButton.gameObject.SetActive(buyingTraits && !SceneController.sceneController.sceneName.StartsWith("menu"));
        currentlySelectedItem.GetComponent<Button>().interactable = true;
        // A true result means the trait is barred for this character or already owned. An owned
        // trait also hides the button, while a barred one only disables it.
        if(CheckIfTraitCanBeBought(traitSelected))
        {
            print("can NOT be bought");
            if(Parser.FindTrait(characterStats.skillsHolder.myTraits, traitSelected.actualName))
            {
                buySkillButton.gameObject.SetActive(false);
            }
            buySkillButton.interactable = false;
        }
        else
        {
            print("can be bought");
            // The add-trait button follows whether the character-creation UI is currently active.
            addTraitButton.gameObject.SetActive(characterCreationUI.gameObject.activeSelf);
            if(characterStats.traitPoints > 0)
            {
                buySkillButton.interactable = true;
            }
            else
            {
                buySkillButton.interactable = false;
            }
        }
        // A strength requirement above totalSTR disables buying, overriding the trait-point check
        // above.
        if(characterStats.totalSTR < traitSelected.strReq)
        {
            buySkillButton.interactable = false;
        }
        // When the fourth child of the entry's parent is active, the buy button is hidden. The
        // parent must have at least four children.
        if(buySkillButton.gameObject.activeSelf && currentlySelectedItem.transform.parent.GetChild(3).gameObject.activeSelf)
        {
            buySkillButton.gameObject.SetActive(false);
        }
        // When strength is too low, the colour code in the detail text is swapped so the
        // requirement shows in a different colour.
        if(characterStats.totalSTR < thisTrait.strReq)
        {
            primaryDetailText.text = primaryDetailText.text.Replace("73CFFF", "FF0000");
        }

        skillDetailButton.gameObject.SetActive(true);
        skillDetailText.text = traitSelected.traitDetail;
        if (itemHighlighter)
        {
            itemHighlighter.transform.localScale = Vector3.one;
        }
    }

    public bool CheckIfTraitCanBeBought(TraitBase thisTrait)
    {
        // Returns true when a humanoid-only trait meets an animal, an animal-only trait meets a
        // non-animal, or the character already has the trait.
        if ((thisTrait.usableOnlyByHumanoids && characterStats.isAnimal) || (thisTrait.usableOnlyByAnimals && !characterStats.isAnimal) || (Parser.FindTrait(characterStats.skillsHolder.myTraits, thisTrait.actualName)))
        {
            return true;
        }
        return false;

    }

    public void ShowTraitInfo()
    {
        skillDetailPanel.SetActive(true);
    }

    public void FetchAbilityDetails()
    {

        skillDetailPanel.SetActive(true);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[40], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        // If the focused button has children, its first child is stored as the tutorial object.
        if (EventSystem.current.currentSelectedGameObject)
        {
            if (EventSystem.current.currentSelectedGameObject.transform.childCount > 0)
            {
                Tracker.ST.gameVariables.tutorialObject = EventSystem.current.currentSelectedGameObject.transform.GetChild(0).gameObject;
            }
        }
        
        if (EventSystem.current.currentSelectedGameObject)
        {
            // The shared button highlighter is moved to the focused button and resized to fit it.
            Tracker.ST.buttonHighlighter.myTarget = EventSystem.current.currentSelectedGameObject;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    public void FetchMonsterTraitDetails(GameObject thisTrait)
    {
        // The name is split on '/'. For "_knownMonsterTypes/3" or "_knownMonsterBodies/3", the
        // second part is a list index parsed with int.Parse. A non-numeric index throws, and an
        // index outside the list throws too.
        string[] parseStat = thisTrait.name.Split('/');
        print("Getting Details for " + parseStat[0] + " / " + parseStat[1]);
        if(parseStat[0] == "_knownMonsterTypes")
        {
            skillDetailText.text = "<color=#fac960>" + database._knownMonsterTypes[int.Parse(parseStat[1])].displayName + ":</color>\n\n";
            skillDetailText.text += database._knownMonsterTypes[int.Parse(parseStat[1])].traitDetail;
        }
        else if (parseStat[0] == "_knownMonsterBodies")
        {
            skillDetailText.text = "<color=#ff62ef>" + database._knownMonsterBodies[int.Parse(parseStat[1])].displayName + ":</color>\n\n";
            skillDetailText.text += database._knownMonsterBodies[int.Parse(parseStat[1])].traitDetail;
        }
        else if (parseStat[0] == "_knownMonsterSpecies")
        {
            // For species, the name is "_knownMonsterSpecies/species/trait". The monster is
            // matched by monsterName equal to species + "_1-1", then its trait by actualName. If
            // nothing matches, the previous detail text stays.
            for(int i = 0; i < database._knownMonsters.Count; i++)
            {
                if(database._knownMonsters[i].monsterName == parseStat[1] + "_1-1")
                {
                    for(int j = 0; j < database._knownMonsters[i].monsterTraits.Count; j++)
                    {
                        if(database._knownMonsters[i].monsterTraits[j].actualName == parseStat[2])
                        {
                            skillDetailText.text = "<color=#fff4c2>" + database._knownMonsters[i].monsterTraits[j].displayName + ":</color>\n\n";
                            skillDetailText.text += database._knownMonsters[i].monsterTraits[j].traitDetail;
                        }
                    }
                }
            }
        }
        skillDetailPanel.SetActive(true);
        // The button highlighter is hidden while the detail panel is open. CloseWindow turns it
        // back on for controller or WASD users.
        Tracker.ST.buttonHighlighter.gameObject.SetActive(false);
    }

    public void CloseWindow(GameObject closeThis)
    {
        closeThis.SetActive(false);

        // The highlighter is restored only when monsterStatisticsToggle is set.
        if (monsterStatisticsToggle)
        {
            if (Tracker.ST.database.usingController || Tracker.ST.database.usingWASD)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }

    }
   
    public void BuySkill()
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[52], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
        // lookingAtNewAbilities is checked first, so when both flags are set an ability is bought
        // rather than a trait.
        if (lookingAtNewAbilities)
        {
            List<string> abilityToAdd = new List<string>();
            abilityToAdd.Add(abilitySelected.skillName);
            // The hero index comes from the current character's position in partyMembers.
            partyController.AddAbilitiesToHero(partyController.partyMembers.IndexOf(currentCharacter), abilityToAdd);
            // The point is spent after the ability is added. Nothing here stops the count from
            // going below zero, so callers rely on the buy button's interactability.
            characterStats.abilityPoints--;
            buySkillButton.gameObject.SetActive(false);
            for (int i = 0; i < abilityPointsDisplays.Count; i++)
            {
                if(abilityPointsDisplays[i] != null)
                {
                    abilityPointsDisplays[i].text = characterStats.abilityPoints.ToString();
                }
                
            }
            for(int i = 0; i < traitPointsDisplays.Count; i++)
            {
                traitPointsDisplays[i].text = characterStats.traitPoints.ToString();
            }
            // The parent of the third ability display is shown while ability points remain, so
            // abilityPointsDisplays must hold at least three entries.
            abilityPointsDisplays[2].transform.parent.gameObject.SetActive(characterStats.abilityPoints > 0);
            ToggleAddSkillsMenu(false);
        }
        else if (lookingAtTraits)
        {
            List<string> traitToAdd = new List<string>();
            traitToAdd.Add(traitSelected.actualName);
            partyController.AddTraitsToHero(partyController.partyMembers.IndexOf(currentCharacter), traitToAdd);
            characterStats.traitPoints--;
            buySkillButton.gameObject.SetActive(false);
            for (int i = 0; i < abilityPointsDisplays.Count; i++)
            {
                if (abilityPointsDisplays[i] != null)
                {
                    abilityPointsDisplays[i].text = characterStats.abilityPoints.ToString();
                }

            }
            for (int i = 0; i < traitPointsDisplays.Count; i++)
            {
                traitPointsDisplays[i].text = characterStats.traitPoints.ToString();
            }
            // On the trait path, the same container follows the trait-point count instead.
            abilityPointsDisplays[2].transform.parent.gameObject.SetActive(characterStats.traitPoints > 0);
            ToggleTraitsMenu(false);

            print("Running Traits from purcahse");
            // After a purchase, the trait hooks re-run in this order: one-time, item change, moon
            // rise/fall, then day/night. This applies the new trait's effects at once.
            characterStats.entityController.combatController.featController.RunTraits("oneTime", "SendMessage");
            characterStats.entityController.combatController.featController.RunTraits("onItemChange", "SendMessage");
            characterStats.entityController.combatController.featController.RunTraits("moonRiseFall", "SendMessage");
            characterStats.entityController.combatController.featController.RunTraits("dayNightChange", "Invoke");
        }
        TriggerLvlTabs();
    }

    /// <summary>
    /// Plays a menu sound by index at a quarter of the master volume. PlayMenuSound1 plays it at
    /// full master volume.
    /// </summary>
    public void PlayMenuSound25(int menuIndex)
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[menuIndex], 0.25f * Tracker.ST.settingsController.masterSoundVolume);
    }

    public void PlayMenuSound1(int menuIndex)
    {
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[menuIndex], 1.0f * Tracker.ST.settingsController.masterSoundVolume);
    }
}
