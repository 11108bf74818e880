// The start's placeholder assets: the repository holds no prefabs, sprites or text assets, so the
// plainest stand-ins for the ones the game loads by name are registered with Resources here, with
// values made up for the run.
using UnityEngine;

public static partial class Placeholders
{
    public static void Register()
    {
        // The empty inventory slot's item.
        Item("Prefabs/Items/Blank/blank_item", new ItemBase { prefabName = "blank_item" });
        RegisterNewGame();
        RegisterCombat();
        RegisterStory();
        RegisterCrafting();
        RegisterOverworld();
        RegisterProgression();
        RegisterAbilities();
        RegisterSpells();
    }

    // An item prefab: an object holding the item's data.
    public static GameObject Item(string path, ItemBase itemBase)
    {
        GameObject prefab = EngineLoop.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
        prefab.AddComponent<SpriteRenderer>().sprite = GameScene.BlankSprite();
        // As the serializer gives it: its base modifier, no null strings or lists.
        if (itemBase.itemAttributeModifiers == null || itemBase.itemAttributeModifiers.Count == 0)
        {
            itemBase.itemAttributeModifiers = new System.Collections.Generic.List<ItemAttributeModifier> { Data(new ItemAttributeModifier()) };
        }
        prefab.AddComponent<ItemHolder>().itemBase = Data(itemBase);
        // Weapons and shields carry their controller, which holds their inventory icon.
        if (itemBase.m_ItemType == ItemBase.ItemType.Weapon)
        {
            prefab.AddComponent<WeaponController>().myDefaultIcon = GameScene.BlankSprite();
        }
        else if (itemBase.m_ItemType == ItemBase.ItemType.Shield)
        {
            prefab.AddComponent<ShieldController>().myDefaultIcon = GameScene.BlankSprite();
        }
        EngineLoop.RegisterAsset(path, prefab);
        return prefab;
    }
}
