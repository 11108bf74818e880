// The start's placeholder assets for battles: a monster (Prefabs/Monsters/<name>) with
// the values its designer would give it, the parts a fighter and a weapon carry in battle, and the
// highlighters the combat code loads. Values are made up for the run.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Placeholders
{
    // The monster the tests meet: a giant rat, level 1, biting.
    public const string Rat = "giant_rat_1-1";

    static void RegisterCombat()
    {
        // Every weapon without its own sheet is drawn from the long sword's.
        Sheet("Weapons/long_sword_1_atlas_1");
        Sheet("Characters/" + Rat + "_atlas_1");
        GameObject rat = Entity("Prefabs/Monsters/" + Rat);
        EntityStats stats = rat.GetComponent<EntityStats>();
        stats.isMonster = true;
        stats.isAnimal = true;
        stats.displayName = "Giant Rat";
        stats.LVL = 1;
        stats.STR = stats.AGI = stats.MND = stats.SPI = stats.RES = stats.SPD = 8;
        stats.hitPointBase = 6;
        stats.experienceValue = 10;
        stats.extraGoldCarried = 4;
        stats.naturalWeapon = "teeth_1-1";
        stats.minDamage = 1;
        stats.maxDamage = 3;
        stats.naturalRange = 1;
        stats.potentialActions.Add("Attack Nearest Weapon Basic");
        rat.GetComponent<EntityController>().isMonster = true;
        Weapon(Item("Prefabs/Items/Weapon/teeth_1-1", new ItemBase { prefabName = "teeth_1-1", m_ItemType = ItemBase.ItemType.Weapon, identifiedName = "Teeth", charNaturalWeapon = true, tempWeapon = true,
            m_WeaponType = ItemBase.WeaponType.Teeth, m_WeaponClass = ItemBase.WeaponClass.Natural, m_DamageType = ItemBase.DamageType.Piercing }), 1, 3, 1, false);

        // The heroes' weapons: bare hands, teeth, and the crook a new game gives.
        Weapon(Resources.Load<GameObject>("Prefabs/Items/Weapon/fists_1-1"), 1, 2, 1).GetComponent<ItemHolder>().itemBase.m_WeaponType = ItemBase.WeaponType.HandToHand;
        Weapon(Resources.Load<GameObject>("Prefabs/Items/Weapon/fangs_1-1"), 1, 3, 1).GetComponent<ItemHolder>().itemBase.m_WeaponType = ItemBase.WeaponType.Teeth;
        ItemBase crook = Weapon(Resources.Load<GameObject>("Prefabs/Items/Weapon/shepherds_crook_1-1"), 2, 4, 1).GetComponent<ItemHolder>().itemBase;
        crook.m_WeaponType = ItemBase.WeaponType.TwoHanded;
        crook.m_WeaponClass = ItemBase.WeaponClass.Staff;
        crook.m_DamageType = ItemBase.DamageType.Blunt;

        // The fighters' animator controller: dead, attacking, taunting or waking while that
        // parameter is set, else idling; taunting on entering the field and waking both end by
        // settling into stance (ResetWeaponOffset).
        fighterAnimation = new RuntimeAnimatorController();
        fighterAnimation.name = "Fighter";
        AnimationState("Dead", "IsDead", null);
        AnimationState("Attack", "Attacking", "Attacking");
        AnimationState("Taunt", "Taunt", null).eventTimes.Add(1);
        fighterAnimation.states[2].eventFunctions.Add("ResetWeaponOffset");
        AnimationState("Waking", "Waking", null).eventTimes.Add(1);
        fighterAnimation.states[3].eventFunctions.Add("ResetWeaponOffset");
        AnimationState("Idle", null, "Idling");
        // The heroes stand in their formation places and reach a tile with bare hands, for 1–2;
        // on auto they attack the nearest foe.
        foreach (string hero in Heroes)
        {
            EntityStats heroStats = Fighter(Resources.Load<GameObject>("Prefabs/Characters/" + hero)).GetComponent<EntityStats>();
            heroStats.m_FormationType = EntityStats.NaturalFormationType.Set;
            heroStats.naturalRange = 1;
            heroStats.minDamage = 1;
            heroStats.maxDamage = 2;
            heroStats.potentialActions.Add("Attack Nearest Weapon Basic");
        }
        Fighter(rat);

        // The marks a battle puts on the field: highlighters, the blockers that keep a tile
        // free while paths are tested, and the animated move marks.
        foreach (string highlighter in new[] { "Highlighters/movement_highlighter", "Highlighters/turn_cycle_highlighter", "Highlighters/attack_options_highlighter",
            "Highlighters/path_highlighter", "Highlighters/path_blocker1", "Highlighters/movement_blocker2", "Effects/movement_highlighter_1-1", "Effects/potential_movement_highlighter_1-1" })
        {
            GameObject prefab = Prefab("Prefabs/" + highlighter);
            if (highlighter.Contains("blocker"))
            {
                prefab.layer = LayerMask.NameToLayer("Obstructions");
                prefab.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            }
            if (highlighter.StartsWith("Effects"))
            {
                prefab.AddComponent<Animator>();
            }
        }
    }

    static RuntimeAnimatorController fighterAnimation;

    static RuntimeAnimatorController.State AnimationState(string name, string parameter, string tag)
    {
        RuntimeAnimatorController.State state = new RuntimeAnimatorController.State { name = name, parameter = parameter, tag = tag };
        fighterAnimation.states.Add(state);
        return state;
    }

    // An entity's parts for battle, as its designer laid them out: the shadow first (weapons find
    // their wielder's shadow at child 0), the weapon's holding place at child 1, twelve parts in
    // all; the buffer (off until a battle's tests want its tile solid); its path finder; its
    // weapon and shield poses (every pose's frames at their first sprite); entering by walking.
    static GameObject Fighter(GameObject entity)
    {
        entity.transform.Find("ShadowBender").SetSiblingIndex(0);
        entity.GetComponent<Animator>().runtimeAnimatorController = fighterAnimation;
        // Its look is drawn through the palette-swap shader (the look's sheet as its second texture).
        entity.GetComponent<SwappedTextures>()._swapShader = Shader.Find("Sprites/Default");
        // Its rim light's mask, and its shadow's renderer that its controllers flip.
        FakeRimLighting rim = entity.GetComponentInChildren<FakeRimLighting>(true);
        if (rim.rimMask == null)
        {
            rim.rimMask = rim.gameObject;
        }
        EntityController controller = entity.GetComponent<EntityController>();
        controller.myShadowSpriteRenderer = entity.GetComponent<CombatController>().myShadowSpriteRenderer = entity.GetComponentInChildren<EntityShadow>(true).mySpriteRenderer;
        EntityStats stats = entity.GetComponent<EntityStats>();
        stats.myBuffer = Part(entity, "Buffer");
        stats.myBuffer.layer = LayerMask.NameToLayer("Obstructions");
        stats.myBuffer.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        // Off outside battle, where it would block the party's own paths; the battle switches the
        // buffers on and off (CombatAbilities.EnableEntityBuffers).
        stats.myBuffer.SetActive(false);
        // The overlay that shows it wading.
        controller.waterOverlay = Part(entity, "WaterOverlay").AddComponent<SpriteRenderer>();
        while (entity.transform.childCount < 12)
        {
            Part(entity, "Part" + entity.transform.childCount);
        }
        stats.m_EntryType = EntityStats.NaturalEntryType.Move;
        controller.myAudioSource = entity.AddComponent<AudioSource>();
        FindPathing pathing = entity.AddComponent<FindPathing>();
        controller.findPaths = pathing;
        CombatController combat = entity.GetComponent<CombatController>();
        combat.findPaths = pathing;
        // It walks four tiles a second, leaving a trail.
        combat.entityMoveSpeed = 4;
        combat.moveAnimSpeed = 1;
        combat.animSpeed = 1;
        combat.trailRenderer = entity.AddComponent<TrailRenderer>();
        foreach (FieldInfo field in typeof(CombatController).GetFields())
        {
            if (field.Name.StartsWith("weapon") || field.Name.StartsWith("shield"))
            {
                if (field.FieldType == typeof(List<string>))
                {
                    field.SetValue(combat, new List<string>(new[] { "0_0", "0_0", "0_0", "0_0", "0_0", "0_0", "0_0", "0_0", "0_0" }));
                }
                else if (field.FieldType == typeof(string))
                {
                    field.SetValue(combat, "0_0");
                }
            }
        }
        return entity;
    }

    // A weapon prefab's parts: the weapon script over the item's sprite, its shadow (two levels
    // down, as the shadow expects), its rim light (a monster's natural weapon has none lit), and
    // the mask it cuts into its wielder; its damage and reach.
    static GameObject Weapon(GameObject weapon, float min, float max, float range, bool rimLit = true)
    {
        WeaponController controller = weapon.GetComponent<WeaponController>() ?? weapon.AddComponent<WeaponController>();
        weapon.AddComponent<SwappedTextures>().isWeapon = true;
        controller.mySpriteRenderer = weapon.GetComponent<SpriteRenderer>();
        GameObject shadow = Part(Part(weapon, "ShadowBender"), "Shadow");
        controller.weaponShadow = shadow.AddComponent<WeaponShadow>();
        controller.weaponShadow.weaponController = controller;
        controller.myShadowSpriteRenderer = controller.weaponShadow.mySpriteRenderer = shadow.AddComponent<SpriteRenderer>();
        GameObject rim = Part(Part(weapon, "Rim"), "RimLighting");
        controller.weaponShadow.fakeRimLight = rim;
        controller.mySpriteMask = Part(weapon, "Mask").AddComponent<SpriteMask>();
        controller.minDamage = min;
        controller.maxDamage = max;
        controller.weaponMaxRange = range;
        foreach (SpriteRenderer renderer in weapon.GetComponentsInChildren<SpriteRenderer>(true))
        {
            renderer.sprite = Resources.LoadAll<Sprite>("Weapons/long_sword_1_atlas_1")[0];
        }
        if (!rimLit)
        {
            return weapon;
        }
        controller.weaponFakeRimLighting = rim.AddComponent<FakeRimLighting>();
        controller.weaponFakeRimLighting.mySpriteRenderer = rim.AddComponent<SpriteRenderer>();
        controller.weaponFakeRimLighting.rimMaskRenderer = rim.AddComponent<SpriteMask>();
        controller.weaponFakeRimLighting.rimMask = rim;
        controller.weaponFakeRimLighting.myParentsSpriteRenderer = controller.mySpriteRenderer;
        controller.weaponFakeRimLighting.myParentEntity = weapon;
        controller.weaponFakeRimLighting.weaponController = controller;
        controller.weaponFakeRimLighting.mySpriteRenderer.sprite = controller.mySpriteRenderer.sprite;
        return weapon;
    }
}
