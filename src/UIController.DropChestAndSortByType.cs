using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;


public partial class UIController : MonoBehaviour
{

    /// <summary>
    /// Swaps two item slots where at least one lies in a brew or drop-chest stash; a null stash
    /// means that side is the party inventory.
    /// </summary>
    public void SendItemToDropChest(StashController stash1C, StashController stash2C)
    {
        //If Player is sending an item to a chest, then do the following
        print("dropChest");
        // A chest cannot be placed inside a drop chest, so the move is refused and only the
        // overlay colours change.
        if (currentItemBase.chest && Tracker.ST.uiController.itemToSwap2.name.Contains("ItemDrop"))
        {
            //They should not be able to store a chest in another chest, so it will fail, but change the colors of the important vars
            chestOverlay.color = new Color(0.65f, 0.55f, 0.4f, 0);
            subChestOverlay.color = new Color(0.65f, 0.55f, 0.4f, 1);
            return;
        }

        //Debug count info
        if (stash1C)
        {
            print("Stash1C: " + stash1C);
        }
        else
        {
            print("Stash1C: null");
        }

        if (stash2C)
        {
            print("Stash2C: " + stash2C);
        }
        else
        {
            print("Stash2C: null");
        }
        // Each folder is the Transform whose children are the item objects for that side of the
        // swap.
        Transform item1Folder = null;
        Transform item2Folder = null;



        //If Item 1 is from the Party Inventory this line will get the party slot
        if (stash1C == null)
        {
            item1Folder = partyController.inventoryHolder.transform;
        }
        else
        {
            item1Folder = stash1C.itemContainer;
        }

        //If Item 2 is from the Party Inventory this line will get the party slot
        if (stash2C == null)
        {
            item2Folder = partyController.inventoryHolder.transform;
        }
        else
        {
            item2Folder = stash2C.itemContainer;
        }
        print("Getting affected Slot");
        //Gets the affected GameObjects/ Item Names
        string[] findAffectedSlot = itemToSwap1.name.Split('-');
        invItemNum1 = int.Parse(findAffectedSlot[1]) - 1;
        string[] findAffectedSlot2 = itemToSwap2.name.Split('-');
        invItemNum2 = int.Parse(findAffectedSlot2[1]) - 1;


        print(invItemNum1);
        print(invItemNum2);

        GameObject firstItemForSwap = null;
        GameObject secondItemForSwap = null;

        //If both items are part of brews or mix an brews
        if ((itemToSwap1.name.Contains("ItemBrew") && itemToSwap2.name.Contains("ItemBrew")) || (itemToSwap1.name.Contains("ItemDrop") && itemToSwap2.name.Contains("ItemDrop")))
        {
            print("Sending item from brew slot to brew");
            firstItemForSwap = item1Folder.GetChild(invItemNum1).gameObject;
            secondItemForSwap = item2Folder.GetChild(invItemNum2).gameObject;
        }
        //If Item 1 is in a brew but not item 2
        else if ((itemToSwap1.name.Contains("ItemBrew") && !itemToSwap2.name.Contains("ItemBrew")) || (itemToSwap1.name.Contains("ItemDrop") && !itemToSwap2.name.Contains("ItemDrop")))
        {
            print("Sending item from brew inv slot to shared slot");
            //If stash1 is open, that means the second slot has to be from either the shared inventory or a stash 
            if (stash2C == null)
            {
                //If Item 2 is in the shared inventory then it begins at itemstartnum
                if (itemToSwap2.transform.parent.transform.parent.name != "AllDupSlots")
                {
                    secondItemForSwap = item2Folder.GetChild(invItemNum2 + partyController.itemStartNum).gameObject;
                }
                //Otherwise it starts at dupitemstartnum
                else
                {
                    secondItemForSwap = item2Folder.GetChild(invItemNum2 + partyController.dupItemStartNum).gameObject;
                }
            }
            else
            {
                //If the stash is open then we know for the last index to be the player inventory its the first slot of the second container
                secondItemForSwap = item2Folder.GetChild(invItemNum2).gameObject;
            }

            //The first slot is determined by which brew slot the player sent

            firstItemForSwap = item1Folder.GetChild(invItemNum1).gameObject;
        }
        //If item 2 is from a brew but not item 1
        else
        {
            print("Sending item from shared inv slot to brew");
            print(Tracker.ST.partyController.lastDraggedIndex);
            //The first slot is the one the player last dragged from the shared inventory
            if (itemToSwap1.transform.parent.transform.parent.name != "AllDupSlots")
            {
                firstItemForSwap = item1Folder.GetChild(Tracker.ST.partyController.lastDraggedIndex).gameObject;
            }
            else
            {
                firstItemForSwap = item1Folder.GetChild(Tracker.ST.partyController.lastDraggedIndex).gameObject;
            }

            //The second slot is determined by which brew slot the player sent
            secondItemForSwap = item2Folder.GetChild(invItemNum2).gameObject;
        }

        //Gets the item base RefereneceIDs
        ItemBase tempItem1 = firstItemForSwap.GetComponent<ItemHolder>().itemBase;
        ItemBase tempItem2 = secondItemForSwap.GetComponent<ItemHolder>().itemBase;


        //If either item is from a chest, do not allow them to be put in each other
        if (tempItem1.m_ItemType.ToString() == "Chest" || tempItem2.m_ItemType.ToString() == "Chest")
        {
            return;
        }
        //Getting container parents
        Transform item1Parent = firstItemForSwap.transform.parent.transform;
        Transform item2Parent = secondItemForSwap.transform.parent.transform;
        int item1Index = firstItemForSwap.transform.GetSiblingIndex();
        int item2Index = secondItemForSwap.transform.GetSiblingIndex();
        print("Item 1 Index: " + item1Index);
        print("Item 2 Index: " + item2Index);
        // Each item takes the other's parent and position, so the two hierarchies swap places
        // exactly.
        firstItemForSwap.transform.SetParent(item2Parent);
        firstItemForSwap.transform.SetSiblingIndex(item2Index);
        secondItemForSwap.transform.SetParent(item1Parent);
        secondItemForSwap.transform.SetSiblingIndex(item1Index);

        print("Sending from " + itemToSwap1.name + " to " + itemToSwap2.name);
        //Swapping logic is set up so that regardless of order it will send correctly

        //If both items are part of brews or mix an brews
        if ((itemToSwap1.name.Contains("ItemBrew") && itemToSwap2.name.Contains("ItemBrew")) || (itemToSwap1.name.Contains("ItemDrop") && itemToSwap2.name.Contains("ItemDrop")))
        {

            print("a");
            // Both sides are stashes in this branch, so both stash controllers must be non-null
            // here.
            stash1C.stashBase.myItems[item1Index] = tempItem2;
            stash1C.itemsInContainer[item1Index] = secondItemForSwap;

            stash2C.stashBase.myItems[item2Index] = tempItem1;
            stash2C.itemsInContainer[item2Index] = firstItemForSwap;


        }
        //If Item 1 is in a brew but not item 2
        else if ((itemToSwap1.name.Contains("ItemBrew") && !itemToSwap2.name.Contains("ItemBrew")) || (itemToSwap1.name.Contains("ItemDrop") && !itemToSwap2.name.Contains("ItemDrop")))
        {
            print("b");
            //Item 1 must be from a brew so we know its stash1
            stash1C.stashBase.myItems[item1Index] = tempItem2;
            stash1C.itemsInContainer[item1Index] = secondItemForSwap;

            //Next check if stash 2 is a container or the player inventory
            if (stash2C == null)
            {
                partyController.inventoryItems[item2Index] = tempItem1;
            }
            else
            {
                stash2C.itemsInContainer[item2Index] = firstItemForSwap;
                stash2C.stashBase.myItems[item2Index] = tempItem1;
            }

        }
        //If item 2 is from a brew but not item 1
        else
        {
            print("c");
            //Item 1 must go to the player inventory
            stash2C.stashBase.myItems[item2Index] = tempItem1;
            stash2C.itemsInContainer[item2Index] = firstItemForSwap;
            partyController.inventoryItems[item1Index] = tempItem2;
        }


        //Here we will set the blank var to false if it is in a stash
        if (stash1C != null)
        {
            ItemHolder stash1HolderCheckForBlanks = stash1C.gameObject.GetComponent<ItemHolder>();
            if (stash1HolderCheckForBlanks != null)
            {
                int numItems = stash1C.stashBase.myItems.Count;
                for (int i = 0; i < stash1C.stashBase.myItems.Count; i++)
                {
                    if (stash1C.stashBase.myItems[i].prefabName == "blank_item")
                    {
                        numItems--;
                    }
                }

                if (numItems == 0)
                {
                    stash1HolderCheckForBlanks.itemBase.canBeSold = true;
                }
                else
                {
                    stash1HolderCheckForBlanks.itemBase.canBeSold = false;
                    stash1HolderCheckForBlanks.itemBase.markedForSale = false;

                }
            }

        }

        if (stash2C != null)
        {
            ItemHolder stash2HolderCheckForBlanks = stash2C.gameObject.GetComponent<ItemHolder>();
            if (stash2HolderCheckForBlanks != null)
            {
                int numItems = stash2C.stashBase.myItems.Count;
                for (int i = 0; i < stash2C.stashBase.myItems.Count; i++)
                {
                    if (stash2C.stashBase.myItems[i].prefabName == "blank_item")
                    {
                        numItems--;
                    }
                }

                if (numItems == 0)
                {
                    stash2HolderCheckForBlanks.itemBase.canBeSold = true;
                }
                else
                {
                    stash2HolderCheckForBlanks.itemBase.canBeSold = false;
                    stash2HolderCheckForBlanks.itemBase.markedForSale = false;
                }
            }

        }

        // The sound is chosen by casting the moved item's material type to an index, so the
        // treasureSounds array needs one entry per material type value.
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[(int)tempItem1.m_MaterialType], 1 * Tracker.ST.settingsController.masterSoundVolume);
        // The shared inventory display is rebuilt from the updated lists after the swap.
        PopulateSharedInventory();

