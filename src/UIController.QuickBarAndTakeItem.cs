/*
 * Moves skills onto the quick bar and items out of stashes into the party's shared inventory. The
 * quick-bar code works on a pair of UI slots held in itemToSwap1 and itemToSwap2: a null source
 * means the player clicked a button, a set source means a drag. The slot's index among its
 * siblings is also its index into the character's myQuickChoices array, and that array stores
 * sprite names. TakeItem works on currentItem inside currentStashC. It either merges the item into
 * an existing stack or moves it into a blank shared-inventory slot. It then updates mining rolls,
 * triggers, regrowth timers, statistics and the stash and inventory displays.
 */
using System;


using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;


public partial class UIController : MonoBehaviour
{
    #region Quick Slot Functions

    /// <summary>
    /// Finds the container for each of the two slots by checking whether the slot name contains
    /// "Inv", "Body" or "Combat", in that order. It then takes the child at the stored index from
    /// that container into tempItem1 or tempItem2. If a name matches none of the three, that slot's
    /// location and temp item keep their previous values. GetChild throws when the index is not
    /// below the container's child count.
    /// </summary>
    public void TestLocationAttributes()
    {
        if (itemToSwap1.name.Contains("Inv"))
        {
            print("Item 1 is INV");
            item1Loc = partyController.inventoryHolder;
            // Item 1's inventory index is taken from rememberItemInvNum, so the caller has to set
            // that value before this runs.
            invItemNum1 = rememberItemInvNum;
            print("ITEM NUMBER 1 # IS: " + invItemNum1);
            tempItem1 = item1Loc.GetChild(invItemNum1).gameObject;
        }
        else if (itemToSwap1.name.Contains("Body"))
        {
            print("Item 1 is BODY");
            item1Loc = characterStats.equipmentHolder.transform;
            tempItem1 = item1Loc.GetChild(invItemNum1).gameObject;
            // Only the body branch sets this flag; the inventory and combat branches leave it as
            // it was.
            firstItemWasInInv = true;
        }
        else if (itemToSwap1.name.Contains("Combat"))
        {   //If the combine inventory is active
            print("Item 1 is COMBAT");
            item1Loc = combatItemsHolder.transform;
            tempItem1 = item1Loc.GetChild(invItemNum1).gameObject;
        }

        if (itemToSwap2.name.Contains("Inv"))
        {   //If the active inventory is the main one.
            print("Item 2 is INV");
            item2Loc = partyController.inventoryHolder;
            // The grandparent's name picks the offset: slots under "AllDupSlots" are shifted by
            // dupItemStartNum, and every other inventory slot by itemStartNum. For example,
            // invItemNum2 of 3 with itemStartNum 10 selects child 13. Because the offset is added
            // with +=, invItemNum2 must be reset before each call or the offset builds up.
            if (itemToSwap2.transform.parent.transform.parent.name != "AllDupSlots")
            {
                invItemNum2 += partyController.itemStartNum;
            }
            else
            {
                invItemNum2 += partyController.dupItemStartNum;
            }

            print("ITEM NUMBER 2 # IS: " + invItemNum2);

            tempItem2 = item2Loc.GetChild(invItemNum2).gameObject;
        }
        else if (itemToSwap2.name.Contains("Body"))
        { //If the item in question is one of the body parts/items, which are replaced by the inventory items.
            print("Item 2 is BODY");
            item2Loc = characterStats.equipmentHolder.transform;
            tempItem2 = item2Loc.GetChild(invItemNum2).gameObject;
            // Mirrors the flag set for item 1 when that slot is a body slot.
            secondItemWasInInv = true;
        }
        else if (itemToSwap2.name.Contains("Combat"))
        {   //If the combine inventory is active
            print("Item 2 is COMBAT");
            item2Loc = combatItemsHolder.transform;
            tempItem2 = item2Loc.GetChild(invItemNum2).gameObject;
        }
    }


    /// <summary>
    /// PlaceSkillInQuickBar treats a null itemToSwap1 as a button click rather than a drag, so this
    /// reset has to come before a click-driven placement.
    /// </summary>
    public void PrepQuickSlotPlacement()
    {
        itemToSwap1 = null;
        itemToSwap2 = null;
    }

