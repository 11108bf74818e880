// The start's placeholder heroes and starting items: the hero prefabs that the party
// controller's collection lists and instantiates (Prefabs/Characters/<name>), and the crook, bread
// and satchel of a new game. Values are made up for the run.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Placeholders
{
    // The heroes the party controller's collection lists, in its order: the starting hero first,
    // the dog second (a new game renames them "Wanderer" and "Dog").
    public static readonly string[] Heroes = { "Lannon", "Arbo" };

    static void RegisterNewGame()
    {
        foreach (string hero in Heroes)
        {
            // Two looks each (the starting hero's second is picked at creation).
            Sheet("Characters/" + hero + "_atlas_1");
            Sheet("Characters/" + hero + "_atlas_2");
        }
        EntityStats lannon = Entity("Prefabs/Characters/Lannon").GetComponent<EntityStats>();
        Stats(lannon, 10, 10, 10, 10, 10, 10);
        lannon.entityController.isHero = true;
        lannon.isHumanoid = true;
        lannon.GetComponent<FeatController>().m_CreatureType = FeatController.CreatureType.Human;
        EntityStats arbo = Entity("Prefabs/Characters/Arbo").GetComponent<EntityStats>();
        Stats(arbo, 8, 12, 6, 8, 10, 12);
        arbo.entityController.isHero = true;
        arbo.isAnimal = true;
        arbo.GetComponent<FeatController>().m_CreatureType = FeatController.CreatureType.Animal;
        // Bare hands and teeth: the weapons of a hero with none in hand.
        lannon.naturalWeapon = "fists_1-1";
        arbo.naturalWeapon = "fangs_1-1";
        foreach (string weapon in new[] { "fists_1-1", "fangs_1-1" })
        {
            Item("Prefabs/Items/Weapon/" + weapon, new ItemBase { prefabName = weapon, m_ItemType = ItemBase.ItemType.Weapon, identifiedName = weapon });
        }

        // The empty buff icon that a buff without its own art shows.
        Prefab("Prefabs/Effects/Buffs/buff_null_1-1");

        // The frames the UI puts over a picked slot, portrait or icon.
        foreach (string highlighter in new[] { "item_highlighter", "availability_highlighter", "character_highlighter", "levelUp_highlighter", "icon_highlighter", "item_ref_highlighter", "fail_highlighter" })
        {
            GameObject frame = EngineLoop.NewPrefab(highlighter);
            frame.AddComponent<RectTransform>();
            frame.AddComponent<Image>().sprite = GameScene.BlankSprite();
            EngineLoop.RegisterAsset("Prefabs/Highlighters/" + highlighter, frame);
        }

        Item("Prefabs/Items/Weapon/shepherds_crook_1-1", new ItemBase { prefabName = "shepherds_crook_1-1", m_ItemType = ItemBase.ItemType.Weapon, identifiedName = "Shepherd's Crook" });
        Item("Prefabs/Items/Food/bread_loaf_1-1", new ItemBase { prefabName = "bread_loaf_1-1", m_ItemType = ItemBase.ItemType.Food, identifiedName = "Bread Loaf" });
        Item("Prefabs/Items/Chest/satchel_1-1", new ItemBase { prefabName = "satchel_1-1", m_ItemType = ItemBase.ItemType.Chest, identifiedName = "Satchel" })
            .AddComponent<StashController>();
    }

    // A designer's data value as the engine's serializer gives it: no null strings or lists.
    public static T Data<T>(T value)
    {
        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.GetValue(value) == null && (field.FieldType == typeof(string) || field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
            {
                field.SetValue(value, field.FieldType == typeof(string) ? "" : Activator.CreateInstance(field.FieldType));
            }
        }
        return value;
    }

    // A hero's starting values; it wears nothing in its twelve body slots and has no quick choices.
    static void Stats(EntityStats stats, int str, int agi, int mnd, int spi, int res, int spd)
    {
        for (int i = 0; i < 12; i++)
        {
            stats.initialItems.Add("Blank/blank_item/Default/Standard");
        }
        // Eight empty quick slots.
        for (int i = 0; i < 8; i++)
        {
            stats.myQuickChoices.Add("Blank");
        }
        stats.LVL = 1;
        stats.STR = str;
        stats.AGI = agi;
        stats.MND = mnd;
        stats.SPI = spi;
        stats.RES = res;
        stats.SPD = spd;
    }

    // An entity prefab (hero, townsfolk or monster): its body with the scripts an entity carries,
    // its skills on a child, holders for its worn and carried items; the scripts' references to
    // each other point inside the prefab (a prefab holds no reference to a scene object).
    public static GameObject Entity(string path)
    {
        GameObject prefab = EngineLoop.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<Animator>();
        prefab.AddComponent<BoxCollider2D>();
        foreach (Type script in new[] { typeof(EntityStats), typeof(EntityController), typeof(CombatController), typeof(FeatController), typeof(CommentController), typeof(SwappedTextures) })
        {
            prefab.AddComponent(script);
        }
        // Of one kind only (a second kind is the designer's exception).
        prefab.GetComponent<FeatController>().m_CreatureTypeSecondary = FeatController.CreatureTypeSecondary.None;
        EntityStats stats = Body(prefab);
        stats.equipmentHolder = Part(prefab, "EquipmentHolder");
        stats.myCarriedHolder = Part(prefab, "CarriedHolder").transform;
        stats.myItemsForSaleHolder = Part(prefab, "ItemsForSaleHolder").transform;
        // Its rim light (two levels down, as the rim light expects) and its shadow.
        GameObject rim = Part(Part(prefab, "Rim"), "RimLighting");
        FakeRimLighting rimLighting = rim.AddComponent<FakeRimLighting>();
        rimLighting.mySpriteRenderer = rim.AddComponent<SpriteRenderer>();
        rimLighting.rimMaskRenderer = rim.AddComponent<SpriteMask>();
        rimLighting.rimMask = rim;
        rimLighting.myParentsSpriteRenderer = prefab.GetComponent<SpriteRenderer>();
        rimLighting.myParentEntity = rimLighting.myMoverEntity = prefab;
        GameObject bender = Part(prefab, "ShadowBender");
        GameObject shadowObject = Part(bender, "Shadow");
        EntityShadow shadow = shadowObject.AddComponent<EntityShadow>();
        shadow.shadowBender = bender;
        shadow.thisShadow = shadowObject;
        shadow.mySpriteRenderer = shadowObject.AddComponent<SpriteRenderer>();
        shadow.myParentsSpriteRenderer = prefab.GetComponent<SpriteRenderer>();
        prefab.GetComponent<EntityController>().myShadowSpriteRenderer = shadow.mySpriteRenderer;
        shadow.rootGameObject = prefab;
        shadow.fakeRimLight = rim;
        // Its combat part works in battle only: off until a battle turns it on.
        CombatController combat = prefab.GetComponent<CombatController>();
        combat.enabled = false;
        combat.buffHolder = Part(prefab, "BuffHolder").transform;
        combat.buffLocationHolder = Part(prefab, "BuffLocations").transform;
        combat.healthBarLoc = Part(prefab, "HealthBarLocation").transform;
        // Its look: the first sheet of its name, cached on it.
        EntityController controller = prefab.GetComponent<EntityController>();
        controller.myShadowSpriteRenderer = shadow.mySpriteRenderer;
        controller.mySprites = Resources.LoadAll<Sprite>("Characters/" + prefab.name + "_atlas_1");
        controller.myTexture = Resources.Load<Texture2D>("Characters/" + prefab.name + "_atlas_1");
        foreach (SpriteRenderer renderer in prefab.GetComponentsInChildren<SpriteRenderer>(true))
        {
            renderer.sprite = controller.mySprites[0];
        }
        Own(prefab);
        EngineLoop.RegisterAsset(path, prefab);
        return prefab;
    }

    // An entity's stats' skills on a child, its outline drawn by a child renderer.
    public static EntityStats Body(GameObject entity)
    {
        EntityStats stats = entity.GetComponent<EntityStats>();
        stats.mySkillsHolder = Part(entity, "SkillsHolder");
        stats.mySkillsHolder.AddComponent<SkillsHolder>();
        entity.GetComponent<EntityController>().outlinerSpriteRenderer = Part(entity, "Outliner").AddComponent<SpriteRenderer>();
        Own(entity);
        return stats;
    }

    // Points an entity's scripts' empty references to each other (and to its body's animator,
    // renderer and collider by their usual names) at the entity's own parts.
    public static void Own(GameObject entity)
    {
        foreach (MonoBehaviour script in entity.GetComponentsInChildren<MonoBehaviour>(true))
        {
            for (Type type = script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // A reference to another of the entity's scripts, or its body's animator,
                    // renderer and collider by their usual names.
                    bool own = field.FieldType.Assembly == typeof(EntityStats).Assembly && field.FieldType != type;
                    bool body = field.Name == "anim" || field.Name == "mySpriteRenderer" || field.Name == "thisRenderer" || field.Name == "myCollider";
                    if (typeof(Component).IsAssignableFrom(field.FieldType) && (own || body) && field.GetValue(script) as Object == null)
                    {
                        Component part = body ? script.GetComponent(field.FieldType) : null;
                        part = part != null ? part : entity.GetComponentInChildren(field.FieldType, true);
                        if (part != null)
                        {
                            field.SetValue(script, part);
                        }
                    }
                }
            }
        }
    }

    // A character sheet: its texture and its 240 frames (name_0 … name_239), blank.
    public static void Sheet(string path)
    {
        Texture2D texture = new Texture2D(32, 32);
        texture.name = path.Substring(path.LastIndexOf('/') + 1);
        EngineLoop.RegisterAsset(path, texture);
        for (int i = 0; i < 240; i++)
        {
            Sprite frame = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32);
            frame.name = texture.name + "_" + i;
            EngineLoop.RegisterAsset(path, frame);
        }
    }

    static GameObject Part(GameObject prefab, string name)
    {
        GameObject part = new GameObject(name);
        part.transform.SetParent(prefab.transform, false);
        return part;
    }
}
