/*
 * Runs a modal exchange panel for an entity or a toggle: giving an item, harvesting with a bucket,
 * or releasing the pet. SetButtonStates opens it, pauses Time.timeScale, marks menus open, blocks
 * clicking and the joystick, and sets up the buttons from the entity's giveReactors and
 * harvestMethod. CloseExchangeController undoes this and sets timescale back to 1. GiveItem and
 * UseHarvestTool are the button actions; they use the entityController and giveIndex stored by
 * SetButtonStates, or lastToggle for a toggle harvest. Items are loaded from Resources by
 * "group/name" strings under Prefabs/Items.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using UnityEngine;

public class ExchangeController : MonoBehaviour
{
    public Text titleText;
    public Button giveButton;
    public Button takeButton;
    public Button toolButton;
    public Button closeButton;
    public Sprite exchangeImage;
    public Sprite exchangeDefaultSprite;
    public EntityController entityController;
    public ToggleController lastToggle;
    public List<Sprite> toolSprites;
    public float difficulty;
    public UIController uiController;
    /// <summary>
    /// Index into the entity's giveReactors, giveReactions and recieveReactors; stays 99 until
    /// SetButtonStates finds a reactor.
    /// </summary>
    public int giveIndex = 99;

    /// <summary>
    /// Clears only exchangeImage; buttons and the stored entity are left as they are.
    /// </summary>
    public void ResetControllers()
    {
        exchangeImage = null;
    }

    /// <summary>
    /// Every button is disabled and the give sprite reset before eC is examined, so a null eC
    /// leaves give and take disabled and the tool button hidden.
    /// </summary>
    public void SetButtonStates(EntityController eC, string titleTextTX, bool giveItem, bool takeItem, bool useTool)
    {
        lastToggle = null;
        // Pauses time-driven gameplay while the panel is open; CloseExchangeController restores 1.
        Time.timeScale = 0;
        this.gameObject.SetActive(true);
        Tracker.ST.uiController.aMenuIsOpen = true;
        Tracker.ST.uiController.itemStatsDisplay.SetActive(false);
        Tracker.ST.uiController.markedForSaleButton.SetActive(false);
        Tracker.ST.uiController.aFloatingMenuIsOpen = true;
        Tracker.ST.uiController.ToggleJoystick(false);
        SceneController.sceneController.disableAllClicking = true;
        Tracker.ST.uiController.interactionJoystick.destinationVisible = false;
        entityController = eC;
        closeButton.gameObject.SetActive(true);

        giveButton.GetComponent<Image>().sprite = exchangeDefaultSprite;
        giveButton.interactable = false;
        takeButton.interactable = false;
        toolButton.interactable = false;
        toolButton.gameObject.SetActive(true);

        if (eC)
        {
            // Each reactor is a "group/name" path; each pass overwrites the sprite, interactable
            // state and giveIndex, so the last reactor wins, e.g. two reactors leave giveIndex at
            // 1.
            for (int i = 0; i < eC.giveReactors.Count; i++)
            {
                string[] splitter = eC.giveReactors[i].Split('/');

                GameObject requestedItem = Resources.Load("Prefabs/Items/" + splitter[0] + "/" + splitter[1]) as GameObject;
                {
                    // Looks up the party inventory by the prefab's identified name and records the
                    // found item and its base on uiController.
                    uiController.currentItem = Parser.FindItemInGroupInv(requestedItem.GetComponent<ItemHolder>().itemBase.identifiedName, 0);

                    if (uiController.currentItem != null)
                    {
                        uiController.currentItemBase = uiController.currentItem.GetComponent<ItemHolder>().itemBase;
                    }

                    giveButton.GetComponent<Image>().sprite = requestedItem.GetComponent<SpriteRenderer>().sprite;
                    giveButton.interactable = Parser.FindItemInGroupInv(requestedItem.GetComponent<ItemHolder>().itemBase.identifiedName, 0) != null;
                    giveIndex = i;
                }
            }        
        }

        // The tool button stays visible only for bucket harvesting with a non-empty harvestItem
        // and is usable only if a bucket is held; toolSprites needs at least two entries.
        if (eC && eC.harvestMethod == "Bucket" && entityController.harvestItem != "")
        {
            GameObject bucket = Parser.FindItemInGroupInv("Bucket", 1);
            toolButton.interactable = bucket != null;
            toolButton.GetComponent<Image>().sprite = toolSprites[1];
        }
        else
        {
            toolButton.gameObject.SetActive(false);
        }

        // For the current pet the give button acts as release, so it is enabled and shows the
        // default sprite regardless of reactors.
        if (eC && eC.name == Tracker.ST.gameVariables.myVariables.petName)
        {
            giveButton.interactable = true;
            giveButton.GetComponent<Image>().sprite = exchangeDefaultSprite;
        }

        titleText.text = titleTextTX;
    }

    /// <summary>
    /// Same bucket rule as SetButtonStates, but for a toggle, showing the caller's sprite instead
    /// of toolSprites.
    /// </summary>
    public void SetToggleTakes(string harvestMethod, string harvestItem, Sprite takeSprite)
    {
        if (harvestMethod == "Bucket" && harvestItem != "")
        {
            print("Prepping Buttons for Toggle");
            GameObject bucket = Parser.FindItemInGroupInv("Bucket", 1);
            toolButton.interactable = bucket != null;
            toolButton.GetComponent<Image>().sprite = takeSprite;
            toolButton.gameObject.SetActive(true);
        }
        else
        {
            toolButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Three paths in order: releasing the current pet, quest listeners solved by "Give" that
    /// accept this entity, and otherwise the default Follow reaction.
    /// </summary>
    public void GiveItem()
    {
        print("A");
        //Release Pet
        if (entityController.name == Tracker.ST.gameVariables.myVariables.petName)
        {            
            // After removing the pet, SetButtonStates is called again to rebuild the panel for the
            // same entity.
            Parser.DestroyAllSharedItemsWithName("_follow");
            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText("Leaving " + entityController.entityStats.displayName, Tracker.ST.player.transform, Vector3.zero, 2, 0.75f, Color.red, Color.black, true));
            Tracker.ST.playerController.RemovePet();
            SetButtonStates(entityController, "Interact", true, false, true);
            return;
        }

        bool hit = false;

        //Make Pet Function
        print("B");

        // A matching listener with a Follow reaction sets hit, which skips the default path; this
        // path does not wake the entity, show the following text or call uiController.GiveItem.
        for (int i = 0; i < Tracker.ST.gameVariables.questListeners.Count; i++)
        {
            QuestListener thisListener = Tracker.ST.gameVariables.questListeners[i];

            if (thisListener.thisPhase.solveMethod == "Give" && thisListener.TestOnCommand(entityController))
            {
                //Follow make pet
                if (entityController.giveReactions[giveIndex] == "Follow")
                {
                    entityController.MakePet();

                    // The returned item comes from recieveReactors at the same giveIndex, as a
                    // "group/name" path.
                    string[] splitter = entityController.recieveReactors[giveIndex].Split('/');
                    print(entityController.recieveReactors[giveIndex]);

                    //FindItemGameobject
                    GameObject itemBeingGiven = Instantiate(Resources.Load("Prefabs/Items/" + splitter[0] + "/" + splitter[1])) as GameObject;

                    ItemBase myBase = itemBeingGiven.GetComponent<ItemHolder>().itemBase;

                    //Assingn Base
                    itemBeingGiven.name = myBase.prefabName;
                    // The new item is inactive and parented to the entity until it goes to a blank
                    // shared-inventory slot; setName records the entity's name.
                    itemBeingGiven.SetActive(false);
                    itemBeingGiven.transform.SetParent(entityController.gameObject.transform);

                    itemBeingGiven.GetComponent<ItemHolder>().itemBase.setName = entityController.name;

                    print("itemBeingGiven: " + itemBeingGiven.name);
                    print(myBase.prefabName);
                    print("CHecking for Replace Item ");
                    // A non-empty itemToReplace makes GenerateReplacement create that item as
                    // well.
                    if (itemBeingGiven.GetComponent<ItemHolder>().itemBase.itemToReplace != null && itemBeingGiven.GetComponent<ItemHolder>().itemBase.itemToReplace != "")
                    {
                        Tracker.ST.itemUseController.GenerateReplacement(myBase.itemToReplace);
                    }
                    uiController.SendItemToSharedInventory(uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), itemBeingGiven, myBase);

                    giveButton.interactable = false;
                    toolButton.interactable = false;

                    hit = true;
                }
            }
        }
        
        if (hit)
        {
            return;
        }

        print("C");

        //Follow make pet
        if (entityController.giveReactions[giveIndex] == "Follow")
        {
            entityController.MakePet();

            string[] splitter = entityController.recieveReactors[giveIndex].Split('/');
            print(entityController.recieveReactors[giveIndex]);

            //FindItemGameobject
            GameObject itemBeingGiven = Instantiate(Resources.Load("Prefabs/Items/" + splitter[0] + "/" + splitter[1])) as GameObject;

            ItemBase myBase = itemBeingGiven.GetComponent<ItemHolder>().itemBase;

            //Assingn Base
            itemBeingGiven.name = myBase.prefabName;
            itemBeingGiven.SetActive(false);
            itemBeingGiven.transform.SetParent(entityController.gameObject.transform);

            itemBeingGiven.GetComponent<ItemHolder>().itemBase.setName = entityController.name;

            print("itemBeingGiven: " + itemBeingGiven.name);
            print(myBase.prefabName);
            print("CHecking for Replace Item 2");
            if (itemBeingGiven.GetComponent<ItemHolder>().itemBase.itemToReplace != null && itemBeingGiven.GetComponent<ItemHolder>().itemBase.itemToReplace != "")
            {
                Tracker.ST.itemUseController.GenerateReplacement(myBase.itemToReplace);
            }
            uiController.SendItemToSharedInventory(uiController.FindBlankSlotInSharedInv(Tracker.ST.partyController.inventoryHolder.transform), itemBeingGiven, myBase);

            giveButton.interactable = false;

            hit = true;
            entityController.WakeUp();

            StartCoroutine(Tracker.ST.gameVariables.CreatePopUpText(entityController.entityStats.displayName + " is Following!", Tracker.ST.player.transform, Vector3.zero, 2, 0.75f, new Color(1,0.65f,0), Color.black, true));
            Tracker.ST.uiController.GiveItem(Tracker.ST.partyController.inventoryHolder, 1);
        }
    }

    /// <summary>
    /// The entity takes precedence over lastToggle; a toggle supplies its first harvestItem and its
    /// first acceptedItems entry as the method. With neither set, goalMethod stays empty and only
    /// the tool button is disabled.
    /// </summary>
    public void UseHarvestTool()
    {
        if (entityController && entityController.harvestItem == "")
        {
            return;
        }

        string goalItem = "";
        string goalMethod = "";

        if (entityController)
        {
            goalItem = entityController.harvestItem;
            goalMethod = entityController.harvestMethod;
        }
        else if (lastToggle)
        {
            goalItem = lastToggle.harvestItem[0];
            goalMethod = lastToggle.acceptedItems[0];
        }

        if (goalMethod == "Bucket")
        {
            Harvest(goalItem);

            //Toggle Replacements
            if (lastToggle)
            {
                // For a toggle, activatesExchange is cleared before the panel closes and the
                // toggle's OnMouseDown is replayed, with its harvest sound at master volume.
                lastToggle.activatesExchange = false;
                CloseExchangeController();
                lastToggle.OnMouseDown();
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(lastToggle.harvestSound, 1 * Tracker.ST.settingsController.masterSoundVolume);
                lastToggle = null;
            }

            if (entityController && entityController.harvestSound)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(entityController.harvestSound, 1 * Tracker.ST.settingsController.masterSoundVolume);
            }
        }

        toolButton.interactable = false;
    }

    /// <summary>
    /// Uses one bucket and adds one harvested item. A stack of 3 buckets drops to 2; a stack of 1
    /// is replaced by a blank at the same sibling index. Returns without effect when no bucket is
    /// held.
    /// </summary>
    public void Harvest(string harvestItem)
    {
        GameObject bucket = Parser.FindItemInGroupInv("Bucket", 1);

        if (bucket == null)
        {
            return;
        }

        ItemBase bucketBase = bucket.GetComponent<ItemHolder>().itemBase;
        if (bucketBase.numberInStack > 1)
        {
            print("Reducing item #: " + bucketBase.prefabName);
            bucketBase.numberInStack--;
        }
        else
        {
            print("Replacing item " + bucketBase.prefabName + " with Blank");
            uiController.ReplaceItemWithBlank(bucket, Tracker.ST.partyController.inventoryHolder, bucket.transform.GetSiblingIndex());
        }

        string[] splitter = harvestItem.Split('/');
        foreach (string splitt in splitter)
        {
            print(splitt);
        }
        // harvestItem must hold a '/' in the form "group/name"; the loaded prefab is only read for
        // its ItemBase.
        GameObject itemBeingGiven = Resources.Load("Prefabs/Items/" + splitter[0] + "/" + splitter[1]) as GameObject;
        if (itemBeingGiven)
        {
            print("Loaded Item");
        }

        ItemBase myBase = itemBeingGiven.GetComponent<ItemHolder>().itemBase;

        print("CHecking for Replace Item 3");

        // An item already held by the party gains one in its stack; otherwise GenerateReplacement
        // creates it from the same path.
        GameObject searchPlayerForItem = Parser.FindItemInGroupInv(myBase.identifiedName, 1);
        if (!searchPlayerForItem)
        {
            Tracker.ST.itemUseController.GenerateReplacement(splitter[0] + "/" + splitter[1]);
        }
        else
        {
            searchPlayerForItem.GetComponent<ItemHolder>().itemBase.numberInStack++;
        }

        if (myBase.prefabName == "nutritious_gel_1-1")
        {
            //ACH_MILK_NON_BOVINE
            Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_MILK_NON_BOVINE").CompleteAchievement();
        }
    }

    /// <summary>
    /// Clicking is re-enabled only when not camping, the joystick returns to the saved preference,
    /// upClickDamper is set to 2, timescale goes back to 1 and highlight buttons are reset.
    /// </summary>
    public void CloseExchangeController()
    {
        this.gameObject.SetActive(false);
        if (!Tracker.ST.toggleLight.camping)
        {
            SceneController.sceneController.disableAllClicking = false;
        }

        Tracker.ST.uiController.aMenuIsOpen = false;
        Tracker.ST.uiController.interactionJoystick.destinationVisible = true;
        Tracker.ST.uiController.ToggleJoystick(Tracker.ST.database._myVariables.joystickUse);
        Tracker.ST.uiController.aFloatingMenuIsOpen = false;
        Tracker.ST.playerController.upClickDamper = 2;
        print("Timescale to 1 afte close exchange");
        Time.timeScale = 1;

        print("Reset Highlight buttons from exchange controller");
        Tracker.ST.database.ResetHighlightButtons();
    }
}
