// The start's part for dialogue, quests, scripted events, items, loot and shops: the
// scene's objects and the designer's data that the code reaches for them, the townsfolk, items and
// quest they use (values made up for the run), and test helpers that place a townsperson and build
// a conversation as the dialogue editor would.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using XNode.Examples.DialogueGraph;

public static partial class GameScene
{
    static void WireStory()
    {
        UIController ui = Manager<UIController>();
        // The dialogue scroll, the book and the note are the objects that carry their controllers.
        ui.dialogueScroll = ui.scrollController.gameObject;
        ui.dialogueBook = ui.bookController.gameObject;
        Object.DestroyImmediate(ui.noteScroll);
        ui.noteScroll = ui.noteController.gameObject;
        // The parchment unrolls in 0.8 × fillTime seconds.
        ui.scrollController.fillTime = 2;
        // The invoker and item-use templates wait switched off: the game copies them and switches
        // the copy on, which fires its handler.
        Manager<Tracker>().universalInvoker.SetActive(false);
        Manager<Tracker>().itemInvoker.SetActive(false);
        // The item-choice button template: its icon (a button that uses the item it is named for),
        // a stack badge holding its count label, and two spacing markers; the character menu's
        // first part is where the buttons start.
        Children(ui.itemButton, 4);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.itemButton.transform.GetChild(0).gameObject.AddComponent<Button>().onClick, ui.ConsumeItemProxy);
        Transform badge = ui.itemButton.transform.GetChild(1);
        Children(badge.gameObject, 1);
        Child("Count", badge.GetChild(0), true).gameObject.AddComponent<Text>();
        Children(ui.charSelectMenu, 1);
        // The inventory slot template: a frame (its badges are parts 1 to 8, part 7 the quality
        // frame) holding the slot that shows the item, a button that shows the item when pressed
        // (as the pad's South does), can be dragged and that a dragged item (a brewed potion too)
        // is dropped on.
        Children(ui.slotTemplate, 9);
        GameObject slot = ui.slotTemplate.transform.GetChild(0).gameObject;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(slot.AddComponent<Button>().onClick, ui.FetchInventoryItemStats);
        DragObject drag = slot.AddComponent<DragObject>();
        drag.uiController = ui;
        drag.nonBlockingGroup = ui.nonBlockingGroup;
        drag.inventoryItem = true;
        slot.AddComponent<DetectGuiItem>().uiController = ui;
        // Parts of the UI the code shows and hides (or moves) through the part; a list's parts
        // share one box.
        Box(ui.maxLevelBox, ui.toNextLevelBox, ui.dupInventorySlots, ui.stashGoldText, ui.returnToTalkButton, ui.itemIcon,
            ui.recipeProductAmount, ui.questRewardText, ui.questReward);
        // The worn-item slots are named by their body place and 1-based place in the equipment
        // holder ("BodyWeapon_Slot-4"), each holding an overlay.
        Image[] worn = { ui.ItemBackSlot, ui.ItemHeadSlot, ui.ItemNeckSlot, ui.ItemWeaponSlot, ui.ItemChestSlot, ui.ItemShieldSlot,
            ui.ItemBookSlot, ui.ItemWaistSlot, ui.ItemHandsSlot, ui.ItemTrinketSlot, ui.ItemFeetSlot, ui.ItemFingerSlot };
        for (int i = 0; i < worn.Length; i++)
        {
            worn[i].name = "Body" + worn[i].name.Replace("Item", "").Replace("Slot", "") + "_Slot-" + (i + 1);
            Children(worn[i].gameObject, 1);
        }
        // The shop's service buttons wait hidden until a shop offers them.
        ui.serviceButtons.ForEach(service => service.gameObject.SetActive(false));
        // The item panel's action buttons also answer the pad's keys.
        foreach (GameObject button in new[] { ui.equipButton.gameObject, ui.unequipButton.gameObject, ui.identifyButton, ui.readButton })
        {
            button.AddComponent<JoystickKeyController>().buttonNeeded = button.GetComponent<Button>();
        }
        // The item panel's buttons press their handlers.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.equipButton.onClick, ui.EquipItem);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.unequipButton.onClick, ui.UnequipItem);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.readButton.GetComponent<Button>().onClick, ui.ReadNote);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.wieldTwoHandedButton.GetComponent<Button>().onClick, ui.ToggleWeildTowHanded);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.collectItemsButton.GetComponent<Button>().onClick, ui.CollectItems);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.completeSplitButton.GetComponent<Button>().onClick, ui.SplitItems);
        // The trash icon asks "Destroy this item?" (part 0) with Yes (1) and No (2), which the
        // controller steps between.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.trashIcon.AddComponent<Button>().onClick, ui.TrashPrep);
        ui.trashText.transform.SetParent(ui.trashOptions.transform, false);
        Children(ui.trashOptions, 3);
        GameObject yes = ui.trashOptions.transform.GetChild(1).gameObject, no = ui.trashOptions.transform.GetChild(2).gameObject;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(yes.AddComponent<Button>().onClick, ui.TrashItem);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(no.AddComponent<Button>().onClick, ui.trashOptions.SetActive, false);
        Manager<ButtonLists>().trashButtons.AddRange(new[] { yes, no });
        ui.trashOptions.SetActive(false);
        // The open stash's panel: for a chest (parts 0 to 5) and a drop stash (6 to 11) the take
        // button (3), the coins with their count (4) and the mine button (5); then its slots, a
        // chest's fourteen and a drop stash's after them, each a frame holding the item's button
        // (named by its 1-based place) and an overlay, standing in its part 0 or 6 (shown while
        // that stash is open).
        foreach (int i in new[] { 3, 5, 9, 11 })
        {
            ui.stashInventoryElements[i].AddComponent<Button>();
        }
        foreach (int i in new[] { 4, 10 })
        {
            Child("Count", ui.stashInventoryElements[i].transform, true).gameObject.AddComponent<Text>();
        }
        ui.stashSlots.ForEach(frame => Object.DestroyImmediate(frame.gameObject));
        ui.stashSlots.Clear();
        for (int i = 0; i < 28; i++)
        {
            Transform frame = Child("StashSlot" + i, ui.stashInventoryElements[i < 14 ? 0 : 6].transform, true);
            ui.stashSlots.Add(frame.gameObject.AddComponent<Image>());
            Transform item = Child(i < 14 ? "ItemStash-" + (i + 1) : "ItemDrop-" + (i - 13), frame, true);
            item.gameObject.AddComponent<Image>();
            item.gameObject.AddComponent<Button>();
            Children(frame.gameObject, 2);
        }
        // The item directories that random loot is drawn from ("Gem/Random/…" finds the gems').
        Manager<GameVariables>().listOfDirectories.Add(new GameVariables.DirectoryArray { itemDirectory = new System.Collections.Generic.List<string> { "Gem" } });
        // The item picture's second part keeps its size whatever the item's scale.
        Children(ui.itemIcon, 2);
        // The conversation book: its topic button templates (a label, then two corners that space
        // the rows and columns), the topic list (its first part the template kept), the asker
        // tabs (one per party place, a frame and a portrait each; the holder's label carries the
        // word asked), and the give and take buttons showing their item as part 2.
        BookController book = ui.bookController;
        foreach (GameObject template in new[] { book.topicButton, book.topicButtonShort, book.topicButtonLong })
        {
            Children(template, 3);
            Object.DestroyImmediate(template.transform.GetChild(0).GetComponent<Image>());
            // A topic's button follows the word on its label.
            Text label = template.transform.GetChild(0).gameObject.AddComponent<Text>();
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(template.GetComponent<Button>().onClick, book.FollowTopic, label);
            template.SetActive(false);
        }
        Children(book.buttonHolder.gameObject, 1);
        book.buttonHolder.GetChild(0).name = "Button_template";
        book.askerTabsHolder.gameObject.AddComponent<Text>();
        for (int i = 0; i < 6; i++)
        {
            Transform tab = Child("AskerTab" + i, book.askerTabsHolder, true);
            tab.gameObject.AddComponent<Image>();
            Children(tab.gameObject, 2);
            book.askerTabs.Add(tab.gameObject);
        }
        WireTalkBook(ui, book);
        // The book's page and chapter buttons turn its pages; the button under it closes it.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.closeButtonUnder.onClick, book.CloseBook);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.pageButtonForward.GetComponent<Button>().onClick, book.FlipPageForward);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.pageButtonBack.GetComponent<Button>().onClick, book.FlipPageBack);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.chapterButtonForward.GetComponent<Button>().onClick, book.FlipChapterForward);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.chapterButtonBack.GetComponent<Button>().onClick, book.FlipChapterBack);
        // Its tabs (each with its proxy) list the talk topics or the quest words; its buttons
        // accept the quest offered, hand over the quest's item, take what is given and open the
        // speaker's shop.
        foreach (GameObject tab in new[] { book.talkButton, book.talkButtonProxy })
        {
            UnityEditor.Events.UnityEventTools.AddStringPersistentListener(tab.GetComponent<Button>().onClick, book.PopulateTopics, "showConversation");
        }
        foreach (GameObject tab in new[] { book.questButton, book.questButtonProxy })
        {
            UnityEditor.Events.UnityEventTools.AddStringPersistentListener(tab.GetComponent<Button>().onClick, book.PopulateTopics, "showQuests");
        }
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.acceptQuestButton.GetComponent<Button>().onClick, book.AddQuest);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.giveItemButton.GetComponent<Button>().onClick, book.GiveQuestItem);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.takeItemButton.GetComponent<Button>().onClick, book.GiveItemsToPlayer);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.shopButton.onClick, ui.GiveToggle);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(book.shopButtonProxy.onClick, ui.GiveToggle);
        // The scroll's answer template (hidden): a button labelled with the answer; pressing it
        // takes that answer, and while it is held a click does not also move the scroll on.
        ScrollController scroll = ui.scrollController;
        Labels(scroll.answerButton, 2, 0);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(scroll.answerButton.GetComponent<Button>().onClick, scroll.ProgressDownOptionPath);
        UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(OnPointer(scroll.answerButton, EventTriggerType.PointerDown), scroll.OnOption);
        UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(OnPointer(scroll.answerButton, EventTriggerType.PointerUp), scroll.OffOption);
        scroll.answerButton.SetActive(false);
        // Who is spoken to, who asks, the word last clicked, the scroll's speaker and its pointer
        // are the game's run-time choices: none in the scene.
        foreach (GameObject chosen in new[] { book.thisSpeaker, book.currentAsker, book.lastWordClicked, scroll.speakerObj, scroll.speakerPointer })
        {
            Object.DestroyImmediate(chosen);
        }
        book.thisSpeaker = book.currentAsker = book.lastWordClicked = scroll.speakerObj = scroll.speakerPointer = null;
        // The controller steps through the book's own buttons after the topics.
        Manager<ButtonLists>().talkDialogueButtons.AddRange(new[] { book.closeButtonUnder.gameObject, book.pageButtonForward, book.pageButtonBack });
        Children(book.giveItemButton, 3);
        Children(book.takeItemButton, 3);
        // The shop's mode buttons show their "selected" mark as part 0; the camping buttons share
        // the panel that the shop hides, in the camp window.
        Children(ui.buySellButton.gameObject, 1);
        Children(ui.servicesButton.gameObject, 1);
        Transform campButtons = Child("CampingButtons", ui.campingUIElements[0].transform, true);
        ui.campingButtonLineUp.ForEach(button => button.transform.SetParent(campButtons, false));
        // A side quest a townsperson gives: find a lost amethyst (found when the party holds one),
        // then hand it to the merchant; a loaf for finding it, 50 experience and a potion for it all.
        QuestBase lostGem = Placeholders.Data(new QuestBase
        {
            questName = "Lost Gem", description = "The merchant lost an amethyst.", sideQuest = true, orderDependant = true, expReward = 50,
            itemRewards = new System.Collections.Generic.List<string> { "Potion/healing_1-1" },
        });
        lostGem.phases.Add(Placeholders.Data(new QuestPhaseBase
        {
            phaseName = "Find the gem", parentQuestName = "Lost Gem", solveMethod = "Acquire", itemToAcquire = "Amethyst", numberNeeded = 1,
            needsListener = true, known = true, hidden = false, entitiesToTarget = new System.Collections.Generic.List<string>(),
            itemRewards = new System.Collections.Generic.List<string> { "Food/bread_loaf_1-1" },
        }));
        lostGem.phases.Add(Placeholders.Data(new QuestPhaseBase
        {
            phaseName = "Return the gem", parentQuestName = "Lost Gem", solveMethod = "Give", itemToAcquire = "Amethyst", numberNeeded = 1,
            needsListener = true, entitiesToTarget = new System.Collections.Generic.List<string> { "Merchant" },
        }));
        Manager<Database>().defaultQuestHolder.myQuests.Add(lostGem);
        // The party manager holds only the heroes (a new game or a load clears it): the parts made
        // for the party controller's references (the shared inventory's holder…) sit beside it.
        Transform party = Manager<PartyController>().transform;
        Transform partyParts = Child("PartyParts", party.parent, false);
        while (party.childCount > 0)
        {
            party.GetChild(0).SetParent(partyParts, false);
        }
        // The banner texts fade away after showing.
        Tracker tracker = Manager<Tracker>();
        foreach (Text banner in new[] { tracker.overTopText, tracker.alertText, tracker.endingText })
        {
            if (banner.GetComponent<FadeToNothing>() == null)
            {
                FadeToNothing fader = banner.gameObject.AddComponent<FadeToNothing>();
                fader.thisText = banner;
                fader.fadeSpeed = 1;
                fader.turnOffOnFade = true;
            }
        }
        // The magic-word maker beside the database, with its syllables.
        MagicWordGenerator words = Manager<Database>().GetComponent<MagicWordGenerator>() ?? Manager<Database>().gameObject.AddComponent<MagicWordGenerator>();
        words.prefixWord = new System.Collections.Generic.List<string> { "Ka", "Vel", "Mor", "Tis", "Ru", "Ael", "Dun", "Syl", "Or", "Bex", "Quo", "Ith" };
        words.suffixWord = new System.Collections.Generic.List<string> { "ran", "dos", "mir", "eth", "ul", "ica", "bar", "on", "ys", "ath", "em", "ok" };
        // The service list: two fixed parts first, then a row per service the shop offers, each a
        // copy of the hidden row template (its label, then two corners that space the rows).
        Children(ui.serviceButtonHolder.gameObject, 2);
        GameObject serviceRow = ui.dynamicServiceButton.gameObject;
        Children(serviceRow, 3);
        Object.DestroyImmediate(serviceRow.transform.GetChild(0).GetComponent<Image>());
        serviceRow.transform.GetChild(0).gameObject.AddComponent<Text>();
        serviceRow.AddComponent<ButtonTile>();
        // Picking a service's row shows that service's buttons.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(serviceRow.GetComponent<Button>().onClick, ui.ServicesToggle);
        serviceRow.SetActive(false);
        // The interaction menu (its first part the talk choice) opens when asked for.
        Children(ui.interactionMenu, 1);
        ui.interactionMenu.SetActive(false);
        // The party's portraits, named by their 1-based place.
        for (int i = 0; i < ui.ui_playerSlots.Count; i++)
        {
            ui.ui_playerSlots[i].name = "UI_PlayerSlot_" + (i + 1);
        }
    }

    // The buttons of the shop, the open stash, the item panel and the creature exchange (after
    // the crafting panels have given the services their parts).
    static void WireShop()
    {
        UIController ui = Manager<UIController>();
        // The item panel: use, identify (the hero's own try) and mark for sale.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.consumeButton.GetComponent<Button>().onClick, ui.ConsumeItem);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(ui.identifyButton.GetComponent<Button>().onClick, ui.IdentifyItem, false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.markForSaleButton.GetComponent<Button>().onClick, ui.MarkForSale);
        // The shop: its mode tabs, a stock slot (named by its place) shows its item, buy, sell,
        // the sell lock, the sell-all menu (shut until asked for, its two check boxes showing
        // their tick as part 0; the question it asks waits hidden too) and close; the identify
        // and rename services' action buttons.
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.buySellButton.onClick, ui.BuySellToggle);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.servicesButton.onClick, ui.ServicesToggleProxy);
        ui.shopItemSlots.ForEach(slot => UnityEditor.Events.UnityEventTools.AddPersistentListener(slot.gameObject.AddComponent<Button>().onClick, ui.FetchShopItemStats));
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.shopBuyButton.onClick, ui.BuySelectedItem);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.shopSellButton.onClick, ui.SellSelectedItem);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(ui.shopSellLock.onClick, ui.ToggleItemLock, true);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.sellAllButton.onClick, ui.ToggleSellOptions);
        Children(ui.sellMagicalCheck.gameObject, 1);
        Children(ui.nonVendorCheck.gameObject, 1);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.sellMagicalCheck.gameObject.AddComponent<Button>().onClick, ui.ToggleMagical);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.nonVendorCheck.gameObject.AddComponent<Button>().onClick, ui.ToggleVendorItems);
        Manager<Tracker>().sellMenu.SetActive(false);
        Manager<ConfirmationController>().gameObject.SetActive(false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.closeShopButton.onClick, ui.CloseShop);
        UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(Action(ShopBase.Services.Identify).onClick, ui.IdentifyItem, false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(Action(ShopBase.Services.Rename).onClick, ui.RenameItem);
        // The shop sign a scene hangs (part 0 of its mover, which drops it into view): its part 0
        // is named for the shopkeeper, and a press on it opens that shop. One sign picture.
        ui.shopSprites.Add(BlankSprite());
        ui.shopTab.SetParent(ui.shopTabMover, false);
        ui.shopTab.SetSiblingIndex(0);
        Children(ui.shopTab, 1);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.shopTab.gameObject.AddComponent<Button>().onClick, ui.HangingShopButton);
        // A slot of the open stash shows its item.
        ui.stashSlots.ForEach(slot => UnityEditor.Events.UnityEventTools.AddStringPersistentListener(slot.transform.GetChild(0).GetComponent<Button>().onClick, ui.FetchStashItemStats, ""));
        WireLoot(ui);
        WireInventoryLists(ui);
        // The creature exchange: give, harvest with the tool, close.
        ExchangeController exchange = ui.exchangeController;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(exchange.giveButton.onClick, exchange.GiveItem);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(exchange.toolButton.onClick, exchange.UseHarvestTool);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(exchange.closeButton.onClick, exchange.CloseExchangeController);
        // The pad starts on give (index 0) and steps along the row to close.
        PadButtons(Manager<ButtonLists>().exchangeButtons, 4, exchange.giveButton.gameObject, exchange.takeButton.gameObject, exchange.toolButton.gameObject, exchange.closeButton.gameObject);
        WireShopSelling(ui);
        WireShopPadLists(ui, Manager<ButtonLists>());
        // The shop's parts stand in the shop window (giveItemUIElements[0], which ToggleShop shows
        // and CloseShop hides), hidden in the level: the stock slots, the page, sell-all, tab,
        // close and back-to-talk buttons, the services' list, buttons and train button, the
        // item's buy, sell and lock buttons with the amount picker's two areas (the picker waits
        // in the sell area, where an inventory item's view puts it), and the sell-all menu with
        // its two checks.
        Transform sellMenu = Manager<Tracker>().sellMenu.transform;
        ui.selectNumberGroup.transform.SetParent(ui.sellAmountGroup, true);
        ui.sellMagicalCheck.transform.SetParent(sellMenu, true);
        ui.nonVendorCheck.transform.SetParent(sellMenu, true);
        System.Collections.Generic.List<Component> shopParts = new System.Collections.Generic.List<Component> { ui.shopItemsHolder, ui.shopAdvanceButtons.transform,
            ui.sellAllButton, ui.buySellButton, ui.servicesButton, ui.closeShopButton, ui.returnToTalkButton.transform.parent, ui.serviceButtonHolder, ui.trainSetup.transform,
            ui.trainButton, ui.sortSellableObject.transform, ui.shopBuyButton, ui.shopSellButton, ui.shopSellLock, ui.shopSellStackButton, ui.shopSellDiscountButton,
            ui.shopMarkedForSaleButton.transform, ui.buyAmountGroup, ui.sellAmountGroup, sellMenu };
        shopParts.AddRange(ui.serviceButtons);
        InWindow(ui.giveItemUIElements[0].transform, shopParts.ToArray());
    }

    // The pad's lists of the shop, the inventory and the open stash (SetUpInventoryButtons,
    // SetServicesButtons, SetStashButtons), which the code puts after the inventory's slots.
    // The shop: its fifteen stock slots (three a row, as the inventory's), its page buttons, the
    // sell-all menu's button, close, back to talk and its two tabs, the services' tab last (21:
    // the first service row steps up to it and back, tiles both). The open sell-all menu has the
    // pad walk its own buttons, then the button that shuts it.
    static void WireShopPadLists(UIController ui, ButtonLists lists)
    {
        System.Collections.Generic.List<GameObject> shop = ui.shopItemSlots.ConvertAll(slot => slot.gameObject);
        shop.AddRange(new[] { ui.shopAdvanceButtons.transform.Find("ShopFirstPage").gameObject, ui.shopAdvanceButtons.transform.Find("ShopLastPage").gameObject, ui.sellAllButton.gameObject,
            ui.closeShopButton.gameObject, ui.returnToTalkButton.gameObject, ui.buySellButton.gameObject, ui.servicesButton.gameObject });
        PadButtons(lists.shopInventoryButtons, 3, shop.ToArray());
        foreach (GameObject button in lists.shopInventoryButtons)
        {
            if (button.GetComponent<ButtonTile>() == null)
            {
                button.AddComponent<ButtonTile>();
            }
        }
        Transform menu = Manager<Tracker>().sellMenu.transform;
        System.Collections.Generic.List<GameObject> selling = new System.Collections.Generic.List<GameObject> { menu.Find("SellMarked").gameObject, menu.Find("SellAllValid").gameObject, menu.Find("SellWearable").gameObject };
        selling.AddRange(Manager<GameVariables>().sellTypes.ConvertAll(button => button.gameObject));
        selling.AddRange(new[] { ui.sellMagicalCheck.gameObject, ui.nonVendorCheck.gameObject });
        PadButtons(lists.shopSellButtons, 1, selling.ToArray());
        lists.shopSellButtons.Add(ui.sellAllButton.gameObject);
        // The inventory's: the item panel's buttons (the shop's buy, sell, lock and amount arrows
        // first), sort, trash, the second inventory's arrow and page buttons, and the twelve worn
        // slots (the highlight takes a "Body" slot's item scale); below the shop's (and a drop
        // stash's), which are walked with them.
        Transform dupPanel = ui.dupInventorySlots.transform.parent;
        System.Collections.Generic.List<GameObject> inventory = new System.Collections.Generic.List<GameObject> { ui.shopBuyButton.gameObject, ui.shopSellButton.gameObject,
            ui.shopSellLock.gameObject, ui.selectNumberGroup.transform.Find("AmountDown").gameObject, ui.selectNumberGroup.transform.Find("AmountUp").gameObject, ui.equipButton.gameObject,
            ui.unequipButton.gameObject, ui.consumeButton, ui.readButton, ui.identifyButton, ui.markForSaleButton, ui.wieldTwoHandedButton, ui.collectItemsButton, ui.completeSplitButton,
            ui.inventoryUIElements[0].transform.Find("SortButton").gameObject, ui.trashIcon, ui.statsLineUp[ui.statsLineUp.Count - 1].transform.GetChild(1).gameObject,
            dupPanel.Find("DupFirstPage").gameObject, dupPanel.Find("DupLastPage").gameObject };
        inventory.AddRange(ui.bodySlots.ConvertAll(slot => slot.gameObject));
        PadButtons(lists.inventoryButtons, 4, new Vector3(200, 280, 0), inventory.ToArray());
        // A chest (its fourteen slots, two a row, then take all) and a drop stash open beside the
        // inventory (its slots and take all, then the inventory's buttons). The triggers press
        // the character menu's tabs: the inventory, skills, abilities, spells.
        for (int i = 0; i < 2; i++)
        {
            System.Collections.Generic.List<GameObject> stash = ui.stashSlots.GetRange(14 * i, 14).ConvertAll(slot => slot.transform.GetChild(0).gameObject);
            stash.Add(ui.stashInventoryElements[3 + 6 * i]);
            PadButtons(i == 0 ? lists.stashButtons : lists.inventoryWChestButtons, 2, stash.ToArray());
        }
        lists.inventoryWChestButtons.AddRange(lists.inventoryButtons);
        lists.inventoryTabs.AddRange(new[] { ui.statsLineUp[0], ui.skillsButton, ui.abilitiesButton, ui.spellsButton });
    }

    // The shop's amount picker (it moves between the buy and the sell area) has its arrows; the
    // sell-all menu sells what is marked, all the shop takes, all that can be worn, or one kind
    // (a kind's button is named "Sell/Kind[/OtherKind]", its parts 0 and 1 the marks of a kind
    // the shop takes or takes only at half price). Each asks its question first.
    static void WireShopSelling(UIController ui)
    {
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(NamedButton("AmountDown", ui.selectNumberGroup.transform).onClick, ui.ChangeAmountToImpliment, -1);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(NamedButton("AmountUp", ui.selectNumberGroup.transform).onClick, ui.ChangeAmountToImpliment, 1);
        Transform menu = Manager<Tracker>().sellMenu.transform;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("SellMarked", menu).onClick, ui.SellAllMarkedItems);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("SellAllValid", menu).onClick, ui.SellAllValidItems);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(NamedButton("SellWearable", menu).onClick, ui.SellAllWearable);
        foreach (string kind in new[] { "Sword", "Axe", "Bow", "Staff", "Armor/Shield", "Clothing", "Potion", "Food", "Ore", "Gem" })
        {
            GameObject button = Child("Sell/" + kind, menu, true).gameObject;
            Children(button, 2);
            Manager<GameVariables>().sellTypes.Add(button.AddComponent<Button>());
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(button.GetComponent<Button>().onClick, ui.SellAllValidByType, button);
        }
    }

    // The talk book's asker tabs: tab i (its name holds i, the order ResetAskerTabs keeps) has
    // party member i ask the word again. The button back to the top topic (shown in the sub-topics
    // of an info conversation) holds its label, which names the top topic as a topic button's
    // label does: a press leaves the sub-topics and follows the top topic again, which the return
    // mode keeps from going back into them. The shop's return-to-talk button closes the shop back
    // to the book.
    static void WireTalkBook(UIController ui, BookController book)
    {
        for (int i = 0; i < book.askerTabs.Count; i++)
        {
            UnityEditor.Events.UnityEventTools.AddIntPersistentListener(book.askerTabs[i].AddComponent<Button>().onClick, book.SetAkerButton, i);
        }
        Button press = NamedButton("ReturnToTopTopic", book.transform);
        book.returnToMasterTopic.transform.SetParent(press.transform, false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(press.onClick, book.ReturnToTopTopic);
        UnityEditor.Events.UnityEventTools.AddStringPersistentListener(press.onClick, book.PopulateTopics, "showConversation");
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(press.onClick, book.FollowTopic, book.returnToMasterTopic);
        press.gameObject.SetActive(false);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.returnToTalkButton.onClick, ui.CloseShop);
    }

    // The open stash's take button (part 3 of a chest's parts, 9 of a drop stash's) takes all.
    static void WireLoot(UIController ui)
    {
        foreach (int i in new[] { 3, 9 })
        {
            UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.stashInventoryElements[i].GetComponent<Button>().onClick, ui.TakeAllItems);
        }
    }

    // The inventory's sort button opens its sorting menu, whose buttons sort the shared inventory
    // (a type button is named "Sort/<item type>/…" for the types it puts first; the unidentified
    // and sellable buttons pass themselves); the pad steps from the sort button through the menu.
    // The last stat button's expand arrow (its part 1) opens the second inventory beside the
    // first, whose buttons (like the shop's page buttons) go to its first page (0) or to the page
    // of its last item (1). The trash question's No gives the pad's highlight back to the item.
    static void WireInventoryLists(UIController ui)
    {
        Button sort = NamedButton("SortButton", ui.inventoryUIElements[0].transform);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(sort.onClick, ui.ToggleSortingMenu);
        Manager<ButtonLists>().sortButtons.Clear();
        Manager<ButtonLists>().sortButtons.Add(sort.gameObject);
        foreach (string types in new[] { "Weapon/WeaponShield/Arrow/Quiver", "Armor/Shield/Clothing/Necklace/Ring/Charm", "Potion/Food", "Ingredient", "Gem", "Book/Note/LoreBook/SpellBook/Recipe" })
        {
            Button type = SortButton(ui, "Sort/" + types);
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(type.onClick, ui.SortByItemType, type.gameObject);
        }
        UnityEditor.Events.UnityEventTools.AddPersistentListener(SortButton(ui, "SortAll").onClick, ui.SortByAll);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(SortButton(ui, "SortNewest").onClick, ui.SortByNewest);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(SortButton(ui, "SortValue").onClick, ui.SortByValue);
        Button unidentified = SortButton(ui, "SortUnidentified"), sellable = SortButton(ui, "SortSellable");
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(unidentified.onClick, ui.SortByUnidentified, unidentified.gameObject);
        UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(sellable.onClick, ui.SortBySellable, sellable.gameObject);
        GameObject expand = ui.statsLineUp[ui.statsLineUp.Count - 1].transform.GetChild(1).gameObject;
        UnityEditor.Events.UnityEventTools.AddPersistentListener(expand.AddComponent<Button>().onClick, ui.DuplicateSlots);
        GameObject dupPanel = ui.dupInventorySlots.transform.parent.gameObject;
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(NamedButton("DupFirstPage", dupPanel.transform).onClick, ui.ChangeDupInventoryRangeMax, 0);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(NamedButton("DupLastPage", dupPanel.transform).onClick, ui.ChangeDupInventoryRangeMax, 1);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(NamedButton("ShopFirstPage", ui.shopAdvanceButtons.transform).onClick, ui.ChangeShopInventoryRangeMax, 0);
        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(NamedButton("ShopLastPage", ui.shopAdvanceButtons.transform).onClick, ui.ChangeShopInventoryRangeMax, 1);
        UnityEditor.Events.UnityEventTools.AddPersistentListener(ui.trashOptions.transform.GetChild(2).GetComponent<Button>().onClick, ui.SetHightlightTrash);
        // The item panel's picture and buttons, the trash, the worn slots in their frames, the
        // stand-in slot, the slot list's first entries (the slots made at start replace them),
        // the shared items' holder and the second inventory (its page label with it) stand in the
        // inventory's window, which shows and hides them; the second inventory waits shut until
        // its arrow opens it. The shared inventory's slot grid is a part of the shared items'
        // panel, which waits in that holder (the shop takes it into its give-items holder, the
        // inventory takes it back). The split's button, count and item stand in the group that
        // holds the split.
        ui.dupPageDisplayBox.transform.SetParent(dupPanel.transform, true);
        dupPanel.SetActive(false);
        ui.allInventorySlots.SetParent(ui.sharedItems, true);
        ui.sharedItems.SetParent(ui.sharedItemsHolder, true);
        System.Collections.Generic.List<Transform> parts = new System.Collections.Generic.List<Transform> { ui.itemIcon.transform.parent, ui.equipButton.transform, ui.unequipButton.transform,
            ui.consumeButton.transform, ui.identifyButton.transform, ui.wieldTwoHandedButton.transform, ui.collectItemsButton.transform, ui.compareButton.transform,
            ui.trashIcon.transform, ui.dummySlot.transform.parent, ui.sharedItemsHolder, dupPanel.transform };
        parts.AddRange(ui.bodySlotFrames.ConvertAll(frame => frame.transform));
        parts.AddRange(ui.bodySlots.ConvertAll(slot => slot.transform));
        parts.AddRange(ui.ItemInvSlot.ConvertAll(slot => slot.transform));
        InWindow(ui.inventoryUIElements[0].transform, parts.ToArray());
        InWindow(ui.splitSetupGroup.transform, ui.completeSplitButton.transform, ui.splitNumberDisplay, ui.splitItem.transform);
    }

    // A button of the sorting menu, which the pad steps through.
    static Button SortButton(UIController ui, string name)
    {
        Button button = NamedButton(name, ui.sortingMenu.transform);
        Manager<ButtonLists>().sortButtons.Add(button.gameObject);
        return button;
    }

    // For tests: a townsperson that a level's designer placed (a copy of the Townsfolk prefab),
    // its dialogue and its other Inspector values set by design before it wakes with the level.
    public static EntityController PlaceTownsfolk(string name, Vector3 position, DialogueGraph dialogue, System.Action<EntityController> design = null)
    {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/Townsfolk/Townsfolk");
        prefab.SetActive(false);
        GameObject townsperson = Object.Instantiate(prefab, position, Quaternion.identity);
        prefab.SetActive(true);
        townsperson.name = name;
        EntityController entity = townsperson.GetComponent<EntityController>();
        entity.myDialogue = dialogue;
        entity.isTownsfolk = true;
        entity.interactable = true;
        design?.Invoke(entity);
        townsperson.SetActive(true);
        return entity;
    }

    // For tests: a conversation as the dialogue editor builds it: the greeting node (the start),
    // whose exit leads to the node of topic words (the greeting first), each other word's option
    // leading to its answer, whose exit leads back to the words.
    public static DialogueGraph Conversation(string greeting, params string[] wordsAndAnswers)
    {
        DialogueGraph graph = ScriptableObject.CreateInstance<DialogueGraph>();
        graph.startingNode = Say(graph, "greet", greeting);
        graph.keywordsNode = Say(graph, "keywords");
        graph.startingNode.GetOutputPort("exit").Connect(graph.keywordsNode.GetInputPort("enter"));
        // The greeting is a topic too (the party knows the word from the start).
        graph.keywordsNode.options.Add(Placeholders.Data(new DialogueNode.Options { text = "greet", showInMainTopicArea = true }));
        for (int i = 0; i + 1 < wordsAndAnswers.Length; i += 2)
        {
            graph.keywordsNode.options.Add(Placeholders.Data(new DialogueNode.Options { text = wordsAndAnswers[i], showInMainTopicArea = true }));
            DialogueNode answer = Say(graph, wordsAndAnswers[i], wordsAndAnswers[i + 1]);
            graph.keywordsNode.GetOutputPort("options " + (graph.keywordsNode.options.Count - 1)).Connect(answer.GetInputPort("enter"));
            answer.GetOutputPort("exit").Connect(graph.keywordsNode.GetInputPort("enter"));
        }
        return graph;
    }

    // A node of a conversation saying its lines.
    public static DialogueNode Say(DialogueGraph graph, string name, params string[] lines)
    {
        DialogueNode node = graph.AddNode<DialogueNode>();
        node.nodeName = node.name = name;
        node.whatIHaveToSay.AddRange(lines);
        return node;
    }
}

