// The start's part for dialogue, quests, scripted events, items, loot and shops (jobs 21-29): the
// scene's objects that the designer set up for them.
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    static void WireStory()
    {
        UIController ui = Manager<UIController>();
        // The dialogue scroll and the book are the objects that carry their controllers.
        ui.dialogueScroll = ui.scrollController.gameObject;
        ui.dialogueBook = ui.bookController.gameObject;
        // The parchment unrolls in 0.8 × fillTime seconds.
        ui.scrollController.fillTime = 2;
        // The invoker and item-use templates wait switched off: the game copies them and switches
        // the copy on, which fires its handler.
        Manager<Tracker>().universalInvoker.SetActive(false);
        Manager<Tracker>().itemInvoker.SetActive(false);
        // The item-choice button template: its icon, a stack badge holding its count label, and
        // two spacing markers; the character menu's first part is where the buttons start.
        Children(ui.itemButton, 4);
        Transform badge = ui.itemButton.transform.GetChild(1);
        Children(badge.gameObject, 1);
        Child("Count", badge.GetChild(0), true).gameObject.AddComponent<Text>();
        Children(ui.charSelectMenu, 1);
        // The inventory slot template: a frame (its badges are parts 1 to 8, part 7 the quality
        // frame) holding the slot that shows the item, a button that can be dragged.
        Children(ui.slotTemplate, 9);
        GameObject slot = ui.slotTemplate.transform.GetChild(0).gameObject;
        slot.AddComponent<Button>();
        DragObject drag = slot.AddComponent<DragObject>();
        drag.uiController = ui;
        drag.nonBlockingGroup = ui.nonBlockingGroup;
        drag.inventoryItem = true;
        // Parts of the UI the code shows and hides (or moves) through the part; a list's parts
        // share one box.
        Box(ui.maxLevelBox, ui.toNextLevelBox, ui.dupInventorySlots, ui.stashGoldText, ui.returnToTalkButton, ui.itemIcon,
            ui.recipeProductAmount, ui.questRewardText, ui.questReward);
        Transform shopSlots = Child("ShopItemSlots", ui.transform, true);
        ui.shopItemSlots.ForEach(image => image.transform.SetParent(shopSlots, false));
        // The item picture's second part keeps its size whatever the item's scale.
        Children(ui.itemIcon, 2);
        // The party's portraits, named by their 1-based place.
        for (int i = 0; i < ui.ui_playerSlots.Count; i++)
        {
            ui.ui_playerSlots[i].name = "UI_PlayerSlot_" + (i + 1);
        }
    }
}

public static partial class Placeholders
{
    // The UI highlighters the inventory, shop and character choices place over their slots.
    static readonly string[] uiHighlighters = { "item_highlighter", "availability_highlighter", "character_highlighter", "icon_highlighter", "item_ref_highlighter" };

    static void RegisterStory()
    {
        // A healing potion: consumed from the item menu, it heals 3 hit points.
        Item("Prefabs/Items/Potion/healing_1-1", new ItemBase
        {
            prefabName = "healing_1-1", m_ItemType = ItemBase.ItemType.Potion, identifiedName = "Healing Potion", consumable = true,
            onConsume = "HealCharacters", stackMax = 10, value = 40,
            itemAttributeModifiers = { Data(new ItemAttributeModifier { modHitPoints = 3 }) },
        });
        foreach (string name in uiHighlighters)
        {
            GameObject prefab = EngineLoop.NewPrefab(name);
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<Image>().sprite = GameScene.BlankSprite();
            EngineLoop.RegisterAsset("Prefabs/Highlighters/" + name, prefab);
        }
    }
}