    public void PlaceSkillInQuickBar()
    {

        // The three lists are reloaded from the character's SkillsHolder on every call, because
        // CanThisBeDragged looks names up through these fields.
        skillBase = characterStats.mySkillsHolder.GetComponent<SkillsHolder>().mySkills;
        abilityBase = characterStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;
        spellBase = characterStats.mySkillsHolder.GetComponent<SkillsHolder>().mySpells;

        //IF THIS IS TRIGGERED FROM A BUTTON CLICK
        if (itemToSwap1 == null && currentlySelectedItem)
        {
            // 99 means "no slot changed". The bounds check after the branches skips highlighting
            // while it stays at or above the bar's child count.
            int quickSlotThatWasModified = 99;
            string[] strToCut1 = currentlySelectedItem.name.Split('-');

            if (currentlySelectedItem.name.Contains("QuickSlot"))
            {
                // Quick slot names carry a 1-based number after the first '-', so "QuickSlot-3"
                // clears index 2. int.Parse throws if that part is not a number.
                quickSlotThatWasModified = int.Parse(currentlySelectedItem.name.Split('-')[1]) - 1;
                // Clears the slot in the saved choices and on screen, so the stored data and the
                // visible sprite stay in step.
                characterStats.myQuickChoices[quickSlotThatWasModified] = "Blank";
                currentlySelectedItem.GetComponent<Image>().sprite = Resources.Load<Sprite>("Abilities/Blank");
                FetchAbilityStats();
                increaseSkillMenuGroup.SetActive(false);
                maxLevelBox.transform.parent.gameObject.SetActive(false);
                Tracker.ST.spellDetails.spellLevelSetup.SetActive(false);
            }
            else if (currentlySelectedItem.name.Contains("CombatSkill"))
            {
                string[] strToCut2 = currentlySelectedItem.name.Split('-');

                // Fills the leftmost slot whose sprite is named "Blank" and stores the skill's
                // sprite name as the choice. If no slot is blank, the loop ends with nothing
                // changed and the shared cleanup below runs.
                for (int i = 0; i < quickSlotHolder.transform.childCount; i++)
                {
                    if (quickSlotHolder.transform.GetChild(i).GetComponent<Image>().sprite.name == "Blank")
                    {
                        quickSlotThatWasModified = i;

                        quickSlotHolder.transform.GetChild(i).GetComponent<Image>().sprite = currentlySelectedItem.GetComponent<Image>().sprite;
                        characterStats.myQuickChoices[i] = currentlySelectedItem.GetComponent<Image>().sprite.name;
                        FetchAbilityStats();
                        increaseSkillMenuGroup.SetActive(false);

                        CheckQuickSlotStatus();
                        CheckQuickSlotStatus();

                        // Removes every damage icon. Destroy only takes effect at frame end, so
                        // the child count read for the loop does not change while it runs.
                        for (int j = damageIconHolder.transform.childCount - 1; j > -1; j--)
                        {
                            Destroy(damageIconHolder.transform.GetChild(j).gameObject);
                        }

                        // Points the button highlighter at the slot that was just filled, then
                        // returns so the generic cleanup below does not run as well.
                        Tracker.ST.buttonHighlighter.myTarget = quickSlotHolder.transform.GetChild(i).gameObject;
                        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
                        maxLevelBox.transform.parent.gameObject.SetActive(false);
                        Tracker.ST.spellDetails.spellLevelSetup.SetActive(false);
                        return;
                    }
                }
            }
            // Reached after clearing a quick slot, or when a combat skill found no blank slot. It
            // refreshes the bar and highlights the cleared slot if one exists.
            CheckQuickSlotStatus();
            if (quickSlotThatWasModified < quickSlotHolder.transform.childCount)
            {
                Tracker.ST.buttonHighlighter.myTarget = quickSlotHolder.transform.GetChild(quickSlotThatWasModified).gameObject;
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
            for (int i = damageIconHolder.transform.childCount - 1; i > -1; i--)
            {
                Destroy(damageIconHolder.transform.GetChild(i).gameObject);
            }
            return;
        }

        // Drag path: itemToSwap1 has to be set by this point, because its sprite name identifies
        // the dragged skill.
        string nameToSend = itemToSwap1.GetComponent<Image>().sprite.name;

        bool canThisBeDragged = CanThisBeDragged(nameToSend);

        if (canThisBeDragged || itemToSwap1 == null)
        {
            // A drag released over no slot only refreshes the bar and clears the damage icons.
            if (itemToSwap2 == null)
            {
                CheckQuickSlotStatus();
                for (int j = damageIconHolder.transform.childCount - 1; j > -1; j--)
                {
                    Destroy(damageIconHolder.transform.GetChild(j).gameObject);
                }
                return;
            }

            DragObject dragObject = itemToSwap2.GetComponent<DragObject>();
            EntityStats entityStats = currentCharacter.GetComponent<EntityStats>();
            abilityBase = entityStats.mySkillsHolder.GetComponent<SkillsHolder>().myAbilities;

            // Keeps a copy of the dragged sprite in placeHolder_Slot, the same temporary slot
            // SwapQuickBarSlots uses.
            placeHolder_Slot.GetComponent<Image>().sprite = itemToSwap1.GetComponent<Image>().sprite;

            int availableCount = 0;
            for (int i = 0; i < abilityBase.Count; i++)
            {
                if (abilityBase[i].doIHaveThisSkill)
                {
                    availableCount++;
                }
            }
            // Only targets flagged quickSlotItem accept the drop. The dragged sprite and its name
            // overwrite the target slot at the target's sibling index, and the source slot keeps
            // its own sprite.
            if (dragObject.quickSlotItem)
            {
                int slot1Pos = itemToSwap1.transform.GetSiblingIndex();
                int slot2Pos = itemToSwap2.transform.GetSiblingIndex();

                entityStats.myQuickChoices[slot2Pos] = itemToSwap1.GetComponent<Image>().sprite.name;
                itemToSwap2.GetComponent<Image>().sprite = itemToSwap1.GetComponent<Image>().sprite;
            }
        }
        CheckQuickSlotStatus();

        if (itemToSwap2)
        {
            // Hands the slot that received the drop to the tutorial system as its current object.
            Tracker.ST.gameVariables.tutorialObject = itemToSwap2;
        }
    }

    /// <summary>
    /// Looks for the name among abilities first, then spells, then skills. The first list that
    /// recognises it decides the result, which is true only when the matching entry is
    /// quickSlottable. As a side effect it stores the found index in currentAbility or
    /// currentSkill. It returns false when the name is in no list or the index lookup gives -1.
    /// </summary>
    public bool CanThisBeDragged(string skillName)
    {
        bool canBeDragged = false;

        if (Parser.FindAbility(abilityBase, skillName))
        {
            currentAbility = Parser.GetAbilityNum(abilityBase, itemStatsString);
            // A -1 from the lookup means no entry matched, so the method stops before indexing the
            // list with it.
            if (currentAbility == -1)
            {
                return false;
            }
            if (abilityBase[currentAbility].quickSlottable)
            {
                canBeDragged = true;
            }
        }
        else if (Parser.FindSpell(spellBase, skillName))
        {
            currentAbility = Parser.GetSpellNum(spellBase, itemStatsString);
            if (currentAbility == -1)
            {
                return false;
            }
            if (spellBase[currentAbility].quickSlottable)
            {
                canBeDragged = true;
            }
        }
        else if (Parser.HasSkill(skillBase, skillName))
        {
            currentSkill = Parser.GetSkillNum(skillBase, itemStatsString);
            if (currentSkill == -1)
            {
                return false;
            }
            if (skillBase[currentSkill].quickSlottable)
            {
                canBeDragged = true;
            }
        }

        return canBeDragged;
    }

    /// <summary>
    /// Exchanges both the sprite and the stored choice of the two slots, using sibling indexes as
    /// array indexes. For example, slot 0 holding "Fireball" and slot 2 holding "Heal" end up as
    /// slot 0 "Heal" and slot 2 "Fireball". If nothing is under the drop point, it only refreshes
    /// the bar.
    /// </summary>
    public void SwapQuickBarSlots()
    {
        print("Swapping Quick Bar Slots");
        if (itemToSwap2 == null)
        {
            CheckQuickSlotStatus();
            return;
        }
        DragObject dragObject = itemToSwap2.GetComponent<DragObject>();

        // placeHolder_Slot holds itemToSwap1's sprite while itemToSwap1 takes itemToSwap2's, and
        // is then written into itemToSwap2. Without it, one of the two sprites would be lost.
        placeHolder_Slot.GetComponent<Image>().sprite = itemToSwap1.GetComponent<Image>().sprite;

        if (dragObject.quickSlotItem)
        {
            EntityStats entityStats = currentCharacter.GetComponent<EntityStats>();

            int slot1Pos = itemToSwap1.transform.GetSiblingIndex();
            int slot2Pos = itemToSwap2.transform.GetSiblingIndex();

            // Plays the same temporary role for the stored choice string that placeHolder_Slot
            // plays for the sprite.
            string ph_QuickSlot = entityStats.myQuickChoices[slot1Pos];

            itemToSwap1.GetComponent<Image>().sprite = itemToSwap2.GetComponent<Image>().sprite;
            itemToSwap2.GetComponent<Image>().sprite = placeHolder_Slot.GetComponent<Image>().sprite;

            entityStats.myQuickChoices[slot1Pos] = entityStats.myQuickChoices[slot2Pos];
            entityStats.myQuickChoices[slot2Pos] = ph_QuickSlot;
        }
        CheckQuickSlotStatus();
    }

    /// <summary>
    /// Any body slot whose sprite name contains "UI_" gets back the sprite of its first child
    /// image. Each body slot therefore needs a child with an Image component.
    /// </summary>
    public void ReassessBlankSlots()
    {
        for (int i = 0; i < bodySlots.Count; i++)
        {
            Image bodySlotImage = bodySlots[i];
            if (bodySlotImage.sprite.name.Contains("UI_"))
            {
                bodySlotImage.sprite = bodySlots[i].transform.GetChild(0).GetComponent<Image>().sprite;
            }
        }
    }

    #endregion

    #region TakeOutofStash

    /// <summary>
    /// Does nothing when there is no current item or it is the "blank_item" placeholder. Otherwise
    /// it transfers the item and updates every display and counter that depends on it. Several
    /// steps read currentStashC, so a stash has to be current when this runs.
    /// </summary>
    public void TakeItem()
    {
        if (currentItem == null || currentItem.name == "blank_item")
        {
            return;
        }

        GameObject nextInQueue = null;


        // When a single item is taken from a drop stash, this remembers the stashSlots entry at 14
        // plus the item's index, for example stashSlots[16] for index 2. It is read before the
        // item moves, because moving changes the sibling index, and the highlighter jumps to it at
        // the end.
        if (!takingAll)
        {
            if (currentStashC && currentStashC.dropStash)
            {
                nextInQueue = stashSlots[14 + currentItem.transform.GetSiblingIndex()].transform.GetChild(0).gameObject;
            }
        }

        ItemBase itemToReceive = currentItem.GetComponent<ItemHolder>().itemBase;
        currentItemBase = itemToReceive;

        print("Taking: " + currentItemBase.prefabName);

        // These three ore prefabs get their material type from their prefab name before the item
        // is stored.
        if (currentItemBase.prefabName == "iron_ore_1-1")
        {
            currentItemBase.SetMaterialType("Iron");
        }
        if (currentItemBase.prefabName == "silver_ore_1-1")
        {
            currentItemBase.SetMaterialType("Silver");
        }
        if (currentItemBase.prefabName == "corundum_ore_1-1")
        {
            currentItemBase.SetMaterialType("Corundum");
        }

        // Mining runs only for items that need a pickaxe, outside combat, and from a regular
        // (non-drop) stash. CheckForPickAxeMaterial returns the pickaxe to use, or null.
        if (itemToReceive.needsPickAxe && !SceneController.sceneController.inCombat && !currentStashC.dropStash)
        {
            print("Checking for pickaxe");
            ItemBase toolToUse = Tracker.ST.gameVariables.CheckForPickAxeMaterial("", true);

            if (toolToUse != null)
            {
                string nameToSend = "";

                // When the pickaxe is in the first character's worn-equipment slot 3, the gem roll
                // uses that character's findGems, doubled while the leader is "Dimas" with
                // oreBoostTimer running. Any other pickaxe adds its first modifier's modFindGems,
                // so findGems 5 with modFindGems 3 rolls at 8.
                if (Tracker.ST.partyController.allCharacterStats[0].myWornEquipmentIB[3] == toolToUse)
                {
                    if (Tracker.ST.partyController.partyMembers[0].name == "Dimas" && Tracker.ST.abilityDetails.oreBoostTimer > 0)
                    {
                        nameToSend = Tracker.ST.gameVariables.RollForGem(Tracker.ST.partyController.allCharacterStats[0].findGems * 2);
                    }
                    else
                    {
                        nameToSend = Tracker.ST.gameVariables.RollForGem(Tracker.ST.partyController.allCharacterStats[0].findGems);
                    }

                }

                else
                {
                    nameToSend = Tracker.ST.gameVariables.RollForGem(Tracker.ST.partyController.allCharacterStats[0].findGems + toolToUse.itemAttributeModifiers[0].modFindGems);
                }

                // RollForGem returns an empty name when no gem was found, and then no pop-up or
                // gem is created.
                if (nameToSend != "")
                {
                    // The pop-up is cloned from popUpGem and placed first among the main canvas's
                    // children.
                    GameObject popUpReplacement = Instantiate(popUpGem.gameObject, popUpGem.transform.position, Quaternion.identity);
                    popUpReplacement.SetActive(true);

                    popUpReplacement.transform.SetParent(mainCanvas.transform);
                    popUpReplacement.transform.SetSiblingIndex(0);
                    Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[5], 1 * Tracker.ST.settingsController.masterSoundVolume);

                    // The gem prefab is loaded from Resources by the rolled name. The instance is
                    // renamed to its prefabName so name-based lookups in the inventory match it,
                    // and it stays hidden until it lands in a slot.
                    GameObject prefab = Instantiate(Resources.Load("Prefabs/Items/Gem/" + nameToSend) as GameObject, Vector3.zero, Quaternion.identity);

                    popUpReplacement.transform.GetChild(0).GetComponent<Image>().sprite = prefab.GetComponent<SpriteRenderer>().sprite;

                    ItemBase gemBase = prefab.GetComponent<ItemHolder>().itemBase;
                    prefab.name = gemBase.prefabName;

                    prefab.SetActive(false);

                    // gemsMined counts every gem, while oresGotten holds each distinct prefab name
                    // once. Its size becomes the tally for the all-gems achievement.
                    Tracker.ST.gameVariables.myVariables.statTracker.gemsMined++;
                    if (!Tracker.ST.gameVariables.myVariables.statTracker.oresGotten.Contains(gemBase.prefabName))
                    {
                        Tracker.ST.gameVariables.myVariables.statTracker.oresGotten.Add(gemBase.prefabName);
                    }

                    AchievementBase achBase = Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_MINE_ALL_GEMS");
                    achBase.tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.oresGotten.Count;
                    achBase.CheckTally();

                    // If the gem merges into an existing stack, the spare instance is destroyed;
                    // otherwise the instance itself goes into the first blank shared-inventory
                    // slot.
                    bool foundStack = CheckForFreeStackMatch(gemBase, prefab);

                    if (!foundStack)
                    {
                        SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), prefab, gemBase);
                    }
                    else
                    {
                        Destroy(prefab);
                    }
                }
            }
            else
            {
                print("No Gems");
            }
            // The mining sound and the oreMined counter apply to every pickaxe take, whether or
            // not a gem was found.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.hitSounds[7], 0.5f * Tracker.ST.settingsController.masterSoundVolume);