public static partial class Placeholders
{
    static void RegisterStory()
    {
        // A townsperson: an entity whose shop (if the designer gives it goods or services) sells
        // from its for-sale holder.
        Sheet("Characters/Townsfolk_atlas_1");
        GameObject townsfolk = Entity("Prefabs/Townsfolk/Townsfolk");
        ShopController shop = townsfolk.AddComponent<ShopController>();
        shop.entityStats = townsfolk.GetComponent<EntityStats>();
        // Its services, none unless the designer ticks them: identify, rename, forge, enchant, sharpen.
        shop.servicesBools = new System.Collections.Generic.List<bool>(new bool[System.Enum.GetValues(typeof(ShopBase.Services)).Length]);
        townsfolk.GetComponent<EntityController>().shopController = shop;
        // The mark over a townsperson with a quest still to give.
        Prefab("Prefabs/Highlighters/QuestMarker");
        // A healing potion: consumed from the item menu, it heals 3 hit points.
        Item("Prefabs/Items/Potion/healing_1-1", new ItemBase
        {
            prefabName = "healing_1-1", m_ItemType = ItemBase.ItemType.Potion, identifiedName = "Healing Potion", consumable = true,
            onConsume = "HealCharacters", stackMax = 10, value = 40,
            itemAttributeModifiers = { Data(new ItemAttributeModifier { modHitPoints = 3 }) },
        });
        // A note whose words name a place and teach a magic word, and which wakes a fairy flag
        // when first read; a primer that teaches Identify.
        GameObject note = Item("Prefabs/Items/Note/old_note_1-1", new ItemBase
        {
            prefabName = "old_note_1-1", identifiedName = "Old Note", unidentifiedName = "Old Note", m_ItemType = ItemBase.ItemType.Note,
            m_MaterialType = ItemBase.MaterialType.Paper, canBeNoteRead = true, keyword = "crypt", activateTriggerOnRead = true,
        });
        note.AddComponent<UnityEngine.UI.Text>().text = "Say @1 at the crypt.";
        TriggerController onRead = note.AddComponent<TriggerController>();
        onRead.invokeFunction = "SetBool";
        onRead.inputName = "foundFairy";
        onRead.genericBool = true;
        GameObject primer = Item("Prefabs/Items/Book/identify_primer_1-1", new ItemBase
        {
            prefabName = "identify_primer_1-1", identifiedName = "Identify Primer", unidentifiedName = "Identify Primer", m_ItemType = ItemBase.ItemType.Book,
            m_MaterialType = ItemBase.MaterialType.Book, canBeBookRead = true, invokeOnGenerate = "LearnSkill_Identify_5", setName = "Identify",
        });
        DialogueGraph pages = ScriptableObject.CreateInstance<DialogueGraph>();
        pages.startingNode = GameScene.Say(pages, "primer", "Look closely.", "Then look again.");
        primer.GetComponent<ItemHolder>().thisBook = pages;
        // A goat's follow token (the pet's item), a bucket and the milk it holds.
        Item("Prefabs/Items/FollowIcon/goat_follow_1-1", new ItemBase { prefabName = "goat_follow_1-1", identifiedName = "Goat", m_ItemType = ItemBase.ItemType.FollowIcon, canBeSold = false });
        Item("Prefabs/Items/Special/bucket_1-1", new ItemBase { prefabName = "bucket_1-1", identifiedName = "Bucket", m_ItemType = ItemBase.ItemType.Special, m_MaterialType = ItemBase.MaterialType.Wood, stackMax = 5 });
        Item("Prefabs/Items/Food/milk_bucket_1-1", new ItemBase { prefabName = "milk_bucket_1-1", identifiedName = "Milk Bucket", m_ItemType = ItemBase.ItemType.Food, itemToReplace = "Special/bucket_1-1" });
        // The gems, a tier each, plain (no special, superior or enchanted rolls).
        string[] gems = { "amethyst", "emerald", "sapphire", "ruby", "diamond" };
        for (int i = 0; i < gems.Length; i++)
        {
            Item("Prefabs/Items/Gem/" + gems[i] + "_1-1", new ItemBase
            {
                prefabName = gems[i] + "_1-1", identifiedName = gems[i].Substring(0, 1).ToUpper() + gems[i].Substring(1), m_ItemType = ItemBase.ItemType.Gem,
                m_MaterialType = ItemBase.MaterialType.Gem, itemTier = i + 1, canBeSpecial = false, canBeSuperior = false, value = 100 * (i + 1),
            });
        }
    }
}