        if (SceneController.sceneController.brewController)
        {
            //This refereshed the brewing meun, which prompts the brew stores to check for type changes as needed for crafting
            SceneController.sceneController.brewController.RefreshBrewingMenu();
        }

        //This actually fixes a bug from earlier where the Drop chest may not set the buttons properly
        if (currentStashC)
        {
            print("1");
            if (currentStashC.dropStash)
            {
                print("2");
                currentStashC.RegisterItems();
                if (currentStashC.stashBase.open)
                {
                    print("3");
                    currentItem = currentStash;
                    OpenStash(currentStashC.stashBase, currentStash, currentStashC.itemsInContainer);
                }
            }
        }

        // The quest check runs last so it sees the final inventory state.
        CheckForQuestCompletion();
    }

    /// <summary>
    /// Sets up and spawns one damage icon, returning twice the half-width used for the combo
    /// slider. A value of 0 means no icon was shown.
    /// </summary>
    public float CreateSpellIcon(SpellBase thisSpell, string damageString, int damageType, Vector3 myPos)
    {

        float damage = 0;
        float multiplier = 0;

        //First get the perk and Spirit Stat as they add to each icon
        float perkAdd = GetTraitValues(characterStats, thisSpell.m_MagicType.ToString());
        if (thisSpell.damageSpell)
        {
            // Damage values are read by reflection from fields named damageString plus a suffix,
            // such as "FireDmgDisplay". The field must exist and hold a float, or GetField/the
            // cast throws.
            if(thisSpell.extraDetails != null && thisSpell.extraDetails.Count > 0)
            {
                damage = (float)thisSpell.extraDetails[0].GetType().GetField(damageString + "DmgDisplay").GetValue(thisSpell.extraDetails[0]);
                multiplier = (float)thisSpell.extraDetails[0].GetType().GetField(damageString + "MultDisplay").GetValue(thisSpell.extraDetails[0]);
            }
            else
            {
                damage = (float)thisSpell.GetType().GetField(damageString + "Dmg").GetValue(thisSpell);
                multiplier = (float)thisSpell.GetType().GetField(damageString + "Mult").GetValue(thisSpell);
            }

        }
        else
        {
            damage = (float)thisSpell.extraDetails[0].GetType().GetField(damageString + "Amount").GetValue(thisSpell.extraDetails[0]);
            multiplier = (float)thisSpell.extraDetails[0].GetType().GetField(damageString + "Mult").GetValue(thisSpell.extraDetails[0]);
        }


        //If the Damage is 0, then do not display the icon
        if (damage == 0)
        {
            return 0;
        }
        damageIcon.sprite = Tracker.ST.gameVariables.damageIcon[damageType];
        //First go to the second most inner part of the damage icon and set the damage text
        damageIcon.transform.GetChild(1).GetComponent<Text>().text = Mathf.RoundToInt(((damage + (damage * (multiplier * (Mathf.Clamp((thisSpell.skill_Lvl + thisSpell.bonusLevels), 1f, (float)thisSpell.cappedLevel) - 1)))) * (characterStats.totalSPI / 10f)) + perkAdd).ToString();
        GameObject icon = damageIcon.gameObject;
        //We are also going to be using the left and right side of the icon to calcaulte the combo slider
        float sliderStart = Vector2.Distance(icon.transform.GetChild(2).transform.position, new Vector2(icon.transform.GetChild(3).transform.position.x, icon.transform.GetChild(2).transform.position.y));
        // The template is configured first and then cloned. The template itself stays as the
        // source for the next call.
        GameObject tempIcon = Instantiate(damageIcon.gameObject, myPos, Quaternion.identity);
        tempIcon.transform.SetParent(damageIconHolder);
        tempIcon.transform.localScale = damageIcon.transform.localScale;
        tempIcon.SetActive(true);
        return sliderStart * 2;
    }

    public void CompareItems()
    {
        ItemBase thisItem = currentItem.GetComponent<ItemHolder>().itemBase;
        ItemBase bodyItem = characterStats.myWornEquipmentIB[currentBodySlotInt];
        print("Comparing: " + thisItem.prefabName + " and " + bodyItem.prefabName);

    }

    public void SendPotionToSelectedSlot()
    {
        // Drops onto a brew slot are ignored. A finished potion goes only to a party slot.
        if (itemToSwap2 != null && itemToSwap2.GetComponent<DetectGuiItem>().brewSlot)
        {
            return;
        }
        if (SceneController.sceneController.brewController.brewStashC.stashBase.myItems.Count == 0)
        {
            return;
        }
        // The finished potion is always the first entry of the brew stash.
        GameObject item1 = SceneController.sceneController.brewController.brewStashC.itemContainer.transform.GetChild(0).gameObject;
        ItemBase item1IB = SceneController.sceneController.brewController.brewStashC.stashBase.myItems[0];
        print("Sending Potion to Selected Spot");
        //If the second item is null or the player slot, then return
        if (itemToSwap2 == null || itemToSwap2.name.Contains("UI_PlayerSlot"))
        {
            return;
        }

        string itemToSwap2String = itemToSwap2.name;
        // "BrewSlot" has no "-N" suffix to parse, so it must return before the Split below.
        if (itemToSwap2String == "BrewSlot")
        {
            return;
        }
        //Split the string by with '-' and remove 1
        string[] findAffectedSlot = itemToSwap2String.Split('-');
        print(findAffectedSlot[1]);
        print(Tracker.ST.partyController.itemStartNum);
        print(int.Parse(findAffectedSlot[1]) - 1 + Tracker.ST.partyController.itemStartNum);
        // The parsed slot number is 1-based and offset by itemStartNum, just as in the party
        // inventory above.
        GameObject item2 = Tracker.ST.partyController.inventoryHolder.transform.GetChild(int.Parse(findAffectedSlot[1]) - 1 + Tracker.ST.partyController.itemStartNum).gameObject;
        //Set the items if the player inventory slot is blank
        if (item2.name == "blank_item")
        {
            SendItemToSharedInventory(item2, item1, item1IB);
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[(int)item1IB.m_MaterialType], 1 * Tracker.ST.settingsController.masterSoundVolume);
            // The brew stash is cleared only after the potion has been handed to the shared
            // inventory.
            SceneController.sceneController.brewController.ClearBrewStash();
            SceneController.sceneController.brewController.RefreshBrewingMenu();
            PopulateSharedInventory();
        }
    }

    public void FillIngredientNumers(EntityController shopC)
    {
        print("Here");
        // Ore counts are filled only when services entry 2 is enabled for this shop.
        if (shopC.shopController.servicesBools[2])
        {
            print("There");
            Tracker.ST.forgeController.FillOreNums();
        }

    }

    public void ToggleSortingMenu()
    {
        sortingMenu.SetActive(!sortingMenu.activeSelf);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[32], 0.5f * Tracker.ST.settingsController.masterSoundVolume);
        
        print("Setting Sorting Menu Buttons");
        //Join the sorting menu buttons


        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.sortButtons;
        // The highlighter starts on sort button 1, so sortButtons needs at least two entries.
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.sortButtons[1];

        // The highlight frame is shown only for controller or keyboard navigation.
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);


    }

    /// <summary>
    /// Reorders the party inventory into three groups: items matching the button's filters first,
    /// then all others, then blanks last. Order within each group is kept.
    /// </summary>
    public void SortByItemType(GameObject thisButton)
    {


        print(thisButton.name);
        print(Tracker.ST.partyController.inventoryHolder.transform.childCount);
        print(Tracker.ST.partyController.inventoryItems.Count);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[52], 1 * Tracker.ST.settingsController.masterSoundVolume);
        //Split the thisButton name so we know what to filter
        string[] separatedTypes = thisButton.name.Split('/');
        //We are going to create a list of types with {0} being the identifier and {1} being the name
        List<string> filters = new List<string>();

        //Ores are sorted with gems rather than with ingredients
        List<string> secondarySortingList = new List<string>();
        secondarySortingList.Add("Iron Ore");
        secondarySortingList.Add("Silver Ore");
        secondarySortingList.Add("Corundum Ore");
        secondarySortingList.Add("Manatite");
        secondarySortingList.Add("Elder Stone");

        //Specific variable to check if we want to add additional filter for ore
        bool gem = false;
        bool ingredient = false;
        print("Preapring to Sort");

        //Add the item types
        for (int i = 1; i < separatedTypes.Length; i++)
        {
            filters.Add(separatedTypes[i]);
        }
        print(separatedTypes.Length);

        if (separatedTypes[1] == "Gem")
        {
            gem = true;
        }
        if (separatedTypes[1] == "Ingredient")
        {
            ingredient = true;
        }

        // A book sort also takes items whose unidentified name is "Codex".
        bool containsBook = filters.Contains("Book");

        //Create two new lists
        List<GameObject> goList = new List<GameObject>();
        List<ItemBase> ibList = new List<ItemBase>();
        List<StashBase> stList = new List<StashBase>();

        List<GameObject> goList2 = new List<GameObject>();
        List<ItemBase> ibList2 = new List<ItemBase>();
        List<StashBase> stList2 = new List<StashBase>();

        //This list will hold blank items so they get put to the end
        List<GameObject> goList3 = new List<GameObject>();
        List<ItemBase> ibList3 = new List<ItemBase>();
        List<StashBase> stList3 = new List<StashBase>();




        print("Starting Sort");
        // This is a diagnostic for when the item list and child count differ. The loop below
        // assumes the child at i matches item i.
        if (Tracker.ST.partyController.inventoryItems.Count != Tracker.ST.partyController.inventoryHolder.transform.childCount)
        {
            print(Tracker.ST.partyController.inventoryItems[Tracker.ST.partyController.inventoryItems.Count - 1].prefabName);
            print(Tracker.ST.partyController.inventoryHolder.transform.GetChild(Tracker.ST.partyController.inventoryHolder.transform.childCount - 1).name);
        }
        for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
        {
            if (Tracker.ST.partyController.inventoryItems[i].prefabName != Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).name)
            {
                print(Tracker.ST.partyController.inventoryItems[i].prefabName + " did not match " + Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).name);
            }
            //Starting at the top we will check to see if the item is a blank item
            if (Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString() == "Blank")
            {
                goList3.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                ibList3.Add(Tracker.ST.partyController.inventoryItems[i]);
                stList3.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
            }
            //If the filters contains the ItemType or if the item is a book and the unidentified name is codex
            else if (filters.Contains(Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString()) || containsBook && Tracker.ST.partyController.inventoryItems[i].unidentifiedName == "Codex")
            {
                //If ingredient is true
                if (ingredient)
                {
                    if (!secondarySortingList.Contains(Tracker.ST.partyController.inventoryItems[i].identifiedName))
                    {
                        goList.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                        ibList.Add(Tracker.ST.partyController.inventoryItems[i]);
                        stList.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                    }
                    else
                    {
                        goList2.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                        ibList2.Add(Tracker.ST.partyController.inventoryItems[i]);
                        stList2.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                    }
                }
                else
                {
                    //Otherwise we will just add it
                    goList.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                    ibList.Add(Tracker.ST.partyController.inventoryItems[i]);
                    stList.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                }

            }
            else if (gem)
            {
                if (secondarySortingList.Contains(Tracker.ST.partyController.inventoryItems[i].identifiedName))
                {
                    goList.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                    ibList.Add(Tracker.ST.partyController.inventoryItems[i]);
                    stList.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                }
                else
                {
                    goList2.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                    ibList2.Add(Tracker.ST.partyController.inventoryItems[i]);
                    stList2.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                }
            }
            else
            {
                goList2.Add(Tracker.ST.partyController.inventoryHolder.transform.GetChild(i).gameObject);
                ibList2.Add(Tracker.ST.partyController.inventoryItems[i]);
                stList2.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
            }

        }

        //Clear the lists
        Tracker.ST.partyController.inventoryItems.Clear();
        // The lists are rebuilt from the groups. SetAsLastSibling in the same order makes child
        // order match list order.
        Tracker.ST.partyController.inventoryItemsSB.Clear();

        for (int i = 0; i < ibList.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(ibList[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(stList[i]);
            goList[i].transform.SetAsLastSibling();
        }
        for (int i = 0; i < ibList2.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(ibList2[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(stList2[i]);
            goList2[i].transform.SetAsLastSibling();
        }
        //Now add the blank items to the end
        for (int i = 0; i < ibList3.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(ibList3[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(stList3[i]);
            goList3[i].transform.SetAsLastSibling();
        }

        //Fix Variables
        currentItem = null;
        currentlySelectedItem = null;
        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        ToggleShowStats();
        sortingMenu.SetActive(false);
        currentItem = null;
        currentItemBase = null;
        // Selection state is reset because indices it referred to no longer point to the same
        // items.
        ChangeInventoryRangeMax(0);


        PopulateSharedInventory();

        print("Setting Inventory Buttons from Sort");
        SetUpInventoryButtons();
    }

    /// <summary>
    /// Reorders non-blank items by gatherGlobalTime and keeps blank slots at the end in their
    /// original order.
    /// </summary>
    public void SortByNewest()
    {

        print(Tracker.ST.partyController.inventoryHolder.transform.childCount);
        print(Tracker.ST.partyController.inventoryItems.Count);


        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[52], 1 * Tracker.ST.settingsController.masterSoundVolume);
        print("Preapring to Sort");




        //Create two new lists
        List<ItemBase> ibList = new List<ItemBase>();
        List<StashBase> stList = new List<StashBase>();
        List<GameObject> goList = new List<GameObject>();

        List<ItemBase> ibList2 = new List<ItemBase>();
        List<StashBase> stList2 = new List<StashBase>();
        List<GameObject> goList2 = new List<GameObject>();

        //We will first backwards and check if the time is greater than any of the other times
        for (int i = Tracker.ST.partyController.inventoryItems.Count - 1; i > -1; i--)
        {
            int index = 0;
            if (Tracker.ST.partyController.inventoryItems[i].prefabName.StartsWith("blank_"))
            {

                ibList2.Insert(index, Tracker.ST.partyController.inventoryItems[i]);
                stList2.Insert(index, Tracker.ST.partyController.inventoryItemsSB[i]);
                goList2.Insert(index, Tracker.ST.partyController.inventoryHolder.GetChild(i).gameObject);
            }
            else
            {

                for (int j = 0; j < ibList.Count; j++)
                {
                    if (Tracker.ST.partyController.inventoryItems[i].gatherGlobalTime > ibList[j].gatherGlobalTime)
                    {
                        index = j + 1;
                    }
                    // The index is the place after the last older item (0 on an empty list), so
                    // the list stays oldest first.
                    index = Mathf.Clamp(index, 0, ibList.Count);

                }
                // Landing past the last position appends.
                if (index == ibList.Count)
                {
                    ibList.Add(Tracker.ST.partyController.inventoryItems[i]);
                    stList.Add(Tracker.ST.partyController.inventoryItemsSB[i]);
                    goList.Add(Tracker.ST.partyController.inventoryHolder.GetChild(i).gameObject);
                }
                else
                {
                    ibList.Insert(index, Tracker.ST.partyController.inventoryItems[i]);
                    stList.Insert(index, Tracker.ST.partyController.inventoryItemsSB[i]);
                    goList.Insert(index, Tracker.ST.partyController.inventoryHolder.GetChild(i).gameObject);
                }

            }

        }
        //Since we really builds the list in reverse, flip the list
        ibList.Reverse();
        stList.Reverse();
        goList.Reverse();

        //Clear the lists
        Tracker.ST.partyController.inventoryItems.Clear();
        Tracker.ST.partyController.inventoryItemsSB.Clear();

        //Add entires and set as sibling
        for (int i = 0; i < ibList.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(ibList[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(stList[i]);
            // Moving each object to last sibling in list order makes child order match the rebuilt
            // lists.
            goList[i].transform.SetAsLastSibling();
        }
        //Add blank items last
        for (int i = 0; i < ibList2.Count; i++)
        {
            Tracker.ST.partyController.inventoryItems.Add(ibList2[i]);
            Tracker.ST.partyController.inventoryItemsSB.Add(stList2[i]);
            goList2[i].transform.SetAsLastSibling();
        }

        //Fix Variables
        currentItem = null;
        currentlySelectedItem = null;
        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        ToggleShowStats();
        sortingMenu.SetActive(false);
        currentItem = null;
        currentItemBase = null;
        ChangeInventoryRangeMax(0);


        PopulateSharedInventory();

        print("Setting Inventory Buttons from Newest Sort");
        SetUpInventoryButtons();
    }
}
