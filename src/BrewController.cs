/*
 * Runs a three-slot brewing station. Clicking the object opens a brewing screen, where the player
 * fills three ingredient slots held by one stash controller; a matching recipe then puts a potion
 * stack into a second, single-item output stash. CheckBrewMenu compares the slot contents with the
 * recipe list. On a match it brews through BrewPotion, which records the recipe via
 * CheckForRecipe; on a miss it consumes one of each ingredient through ReduceItemCounts.
 * EmptyBrewery and TakePotion move slot and output items back into the shared party inventory, and
 * AddPotionIngredientsToCraftTable fills the slots from a known recipe through
 * AddIngredientsToTable. Most state-changing methods end with RefreshBrewingMenu, which redraws
 * slot images, stack counts and button states from the two stashes, and all scene objects are
 * reached through Tracker.ST.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BrewController : MonoBehaviour
{
    /// <summary>
    /// Filled by CheckBrewMenu with the GameObject names of the three ingredient slot children, in
    /// slot order, and compared there against the recipe strings.
    /// </summary>
    public string firstIngredient;
    public string secondIngredient;
    public string thirdIngredient;
    /// <summary>
    /// Overwritten in Start with the database's default potion recipes, so any list assigned in the
    /// Inspector is replaced at runtime.
    /// </summary>
    public List<RecipeList> availableRecipes = new List<RecipeList>();
    public GameObject firstSlot;
    public GameObject secondSlot;
    public GameObject thirdSlot;
    /// <summary>
    /// Output stash; the code treats myItems[0] and itemContainer child 0 as the single brewed
    /// potion stack.
    /// </summary>
    public StashController brewStashC;
    /// <summary>
    /// Ingredient stash; its myItems index, itemContainer child index and itemsInContainer index
    /// are kept aligned per slot, and empty slots hold a "blank_item" rather than being removed.
    /// </summary>
    public StashController brewStashHolderC;
    public Transform brewItemHolder;
    public Sprite mySprite;
    public float rangeToReach = 5;

    public void Start()
    {
        availableRecipes = Tracker.ST.database.defaultRecipeHolder.potionRecipes;
    }

    public void OnMouseDown()
    {
        // Clicks are ignored while another stash window is open or while the party is camping, so
        // the brewing UI cannot be stacked on top of those states.
        if (Tracker.ST.uiController.stashIsOpen == true)
        {
            return;
        }

        if (Tracker.ST.toggleLight.camping)
        {
            return;
        }

        // Unity calls OnMouseDown for clicks on this object's collider even when a UI element
        // covers it, so the pointer check keeps UI clicks from opening the brewery.
        if (!Tracker.ST.uiController.IsPointerOverUIObject())
        {
            OpenBrewing();
        }
    }

    /// <summary>
    /// Puts the UI into brewing mode by hiding the normal button rows, quest alerts and sale
    /// buttons, setting the brewing and talking flags, and opening the shop panel for the first
    /// character controller. It ends by rebuilding the joystick and highlight targets for the brew
    /// buttons.
    /// </summary>
    public void OpenBrewing()
    {
        print("Opening Brewing");
        for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
        {
            Tracker.ST.uiController.buttonLineUp[i].SetActive(false);
        }
        for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
        {
            Tracker.ST.uiController.upperLeftButtons[i].SetActive(false);
        }
        Tracker.ST.uiController.brewing = true;
        Tracker.ST.uiController.talking = true;
        Tracker.ST.uiController.currentTalker = Tracker.ST.partyController.partyMembers[0];  // Always have party leader have the talk box
        Tracker.ST.uiController.ToggleShop(Tracker.ST.partyController.allCharacterControllers[0]);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[22], 1 * Tracker.ST.settingsController.masterSoundVolume);
        // Turns the player sprite relative to the brewery's x position so the character faces the
        // station.
        Tracker.ST.playerController.CheckFlip(transform.position.x, Tracker.ST.player.transform.position.x, false);
        for (int i = 0; i < Tracker.ST.uiController.questAlertHolder.childCount; i++)
        {
            Tracker.ST.uiController.questAlertHolder.GetChild(i).gameObject.SetActive(false);
        }
        Tracker.ST.uiController.markForSaleButton.SetActive(false);
        Tracker.ST.uiController.shopMarkedForSaleButton.SetActive(false);
        Tracker.ST.uiController.returnToTalkButton.transform.parent.gameObject.SetActive(false);
        SetBrewHighlightButtons();
    }

    public void EmptyBrewery()  // Empties the items out of the brewery into the inventory
    {
        // Walks the slots from last to first; each slot keeps its index because emptied slots are
        // replaced with blanks in place rather than removed.
        for (int j = brewStashHolderC.stashBase.myItems.Count - 1; j > -1; j--)
        {
            GameObject myItem = brewStashHolderC.itemContainer.GetChild(j).gameObject;
            print("Looking for: " + brewStashHolderC.stashBase.myItems[j].prefabName);
            // First check for existing item that matches
            bool foundExistingItem = false;
            for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
            {
                // Blank items are never stacked. A matching prefab name only leads to stacking
                // when CheckForStacking allows it; otherwise the inner search stops and the slot
                // item is moved whole below.
                if (brewStashHolderC.stashBase.myItems[j].prefabName != "blank_item" && Tracker.ST.partyController.inventoryItems[i].prefabName == brewStashHolderC.stashBase.myItems[j].prefabName)
                {
                    bool stackable = Tracker.ST.uiController.CheckForStacking(brewStashHolderC.stashBase.myItems[j], Tracker.ST.partyController.inventoryItems[i]);
                    if (!stackable)
                    {
                        break;
                    }

                    // Stacking adds the whole slot count onto the inventory stack, for example 2
                    // in the slot onto 5 in the inventory gives 7, and the slot becomes a fresh
                    // blank.
                    Tracker.ST.partyController.inventoryItems[i].numberInStack += brewStashHolderC.stashBase.myItems[j].numberInStack;
                    GameObject myNewBlankSlot = Tracker.ST.uiController.ReplaceItemWithBlank(brewStashHolderC.itemContainer.GetChild(j).gameObject, brewStashHolderC.itemContainer, j, true);
                    brewStashHolderC.stashBase.myItems[j] = myNewBlankSlot.GetComponent<ItemHolder>().itemBase;
                    brewStashHolderC.itemsInContainer[j] = myNewBlankSlot;
                    foundExistingItem = true;
                    print(brewStashHolderC.stashBase.myItems[j].prefabName + " already Exists. Stacking instead");
                    break;
                }
            }
            // With no stackable match, the slot's object is sent into the first blank spot of the
            // shared inventory, with a pickup sound chosen by its material type.
            if (!foundExistingItem)
            {
                Tracker.ST.uiController.SendItemToSharedInventory(Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), myItem, brewStashHolderC.stashBase.myItems[j]);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[(int)brewStashHolderC.stashBase.myItems[j].m_MaterialType], 1 * Tracker.ST.settingsController.masterSoundVolume);
                // Re-reads the item base from whatever ItemHolder now sits at child j, so myItems
                // stays aligned with the container after the object has been moved out.
                brewStashHolderC.stashBase.myItems[j] = brewStashHolderC.itemContainer.transform.GetChild(j).GetComponent<ItemHolder>().itemBase;
            }
        }
        Tracker.ST.uiController.PopulateSharedInventory();
        RefreshBrewingMenu();
        Tracker.ST.uiController.FillRecipeBoxes();
        // SetBrewHighlightButtons targets the first brew button, so the highlighter target must be
        // reassigned after it to land on brew button 7 instead.
        SetBrewHighlightButtons();
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.brewButtons[7];
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    /// <summary>
    /// Rebuilds the whole panel from the stashes rather than patching it. In brewSetup, children 1
    /// to 3 are the ingredient images, child 4 is the output image, child 5 holds the stack-count
    /// overlays, and children 6 and 7 are buttons whose state is set at the end.
    /// </summary>
    public void RefreshBrewingMenu()   // Runs when someone puts a new ingredient to the shopping area
    {
        // Old count overlays are destroyed first so overlays from an earlier refresh do not pile
        // up.
        foreach (Transform item in Tracker.ST.uiController.brewSetup.transform.GetChild(5).transform)  // Replace the box graphics with blank
        {
            Destroy(item.gameObject);
        }
        print("Clearing Brewing Menu");
        firstSlot = null;
        secondSlot = null;
        thirdSlot = null;
        Tracker.ST.uiController.brewSetup.transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite = Tracker.ST.uiController.blankSlot;
        Tracker.ST.uiController.brewSetup.transform.GetChild(2).GetChild(0).GetComponent<Image>().sprite = Tracker.ST.uiController.blankSlot;
        Tracker.ST.uiController.brewSetup.transform.GetChild(3).GetChild(0).GetComponent<Image>().sprite = Tracker.ST.uiController.blankSlot;
        // Ingredient i is drawn in brewSetup child i + 1, so more than three ingredient items
        // would run into the output image slot at child 4.
        for (int i = 0; i < brewStashHolderC.stashBase.myItems.Count; i++)
        {
            print(i);
            Tracker.ST.uiController.brewSetup.transform.GetChild(i + 1).GetChild(0).GetComponent<Image>().sprite = brewStashHolderC.itemContainer.GetChild(i).GetComponent<SpriteRenderer>().sprite;
            if (brewStashHolderC.stashBase.myItems[i].numberInStack > 1)
            {
                print("Making display num");
                // A count overlay is made only for stacks above 1. The shared text box is set to
                // the count just before the overlay box is cloned and moved over that slot's
                // image.
                Tracker.ST.uiController.itemDisplayTextBox.text = brewStashHolderC.stashBase.myItems[i].numberInStack.ToString();
                GameObject itemDisplayEx = Instantiate(Tracker.ST.uiController.itemDisplayBox, Vector3.zero, Quaternion.identity);
                itemDisplayEx.transform.SetParent(Tracker.ST.uiController.brewSetup.transform.GetChild(5).transform);
                Vector3 desiredPos = Tracker.ST.uiController.brewSetup.transform.GetChild(i + 1).transform.GetChild(0).GetComponent<RectTransform>().transform.position;
                RectTransform itemDisplayTransform = itemDisplayEx.GetComponent<RectTransform>();
                itemDisplayTransform.transform.position = desiredPos;
                itemDisplayTransform.transform.localScale = new Vector3(1, 1, 1);
                itemDisplayEx.SetActive(true);
            }
        }
        // The output slot gets the same count overlay, placed over child 4, when the potion stack
        // holds more than one.
        if (brewStashC.stashBase.myItems.Count > 0 && brewStashC.stashBase.myItems[0].numberInStack > 1)
        {
            print("Making display num");
            Tracker.ST.uiController.itemDisplayTextBox.text = brewStashC.stashBase.myItems[0].numberInStack.ToString();
            GameObject itemDisplayEx = Instantiate(Tracker.ST.uiController.itemDisplayBox, Vector3.zero, Quaternion.identity);
            itemDisplayEx.transform.SetParent(Tracker.ST.uiController.brewSetup.transform.GetChild(5).transform);
            Vector3 desiredPos = Tracker.ST.uiController.brewSetup.transform.GetChild(4).transform.GetChild(0).GetComponent<RectTransform>().transform.position;
            RectTransform itemDisplayTransform = itemDisplayEx.GetComponent<RectTransform>();
            itemDisplayTransform.transform.position = desiredPos;
            itemDisplayTransform.transform.localScale = new Vector3(1, 1, 1);
            itemDisplayEx.SetActive(true);
        }
        if (brewStashC.stashBase.myItems.Count > 0)
        {
            Tracker.ST.uiController.brewSetup.transform.GetChild(4).transform.GetChild(0).GetComponent<Image>().sprite = brewStashC.itemContainer.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
        }
        else
        {
            Tracker.ST.uiController.brewSetup.transform.GetChild(4).transform.GetChild(0).GetComponent<Image>().sprite = Tracker.ST.uiController.blankSlot;
        }

        // The child 6 button stays enabled only if every slot holds an item that is not blank, can
        // be discarded and is not unique; a single such item disables it.
        bool okToShop = true;
        for (int i = 0; i < brewStashHolderC.stashBase.myItems.Count; i++)  //  We need to clear if we have a blank, undiscardable, unique ingredient
        {
            if (brewStashHolderC.stashBase.myItems[i].prefabName.Contains("blank_item") || !brewStashHolderC.stashBase.myItems[i].canBeDiscarded || brewStashHolderC.stashBase.myItems[i].unique)
            {
                okToShop = false;
            }
        }
        Tracker.ST.uiController.brewSetup.transform.GetChild(6).GetComponent<Button>().interactable = okToShop;
        // The child 7 button is usable only while the output stash has a potion to take.
        Tracker.ST.uiController.brewSetup.transform.GetChild(7).GetComponent<Button>().interactable = brewStashC.stashBase.myItems.Count > 0;
    }

    public void CheckBrewMenu() // See if the current items matches any recipe
    {
        bool firstContains = false;
        bool secondContains = false;
        bool thirdContains = false;
        // Reads the three slot child names directly, so the ingredient container must have at
        // least three children when this runs.
        firstIngredient = brewStashHolderC.itemContainer.GetChild(0).gameObject.name;
        secondIngredient = brewStashHolderC.itemContainer.GetChild(1).gameObject.name;
        thirdIngredient = brewStashHolderC.itemContainer.GetChild(2).gameObject.name;
        print(firstIngredient);
        print(secondIngredient);
        print(thirdIngredient);
        if (firstIngredient.Contains("*"))
        {
            firstContains = true;
        }
        if (secondIngredient.Contains("*"))
        {
            secondContains = true;
        }
        if (thirdIngredient.Contains("*"))
        {
            thirdContains = true;
        }
        print("Brewing Potion");
        // Recipe ingredient strings use a "A/B" form. A plain match compares the part after the
        // first slash with the slot object's name. A string containing "*" also matches when the
        // text before the "*" and before the first slash equals the slot item's m_ItemType name.
        // The first recipe matching all three slots is used.
        for (int i = 0; i < availableRecipes.Count; i++)    //  Check each recipe option, and pair it down
        {
            firstContains = availableRecipes[i].firstIngredient.Contains("*");
            secondContains = availableRecipes[i].secondIngredient.Contains("*");
            thirdContains = availableRecipes[i].thirdIngredient.Contains("*");
            print("firstType: " + firstContains);
            print("secondType: " + secondContains);
            print("thirdType: " + thirdContains);
            // A slot item whose own name contains "*" makes the third slot accept the type
            // comparison even if the recipe string has no "*".
            if (thirdIngredient.Contains("*"))
            {
                thirdContains = true;
            }
            if (availableRecipes[i].firstIngredient.Split('/')[1] == firstIngredient || (firstContains && brewStashHolderC.stashBase.myItems[0].m_ItemType.ToString() == availableRecipes[i].firstIngredient.Split('*')[0].Split('/')[0]))
            {
                if (availableRecipes[i].secondIngredient.Split('/')[1] == secondIngredient || (secondContains && brewStashHolderC.stashBase.myItems[1].m_ItemType.ToString() == availableRecipes[i].secondIngredient.Split('*')[0].Split('/')[0]))
                {
                    if (availableRecipes[i].thirdIngredient.Split('/')[1] == thirdIngredient || (thirdContains && brewStashHolderC.stashBase.myItems[2].m_ItemType.ToString() == availableRecipes[i].thirdIngredient.Split('*')[0].Split('/')[0]))
                    {
                        // If the output already holds a different potion, only an error sound
                        // plays and nothing is consumed, since one output stash can hold just one
                        // kind of stack.
                        if (brewStashC.stashBase.myItems.Count > 0 && brewStashC.stashBase.myItems[0].prefabName != availableRecipes[i].craftResult)
                        {
                            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[27], 1 * Tracker.ST.settingsController.masterSoundVolume);
                            return;
                        }
                        BrewPotion(availableRecipes[i]);
                        return;
                    }
                }
            }
        }
        // If we get past this, we didn't brew a potion
        print("Did not find a potion");
        // Failure still costs one of each ingredient, then the panel is redrawn to show the
        // reduced or blanked slots.
        ReduceItemCounts();
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[20], 1 * Tracker.ST.settingsController.masterSoundVolume); /// Sound of failure
        RefreshBrewingMenu();
    }

    public void BrewPotion(RecipeList thisRecipe)
    {
        // Registers the recipe with the player first, so the returned entry can be flagged as made
        // after the potion exists.
        RecipeList discoveredRecipe = CheckForRecipe(thisRecipe);
        print("Brewing: " + thisRecipe.craftResult);
        firstSlot = null;
        secondSlot = null;
        thirdSlot = null;
        Tracker.ST.uiController.brewSetup.transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite = Tracker.ST.uiController.blankSlot;
        Tracker.ST.uiController.brewSetup.transform.GetChild(2).GetChild(0).GetComponent<Image>().sprite = Tracker.ST.uiController.blankSlot;
        Tracker.ST.uiController.brewSetup.transform.GetChild(3).GetChild(0).GetComponent<Image>().sprite = Tracker.ST.uiController.blankSlot;
        // Consumes one of each ingredient; slots that drop to zero become blanks before the output
        // is filled.
        ReduceItemCounts();
        // The brew skill level is rounded and clamped to 1 to 99, and it sets how many potions one
        // brew yields.
        int brewingLvl = Mathf.Clamp(Mathf.RoundToInt(Parser.GetSkillLvl(Tracker.ST.uiController.characterStats, Tracker.ST.uiController.characterStats.skillsHolder.mySkills, "Brew")), 1, 99);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.foodSounds[13], 1 * Tracker.ST.settingsController.masterSoundVolume);
        if (brewStashC.stashBase.myItems.Count > 0)
        {
            // Adding to an existing stack yields brewingLvl / 5 in integer division, clamped to at
            // least 1. Level 12 gives 2, and level 3 gives 0, which is raised to 1.
            brewStashC.stashBase.myItems[0].numberInStack += Mathf.Clamp(Mathf.RoundToInt(brewingLvl / 5), 1, 99);
        }
        else
        {
            // An empty output is built by adding a "category/craftResult/Default" entry and
            // calling Awake again; the lines after it read myItems[0] and container child 0, so
            // Awake is expected to create them from genericItems.
            brewStashC.genericItems.Add(thisRecipe.category + "/" + thisRecipe.craftResult + "/Default");
            brewStashC.Awake();
            if (brewStashC.stashBase.myItems.Count > 0)
            {
                Tracker.ST.uiController.brewSetup.transform.GetChild(4).transform.GetChild(0).GetComponent<Image>().sprite = brewStashC.itemContainer.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
            }
            // A fresh stack yields brewingLvl / 4, clamped to at least 1, so level 12 gives 3
            // while the same level adds only 2 to an existing stack.
            brewStashC.stashBase.myItems[0].numberInStack = Mathf.Clamp(Mathf.RoundToInt(brewingLvl / 4), 1, 99);
            Tracker.ST.uiController.brewSetup.transform.GetChild(4).transform.GetChild(0).GetComponent<Image>().sprite = brewStashC.itemContainer.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
        }
        RefreshBrewingMenu();
        // The skill check runs after the output exists because it reads the potion's tier from
        // myItems[0].
        Tracker.ST.leveler.SkillCheck(Tracker.ST.uiController.characterStats.gameObject, 0, "Brew", brewStashC.stashBase.myItems[0].itemTier, false, true);
        discoveredRecipe.hasMade = true;
        Tracker.ST.achievementController.TestAchivement("ACH_BREW_EVERY_POTION");
    }

    /// <summary>
    /// Resets the output stash completely, covering every item list and every child object, so the
    /// next BrewPotion takes the empty-output branch and rebuilds the stack from genericItems.
    /// </summary>
    public void ClearBrewStash()
    {
        brewStashC.genericItems.Clear();
        brewStashC.stashBase.myItems.Clear();
        brewStashC.stashBase.randomItems.Clear();
        brewStashC.stashBase.recordedItems.Clear();
        brewStashC.stashBase.itemsTaken.Clear();
        brewStashC.stashBase.originalItemNames.Clear();
        brewStashC.stashBase.dropChestGenericItems.Clear();
        // Children are destroyed from last to first; Unity destroys them at the end of the frame,
        // so childCount does not change during this loop.
        for (int j = brewStashC.itemContainer.transform.childCount - 1; j > -1; j--)
        {
            Destroy(brewStashC.itemContainer.transform.GetChild(j).gameObject);
        }
    }

    /// <summary>
    /// Decrements every slot, including blanks, in a first pass. A second pass then replaces any
    /// slot at zero or below with a new blank, keeping myItems, the container child and
    /// itemsInContainer aligned at the same index.
    /// </summary>
    public void ReduceItemCounts()  //  Reduces the ingredient counts by 1
    {
        for (int j = 0; j < brewStashHolderC.stashBase.myItems.Count; j++)
        {
            brewStashHolderC.stashBase.myItems[j].numberInStack--;
        }
        for (int j = 0; j < brewStashHolderC.stashBase.myItems.Count; j++)  // Check the items, if a item reaches 0, replace it with blank
        {
            if (brewStashHolderC.stashBase.myItems[j].numberInStack <= 0)
            {
                GameObject myNewBlankSlot = Tracker.ST.uiController.ReplaceItemWithBlank(brewStashHolderC.itemContainer.GetChild(j).gameObject, brewStashHolderC.itemContainer, j, true);
                brewStashHolderC.stashBase.myItems[j] = myNewBlankSlot.GetComponent<ItemHolder>().itemBase;
                brewStashHolderC.itemsInContainer[j] = myNewBlankSlot;
            }
        }
    }

    /// <summary>
    /// Moves the output stack into the shared inventory, merging with a free matching stack when
    /// one exists, and then wipes the output stash.
    /// </summary>
    public void TakePotion()    // Takes the final potion item out of the stash into your invetory
    {
        for (int j = brewStashC.stashBase.myItems.Count - 1; j > -1; j--)
        {
            //We need to put the item into the first clear spot.   We also need to replace the spot it left with a clear item.  Then instantiate the new item at that point
            //Update the clear items list
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[(int)brewStashC.stashBase.myItems[j].m_MaterialType], 1 * Tracker.ST.settingsController.masterSoundVolume);
            GameObject myItem = brewStashC.itemContainer.GetChild(j).gameObject;
            // When a free stack match is found, the counts are merged into the inventory and the
            // output object is discarded instead of being placed in a new slot.
            if (!Tracker.ST.uiController.CheckForFreeStackMatch(brewStashC.stashBase.myItems[0], myItem))
            {
                Tracker.ST.uiController.SendItemToSharedInventory(Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), myItem, brewStashC.stashBase.myItems[j]);
            }
            else
            {
                // Unity's Destroy only acts at the end of the frame, so the object is first moved
                // under the game manager to take it out of the container's child list straight
                // away.
                myItem.transform.SetParent(Tracker.ST.gameManager.transform);
                Destroy(myItem);

            }
            brewStashC.itemsInContainer.Clear();
        }
        // ClearBrewStash runs after the loop and removes every remaining output list entry and
        // child, so the next brew starts from an empty output.
        ClearBrewStash();
        Tracker.ST.uiController.PopulateSharedInventory();
        RefreshBrewingMenu();
    }

    /// <summary>
    /// Looks up the selected recipe by uiController.recipeNum and collects one inventory object per
    /// ingredient. Named ingredients are searched through the group inventory and chests, and "*"
    /// ingredients take the first party inventory item whose type matches.
    /// </summary>
    public void AddPotionIngredientsToCraftTable()  //  When you begin dragging from the recipe list, see if you have all the items yet.  If you do, add the necessary ones
    {
        RecipeList myRecipe = Tracker.ST.gameVariables.myRecipes[Tracker.ST.uiController.recipeNum];
        print("Recipe Name: " + myRecipe.recipeName);
        List<string> craftableItemsNames = new List<string>();
        craftableItemsNames.Add(myRecipe.firstIngredient);
        craftableItemsNames.Add(myRecipe.secondIngredient);
        craftableItemsNames.Add(myRecipe.thirdIngredient);
        for (int j = 0; j < craftableItemsNames.Count; j++)
        {
            print("Need: " + craftableItemsNames[j]);
        }
        bool itemExists = true;
        List<ItemBase> itemsToAdd = new List<ItemBase>();
        List<GameObject> gameObjectsToAdd = new List<GameObject>();
        for (int j = 0; j < craftableItemsNames.Count; j++)
        {
            print(craftableItemsNames[j]);
            // The ingredient string is used as a Resources path; a loaded prefab is searched by
            // its identified name, and a failed search marks the recipe as not makeable.
            GameObject item = Resources.Load("Prefabs/Items/" + craftableItemsNames[j]) as GameObject;
            if (item && !craftableItemsNames[j].Contains("*"))   // check if this is a category item
            {
                GameObject boxedItem = Parser.FindItemInGroupInvAndChests(item.GetComponent<ItemHolder>().itemBase.identifiedName);
                if (!boxedItem)
                {
                    itemExists = false;
                }
                else
                {
                    itemsToAdd.Add(boxedItem.GetComponent<ItemHolder>().itemBase);
                    gameObjectsToAdd.Add(boxedItem);
                }
            }
            else if (craftableItemsNames[j].Contains("*"))   // check if this is a category item
            {
                // A type ingredient is searched only while every earlier ingredient has been
                // found, and the search fails unless some inventory item's type equals the text
                // before the first slash.
                if (itemExists)
                {
                    print("Looking for: " + craftableItemsNames[j]);
                    itemExists = false;
                    for (int i = 0; i < Tracker.ST.partyController.inventoryItems.Count; i++)
                    {
                        if (Tracker.ST.partyController.inventoryItems[i].m_ItemType.ToString() == craftableItemsNames[j].Split('/')[0])  // We found the category
                        {
                            itemExists = true;
                            itemsToAdd.Add(Tracker.ST.partyController.inventoryItems[i]);
                            gameObjectsToAdd.Add(Tracker.ST.partyController.inventoryHolder.GetChild(i).gameObject);
                            break;
                        }
                    }
                }
            }
            // The list reaches three only after all three ingredients have been found, so the
            // table is filled at most once, on the last pass.
            if (gameObjectsToAdd.Count == 3)
            {
                print("I can do");
                for (int i = 0; i < gameObjectsToAdd.Count; i++)
                {
                    // If any slot holds a non-blank item other than the one about to go there, the
                    // brewery is emptied back to the inventory before the new ingredients are
                    // added.
                    if (brewStashHolderC.stashBase.myItems[i].prefabName != "blank_item" && brewStashHolderC.stashBase.myItems[i].prefabName != itemsToAdd[i].prefabName)
                    {
                        print("Wrong ingredient. Emptying");
                        EmptyBrewery();
                        RefreshBrewingMenu();
                        break;
                    }
                }
                AddIngredientsToTable(gameObjectsToAdd, itemsToAdd);
            }
        }
    }

    /// <summary>
    /// For each ingredient, one unit is taken from the source stack. A slot already holding that
    /// prefab just gains one; otherwise a single-unit copy is swapped into the slot. For example, a
    /// source stack of 3 put into a blank slot leaves 2 in the inventory and 1 on the table.
    /// </summary>
    public void AddIngredientsToTable(List<GameObject> itemsToAdd, List<ItemBase> itemBasesToAdd)  // After confirming you can make a recipe, take all the items and remove one of each, adding the product to the stash
    {
        print("Adding Ingredients to Table:");
        for (int i = 0; i < itemsToAdd.Count; i++)
        {
            print(itemsToAdd[i].name);
        }

        for (int i = 0; i < itemsToAdd.Count; i++)  // Remove one from each
        {
            // The current item on the UI controller is pointed at each ingredient in turn while it
            // is being moved.
            Tracker.ST.uiController.currentItem = itemsToAdd[i];
            Tracker.ST.uiController.currentItemBase = itemBasesToAdd[i];
            GameObject myOldItem = null;
            GameObject thisItem = itemsToAdd[i];
            // Taken from the source stack before the slot is touched, so the zero check at the end
            // sees the reduced count.
            itemBasesToAdd[i].numberInStack--;
            print(itemsToAdd[i].name + " number: " + itemBasesToAdd[i].numberInStack);

            // check to see if an item of our ingredient already exists
            if (brewStashHolderC.stashBase.myItems[i].prefabName == itemBasesToAdd[i].prefabName)   // We found a match
            {
                // Same prefab already in slot i, so the unit simply joins that stack and no
                // objects move.
                brewStashHolderC.stashBase.myItems[i].numberInStack++;
            }
            else
            {
                // Convert itemsToAdd into the new NON BLANK prefab, putting it in the first blank slot
                print("Replacing blank table item with " + itemsToAdd[i].name);
                // The copy is made under the source object's name so name-based recipe checks in
                // CheckBrewMenu still match it.
                myOldItem = Instantiate(itemsToAdd[i], Vector3.zero, Quaternion.identity);
                myOldItem.name = itemsToAdd[i].name;
                // no match found.   First replace that item with a blank
                GameObject foundBlankItem = Tracker.ST.uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform);
                int siblingIndex = foundBlankItem.transform.GetSiblingIndex();
                foundBlankItem.transform.SetAsLastSibling();
                Destroy(foundBlankItem);
                myOldItem.transform.SetParent(Tracker.ST.partyController.inventoryHolder);
                myOldItem.transform.SetSiblingIndex(siblingIndex);
                // The inventory list entry at that index now points at the copy's item base,
                // holding a single unit.
                Tracker.ST.partyController.inventoryItems[siblingIndex] = myOldItem.GetComponent<ItemHolder>().itemBase;
                Tracker.ST.partyController.inventoryItems[siblingIndex].numberInStack = 1;
                itemsToAdd[i] = myOldItem;
                itemBasesToAdd[i] = myOldItem.GetComponent<ItemHolder>().itemBase;

                // Swaps the copy with the object in brew slot i: the copy moves into the
                // ingredient container at the slot's index, and the slot's old occupant, usually a
                // blank, moves into the inventory spot the copy held.
                GameObject item1 = itemsToAdd[i];
                GameObject item2 = brewStashHolderC.itemContainer.GetChild(i).gameObject;
                ItemBase item1Base = itemBasesToAdd[i];
                ItemBase item2Base = brewStashHolderC.stashBase.myItems[i];
                Transform tempParent1 = item1.transform.parent.transform;
                Transform tempParent2 = item2.transform.parent.transform;
                int itemIndex1 = item1.transform.GetSiblingIndex();
                int itemIndex2 = item2.transform.GetSiblingIndex();
                print("Item 1 Index: " + itemIndex1);
                print("Item 2 Index: " + itemIndex2);
                item1.transform.SetParent(tempParent2);
                item1.transform.SetSiblingIndex(itemIndex2);
                item2.transform.SetParent(tempParent1);
                item2.transform.SetSiblingIndex(itemIndex1);
                // Both item lists are rewritten at the swapped indices so each list still matches
                // its container's children after the move.
                brewStashHolderC.stashBase.myItems[itemIndex2] = item1Base;
                brewStashHolderC.itemsInContainer[itemIndex2] = item1;
                Tracker.ST.partyController.inventoryItems[itemIndex1] = item2Base;
            }
            print("Checking: " + itemBasesToAdd[i].prefabName + " to see if it is at 0");
            print(thisItem.GetComponent<ItemHolder>().itemBase.numberInStack);
            // Checks the original source object, not the copy; once it has given its last unit it
            // is replaced in place with a blank so its inventory index stays occupied.
            if (thisItem.GetComponent<ItemHolder>().itemBase.numberInStack <= 0)
            {
                print("Replacing: " + thisItem.name + "with Blank");
                Tracker.ST.uiController.ReplaceItemWithBlank(thisItem, thisItem.transform.parent.transform, thisItem.transform.GetSiblingIndex(), true);
            }
        }
        // The inventory, the brewing panel and the recipe boxes are redrawn once, after all three
        // ingredients have moved.
        Tracker.ST.uiController.PopulateSharedInventory();
        RefreshBrewingMenu();
        Tracker.ST.uiController.FillRecipeBoxes();
    }

    /// <summary>
    /// Returns the player's own entry for the recipe, looked up by recipeName; if several share the
    /// name, the last one found is used.
    /// </summary>
    public RecipeList CheckForRecipe(RecipeList thisRecipe) // Checks for a recipe in our stash, and adds the this one if we didn't find it
    {
        bool foundItem = false;
        RecipeList myRecipe = null;
        for (int i = 0; i < Tracker.ST.gameVariables.myRecipes.Count; i++)
        {
            if (Tracker.ST.gameVariables.myRecipes[i].recipeName == thisRecipe.recipeName)
            // Found it
            {
                myRecipe = Tracker.ST.gameVariables.myRecipes[i];
                foundItem = true;
            }
        }
        // An unknown recipe is appended to the player's list and announced with an alert and a
        // sound; potions are named with a "Potion of " prefix.
        if (!foundItem)    // Didn't find it
        {
            Tracker.ST.gameVariables.myRecipes.Add(thisRecipe);
            if (thisRecipe.category == "Potion")
            {
                Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert("Potion of " + thisRecipe.recipeName, 0, false, "Recipe Learned!", true, true, false, null, true);
            }
            else
            {
                Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(thisRecipe.recipeName, 0, false, "Recipe Learned!", true, true, false, null, true);
            }
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[21], 1 * Tracker.ST.settingsController.masterSoundVolume);
            // The entry just appended is returned, so the caller can flag the newly learned recipe
            // as made.
            myRecipe = Tracker.ST.gameVariables.myRecipes[Tracker.ST.gameVariables.myRecipes.Count - 1];
        }
        return myRecipe;
    }

    /// <summary>
    /// Builds the controller and keyboard navigation for the brewing screen by setting up the
    /// inventory buttons and then appending the brew buttons after them.
    /// </summary>
    public void SetBrewHighlightButtons()
    {
        print("Setting Brew Highlight Buttons");
        Tracker.ST.uiController.SetUpInventoryButtons();
        // AddRange appends, so the brew buttons follow whatever SetUpInventoryButtons placed in
        // the joystick list.
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.brewButtons);
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.brewButtons[0];
        // The highlighter is shown only in controller or keyboard mode and only when a target
        // exists; in mouse mode it is left as it was.
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        // Sized to the target in every input mode, so the frame fits the first brew button
        // whenever it becomes visible.
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }
}