            Tracker.ST.gameVariables.myVariables.statTracker.oreMined++;

            if (currentStashC != null)
            {
                // Taking ore from farther away than the stash's rangeToReach completes the
                // telekinesis achievement.
                if (!currentStashC.dropStash && Vector2.Distance(Tracker.ST.player.transform.position, currentStashC.roundedPos) > currentStashC.rangeToReach)
                {
                    Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_MINE_WITH_TELEKENESIS").CompleteAchievement();
                }
            }
        }
        if (currentStashC.m_StashType.ToString() == "Ingredient")
        {
            Tracker.ST.gameVariables.myVariables.statTracker.ingredientsPicked++;
        }



        // While Dimas's ore boost runs, each item from an Ore stash gets one extra in its stack. A
        // second pop-up is raised 64 units, scaled by canvas scale, DPI and window adjustment, so
        // it sits above the gem pop-up.
        if (Tracker.ST.partyController.partyMembers[0].name == "Dimas" && Tracker.ST.abilityDetails.oreBoostTimer > 0 && currentStashC.m_StashType.ToString() == "Ore")
        {
            itemToReceive.numberInStack++;

            GameObject popUpReplacement = Instantiate(popUpGem.gameObject, popUpGem.transform.position + new Vector3(0, 64 * canvasScale * Tracker.ST.settingsController.dpiValue * windowAdjustment, 0), Quaternion.identity);
            popUpReplacement.SetActive(true);

            popUpReplacement.transform.SetParent(mainCanvas.transform);
            popUpReplacement.transform.SetSiblingIndex(0);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[5], 1 * Tracker.ST.settingsController.masterSoundVolume);

            GameObject prefab = (Resources.Load("Prefabs/Items/Ingredient/" + itemToReceive.prefabName) as GameObject);

            popUpReplacement.transform.GetChild(0).GetComponent<Image>().sprite = prefab.GetComponent<SpriteRenderer>().sprite;
        }

        print("Got here");
        // A non-empty invokeString spawns an Invoker set to call that function.
        if (itemToReceive.invokeString != "")
        {
            Invoker invokerRef = Instantiate(Tracker.ST.invoker, Vector3.zero, Quaternion.identity);
            invokerRef.functionToInvoke = itemToReceive.invokeString;
            invokerRef.gameObject.SetActive(true);

            Destroy(invokerRef);
        }
        print("Got here 2");
        // invokeChild is an index into universalInvoker's children, with 0 meaning none. The
        // chosen invoker gets a 0.25 delay and is activated while moved one level up, then
        // deactivated and returned under universalInvoker.
        if (itemToReceive.invokeChild != 0)
        {
            GameObject invoker = Tracker.ST.universalInvoker.transform.GetChild(itemToReceive.invokeChild).gameObject;
            invoker.GetComponent<Invoker>().invokeDelay = 0.25f;
            invoker.SetActive(true);
            invoker.transform.SetParent(invoker.transform.parent.transform.parent.transform);
            invoker.SetActive(false);
            invoker.transform.SetParent(Tracker.ST.universalInvoker.transform);
        }
        // Each non-empty trigger name is queued on builtUpTriggers, and every entry is blanked
        // afterwards. Taking the same item again therefore queues nothing.
        if (itemToReceive.activateTriggersOnTake != null)
        {
            for (int i = 0; i < itemToReceive.activateTriggersOnTake.Count; i++)
            {
                if (itemToReceive.activateTriggersOnTake[i] != "")
                {
                    SceneController.sceneController.builtUpTriggers.Add(GF.GetTriggerByName(itemToReceive.activateTriggersOnTake[i]));
                }
                itemToReceive.activateTriggersOnTake[i] = "";
            }
        } 
        if (itemToReceive.boolsOnTake != null)
        {
            for (int i = 0; i < itemToReceive.boolsOnTake.Count; i++)
            {
                // Each name in boolsOnTake must be a public field of myVariables, which is set to
                // true through reflection. GetField returns null for an unknown name, and SetValue
                // on that null throws.
                Tracker.ST.gameVariables.myVariables.GetType().GetField(itemToReceive.boolsOnTake[i]).SetValue(Tracker.ST.gameVariables.myVariables, true);
            }
        }

        print("Got here 3");
        print("Got here 4");

        // When the stash was full before this take, both growth timers restart. For realtime
        // regrowth the countdown becomes hours times 3600 seconds, for example 2 hours gives 7200.
        // The global time is recorded without the accelerated time.
        if (currentStashC.stashBase.myItems.Count == currentStashC.maxItems)
        {
            currentStashC.stashBase.growthTimerRealtime = 0;
            currentStashC.stashBase.growthTimer = 0;
            if (currentStashC.stashBase.hoursToRegrowRealtime != 0)
            {
                currentStashC.myTimer.originalDateTime = (float)Tracker.ST.dayNightController.playTime;
                currentStashC.stashBase.lastRecordedGlobalTime = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
                currentStashC.stashBase.lastRecordedPlayTime = (float)Tracker.ST.dayNightController.playTime;
                currentStashC.stashBase.countdownTimer = currentStashC.stashBase.hoursToRegrowRealtime * 60 * 60;
            }
        }

        print("Got here 4");
        StashController stashController = currentItem.GetComponent<StashController>();

        // When no existing stack matches, the item object itself moves into the first blank
        // shared-inventory slot. Its index is captured first because the move changes it.
        if (!CheckForFreeStackMatch(itemToReceive, currentItem))
        {
            print("Got here 5");

            int siblingIndex = currentItem.transform.GetSiblingIndex();

            SendItemToSharedInventory(FindBlankSlotInSharedInv(partyController.inventoryHolder.transform), currentItem, itemToReceive);
            // In a drop stash, the stash's data and container list at the old index are re-read
            // from whatever child now sits at that index in the item container.
            if (currentStashC.dropStash)
            {
                currentStashC.stashBase.myItems[siblingIndex] = currentStashC.itemContainer.transform.GetChild(siblingIndex).GetComponent<ItemHolder>().itemBase;
                currentStashC.itemsInContainer[siblingIndex] = currentStashC.itemContainer.transform.GetChild(siblingIndex).gameObject;
            }

            // Taking a chest item makes its StashController build a drop stash, passing the
            // inverse of the shopping flag.
            if (itemToReceive.chest)
            {
                print("Got here 6");
                stashController.CreateDropStash(!shopping);
            }
        }
        else
        {
            // A stack matched, so this object is no longer needed. Detaching it first takes it out
            // of its container at once, because Destroy only acts at frame end. Regular stashes
            // destroy it, while drop stashes put a blank at the same index.
            print("Got here 7 currentitem: " + currentItem.name);
            int siblingIndex = currentItem.transform.GetSiblingIndex();
            Transform parent = currentItem.transform.parent.transform;

            currentItem.transform.SetParent(Tracker.ST.gameManager.transform);

            if (!currentStashC.dropStash)
            {
                print("Destroying. Index: " + siblingIndex);
                print(parent.name);
                Destroy(currentItem);
            }
            else
            {
                print("Replacing. Index: " + siblingIndex);
                print(parent.name);
                ReplaceItemWithBlank(currentItem, parent, siblingIndex, true);
            }

            // In combat with the inventory closed, a blank slot is inserted at the same index in
            // the combat item list so the remaining items keep their positions.
            if (sceneController.inCombat && !inventoryToggle)
            {
                print("Got here 8");
                print("Index: " + siblingIndex);

                GameObject emptySlot = InsertBlankSlot(combatItemsHolder.transform);
                emptySlot.transform.SetSiblingIndex(siblingIndex);
            }
        }

        int subIndexNumber = 0;
        if (stashIsOpen)
        {
            if (!currentStashC.dropStash)
            {
                print("Got here 9");
                // Records the take as "type/prefab/material" in itemsTaken and clears the
                // container entry at itemStatsNumber; subIndexNumber is 0 here.
                currentStashC.stashBase.itemsTaken.Add(itemToReceive.m_ItemType.ToString() + "/" + itemToReceive.prefabName + "/" + itemToReceive.m_MaterialType.ToString());

                currentStashC.itemsInContainer[(itemStatsNumber - subIndexNumber)] = null;


                // A regenerating stash restarts its growth timers once it is empty or below its
                // maximum.
                if (currentStashC.stashBase.regenerate)
                {
                    if (currentStashC.stashBase.empty || currentStashC.stashBase.myItems.Count < currentStashC.maxItems)
                    {
                        currentStashC.stashBase.growthTimer = 0;
                        currentStashC.stashBase.growthTimerRealtime = 0;
                    }
                }
            }
        }
        print("Got here 10");
        // The treasure sound is picked by the material enum's integer value, so treasureSounds
        // needs one entry per material.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[((int)itemToReceive.m_MaterialType)], 1 * Tracker.ST.settingsController.masterSoundVolume);

        // Recipes keep currentItem, because the recipe step further down still needs it to blank
        // its inventory slot.
        if (itemToReceive.m_ItemType.ToString() != "Recipe")
        {
            currentItem = null;
        }

        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        Destroy(itemHighlighter);
        Destroy(availabilityHighlighter);

        if (!takingAll)
        {
            CheckForQuestCompletion();
        }

        // Selection names without a '-' are dropped, so the Split index [1] below always exists.
        if (currentlySelectedItem)
        {
            string[] strToCut3 = currentlySelectedItem.name.Split('-');

            if (strToCut3.Length < 2)
            {
                currentlySelectedItem = null;
            }
        }

        if (currentlySelectedItem != null)
        {
            print("Currently Selected item: " + currentlySelectedItem);
            string[] strToCut2 = currentlySelectedItem.name.Split('-');
            print("StrToCut1: " + strToCut2[1]);

            // A numbered selection clears a slot's sprite, frame and scale. In combat with the
            // inventory hidden, the number indexes combat resolution elements directly. Otherwise
            // it is 1-based into stashSlots, so "-4" resets stashSlots[3].
            if (int.TryParse(strToCut2[1], out _))
            {
                if (sceneController.inCombat && !inventoryUIElements[0].activeSelf)
                {
                    combatResolutionUIElements[int.Parse(strToCut2[1])].GetComponent<Image>().sprite = blankSlot;
                    stashSlots[int.Parse(strToCut2[1])].sprite = itemMaterialFrames[0];
                    combatResolutionUIElements[int.Parse(strToCut2[1])].transform.localScale = new Vector3(1, 1, 1);
                }
                else
                {
                    stashSlots[int.Parse(strToCut2[1]) - 1].transform.GetChild(0).GetComponent<Image>().sprite = blankSlot;
                    stashSlots[int.Parse(strToCut2[1]) - 1].sprite = itemMaterialFrames[0];
                    stashSlots[int.Parse(strToCut2[1]) - 1].transform.GetChild(0).transform.localScale = new Vector3(1, 1, 1);
                }
            }
        }
        else if (!takingAll)
        {
            // With no selection, the slot at itemStatsNumber is the one reset.
            print("Item Stat Number: " + (itemStatsNumber - subIndexNumber));
            print("Taking From Inv Chest");

            stashSlots[itemStatsNumber - subIndexNumber].transform.GetChild(0).GetComponent<Image>().sprite = blankSlot;
            stashSlots[itemStatsNumber - subIndexNumber].sprite = itemMaterialFrames[0];
            stashSlots[itemStatsNumber - subIndexNumber].transform.GetChild(0).transform.localScale = new Vector3(1, 1, 1);
        }



        if (stashIsOpen)
        {
            currentStashC.CheckChestInventory(currentStashC.stashBase);
        }


        // While combat resolution is showing, the item leaves the combat stash, and the continue
        // button stays disabled as long as any unique item remains there.
        if (combatResolutionUIElements[0].active)
        {
            combatCycler.combatStash.myItems.Remove(itemToReceive);

            bool containsUniques = false;
            for (int i = 0; i < combatCycler.combatStash.myItems.Count; i++)
            {
                if (combatCycler.combatStash.myItems[i].unique)
                {
                    containsUniques = true;
                }
            }

            Tracker.ST.uiController.combatContinue.interactable = !containsUniques;
        }

        // In a drop stash, itemsTaken is cleared and both the inventory and the stash are rebuilt
        // to show the new layout.
        if (currentStashC.dropStash)
        {
            currentStashC.stashBase.itemsTaken.Clear();
            PopulateSharedInventory();
            OpenStash(currentStashC.stashBase, currentStash, currentStashC.itemsInContainer);
        }

        if (itemToReceive.m_ItemType.ToString() == "Recipe")
        {
            Tracker.ST.gameVariables.AddRecipe(itemToReceive);
            ReplaceItemWithBlank(currentItem, partyController.inventoryHolder, currentItem.transform.GetSiblingIndex(), true);
        }

        // During combat, the combat inventory is rebuilt and the moonstone count is recounted
        // across the group inventory and chests.
        if (SceneController.sceneController.inCombat && !currentStashC.dropStash && !takingAll)
        {
            PopulateCombatInventory(false);
            Tracker.ST.gameVariables.myVariables.moonstoneCount = Parser.GetItemNumberInGroupInvAndChests("Moonstones");

        }

        if (itemToReceive.bookOrNote)
        {
            Tracker.ST.gameVariables.checkForBooksAndNotes = true;
        }

        // The stash closes only when it is now empty, it is a regular open stash, no combat is
        // running and this is not a take-all.
        if (currentStashC.stashBase.empty && !currentStashC.dropStash && currentStashC.stashBase.open && !SceneController.sceneController.inCombat && !takingAll)
        {
            print("CLOSING");
            CloseStash();
        }
        else
        {
            if (!currentStashC.dropStash)
            {
                // Otherwise, for regular stashes the old stack labels are destroyed and one label
                // is made for each item with more than one in its stack. itemDisplayTextBox is set
                // before itemDisplayBox is cloned, so each clone shows its own count.
                foreach (Transform child in invStashItemNumberHolder)
                {
                    Destroy(child.gameObject);
                }

                for (int i = 0; i < currentStashC.stashBase.myItems.Count; i++)
                {
                    if (currentStashC.stashBase.myItems[i].numberInStack > 1)
                    {
                        itemDisplayTextBox.text = currentStashC.stashBase.myItems[i].numberInStack.ToString();
                        GameObject itemNumber = Instantiate(itemDisplayBox, Vector3.zero, Quaternion.identity);
                        itemNumber.transform.SetParent(invStashItemNumberHolder);
                        Vector3 posRef = stashSlots[i].transform.position;
                        itemNumber.transform.position = posRef;
                        itemNumber.transform.localScale = new Vector3(1, 1, 1);
                        itemNumber.SetActive(true);
                    }
                }
            }
        }

        // After a single take from a drop stash, the inventory buttons are rebuilt and the
        // highlighter moves to the slot remembered at the start.
        if (!takingAll)
        {
            if (currentStashC && currentStashC.dropStash)
            {
                print("Setting Inventory from Opening Drop Stash");
                SetUpInventoryButtons();
                if (nextInQueue)
                {
                    Tracker.ST.buttonHighlighter.myTarget = nextInQueue;
                    Tracker.ST.buttonHighlighter.AdaptToObjectSize(nextInQueue, true);
                }
            }
        }
        if (itemToReceive.unique)
        {
            // Each unique item's identified name is recorded only once.
            if (!Tracker.ST.gameVariables.myVariables.uniquesObtained.Contains(itemToReceive.identifiedName))
            {
                Tracker.ST.gameVariables.myVariables.uniquesObtained.Add(itemToReceive.identifiedName);
            }
        }

        // The stash object's own ItemHolder can be sold only when every item left is "blank_item"
        // or none remain; otherwise its sale mark is cleared. For example, 3 items of which 2 are
        // blanks leave a count of 1, so it stays unsellable.
        if (currentStash != null && currentStashC != null)
        {
            ItemHolder itemHolder = currentStash.gameObject.GetComponent<ItemHolder>();

            if (itemHolder != null)
            {
                int checkForCount = currentStashC.stashBase.myItems.Count;
                for (int i = 0; i < currentStashC.stashBase.myItems.Count; i++)
                {
                    if (currentStashC.stashBase.myItems[i].prefabName == "blank_item")
                    {
                        checkForCount--;
                    }
                }

                if (checkForCount == 0)
                {
                    itemHolder.itemBase.canBeSold = true;
                }
                else
                {
                    itemHolder.itemBase.canBeSold = false;
                    itemHolder.itemBase.markedForSale = false;
                }
            }
        }

    }
    #endregion
}
