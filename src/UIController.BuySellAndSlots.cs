/*
 * Handles shop purchases and sales, the inventory slot grids, and several menu effects for the
 * party UI. Buying and selling share the currentItem/currentItemBase pair and amountToImpliment. A
 * partial quantity is split off into an instantiated copy, gold changes by unit price times the
 * clamped amount, and the item moves between the shop's for-sale holder and the shared inventory.
 * The shop and shared lists are then normally rebuilt. PopulateSlots builds the main and duplicate
 * grids together, and ToggleSlotSizes switches them between 15 and 40 slots and realigns the page
 * offsets. Most effects are coroutines on unscaled time that restore or destroy what they changed
 * when they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class UIController : MonoBehaviour
{
    #region Shops

    public void BuySelectedItem()
    {
        // A nonzero lastExchangedFor holds the price the item last changed hands at, set by
        // SellSelectedItem, so the shop charges that price back instead of its current barter
        // price.
        if (currentItemBase.lastExchangedFor != 0)
        {
            currentItemBase.currentBarterPrice = currentItemBase.lastExchangedFor;
        }
        selectNumberGroup.SetActive(false);

        // The gold check covers the amount bought, the same clamped amount charged below.
        if (partyController.CheckGoldAmount(currentItemBase.currentBarterPrice * Mathf.Clamp(amountToImpliment, 1, currentItemBase.numberInStack)))
        {
            // multiplier is the unit price. For a price of 12 and three bought from a stack of 10,
            // 36 gold is deducted.
            int multiplier = currentItemBase.currentBarterPrice;
            partyController.goldCoins -= multiplier * Mathf.Clamp(amountToImpliment, 1,
                currentItemBase.numberInStack);
            partyGoldBox.text = partyController.goldCoins.ToString();

            EntityStats refToShop = currentTalker.GetComponent<EntityStats>();
            // For a partial purchase, a copy carrying the bought count is made under the shop's
            // for-sale holder and the original keeps the rest. Buying 3 from 10 leaves 7 in the
            // shop. currentItem and currentItemBase are then pointed at the copy, so the rest of
            // the method moves only the bought part.
            if (amountToImpliment != currentItemBase.numberInStack)
            {
                GameObject newCopy = Instantiate(currentItem, Vector3.zero, Quaternion.identity);
                newCopy.SetActive(false);
                newCopy.transform.SetParent(refToShop.myItemsForSaleHolder);
                ItemBase newCopyItemBase = newCopy.GetComponent<ItemHolder>().itemBase;
                newCopy.name = newCopyItemBase.prefabName;
                newCopyItemBase.numberInStack = amountToImpliment;
                currentItemBase.numberInStack -= amountToImpliment;
                currentItem = newCopy;
                currentItemBase = newCopyItemBase;
            }

            // The price is written back only for items that already carried an exchange price, so
            // a never-traded item keeps lastExchangedFor at 0.
            if (currentItemBase.lastExchangedFor != 0)
            {
                currentItemBase.lastExchangedFor = currentItemBase.currentBarterPrice;
            }

            // When CheckForFreeStackMatch returns false, the item goes into a blank slot of the
            // shared inventory. Otherwise the item object is not moved; it is removed from both
            // shop lists and destroyed.
            if (!CheckForFreeStackMatch(currentItemBase, currentItem))
            {
                GameObject iiSlot = FindBlankSlotInSharedInv(partyController.inventoryHolder.transform);
                SendItemToSharedInventory(iiSlot, currentItem, currentItemBase);
                // A bought chest has its stash gold zeroed before leaving the shop, so no coins
                // inside it come with the purchase.
                if (currentItemBase.chest)
                {
                    currentItem.GetComponent<StashController>().stashBase.goldCoins = 0;
                }
                currentTalker.GetComponent<ShopController>().shopBase.myShopItems.Remove(currentItemBase);

                // The blank slot is detached before Destroy because Destroy only takes effect at
                // the end of the frame. Without the detach, sibling lookups and the repopulation
                // below would still see it this frame.
                iiSlot.transform.SetAsLastSibling();
                iiSlot.transform.SetParent(null);
                Destroy(iiSlot);
            }
            else
            {
                currentTalker.GetComponent<ShopController>().shopBase.myShopItems.Remove(currentItemBase);
                refToShop.entityController.shopController.shopBase.myShopItems.Remove(currentItemBase);
                // The same detach-then-destroy order keeps the discarded object out of the shop
                // holder's children during the rebuild below.
                currentItem.transform.SetAsLastSibling();
                currentItem.transform.SetParent(null);
                Destroy(currentItem);
            }
            // The first sound is picked by casting the item's material type to an index into
            // treasureSounds, so that enum must stay within the array. A second fixed sound plays
            // on top.
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[(int)currentItemBase.m_MaterialType], 1.0f * (Tracker.ST.settingsController.masterSoundVolume));
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[6], 1.0f * (Tracker.ST.settingsController.masterSoundVolume));
            shopBuyButton.gameObject.SetActive(false);

            if (currentItemBase.chest)
            {
                print("Got here 6");
                currentItem.GetComponent<StashController>().CreateDropStash(false);
            }

            // Each unique item's identified name is recorded once in the obtained list; the
            // Contains check prevents duplicates.
            if (currentItemBase.unique)
            {
                if (Tracker.ST.gameVariables.myVariables.uniquesObtained.Contains(currentItemBase.identifiedName) == false)
                {
                    Tracker.ST.gameVariables.myVariables.uniquesObtained.Add(currentItemBase.identifiedName);
                }
            }

            // The item type is compared by its enum name. A bought recipe is added to the known
            // recipes, and its inventory slot is swapped for a blank at the same sibling index.
            if (currentItemBase.m_ItemType.ToString() == "Recipe")
            {
                Tracker.ST.gameVariables.AddRecipe(currentItemBase);
                ReplaceItemWithBlank(currentItem, partyController.inventoryHolder, currentItem.transform.GetSiblingIndex(), true);
            }

            // Both lists are rebuilt after the shop list and inventory have changed, so the
            // displayed slots match the new contents.
            PopulateShopInventory();
            PopulateSharedInventory();

            Tracker.ST.buttonHighlighter.myTarget = shopItemIcon.gameObject;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    public void SellSelectedItem()
    {
        // A sell-locked or unsellable item returns before any gold, price or list changes.
        if (currentItemBase != null)
        {
            if (currentItemBase.sellLock || !currentItemBase.canBeSold)
            {
                return;
            }
        }

        // Restoring the last exchange price means an item bought and sold back trades at the same
        // unit price.
        if (currentItemBase.lastExchangedFor != 0)
        {
            currentItemBase.currentBarterPrice = currentItemBase.lastExchangedFor;
        }

        if (currentItemBase.unique)
        {
            // A sold unique item is flagged lastsForever.
            currentItemBase.lastsForever = true;
        }

        currentItemBase.markedForSale = false;
        // Gold is credited for the amount clamped to 1..numberInStack, the same amount the clamp
        // below removes.
        partyController.goldCoins += Mathf.RoundToInt(currentItemBase.currentBarterPrice * Mathf.Clamp(amountToImpliment, 1,
            currentItemBase.numberInStack));
        partyGoldBox.text = partyController.goldCoins.ToString();

        EntityStats sharedInventoryOwner = currentTalker.GetComponent<EntityStats>();
        // The item lands in a blank slot of the shop's for-sale holder; one is created when the
        // holder has none free.
        GameObject iiSlot = FindBlankSlotInSharedInv(sharedInventoryOwner.myItemsForSaleHolder);
        if (iiSlot == null)
        {
            iiSlot = InsertBlankSlot(sharedInventoryOwner.myItemsForSaleHolder);
        }

        // The clamp is stored back into amountToImpliment, so the branch test and the split below
        // use the same count the gold credit used.
        amountToImpliment = Mathf.Clamp(amountToImpliment, 1,
            currentItemBase.numberInStack);
        // Selling the whole stack, or a stack whose count is negative, moves the item object
        // itself into the shop.
        if (amountToImpliment == currentItemBase.numberInStack || currentItemBase.numberInStack < 0)
        {
            // SendItemToSharedInventory returns an index into the party's parallel item lists.
            // That entry is replaced with the blank slot's item base and a fresh StashBase, so the
            // sold item leaves the party's records while keeping both lists the same length.
            int location = SendItemToSharedInventory(iiSlot, currentItem, currentItemBase);
            print(partyController.inventoryItems[location].prefabName);
            partyController.inventoryItems[location] = iiSlot.GetComponent<ItemHolder>().itemBase;
            sharedInventoryOwner.entityController.shopController.shopBase.myShopItems.Add(currentItemBase);
            print(partyController.inventoryItems[location].prefabName);
            partyController.inventoryItemsSB[location] = new StashBase();

            // The removal timer is value divided by 10, kept within 1 to 10 days. A value of 250
            // gives 10, and a value of 5 is raised to 1.
            currentItemBase.daysUntilRemoval = Mathf.Clamp(currentItemBase.value / 10, 1, 10);
            // The creation time is measured on the global clock minus the accelerated time, which
            // daysUntilRemoval is counted from.
            currentItemBase.timeCreated = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
            // Recording the sale price here is what lets BuySelectedItem charge the same price to
            // buy it back.
            currentItemBase.lastExchangedFor = currentItemBase.currentBarterPrice;
            selectNumberGroup.SetActive(false);
            shopSellButton.gameObject.SetActive(false);
            shopSellStackButton.gameObject.SetActive(false);
            shopSellDiscountButton.gameObject.SetActive(false);
        }
        else
        {
            // For a partial sale, only a copy carrying the sold count goes to the shop, and the
            // party's stack shrinks. Selling 4 of 10 leaves 6 in the inventory.
            GameObject newCopy = Instantiate(currentItem, Vector3.zero, Quaternion.identity);
            newCopy.SetActive(false);
            newCopy.transform.SetParent(sharedInventoryOwner.myItemsForSaleHolder);
            ItemBase newCopyItemBase = newCopy.GetComponent<ItemHolder>().itemBase;
            newCopy.name = newCopyItemBase.prefabName;
            newCopyItemBase.numberInStack = amountToImpliment;
            currentItemBase.numberInStack -= amountToImpliment;

            // The blank slot found or created above is not needed in this branch, so it is
            // detached and destroyed.
            iiSlot.transform.SetParent(null);
            Destroy(iiSlot);

            print(newCopyItemBase);
            print(sharedInventoryOwner);
            print(sharedInventoryOwner.entityController);
            print(sharedInventoryOwner.entityController.shopController);
            print(sharedInventoryOwner.entityController.shopController.shopBase);
            print(sharedInventoryOwner.entityController.shopController.shopBase.myShopItems);

            sharedInventoryOwner.entityController.shopController.shopBase.myShopItems.Add(newCopyItemBase);
            // The timer and exchange price go on the copy, since that is the object now in the
            // shop's list.
            newCopyItemBase.daysUntilRemoval = Mathf.Clamp(currentItemBase.value / 10, 1, 10);
            newCopyItemBase.timeCreated = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime;
            newCopyItemBase.lastExchangedFor = currentItemBase.currentBarterPrice;
            // The count resets to 1 for the part still held, and the price flash shows the
            // single-unit price.
            amountToImpliment = 1;
            selectNumberDisplay.text = "1";

            // The previous flash coroutine is stopped first so two flashes never animate the price
            // at once.
            if (priceFlash != null)
            {
                StopCoroutine(priceFlash);
            }
            priceFlash = PriceFlash(currentItemBase.currentBarterPrice * amountToImpliment, lastPriceColor);
            StartCoroutine(priceFlash);
        }

        // While sellingAll is set, the sound and the list rebuild are skipped for this item; the
        // highlighter still moves to the shop icon.
        if (!sellingAll)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.treasureSounds[6],
                1.0f * (Tracker.ST.settingsController.masterSoundVolume));

            PopulateShopInventory();
            PopulateSharedInventory();
        }

        Tracker.ST.buttonHighlighter.myTarget = shopItemIcon.gameObject;
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    public void RenameItem()
    {
        currentTalker.GetComponent<ShopController>().ChangeItemName();
    }

    #endregion Shops

    #region Combat

    public void UpdgradeWeapon(string materialType)
    {
    }

    #endregion Combat

    #region Inventory

    /// <summary>
    /// Returns an inactive clone of blankItem, named after its item base's prefabName and parented
    /// to the given holder.
    /// </summary>
    public GameObject InsertBlankSlot(Transform whereToInsert)
    {
        GameObject iiSlot = Instantiate(blankItem, Vector3.zero, Quaternion.identity);
        iiSlot.SetActive(false);
        iiSlot.name = iiSlot.GetComponent<ItemHolder>().itemBase.prefabName;
        iiSlot.transform.SetParent(whereToInsert);

        return iiSlot;
    }

    /// <summary>
    /// Returns the vertical extent spanning all given UI objects, using half of each rect's height
    /// scaled by canvasScale and the DPI setting above and below its position. Two objects 100 high
    /// at y 0 and y 300, with a scale of 1, give top 350 and bottom -50, so 400. An empty list
    /// returns -2000 from the starting bounds.
    /// </summary>
    public float GetTrueHeight(List<GameObject> itemsToCheck)
    {
        float returnHighPoint = -1000;
        float returnLowPoint = 1000;

        for (int i = 0; i < itemsToCheck.Count; i++)
        {
            RectTransform crt = itemsToCheck[i].GetComponent<RectTransform>();
            float topEdgeOfObject = ((crt.rect.height / 2) * (canvasScale * Tracker.ST.settingsController.dpiValue)) + itemsToCheck[i].transform.position.y;
            float bottomEdgeOfObject = itemsToCheck[i].transform.position.y - (crt.rect.height / 2) * (canvasScale * Tracker.ST.settingsController.dpiValue);
            if (topEdgeOfObject > returnHighPoint)
            {
                returnHighPoint = topEdgeOfObject;
            }

            if (bottomEdgeOfObject < returnLowPoint)
            {
                returnLowPoint = bottomEdgeOfObject;
            }
        }
        return returnHighPoint - returnLowPoint;
    }

    public void SelectNumberInStack(ItemBase thisItemBase)
    {

    }
    #endregion Inventory

    #region Party

    public void IncreaseSkillsToggle()
    {
        // The character number is the third underscore-separated part of the clicked object's name
        // and counts from 1. A name ending "_2" selects partyMembers[1]. A name without that part
        // throws.
        int characterNumber = int.Parse(EventSystem.current.currentSelectedGameObject.name.Split('_')[2]);
        currentCharacter = partyController.partyMembers[characterNumber - 1];

        // Every stat tab is reset to white before the second one is tinted, so only one tab shows
        // as selected.
        for (int i = 0; i < statsLineUp.Count; i++)
        {
            statsLineUp[i].GetComponent<Image>().color = new Color(1, 1, 1);
        }

        statsLineUp[1].GetComponent<Image>().color = new Color(.5f, 1f, 1f);
        ToggleInventory();
    }

    public void SuggestInnStay()
    {
        // The invoker name is set before the alert opens, so its yes answer runs the inn stay. A
        // cost above zero shows a price line, a zero cost shows an empty one, and a negative cost
        // opens no alert.
        alertController.yesInvoker = "StayAtInn";
        if (SceneController.sceneController.innCost > 0)
            alertController.OpenAlert(SceneController.sceneController.innText, 0, false,
                "Price: " + SceneController.sceneController.innCost.ToString(), true, false, true, null, true);
        else if (SceneController.sceneController.innCost == 0)
            alertController.OpenAlert(SceneController.sceneController.innText, 0, false,
                "", true, false, true, null, true);
    }

    #endregion Party

    #region Misc

    public void BeginFlashCharacterIcon(GameObject iconToFlashGO, Color colorToFlash, float flashSpeed)
    {
        StartCoroutine(FlashCharacterIcon(iconToFlashGO, colorToFlash, flashSpeed));
    }

    public IEnumerator FlashCharacterIcon(GameObject iconToFlashGO, Color colorToFlash, float flashSpeed)
    {
        // Waiting until the end of the frame lets this frame's other color changes settle before
        // the original color is captured.
        yield return new WaitForEndOfFrame();
        Image iconToFlash = iconToFlashGO.GetComponent<Image>();
        Color originalColor = iconToFlash.color;
        float currentTime = 0;
        iconToFlash.color = colorToFlash;
        yield return new WaitForSecondsRealtime(.25f);
        Color currentColor = iconToFlash.color;

        // The loop ends only on exact equality. Color.Lerp clamps its factor at 1, so the original
        // color is reached once currentTime * flashSpeed passes 1; with flashSpeed 4 that is about
        // a quarter second after the hold. Unscaled time keeps the fade running when the time
        // scale is 0.
        while (iconToFlash.color != originalColor)
        {
            iconToFlash.color = Color.Lerp(currentColor, originalColor, currentTime * flashSpeed);
            currentTime += Time.unscaledDeltaTime;
            yield return new WaitForSecondsRealtime(.01f * Time.deltaTime);
        }
    }

    public void ButtonPopIntoPlace(GameObject buttonToMimic, string boolToEnable, bool useSubSprite, Sprite spriteToUse)
    {
        print("PoppingButton!!!!!");
        // The clone is parented to the main canvas, scaled up threefold at the screen center, and
        // left inactive. MoveAndScale shows it only after any conversation ends.
        GameObject flyingButton = Instantiate(buttonToMimic, Tracker.ST.player.transform.position, Quaternion.identity);
        flyingButton.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
        flyingButton.transform.localScale = new Vector3(3, 3, 3);
        flyingButton.GetComponent<Image>().sprite = spriteToUse;
        flyingButton.transform.position = GF.GetScreenCenter();
        flyingButton.SetActive(false);

        Image flyingButtonImage = flyingButton.GetComponent<Image>();

        // useSubSprite keeps the supplied sprite; otherwise the clone takes the original button's
        // sprite.
        if (useSubSprite)
        {
            flyingButton.GetComponent<Image>().sprite = spriteToUse;
        }
        else
        {
            flyingButtonImage.sprite = buttonToMimic.GetComponent<Image>().sprite;

        }

        StartCoroutine(MoveAndScale(buttonToMimic, flyingButton, buttonToMimic.transform.position, 1, 5, boolToEnable));
        // Each flying clone is tracked in flyingButtons until MoveAndScale removes and destroys
        // it.
        flyingButtons.Add(flyingButton);
    }

    public IEnumerator MoveAndScale(GameObject orignalObj, GameObject objectToMS, Vector3 targetLocation, float endSize, float moveSpeed, string boolToEnable)
    {
        // The clone stays hidden while a conversation is running, checking once per frame.
        while (talking)
        {
            yield return new WaitForEndOfFrame();
        }

        objectToMS.SetActive(true);
        Vector3 endSizeVec = new Vector3(endSize, endSize, endSize);
        bool limitHit = false;
        // Each step moves position and scale a fraction of the remaining way, factor
        // unscaledDeltaTime * moveSpeed, so the motion slows near the target and stops within 1
        // unit. The 2D distance ignores z.
        while (objectToMS.transform.position != targetLocation && limitHit == false)
        {
            objectToMS.transform.position = Vector3.Lerp(objectToMS.transform.position, targetLocation, Time.unscaledDeltaTime * moveSpeed);
            objectToMS.transform.localScale = Vector3.Lerp(objectToMS.transform.localScale, endSizeVec, Time.unscaledDeltaTime * moveSpeed);

            if (Vector2.Distance(objectToMS.transform.position, targetLocation) < 1)
            {
                limitHit = true;
                // boolToEnable must name a public bool field on myVariables, since it is looked up
                // by reflection and set to true. An empty string skips this.
                if (boolToEnable != "")
                {
                    Tracker.ST.gameVariables.myVariables.GetType().GetField(boolToEnable).SetValue(Tracker.ST.gameVariables.myVariables, true);
                }
            }

            yield return new WaitForSecondsRealtime(.005f);
            // Unity reports a destroyed object as null, so if the clone is destroyed elsewhere
            // during the wait, the coroutine ends without touching it again.
            if (objectToMS == null)
            {
                yield break;
            }
        }

        // Only once the clone has arrived is the original button shown, so it appears to land in
        // place. The clone is then untracked and destroyed immediately.
        orignalObj.SetActive(true);
        flyingButtons.Remove(objectToMS);
        DestroyImmediate(objectToMS);
    }

    public void ApplyItemName()
    {
        // The engraved name comes from the text input, and the shop and stats views are refreshed
        // to show it.
        currentItemBase.engravedName = inputController.inputEntry;
        PopulateShopInventory();
        FetchInventoryItemStats();
    }

    public void EmtpySkillLocks()
    {
        // Every child of spellLockHolder is destroyed, and the sixth child of each combat skill
        // button is hidden.
        foreach (Transform holder in spellLockHolder)
        {
            Destroy(holder.gameObject);
        }

        for (int i = 0; i < combatSkillsButtons.Count; i++)
        {
            combatSkillsButtons[i].transform.GetChild(5).gameObject.SetActive(false);
        }
    }

    public IEnumerator SplitLoadingScreen()
    {
        // The first wait uses scaled time; the slide steps below use real time.
        yield return new WaitForSeconds(.15f);
        RectTransform topScreen = loadingScreenSplit.transform.GetChild(1).GetComponent<RectTransform>();
        RectTransform botScreen = loadingScreenSplit.transform.GetChild(0).GetComponent<RectTransform>();
        float screenHeight = Screen.height;
        // Both halves move 15 units per step in opposite directions until the top half's y reaches
        // the screen height. For a height of 1080 that is 72 steps.
        while (topScreen.anchoredPosition.y < screenHeight)
        {
            print(Screen.height);
            topScreen.anchoredPosition = new Vector3(topScreen.anchoredPosition.x,
                                                    topScreen.anchoredPosition.y + 15, 0);
            botScreen.anchoredPosition = new Vector3(botScreen.anchoredPosition.x,
                                        botScreen.anchoredPosition.y - 15, 0);
            yield return new WaitForSecondsRealtime(.01f);
        }

        // After hiding, both halves go back to y 0, so the next use starts with the screen closed.
        loadingScreenSplit.gameObject.SetActive(false);
        topScreen.anchoredPosition = new Vector3(topScreen.anchoredPosition.x, 0, 0);
        botScreen.anchoredPosition = new Vector3(botScreen.anchoredPosition.x, 0, 0);

    }

    public void RefreshSkillButtons()
    {
        for (int i = 0; i < combatSkillsButtons.Count; i++)
        {
            combatSkillsButtons[i].interactable = true;
        }
    }

    #endregion Misc

    #region Equipment Window

    public void DuplicateSlots()
    {
        // Opening and closing share this method. When the duplicate panel is already open, it is
        // closed and the highlighter returns to the expand button.
        if (duplicateOpen)
        {
            RemoveDuplicateSlots();
            if (inventoryToggle && displayInventory)
            {
                Tracker.ST.buttonHighlighter.myTarget = statsLineUp[7].transform.GetChild(1).gameObject;
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
            return;
        }

        // Opening hides the name, item stats, sale mark and character stat panels to make room,
        // then swaps the expand sprite and rebuilds the inventory and its buttons.
        dupInventorySlots.transform.parent.gameObject.SetActive(true);
        duplicateOpen = true;
        characterNameBoxText.gameObject.SetActive(false);
        itemStatsDisplay.SetActive(false);
        markForSaleButton.SetActive(false);
        charStatsDisplay.SetActive(false);
        charResistDisplay.SetActive(false);

        statsLineUp[statsLineUp.Count - 1].transform.GetChild(1).GetComponent<Image>().sprite =
            expandButtons[3];
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[32],
            .5f * (Tracker.ST.settingsController.masterSoundVolume));

        PopulateSharedInventory();
        print("Setting up Inventory Slots from Add Duplicates");
        SetUpInventoryButtons();
        if (inventoryToggle && displayInventory)
        {
            Tracker.ST.buttonHighlighter.myTarget = statsLineUp[7].transform.GetChild(1).gameObject;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    public void RemoveDuplicateSlots()
    {
        // Closing ends any drag that started in the duplicate panel before the panel is hidden.
        draggingFromDup = false;

        dupInventorySlots.transform.parent.gameObject.SetActive(false);
        duplicateOpen = false;

        characterNameBoxText.gameObject.SetActive(true);
        charStatsDisplay.SetActive(true);

        // Stat boxes are only refilled when a character is selected and not all party members have
        // died.
        if (currentCharacter && !Tracker.ST.gameVariables.allDied)
        {
            FillStatBoxes();
        }
        statsLineUp[statsLineUp.Count - 1].transform.GetChild(1).GetComponent<Image>().sprite = expandButtons[2];
        // The sound is suppressed while a save is loading.
        if (Tracker.ST.database.nowLoading == false)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[33],
                .5f * (Tracker.ST.settingsController.masterSoundVolume));
        }

        if (!Tracker.ST.gameVariables.allDied)
        {
            PopulateSharedInventory();
        }
        print("Setting up Inventory Slots from Removing Duplicates");
        SetUpInventoryButtons();
    }

    public void PopulateSlots(int column, int row)
    {
        print("Populating Slots");
        GameObject newInvSlot = null;
        Vector3 toPlace = new Vector3(0, 0, 0);
        // Old slots in both grids are queued for destruction, and the six slot lists are cleared
        // so their indexes match the new grid. Destroy is deferred, so the old objects last until
        // the end of the frame.
        foreach (Transform child in allInventorySlots)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in dupInventorySlots)
        {
            Destroy(child.gameObject);
        }

        ItemInvSlot.Clear();
        ItemInvSlotImage.Clear();
        ItemInvParentSlotImage.Clear();

        DupItemInvSlot.Clear();
        DupItemInvSlotImage.Clear();
        DupItemInvParentSlotImage.Clear();

        // With integer division, 1 / (column + 1) is 0 for any positive column, so the divisor is
        // column. A 360-wide grid with 5 columns gives (360 / 5 / 36) * 0.5 = 1. A 3-column grid
        // always uses 1.
        float scaleAmount = (allInventorySlots.sizeDelta.x / (column + 1 / (column + 1)) / 36) * 0.5f;
        if (column == 3)
        {
            scaleAmount = 1f;
        }
        Vector3[] largeCorners = new Vector3[4];
        Vector3[] dupCorners = new Vector3[4];

        allInventorySlots.GetComponent<RectTransform>().GetWorldCorners(largeCorners);
        dupInventorySlots.GetComponent<RectTransform>().GetWorldCorners(dupCorners);
        // GetWorldCorners fills corners clockwise from bottom-left, so index 1 is the top-left
        // corner where each slot is first placed.
        Vector3 topLeftCorner = largeCorners[1];
        Vector3 dupTopLeftCorner = dupCorners[1];

        slotTemplateRect.localScale = new Vector3(scaleAmount, scaleAmount, 1);
        print("Sclae: " + scaleAmount);

        int indexCounter = 1;
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < column; j++)
            {
                newInvSlot = Instantiate(slotTemplate, topLeftCorner, Quaternion.identity);
                RectTransform newRT = newInvSlot.GetComponent<RectTransform>();
                newInvSlot.transform.SetParent(allInventorySlots);
                newRT.anchoredPosition = new Vector3(slotTemplateRect.anchoredPosition.x + toPlace[0],
                    slotTemplateRect.anchoredPosition.x + toPlace[1], 1);
                newInvSlot.SetActive(true);
                newRT.localScale = new Vector3(scaleAmount, scaleAmount, scaleAmount);
                // Each column advances by the grid width over column, plus 5 percent spacing; 360
                // wide with 5 columns steps 75.6. After each row, x resets and y moves down by the
                // height over row, plus 2.5 percent.
                toPlace[0] += (allInventorySlots.sizeDelta.x / (column + 1 / column)) * 1.05f;
                // Slots are named "ItemInvSlot-" plus a 1-based index, which ToggleSlotSizes
                // parses back.
                newInvSlot.transform.GetChild(0).name = "ItemInvSlot-" + indexCounter.ToString();
                ItemInvSlot.Add(newInvSlot.transform.GetChild(0).gameObject);
                // Null placeholders keep the two image lists the same length and order as the slot
                // list.
                ItemInvSlotImage.Add(null);
                ItemInvParentSlotImage.Add(null);
                indexCounter++;
            }

            toPlace[0] = 0;
            toPlace[1] -= (allInventorySlots.sizeDelta.y / (row + 1 / row)) * 1.025f;
        }

        // The duplicate grid is built the same way with its own offset and counter, so its slot
        // names repeat the main grid's.
        toPlace = new Vector3(0, 0, 0);
        indexCounter = 1;
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < column; j++)
            {
                newInvSlot = Instantiate(slotTemplate, dupTopLeftCorner, Quaternion.identity);
                RectTransform newRT = newInvSlot.GetComponent<RectTransform>();
                newInvSlot.transform.SetParent(dupInventorySlots);
                newRT.anchoredPosition = new Vector3(slotTemplateRect.anchoredPosition.x + toPlace[0],
                    slotTemplateRect.anchoredPosition.x + toPlace[1], 1);
                newInvSlot.SetActive(true);
                newRT.localScale = new Vector3(scaleAmount, scaleAmount, scaleAmount);
                toPlace[0] += (dupInventorySlots.sizeDelta.x / (column + 1 / column)) * 1.05f;
                newInvSlot.transform.GetChild(0).name = "ItemInvSlot-" + indexCounter.ToString();
                DupItemInvSlot.Add(newInvSlot.transform.GetChild(0).gameObject);
                DupItemInvSlotImage.Add(null);
                DupItemInvParentSlotImage.Add(null);
                indexCounter++;
            }

            toPlace[0] = 0;
            toPlace[1] -= (allInventorySlots.sizeDelta.y / (row + 1 / row)) * 1.025f;
        }
    }

    public void ToggleSlotSizes()
    {
        print("Toggling Slot Sizes");
        int thisIndex = 0;

        // The selected slot's index is parsed from the number after the dash in its name, minus 1.
        // "ItemInvSlot-12" gives 11. An unselected or non-item selection uses 0.
        if (currentlySelectedItem != null && currentlySelectedItem.name.Contains("Item"))
        {
            thisIndex = int.Parse(currentlySelectedItem.name.Split('-')[1]) - 1;
        }

        print("Current Int: " + thisIndex);

        // The grid switches between 15 slots (3 by 5) and 40 slots (5 by 8). The size is also
        // saved to the game variables, and advanceBy is set to the page size.
        if (inventorySlots == 15f)
        {
            inventorySlots = 40f;
            Tracker.ST.gameVariables.myVariables._inventoryExpandSize = 40;
            statsLineUp[statsLineUp.Count - 1].transform.GetChild(0).GetComponent<Image>().sprite =
                            expandButtons[1];
            PopulateSlots(5, 8);
            advanceBy = 40;
            if (Tracker.ST.database.nowLoading == false)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[32],
                    .5f * (Tracker.ST.settingsController.masterSoundVolume));
            }
        }
        else
        {
            inventorySlots = 15f;
            Tracker.ST.gameVariables.myVariables._inventoryExpandSize = 15;
            statsLineUp[statsLineUp.Count - 1].transform.GetChild(0).GetComponent<Image>().sprite =
                            expandButtons[0];
            PopulateSlots(3, 5);
            advanceBy = 15;
            if (Tracker.ST.database.nowLoading == false)
            {
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[33],
                    .5f * (Tracker.ST.settingsController.masterSoundVolume));
            }

        }

        print("Advance By: " + advanceBy);

        print("Item Start Num: " + partyController.itemStartNum);
        print("Dup Item Start Num: " + partyController.dupItemStartNum);
        print("Modulus: " + (partyController.itemStartNum % advanceBy));
        print("Dup Modulus: " + (partyController.itemStartNum % advanceBy));
        // Both start offsets are rounded down to a multiple of the new page size so pages stay
        // aligned. Offset 55 becomes 40 for 40-slot pages, or 45 for 15-slot pages.
        partyController.itemStartNum = partyController.itemStartNum - (partyController.itemStartNum %
                                                                        advanceBy);

        partyController.dupItemStartNum = partyController.dupItemStartNum - (partyController.dupItemStartNum %
                                                                        advanceBy);
        print("Item Start Num: " + partyController.itemStartNum);
        print("Dup Item Start Num: " + partyController.dupItemStartNum);

        // Page text is start / advanceBy + 1 over count / advanceBy. With 120 items, offset 40 and
        // 40-slot pages, it reads "2 / 3".
        pageDisplayBox.text = (partyController.itemStartNum / advanceBy + 1).ToString() + " / " +
            (partyController.inventoryItems.Count / advanceBy).ToString();
        dupPageDisplayBox.text = (partyController.dupItemStartNum / advanceBy + 1).ToString() + " / " +
            (partyController.inventoryItems.Count / advanceBy).ToString();

        // The selection moves to the same position modulo the new slot count, so index 30 becomes
        // 0 after shrinking to 15.
        if (currentlySelectedItem != null)
            currentlySelectedItem = ItemInvSlot[thisIndex % (int)inventorySlots];
        else
            print("Hmmmm");

        if (Tracker.ST.database.nowLoading == false)
        {
            PopulateSharedInventory();
        }
        print("Setting Inventory Buttons from Toggle Slot Sizes");
        // While brewing, the brew controller sets the highlight buttons instead of the normal
        // inventory buttons.
        if (brewing == false)
        {
            SetUpInventoryButtons();
        }
        else
        {
            SceneController.sceneController.brewController.SetBrewHighlightButtons();
        }
        if (inventoryToggle && displayInventory)
        {
            Tracker.ST.buttonHighlighter.myTarget = statsLineUp[7].transform.GetChild(0).gameObject;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    public void CreatePopUpChat(int charIndex, string chatText, float delay, Color moodColor)
    {
        // The bubble is placed 32 units left of and 24 units above the character's UI slot, with
        // both offsets scaled by canvasScale.
        Vector3 newPosition = new Vector3(ui_playerSlots[charIndex].transform.position.x - (32 * canvasScale),
                                        ui_playerSlots[charIndex].transform.position.y + 24 * canvasScale, 0);
        PopUpChatController newPopUp = Instantiate(popUpChatter, newPosition, Quaternion.identity);
        chatterList.Add(newPopUp);
        newPopUp.transform.SetParent(mainCanvas.transform);
        newPopUp.myRect.localScale = new Vector3(.75f, .75f, 1);
        // Spaces pad the text on both sides.
        newPopUp.myText.text = "   " + chatText + "            ";
        newPopUp.delay = delay;
        newPopUp.fadeColor = moodColor;
        // The fade color starts fully transparent, and every field is set before the object is
        // activated.
        newPopUp.fadeColor.a = 0;
        newPopUp.gameObject.SetActive(true);
    }

    public void SetHightlightTrash()
    {
        // When the highlighter is on either trash option, the inventory buttons are rebuilt and
        // the highlight moves back to the item icon.
        if (Tracker.ST.buttonHighlighter.myTarget == trashOptions.transform.GetChild(1).gameObject ||
            Tracker.ST.buttonHighlighter.myTarget == trashOptions.transform.GetChild(2).gameObject)
        {
            SetUpInventoryButtons();
            Tracker.ST.buttonHighlighter.myTarget = itemIcon.gameObject;
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }
    #endregion Equipment Window
}
