// The start's part for the party's progression (jobs 6–10): experience and levels, the character
// sheet, respec, party management and skill training. Values the designer set in the Inspector
// are made up for the run.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class GameScene
{
    static void WireProgression()
    {
        // Level = floor(√exp / levelMult) + 1. SetCharacterLvl inverts it as exp = ((level − 1) / 0.4)²,
        // which is levelMult 2.5 (1 / 0.4).
        Manager<Leveler>().levelMult = 2.5f;
        // The twelve formation places: four rows from the back (x -6) to the front (x -3), three
        // files (y 2, 0, -2).
        GameVariables gameVariables = Manager<GameVariables>();
        if (gameVariables.formationPositions == null || gameVariables.formationPositions.Count == 0)
        {
            gameVariables.formationPositions = new List<Vector2Int>();
            for (int i = 0; i < 12; i++)
            {
                gameVariables.formationPositions.Add(new Vector2Int(-6 + i % 4, 2 - 2 * (i / 4)));
            }
        }
        // The floating text and icon that pop up over heroes and party slots, in every font.
        if (gameVariables.popUpGameObject == null)
        {
            gameVariables.popUpGameObject = Placeholders.PopUp();
        }
        while (gameVariables.popUpFont.Count < 2)
        {
            gameVariables.popUpFont.Add(new Font());
        }
        UIController ui = Manager<UIController>();
        // The inventory's twelve body slots in the equipment holder's order, each in a frame that
        // holds an overlay; a frame for every material.
        if (ui.bodySlots.Count == 0)
        {
            ui.bodySlots.AddRange(new[] { ui.ItemBackSlot, ui.ItemHeadSlot, ui.ItemNeckSlot, ui.ItemWeaponSlot, ui.ItemChestSlot, ui.ItemShieldSlot,
                ui.ItemBookSlot, ui.ItemWaistSlot, ui.ItemHandsSlot, ui.ItemTrinketSlot, ui.ItemFeetSlot, ui.ItemFingerSlot });
        }
        while (ui.bodySlotFrames.Count < ui.bodySlots.Count)
        {
            Image frame = Child("BodySlotFrame" + ui.bodySlotFrames.Count, ui.transform, true).gameObject.AddComponent<Image>();
            Children(frame, 1);
            ui.bodySlotFrames.Add(frame);
        }
        foreach (List<Sprite> frames in new[] { ui.itemMaterialFrames, ui.itemEnchantedMaterialFrames })
        {
            while (frames.Count < System.Enum.GetValues(typeof(ItemBase.MaterialType)).Length)
            {
                frames.Add(BlankSprite());
            }
        }
        // The formation panel: its button's marker and the twelve places, named by their 1-based
        // number; an empty place shows the empty slot, a UI sprite (read as no hero).
        if (ui.blankSlot == BlankSprite())
        {
            ui.blankSlot = Sprite.Create(BlankSprite().texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32);
            ui.blankSlot.name = "UI_EmptySlot";
        }
        Children(ui.formationButton, 1);
        while (ui.formationSlots.Count < 12)
        {
            ui.formationSlots.Add(Child("FormationSlot-" + (ui.formationSlots.Count + 1), ui.transform, true).gameObject.AddComponent<Image>());
        }
        // Each skill's, ability's, spell's and trait's icon, named after it (the menus read the
        // name back from the icon).
        SkillsHolder holder = Manager<Database>().defaultSkillsHolder;
        List<string> names = holder.mySkills.ConvertAll(s => s.skillName);
        names.AddRange(holder.myAbilities.ConvertAll(a => a.skillName));
        names.AddRange(holder.mySpells.ConvertAll(a => a.skillName));
        names.AddRange(holder.myTraits.ConvertAll(t => t.actualName));
        names.Add("Blank");
        foreach (string name in names)
        {
            if (Resources.Load<Sprite>("Abilities/" + name) == null)
            {
                Sprite icon = Sprite.Create(BlankSprite().texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32);
                icon.name = name;
                EngineLoop.RegisterAsset("Abilities/" + name, icon);
            }
        }
        // The skills tab: the selected entry's icon (its third part the skills' icon) and the grid
        // of sixteen entries, each an icon button holding its parts (progress slider 1, level 2,
        // markers 3 to 6).
        Children(ui.abilitySpellIcon, 3);
        Children(ui.skillPointsDisplayGroup, 1);
        Children(ui.increaseSkillMenuGroup, 1);
        while (ui.combatSkillsHolder.transform.childCount < 16)
        {
            GameObject entry = Child("SkillEntry" + ui.combatSkillsHolder.transform.childCount, ui.combatSkillsHolder.transform, true).gameObject;
            entry.AddComponent<Image>();
            // Picking an entry shows its details (and, for a skill, the panel to spend points on it).
            UnityEditor.Events.UnityEventTools.AddPersistentListener(entry.AddComponent<Button>().onClick, ui.FetchAbilityStats);
            Children(entry, 7);
            Object.DestroyImmediate(entry.transform.GetChild(1).GetComponent<Image>());
            entry.transform.GetChild(1).gameObject.AddComponent<Slider>();
            Object.DestroyImmediate(entry.transform.GetChild(2).GetComponent<Image>());
            entry.transform.GetChild(2).gameObject.AddComponent<Text>();
        }
        // The controller steps through the grid's entries.
        ButtonLists buttonLists = Manager<ButtonLists>();
        if (buttonLists.abilitySpellSkillButtons.Count == 0)
        {
            foreach (Transform entry in ui.combatSkillsHolder.transform)
            {
                buttonLists.abilitySpellSkillButtons.Add(entry.gameObject);
            }
        }
        // A trait row's lock (its part 3) is hidden until the trait's monster lock shows it.
        ui.traitChoiceTemplate.GetChild(3).gameObject.SetActive(false);
        // The heroes met on the way, after the starting two.
        foreach (string hero in Placeholders.Recruits)
        {
            Manager<PartyController>().partyCollection.Add(Resources.Load<GameObject>("Prefabs/Characters/" + hero));
        }
    }
}

