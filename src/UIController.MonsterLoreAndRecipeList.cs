/*
 * Builds two menu screens on this UI controller: a lore page for one known monster and a paged
 * list of potion recipes. The lore page spawns a temporary copy of the monster's prefab far off
 * screen and reads its computed stats. It fills fixed text boxes, hiding stats the player has not
 * learned. It then stacks strength and weakness entries under the lore text, using the
 * loreTextLocationY field as the running vertical position. Both screens then wire neighbouring
 * ButtonTile links and rebuild the joystick controller's object list so gamepad navigation and the
 * button highlighter follow the new buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public partial class UIController : MonoBehaviour
{
    /// <summary>
    /// Rebuilds the lore page for the monster at monsterLoreIndex in database._knownMonsters. The
    /// previous page's entries are cleared first, then a fresh instance supplies the stats. Entries
    /// whose lore is fully known are collected in addTo so they can join gamepad navigation; partly
    /// known entries become progress bars that are not added to it. Nothing past the clearing step
    /// runs when no monsters are known.
    /// </summary>
    public void FillMonsterStatBoxes()
    {
        // Child 0 of the lore display is kept and every later child is removed. Unity's Destroy is
        // deferred until the end of the frame, so the removed children still exist while the rest
        // of this method runs.
        foreach (Transform child in monsterLoreDisplay.transform)
        {
            if (child.GetSiblingIndex() != 0)
            {
                Destroy(child.gameObject);
            }
        }


        //Determine base height of each lore box
        GameObject myRingBonus = loreTextBox.gameObject;
        // Entry height is the distance between the anchored positions of the lore text box's
        // children 1 and 2, divided by 1.4. For example, children 70 units apart give a height of
        // 50, which then sets the spacing between lore entries.
        float tmpBoxHeight = Vector2.Distance(myRingBonus.transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition, myRingBonus.transform.GetChild(2).GetComponent<RectTransform>().anchoredPosition) / 1.4f;


        // With an empty known-monster list the page keeps only the child that survived the
        // clearing loop, and navigation is left unchanged.
        if (database._knownMonsters.Count > 0)
        {
            List<GameObject> addTo = new List<GameObject>();

            print("Showing this monster");
            print("Monster count is" + database._knownMonsters.Count);
            // monsterLoreIndex must be a valid index into _knownMonsters. The same index is used
            // for every lookup below, including the trait-unlock check and the page counter.
            monsterName = database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterName;
            // Access your game object.
            GameObject newObj = Resources.Load("Prefabs/Monsters/" + monsterName) as GameObject;
            // The copy is placed at (10000, 10000) so it never appears in view. It exists only so
            // its stats can be computed and read, and it is destroyed near the end of this method.
            Vector3 newPosition = new Vector3(10000, 10000, -1f);
            newMonster = Instantiate(newObj, newPosition, Quaternion.identity);
            newMonster.name = newObj.name;
            // All values shown below are read from this instance after these setup calls have run,
            // so any read moved above them would see the prefab's unprocessed values.
            FeatController tmpController = newMonster.GetComponent<FeatController>();
            tmpController.entityStats.LevelMonster();
            tmpController.myPrefabName = monsterName;
            tmpController.entityStats.AssignTraits();
            tmpController.UpdateKnownInfo();
            EntityStats tmpEntityStats = newMonster.GetComponent<EntityStats>();
            tmpEntityStats.CalculateEquipmentBonuses();
            // The copy is deactivated straight after setup, but its components stay readable for
            // the rest of this method.
            newMonster.SetActive(false);

            // The portrait uses the first sprite of the monster's entity controller, scaled
            // uniformly in x and y by the monster's iconSize.
            enemyStaticSlot.GetComponent<Image>().sprite = tmpController.entityController.mySprites[0];
            enemyStaticSlot.transform.GetComponent<RectTransform>().localScale = new Vector3(tmpController.entityStats.iconSize, tmpController.entityStats.iconSize, 1);
            enemyNameBox.GetComponent<Text>().text = tmpEntityStats.displayName;
            enemyTypeBox.GetComponent<Text>().text = tmpController.m_CreatureType.ToString();
            string secondaryTypeText = tmpController.m_CreatureTypeSecondary.ToString();
            // The secondary type is appended as "Primary / Secondary" only when its enum name is
            // not "None".
            if (secondaryTypeText != "None")
            {
                enemyTypeBox.GetComponent<Text>().text += " / " + secondaryTypeText;
            }
            // Each stat is gated by its own know flag on the monster's lore record. When the flag
            // is off the box shows "???" instead of the value.
            if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].knowHP)
            {
                enemyHPBox.GetComponent<Text>().text = tmpEntityStats.totalHitPoints.ToString();
            }
            else
            {
                enemyHPBox.GetComponent<Text>().text = "???";
            }
            if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].knowMP)
            {
                enemyMPBox.GetComponent<Text>().text = tmpEntityStats.totalManaPoints.ToString();
            }
            else
            {
                enemyMPBox.GetComponent<Text>().text = "???";
            }
            if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].knowInitiative)
            {
                enemyInitiativeBox.GetComponent<Text>().text = tmpEntityStats.initiative.ToString();
            }
            else
            {
                enemyInitiativeBox.GetComponent<Text>().text = "???";
            }


            if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].knowWeaponInfo)
            {
                // The weapon prefab is loaded from the naturalWeapon name before the Random check,
                // so that prefab has to exist even when the labels end up showing "Random".
                int damageMultiplier = 10;
                int totalDamage = Mathf.RoundToInt(tmpEntityStats.STR / damageMultiplier);
                ItemBase weaponInfo = Resources.Load<GameObject>("Prefabs/Items/Weapon/" + tmpEntityStats.naturalWeapon).GetComponent<ItemHolder>().itemBase;
                // A non-empty weaponSelection list makes both weapon boxes read "Random" instead
                // of the natural weapon's name and damage type.
                if (tmpEntityStats.weaponSelection.Count > 0)
                {
                    enemyWeaponNameBox.GetComponent<Text>().text = "Random";
                    enemyWTypeDTypeBox.GetComponent<Text>().text = "Random";
                }
                else
                {
                    enemyWeaponNameBox.GetComponent<Text>().text = weaponInfo.unidentifiedName;
                    enemyWTypeDTypeBox.GetComponent<Text>().text = weaponInfo.m_DamageType.ToString();
                }
            }
            else
            {
                enemyWeaponNameBox.GetComponent<Text>().text = "???";
                enemyWTypeDTypeBox.GetComponent<Text>().text = "???";
            }
            enemyDMGBox.GetComponent<Text>().text = tmpEntityStats.movementRate.ToString();
            if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].knowRange)
            {
                enemyRangeBox.GetComponent<Text>().text = tmpEntityStats.naturalRange.ToString();
            }
            else
            {
                enemyRangeBox.GetComponent<Text>().text = "???";
            }
            if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].knowInitiative)
            {
                enemyInitiativeBox.GetComponent<Text>().text = tmpEntityStats.initiative.ToString();
            }
            else
            {
                enemyInitiativeBox.GetComponent<Text>().text = "???";
            }
            if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].knowDefense)
            {
                enemyDefenseBox.GetComponent<Text>().text = Mathf.RoundToInt(tmpEntityStats.defense).ToString();
            }
            else
            {
                enemyDefenseBox.GetComponent<Text>().text = "???";
            }
            // The kill count is shown without any know-flag check.
            enemyKillsBox.GetComponent<Text>().text = database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].kills.ToString();

            // The running Y position restarts at the lore text box's anchored y on each rebuild.
            // This method then lowers it between sections.
            loreTextLocationY = loreTextBox.GetComponent<RectTransform>().anchoredPosition.y;
            print("LORE TEXT LOC: " + loreTextLocationY);
            print("Height: " + tmpBoxHeight);
            //Insert "STRENGTHS:" banner
            GameObject loreBox = CreateMonsterLoreBox(tmpBoxHeight);
            // The Strengths banner reuses the lore-box layout but hides its first child, so it
            // renders as a plain heading.
            loreBox.GetComponent<Text>().text = "<size=22><color=#ffacad>Strengths:</color></size>";
            loreBox.transform.GetChild(0).gameObject.SetActive(false);
            // Banner spacing is the entry height divided by 1.75. With a height of 50, the
            // position drops by about 28.6.
            loreTextLocationY -= tmpBoxHeight / 1.75f;
            print(Tracker.ST.cameraController.aspectRatio);
            //Add BODY_TYPE TYPE type info
            print("Y spacer value: " + loreTextLocationY.ToString());
            // Each lore source appears only when the All filter or that source's own filter is on.
            // The same three filters are checked again for the Weaknesses section.
            if (showMonsterAll || showMonsterType)
            {
                for (int i = 0; i < database._knownMonsterTypes.Count; i++)
                {
                    // A type entry matches when its identifier equals either the primary or the
                    // secondary creature type's enum name.
                    if (database._knownMonsterTypes[i].assignmentIdentifier == tmpController.m_CreatureType.ToString() || database._knownMonsterTypes[i].assignmentIdentifier == tmpController.m_CreatureTypeSecondary.ToString())
                    {

                        // goodOrBad equal to 1 places an entry under Strengths, and 0 places it
                        // under Weaknesses. Any other value appears in neither section.
                        if (database._knownMonsterTypes[i].goodOrBad == 1)
                        {
                            // An amountKnown of at least 1 shows the full text and makes the entry
                            // navigable. Anything lower shows a slider set to amountKnown, so for
                            // example 0.4 shows a bar at that value instead of the text.
                            if (database._knownMonsterTypes[i].amountKnown >= 1)
                            {
                                loreBox = CreateMonsterLoreBox(tmpBoxHeight);
                                loreBox.GetComponent<Text>().text = "<i><color=#fac960>" + database._knownMonsterTypes[i].traitInfo + "</color></i>";
                                // The box name records which database list and index the entry
                                // came from, in the form "_knownMonsterTypes/3".
                                loreBox.name = "_knownMonsterTypes/" + i.ToString();
                                addTo.Add(loreBox);
                            }
                            else
                            {
                                GameObject newProgressLoreBar = CreateMonsterLoreProgressBar(tmpBoxHeight);
                                newProgressLoreBar.GetComponent<Slider>().value = database._knownMonsterTypes[i].amountKnown;
                                newProgressLoreBar.name = database._knownMonsterTypes[i].actualName;
                            }
                        }

                    }
                }
            }
            if (showMonsterAll || showMonsterBody)
            {
                for (int i = 0; i < database._knownMonsterBodies.Count; i++)
                {
                    // Body entries match only the monster's single body type.
                    if (database._knownMonsterBodies[i].assignmentIdentifier == tmpController.m_BodyType.ToString())
                    {

                        if (database._knownMonsterBodies[i].goodOrBad == 1)
                        {
                            if (database._knownMonsterBodies[i].amountKnown >= 1)
                            {
                                loreBox = CreateMonsterLoreBox(tmpBoxHeight);
                                loreBox.GetComponent<Text>().text = "<i><color=#ff62ef>" + database._knownMonsterBodies[i].traitInfo + "</color></i>";
                                loreBox.name = "_knownMonsterBodies/" + i.ToString();
                                addTo.Add(loreBox);
                            }
                            else
                            {
                                GameObject newProgressLoreBar = CreateMonsterLoreProgressBar(tmpBoxHeight);
                                newProgressLoreBar.GetComponent<Slider>().value = database._knownMonsterBodies[i].amountKnown;
                                newProgressLoreBar.name = database._knownMonsterBodies[i].actualName;
                            }
                        }

                    }
                }
            }
            if (showMonsterAll || showMonsterSpecies)
            {
                // Species entries come from the monster's own trait list, filtered by the
                // speciesTrait flag, not from a shared database list.
                for (int i = 0; i < database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits.Count; i++)
                {
                    if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].speciesTrait)
                    {
                        if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].goodOrBad == 1)
                        {
                            if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].amountKnown >= 1)
                            {
                                loreBox = CreateMonsterLoreBox(tmpBoxHeight);
                                loreBox.GetComponent<Text>().text = "<i><color=#fff4c2>" + database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].traitInfo + "</color></i>";
                                // Species box names carry both the trait's assignment identifier
                                // and its actual name, in the form "_knownMonsterSpecies/id/name".
                                loreBox.name = "_knownMonsterSpecies/" + database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].assignmentIdentifier + "/" + database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].actualName;
                                addTo.Add(loreBox);
                            }
                            else
                            {
                                GameObject newProgressLoreBar = CreateMonsterLoreProgressBar(tmpBoxHeight);
                                newProgressLoreBar.GetComponent<Slider>().value = database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].amountKnown;
                                newProgressLoreBar.name = database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].actualName;
                            }

                        }
                    }
                }
            }

            // A full entry height of extra space separates the last strength from the Weaknesses
            // banner.
            loreTextLocationY -= tmpBoxHeight;

            //Insert "WEAKNESSES:" banner
            loreBox = CreateMonsterLoreBox(tmpBoxHeight);
            loreBox.GetComponent<Text>().text = "<size=22><color=#dfacff>Weaknesses:</color></size>";
            loreBox.transform.GetChild(0).gameObject.SetActive(false);
            loreTextLocationY -= tmpBoxHeight / 1.75f;
            print("Y spacer value: " + loreTextLocationY.ToString());

            // This block mirrors the strengths pass, except that it selects goodOrBad equal to 0.
            if (showMonsterAll || showMonsterType)
            {
                for (int i = 0; i < database._knownMonsterTypes.Count; i++)
                {
                    if (database._knownMonsterTypes[i].assignmentIdentifier == tmpController.m_CreatureType.ToString() || database._knownMonsterTypes[i].assignmentIdentifier == tmpController.m_CreatureTypeSecondary.ToString())
                    {

                        if (database._knownMonsterTypes[i].goodOrBad == 0)
                        {
                            if (database._knownMonsterTypes[i].amountKnown >= 1)
                            {
                                loreBox = CreateMonsterLoreBox(tmpBoxHeight);
                                loreBox.GetComponent<Text>().text = "<i><color=#fac960>" + database._knownMonsterTypes[i].traitInfo + "</color></i>";
                                loreBox.name = "_knownMonsterTypes/" + i.ToString();
                                addTo.Add(loreBox);
                            }
                            else
                            {
                                GameObject newProgressLoreBar = CreateMonsterLoreProgressBar(tmpBoxHeight);
                                newProgressLoreBar.GetComponent<Slider>().value = database._knownMonsterTypes[i].amountKnown;
                                newProgressLoreBar.name = database._knownMonsterTypes[i].actualName;
                            }
                        }

                    }
                }
            }
            if (showMonsterAll || showMonsterBody)
            {
                for (int i = 0; i < database._knownMonsterBodies.Count; i++)
                {
                    if (database._knownMonsterBodies[i].assignmentIdentifier == tmpController.m_BodyType.ToString())
                    {

                        if (database._knownMonsterBodies[i].goodOrBad == 0)
                        {
                            if (database._knownMonsterBodies[i].amountKnown >= 1)
                            {
                                loreBox = CreateMonsterLoreBox(tmpBoxHeight);
                                loreBox.GetComponent<Text>().text = "<i><color=#ff62ef>" + database._knownMonsterBodies[i].traitInfo + "</color></i>";
                                loreBox.name = "_knownMonsterBodies/" + i.ToString();
                                addTo.Add(loreBox);
                            }
                            else
                            {
                                GameObject newProgressLoreBar = CreateMonsterLoreProgressBar(tmpBoxHeight);
                                newProgressLoreBar.GetComponent<Slider>().value = database._knownMonsterBodies[i].amountKnown;
                                newProgressLoreBar.name = database._knownMonsterBodies[i].actualName;
                            }
                        }

                    }
                }
            }
            if (showMonsterAll || showMonsterSpecies)
            {
                for (int i = 0; i < database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits.Count; i++)
                {
                    if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].speciesTrait)
                    {
                        if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].goodOrBad == 0)
                        {
                            if (database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].amountKnown >= 1)
                            {
                                loreBox = CreateMonsterLoreBox(tmpBoxHeight);
                                loreBox.GetComponent<Text>().text = "<i><color=#fff4c2>" + database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].traitInfo + "</color></i>";
                                loreBox.name = "_knownMonsterSpecies/" + database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].assignmentIdentifier + "/" + database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].actualName;
                                addTo.Add(loreBox);
                            }
                            else
                            {
                                GameObject newProgressLoreBar = CreateMonsterLoreProgressBar(tmpBoxHeight);
                                newProgressLoreBar.GetComponent<Slider>().value = database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].amountKnown;
                                newProgressLoreBar.name = database._knownMonsters[Tracker.ST.gameVariables.myVariables.monsterLoreIndex].monsterTraits[i].actualName;
                            }

                        }
                    }
                }
            }

            //Damage Bonus
            loreBonusBox.GetComponent<Text>().text = generateMonsterRoster.GetLoreBonus(newObj.name, tmpController.m_CreatureType.ToString(), tmpController.m_CreatureTypeSecondary.ToString(), tmpController.m_BodyType.ToString()) + " Damage";

            // The page counter is one-based. Index 0 of 5 known monsters reads "1 / 5".
            monsterCountBox.GetComponent<Text>().text = (Tracker.ST.gameVariables.myVariables.monsterLoreIndex + 1).ToString() + " / " + database._knownMonsters.Count.ToString();

            // Searches the default trait list for a trait unlocked by this monster. If several
            // traits match, the icon ends up showing the last match.
            bool canUnlockTraitBool = false;
            for (int i = 0; i < database.defaultSkillsHolder.myTraits.Count; i++)
            {
                print("cHECKING Trait: " + database.defaultSkillsHolder.myTraits[i].actualName);
                int monsterNameLength = monsterName.Length;
                int lockedByMonsterLength = database.defaultSkillsHolder.myTraits[i].lockedByMonster.Length;
                // The non-empty check matters because Contains with an empty string is true for
                // any name. A match also needs the two names' lengths to differ by at most 4. For
                // example, a 6-character lock name inside a 9-character monster name differs by 3
                // and matches, but inside an 11-character name it differs by 5 and does not.
                if (database.defaultSkillsHolder.myTraits[i].lockedByMonster != "" && monsterName.Contains(database.defaultSkillsHolder.myTraits[i].lockedByMonster) && Mathf.Abs(monsterNameLength - lockedByMonsterLength) <= 4)
                {
                    print(database.defaultSkillsHolder.myTraits[i].actualName + ": " + database.defaultSkillsHolder.myTraits[i].lockedByMonster);
                    print("Monster Name: " + monsterName);
                    canUnlockTraitBool = true;
                    Image tmpTraitIcon = monsterTraitUnlock.transform.GetChild(0).GetComponent<Image>();
                    tmpTraitIcon.gameObject.SetActive(true);
                    print("Identifier!: " + database.defaultSkillsHolder.myTraits[i].assignmentIdentifier);
                    tmpTraitIcon.sprite = Resources.Load<Sprite>("Abilities/" + database.defaultSkillsHolder.myTraits[i].assignmentIdentifier);
                    print(tmpTraitIcon.sprite);
                    // A matched trait starts dimmed to 30% alpha with the unlock panel's second
                    // child shown. It is brought to full opacity, with that child hidden, once
                    // GetSpeciesKnown is true for this monster.
                    tmpTraitIcon.color = new Color(1, 1, 1, 0.3f);
                    monsterTraitUnlock.transform.GetChild(1).gameObject.SetActive(true);
                    if (generateMonsterRoster.GetSpeciesKnown(monsterName))
                    {
                        tmpTraitIcon.color = new Color(1, 1, 1, 1);
                        monsterTraitUnlock.transform.GetChild(1).gameObject.SetActive(false);
                    }
                }
            }
            // When no trait matched, the icon is hidden and reset to the dimmed state, so a
            // previous monster's icon does not carry over.
            if (!canUnlockTraitBool)
            {
                Image tmpTraitIcon = monsterTraitUnlock.transform.GetChild(0).GetComponent<Image>();
                tmpTraitIcon.gameObject.SetActive(false);
                tmpTraitIcon.color = new Color(1, 1, 1, 0.3f);
                monsterTraitUnlock.transform.GetChild(1).gameObject.SetActive(true);
            }

            // The temporary copy is destroyed only after every stat, type and trait read above,
            // since all of them depend on it.
            Destroy(newMonster);
            // Navigation links are set only when at least one full lore box exists. The three
            // filter checkboxes move down to the first entry, and children 9 and 10 of the first
            // statistics element move up to the last entry.
            if (addTo.Count > 0)
            {
                showMonsterSpeciesCheckBox.transform.parent.GetComponent<ButtonTile>().downButton = addTo[0].GetComponent<ButtonTile>();
                showMonsterTypeCheckBox.transform.parent.GetComponent<ButtonTile>().downButton = addTo[0].GetComponent<ButtonTile>();
                showMonsterBodyCheckBox.transform.parent.GetComponent<ButtonTile>().downButton = addTo[0].GetComponent<ButtonTile>();
                monsterStatisticsUIElements[0].transform.GetChild(0).GetChild(9).GetComponent<ButtonTile>().upButton = addTo[addTo.Count - 1].GetComponent<ButtonTile>();
                monsterStatisticsUIElements[0].transform.GetChild(0).GetChild(10).GetComponent<ButtonTile>().upButton = addTo[addTo.Count - 1].GetComponent<ButtonTile>();
            }

            print("GETTING INDIVIDUAL MONSTER BUTTONS special");

            // The joystick list is replaced rather than appended to. It holds the fixed
            // monster-page buttons first and then the navigable lore boxes in creation order,
            // strengths before weaknesses.
            Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
            Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.individualMonsterButtons);

            for (int j = 0; j < addTo.Count; j++)
            {
                Tracker.ST.uiJoystickController.objectsList.Add(addTo[j].gameObject);
            }

            print(Tracker.ST.uiJoystickController.objectsList.Count);
            // The highlighter is moved to the list's first object only if its current target is
            // not in the new list, so a selection that is still valid keeps its place.
            if (Tracker.ST.uiJoystickController.objectsList.Count > 0 && !Tracker.ST.uiJoystickController.objectsList.Contains(Tracker.ST.buttonHighlighter.myTarget))
            {
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
                // The highlighter is made visible only when a controller or WASD input is in use,
                // but its sprite and size are refreshed either way.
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
        }

    }
    /// <summary>
    /// Rebuilds the current page of potion recipe buttons by configuring a shared template and
    /// cloning it once per recipe. A page holds up to 14 buttons in two columns of seven, or a
    /// single column of 7 while brewing. recipeStartNum selects the first recipe on the page and
    /// drives the page buttons.
    /// </summary>
    public void FillRecipeList()
    {
        int maxRecipesInList = 14;
        if (brewing)
        {
            // While brewing, the cap of 7 keeps the page to one column, so the second-column
            // branches below are never reached.
            maxRecipesInList = 7;
        }
        print("Filling Recipe List");


        // Unlike the lore display, every child of the recipe holder is removed, because the
        // template itself is not stored there.
        foreach (Transform child in recipeNameHolder)
        {
            Destroy(child.gameObject);
        }

        Vector3 distanceBetweenButtons = Vector3.zero;
        GameObject copyRecipeNameSetup = recipeNameSetup.gameObject;
        // Row spacing is the vertical gap between the template's children 8 and 9, measured in
        // world space. Column spacing is the horizontal gap between the same two children.
        float spacerHeight = Vector2.Distance(copyRecipeNameSetup.transform.GetChild(8).transform.position, new Vector2(copyRecipeNameSetup.transform.GetChild(8).transform.position.x, copyRecipeNameSetup.transform.GetChild(9).transform.position.y));
        float spacerWidth = Vector2.Distance(copyRecipeNameSetup.transform.GetChild(8).transform.position, new Vector2(copyRecipeNameSetup.transform.GetChild(9).transform.position.x, copyRecipeNameSetup.transform.GetChild(8).transform.position.y));
        float xOffset = 0;
        // Each row sits 1.1 times the measured gap below the previous one. For example, a gap of
        // 40 gives a step of 44.
        float yVal = spacerHeight * 1.1f;
        print("HEIGHT! " + yVal);
        int recipesInColumn = 0;
        bool offsetActive = false;


        List<RecipeList> showRecipeList = new List<RecipeList>();
        // Only recipes flagged as potions are listed, and only when the Potion or All filter is
        // on. Non-potion recipes never enter the list, and an entry already present is not added
        // twice.
        for (int i = 0; i < Tracker.ST.gameVariables.myRecipes.Count; i++)
        {
            if (Tracker.ST.gameVariables.myRecipes[i].potion)
            {
                if (showPotionRecipe || showAllRecipe)
                {
                    if (!showRecipeList.Contains(Tracker.ST.gameVariables.myRecipes[i]))
                    {
                        showRecipeList.Add(Tracker.ST.gameVariables.myRecipes[i]);
                    }
                }
            }
        }
        // The down button is shown while recipes remain beyond this page. With 20 recipes and a
        // cap of 14, a start of 0 shows it (0 < 6), but a start of 7 hides it.
        if (recipeStartNum < showRecipeList.Count - maxRecipesInList) //If more recipes follow this page
        {
            recipePageDownButton.gameObject.SetActive(true);
        }
        else
        {
            recipePageDownButton.gameObject.SetActive(false);
        }
        if (recipeStartNum > 0) //If not at beginning
        {
            recipePageUpButton.gameObject.SetActive(true);
        }
        else
        {
            recipePageUpButton.gameObject.SetActive(false);
        }
        print("recipeStartNum: " + recipeStartNum);
        print("showRecipeList Count: " + showRecipeList.Count);
        ButtonTile previousButton = null;
        List<ButtonTile> leftButtons = new List<ButtonTile>();
        List<GameObject> addTo = new List<GameObject>();
        for (int i = 0; i < showRecipeList.Count; i++)
        {
            print("i: " + i);
            // Only indices in the range from recipeStartNum up to, but not including,
            // recipeStartNum plus the cap are built. Earlier and later recipes are skipped but
            // still counted by i.
            if (i >= recipeStartNum && i < recipeStartNum + maxRecipesInList)
            {
                Sprite newSprite = null;
                // The icon comes from the Potion prefab folder. If no prefab is found there, the
                // same name is loaded from the Food folder.
                GameObject tmpObject = Resources.Load("Prefabs/Items/Potion/" + showRecipeList[i].craftResult) as GameObject;
                if (showRecipeList[i].potion)
                {
                    if (tmpObject)
                    {
                        newSprite = tmpObject.GetComponent<SpriteRenderer>().sprite;
                    }
                }
                if (tmpObject == null)
                {
                    newSprite = (Resources.Load("Prefabs/Items/Food/" + showRecipeList[i].craftResult) as GameObject).GetComponent<SpriteRenderer>().sprite;
                }
                // These fields belong to the template, which is cloned further down. They must be
                // set before the Instantiate call, or each clone would show the previous recipe's
                // values.
                recipeNameImage.sprite = newSprite;
                // Recipes not yet seen are written in the gold colour, and seen ones in white.
                if (!showRecipeList[i].seen)
                {
                    recipeNameText.text = "<color=#FFDF40>" + showRecipeList[i].recipeName + "</color>";
                }
                else
                {
                    recipeNameText.text = "<color=#FFFFFF>" + showRecipeList[i].recipeName + "</color>";
                }
                allRecipeNewIndicator.SetActive(false);
                // The recipe's list index is appended so that buttons with identical recipe names
                // still get distinct names.
                recipeNameButton.name = showRecipeList[i].recipeName + "_" + i;
                print("Searching for: Potion of " + showRecipeList[i].recipeName);
                // The held amount is looked up under "Potion of " plus the recipe name. Its badge
                // is hidden when the amount is zero.
                int itemAmount = Parser.GetItemNumberInGroupInvAndChests("Potion of " + showRecipeList[i].recipeName);
                print("Found: " + itemAmount);
                recipeProductAmount.text = itemAmount.ToString();
                recipeProductAmount.transform.parent.gameObject.SetActive(itemAmount > 0);
                GameObject tmpObj = Instantiate(recipeNameSetup, recipeNameSetup.transform.position, Quaternion.identity);
                // The navigable tile is the clone's seventh child, not the clone root, and that
                // child is what joins the joystick list.
                ButtonTile tmpButton = tmpObj.transform.GetChild(6).GetComponent<ButtonTile>();
                addTo.Add(tmpButton.gameObject);
                // The first seven buttons on a page form the left column. Each later button pairs
                // left and right with the button seven places before it. For example, with a start
                // of 0, the button at i = 9 links to leftButtons[2].
                if (i - recipeStartNum < 7)
                {
                    leftButtons.Add(tmpButton);
                }
                else
                {
                    leftButtons[i - 7 - recipeStartNum].rightButton = tmpButton;
                    tmpButton.leftButton = leftButtons[i - 7 - recipeStartNum];
                }
                if (previousButton)
                {
                    previousButton.downButton = tmpButton;
                    tmpButton.upButton = previousButton;
                }
                tmpObj.transform.SetParent(recipeNameHolder);
                recipesInColumn += 1;

                // The column shift happens once, on the eighth button. Resetting the offset to
                // (width × 1.05, 0) also clears the accumulated downward step, so the eighth
                // button starts at the top of the right column.
                if (recipesInColumn > 7 && !brewing)
                {
                    if (!offsetActive)
                    {
                        xOffset = spacerWidth * 1.05f;
                        distanceBetweenButtons = new Vector3(xOffset, 0, 0);
                    }
                    offsetActive = true;
                    print(xOffset);
                }
                // Position is set in world space relative to the template after parenting, and
                // scale is reset to one afterwards.
                tmpObj.transform.position = recipeNameSetup.transform.position + distanceBetweenButtons;
                tmpObj.transform.localScale = Vector3.one;

                distanceBetweenButtons -= new Vector3(0, yVal, 0);
                tmpObj.SetActive(true);

                previousButton = tmpButton;
                // Clearing previousButton after the seventh button stops the top of the right
                // column from linking up to the bottom of the left column.
                if (i - recipeStartNum == 6)
                {
                    previousButton = null;
                }
            }
        }

        print("GETTING RECIPE LIST BUTTONS");
        // The joystick list is rebuilt with this page's recipe buttons first and the fixed
        // recipe-screen buttons after them, so index 0 is the first recipe whenever one exists.
        Tracker.ST.database.ResetHighlightButtons();
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList.AddRange(addTo);
        print("Quest Count: " + Tracker.ST.uiJoystickController.objectsList.Count);
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.recipeListButtons);
        Tracker.ST.uiJoystickController.CleanseList();
        print(Tracker.ST.uiJoystickController.objectsList.Count);
        // Only with controller input does the highlighter jump to the first object, and it does so
        // regardless of its previous target.
        if (Tracker.ST.database.usingController && Tracker.ST.uiJoystickController.objectsList.Count > 0)
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
            Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }
}