public static partial class Placeholders
{
    // Heroes who can be met and recruited (after the starting two in the party's collection).
    public static readonly string[] Recruits = { "Mira", "Oskar", "Rennet", "Tobin", "Wren" };

    // The pop-up: a rising text (part 0) and icon (part 1), each played by its animator.
    public static CombatTextRiser PopUp()
    {
        GameObject prefab = EngineLoop.NewPrefab("PopUpText");
        prefab.AddComponent<RectTransform>();
        CombatTextRiser riser = prefab.AddComponent<CombatTextRiser>();
        GameObject text = new GameObject("Text", typeof(RectTransform));
        text.transform.SetParent(prefab.transform, false);
        riser.combatText = text.AddComponent<Text>();
        riser.combatText.font = new Font();
        text.AddComponent<Outline>();
        riser.combatTextAnimator = text.AddComponent<Animator>();
        GameObject icon = new GameObject("Icon", typeof(RectTransform));
        icon.transform.SetParent(prefab.transform, false);
        icon.AddComponent<Image>();
        riser.combatIconAnimator = icon.AddComponent<Animator>();
        return riser;
    }

    static void RegisterProgression()
    {
        foreach (string hero in Recruits)
        {
            Sheet("Characters/" + hero + "_atlas_1");
            EntityStats stats = Entity("Prefabs/Characters/" + hero).GetComponent<EntityStats>();
            Stats(stats, 12, 11, 10, 9, 12, 10);
            stats.entityController.isHero = true;
            stats.naturalWeapon = "fists_1-1";
            // The marker an entity in the world shows to keep others off its tile.
            stats.myBuffer = Part(stats.gameObject, "Buffer");
            // Its rim light's mask is the mask renderer's object.
            FakeRimLighting rim = stats.GetComponentInChildren<FakeRimLighting>();
            rim.rimMask = rim.rimMask != null ? rim.rimMask : rim.rimMaskRenderer.gameObject;
        }
    }
}
